/*
 * Solo-mode screen where races are picked on a carousel over a 3D globe. When the screen is shown,
 * the globe is detached and activated, and a 3D line is created between two transforms; Update
 * redraws the line each frame once initDone is set. When the carousel starts moving, the race name
 * and line are hidden; when it stops, the selected race's name is written and a timer starts.
 * Update brings both back after raceSelecController.earth.transitionDuration has passed.
 * UnlockWithIAPClicked unlocks a race for free, buys it, or authenticates first and waits for a
 * billing inventory event before buying.
 */
using UnityEngine;
using System.Collections;
using Belvinia.Entities;
using Vectrosity;

public class MenuScreen_SoloMode : MenuScreen
{
    public GameObject worldGlobe;
    public GameObject selectionTrail;

    public UnityEngine.UI.Text raceNameDisplay;
    public Transform lineStartingPoint;
    public Transform lineEndingPoint;
    public Material lineMaterial;

    public Carousel carousel;
    public RaceCarouselFiller filler;
    RaceSelectionController raceSelecController;
    VectorLine line3D;
    /// <summary>
    /// Update and the carousel handlers check this before touching line3D, so carousel events that
    /// arrive before display skip the line.
    /// </summary>
    bool initDone;

    /// <summary>
    /// These hold a pending re-show of the race name and line, and the Time.time at which the
    /// carousel stopped.
    /// </summary>
    bool shouldReactivate;
    float whenDeactivated;

    protected override IEnumerator InternalAnimationToDisplay()
    {
        Singleton<GameDataManager>.Instance.CheckIAPUnlock();
        if (worldGlobe != null)
        {
            // The globe is unparented while shown; InternalAnimationFromDisplay deactivates it and
            // puts it back under this screen.
            worldGlobe.transform.SetParent(null);
            worldGlobe.SetActive(true);
            if (selectionTrail != null)
            {
                selectionTrail.SetActive(true);
            }
        }

        Vector3[] linePoints ={
            lineStartingPoint.position,
            lineEndingPoint.position
        };

        //Setup for the line to be drawn using the camera of the globe
        VectorLine.SetCamera3D(worldGlobe.GetComponentInChildren<Camera>());
        // The line has two points and width 5; its point positions are overwritten every frame in
        // Update.
        line3D = new VectorLine("3DLine", linePoints, null, 5);
        line3D.SetColor(new Color(1, 0.35f, 0.35f));
        VectorLine.canvas3D.gameObject.layer = 0; //let layers to 0 (Default) to make it work.
        initDone = true;
        yield return null;

        base.InternalAnimationToDisplay();
        yield break;
    }

    protected override IEnumerator InternalAnimationFromDisplay()
    {
        base.InternalAnimationFromDisplay();
        yield return null;

        if (worldGlobe != null)
        {
            worldGlobe.SetActive(false);
            worldGlobe.transform.SetParent(this.transform);
        }
        yield return null;
    }

    void Awake()
    {
        // The selection trail starts hidden and is enabled only when the screen is displayed with
        // a globe.
        selectionTrail.SetActive(false);
    }

    // Use this for initialization
    void Start()
    {
        if (carousel == null || filler == null)
        {
            Debug.LogError("carousel || filler || trophyBar == null");
        }
        else
        {
            carousel.OnCarouselStart += OnCarouselStart;
            carousel.OnCarouselStop += OnCarouselStop;
            carousel.onInitDone += OnCarouselInitDone;

            Singleton<GameDataManager>.Instance.NewRaceUnlockedEvent += RefreshCarousel;
        }

        raceSelecController = GetComponent<RaceSelectionController>();
    }

    void OnCarouselStart()
    {
        raceNameDisplay.transform.parent.gameObject.SetActive(false);
        if (initDone)
        {
            line3D.active = false;
        }
    }

    void OnCarouselStop()
    {
        // The name comes from the filler's RaceData at the carousel's current index.
        raceNameDisplay.text = filler.GetRaceSelectionInfoAtIndex(carousel.GetActualElementIndex()).RaceStaticData.RaceName;
        shouldReactivate = true;
        // The delay is measured from here. For example, with transitionDuration 1 and a stop at
        // time 10.0, the name and line return on the first frame after 11.0.
        whenDeactivated = Time.time;
    }

    void OnCarouselInitDone()
    {
        // Unsubscribes itself, so this handler runs at most once.
        carousel.onInitDone -= OnCarouselInitDone;
    }

    protected override void Update()
    {
        base.Update();
        if (initDone)
        {
            // The endpoints follow the two transforms each frame, so the line tracks them as they
            // move.
            line3D.points3[0] = lineStartingPoint.position;
            line3D.points3[1] = lineEndingPoint.position;
            line3D.Draw3D();
        }
        if(shouldReactivate && Time.time - whenDeactivated > raceSelecController.earth.transitionDuration)
        {
            raceNameDisplay.transform.parent.gameObject.SetActive(true);
            if (initDone)
                line3D.active = true;
            shouldReactivate = false;
        }
    }

