/*
 * Drives the on-screen card used in a battle. It takes card data (a CardDataForTrial, added on the
 * fly from a plain CardData when needed) and fills in the name, image, rarity border, four stat
 * widgets and evolution pips. It then lays out, highlights and boosts those stat widgets as the
 * battle configuration, skill bonuses and setup boosts arrive. Awake must run first: it caches the
 * evolution slot objects and hands this card to the four stat widgets. Most later methods read
 * cardDataForTrial without a null check, so an InitWith call must come before them. Battle values
 * are read back from the stat widgets, and clicks become onCardSelected only for pickable, usable
 * cards.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

/// <summary>
/// In the Unity editor, clicking any child of this object in the scene view selects this object
/// instead.
/// </summary>
[SelectionBase]
public class CardRepresentationForBattle : MonoBehaviour, IPointerClickHandler
{
	[Header("Animation")]
	public Shaking shaking;
	
	[Header("Graphic Display")]
	public Text cardNameDisplay;
	public RectTransform cardStatsParent;
	public Image CardImage;

	[Header("Border")]
	public Image borderImage;
	public Sprite borderForCommon;
	public Sprite borderForUncomon;
	public Sprite borderForRare;

	[Header("Stats")]
	public CardRepresentationForBattle_Stat statSprinter;
	public CardRepresentationForBattle_Stat statClimber;
	public CardRepresentationForBattle_Stat statBaroudeur;
	public CardRepresentationForBattle_Stat statRouleur;

	[Header("FX")]
	public GameObject winningTeamFX;
	public GameObject losingTeamFX;

	public Image	darkOverlay;

	public delegate void CardSelected(CardRepresentationForBattle crfb);

	public event CardSelected			onCardSelected;

	/// <summary>
	/// Set only by the InitWith methods; OnPointerClick ignores clicks while it is false.
	/// </summary>
	private bool						pickable = false;

	
	private CardDataForTrial _cardDataForTrial = null;
	/// <summary>
	/// Written only through InitWithCardDataForTrial; many public methods below dereference it
	/// without checking for null.
	/// </summary>
	public CardDataForTrial		cardDataForTrial {
		get { 
			return _cardDataForTrial;
		}
		protected set { 
			_cardDataForTrial = value;
		}
	}

	// Graphic Objects related for Stats
	public RectTransform basePlaceholder = null;
	public bool IsOpponent = false;

	public Sprite PlayerEvoPointFull;
	public Sprite PlayerEvoPointEmpty;
	public Sprite OpponentEvoPointFull;
	public Sprite OpponentEvoPointEmpty;
	public GameObject PlayerGao;
	public GameObject OpponentGao;

	/// <summary>
	/// Never reassigned, so it stays at one; it is the row scale for the out-of-battle layout and
	/// the baseline in the highlight height formulas.
	/// </summary>
	private Vector3 statNormalScale = Vector3.one;
	public Vector3 statHighlightScale = Vector3.one;
	/// <summary>
	/// Height of one stat row at normal scale; every layout method steps its running y offset
	/// downward by multiples of this.
	/// </summary>
	public float statHeightAtNormalScale = 32f;
	
	/// <summary>
	/// InitEvoSlots runs with whatever IsOpponent holds at this point; SetIsOpponent reruns it
	/// later when the side changes.
	/// </summary>
	public void Awake() {
		InitEvoSlots();

		statSprinter.Init(this);
		statClimber.Init(this);
		statRouleur.Init(this);
		statBaroudeur.Init(this);
		
		// Cached from this same GameObject; StartWaitAnim and EndWaitAnim use it with no null
		// check.
		waitAnimTween = GetComponent<TweenForUi>();
	}
	
	/// <summary>
	/// Switches which group is visible and rebuilds the slot list from the newly active group. Slot
	/// sprites are not repainted here; that happens in InitEvolutionData, which reads IsOpponent.
	/// </summary>
	public void SetIsOpponent(bool isOpponent)
	{
		IsOpponent = isOpponent;
		PlayerGao.SetActive(!isOpponent);
		OpponentGao.SetActive(isOpponent);
		InitEvoSlots();
	}

	private List<GameObject> LEvolutionPoint = new List<GameObject>();
	private void InitEvoSlots()
	{
		// Clearing first keeps repeated calls from piling up more than four entries.
		LEvolutionPoint.Clear();
		GameObject gao = IsOpponent ? OpponentGao : PlayerGao;
		for (int i = 0; i < 4; i++)
		{
			// Slots are looked up by child names EvoSlot_1 to EvoSlot_4, so each of those names
			// must exist under the group.
			GameObject gaoLvlEvoPoint = gao.transform.FindChild("EvoSlot_"+(i+1).ToString()).gameObject;
			LEvolutionPoint.Add(gaoLvlEvoPoint);

	    }
	}
	
	/// <summary>
	/// Reuses the CardDataForTrial already held; only when none is held does it add a new component
	/// to this GameObject. Repeated calls therefore re-initialize the same component.
	/// </summary>
	public void InitWithCardData(CardData cardData, bool isPickable) {

		// To support old methods (when we were still creating a card data from a a card data, we need to create a CardDataForTrial component
		CardDataForTrial cdft = cardDataForTrial;
		if (cdft == null)
		{
			cdft = gameObject.AddComponent<CardDataForTrial>();
		}
		cdft.InitWithCardData(cardData);

		InitWithCardDataForTrial(cdft, isPickable);

	}

	/// <summary>
	/// With a null cdft, only the shaking medians and the pickable flag change; the display is left
	/// as it was and the object is not activated.
	/// </summary>
	public void InitWithCardDataForTrial(CardDataForTrial cdft, bool isPickable) {

		if(shaking != null) {
			// Captures the current pose as the rest pose that shaking oscillates around.
			shaking.SetMediansFromAnimatedTransform();
		}
		pickable = isPickable;
        if (cdft != null) {
			cardDataForTrial = cdft;
            if (cardNameDisplay != null) {
				cardNameDisplay.text = cardDataForTrial.cardName;
            }

			// Position the card in the battle display to correspond to usability
			AdaptDisplayToUsability(((cardDataForTrial.IsUsable())));

			// The usability call just above passes no fade duration, so the dark overlay is set
			// instantly rather than faded.
			if(CardImage!=null)
			{
				// The image name comes from the underlying CardData. The field is passed by ref,
				// so the loader can assign the Image it works on back into CardImage.
				BaseCollectionCard.LoadImageFromResources(ref CardImage, cardDataForTrial.GetCardData().ImageName, BaseCollectionCard.CardSize.S);
			}

			if(borderImage!=null)
			{
				if(cardDataForTrial.GetCardData() != null)
				{
				    CardRarity rarity = cardDataForTrial.GetCardData().CardRarity;
				
							// Any rarity other than Uncommon or Rare, including values added
							// later, falls back to the common border.
							switch(rarity)
							{
							case CardRarity.Common:
							borderImage.sprite=borderForCommon;
								break;
						

							case CardRarity.Uncommon:
							borderImage.sprite=borderForUncomon;
								break;
						

							case CardRarity.Rare:
							borderImage.sprite=borderForRare;
               
								break;
						

							default:
							borderImage.sprite=borderForCommon;
								break;
						
							}
				}
				else{ Debug.LogWarning("cardDataForTrial.GetCardData() is null");}
			}

            if (statSprinter != null) {

				
				// Passes false as the second argument, while SetDefaultStatsValue passes true for
				// the same values.
				statSprinter.SetValue(cardDataForTrial.GetStatSprinterValue(), false);

            }
            if (statClimber != null) {
				statClimber.SetValue(cardDataForTrial.GetStatClimberValue(), false);
            }
            if (statBaroudeur != null) {
				statBaroudeur.SetValue(cardDataForTrial.GetStatBaroudeurValue(), false);
            }
            if (statRouleur != null) {
				statRouleur.SetValue(cardDataForTrial.GetStatRouleurValue(), false);
            }


			// Depends on LEvolutionPoint having been filled by Awake or SetIsOpponent.
			InitEvolutionData();


            // The card is only activated once valid data has been applied.
            gameObject.SetActive(true);
        }
    }

	/// <summary>
	/// Re-sends the four base values with the flag set to true. It then turns the stats' parent
	/// object off and on, which runs OnDisable and OnEnable on it and its children.
	/// </summary>
	public void SetDefaultStatsValue()
	{
		statSprinter.SetValue(cardDataForTrial.GetStatSprinterValue(), true);
		statClimber.SetValue(cardDataForTrial.GetStatClimberValue(), true);
		statBaroudeur.SetValue(cardDataForTrial.GetStatBaroudeurValue(), true);
		statRouleur.SetValue(cardDataForTrial.GetStatRouleurValue(), true);

		statSprinter.transform.parent.gameObject.SetActive(false);
		statSprinter.transform.parent.gameObject.SetActive(true);
	}

	/// <summary>
	/// Shows one pip per evolution the rarity allows and fills as many as the card's evolution
	/// level. Example with four slots, a maximum of 3 and level 2: slots 0 to 2 are active and
	/// empty, slot 3 is hidden, then slots 0 and 1 get the full sprite. If the maximum is 0, every
	/// slot is hidden and the level is ignored.
	/// </summary>
	void InitEvolutionData()
	{
		int lvlEvol = cardDataForTrial.GetCardData().evolutionLevel;
		int nbEvoMaxAvailable = CardData.GetMaxEvolutionsAvailableForRarity(cardDataForTrial.GetCardData().StaticData.rarity);
			
		// init all Better Gao to Empty Sprite
		for (int i = 0; i < LEvolutionPoint.Count; i++)
		{
			if ( i <  nbEvoMaxAvailable )
			{
				LEvolutionPoint[i].SetActive(true);
				{
					LEvolutionPoint[i].GetComponent<Image>().sprite = IsOpponent ?  OpponentEvoPointEmpty :  PlayerEvoPointEmpty;
				}
			}
			else
			{
				LEvolutionPoint[i].SetActive(false);
			}
			
		}

		// Hides the last slot whenever the rarity allows fewer evolutions than there are slots.
		if (nbEvoMaxAvailable < LEvolutionPoint.Count)
		{
			LEvolutionPoint[LEvolutionPoint.Count-1].SetActive(false);
		}
		
		if (lvlEvol != 0 && nbEvoMaxAvailable != 0)
		{
			// Clamps the level to the maximum so no more pips fill than are shown; level 5 with
			// maximum 3 fills three.
			lvlEvol = System.Math.Min(lvlEvol, nbEvoMaxAvailable);
			for (int i = 0; i < lvlEvol; i++)
			{
				LEvolutionPoint[i].GetComponent<Image>().sprite = IsOpponent ?  OpponentEvoPointFull : PlayerEvoPointFull;
			}
		}
	}

	/// <summary>
	/// When enabling, it captures the rest pose only if shaking was off, so a mid-shake pose is
	/// never stored as the rest pose. When disabling, it snaps the transform back to that rest
	/// pose.
	/// </summary>
	public void SetShakingState(bool enableShaking)
	{
		if(shaking != null) {
			if(enableShaking) {
				if(!shaking.enabled) {
					shaking.SetMediansFromAnimatedTransform();
				}
				shaking.enabled = true;
			} else {
				shaking.enabled = false;
				shaking.SetAnimatedTransformFromMedians();
			}
		}
	}


	private TweenForUi waitAnimTween = null;
	public void StartWaitAnim()
	{
		waitAnimTween.enabled = true;
		// The start and end targets are sibling objects found by name under this card's parent;
		// Find yields null when a name is absent.
		waitAnimTween.startTransform = transform.parent.Find("CardWaitAnim Start") as RectTransform;
		waitAnimTween.endTransform = transform.parent.Find("CardWaitAnim End") as RectTransform;
		waitAnimTween.Animate();
	}
	
	public void EndWaitAnim()
	{
		// Only stops the tween; the component's enabled flag, set by StartWaitAnim, is left on.
		waitAnimTween.StopAnimate();
	}

	public void PlayWinningTeamFX(float duration)
	{
		if (winningTeamFX != null) {
			// The call matches the losing effect except for the last argument: -100 here against 0
			// there.
			StartCoroutine(UIUtil.PlayFX_Coroutine(GetFxPrefab(FxType.WinningTeam), GetComponent<RectTransform>(), duration, 0, -100f));
		}
	}
	
	public void PlayLosingTeamFX(float duration)
	{
		
		if (losingTeamFX != null) {
			StartCoroutine(UIUtil.PlayFX_Coroutine(GetFxPrefab(FxType.LosingTeam), GetComponent<RectTransform>(), duration, 0, 0f));
		}
	}

	public enum FxType{
		WinningTeam,
		LosingTeam,
	}

	private GameObject GetFxPrefab(FxType fxType){

		// Winning is the fallback; the switch only changes it for LosingTeam.
		GameObject res = winningTeamFX;

		switch(fxType){
			case FxType.WinningTeam:
				res = winningTeamFX;
				break;
			case FxType.LosingTeam:
				res = losingTeamFX;
				break;
		}

		return res;
	}

	#region SetBattleConfiguration
	/// <summary>
	/// Modifies the stats display depending on the current battle configuration
	/// </summary>
	/// <param name="battleConfiguration">
	/// A <see cref="CardBattleConfiguration"/>
	/// </param>
	/// <param name="animDuration">
	/// A <see cref="System.Single"/>
	/// </param>
	public void SetStatsDisplayFromBattleConfig(CardBattleConfiguration battleConfiguration, float animDuration = 0f, bool isOpponentCard = false)
	{
        // Unusable cards keep their current stat layout. For an opponent with hidden values, the
        // stats are hidden but the highlight layout below is still computed; nothing here shows
        // them again, so ShowStats has to be called separately.
        if (!cardDataForTrial.IsUsable())
            return;

		// Hide stat if any
		if(isOpponentCard && battleConfiguration.hideFoeCardValues)
		{
			HideStats();
		}
		
		if (battleConfiguration.battleWithTwoStats)
		{
			HighlightTwoStat(battleConfiguration.battleStat, battleConfiguration.battleSecondStat, animDuration);
		}
		else
		{
			HighlightOneStat(battleConfiguration.battleStat, animDuration);
		}
	}

#endregion

#region Control of stats visibility

	/// <summary>
	/// Shows the stats display
	/// </summary>
	public void ShowStats()
	{
		SetStatVisibility(true);
	}
	
	/// <summary>
	/// Hides the stats display
	/// </summary>
	public void HideStats()
	{
		SetStatVisibility(false);
	}
	
	protected void SetStatVisibility(bool visible)
	{
		// Without a stats parent, showing and hiding do nothing.
		if (cardStatsParent != null)
		{
			cardStatsParent.gameObject.SetActive(visible);
		}
	}

#endregion

#region Specific Events-triggered GUI updates

	/// <summary>
	/// Stacks the rows back at normal scale from y 0 downward. With a height of 32 the rows land at
	/// 0, -32, -64 and -96. A missing widget is skipped and takes up no row.
	/// </summary>
	public void AdaptDisplayToOutBattle(float animationDuration = 0f)
	{
		// The overlay is faded over the same duration as the row animation.
		AdaptDisplayToUsability(animationDuration);
		
		float stat_yOffset = 0f;
		if (statSprinter != null)
		{
			statSprinter.AdaptForOutBattle(stat_yOffset, statNormalScale, animationDuration);
			stat_yOffset -= statHeightAtNormalScale;
		}
		if (statClimber != null)
		{
			statClimber.AdaptForOutBattle(stat_yOffset, statNormalScale, animationDuration);
			stat_yOffset -= statHeightAtNormalScale;
		}
		if (statBaroudeur != null)
		{
			statBaroudeur.AdaptForOutBattle(stat_yOffset, statNormalScale, animationDuration);
			stat_yOffset -= statHeightAtNormalScale;
		}
		if (statRouleur != null)
		{
			statRouleur.AdaptForOutBattle(stat_yOffset, statNormalScale, animationDuration);
			stat_yOffset -= statHeightAtNormalScale;
		}
	}
	
	/// <summary>
	/// Adapts the color if the card is enabled for fighting
	/// </summary>
	public void AdaptDisplayToUsability(float fadeDuration = 0f)
	{
		// Does nothing until card data has been set.
		if (cardDataForTrial != null)
		{
			AdaptDisplayToUsability(cardDataForTrial.IsUsable(), fadeDuration);
		}
	}
	
	/// <summary>
	/// Fully opaque means unusable and fully transparent means usable.
	/// </summary>
	protected void AdaptDisplayToUsability(bool usable, float fadeDuration = 0f)
	{
		if (darkOverlay != null)
		{
			// For a fade, the overlay is activated first so the crossfade is visible. It stays
			// active at alpha 0 after fading to usable.
			if (fadeDuration > 0f)
			{
				darkOverlay.gameObject.SetActive(true);
				darkOverlay.CrossFadeAlpha((usable ? 0f : 1f), fadeDuration, false);
			}
			else
			{
				// Without a fade, alpha is set directly and the overlay is simply deactivated when
				// the card is usable.
				darkOverlay.canvasRenderer.SetAlpha(usable ? 0f : 1f);
				darkOverlay.gameObject.SetActive(!usable);
			}
		}
	}

	/// <summary>
	/// Resets the stats display in beginning
	/// </summary>
	private void ResetBoost(float animationDuration = 1f)
	{
		// Calls all four widgets directly, so all four must be assigned.
		statSprinter.ResetBoost(animationDuration);
		statClimber.ResetBoost(animationDuration);
		statBaroudeur.ResetBoost(animationDuration);
		statRouleur.ResetBoost(animationDuration);
	}

	/// <summary>
	/// Applies an offset to a given stat, in order to display the data on card
	/// </summary>
	/// <param name="statType">
	/// A <see cref="CardData.StatType"/>
	/// </param>
	/// <param name="offset">
	/// A <see cref="System.Int32"/>
	/// </param>
	public void ApplyCriticalMomentOffset(CardData.StatType statType, int offset)
	{
		// Apply change and update stat display
		switch (statType)
		{
		// Only the matching widget changes; an unknown stat type logs an error and leaves every
		// stat as it was.
		case CardData.StatType.SPRINTER:
			statSprinter.ApplyCriticalMomentOffset(offset);
			break;
		case CardData.StatType.CLIMBER:
			statClimber.ApplyCriticalMomentOffset(offset);
			break;
		case CardData.StatType.BAROUDEUR:
			statBaroudeur.ApplyCriticalMomentOffset(offset);
			break;
		case CardData.StatType.ROULEUR:
			statRouleur.ApplyCriticalMomentOffset(offset);
			break;
		default:
			Debug.LogError("Unknown stat : " + statType);
			break;
		}
	}

	/// <summary>
	/// Applies the skill bonus (decided by trial negociation) to the card
	/// </summary>
	/// <param name="battleConfiguration">
	/// A <see cref="CardBattleConfiguration"/>
	/// </param>
	/// <param name="animationDuration">
	/// A <see cref="System.Single"/>
	/// </param>
	public void ApplySkillBonusOnSetup(CardBattleConfiguration battleConfiguration, float animationDuration = 1f, bool forceUpdate = false)
	{
		// Apply bonus only if set
        if (forceUpdate || (cardDataForTrial.HasSkillBonus() && cardDataForTrial.IsUsable()))
		{
			// forceUpdate skips both the has-bonus and the usable checks. Each widget gets the
			// whole configuration and applies whatever part of it concerns its own stat.
			statSprinter.ApplySkillBonusOnCard(battleConfiguration, animationDuration);
			statClimber.ApplySkillBonusOnCard(battleConfiguration, animationDuration);
			statBaroudeur.ApplySkillBonusOnCard(battleConfiguration, animationDuration);
			statRouleur.ApplySkillBonusOnCard(battleConfiguration, animationDuration);
		}
	}

    /// <summary>
    /// Resets the skill bonus.
    /// Used after a skill has been triggered, to avoid conflicting with the skill's effect
    /// </summary>
    public void ResetSkillBonus()
    {
        // Zeroes all five bonus fields on the data only. No stat widget is updated here, so the
        // display changes only when the bonuses are applied again, for example through
        // ApplySkillBonusOnSetup with forceUpdate.
        cardDataForTrial.SkillBonus_AllStats = 0f;
        cardDataForTrial.SkillBonus_Sprint = 0f;
        cardDataForTrial.SkillBonus_Climb = 0f;
        cardDataForTrial.SkillBonus_Stunt = 0f;
        cardDataForTrial.SkillBonus_Ride = 0f;
    }

    /// <summary>
    /// Used with the KingOfThemountains skill
    /// Switch skill bonus from weakest stat to strongest stat
    /// </summary>
	public void SwitchStatsWithSkillBonus(CardData.StatType battleStat)
	{
        // Determine the weakest and the strongest stat
        CardData.StatType weakStat = cardDataForTrial.GetWeakestStat(battleStat);
        CardData.StatType strongStat = cardDataForTrial.GetStrongestStat(battleStat);

        // The delta comes from base values, not boosted ones. Example: weakest 40 and strongest 70
        // give a delta of 30. The weak stat's bonus becomes +30 and the strong stat's becomes -30,
        // so once applied the two values trade places.
        float weakStatValue = cardDataForTrial.GetBaseStatValue(weakStat);
        float strongStatValue = cardDataForTrial.GetBaseStatValue(strongStat);
        float deltaValueWeakToStrong = strongStatValue - weakStatValue;

        Debug.Log(string.Format("Switching weakStat {0} ({1})", weakStat.ToString(), weakStatValue.ToString()));
        Debug.Log(string.Format("with strongStat {0}({1})", strongStat.ToString(), strongStatValue.ToString()));

        // Both switches overwrite the per-stat bonus rather than adding to it, and
        // SkillBonus_AllStats is left as it is. If the weakest and strongest are the same stat,
        // the delta is 0 and that bonus ends at 0.
        switch (weakStat)
        {
            case CardData.StatType.SPRINTER:
                cardDataForTrial.SkillBonus_Sprint = deltaValueWeakToStrong;
                break;
            case CardData.StatType.CLIMBER:
                cardDataForTrial.SkillBonus_Climb = deltaValueWeakToStrong;
                break;
            case CardData.StatType.BAROUDEUR:
                cardDataForTrial.SkillBonus_Stunt = deltaValueWeakToStrong;
                break;
            case CardData.StatType.ROULEUR:
                cardDataForTrial.SkillBonus_Ride = deltaValueWeakToStrong;
                break;
        }
        switch (strongStat)
        {
            case CardData.StatType.SPRINTER:
                cardDataForTrial.SkillBonus_Sprint = -deltaValueWeakToStrong;
                break;
            case CardData.StatType.CLIMBER:
                cardDataForTrial.SkillBonus_Climb = -deltaValueWeakToStrong;
                break;
            case CardData.StatType.BAROUDEUR:
                cardDataForTrial.SkillBonus_Stunt = -deltaValueWeakToStrong;
                break;
            case CardData.StatType.ROULEUR:
                cardDataForTrial.SkillBonus_Ride = -deltaValueWeakToStrong;
                break;
        }
	}

    /// <summary>
    /// Determines whether a stat (sprint, climb, stunt or ride) has a positive or negative skill bonus
    /// </summary>
    /// <param name="type">
    /// A <see cref="CardData.StatType"/>
    /// </param>
    /// <returns>
    /// A <see cref="CardRepresentationForBattle_Stat.BoostState"/>
    /// </returns>
	public CardRepresentationForBattle_Stat.BoostState IsStatBoosted(CardData.StatType type)
	{
		// The all-stats bonus is added to the stat's own bonus and only the sign of the total
		// counts. Example: all-stats 5 and sprint -8 give -3, so SPRINTER reports DOWN. A type
		// outside the four cases is judged on the all-stats bonus alone.
		float skBonus = cardDataForTrial.SkillBonus_AllStats;
		switch(type)
		{
			case CardData.StatType.SPRINTER:
				skBonus += cardDataForTrial.SkillBonus_Sprint;
				break;
			case CardData.StatType.CLIMBER:
				skBonus += cardDataForTrial.SkillBonus_Climb;
				break;
			case CardData.StatType.BAROUDEUR:
				skBonus += cardDataForTrial.SkillBonus_Stunt;
				break;
			case CardData.StatType.ROULEUR:
				skBonus += cardDataForTrial.SkillBonus_Ride;
				break;
		}
		if (skBonus > 0)
        {
			return CardRepresentationForBattle_Stat.BoostState.UP;
		}
		else if (skBonus < 0)
        {
			return CardRepresentationForBattle_Stat.BoostState.DOWN;
		}
		else
		{
			return CardRepresentationForBattle_Stat.BoostState.NORMAL;
		}
	}
	
	/// <summary>
	/// Applies the self boost to the card
	/// </summary>
	public void ApplySelfBoostOnSetup(float animationDuration = 1f)
	{
		// The card boosts itself from its own data.
		ApplyBoostOnSetup(cardDataForTrial, animationDuration);
	}
	
	/// <summary>
	/// Applies the leader bonus on the card
	/// </summary>
	public void ApplyLeaderBoostOnSetup(CardDataForTrial leaderCardDataForTrial, float animationDuration = 1f)
	{
		// Same path as the self boost, but the boost comes from the leader's data.
		ApplyBoostOnSetup(leaderCardDataForTrial, animationDuration);
	}
	
	/// <summary>
	/// Applies a bonus to the card stats if conditions to this bonus are true
	/// </summary>
	protected void ApplyBoostOnSetup(CardDataForTrial cardDataForTrialForBoostOnSetup, float animationDuration = 1f)
	{
		// Nothing happens unless the source card has a setup power effect; each widget then
		// decides whether that boost applies to its stat.
		if (cardDataForTrialForBoostOnSetup.HasPowerEffectOnSetup())
		{

			statSprinter.ApplyBoostOfCard(cardDataForTrialForBoostOnSetup, animationDuration);
			statClimber.ApplyBoostOfCard(cardDataForTrialForBoostOnSetup, animationDuration);
			statBaroudeur.ApplyBoostOfCard(cardDataForTrialForBoostOnSetup, animationDuration);
			statRouleur.ApplyBoostOfCard(cardDataForTrialForBoostOnSetup, animationDuration);
		}
	}
	
	/// <summary>
	/// Applies effects to unfocus all stats but the one with st
	/// </summary>
	/// <param name="st">
	/// A <see cref="CardData.StatType"/>
	/// </param>
	public void HighlightOneStat(CardData.StatType st, float animationDuration = 0f)
	{
		// The unfocused scale is chosen so the four rows keep the height of four normal rows.
		// Example: height 32 and highlight scale 1.6 give a highlighted row of 51.2 and an
		// unfocused factor of (4 - 1.6) / 3 = 0.8, so 25.6 per row. That makes 51.2 + 3 × 25.6 =
		// 128 = 4 × 32. If st matches no widget, all four rows are unfocused and the stack comes
		// out shorter.
		float highlightedStatHeight = statHeightAtNormalScale * statHighlightScale.y;
		
		// Unfocused height is computed for having globally the same height as that of the normal display
		float unfocusedStatHeightMult = ((statNormalScale.y*4f) - (statHighlightScale.y * 1f)) / 3f;
		Vector3 unfocusedStatScale = new Vector3(unfocusedStatHeightMult, unfocusedStatHeightMult, 1f);
		float unfocusedStatHeight = unfocusedStatHeightMult * statHeightAtNormalScale;
		
		float stat_yOffset = 0f;
		if (statSprinter != null)
		{
			// The widget reports whether it is the highlighted one, and that choice decides how
			// far the next row moves down.
			if(statSprinter.AdaptForOneStatBattle(st, stat_yOffset, statHighlightScale, unfocusedStatScale, animationDuration))
			{
				stat_yOffset -= highlightedStatHeight;
			}
			else
			{
				stat_yOffset -= unfocusedStatHeight;
			}
		}
		if (statClimber != null)
		{
			if(statClimber.AdaptForOneStatBattle(st, stat_yOffset, statHighlightScale, unfocusedStatScale, animationDuration))
			{
				stat_yOffset -= highlightedStatHeight;
			}
			else
			{
				stat_yOffset -= unfocusedStatHeight;
			}
		}
		if (statBaroudeur != null)
		{
			if(statBaroudeur.AdaptForOneStatBattle(st, stat_yOffset, statHighlightScale, unfocusedStatScale, animationDuration))
			{
				stat_yOffset -= highlightedStatHeight;
			}
			else
			{
				stat_yOffset -= unfocusedStatHeight;
			}
		}
		if (statRouleur != null)
		{
			if(statRouleur.AdaptForOneStatBattle(st, stat_yOffset, statHighlightScale, unfocusedStatScale, animationDuration))
			{
				stat_yOffset -= highlightedStatHeight;
			}
			else
			{
				stat_yOffset -= unfocusedStatHeight;
			}
		}
	}
	
	/// <summary>
	/// Applies effects to unfocus all stats but the pair st1 and st2
	/// </summary>
	/// <param name="st1">
	/// A <see cref="CardData.StatType"/>
	/// </param>
	/// <param name="st2">
	/// A <see cref="CardData.StatType"/>
	/// </param>
	public void HighlightTwoStat(CardData.StatType st1, CardData.StatType st2, float animationDuration = 0f)
	{
		// Here two rows share the extra height: the factor is (4 - 2 × highlight) / 2. With
		// highlight 1.5 it is 0.5, so rows are 48 and 16 high and 2 × 48 + 2 × 16 = 128. A
		// highlight scale of 2 or more gives a factor of zero or less.
		float highlightedStatHeight = statHeightAtNormalScale * statHighlightScale.y;
		
		// Unfocused height is computed for having globally the same height as that of the normal display
		float unfocusedStatHeightMult = ((statNormalScale.y*4f) - (statHighlightScale.y * 2f)) / 2f;
		Vector3 unfocusedStatScale = new Vector3(unfocusedStatHeightMult, unfocusedStatHeightMult, 1f);
		float unfocusedStatHeight = unfocusedStatHeightMult * statHeightAtNormalScale;
		
		float stat_yOffset = 0f;
		if (statSprinter != null)
		{
			// Each widget decides whether it is one of the pair; if st1 equals st2, only one row
			// is highlighted and the stack no longer sums to four normal rows.
			if(statSprinter.AdaptForTwoStatBattle(st1, st2, stat_yOffset, statHighlightScale, unfocusedStatScale, animationDuration))
			{
				stat_yOffset -= highlightedStatHeight;
			}
			else
			{
				stat_yOffset -= unfocusedStatHeight;
			}
		}
		if (statClimber != null)
		{
			if(statClimber.AdaptForTwoStatBattle(st1, st2, stat_yOffset, statHighlightScale, unfocusedStatScale, animationDuration))
			{
				stat_yOffset -= highlightedStatHeight;
			}
			else
			{
				stat_yOffset -= unfocusedStatHeight;
			}
		}
		if (statBaroudeur != null)
		{
			if(statBaroudeur.AdaptForTwoStatBattle(st1, st2, stat_yOffset, statHighlightScale, unfocusedStatScale, animationDuration))
			{
				stat_yOffset -= highlightedStatHeight;
			}
			else
			{
				stat_yOffset -= unfocusedStatHeight;
			}
		}
		if (statRouleur != null)
		{
			if(statRouleur.AdaptForTwoStatBattle(st1, st2, stat_yOffset, statHighlightScale, unfocusedStatScale, animationDuration))
			{
				stat_yOffset -= highlightedStatHeight;
			}
			else
			{
				stat_yOffset -= unfocusedStatHeight;
			}
		}
	}
	
	/// <summary>
	/// Gets the Battle value of the stat
	/// </summary>
	/// <param name="st">
	/// A <see cref="CardData.StatType"/>
	/// </param>
	/// <returns>
	/// A <see cref="System.Int32"/>
	/// </returns>
	public int GetSingleStatBattleValue(CardData.StatType st)
	{
		return GetBattleValueForStat(st);
	}
	
	/// <summary>
	/// Gets the final value of two stats, symbolizing a team battle result
	/// </summary>
	/// <param name="st1">
	/// A <see cref="CardData.StatType"/>
	/// </param>
	/// <param name="st2">
	/// A <see cref="CardData.StatType"/>
	/// </param>
	/// <returns>
	/// A <see cref="System.Int32"/>
	/// </returns>
	public int GetCoupleStatsBattleValue(CardData.StatType st1, CardData.StatType st2)
	{
		// Passing the same stat twice counts its value twice.
		return GetBattleValueForStat(st1) + GetBattleValueForStat(st2);
	}
	
	protected int GetBattleValueForStat(CardData.StatType st)
	{
		// Returned only for a stat type outside the four cases, after an error is logged.
		int res = 10;
		switch (st)
		{
		case CardData.StatType.SPRINTER:
			res = statSprinter.GetBattleFinalValue();
			break;
		case CardData.StatType.CLIMBER:
			res = statClimber.GetBattleFinalValue();
			break;
		case CardData.StatType.BAROUDEUR:
			res = statBaroudeur.GetBattleFinalValue();
			break;
		case CardData.StatType.ROULEUR:
			res = statRouleur.GetBattleFinalValue();
			break;
		default:
			Debug.LogError("Unknown stat : " + st);
			break;
		}
		
		return res;
	}

#endregion

#region MonoBehaviour events

	public void OnPointerClick(PointerEventData eventData)
	{
        // A click is forwarded only when the card was initialized as pickable, is currently usable
        // and has a subscriber.
        if (pickable && cardDataForTrial.IsUsable() && onCardSelected != null)
        {
            onCardSelected(this);
        }
	}

	
	public void OnLongPress()
	{
		// Reads the popup back as the current one right after pushing it, so the push has to make
		// it current at once.
		MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.CardDetail);
		MenuPopup_CardDetail mpcd = MenusPopupsManager.Instance.CurrentMenuPopup() as MenuPopup_CardDetail;
		mpcd.SetPopupCardDetailed(cardDataForTrial.GetCardData());
	}
#endregion
	
}
