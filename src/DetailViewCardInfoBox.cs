/*
 * Fills an info panel for one card with its experience text and gauge, level, nationality and
 * skill. SetCard stores the card, so it must run before UpdateLevelLabel or SetXpGaugeValue with
 * updateLabel true, because both read the stored card.
 */
using UnityEngine;
using UnityEngine.UI;

public class DetailViewCardInfoBox : MonoBehaviour {
	#region Specific UI Interfaces
	public Text LevelLabel;						
	public Text SkillNameLabel;					
	public Text SkillTypeLabel;					
	public Text SkillDescLabel;					
	public Text NoSkillDescLabel;
	public Text ExperienceLabel;				
	public Text NationalityLabel;				
	public Image XpGaugeFill;	

	public GameObject VerticalLine;
	#endregion
	#region private attributes
	private CardData cardData;
	#endregion

	#region Unity Functions
	public void Start () 
	{
	}
	#endregion

	#region Interface functions

	public void SetCard(CardData card)
	{
		cardData = card;

		float	Experience = cardData.experience;
		float	XPMax = CardData.GetXPNeededForNextLevel (cardData.trainingLevel);

		// Shows raw experience against the amount needed for the next training level.
		ExperienceLabel.text = Localization.Get ("CARD_EXPERIENCE") + " : " + Experience.ToString () + " / " + XPMax.ToString ();

		// Level Label
		//-------------
		UpdateLevelLabel ();
	



		// Nationality Label
		//-------------
		NationalityLabel.text = cardData.Nationality;


		// Skill
		//-------------
		if(cardData.Skill != null && cardData.Skill.ID != CardSkill.SkillId.None)
		{
			// A skill counts only when it exists and its ID is not None; otherwise all three skill
			// labels are blanked and the no-skill text is shown.
			SkillNameLabel.text = cardData.Skill.Name;

			SkillTypeLabel.text = cardData.Skill.GetSkillTypeStr ();

			SkillDescLabel.text = cardData.SkillDescription;
			NoSkillDescLabel.gameObject.SetActive (false);
			if (VerticalLine != null) {
				VerticalLine.SetActive (true);
			}
		}
		else
		{
			SkillNameLabel.text = string.Empty;
			
			SkillTypeLabel.text = string.Empty;
			
			SkillDescLabel.text = string.Empty;
			NoSkillDescLabel.gameObject.SetActive (true);
			if (VerticalLine != null) 
			{
				VerticalLine.SetActive (false);
			}
		}

		// For example, 150 experience out of 300 gives a ratio of 0.5.
		SetXpGaugeValue (Experience / XPMax, false);
	}

	public void SetXpGaugeValue(float ratio, bool updateLabel = false)
	{
		if (XpGaugeFill == null) 
		{
			return;
		}

		Vector2 anchorXPMax = XpGaugeFill.rectTransform.anchorMax;
		// The gauge's length follows the fill's right anchor, so a ratio of 0.5 places that edge
		// halfway across the parent.
		anchorXPMax.x = ratio;
		XpGaugeFill.rectTransform.anchorMax = anchorXPMax;

		if (updateLabel) 
		{
			float XPMax = CardData.GetXPNeededForNextLevel (cardData.trainingLevel);


			// Turns the ratio back into experience points, floored; for example, ratio 0.4 with
			// XPMax 250 gives 100.
			int XpPercent = Mathf.FloorToInt (ratio * XPMax);
			ExperienceLabel.text = Localization.Get ("CARD_EXPERIENCE") + " : " + XpPercent.ToString () + " / " + XPMax.ToString ();
		}
	}

	public void UpdateLevelLabel ()
	{
		// The current level is drawn larger through a rich-text size tag, followed by the maximum
		// training level for the card's rarity.
		string levelLabelFormat = Localization.Get ("CARD_LEVEL") + "\n<size=28>{0}</size>/{1}";
		LevelLabel.text = string.Format (levelLabelFormat, cardData.trainingLevel, CardData.GetMaxTrainingLevelForRarity(cardData.CardRarity));
	}

	#endregion
}
