/*
 * Tournament rewards screen with a top bar (name, countdown, rank and points), a participation
 * progress bar with its milestone rewards, and a scrollable list of rank prizes. Start picks the
 * tournament once server time is synced: the one played, else the current one. If time isn't
 * synced yet, it waits behind a loading popup. The display coroutine waits until that tournament
 * is set, then builds the participation and rewards panels. InitRewards sizes the content and
 * scroll panels in code from the layout constants below.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuScreen_MultiRewards : MenuScreen 
{
    /// <summary>
    /// Pixel heights used by InitRewards to stack the panels vertically; each reward row takes
    /// rewardHeightAndPadding.
    /// </summary>
    const int titleBarHeight = 100;
    const int bottomPadding = 100;
    const int topBarHeight = 80 + 285;
    const int bottomBarHeight = 100;
    const int rewardHeightAndPadding = 300;

    public TournamentTopBar TournamentTopBar;

    public GameObject RewardPrefab;
    public RectTransform ContentPanel;
    public RectTransform RewardsPanel;
    public RectTransform ParticipationPanel;
    public RectTransform ScrollView;

    public Text[] TournamentParticipationTexts;
    public ParticipationRewardView[] TournamentParticipationRewards;
    public Text CurrentParticipationText;
    public Image ParticipationFillImage;

    TournamentStaticData currentTournament;

    void Start()
    {
        if (ServerTime.IsUpdated)
            Init ();
        else{
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
            Singleton<BelviniaManager>.Instance.GetTime(() => {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                Init();
            }, () => {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                // On a failed time request the tournament is still chosen so the display coroutine
                // can stop waiting, but the top bar and rank are not filled.
                currentTournament = Singleton<GameDataManager>.Instance.TournamentPlayed ?? Singleton<GameDataManager>.Instance.CurrentTournament;
            }, false);
        }
    }

    void Init()
    {
        // Make sure there is a tournamet played or current
        if(Singleton<GameDataManager>.Instance.TournamentPlayed != null)
        {
            currentTournament = Singleton<GameDataManager>.Instance.TournamentPlayed;
        }
        else
        {
            currentTournament = Singleton<GameDataManager>.Instance.CurrentTournament;
        }

        TournamentTopBar.SetTournamentName(currentTournament.Name);
        TournamentTopBar.SetTournamentTimesLeft(Singleton<GameDataManager>.Instance.TournamentTimeLeftasTimeSpan());

        SetRank();
    }

    protected override IEnumerator InternalAnimationToDisplay() 
    {
        // Polls once per frame until Start has chosen a tournament, since the panels below read
        // its prizes and participation steps.
        while (currentTournament == null)
            yield return null;
        InitParticipation();
        InitRewards(currentTournament.Prizes);

        yield return null;
    }

    protected override void Update()
    {
        base.Update();
        if (ServerTime.IsUpdated)
    	{
    		TournamentTopBar.SetTournamentTimesLeft( Singleton<GameDataManager>.Instance.TournamentTimeLeftasTimeSpan());
    	}
    }

    public void InitRewards(TournamentStaticData.PrizeReward[] rewards)
    {
        // With 3 prizes the height is 100 + 300*3 + 100 = 1100. The rewards panel sits directly
        // below the participation panel, and the content panel is made tall enough for both.
        int rewardsPanelHeight = titleBarHeight + rewardHeightAndPadding * rewards.Length + bottomPadding;
        RewardsPanel.sizeDelta = new Vector2(RewardsPanel.sizeDelta.x, rewardsPanelHeight);
        RewardsPanel.anchoredPosition = new Vector2(0, -ParticipationPanel.sizeDelta.y);

        float contentPanelHeight = ParticipationPanel.sizeDelta.y + rewardsPanelHeight;
        ContentPanel.sizeDelta = new Vector2(ContentPanel.sizeDelta.x, contentPanelHeight);
        ContentPanel.anchoredPosition = new Vector2(0, -ContentPanel.sizeDelta.y);

        for (int i = 0; i < rewards.Length; i++)
        {
            GameObject newReward = GameObject.Instantiate(RewardPrefab);
            RewardView newRewardViewScript = newReward.GetComponent<RewardView>();
            newRewardViewScript.SetReward(rewards[i]);

            RectTransform rectTransform = newReward.transform as RectTransform;
            rectTransform.SetParent(RewardsPanel, false);
            // Rows stack downward 300 apart: i = 0 sits at -300 and i = 2 at -900.
            rectTransform.anchoredPosition = new Vector2(0, (-rewardHeightAndPadding - rewardHeightAndPadding*i));
        }

        // The scroll view takes the grandparent's height minus the top and bottom bars, then is
        // moved down below the top bar.
        float scrollViewHeight = ((RectTransform)transform.parent.parent.transform).sizeDelta.y - topBarHeight - bottomBarHeight;
        ScrollView.sizeDelta = new Vector2(ScrollView.sizeDelta.x, scrollViewHeight);
        ScrollView.anchoredPosition = new Vector2(0, -topBarHeight);
    }

    public void InitParticipation()
    {
        CurrentParticipationText.text = Singleton<GameDataManager>.Instance.PlayerData.GetParticipationCount().ToString() + " " + Localization.Get("Participation");

        float percentage = 0f;
        // The bar is split into three equal thirds, one per participation step, and reads
        // Participations[0] to [2]. Progress is linear within the third the count falls in. With
        // steps 5, 15 and 30 and 10 participations: 1/3 + (10-5)/(15-5) * 1/3 = 0.5. Reaching the
        // last step fills the bar.
        if (Singleton<GameDataManager>.Instance.PlayerData.GetParticipationCount() < currentTournament.Participations[0].ParticipationNumber)
        {
            percentage = ((float)Singleton<GameDataManager>.Instance.PlayerData.GetParticipationCount() / (float)currentTournament.Participations[0].ParticipationNumber) * (1f / 3f);
        }
        else if (Singleton<GameDataManager>.Instance.PlayerData.GetParticipationCount() < currentTournament.Participations[1].ParticipationNumber)
        {
            percentage = (1f / 3f) + 
                         (((float)Singleton<GameDataManager>.Instance.PlayerData.GetParticipationCount() - (float)currentTournament.Participations[0].ParticipationNumber) /
						 ((float)currentTournament.Participations[1].ParticipationNumber - (float)currentTournament.Participations[0].ParticipationNumber)) * (1f / 3f);
        }
        else if (Singleton<GameDataManager>.Instance.PlayerData.GetParticipationCount() < currentTournament.Participations[2].ParticipationNumber)
        {
            percentage = (2f / 3f) +
                         (((float)Singleton<GameDataManager>.Instance.PlayerData.GetParticipationCount() - (float)currentTournament.Participations[1].ParticipationNumber) /
						 ((float)currentTournament.Participations[2].ParticipationNumber - (float)currentTournament.Participations[1].ParticipationNumber)) * (1f / 3f);
        }
        else
        {
            percentage = 1f;
        }

        // The fill width is set by moving the image's right anchor to the computed fraction.
        Vector2 anchorsMax = ParticipationFillImage.rectTransform.anchorMax;
        anchorsMax.x = percentage;
        ParticipationFillImage.rectTransform.anchorMax = anchorsMax;

        // Each participation step needs a matching entry in both the text array and the reward
        // view array.
        for (int i = 0; i < currentTournament.Participations.Length; i++)
        {
            TournamentStaticData.ParticipationReward reward = currentTournament.Participations[i];
            TournamentParticipationTexts[i].text = reward.ParticipationNumber.ToString();
            TournamentParticipationRewards[i].SetReward(reward);
        }
    }
    public void SetRank()
    {
        Belvinia.Entities.Score myscore = Singleton<GameDataManager>.Instance.MyScore;
        // rank is nullable. A missing score, or a rank of 0 or less, shows -1 for both rank and
        // points.
        if (myscore != null && myscore.rank != null && myscore.rank > 0)
        {
            TournamentTopBar.SetUserRank(myscore.rank.Value);
            TournamentTopBar.SetUserPoints(myscore.value.Value);
        }
        else
        {
            TournamentTopBar.SetUserRank(-1);
            TournamentTopBar.SetUserPoints(-1);
        }
    }

    #region Buttons
    public void BackButtonClicked()
    {
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default, false);
        // Coming from the first-time intro, Back goes on to the multiplayer mode screen instead of
        // returning to the intro.
        if (MenusScreensManager.Instance.PreviousScreen == MenuScreenType.MultiModeFirstTime)
        {
            MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.MultiMode, false);
        }
        else
        {
            MenusScreensManager.Instance.OpenScreenWithName(MenusScreensManager.Instance.PreviousScreenForBackButton, false);   
        }
    }
    #endregion

}
