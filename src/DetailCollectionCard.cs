/*
 * Extends the collection card with a detailed layout. SetCardSpecificAssets shows only the panel
 * and bottom panel for the card's rarity, points CardName at that panel's name text, lights the
 * evolution points and can spawn an info box. The other methods drive battle presentation: adding
 * skill bonuses to the shown stats, animating a critical-moment stat change, colouring the stats
 * in play and pulsing the latest evolution point. LEvolutionPoint is filled by
 * SetCardSpecificAssets and read by PlayEvoStarAnim_Coroutine, so that setup must run first.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

public class DetailCollectionCard : CollectionCard 
{
	#region Specific UI Interfaces
	public GameObject Specific_C;
	public GameObject Specific_UC;
	public GameObject Specific_R;
	public GameObject Specific_SR;
	public GameObject Specific_UR;
	public GameObject Specific_L;
	public GameObject Specific_E;
	public GameObject Specific_C_BottomPanel;
	public Text Specific_C_NameText;
	public GameObject Specific_UC_BottomPanel;
	public Text Specific_UC_NameText;
	public GameObject Specific_R_BottomPanel;
	public Text Specific_R_NameText;
	public GameObject Specific_SR_BottomPanel;
	public Text Specific_SR_NameText;
	public GameObject Specific_UR_BottomPanel;
	public Text Specific_UR_NameText;
	public GameObject Specific_L_BottomPanel;
	public Text Specific_L_NameText;
	public GameObject Specific_E_BottomPanel;
	public Text Specific_E_NameText;

	/// <summary>
	/// Only checked for null: when it is unassigned, SetCardSpecificAssets stops before setting up
	/// the evolution points and the info box.
	/// </summary>
	public Sprite EvoPointFull;
	/// <summary>
	/// Children of the current rarity panel whose names start with "EvolvePoint_", in transform
	/// order; rebuilt on every SetCardSpecificAssets call.
	/// </summary>
	public List<GameObject> LEvolutionPoint = new List<GameObject> ();

	public bool HasInfoBox = true;
	public GameObject InfoBoxPrefab;
	/// <summary>
	/// Reference to the most recent info box; each qualifying SetCardSpecificAssets call creates a
	/// new instance and replaces this reference.
	/// </summary>
	private DetailViewCardInfoBox infoBox;

	public DetailViewCardInfoBox InfoBox { get { return infoBox; } }

	#endregion
	/// <summary>
	/// Hides every rarity panel before enabling the one that matches CardRarity, so a reused card
	/// never shows two at once; a rarity outside the seven cases leaves them all hidden.
	/// </summary>
	protected override void SetCardSpecificAssets()
	{
		Specific_C.SetActive (false);
		Specific_UC.SetActive (false);
		Specific_R.SetActive (false);
		Specific_SR.SetActive (false);
		Specific_UR.SetActive (false);
		Specific_L.SetActive (false);
		Specific_E.SetActive (false);

		switch (cardData.CardRarity) 
		{
		case CardRarity.Common:
			Specific_C.SetActive (true);
			break;
		case CardRarity.Uncommon:
			Specific_UC.SetActive (true);
			break;
		case CardRarity.Rare:
			Specific_R.SetActive (true);
			break;
		case CardRarity.Super_Rare:
			Specific_SR.SetActive (true);
			break;
		case CardRarity.Ultra_Rare:
			Specific_UR.SetActive (true);
			break;
		case CardRarity.Legendary:
			Specific_L.SetActive (true);
			break;
		case CardRarity.Epic:
			Specific_E.SetActive (true);
			break;
		}

		if (SelectIcon != null)
		{
			SelectIcon.SetActive (false);
			// The select icon shows only when the card has a deck slot, meaning indexInDeck
			// differs from NOT_IN_DECK_INDEX.
			if (cardData.indexInDeck != CardData.NOT_IN_DECK_INDEX) 
			{
				SelectIcon.SetActive (true);
			}
		}


		Specific_C_BottomPanel.SetActive (false);
		Specific_UC_BottomPanel.SetActive (false);
		Specific_R_BottomPanel.SetActive (false);
		Specific_SR_BottomPanel.SetActive (false);
		Specific_UR_BottomPanel.SetActive (false);
		Specific_L_BottomPanel.SetActive (false);
		Specific_E_BottomPanel.SetActive (false);

		switch (cardData.CardRarity) 
		{
		case CardRarity.Common:
			Specific_C_BottomPanel.SetActive (true);
			break;
		case CardRarity.Uncommon:
			Specific_UC_BottomPanel.SetActive (true);
			break;
		case CardRarity.Rare:
			Specific_R_BottomPanel.SetActive (true);
			break;
		case CardRarity.Super_Rare:
			Specific_SR_BottomPanel.SetActive (true);
			break;
		case CardRarity.Ultra_Rare:
			Specific_UR_BottomPanel.SetActive (true);
			break;
		case CardRarity.Legendary:
			Specific_L_BottomPanel.SetActive (true);
			break;
		case CardRarity.Epic:
			Specific_E_BottomPanel.SetActive (true);
			break;
		}

		// Defaults to the Common panel, so for an unmatched rarity the Common panel's points are
		// scanned and CardName keeps its previous value.
		GameObject CurrentRarityPanel = Specific_C;
		switch (cardData.CardRarity) 
		{
		case CardRarity.Common:
			CurrentRarityPanel = Specific_C;
			CardName = Specific_C_NameText;
			break;
		case CardRarity.Uncommon:
			CurrentRarityPanel = Specific_UC;
			CardName = Specific_UC_NameText;
			break;
		case CardRarity.Rare:
			CurrentRarityPanel = Specific_R;
			CardName = Specific_R_NameText;
			break;
		case CardRarity.Super_Rare:
			CurrentRarityPanel = Specific_SR;
			CardName = Specific_SR_NameText;
			break;
		case CardRarity.Ultra_Rare:
			CurrentRarityPanel = Specific_UR;
			CardName = Specific_UR_NameText;
			break;
		case CardRarity.Epic:
			CurrentRarityPanel = Specific_E;
			CardName = Specific_E_NameText;
			break;
		case CardRarity.Legendary:
			CurrentRarityPanel = Specific_L;
			CardName = Specific_L_NameText;
			break;
		}

		// Returning here also skips the evolution points and the info box, not only the sprite.
		if (EvoPointFull == null) 
		{
			Debug.LogWarning ("EvoPointFull sprite texture not assigned");
			return;
		}

		// Cleared before refilling so that points from a previously shown rarity panel are not
		// kept.
		LEvolutionPoint.Clear ();
		foreach (Transform child in CurrentRarityPanel.transform) {
			if (child.gameObject.name.StartsWith ("EvolvePoint_")) 
			{
				LEvolutionPoint.Add (child.gameObject);
			}
		}

		int EvoLevel = cardData.evolutionLevel;
		// The cap comes from StaticData.rarity, while the panels above are chosen from CardRarity.
		int MaxEvo = CardData.GetMaxEvolutionsAvailableForRarity (cardData.StaticData.rarity);

		// Show all evolutions that are available for this card.
		//-----------------------------------------------------
		int i = 0;
		// Points past the cap are hidden; for example, with 5 points and MaxEvo 3, indices 0 to 2
		// show and 3 to 4 hide.
		for (i = 0; i < LEvolutionPoint.Count; ++i) 
		{
			if (i < MaxEvo) 
			{
				LEvolutionPoint[i].SetActive (true); 
			}
			else 
			{
				LEvolutionPoint[i].SetActive (false); 
			}
		}

		// Check that the evo level is not above the max
		//-----------------------------------------------------
		if (MaxEvo != 0) 
		{
			// Clamps the level to the cap, so evolutionLevel 4 with MaxEvo 3 fills three points;
			// each point's first child is treated as its fill.
			EvoLevel = Math.Min (EvoLevel, MaxEvo);

			// Show the number corresponding the evo level attained.
			//-----------------------------------------------------
			for (i = 0; i < EvoLevel; ++i) 
			{
				LEvolutionPoint[i].transform.GetChild(0).gameObject.SetActive (true); 
			}
		
			// Hide the fill of the evolutions not attained yet.
			//-----------------------------------------------------
			for (i = EvoLevel; i < MaxEvo; ++i) 
			{
				// Guards the case where MaxEvo exceeds the number of points found on the panel.
				if ( i < LEvolutionPoint.Count ) 
				{
					LEvolutionPoint[i].transform.GetChild(0).gameObject.SetActive (false); 
				}
			}
		}
		// Display Info panel
		//-----------------------------------------------------
		if (HasInfoBox && InfoBoxPrefab != null) 
		{
			GameObject infoBoxGO = Instantiate (InfoBoxPrefab) as GameObject;
			// The prefab's local position is read before reparenting and written back afterwards,
			// with scale reset to one, because SetParent without a second argument keeps the world
			// transform and would change the local values.
			Vector3 localPosition = infoBoxGO.transform.localPosition;
			infoBoxGO.transform.SetParent (transform);
			infoBoxGO.transform.localScale = Vector3.one; 
			infoBoxGO.transform.localPosition = localPosition; 

			infoBox = infoBoxGO.GetComponent<DetailViewCardInfoBox> ();
			infoBox.SetCard (cardData);
		}
	}

	/// <summary>
	/// Adds a bonus to each of the four stats only when the trial data reports a skill bonus; each
	/// stat gets the all-stats bonus plus its own.
	/// </summary>
	public void UpdateStatsWithSkillBonus(CardDataForTrial cardDataForTrial)
	{
		if (cardDataForTrial.HasSkillBonus ()) 
		{
			AddStatValue (CardData.StatType.SPRINTER, GetSkillBonus (cardDataForTrial, CardData.StatType.SPRINTER));
			AddStatValue (CardData.StatType.CLIMBER, GetSkillBonus (cardDataForTrial, CardData.StatType.CLIMBER));
			AddStatValue (CardData.StatType.BAROUDEUR, GetSkillBonus (cardDataForTrial, CardData.StatType.BAROUDEUR));
			AddStatValue (CardData.StatType.ROULEUR, GetSkillBonus (cardDataForTrial, CardData.StatType.ROULEUR));
		}
	}

	/// <summary>
	/// Example: SkillBonus_AllStats 2 and SkillBonus_Sprint 3 give 5 for SPRINTER. BAROUDEUR pairs
	/// with Stunt and ROULEUR with Ride; any other stat type gets 0.
	/// </summary>
	private float GetSkillBonus(CardDataForTrial cardDataForTrial, CardData.StatType statType)
	{
		switch (statType) 
		{
		case CardData.StatType.SPRINTER:
			return cardDataForTrial.SkillBonus_AllStats + cardDataForTrial.SkillBonus_Sprint;

		case CardData.StatType.CLIMBER:
			return cardDataForTrial.SkillBonus_AllStats + cardDataForTrial.SkillBonus_Climb;

		case CardData.StatType.BAROUDEUR:
			return cardDataForTrial.SkillBonus_AllStats + cardDataForTrial.SkillBonus_Stunt;

		case CardData.StatType.ROULEUR:
			return cardDataForTrial.SkillBonus_AllStats + cardDataForTrial.SkillBonus_Ride;

		default:
			return 0;
		}
	}

	/// <summary>
	/// Starts from the trial's stat value plus the skill bonus truncated to int, then animates the
	/// shown number up by offset over animationTime seconds. For example, sprint 40, bonus 2.7 and
	/// offset 5 animate from 42 to 47. A stat type outside the four cases animates SprinterStat
	/// starting at 0.
	/// </summary>
	public void ApplyCriticalMomentOffset(CardDataForTrial cardDataForTrial, CardData.StatType statType, int offset, float animationTime)
	{
		int statValue = 0;
		Text statTextObject = SprinterStat;

		switch (statType) 
		{
		case CardData.StatType.SPRINTER:
			statValue = cardDataForTrial.GetStatSprinterValue();
			statTextObject = SprinterStat;
			break;

		case CardData.StatType.CLIMBER:
			statValue = cardDataForTrial.GetStatClimberValue();
			statTextObject = ClimberStat;
			break;

		case CardData.StatType.BAROUDEUR:
			statValue = cardDataForTrial.GetStatBaroudeurValue();
			statTextObject = BaroudeurStat;
			break;

		case CardData.StatType.ROULEUR:
			statValue = cardDataForTrial.GetStatRouleurValue();
			statTextObject = RouleurStat;
			break;
		}

		if (cardDataForTrial.HasSkillBonus ()) 
		{
			statValue += (int)GetSkillBonus (cardDataForTrial, statType);
		}

		StartCoroutine(AnimateCriticalMomentStatFromTo(statTextObject, statValue, offset, animationTime));
	}

	/// <summary>
	/// Every branch writes just the number, so the sign of bonus does not change the text.
	/// </summary>
	void SetCriticalMomentStatText(Text statText, int value, int bonus)
	{
		if (bonus > 0) 
		{
			statText.text = string.Format ("{0}", value);
		} 
		else if ( bonus < 0 ) 
		{
			statText.text = string.Format ("{0}", value);
		} 
		else 
		{
			statText.text = value.ToString ();
		}
	}

	/// <summary>
	/// Each frame shows from plus the elapsed fraction of bonus, truncated toward zero; for
	/// example, bonus 10 at half the time shows from + 5. The call after the loop lands exactly on
	/// from + bonus, even when the last frame stopped short of it.
	/// </summary>
	IEnumerator AnimateCriticalMomentStatFromTo(Text statText, int from, int bonus, float animationTime)
	{
		float timer = 0;

		while (timer <= animationTime) 
		{	
			int currentBonus = (int)(Mathf.InverseLerp (0, animationTime, timer) * bonus);
			SetCriticalMomentStatText (statText, from + currentBonus, currentBonus);

			timer += Time.deltaTime;
			yield return null;
		}

		SetCriticalMomentStatText (statText, from + bonus, bonus);
	}

	/// <summary>
	/// Resets all four stat texts to the inactive colour, then highlights the battle stat and, in
	/// two-stat battles, the second stat, each coloured by whether the selected player card boosts
	/// it.
	/// </summary>
	public void HighlightStatFromBattleConfig(CardBattleConfiguration battleConfiguration, CardRepresentationForBattle selectedPlayerCard)
	{ 
		SprinterStat.color = CardRepresentationForBattle_Stat.StatInactiveColor;
		ClimberStat.color = CardRepresentationForBattle_Stat.StatInactiveColor;
		RouleurStat.color = CardRepresentationForBattle_Stat.StatInactiveColor;
		BaroudeurStat.color = CardRepresentationForBattle_Stat.StatInactiveColor;

		CardRepresentationForBattle_Stat.BoostState stateBoost = selectedPlayerCard.IsStatBoosted (battleConfiguration.battleStat);
		HighlightStat (battleConfiguration.battleStat, stateBoost);

		if (battleConfiguration.battleWithTwoStats) 
		{
			stateBoost = selectedPlayerCard.IsStatBoosted (battleConfiguration.battleSecondStat);
			HighlightStat (battleConfiguration.battleSecondStat, stateBoost);
		}
	}

	/// <summary>
	/// NORMAL uses the active colour, while UP and DOWN use the boost colours; if both battle stats
	/// are the same, the second call overwrites the first.
	/// </summary>
	private void HighlightStat(CardData.StatType stat, CardRepresentationForBattle_Stat.BoostState boostState = CardRepresentationForBattle_Stat.BoostState.NORMAL)
	{
		Color statHighlightColor = CardRepresentationForBattle_Stat.StatActiveColor;
		if (boostState == CardRepresentationForBattle_Stat.BoostState.UP) 
		{
			statHighlightColor = CardRepresentationForBattle_Stat.statBoostUpColor;
		} 
		else if (boostState == CardRepresentationForBattle_Stat.BoostState.DOWN) 
		{
			statHighlightColor = CardRepresentationForBattle_Stat.statBoostDownColor;
		}


		switch (stat) 
		{
		case CardData.StatType.SPRINTER: 
			SprinterStat.color = statHighlightColor;
			break;

		case CardData.StatType.CLIMBER: 
			ClimberStat.color = statHighlightColor;
			break;

		case CardData.StatType.ROULEUR: 
			RouleurStat.color = statHighlightColor;
			break; 

		case CardData.StatType.BAROUDEUR: 
			BaroudeurStat.color = statHighlightColor;
			break;
		}
	}

	/// <summary>
	/// Pulses the point for the current evolution level: the point is hidden for 0.5 s and then
	/// shown, scaled to 2.5x over 0.25 s, held for 0.5 s and scaled back to 1 over 0.25 s. Level 0
	/// does nothing.
	/// </summary>
	public IEnumerator PlayEvoStarAnim_Coroutine()
	{
		int evoLevel = cardData.evolutionLevel;

		if ( evoLevel != 0 )
		{
			float _Timer = 0.5f;

			// The level is 1-based, so evoLevel 3 selects index 2, the third point.
			GameObject go = LEvolutionPoint[evoLevel-1];
			go.SetActive( false );

			yield return new WaitForSeconds( _Timer );

			go.SetActive( true );

			LeanTween.scale( go.GetComponent<RectTransform>(), Vector3.one * 2.5f, .25f ).setEase( LeanTweenType.easeOutQuad );
			yield return new WaitForSeconds(  _Timer );

			LeanTween.scale( go.GetComponent<RectTransform>(), Vector3.one , .25f ).setEase( LeanTweenType.easeInQuad );
			yield return new WaitForSeconds(  .25f );
		}
	}
}
