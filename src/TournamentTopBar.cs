/*
 * Displays the tournament name, a countdown split into a main text and a seconds text, and the
 * user's rank and points, showing "-" for values out of range. It listens to GameDataManager's
 * TournamentChanged event; the flag that handler sets makes the next SetTournamentTimesLeft call
 * skip one update.
 */
using UnityEngine;
using UnityEngine.UI;
using Belvinia.Entities;

public class TournamentTopBar : MonoBehaviour 
{
	public Text tournamentName;
	public Text tournamentTimesLeft;
	public Text tournamentSecondsLeft;
	public Text userRank;
	public Text userPoints;

    public Text RankText;


    /// <summary>
    /// Set by the TournamentChanged handler and cleared by SetTournamentTimesLeft.
    /// </summary>
    bool tournamentChanged = false;
	// Use this for initialization
	public void Start () 
	{
        Singleton<GameDataManager>.Instance.TournamentChanged += TournamentChanged;
	}

    void OnDestroy()
    {
        if (this != null && Singleton<GameDataManager>.Instance != null)
        {
            Singleton<GameDataManager>.Instance.TournamentChanged -= TournamentChanged;
        }
    }

	public void TournamentChanged()
	{
		tournamentChanged = true;
	}
	
	public void SetTournamentTopBar(string tName, System.TimeSpan tTimesLeft, int uRank, int uPoints)
	{
		SetTournamentName(tName);
		SetTournamentTimesLeft(tTimesLeft);
		SetUserRank(uRank);
		SetUserPoints(uPoints);
	}
	
	public void SetTournamentName(string tName)
	{
		if (tournamentName != null && !string.IsNullOrEmpty(tName))
		{
			tournamentName.text = tName;
		}
	}
	
	public void SetTournamentTimesLeft(System.TimeSpan timeLeft)
	{
		// Once the tournament has changed, one update is skipped and the flag is reset
		// here.
		if (tournamentChanged)
		{
			tournamentChanged = false;
			return;
		}

		if (tournamentTimesLeft != null && tournamentSecondsLeft != null)
		{
			// Days appear only when non-zero, hours when days or hours are non-zero, and minutes
			// always appear without zero padding. For example, 1 day 0 h 5 min 9 s gives "1d 0:5"
			// and 9", while 2 h 7 min gives "2:7".
			tournamentTimesLeft.text = (timeLeft.Days == 0?string.Empty:timeLeft.Days.ToString() + "d ") + ((timeLeft.Days == 0 && timeLeft.Hours == 0)?string.Empty:timeLeft.Hours.ToString() + ":") + timeLeft.Minutes.ToString() ;
			tournamentSecondsLeft.text = timeLeft.Seconds.ToString() + "\"";
		}
	}
	
	public void SetUserRank(int rank)
	{
        if(RankText != null)
        {
            RankText.text = Localization.Get("RANK") + " : ";
        }
		if (userRank != null)
		{
            // Falls back to CurrentTournament when no tournament is being played. Ranks above
            // ScoreCount are hidden, so with ScoreCount 100 a rank of 101 shows "-".
            TournamentStaticData tourn = GameDataManager.Instance.TournamentPlayed != null ? GameDataManager.Instance.TournamentPlayed : GameDataManager.Instance.CurrentTournament;
			if (rank <= 0 || rank > tourn.ScoreCount)
			{
				userRank.text = "-";
			}
			else
			{
				userRank.text = rank.ToString();
			}
		}
	}

	public void SetUserPoints(int points)
	{
		if (userPoints != null)
		{

			// Only negative points are hidden, so the -1 sent by the selection screen shows "-"
			// while 0 is displayed.
			if (points < 0)
			{
				userPoints.text = "-";
			}
			else
			{
                userPoints.text = points.ToString();
			}
		}
	}

	public void SetUserScore(Belvinia.Entities.Score score)
	{
        TournamentStaticData tourn = GameDataManager.Instance.TournamentPlayed != null ? GameDataManager.Instance.TournamentPlayed : GameDataManager.Instance.CurrentTournament;
		// Unlike SetUserRank, this hides a rank only when it is null or above ScoreCount, so zero
		// or negative ranks are still printed.
		if (score.rank == null || score.rank.Value > tourn.ScoreCount)
		{
			userPoints.text = "-";
			userRank.text = "-";
		}
		else
		{
			userRank.text = score.rank.ToString();
			userPoints.text = score.value.ToString();
		}
	}

    public void RewardsButtonClicked()
    {
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default);
        MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.MultiRewards, true);
    }

}
