/*
 * Runs one card battle of a trial on a UI screen, from dealing the foe team to reporting the
 * result. SetUpForBattle stores the five player cards, builds foe cards from the configuration,
 * works out passive skills and shows the screen. StartSetupAnimation then freezes the road view,
 * applies bonuses, lets the AI choose the foe card and waits for a pick. CardSelected starts the
 * battle coroutine, which compares stat values, may run an additively loaded critical-moment scene
 * when the margin is close, then chains into the win, lose or draw animation and the end callback.
 * battleState and the animationCoroutine handle gate each phase, and skip-aware durations pass
 * through GetDurationValue.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A MonoBehaviour reached through the Instance accessor; its fields hold a single battle's cards
/// and state between SetUpForBattle and Reset.
/// </summary>
public class CardBattleController : MonoBehaviour {
	/// <summary>
	/// Scene loaded additively when the stat margin is within
	/// maxDifferenceForCriticalMomentTrigger, and unloaded by Destroy once a
	/// CriticalMomentController has been found.
	/// </summary>
	private const string criticalMomentsMapName = "CriticalMomentSprint_Additive";
	/// <summary>
	/// Backing field for Instance: set in OnEnable, cleared in OnDestroy, and filled lazily by a
	/// scene search when null.
	/// </summary>
	private static CardBattleController _Instance;

	/// <summary>
	/// Instantiated once in Start to build the battle screen; if unset, screenTransform stays null,
	/// InitCardBattleUI never runs and SetUiActive does nothing.
	/// </summary>
	public GameObject CardBattleUIPrefab;
	/// <summary>
	/// Root of the instantiated battle UI; InitCardBattleUI finds every placeholder and label below
	/// it by hierarchy path, and SetUiActive moves it between a screen canvas and this GameObject.
	/// </summary>
	private RectTransform screenTransform; // screen used for card battle animation
	/// <summary>
	/// Parent used for the battle screen when no MenusScreensManager is present.
	/// </summary>
	public Canvas screenPreferredCanvas;

	/// <summary>
	/// Turned off only when screenPreferredCanvas is unset, just before any Canvas is searched for.
	/// </summary>
	public Canvas selfDevCanvas;

	/// <summary>
	/// Found after the critical-moment scene loads; while it is non-null, Destroy removes its view
	/// and object and unloads that scene.
	/// </summary>
	private CriticalMomentController CriticalMomentController;

    [Header("Battle Results")]
	
	private RectTransform endTextOutScreenPlaceholder;
	/// <summary>
	/// Start, rest and exit anchors for the result panels: each panel is snapped to the out
	/// position, tweened to the in position, and later tweened to the leave position.
	/// </summary>
	private RectTransform endTextLeaveScreenPlaceholder;
	private RectTransform endTextInScreenPlaceholder;
	private RectTransform endTextTransform;

	/// <summary>
	/// Panels shown after the main result text; the chain bonus and new rank children are shifted
	/// down in steps of 100 units so they stack under it.
	/// </summary>
	private RectTransform endTextBattlePointsTransform;
	private RectTransform endTextChainBonusTransform;
	private RectTransform endTextNewRankTransform;

	/// <summary>
	/// Variants under the end text; ShowResultText leaves only the one matching the result active.
	/// </summary>
	private GameObject endTextWin;
	private GameObject endTextLose;
	private GameObject endTextDraw;

	[Header("Effects")]
	public List<GameObject> LBattleEffectPrefab;
	/// <summary>
	/// Explosion and smoke play on the loser's slot in BattleResultAnimation_Coroutine and are
	/// skipped when left null.
	/// </summary>
	public GameObject battleExplosionPrefab;
	public GameObject battleSmokePrefab;
	public GameObject victoryEffectPrefab;
	public GameObject cardMorphEffectPrefab;
	public GameObject cardSkillEffectPrefab;
	public GameObject criticalMomentEffectPrefab;
	public GameObject leaderBoostEffectPrefab;
	private RectTransform leaderBoostEffectPlaceholder;
	private RectTransform leaderFoeBoostEffectPlaceholder;

	[Header("Detailed Card View")]
	public GameObject DetailedCardPrefab;

    [Header("Player Cards")]
	public GameObject playerCardPrefab;
	/// <summary>
	/// The player's team in fixed slots; LTeamCard repeats them in the order leader, second, third,
	/// fourth, friend, and skill IndexInDeck values index into that list.
	/// </summary>
	protected CardRepresentationForBattle pC1_Leader;
	protected CardRepresentationForBattle pC2;
	protected CardRepresentationForBattle pC3;
	protected CardRepresentationForBattle pC4;
	protected CardRepresentationForBattle pC5_Friend;
	/// <summary>
	/// Filled by SetUpForBattle and cleared by Reset; while listed, each card has CardSelected
	/// subscribed to its onCardSelected event.
	/// </summary>
	protected List<CardRepresentationForBattle> LTeamCard = new List<CardRepresentationForBattle>();

	/// <summary>
	/// Handle of the idle wait-animation loop; each loop pass replaces it, and StartBattleAnimation
	/// stops the current one.
	/// </summary>
	private Coroutine cardAnimationCoroutine;

	[Header("Foe Cards")]
	public GameObject foeCardPrefab;
	/// <summary>
	/// The foe leader icon starts offScreenOffset above this placeholder and is then parented to
	/// the first foe card so it follows that card.
	/// </summary>
	private RectTransform foeLeaderIconPlaceholder;
	private RectTransform foeLeaderIcon;
	/// <summary>
	/// Five slots found by InitCardBattleUI; foe card i is placed relative to slot i, so the foe
	/// team size cannot exceed five.
	/// </summary>
	private List<RectTransform> LFoeCardPlaceholder = new List<RectTransform>();
	/// <summary>
	/// Foe cards in deck order; Reset destroys their objects and nulls the entries, and
	/// SetUpForBattle clears and refills the list.
	/// </summary>
	private List<CardRepresentationForBattle> LFoeCard = new List<CardRepresentationForBattle>();

	[Header("Card Battle")]
	private RectTransform playerCardBattlePlaceholder;
	/// <summary>
	/// Fight positions for the two detailed cards, the winner's position after the hit, and the
	/// anchor for battle effects.
	/// </summary>
	private RectTransform foeCardBattlePlaceholder;
	private RectTransform winnerCardBattlePlaceholder;
	private RectTransform cardBattleEffectsPlaceholder;

	/// <summary>
	/// Scale given to a detailed card when it spawns over a battle card, and the scale it shrinks
	/// back to before being swapped out.
	/// </summary>
	float detailedCardInitialRatio = 0.385f;
	/// <summary>
	/// Factor on the fight placeholder scale applied to both detailed cards in a draw.
	/// </summary>
	float animDrawDetailedCardRatio = 0.8f;

	/// <summary>
	/// Base durations in seconds; each is read through GetDurationValue, so skipping divides it by
	/// skipSpeedMultiplier.
	/// </summary>
	float setupStatAnimationDuration = 0.25f;
	float turnCardToDetailAnimDuration = 0.4f;
	float moveCardAnimDuration = 0.4f;

	/// <summary>
	/// Flow is NONE, CARDS_SETUP_ANIMATION, WAITING_FOR_CARD_CHOICE, BATTLE_ANIMATION, one of the
	/// three result states, then BATTLE_END; Reset returns it to NONE.
	/// </summary>
	protected BattleState battleState = BattleState.NONE;
	
	/// <summary>
	/// The player's pick, set by CardSelected; the foe's pick is set by SelectFoeCard during setup,
	/// before the player chooses.
	/// </summary>
	protected CardRepresentationForBattle selectedPlayerCard;
	protected CardRepresentationForBattle selectedFoeCard;
	private DetailCollectionCard playerDetailedCard;
	private DetailCollectionCard foeDetailedCard;
	
	/// <summary>
	/// Set by SetUpForBattle and read by the later steps, Reset included.
	/// </summary>
	protected CardBattleConfiguration battleConfiguration;

	/// <summary>
	/// Non-null while a setup or battle coroutine owns the controller; StartSetupAnimation and
	/// StartBattleAnimation refuse to start while it is set.
	/// </summary>
	protected Coroutine animationCoroutine;

	/// <summary>
	/// Divisor applied by GetDurationValue while skip is pressed: 0.4 s becomes 0.1 s.
	/// </summary>
	float skipSpeedMultiplier = 4f;

	/// <summary>
	/// Road scene driver: SetUpForBattle starts it, the setup animation slows it to a stop, and the
	/// end animation speeds it back up.
	/// </summary>
	[Header("Road view animation")]
	public TrialBattleRoadController trialBattleRoadController;

	/// <summary>
	/// Wait before the road slows, length of the slow-down or speed-up ramp, and road run time
	/// after the battle, all skip-aware.
	/// </summary>
	float roadAnimationPreBattleDuration = 0.5f;
	float timeScalingDuration = 0.2f;
	float roadAnimationPostBattleDuration = 4f;

	[Header("Setup Animation")]
	private RectTransform cardBattleTitleParent;
	/// <summary>
	/// Filled with the configuration's battle name in SetUpForBattle.
	/// </summary>
	private Text cardBattleTitleLabel;

	/// <summary>
	/// Full-screen dark layer taken from TrialController in Start and faded by DoDarkenLayerAnim.
	/// </summary>
	private Image darkenLayerImage;

	/// <summary>
	/// Five per side, index i for card i+1; setup writes skill names into them and
	/// StartBattleAnimation hides them all.
	/// </summary>
	private List<Text> skillInfoLabel_Card = new List<Text>();
	private List<Text> skillInfoLabel_CardOp = new List<Text>();
	/// <summary>
	/// Labels announcing an activated Active skill for each side during the battle animation.
	/// </summary>
	private Text skillInfoFriendLabel = null;
	private Text skillInfoOpponentLabel = null;
	
	/// <summary>
	/// Invoked once by BattleEndAnimationDone with this controller.
	/// </summary>
	protected BattleEndCallback battleEndCallback;

	/// <summary>
	/// Wait before the setup starts hiding the step banner, length of the foe cards' slide in, and
	/// length of the skill bonus animations.
	/// </summary>
	float battleNameStayDuration = 1f;
	float cardsArrivalDuration = 0.3f;
	float boostAnimationDuration = 0.2f;

	/// <summary>
	/// Skills that will apply to each side, rebuilt by ComputeCardSkillsToApply; Active skills are
	/// never stored here.
	/// </summary>
	List<CardSkill> LCardSkillsToApply = new List<CardSkill>();
	List<CardSkill> LCardSkillsToApply_Opponent = new List<CardSkill>();

	/// <summary>
	/// Close-call threshold on the absolute stat margin: a player value of 57 against 40 gives 17
	/// and starts the critical moment, while 61 against 40 gives 21 and does not.
	/// </summary>
	public int maxDifferenceForCriticalMomentTrigger = 20;
	
	/// <summary>
	/// offScreenOffset is the vertical distance used to park foe cards and the leader icon above
	/// their slots and to send them back there.
	/// </summary>
	[Header("Animations")]
	public float offScreenOffset = 600f;


	static Action<float> ays;


	#region MonoBehaviour

	// STATIC ACCESSOR METHODS /////////////////////////

	public static CardBattleController Instance
	{
		// Falls back to a scene search when nothing has registered, so after OnDestroy it can
		// return another active controller in the scene.
		get{
			if (_Instance == null)
				_Instance = GameObject.FindObjectOfType<CardBattleController> ();
			return _Instance;
		}
		protected set{
			_Instance = value;
		}
	}



	/////////////////////////////////////////////////////

	void OnEnable(){
		// The most recently enabled controller replaces any earlier one.
		Instance = this;
	}


	void OnDestroy()
	{
		Instance = null;
	}

	/// <summary>
	/// Tears the battle down: HideUi puts the screen back under this GameObject so it is destroyed
	/// with it, Reset destroys foe cards and unsubscribes team cards, and the critical-moment scene
	/// is removed if it was used. Reset reads battleConfiguration, so SetUpForBattle must have run
	/// first.
	/// </summary>
	public void Destroy()
	{
		// Leaves the scene with an empty lightmap set.
		LightmapSettings.lightmaps = new LightmapData[0]; 

		HideUi();
		Reset();
		if (CriticalMomentController != null)
		{
			Destroy(CriticalMomentController.view.gameObject);
			Destroy(CriticalMomentController.gameObject);
			// A controller is only found after the scene was loaded, so the unload is tied to that
			// load.
			Singleton<SceneManager>.Instance.UnloadScene(criticalMomentsMapName);
		}
		Destroy(gameObject);
		
	}

	void ShowUi(){
		SetUiActive (true);
	}

	void HideUi(){
		SetUiActive (false);
	}
    
    /// <summary>
    /// Showing searches for a parent in order: the MenusScreensManager screens layer, then
    /// screenPreferredCanvas, then any Canvas in the scene; the screen is stretched to fill it and
    /// drawn on top. Hiding moves it back under this GameObject. Without a screenTransform nothing
    /// happens.
    /// </summary>
    protected void SetUiActive(bool activeValue){
	    if(screenTransform != null) {
				
	        if(activeValue) {
	            // Default parenting
	            Transform newParent = null;

				// First, try the MenusScreensManager in Third Person Scenes
				if (newParent == null && MenusScreensManager.Instance != null)
				{
					newParent = MenusScreensManager.Instance.screensLayer;
				}
				
				// Second, try the defined Screen preferred canvas
				if (newParent == null)
				{
					Canvas preferredCanvas = this.screenPreferredCanvas;
					if (preferredCanvas == null)
					{
						// Deactivating it first keeps FindObjectOfType, which ignores inactive
						// objects, from returning it.
						if (this.selfDevCanvas != null)
						{
							this.selfDevCanvas.gameObject.SetActive(false);
						}

						// This will pick on an arbitrary Canvas if none has been defined above
						preferredCanvas = GameObject.FindObjectOfType<Canvas>();
					}
					if (preferredCanvas != null)
					{
						newParent = preferredCanvas.transform;
					}
					else
					{
						Debug.LogWarning("No Canvas found to parent the UI screen GameObject.");
					}
				}

				// Lastly, if we found a newParent Transform, use it 
				if (newParent != null)
				{
					screenTransform.SetParent(newParent);
                    
					// Centre pivot and corner anchors stretch the screen over its parent; a
					// sizeDelta of one makes it one unit larger than the parent on each axis, and
					// resetting position, rotation and scale undoes anything left from the
					// previous parent.
					screenTransform.pivot = Vector2.one * 0.5f;
					screenTransform.anchorMin = Vector2.zero;
					screenTransform.anchorMax = Vector2.one;
					screenTransform.sizeDelta = Vector2.one;
					screenTransform.anchoredPosition = Vector2.zero;
					screenTransform.localEulerAngles = Vector3.zero;
					screenTransform.localScale = Vector3.one;

					// The last sibling draws above the parent's other children.
					screenTransform.SetAsLastSibling();
				   
					// skip button always above
					TrialController.Instance.SkipScreenButton.transform.SetAsLastSibling();
				}
				else
				{
					Debug.LogWarning("No newParent Transform were found to parent the UI screen GameObject.");
				}
	        }
	        else {
                // set card battle UI as child of CardBattleController
                screenTransform.SetParent(transform);
	        }
	        
	        // Activation follows reparenting, so the screen appears already laid out under its new
	        // parent.
	        screenTransform.gameObject.SetActive(activeValue);	
	    }
    }
    
    /// <summary>
    /// Caches every node the battle needs by hierarchy path, so the prefab layout must match these
    /// paths; the lines ending in .gameObject or GetComponent require their node to exist, while
    /// the RectTransform casts yield null when a path is not found.
    /// </summary>
    private void InitCardBattleUI(){
        if(screenTransform == null) {
            Debug.LogWarning("screenTransform is null, could not initialize Card Battle UI");
            return;
        }
        
        // Battle results
	    endTextOutScreenPlaceholder = screenTransform.Find("UIs Top/End Text - Out Screen Placeholder") as RectTransform;
	    endTextInScreenPlaceholder = screenTransform.Find("UIs Top/End Text - In Screen Placeholder") as RectTransform;
	    endTextLeaveScreenPlaceholder = screenTransform.Find("UIs Top/End Text - Leave Screen Placeholder") as RectTransform;
	    endTextTransform = screenTransform.Find("UIs Top/End Text") as RectTransform;
	    endTextBattlePointsTransform = screenTransform.Find("UIs Top/End Text BattlePoints") as RectTransform;
	    endTextChainBonusTransform = screenTransform.Find("UIs Top/End Text ChainBonus") as RectTransform;
	    endTextNewRankTransform = screenTransform.Find("UIs Top/End Text NewRank") as RectTransform;
	    endTextWin = screenTransform.Find("UIs Top/End Text/End Text - Win").gameObject;
	    endTextLose = screenTransform.Find("UIs Top/End Text/End Text - Lose").gameObject;
	    endTextDraw = screenTransform.Find("UIs Top/End Text/End Text - Draw").gameObject;

        // Effect placeholders
        leaderBoostEffectPlaceholder = screenTransform.Find("Effects Bottom/Card Leader Boost Effect Placeholder") as RectTransform;        
        leaderFoeBoostEffectPlaceholder = screenTransform.Find("Effects Top/Card Battle - Foe Leader Effect Placeholder") as RectTransform;
        
        // Foe Leader icon
        foeLeaderIconPlaceholder = screenTransform.Find("UIs Top/Foe Leader Icon - Placeholder") as RectTransform;
        foeLeaderIcon = screenTransform.Find("UIs Top/Foe Leader Icon") as RectTransform;

        // Foe cards placeholders
        RectTransform foeCardPlaceholder1 = screenTransform.Find("Cards Top/Foe Card 1 Placeholder") as RectTransform;
        RectTransform foeCardPlaceholder2 = screenTransform.Find("Cards Top/Foe Card 2 Placeholder") as RectTransform;
        RectTransform foeCardPlaceholder3 = screenTransform.Find("Cards Top/Foe Card 3 Placeholder") as RectTransform;
        RectTransform foeCardPlaceholder4 = screenTransform.Find("Cards Top/Foe Card 4 Placeholder") as RectTransform;
        RectTransform foeCardPlaceholder5 = screenTransform.Find("Cards Top/Foe Card 5 Placeholder") as RectTransform;
        // Cleared before refilling so slot i stays the placeholder for foe card i+1.
        LFoeCardPlaceholder.Clear();
        LFoeCardPlaceholder.Add(foeCardPlaceholder1);
        LFoeCardPlaceholder.Add(foeCardPlaceholder2);
        LFoeCardPlaceholder.Add(foeCardPlaceholder3);
        LFoeCardPlaceholder.Add(foeCardPlaceholder4);
        LFoeCardPlaceholder.Add(foeCardPlaceholder5);
        
        // Card battle
        playerCardBattlePlaceholder = screenTransform.Find("UIs Center/Player Card Fight Placeholder") as RectTransform;
        foeCardBattlePlaceholder = screenTransform.Find("UIs Center/Foe Card Fight Placeholder") as RectTransform;
        winnerCardBattlePlaceholder = screenTransform.Find("UIs Center/Winner Card Fight Placeholder") as RectTransform;
        cardBattleEffectsPlaceholder = screenTransform.Find("Effects Center/Card Battle Effect Placeholder") as RectTransform;


		// Card battle Setup
		cardBattleTitleParent = screenTransform.Find("Effects Top/Card Battle Name Display") as RectTransform;
	    cardBattleTitleLabel = screenTransform.Find("Effects Top/Card Battle Name Display/Label").GetComponent<Text>();
	    skillInfoFriendLabel = screenTransform.Find("UIs Center/Skill/Skill Label").GetComponent<Text>();
		skillInfoOpponentLabel = screenTransform.Find("UIs Center/Skill Opp/Skill Label").GetComponent<Text>();

		
	    // Labels are appended without clearing, so index i matches card i+1 only when this runs
	    // once per controller, as Start does.
	    for (int i = 0; i < 5; i++) 
	    {
            // For i = 0 this looks up "UIs Bottom/Card 1 Skill Label"; the top row holds the foe's
            // labels.
            skillInfoLabel_Card.Add(screenTransform.Find(string.Format("UIs Bottom/Card {0} Skill Label",(i+1).ToString())).GetComponent<Text>());
            skillInfoLabel_CardOp.Add(screenTransform.Find(string.Format("UIs Top/Card {0} Skill Label",(i+1).ToString())).GetComponent<Text>());
	    }
    }
    
    #endregion
    
    #region Result text
    
    /// <summary>
    /// Activates the variant matching the result; passing NONE hides all three. With a positive
    /// duration the text starts at the out-screen anchor and eases to the in-screen anchor; with
    /// zero or less it snaps there.
    /// </summary>
    protected void ShowResultText(CardBattleResultType battleResultType, float animationDuration) {
		if(endTextTransform != null) {
			if(endTextWin != null) {
				endTextWin.gameObject.SetActive (battleResultType == CardBattleResultType.WIN);
			}
			
			if(endTextLose != null) {
				endTextLose.gameObject.SetActive (battleResultType == CardBattleResultType.LOSE);
			}
			
			if(endTextDraw != null) {
				endTextDraw.gameObject.SetActive (battleResultType == CardBattleResultType.DRAW);
			}

			if(endTextInScreenPlaceholder != null) {
				if(animationDuration > 0) {
					if(endTextOutScreenPlaceholder != null) {
						endTextTransform.anchoredPosition = endTextOutScreenPlaceholder.anchoredPosition;
					}
					LeanTween.move(endTextTransform, endTextInScreenPlaceholder.anchoredPosition, animationDuration).setEase(LeanTweenType.easeOutQuart);
				}
				else {
					endTextTransform.anchoredPosition = endTextInScreenPlaceholder.anchoredPosition;
				}
			}

			endTextTransform.gameObject.SetActive (true);
		}			
	}
	
	
	/// <summary>
	/// Shows this battle's score, adds it to the running total, then counts the on-screen total up
	/// from its old value, e.g. from 1000 to 1200 for a 200-point battle. GetTotalScoreForBattles
	/// is read after the add, so subtracting the current battle's score gives the old total.
	/// </summary>
	private void ShowResultBattlePoints() {
		Transform battlePointsScoreTrans = endTextBattlePointsTransform.Find("End Text - BattlePoints Score");
		Text battlePointsScoreText = battlePointsScoreTrans.GetComponent<Text>();
		int battlePointsValue = TrialController.Instance.GetBattleScore ();
		battlePointsScoreText.text = battlePointsValue.ToString();
		endTextBattlePointsTransform.gameObject.SetActive(true);
		endTextBattlePointsTransform.anchoredPosition = endTextOutScreenPlaceholder.anchoredPosition;
		
		// Slides in over half a second, shortened when skipping.
		LeanTween.move(endTextBattlePointsTransform, endTextInScreenPlaceholder.anchoredPosition, GetDurationValue(0.5f)).setEase(LeanTweenType.easeOutQuart);
		endTextBattlePointsTransform.gameObject.SetActive(true);

		// Update score
		TrialController.Instance.AddCurrentBattleScoreToTotal ();
		// Display smooth score
		LeanTween.value(TrialController.Instance.ScoreText.gameObject, (float f) => {
			TrialController.Instance.ScoreText.text = Mathf.RoundToInt(f).ToString();
		}, TrialController.Instance.GetTotalScoreForBattles() - TrialController.Instance.GetScoreForCurrentBattle(), TrialController.Instance.GetTotalScoreForBattles(), GetDurationValue(0.5f));	
	}


	
	/// <summary>
	/// Moves the points panel to the leave anchor; it stays active until HideResultText.
	/// </summary>
	private void LeaveResultBattlePoints() {
		LeanTween.move(endTextBattlePointsTransform, endTextLeaveScreenPlaceholder.anchoredPosition, GetDurationValue(0.5f)).setEase(LeanTweenType.easeOutQuart);
	}


	
	/// <summary>
	/// Shifts each child down 100 units per step, e.g. -100 for the default step of 1, writes "x"
	/// plus WinStreak and the localized chain bonus text, fills in this battle's bonus score, and
	/// slides the panel in.
	/// </summary>
	private void ShowResultChainBonus(int rankOffsetPosId = 1) 
	{
		float chainBonusOffsetY = -rankOffsetPosId*100f;

		endTextChainBonusTransform.gameObject.SetActive(true);
		
		foreach(Transform child in endTextChainBonusTransform.transform)
		{
			// The shift is added to the current position, so each call moves the children further
			// down.
			child.localPosition = new Vector3(child.localPosition.x, child.localPosition.y + chainBonusOffsetY, child.localPosition.z);
		}
		
		Transform chainBonusLabelTrans = endTextChainBonusTransform.Find("End Text - ChainBonus Label");
		Text chainBonusText = chainBonusLabelTrans.GetComponent<Text>();
		chainBonusText.text = string.Format("x{0} {1}", TrialController.Instance.WinStreak.ToString(), Localization.Get("CHAIN_BONUS") );
		
		Transform chainBonusScoreTrans = endTextChainBonusTransform.Find("End Text - ChainBonus Score");
		Text chainBonusScoreText = chainBonusScoreTrans.GetComponent<Text>();
		int chainBonusValue = TrialController.Instance.GetChainBonusForCurrentBattle();
		chainBonusScoreText.text = chainBonusValue.ToString();

		endTextChainBonusTransform.anchoredPosition = endTextOutScreenPlaceholder.anchoredPosition;
		LeanTween.move(endTextChainBonusTransform, endTextInScreenPlaceholder.anchoredPosition, GetDurationValue(0.5f)).setEase(LeanTweenType.easeOutQuart);
		endTextChainBonusTransform.gameObject.SetActive(true);
	}
	
	private void LeaveResultChainBonus() {
		LeanTween.move(endTextChainBonusTransform, endTextLeaveScreenPlaceholder.anchoredPosition, GetDurationValue(0.5f)).setEase(LeanTweenType.easeOutQuart);
	}
	
	/// <summary>
	/// Rounds the rank step away from zero and shows it with a sign: 2.3 shows "+3", -2.3 shows
	/// "-3", and 0 shows "+0". Children are shifted down 100 units per rankOffsetPosId. Returns the
	/// rounded step for the caller to pass to UpdateRank.
	/// </summary>
	private int ShowResultNewRank(int rankOffsetPosId = 2) 
	{
		float newRankOffsetY = -rankOffsetPosId*100f;
		
		endTextNewRankTransform.gameObject.SetActive(true);
		
		foreach(Transform child in endTextNewRankTransform.transform)
		{
			child.localPosition = new Vector3(child.localPosition.x, child.localPosition.y + newRankOffsetY, child.localPosition.z);
		}
		
		float rankStepFlt = TrialController.Instance.ComputeRankStep();
		// Floor covers zero and negative steps; positive steps are rounded up below.
		int rankStepInt = Mathf.FloorToInt(rankStepFlt);
		if(rankStepFlt > 0) {
			rankStepInt = Mathf.CeilToInt(rankStepFlt);
		}
		
		// Negative numbers carry their own minus sign from ToString, so only zero and positives
		// get a prefix.
		string signStr = rankStepInt >= 0 ? "+" : string.Empty;
		
		Transform newRankValueTrans = endTextNewRankTransform.Find("End Text - NewRank Value");
		Text newRankValueText = newRankValueTrans.GetComponent<Text>();
		newRankValueText.text = string.Format("{0}{1}", signStr, rankStepInt.ToString());

		endTextNewRankTransform.anchoredPosition = endTextOutScreenPlaceholder.anchoredPosition;
		LeanTween.move(endTextNewRankTransform, endTextInScreenPlaceholder.anchoredPosition, GetDurationValue(0.5f)).setEase(LeanTweenType.easeOutQuart);
		endTextNewRankTransform.gameObject.SetActive(true);

		return rankStepInt;
	}
	
	private void LeaveResultNewRank() {
		LeanTween.move(endTextNewRankTransform, endTextLeaveScreenPlaceholder.anchoredPosition, GetDurationValue(0.5f)).setEase(LeanTweenType.easeOutQuart);
	}
    
    /// <summary>
    /// Hides all four panels and parks them at the out-screen anchor, but only when the main end
    /// text exists; the other three panels are used without their own null checks.
    /// </summary>
    protected void HideResultText() {
		if(endTextTransform != null) {
			endTextTransform.gameObject.SetActive (false);

			endTextBattlePointsTransform.gameObject.SetActive (false);
			endTextChainBonusTransform.gameObject.SetActive (false);
			endTextNewRankTransform.gameObject.SetActive (false);

			if(endTextOutScreenPlaceholder != null) {
				endTextTransform.anchoredPosition = endTextOutScreenPlaceholder.anchoredPosition;
				endTextBattlePointsTransform.anchoredPosition = endTextOutScreenPlaceholder.anchoredPosition;
				endTextChainBonusTransform.anchoredPosition = endTextOutScreenPlaceholder.anchoredPosition;
				endTextNewRankTransform.anchoredPosition = endTextOutScreenPlaceholder.anchoredPosition;				
			}
		}		  
    }

    #endregion

    /// <summary>
    /// The primary stat the configured battle is fought on.
    /// </summary>
    public CardData.StatType GetBattleStat(){
    	return battleConfiguration.battleStat;
    }

    private float GetSetupStatAnimationDuration()
	{
		return GetDurationValue(setupStatAnimationDuration);
	}

	private float GetTurnCardToDetailAnimDuration()
	{
		return GetDurationValue(turnCardToDetailAnimDuration);
	}

	private float GetMoveCardAnimDuration()
	{
		return GetDurationValue(moveCardAnimDuration);
	}

    #region Battle configuration

    /// <summary>
    /// Must run once per battle, after Start has built the UI and before StartSetupAnimation; team
    /// cards are appended to LTeamCard, so Reset must clear it between battles. The configuration
    /// is stored before foe cards are built because PrepareCard reads the field.
    /// </summary>
    public void SetUpForBattle(CardRepresentationForBattle playerCard1_Leader, CardRepresentationForBattle playerCard2, CardRepresentationForBattle playerCard3, CardRepresentationForBattle playerCard4, CardRepresentationForBattle playerCard5_Friend, CardBattleConfiguration cardBattleConfiguration, BattleEndCallback endCallback){
    	pC1_Leader = playerCard1_Leader;
    	pC2 = playerCard2;
    	pC3 = playerCard3;
    	pC4 = playerCard4;
    	pC5_Friend = playerCard5_Friend;

    	LTeamCard.Add(pC1_Leader);
		LTeamCard.Add(pC2);
		LTeamCard.Add(pC3);
		LTeamCard.Add(pC4);
		LTeamCard.Add(pC5_Friend);

		// Removed again in Reset; each subscription adds one CardSelected call per tap.
		foreach(CardRepresentationForBattle card in LTeamCard)
		{
			card.onCardSelected += CardSelected;
		}
    	
    	battleConfiguration = cardBattleConfiguration;
    	
    	// The road view keeps running on its own until the setup animation freezes it.
    	trialBattleRoadController.Init(battleConfiguration.splinesId);
    	trialBattleRoadController.StartSelfUpdating();

    	battleEndCallback = endCallback;

    	if(cardBattleTitleParent != null) {
    		cardBattleTitleParent.gameObject.SetActive(false);
    	}

	    if(cardBattleTitleLabel != null) {
	    	cardBattleTitleLabel.text = battleConfiguration.GetCardBattleName();
	    }

    	if(foeLeaderIcon != null) {
    		if(foeLeaderIconPlaceholder != null) {
    			// Parks the icon offScreenOffset above its placeholder.
    			foeLeaderIcon.anchoredPosition = foeLeaderIconPlaceholder.anchoredPosition + Vector2.up * offScreenOffset;
    		}
			// Visible here only when the first foe card is the leader; in multiplayer the setup
			// animation turns it on later.
			foeLeaderIcon.gameObject.SetActive(battleConfiguration.useFoe1AsLeader);
	    }
    	
    	// Foe cards
    	LFoeCard.Clear();
    	// Foe team size comes from the configuration; slots beyond the five placeholders do not
    	// exist.
    	int nbFoeCards = CardBattleConfiguration.GetFoeTeamNumberNbCards(battleConfiguration.foeTeamNumber);
		for(int i = 0; i < nbFoeCards; ++i) {
			// Cards start offScreenOffset above their slot so the setup animation can slide them
			// down.
			CardRepresentationForBattle foeCard = PrepareCard(foeCardPrefab, battleConfiguration, i, LFoeCardPlaceholder[i], false, new Vector3(0f, offScreenOffset, 0f));
			LFoeCard.Add(foeCard);
		}
		
		if(foeLeaderIcon != null) {
			// Keeps the icon's world position while making it a child of the first foe card, so it
			// moves with that card; its scale is then reset to one.
			foeLeaderIcon.SetParent(LFoeCard[0].transform, true);
			foeLeaderIcon.transform.localScale = Vector3.one;
		}
    	

		// Set defaults Stats of player leader card, to acknoledge any StatChange from FrameStory events.
		foreach (CardRepresentationForBattle card in LTeamCard)
		{
			// Refreshes each team card's stat display from this battle's configuration.
			card.SetStatsDisplayFromBattleConfig(battleConfiguration, GetSetupStatAnimationDuration(), false); 
		}
		
		List<CardRepresentationForBattle> usableFoeCards = new List<CardRepresentationForBattle>();
		for (int i = 0; i < nbFoeCards; i++)
		{
			if (LFoeCard [i] != null && LFoeCard[i].cardDataForTrial != null && LFoeCard[i].cardDataForTrial.IsUsable())
			{
				usableFoeCards.Add(LFoeCard[i]);
			}
		}
		
		// Compute Skill effects
		ComputeCardSkillsToApply_All ();
		ShowUi();
    }

	
	/// <summary>
	/// Runs the AI from the foe's side, treating the player's cards as opponents, and records the
	/// drawn card with TrialController.
	/// </summary>
	protected void SelectFoeCard(List<CardRepresentationForBattle> foeCards, List<CardRepresentationForBattle> playerCards, CardData.StatType battleStat) {
		selectedFoeCard = SelectBestCardWithAI(foeCards, playerCards, battleStat);
		TrialController.Instance.AddDrawnFoeCard (selectedFoeCard.cardDataForTrial);
	}

	/// <summary>
	/// Compares each usable team card's stat with the best usable opponent value. If some card
	/// wins, it usually (about 80%) picks the narrowest winning margin, else the widest. If none
	/// wins, it picks the strongest or the weakest card with even odds. E.g. opponents 50 and 70,
	/// team 80, 75, 60: differences 10, 5, -10, usually index 1. Team 60, 65: differences -10, -5,
	/// so index 1 or 0. A best difference of exactly zero keeps the last card reaching it.
	/// </summary>
	protected CardRepresentationForBattle SelectBestCardWithAI(List<CardRepresentationForBattle> teamCards, List<CardRepresentationForBattle> opponentCards, CardData.StatType battleStat) {
		// We need to find best startegy against this opponent
		int bestStatOpponentValue = 0;
		// The best value stays 0 when no opponent card is usable, so usable team cards then
		// compete against zero.
		foreach (CardRepresentationForBattle opponentCard in opponentCards)
		{
			if (opponentCard.cardDataForTrial.IsUsable())
			{
				if (opponentCard.GetSingleStatBattleValue (battleStat) > bestStatOpponentValue)
				{
					bestStatOpponentValue = opponentCard.GetSingleStatBattleValue (battleStat);
				}
			}
		}

		// One entry per team card, null for unusable ones, so indexes line up with teamCards.
		List<int?> statDiff = new List<int?>();
		int betStatStrategieIndex = 0;
		int maxStatDifference = int.MinValue;
		for (int i = 0; i < teamCards.Count; i++)
		{
			CardRepresentationForBattle card = teamCards[i]; 
			if (card.cardDataForTrial.IsUsable())
			{
				int statDifference = card.GetSingleStatBattleValue (battleStat) - bestStatOpponentValue;
				// >= lets a later card with an equal difference take the index.
				if (statDifference >= maxStatDifference)
				{
					maxStatDifference = statDifference;
					betStatStrategieIndex = i;
				}
				statDiff.Add (statDifference);

			}
			else
			{
				statDiff.Add (null);
			}
		}
		
		// best Strategy
		if (maxStatDifference > 0) // We can win !
		{

			// Random.Range with float bounds includes both ends, so this is true about 20% of the
			// time.
			bool wantRandomPick = UnityEngine.Random.Range (0f, 1f) > 0.8f;
			if (!wantRandomPick) // 20% change to be lazy 
			{
				// sometime we want to use the least powerful
				for (int i = 0; i < statDiff.Count; i++)
				{
					// Walks down to the smallest positive difference, the narrowest win.
					if(statDiff[i].HasValue &&  (statDiff[i] > 0) && (statDiff[i] < maxStatDifference))
					{
						maxStatDifference = statDiff[i].Value;
						betStatStrategieIndex = i;
					}
				}
			}
		}

		// not so good Strategy
		if (maxStatDifference < 0) // We cant win, lets minimize the risk !
		{
			bool wantRandomPick = UnityEngine.Random.Range (0f, 1f) > 0.5f;
			
			if (wantRandomPick) 
			{
				// sometime we want to use the most powerful
				int mostPowerfulStat1 = int.MinValue;
				
				// Strict > keeps the first card with the highest difference.
				for (int i = 0; i < statDiff.Count; i++)
				{
					if(statDiff[i].HasValue && (statDiff[i].Value > mostPowerfulStat1))
					{
						mostPowerfulStat1 = statDiff[i].Value;
						betStatStrategieIndex = i;
					}
				}
			}
			else
			{
				// sometime we want to use the least difference
				int leastStatDifference = 0;
				
				// Starting from zero, this ends on the most negative difference, the weakest
				// usable card.
				for (int i = 0; i < statDiff.Count; i++)
				{
					if(statDiff[i].HasValue && (statDiff[i].Value < leastStatDifference))
					{
						leastStatDifference = statDiff[i].Value;
						betStatStrategieIndex = i;
					}
				}
			}
		}

		// The tutorial override is checked after the computation and returns index 1, so teamCards
		// needs at least two entries there.
		if (GameDataManager.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.GamePlay_1)
		{
			return teamCards [1]; // force second card
		}

		// With no usable team card the index stays 0.
		return teamCards[betStatStrategieIndex];
	}
	
    /// <summary>
    /// Same as the overload below with no position offset.
    /// </summary>
    protected CardRepresentationForBattle PrepareCard(GameObject prefab, CardBattleConfiguration cardBattleConfig, int foeCardIndex, RectTransform placeholder, bool pickable) {
        return PrepareCard(prefab, cardBattleConfig, foeCardIndex, placeholder, pickable, Vector3.zero);
    }
    
    /// <summary>
    /// Instantiates one foe card, fills it either from TrialController's foe data or from the
    /// configuration's card data, stamps its deck index, and places it beside the placeholder
    /// shifted by the offset. Returns null if the prefab, configuration or placeholder is null, or
    /// if the prefab has no CardRepresentationForBattle, in which case the instance is destroyed.
    /// </summary>
    protected CardRepresentationForBattle PrepareCard(GameObject prefab, CardBattleConfiguration cardBattleConfig, int foeCardIndex, RectTransform placeholder, bool pickable, Vector3 localPositionOffset) {
    	if(prefab != null && cardBattleConfig != null && placeholder != null) {     	
				GameObject cardGao = GameObject.Instantiate(prefab) as GameObject;
				CardRepresentationForBattle cardRepresentation = cardGao.GetComponent<CardRepresentationForBattle>();
				if(cardRepresentation != null) {
					
					// Every card built here is flagged as an opponent.
					cardRepresentation.SetIsOpponent(true);

					cardRepresentation.basePlaceholder = placeholder;
					
					if(cardBattleConfig.useFoeCardDataForTrialFromController) {
						CardDataForTrial cData = null;

						// Random draws with replacement take any foe card from the controller;
						// otherwise the card at this index is used.
						if (TrialController.Instance.typeOfDraw == TrialController.CardDrawType.RANDOM && TrialController.Instance.replaceUsedOpps)
						{
							cData = cardBattleConfig.GetFoeRandomCardDataForTrialFromController();
						} 

						else
						{
							cData = cardBattleConfig.GetFoeCardDataForTrialFromController(foeCardIndex);
						}
								
						if(cData == null) {
							// this should not happen
							Debug.LogWarning ("cardData is null, couldn't find card data for index " + foeCardIndex);
						}
								
						
						cardRepresentation.InitWithCardDataForTrial(cData, pickable);

						// In multiplayer the first foe card is the leader.
						if(TrialController.Instance.IsMultiplayer && foeCardIndex == 0) {
							cardRepresentation.cardDataForTrial.SetLeader( true );
						}

					}
					else {
						cardRepresentation.InitWithCardData(cardBattleConfig.GetFoeCardData(foeCardIndex), pickable);
						// With configuration card data, the first card's leader flag follows
						// useFoe1AsLeader.
						if(foeCardIndex == 0) {
							cardRepresentation.cardDataForTrial.SetLeader(cardBattleConfig.useFoe1AsLeader);
						}
					}

					// Stamps the card data with its slot index.
					cardRepresentation.cardDataForTrial.GetCardData().indexInDeck = foeCardIndex;
					// Reads the battleConfiguration field, which SetUpForBattle assigns before
					// calling this, with a zero duration.
					cardRepresentation.SetStatsDisplayFromBattleConfig(battleConfiguration, 0, true);

					Transform cardTransform = cardRepresentation.transform;
					// Parenting to the placeholder's parent puts the card in the placeholder's
					// local space, so copying its local position and scale lines them up.
					cardTransform.SetParent(placeholder.parent);
					cardTransform.localPosition = placeholder.localPosition + localPositionOffset;
					cardTransform.localScale = placeholder.localScale;
					
					if(cardRepresentation.cardDataForTrial != null) {
						cardGao.name = "BattleCard - " + cardRepresentation.cardDataForTrial.cardName;
					}
			
					return cardRepresentation;
				}
				else {
					// this should not happen, but who knows
					Debug.LogWarning("Destroy");
					Destroy(cardGao);
					return null;
				}
		}		
		else {
			// this should not happen
			Debug.LogWarning("null entry");
			return null;
		}
    }
    #endregion
    
    #region Battle and Animation
    
    /// <summary>
    /// Ignored outside WAITING_FOR_CARD_CHOICE, so taps during animations do nothing. Reached from
    /// the team cards' onCardSelected events and from OnAutoModeActivated.
    /// </summary>
    public void CardSelected(CardRepresentationForBattle crfb) {
        if(battleState == BattleState.WAITING_FOR_CARD_CHOICE) {
            selectedPlayerCard = crfb;

            if (GameDataManager.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.GamePlay_1)
            {
            	HelpManager.Instance.TutoClicked ();
            	HelpManager.Instance.Pausehelp() ;
            }

            StartBattleAnimation();
        }
    }
    
    
    /// <summary>
    /// Starts only from NONE with no coroutine running, so repeated calls during setup are ignored;
    /// SetUpForBattle must have run first.
    /// </summary>
    public void StartSetupAnimation() {

        if(battleState == BattleState.NONE && animationCoroutine == null) {
            battleState = BattleState.CARDS_SETUP_ANIMATION;
            animationCoroutine = StartCoroutine(CardBattleSetupAnimation_Coroutine());
        }
    }
    
	
	/// <summary>
	/// Divides by skipSpeedMultiplier while skip is pressed, e.g. 2 s becomes 0.5 s. The flag is
	/// read at call time, so only durations computed after skip is pressed get shorter.
	/// </summary>
	private float GetDurationValue(float duration)
	{
		if(TrialController.Instance.IsSkipPressed)
		{
			return duration/skipSpeedMultiplier;
		}
		else
		{
			return duration;
		}
	}

	private float GetTimeScalingDuration()
	{
		return GetDurationValue(timeScalingDuration);
	}

	private float GetRoadAnimationPreBattleDuration()
	{
		return GetDurationValue(roadAnimationPreBattleDuration);
	}

	private float GetRoadAnimationPostBattleDuration()
	{
		return GetDurationValue(roadAnimationPostBattleDuration);
	}

	/// <summary>
	/// Fixed half-second camera fade, skip-aware.
	/// </summary>
	private float GetCameraFxDuration()
	{
		return GetDurationValue(0.5f);
	}

	private float GetBattleNameStayDuration()
	{
		return GetDurationValue(this.battleNameStayDuration);
	}

	private float GetCardsArrivalDuration()
	{
		return GetDurationValue(this.cardsArrivalDuration);
	}

	private float GetBoostAnimationDuration()
	{
		return GetDurationValue(this.boostAnimationDuration);
	}
    
    /// <summary>
    /// Builds the battle screen before any battle is set up and caches the dark layer image used by
    /// DoDarkenLayerAnim.
    /// </summary>
    public void Start() {
        if(CardBattleUIPrefab != null) {
            GameObject cardBattleUIGao = GameObject.Instantiate(CardBattleUIPrefab) as GameObject;
            screenTransform = cardBattleUIGao.transform as RectTransform;
            InitCardBattleUI();
        }

		if (TrialController.Instance != null)
		{
			darkenLayerImage = TrialController.Instance.BattleDarkLayer.GetComponent<Image>();
		}
    }


	/// <summary>
	/// Rebuilds one side's list of skills to apply. Cards with no skill, or unusable cards, are
	/// skipped; Active skills are left for battle time; leader skills count only on the leader; a
	/// non-cumulative passive keeps one entry per skill ID, the one with the highest ParamValue;
	/// entries with SkillId.None are dropped.
	/// </summary>
	private void ComputeCardSkillsToApply(bool isOpponent)
	{

		List <CardRepresentationForBattle> currentFields = LTeamCard;
		List <CardSkill> currentCardSkills = LCardSkillsToApply;

		if (isOpponent)
		{
			currentFields = LFoeCard;
			currentCardSkills = LCardSkillsToApply_Opponent;
		}

		// Starts from empty on each call, so calling it again does not stack skills.
		currentCardSkills.Clear();

		// For each card
		foreach(CardRepresentationForBattle card in currentFields){
			// get the card Skill
			CardSkill sk = card.cardDataForTrial.GetCardData().Skill;
			bool shouldBeApplied = true;
			if(sk != null) {
				// Unusable cards contribute no skill.
				if (!card.cardDataForTrial.IsUsable())
					continue;

				shouldBeApplied = true;
				// noncumulative skills have to be sorted
				if(sk.Type == CardSkill.SkillType.Passive && !sk.IsCumulative) {
					// E.g. two same-ID passives with ParamValue 5 then 8: the 5 is removed and the
					// 8 added; in the order 8 then 5, or with equal values, the later one is not
					// added.
					CardSkill alreadyExisting = null;
					for(int i = 0; i < currentCardSkills.Count && alreadyExisting == null; ++i) {
						CardSkill s = currentCardSkills[i];
						// if Skills have same Id
						if(s.ID == sk.ID) {
							// if this new Skill is better
							if(sk.ParamValue > s.ParamValue) {
								alreadyExisting = s;
							}
							else {
								// this Skill should not be applied
								shouldBeApplied = false;
							}
						}
					}
					// remove the existing Skill because it is not better
					if(alreadyExisting != null) {
						currentCardSkills.Remove(alreadyExisting);
					}
				}
				else if(sk.Type == CardSkill.SkillType.Active) {
					// Active skills are resolved per battle by ComputeActiveSkillEffect, not
					// during setup.
					shouldBeApplied = false;
				}
				else if(sk.Type == CardSkill.SkillType.LeaderSkill) {
					if(!card.cardDataForTrial.IsLeader()){
						shouldBeApplied = false;
					}
				}
				
				// Cumulative passives and any other skill type reach here with shouldBeApplied
				// still true.
				if(shouldBeApplied && sk.ID != CardSkill.SkillId.None) {
				    currentCardSkills.Add(sk);
				}
			}
		}
	}
	
	private void ComputeCardSkillsToApply_All(){
		ComputeCardSkillsToApply(false);
		ComputeCardSkillsToApply(true);
	}
	
	/// <summary>
	/// Each stored skill receives the whole team list, so one skill can change several cards; the
	/// display catches up when ApplySkillBonusOnSetup runs.
	/// </summary>
	private void ComputeSkillsEffect() {
		Debug.Log ("ComputeSkillsEffect for Team cards");

		foreach(CardSkill sk in LCardSkillsToApply) {
			sk.ComputeEffects(LTeamCard);
		}
	}
	
	private void ComputeSkillsEffect_Opponent()
	{
		Debug.Log ("ComputeSkillsEffect for Opponent cards");
		
		foreach(CardSkill sk in LCardSkillsToApply_Opponent) {
			sk.ComputeEffects(LFoeCard);
		}
	}
	
	/// <summary>
	/// Returns Failed unless the card holds an Active skill; otherwise the skill receives the
	/// launcher, its own team and the other team, swapped when the launcher is a foe card.
	/// </summary>
	private CardSkill.ActiveSkillResult ComputeActiveSkillEffect(CardRepresentationForBattle card, bool isFriendTeam = true){
		CardSkill.ActiveSkillResult result = CardSkill.ActiveSkillResult.Failed;
		
		CardSkill sk = card.cardDataForTrial.GetCardData().Skill;
		if(sk != null) {
			if(sk.Type == CardSkill.SkillType.Active) {
				if(isFriendTeam){
					result = sk.ComputeActiveEffects(card, LTeamCard, LFoeCard);
				}
				else{
					result = sk.ComputeActiveEffects(card, LFoeCard, LTeamCard);
				}
			}
		}	
		
		return result;
	}
	
	
	
    /// <summary>
    /// Setup sequence: hides the step banner, slows the road view to a stop and greys the camera,
    /// slides foe cards in, applies obstructive skills, shows skill names and bonuses for both
    /// sides, lets the AI pick the foe card, then opens the player's choice. Bonuses are applied
    /// before the AI pick so the values it compares include them.
    /// </summary>
    protected IEnumerator CardBattleSetupAnimation_Coroutine(){
    	yield return new WaitForSeconds(GetBattleNameStayDuration());
    	
	    StartCoroutine(TrialController.Instance.HideStepNameBanner_Coroutine());
	    StartCoroutine(TrialController.Instance.DoStepDescritionDisappear_Coroutine());
	    
		if(trialBattleRoadController != null) {
			yield return new WaitForSeconds(GetRoadAnimationPreBattleDuration());
			
			float elapsedTime = 0;
			// The ramp length is re-read every frame, so pressing skip shortens a ramp already
			// underway; at 0.1 s of 0.2 s the ratio is 0.5.
			while(elapsedTime < GetTimeScalingDuration()) {
				yield return null;
				elapsedTime += Time.deltaTime;
				trialBattleRoadController.TimeScaleRatio = Mathf.Lerp(1f, 0f, Mathf.InverseLerp(0f, GetTimeScalingDuration(), elapsedTime));
			}
			
			// Forces an exact stop, pushes one last update at that ratio, then stops the road's
			// own updates.
			trialBattleRoadController.TimeScaleRatio = 0;
	    	trialBattleRoadController.EntityUpdate();
	    	trialBattleRoadController.StopSelfUpdating();

	    	// Started without waiting; the following wait of the same length lets the grey-out and
	    	// zoom finish.
	    	StartCoroutine(CameraFx_Coroutine(true));
	    	trialBattleRoadController.SetAnimatedObjects(false);
			yield return new WaitForSeconds(GetCameraFxDuration());
		}
		
	    // Cards animation
	    int nbCards = CardBattleConfiguration.GetFoeTeamNumberNbCards(battleConfiguration.foeTeamNumber);
	    for(int i = 0; i < nbCards; ++i) {
	        // Slides each foe card from its parked position to its slot.
	        AnimeCardToPosition(LFoeCard[i], LFoeCardPlaceholder[i].localPosition, GetCardsArrivalDuration(), LeanTweenType.easeOutCubic);            
	    }

	    //play swoosh sound
		Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Swoosh);
	            
		// The icon is a child of the first foe card, so it arrives with that card.
		if(TrialController.Instance.IsMultiplayer || battleConfiguration.useFoe1AsLeader)
		{
			if(foeLeaderIcon != null && foeLeaderIconPlaceholder != null) 
			{
				foeLeaderIcon.gameObject.SetActive(true);
			}
		}

		yield return new WaitForSeconds(0.1f);

		// Check Obstructive Skills active (friends team)
		CardSkill obstructiveSkill = TrialController.Instance.CheckObstructiveSkill(false);
		// The skill returned for false lowers SkillBonus_AllStats of every foe card by its
		// ParamValue, e.g. by 10 each; the one returned for true does the same to the player's
		// team.
		if (obstructiveSkill != null)
		{
			Debug.Log ("activating obstructing skill on opponent team!");
			foreach (CardRepresentationForBattle crfb in LFoeCard)
			{
				crfb.cardDataForTrial.SkillBonus_AllStats -= obstructiveSkill.ParamValue;
			}
		}
		
		// Check Obstructive Skills active (foe team)
		obstructiveSkill = TrialController.Instance.CheckObstructiveSkill(true);
		if (obstructiveSkill != null)
		{
			Debug.Log ("activating obstructing skill on friend team!");
			foreach (CardRepresentationForBattle crfb in LTeamCard)
			{
				crfb.cardDataForTrial.SkillBonus_AllStats -= obstructiveSkill.ParamValue;
			}
		}
		// Deactivate this Skill so it is not used the next battle
		TrialController.Instance.DeactivateObstructiveSkill();
		
		// Display skill names
		foreach(CardRepresentationForBattle crfb in LTeamCard)
		{
			// Only usable cards with a skill get a label, and a leader skill is labelled only when
			// its IndexInDeck is 0. The label index is the skill's IndexInDeck, so it must be 0 to
			// 4.
			if(crfb.cardDataForTrial.IsUsable())
			{
				CardSkill currentSkill = crfb.cardDataForTrial.GetCardData().Skill;
				if(currentSkill == null) {
					continue;
				}
				
				int index = currentSkill.IndexInDeck;
				
				if(currentSkill.Type == CardSkill.SkillType.LeaderSkill && index > 0)
				{
					continue;
				}
				
				skillInfoLabel_Card[index].gameObject.SetActive (true);
				skillInfoLabel_Card[index].text = currentSkill.Name;
				
			}
		}
    	// Plays the skill effect on each card whose skill made the list, found by IndexInDeck in
    	// LTeamCard.
    	foreach(CardSkill cs in LCardSkillsToApply) {
		    int deckIndex = cs.IndexInDeck;
		    RectTransform cardRectTransform = LTeamCard[deckIndex].gameObject.GetComponent<RectTransform>();
		    StartCoroutine(UIUtil.PlayFX_Coroutine(cardSkillEffectPrefab, cardRectTransform, GetDurationValue(0.5f)));
    	}
    	
    	// Effects are computed first so ApplySkillBonusOnSetup has values to animate.
    	ComputeSkillsEffect();
		// Applying Skills bonus
		foreach(CardRepresentationForBattle crfb in LTeamCard)
		{
			crfb.ApplySkillBonusOnSetup(battleConfiguration, GetBoostAnimationDuration(), false);
		}
		
		// Same labelling, effect and bonus steps for the foe side.
		foreach(CardRepresentationForBattle crfb in LFoeCard)
		{
			if(crfb.cardDataForTrial.IsUsable())
			{
				CardSkill currentSkill = crfb.cardDataForTrial.GetCardData().Skill;
				if(currentSkill == null) {
					continue;
				}
				int index = currentSkill.IndexInDeck;
				
				if(currentSkill.Type == CardSkill.SkillType.LeaderSkill && index > 0)
				{
					continue;
				}
				
				skillInfoLabel_CardOp[index].gameObject.SetActive (true);
				skillInfoLabel_CardOp[index].text = currentSkill.Name;
			}
		}
    	foreach(CardSkill cs in LCardSkillsToApply_Opponent) {
		    int deckIndex = cs.IndexInDeck;
		    RectTransform cardRectTransform = LFoeCard[deckIndex].gameObject.GetComponent<RectTransform>();
		    StartCoroutine(UIUtil.PlayFX_Coroutine(cardSkillEffectPrefab, cardRectTransform, GetDurationValue(0.5f)));
    	}

    	ComputeSkillsEffect_Opponent();
    	
		// Applying Skills bonus
		foreach(CardRepresentationForBattle crfb in LFoeCard)
		{
			crfb.ApplySkillBonusOnSetup(battleConfiguration, GetBoostAnimationDuration(), false);
		}
			
		// The foe's card is chosen before the player can pick, from the cards' boosted values.
		SelectFoeCard (LFoeCard, LTeamCard, battleConfiguration.battleStat);
		
		// Cleared before the state change so StartBattleAnimation's guard can pass.
		animationCoroutine = null;
		
		battleState = BattleState.WAITING_FOR_CARD_CHOICE;
		
		// Help resumes only outside tournaments, in the first two gameplay tutorial stages, and
		// for the first battle configuration.
		if(GameDataManager.Instance.TournamentPlayed == null 
	        && (GameDataManager.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.GamePlay_1 
		    || GameDataManager.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.GamePlay_2))
		{
		    if(TrialController.Instance.CurrentCardBattleConfigurationIndex == 0) {
		       HelpManager.Instance.ResumeHelp();
		    }
		}

		// In auto mode the AI picks for the player right away; otherwise the idle card animation
		// loops until a pick.
		if (TrialController.Instance.IsAutoModeOn)
		{
			OnAutoModeActivated();
		}
		else
		{
		
			cardAnimationCoroutine = StartCoroutine(PlayCardWaitAnim_Coroutine());
		}
	}

	/// <summary>
	/// Picks the player's card with the same AI from the player's side; does nothing unless a pick
	/// is awaited, so it can be called whenever auto mode is switched on.
	/// </summary>
	public void OnAutoModeActivated(){

		if(battleState == BattleState.WAITING_FOR_CARD_CHOICE) {
			CardRepresentationForBattle betStrategyCard = SelectBestCardWithAI(LTeamCard, LFoeCard, battleConfiguration.battleStat);
            CardSelected(betStrategyCard);
        }

	}
	
	/// <summary>
	/// Waits two seconds, starts each team card's wait animation 0.1 s apart, then starts a fresh
	/// copy of itself while a pick is still awaited; the handle points at the newest copy so
	/// StartBattleAnimation stops the running one. These waits are not skip-aware.
	/// </summary>
	private IEnumerator PlayCardWaitAnim_Coroutine()
	{
		
		yield return new WaitForSeconds(2f);
		
		foreach(CardRepresentationForBattle crfb in LTeamCard)
		{
			crfb.StartWaitAnim();
			yield return new WaitForSeconds(0.1f);
		}
		
		// We check that we are still waiting for card choice
		if(battleState == BattleState.WAITING_FOR_CARD_CHOICE) 
		{
			cardAnimationCoroutine = StartCoroutine(PlayCardWaitAnim_Coroutine());
		}
	}
	
    protected void StartBattleAnimation(){
				
	    if(cardAnimationCoroutine != null)
	    {
	        StopCoroutine(cardAnimationCoroutine);
	    }
		// Hides all five label slots per side, matching the five created in InitCardBattleUI.
		for(int index = 0; index < 5; index++)
		{
			skillInfoLabel_Card [index].gameObject.SetActive (false);
			skillInfoLabel_CardOp [index].gameObject.SetActive (false);
		}
    	// The battle starts once, from the waiting state, with no other coroutine running.
    	if(battleState == BattleState.WAITING_FOR_CARD_CHOICE && animationCoroutine == null)
    	{
    		battleState = BattleState.BATTLE_ANIMATION;
	        animationCoroutine = StartCoroutine(BattleAnimation_Coroutine());
	    }
    }
    
    
    private void ApplySkillBonusOnTeam(){
    	foreach(CardRepresentationForBattle crfb in LTeamCard)
		{
			crfb.ApplySkillBonusOnSetup(battleConfiguration, GetBoostAnimationDuration());
		}
    }    
    
    private void ApplySkillBonusOnOpponentTeam(){
    	foreach(CardRepresentationForBattle crfb in LFoeCard)
		{
			crfb.ApplySkillBonusOnSetup(battleConfiguration, GetBoostAnimationDuration());
		}
    }
    
    /// <summary>
    /// Maps an Active skill's result to the cards whose bonus display needs refreshing, seen from
    /// the launcher's side: a foe skill returning UpdateOpponentTeam refreshes the player's team.
    /// DoNothing and Failed refresh nothing.
    /// </summary>
    private void ComputeActiveSkillResult(CardSkill.ActiveSkillResult activeResult, bool isFriendTeam){
    	
    	CardRepresentationForBattle relevantCardBattle = isFriendTeam ? selectedPlayerCard : selectedFoeCard;
    	   	
    	switch(activeResult){
    		case CardSkill.ActiveSkillResult.UpdateLauncher:{
    			relevantCardBattle.ApplySkillBonusOnSetup(battleConfiguration, GetBoostAnimationDuration());
    		}
    			break;
    		case CardSkill.ActiveSkillResult.UpdateLauncherTeam:{
				if(isFriendTeam){
					ApplySkillBonusOnTeam();
				}
				else{
					ApplySkillBonusOnOpponentTeam();
				}
    		}
    			break;
    		case CardSkill.ActiveSkillResult.UpdateOpponentTeam:{
    			if(isFriendTeam){
    				ApplySkillBonusOnOpponentTeam();
    			}
    			else{
    				ApplySkillBonusOnTeam();
    			}
    		}
    			break;
    		case CardSkill.ActiveSkillResult.UpdateEveryone:{
    			ApplySkillBonusOnTeam();
    			ApplySkillBonusOnOpponentTeam();
    		}
    			break;
    		case CardSkill.ActiveSkillResult.DoNothing:
    		case CardSkill.ActiveSkillResult.Failed: {
				// nothing to do
			}
    			break;
    	}
    }

	/// <summary>
	/// Fading in raises the grey amount from 0 to 0.75 and narrows the field of view by 12 degrees,
	/// e.g. 60 to 48; fading out does the reverse from the current field of view. Elapsed time is
	/// clamped so the last frame lands exactly on the end values.
	/// </summary>
	private IEnumerator CameraFx_Coroutine(bool doFadeIn){
		float elapsedTime = 0f;
		float fadeDuration = GetCameraFxDuration();
		float amountMax = 0.75f;
		
		float startAmount = doFadeIn ? 0f: amountMax;
		float endAmount = doFadeIn ? amountMax: 0f;
		
		float startFoV = trialBattleRoadController.GetCameraFoV();
		float endFoV = doFadeIn ? startFoV - 12f : startFoV + 12f;
		
		while(elapsedTime < fadeDuration)
		{
			elapsedTime = Mathf.Clamp(elapsedTime + Time.deltaTime, 0f, fadeDuration);

			float ratio = (elapsedTime/fadeDuration);
			// Sinusoidal easing gives a slow start and end.
			float newLerpValue = Easing.Sinusoidal.easeInOut(ratio);
			
			float amount = Mathf.Lerp(startAmount, endAmount, newLerpValue);
			trialBattleRoadController.SetGrayScaleAmount(amount);
			
			float fov = Mathf.Lerp(startFoV, endFoV, newLerpValue);
			trialBattleRoadController.SetCameraFoV(fov);
			
			yield return null;
		}
	}
    
	/// <summary>
	/// Resolves Active skills, turns both picks into detailed cards at the centre, computes the
	/// stat margin, then either runs the critical moment or settles the result directly before
	/// handing off to the result animation.
	/// </summary>
	protected IEnumerator BattleAnimation_Coroutine()
	{
		// Work begins one frame after StartBattleAnimation starts this coroutine.
		yield return null;
		//playing click sound
		Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.DrawCard);
		
		// test if Skill is active
		CardSkill.ActiveSkillResult activeResultTeam = ComputeActiveSkillEffect(selectedPlayerCard);
		ComputeActiveSkillResult(activeResultTeam, true);
		CardSkill.ActiveSkillResult activeResultFoe = ComputeActiveSkillEffect(selectedFoeCard, false);
		ComputeActiveSkillResult(activeResultFoe, false);
		
		// Any result but Failed, DoNothing included, shows the activation label for two seconds;
		// the two sides are shown one after the other.
		if (activeResultTeam != CardSkill.ActiveSkillResult.Failed)
		{
			skillInfoFriendLabel.gameObject.SetActive(true);
			string skillsStr = selectedPlayerCard.cardDataForTrial.GetCardData().Skill.Name;
			skillInfoFriendLabel.text = Localization.Get("SKILL_ACTIVATING") + " : " + skillsStr;
			RectTransform selectedCardRect = selectedPlayerCard.gameObject.GetComponent<RectTransform>();
			StartCoroutine(UIUtil.PlayFX_Coroutine(cardSkillEffectPrefab, selectedCardRect, GetDurationValue(0.5f)));

			Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Skill);
			yield return new WaitForSeconds(GetDurationValue(2f));
			skillInfoFriendLabel.gameObject.SetActive(false);
		}
		
		if (activeResultFoe != CardSkill.ActiveSkillResult.Failed)
		{
			skillInfoOpponentLabel.gameObject.SetActive(true);
			string skillsStr = selectedFoeCard.cardDataForTrial.GetCardData().Skill.Name;
			skillInfoOpponentLabel.text = Localization.Get("SKILL_ACTIVATING") + " : " + skillsStr;
			RectTransform selectedCardRect = selectedFoeCard.gameObject.GetComponent<RectTransform>();
			StartCoroutine(UIUtil.PlayFX_Coroutine(cardSkillEffectPrefab, selectedCardRect, GetDurationValue(0.5f)));
			
			Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Skill);
			yield return new WaitForSeconds(GetDurationValue(2f));
			skillInfoOpponentLabel.gameObject.SetActive(false);
		}
			
		int nbCards = CardBattleConfiguration.GetFoeTeamNumberNbCards(battleConfiguration.foeTeamNumber);
		// Unchosen foe cards slide back above their slots.
		for(int i = 0; i < nbCards; ++i) {
			if(LFoeCard[i] != selectedFoeCard) {
				AnimeCardToPosition(LFoeCard[i], LFoeCardPlaceholder[i].localPosition + Vector3.up * offScreenOffset, GetDurationValue(0.2f), LeanTweenType.easeOutCubic);
			}
		}

		// Each detailed card spawns at its battle card's world position at the initial ratio, with
		// bonus-adjusted stats and the battle stat highlighted, and the battle card is hidden. The
		// player's copy goes under the card's grandparent, the foe's under the card's parent.
		if(selectedPlayerCard != null) {
			GameObject playerDetailedCardGao = GameObject.Instantiate(DetailedCardPrefab) as GameObject;
			playerDetailedCard = playerDetailedCardGao.GetComponent<DetailCollectionCard>();
			playerDetailedCard.HasInfoBox = false;
			playerDetailedCard.CardData = selectedPlayerCard.cardDataForTrial.GetCardData();
	       	playerDetailedCard.UpdateStatsWithSkillBonus(selectedPlayerCard.cardDataForTrial);
			playerDetailedCardGao.transform.position = selectedPlayerCard.transform.position;
			playerDetailedCardGao.transform.SetParent(selectedPlayerCard.transform.parent.parent);
			playerDetailedCardGao.transform.localScale = Vector3.one * detailedCardInitialRatio;

			playerDetailedCard.HighlightStatFromBattleConfig(battleConfiguration, selectedPlayerCard);
			
			selectedPlayerCard.gameObject.SetActive(false);

			GameObject foeDetailedCardGao = GameObject.Instantiate(DetailedCardPrefab) as GameObject;
			foeDetailedCard = foeDetailedCardGao.GetComponent<DetailCollectionCard>();
			foeDetailedCard.HasInfoBox = false;
			foeDetailedCard.CardData = selectedFoeCard.cardDataForTrial.GetCardData();
			foeDetailedCard.UpdateStatsWithSkillBonus(selectedFoeCard.cardDataForTrial);
			
						
			foeDetailedCardGao.transform.position = selectedFoeCard.transform.position;
			foeDetailedCardGao.transform.SetParent(selectedFoeCard.transform.parent);
			foeDetailedCardGao.transform.localScale = Vector3.one * detailedCardInitialRatio;

			foeDetailedCard.HighlightStatFromBattleConfig(battleConfiguration, selectedFoeCard);

			selectedFoeCard.gameObject.SetActive(false);
			
			float cardMorphDuration = GetDurationValue(0.5f);
			
			StartCoroutine(UIUtil.PlayFX_Coroutine(cardMorphEffectPrefab, foeDetailedCardGao.GetComponent<RectTransform>(), cardMorphDuration));
			StartCoroutine(UIUtil.PlayFX_Coroutine(cardMorphEffectPrefab, playerDetailedCardGao.GetComponent<RectTransform>(), cardMorphDuration));

			// Waits for the morph effect before moving the cards.
			yield return new WaitForSeconds(cardMorphDuration);
		}
		
		// play swoosh sound
		Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Swoosh);

		if(selectedPlayerCard != null) {
			// Reparents keeping the world position, then tweens to the fight slot's local position
			// in that parent.
			AnimeCardToPositionWithParentChange(playerDetailedCard.gameObject, playerCardBattlePlaceholder.localPosition, playerCardBattlePlaceholder.parent as RectTransform, GetDurationValue(0.2f));
			AnimeCardToScale(playerDetailedCard.gameObject, playerCardBattlePlaceholder.localScale, GetDurationValue(0.2f));
		}
		if(selectedFoeCard != null) {
			AnimeCardToPositionWithParentChange(foeDetailedCard.gameObject, foeCardBattlePlaceholder.localPosition, foeCardBattlePlaceholder.parent as RectTransform, GetDurationValue(0.2f));
			AnimeCardToScale(foeDetailedCard.gameObject, foeCardBattlePlaceholder.localScale, GetDurationValue(0.2f));
		}
		
		// Waits a little longer than the 0.2 s move so both cards have arrived.
		float scaleCardAnimDelay = GetDurationValue(0.3f);
		yield return new WaitForSeconds(scaleCardAnimDelay);
		
		StartCoroutine(DoDarkenLayerAnim(true));

		float waitForBattleDuration = GetDurationValue(1f);
		yield return new WaitForSeconds(waitForBattleDuration);

		Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.ElectricRise);
		
		float battleEffectDuration = GetDurationValue(1.5f);
		// Effect choice follows the player's card rarity.
		GameObject battleEffectPrefab = GetBattleEffectPrefab(selectedPlayerCard);
		
		StartCoroutine(UIUtil.PlayFX_Coroutine(battleEffectPrefab, cardBattleEffectsPlaceholder, battleEffectDuration));
		
		if(foeDetailedCard != null) {
			foeDetailedCard.SetShakingState(true);
		}
		if(playerDetailedCard != null) {
			playerDetailedCard.SetShakingState(true);
		}
		
		yield return new WaitForSeconds(battleEffectDuration);
		
		if(foeDetailedCard != null) {
			foeDetailedCard.SetShakingState(false);
		}
		if(playerDetailedCard != null) {
			playerDetailedCard.SetShakingState(false);
		}

		float statAnimationTime;
		
		// Player value minus foe value on the battle stat, or on the stat pair when the battle
		// uses two stats; e.g. 82 against 75 gives 7.
		int statValuePlayerMargin = 0;
		if (selectedFoeCard != null && selectedPlayerCard != null)
		{
			if(battleConfiguration.battleWithTwoStats) 
			{
				statValuePlayerMargin = selectedPlayerCard.GetCoupleStatsBattleValue (battleConfiguration.battleStat, battleConfiguration.battleSecondStat)
					- selectedFoeCard.GetCoupleStatsBattleValue (battleConfiguration.battleStat, battleConfiguration.battleSecondStat);
			}
			
			else
			{
				
				statValuePlayerMargin = selectedPlayerCard.GetSingleStatBattleValue(battleConfiguration.battleStat)
					- selectedFoeCard.GetSingleStatBattleValue(battleConfiguration.battleStat);
			}

		}

		// Close call: skip is disabled, the critical-moment scene is loaded and awaited, and its
		// controller is given the margin, both cards and the stat.
		if(Mathf.Abs(statValuePlayerMargin) <= maxDifferenceForCriticalMomentTrigger)
		{
			SpawnUiEffect(criticalMomentEffectPrefab, cardBattleEffectsPlaceholder);
			TrialController.Instance.SetSkipEnabled(false);
			// Flagged as loading for the scene load and a short delay after it.
			Singleton<PerformanceManager>.Instance.IsLoading = true;
            yield return StartCoroutine(Singleton<SceneManager>.Instance.LoadSceneAdditiveASync( criticalMomentsMapName));
			float battleCriticalMomentDelay = GetDurationValue(0.5f);
			yield return new WaitForSeconds(battleCriticalMomentDelay);
			Singleton<PerformanceManager>.Instance.IsLoading = false;

			CriticalMomentController = FindObjectOfType<CriticalMomentController>();
			CriticalMomentController.skillDifference = statValuePlayerMargin;
			CriticalMomentController.Initialize();
			CriticalMomentController.view.SetCards(selectedPlayerCard, selectedFoeCard);
			CriticalMomentController.view.SetCriticalMomentType(battleConfiguration.battleStat);


			// Stores the cards' x positions so they can return after sliding 280 units beyond the
			// screen edges.
			float oldFoeX = foeDetailedCard.transform.localPosition.x;
			float oldPlayerX = playerDetailedCard.transform.localPosition.x;

			LeanTween.moveLocalX(foeDetailedCard.gameObject, Screen.width + 280f, 0.7f);
			LeanTween.moveLocalX(playerDetailedCard.gameObject, -Screen.width - 280f, 0.7f);

			// GameObject.Find only sees active objects, so this is null when the bottom card row
			// is already hidden.
			GameObject bottomCards = GameObject.Find("Cards Bottom Anchor");
			if (bottomCards)
			{
				 bottomCards.SetActive(false);
			}
			// hide UI before starting the coroutine : CriticalMomentController.view.ShowCameraView()
			StartCoroutine(DoDarkenLayerAnim(false));
			yield return new WaitForSeconds(0.7f);
			// HideUi moves the screen back under this controller and turns it off, leaving the
			// sprint scene visible.
			HideUi();

			// Polls once per frame until the sprint reports it is finished.
			while(!CriticalMomentController.IsSequenceDone())
			{
				yield return null;
			}

			TrialController.Instance.SetSkipEnabled(true);

			int playerCriticalStatBonus = CriticalMomentController.GetPlayerBonus();
			int enemyCriticalStatBonus = CriticalMomentController.GetEnemyBonus();



			LeanTween.moveLocalX(foeDetailedCard.gameObject, oldFoeX, 0.7f);
			LeanTween.moveLocalX(playerDetailedCard.gameObject, oldPlayerX, 0.7f);
			if (bottomCards)
			{
				bottomCards.SetActive(true);
			}
			ShowUi();

			StartCoroutine(DoDarkenLayerAnim(true));
			yield return new WaitForSeconds(0.7f);
			
			CardBattleResultType result;

			// Adds the sprint bonuses to the margin: 7 with a player bonus of 3 and a foe bonus of
			// 12 gives -2, a loss. Only draws and wins record the player's bonus in
			// LCriticalMomentResult.
			statValuePlayerMargin += playerCriticalStatBonus - enemyCriticalStatBonus;

			if (statValuePlayerMargin < 0)
			{
				result = CardBattleResultType.LOSE;
				
			}
			else if (statValuePlayerMargin == 0)
			{
				result = CardBattleResultType.DRAW;
				TrialController.Instance.LCriticalMomentResult.Add(playerCriticalStatBonus);

			}
			else
			{
				result = CardBattleResultType.WIN;
				TrialController.Instance.LCriticalMomentResult.Add(playerCriticalStatBonus);
			}


			statAnimationTime = GetDurationValue(1.5f);
			// Both detailed cards show their sprint offset over the stat animation, which is
			// waited out before reporting.
			foeDetailedCard.ApplyCriticalMomentOffset(selectedFoeCard.cardDataForTrial, battleConfiguration.battleStat, enemyCriticalStatBonus, statAnimationTime);
			playerDetailedCard.ApplyCriticalMomentOffset(selectedPlayerCard.cardDataForTrial, battleConfiguration.battleStat, playerCriticalStatBonus, statAnimationTime);

			// The last strengths are the values the battle was decided on, the sprint's offsets included.
			TrialController.Instance.LastPlayerCardStrength = battleConfiguration.battleWithTwoStats ? selectedPlayerCard.GetCoupleStatsBattleValue (battleConfiguration.battleStat, battleConfiguration.battleSecondStat) : selectedPlayerCard.GetSingleStatBattleValue (battleConfiguration.battleStat);
			TrialController.Instance.LastOpponentCardStrength = battleConfiguration.battleWithTwoStats ? selectedFoeCard.GetCoupleStatsBattleValue (battleConfiguration.battleStat, battleConfiguration.battleSecondStat) : selectedFoeCard.GetSingleStatBattleValue (battleConfiguration.battleStat);
			
			yield return new WaitForSeconds(statAnimationTime);

			// Reports margin, result and both cards' data to TrialController once the stat
			// animation is done.
			TrialController.Instance.CardStatBattleResultNotification(statValuePlayerMargin, result, 
			                                                          selectedPlayerCard.cardDataForTrial.GetCardData(), selectedFoeCard.cardDataForTrial.GetCardData());
			
			selectedPlayerCard.gameObject.SetActive(true);
			// Passing false skips the team-wide FX and leaves the road stopped in
			// BattleEndAnimation_Coroutine.
			switch(result)
			{
				case CardBattleResultType.WIN :{
					animationCoroutine = StartCoroutine(WinAnimation_Coroutine(false));
				}
					break;
				case CardBattleResultType.LOSE : {
					animationCoroutine = StartCoroutine(LoseAnimation_Coroutine(false));
				}
					break;
				case CardBattleResultType.DRAW : {
					animationCoroutine = StartCoroutine(DrawAnimation_Coroutine(false));
					break;
				}
			}
		}
		else if(selectedFoeCard != null && selectedPlayerCard != null){
			
			TrialController.Instance.LastPlayerCardStrength = battleConfiguration.battleWithTwoStats ? selectedPlayerCard.GetCoupleStatsBattleValue (battleConfiguration.battleStat, battleConfiguration.battleSecondStat) : selectedPlayerCard.GetSingleStatBattleValue (battleConfiguration.battleStat);
			TrialController.Instance.LastOpponentCardStrength = battleConfiguration.battleWithTwoStats ? selectedFoeCard.GetCoupleStatsBattleValue (battleConfiguration.battleStat, battleConfiguration.battleSecondStat) : selectedFoeCard.GetSingleStatBattleValue (battleConfiguration.battleStat);
			// No sprint in this battle: its entry scores no sprint points.
			TrialController.Instance.LCriticalMomentResult.Add(0);
			
			if(battleConfiguration.battleWithTwoStats) {
				statValuePlayerMargin = selectedPlayerCard.GetCoupleStatsBattleValue (battleConfiguration.battleStat, battleConfiguration.battleSecondStat)
										- selectedFoeCard.GetCoupleStatsBattleValue (battleConfiguration.battleStat, battleConfiguration.battleSecondStat);
			}
			else {
				statValuePlayerMargin = selectedPlayerCard.GetSingleStatBattleValue(battleConfiguration.battleStat)
										- selectedFoeCard.GetSingleStatBattleValue(battleConfiguration.battleStat);
			}
			
			// A positive margin wins, a negative one loses, zero draws; each is reported before
			// its animation starts.
			if(statValuePlayerMargin > 0) {
                if(TrialController.Instance != null) {
                    TrialController.Instance.CardStatBattleResultNotification(statValuePlayerMargin, CardBattleResultType.WIN, selectedPlayerCard.cardDataForTrial.GetCardData(), selectedFoeCard.cardDataForTrial.GetCardData());
                }
			    // animationCoroutine still holds this coroutine's handle, set by
			    // StartBattleAnimation, so on this path the check passes and the result animation
			    // replaces it.
			    if(animationCoroutine != null) {
				    animationCoroutine = StartCoroutine(WinAnimation_Coroutine());
			    }
			}
			else if (statValuePlayerMargin < 0)  {
				if(TrialController.Instance != null) {
					TrialController.Instance.CardStatBattleResultNotification(statValuePlayerMargin, CardBattleResultType.LOSE, selectedPlayerCard.cardDataForTrial.GetCardData(), selectedFoeCard.cardDataForTrial.GetCardData());
				}
			    if(animationCoroutine != null) {
				animationCoroutine = StartCoroutine(LoseAnimation_Coroutine());
			    }
			}
		    else {
                if(TrialController.Instance != null) {
                    TrialController.Instance.CardStatBattleResultNotification(statValuePlayerMargin, CardBattleResultType.DRAW, selectedPlayerCard.cardDataForTrial.GetCardData(), selectedFoeCard.cardDataForTrial.GetCardData());
                }
			    if(animationCoroutine != null) {
				    animationCoroutine = StartCoroutine(DrawAnimation_Coroutine());
				}
			}
		}
		else {
			// Neither a result nor the end callback runs; battleState stays BATTLE_ANIMATION.
			Debug.LogWarning("selectedFoeCard or selectedPlayerCard is null.");
			animationCoroutine = null;
		}
	}

	/// <summary>
	/// Two rarities share each effect slot; unlisted rarities use slot 0.
	/// </summary>
	private GameObject GetBattleEffectPrefab(CardRepresentationForBattle selectedCard)
	{
		// 0 common, 1 rare, 2 epic, 3 legendary
		switch(selectedCard.cardDataForTrial.GetCardData().CardRarity)
		{
			case CardRarity.Common:
			case CardRarity.Uncommon:
				return LBattleEffectPrefab[0];
			case CardRarity.Rare:
			case CardRarity.Super_Rare:
				return LBattleEffectPrefab[1];
			case CardRarity.Ultra_Rare:
			case CardRarity.Epic:
				return LBattleEffectPrefab[2];
			case CardRarity.Legendary:
				return LBattleEffectPrefab[3];
			default:
				return LBattleEffectPrefab[0];
		}
	}

	/// <summary>
	/// Fades the dark layer over half a second with quartic easing. Alpha tops out at 188/255,
	/// about 0.74, and is about 0.37 at the eased midpoint. Fading in turns the layer on first;
	/// fading out turns it off at the end.
	/// </summary>
	private IEnumerator DoDarkenLayerAnim(bool doFadeIn)
	{
		float elapsedTime = 0f;
		float fadeDuration = GetDurationValue(0.5f);

		float alphaStart = 1f;
		float alphaEnd = 0f;
		
		if(doFadeIn)
		{
			alphaStart = 0f;
			alphaEnd = 1f;
			darkenLayerImage.gameObject.SetActive(true);
		}
		
		// Copies the colour once and reuses it, so only alpha changes.
		Color newColor = darkenLayerImage.color;
		
		while(elapsedTime < fadeDuration)
		{
			elapsedTime = Mathf.Clamp(elapsedTime + Time.deltaTime, 0f, fadeDuration);
			
			float ratio = (elapsedTime/fadeDuration);
			float newLerpValue = Easing.Quartic.easeInOut(ratio);
			
			float alphaValue = Mathf.Lerp(alphaStart, alphaEnd, newLerpValue);
			newColor.a = alphaValue*(188f/255f);
			darkenLayerImage.color = newColor;
				
			yield return null;
		}
		
		if(!doFadeIn) {
			darkenLayerImage.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Destroys both detailed cards at once and shows the player's battle card again, with its
	/// display reset and bonuses reapplied at zero duration; the selected foe card stays hidden.
	/// </summary>
	private void SwitchDetailedCardToBattleCard() {
		DestroyImmediate(playerDetailedCard.gameObject);
		DestroyImmediate(foeDetailedCard.gameObject);
			
		selectedPlayerCard.gameObject.SetActive(true);
		selectedPlayerCard.SetStatsDisplayFromBattleConfig(battleConfiguration, 0, false);
		selectedPlayerCard.ApplySkillBonusOnSetup(battleConfiguration, 0);
	}
    
    /// <summary>
    /// The winner lunges back 85, forward 178, back 80, ending 13 units ahead of its start,
    /// mirrored when the foe wins. The loser is knocked 90 units and tilted 320 degrees, an
    /// explosion and smoke play on its slot, both cards rescale, and the tilt is undone before the
    /// dark layer fades out. Callers wait on this coroutine.
    /// </summary>
    protected IEnumerator BattleResultAnimation_Coroutine(bool playerWins){
		float pauseBeforeHitDuration = GetDurationValue(0.3f);
		float animHitDuration1 = GetDurationValue(0.5f);
		float animHitDuration2 = GetDurationValue(0.1f);
		float animHitDuration3 = GetDurationValue(0.3f);
		float MoveX_1 = -85f;
		float MoveX_2 = 178f;
		float MoveX_3 = -80f;

		if(!playerWins) {
			MoveX_1 *= -1f;
			MoveX_2 *= -1f;
			MoveX_3 *= -1f;
		}

		DetailCollectionCard winnerCard = playerWins ? playerDetailedCard : foeDetailedCard;
		DetailCollectionCard loserCard = playerWins ? foeDetailedCard : playerDetailedCard;
		RectTransform winnerCardPlaceHolder = playerWins ? playerCardBattlePlaceholder : foeCardBattlePlaceholder;
		RectTransform loserCardPlaceHolder = playerWins ? foeCardBattlePlaceholder : playerCardBattlePlaceholder;
		
		Vector3 startPos = winnerCard.transform.localPosition;
		Vector3 movePos = startPos;
		movePos.x += MoveX_1;
		
		yield return new WaitForSeconds(pauseBeforeHitDuration);
		
		AnimeCardToPosition(winnerCard.gameObject, movePos, animHitDuration1, LeanTweenType.easeOutCubic);
		yield return new WaitForSeconds(animHitDuration1);
		
		movePos.x += MoveX_2;
		AnimeCardToPosition(winnerCard.gameObject, movePos, animHitDuration2, LeanTweenType.easeOutBounce);
		// Ends 0.04 s early, e.g. 0.06 s of a 0.1 s hit, so the loser's knock starts just before
		// the lunge lands.
		yield return new WaitForSeconds(animHitDuration2 - GetDurationValue(0.04f));
		
		float animHitDuration4 = GetDurationValue(0.15f);
		Vector3 oppStartPos = loserCard.transform.localPosition;
		Vector3 oppMovePos = oppStartPos;
		float oppHitMove = 90f;
		float oppHitAngle = 320f;
		if(!playerWins) {
			oppHitMove *= -1f;
			oppHitAngle *= -1f;
		}
		oppMovePos.x += oppHitMove;
		AnimeCardToPosition(loserCard.gameObject, oppMovePos, animHitDuration4, LeanTweenType.easeOutBounce);
		AnimeCardToRotate(loserCard.gameObject, oppHitAngle, animHitDuration4, LeanTweenType.easeOutBounce);
		
		movePos.x += MoveX_3;
		AnimeCardToPosition(winnerCard.gameObject, movePos, animHitDuration3, LeanTweenType.easeOutCubic);
		
		// play explosion sound
		Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.ExplosionMix);

		float explosionDuration = GetDurationValue(1.0f);
		if(battleExplosionPrefab != null) {
			StartCoroutine(UIUtil.PlayFX_Coroutine(battleExplosionPrefab, loserCardPlaceHolder, explosionDuration, oppHitMove));
		}
		
		yield return new WaitForSeconds(animHitDuration3);
		loserCard.SetShakingState(true);
		
		// The winner grows to 1.1 and the loser shrinks to 0.8 of their fight slot scale.
		AnimeCardToScale(winnerCard.gameObject, winnerCardPlaceHolder.localScale * 1.1f, GetDurationValue(0.2f));
		AnimeCardToScale(loserCard.gameObject, loserCardPlaceHolder.localScale * 0.8f, GetDurationValue(0.2f));
		
		// Finishes out the explosion: 1.0 s less the 0.3 s already waited.
		yield return new WaitForSeconds(explosionDuration - animHitDuration3);
		loserCard.SetShakingState(false);
		
		float smokeDuration = GetDurationValue(1.5f);
		if(battleSmokePrefab != null) {
			float smokeOffsetX = -20f;
			if(!playerWins) {
				smokeOffsetX *= -1f;
			}
			StartCoroutine(UIUtil.PlayFX_Coroutine(battleSmokePrefab, loserCardPlaceHolder, smokeDuration, oppHitMove, smokeOffsetX));
		}
		
		// play water sound
		Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Water);
		loserCard.SetSelected(true);
		
		float hitPauseDelay = GetDurationValue(1.2f);
		yield return new WaitForSeconds(hitPauseDelay);
		
		AnimeCardToRotate(loserCard.gameObject, 0, animHitDuration4, LeanTweenType.easeOutBounce);
		
		float winAnimationDelay = GetDurationValue(0.1f);
		yield return new WaitForSeconds(winAnimationDelay);		
		
		StartCoroutine(DoDarkenLayerAnim(false));
    }
    
	/// <summary>
	/// Marks the player as winner, plays the hit, sends the foe card back above its slot and shows
	/// the player's card at the winner slot with a victory effect, then returns it to its base slot
	/// as a battle card. Points, the chain bonus when WinStreak is above 1, and the rank change
	/// slide in, and UpdateRank receives the rounded step. The end sequence then takes over
	/// animationCoroutine.
	/// </summary>
	protected IEnumerator WinAnimation_Coroutine(bool launchBattleEndAnimation = true){
		TrialController.Instance.battleWinner = TrialController.BattleWinner.Player;
		battleState = BattleState.WIN_ANIMATION;
		
		Coroutine battleCoroutine = StartCoroutine(BattleResultAnimation_Coroutine(true));
		
		// Waits until the hit animation completes.
		yield return battleCoroutine;
		
		if(foeDetailedCard != null) {
			// Keeps the foe card's x and lifts it offScreenOffset above its base slot.
			AnimeCardToPositionWithParentChange(foeDetailedCard.gameObject, new Vector3(selectedFoeCard.transform.localPosition.x, selectedFoeCard.basePlaceholder.localPosition.y + offScreenOffset, 0f), selectedFoeCard.basePlaceholder.parent as RectTransform, GetMoveCardAnimDuration());
		}

		float winnerFxDuration = GetDurationValue(1.5f);
			
		// play winning sound
		Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.BattleWin);
		if(playerDetailedCard != null) {
			AnimeCardToPositionWithParentChange(playerDetailedCard.gameObject, winnerCardBattlePlaceholder.localPosition, winnerCardBattlePlaceholder.parent as RectTransform, GetMoveCardAnimDuration());
			AnimeCardToScale(playerDetailedCard.gameObject, winnerCardBattlePlaceholder.localScale, GetDurationValue(0.2f));
			StartCoroutine(UIUtil.PlayFX_Coroutine(victoryEffectPrefab, winnerCardBattlePlaceholder, winnerFxDuration));
		}
		
		yield return new WaitForSeconds(GetDurationValue(winnerFxDuration));
		
		// In the first gameplay tutorial stage outside tournaments, help may resume and the
		// animation then waits each frame until help reports it is paused.
		if(GameDataManager.Instance.TournamentPlayed == null && GameDataManager.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.GamePlay_1) {
		    if(TrialController.Instance.CurrentCardBattleConfigurationIndex == 0) {
		        HelpManager.Instance.ResumeHelp();
		    }
	        // Wait until tuto has been put in pause
            while(!HelpManager.Instance.IsInPause) {
                yield return null;
            }
		}
		
		// play swoosh sound
		Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Swoosh);

		if(playerDetailedCard != null) {
			AnimeCardToPositionWithParentChange(playerDetailedCard.gameObject, selectedPlayerCard.basePlaceholder.localPosition, selectedPlayerCard.basePlaceholder.parent as RectTransform, GetMoveCardAnimDuration());
			AnimeCardToScale(playerDetailedCard.gameObject, Vector3.one * detailedCardInitialRatio, GetMoveCardAnimDuration());
		}
		
		yield return new WaitForSeconds(GetMoveCardAnimDuration());
		
		// Detailed to Card Battle view
		float cardMorphDuration = GetDurationValue(0.5f);
		StartCoroutine(UIUtil.PlayFX_Coroutine(cardMorphEffectPrefab, selectedPlayerCard.gameObject.GetComponent<RectTransform>(), cardMorphDuration));

		// Swapped after the move so the battle card appears where the detailed card stopped.
		SwitchDetailedCardToBattleCard();
		yield return new WaitForSeconds(cardMorphDuration);
		
		ShowResultText(CardBattleResultType.WIN, GetDurationValue(0.5f));
		
		// The 0.333 s panel staggers and later waits are fixed, not shortened by skip.
		yield return new WaitForSeconds(0.333f);
		ShowResultBattlePoints();
		
		// When the chain bonus panel is shown, the rank panel moves down to the second step.
		int rankOffsetPosId = 1;
		if(TrialController.Instance.WinStreak > 1){
			rankOffsetPosId = 2;
			yield return new WaitForSeconds(0.333f);
			ShowResultChainBonus();
		}		
		
		yield return new WaitForSeconds(0.333f);
		int rankStep = ShowResultNewRank(rankOffsetPosId);
		yield return new WaitForSeconds(0.5f);
		TrialController.Instance.UpdateRank(rankStep);	
		
		yield return new WaitForSeconds(0.5f);

		float shakingDuration = GetDurationValue(1f);
		float winningFxDuration = GetDurationValue(3f);

		if(launchBattleEndAnimation) {
			Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.BattleWin);
			
			foreach(CardRepresentationForBattle crfb in LTeamCard) {
				crfb.SetShakingState(true);
				crfb.PlayWinningTeamFX(winningFxDuration);
			}
			
			yield return new WaitForSeconds(shakingDuration);
			
			foreach(CardRepresentationForBattle crfb in LTeamCard) {
				crfb.SetShakingState(false);
			}
		}
			
		Debug.Log("Battle won!");
		
		// From here animationCoroutine tracks the end sequence; the road is told the player won
		// right after it starts.
		animationCoroutine = StartCoroutine(BattleEndAnimation_Coroutine(launchBattleEndAnimation));
		trialBattleRoadController.SetPlayerBattleResult(true);
	}
	
	/// <summary>
	/// Marks the foe as winner and plays the mirrored hit; battleState becomes LOSE_ANIMATION only
	/// after the hit. No points or chain bonus are shown, the rank step appears in the first slot,
	/// and the team cards jolt before the end sequence starts.
	/// </summary>
	protected IEnumerator LoseAnimation_Coroutine(bool launchBattleEndAnimation = true){
		TrialController.Instance.battleWinner = TrialController.BattleWinner.Opponent;

		Coroutine battleCoroutine = StartCoroutine(BattleResultAnimation_Coroutine(false));
		
		yield return battleCoroutine;
		
		battleState = BattleState.LOSE_ANIMATION;
		
		// play swoosh sound
		Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Swoosh);
		
		if(foeDetailedCard != null) {
			AnimeCardToPositionWithParentChange(foeDetailedCard.gameObject, new Vector3(selectedFoeCard.transform.localPosition.x, selectedFoeCard.basePlaceholder.localPosition.y + offScreenOffset, 0f), selectedFoeCard.basePlaceholder.parent as RectTransform, GetMoveCardAnimDuration());
		}
		
		if(playerDetailedCard != null) {
			AnimeCardToPositionWithParentChange(playerDetailedCard.gameObject, selectedPlayerCard.basePlaceholder.localPosition, selectedPlayerCard.basePlaceholder.parent as RectTransform, GetMoveCardAnimDuration());
			AnimeCardToScale(playerDetailedCard.gameObject, Vector3.one * detailedCardInitialRatio, GetMoveCardAnimDuration());
		}
		
		yield return new WaitForSeconds(GetMoveCardAnimDuration());
		
		// Detailed to Card Battle view
		float cardMorphDuration = GetDurationValue(0.5f);
		StartCoroutine(UIUtil.PlayFX_Coroutine(cardMorphEffectPrefab, selectedPlayerCard.gameObject.GetComponent<RectTransform>(), cardMorphDuration));
		
		
		SwitchDetailedCardToBattleCard();
		yield return new WaitForSeconds(cardMorphDuration);
		
		ShowResultText(CardBattleResultType.LOSE, GetDurationValue(0.5f));
		
		yield return new WaitForSeconds(0.333f);
		
		// rankstep always negative
		int rankStep = ShowResultNewRank(0);
		yield return new WaitForSeconds(0.5f);
		TrialController.Instance.UpdateRank(rankStep);	
		
		yield return new WaitForSeconds(0.5f);


		// Each team card tilts 23 degrees and shrinks to 0.85 with an elastic ease, then returns
		// linearly.
		float hitDuration = GetDurationValue(0.2f);
		float hitAngle = 23f;
		Vector3 hitScale = Vector3.one * 0.85f;
		
		foreach(CardRepresentationForBattle crfb in LTeamCard)
		{
			LeanTween.rotateZ(crfb.gameObject, hitAngle, hitDuration).setEase(LeanTweenType.easeOutElastic);
			LeanTween.scale(crfb.gameObject, hitScale, hitDuration).setEase(LeanTweenType.easeOutElastic);
		}
		
		float hitDelay = GetDurationValue(0.6f);
		yield return new WaitForSeconds(hitDelay);
		
		float hitRecoveryDuration = GetDurationValue(0.4f);
		foreach(CardRepresentationForBattle crfb in LTeamCard)
		{
			LeanTween.rotateZ(crfb.gameObject, 0f, hitRecoveryDuration).setEase(LeanTweenType.linear);
			LeanTween.scale(crfb.gameObject, Vector3.one, hitRecoveryDuration).setEase(LeanTweenType.linear);
		}
		
		float hitRecoveryDelay = GetDurationValue(0.4f);
		yield return new WaitForSeconds(hitRecoveryDelay);
		
		if(launchBattleEndAnimation) {
			float fxDuration = GetDurationValue(3f);
			foreach(CardRepresentationForBattle crfb in LTeamCard)
			{
				crfb.PlayLosingTeamFX(fxDuration);
			}
		}
		
		// play loosing sound
		Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Water);
		
		Debug.Log("Battle lost!");
		animationCoroutine = StartCoroutine(BattleEndAnimation_Coroutine(launchBattleEndAnimation));
		trialBattleRoadController.SetPlayerBattleResult(false);
	}
    
    /// <summary>
    /// No hit: both detailed cards shrink to 0.8 of their fight scale, return as in a loss, and the
    /// draw text, points and rank step slide in before the end sequence.
    /// </summary>
    protected IEnumerator DrawAnimation_Coroutine(bool launchBattleEndAnimation = true){
        battleState = BattleState.DRAW_ANIMATION;
    	
    	AnimeCardToScale(playerDetailedCard.gameObject, playerCardBattlePlaceholder.localScale * animDrawDetailedCardRatio, GetDurationValue(0.2f));
    	AnimeCardToScale(foeDetailedCard.gameObject, foeCardBattlePlaceholder.localScale * animDrawDetailedCardRatio, GetDurationValue(0.2f));
    	
		float battleDrawScaleDelay = GetDurationValue(0.75f);
    	yield return new WaitForSeconds(battleDrawScaleDelay);
    	
    	StartCoroutine(DoDarkenLayerAnim(false));
    	
    	// play swoosh sound
    	Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Swoosh);

		if(foeDetailedCard != null) {
			AnimeCardToPositionWithParentChange(foeDetailedCard.gameObject, new Vector3(selectedFoeCard.transform.localPosition.x, selectedFoeCard.basePlaceholder.localPosition.y + offScreenOffset, 0f), selectedFoeCard.basePlaceholder.parent as RectTransform, GetMoveCardAnimDuration());
		}
		
		if(playerDetailedCard != null) {
			AnimeCardToPositionWithParentChange(playerDetailedCard.gameObject, selectedPlayerCard.basePlaceholder.localPosition, selectedPlayerCard.basePlaceholder.parent as RectTransform, GetMoveCardAnimDuration());
			AnimeCardToScale(playerDetailedCard.gameObject, Vector3.one * detailedCardInitialRatio, GetMoveCardAnimDuration());
		}
		
		yield return new WaitForSeconds(GetMoveCardAnimDuration());
		
		// Detailed to Card Battle view
		float cardMorphDuration = GetDurationValue(0.5f);
		StartCoroutine(UIUtil.PlayFX_Coroutine(cardMorphEffectPrefab, selectedPlayerCard.gameObject.GetComponent<RectTransform>(), cardMorphDuration));
		
		
		SwitchDetailedCardToBattleCard();
		yield return new WaitForSeconds(cardMorphDuration);
		
		ShowResultText(CardBattleResultType.DRAW, GetDurationValue(0.75f));
		
		yield return new WaitForSeconds(0.333f);
		ShowResultBattlePoints();
		
		yield return new WaitForSeconds(0.333f);
		ShowResultNewRank(1);
		
		yield return new WaitForSeconds(1f);
			
		Debug.Log("Battle => Draw!");
		animationCoroutine = StartCoroutine(BattleEndAnimation_Coroutine(launchBattleEndAnimation));
    }
    
    /// <summary>
    /// Sends the shown panels out one after another: points unless the battle was lost, the chain
    /// bonus when WinStreak is above 1, then the rank panel.
    /// </summary>
    protected IEnumerator BattleResultLeave_Coroutine() {
    	
    	// no points if lost !!
    	if(battleState != BattleState.LOSE_ANIMATION) {
    		LeaveResultBattlePoints();
			yield return new WaitForSeconds(0.333f);
	    }
    	
    	if(TrialController.Instance.WinStreak > 1){
    		LeaveResultChainBonus();
			yield return new WaitForSeconds(0.333f);
    	}

		LeaveResultNewRank();
    }
    
    /// <summary>
    /// Restores colour and zoom, lets road objects animate, sends result panels out in parallel,
    /// marks both played cards unusable and strips skill bonuses from every card. When
    /// animateRiders is true the road restarts and ramps from 0 to full speed, then runs for the
    /// post-battle duration before BattleEndAnimationDone.
    /// </summary>
    protected IEnumerator BattleEndAnimation_Coroutine(bool animateRiders) {
		yield return null;
		
		StartCoroutine(CameraFx_Coroutine(false));
		trialBattleRoadController.SetAnimatedObjects(true);
		yield return new WaitForSeconds(GetCameraFxDuration());
		
		// Started without waiting so the panels leave while the cards settle.
		StartCoroutine(BattleResultLeave_Coroutine());
			
		// Both played cards are marked unusable, which the later skill, label and AI steps check.
		selectedPlayerCard.cardDataForTrial.SetUsable(false);
		selectedFoeCard.cardDataForTrial.SetUsable(false);
    		
		float fadeDuration = GetDurationValue(0.1f);
		
		// skill removing has to happen before default animation stats display
		foreach(CardRepresentationForBattle crfb in LTeamCard)
		{
			crfb.ResetSkillBonus();
			crfb.AdaptDisplayToUsability(fadeDuration);
			crfb.SetDefaultStatsValue();
		}
		// Foe cards skip the usability display update; only bonuses and default stats are reset.
		foreach(CardRepresentationForBattle crfb in LFoeCard)
		{
			crfb.ResetSkillBonus();
			crfb.SetDefaultStatsValue();
		}
		
		yield return new WaitForSeconds(fadeDuration);
    	
		if(animateRiders && trialBattleRoadController != null) {
			float elapsedTime = 0;
			trialBattleRoadController.StartSelfUpdating();
			
			while(elapsedTime < GetTimeScalingDuration()) {
				yield return null;
				elapsedTime += Time.deltaTime;
				trialBattleRoadController.TimeScaleRatio = Mathf.Lerp(0f, 1f, Mathf.InverseLerp(0f, GetTimeScalingDuration(), elapsedTime));
			}
			
			trialBattleRoadController.TimeScaleRatio = 1;
			
			yield return new WaitForSeconds(GetRoadAnimationPostBattleDuration());
			yield return null;
		}
		
		BattleEndAnimationDone();
    }
    
    
    /// <summary>
    /// Marks the battle finished and frees the coroutine slot before calling back, so the callback
    /// sees the final state.
    /// </summary>
    protected void BattleEndAnimationDone() {
		battleState = BattleState.BATTLE_END;
		animationCoroutine = null;
		Debug.Log ("Battle END");
		if(battleEndCallback != null) {
			battleEndCallback(this);
		}
    }
    #endregion


    
    #region Reset
    /// <summary>
    /// Returns to NONE, hides result panels, destroys foe card objects, unsubscribes and forgets
    /// team cards and both picks. Needs battleConfiguration for the foe count.
    /// </summary>
    private void Reset() {
        battleState = BattleState.NONE;
        
        HideResultText();
        
		foreach(CardRepresentationForBattle crfb in LFoeCard)
		{
			crfb.ResetSkillBonus ();
		}
		
		int nbFoeCards = CardBattleConfiguration.GetFoeTeamNumberNbCards(battleConfiguration.foeTeamNumber);
	    for(int i = 0; i < nbFoeCards; ++i) {
	        // Entries may be null when PrepareCard returned null.
	        if(LFoeCard[i] != null) {
	            Destroy(LFoeCard[i].gameObject);
	        }
	    }

		foreach(CardRepresentationForBattle card in LTeamCard)
		{
			card.onCardSelected -= CardSelected;
			card.ResetSkillBonus ();
		}

		pC1_Leader = null;
		pC2 = null;
		pC3 = null;
		pC4 = null;
		pC5_Friend = null;
		LTeamCard.Clear();

		selectedPlayerCard = null;
	    

	    // Entries are nulled but kept; SetUpForBattle clears the list before the next battle.
	    for(int i = 0; i < nbFoeCards; ++i) {
	        LFoeCard[i] = null;
	    }
		selectedFoeCard = null;
	    
    }
    #endregion


    #region TweenMethod
    
    protected void AnimeCardToPositionWithParentChange(CardRepresentationForBattle crfb, Vector3 targetLocalPosition, RectTransform newParent, float animationDuration) {
        AnimeCardToPositionWithParentChange(crfb.gameObject, targetLocalPosition, newParent, animationDuration);
    }

    
    /// <summary>
    /// Reparents keeping the world position, so the tween starts where the card is on screen and
    /// ends at a local position in the new parent.
    /// </summary>
    protected void AnimeCardToPositionWithParentChange(GameObject cardGao, Vector3 targetLocalPosition, RectTransform newParent, float animationDuration) {
        cardGao.transform.SetParent(newParent, true);
        AnimeCardToPosition(cardGao, targetLocalPosition, animationDuration, LeanTweenType.easeOutCubic);
    }
    
    
	protected void AnimeCardToPosition(CardRepresentationForBattle crfb, Vector3 targetLocalPosition, float animationDuration, LeanTweenType tweenType = LeanTweenType.easeOutCubic) {
        AnimeCardToPosition(crfb.gameObject, targetLocalPosition, animationDuration, tweenType);
	}
    
    
    /// <summary>
    /// Tweens local position, so the target is in the card's current parent space.
    /// </summary>
    protected void AnimeCardToPosition(GameObject cardGao, Vector3 targetLocalPosition, float animationDuration, LeanTweenType tweenType = LeanTweenType.easeOutCubic) {
        LeanTween.moveLocal(cardGao, targetLocalPosition, animationDuration).setEase(tweenType);
    }
    
    
	protected void AnimeCardToScale(CardRepresentationForBattle crfb, Vector3 targetLocalScale, float animationDuration) {
        AnimeCardToScale(crfb.gameObject, targetLocalScale, animationDuration);
	}
    
    
    /// <summary>
    /// Scale tweens always use easeOutCubic.
    /// </summary>
    protected void AnimeCardToScale(GameObject cardGao, Vector3 targetLocalScale, float animationDuration) {
        LeanTween.scale(cardGao, targetLocalScale, animationDuration).setEase(LeanTweenType.easeOutCubic);
    }
    
    
	protected void AnimeCardToRotate(CardRepresentationForBattle crfb, float angle, float animationDuration, LeanTweenType tweenType = LeanTweenType.easeOutCubic) {
        AnimeCardToRotate(crfb.gameObject, angle, animationDuration, tweenType);
	}
    
    
    protected void AnimeCardToRotate(GameObject cardGao, float angle, float animationDuration, LeanTweenType tweenType = LeanTweenType.easeOutCubic) {
        LeanTween.rotateZ(cardGao, angle, animationDuration).setEase(LeanTweenType.easeOutElastic);
    }
    #endregion
    
    /// <summary>
    /// Instantiates the effect under the placeholder with an identity local transform; nothing here
    /// destroys it.
    /// </summary>
    protected void SpawnUiEffect(GameObject prefab, RectTransform placeholder) {
        if(prefab != null) {
            GameObject gao = GameObject.Instantiate(prefab) as GameObject;
            Transform t = gao.transform;
            t.SetParent(placeholder);
            t.localPosition = Vector3.zero;
            t.localEulerAngles = Vector3.zero;
            t.localScale = Vector3.one;
        }
    }
    
    
    #region parameters
    // Enums
    public delegate void BattleEndCallback(CardBattleController cardBattleController);
    
    /// <summary>
    /// Values follow declaration order, so WAITING_FOR_CARD_CHOICE is 7 even though it comes second
    /// in the flow.
    /// </summary>
    public enum BattleState {
        NONE = 0,
        CARDS_SETUP_ANIMATION,
        BATTLE_ANIMATION,
        WIN_ANIMATION,
        LOSE_ANIMATION,
        DRAW_ANIMATION,
        BATTLE_END,
        WAITING_FOR_CARD_CHOICE
    }
    
    /// <summary>
    /// Passing NONE to ShowResultText hides all three result variants.
    /// </summary>
    public enum CardBattleResultType {
        WIN = 0,
        LOSE,
        DRAW,
        NONE
    }
    
        
    #endregion
}
