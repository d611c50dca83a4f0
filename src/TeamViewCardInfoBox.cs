/*
 * Fills a card's info panel from its CardData: the name, the skill name, type and description or a
 * no-skill placeholder, a level line against the rarity's maximum, four stat values and a row of
 * evolution points. Start only checks that six points and the full sprite are assigned, logging a
 * warning otherwise; SetCard does all the display work each time a card is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class TeamViewCardInfoBox : MonoBehaviour {
	public Text NameLabel;
	public Text LevelLabel;
	public Text SkillNameLabel;
	public Text SkillTypeLabel;
	public Text SkillDescLabel;
	public Text NoSkillDescLabel;

	public Text SprinterLabel;
	public Text ClimberLabel;
	public Text RouleurLabel;
	public Text BaroudeurLabel;

	public GameObject VerticalBar;

	public Sprite EvoPointFull;
	public Sprite EvoPointEmpty;
		
	public List<GameObject> LEvolutionPoint = new List<GameObject>();


	// For cards
	CardData Card;
	
	// Use this for initialization
	public void Start () {
		// Check if Evo prefab has already been added
		if ( LEvolutionPoint.Count != 6 )
		{
			Debug.LogWarning( "Please check evolution point list in prefab" );
			return;
		}

		if ( EvoPointFull == null )
		{
			Debug.LogWarning( "EvoPointFull sprite texture not assigned" );
			return;
		}

		if ( UIUtil.IsScreenRatio_9_16() )
		{
		}
	}
	
	public void SetCard( CardData card )
	{
		Card = card;

		// Name label
		NameLabel.text = Card.CardName;
		
		// Card details
		
		if ( Card.Skill != null && Card.Skill.ID != 0 )
		{
			// Skill name
			SkillNameLabel.text = Card.Skill.Name;
			
			// Skill type
			string type = Localization.Get( "SKILL_LEADER" );
			// Any skill type other than Active or Passive keeps the leader text fetched above.
			if (Card.Skill.Type == CardSkill.SkillType.Active)
            {
                type = Localization.Get( "SKILL_ACTIVE" );
            }
            else if (Card.Skill.Type == CardSkill.SkillType.Passive)
            {
                type = Localization.Get( "SKILL_PASSIVE" );
            }
			SkillTypeLabel.text = type;
			
			// Skill description
			SkillDescLabel.text = Card.SkillDescription;
			NoSkillDescLabel.gameObject.SetActive( false );
			VerticalBar.SetActive ( true );
		}
		else
		{
			SkillNameLabel.text = string.Empty;
			SkillTypeLabel.text = string.Empty;
			SkillDescLabel.text = string.Empty;
			NoSkillDescLabel.gameObject.SetActive( true );
			VerticalBar.SetActive ( false );
		}
		
		// Level
		string levelString = Localization.Get( "CARD_LEVEL" ) + "\n<size=28>{0}</size>/{1}";
		LevelLabel.text = string.Format( levelString, Card.trainingLevel, CardData.GetMaxTrainingLevelForRarity ( Card.CardRarity ) );
		
		// Attributes
		var sprinter = Card.GetTrueStat( CardData.StatType.SPRINTER ).ToString();
		var climber = Card.GetTrueStat( CardData.StatType.CLIMBER ).ToString();
		var routuler = Card.GetTrueStat( CardData.StatType.ROULEUR ).ToString();
		var baroudeur = Card.GetTrueStat( CardData.StatType.BAROUDEUR ).ToString();

		SprinterLabel.text = sprinter;
		ClimberLabel.text = climber;
		RouleurLabel.text = routuler;
		BaroudeurLabel.text = baroudeur;
		
		// Evo
		int evoCount = Card.evolutionLevel;
		
		// The first evoMax points are shown and the rest hidden; LEvolutionPoint is indexed up to
		// evoMax - 1 without a check, so it must hold at least that many entries.
		int evoMax = CardData.GetMaxEvolutionsAvailableForRarity ( Card.StaticData.rarity );
		
		int _index = 0;
		
		// Activate/ Deactivate Points
		for ( _index = 0; _index < evoMax; _index++ )
		{
			LEvolutionPoint[_index].SetActive( true );
		}
		
		for ( _index = evoMax; _index < LEvolutionPoint.Count; _index++ )
		{
			LEvolutionPoint[_index].SetActive( false );
		}
		// Clamping keeps evoMax - evoCount at zero or more, so neither sprite loop indexes below
		// zero.
		evoCount = Math.Min (evoCount, evoMax);
		
		if(evoCount == 0 || evoMax== 0)
		{
		}
		else
		{
			for( _index = 1; _index < evoCount+1 ; _index++ )
			{
				// This reduces to evoMax - _index, so full points fill from the last shown point
				// backward: with evoMax 4 and evoCount 1, only index 3 is full.
				int myIndex = LEvolutionPoint.Count - (LEvolutionPoint.Count - evoMax) - _index;
				
				Image currentPointImage = LEvolutionPoint[myIndex].GetComponent<Image>();
				currentPointImage.sprite = EvoPointFull;
				
			}
			
		}
		
		
		for( _index = evoCount; _index < evoMax; _index++ )
		{
			// This is _index - evoCount, so points 0 to evoMax - evoCount - 1 get the empty
			// sprite; with evoMax 4 and evoCount 1 that is indexes 0, 1 and 2.
			int myIndex = -(evoCount - _index);
			
			Image currentPointImage = LEvolutionPoint[myIndex].GetComponent<Image>();
			currentPointImage.sprite = EvoPointEmpty;
		}


	}


}
