/*
 * Shows a pageable tournament leaderboard. It fetches a window of numberOfScores scores starting
 * at startingPos, fills the scroll view and recenters it. Scroll events from the populator shift
 * the window by 50 either way, and the two buttons jump to the top or to a window around the
 * player's rank. LoadLeaderboard first requests the player's own score and then the window, and
 * the processing flag blocks new loads until RefreshLeaderboard or a failure callback clears it.
 * While the server clock is not synced, each entry point shows a loading popup, fetches the time
 * and then calls itself again.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Belvinia.Entities;
using System.Collections.Generic;
using System.Collections;
using System.Linq.Expressions;

public class MenuScreen_MultiLeaderboard : MenuScreen {
    
    /// <summary>
    /// Size of every fetched window. Each scroll step moves the window by 50, half of this size, so
    /// consecutive windows overlap.
    /// </summary>
    private const int numberOfScores = 100;
    
    public TournamentTopBar TournamentTopBar;
    public LeaderboardViewPopulator LeaderboardViewPopulator;

    public bool UpdateTournament;
    /// <summary>
    /// Made interactable by LoadLeaderboard only when the player has a positive rank within the
    /// tournament's ScoreCount.
    /// </summary>
    public Button CenterOnPlayerButton;
    
    /// <summary>
    /// True while a load is in flight. LoadLeaderboard, both scroll handlers and the centering in
    /// Update check it.
    /// </summary>
    private bool processing = false;
    private TournamentStaticData currentTournament;
    /// <summary>
    /// startingPos to endingPos is the window being loaded. The previous pair holds the window from
    /// before the last move, so RefreshLeaderboard can find where the old edge row sits in the new
    /// list.
    /// </summary>
    private int startingPos;
    private int endingPos = numberOfScores;
    private int previousStartingPos;
    private int previousEndingPos = numberOfScores;
    /// <summary>
    /// Tells RefreshLeaderboard whether to center on the old first row (true) or the old last row
    /// (false).
    /// </summary>
    private bool scrollingUp = false;
    /// <summary>
    /// Cell index waiting to be centered by Update. A value of -1 means nothing is pending.
    /// </summary>
    private int positionToCenterOn = -1;
    /// <summary>
    /// Set by the center button so that the next refresh centers on the player's own row and not on
    /// an edge.
    /// </summary>
    private bool centerOnPlayer = false;
    /// <summary>
    /// The handlers added here are removed in OnDestroy, so the populator does not keep calling a
    /// destroyed screen.
    /// </summary>
    private void Start()
    {
        this.LeaderboardViewPopulator.RefreshedUp += ScrollUp;
        this.LeaderboardViewPopulator.RefreshedDown += ScrollDown;
        
        currentTournament = Singleton<GameDataManager>.Instance.CurrentTournament;
        // If the clock is not synced yet, Update fills in the name later, once
        // ServerTime.IsUpdated becomes true.
        if (ServerTime.IsUpdated)
        {
            TournamentTopBar.SetTournamentName(Singleton<GameDataManager>.Instance.CurrentTournament.Name);
            TournamentTopBar.SetTournamentTimesLeft(Singleton<GameDataManager>.Instance.TournamentTimeLeftasTimeSpan());
        }
    }

    private void OnDestroy()
    {
        this.LeaderboardViewPopulator.RefreshedUp -= ScrollUp;
        this.LeaderboardViewPopulator.RefreshedDown -= ScrollDown;
    }
    
    /// <summary>
    /// Starts the load when the screen is shown. The coroutine ends after one frame and does not
    /// wait for the server.
    /// </summary>
    protected override IEnumerator InternalAnimationToDisplay()
    {
        LoadLeaderboard();
        yield return null;
    }

    protected override void Update()
    {
        base.Update();
        if (ServerTime.IsUpdated)
        {
            // The name is written only while the text is empty, but the time left is refreshed
            // every frame.
            if (String.IsNullOrEmpty(TournamentTopBar.tournamentName.text))
                TournamentTopBar.SetTournamentName(Singleton<GameDataManager>.Instance.CurrentTournament.Name);

            TournamentTopBar.SetTournamentTimesLeft(Singleton<GameDataManager>.Instance.TournamentTimeLeftasTimeSpan());
        }
        // Centering waits until no load is running. The request is reset to -1 so that it starts
        // only once.
        if (positionToCenterOn >= 0 && !processing)
        {
            StartCoroutine(PositionAfterEndOfFrame(positionToCenterOn));
            positionToCenterOn = -1;
        }
    }

    IEnumerator PositionAfterEndOfFrame(int position)
    {
        // Deferred to the end of the current frame, after that frame's other updates have run.
        yield return new WaitForEndOfFrame();
        Debug.Log("center on position " + position);
        
        LeaderboardViewPopulator.CenterOnIndex(position);
    }
    
    public void ScrollDown()
    {
        if (ServerTime.IsUpdated)
        {
            // Stops paging once the window holds the board's end (endingPos at or past ScoreCount).
            if (Singleton<GameDataManager>.Instance.CurrentTournament != null && Singleton<GameDataManager>.Instance.CurrentTournament.ScoreCount > 0 && endingPos < Singleton<GameDataManager>.Instance.CurrentTournament.ScoreCount && !processing)
            {
                scrollingUp = false;
                previousStartingPos = startingPos;
                previousEndingPos = endingPos;
                // Both ends move by 50. For example, a window of 0–100 becomes 50–150.
                startingPos += 50;
                endingPos += 50;
                LoadLeaderboard();
            }
        }
        else
        {
            // On a successful time fetch it retries itself. On failure it only closes the loading
            // popup.
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
            Singleton<BelviniaManager>.Instance.GetTime(() =>
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                ScrollDown();
                
            },() =>
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
            });
        }
    }

    public void ScrollUp()
    {
        if (ServerTime.IsUpdated)
        {
            // There is nothing above once the window starts at row 0.
            if (startingPos > 0 && !processing)
            {
                
                previousStartingPos = startingPos;
                previousEndingPos = endingPos;
                scrollingUp = true;
                // Steps back 50, clamps at 0 and then rebuilds the end from the start. For
                // example, a start of 30 becomes 0 with an end of 100.
                startingPos -= 50;
                if (startingPos < 0)
                {
                    startingPos = 0;
                }
                endingPos = startingPos + numberOfScores;
                LoadLeaderboard();
            }
        }
        else
        {
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
            Singleton<BelviniaManager>.Instance.GetTime(() =>
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                ScrollUp();
            }, () =>
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
            });
        }
    }

    /// <summary>
    /// Shows the player's rank and score in the top bar, or -1 for both when there is no score or
    /// the rank is null or not positive.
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

    public void LoadLeaderboard()
    {
        // A call made during a load is dropped, not queued.
        if (processing)
            return;

        processing = true;
        if (ServerTime.IsUpdated)
        {
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
            Singleton<BelviniaManager>.Instance.InvalidateCachedScore(Singleton<GameDataManager>.Instance.CurrentTournament.LeaderboardTag);
            // Scores are fetched only after the own-score request succeeds, so the rank check and
            // SetRank below run inside that callback.
            Singleton<BelviniaManager>.Instance.GetMyScore(Singleton<GameDataManager>.Instance.CurrentTournament.LeaderboardTag, () =>
            {
                // The center button is enabled only for a positive rank within the tournament's
                // ScoreCount.
                if (Singleton<GameDataManager>.Instance.MyScore != null)
                    if (Singleton<GameDataManager>.Instance.MyScore.rank != null && Singleton<GameDataManager>.Instance.MyScore.rank > 0)
                        if (Singleton<GameDataManager>.Instance.MyScore.rank <= Singleton<GameDataManager>.Instance.CurrentTournament.ScoreCount)
                            CenterOnPlayerButton.interactable = true;

                // Fetches numberOfScores rows from startingPos. RefreshLeaderboard releases
                // processing on success, and the inline failure callback does so on error.
                Singleton<BelviniaManager>.Instance.GetScores(Singleton<GameDataManager>.Instance.CurrentTournament.LeaderboardTag, (uint)Mathf.Max(startingPos, 0), numberOfScores, RefreshLeaderboard, () => { MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading); processing = false; });
                // Runs right after GetScores starts, without waiting for its result.
                SetRank();
            }, () =>
            {
                // If the own score fails to load, no scores are fetched. The popup closes and
                // processing is released.
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                processing = false;
            }, BelviniaManager.BelviniaErrorLevel.BlockingError);
        }
        else
        {
            // Cleared at once because the retry below calls LoadLeaderboard again, which would
            // otherwise return early.
            processing = false;
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
            Singleton<BelviniaManager>.Instance.GetTime(() =>
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                LoadLeaderboard();

            }, () =>
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
            });
        }
        
    }

    /// <summary>
    /// Populates the view with a copy of the cached scores, then chooses the cell to center on.
    /// </summary>
    void RefreshLeaderboard()
    {
        LeaderboardViewPopulator.PopulateWithList(new System.Collections.ArrayList(Singleton<GameDataManager>.Instance.LeaderboardScores));
        if (centerOnPlayer)
        {
            centerOnPlayer = false;
            // Turns the 1-based rank into a cell index within the window. For example, rank 120
            // with startingPos 70 gives 120 - 70 - 1 = 49.
            positionToCenterOn =
                (int)Singleton<GameDataManager>.Instance.MyScore.rank - startingPos -1;
        }
        else if (startingPos != 0 || scrollingUp)
        {
            // After a scroll down the old last row is centered, and after a scroll up the old
            // first row. For example, moving from 0–100 to 50–150 gives 100 - 50 = 50. With
            // startingPos 0 and no upward scroll, nothing is centered.
            if (!scrollingUp)
                positionToCenterOn = previousEndingPos - startingPos;
            else
                positionToCenterOn = previousStartingPos - startingPos;
        }
        // Released only after positionToCenterOn is set, so Update can start centering only once
        // this refresh is complete.
        MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
        processing = false;
    }

    public void BackButtonClicked()
    {
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default);
        MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.MultiMode);
    }

    public void CenterOnPlayerButtonClicked()
    {
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default);

        if (ServerTime.IsUpdated)
        {
            if (Singleton<GameDataManager>.Instance.MyScore != null)
                if (Singleton<GameDataManager>.Instance.MyScore.rank != null && Singleton<GameDataManager>.Instance.MyScore.rank > 0)
                    if (Singleton<GameDataManager>.Instance.MyScore.rank <= Singleton<GameDataManager>.Instance.CurrentTournament.ScoreCount)
                    {
                        centerOnPlayer = true;
                        scrollingUp = false;
                        // Puts the player roughly mid-window; a rank below 51 starts the window at 0.
                        startingPos = Mathf.Max((int)Singleton<GameDataManager>.Instance.MyScore.rank - 50, 0);
                        // Previous bounds equal the new ones and scrollingUp is false, so only
                        // centerOnPlayer decides the refresh's centering.
                        previousStartingPos = startingPos;
                        endingPos = startingPos + numberOfScores;
                        previousEndingPos = endingPos;
                        LoadLeaderboard();
                    }
        }
        else
        {
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
            Singleton<BelviniaManager>.Instance.GetTime(() =>
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                CenterOnPlayerButtonClicked();

            }, () =>
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
            });
        }
    }

    /// <summary>
    /// Resets to the first numberOfScores rows. With startingPos 0 and scrollingUp false, the
    /// refresh leaves the view uncentered. Nothing happens while the player has no cached score.
    /// </summary>
    public void TopLeaderboardButtonClicked()
    {
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default);
        if (ServerTime.IsUpdated)
        {
            if (Singleton<GameDataManager>.Instance.MyScore != null)
            {
                scrollingUp = false;
                startingPos = 0;
                previousStartingPos = 0;
                endingPos = numberOfScores;
                previousEndingPos = numberOfScores;
                LoadLeaderboard();
            }
        }
        else
        {
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
            Singleton<BelviniaManager>.Instance.GetTime(() =>
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                TopLeaderboardButtonClicked();

            }, () =>
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
            });
        }
    }
}
