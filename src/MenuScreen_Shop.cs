/*
 * Drives the shop screen. The selected tab lives in the static shopType, LoadShop fills
 * ShopViewPopulator with the pack, coin or gem packages for that tab, and Start builds the daily
 * offer view. ShopViewPopulator reads the same static field to decide how to bind each cell, so
 * shopType must be set before LoadShop runs. The gems tab depends on IAPManager.BillingSupported.
 * When billing is off and the player is not signed in to Social, LoadShop signs in and then
 * subscribes to three GoogleIABManager events. The first handler to fire detaches all three, then
 * either reports an error or reloads the screen one second later.
 */
using System.Collections;
using System.Collections.Generic;
using Belvinia.Entities;
using UnityEngine;

public class MenuScreen_Shop : MenuScreen
{
    public enum ShopType
    {
        PACKS,
        COINS,
        GEMS,
    }

    public ShopViewPopulator ShopViewPopulator;

    public GameObject DailyOfferViewPrefab;

    public RectTransform DailyOfferContainer;

    static private MenuScreen_Shop _instance;
    /// <summary>
    /// The field is static so ShopViewPopulator can read it without a screen reference. It outlives
    /// any single screen, and Start resets it so each new shop opens on packs.
    /// </summary>
    public static ShopType shopType = ShopType.PACKS;

    private GameObject dailyOffer;

    private List<IAPPackage> coinsPackages;

    private List<IAPPackage> gachasPackages;

