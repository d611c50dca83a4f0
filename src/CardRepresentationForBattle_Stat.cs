/*
 * Displays one card stat during a battle. It keeps a base value, a running boost percentage and a
 * critical-moment offset, and combines them with the card's skill bonuses into the value shown,
 * colored yellow, white or red against the base. Init must link the owning battle card first, or
 * skill bonuses count as 0 with a warning. SetValue sets the base, each Apply method changes one
 * modifier and then redisplays through SetBoostedValue (which also shows the boost background),
 * and ResetBoost clears the percentage. The Adapt methods move, scale, reorder and tint the stat
 * to show whether it takes part in the current battle.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardRepresentationForBattle_Stat : MonoBehaviour
{
	//Stat highlight colors
	public static Color statBoostUpColor = Color.yellow;
	public static Color statBoostNormalColor = Color.white;
	public static Color statBoostDownColor = Color.red;

	/// <summary>
	/// NONE leaves the label color untouched; each other state picks the matching boost color.
	/// </summary>
	public enum BoostState
	{
		NONE,
		UP,
		NORMAL,
		DOWN
	}

	public CardData.StatType stat;
	public RectTransform statTransform;
	public Text statLabel;
	public Image statHighlightBackground;
	public Image statBoostBackground;

	/// <summary>
	/// Like the boost colors, these are static and shared by every instance; grey marks stats
	/// outside the battle and white restores them afterwards.
	/// </summary>
	public static Color StatActiveColor = Color.white;
	public static Color StatInactiveColor = new Color(0.5f, 0.5f, 0.5f);
	
	/// <summary>
	/// Value before any modifier; SetBoostedValue compares the final value with it to choose the
	/// color.
	/// </summary>
	private int 					baseValue;
	private int						criticalMomentOffset;
	private CardRepresentationForBattle	battleCard;
	/// <summary>
	/// Percent boosts add up across ApplyBoostOfCard calls, and only ResetBoost sets this back to
	/// 0.
	/// </summary>
	private float					boostPercentage;

	/// <summary>
	/// Init this instance with the card.
	/// </summary>
	/// <param name="card">The card.</param>
	public void Init(CardRepresentationForBattle card)
	{
		battleCard = card;
	}

	public void SetValue(int newValue, bool forceNormalColor = false)
	{
		baseValue = newValue;

		// With forceNormalColor the label turns white at once; otherwise the NONE state keeps
		// whatever color it already had.
		if (forceNormalColor)
		{
			statLabel.text = baseValue.ToString();
			statLabel.color = statBoostNormalColor;
		}
		else
		{
			SetDisplayedValue(baseValue);
		}
	}

	public void ApplyCriticalMomentOffset(int offset, float fadeDurationEffect = 1)
	{
		// The offset replaces any earlier one rather than adding to it.
		criticalMomentOffset = offset;
		SetBoostedValue(GetBattleFinalValue(), fadeDurationEffect);
	}

	private void SetDisplayedValue(int newDisplayedValue, BoostState boostState = BoostState.NONE, float animationDuration = 0f, bool doHighlightAnim = false)
	{
		if (statLabel != null)
		{
			statLabel.text = newDisplayedValue.ToString();
			Color tmpTargetColor = statLabel.color;

			bool doChangeColor = false;

			switch (boostState)
			{
				case BoostState.NONE:
					//Do nothing, not even changing the color
					break;

				case BoostState.UP:
					tmpTargetColor	= statBoostUpColor;
					doChangeColor	= true;
					break;

				case BoostState.NORMAL:
					tmpTargetColor	= statBoostNormalColor;
					doChangeColor	= true;
					break;

				case BoostState.DOWN:
					tmpTargetColor	= statBoostDownColor;
					doChangeColor	= true;
					break;
			}

			// Color changes only when a state other than NONE is given and the caller asks for the
			// highlight; a duration of 0 or less sets the color at once instead of fading.
			if (doChangeColor && doHighlightAnim)
			{
				if (animationDuration > 0f)
				{
					statLabel.CrossFadeColor(tmpTargetColor, animationDuration, false, false);
				}
				else
				{
					statLabel.color = tmpTargetColor;
				}
			}
		}
	}
	
	public int GetBattleFinalValue()
	{
		// The base value is raised by the boost percentage. The sum is clamped at 0 before flooring,
		// so a large negative bonus or offset shows 0 rather than a negative stat. Skill bonuses are
		// fractional, so 10 + 2.5 + 0 shows 12, and 10 boosted by 5% is 10.5.
		return Mathf.FloorToInt(Mathf.Max(0, baseValue * (1f + boostPercentage / 100f) + GetSkillBonus() + criticalMomentOffset));
	}

	/// <summary>
	/// Adds the all-stats bonus to the bonus for this stat's type, so 1.5 for all plus 2 for sprint
	/// gives 3.5 on the sprint stat; any stat type outside the four cases gets the all-stats bonus
	/// only.
	/// </summary>
	private float GetSkillBonus()
	{
		// Make sure this instance has been initialized with a card.
		if (battleCard == null)
		{
			Debug.LogWarning("Stat not initialized!");
			return 0f;
		}

		float result = 0f;

		result = battleCard.cardDataForTrial.SkillBonus_AllStats;

		switch (stat)
		{
			case CardData.StatType.SPRINTER:
				result += battleCard.cardDataForTrial.SkillBonus_Sprint;
				break;
			
			case CardData.StatType.CLIMBER:
				result += battleCard.cardDataForTrial.SkillBonus_Climb;
				break;
			
			case CardData.StatType.BAROUDEUR:
				result += battleCard.cardDataForTrial.SkillBonus_Stunt;
				break;
			
			case CardData.StatType.ROULEUR:
				result += battleCard.cardDataForTrial.SkillBonus_Ride;
				break;
		}

		return result;
	}

	public void ApplySkillBonusOnCard(CardBattleConfiguration battleConfiguration, float fadeDurationEffect = 1)
	{
		// Only the stat or stats under contest get the highlight color; the others get the new
		// text and the boost background but keep their color.
		bool doHighlight = battleConfiguration.battleStat == stat
							|| (battleConfiguration.battleWithTwoStats && battleConfiguration.battleSecondStat == stat);

		SetBoostedValue(GetBattleFinalValue(), fadeDurationEffect, doHighlight);
	}

	public void ResetBoost(float animationDuration = 0f)
	{
		boostPercentage = 0;

		// The base value is shown again; no highlight flag is passed, so the label color is not
		// changed by this call.
		SetDisplayedValue(baseValue, BoostState.NORMAL, animationDuration);

		ResetBoostedState(animationDuration);
	}

	public void ApplyBoostOfCard(CardDataForTrial cardDataForTrial, float fadeDurationEffect = 1)
	{
		if (cardDataForTrial.HasPowerEffectOnStatType(stat))
		{
			// For example, boosts of 10 and 20 percent sum to 30, so a base of 10 becomes 13
			// before bonuses and offset.
			boostPercentage += cardDataForTrial.GetPowerPercentageEffectOnStatType(stat);

			SetBoostedValue(GetBattleFinalValue(), fadeDurationEffect);
		}
	}

	protected void ResetBoostedState(float animationDuration = 0f)
	{
		if (statBoostBackground != null)
		{
			// When fading, the background stays active at alpha 0 afterwards; it is deactivated
			// only when it is already invisible or no duration is given.
			if (animationDuration > 0f)
			{
				if ( statBoostBackground.canvasRenderer.GetAlpha() > 0f)
				{
					statBoostBackground.CrossFadeAlpha(0f, animationDuration, false);
				}
				else
				{
					statBoostBackground.gameObject.SetActive(false);	
				}
			}
			else
			{
				statBoostBackground.canvasRenderer.SetAlpha(0f);
				statBoostBackground.gameObject.SetActive(false);
			}
		}
	}

	protected void SetBoostedValue(int boostedValue, float fadeInDuration = 0f, bool doHighlightAnim = true)
	{
		// The color compares the final value with the base, so a base of 10 shown as 12 is yellow,
		// as 8 is red and as 10 is white.
		if (boostedValue == baseValue)
		{
			SetDisplayedValue(boostedValue, BoostState.NORMAL, fadeInDuration, doHighlightAnim);
		}
		else if (boostedValue > baseValue)
		{
			SetDisplayedValue(boostedValue, BoostState.UP, fadeInDuration, doHighlightAnim);
		}
		else
		{
			SetDisplayedValue(boostedValue, BoostState.DOWN, fadeInDuration, doHighlightAnim);
		}

		if (statBoostBackground != null)
		{
			if (fadeInDuration > 0f)
			{
				// Alpha is set to 0 before activation so the fade starts from invisible instead of
				// flashing at full opacity.
				statBoostBackground.canvasRenderer.SetAlpha(0f);
				statBoostBackground.gameObject.SetActive(true);
				statBoostBackground.CrossFadeAlpha(1f, fadeInDuration, false);
			}
			else
			{
				statBoostBackground.canvasRenderer.SetAlpha(1f);
				statBoostBackground.gameObject.SetActive(true);
			}
		}
	}

	public bool AdaptForOneStatBattle(CardData.StatType battleStat, float yPos, Vector3 highlightScale, Vector3 downlightScale, float animationDuration = 0f)
	{
		bool isBattleStat = (battleStat == stat);

		// Stats outside the battle are greyed; stats in the battle keep their current color.
		if (isBattleStat == false)
		{
			if (animationDuration == 0)
			{
				statLabel.color = StatInactiveColor;
			}
			else
			{
				statLabel.CrossFadeColor(StatInactiveColor, animationDuration, true, true);
			}
		}

		AdaptToBattle(isBattleStat, yPos, highlightScale, downlightScale, animationDuration);

		return isBattleStat;
	}

	public bool AdaptForTwoStatBattle(CardData.StatType firstBattleStat, CardData.StatType secondBattleStat, float yPos, Vector3 highlightScale, Vector3 downlightScale, float animationDuration = 0f)
	{
		// A stat counts as in the battle when it matches either of the two battle stats.
		bool isBattleStat = ((stat == firstBattleStat) || (stat == secondBattleStat));

		AdaptToBattle(isBattleStat, yPos, highlightScale, downlightScale, animationDuration);
		
		if (isBattleStat == false)
		{
			if (animationDuration == 0)
			{
				statLabel.color = StatInactiveColor;
			}
			else
			{
				statLabel.CrossFadeColor(StatInactiveColor, animationDuration, true, true);
			}
		}

		return isBattleStat;
	}

	protected void AdaptToBattle(bool statHighlight, float yPos, Vector3 highlightScale, Vector3 downlightScale, float animationDuration = 0f)
	{
		// ANIMATION
		if ( statTransform != null)
		{
			// Only the vertical anchored position changes; x is kept.
			Vector2 animatedAnchoredPosition = statTransform.anchoredPosition;
			animatedAnchoredPosition.y = yPos;

			if (animationDuration > 0f)
			{
				// Sibling order sets UI draw order, so the last sibling draws over the other
				// stats.
				LeanTween.move(statTransform, animatedAnchoredPosition, animationDuration);
				if (statHighlight)
				{
					LeanTween.scale(statTransform, highlightScale, animationDuration);
					statTransform.SetAsLastSibling(); // Bring the stat to the front
				}
				else
				{
					LeanTween.scale(statTransform, downlightScale, animationDuration);
					statTransform.SetAsFirstSibling(); // Send the stat to the back
				}
			}
			// No durations, set directly
			else
			{
				statTransform.anchoredPosition = animatedAnchoredPosition;
				if (statHighlight)
				{
					statTransform.localScale = highlightScale;
					statTransform.SetAsLastSibling();
				}
				else
				{
					statTransform.localScale = downlightScale;
					statTransform.SetAsFirstSibling();
				}
			}
		}

		if (statHighlightBackground != null)
		{
			if (animationDuration > 0f)
			{
				// A highlighted background is activated at alpha 0 so it can fade in; a
				// non-highlighted one fades out but stays active.
				if (statHighlight)
				{
					statHighlightBackground.canvasRenderer.SetAlpha(0f);
					statHighlightBackground.gameObject.SetActive(true);
				}

				statHighlightBackground.CrossFadeAlpha(statHighlight ? 1f : 0f, animationDuration, false);
			}
			else
			{
				statHighlightBackground.canvasRenderer.SetAlpha(statHighlight ? 1f : 0f);
				statHighlightBackground.gameObject.SetActive(statHighlight);
			}
		}
	}
	
	public void AdaptForOutBattle(float yPos, Vector3 scale, float animationDuration = 0f)
	{
		ResetBoost(animationDuration);

		// Passing the same scale for both cases gives every stat one size, and false hides the
		// highlight background.
		AdaptToBattle(false, yPos, scale, scale, animationDuration);

		if (animationDuration == 0)
		{
			statLabel.color = StatActiveColor;
		}
		else
		{
			statLabel.CrossFadeColor(StatActiveColor, animationDuration, true, true);
		}
	}
}
