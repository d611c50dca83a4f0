/*
 * Runs the results screen shown after a solo stage. Start reads the finished run's scores from
 * GameDataManager, records the new score, and works out coin and gacha rewards from the player's
 * leaderboard position and first-completion state. It also picks which social buttons to show and
 * begins granting the rewards at once through SyncReward. The screen then plays in two steps:
 * InternalAnimationToDisplay shows the score panel and StarsParticleAnimation fills the star gauge
 * and sets firstAnimDone, and only then can StartSecondAnimation run SecondScreenAnimation to
 * reveal the reward panel and push notification, cup and friend-overtaken popups. Every exit goes
 * through CloseTrial, which holds the player behind a loading popup while an online reward sync is
 * still running and then routes to the gacha screen or back to stage or race selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ItemsCollection = Belvinia.Entities.Inventory.ItemsCollection;

/// <summary>
/// The public fields are scene references assigned in the inspector. Many are null-checked, but
/// TopImage, BottomImage, ResultText, FriendUsedName, ScoreContinueButton, ContinueButtonTween,
/// starsImageFiller, the four button objects, their captions and the subscreen 2 labels, icon and
/// tween are used directly and must be assigned.
/// </summary>
public class GameplayTrialEndScreen : MenuScreen
{
    public Image TopImage;
    public Image BottomImage;
    public Text TrialName;
    public Text ResultText;
    public Button ScoreContinueButton;

    /// <summary>
    /// Gacha count granted for this run: set in Start from the rank table, then replaced by a
    /// first-completion amount or increased by ComputeExtraGachaGain, and granted by SyncReward as
    /// hyper, super or normal gacha.
    /// </summary>
    private int gachaReward = 0;
    /// <summary>
    /// Coins granted for this run, zero on defeat. The same amount is offered to the selected
    /// friend when sharing, and a positive value is required before the share buttons appear.
    /// </summary>
    private int coinsReward = 0;

    // use to know what gacha we should distribute
    private bool firstTimeFinish = false;
    /// <summary>
    /// True only when this run is a first completion and the whole race is then five-starred;
    /// wherever both flags are checked, this one wins over firstTimeFinish.
    /// </summary>
    private bool raceFinished = false;

    /// <summary>
    /// The player's own entry for this trial. On a victory its playerScore is overwritten with the
    /// new total so it can be ranked, and SecondScreenAnimation compares friends' scores against
    /// it.
    /// </summary>
    private PlayerDataForTrial playerData;
    /// <summary>
    /// Rank and score from before this run, read before the new score is recorded, so
    /// SecondScreenAnimation can tell whether the player climbed and whom they passed.
    /// </summary>
    private int previousScore;
    private int previousRank;

    /// <summary>
    /// Set once the reward panel starts; it blocks a second start and makes the back button act as
    /// Ignore.
    /// </summary>
    private bool secondAnimStarted = false;
    /// <summary>
    /// True while SyncReward's online request chain is in flight; CloseTrial will not navigate
    /// while it is set.
    /// </summary>
    private bool synchronizingReward = false;
    /// <summary>
    /// Set by CloseTrial when it had to show a loading popup during the sync, telling SyncReward's
    /// end callback to remove it and finish the close.
    /// </summary>
    private bool loadingDisplayed = false;

    /// <summary>
    /// True when the tutorial is at the GamePlay_1 step; the star animation then resumes the
    /// HelpManager hints.
    /// </summary>
    private bool isTutorial = false;

    #region Old fields

    [Header("Stars particles animation")]
    public float starsParticle_Delay = 2.25f;

    /// <summary>
    /// Pause after the star gauge finishes before the stars move up and the continue button
    /// animates in.
    /// </summary>
    public float delayBeforeSubScreen2 = 0.5f;
    public RectTransform starsPlaceholder_Out;
    public RectTransform starsPlaceholder_Bottom;
    public RectTransform starsPlaceholder_Top;

    public TweenForUi starsTween;

    public RectTransform starsParticles_UiStart;
    public RectTransform starsParticles_UiEnd;
    public Transform starsParticles_3dStart;
    public Transform starsParticles_3dEnd;

    /// <summary>
    /// Set at the end of StarsParticleAnimation; StartSecondAnimation does nothing until it is
    /// true.
    /// </summary>
    private bool firstAnimDone = false;
    private bool secondAnimationStarted = false;

    public MultipleImageFiller starsImageFiller;
    public Text trialNameLabel;

    [Header("Subscreen 1")]
    public Text subScreen1_scoreBattleLabel;
    public Text subScreen1_scoreActionsLabel;
    public Text subScreen1_scoreRankLabel;
    public Text subScreen1_scoreTotalLabel;

    public ParticleSystem subScreen1_StarsParticleSystem;
    public TweenParallel subScreen1_TweenAnimation;

    [Header("Post Trial - Screen change")]
    public MenuScreenType RaceSelectionScreenName = MenuScreenType.SoloMode;

    public MenuScreenType StageSelectionScreenName = MenuScreenType.SoloModeStageSelection;
    public MenuScreenType GachaScreenName = MenuScreenType.Gacha;

    /// <summary>
    /// The inspector values are overwritten in Start with the stage's star count before and after
    /// this score is added, and the gauge animates between the two, e.g. from 3.4 to 5.0.
    /// </summary>
    public float starsStartAmount = 0.25f;
    public float starsEndAmount = 3.2f;
    public TweenForUi ContinueButtonTween;

    public Image FiveStarRewardImage;
    public Sprite SuperGacha;
    public Sprite HyperGacha;

    [Header("Subscreen 2")]
    public Text subScreen2_scoreAtTopLabel;

    // number of coins and gacha win by playing the stage
    public Text subScreen2_coinsRewardLabel;
    public Text subScreen2_gatchaRewardLabel;

    // the coins the player sends as a reward if he shares now
    public Text subScreen2_shareRewardLabel;

    // Gacha icon on the subscreen 2 - if the user SGachas or HGachas
    public Image subScreen2_gachaIcon;

    public Sprite SuperGachaIcon;
    public Sprite HyperGachaIcon;

    public RectTransform FriendUsedCardPlaceHolder;
    public Image FriendUsedProfilPicture;
    public Text FriendUsedName;

    public TweenParallel subScreen2_TweenAnimation;
    public RectTransform subScreen2_BottomShareBar;

    public GameObject IgnoreButton;
    public GameObject ConnectButton;
    public GameObject ShareButton;
    public Text ShareButtonText;
    public Text AddAsFavoriteButtonText;

    public GameObject ShareCoinsIcon;

    public GameObject ContinueButton;

    public RectTransform[] friendLeaderboardContentList;

    public GameObject leaderboardEntryPrefab;
    public GameObject inviteFriendEntryPrefab;

    public ImageDownloadable FriendImageDonwloadable;

    #endregion Old fields

    /// <summary>
    /// True when gachaReward is positive; CloseTrial then sends the player through the gacha screen
    /// before returning to selection.
    /// </summary>
    protected bool gachaIsInRewards = false;

    /// <summary>
    /// Does all the result bookkeeping in one pass. The star count has to be read, the score added
    /// and the stars read again in that order, and the rank-based reward must be fixed before the
    /// first-completion override. It ends by calling SyncReward, so rewards are being granted while
    /// the animations play.
    /// </summary>
    public void Start()
    {
        secondAnimStarted = false;
        // Only the exact GamePlay_1 tutorial step counts; any other progression value leaves the
        // tutorial hints off.
        this.isTutorial = Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.GamePlay_1;

        if (TrialName != null)
            TrialName.text = Localization.Get(Singleton<GameDataManager>.Instance.SelectedStage.StageStaticData.StageName);
        else
            Debug.LogWarning("LevelName == null");

        int scoreBattle, scoreActions, scoreRank, totalScore;
        float rank, initialRank;

        scoreBattle = Singleton<GameDataManager>.Instance.ScoreBattle;
        scoreActions = Singleton<GameDataManager>.Instance.ScoreActions;
        scoreRank = Singleton<GameDataManager>.Instance.ScoreRank;
        totalScore = Singleton<GameDataManager>.Instance.ScoreTotal;
        rank = Singleton<GameDataManager>.Instance.TeamRank;
        initialRank = Singleton<GameDataManager>.Instance.InitialTeamRank;

        Singleton<GameDataManager>.Instance.PlayerData.GetLeaderboardDataForTrial(Singleton<GameDataManager>.Instance.SelectedStage.StageStaticData.Id);

        playerData = Singleton<GameDataManager>.Instance.PlayerData.GetDataForTrial(Singleton<GameDataManager>.Instance.SelectedStage.StageStaticData.Id);

        // Read here, before SetScoreForStage/SetScoreForTrial further down record the new total,
        // so these are the pre-run values.
        previousRank = playerData.playerRank;
        previousScore = playerData.playerScore;

        // Reading stars before and after AddScoreForStage gives the gauge's start and end. With
        // the calls in another order both values would match, so neither the star animation nor
        // the first-finish reward would trigger.
        starsStartAmount = Singleton<GameDataManager>.Instance.PlayerData.StarsForStage_Float(Singleton<GameDataManager>.Instance.SelectedStage.StageStaticData.Id);
        Singleton<GameDataManager>.Instance.PlayerData.AddScoreForStage(totalScore, Singleton<GameDataManager>.Instance.SelectedStage.StageStaticData.Id);
        starsEndAmount = Singleton<GameDataManager>.Instance.PlayerData.StarsForStage_Float(Singleton<GameDataManager>.Instance.SelectedStage.StageStaticData.Id);

        // Only the run that crosses to exactly five stars counts: 4.2 then 5.0 is a first finish,
        // while a replay going from 5.0 to 5.0 is not.
        firstTimeFinish = starsStartAmount < 5.0f && starsEndAmount == 5.0f;

        raceFinished = firstTimeFinish && Singleton<GameDataManager>.Instance.Race5Starred(Singleton<GameDataManager>.Instance.SelectedStage.StageStaticData.RaceId);

        if (subScreen1_scoreBattleLabel != null)
        {
            // The trailing 0 placeholder in "### ### ##0" keeps a score of zero visible as a
            // digit.
            subScreen1_scoreBattleLabel.text = scoreBattle.ToString("### ### ##0");
        }
        if (subScreen1_scoreActionsLabel != null)
        {
            subScreen1_scoreActionsLabel.text = scoreActions.ToString("### ### ##0");
        }
        if (subScreen1_scoreRankLabel != null)
        {
            subScreen1_scoreRankLabel.text = scoreRank.ToString("### ### ##0");
        }
        if (subScreen1_scoreTotalLabel != null)
        {
            subScreen1_scoreTotalLabel.text = totalScore.ToString("### ### ##0");
        }
        if (FiveStarRewardImage != null && SuperGacha != null && HyperGacha != null)
        {
            // Previews the five-star prize: the hyper gacha sprite when this is the race's last
            // stage without five stars, otherwise the super gacha sprite.
            if (Singleton<GameDataManager>.Instance.IsLastNon5StarsStageInRace())
            {
                FiveStarRewardImage.sprite = HyperGacha;
            }
            else
            {
                FiveStarRewardImage.sprite = SuperGacha;
            }
        }
        // Saves the best and trial score, then builds the leaderboard rows from the trial data
        // read after saving.
        int stageId = Singleton<GameDataManager>.Instance.SelectedStage.StageStaticData.Id;
        if (Singleton<GameDataManager>.Instance != null && Singleton<GameDataManager>.Instance.PlayerData != null)
        {
            Singleton<GameDataManager>.Instance.PlayerData.SetBestScoreForStage(totalScore, stageId);
            Singleton<GameDataManager>.Instance.PlayerData.SetScoreForTrial(stageId, totalScore);
            CreateFriendLeaderboardContentGameObjects(Singleton<GameDataManager>.Instance.PlayerData.GetLeaderboardDataForTrial(stageId));
        }
        if (subScreen2_scoreAtTopLabel != null)
        {
            subScreen2_scoreAtTopLabel.text = Localization.Get("SCORE") + " : " + totalScore.ToString("### ### ##0");
        }

        // if you dont have a better rank, dont reward the player
        if (rank > initialRank)
        {
            coinsReward = 0;
            gachaReward = 0;

            ResultText.text = Localization.Get("STAGE_DEFEAT");

            Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.LoseStage);
        }
        else
        {
            ResultText.text = Localization.Get("STAGE_VICTORY");

            Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Applause);

            // GET RANK
            int rankTrial = Singleton<GameDataManager>.Instance.PlayerData.GetDataForTrial(Singleton<GameDataManager>.Instance.SelectedStage.StageStaticData.Id).playerRank;
            // The player's entry gets the new total before sorting, so its position reflects this
            // run rather than the stored best.
            List<PlayerDataForTrial> leaderboardData = Singleton<GameDataManager>.Instance.PlayerData.GetLeaderboardDataForTrial(stageId);

            PlayerDataForTrial data = leaderboardData.Find(x => x == playerData);
            Debug.Log(data.playerScore);
            playerData.playerScore = totalScore;
            Debug.Log(data.playerScore);
            Debug.Log(leaderboardData.Find(x => x == playerData).playerScore);
            // Sorting by score descending puts the top score at index 0, and IndexOf then gives
            // the zero-based position.
            leaderboardData.Sort((x, y) => y.playerScore.CompareTo(x.playerScore));
            rankTrial = leaderboardData.IndexOf(playerData);
            Debug.Log(rankTrial + 1);

            // Positions 1 to 3 take StageRewards[0] to [2]. Any other position takes
            // StageRewards[3], including 0 when the entry is not in the list and IndexOf gives -1,
            // so the table needs at least four entries.
            switch ((rankTrial + 1))
            {
                case 1:
                    coinsReward = Singleton<GameDataManager>.Instance.EconomyData.StageRewards[0].Coins;
                    gachaReward = Singleton<GameDataManager>.Instance.EconomyData.StageRewards[0].Gacha;
                    break;

                case 2:
                    coinsReward = Singleton<GameDataManager>.Instance.EconomyData.StageRewards[1].Coins;
                    gachaReward = Singleton<GameDataManager>.Instance.EconomyData.StageRewards[1].Gacha;
                    break;

                case 3:
                    coinsReward = Singleton<GameDataManager>.Instance.EconomyData.StageRewards[2].Coins;
                    gachaReward = Singleton<GameDataManager>.Instance.EconomyData.StageRewards[2].Gacha;
                    break;

                default:
                    coinsReward = Singleton<GameDataManager>.Instance.EconomyData.StageRewards[3].Coins;
                    gachaReward = Singleton<GameDataManager>.Instance.EconomyData.StageRewards[3].Gacha;
                    break;
            }
        }
        // Runs on both victory and defeat. A first completion replaces the gacha count from the
        // rank table; otherwise ComputeExtraGachaGain is added on top, so even a defeat can end
        // with gacha.
        if (raceFinished)
        {
            gachaReward = Singleton<GameDataManager>.Instance.EconomyData.RewardSuperGachaSoloRaceFirstComplete;
        }
        else if (firstTimeFinish)
        {
            gachaReward = Singleton<GameDataManager>.Instance.EconomyData.RewardSuperGachaSoloMissionFirstComplete;
        }
        else
        {
            gachaReward += Singleton<GameDataManager>.Instance.PlayerData.ComputeExtraGachaGain();
        }

        if (subScreen2_coinsRewardLabel != null)
        {
            subScreen2_coinsRewardLabel.text = coinsReward.ToString("### ### ##0") + " x";
        }
        if (gachaReward > 0)
        {
            gachaIsInRewards = true;
        }
        else
        {
            gachaIsInRewards = false;
        }
        if (subScreen2_gatchaRewardLabel != null)
        {
            subScreen2_gatchaRewardLabel.text = gachaReward.ToString("### ### ##0") + " x";
        }
        // Without a first completion the gacha icon keeps the sprite it had in the scene.
        if (raceFinished)
        {
            // HyperGacha
            subScreen2_gachaIcon.sprite = HyperGachaIcon;
        }
        else if (firstTimeFinish)
        {
            // superGacha
            subScreen2_gachaIcon.sprite = SuperGachaIcon;
        }
        // Picks the reward-panel buttons from the friend used in the run. A Facebook friend (needs
        // login and a Facebook id) or a favorite gets Share/Ignore when there are coins to send.
        // An anonymous player gets Add-as-favorite/Ignore. The later branches read SelectedFriend
        // directly, so one is expected to be set.
        if (Singleton<FacebookManager>.Instance.IsLoggedIn)
        {
            if (Singleton<GameDataManager>.Instance.PlayerData.SelectedFriend != null
                && !string.IsNullOrEmpty(Singleton<GameDataManager>.Instance.PlayerData.SelectedFriend.FacebookId)
                &&
                coinsReward > 0
                &&
                Singleton<GameDataManager>.Instance.PlayerData.SelectedFriend.FriendStatus == PlayerData.FriendRelation.Facebook)
            {
                // The friend's picture is downloaded from Facebook and keyed by the same Facebook
                // id.
                FriendImageDonwloadable.SetDownload(Singleton<FacebookManager>.Instance.GetFriendPictureURL(Singleton<GameDataManager>.Instance.PlayerData.SelectedFriend.FacebookId), Singleton<GameDataManager>.Instance.PlayerData.SelectedFriend.FacebookId);
                FriendUsedName.text = Singleton<GameDataManager>.Instance.PlayerData.SelectedFriend.playerName;
                ShowShareButtons();
            }
            else if (Singleton<GameDataManager>.Instance.PlayerData.SelectedFriend.FriendStatus == PlayerData.FriendRelation.Favorite &&
              coinsReward > 0)
            {
                FriendUsedName.text = Singleton<GameDataManager>.Instance.PlayerData.SelectedFriend.playerName;
                ShowShareButtons();
            }
            else if (Singleton<GameDataManager>.Instance.PlayerData.SelectedFriend.FriendStatus == PlayerData.FriendRelation.Anonymous)
            {
                FriendUsedName.text = Singleton<GameDataManager>.Instance.PlayerData.SelectedFriend.playerName;
                ShowAddFavoriteButtons();
            }
            else
            {
                ShowContinueButton();
            }
        }
        else
        //if player not logged in with fb
        {
            // Without a Facebook login, Facebook friends never get the share buttons; only
            // favorites with coins and anonymous players do.
            if (Singleton<GameDataManager>.Instance.PlayerData.SelectedFriend.FriendStatus == PlayerData.FriendRelation.Favorite &&
              coinsReward > 0)
            {
                FriendUsedName.text = Singleton<GameDataManager>.Instance.PlayerData.SelectedFriend.playerName;
                ShowShareButtons();
            }
            else if (Singleton<GameDataManager>.Instance.PlayerData.SelectedFriend.FriendStatus == PlayerData.FriendRelation.Anonymous)
            {
                FriendUsedName.text = Singleton<GameDataManager>.Instance.PlayerData.SelectedFriend.playerName;
                ShowAddFavoriteButtons();
            }
            else if (Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression >= (int)PlayerData.TutorialState.Done
              && Singleton<GameDataManager>.Instance.PlayerData.MaxRaceId >= 1
              && Singleton<GameDataManager>.Instance.Races[1].TimeLeftToUnlock() == TimeSpan.Zero)
            {
                ShowConnectButtons();
            }
            else
            {
                ShowContinueButton();
            }
        }

        SetBgImagesFromGameData();

        Singleton<AudioManager>.Instance.PlayMusic(AudioManager.MusicKey.Menu_Results);

        // Granting starts now, before any animation, so an online sync can finish while the player
        // is still watching the results.
        this.SyncReward();
    }

    /// <summary>
    /// Loads the selected race's picture from Resources under RaceImages and uses the same sprite
    /// for the top and bottom images; if no such file exists the sprite comes back null.
    /// </summary>
    public void SetBgImagesFromGameData()
    {
        string bgName = Singleton<GameDataManager>.Instance.SelectedRace.RaceStaticData.RaceImage;
        Sprite spr = Resources.Load<Sprite>("RaceImages/" + bgName);
        TopImage.sprite = spr;
        BottomImage.sprite = spr;
    }

    /// <summary>
    /// Runs when the screen is shown and spreads the setup over several frames. It sets the gauge
    /// to the old star count, aims the stars tween from off-screen to the bottom slot, animates the
    /// score panel, then starts StarsParticleAnimation without waiting for it.
    /// </summary>
    protected override IEnumerator InternalAnimationToDisplay()
    {
        Debug.Log("Result animation to display");

        if (starsImageFiller != null)
        {
            // Starting from the pre-run value lets the later tween visibly fill only the stars won
            // in this run.
            starsImageFiller.SetFillAmount(starsStartAmount);
        }

        yield return null;

        if (starsTween != null)
        {
            starsTween.startTransform = starsPlaceholder_Out;
            starsTween.endTransform = starsPlaceholder_Bottom;
        }

        yield return null;

        if (subScreen1_TweenAnimation != null)
        {
            subScreen1_TweenAnimation.Animate();
        }

        yield return null;

        this.gameObject.SetActive(true);

        StartCoroutine(StarsParticleAnimation());

        yield return null;
    }

    protected override IEnumerator InternalAnimationFromDisplay()
    {
        yield return null;

        // On leaving, hides the shared top bar after one frame.
        MenuTopBar.ShowTopBar(false);
    }

    /// <summary>
    /// Plays the star gain and then enables the next step. The particle effect runs only when the
    /// star count changed, a particle system is assigned and a Camera sits on this object or a
    /// parent; in every case it ends by moving the stars to the top slot, setting firstAnimDone and
    /// showing the continue button.
    /// </summary>
    protected IEnumerator StarsParticleAnimation()
    {
        yield return new WaitForSeconds(starsParticle_Delay);

        float starsAnimationDuration = 0.0f;

        // With no star change the duration stays zero and the whole particle block is skipped,
        // going straight to the delay before the continue button.
        if (this.starsStartAmount != this.starsEndAmount)
        {
            starsAnimationDuration = 1.0f;
        }

        // Be sure you can animate and you have a particle
        if (starsAnimationDuration > 0.0f && subScreen1_StarsParticleSystem != null)
        {
            Camera uiCamera = GetComponentInParent<Camera>();

            if (uiCamera != null)
            {
                // Place the particle system in the scene
                Transform particleSystemTransform = subScreen1_StarsParticleSystem.transform;
                // The old parent is kept so the particle system can be put back under it once the
                // effect ends.
                Transform oldParent = particleSystemTransform.parent;
                particleSystemTransform.SetParent(uiCamera.transform);
                particleSystemTransform.localPosition = Vector3.zero;
                particleSystemTransform.localEulerAngles = Vector3.zero;
                particleSystemTransform.localScale = Vector3.one;

                // Set the particle position in the scene
                if (this.starsParticles_UiStart != null && this.starsParticles_3dStart != null)
                {
                    // Each 3D marker is paired with its UI rect through NGUIMath.OverlayPosition,
                    // and only when both members of the pair are assigned.
                    NGUIMath.OverlayPosition(this.starsParticles_3dStart, this.starsParticles_UiStart);
                }
                if (this.starsParticles_UiEnd != null && this.starsParticles_3dEnd != null)
                {
                    NGUIMath.OverlayPosition(this.starsParticles_3dEnd, this.starsParticles_UiEnd);
                }

                // Play the particle system
                subScreen1_StarsParticleSystem.Play();

                if (isTutorial)
                {
                    // display velocity handle
                    HelpManager.Instance.ResumeHelp();
                }

                // Wait for star to travel 3D space
                yield return new WaitForSeconds(subScreen1_StarsParticleSystem.startLifetime);

                // Sound is turned on for the filler just before the fill tween starts.
                this.starsImageFiller.PlaySFX = true;

                // Add merging animation
                LeanTween.value(this.starsImageFiller.gameObject, this.starsImageFiller.SetFillAmount, this.starsStartAmount, this.starsEndAmount, starsAnimationDuration);

                // With a particle lifetime of 0.4 s: particles play for 0.4 s, the 1 s fill tween
                // starts, this waits 0.6 s, Stop is called, and the last 0.4 s wait lets particles
                // still in flight land as the tween ends at 1.4 s.
                yield return new WaitForSeconds(starsAnimationDuration - subScreen1_StarsParticleSystem.startLifetime);

                // wait every particle to reach the star
                subScreen1_StarsParticleSystem.Stop();

                yield return new WaitForSeconds(subScreen1_StarsParticleSystem.startLifetime);

                particleSystemTransform.SetParent(oldParent);
            }
        }

        yield return new WaitForSeconds(this.delayBeforeSubScreen2);

        // Retargets the stars tween from the bottom slot to the top slot for the reward panel.
        if (starsTween != null)
        {
            starsTween.startTransform = starsPlaceholder_Bottom;
            starsTween.endTransform = starsPlaceholder_Top;
        }

        firstAnimDone = true;

        ContinueButtonTween.Animate();
    }

    /// <summary>
    /// During the Gacha and HubMain tutorial steps the reward panel is skipped and the screen
    /// closes at once. Otherwise the second animation is requested, and StartSecondAnimation
    /// ignores the request until the gauge has finished.
    /// </summary>
    public void FirstContinueButtonClicked()
    {
        if (Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.Gacha ||
          Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.HubMain)
        {
            ContinueButtonClicked();
        }
        else
        {
            StartSecondAnimation();
        }
    }

    /// <summary>
    /// Shows the reward panel, waits for its tween, then pushes popups. At most one of
    /// race-finished, stage-finished or rate-us is pushed, followed by an optional cup popup and an
    /// optional friend-overtaken popup.
    /// </summary>
    public IEnumerator SecondScreenAnimation()
    {
        secondAnimStarted = true;

        ResultText.gameObject.SetActive(false);
        // The share label shows the plain coin count, without the score format used elsewhere.
        subScreen2_shareRewardLabel.text = coinsReward.ToString();

        AnimateSubScreen2();

        // The wait uses subScreen2_TweenAnimation's duration directly, so that tween must be
        // assigned even though AnimateSubScreen2 checks it.
        yield return new WaitForSeconds(subScreen2_TweenAnimation.AnimationDuration);

        if (raceFinished)
        {
            Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Reward);
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
            MenuPopup_Notification popup = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
            popup.SetNotificationPopup(MenuPopup_Notification.NotificationType.Information, Localization.Get("RACE_FINISHED"), string.Format(Localization.Get("RACE_FINISHED_MESSAGE"), Singleton<GameDataManager>.Instance.SelectedRace.RaceStaticData.RaceName), null, null, MenuPopup_Notification.ImageToDisplayType.HGacha);
        }
        else if (firstTimeFinish)
        {
            Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Reward);
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
            MenuPopup_Notification popup = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
            popup.SetNotificationPopup(MenuPopup_Notification.NotificationType.Information, Localization.Get("STAGE_FINISHED"), string.Format(Localization.Get("STAGE_FINISHED_MESSAGE"), Singleton<GameDataManager>.Instance.SelectedStage.StageStaticData.StageName), null, null, MenuPopup_Notification.ImageToDisplayType.SGacha);
        }
        else if (Singleton<GameDataManager>.Instance.IsLastStageInRace()
                 && Singleton<GameDataManager>.Instance.PlayerData.StartUnlockDate == DateTime.MinValue
                 && !SaveLoadManager.Instance.GetBool(SaveLoadManager.SaveDataKey.HasRatedUs, false))
        {
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.RateUs);
            MenuPopup_RateUs ratePopup = MenusPopupsManager.Instance.CurrentMenuPopup() as MenuPopup_RateUs;
            ratePopup.SetPopup(false);
        }

        List<PlayerDataForTrial> leaderBoard = Singleton<GameDataManager>.Instance.PlayerData.GetLeaderboardDataForTrial(Singleton<GameDataManager>.Instance.SelectedStage.StageStaticData.Id);
        // Rank is read back from the stored leaderboard by matching the entry whose playerData is
        // the current PlayerData object.
        int rank = leaderBoard.Find(x => x.playerData == Singleton<GameDataManager>.Instance.PlayerData).playerRank;

        // A cup shows only when the player climbed into the top three: a previous rank of 5 and a
        // new rank of 2 gives silver, while staying at rank 1 shows nothing.
        if (rank < previousRank && rank <= 3)
        {
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Cup);
            MenuPopup_CupWon cupPopup = MenusPopupsManager.Instance.CurrentMenuPopup() as MenuPopup_CupWon;
            if (cupPopup != null)
            {
                Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.BigAchievement);
                switch (rank)
                {
                    case 1:
                        cupPopup.SetPopup(MenuPopup_CupWon.CupPopuptype.Gold, Singleton<GameDataManager>.Instance.SelectedStage.StageStaticData.StageName);
                        break;

                    case 2:
                        cupPopup.SetPopup(MenuPopup_CupWon.CupPopuptype.Silver, Singleton<GameDataManager>.Instance.SelectedStage.StageStaticData.StageName);
                        break;

                    case 3:
                        cupPopup.SetPopup(MenuPopup_CupWon.CupPopuptype.Bronze, Singleton<GameDataManager>.Instance.SelectedStage.StageStaticData.StageName);
                        break;

                    default:
                        Debug.LogWarning("rank != 1 | 2 | 3 ? Rank = " + rank + "should not be here");
                        break;
                }
            }
        }
        // Looks for friends whose score lies strictly between the player's old and new score,
        // meaning friends passed in this run, and keeps the highest. With an old score of 1000, a
        // new score of 2000 and friends at 1500, 1800 and 2500, the friend at 1800 is chosen.
        // Friends with a score of 0 never count.
        if (Singleton<GameDataManager>.Instance.PlayerData.friends.Count > 0 && rank != previousRank)
        {
            PlayerData friendOvertaken = null;
            List<PlayerData> friends = Singleton<GameDataManager>.Instance.PlayerData.friends;
            int stageID = Singleton<GameDataManager>.Instance.SelectedStage.StageStaticData.Id;
            for (int i = 0; i < friends.Count; ++i)
            {
                PlayerDataForTrial friendTrialResult = friends[i].GetDataForTrial(stageID);

                if (friendTrialResult.playerScore > 0 && friendTrialResult.playerScore > previousScore
                    && friendTrialResult.playerScore < playerData.playerScore)
                {
                    if (friendOvertaken == null)
                        friendOvertaken = friends[i];
                    else if (friendTrialResult.playerScore > friendOvertaken.GetDataForTrial(stageID).playerScore)
                        friendOvertaken = friends[i];
                }
            }

            if (friendOvertaken != null)
            {
                MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.FriendOvertaken);
                MenuPopup_FriendOvertaken friendpopup = MenusPopupsManager.Instance.CurrentMenuPopup() as MenuPopup_FriendOvertaken;
                friendpopup.InitFriendOvertakenPopup(friendOvertaken);
            }
        }
    }

    /// <summary>
    /// Switches to the reward panel exactly once, and only after the star animation has set
    /// firstAnimDone; earlier calls and repeats return at once.
    /// </summary>
    public void StartSecondAnimation()
    {
        if (!firstAnimDone || secondAnimStarted) return;

        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default);
        if (firstAnimDone && !secondAnimationStarted)
        {
            // The score panel's continue button is hidden so the reward panel cannot be requested
            // again.
            ScoreContinueButton.interactable = false;
            ScoreContinueButton.gameObject.SetActive(false);

            secondAnimStarted = true;

            StartCoroutine(SecondScreenAnimation());
        }
    }

    /// <summary>
    /// Fills each slot of friendLeaderboardContentList in order. While leaderboard entries remain,
    /// a slot gets a row from leaderboardEntryPrefab with a yellow or grey background by even or
    /// odd index; every later slot gets an invite row. Five slots and three entries give yellow,
    /// grey and yellow rows followed by two invites. An empty leaderboard leaves all slots empty,
    /// invites included.
    /// </summary>
    public void CreateFriendLeaderboardContentGameObjects(List<PlayerDataForTrial> leaderboardDataForTrial)
    {
        if (friendLeaderboardContentList != null && friendLeaderboardContentList.Length > 0 && leaderboardDataForTrial.Count > 0)
        {
            for (int i = 0; i < friendLeaderboardContentList.Length; i++)
            {
                if (i < leaderboardDataForTrial.Count)
                {
                    if (leaderboardEntryPrefab != null)
                    {
                        GameObject go = GameObject.Instantiate(leaderboardEntryPrefab) as GameObject;

                        go.transform.SetParent(friendLeaderboardContentList[i], false);

                        GameplayTrialEndLeaderboardLine line = go.GetComponent<GameplayTrialEndLeaderboardLine>();
                        if (line != null)
                        {
                            if (i % 2 == 0)
                            {
                                line.SetBackground(GameplayTrialEndLeaderboardLine.BackgroundType.YELLOW);
                            }
                            else
                            {
                                line.SetBackground(GameplayTrialEndLeaderboardLine.BackgroundType.GREY);
                            }
                            line.SetUpForPlayerDataForTrial(leaderboardDataForTrial[i]);
                        }
                    }
                }
                else if (inviteFriendEntryPrefab != null)
                {
                    GameObject go = GameObject.Instantiate(inviteFriendEntryPrefab) as GameObject;
                    go.transform.SetParent(friendLeaderboardContentList[i], false);
                    // The invite prefab's first child must carry the Button; otherwise the row
                    // appears without a click handler.
                    Button button = go.transform.GetChild(0).GetComponent<Button>();
                    if (button)
                    {
                        Debug.Log("button component there is!");
                        button.onClick.AddListener(InviteFriendClicked);
                    }
                }
            }
        }
    }

    protected void AnimateSubScreen2()
    {
        if (subScreen2_TweenAnimation != null)
        {
            subScreen2_TweenAnimation.Animate();
        }
    }

    /// <summary>
    /// The same Share button acts on the relation that Start used to show it: a post for Facebook
    /// friends, an in-game coin message for favorites, and a friend request for anonymous players.
    /// </summary>
    public void ShareButtonClicked()
    {
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default);
        Debug.Log("ShareButtonClicked");
        if (Singleton<GameDataManager>.Instance.PlayerData.SelectedFriend.FriendStatus == PlayerData.FriendRelation.Facebook)
        {
            CloseTrialWithShare();
        }
        else if (Singleton<GameDataManager>.Instance.PlayerData.SelectedFriend.FriendStatus == PlayerData.FriendRelation.Favorite)
        {
            // The message carries the coin reward as soft currency, with an empty text and the
            // player's name as sender.
            BelviniaMessageData requestData = new BelviniaMessageData();
            requestData.Message = string.Empty;
            requestData.Sender = Singleton<GameDataManager>.Instance.PlayerData.playerName;
            requestData.RewardAmount = coinsReward;
            requestData.RewardType = RewardType.SoftCurrency;
            requestData.BelviniaMessageDataType = BelviniaMessageData.BelviniaMessageType.Reward;

            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);

            // Success closes the screen; failure only removes the loading popup, leaving the
            // buttons available for another try.
            Singleton<BelviniaManager>.Instance.SendBelviniaMessage(requestData, Singleton<GameDataManager>.Instance.PlayerData.SelectedFriend.BelviniaId, delegate
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                CloseTrial();
            }, delegate
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
            });
        }
        else if (Singleton<GameDataManager>.Instance.PlayerData.SelectedFriend.FriendStatus == PlayerData.FriendRelation.Anonymous)
        {
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
            // Adding the anonymous player also closes on success and stays on this screen on
            // failure.
            Singleton<BelviniaManager>.Instance.AddAnonymousAsFriend(Singleton<GameDataManager>.Instance.PlayerData.SelectedFriend, delegate
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                CloseTrial();
            }, delegate
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
            });
        }
    }

    public void IgnoreButtonClicked()
    {
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default);
        Debug.Log("IgnoreButtonClicked");
        CloseTrialWithoutShare();
    }

    /// <summary>
    /// Invites through Facebook when it is enabled and logged in. Otherwise it enables the Facebook
    /// login first and invites only if that succeeds; a failed login just removes the loading
    /// popup.
    /// </summary>
    public void InviteFriendClicked()
    {
        Debug.LogError("InviteFriendClicked");
        if (Singleton<BelviniaManager>.Instance.FacebookEnabled && Singleton<FacebookManager>.Instance.IsLoggedIn)
        {
            Singleton<FacebookManager>.Instance.InviteFriends(null, null, null, "trialEnd");
        }
        else
        {
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
            Singleton<BelviniaManager>.Instance.EnableFacebookLogin(delegate
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                Singleton<FacebookManager>.Instance.InviteFriends(null, null, null, "trialEnd");
            }, delegate
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
            });
        }
        Debug.Log("InviteFriendClicked");
    }

    /// <summary>
    /// Sends the coins as a Facebook reward to the friend used in the run. Both outcomes close the
    /// screen, and only the success callback also counts the share toward the ACHIEV_FB_SHARE
    /// achievement. If a login is needed and fails, the failure callback still runs and closes.
    /// </summary>
    protected void CloseTrialWithShare()
    {
        BelviniaMessageData requestData = new BelviniaMessageData();
        requestData.SenderID = Singleton<GameDataManager>.Instance.UsedFriendFacebookID;
        requestData.Sender = Singleton<BelviniaManager>.Instance.CurrentProfile.name;
        requestData.RewardType = RewardType.SoftCurrency;
        requestData.RewardAmount = coinsReward;

        Debug.Log("CloseTrialWithShare");
        Action onEverythingOk = delegate ()
        {
            Debug.Log("Failed to share");
            CloseTrialWithoutShare();
            Singleton<AchievementsManager>.Instance.AddValue("ShareFb", 1);
            Singleton<AchievementsManager>.Instance.CheckAchievement("ACHIEV_FB_SHARE");
        };
        Action onSomethingWrong = delegate ()
        {
            Debug.Log("Failed to share");
            CloseTrialWithoutShare();
        };
        if (Singleton<BelviniaManager>.Instance.FacebookEnabled && Singleton<FacebookManager>.Instance.IsLoggedIn)
        {
            Singleton<FacebookManager>.Instance.SendReward(requestData, onEverythingOk, onSomethingWrong, false, false);
        }
        else
        {
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
            Singleton<BelviniaManager>.Instance.EnableFacebookLogin(delegate
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                Singleton<FacebookManager>.Instance.SendReward(requestData, onEverythingOk, onSomethingWrong, false, false);
            }, delegate
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                onSomethingWrong();
            });
        }
    }

    protected void CloseTrialWithoutShare()
    {
        Debug.Log("CloseTrialWithoutShare");
        CloseTrial();
    }

    /// <summary>
    /// Grants this run's coins and gacha; Start is its only caller. Offline, they are added
    /// straight to PlayerData and the race unlock check runs with both outcomes calling CloseTrial.
    /// Online, one inventory request carries both, then stage progression is uploaded, trophies
    /// refreshed and the race unlock checked.
    /// </summary>
    private void SyncReward()
    {
        if (Singleton<GameDataManager>.Instance != null && Singleton<GameDataManager>.Instance.PlayerData != null)
        {
            if (Singleton<GameDataManager>.Instance.IsOffline)
            {
                Singleton<GameDataManager>.Instance.PlayerData.AddCoins((uint)coinsReward);
                // Gacha type follows the same priority as the reward icon: hyper for a race
                // finish, super for a stage first finish, normal otherwise.
                if (raceFinished)
                {
                    Singleton<GameDataManager>.Instance.PlayerData.AddGacha(gachaReward, GachaType.HYPER_GACHA);
                }
                else if (firstTimeFinish)
                {
                    Singleton<GameDataManager>.Instance.PlayerData.AddGacha(gachaReward, GachaType.SUPER_GACHA);
                }
                else
                {
                    Singleton<GameDataManager>.Instance.PlayerData.AddGacha(gachaReward, GachaType.NORMAL_GACHA);
                }

                Singleton<GameDataManager>.Instance.StartUnlockingkNewRaceIfNeeded(delegate
                {
                    CloseTrial();
                }, delegate
                {
                    CloseTrial();
                }, false);
            }
            else
            {
                // Shared by every success and failure step of the online chain, so
                // synchronizingReward is cleared whichever request ends it. It also moves the
                // tutorial past GamePlay_1.
                Action endCallback = delegate ()
                {
                    if (Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.GamePlay_1)
                    {
                        ++Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression;
                    }

                    this.synchronizingReward = false;
                    // This branch runs only when the player already tried to leave and CloseTrial
                    // showed a loading popup instead; it completes that exit.
                    if (this.loadingDisplayed)
                    {
                        // player waited for inventory synchronisation
                        loadingDisplayed = false;
                        MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                        CloseTrial();
                    }
                };

                // Set before the request starts so that a close pressed during the request waits
                // for it.
                this.synchronizingReward = true;

                // Coins always go under C_GOLD, and the gacha goes under exactly one gacha key
                // chosen with the same priority as the offline path. Both counts are cast to uint.
                ItemsCollection list = new ItemsCollection();
                list["C_GOLD"] = (uint)coinsReward;
                if (raceFinished)
                {
                    list["C_GACHA_HYPER"] = (uint)gachaReward;
                }
                else if (firstTimeFinish)
                {
                    list["C_GACHA_SUPER"] = (uint)gachaReward;
                }
                else
                {
                    list["C_GACHA_NORMAL"] = (uint)gachaReward;
                }
                Singleton<BelviniaManager>.Instance.AddItemsToMyInventory(
                    list,
                    delegate
                    {
                        // The second request runs only after the inventory request succeeds; a
                        // failure at either step goes straight to endCallback.
                        Singleton<BelviniaManager>.Instance.UpdatePlayerStageProgression(
                            delegate ()
                            {
                                Singleton<GameDataManager>.Instance.Races[Singleton<GameDataManager>.Instance.SelectedStage.StageStaticData.RaceId].UpdateTrophies();
                                Singleton<GameDataManager>.Instance.StartUnlockingkNewRaceIfNeeded(endCallback, endCallback, false);
                            },
                            endCallback);
                    },
                    endCallback);
            }
        }
    }

    /// <summary>
    /// Every button path ends here. While the online grant is still running it shows loading and
    /// leaves the navigation to SyncReward's endCallback; otherwise it navigates now.
    /// </summary>
    protected void CloseTrial()
    {
        if (this.synchronizingReward)
        {
            // player has not received all the rewards
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
            this.loadingDisplayed = true;
        }
        else
        {
            Debug.LogWarning("CloseTrialCloseTrialCloseTrialCloseTrialCloseTrial");
            // During the HubMain tutorial step the screen returns to the hub without an ad or the
            // gacha screen.
            if (Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.HubMain)
            {
                MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.HubMain, false);
            }
            else
            {
                // Interstitial ads are shown only once the tutorial is done.
                if (Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression >= (int)PlayerData.TutorialState.Done)
                {
                    Singleton<AdsManager>.Instance.ShowInterstitial(AdsManager.AdPlacements.EndOfGame);
                }
                Debug.LogWarning("after show ad");
                // When gacha were won, the gacha screen opens first, and the static
                // MenuScreen_Gacha.nextScreen tells it where to go afterwards: race selection
                // after a race finish, otherwise stage selection.
                if (gachaIsInRewards)
                {
                    if (raceFinished)
                    {
                        MenuScreen_Gacha.nextScreen = RaceSelectionScreenName;
                    }
                    else
                    {
                        MenuScreen_Gacha.nextScreen = StageSelectionScreenName;
                    }
                    if (Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.HubMain)
                    {
                        MenuScreen_Gacha.nextScreen = MenuScreenType.HubMain;
                    }

                    MenusScreensManager.Instance.OpenScreenWithName(GachaScreenName, false);
                }
                else
                {
                    if (Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.HubMain)
                    {
                        MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.HubMain, false);
                    }

                    // Without gacha, a race finish goes back to race selection and anything else
                    // to stage selection.
                    if (raceFinished)
                    {
                        MenusScreensManager.Instance.OpenScreenWithName(RaceSelectionScreenName, false);
                    }
                    else
                    {
                        MenusScreensManager.Instance.OpenScreenWithName(StageSelectionScreenName, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Enables the Facebook login and closes on success; on failure the loading popup is removed
    /// and the screen stays open.
    /// </summary>
    public void ConnectButtonClicked()
    {
        MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
        Singleton<BelviniaManager>.Instance.EnableFacebookLogin(delegate
        {
            MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
            CloseTrialWithoutShare();
        }, delegate
        {
            MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
        });
    }

    public void ContinueButtonClicked()
    {
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default);
        CloseTrialWithoutShare();
    }

    /// <summary>
    /// Shows Share and Ignore with the coin icon, amount and share caption, hiding the
    /// add-as-favorite caption.
    /// </summary>
    protected void ShowShareButtons()
    {
        IgnoreButton.SetActive(true);
        ConnectButton.SetActive(false);
        ShareButton.SetActive(true);
        ContinueButton.SetActive(false);

        ShareCoinsIcon.SetActive(true);
        subScreen2_shareRewardLabel.gameObject.SetActive(true);
        ShareButtonText.gameObject.SetActive(true);
        AddAsFavoriteButtonText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Uses the same Share and Ignore buttons as ShowShareButtons, but hides the coin visuals and
    /// shows the add-as-favorite caption.
    /// </summary>
    protected void ShowAddFavoriteButtons()
    {
        IgnoreButton.SetActive(true);
        ConnectButton.SetActive(false);
        ShareButton.SetActive(true);
        ContinueButton.SetActive(false);

        ShareCoinsIcon.SetActive(false);
        subScreen2_shareRewardLabel.gameObject.SetActive(false);
        ShareButtonText.gameObject.SetActive(false);
        AddAsFavoriteButtonText.gameObject.SetActive(true);
    }

    /// <summary>
    /// Only the continue button is shown; the share icon, labels and captions keep whatever state
    /// the scene gave them.
    /// </summary>
    protected void ShowContinueButton()
    {
        IgnoreButton.SetActive(false);
        ConnectButton.SetActive(false);
        ShareButton.SetActive(false);
        ContinueButton.SetActive(true);
    }

    /// <summary>
    /// Shows Connect and Ignore only.
    /// </summary>
    protected void ShowConnectButtons()
    {
        IgnoreButton.SetActive(true);
        ConnectButton.SetActive(true);
        ShareButton.SetActive(false);
        ContinueButton.SetActive(false);
    }

    /// <summary>
    /// Back first switches to the reward panel and, once it has started, acts as Ignore and closes.
    /// Before the star animation ends StartSecondAnimation returns early, so back does nothing
    /// then. Nothing happens while CanComputeMenuBackButton returns false.
    /// </summary>
    public override void BackButtonClicked()
    {
        if (MenusPopupsManager.Instance.CanComputeMenuBackButton())
        {
            if (!this.secondAnimStarted)
            {
                StartSecondAnimation();
            }
            else
            {
                IgnoreButtonClicked();
            }
        }
    }
}
