/*
 * Multiplayer variant of the trial gameplay screen. It loads the current multiplayer stage and
 * builds the opponent's card list for the trial controller. When the trial ends, it logs an
 * analytics event and opens the multiplayer result screen. Before play, the player's chosen card
 * is written into the friend slot of their deck.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuScreen_MultiplayerGameplay : MenuScreen_TrialGameplay {

    [Header("Post Trial - Screen change")]
    public MenuScreenType RaceSelectionScreenName = MenuScreenType.SoloMode;
    public MenuScreenType StageSelectionScreenName = MenuScreenType.LevelSelection;
    public MenuScreenType GachaScreenName = MenuScreenType.Gacha;

    protected override void InternalAnimationToDisplaySpecific()
    {
        stageData = Singleton<GameDataManager>.Instance.GetCurrentMultiplayerStage();
        Singleton<GameDataManager>.Instance.SelectedStage = stageData;
        // With no multiplayer stage, an error popup is shown; its callback clears all popups and
        // returns to the login screen.
        if (stageData == null)
        {
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
            MenuPopup_Notification popupScript = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
			popupScript.SetNotificationPopup(MenuPopup_Notification.NotificationType.Error, Localization.Get("SYNC_ERROR"), Localization.Get("SYNC_ERROR_DESC"),
                null,
                () => 
                {
                    //Go back to login screen
					MenusPopupsManager.Instance.ClearPopupStack();
					MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.Login, false);
                });
        }

        trialController.LoadStageConfiguration(stageData);
    }

    protected override void LoadIntroscreenSpecific()
    {
        gameplayIntroScreen.SetLevelNameFromGameData();
        gameplayIntroScreen.SetTopImageFromGameData();

        if(Singleton<GameDataManager>.Instance.OpponentData != null) 
        {
            List<CardData> cardList = Singleton<GameDataManager>.Instance.OpponentData.Deck.Cards;

            // The opponent's own deck list is edited in place. A short deck gets one random common
            // card appended, and a full deck with an empty friend slot gets one placed there.
            if (cardList.Count < Deck.DeckSize)
            {
                cardList.Add(new CardData(Singleton<GameDataManager>.Instance.GetRandomCardDataForRarity(CardRarity.Common)));
            }
            else if (cardList.Count == Deck.DeckSize && cardList[CardData.FRIEND_INDEX] == null)
            {
                cardList[CardData.FRIEND_INDEX] = new CardData(Singleton<GameDataManager>.Instance.GetRandomCardDataForRarity(CardRarity.Common));
            }

            trialController.InitMultiplayer(cardList);
        }
        else
        {
            Debug.LogError("No opponent generating one");
            // Without opponent data, the player's deck is copied into a new list that is used as
            // the opponent's cards, so the player's own deck is not changed.
            List<CardData> cardList = new List<CardData>(Singleton<GameDataManager>.Instance.PlayerData.Deck.Cards);

            if (cardList.Count < Deck.DeckSize)
            {
                cardList.Add(new CardData(Singleton<GameDataManager>.Instance.GetRandomCardDataForRarity(CardRarity.Common)));
            }
            trialController.InitMultiplayer(cardList);
        }
    }

    protected override void IntroPlayButtonPressedSpecific(CardRepresentationForBattle crfb)
    {
        //setting the leader card with the indexInDeck of 4 to be placed correctly.
        crfb.cardDataForTrial.GetCardData().indexInDeck = CardData.FRIEND_INDEX;
        // The deck slot matches the indexInDeck set just above.
        Singleton<GameDataManager>.Instance.PlayerData.Deck.SetCard(crfb.cardDataForTrial.GetCardData(), CardData.FRIEND_INDEX);
    }

    protected override void OnTrialEnd()
    {
        // A trial end goes straight to CloseTrial, with no share choice.
        CloseTrial();
    }

    protected void CloseTrialWithShare()
    {
        // Both close variants only log and then run the same CloseTrial.
        Debug.Log("CloseTrialWithShare");

        CloseTrial();
    }

    protected void CloseTrialWithoutShare()
    {
        Debug.Log("CloseTrialWithoutShare");

        CloseTrial();
    }

    protected void CloseTrial()
    {
        // The honor points parameter is an empty string when there is no opponent data.
        AnalyticsEvent.Create("End_multi_stage")
            .SetParam("last_unlocked_level", Singleton<GameDataManager>.Instance.LastUnlockedLevelID)
            .SetParam("honor points played for", Singleton<GameDataManager>.Instance.OpponentData != null ? Singleton<GameDataManager>.Instance.OpponentData.HonorPointsWorth.ToString() : string.Empty)
            .Send();

        MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.MultiplayerResult, false);
    }
}
