/*
 * Intro screen for a multiplayer tournament: it shows the current tournament's name, image and
 * countdown, plus a description that names the first prize's card. Start fills the screen at once
 * when server time is already synced. Otherwise it waits behind a loading popup for a time
 * request. Update then refreshes the countdown every frame while server time is synced, and Back
 * returns to the main hub.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MenuScreen_MultiModeFirstTime : MenuScreen
{
    public Text tournamentName;
    public Text timeLeft;
    public Text secondsLeft;
    public Text tournamentDescription;
    public ImageDownloadable TournamentImageDownloadable;

    // Use this for initialization
    void Start()
    {
        if (ServerTime.IsUpdated)
			Init ();
		else{
			// The countdown needs synced server time, so a loading popup covers a time request. On
			// failure the popup is only removed and Init never runs, which leaves the screen
			// unfilled.
			MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
			Singleton<BelviniaManager>.Instance.GetTime(() => {
				MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
				Init();
			}, () => {
				MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
			}, false);
		}
    }

	private void Init(){
		//require : Currently playing or soon unlocked mutliplayer tournament
		Singleton<GameDataManager>.Instance.TournamentPlayed = null;
        if(Singleton<GameDataManager>.Instance != null && Singleton<GameDataManager>.Instance.CurrentTournament != null)
        {
            TournamentStaticData tournament = Singleton<GameDataManager>.Instance.CurrentTournament;
            if(TournamentImageDownloadable != null)
            {
                string path = "http://static.example/images/tournaments/"+tournament.ImageId+".png";
                TournamentImageDownloadable.SetDownload(path,tournament.ImageId);
            }

            // The description inserts the card name of the first prize, so the tournament needs at
            // least one prize.
            SetScreen(Singleton<GameDataManager>.Instance.CurrentTournament.Name,
                            Singleton<GameDataManager>.Instance.TournamentTimeLeftasTimeSpan(),
                            string.Format(Localization.Get("MULTI_INTRO"), Singleton<GameDataManager>.Instance.GetCardStaticDataFromSerialNumber(Singleton<GameDataManager>.Instance.CurrentTournament.Prizes[0].CardId).CardName));

        }
	}

    protected override void Update()
    {
        base.Update();
        if (ServerTime.IsUpdated)
    	{
            SetTimeLeft(Singleton<GameDataManager>.Instance.TournamentTimeLeftasTimeSpan());
    	}
    }

    public void SetScreen(string tName, TimeSpan tTimeLeft, string tDesc)
    {
        SetTournamentName(tName);
        SetTimeLeft(tTimeLeft);
        SetTournamentDescription(tDesc);
    }

    public void SetTournamentName(string tName)
    {
        if (tournamentName != null) //require : cur tournament name
        {
            // A null or empty name leaves the label's current text in place.
            if (!string.IsNullOrEmpty(tName))
            {
                tournamentName.text = tName;
            }
        }
    }

    public void SetTimeLeft(TimeSpan tTimeLeft)
    {
        if (timeLeft != null && secondsLeft != null)
        {
            // For 1 day, 2 h and 5 min this gives "1d 2:5". With 0 days and 0 hours only the
            // minutes remain, e.g. "5". Seconds go to their own label with a trailing quote.
            timeLeft.text = (tTimeLeft.Days == 0 ? string.Empty : tTimeLeft.Days + "d ") + (tTimeLeft.Days == 0 && tTimeLeft.Hours == 0 ? string.Empty : tTimeLeft.Hours + ":") + tTimeLeft.Minutes;
            secondsLeft.text = tTimeLeft.Seconds + "\"";
        }
    }

    public void SetTournamentDescription(string tDesc)
    {
        if (tournamentDescription != null) //require : tournament description
        {
            // A null or empty description leaves the label's current text in place.
            if (!string.IsNullOrEmpty(tDesc))
            {
                tournamentDescription.text = tDesc;
            }
        }
    }


    #region Buttons
    public override void BackButtonClicked()
    {
        MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.HubMain, false);
    }
    #endregion
}
