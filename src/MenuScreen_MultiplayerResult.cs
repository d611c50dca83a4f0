/*
 * Builds the result screen after a multiplayer match and sends its rewards to the backend. Start
 * fills in names and pictures and places one card per deck slot for each side. It counts the cards
 * won on each side, picks victory, draw or defeat, and computes the gacha reward. It then starts a
 * chain of calls: SyncReward adds the gacha items to the inventory, then SyncScore submits the
 * leaderboard score. synchronizingReward stays true until a final success or error callback. If
 * the player tries to leave before then, LeaveScreen shows a loading popup, and the callback calls
 * LeaveScreen again to move on to the Gacha screen. The back button follows the same path as the
 * ignore button.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Result screen for a multi-player game
/// </summary>
public class MenuScreen_MultiplayerResult : MenuScreen 
{
    public Image TopImage;                   ///< Gradient image
    public GameObject CardPrefab;            ///< Prefab to create card GO
    public Text StageNameText;               ///< Stage name
    public Text ResultText;                  ///< Text indicating the result (win, loose)
    public Text PlayerName;                  ///< Player name (=Team name)
    public Text PlayerScore;                 ///< Player score (number of wins)
    public Text OpponentName;                ///< Opponent name
    public Text OpponentScore;               ///< Opponent score
    public Text gachaReward;                 ///< Gacha reward text
    public Text pointReward;                 ///< Point reward text
    public Image opponentProfilePicture;     ///< Opponent profile picture
    public Image winImage;                   ///< Win image
    public Image lossImage;                  ///< Loose image
    public ImageDownloadable UserDownloadableImage;          ///< User downloadable image
    public ImageDownloadable OpponentDownloadableImage;      ///< Opponent downloadable image

    public RectTransform[] PlayerCardPlaceholders;   ///< Children GameObject for player card placeholders
    public RectTransform[] OpponentCardPlaceholders; ///< Children GameObject for opponent card placeholders
    /// <summary>
    /// Both win counts are built up in Start and read again in SyncScore to work out the same
    /// outcome.
    /// </summary>
    private int numberOfWin = 0;                     ///< Number of won match
    private int numberOfOpponentWin = 0;             ///< Number of won match for opponent
    /// <summary>
    /// Set to true as soon as SyncReward runs and cleared only by the last callback of the chain,
    /// success or error.
    /// </summary>
    private bool synchronizingReward = false;        ///< Synchronization flag
    /// <summary>
    /// Set only when LeaveScreen had to wait for syncing, so the callbacks know they must close the
    /// popup and leave.
    /// </summary>
    private bool loadingDisplayed = false;           ///< Loading displayed flag
    /// <summary>
    /// Base reward for the outcome plus the extra gain; zero means no inventory call is made.
    /// </summary>
    private int gachaWin = 0;                        ///< Gacha win number

    /// <summary>
    /// Start the menu won screen animation
    /// </summary>
    private void Start() 
    {
        if (GameDataManager.Instance.GetCurrentMultiplayerStage() != null)
        {
            StageNameText.text = Localization.Get(GameDataManager.Instance.GetCurrentMultiplayerStage().StageStaticData.StageName);
        }
        else
        {
            StageNameText.text = string.Empty;
        }
        PlayerName.text = string.Format(Localization.Get("PLAYER_TEAM_NAME"), GameDataManager.Instance.PlayerData.playerName);
        OpponentName.text = string.Format(Localization.Get("PLAYER_TEAM_NAME"), GameDataManager.Instance.OpponentData.playerName);
                
        // The player's picture is requested only when a URL is available; otherwise the image is
        // left as it is.
        if (!string.IsNullOrEmpty(FacebookManager.Instance.GetUserPictureURL()))
        {
            UserDownloadableImage.SetDownload(FacebookManager.Instance.GetUserPictureURL(), FacebookManager.Instance.GetUserId());
        }

        if (!string.IsNullOrEmpty(GameDataManager.Instance.OpponentData.FacebookId))
        {
            // Requests a 64 by 64 picture URL for the opponent; the download starts only when the
            // callback delivers the URL.
            FacebookManager.Instance.GetPictureURL(
                GameDataManager.Instance.OpponentData.FacebookId,
                64, 
                64, null, 
                (string url) => 
            {
                OpponentDownloadableImage.SetDownload(url, GameDataManager.Instance.OpponentData.FacebookId);
            });
        }
        
        // The loop runs over the player's deck count, so the opponent's deck and both placeholder
        // arrays need at least that many entries, or indexing throws.
        for (int iIter = 0; iIter < GameDataManager.Instance.PlayerData.Deck.Cards.Count; iIter++)
        {
            GameObject goNewCard = GameObject.Instantiate(CardPrefab);
            RectTransform rfNewCardTransform = goNewCard.GetComponent<RectTransform>();
            if (rfNewCardTransform != null)
            {
                // The card is parented without keeping its world position, then its position and
                // rotation are zeroed so it sits at the placeholder's origin.
                rfNewCardTransform.SetParent(PlayerCardPlaceholders[iIter], false);
                rfNewCardTransform.anchoredPosition3D = Vector3.zero;
                rfNewCardTransform.localEulerAngles = Vector3.zero;
                
				// The scale goes on the placeholder, not the card: 0.9 on 3:4 screens and 1.1 on
				// all others.
				if (UIUtil.IsScreenRatio_3_4())
				{
					PlayerCardPlaceholders[iIter].localScale = new Vector3(.9f, .9f, 1);
				}
				else
				{
					PlayerCardPlaceholders[iIter].localScale = new Vector3(1.1f, 1.1f, 1);
				}

                // As first sibling, the card draws behind the placeholder's other children, such
                // as the BrokenCard and Plus1Icon markers found below.
                rfNewCardTransform.SetAsFirstSibling();
            }
            else
            {
                Debug.LogError("No rect transform for card prefabs in result screen");
            }

            CollectionDeckCard tmpDeckCard = goNewCard.GetComponent<CollectionDeckCard>();
            tmpDeckCard.CardData = GameDataManager.Instance.PlayerData.Deck.Cards[iIter];
            tmpDeckCard.SetCardTeamColor(false);
            // A won card hides its broken marker and a lost card gets the dark overlay and hides
            // its +1 icon, so each slot ends up showing exactly one of the two markers.
            if (tmpDeckCard.CardData.CardBattleResult == CardBattleController.CardBattleResultType.WIN) // Player has win this card
            {
                ++numberOfWin;

                Transform tfBrokenImage = PlayerCardPlaceholders[iIter].transform.FindChild("BrokenCard");
                if (tfBrokenImage != null)
                {
                    tfBrokenImage.gameObject.SetActive(false);
                }
            }
            else // Player has loose this card
            {
				tmpDeckCard.DarkOverlay.SetActive(true);

                Transform tfPlus1 = PlayerCardPlaceholders[iIter].transform.FindChild("Plus1Icon");
                if (tfPlus1 != null)
                {
                    tfPlus1.gameObject.SetActive(false);
                }
            }

            goNewCard = GameObject.Instantiate(CardPrefab);
            rfNewCardTransform = goNewCard.GetComponent<RectTransform>();
            if (rfNewCardTransform != null)
            {
                rfNewCardTransform.SetParent(OpponentCardPlaceholders[iIter], false);
                rfNewCardTransform.anchoredPosition3D = Vector3.zero;
                rfNewCardTransform.localEulerAngles = Vector3.zero;
                
                Debug.Log(UIUtil.GetScreenRatio());
                if (UIUtil.IsScreenRatio_3_4())
                {
                    OpponentCardPlaceholders[iIter].localScale = new Vector3(.9f, .9f, 1);
                }
                else
                {
                    OpponentCardPlaceholders[iIter].localScale = new Vector3(1.1f, 1.1f, 1);
                }
                
                rfNewCardTransform.SetAsFirstSibling();
            }
            else
            {
                Debug.LogError("No rect transform for card prefabs in result screen");
            }

            tmpDeckCard = goNewCard.GetComponent<CollectionDeckCard>();
            tmpDeckCard.CardData = GameDataManager.Instance.OpponentData.Deck.Cards[iIter];  
            // The team colour flag is true for the opponent's cards and false for the player's.
            tmpDeckCard.SetCardTeamColor(true);
            if (tmpDeckCard.CardData.CardBattleResult == CardBattleController.CardBattleResultType.WIN) // Opponent has win this card
            {
                ++numberOfOpponentWin;

                Transform tfBrokenImage = OpponentCardPlaceholders[iIter].transform.FindChild("BrokenCard");
                if (tfBrokenImage != null)
                {
                    tfBrokenImage.gameObject.SetActive(false);
                }
            }
            else // Opponent has loose this card
            {
                tmpDeckCard.DarkOverlay.SetActive(true);
                Transform tfPlus1 = OpponentCardPlaceholders[iIter].transform.FindChild("Plus1Icon");
                if (tfPlus1 != null)
                {
                    tfPlus1.gameObject.SetActive(false);
                }
            }
        }
        // Victory is three or more won cards, or more wins than the opponent, checked before the
        // draw test, so three wins each counts as a victory, not a draw.
        if (numberOfWin >= 3 || numberOfWin > numberOfOpponentWin) // player has won
        {
            // For example, 2 wins against 1 is a victory, 2 against 2 is a draw, and 1 against 2
            // is a defeat.
            AudioManager.Instance.PlaySound(AudioManager.SoundKey.Applause);
            ResultText.text = Localization.Get("VICTORY!");
            lossImage.enabled = false;
            winImage.enabled = true;
            gachaWin = GameDataManager.Instance.EconomyData.RewardNormalGachaMultiWin;
            // Honour points are shown only for a victory; a draw and a defeat both show "0 x".
            pointReward.text = GameDataManager.Instance.OpponentData.HonorPointsWorth.ToString() + " x";
        }
        
        else if(numberOfWin == numberOfOpponentWin)
        {
            ResultText.text = Localization.Get("DRAW!");
            lossImage.enabled = false;
            // A draw shows the win image, not the loss image.
            winImage.enabled = true;
            gachaWin = GameDataManager.Instance.EconomyData.RewardNormalGachaMultiDraw;
            pointReward.text = "0 x";
        }
        else // player has lost
        {
            AudioManager.Instance.PlaySound(AudioManager.SoundKey.LoseStage);
            ResultText.text = Localization.Get("DEFEAT!");
            lossImage.enabled = true;
            winImage.enabled = false;
            gachaWin = GameDataManager.Instance.EconomyData.RewardNormalGachaMultiLoose;
            pointReward.text = "0 x";
        }

        // The extra gain is added for every outcome; for example, a draw reward of 1 plus an extra
        // gain of 2 shows "3 x".
        gachaWin += GameDataManager.Instance.PlayerData.ComputeExtraGachaGain();
        gachaReward.text = gachaWin.ToString() + " x";

        PlayerScore.text = numberOfWin.ToString();
        OpponentScore.text = numberOfOpponentWin.ToString();

        BelviniaManager.Instance.UpdatePlayerCardCollection();

        this.SetTopImageFromGameData();

        AudioManager.Instance.PlayMusic(AudioManager.MusicKey.Menu_Results, true);

        // Called last, because it reads the win counts and gachaWin set above.
        SyncReward();
    }
    
    /// <summary>
    /// Set the Top image from the game data
    /// </summary>
    public void SetTopImageFromGameData()
    {
        // The image is loaded from Resources under "RaceImages/" plus the race's image name;
        // Resources.Load returns null if nothing is found there.
        this.TopImage.sprite = Resources.Load<Sprite>("RaceImages/" + GameDataManager.Instance.SelectedRace.RaceStaticData.RaceImage);
    }
    
    /// <summary>
    /// Animation when the screen is displayed
    /// </summary>
    /// <returns>Coroutine handling</returns>
    protected override IEnumerator InternalAnimationFromDisplay()
    {
      yield return null;
      // The top bar is hidden one frame after the display animation starts.
      MenuTopBar.ShowTopBar(false);
      yield return null;
    }
    
    /// <summary>
    /// Ignore result button pressed
    /// </summary>
    public void IgnoreButtonPressed()
    {
      AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
        LeaveScreen();
    }
    
    /// <summary>
    /// Synchronize the reward
    /// </summary>
    private void SyncReward()
    {
        // With no gacha to give, the inventory call is skipped, but the flag is still set because
        // the score submission below is pending.
        if (gachaWin > 0)
        {
            synchronizingReward = true;
            // Create items collection to add
            Belvinia.Entities.Inventory.ItemsCollection items = new Belvinia.Entities.Inventory.ItemsCollection();
            // The count is cast to uint under the C_GACHA_NORMAL key; this branch runs only when
            // gachaWin is positive.
            items["C_GACHA_NORMAL"] = (uint)gachaWin;

            // On success the chain goes on to the score; on failure it ends there, and no score is
            // submitted.
            BelviniaManager.Instance.AddItemsToMyInventory(items,
            () =>
            {
                // Svc called with success
                this.SyncScore();
            },
            () =>
            {
                // Service call failed
                synchronizingReward = false;

                // If the player already asked to leave, the loading popup is closed and
                // LeaveScreen runs again, and with the flag now false it navigates.
                if (loadingDisplayed)
                {
                    loadingDisplayed = false;
                    MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                    LeaveScreen();
                }

            });
        }
        else
        {
            synchronizingReward = true;
            this.SyncScore();
        }
    }

    /// <summary>
    /// Synchronize the score
    /// </summary>
    private void SyncScore()
    {
        // Both callbacks end the sync in the same way: they clear the flag and finish a pending
        // leave, so a score error never blocks the player.
        System.Action successCallback = () =>
        {
            synchronizingReward = false;

            if (loadingDisplayed)
            {
                loadingDisplayed = false;
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                LeaveScreen();
            }
        };

        System.Action errorCallback = () =>
        {
            // Service call failed
            synchronizingReward = false;

            if (loadingDisplayed)
            {
                loadingDisplayed = false;
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                LeaveScreen();
            }
        };

        // This static field is set before any submission so that the Gacha screen opened later
        // knows to return to MultiMode.
        MenuScreen_Gacha.nextScreen = MenuScreenType.MultiMode;

        // This is the same outcome test as in Start. A victory submits the current score plus the
        // opponent's worth (for example 120 + 15 = 135), then adds 15 to TotalHonorPoints and
        // updates the total.
        if (numberOfWin >= 3 || numberOfWin > numberOfOpponentWin)
        {
            BelviniaManager.Instance.SubmitScore(GameDataManager.Instance.TournamentPlayed.LeaderboardTag, GameDataManager.Instance.MyScore.value.Value + GameDataManager.Instance.OpponentData.HonorPointsWorth, 
                () =>
            {
                GameDataManager.Instance.PlayerData.TotalHonorPoints += GameDataManager.Instance.OpponentData.HonorPointsWorth;
                BelviniaManager.Instance.UpdatePlayerTotalHonorPoints(successCallback, errorCallback);
            },
            errorCallback,
            BelviniaManager.BelviniaErrorLevel.BlockingError);
        }
        else if(numberOfWin == numberOfOpponentWin)
        {
            // A draw submits 0 only when the current score is 0 and the known rank is above
            // ScoreCount; for example, value 0, rank 51 and ScoreCount 50 submits. In every other
            // case it goes straight to success.
            if (GameDataManager.Instance.MyScore.value == 0 &&
                GameDataManager.Instance.MyScore.rank.HasValue &&
                GameDataManager.Instance.MyScore.rank.Value > GameDataManager.Instance.TournamentPlayed.ScoreCount)
            {
                BelviniaManager.Instance.SubmitScore(GameDataManager.Instance.TournamentPlayed.LeaderboardTag, 0, successCallback, errorCallback, BelviniaManager.BelviniaErrorLevel.BlockingError);
            }
            else
            {
                successCallback();
            }
        }
        else
        {
            // A defeat applies the same zero-score rule as a draw.
            if (GameDataManager.Instance.MyScore.value == 0 &&
                GameDataManager.Instance.MyScore.rank.HasValue &&
                GameDataManager.Instance.MyScore.rank.Value > GameDataManager.Instance.TournamentPlayed.ScoreCount)
            {
                BelviniaManager.Instance.SubmitScore(GameDataManager.Instance.TournamentPlayed.LeaderboardTag, 0, successCallback, errorCallback, BelviniaManager.BelviniaErrorLevel.BlockingError);
            }
            else
            {
                successCallback();
            }
        }
    }

    /// <summary>
    /// Leave the screen
    /// </summary>
    private void LeaveScreen()
    {
        // If reward sync in progress, display popup
        if (synchronizingReward)
        {
            // Leaving is deferred here; the sync callbacks close this popup and call LeaveScreen
            // again once the flag is cleared.
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
            this.loadingDisplayed = true;
        }
        else
        {
            // Leave screen to gacha screen
            BelviniaManager.Instance.InvalidateCachedScore(GameDataManager.Instance.TournamentPlayed.LeaderboardTag);
            // Cleared only after the line above has read its LeaderboardTag, so these two steps
            // must keep this order.
            GameDataManager.Instance.TournamentPlayed = null;
            MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.Gacha, false);

            // The interstitial ad is requested after the Gacha screen has been opened.
            Singleton<AdsManager>.Instance.ShowInterstitial(AdsManager.AdPlacements.EndOfGame);
        }
        
    }
    
  /// <summary>
  /// Back button pressed: same behavior as the ignore button
  /// </summary>
  public override void BackButtonClicked()
  {
    // The back button acts only when the popup manager allows it, and then it takes the same
    // sound-then-leave path as the ignore button.
    if (MenusPopupsManager.Instance.CanComputeMenuBackButton())
    {
      this.IgnoreButtonPressed();
    }
  }
}
