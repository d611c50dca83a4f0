/*
 * Runs the trial gameplay screen. Awake builds the UI from prefabs, finds the TrialController
 * inside it and, at the two gameplay tutorial steps, adds help targets. When the screen is shown,
 * the selected stage or a JSON asset is loaded, the menu transition plays in reverse and friend
 * selection appears. LoadIntroScreen builds the intro screen, moves its progress bar from 0.2
 * through the geographical view loading to 1, and waits for its play button. Pressing play moves
 * the cards and itinerary into the trial and starts it, and the trial's end event stores scores,
 * sends analytics and opens the solo result screen.
 */
using UnityEngine;
using System.Collections;

public class MenuScreen_TrialGameplay :MenuScreen
{
    /// <summary>
    /// All three prefabs must be assigned in the Inspector; Awake logs an error and stops building
    /// at the first one it finds null.
    /// </summary>
    [Header("Trial Gameplay")]
    public GameObject UiPrefab;
    public GameObject UiIntroPRefab;
    public GameObject FriendSelectionPrefab;

    /// <summary>
    /// Root of the instantiated UI prefab; the intro screen and friend selection are parented under
    /// it, and the TrialController is found by path inside it.
    /// </summary>
    public GameObject UiInst;
    protected TrialController trialController;
        
    /// <summary>
    /// Created in Awake and set to null once the intro screen starts building.
    /// </summary>
    private FriendSelection friendSelection;

    /// <summary>
    /// When set and json is assigned, the stage is imported from the JSON text instead of loaded
    /// from the selected stage data.
    /// </summary>
    public bool loadJson = false;
    public TextAsset json;

    protected StageData stageData;

    //----------------------------
    [Header("Intro screen")]
    public float introToTrialAnimationDuration = 0.5f;

    //----------------------------
    private bool initialized = false;
    /// <summary>
    /// Set by LoadIntroScreen_Coroutine; its play button event leads to IntroPlayButtonPressed.
    /// </summary>
    protected GameplayIntroScreen gameplayIntroScreen;    
    /// <summary>
    /// Captured when play is pressed; OnTrialEnd reads its FacebookId.
    /// </summary>
    protected PlayerData  friendSelected;
    //----------------------------


    protected virtual void InternalAnimationToDisplaySpecific()
    {
        // stageData is refreshed from GameDataManager on every display, whichever load path runs
        // below.
        stageData = GameDataManager.Instance.SelectedStage;
        if (loadJson && json != null && trialController != null)
        {
           trialController.ImportFromJsonString(json.text);
        }
        else
            trialController.LoadStage(stageData);
    }

    /// <summary>
    /// The first yield puts stage loading one frame after the call; the reverse transition runs as
    /// its own coroutine and is not awaited, and the top bar and friend selection follow two frames
    /// later.
    /// </summary>
    protected override System.Collections.IEnumerator InternalAnimationToDisplay()
    {
        yield return null;

        InternalAnimationToDisplaySpecific();

        StartCoroutine(MenusScreensManager.Instance.MenuTransition.StartReverseAnimation());

      
        // this initialization will occur only once.
        yield return null;
        InitIfNecessary();

        yield return null;

        MenuTopBar.HideTopBar(false);

        LoadFriendSelection();
    }
		
    /// <summary>
    /// friendSelection is set in Awake and cleared by LoadIntroScreen_Coroutine, so this has to be
    /// called before the intro screen is built.
    /// </summary>
    public void LoadFriendSelection()
    {        		
        friendSelection.AnimateToDisplay();
    }

    public void LoadIntroScreen()
    {
        // Starting the coroutine by its name lets it also be stopped by name with StopCoroutine.
        StartCoroutine("LoadIntroScreen_Coroutine");
    }

