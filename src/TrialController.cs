using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using Vectrosity;
using WyrmTale;

using Easing;

/// <summary>
/// The main controller of the Trial scene. It is active only in this scene and is destroyed when the scene ends.
/// It displays the Trial: the map progression, the kilometer counter, the rank and the challenge descriptions.
/// It loads the card battle scenes, prepares the card datas used in battles and records the battle score.
/// </summary>
public class TrialController : MonoBehaviour
{
	/* ###################	PUBLIC ATTRIBUTES ############################## */
	
	#region SoundBankPrefab

	public GameObject SoundBankPrefab;

	#endregion
	
    #region Instance
    /// <summary>
    /// Instance
    /// </summary>
    public static TrialController Instance;

	#endregion

	#region Score
	/// <summary>
	/// The number of victories
	/// </summary>
	private int numberOfVictory;

	/// <summary>
	/// The number of point earned by the number of card strenght point mor than opponent
	/// </summary>
    private int cardBattleMargin;

	/// <summary>
	/// The total number of point earned for the battles
	/// </summary>
	private int totalScoreForBattles;

	/// <summary>
	/// Victory streak count
	/// </summary>
	private int winStreak;

	#endregion

	#region Score UI

	/// <summary>
	/// Text that displays the current score.
	/// </summary>
	public Text ScoreText;

    #endregion

    #region HUD

    [Header("HUD")]
	/// <summary>
	/// The upper HUD prefab
	/// </summary>
	public GameObject HudPanel;

	/// <summary>
	/// The option button prefab
	/// </summary>
	public GameObject OptionsButton;

	/// <summary>
	/// the friend marker on the UI
	/// </summary>
	public GameObject FriendMarker;

	/// <summary>
	/// The desc of the challenge located bottom just below the map
	/// </summary>
	public GameObject StepDescription;

	/// <summary>
	/// The layer that is faded out on transitions
	/// </summary>
	public GameObject FadeOutLayer;

	/// <summary>
	/// THe skip button that toggle skipping activation
	/// </summary>
	public GameObject SkipButtonOn;

	/// <summary>
	/// The skip button/
	/// </summary>
	public GameObject SkipButtonOff;

	/// <summary>
	/// The Skip button runtime instance
	/// </summary>
	public GameObject SkipScreenButton;

    /// <summary>
    /// The skip button tween
    /// </summary>
    public TweenForUi SkipButtonTween;
	#endregion

	#region Map Progression
	/// <summary>
	/// Rider progression marker on the map
	/// </summary>
	public RectTransform ProgressMarker;

	/// <summary>
	/// Max left Position
	/// </summary>
	public float LeftOffSet;

	/// <summary>
	/// Max rioght Position
	/// </summary>
	public float RightOffSet;

	/// <summary>
	/// The empty used to create all the challenge icons coordinate
	/// </summary>
	public RectTransform ItinaryPlaceHolder;

	/// <summary>
	/// The layer that is used to fade a screenshot of the scene. It was originally white.
	/// </summary>
	private RawImage fadeImage;
	#endregion

    #region Skip

    /// <summary>
    /// if the game/animations are skipped
    /// </summary>
    private bool isSkipPressed = false;

	/// <summary>
	/// If the skip button can be clicked or not. True for  Score Trial, false for Tutorial
	/// </summary>
    private bool isSkipPossible = true;

	/// <summary>
	/// Check if the card is automatically played 
	/// </summary>
	public bool IsAutoModeOn;

	/// <summary>
	/// The auto mode label on the UI
	/// </summary> 
	private Text autoButtonLabel;
    #endregion

    #region Km

    [Header("Km")]
    private float trialKmLength;
    private float trialKmDone;
    public Text uiKmDoneLabel;
    public Text uiKmToDoLabel;

    #endregion

    #region Score UI

    [Header("Rank")]
    public Text uiRankNameLabel;
    public Text uiRankLabel;
	/// <summary>
	/// The Rank text key used for localization
	/// </summary>
	public string uiRankLocalizationKey = "RANK";
	/// <summary>
	/// The scale reference size of the rank label when it bumps
	/// </summary>
	public Vector3 uiRankBumpScale = Vector3.one * 1.2f;
	/// <summary>
	/// The duration of the rank animation
	/// </summary>
	public float uiRankBumpDuration = 0.45f;
	#endregion

	#region Game mecanics

	/// <summary>
	/// Initial rank of the team in this race
	/// </summary>
	public float initialTeamRank = 50;
	public float teamRank = 50;
    [Header("Trial Speed")]
    public float MinStartingRank = 10.0f;

	[Header("Draw Cards options")]
	public bool replaceUsedOpps;

	public CardDrawType typeOfDraw;

	private TrialDrawingType trialDrawType;

	/// <summary>
	/// Set the magnitude of the bonus you get forplaying a card with the stength score higher than the opponent.
	/// </summary>
	[Tooltip("Factor at which point team earns the max rank.")]
	[Range(1.01f, 2f)]
	public float maxBonusRankFactor = 1.6f;

	/// <summary>
	/// For the track configuration when playing in regular, how many challenges with no star earned
	/// </summary>
	public int numberOfTrial0star = 1;

	/// <summary>
	/// For the track configuration when playing in regular, how many challenges with five stars earned
	/// </summary>
	public int numberOfTrial5star = 1;

	#endregion

	#region Cards

	[Header("Card Data Transform Parents")]
	public Transform foeCardsDataParent;

	/// <summary>
	/// The list of used opponent cards
	/// </summary>
	protected List<CardDataForTrial> LDrawnFoeCards = new List<CardDataForTrial>();

	#endregion
	
	#region Player Cards
	[Header("Player Cards")]
	public GameObject playerCardPrefab;

	public RectTransform playerCard1Placeholder_Leader;
	public RectTransform playerCard2Placeholder;
	public RectTransform playerCard3Placeholder;
	public RectTransform playerCard4Placeholder;
	public RectTransform playerCard5Placeholder_Friend;

	public CardRepresentationForBattle playerCard1_Leader;
	public CardRepresentationForBattle playerCard2;
	public CardRepresentationForBattle playerCard3;
	public CardRepresentationForBattle playerCard4;
	public CardRepresentationForBattle playerCard5_Friend;
	#endregion
	
	#region RoadViewModels
	[Header("Road View Models")]
	public GameObject RiderPrefab;
	#endregion
	
	#region Card Battle Configuration
	 
	[Header("Card Battle Configuration")]
	private bool isMultiplayer;

	protected List<CardDataForTrial> remnantCardsForTrial;
	
	protected CardBattleConfiguration[] cardBattleConfigurations;

	private List<CardBattleConfiguration> LCardBattle = new List<CardBattleConfiguration>();

	private string configurationSceneName;

	public string geographicalViewSceneName = "GeographicalView_Additive";

	public event SceneManager.LoadingProgressCallback onGeographicalViewCompletionChanged;
	#endregion


	private TrialGeographical3dView geographicalView;
	
	private bool geographicalViewShouldBeDisplayed;
	
	private GameObject PreloadedRiderInst;

	private bool initialized;
	
	protected int currentCardBattleConfigurationIndex;
	
	private bool isPaused;

	public BattleWinner battleWinner;
	public enum BattleWinner { None, Player, Opponent };

	private Coroutine trialStepTransitionProcessing;
	private float trialStepAnimationDuration;
	
	#region Timings

	private float waitingTimeOnTrialStepProcessingBefore = 0.5f;

	private float waitingTimeOnTrialStepProcessingAfter = 1f;

	private float avatarMovementSpeedBase = 20f;

	#endregion

	#region Camera
	private float initCameraFOV = 50f;

	private float zoomedCameraFOV = 40f;

	private float zoomInAnimDuration = 2f;

	private float zoomOutAnimDuration = 1f;

	private float skipSpeedMultiplier = 2f;
	#endregion

	private int lastPlayerCardStrength;
	private int lastOpponentCardStrength;
	
	private RectTransform cardBattleTitleParent;
	private RectTransform cardBattleTitleLabelLeftPlaceholder;
	private RectTransform cardBattleTitleLabelCenterPlaceholder;
	private RectTransform cardBattleTitleLabelRightPlaceholder;
	private Text cardBattleTitleLabel;
	
	private Image cardBattleTitleBackground;
	
	[Tooltip("Before")]
	public RectTransform cardBattleTransition_Placeholder_Before;
	
	[Tooltip("In")]
	public RectTransform cardBattleTransition_Placeholder_In;
	
