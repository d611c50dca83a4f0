/*
 * Drives the race selection screen. Start fills the carousel from GameDataManager.Races, moves it
 * to the selected race, syncs the trophy, unlock and top and bottom bars, then subscribes to
 * carousel start and stop events. Each stop refreshes trophies, camera and bar modes for the race
 * now current, and each start plays the losing-focus animation on the current lane. Leaving
 * through back or select writes the carousel's race into SelectedRace. The invite path saves
 * invited Facebook ids and unlocks a new race when at least one id is new.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using UnityEngine.UI;
using Facebook.MiniJSON;
using Belvinia.Entities;

public class RaceSelectionController : MonoBehaviour
{
    public Carousel carousel;
    public RaceCarouselFiller carouselFiller;
    public CameraEarthViewRotation earth;
    public RaceSelectionTrophyBar trophies;
    public RaceSelectionTopBarUnlock unlockBar;
    public RaceSelectionBotBarController botBar;
    public RaceSelectionTopBarController topBar;
    public bool useBreadcrumbs;

    /// <summary>
    /// Keeps the running leave coroutine so a second select does not start another. Nothing resets
    /// it, so later selects on this instance only log a warning.
    /// </summary>
    Coroutine leavingScreenCoroutine;
    /// <summary>
    /// False until the first CarouselStopped call, which passes the extra true flag to the camera;
    /// later calls leave it out.
    /// </summary>
    bool firstInitDone;

    public void OnBackButtonClicked()
    {
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default);
        OnLeavingScreen();
        MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.HubMain);
    }

    public void OnLeavingScreen()
    {
        Debug.Log("OnLeavingScreen()");
        if (Singleton<GameDataManager>.Instance != null && Singleton<GameDataManager>.Instance.PlayerData != null)
        {
            // Carousel indexes match Races because Start populates the filler from that same list
            // in order.
            Singleton<GameDataManager>.Instance.SelectedRace = Singleton<GameDataManager>.Instance.Races[carousel.GetActualElementIndex()];
        }
    }

    public void OnSelectButtonClick()
    {
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default);
        Debug.Log("OnSelectButtonClick");
        int currentRaceIndex = carousel.GetActualElementIndex();
        RaceData currentSelectedRaceData = carouselFiller.GetRaceSelectionInfoAtIndex(currentRaceIndex);

        // A locked race is only logged, and no navigation happens.
        if (!currentSelectedRaceData.Locked)
        {
            if (Singleton<GameDataManager>.Instance != null && Singleton<GameDataManager>.Instance.PlayerData != null)
            {
                if (leavingScreenCoroutine == null)
                    leavingScreenCoroutine = StartCoroutine(LeaveScreenCoroutine());
                else
                    Debug.LogWarning("LeavingScreenCoroutine already running");
            }
        }
        else
        {
            Debug.LogError("raceLocked !");
        }
    }

    IEnumerator LeaveScreenCoroutine()
    {
        OnLeavingScreen();
        // SelectedRace is stored first; the tutorial step and screen change run one frame later.
        yield return null;

        // The help manager is told about the click only during the two gameplay tutorial steps.
        if (Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.GamePlay_1 || Singleton<GameDataManager>.Instance.PlayerData.TutorialProgression == (int)PlayerData.TutorialState.GamePlay_2)
        {
            HelpManager.Instance.TutoClicked();
        }

        MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.SoloModeStageSelection, useBreadcrumbs);
    }

    void Start()
    {
        if (carousel != null)
        {
            if (Singleton<GameDataManager>.Instance != null && Singleton<GameDataManager>.Instance.PlayerData != null)
            {
                // MaxRaceId indexes Races directly, and that race's remaining unlock time drives
                // the unlock bar's day count.
                RaceData currentLockRace = Singleton<GameDataManager>.Instance.Races[Singleton<GameDataManager>.Instance.PlayerData.MaxRaceId];
                int currentIndex = Singleton<GameDataManager>.Instance.Races.IndexOf(Singleton<GameDataManager>.Instance.SelectedRace);

                carouselFiller.PopulateWithData(new ArrayList(Singleton<GameDataManager>.Instance.Races));

                // Adding 1 counts a partial day as a whole one: 0 days 5 hours shows 1, and 2 days
                // 1 hour shows 3.
                unlockBar.SetDaysToUnlock(currentLockRace.TimeLeftToUnlock().Days + 1);
                unlockBar.SetNumberOfFriends();

                RaceData selectedRace = Singleton<GameDataManager>.Instance.SelectedRace;
                carousel.SetCarouselToIndex(currentIndex);

                // Called directly so the starting race's UI is set without waiting for a carousel
                // event; this first call is also where firstInitDone becomes true.
                CarouselStopped();

                // Uses the same three-way choice as CarouselStopped: locked with no time left,
                // locked but counting down, or unlocked.
                if (selectedRace.Locked)
                {
                    if (selectedRace.TimeLeftToUnlock() == TimeSpan.Zero)
                    {
                        topBar.ChangeBarToMode(RaceSelectionTopBarController.RaceSelectionTopBarState.RaceLocked);
                    }
                    else
                    {
                        topBar.ChangeBarToMode(RaceSelectionTopBarController.RaceSelectionTopBarState.RaceUnlocking);
                    }
                }
                else
                {
                    topBar.ChangeBarToMode(RaceSelectionTopBarController.RaceSelectionTopBarState.RaceUnlocked);
                }

                botBar.ChangeBarToMode(selectedRace.Locked);
            }

            // Subscribed after the manual sync, even when game data is missing; OnDestroy removes
            // both handlers.
            carousel.OnCarouselStop += this.CarouselStopped;
            carousel.OnCarouselStart += this.CarouselStarted;
        }
    }

    void OnDestroy()
    {
        if (carousel != null)
        {
            carousel.OnCarouselStop -= this.CarouselStopped;
            carousel.OnCarouselStart -= this.CarouselStarted;
        }
    }

    private void CarouselStopped()
    {
        int currentRaceIndex = carousel.GetActualElementIndex();
        RaceData currentSelectedRaceData = carouselFiller.GetRaceSelectionInfoAtIndex(currentRaceIndex);

        // Play animation on current lane
        RaceSelectionLane previousLane = null;

        // The lane slot may be null, and then only the focus animation is skipped; trophies,
        // camera and bars still update.
        if (carousel.carouselArray[currentRaceIndex] != null)
        {
            previousLane = carousel.carouselArray[currentRaceIndex].GetComponent<RaceSelectionLane>();
        }

        if (previousLane != null)
        {
            previousLane.PlayFocusAnimation();
        }

        {
            trophies.SetBronze(currentSelectedRaceData.BronzeTrophies);
            trophies.SetSilver(currentSelectedRaceData.SilverTrophies);
            trophies.SetGold(currentSelectedRaceData.GoldTrophies);

            if (firstInitDone)
            {
                earth.SetCameraSpheralPosition(1, currentSelectedRaceData.RaceStaticData.Longitude, currentSelectedRaceData.RaceStaticData.Latitude);
            }
            else
            {
                earth.SetCameraSpheralPosition(1, currentSelectedRaceData.RaceStaticData.Longitude, currentSelectedRaceData.RaceStaticData.Latitude, true);
                firstInitDone = true;
            }

            botBar.ChangeBarToMode(currentSelectedRaceData.Locked);

            if (currentSelectedRaceData.Locked)
            {
                // A locked race with no time left shows the locked top bar and disables the bottom
                // bar. One still counting down shows the unlocking bar and enables it.
                if (currentSelectedRaceData.TimeLeftToUnlock() == TimeSpan.Zero)
                {
                    topBar.ChangeBarToMode(RaceSelectionTopBarController.RaceSelectionTopBarState.RaceLocked);
                    botBar.Disable();
                }
                else
                {
                    topBar.ChangeBarToMode(RaceSelectionTopBarController.RaceSelectionTopBarState.RaceUnlocking);
                    botBar.Enable();
                }
            }
            else
            {
                topBar.ChangeBarToMode(RaceSelectionTopBarController.RaceSelectionTopBarState.RaceUnlocked);
            }
        }
    }

    private void CarouselStarted()
    {
        int currentRaceIndex = carousel.GetActualElementIndex();

        RaceSelectionLane previousLane = carousel.carouselArray[currentRaceIndex].GetComponent<RaceSelectionLane>();

        if (previousLane != null)
        {
            previousLane.PlayLosingFocusAnimation();
        }
    }

    // Race unlock related
    private void OnFriendsInvited(List<object> friends)
    {
        // The saved id set is loaded first so new invites can be compared against all earlier
        // ones.
        HashSet<string> currentInvitedFriends = SaveLoadManager.Instance.GetStringSet(SaveLoadManager.SaveDataKey.InvitedFriends);

        // A null or empty result means nobody was invited, so an error notification is shown and
        // nothing is saved.
        if (friends == null || friends.Count == 0)
        {
            // We error if nobody has been invited
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
            MenuPopup_Notification notif = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
            notif.SetNotificationPopup(MenuPopup_Notification.NotificationType.Information, Localization.Get("INVITE_ERROR_TITLE"),
                                       Localization.Get("INVITE_ERROR_NO_FRIEND_MESSAGE"), null, null, MenuPopup_Notification.ImageToDisplayType.None, true);
        }
        else
        {
            // This array contains facebook ids of the invited friends
            bool oneNew = false;
            // Null entries are skipped. oneNew becomes true when any id is missing from the saved
            // set, and the union of old and new ids is saved either way.
            for (Int32 i = 0; i < friends.Count; i++)
            {
                String friendFacebookId = (String)friends[i];

                if (friendFacebookId != null && !currentInvitedFriends.Contains(friendFacebookId))
                    oneNew = true;

                if (friendFacebookId != null)
                    currentInvitedFriends.Add(friendFacebookId);
            }

            SaveLoadManager.Instance.SetStringSet(SaveLoadManager.SaveDataKey.InvitedFriends, currentInvitedFriends);

            // Only a previously unseen friend unlocks a race; re-inviting known friends shows the
            // same-friend notification.
            if (oneNew)
            {
                //success
                Singleton<GameDataManager>.Instance.UnlockNewRace();
            }
            else
            {
                MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
                MenuPopup_Notification notif = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
                notif.SetNotificationPopup(MenuPopup_Notification.NotificationType.Information, Localization.Get("INVITE_ERROR_TITLE"),
                                           Localization.Get("INVITE_ERROR_SAME_FRIEND_MESSAGE"), null, null, MenuPopup_Notification.ImageToDisplayType.None, true);
            }
        }
    }

    public void FriendUnlockClicked()
    {
        // When already logged in, invite directly. Otherwise log in behind a Loading popup, invite
        // on success, and only remove the popup on failure.
        if (Singleton<BelviniaManager>.Instance.FacebookEnabled && Singleton<FacebookManager>.Instance.IsLoggedIn)
        {
            Singleton<FacebookManager>.Instance.InviteFriends(OnFriendsInvited, null, null, "selection");
        }
        else
        {
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
            Singleton<BelviniaManager>.Instance.EnableFacebookLogin(
                () =>
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                Singleton<FacebookManager>.Instance.InviteFriends(OnFriendsInvited, null, null, "selection");
            },
                () =>
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
            });
        }
    }
}