    public IEnumerator LoadIntroScreen_Coroutine()
    {
        friendSelection = null;
        // build Intro screen
        GameObject UiIntroInst = Instantiate(UiIntroPRefab);
        // Parented with worldPositionStays false, then given zero local position, identity
        // rotation and zero sizeDelta relative to UiInst.
        UiIntroInst.transform.SetParent(UiInst.transform, false);
        UiIntroInst.transform.localPosition = Vector3.zero;
        UiIntroInst.transform.localRotation = Quaternion.identity;
        UiIntroInst.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
        gameplayIntroScreen = UiIntroInst.GetComponent<GameplayIntroScreen>();
        gameplayIntroScreen.SetItinary();
        // Subclass hook, called after the itinerary is set and before the level distance is read
        // from the trial controller.
        LoadIntroscreenSpecific();

        gameplayIntroScreen.SetLevelDistance(trialController.GetKmToDo());

        gameplayIntroScreen.SetLoadCompletion(0.2f);

        // Subscribing to the play button and animating the intro in wait until the end of this
        // frame.
        yield return new WaitForEndOfFrame();
        if (gameplayIntroScreen != null)
        {
            // Subscribed once here; IntroPlayButtonPressed removes this same handler, so later
            // clicks do nothing.
            gameplayIntroScreen.onPlayButtonClicked += new GameplayIntroScreen.OnPlayButtonClicked(IntroPlayButtonPressed);
            gameplayIntroScreen.AnimateToDisplay();
        }
        else
        {
            Debug.LogWarning("gameplayIntroScreen is null");
        }

        if (gameplayIntroScreen != null)
        {
            gameplayIntroScreen.SetLoadCompletion(0.4f);
        }

        // build trial screen
        yield return null;
        if (trialController != null)
        {
            // The geographical view reports its load progress straight to the intro progress bar
            // while loading, and the handler is removed once the loading coroutine finishes.
            trialController.onGeographicalViewCompletionChanged += gameplayIntroScreen.SetLoadCompletion;

            // Runs as a nested coroutine; yielding the returned Coroutine makes this coroutine
            // wait until the loading completes.
            Coroutine geographicalViewLoading = StartCoroutine(trialController.LoadGeographicalView_Coroutine(false));

            yield return geographicalViewLoading;

            trialController.onGeographicalViewCompletionChanged -= gameplayIntroScreen.SetLoadCompletion;
        }

        yield return null;
        if (gameplayIntroScreen != null)
        {
            // The bar is forced to full, then its parent object is hidden before the stars are
            // shown.
            gameplayIntroScreen.SetLoadCompletion(1f);
            gameplayIntroScreen.progressBar.transform.parent.gameObject.SetActive(false);
            gameplayIntroScreen.SetStars();
        }
    }

    protected virtual void LoadIntroscreenSpecific()
    {

    }


    /// <summary>
    /// After one frame, removes the OnTrialEnd handler added in StartTrial and destroys the
    /// geographical view and card battle controller.
    /// </summary>
    protected override IEnumerator InternalAnimationFromDisplay()
    {
        yield return null;
        if (trialController != null)
        {
            trialController.onTrialEnd -= new TrialController.TrialEnd(OnTrialEnd);

            trialController.DestroyGeographicalView();
            trialController.DestroyCardBattleController();
        
        }

    }

    /// <summary>
    /// Builds UiInst under this screen and FriendSelection under UiInst, then takes the
    /// TrialController at a fixed child path, which must exist in UiPrefab or the GetComponent call
    /// on the null result of Find throws.
    /// </summary>
    void Awake()
    {
        if (UiPrefab == null)
        {
            Debug.LogError("UI Prefab must be assigned");
            return;
        }

        if (UiIntroPRefab == null)
        {
            Debug.LogError("UI Intro Prefab must be assigned");
            return;
        }

        if (FriendSelectionPrefab == null)
        {
            Debug.LogError("FriendSelectionPrefab must be assigned");
            return;
        }
        UiInst = Instantiate(UiPrefab);
        // SetParent keeps the world position here, so local position, rotation and sizeDelta are
        // reset right after.
        UiInst.transform.SetParent(transform);
        UiInst.transform.localPosition = Vector3.zero;
        UiInst.transform.localRotation = Quaternion.identity;
        UiInst.GetComponent<RectTransform>().sizeDelta = Vector2.zero;

        // friend selection
        GameObject friendSelectionGO = Instantiate(FriendSelectionPrefab);
        friendSelectionGO.transform.SetParent(UiInst.transform);
        friendSelectionGO.transform.localPosition = Vector3.zero;
        friendSelectionGO.transform.localRotation = Quaternion.identity;
        friendSelectionGO.GetComponent<RectTransform>().sizeDelta = Vector2.zero;

        friendSelection = friendSelectionGO.GetComponent<FriendSelection>();
        // Gives friend selection a reference back to this screen.
        friendSelection.MenuScreenTrialGameplay = GetComponent<MenuScreen_TrialGameplay>();

        trialController = UiInst.transform.Find("Trial Data/Trial - Controller").GetComponent<TrialController>();
		
		// Help targets are added only outside a tournament and only at the GamePlay_1 or
		// GamePlay_2 tutorial step, each step using its own pair of lists.
		if (GameDataManager.Instance.TournamentPlayed == null && GameDataManager.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.GamePlay_1)
		{
			ObjectToDisplayInHelp.AddRange(friendSelection.ObjectToDisplayInHelp);
			ObjectToDisplayInHelp.AddRange(trialController.ObjectToDisplayInHelpGP1);
		}
        if (GameDataManager.Instance.TournamentPlayed == null && GameDataManager.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.GamePlay_2)
        {
            ObjectToDisplayInHelp.AddRange(friendSelection.ObjectToDisplayInHelp2);
            ObjectToDisplayInHelp.AddRange(trialController.ObjectToDisplayInHelp);
        }
    }