    /// <summary>
    /// Builds the daily offer view once under DailyOfferContainer; passing false to SetParent makes
    /// it adopt the container's layout instead of keeping its world position. The offer is shown
    /// only when IAPManager holds store info for the daily deal key, because SetIAP needs that
    /// product.
    /// </summary>
    private void Start()
    {
        shopType = ShopType.PACKS;
        this.dailyOffer = Instantiate(this.DailyOfferViewPrefab);
        RectTransform rect = this.dailyOffer.GetComponent<RectTransform>();
        rect.SetParent(this.DailyOfferContainer, false);
        DailyOfferView dailyOfferView = dailyOffer.GetComponent<DailyOfferView>();
        IAPPackage dailyDeal = IAPManager.Instance.GetDailyDealPackage();
        if (IAPManager.Instance.IAPPackageDictionary.ContainsKey(dailyDeal))
        {
            dailyOfferView.SetIAP(dailyDeal, IAPManager.Instance.IAPPackageDictionary[dailyDeal]);
            dailyOfferView.gameObject.SetActive(true);
        }
        else
        {
            dailyOfferView.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The GoogleIABManager events are static and would otherwise keep a reference to this
    /// destroyed screen. Removing a handler that was never added is a no-op in C#, so this is
    /// harmless when no sign-in took place.
    /// </summary>
    private void OnDestroy()
    {
        GoogleIABManager.billingNotSupportedEvent -= this.BillingNotSupported;
        GoogleIABManager.queryInventoryFailedEvent -= this.BillingNotSupported;
        GoogleIABManager.queryInventorySucceededEvent -= this.BillingSupported;
    }

    public void LoadShop()
    {
        Debug.Log("Load shop type " + shopType);
        switch (shopType)
        {
            case ShopType.GEMS:
                {
                    if (IAPManager.Instance.BillingSupported)
                    {
                        this.ShopViewPopulator.PopulateWithList(new ArrayList(IAPManager.Instance.GetGemsPackages()));
                    }
                    else if (Social.Active.localUser == null || !Social.Active.localUser.authenticated)
                    {
                        MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);

                        // Both callbacks first pop the Loading popup pushed above. On success, the
                        // billing handlers are subscribed and the list waits for a store event
                        // instead of loading now. On failure, the store-connection error is shown.
                        AchievementsManager.Instance.AuthenticateToSocialAPI(
                                                            () =>
                                                            {
                                                                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);

                                                                GoogleIABManager.billingNotSupportedEvent += this.BillingNotSupported;
                                                                GoogleIABManager.queryInventoryFailedEvent += this.BillingNotSupported;
                                                                GoogleIABManager.queryInventorySucceededEvent += this.BillingSupported;
                                                            }
                                                            ,
                                                            () =>
                                                            {
                                                                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);

                                                                MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
                                                                // The cast holds only because the notification just
                                                                // pushed is now the current popup.
                                                                MenuPopup_Notification menuPopup_Notification = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
                                                                menuPopup_Notification.SetNotificationPopup(MenuPopup_Notification.NotificationType.Error, Localization.Get("STORE_CONNECTION_FAILED _TITLE"), Localization.Get("STORE_CONNECTION_FAILED _DESC"), null, null, MenuPopup_Notification.ImageToDisplayType.None);
                                                            });
                    }
                    break;
                }
            case ShopType.COINS:
                {
                    this.ShopViewPopulator.PopulateWithList(new ArrayList(BelviniaManager.Instance.GetCoinsPackages()));
                    break;
                }
            case ShopType.PACKS:
                {
                    this.ShopViewPopulator.PopulateWithList(new ArrayList(BelviniaManager.Instance.GetGachaPackages()));
                    break;
                }
        }
    }

    /// <summary>
    /// Handles both billing-unsupported and inventory-query failure. It detaches all three handlers
    /// first, so a later event cannot show a second error or start a refresh.
    /// </summary>
    public void BillingNotSupported(string obj)
    {
        GoogleIABManager.billingNotSupportedEvent -= this.BillingNotSupported;
        GoogleIABManager.queryInventoryFailedEvent -= this.BillingNotSupported;
        GoogleIABManager.queryInventorySucceededEvent -= this.BillingSupported;

        MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
        MenuPopup_Notification menuPopup_Notification = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
        menuPopup_Notification.SetNotificationPopup(MenuPopup_Notification.NotificationType.Error, Localization.Get("STORE_CONNECTION_FAILED _TITLE"), Localization.Get("STORE_CONNECTION_FAILED _DESC"), null, null, MenuPopup_Notification.ImageToDisplayType.None);
    }

    public void BillingSupported(List<GooglePurchase> arg1, List<GoogleSkuInfo> arg2)
    {
        GoogleIABManager.billingNotSupportedEvent -= this.BillingNotSupported;
        GoogleIABManager.queryInventoryFailedEvent -= this.BillingNotSupported;
        GoogleIABManager.queryInventorySucceededEvent -= this.BillingSupported;

        // Invoke looks up RefreshShop by name after one second, so renaming that method silently
        // stops the refresh.
        this.Invoke("RefreshShop", 1);
    }

    /// <summary>
    /// Reruns LoadShop for the current tab and rebinds the daily offer, whose visibility can change
    /// if product info for the daily deal is now present.
    /// </summary>
    private void RefreshShop()
    {
        this.LoadShop();

        if (this.dailyOffer != null)
        {
            DailyOfferView dailyOfferView = dailyOffer.GetComponent<DailyOfferView>();
            IAPPackage dailyDeal = IAPManager.Instance.GetDailyDealPackage();
            if (IAPManager.Instance.IAPPackageDictionary.ContainsKey(dailyDeal))
            {
                dailyOfferView.SetIAP(dailyDeal, IAPManager.Instance.IAPPackageDictionary[dailyDeal]);
                dailyOfferView.gameObject.SetActive(true);
            }
            else
            {
                dailyOfferView.gameObject.SetActive(false);
            }
        }
    }

    static public MenuScreen_Shop instance
    {
        private set { _instance = value; }
        get { return _instance; }
    }

    /// <summary>
    /// The first enabled shop becomes the static instance. OnDisable clears it only when this
    /// screen holds it, so a second screen cannot unset the first.
    /// </summary>
    public void OnEnable()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    public void OnDisable()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    #region shop related screen interface

    /// <summary>
    /// Does nothing when the tab is already selected. The static field is set before loading
    /// because cells read it while being populated.
    /// </summary>
    public void ChangeShopToType(ShopType newShopType)
    {
        if (newShopType != shopType)
        {
            shopType = newShopType;
            this.LoadShop();
            this.ShowShopInstantly(shopType);
        }
    }

    public void ShowShopInstantly(ShopType expectedShopType)
    {
        this.LoadShop();
    }

    #endregion // shop related screen interface

    #region inherited from menuScreen

    /// <summary>
    /// The rest of the body runs one frame after display starts. The top bar is hidden only when
    /// the previous screen was Login.
    /// </summary>
    protected override IEnumerator InternalAnimationToDisplay()
    {
        yield return null;

        if (MenusScreensManager.Instance.PreviousScreen == MenuScreenType.Login)
        {
            MenuTopBar.ShowTopBar(false);
        }

        this.ShowShopInstantly(shopType);
    }

    protected override IEnumerator InternalAnimationFromDisplay()
    {
        yield return null;
    }

    #endregion // inherited from menuScreen

    #region unity callback for the screen btn

    /// <summary>
    /// Each tab button reloads only on an actual change, so repeated taps do not rebuild the list.
    /// </summary>
    public void GemButtonClicked()
    {
        if (shopType != ShopType.GEMS)
        {
            shopType = ShopType.GEMS;
            this.LoadShop();
        }
    }

    public void CoinButtonClicked()
    {
        if (shopType != ShopType.COINS)
        {
            shopType = ShopType.COINS;
            this.LoadShop();
        }
    }

    public void GachaButtonClicked()
    {
        if (shopType != ShopType.PACKS)
        {
            shopType = ShopType.PACKS;
            this.LoadShop();
        }
    }

    #endregion // unity callback for the screen btn
}