	[Tooltip("After")]
	public RectTransform cardBattleTransition_Placeholder_After;

	private float battleNameComeDuration = 0.3f;

	private float battleNameLeaveDuration = 0.3f;

	private float battleNameBackgroundScaleDuration = 0.2f;

	private float battleNameBackgroundScaleY = 1f;
	
	public GameObject BattleDarkLayer;

	private Coroutine startCardBattleCoroutine;

	/// <summary>
	/// Specify the skill being used by friend in card battle. If a friend skill is used, it will be null for opponent.
	/// </summary>
	private CardSkill obstructiveSkillActivatedByFriend;

	/// <summary>
	/// Specify the skill being used by opponent in card battle. If a friend skill is used, it will be null.
	/// </summary>
	private CardSkill obstructiveSkillActivatedByOpponent;

	private Coroutine cardBattleEndedCoroutine;

	private bool takeSceneScreenShot;

    #region Events

    public delegate void TrialEnd ();
	public event TrialEnd onTrialEnd;

	public delegate void PostTrialStepTransitionCallback();
	
	#endregion
	
#region CriticalmomentScore

	private int battleScorePerVictory = 10000;

	private int criticalMomentMaxScore = 5000;

	private float criticalMomentResultMultiplier = 100f;

	public List<int> LCriticalMomentResult = new List<int>();

	private int maxRankScoreTop5 = 100000;

	private int maxRankScoreUnder5 = 50000;
#endregion

#region Help
	public List<MenuHelp.GameObjects> ObjectToDisplayInHelp = new List<MenuHelp.GameObjects>();
	public List<MenuHelp.GameObjects> ObjectToDisplayInHelpGP1 = new List<MenuHelp.GameObjects>();
#endregion

#region MonoBehaviourMethods

	private void OnEnable ()
	{
        Instance = this;
	}

	private void OnDestroy ()
	{
		// Time scale is reset on destroy, so a pause does not carry over into the next scene.
		UnPauseGame();

		if (Singleton<AudioManager>.Instance != null)
		{
			Singleton<AudioManager>.Instance.StopAllSounds();
		}
		
		if (SkipScreenButton != null)
		{
			Destroy(SkipScreenButton);
		}
		
		if (geographicalView != null)
		{
			DestroyGeographicalView();
		}

		// Render settings changed for the geo view are reset to defaults for the next scene.
		RenderSettings.skybox = null;
		RenderSettings.fog = false;
		RenderSettings.ambientLight = new Color (0.6313726f, 0.6313726f, 0.6313726f, 1.0f);

		Destroy(PreloadedRiderInst);

		Resources.UnloadUnusedAssets();

		// The instance is cleared only when it still points to this object, so a newer controller
		// is left untouched.
		if (Instance == this)
		{
			Instance = null;
		}
	}

	public int GetNumberOfVictiories() { return numberOfVictory;}
	
	public int WinStreak
	{
		get { return winStreak; }
	}

	public void CardStatBattleResultNotification (int statValuePlayerMargin, CardBattleController.CardBattleResultType result, CardData playerCard, CardData opponentCard)
	{
		switch(result)
		{
		case CardBattleController.CardBattleResultType.WIN:

			playerCard.CardBattleResult = CardBattleController.CardBattleResultType.WIN;
			opponentCard.CardBattleResult = CardBattleController.CardBattleResultType.LOSE;
			winStreak++;

			break;

		case CardBattleController.CardBattleResultType.LOSE:

			playerCard.CardBattleResult = CardBattleController.CardBattleResultType.LOSE;
			opponentCard.CardBattleResult = CardBattleController.CardBattleResultType.WIN;
			winStreak = 0;

			break;

		case CardBattleController.CardBattleResultType.DRAW:

			playerCard.CardBattleResult = CardBattleController.CardBattleResultType.DRAW;
			opponentCard.CardBattleResult = CardBattleController.CardBattleResultType.DRAW;
			winStreak = 0;

			break;

		default:
			Debug.LogError("Error incorrect battle result");
			break;
		}

		// Victories and margin are counted from the strength margin, separately from the WIN, LOSE
		// or DRAW result set above. A positive margin counts as a victory whatever the result
		// value says.
		if (statValuePlayerMargin > 0)
		{ 
			numberOfVictory++;

			cardBattleMargin += statValuePlayerMargin;

			Singleton<AchievementsManager>.Instance.AddValue( AchievementsManager.CounterType.NbStageWon, 1);
		}
	}

	public int GetTotalScoreForBattles ()
	{
		return totalScoreForBattles;
	}

	public void AddScoreToTotal (int score)
	{
		totalScoreForBattles += score;
	}

	public void AddCurrentBattleScoreToTotal ()
	{
		totalScoreForBattles += GetScoreForCurrentBattle();
	}

	public int GetScoreForCurrentBattle ()
	{
		return GetBattleScore() + GetChainBonusForCurrentBattle();
	}

	public int GetBattleScore ()
	{
		// The score for a battle is the flat victory score, plus the margin summed over the whole
		// trial, plus this battle's critical moment result (0 for a battle without a sprint).
		return battleScorePerVictory + cardBattleMargin + GetScoreForCurrentCriticalMoment();
	}

	public int GetChainBonusForCurrentBattle ()
	{
		if (winStreak > 0)
		{
			// The streak bonus starts at the second consecutive win. Each win after the first adds
			// 20% of the victory score, so a streak of 3 gives 10000 * 0.2 * 2 = 4000.
			return Mathf.RoundToInt(battleScorePerVictory * 0.2f * (winStreak - 1));
		}
		else
		{
			return 0;
		}
	}

	public int GetScoreForCurrentCriticalMoment(int index = -1)
	{
		int result = 0;

		if (LCriticalMomentResult.Count > 0)
		{
			if (index < 0)
			{
				result = LCriticalMomentResult.Last();
			}
			else
			{
				result = LCriticalMomentResult[index];
			}

			// A critical moment result is multiplied by 100 and capped at 5000. Example: 30 gives
			// 3000, and 80 is capped at 5000. A negative index reads the latest entry.
			return Mathf.Min(criticalMomentMaxScore, Mathf.RoundToInt(criticalMomentResultMultiplier * result));
		}
		else
		{
			return 0;
		}
	}

	public int GetTotalScoreForCriticalMoment()
	{
		int result = 0;
		for (int i = 0; i < LCriticalMomentResult.Count; i++)
		{
			result += GetScoreForCurrentCriticalMoment(i);
		}

		return result;
	}

	public float ComputeRankStep()
	{
        int MaxStep = GetCardBattleConfigurationsCount();

        float deltaMax = (float)initialTeamRank / (MaxStep == 0 ? 1 : MaxStep);

		// Rank step scales the strength gap against the opponent's strength and the bonus factor.
		// Example: initialTeamRank 50 over 5 battles gives deltaMax 10; player 80 against opponent
		// 50 with factor 1.6 gives 10 * 30 / (0.6 * 50) = 10, the full step. An opponent strength
		// of zero divides by zero here.
		float rankStep = deltaMax * (lastPlayerCardStrength - lastOpponentCardStrength) / (((float)maxBonusRankFactor - 1f) * (float)lastOpponentCardStrength);
		// Clamping bounds any single battle's change to one equal share of the starting rank, up
		// or down.
		rankStep = Mathf.Clamp(rankStep, -deltaMax, deltaMax);

		// If the step would carry the rank to zero or below, it is cut so the rank lands on 1.
		// Example: rank 3 with a step of 5 becomes a step of 2.
		if (teamRank <= rankStep)
		{
			rankStep = Mathf.Max(0, teamRank - 1);
		}

		return rankStep;
	}

	public void UpdateRank (int rankStep)
	{
		// A positive step lowers the rank number, which is a better placing; a negative step
		// raises it.
		int newValue = Mathf.RoundToInt(teamRank) - rankStep;
		SetTeamRank(newValue);
	}

	public int GetScoreForRank (int rank)
	{
		if (0 < rank && rank <= 100)
		{
			if (rank <= 5)
			{
				// Top five ranks share maxRankScoreTop5 in tenths. Example: rank 1 gives 10 *
				// 100000 / 10 = 100000, and rank 5 gives 6 * 100000 / 10 = 60000.
				return (11 - rank) * maxRankScoreTop5 / 10;
			}
			else
			{
				// Ranks 6 to 100 fall linearly from maxRankScoreUnder5 to zero. Example: rank 53
				// is halfway, so it gets 25000. Any rank outside 1 to 100 scores zero.
				return Mathf.FloorToInt(Mathf.Lerp (maxRankScoreUnder5, 0f, Mathf.InverseLerp(6f, 100f, rank)));
			}
		}
		else
		{
			return 0;
		}
	}