    public void UnlockWithIAPClicked()
    {
        // With MaxRaceId 1, the next race is unlocked without a purchase.
        if (Singleton<GameDataManager>.Instance.PlayerData.MaxRaceId == 1)
        {
            Singleton<GameDataManager>.Instance.UnlockNewRace();
            Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.MenuSpend);
        }
        else if (Singleton<IAPManager>.Instance.BillingSupported)
        {
            // With billing available, the race-unlock package is bought directly when one exists.
            IAPPackage iapPackage = Singleton<IAPManager>.Instance.GetRaceUnlockIAP();
            if (Singleton<IAPManager>.Instance.GetRaceUnlockIAP() != null)
            {
                Singleton<IAPManager>.Instance.Purchase(iapPackage);
                Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.MenuSpend);
            }
        }
        else
        {
            // Without billing support, the user is authenticated first; an already authenticated
            // user gets no action here.
            if(UnityEngine.Social.Active.localUser == null || UnityEngine.Social.Active.localUser.authenticated == false)
            {
                MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);

                Singleton<AchievementsManager>.Instance.AuthenticateToSocialAPI(() =>
                {
                    MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);

                    // After authentication, the handlers wait for the billing plugin's inventory
                    // result; whichever arrives first removes all three subscriptions.
                    GoogleIABManager.billingNotSupportedEvent += BillingNotSupported;
                    GoogleIABManager.queryInventoryFailedEvent += BillingNotSupported;
                    GoogleIABManager.queryInventorySucceededEvent += BillingSupported;
                },
                () =>
                {
                    MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                    MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);

                    // The cast relies on the notification popup just pushed being the current one.
                    MenuPopup_Notification popup = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();

                    popup.SetNotificationPopup(MenuPopup_Notification.NotificationType.Error,
                                               Localization.Get("STORE_CONNECTION_FAILED _TITLE"),
                                               Localization.Get("STORE_CONNECTION_FAILED _DESC"),
                                               null,
                                               () =>
                                               {

                                               },
                                              MenuPopup_Notification.ImageToDisplayType.None);
                });
            }
        }
    }

	public void BillingNotSupported(string obj)
	{
		// All three handlers are removed here and in BillingSupported, so only the first inventory
		// outcome is acted on.
		GoogleIABManager.billingNotSupportedEvent -= BillingNotSupported;
		GoogleIABManager.queryInventoryFailedEvent -= BillingNotSupported;
		GoogleIABManager.queryInventorySucceededEvent -= BillingSupported;

		MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);

		MenuPopup_Notification popup = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();

		popup.SetNotificationPopup(MenuPopup_Notification.NotificationType.Error,
								   Localization.Get("STORE_CONNECTION_FAILED _TITLE"),
								   Localization.Get("STORE_CONNECTION_FAILED _DESC"),
								   null,
								   null,
								  MenuPopup_Notification.ImageToDisplayType.None);
	}

    public void BillingSupported(System.Collections.Generic.List<GooglePurchase> arg1, System.Collections.Generic.List<GoogleSkuInfo> arg2)
    {
        GoogleIABManager.billingNotSupportedEvent -= BillingNotSupported;
        GoogleIABManager.queryInventoryFailedEvent -= BillingNotSupported;
        GoogleIABManager.queryInventorySucceededEvent -= BillingSupported;

        // Invoke calls DelayedBuyIAP by name one second later, and that method makes the purchase.
        Invoke("DelayedBuyIAP", 1);
    }

    void DelayedBuyIAP()
    {
        IAPPackage iapPackage = Singleton<IAPManager>.Instance.GetRaceUnlockIAP();
        if (Singleton<IAPManager>.Instance.GetRaceUnlockIAP() != null)
        {
            Singleton<IAPManager>.Instance.Purchase(iapPackage);
            Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.MenuSpend);
        }
    }

    public override void BackButtonClicked()
    {
        // Back leads to the main hub only when the popup manager allows back handling.
        if (MenusPopupsManager.Instance.CanComputeMenuBackButton())
            MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.HubMain);
    }

    void OnDestroy()
    {
        // Guarded against a missing GameDataManager instance during teardown.
        if (Singleton<GameDataManager>.Instance != null)
        {
            Singleton<GameDataManager>.Instance.NewRaceUnlockedEvent -= RefreshCarousel;
        }
        carousel.OnCarouselStart -= OnCarouselStart;
        carousel.OnCarouselStop -= OnCarouselStop;
        VectorLine.Destroy(ref line3D);

        // Also removes the billing handlers in case the screen is destroyed while waiting on an
        // inventory event.
        GoogleIABManager.billingNotSupportedEvent -= BillingNotSupported;
        GoogleIABManager.queryInventoryFailedEvent -= BillingNotSupported;
        GoogleIABManager.queryInventorySucceededEvent -= BillingSupported;
    }

    private void RefreshCarousel()
    {
        // Rebuilds the carousel lanes when GameDataManager reports a newly unlocked race.
        carousel.RefreshLanes();
    }
}
