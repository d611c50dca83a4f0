/*
 * Drives the multiplayer opponent selection screen. When the screen is shown, it either fetches a
 * fresh score and opponent list from the leaderboard service (if the static refresh flag was set)
 * or redraws from the data cached in GameDataManager. Either way, the opponent list is padded to
 * four entries with generated NPCs, sorted by rank and bound to four lazily created OpponentView
 * instances. The top bar shows the tournament name, a countdown refreshed every frame once server
 * time is known, and the player's rank and points. A participation-reward subscription opens a
 * popup and is removed when the object is destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Belvinia.Entities;
using System;
using UnityEngine.UI;

public class MenuScreen_MultiplayerOpponentSelection : MenuScreen {
    
    /// <summary>
    /// Static so other code can ask for a server fetch the next time this screen is shown;
    /// InternalAnimationToDisplay clears it before fetching, so one request causes one fetch.
    /// </summary>
    public static bool NeedRefreshOpponent = false;
    public GameObject OpponentViewPrefab;
    public RectTransform[] OpponentViewPlaceHolders;
    
    /// <summary>
    /// Filled lazily by SetOpponents and index-aligned with OpponentViewPlaceHolders; the loop
    /// reads indices 0 to 3, so both arrays need at least four entries.
    /// </summary>
    public OpponentView[] OpponentViews = new OpponentView[4];
    
    public TournamentTopBar tournamentTopBar;
    public ParticipationPrizePopup ParticipationPopup;

    public GameObject OpponentSelectionZone;


    public Text ResetCostText;

	// Use this for initialization
    void Start () 
	{
        ResetCostText.text = GameDataManager.Instance.EconomyData.MultiRefreshEnergyCost.ToString();
        GameDataManager.Instance.TournamentParticipationRewardAwarded += ShowParticipationReward;
        // The tournament name is set only here, so it stays unset if server time is not yet
        // updated at Start; the countdown is still kept current from Update.
        if (ServerTime.IsUpdated)
        {
            tournamentTopBar.SetTournamentName(GameDataManager.Instance.TournamentPlayed.Name);
            tournamentTopBar.SetTournamentTimesLeft(GameDataManager.Instance.TournamentTimeLeftasTimeSpan());
        }
	}

    protected override IEnumerator InternalAnimationToDisplay()
    {
        if (NeedRefreshOpponent)
        {
            NeedRefreshOpponent = false;
            RefreshOpponents();
        }
        else
        {
            SetRank();
            SetOpponents();
        }
        yield return null;
    }

    void RefreshOpponents()
    {
        MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);


        // The score is fetched first so the rank can be shown, and only then the opponents; the
        // loading popup pushed above is popped in each of the three callbacks, and either failure
        // returns to the multiplayer mode screen.
        BelviniaManager.Instance.GetMyScore(GameDataManager.Instance.TournamentPlayed.LeaderboardTag, ()=>{
            SetRank();
            BelviniaManager.Instance.GetOpponentsFromLeaderboard(GameDataManager.Instance.TournamentPlayed.LeaderboardTag, ()=>{
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                SetOpponents();
                // Reached only after a successful opponent fetch, so the participation check never
                // runs on the cached-data path or on failure.
                GameDataManager.Instance.CheckParticipationReward();
            }, ()=>{
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.MultiMode);
            });
            
        }, ()=>{
            MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
            MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.MultiMode);
        }, BelviniaManager.BelviniaErrorLevel.BlockingError);
    }

    void OnDestroy()
    {
        if(this != null && GameDataManager.Instance != null)
        {
            GameDataManager.Instance.TournamentParticipationRewardAwarded -= ShowParticipationReward;
        }
    }

    protected override void Update()
    {
        base.Update();
        if (ServerTime.IsUpdated)
        {
            tournamentTopBar.SetTournamentTimesLeft(GameDataManager.Instance.TournamentTimeLeftasTimeSpan());
        }
    }

    public void SetOpponents()
    {
        // add fake NPC if not enough
        if (GameDataManager.Instance.OpponentsList == null || GameDataManager.Instance.OpponentsList.Count < 4)
        {
            if (GameDataManager.Instance.OpponentsList == null)
            {
                GameDataManager.Instance.OpponentsList = new List<PlayerData>();
            }
            // The counter numbers NPCs from 1; it offsets their rank past ScoreCount and picks the
            // name key. For example, with two real opponents and ScoreCount 100, the NPCs get
            // ranks 101 and 102 with keys NPC1 and NPC2, so after sorting they follow any opponent
            // ranked at or below 100.
            int counter = 1;
            for (int i = GameDataManager.Instance.OpponentsList.Count; i < 4; i++ )
            {
                PlayerData npc = new PlayerData();
                npc.Rank = GameDataManager.Instance.TournamentPlayed.ScoreCount + counter;

                // deck
                CardRarity rarity = (CardRarity)(4-i);
                // The first card's rarity value is 4 - i, so an NPC filling position 3 gets rarity
                // 1, position 2 gets rarity 2, and lower positions get higher values.
                npc.Deck.SetCard(new CardData(GameDataManager.Instance.GetRandomCardDataForRarity(rarity)), 0);

                for(int slot = 1; slot < 5; slot ++)
                {
                    // The int overload of Random.Range excludes its upper bound, so r is always
                    // rarity 0 or 1.
                    CardRarity r = (CardRarity)UnityEngine.Random.Range(0, 2);
                    npc.Deck.SetCard(new CardData(GameDataManager.Instance.GetRandomCardDataForRarity(r)), slot);
                }

                npc.playerName = Localization.Get("NPC" + counter);
                counter++;
                GameDataManager.Instance.OpponentsList.Add(npc);
            }
        }

        // Sorts ascending by rank, so placeholder 0 receives the lowest rank number; the result
        // replaces the shared list.
        GameDataManager.Instance.OpponentsList = GameDataManager.Instance.OpponentsList.OrderBy(opp => opp.Rank).ToList();
        for (int i = 0; i < 4; i++)
        {
            if (OpponentViewPlaceHolders[i] != null)
            {
                // create player view if needed
                if (OpponentViews[i] == null)
                {
                    // Each view is created only once and reused on later calls, keeping the
                    // placeholders from collecting duplicate children.
                    GameObject newOpponentView = Instantiate(OpponentViewPrefab) as GameObject;
                    OpponentView newOpponentViewComponent = newOpponentView.GetComponent<OpponentView>();
                    ResizeOpponentCardPlaceHolder(newOpponentViewComponent);
                    RectTransform newMultiplayerButtonTransform = newOpponentView.transform as RectTransform;
                    newMultiplayerButtonTransform.SetParent(OpponentViewPlaceHolders[i], false);
                    OpponentViews[i] = newOpponentViewComponent;
                }

	            // Honor points are assigned by position after sorting, so MultiHonorPoints needs
	            // at least four entries.
	            GameDataManager.Instance.OpponentsList[i].HonorPointsWorth = GameDataManager.Instance.EconomyData.MultiHonorPoints[i];

                // update player
                OpponentViews[i].SetOpponent(GameDataManager.Instance.OpponentsList[i]);
            }
        }
    }

    void ResizeOpponentCardPlaceHolder(OpponentView view)
    {
        if (OpponentSelectionZone != null)
        {
            float cardRatio = view.CardPlaceHolder.sizeDelta.x / view.CardPlaceHolder.sizeDelta.y;
            // The card height is a quarter of the zone height plus 150, and the width keeps the
            // placeholder's own aspect ratio. For example, a zone height of 650 gives a height of
            // 200, and a 100x150 placeholder becomes about 133.3x200.
            float newCardHeight = (((OpponentSelectionZone.transform as RectTransform).rect.height + 150f) / 4f);
            view.CardPlaceHolder.sizeDelta = new Vector2(newCardHeight * cardRatio, newCardHeight);
        }
    }

    public void SetRank()
    {
        Score score = GameDataManager.Instance.MyScore;
        // A rank of zero or less, or a missing score, sends -1 to both fields, which the top bar
        // renders as "-".
        if (score != null && score.rank != null && score.rank.Value > 0)
        {
            tournamentTopBar.SetUserRank(score.rank.Value);
            tournamentTopBar.SetUserPoints(score.value.Value);
        }
        else
        {
            tournamentTopBar.SetUserRank(-1);
            tournamentTopBar.SetUserPoints(-1);
        }
    }

    public void ShowParticipationReward(TournamentStaticData.ParticipationReward reward)
    {
        Debug.Log("Show participation reward");
        if (ParticipationPopup != null)
        {
            ParticipationPopup.ResetPopupTo(reward);
            ParticipationPopup.gameObject.SetActive(true);
        }
    }
    
    public override void BackButtonClicked()
    {
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default);

        MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
        // Casts whatever popup is current, relying on it being the notification popup that was
        // just pushed.
        MenuPopup_Notification notificationPopup = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
        notificationPopup.SetNotificationPopup(MenuPopup_Notification.NotificationType.Warning,
                                               Localization.Get("LEAVING"),
                                               Localization.Get("LOSE_SPENT_ENERGY"),
                                               () =>
                                               {
                                                   // Runs only when the warning is confirmed; clearing
                                                   // TournamentPlayed makes the top bar fall back to
                                                   // CurrentTournament.
                                                   GameDataManager.Instance.TournamentPlayed = null;
                                                   MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.MultiMode);
                                               });
    }

    public void ResetButtonClicked()
    {
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default);
        // Energy is spent before the fetch; RefreshOpponents runs only from the success callback,
        // and the failure callback does nothing.
        GameDataManager.Instance.PlayerData.SpendEnergy(GameDataManager.Instance.EconomyData.MultiRefreshEnergyCost, () => { RefreshOpponents(); }, () => { });
    }

}