	public int GetScoreForFinal ()
	{
		return 0;
	}

	public void SetHUDVisible (bool isVisible)
	{
		if (HudPanel != null)
		{
			HudPanel.SetActive(isVisible);

		}

		if (OptionsButton != null)
		{
			OptionsButton.SetActive(isVisible);
		}

		if (FriendMarker != null)
		{
			FriendMarker.SetActive(isVisible);
		}
	}

	public bool IsSkipPressed
	{
		// A pressed skip counts only while skipping is allowed. The raw flag stays set, so
		// re-enabling skip restores it.
		get { return isSkipPressed && isSkipPossible; }
	}

	public void SetSkipEnabled (bool skipEnabled)
	{
		isSkipPossible = skipEnabled;
		SkipButtonOff.SetActive(skipEnabled && isSkipPressed);
		SkipButtonOn.SetActive(skipEnabled && !isSkipPressed);
	}

	public void OnSkipButtonPressed ()
	{
		if (!isSkipPossible)
		{
			return;
		}

		isSkipPressed = !isSkipPressed;
		SkipButtonOff.SetActive(isSkipPressed);
		SkipButtonOn.SetActive(!isSkipPressed);
	}

	public void ReleaseSkipButton ()
	{
		// This is a workaround to release the button (never pressed) in the Friend cards battle.
		isSkipPressed = false;
		SkipButtonOff.SetActive(isSkipPressed);
		SkipButtonOn.SetActive(!isSkipPressed);
	}

