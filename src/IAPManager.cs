/*
 * Drives Google Play in-app purchases for store packages that a game backend supplies. Init hooks
 * handlers onto GoogleIABManager events and then starts billing. Once billing is ready and
 * SynchronizePackages has stored the package list, an inventory query links each package to a
 * Google SKU by lowercased store ID and queues purchases still waiting to be handled. Purchase
 * opens the Google flow. Validate checks a signed purchase with IAPService and consumes it once
 * that succeeds. Pending purchases go through one at a time, and each successful consume starts
 * the next.
 */
using Belvinia.Services;
using Belvinia.Entities;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Singleton for the scene: most of its state is set by event handlers, and _googleCurrentSKU tells
/// Validate which SKU the current purchase data belongs to.
/// </summary>
public class IAPManager : Singleton<IAPManager>
{
    /// <summary>
    /// Packages from SynchronizePackages; null until that call, so the inventory and consume
    /// handlers depend on it having run.
    /// </summary>
    private List<IAPPackage>        iapPackages;
    private List<string>            iapPackagesLabels;
    /// <summary>
    /// Set by the IAPService.Start callbacks; its relation_id is passed to Buy or Validate.
    /// </summary>
    private IAPTransaction          _currentTransaction;

    // AppleIAP Parameters
    private string                  _appleIAPReceiptData;
    private string                  _appleCurrentTransactionID;

    // GoogleIAP Parameters
    private string                  _googleMessage;
    /// <summary>
    /// Raw purchase JSON and its signature, kept in fields so the async service callbacks in
    /// Validate can reach them.
    /// </summary>
    private string                  _googleSignature;
    private string                  _googleCurrentDeveloperPayload;
    /// <summary>
    /// Lowercased SKU of the purchase in progress; Purchase and the queue steps set it before
    /// Validate reads it.
    /// </summary>
    private string                  _googleCurrentSKU;

    private bool                    initialized;
    /// <summary>
    /// Google SKU info from the last inventory query, or an empty list; Purchase and Validate treat
    /// empty as no store connection.
    /// </summary>
    private List<GoogleSkuInfo>     products;
    /// <summary>
    /// Purchases waiting to be validated; the inventory handler replaces it, Validate can append to
    /// it, and the handlers take items from the front.
    /// </summary>
    private List<GooglePurchase>       ToValidateList = new List<GooglePurchase>();
    /// <summary>
    /// Set by the billing events; also cleared when an inventory query fails, which stops
    /// SynchronizePackages from querying again.
    /// </summary>
    public bool                     BillingSupported;
    /// <summary>
    /// Links each package to its Google SKU. Only the inventory handler writes it, adding or
    /// overwriting entries and never removing them.
    /// </summary>
    private Dictionary<IAPPackage, GoogleSkuInfo> iapPackageDictionary = new Dictionary<IAPPackage, GoogleSkuInfo>();

    /// <summary>
    /// Pairs with BillingSupported: whichever of the billing-ready event and SynchronizePackages
    /// happens second sends the inventory query.
    /// </summary>
    private bool                    packagesSynchronized;

    #region Properties

    /// <summary>
    /// Each of these three properties returns the service's shared instance on every access rather
    /// than caching it.
    /// </summary>
    public IIAPService IAPService
    {
        get { return Belvinia.Services.IAPService.Instance; }
    }

    public IResourcesService ResourcesService
    {
        get { return Belvinia.Services.ResourcesService.Instance; }
    }

    public IRelationsService RelationsService
    {
        get { return Belvinia.Services.RelationsService.Instance; }
    }

    public List<IAPPackage> IAPPackages
    {
        get { return iapPackages; }
    }

    public List<GoogleSkuInfo> Products
    {
        get { return products; }
    }

    public Dictionary<IAPPackage, GoogleSkuInfo> IAPPackageDictionary
    {
        get { return iapPackageDictionary; }
    }

    #endregion

    #region Private data
    /// <summary>
    /// Returns a new empty list, so "no products" is an empty list, not null.
    /// </summary>
    private static List<GoogleSkuInfo> _createDefaultGoogleSKUList()
    {
        List<GoogleSkuInfo> skuList = new List<GoogleSkuInfo>();
        return skuList;
    }
    #endregion

    #region Awake & Initialization
    public void Awake()
    {
        Init();
    }

    /// <summary>
    /// The flag makes repeated calls, such as Awake plus an explicit call, subscribe the handlers
    /// only once; a second subscription would run every handler twice.
    /// </summary>
    public void Init()
    {
        if (initialized == false)
        {
            initialized = true;
            initIAP();
        }
    }