    /// <summary>
    /// Only the first call changes anything: it sets initialized, and later calls find it already
    /// true.
    /// </summary>
    protected void InitIfNecessary()
    {
        if (!initialized)
        {
            initialized = true;
        }

    }

    void LoadStageConfiguration()
    {
    }

    /// <summary>
    /// Subclass hook that receives the friend card before the five cards are moved into the trial.
    /// </summary>
    protected virtual void IntroPlayButtonPressedSpecific(CardRepresentationForBattle crfb)
    {
    }

    /// <summary>
    /// Shows the HUD, moves the leader, three other cards and the friend card into the matching
    /// trial placeholders, marks the selected friend as used for today, moves the itinerary, then
    /// animates the intro out and starts the trial.
    /// </summary>
    protected void IntroPlayButtonPressed()
    {
        if (gameplayIntroScreen != null && trialController != null)
        {
            // Removing the handler first means a repeated click cannot run this again.
            gameplayIntroScreen.onPlayButtonClicked -= new GameplayIntroScreen.OnPlayButtonClicked(IntroPlayButtonPressed);
            
            Debug.Log("IntroPlayButtonPressed");
            trialController.SetHUDVisible(true);

            IntroPlayButtonPressedSpecific(gameplayIntroScreen.friendCardRepresentation);

            trialController.playerCard1_Leader = MoveCardFromIntroToTrial(gameplayIntroScreen.playerCardRepresentation1_leader, trialController.playerCard1Placeholder_Leader);
            trialController.playerCard2 = MoveCardFromIntroToTrial(gameplayIntroScreen.playerCardRepresentation2, trialController.playerCard2Placeholder);
            trialController.playerCard3 = MoveCardFromIntroToTrial(gameplayIntroScreen.playerCardRepresentation3, trialController.playerCard3Placeholder);
            trialController.playerCard4 = MoveCardFromIntroToTrial(gameplayIntroScreen.playerCardRepresentation4, trialController.playerCard4Placeholder);
            trialController.playerCard5_Friend = MoveCardFromIntroToTrial(gameplayIntroScreen.friendCardRepresentation, trialController.playerCard5Placeholder_Friend);

            friendSelected = GameDataManager.Instance.PlayerData.SelectedFriend;
            if (GameDataManager.Instance.PlayerData.SelectedFriend != null)
            {
                GameDataManager.Instance.PlayerData.SelectedFriend.UseForToday();
            }
           
            if (gameplayIntroScreen != null && gameplayIntroScreen.ItinaryParent != null && trialController.ItinaryPlaceHolder != null)
            {
                MoveGameObjectFromIntroToTrial(gameplayIntroScreen.ItinaryParent.gameObject, trialController.ItinaryPlaceHolder);
                // After reparenting, the itinerary becomes the first child, so under Unity UI
                // ordering it draws behind the placeholder's other children.
                gameplayIntroScreen.ItinaryParent.SetAsFirstSibling();
            }

            gameplayIntroScreen.AnimateFromDisplay();

            StartTrial();
        }
        else
        {
            Debug.LogWarning("gameplayIntroScreen || trialController is null");
        }
    }
    /// <summary>
    /// Does nothing when the popup manager refuses back handling; otherwise plays a sound, pauses a
    /// running trial and pushes the gameplay options popup.
    /// </summary>
    public override void BackButtonClicked()
    {
        if (!MenusPopupsManager.Instance.CanComputeMenuBackButton()) return;

        AudioManager.Instance.PlaySound(AudioManager.SoundKey.Rumaging, false);
        if (TrialController.Instance != null)
        {
            TrialController.Instance.PauseGame();
        }
        MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.OptionsGameplay);

    }

    /// <summary>
    /// Reparents with worldPositionStays true so the card starts where it was on screen, then
    /// tweens position to zero, rotation to 0 and scale to one over introToTrialAnimationDuration,
    /// 0.5 s by default. A card without a RectTransform is not moved, but every card is returned so
    /// callers can assign it directly.
    /// </summary>
    protected CardRepresentationForBattle MoveCardFromIntroToTrial(CardRepresentationForBattle crfb, RectTransform placeholder)
    {
        RectTransform rt = crfb.GetComponent<RectTransform>();
        if (rt != null)
        {
            rt.SetParent(placeholder, true);
            LeanTween.move(rt, Vector2.zero, introToTrialAnimationDuration).setEase(LeanTweenType.easeInQuart);
            LeanTween.rotate(rt, 0, introToTrialAnimationDuration);
            LeanTween.scale(rt, Vector3.one, introToTrialAnimationDuration);
        }
        return crfb;

    }

    /// <summary>
    /// Same reparent and tweens as MoveCardFromIntroToTrial, for any object; one without a
    /// RectTransform is left where it is.
    /// </summary>
    protected void MoveGameObjectFromIntroToTrial(GameObject go, RectTransform placeHolder)
    {
        RectTransform rt = go.GetComponent<RectTransform>();
        if (rt != null)
        {
            rt.SetParent(placeHolder, true);
            LeanTween.move(rt, Vector2.zero, introToTrialAnimationDuration).setEase(LeanTweenType.easeInQuart);
            LeanTween.rotate(rt, 0, introToTrialAnimationDuration);
            LeanTween.scale(rt, Vector3.one, introToTrialAnimationDuration);
        }
    }
    protected void StartTrial()
    {
        if (trialController != null)
        {
            // This handler is removed again in InternalAnimationFromDisplay.
            trialController.onTrialEnd += new TrialController.TrialEnd(OnTrialEnd);
            trialController.StartTrial();
        }
        else
        {
            Debug.LogError("trialController is null");
        }
    }


    /// <summary>
    /// ScoreTotal is the sum of the battle, action, rank and final scores. The rank score takes
    /// teamRank rounded to the nearest integer and raised to at least 1, so 0.4 is scored as rank 1
    /// and 2.6 as rank 3.
    /// </summary>
    protected virtual void OnTrialEnd()
    {
        Debug.Log("On Trial End");

        if (trialController != null)
        {
            GameDataManager.Instance.ScoreBattle = trialController.GetTotalScoreForBattles();
            GameDataManager.Instance.ScoreActions = trialController.GetTotalScoreForCriticalMoment();
            GameDataManager.Instance.ScoreRank = trialController.GetScoreForRank(Mathf.Max(1, Mathf.RoundToInt(trialController.teamRank)));
            GameDataManager.Instance.ScoreFinal = trialController.GetScoreForFinal();
            GameDataManager.Instance.ScoreTotal = GameDataManager.Instance.ScoreBattle + GameDataManager.Instance.ScoreActions + GameDataManager.Instance.ScoreRank + GameDataManager.Instance.ScoreFinal;
            GameDataManager.Instance.TeamRank = trialController.teamRank;
            GameDataManager.Instance.UsedFriendFacebookID = friendSelected.FacebookId;
            GameDataManager.Instance.InitialTeamRank = trialController.initialTeamRank;

            // Sends an End_solo_level analytics event with the total score, stage id, challenge
            // count, battle bonuses, victories and stars.
            AnalyticsEvent.Create("End_solo_level").SetParam("total_score", GameDataManager.Instance.ScoreTotal.ToString()).SetParam("level_id", GameDataManager.Instance.SelectedStage.StageStaticData.Id.ToString()).SetParam("num_of_challanges", trialController.GetCardBattleConfigurationsCount().ToString()).SetParam("battle bonuses", GameDataManager.Instance.ScoreBattle.ToString()).SetParam("number of victories", trialController.GetNumberOfVictiories().ToString()).SetParam("stars", GameDataManager.Instance.SelectedStage.StarsEarned.ToString()).Send();
        }

        // The solo result screen opens even when there is no trial controller and no scores were
        // stored.
        MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.SoloResult, false);
    }

}