	public void OnAutoModeButtonClick ()
	{
		// Disable Auto mode for tutorial.
		if (Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int) PlayerData.TutorialState.GamePlay_1 ||
			Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int) PlayerData.TutorialState.GamePlay_2)
		{
			return;
		}

		IsAutoModeOn = !IsAutoModeOn;
		// The label colour is the only on-screen sign of the auto mode state.
		autoButtonLabel.color = IsAutoModeOn ? Color.white : Color.grey;
		if (IsAutoModeOn && CardBattleController.Instance != null)
		{
			CardBattleController.Instance.OnAutoModeActivated();
		}
	}

	public void OnOptionButtonClick ()
	{
		// Disable the Option button if the player is in the tutorial and the tutorial has not been end.
		if (Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int) PlayerData.TutorialState.GamePlay_1)
		{
			return;
		}

		// Do not open the popup when the back button can not be handled.
		if (!MenusPopupsManager.Instance.CanComputeMenuBackButton())
			return;
	

		Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Rumaging, false);

		if (Instance != null)
		{
			Instance.PauseGame ();
		}

		// Create Option Popup.
		MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.OptionsGameplay);
	}

	public float TrialKmLength
	{
		get { return trialKmLength; }
	}

	public float GetKmDone ()
	{
		return trialKmDone;
	}

	protected void SetKmDone (float newKmValue)
	{
		trialKmDone = newKmValue;

		if (uiKmDoneLabel != null)
		{
			uiKmDoneLabel.text = trialKmDone.ToString("0.") + " km";
		}

		SetKmToDoOnUi(GetKmToDo());

		if (geographicalView != null)
		{
			geographicalView.AdaptToCompletion(Mathf.InverseLerp(0f, trialKmLength, trialKmDone), true);
		}
	}

	public float GetKmToDo ()
	{
		return trialKmLength - trialKmDone;
	}

	protected void SetKmToDoOnUi (float newKmValue)
	{
		if (uiKmToDoLabel != null)
		{
			uiKmToDoLabel.text = newKmValue.ToString("0.") + " km";
		}
	}

	public void SetTeamRank (int newTeamRank)
	{
		int oldRank = Mathf.RoundToInt(teamRank);

		// Rank never goes below 1; zero or negative input is stored as 1.
		teamRank = newTeamRank <= 0 ? 1 : newTeamRank;

		// The label and its bump tween are refreshed only when the rounded rank actually changes.
		if (oldRank != teamRank)
		{
			SetRankOnUi(Mathf.RoundToInt(teamRank));
		}
	}
	public void SetRankOnUi (int rankIntValue)
	{
		if (uiRankLabel != null)
		{
			string rankLabelFormat = rankIntValue.ToString("#0.");

			// Apply label.
			uiRankLabel.text = rankLabelFormat;

			// Check rank emporation.
			if (rankIntValue > initialTeamRank)
			{
				uiRankLabel.color = Color.red;
			}
			else
			{
				uiRankLabel.color = Color.black;
			}
			
			// Starts a tween on it. Otherwise it's just a simple text.
			LeanTween.scale(uiRankLabel.rectTransform, Vector3.one, uiRankBumpDuration)
			.setFrom(uiRankBumpScale);
		}
	}

	public void StartTrial ()
	{
		enabled = true;
		gameObject.SetActive(true);
		InitIfNecessary();
		currentCardBattleConfigurationIndex = 0;

		ProcessToNextTrialStep();
	}

	public bool IsMultiplayer 
	{
		get { return isMultiplayer; }
	}

	public void AddDrawnFoeCard(CardDataForTrial cardData)
	{
		LDrawnFoeCards.Add(cardData);
	}

	public CardBattleConfiguration[] CardBattleConfigurations
	{
		get { return cardBattleConfigurations; }
	}

	public List<CardBattleConfiguration> ChallengeToBePlayer
	{
		get { return LCardBattle; }
	}

	public string SceneName
	{
		get { return configurationSceneName; }
	}

	#endregion
	
	
	/* ###################	PUBLIC METHODS ############################## */
	
	#region MultiQuest init
	public void InitMultiplayer (List<CardData> cardDataList)
	{
		// Multiplayer always draws in order and never replaces used opponents.
		isMultiplayer = true;
		replaceUsedOpps = false;
		typeOfDraw = CardDrawType.SEQUENTIAL;
		SetRemnantCards (cardDataList);
		ComputeCardBattleList(true);
	}
	#endregion
	
	
	/* ###################	PROTECTED METHODS ############################## */
	
	#region Card Battle List computation
	public void ComputeCardBattleList(bool isMulti = false)
	{
		int stepCount = 5;
		
		if (!isMulti)
		{
            // Compute the number of challenge the player will have to chose from.
            StageData stageData = Singleton<GameDataManager>.Instance.SelectedStage;

            if (stageData == null)
            {
                Debug.LogError("stageData is null");
                return;
            }

            int starCount = stageData.StarsEarned;
			// Stars are assumed to run from 0 to 5, so score runs from 0 to 1. Example: 3 stars
			// with 1 and 3 configured challenges gives floor(lerp(1, 3, 0.6)) = 2 challenges.
			float score = starCount / (float)5;

			int numberOfTrialPerRace = Mathf.FloorToInt(Mathf.Lerp(numberOfTrial0star, numberOfTrial5star, score));

			// At least one challenge is always played, even if both configured counts are zero.
			if (numberOfTrialPerRace == 0)
			{
				numberOfTrialPerRace = 1;
			}

			if (trialDrawType == TrialDrawingType.PROD)
			{
				stepCount = numberOfTrialPerRace;
			}
			else
			{
				stepCount = Mathf.Min(5, cardBattleConfigurations.Length);
			}

			// Set the starting rank depending on the starCount.
			initialTeamRank = Mathf.RoundToInt(Mathf.Max(MinStartingRank, initialTeamRank - (starCount * 10)));
		}

		List<CardBattleConfiguration> LProbaConfig = new List<CardBattleConfiguration>();

		// First add mandatory configurations to LCardBattle, keeping track of how much mandatory are left to add.
		for (int i = 0; i < cardBattleConfigurations.Length && stepCount > 0; i++)
		{
			CardBattleConfiguration config = cardBattleConfigurations[i];

			if (isMulti)
			{
				// In multiplayer, the shared configuration objects themselves are changed to
				// battle against five with visible values.
				config.foeTeamNumber = CardBattleConfiguration.FoeTeamNumber.BATTLE_AGAINST_5;
				config.hideFoeCardValues = false;
			}

			// Mandatory entries are forced in only in PROD. In the other draw types every entry
			// goes into the pool.
			if (config.isMandatory && trialDrawType == TrialDrawingType.PROD)
			{
				stepCount--;
				LCardBattle.Add(config);

			}
			else
			{
				LProbaConfig.Add(config);
			}
		}
		
		if (trialDrawType == TrialDrawingType.PROD)
		{
			// Each pick is removed from the pool so it cannot repeat. If the pool empties, fewer
			// challenges than stepCount are played.
			while (stepCount > 0 && LProbaConfig.Count > 0)
			{
				float currentProba = UnityEngine.Random.Range(0.0f, 1.0f);
				CardBattleConfiguration config = ChooseRandomConfig(LProbaConfig, currentProba);
				stepCount--;
				LProbaConfig.Remove(config);
				LCardBattle.Add(config);
			}
		}
		else
		{
			// Add non-mandatory configurations to LCardBattle, in the established sequence (debug only)

			while (stepCount > 0 && LProbaConfig.Count > 0)
			{
				CardBattleConfiguration config = null;

				if (trialDrawType == TrialDrawingType.DEBUG_FORCE_FIVE_FIRST)
				{
					config = LProbaConfig[0];
				}
				else if (trialDrawType == TrialDrawingType.DEBUG_FORCE_FIVE_LAST)
				{
					config = LProbaConfig.Last();
				}

				stepCount--;
				LProbaConfig.Remove(config);
				LCardBattle.Add(config);
			}
		}

		// Sort them
		LCardBattle.Sort(CompareConfigByKmPosition);
	}

	private int CompareConfigByKmPosition(CardBattleConfiguration c1, CardBattleConfiguration c2)
	{
		if (c1.kmPosition < c2.kmPosition) return -1;
		else if (c1.kmPosition > c2.kmPosition) return 1;
		else return 0;
	}	

	CardBattleConfiguration ChooseRandomConfig (List<CardBattleConfiguration> LProbaConfig, float probability)
	{
		float distributionTotal = 0f;

		// Compute total distribution value
		for (int i = 0; i < LProbaConfig.Count; i++)
		{
			distributionTotal += LProbaConfig[i].probability;
		}

		float sum = 0f;

		for (int i = 0; i < LProbaConfig.Count; i++)
		{
			CardBattleConfiguration config = LProbaConfig[i];
			// A weighted pick: each weight is normalised by the total, and the first entry whose
			// running sum reaches the roll is returned. Example: weights 1, 1, 2 with a roll of
			// 0.6 pick the third entry. A zero total makes every factor NaN, so the fallback below
			// is taken.
			float distributionFactor = config.probability / distributionTotal;
			sum += distributionFactor;
			if ( probability <= sum)
			{
				return config;
			}
		}

		//should never happen but return a config.
		return LProbaConfig.First();
	}

	public CardBattleConfiguration GetCardBattleConfigurationAtIndex (int requestedIndex)
	{
		if (LCardBattle == null)
		{
			Debug.LogWarning("LCardBattle is null.");
			return null;
		}
		else if (LCardBattle.Count <= 0)
		{
			Debug.LogWarning("LCardBattle has no elements.");
			return null;
		}
		else if (requestedIndex < 0)
		{
			// An index out of range is clamped to the first or last challenge instead of failing.
			// Only an empty list returns null.
			Debug.LogWarning("requestedIndex is negative.");
			return LCardBattle[0];
		}
		else if (LCardBattle.Count <= requestedIndex)
		{
			Debug.LogWarning("requestedIndex (" + requestedIndex + ") is too high for configurations (count : " + ((LCardBattle != null) ? LCardBattle.Count.ToString() : "NA") + ").");
			return LCardBattle[LCardBattle.Count - 1];
		}
		else
		{
			return LCardBattle[requestedIndex];
		}
	}

	public int GetCardBattleConfigurationsCount ()
	{
		if (LCardBattle == null)
		{
			Debug.LogWarning("LCardBattle is null.");
			return 0;
		}
		else if (LCardBattle.Count <= 0)
		{
			Debug.LogWarning("LCardBattle has no elements.");
			return 0;
		}
		else
		{
			return LCardBattle.Count;
		}
	}
	
	public void SetRemnantCards(List<CardData> cardDataList)
	{
		// Destructs the previous data, if any.
		if (remnantCardsForTrial != null && remnantCardsForTrial.Count > 0)
		{
			for (int i = 0; i < remnantCardsForTrial.Count; i++)
			{
				var go = remnantCardsForTrial[i].gameObject;
				DestroyImmediate(go);
			}
			remnantCardsForTrial.Clear();
		}
		
		// Initializes card data anew, by making copies. Otherwise, changes to CardDataForTrial instances would leak out to real player's card datas. We don't want that to happen.
		remnantCardsForTrial = new List<CardDataForTrial>(cardDataList.Count);
		for (int i = 0; i < cardDataList.Count; ++i)
		{
			var go = new GameObject();
			go.transform.SetParent(foeCardsDataParent);
			var cardDataForTrial = go.AddComponent<CardDataForTrial>();
			cardDataForTrial.InitWithCardData(cardDataList[i]);
			remnantCardsForTrial.Add( cardDataForTrial );
		}
	}
	#endregion
	
	#region Game loops

	public IEnumerator LoadGeographicalView_Coroutine (bool isComingFromBattle = false)
	{
		if (StepDescription != null)
		{
			StepDescription.SetActive(false);
		}

		// This flag is set before the asynchronous load. If DestroyGeographicalView clears it
		// while loading, the view is destroyed as soon as it arrives instead of being shown.
		geographicalViewShouldBeDisplayed = true;

		if (geographicalView == null)
		{
			FadeOutLayer.SetActive(true);

			Singleton<PerformanceManager>.Instance.IsLoading = true;

			Debug.Log("Start loading geo : " + geographicalViewSceneName);

			yield return StartCoroutine(Singleton<SceneManager>.Instance.LoadSceneAdditiveASync(
										geographicalViewSceneName,
										onGeographicalViewCompletionChanged,
										showProgress: true));

			// One extra frame is waited so the objects in the loaded scene exist before
			// FindObjectOfType searches for them.
			yield return null;
			
			geographicalView = FindObjectOfType<TrialGeographical3dView>();
		}
		else
		{
			Debug.Log("GraphicalView not null !! ");
		}

		if (geographicalView == null)
		{
			Debug.LogWarning("Can't find a GraphicalView in scene.");
		}

		if (geographicalViewShouldBeDisplayed == false)
		{
			if (geographicalView != null)
			{
				Destroy(geographicalView.gameObject);
				Singleton<SceneManager>.Instance.UnloadScene(geographicalViewSceneName);
			}
		}
		else
		{
			FadeOutLayer.SetActive(true);
			RenderSettings.fog = false;

			SetGeographicalViewVisible(true);
			InitGeographicalView ();

			Coroutine fadeCoroutine = StartCoroutine(DoFadeOutAnim_Coroutine());
			yield return fadeCoroutine;

			FadeOutLayer.SetActive(false);
		}

		Singleton<PerformanceManager>.Instance.IsLoading = false;
	}
	
	private void InitGeographicalView ()
	{
		if (geographicalView != null)
        {
            Transform geoViewTransform = geographicalView.transform;
            // The view is detached to the root with an identity transform, so it does not inherit
            // the transform of whatever was its parent.
            geoViewTransform.SetParent(null);
            geoViewTransform.localPosition = Vector3.zero;
            geoViewTransform.localEulerAngles = Vector3.zero;
            geoViewTransform.localScale = Vector3.one;
			geographicalView.AdaptToCompletion(Mathf.InverseLerp(0f, trialKmLength, trialKmDone), false);
		}
	}
	
	public void DestroyGeographicalView ()
	{
		geographicalViewShouldBeDisplayed = false;

		if (geographicalView != null)
		{
			Destroy(geographicalView.gameObject);
			Singleton<SceneManager>.Instance.UnloadScene(geographicalViewSceneName);

			Resources.UnloadUnusedAssets();
		}
	}

	public void SetGeographicalViewVisible (bool isVisible)
	{
		if (geographicalView != null)
		{
			geographicalView.gameObject.SetActive(isVisible);

            if (isVisible)
            {
                geographicalView.EnableLookAt(true);
            }
		}
	}
	#endregion

	#region Monobehaviour Methods
	
	public void Awake ()
	{
		if (SoundBankPrefab != null)
		{
			GameObject soundbank = Instantiate(SoundBankPrefab) as GameObject;
			soundbank.transform.parent = transform;
		}

		SetHUDVisible(false);

		if (FadeOutLayer != null)
		{
			fadeImage = FadeOutLayer.GetComponent<RawImage>();
            // The fade layer starts opaque, so the first reveal comes from a fully covered screen.
            fadeImage.color = Color.white;
        }

		if (!PreloadedRiderInst)
		{
			if (RiderPrefab != null)
			{
				PreloadedRiderInst = Instantiate(RiderPrefab) as GameObject;
	            PreloadedRiderInst.name = "preloaded rider";
	            PreloadedRiderInst.SetActive(false);
			}
		}

		// This assumes the controller sits two levels under the stage root that holds the named UI
		// anchors. A missing path fails with a null reference here.
		Transform stage3dParent = transform.parent.parent;
		cardBattleTitleParent = stage3dParent.Find("UIs Middle Anchor/Card Battle Name Display") as RectTransform;
		cardBattleTitleLabelLeftPlaceholder = stage3dParent.Find("UIs Middle Anchor/Card Battle Name Display/Label - Left Placeholder") as RectTransform;
		cardBattleTitleLabelCenterPlaceholder = stage3dParent.Find("UIs Middle Anchor/Card Battle Name Display/Label - Center Placeholder") as RectTransform;
		cardBattleTitleLabelRightPlaceholder = stage3dParent.Find("UIs Middle Anchor/Card Battle Name Display/Label - Right Placeholder") as RectTransform;
		cardBattleTitleLabel = stage3dParent.Find("UIs Middle Anchor/Card Battle Name Display/Label").GetComponent<Text>();
		cardBattleTitleBackground = stage3dParent.Find("UIs Middle Anchor/Card Battle Name Display/Background").GetComponent<Image>();

		autoButtonLabel = stage3dParent.Find("UIs Top Anchor/AutoMode/AutoButton").GetComponent<Text>();
		autoButtonLabel.color = IsAutoModeOn ? Color.white : Color.grey;
	}

	public void Start ()
	{
		Singleton<AudioManager>.Instance.PlayMusic(AudioManager.MusicKey.Race, true);
		
		// At the start of a trial, no one wins unless there's a critical moment.
		battleWinner = BattleWinner.None;



		// Reset extra gacha chance right after race result was computed and Continue was clicked.
		Singleton<GameDataManager>.Instance.PlayerData.ResetExtraGachaChance();
		
		// Set the skip button runtime object (that can survive scene change) and the skip button background.
		if (SkipScreenButton != null)
		{
			var rectTransform = SkipScreenButton.transform as RectTransform;
			// The layout values are read before the reparent and written back after it. This keeps
			// the button's layout unchanged once it sits under the screens layer.
			Vector3 originalPosition = rectTransform.localPosition;
			Vector2 originalAnchoredPosition = rectTransform.anchoredPosition;
			Vector2 originalSize = rectTransform.sizeDelta;
			
			SkipScreenButton.transform.SetParent(MenusScreensManager.Instance.screensLayer);
			SkipScreenButton.transform.SetAsLastSibling();
			
			rectTransform.localPosition = originalPosition;
			rectTransform.anchoredPosition = originalAnchoredPosition;
			rectTransform.sizeDelta = originalSize;
			rectTransform.localScale = Vector2.one;
			rectTransform.pivot = new Vector2(0.5f, 0.5f);
		
			// Disable skip button activation if the player is still in tutorial.
			if (Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int) PlayerData.TutorialState.GamePlay_1)
			{
				SetSkipEnabled(false);
			}
		}
	}
	
	protected void InitIfNecessary ()
	{
		if (!initialized)
		{
			initialized = true;
			teamRank = initialTeamRank;
			SetRankOnUi(Mathf.RoundToInt(teamRank));
			SetKmDone(0);

			if (playerCard1_Leader != null)
			{
				playerCard1_Leader.basePlaceholder = playerCard1Placeholder_Leader;
			 	// Leader and friend are moved to first sibling, so they render behind the other
			 	// cards.
			 	playerCard1_Leader.transform.SetAsFirstSibling();
			}

			if (playerCard2!= null)
			{
				playerCard2.basePlaceholder = playerCard2Placeholder;
			}

			if (playerCard3 != null)
			{
			   playerCard3.basePlaceholder = playerCard3Placeholder;
			} 

			if (playerCard4 != null)
			{
				playerCard4.basePlaceholder = playerCard4Placeholder;
			}

			if (playerCard5_Friend != null)
			{
				playerCard5_Friend.basePlaceholder = playerCard5Placeholder_Friend;
				playerCard5_Friend.transform.SetAsFirstSibling();
			}
			
			if (uiRankNameLabel != null)
			{
				uiRankNameLabel.text = Localization.Get(uiRankLocalizationKey);
			}
		}
	}
	
	#endregion
	
	protected CardRepresentationForBattle PreparePlayerCard (GameObject prefab, CardDataForTrial cdft, RectTransform placeholder)
	{
		return PrepareCard(prefab, cdft, placeholder, true, Vector3.zero);
	}

	protected CardRepresentationForBattle PrepareCard (GameObject prefab, CardDataForTrial cdft, RectTransform placeholder, bool pickable, Vector3 localPositionOffset)
	{
		if (prefab != null && cdft != null && placeholder != null)
		{
			GameObject cardRoot = Instantiate(prefab) as GameObject;

			CardRepresentationForBattle cardRepresentation = cardRoot.GetComponent<CardRepresentationForBattle>();
			
			if (cardRepresentation != null)
			{
				cardRepresentation.basePlaceholder = placeholder;
				cardRepresentation.InitWithCardDataForTrial(cdft, pickable);

				Transform cardRootTransform = cardRepresentation.transform;
				cardRootTransform.SetParent(placeholder.parent);
				cardRootTransform.localPosition = placeholder.localPosition + localPositionOffset;
				cardRootTransform.localEulerAngles = placeholder.localEulerAngles;
				cardRootTransform.localScale = placeholder.localScale;

				cardRoot.name = cdft.gameObject.name; // => The clone name is then the card name, to make it easier to find in the hierarchy at runtime, for debug.

				return cardRepresentation;
			}
			else
			{
				Debug.LogWarning("Destroy");
				Destroy(cardRoot);

				return null;
			}
		}
		else
		{
			Debug.LogWarning("null entry");
			return null;
		}
	}

	protected static CardDataForTrial PrepareCardData (CardDataForTrial originalCardDataForTrial, Transform supposedTransformParent)
	{
		CardDataForTrial result = originalCardDataForTrial;
		
		if (result != null)
		{
			// A card that is not already under the expected parent is copied, so battle changes do
			// not touch the shared instance.
			if (result.transform.parent != supposedTransformParent)
			{
				// Duplicate the instance using for GUI, so we can alter it safely during the battle.
				GameObject goForTrial = Instantiate(result.gameObject) as GameObject;
				
				goForTrial.transform.SetParent(supposedTransformParent);
				
				CardDataForTrial cdftDuplicate = goForTrial.GetComponent<CardDataForTrial>();
				
				if (cdftDuplicate != null)
				{
					result = cdftDuplicate;
				}
				else
				{
					Debug.LogWarning("The new created object does not have a CardDataForTrial Component. Destroying it.");
					Destroy(goForTrial);
				}
			}
		}
		
		return result;
	}
	
	public int CurrentCardBattleConfigurationIndex
	{
		get { return currentCardBattleConfigurationIndex; }
	}

	public bool IsPaused
	{
		get { return isPaused; }
	}

	public void PauseGame ()
	{
		isPaused = true;
		// Time scale zero also freezes all coroutines here that wait on Time.deltaTime or
		// WaitForSeconds.
		Time.timeScale = 0f;
	}
	
	public void UnPauseGame ()
	{
		isPaused = false;
		Time.timeScale = 1f;
	}

	public void ProcessToNextTrialStep ()
	{
		if (GetCardBattleConfigurationsCount () > currentCardBattleConfigurationIndex)
		{
			float kmPosition = GetCardBattleConfigurationAtIndex(currentCardBattleConfigurationIndex).kmPosition;
			ProcessToTrialStep(kmPosition, ProcessToTrialStepDoneForCardBattle);
		}
		else
		{
			ProcessToTrialStep(trialKmLength, ProcessToTrialStepDoneForTrialEnd);
		}
	}

	protected void ProcessToTrialStepDoneForCardBattle ()
	{
		StartCardBattle (GetCardBattleConfigurationAtIndex(currentCardBattleConfigurationIndex), CardBattleEnded);
	}

	protected void ProcessToTrialStepDoneForTrialEnd ()
	{
		if (onTrialEnd != null)
		{
			onTrialEnd.Invoke();
		}
	}

	protected void ProcessToTrialStep (float kmPositonTarget, PostTrialStepTransitionCallback endCallback)
	{
		// Only one step transition runs at a time. A second request while one is running is
		// dropped, not queued.
		if(null == trialStepTransitionProcessing)
		{
			trialStepTransitionProcessing = StartCoroutine(ProcessToTrialStep_Coroutine(kmPositonTarget, endCallback));
		}
		else
		{
			Debug.LogWarning("Transition already running.");
		}
	}

	public int LastPlayerCardStrength
	{
		set { lastPlayerCardStrength = value; }
	}

	public int LastOpponentCardStrength
	{
		set { lastOpponentCardStrength = value;	 }
	}

	private float GetAvatarMovementSpeed ()
	{
		if (isSkipPressed)
		{
			return avatarMovementSpeedBase * skipSpeedMultiplier;
		}
		else
		{
			return avatarMovementSpeedBase;
		}
	}

	protected IEnumerator ProcessToTrialStep_Coroutine (float kmPositonTarget, PostTrialStepTransitionCallback endCallback)
	{
		// At any step, display POI markers.
		// This is useful if:
		// - GeographicalView has just been loaded and was not UPDATED at least once (it starts its Update() after a frame),
		// - a previous stage has changed the triggers,
		// - this register is the first one we enter.
		geographicalView.ShowAllActiveMarkerLabels();

		// Arrival means every selected challenge has been played. isBackFromBattle is true for any
		// step after the first.
		bool isArrivalStep = currentCardBattleConfigurationIndex >= LCardBattle.Count;
		bool isBackFromBattle = currentCardBattleConfigurationIndex > 0;
		
		float kmAtStart = GetKmDone();
		float kmAtEnd = kmPositonTarget;

		yield return null;

		yield return new WaitForSeconds(waitingTimeOnTrialStepProcessingBefore);

		float elapsedTime = 0f;
		// The zoom-out always runs at the skip speed, whether or not skip is pressed.
		float scaledZoomOutDuration = zoomOutAnimDuration / skipSpeedMultiplier;

		if (isBackFromBattle)
		{
			float startFOV = geographicalView.GeoCamera.fieldOfView;

			while (elapsedTime < scaledZoomOutDuration)
			{
				elapsedTime = Mathf.Clamp(elapsedTime + Time.deltaTime, 0f, scaledZoomOutDuration);

				float ratio = elapsedTime / scaledZoomOutDuration;

				float newLerpValue = Quartic.easeInOut(ratio);
				float newFOVValue = Mathf.Lerp(startFOV, initCameraFOV, newLerpValue);
				geographicalView.GeoCamera.fieldOfView = newFOVValue;

				yield return null;
			}
		}

		int startingIndex = 0;
		int endIndex = cardBattleConfigurations.Length;

		// Search for startingindex and endIndex
		if (currentCardBattleConfigurationIndex > 0 && currentCardBattleConfigurationIndex - 1 < ChallengeToBePlayer.Count)
		{
			for (int i = 0; i < cardBattleConfigurations.Length; i++)
			{
				if (cardBattleConfigurations[i] == ChallengeToBePlayer[currentCardBattleConfigurationIndex - 1])
				{
					startingIndex = i;
					break;
				}
			}
		}

		if (currentCardBattleConfigurationIndex < ChallengeToBePlayer.Count)
		{
			for (int i = 0; i < cardBattleConfigurations.Length; i++)
			{
				if (cardBattleConfigurations[i] == ChallengeToBePlayer[currentCardBattleConfigurationIndex])
				{
					endIndex = i;
					break;
				}
			}
		}

		float movementSpeed = GetAvatarMovementSpeed();
		// Duration is km left divided by km per second. Example: 60 km at the base speed of 20
		// takes 3 s, and skip speed then shortens it to 1.5 s. The loop below multiplies by
		// skipSpeedMultiplier again, so skip speeds up movement twice over. A target at or behind
		// the current km gives zero or less, and the loop is skipped.
		trialStepAnimationDuration = (kmPositonTarget - GetKmDone()) / movementSpeed;
		elapsedTime = 0f;

		while (elapsedTime < trialStepAnimationDuration)
		{
			float deltaTime = Time.deltaTime;

			// Skip is read every frame, so pressing it partway through speeds up the rest of the
			// movement.
			if (isSkipPressed)
			{
				deltaTime *= skipSpeedMultiplier;
			}

			elapsedTime = Mathf.Clamp(elapsedTime + deltaTime, 0f, trialStepAnimationDuration);
			
			float newLerpValue = Sinusoidal.easeInOut(Mathf.InverseLerp(0f, trialStepAnimationDuration, elapsedTime));
			float newKmValue = Mathf.Lerp(kmAtStart, kmAtEnd, newLerpValue);

			SetKmDone(newKmValue);

			float target = Mathf.Lerp(startingIndex, endIndex, newLerpValue);
			// The index fraction is mapped between the left and right offsets. Example: index 2 of
			// 5 slots with both offsets at 0.1 gives 2 / 4 * 0.8 + 0.1 = 0.5. The cap keeps the
			// marker from going past the right offset.
			float xPosition = target / ((cardBattleConfigurations.Length > 1) ? (cardBattleConfigurations.Length - 1) : 1) * (1 - RightOffSet - LeftOffSet) + LeftOffSet;

			ProgressMarker.anchorMin = new Vector2(xPosition > 1 - RightOffSet ? 1 - RightOffSet : xPosition, 1);
			ProgressMarker.anchorMax = new Vector2(xPosition > 1 - RightOffSet ? 1 - RightOffSet : xPosition, 1);
			
			geographicalView.SetTrailActive(true);

			yield return null;
		}

		// The final km is written exactly, since the eased steps may stop short of the target.
		SetKmDone(kmAtEnd);

		// For First Race.
		if (!isArrivalStep && currentCardBattleConfigurationIndex == 0)
		{
			if ( Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.GamePlay_1)
			{
				// Resume the pause tutorial
				HelpManager.Instance.ResumeHelp();

				// Waits until the tutorial help pauses again before moving on.
				while (!HelpManager.Instance.IsInPause)
				{
					yield return null;	
				}

			}
		}

		yield return new WaitForSeconds(waitingTimeOnTrialStepProcessingAfter);

		if (isArrivalStep)
		{
			if (endCallback != null)
			{
				endCallback();
			}
			
			// The step ends here at arrival. This clear allows later transitions to start.
			trialStepTransitionProcessing = null;

			yield break;
		}

		string stepName = string.Empty;

		geographicalView.HideAllMarkerLabels();

		if (StepDescription != null)
		{
			StepDescription.SetActive(true);

			Text stepDescText = StepDescription.GetComponent<Text> ();

		    CardBattleConfiguration config = GetCardBattleConfigurationAtIndex(currentCardBattleConfigurationIndex);

			stepName = config.name;
			stepDescText.text = string.Format("{0}\n{1}", config.GetChallengeDesc(), config.GetStatBattleDesc());

			StartCoroutine(DoStepDescritionAppear_Coroutine());
		}

		DisplayStepNameBanner(stepName);

		float startCameraFOV = geographicalView.GeoCamera.fieldOfView;
		elapsedTime = 0f;
		float timeToStartLoading = 0.5f;
		bool isLoadingBattle = false;

		geographicalView.EnableLookAt(false);

		float scaledZoomInDuration = zoomInAnimDuration / skipSpeedMultiplier;

		while (elapsedTime < scaledZoomInDuration)
		{
			elapsedTime = Mathf.Clamp(elapsedTime + Time.deltaTime, 0f, scaledZoomInDuration);

			// The battle load starts 0.5 s into the zoom, so the zoom keeps playing while the
			// battle loads. The transition lock is released here, before the zoom has finished.
			if (elapsedTime > timeToStartLoading && !isLoadingBattle)
			{
				FadeOutLayer.SetActive(true);
				isLoadingBattle = true;

				if (endCallback != null)
				{
					endCallback();
				}

				trialStepTransitionProcessing = null;
			}

			float ratio = elapsedTime / scaledZoomInDuration;
			
			// Gradually zooming in the camera.
			float newLerpValue = Quartic.easeOut(ratio);
			float newFOVValue = Mathf.Lerp(startCameraFOV, zoomedCameraFOV, newLerpValue);
			
			if (geographicalView != null)
			{
				geographicalView.GeoCamera.fieldOfView = newFOVValue;
			}

			yield return null;
		}        
	}
	
	protected void DisplayStepNameBanner (string stepName)
	{
		cardBattleTitleLabel.text = stepName;
		
		// Reset display state (scale, position).
		Vector3 battleNameBackgroundScale = cardBattleTitleBackground.rectTransform.localScale;
		battleNameBackgroundScale.y = 0f;
		cardBattleTitleBackground.rectTransform.localScale = battleNameBackgroundScale;

		cardBattleTitleLabel.rectTransform.anchoredPosition = cardBattleTitleLabelLeftPlaceholder.anchoredPosition;
		cardBattleTitleParent.gameObject.SetActive(true);

		// Play the animation.
		LeanTween.move(cardBattleTitleLabel.rectTransform, cardBattleTitleLabelCenterPlaceholder.anchoredPosition, battleNameComeDuration)
			.setEase(LeanTweenType.easeOutCirc);

		battleNameBackgroundScale.y = battleNameBackgroundScaleY;
		LeanTween.scale(cardBattleTitleBackground.rectTransform, battleNameBackgroundScale, battleNameBackgroundScaleDuration);
	}
	
	public IEnumerator HideStepNameBanner_Coroutine ()
	{
		Vector3 battleNameBackgroundScale = cardBattleTitleBackground.rectTransform.localScale;
		
		// Play the animation.
		LeanTween.move(cardBattleTitleLabel.rectTransform, cardBattleTitleLabelRightPlaceholder.anchoredPosition, battleNameLeaveDuration)
			.setEase(LeanTweenType.easeInCirc);

		battleNameBackgroundScale.y = 0f;
		// The background shrink is delayed so that it ends together with the label's exit.
		LeanTween.scale(cardBattleTitleBackground.rectTransform, battleNameBackgroundScale, battleNameBackgroundScaleDuration).setDelay(battleNameLeaveDuration - battleNameBackgroundScaleDuration);
		
		// Wait for the animation to end to hide the label.
		yield return new WaitForSeconds(battleNameLeaveDuration);
		
		cardBattleTitleParent.gameObject.SetActive(false);
	}

	public CardSkill CheckObstructiveSkill (bool isFromOpponent)
	{
		// The sequence does not matter.
		if (isFromOpponent && obstructiveSkillActivatedByOpponent != null)
		{
			return obstructiveSkillActivatedByOpponent;
		}
		
		if (!isFromOpponent && obstructiveSkillActivatedByFriend != null)
		{
			return obstructiveSkillActivatedByFriend;
		}
		
		return null;
	}
	
	public void ActivateObstructiveSkill (bool isOpponent, CardSkill skill)
	{
		if (isOpponent)
		{
			obstructiveSkillActivatedByOpponent = skill;
		}
		else
		{
			obstructiveSkillActivatedByFriend = skill;
		}
	}
	
	public void DeactivateObstructiveSkill ()
	{
		obstructiveSkillActivatedByFriend = null;
		obstructiveSkillActivatedByOpponent = null;
	}
	
	protected void StartCardBattle (CardBattleConfiguration cardBattleConfiguration, CardBattleController.BattleEndCallback callback)
	{
		if(null == startCardBattleCoroutine)
		{
			startCardBattleCoroutine = StartCoroutine(StartCardBattle_Coroutine(cardBattleConfiguration, callback));
		}
		else
		{
			Debug.LogWarning ("startCardBattleCoroutine is already running");
		}
	}

	protected IEnumerator StartCardBattle_Coroutine (CardBattleConfiguration cardBattleConfiguration, CardBattleController.BattleEndCallback endCallback)
	{
		yield return null;

		// Here, we naively generate card datas each time we load a scene, because we don't know if player has won, or has lost his deck (so there may be less than 5) until here.
		// That's a bit of waste, but acceptable performance wise (or so I think), because while the scene load, we also have batch of resource load,
		// which last for about 1/2 sec.
		List<CardDataForTrial> LAvailableCards = new List<CardDataForTrial>(remnantCardsForTrial);

		// Remove the cards that are used as foes if we are in Replay mode
		if (replaceUsedOpps)
		{
			for (int i = 0; i < LDrawnFoeCards.Count; i++)
			{
				// Foes already drawn are taken out of the pool so they are not drawn again.
				// Removal compares references, and the entries are the objects stored in
				// LDrawnFoeCards.
				LAvailableCards.Remove( LDrawnFoeCards[i] );
			}
		}

		cardBattleConfiguration.PrepareFoeCardData(LAvailableCards);

		// A screenshot is taken in LateUpdate before the geo view is hidden. The fade layer then
		// shows that frame while the battle loads.
		takeSceneScreenShot = true;

		yield return null;
		
		// Hide or destroy geographical view depending on performant
		if (Singleton<PerformanceManager>.Instance.HasLowPerfLevel())
		{
			DestroyGeographicalView ();
		}
		else
		{
			SetGeographicalViewVisible (false);
		}
		
		configurationSceneName = cardBattleConfiguration.sceneName;

		Singleton<PerformanceManager>.Instance.IsLoading = true;

		// Load battle scene.
		yield return StartCoroutine(Singleton<SceneManager>.Instance.LoadSceneAdditiveASync(cardBattleConfiguration.sceneName, null, showProgress: true));

		yield return null;
		
		// Load cards.
		if (CardBattleController.Instance != null)
		{
			CardBattleController.Instance.SetUpForBattle(playerCard1_Leader, playerCard2, playerCard3, playerCard4, playerCard5_Friend, cardBattleConfiguration, endCallback);

			Coroutine fadeCoroutine = StartCoroutine(DoFadeOutAnim_Coroutine());
			yield return fadeCoroutine;
            // The fade layer is turned off only after the fade finishes, so the battle is not
            // shown mid-load.
            FadeOutLayer.SetActive(false);

            CardBattleController.Instance.StartSetupAnimation();
		}
		else
		{
			Debug.LogError("There is still no CardBattleController");
		}

		startCardBattleCoroutine = null;



		Singleton<PerformanceManager>.Instance.IsLoading = false;
	}

	private IEnumerator DoFadeOutAnim_Coroutine ()
	{
		float elapsedTime = 0.0f;
		float fadeOutDuration = 1.0f;

		Debug.Log("DoFadeOutAnim_Coroutine Start");

		while (elapsedTime < fadeOutDuration)
		{
			elapsedTime = Mathf.Clamp(elapsedTime + Time.deltaTime, 0.0f, fadeOutDuration);
			
			float ratio = elapsedTime / fadeOutDuration;
			
			float newLerpValue = Sinusoidal.easeInOut(ratio);
		    
			float alphaValue = Mathf.Lerp(1.0f, 0.0f, newLerpValue);

		    fadeImage.color = new Color(1.0f, 1.0f, 1.0f, alphaValue);
			yield return null;
		}

		Debug.Log("DoFadeOutAnim_Coroutine End");
	}

	public IEnumerator DoStepDescritionAppear_Coroutine ()
	{
		// Reset outline and text colors.
		StepDescription.GetComponent<Text>().color = Color.white;
		StepDescription.GetComponent<NicerOutline>().effectColor = Color.black;

		float elapsedTime = 0f;
		float animDuration = 0.333f;

		// Play the animation.
		while (elapsedTime < animDuration)
		{
			elapsedTime = Mathf.Clamp(elapsedTime + Time.deltaTime, 0f, animDuration);

			float ratio = elapsedTime / animDuration;
			float newLerpValue = Quartic.easeInOut(ratio);
			float scaleValue = Mathf.Lerp(0.0f, 1.0f, newLerpValue);
			
			Vector3 scale = StepDescription.transform.localScale;
			scale.x = scaleValue;
			scale.y = scaleValue;
			StepDescription.transform.localScale = scale;
			
			yield return null;
		}
	}

	public IEnumerator DoStepDescritionDisappear_Coroutine ()
	{
		float elapsedTime = 0f;
		float animDuration = 0.8f;
		
		// Get outline and text colors.
		Color fontColor = StepDescription.GetComponent<Text>().color;
		Color outlineColor = StepDescription.GetComponent<NicerOutline>().effectColor;

		// Play the animation.
		while (elapsedTime < animDuration)
		{
			elapsedTime = Mathf.Clamp(elapsedTime + Time.deltaTime, 0f, animDuration);
			
			float ratio = elapsedTime / animDuration;
			float newLerpValue = Quartic.easeInOut(ratio);
			float alphaValue = Mathf.Lerp(1.0f, 0.0f, newLerpValue);
			
			// Apply to the colors.
			fontColor.a = alphaValue;
			outlineColor.a = alphaValue;
			
			StepDescription.GetComponent<Text>().color = fontColor;
			StepDescription.GetComponent<NicerOutline>().effectColor = outlineColor;
			yield return null;
		}
	}

	protected void CardBattleEnded (CardBattleController cardBattleController)
	{
		if(null == cardBattleEndedCoroutine)
		{
			cardBattleEndedCoroutine = StartCoroutine(CardBattleEnded_Coroutine(cardBattleController));
		}
		else
		{
			Debug.LogWarning ("cardBattleEndedCoroutine is already running");
		}
	}

	public void DestroyCardBattleController ()
	{
		if (CardBattleController.Instance != null)
		{
			if(CardBattleController.Instance.transform.parent != null)
			{
				CardBattleLoader cardBattleLoader = CardBattleController.Instance.transform.parent.GetComponent<CardBattleLoader>();
				cardBattleLoader.Destroy();
			}
			else
			{
				CardBattleController.Instance.Destroy ();
			}
		
			Singleton<SceneManager>.Instance.UnloadScene(configurationSceneName);

			StartCoroutine(UnloadAsset_Coroutine());

			Debug.Log("UnloadAsset_Coroutine launched");
		}
	}

	protected IEnumerator UnloadAsset_Coroutine ()
	{
		if (Application.HasProLicense())
		{
			Debug.Log("calling UnloadUnusedAssets");

			AsyncOperation ao = Resources.UnloadUnusedAssets();

			while (!ao.isDone)
			{
				yield return null;
			}
			Debug.Log("UnloadUnusedAssets done!");
		}
		else
		{
			Resources.UnloadUnusedAssets();
		}
	}

	protected IEnumerator CardBattleEnded_Coroutine (CardBattleController cardBattleController)
	{
		// The last battle frame is captured first, so the later fade covers the unload and reload.
		takeSceneScreenShot = true;

		yield return null;

		DestroyCardBattleController();
		
		Debug.Log ("Card Battle has ended.");

		// Loads and shows geo view.
		Coroutine geographicalViewLoading = StartCoroutine(LoadGeographicalView_Coroutine(true));
		yield return geographicalViewLoading;

		// The index is increased only after the geo view has loaded. The transition uses it to
		// decide between zoom-out and arrival.
		currentCardBattleConfigurationIndex++;

		// Update geo display depending on card battle win/lost
		geographicalView.UpdatePoIMarkersActivation();

		ProcessToNextTrialStep();

		cardBattleEndedCoroutine = null;
	}

	private void SaveCameraViewForFadeOut()
	{
		if (FadeOutLayer == null)
		{
			return;
		}

        Camera cam = Camera.main;
        // The screenshot texture made below is never released here, so each capture allocates a
        // new one.
        RenderTexture renderTexture = new RenderTexture(Screen.width, Screen.height, 24);
        cam.targetTexture = renderTexture;
        cam.Render();
        RenderTexture.active = renderTexture;
        // Create a new texture and read the pixels.
        Texture2D texture2D = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        texture2D.ReadPixels( new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        texture2D.Apply(false);

        // Cleanup.
        cam.targetTexture = null;
        RenderTexture.active = null;
        Destroy(renderTexture);

        FadeOutLayer.GetComponent<RawImage>().texture = texture2D;
        fadeImage.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	}

	void LateUpdate()
	{
		// The capture runs in LateUpdate, so it takes a frame that has been fully updated.
		if (takeSceneScreenShot)
		{
			takeSceneScreenShot = false;
			SaveCameraViewForFadeOut();
		}
	}
	#region MonoBehaviour
	void OnApplicationFocus (bool focusStatus)
	{
		if (focusStatus)
		{
			// Losing focus pauses the game, and regaining focus unpauses it, even if the pause
			// came from the options popup.
			UnPauseGame();
		}
		else
		{
			PauseGame ();
		}
	}
	#endregion
	
	protected JSON ExportToJsonObject ()
	{
		JSON json = new JSON();
		
		json["trialKmLength"] = trialKmLength;
		json["initialTeamRank"] = initialTeamRank;
		json["geographicalViewSceneName"] = geographicalViewSceneName;
		json["replaceUsedOpps"] = replaceUsedOpps;
		json["typeOfDraw"] = typeOfDraw.ToString();
		json["numberOfTrial0star"] = numberOfTrial0star;
		json["numberOfTrial5star"] = numberOfTrial5star;
		
		int cardBattleConfigurationsCount = GetCardBattleConfigurationsCount();
		
		JSON[] configs = new JSON[cardBattleConfigurationsCount];
		
		for (int i = 0; i < cardBattleConfigurationsCount; i++)
		{
			configs[i] = GetCardBattleConfigurationAtIndex(i);
        }
		
		json["cardBattleConfigurations"] = configs;
		
		if (remnantCardsForTrial != null && remnantCardsForTrial.Count > 0)
		{
			int remainingCardCount = remnantCardsForTrial.Count;
			JSON[] remainingCards = new JSON[remainingCardCount];
			for (int i = 0; i < remainingCardCount; ++i)
			{
				remainingCards[i] = remnantCardsForTrial[i].GetCardData();
			}
			
			json["remnantCardsForTrial"] = remainingCards;
		}
		
		return json;
	}
	public void LoadStage(StageData data)
	{
		LoadStageConfiguration(data);
		ComputeCardBattleList(isMulti: false);
	}
	public void LoadStageConfiguration(StageData data)
	{
		string filename = data.StageStaticData.StageConfiguration;

		TextAsset asset = (TextAsset)Resources.Load("Data/Stages/" + filename, typeof(TextAsset));
		        
        Debug.Log("filename = " + filename);
        ImportFromJsonString(asset.text);
	}
	
	public void ImportFromJsonString (string jsonString)
	{
		JSON json = new JSON();
		
		json.serialized = jsonString;
		
		ImportFromJsonObject (json);
	}
	
	public void ImportFromJsonObject (JSON json)
	{
		if (json != null)
		{
			trialKmLength = json.ToFloat ("trialKmLength");
			initialTeamRank = json.ToFloat ("initialTeamRank");
			
			if (json.fields.ContainsKey("geographicalViewSceneName") == false)
			{
				Debug.LogError("Stage json invalid");
			}
			geographicalViewSceneName = json.ToString ("geographicalViewSceneName");
			replaceUsedOpps = json.ToBoolean("replaceUsedOpps");

			try
			{
				typeOfDraw = (CardDrawType) Enum.Parse(typeof(CardDrawType), json.ToString ("typeOfDraw"), true);
			}
			catch (Exception e)
			{

				Debug.LogWarning ("Exception(" + e + ")Parsed typeOfDraw is incorrect : " + json.ToString ("typeOfDraw") );
				// An unknown or missing draw type falls back to sequential instead of aborting the
				// import.
				typeOfDraw = CardDrawType.SEQUENTIAL;
			}

			numberOfTrial0star = json.ToInt("numberOfTrial0star");
			numberOfTrial5star = json.ToInt("numberOfTrial5star");
			
			cardBattleConfigurations = CardBattleConfiguration.Array (json.ToArray<JSON>("cardBattleConfigurations"));
			
			// Optional -> won't be true for a new save (because we won't have available data at this moment)

			if (json.fields.ContainsKey("remnantCardsForTrial"))
			{
				CardData[] remnantOfCardData = CardData.Array (json.ToArray<JSON> ("remnantCardsForTrial"));
				remnantCardsForTrial = new List<CardDataForTrial>(remnantOfCardData.Length);
				for (int i = 0; i < remnantOfCardData.Length; ++i)
				{
					// We need to make the cast ourselves, as we cannot Instantiate from generics.
					// So we need to make a GameObject with a CardDataForTrial as a component, as if we had a CardDataForTrial prefab.
					var go = new GameObject();
					
					// Those new interns will all be child of the same GameObject, for clarity of the hierarchy.
					go.transform.SetParent(foeCardsDataParent);
					var cardDataForTrial = go.AddComponent<CardDataForTrial>();
					cardDataForTrial.InitWithCardData(remnantOfCardData[i]);
					remnantCardsForTrial.Add( cardDataForTrial );
				}
			}
		}
		else
		{
			Debug.LogError("json is null");
		}
    }

	/* ###################	PUBLIC ENUMS ############################## */

	#region Enums
	public enum CardDrawType
	{
		SEQUENTIAL,
		RANDOM
	}

	private enum TrialDrawingType
	{
		PROD,
		DEBUG_FORCE_FIVE_FIRST,
		DEBUG_FORCE_FIVE_LAST
	}
	#endregion
}