    private void initIAP()
    {
        _initGoogleIAP();        
    }

    private void _initGoogleIAP()
    {
        // Starts with an empty product list so Purchase shows the connection error until inventory
        // arrives.
        products = _createDefaultGoogleSKUList();
        #region Billing Notifications
        // IABManager

        /// Invoked when in-app billing is ready after initialization.
        GoogleIABManager.billingSupportedEvent += () =>
            {
                Debug.Log("IAB Supported and Initialized");
                BillingSupported = true;
                // Queries inventory only if SynchronizePackages already ran; otherwise
                // SynchronizePackages sends the query itself.
                if (packagesSynchronized)
                {
                    List<string> productList = new List<string>();
                    foreach (var item in iapPackages)
                    {
                        // Store IDs are lowercased to match Google product IDs, for example
                        // "Pack_A" becomes "pack_a".
                        productList.Add(item.StoreID.ToLower());
                    }
                    GoogleIAB.queryInventory(productList.ToArray());
                }
            };

        /// Invoked when in-app billing is not supported after initialization.
        GoogleIABManager.billingNotSupportedEvent += (string obj) =>
            {
                BillingSupported = false;
                Debug.LogWarning(string.Format("IAB is not supported on your device: {0}", obj));
            };


        // Google IAB
        GoogleIABManager.queryInventorySucceededEvent += (List<GooglePurchase> arg1, List<GoogleSkuInfo> arg2) =>
            {
                // Replaces the product list with a fresh copy of the returned SKUs rather than
                // adding to the old one.
                products = _createDefaultGoogleSKUList();
                products.AddRange(arg2);
                StringBuilder belviniaProducts = new StringBuilder();
                StringBuilder googleProducts = new StringBuilder();
                foreach (var item in iapPackages)
                {
                    belviniaProducts.AppendFormat("{0}:{1}, ", item.label, item.StoreID);
                }
                foreach (var item in products)
                {
                    googleProducts.AppendFormat("{0}, ", item.productId);
                }

                // Pairs each returned SKU with every package whose lowercased StoreID equals its
                // productId; packages with no match get no dictionary entry.
                for (int i = 0; i < products.Count; i++)
                {
                    for (int j = 0; j < iapPackages.Count; j++)
                    {
                        if (products[i].productId == iapPackages[j].StoreID.ToLower())
                        {
                            iapPackageDictionary[iapPackages[j]] = products[i];
                        }
                    }

                }

                Debug.Log(string.Format("Received {0} products ({1}) from Belvinia and {2} products ({3}) from Google", iapPackages.Count, belviniaProducts.ToString(), products.Count, googleProducts.ToString()));
                Debug.Log("To Validate count : " + arg1.Count);
                // The inventory's unconsumed purchases become the queue. Only the first is
                // validated here; consumePurchaseSucceededEvent takes the next, so purchases are
                // handled one at a time.
                ToValidateList = arg1;
                if (ToValidateList.Count > 0)
                {
                    // Sets the current SKU before Validate, which uses it to find the package.
                    _googleCurrentSKU = ToValidateList[0].productId;
                    Validate(ToValidateList[0].originalJson, ToValidateList[0].signature);
                    // Removed only after Validate has started its requests for this entry.
                    ToValidateList.Remove(ToValidateList[0]);
                }
            };

        /// Invoked when product detail retrieval fails.
        GoogleIABManager.queryInventoryFailedEvent += (obj) =>
            {
                BillingSupported = false;
                // Clearing the products makes Purchase report a store connection failure.
                products = _createDefaultGoogleSKUList();
                Debug.Log(string.Format("Retrieving product list {0} failed", obj));
            };

        /// Invoked when purchase is complete and awaiting validation
        /// Purchase in this state may finish / consume immediate or call validateReceipt
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += Validate;


        /// Invoked when the purchase fail.
        /// string = message.
        /// int = response code.
        GoogleIABManager.purchaseFailedEvent += (arg1, arg2) =>
            {
                // Closes the loading popup that Purchase opened before showing the error.
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                Debug.Log(string.Format("Purchase failed. Message: {0}, response: {1}", arg1, arg2));

                MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
                MenuPopup_Notification menuPopupNotification = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
                menuPopupNotification.SetNotificationPopup(MenuPopup_Notification.NotificationType.Error, Localization.Get("IAP_FAILED_TITLE"), Localization.Get("IAP_FAILED_DESC"));
            };


        /// Invoked when consume purchase succeeds.
        GoogleIABManager.consumePurchaseSucceededEvent += (obj) =>
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);                
                Debug.Log(string.Format("Purchase: {0} consumed successfully", obj.productId));
                string text= string.Empty;
                // Compares the lowercased constant, as Google product IDs here are lowercase; the
                // race unlock gets its own success text.
                if (obj.productId == "IAP_CyclingStars_RaceEarlyUnlock".ToLower())
                {
                    text = Localization.Get("IAP_UNLOCK_SUCCESS_DESC");
                }
                else
                {
                     text =Localization.Get("IAP_SUCCESS_DESC");
                }

                
                MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
                MenuPopup_Notification menuPopupNotification = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
                // The callback passed to the notification tells GameDataManager which product was
                // consumed.
                menuPopupNotification.SetNotificationPopup(MenuPopup_Notification.NotificationType.Information, Localization.Get("IAP_SUCCESS_TITLE"), text, null, () => {
                    GameDataManager.Instance.CheckIAPTransaction(obj.productId);
                });

