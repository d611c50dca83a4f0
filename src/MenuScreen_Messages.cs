/*
 * Runs a messages menu screen that lists server messages together with locally held request
 * messages, and lets the player read them one at a time or all at once. When shown, it draws the
 * cached lists through the populator, then asks the server for messages and, if logged in with
 * Facebook enabled, fetches app requests, showing a Loading popup until the chain ends. Reading a
 * message dispatches on its type: server messages are marked read, rewards are claimed, requests
 * are answered, and overtake notifications start a challenge stage, with success or failure
 * reported through two callbacks. A static Instance points at the enabled screen and is used by
 * the completion callbacks of ReadAllMessages. The screen also places a daily offer view and has
 * buttons that open web pages, popups or other screens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Belvinia.Entities;
using UnityEngine;

public class MenuScreen_Messages : MenuScreen
{
    /// <summary>
    /// Set in OnEnable only while empty and cleared in OnDisable only by the same object, so a
    /// second enabled screen never replaces the first one.
    /// </summary>
    private static MenuScreen_Messages instance;
    public MessagesViewPopulator MessagesViewPopulator;

    public GameObject DailyOfferViewPrefab;
    public RectTransform DailyOfferContainer;

    public static MenuScreen_Messages Instance
    {
        get
        {
            return instance;
        }
        private set
        {
            instance = value;
        }
    }

    public void OnEnable()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    public void OnDisable()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

	void Start ()
	{
        // Builds the daily offer view once. If the daily deal package has no entry in the package
        // dictionary, the view stays without an IAP set.
        GameObject dailyDealView = (GameObject)GameObject.Instantiate(DailyOfferViewPrefab);
        RectTransform rt = dailyDealView.GetComponent<RectTransform>();
        // Passing false keeps the prefab's local position and scale relative to the container
        // instead of preserving its world placement.
        rt.SetParent(DailyOfferContainer, false);
        DailyOfferView dailyOfferView = dailyDealView.GetComponent<DailyOfferView>();

        IAPPackage package = IAPManager.Instance.GetDailyDealPackage();
        if (IAPManager.Instance.IAPPackageDictionary.ContainsKey(package))
        {
            dailyOfferView.SetIAP(package, IAPManager.Instance.IAPPackageDictionary[package]);
        }
	}

    void OnDestroy()
    {
    }

    protected override IEnumerator InternalAnimationToDisplay()
    {
        // Shows the cached lists at once, then after the end of the frame starts the server
        // refresh, which reloads the list when it finishes.
        LoadMessages();

        yield return new WaitForEndOfFrame();

        DoRefreshMessages();
    }

    protected override IEnumerator InternalAnimationFromDisplay()
    {
        yield return null;
    }

    public void LoadMessages()
    {
        // Copying into a new ArrayList means adding the local messages does not grow
        // GameDataManager.Messages itself.
        ArrayList messagesToLoad = new ArrayList(GameDataManager.Instance.Messages);

        for(int i = 0; i < GameDataManager.Instance.LocalMessages.Count; i++)
        {
            messagesToLoad.Add(GameDataManager.Instance.LocalMessages[i]);
        }

        // Default messages appear only when both lists are empty. They are never stored in
        // GameDataManager, so reading one just reports success.
        if(messagesToLoad.Count == 0)
        {
            messagesToLoad = GetDefaultMessages();
        }

        MessagesViewPopulator.PopulateWithList(messagesToLoad);
    }

    /// <summary>
    /// Builds two DefaultMessage entries with localized text and page links and a fixed sender
    /// name.
    /// </summary>
    private ArrayList GetDefaultMessages()
    {
        ArrayList messages = new ArrayList();

        BelviniaMessageData data = new BelviniaMessageData();
        data.BelviniaMessageDataType = BelviniaMessageData.BelviniaMessageType.DefaultMessage;
        data.Message = Localization.Get("DEFAULT_MESSAGE1");
        data.Sender = "Cycling Stars";
        data.PageURL = Localization.Get("DEFAULT_MESSAGE1_URL");
        messages.Add(data);

        data = new BelviniaMessageData();
        data.BelviniaMessageDataType = BelviniaMessageData.BelviniaMessageType.DefaultMessage;
        data.Message = Localization.Get("DEFAULT_MESSAGE2");
        data.Sender = "Cycling Stars";
        data.PageURL = Localization.Get("HTTP_LINK_MORE_GAMES_ANDROID");
        messages.Add(data);

        return messages;
    }

    public void ReadAllMessages()
    {
        // Reads from a snapshot because each read removes its message from the GameDataManager
        // lists, which would otherwise shift entries under the loop.
        List<BelviniaMessageData> messagesToRead = new List<BelviniaMessageData>(GameDataManager.Instance.Messages);
        messagesToRead.AddRange(GameDataManager.Instance.LocalMessages);

        // With no messages nothing happens and no Loading popup is pushed.
        if(messagesToRead.Count > 0)
        {
            // Each message decrements this once, on success or on error. With 3 messages the list
            // is reloaded and the popup popped when the third answer arrives, whichever order they
            // come in.
            int messagesToReadCount = messagesToRead.Count;
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);

            for(int i = 0; i < messagesToRead.Count; i++)
            {
                BelviniaMessageData messageData = messagesToRead[i];

                ReadMessage(messageData,
                    () => 
                    {
                        messagesToReadCount--;

                        if(messagesToReadCount == 0)
                        {
                            Instance.LoadMessages();
                            MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                        }
                    },
                    () =>
                    {
                        messagesToReadCount--;

                        if(messagesToReadCount == 0)
                        {
                            Instance.LoadMessages();
                            MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                        }
                    });
            }
        }
    }

    public void ReadMessage(BelviniaMessageData messageData, System.Action callback, System.Action errorCallback)
    {
        // Default messages have no server or request state behind them, so the success callback
        // runs right away.
        if(messageData.BelviniaMessageDataType == BelviniaMessageData.BelviniaMessageType.DefaultMessage)
        {
            if(callback != null)
            {
                callback();
            }

            return;
        }

        // Messages that carry a BelviniaMessage are marked read on the server and removed from
        // Messages. The other types below are Facebook requests held in LocalMessages.
        if(messageData.BelviniaMessage != null)
        {
            // The message leaves Messages only after the server confirms. On error it stays and is
            // shown again on the next load.
            BelviniaManager.Instance.SetMessageRead(messageData, () =>
                {
                    GameDataManager.Instance.Messages.Remove(messageData);

                    if(callback != null)
                    {
                        callback();
                    }
                },
                () =>
                {
                    if(errorCallback != null)
                    {
                        errorCallback();
                    }
                });
        }
        else if(messageData.BelviniaMessageDataType == BelviniaMessageData.BelviniaMessageType.Request)
        {
            // SendReward runs first and DeleteRequest only after it succeeds. The entry is removed
            // from LocalMessages as soon as deletion is requested, without waiting for its result,
            // while callback waits for the deletion to finish.
            FacebookManager.Instance.SendReward(messageData, () => 
                {
                    FacebookManager.Instance.DeleteRequest(messageData, new System.Action(() =>
                            {
                                if (callback != null)
                                {
                                    callback();
                                }
                            }), errorCallback);
                    GameDataManager.Instance.LocalMessages.Remove(messageData);
                },
                errorCallback, true, true);
        }
        else if(messageData.BelviniaMessageDataType == BelviniaMessageData.BelviniaMessageType.Reward)
        {
            // The reward is claimed first. After that the request is deleted and the local entry
            // removed, and callback runs once the deletion completes.
            GameDataManager.Instance.ClaimReward(
                messageData.RewardType, 
                messageData.RewardAmount, 
                -1, 
                string.Empty, 
                () =>
                {
                    FacebookManager.Instance.DeleteRequest(messageData.FacebookRequestId, new System.Action(() =>
                        {
                            if (callback != null)
                            {
                                callback();
                            }
                        }), errorCallback);
                    GameDataManager.Instance.LocalMessages.Remove(messageData);    
                },
                () =>
                {
                    if (errorCallback != null)
                    {
                        errorCallback();
                    }
                });

        }
        else if(messageData.BelviniaMessageDataType == BelviniaMessageData.BelviniaMessageType.RewardWithThanks)
        {
            // Same as Reward, except that after the deletion a reward is sent back, and the
            // original callbacks are handed to that send. Success is therefore reported only after
            // the return send.
            GameDataManager.Instance.ClaimReward(
                messageData.RewardType, 
                messageData.RewardAmount, 
                -1, 
                string.Empty, 
                () =>
                {
                    FacebookManager.Instance.DeleteRequest(messageData.FacebookRequestId, new System.Action(() =>
                        {
                            FacebookManager.Instance.SendReward(messageData, callback, errorCallback, true, true);    
                        }), errorCallback);
                    GameDataManager.Instance.LocalMessages.Remove(messageData);    
                },
                () =>
                {
                    if (errorCallback != null)
                    {
                        errorCallback();
                    }
                });
        }
        else if(messageData.BelviniaMessageDataType == BelviniaMessageData.BelviniaMessageType.OvertakeNotification)
        {
	        // While a tournament is being played, a warning popup asks the player to confirm
	        // leaving, because the energy already spent is lost. The challenge starts only from
	        // the confirm action; declining reports through the error callback.
	        if (GameDataManager.Instance.TournamentPlayed != null)
	        {
				MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);

				// Relies on the popup just pushed being the current one, hence the cast right
				// after the push.
				MenuPopup_Notification popup_Notification = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
				popup_Notification.SetNotificationPopup(MenuPopup_Notification.NotificationType.Warning, Localization.Get("LEAVING"),
					Localization.Get("LOSE_SPENT_ENERGY"), () =>
					{
						PlayChallengeFriend(messageData, callback, errorCallback);
					}, errorCallback, MenuPopup_Notification.ImageToDisplayType.None, true, string.Empty, string.Empty, false, null);
			}
			else
			{
				PlayChallengeFriend(messageData, callback, errorCallback);	
			}
        }
        else
        {
            // Any other type is only deleted, and it leaves LocalMessages only after the deletion
            // succeeds.
            Debug.LogWarning("Deleting unknown Facebook app request");

            FacebookManager.Instance.DeleteRequest(messageData.FacebookRequestId, new System.Action(() =>
                {
                    GameDataManager.Instance.LocalMessages.Remove(messageData); 

                    if (callback != null)
                    {
                        callback();
                    }
                }), errorCallback);
        }
    }

    /// <summary>
    /// Deletes the request first. Only inside the deletion's success does it report to callback and
    /// then send the player to the challenged stage, using RewardAmount as the key into Stages.
    /// </summary>
    private void PlayChallengeFriend(BelviniaMessageData messageData, System.Action callback, System.Action errorCallback)
    {
		FacebookManager.Instance.DeleteRequest(messageData.FacebookRequestId, new System.Action(() =>
			{
				GameDataManager.Instance.LocalMessages.Remove(messageData); 

				if(callback != null)
				{
					callback();
				}

				// Finds the race that owns the stage. Find returns null when no race matches.
				RaceData raceToPlay = GameDataManager.Instance.Races.Find(x => x.RaceStaticData.Id == GameDataManager.Instance.Stages[messageData.RewardAmount].StageStaticData.RaceId);

				// An unlocked race costs solo energy before play. If spending fails, the empty
				// failure handler leaves the player on this screen.
				if(raceToPlay != null && !raceToPlay.Locked)
				{
					GameDataManager.Instance.PlayerData.SpendEnergy(GameDataManager.Instance.EconomyData.SoloPlayEnergyCost,
						() =>
						{							
							// Clearing TournamentPlayed makes the stage count as solo play rather
							// than part of a tournament.
							GameDataManager.Instance.TournamentPlayed = null;
							GameDataManager.Instance.SelectedStage = GameDataManager.Instance.Stages[messageData.RewardAmount];
							MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.TrialGameplay, false);
						}, () =>
						{
						});
				}
				else
				{
					// Reached when the race is missing or locked. SelectedRace may then be null
					// when SoloMode opens.
					GameDataManager.Instance.TournamentPlayed = null;
					GameDataManager.Instance.SelectedRace = raceToPlay;
					MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.SoloMode, false);
				}
			}), errorCallback);
    }

    /// <summary>
    /// Same refresh as on display, with a click sound first.
    /// </summary>
    public void RefreshMessages()
    {
        AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default, false);
        DoRefreshMessages();
    }

    private void DoRefreshMessages()
    {
        // The popup is popped on every path below, including both failure callbacks. If fetching
        // app requests fails, the list is not reloaded even though the server call succeeded.
        MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);

        BelviniaManager.Instance.GetMyMessages(new System.Action<List<BelviniaMessageData>>((List<BelviniaMessageData> messages) => 
            {
                // App requests are fetched only when logged in to Facebook and the Facebook
                // feature is enabled. Otherwise the list reloads straight after the server answer.
                if(FacebookManager.Instance.IsLoggedIn && BelviniaManager.Instance.FacebookEnabled)
                {
                    FacebookManager.Instance.GetAppRequests(new System.Action(() =>
                        {
                            LoadMessages();
                            MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                        }), new System.Action(() =>
                        {
                            MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                        }));
                }
                else
                {
                    LoadMessages();
                    MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                }
            }),
            new System.Action(() =>
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
            }));
    }

    public void SendTestMessage()
    {
    }

    /// <summary>
    /// Plays the rummaging sound and pushes the Options popup on top of this screen.
    /// </summary>
    public void OptionButtonClicked()
    {
        AudioManager.Instance.PlaySound(AudioManager.SoundKey.Rumaging, false);
        MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Options);
    }

    /// <summary>
    /// The button handlers here and below play the default sound and open a localized URL in the
    /// in-game web view.
    /// </summary>
    public void SelroLorButtonClicked()
    {
        AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default, false);
        WebViewManager.Instance.LoadUrl(Localization.Get("HTTP_LINK_SELROLOR"));
    }

    public void OtherGamesButtonClicked()
    {
        AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default, false);
        WebViewManager.Instance.LoadUrl(Localization.Get("HTTP_LINK_MORE_GAMES_ANDROID"));
    }

    public void HelpClicked()
    {
        AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default, false);
        WebViewManager.Instance.LoadUrl(Localization.Get("HTTP_LINK_HELP"));
    }

    /// <summary>
    /// Opens the coupon screen directly and, unlike the other buttons, plays no sound.
    /// </summary>
    public void CouponButtonClicked()
    {
        MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.RedeemCoupon, false);
    }
}
