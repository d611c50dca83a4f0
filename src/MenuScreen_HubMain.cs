/*
 * Runs the main hub menu: a snapping scroll view of play-mode buttons, deck card previews,
 * currency and badge counters, and links to other screens. Start fills the scroll view and labels
 * each mode button with the stage it would launch. It also subscribes label refreshers to
 * player-data and server-time events, and InternalAnimationFromDisplay removes those same
 * subscriptions. Each mode button checks that the scroll view is snapped on its own index,
 * resolves the stage through a GetStageDataFor helper, spends energy and opens a screen.
 * Multiplayer paths need the server time; when it is not updated they show a loading popup,
 * request the time and call themselves again on success.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections;
using System.Collections.Generic;

public class MenuScreen_HubMain : MenuScreen
{
    /// <summary>
    /// The numeric values double as positions in scrollButtons, EnergyCosts and scrollingImages,
    /// and they are compared with GetIndexSnappedOn, so reordering members changes which button
    /// each click handler accepts.
    /// </summary>
    public enum MainButtonIndex
    {
        RaceForCups = 0,
        RaceForStars,
        ContinueRacing,
        Compete,
        Club
    }

    public GameObject CardPrefab;
    public Animator LogoAnimator;
    public Text energyText;
    public Text gemText;
    public Text coinText;
    public Text playerNameText;
    public Text gachaCountText;
    public Text mailCount;
    public Text newCardCount;
    public Text TimeBeforeEnergyText;
    public Button CompeteButton;
    public Button ScrollViewCompeteButton;
    public HomeScrollView scrollView;

    public List<MenuHelp.GameObjects> ObjectToDisplayInHelp1andHalf = new List<MenuHelp.GameObjects>();
    public List<MenuHelp.GameObjects> ObjectToDisplayInHelp2 = new List<MenuHelp.GameObjects>();
    /// <summary>
    /// Static, so it outlives any single instance of this screen: the automatic sign-in request in
    /// Start is made at most once while this field keeps its value, however often the hub is
    /// reopened.
    /// </summary>
    static bool socialAuthenticationPrompted = false;

    private void Awake()
    {
        // Selects which help list the base screen uses. The two checks test different tutorial
        // states, so at most one assignment runs; in every other state the inherited value is left
        // as it was.
        if (GameDataManager.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.HubMain)
        {
            ObjectToDisplayInHelp = ObjectToDisplayInHelp2;

        }
        if (GameDataManager.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.GamePlay_2)
        {
            ObjectToDisplayInHelp = ObjectToDisplayInHelp1andHalf;
        }
    }
    
    private void Start()
    {
        // Every subscription made in Start is undone in InternalAnimationFromDisplay; adding one
        // here without removing it there leaves a handler pointing at this screen after it closes.
        ServerTime.OnServerTimeUpdated += OnServerTimeUpdate;
        scrollView.InitIfNecessary();
        // PopulateWithList takes a non-generic ArrayList, so the button list is copied into one
        // element by element.
        ArrayList buttons = new ArrayList();
        for (int i = 0; i < scrollButtons.Count; i++)
        {
            buttons.Add(scrollButtons[i]);
        }


        scrollView.PopulateWithList(buttons);

        //set cards
        for (int i = 0; i < deckCardsPlaceHolders.Count && i < GameDataManager.Instance.PlayerData.Deck.Cards.Count; i++)
        {
            // The loop stops at the shorter of the placeholder list and the deck; with 3
            // placeholders and 5 deck cards only the first 3 cards are shown.
            GameObject go = GameObject.Instantiate(CardPrefab) as GameObject;
            go.transform.SetParent(deckCardsPlaceHolders[i], false);
            go.GetComponent<CollectionCard>().CardData = GameDataManager.Instance.PlayerData.Deck.Cards[i];
            go.GetComponent<CollectionCard>().DisableTeamIcon();
        }

        // Info on race/stage next to buttons

        SetRaceAndStageName(scrollButtons[0], GetStageDataForButton(MainButtonIndex.RaceForCups));
        // Buttons 0 to 3 are labelled by enum value, so scrollButtons must hold at least four
        // entries in enum order.
        SetRaceAndStageName(scrollButtons[1], GetStageDataForButton(MainButtonIndex.RaceForStars));
        SetRaceAndStageName(scrollButtons[2], GetStageDataForButton(MainButtonIndex.ContinueRacing));

        // Without a current tournament the Compete button is labelled from a freshly built
        // StageData with empty static data instead of calling GetStageDataForCompete.
        if (GameDataManager.Instance.CurrentTournament != null)
        {
            SetRaceAndStageName(scrollButtons[3], GetStageDataForButton(MainButtonIndex.Compete));
        }
        else
        {
            SetRaceAndStageName(scrollButtons[3], new StageData(new StageStaticData()));
        }

        // Energy costs near buttons
        EnergyCosts[3].text = GameDataManager.Instance.EconomyData.MultiPlayEnergyCost.ToString();
        // EnergyCosts follows the same order as the buttons: index 3 (Compete) shows the
        // multiplayer cost and indexes 0 to 2 show the solo cost.
        EnergyCosts[2].text = GameDataManager.Instance.EconomyData.SoloPlayEnergyCost.ToString();
        EnergyCosts[0].text = GameDataManager.Instance.EconomyData.SoloPlayEnergyCost.ToString();
        EnergyCosts[1].text = GameDataManager.Instance.EconomyData.SoloPlayEnergyCost.ToString();


        #region Message Count
        // The mail badge counts server and local messages together; at zero its parent object is
        // deactivated, so the badge disappears and no "0" is shown.
        int count = GameDataManager.Instance.Messages.Count;
        count += GameDataManager.Instance.LocalMessages.Count;
        if (count > 0)
        {
            mailCount.transform.parent.gameObject.SetActive(true);
            mailCount.text = count.ToString();
        }
        else
        {
            mailCount.transform.parent.gameObject.SetActive(false);
        }
        #endregion

        #region New Cards Count
        // Same badge rule as the mail count: shown with the number when positive, hidden through
        // its parent otherwise.
        int cardCount = GameDataManager.Instance.newCardCount;
        if (cardCount > 0)
        {
            newCardCount.text = cardCount.ToString();
            newCardCount.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            newCardCount.transform.parent.gameObject.SetActive(false);
        }
        #endregion

        #region Energy & Coins & Gems & Player Name & Gacha Count
        GameDataManager.Instance.PlayerData.onEnergyCountChange += OnEnergyChange;
        GameDataManager.Instance.PlayerData.onCoinsCountChange += OnCoinChange;
        GameDataManager.Instance.PlayerData.onGemsCountChange += OnGemChange;
        GameDataManager.Instance.PlayerData.onGachaCountChange += OnGachaChange;
        GameDataManager.Instance.PlayerData.onEnergyRefillTimeChange += OnRefillTimeChange;
        // Each handler is called once right away so the labels show current values before any
        // change event fires. The refill handler is not called here, so the countdown text stays
        // as it is until onEnergyRefillTimeChange fires.
        OnEnergyChange();
        OnCoinChange();
        OnGemChange();
        OnGachaChange();
        // When no name is set the name label keeps whatever text the prefab gave it.
        if (GameDataManager.Instance.PlayerData != null && GameDataManager.Instance.PlayerData.playerName != null)
        {
            playerNameText.text = GameDataManager.Instance.PlayerData.playerName;
        }
        #endregion

        scrollView.onSnapDone += OnSnapDone;

        // The hub opens centred on index 2, the ContinueRacing button.
        scrollView.ShowTargetIndex(2, true);

        // An already signed-in user who is also logged in to Facebook gets the connect achievement
        // value added and checked on every hub start. A user who is not signed in gets one
        // automatic sign-in request, guarded by the static flag.
        if (Social.Active.localUser != null 
            && Social.Active.localUser.authenticated)
        {
            if (FacebookManager.Instance.IsLoggedIn)
            {
                AchievementsManager.Instance.AddValue("ConnectFb", 1);
                AchievementsManager.Instance.CheckAchievement("ACHIEV_FB_CONNECT");
            }
        }
        else
        {
            if (!socialAuthenticationPrompted)
            {
                AchievementsManager.Instance.AuthenticateToSocialAPI(null, null);
                socialAuthenticationPrompted = true;
            }
        }

        AudioManager.Instance.PlayMusic(AudioManager.MusicKey.Menu_Default);
        // Both Compete buttons stay disabled until the server time is known; a time request is
        // sent here, and OnServerTimeUpdate reapplies the same rule when the time changes.
        if (ServerTime.IsUpdated)
        {
            CompeteButton.interactable = true;
            ScrollViewCompeteButton.interactable = true;
        }
        else
        {
            BelviniaManager.Instance.GetTime();
            CompeteButton.interactable = false;
            ScrollViewCompeteButton.interactable = false;
            TimeBeforeEnergyText.text = string.Empty;
        }
    }

    /// <summary>
    /// Computes how far the scroll view may be enlarged to fill the canvas height left over. It
    /// never returns less than 1 or more than 1.75, and it returns 1 when no canvas or
    /// RectTransform is found.
    /// </summary>
    private float GetUniversalScale()
    {
        float scale = 1.0f;
        Canvas parentCanvas = this.gameObject.GetComponentInParent<Canvas>();
        Transform parentTransform = this.transform;
        // Runs only when GetComponentInParent found nothing. It walks up from this object and
        // checks each transform's own Canvas, and it stops at the first transform that has no
        // parent.
        while (parentCanvas == null && parentTransform.parent != null)
        {
            parentCanvas = parentTransform.gameObject.GetComponent<Canvas>();
            if (parentCanvas == null)
            {
                parentTransform = parentTransform.parent;
            }
        }
        if (parentCanvas != null)
        {
            RectTransform canvasRect = parentCanvas.gameObject.GetComponent<RectTransform>();
            if (canvasRect != null)
            {
                float scaleScreen_Height = canvasRect.rect.height;
                RectTransform scrollViewRect = scrollView.gameObject.GetComponent<RectTransform>();
                if (scrollViewRect != null)
                {
                    // Example: canvas height 1920, offsetMin.y 100 and offsetMax.y -100 give 200
                    // used and 1720 unused. With bigScale 1.2 and a cell height of 800 the desired
                    // scale is 1720 / 960 ≈ 1.79, which is clamped to 1.75.
                    float scaleUsedSpace = scrollViewRect.offsetMin.y - scrollViewRect.offsetMax.y;
                    float scaleUnusedSpace = scaleScreen_Height - scaleUsedSpace;
                    float scaleDesired = scaleUnusedSpace / (scrollView.bigScale * scrollView.ContentPanel.GetComponent<GridLayoutGroup>().cellSize.y);
                    if (scaleDesired > 1.0f)
                    {
                        if (scaleDesired > 1.75f)
                        {
                            scaleDesired = 1.75f;
                        }

                        scale = scaleDesired;
                    }
                }
            }
        }
        return scale;
    }


    public void OnDestroy()
    {
    }

    public override void BackButtonClicked()
    {
        // The quit popup is offered only when the popup manager allows the back button to act on
        // the menu; otherwise the press does nothing here.
        if (MenusPopupsManager.Instance.CanComputeMenuBackButton())
        {
            // to quit the app
            MenusPopupsManager.Instance.PushQuitGamePopUp();
        }
    }

    protected override void Update()
    {
        base.Update();
    }

    /// <summary>
    /// Handler for ServerTime.OnServerTimeUpdated, applying the same enable-or-request rule that
    /// Start uses.
    /// </summary>
    public void OnServerTimeUpdate()
    {
        if (ServerTime.IsUpdated)
        {
            CompeteButton.interactable = true;
            ScrollViewCompeteButton.interactable = true;
        }
        else
        {
            BelviniaManager.Instance.GetTime();
            CompeteButton.interactable = false;
            ScrollViewCompeteButton.interactable = false;
            TimeBeforeEnergyText.text = string.Empty;
        }
    }

    private void OnGachaChange()
    {
        // The badge shows the sum of all three gacha types, e.g. 2 normal + 0 super + 1 hyper
        // shows "3"; it is hidden when the sum is zero.
        int count = GameDataManager.Instance.PlayerData.GetGachaCount(GachaType.NORMAL_GACHA) +
                    GameDataManager.Instance.PlayerData.GetGachaCount(GachaType.SUPER_GACHA) +
                    GameDataManager.Instance.PlayerData.GetGachaCount(GachaType.HYPER_GACHA);
        if (count > 0)
        {
            gachaCountText.text = count.ToString();
            gachaCountText.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            gachaCountText.transform.parent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Cached by OnEnergyChange so OnRefillTimeChange can compare against the maximum without
    /// reading player data again; it is only as current as the last energy event.
    /// </summary>
    int energyCount;
    private void OnEnergyChange()
    {
        energyCount = (int)GameDataManager.Instance.PlayerData.GetEnergyCount();
        energyText.text = energyCount.ToString();
    }

    private void OnRefillTimeChange()
    {
        // At maximum energy no refill countdown is shown.
        if (System.Convert.ToInt32(energyCount) == GameDataManager.Instance.EconomyData.MaxEnergy)
        {
            TimeBeforeEnergyText.text = string.Empty;
        }
        else
        {
            if (ServerTime.IsUpdated)
            {
                // The time-to-refill span is turned into a DateTime with the same tick count only
                // so it can be formatted; 4 minutes 5 seconds shows as "04:05".
                DateTime diffTime = new System.DateTime(GameDataManager.Instance.PlayerData.GetTimeToNextRefill().Ticks);
                TimeBeforeEnergyText.text = Localization.Get("MORE IN") + " " + diffTime.ToString("mm:ss");
            }
            else
            {
                TimeBeforeEnergyText.text = string.Empty;
            }
        }
    }

    private void OnCoinChange()
    {
        coinText.text = GameDataManager.Instance.PlayerData.GetCoinsCount().ToString();
    }

    private void OnGemChange()
    {
        gemText.text = GameDataManager.Instance.PlayerData.GetGemsCount().ToString();
    }

    /// <summary>
    /// Only the image matching the snapped index stays visible. The index must be within
    /// scrollingImages, so that list needs an entry for every scroll position.
    /// </summary>
    void OnSnapDone(int snappedIndex)
    {
        for (int i = 0; i < scrollingImages.Count; i++)
        {
            scrollingImages[i].gameObject.SetActive(false);
        }
        scrollingImages[snappedIndex].gameObject.SetActive(true);
    }

    /// <summary>
    /// Maps a scroll button to the stage it would play. Club has no stage and returns null, so
    /// callers only pass the other four values.
    /// </summary>
    private StageData GetStageDataForButton(MainButtonIndex button)
    {
        switch (button)
        {
            case MainButtonIndex.RaceForCups:
                return GetStageDataForRaceForCups();

            case MainButtonIndex.RaceForStars:
                return GetStageDataForRaceForStars();

            case MainButtonIndex.ContinueRacing:
                return GetStageDataForContinueRacing();

            case MainButtonIndex.Compete:
                return GetStageDataForCompete();

            case MainButtonIndex.Club:
                Debug.Log("case Club : should not be here");
                break;

        }

        return null;

    }

    /// <summary>
    /// Picks the unlocked stage with the lowest Id that has leaderboard data for the player and
    /// where the player's rank is not 1. Example: stages 2 and 5 qualify, so Stages[2] is returned.
    /// If none qualify it falls back to Stages[0].
    /// </summary>
    private StageData GetStageDataForRaceForCups()
    {
        StageData toReturn = GameDataManager.Instance.Stages[0];
        int candidateId = int.MaxValue;

        foreach (KeyValuePair<int, StageData> keyValuePair in GameDataManager.Instance.Stages)
        {
            if (!keyValuePair.Value.Locked
                && GameDataManager.Instance.PlayerData.GetLeaderboardDataForTrial(keyValuePair.Value.StageStaticData.Id) != null
                && GameDataManager.Instance.PlayerData.GetDataForTrial(keyValuePair.Value.StageStaticData.Id).playerRank != 1)
            {
                if (keyValuePair.Value.StageStaticData.Id < candidateId)
                {
                    candidateId = keyValuePair.Value.StageStaticData.Id;
                }
            }
        }

       if (candidateId != int.MaxValue)
        {
            // The chosen stage Id is used directly as the key into Stages.
            toReturn = GameDataManager.Instance.Stages[candidateId];
        }

        return toReturn;
    }

    /// <summary>
    /// Picks the unlocked stage with the lowest Id that has fewer than 5 stars earned. If stage 1
    /// has 5 stars and stage 3 has 2, Stages[3] is returned; if every unlocked stage has 5 stars,
    /// Stages[0] is returned.
    /// </summary>
    private StageData GetStageDataForRaceForStars()
    {
        StageData toReturn = GameDataManager.Instance.Stages[0];
        int candidateId = int.MaxValue;


        foreach (KeyValuePair<int, StageData> keyValuePair in GameDataManager.Instance.Stages)
        {
            if (!keyValuePair.Value.Locked && keyValuePair.Value.StarsEarned < 5)
            {
                if (keyValuePair.Value.StageStaticData.Id < candidateId)
                {
                    candidateId = keyValuePair.Value.StageStaticData.Id;
                }
            }

        }

        if (candidateId != int.MaxValue)
        {
            toReturn = GameDataManager.Instance.Stages[candidateId];
        }

        return toReturn;
    }

    /// <summary>
    /// Takes the last stage Id of the race at PlayerData.MaxRaceId. Only a value above 0 other than
    /// int.MaxValue is used, so a result of 7 gives Stages[7] while int.MaxValue or 0 gives
    /// Stages[0].
    /// </summary>
    private StageData GetStageDataForContinueRacing()
    {
        int lastId = 0;
        int candidateId = GameDataManager.Instance.PlayerData.GetLastStageId(GameDataManager.Instance.Races[GameDataManager.Instance.PlayerData.MaxRaceId]);
        if (candidateId != int.MaxValue)
        {
            if (candidateId > lastId)
            {
                lastId = candidateId;
            }
        }
        return GameDataManager.Instance.Stages[lastId];
    }

    private StageData GetStageDataForCompete()
    {
        StageData toReturn = GameDataManager.Instance.GetCurrentMultiplayerStage();
        return toReturn;
    }

    /// <summary>
    /// Fills child Text components found by GameObject name: "RaceName" gets the race name looked
    /// up by the stage's RaceId and "StageName" gets the stage name. Other texts are left alone.
    /// </summary>
    private void SetRaceAndStageName(GameObject buttonToSet, StageData stageData)
    {
        Text[] texts = buttonToSet.GetComponentsInChildren<Text>();
        for(int j = 0; j < texts.Length; j++)
        {
            if(texts[j].name == "RaceName")
            {
                texts[j].text = GameDataManager.Instance.Races[stageData.StageStaticData.RaceId].RaceStaticData.RaceName;

            }
            if(texts[j].name == "StageName")
            {
                texts[j].text = stageData.StageStaticData.StageName;
            }
        }
    }

    /// <summary>
    /// Opens the tournament screens without a snap check or energy cost. An existing, already seen
    /// tournament goes to MultiMode; otherwise the new-tournament flag is cleared and
    /// MultiModeFirstTime opens.
    /// </summary>
    public void MultiplayerButtonClicked()
    {
        if (ServerTime.IsUpdated)
        {
            AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
            if (GameDataManager.Instance.CurrentTournament != null && !GameDataManager.Instance.IsNewTournament)
            {
                MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.MultiMode, false);
            }
            else
            {
                Debug.LogWarning("open new tournament screen");
                GameDataManager.Instance.IsNewTournament = false;
                MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.MultiModeFirstTime, false);
            }
        }
        else
        {
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
            // On success the loading popup is removed and the method calls itself again, now with
            // the time updated; on failure only the popup is removed and nothing opens.
            BelviniaManager.Instance.GetTime(() =>
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                MultiplayerButtonClicked();
            }, () =>
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
            });
        }
    }

    public void ContinueRacingButtonClicked()
    {
        // The button normally acts only when ContinueRacing is the snapped index, but during
        // either GamePlay tutorial state it works from any position so the tutorial can drive it.
        if (GetIndexSnappedOn() != (int)MainButtonIndex.ContinueRacing && GameDataManager.Instance.PlayerData.TutorialProgression != (int)PlayerData.TutorialState.GamePlay_2 && GameDataManager.Instance.PlayerData.TutorialProgression != (int)PlayerData.TutorialState.GamePlay_1)
        {
            return;
        }
        if (GameDataManager.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.GamePlay_2)
        {
            HelpManager.Instance.TutoClicked();
        }
        if (GameDataManager.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.GamePlay_1)
        {
            HelpManager.Instance.TutoClicked();
        }

        AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
        StageData stageToPlay = GetStageDataForContinueRacing();
        // Races is searched by RaceStaticData.Id and not indexed, so potentialRace is null when no
        // race matches the stage's RaceId.
        RaceData potentialRace = GameDataManager.Instance.Races.Find(x => x.RaceStaticData.Id == stageToPlay.StageStaticData.RaceId);

        // Checked in order: a locked race opens race selection, a locked stage in an open race
        // opens stage selection, and only a playable stage costs energy.
        if (potentialRace != null && potentialRace.Locked)
        {
            GameDataManager.Instance.SelectedRace = potentialRace;
            MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.SoloMode, false);
        }
        else
        {
            if (potentialRace != null && stageToPlay.Locked)
            {
                GameDataManager.Instance.SelectedRace = potentialRace;
                MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.SoloModeStageSelection, false);
            }
            else
            {
                // The success callback recomputes the stage instead of reusing stageToPlay, so
                // SelectedStage reflects player data as it is once energy has been spent. The
                // failure callback does nothing.
                GameDataManager.Instance.PlayerData.SpendEnergy(GameDataManager.Instance.EconomyData.SoloPlayEnergyCost, delegate ()
                {
                    GameDataManager.Instance.SelectedStage = GetStageDataForContinueRacing();
                    MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.TrialGameplay, false);
                }, delegate ()
                {

                    });
            }
        }
    }

    public void RaceForCupsButtonClicked()
    {
        // Ignored unless the scroll view is snapped on this button, so a tap on a partly visible
        // neighbour does not start a race.
        if (GetIndexSnappedOn() != (int)MainButtonIndex.RaceForCups)
        {
            return;
        }
        AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
        // A locked race sends the player to race selection without spending energy; otherwise the
        // solo energy cost is spent and gameplay opens on the recomputed stage.
        RaceData potentialRace = GameDataManager.Instance.Races.Find(x => x.RaceStaticData.Id == GetStageDataForRaceForCups().StageStaticData.RaceId);
        if (potentialRace != null && potentialRace.Locked)
        {
            GameDataManager.Instance.SelectedRace = potentialRace;
            MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.SoloMode, false);
        }
        else
        {
            GameDataManager.Instance.PlayerData.SpendEnergy(GameDataManager.Instance.EconomyData.SoloPlayEnergyCost, delegate ()
            {
                GameDataManager.Instance.SelectedStage = GetStageDataForRaceForCups();
                MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.TrialGameplay, false);
            }, delegate ()
            {

                });
        }
    }

    public void RaceForStarsButtonClicked()
    {
        if (GetIndexSnappedOn() != (int)MainButtonIndex.RaceForStars)
        {
            return;
        }
        AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
        // Same flow as RaceForCupsButtonClicked, with the stage chosen by
        // GetStageDataForRaceForStars.
        RaceData potentialRace = GameDataManager.Instance.Races.Find(x => x.RaceStaticData.Id == GetStageDataForRaceForStars().StageStaticData.RaceId);
        if (potentialRace != null && potentialRace.Locked)
        {
            GameDataManager.Instance.SelectedRace = potentialRace;
            MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.SoloMode, false);
        }
        else
        {
            GameDataManager.Instance.PlayerData.SpendEnergy(GameDataManager.Instance.EconomyData.SoloPlayEnergyCost, delegate ()
            {
                GameDataManager.Instance.SelectedStage = GetStageDataForRaceForStars();
                MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.TrialGameplay, false);
            }, delegate ()
            {

                });
        }
    }

    public void CompeteButtonClicked()
    {
        if (GetIndexSnappedOn() != (int)MainButtonIndex.Compete)
        {
            return;
        }
        if (ServerTime.IsUpdated)
        {
            AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
            // With an existing, already seen tournament the multiplayer energy cost is spent
            // before anything else; a new or missing tournament goes to the first-time screen
            // without spending energy.
            if (GameDataManager.Instance.CurrentTournament != null && !GameDataManager.Instance.IsNewTournament)
            {
                GameDataManager.Instance.PlayerData.SpendEnergy(GameDataManager.Instance.EconomyData.MultiPlayEnergyCost, delegate ()
                {
                    MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);

                    GameDataManager.Instance.TournamentPlayed = GameDataManager.Instance.CurrentTournament;
                    // TournamentPlayed is set before the cached score for its leaderboard tag is
                    // invalidated, and the later screens read it.
                    BelviniaManager.Instance.InvalidateCachedScore(GameDataManager.Instance.TournamentPlayed.LeaderboardTag);
                    // The stored participation value is unboxed as ulong and converted to long.
                    // When it is already at or above the third participation tier's number no
                    // increase is requested.
                    if (BelviniaManager.Instance.CurrentInventory.ContainsKey("C_PARTICIPATION") &&
                            (long)(ulong)BelviniaManager.Instance.CurrentInventory["C_PARTICIPATION"] >= GameDataManager.Instance.CurrentTournament.Participations[2].ParticipationNumber)
                    {
                        MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                        MenuScreen_MultiplayerOpponentSelection.NeedRefreshOpponent = true;
                        MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.MultiplayerOpponentSelection, false);
                    }
                    else
                    {
                        // Success and failure take the same path, so opponent selection opens even
                        // when the participation increase fails.
                        BelviniaManager.Instance.IncreaseParticipation(() =>
                        {
                            MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                            MenuScreen_MultiplayerOpponentSelection.NeedRefreshOpponent = true;
                            MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.MultiplayerOpponentSelection, false);
                        }, () =>
                        {
                            MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                            MenuScreen_MultiplayerOpponentSelection.NeedRefreshOpponent = true;
                            MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.MultiplayerOpponentSelection, false);
                        });
                    }
                }, delegate ()
                {

                    });
            }
            else
            {
                // Clearing the flag here means the next tap, once a tournament exists, takes the
                // energy-spending path.
                GameDataManager.Instance.IsNewTournament = false;
                MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.MultiModeFirstTime, false);
            }
        }
        else
        {
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
            // Same retry pattern as MultiplayerButtonClicked: the time is requested, then the
            // whole click, snap check included, runs again on success.
            BelviniaManager.Instance.GetTime(() =>
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                CompeteButtonClicked();
            }, () =>
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
            });
        }
    }

    #region Display

    public List<GameObject> scrollButtons = new List<GameObject>();
    public List<Text> EnergyCosts = new List<Text>();

    private float scale_3_4 = 1.0f;
    private float scale_10_16 = 1.4f;
    private float scale_9_16 = 1.7f;

    // start will be called after this function. Better suited for calculations and sizing of displayed objects
    protected override IEnumerator InternalAnimationToDisplay()
    {
        // The top bar is hidden first, and one frame passes before the scroll view is measured and
        // scaled.
        MenuTopBar.HideTopBar(true);
        yield return null;

        #region Dynamic Sizing

        Vector3 newScrollViewScale = scrollView.transform.localScale;
        Vector3 newContentPanelScale = scrollView.ContentPanel.transform.localScale;

        // The same factor widens the scroll view along x and stretches the content panel along y.
        float universalScale = GetUniversalScale();

        newScrollViewScale.x = universalScale;
        newContentPanelScale.y = universalScale;

        scrollView.transform.localScale = newScrollViewScale;
        scrollView.ContentPanel.transform.localScale = newContentPanelScale;

        #endregion

        // Invoke looks StartCheck up by its string name one second later, so renaming that method
        // stops it from running without any compile error.
        Invoke("StartCheck", 1f);
    }

    private void StartCheck()
    {
        // Friend lookup, the daily reward check and the news page are skipped until the tutorial
        // has reached the Shop state. The news page opens once while BootManager.NewsDisplayed
        // stays false.
        GameDataManager.Instance.StartUnlockingkNewRaceIfNeeded(null, null, true);
        if (GameDataManager.Instance.PlayerData.TutorialProgression >= (int)PlayerData.TutorialState.Shop)
        {
            GameDataManager.Instance.GetAnonymousFriends();
            CheckDailyReward();
            if (!BootManager.NewsDisplayed)
            {
                WebViewManager.Instance.LoadUrl(Localization.Get("HTTP_LINK_NEWS"));
                BootManager.NewsDisplayed = true;
            }
        }
    }

    private void CheckDailyReward()
    {
        if (ServerTime.IsUpdated)
        {
            // The server time is written in round-trip format and parsed back with the invariant
            // culture; only its DayOfYear is used below.
            string time = ServerTime.Now.ToString("O"); // gets date and time in ISO 8601 format:
                                                        // e.g. "2014-09-22T17:57:38.0625000+01:00"
            DateTime NowWithOffset = System.DateTime.ParseExact(time, "O",
                                                                System.Globalization.CultureInfo.InvariantCulture);
            TimeSpan diff = ServerTime.Now - GameDataManager.Instance.PlayerData.LastDailyRewardTime;
            // The popup shows when the last reward time is in the past and falls on a different
            // day of the year. A reward taken on day 100 at 23:00 allows another on day 101 at
            // 00:10.
            if (diff.TotalSeconds > 0 && NowWithOffset.DayOfYear != GameDataManager.Instance.PlayerData.LastDailyRewardTime.DayOfYear)
            {
                MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.DailyReward);
            }
        }
    }

    // Leave will be called before this function
    protected override IEnumerator InternalAnimationFromDisplay()
    {
        // Mirrors the subscriptions in Start, and the top bar hidden on display is shown again.
        scrollView.onSnapDone -= OnSnapDone;
        GameDataManager.Instance.PlayerData.onEnergyCountChange -= OnEnergyChange;
        GameDataManager.Instance.PlayerData.onCoinsCountChange -= OnCoinChange;
        GameDataManager.Instance.PlayerData.onGemsCountChange -= OnGemChange;
        GameDataManager.Instance.PlayerData.onGachaCountChange -= OnGachaChange;
        GameDataManager.Instance.PlayerData.onEnergyRefillTimeChange -= OnRefillTimeChange;
        ServerTime.OnServerTimeUpdated -= OnServerTimeUpdate;
        MenuTopBar.ShowTopBar(false);
        yield return null;
    }

    #endregion

    #region Input

    // Top Right
    public void ShopButtonClick()
    {
        AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);

        // In the HubMain tutorial step, opening the shop advances the tutorial progression before
        // the help step is reported.
        if (GameDataManager.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.HubMain)
        {
            GameDataManager.Instance.PlayerData.TutorialProgression++;
            HelpManager.Instance.TutoClicked();
        }

        MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.Shop, false);
    }

    // Top Left
    public void RaceButtonClick()
    {
        AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
        // Both GamePlay tutorial states report the tap to the help system before race selection
        // opens.
        if (GameDataManager.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.GamePlay_1 || GameDataManager.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.GamePlay_2)
        {
            HelpManager.Instance.TutoClicked();
        }
        MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.SoloMode, false);
    }

    // Bottom Left
    public void MessageButtonClick()
    {
        AudioManager.Instance.PlaySound(AudioManager.SoundKey.Rumaging);
        MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.MessageMain, false);
    }

    // Bottom Right
    public void CardsButtonClick()
    {
        AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
        MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.Gacha, false);
    }

    public void AchievementsButtonClicked()
    {
        AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
        // If the user is not signed in, the achievements are shown only after sign-in succeeds; on
        // failure nothing is displayed.
        if (Social.Active.localUser != null && Social.Active.localUser.authenticated)
        {
            AchievementsManager.Instance.DisplayAchievements();
        }
        else
        {
            AchievementsManager.Instance.AuthenticateToSocialAPI(() => AchievementsManager.Instance.DisplayAchievements(), null);
        }
    }

    public void NewsButtonClicked()
    {
        AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
        WebViewManager.Instance.LoadUrl(Localization.Get("HTTP_LINK_NEWS"));
    }

    // Scroll View
    public void ScrollIndex0Clicked()
    {
        AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
        // Each ScrollIndex handler starts snapping to its own index; the mode buttons act only
        // once that snap has made their index the closest one.
        scrollView.StartSnappingToIndex(0);
    }
    public void ScrollIndex1Clicked()
    {
        AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
        scrollView.StartSnappingToIndex(1);
    }
    public void ScrollIndex2Clicked()
    {
        AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
        scrollView.StartSnappingToIndex(2);
    }
    public void ScrollIndex3Clicked()
    {
        AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
        scrollView.StartSnappingToIndex(3);
    }
    public void ScrollIndex4Clicked()
    {
        AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
        scrollView.StartSnappingToIndex(4);
    }

    public int GetIndexSnappedOn()
    {
        // The index closest to the scroll target, which every mode button compares against its
        // MainButtonIndex value before acting.
        return (scrollView.GetClosestIndexToTarget());
    }
    #endregion

    #region Sub Button Stuff

    /// <summary>
    /// Slots that receive the deck card previews in Start; deck cards beyond the number of slots
    /// are not shown.
    /// </summary>
    public List<Transform> deckCardsPlaceHolders = new List<Transform>();
    /// <summary>
    /// One image per scroll position, toggled by OnSnapDone so that only the snapped position's
    /// image is active.
    /// </summary>
    public List<Image> scrollingImages = new List<Image>();

    #endregion
}