                // Check for other purchases to Validate
                if (ToValidateList.Count > 0)
                {
                    _googleCurrentSKU = ToValidateList[0].productId;
                    Validate(ToValidateList[0].originalJson, ToValidateList[0].signature);
                    ToValidateList.Remove(ToValidateList[0]);
                }
            };


        /// Invoked when consume purchase fails.
        /// String = message.
        GoogleIABManager.consumePurchaseFailedEvent += (arg) =>
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                Debug.Log(string.Format("Purchase failed. Message: {0}", arg));
                MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
                MenuPopup_Notification menuPopupNotification = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
                menuPopupNotification.SetNotificationPopup(MenuPopup_Notification.NotificationType.Error, Localization.Get("IAP_FAILED_TITLE"), Localization.Get("IAP_FAILED_DESC"));
            };
        #endregion

        // Runs after every handler is attached, so events raised by starting billing reach them.
        InitGoogleIAB();
    }

    public void InitGoogleIAB()
    {
        GoogleIAB.init("YOUR_GOOGLE_PLAY_LICENSE_KEY");
        // Signature checks are turned off in the plugin; purchases are checked through IAPService
        // in Validate instead.
        GoogleIAB.setAutoVerifySignatures(false);
        GoogleIAB.enableLogging(true);
    }
    #endregion

    /// <summary>
    /// Stores the packages and, if billing is already ready, queries their inventory at once;
    /// otherwise the billing-ready handler does it later.
    /// </summary>
    public void SynchronizePackages(IAPPackage[] packages)
    {
        Debug.Log("IAPManager SynchronizePackages");
        // Copies the array into a new list, so later changes to the caller's array don't affect
        // it.
        iapPackages = packages.ToList<IAPPackage>();
        iapPackagesLabels = new List<string>();

        if (BillingSupported)
        {
            List<string> productList = new List<string>();
            foreach (var item in iapPackages)
            {
                productList.Add(item.StoreID.ToLower());
            }
            GoogleIAB.queryInventory(productList.ToArray());
        }
        // Set after any query, so the billing-ready handler can send the query if billing was not
        // ready yet.
        packagesSynchronized = true;
    }

    /// <summary>
    /// A null package does nothing. With no product list it shows a connection error, and with a
    /// SKU Google did not return it shows a purchase error. Otherwise it opens the loading popup,
    /// which the purchase-failed, consume and Validate error handlers later close.
    /// </summary>
    public void Purchase(IAPPackage package)
    {
        if (package != null)
        {
            if (products == null || products.Count == 0)
            {
                MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
                MenuPopup_Notification menuPopupNotification = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
                menuPopupNotification.SetNotificationPopup(MenuPopup_Notification.NotificationType.Error, Localization.Get("STORE_CONNECTION_FAILED _TITLE"), Localization.Get("STORE_CONNECTION_FAILED _DESC"));
            }
            else if (products.Exists(x => x.productId == package.StoreID.ToLower()) == false)
            {
                Debug.LogWarning("Product is not configured in Google Play store");
                MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
                MenuPopup_Notification menuPopupNotification = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
                menuPopupNotification.SetNotificationPopup(MenuPopup_Notification.NotificationType.Error, Localization.Get("IAP_FAILED_TITLE"), Localization.Get("IAP_FAILED_DESC"));
            }
            else
            {
                MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
                // Stored so Validate, reached through purchaseCompleteAwaitingVerificationEvent,
                // knows which package the purchase is for.
                _googleCurrentSKU = package.StoreID.ToLower();
                GoogleIAB.purchaseProduct(_googleCurrentSKU);

            }
        }
    }

    /// <summary>
    /// arg1 is the purchase JSON and arg2 its signature. It finds the package for _googleCurrentSKU
    /// and then follows one of two server paths chosen by AddedValues.Count. It does nothing if no
    /// packages are synchronized yet.
    /// </summary>
    void Validate(string arg1, string arg2)
    {
        Debug.Log("Validating : " + _googleCurrentSKU);
        _googleMessage = arg1;
        _googleSignature = arg2;

        if (iapPackages != null)
        {
            IAPPackage currentPackage = null;
            foreach (var iap in iapPackages)
            {
                if (iap.StoreID.ToLower() == _googleCurrentSKU)
                {
                    currentPackage = iap;
                    break;
                }
            }
            // No package with this SKU: close the loading popup and report it.
            if (currentPackage == null)
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
                MenuPopup_Notification menuPopupNotification = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
                menuPopupNotification.SetNotificationPopup(MenuPopup_Notification.NotificationType.Error, Localization.Get("IAP_NOT_FOUND_TITLE"), Localization.Get("IAP_NOT_FOUND_DESC"));
                return;
            }

            Debug.Log("Package : " + currentPackage.ID + " " + currentPackage.AddedValues.Count);

            // The desired package is direct gems, consume it
            if (currentPackage.AddedValues.Count > 0)
            {
                GoogleSkuInfo product = null;

                // Without SKU info the price is unknown, so the purchase is rebuilt as a
                // GooglePurchase, added to the end of the queue for a later pass, and nothing else
                // happens now.
                if (products == null || products.Count == 0)
                {                    
                    Debug.Log("No products");
                    Dictionary<string, object> dico = new Dictionary<string, object>();
                    dico.Add("productId", _googleCurrentSKU);
                    dico.Add("originalJson", _googleMessage);
                    dico.Add("signature", _googleSignature);
                    ToValidateList.Add(new GooglePurchase(dico));
                    return;                    
                }
                else
                {
                    Debug.Log("Nb products : " + products.Count);
                    for (int i = 0; i < products.Count; i++)
                    {
                        if (products[i].productId == _googleCurrentSKU)
                        {
                            product = products[i];
                            break;
                        }
                    }

                    Debug.Log("Product : " + product);

                    // The SKU is missing from Google's list, so it can't be bought: report and
                    // stop.
                    if (product == null)
                    {
                        MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                        MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
                        MenuPopup_Notification menuPopupNotification = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
                        menuPopupNotification.SetNotificationPopup(MenuPopup_Notification.NotificationType.Error, Localization.Get("STORE PRODUCT NOT FOUND TITLE"), Localization.Get("STORE PRODUCT NOT FOUND DESCRIPTION"));

                        return;
                    }
                }

                // Start opens a server transaction. Buy then sends the purchase data, the
                // signature and Google's price string. The inventory is synchronized and loaded
                // into PlayerData before consumeProduct, so the Google purchase is consumed only
                // after the server has accepted it.
                IAPService.Start(currentPackage.id,
                    (transaction) =>
                    {
                        _currentTransaction = transaction;

                        IAPService.Buy(_currentTransaction.relation_id, _googleMessage, _googleSignature, product.price, (transaction2) =>
                        {
                            Debug.LogWarning("buy successful IAP = " + _googleCurrentSKU);
                            Singleton<BelviniaManager>.Instance.SynchronizeInventory(() =>
                            {
                                Singleton<GameDataManager>.Instance.PlayerData.LoadInfoFromServerInventory(Singleton<BelviniaManager>.Instance.CurrentInventory);
                                // The consume events then close the loading popup and show the
                                // result.
                                GoogleIAB.consumeProduct(product.productId);
                            }, null, false);
                        },
                        error =>
                        {
                            Debug.LogWarning(string.Format("Error buy for SKU {0}, error : {1}", _googleCurrentSKU, error.Message));
                            MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
                            MenuPopup_Notification menuPopupNotification = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
                            menuPopupNotification.SetNotificationPopup(MenuPopup_Notification.NotificationType.Error, Localization.Get("IAP_FAILED_TITLE"), Localization.Get("IAP_FAILED_DESC"));
                        });

                    },
                    error =>
                    {
                        MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                        MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
                        MenuPopup_Notification menuPopupNotification = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
                        menuPopupNotification.SetNotificationPopup(MenuPopup_Notification.NotificationType.Error, Localization.Get("IAP_FAILED_TITLE"), Localization.Get("IAP_FAILED_DESC"));
                    });
            }
            // IAP is a special offer, validate it against google before consuming it
            else
            {
                Debug.LogWarning("Validate for product = " + _googleCurrentSKU);
                // Packages without added values skip Buy: the server only validates the signed
                // purchase, and the product is then consumed.
                IAPService.Start(currentPackage.id,
                    (transaction) =>
                    {
                        _currentTransaction = transaction;

                        IAPService.Validate(_googleMessage, _googleSignature,
                            () =>
                            {
                                Debug.LogWarning("Validate successful IAP = " + _googleCurrentSKU);
                                // Consumes by _googleCurrentSKU, which still holds this SKU as
                                // long as no other purchase has started since Validate was called.
                                GoogleIAB.consumeProduct(_googleCurrentSKU);
                                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                            },
                            _currentTransaction.relation_id,
                            error =>
                            {
                                Debug.LogWarning(string.Format("Error validate for SKU {0}, error : {1}", _googleCurrentSKU, error.Message));
                                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                                MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
                                MenuPopup_Notification menuPopupNotification = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
                                menuPopupNotification.SetNotificationPopup(MenuPopup_Notification.NotificationType.Error, Localization.Get("IAP_FAILED_TITLE"), Localization.Get("IAP_FAILED_DESC"));

                            });
                    },
                    error =>
                    {
                        MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                        MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
                        MenuPopup_Notification menuPopupNotification = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
                        menuPopupNotification.SetNotificationPopup(MenuPopup_Notification.NotificationType.Error, Localization.Get("IAP_FAILED_TITLE"), Localization.Get("IAP_FAILED_DESC"));
                    });
            }
        }
    }


    private void _actionIAPStart()
    {

    }

    private void _actionIAPApplePurchase()
    {

    }

    private void _actionIAPAppleFinish()
    {

    }

    private void _actionIAPGooglePurchase()
    {

    }

    private void _actionIAPGoogleConsume()
    {

    }

    /// <summary>
    /// Returns the first package whose StoreID equals packageName or its lowercased form, so "ABC"
    /// matches StoreID "ABC" or "abc" but not "Abc". Returns null when none matches.
    /// </summary>
    public IAPPackage GetIAPPackage(string packageName)
    {
        IAPPackage package = null;
        for (int i = 0; i < IAPPackages.Count; i++)
        {
            if (iapPackages[i].StoreID == packageName ||
                iapPackages[i].StoreID == packageName.ToLowerInvariant())
            {
                return iapPackages[i];
            }
        }
        return package;
    }

    /// <summary>
    /// A package whose content has more than one added value counts as the daily deal. Returns the
    /// first such package, or null.
    /// </summary>
    public IAPPackage GetDailyDealPackage()
    {
        for (int i = 0; i < IAPPackages.Count; i++)
        {
            if (iapPackages[i].content.added_value.Count > 1)
            {
                return iapPackages[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Packages whose content holds exactly one added value labelled "C_GEM", sorted by quantity
    /// from smallest to largest.
    /// </summary>
    public List<IAPPackage> GetGemsPackages()
    {
        return IAPPackages.Where(x => x.content.added_value.Count == 1 && x.content.added_value[0].item_label == "C_GEM").OrderBy(x => x.content.added_value[0].quantity).ToList();
    }

    /// <summary>
    /// Picks the smallest gem package whose first AddedValues quantity is strictly greater than
    /// amountNeeded, falling back to the largest package. With quantities 100, 500 and 1200, a need
    /// of 500 gives 1200 and a need of 2000 also gives 1200. Returns null if there are no gem
    /// packages.
    /// </summary>
    public IAPPackage GetBestGemPackage(int amountNeeded)
    {
        List<IAPPackage> gemPackages = GetGemsPackages();

        for (int i = 0; i < gemPackages.Count; i++)
        {
            if (gemPackages[i].AddedValues[0].quantity > amountNeeded)
                return gemPackages[i];

        }
        if (gemPackages.Count > 0)
            return gemPackages[gemPackages.Count - 1];

        return null;
    }

    /// <summary>
    /// Case-sensitive match on the mixed-case StoreID, unlike the lowercased productId comparison
    /// in the consume handler. Returns null when the list is null or has no match.
    /// </summary>
    public IAPPackage GetRaceUnlockIAP()
    {
        if (IAPPackages != null)
        {
            for (int i = 0; i < IAPPackages.Count; i++)
            {
                if (iapPackages[i].StoreID == "IAP_CyclingStars_RaceEarlyUnlock")
                {
                    return iapPackages[i];
                }
            }
        }
        return null;
    }
}
