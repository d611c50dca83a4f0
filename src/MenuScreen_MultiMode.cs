/*
 * Drives the multiplayer tournament hub. On Start it shows the tournament details (delayed until
 * the server clock syncs), the player's name, the global rank badge and progress toward the next
 * rank. Showing the screen requests the player's own score for the top bar. Update keeps the time
 * left ticking and opens the first-time screen when a new tournament is flagged. PlayButtonClicked
 * spends energy, records the tournament being played, raises participation when needed and opens
 * opponent selection. isOpeningOpponentSelection then blocks the back button.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Belvinia.Entities;

public class MenuScreen_MultiMode : MenuScreen
{
    public TournamentTopBar TournamentTopBar;
    public ImageDownloadable TournamentImageDownloadable;
    public Text TournamentDescription;
    public Text PlayerNameText;
    public Text GlobalRankText;
    public Text GlobalRankExperienceText;
    public Sprite[] BadgesSprite;
    public Image ExperienceFillBar;
    public Image BadgeImage;


    private TournamentStaticData currentTournament;
    private bool isOpeningOpponentSelection;
    private void Start()
    {
        // Cleared on entry. PlayButtonClicked sets it again before a match.
        Singleton<GameDataManager>.Instance.TournamentPlayed = null;

        if (ServerTime.IsUpdated)
            InitTournament();
        else
        {
            // Without a synced clock, tournament setup waits for GetTime to succeed.
            Singleton<BelviniaManager>.Instance.GetTime(() =>
            {
                InitTournament();
            });
        }

        PlayerNameText.text = Singleton<GameDataManager>.Instance.PlayerData.playerName;

        Singleton<AudioManager>.Instance.PlayMusic(AudioManager.MusicKey.Menu_Default);
        
        // HonorPointsPerLvl is indexed by rank and read as the honor points at which each rank
        // starts. The bar shows progress from the current rank's value toward the next.
        int playerRank = Singleton<GameDataManager>.Instance.PlayerData.GetTotalHonorPointsRank();

        GlobalRankText.text = Localization.Get(string.Format("GLOBAL_RANK_{0}", Singleton<GameDataManager>.Instance.PlayerData.GetTotalHonorPointsRank()));

        // Neighbouring indexes are clamped into the list so the first and last ranks never read
        // past either end.
        int nextRankIndex = Mathf.Clamp(playerRank + 1, 0, Singleton<GameDataManager>.Instance.EconomyData.HonorPointsPerLvl.Count - 1);
        int previousRankIndex = Mathf.Clamp(playerRank - 1, 0, Singleton<GameDataManager>.Instance.EconomyData.HonorPointsPerLvl.Count - 1);

        // For example, with values 0, 100, 250 and 180 total points at rank 1, current is 80 and
        // next is 150. The text reads 80/150 and the bar fills to about 0.53.
        int currentHPValue = Singleton<GameDataManager>.Instance.PlayerData.TotalHonorPoints - Singleton<GameDataManager>.Instance.EconomyData.HonorPointsPerLvl[playerRank];
        int nextRankHPValue = Singleton<GameDataManager>.Instance.EconomyData.HonorPointsPerLvl[nextRankIndex] - Singleton<GameDataManager>.Instance.EconomyData.HonorPointsPerLvl[playerRank];

        // At the last rank there is no next value, so both numbers become the span of the last
        // step. The bar is full and the text is hidden.
        if (playerRank == Singleton<GameDataManager>.Instance.EconomyData.HonorPointsPerLvl.Count - 1)
        {
            currentHPValue = Singleton<GameDataManager>.Instance.EconomyData.HonorPointsPerLvl[playerRank] - Singleton<GameDataManager>.Instance.EconomyData.HonorPointsPerLvl[previousRankIndex];
            nextRankHPValue = Singleton<GameDataManager>.Instance.EconomyData.HonorPointsPerLvl[playerRank] - Singleton<GameDataManager>.Instance.EconomyData.HonorPointsPerLvl[previousRankIndex];

            GlobalRankExperienceText.gameObject.SetActive(false);
        }

        GlobalRankExperienceText.text = string.Format("{0}/{1}", currentHPValue, nextRankHPValue);

        // InverseLerp clamps to 0–1, so points outside the step still give a valid fill amount.
        float fill = Mathf.InverseLerp(0, nextRankHPValue, currentHPValue);

        ExperienceFillBar.fillAmount = fill;

        // A rank without a matching badge keeps the image's current sprite.
        if (playerRank < BadgesSprite.Length)
        {
            BadgeImage.sprite = BadgesSprite[playerRank];
        }
    }

    private void InitTournament()
    {
        currentTournament = Singleton<GameDataManager>.Instance.CurrentTournament;

        TournamentTopBar.SetTournamentName(Singleton<GameDataManager>.Instance.CurrentTournament.Name);
        TournamentTopBar.SetTournamentTimesLeft(Singleton<GameDataManager>.Instance.TournamentTimeLeftasTimeSpan());

        Singleton<GameDataManager>.Instance.CheckOldTournament();

        // The intro names the card of the first prize, so Prizes needs at least one entry.
        TournamentDescription.text = string.Format(Localization.Get("MULTI_INTRO"), Singleton<GameDataManager>.Instance.GetCardStaticDataFromSerialNumber(currentTournament.Prizes[0].CardId).CardName);

        //Get tournament image
        if (TournamentImageDownloadable != null)
        {
            // ImageId supplies both the download address and the download key.
            string imageUrl = "http://static.tournaments.example/images/tournaments/" + currentTournament.ImageId + ".png";

            TournamentImageDownloadable.SetDownload(imageUrl, currentTournament.ImageId);
        }
    }

    /// <summary>
    /// Starts the own-score request and returns after one frame. SetRank runs only when the request
    /// succeeds, and no failure callback is given.
    /// </summary>
    protected override IEnumerator InternalAnimationToDisplay()
    {

        Singleton<BelviniaManager>.Instance.GetMyScore(Singleton<GameDataManager>.Instance.CurrentTournament.LeaderboardTag, () =>
        {

            SetRank();
        }, null, BelviniaManager.BelviniaErrorLevel.BlockingError);

        yield return null;
    }

    /// <summary>
    /// Ignored once opponent selection is opening, so a back press cannot compete with that screen
    /// change.
    /// </summary>
    public override void BackButtonClicked()
    {
        if (!isOpeningOpponentSelection)
        {
            Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default);
            MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.HubMain);
        }
    }

    protected override void Update()
    {
        base.Update();
        // The flag is cleared before the screen opens, so each new-tournament flag opens the
        // first-time screen only once.
        if (Singleton<GameDataManager>.Instance.IsNewTournament)
        {
            Debug.Log("popup new tournament");
            Singleton<GameDataManager>.Instance.IsNewTournament = false;
            MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.MultiModeFirstTime);
        }
        if (ServerTime.IsUpdated)
        {
            TournamentTopBar.SetTournamentTimesLeft(Singleton<GameDataManager>.Instance.TournamentTimeLeftasTimeSpan());
        }
    }

    /// <summary>
    /// Same rule as the leaderboard screen: -1 marks no score, or a rank that is null or not
    /// positive.
    /// </summary>
    public void SetRank()
    {
        Score score = Singleton<GameDataManager>.Instance.MyScore;
        if (score != null)
        {
            if (score.rank != null && score.rank > 0)
            {
                TournamentTopBar.SetUserRank((int)score.rank);
                TournamentTopBar.SetUserPoints((int)score.value);
            }
            else
            {
                TournamentTopBar.SetUserRank(-1);
                TournamentTopBar.SetUserPoints(-1);
            }

        }
        else
        {
            TournamentTopBar.SetUserRank(-1);
            TournamentTopBar.SetUserPoints(-1);
        }
    }


    public void PlayButtonClicked()
    {
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default);

        // Everything below runs only in SpendEnergy's success callback. The failure callback does
        // nothing.
        Singleton<GameDataManager>.Instance.PlayerData.SpendEnergy(Singleton<GameDataManager>.Instance.EconomyData.MultiPlayEnergyCost, () =>
        {
            //Check + Logic of Tournament
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
            Singleton<GameDataManager>.Instance.TournamentPlayed = currentTournament;
            Singleton<BelviniaManager>.Instance.InvalidateCachedScore(Singleton<GameDataManager>.Instance.TournamentPlayed.LeaderboardTag);


            // Participation is raised only when the inventory lacks C_PARTICIPATION, or holds less
            // than Participations[2].ParticipationNumber. The stored value is cast to ulong and
            // then long before comparing.
            if (!Singleton<BelviniaManager>.Instance.CurrentInventory.ContainsKey("C_PARTICIPATION") || (long)(ulong)Singleton<BelviniaManager>.Instance.CurrentInventory["C_PARTICIPATION"] < Singleton<GameDataManager>.Instance.CurrentTournament.Participations[2].ParticipationNumber)
            {
                //Increase Participation
                Singleton<BelviniaManager>.Instance.IncreaseParticipation(() =>
                {
                    // The success and failure callbacks lead to the same screen change, so a
                    // failed increase still opens opponent selection.
                    isOpeningOpponentSelection = true;
                    MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                    MenuScreen_MultiplayerOpponentSelection.NeedRefreshOpponent = true;
                    MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.MultiplayerOpponentSelection);

                }, () =>
                {
                    isOpeningOpponentSelection = true;
                    MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                    MenuScreen_MultiplayerOpponentSelection.NeedRefreshOpponent = true;
                    MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.MultiplayerOpponentSelection);
                });
            }
            else
            {
                isOpeningOpponentSelection = true;
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                MenuScreen_MultiplayerOpponentSelection.NeedRefreshOpponent = true;
                MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.MultiplayerOpponentSelection);
            }
        }, () =>
        {
            
        });



        
    }

    /// <summary>
    /// Without a synced clock, it fetches the time behind a loading popup and retries itself on
    /// success.
    /// </summary>
    public void LeaderboardButtonClicked()
    {
        if (ServerTime.IsUpdated)
        {
            MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.MultiLeaderboard);
        }
        else
        {
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
            Singleton<BelviniaManager>.Instance.GetTime(() =>
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                LeaderboardButtonClicked();

            }, () =>
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
            });
        }
    }
}
