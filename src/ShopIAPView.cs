/*
 * Binds one shop cell to either a store-priced IAPPackage through SetIAP or a gem-priced
 * ItemPackage through SetItemPackage, and handles its buy button. Each bind stores its own package
 * and nulls the other field, so BuyClicked acts on whichever was bound last. Store packages go
 * straight to IAPManager.Purchase. Item packages first show a confirmation popup whose confirm
 * action runs PurchaseItemPackage. Both binds read only the first content entry and use the cell's
 * list index to pick a size sprite.
 */
using Belvinia.Entities;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShopIAPView : MonoBehaviour
{
    public Text IAPQuantity;

    public Text IAPCost;

    public Text GemCost;

    public Text IAPFreePercentText;

    public Image IAPThumbUp;

    public Image IAPTypeImage;

    public Image IAPSizeImage;

    public Image GemCostIcon;

    public Sprite GemSprite;

    public Sprite CoinSprite;

    public Sprite[] Gems;

    public Sprite[] Coins;

    public Sprite NormalGacha;

    public Sprite SuperGacha;

    public Sprite HyperGacha;

    private IAPPackage package;

    /// <summary>
    /// These are the bonus values shown on store packages, indexed by list position. The first
    /// package shows no bonus; the third shows "25%" followed by the localized FREE text.
    /// </summary>
    private float[] freePercent = new float[] { 0f, 20f, 25f, 30f, 40f };

    private ItemPackage itemPackage;

    /// <summary>
    /// The content list must hold at least one entry. Labels other than C_GOLD and C_GEM get an
    /// empty sprite array, so every index falls into the error log and the size sprite and bonus
    /// banner stay as they were. Index 0 hides the banner and moves the quantity and type image up
    /// 5 units.
    /// </summary>
    public void SetIAP(IAPPackage package, GoogleSkuInfo product, int dataindex)
    {
        List<AddedValue> content = package.content.added_value;
        IAPQuantity.text = content[0].quantity.ToString();
        Sprite[] sprits;
        switch (content[0].item_label)
        {
            case "C_GOLD":
                IAPTypeImage.gameObject.SetActive(true);
                IAPTypeImage.sprite = CoinSprite;
                sprits = Coins;
                break;
            case "C_GEM":
                IAPTypeImage.gameObject.SetActive(true);
                IAPTypeImage.sprite = GemSprite;
                sprits = Gems;
                break;
            default:
                Debug.LogWarning("Not yet Handled");
                sprits = new Sprite[0];
                break;
        }
        if (dataindex < sprits.Length)
        {
            IAPSizeImage.sprite = sprits[dataindex];
            if (dataindex > 0)
            {
                IAPFreePercentText.text = freePercent[dataindex].ToString() + "%" + Localization.Get("FREE");
                IAPThumbUp.gameObject.SetActive(true);
                IAPFreePercentText.gameObject.SetActive(true);
            }
            else
            {
                IAPFreePercentText.gameObject.SetActive(false);
                IAPThumbUp.gameObject.SetActive(false);
                IAPQuantity.transform.position += new Vector3(0, 5, 0);
                IAPTypeImage.transform.position += new Vector3(0, 5, 0);
            }
        }
        else
        {
            Debug.LogError("Something's wrong !");
        }

        this.package = package;
        this.itemPackage = null;

        // Store packages show the product's price string. The gem-cost widgets belong to item
        // packages, so they are hidden here.
        IAPCost.gameObject.SetActive(true);
        GemCost.gameObject.SetActive(false);
        GemCostIcon.gameObject.SetActive(false);

        IAPCost.text = product.price;
    }

    /// <summary>
    /// The bonus here is computed, not looked up: the gem price is compared with what the contents
    /// would cost at EconomyData rates. The formula InverseLerp(0, gemCost, equivalent - gemCost) *
    /// 100 equals (equivalent - gemCost) / gemCost clamped to 0..1, times 100. For example, 1000
    /// coins at a CoinCost of 0.1 are worth 100 gems, so an 80-gem price shows 25%. A gem price of
    /// 0 makes InverseLerp return 0.
    /// </summary>
    public void SetItemPackage(ItemPackage itemPackage, int dataindex)
    {
        List<AddedValue> content = itemPackage.content.items;
        uint quantity = content[0].quantity;
        Sprite[] sprits;
        // Only the C_GEM amount of the first price set is used as this cell's price.
        uint hardCurrencyCost = itemPackage.content.price[0]["C_GEM"];//Gems
        float equivalentCost = 0f;
        int percentage = 0;
        IAPQuantity.text = content[0].quantity.ToString();

        switch (content[0].item_label)
        {
            case "C_GOLD":
                IAPTypeImage.gameObject.SetActive(true);
                IAPTypeImage.sprite = CoinSprite;
                sprits = Coins;
                equivalentCost = quantity * GameDataManager.Instance.EconomyData.CoinCost;
                percentage = (int)(Mathf.InverseLerp(0, hardCurrencyCost, equivalentCost - hardCurrencyCost) * 100);
                break;
            // Gem contents leave equivalentCost at 0, so the bonus banner stays hidden for them.
            case "C_GEM":
                IAPTypeImage.gameObject.SetActive(true);
                IAPTypeImage.sprite = GemSprite;
                sprits = Gems;
                break;
            // Gacha items set their own sprite and set sprits to null, so the index-based sprite
            // step below leaves that sprite alone. Their quantity is prefixed with "x ".
            case "C_GACHA_NORMAL":
                IAPTypeImage.gameObject.SetActive(false);
                IAPSizeImage.sprite = NormalGacha;
                sprits = null;
                IAPQuantity.text = "x " + content[0].quantity.ToString();
                equivalentCost = quantity * GameDataManager.Instance.EconomyData.GachaCosts[0];
                percentage = (int)(Mathf.InverseLerp(0, hardCurrencyCost, equivalentCost - hardCurrencyCost) * 100);
                break;
            case "C_GACHA_SUPER":
                IAPTypeImage.gameObject.SetActive(false);
                IAPSizeImage.sprite = SuperGacha;
                sprits = null;
                IAPQuantity.text = "x " + content[0].quantity.ToString();
                equivalentCost = quantity * GameDataManager.Instance.EconomyData.GachaCosts[1];
                percentage = (int)(Mathf.InverseLerp(0, hardCurrencyCost, equivalentCost - hardCurrencyCost) * 100);
                break;
            case "C_GACHA_HYPER":
                IAPTypeImage.gameObject.SetActive(false);
                IAPSizeImage.sprite = HyperGacha;
                sprits = null;
                IAPQuantity.text = "x " + content[0].quantity.ToString();
                equivalentCost = quantity * GameDataManager.Instance.EconomyData.GachaCosts[2];
                percentage = (int)(Mathf.InverseLerp(0, hardCurrencyCost, equivalentCost - hardCurrencyCost) * 100);
                break;
            default:
                Debug.LogWarning("Not yet Handled");
                sprits = null;
                break;
        }

        if (sprits != null)
        {
            if (dataindex < sprits.Length)
            {
                IAPSizeImage.sprite = sprits[dataindex];
            }
            else
            {
                Debug.LogError("sprite index wrong !");
            }
        }

        // The banner shows only when the contents are worth more than the gem price. Equal or
        // lower value hides it and moves the quantity and type image up 5 units.
        if (hardCurrencyCost < equivalentCost)
        {
            IAPFreePercentText.text = percentage.ToString() + "%" + Localization.Get("FREE");
            IAPThumbUp.gameObject.SetActive(true);
            IAPFreePercentText.gameObject.SetActive(true);
        }
        else
        {
            IAPFreePercentText.gameObject.SetActive(false);
            IAPThumbUp.gameObject.SetActive(false);
            IAPQuantity.transform.position += new Vector3(0, 5, 0);
            IAPTypeImage.transform.position += new Vector3(0, 5, 0);
        }

        // Swapping the two package fields is what routes BuyClicked to the gem-spending path.
        this.itemPackage = itemPackage;
        this.package = null;
        IAPCost.gameObject.SetActive(false);
        GemCost.gameObject.SetActive(true);
        GemCostIcon.gameObject.SetActive(true);
        GemCost.text = hardCurrencyCost.ToString();
    }

    /// <summary>
    /// The spend sound plays on every tap, before any confirmation.
    /// </summary>
    public void BuyClicked()
    {
        AudioManager.Instance.PlaySound(AudioManager.SoundKey.MenuSpend);

        if (this.package != null)
        {
            IAPManager.Instance.Purchase(this.package);
        }
        else if (this.itemPackage != null)
        {
            string itemName = string.Empty;
            string cost = this.itemPackage.Prices[0]["C_GEM"] + " " + Localization.Get("hard_currency");
            string itemKey = this.itemPackage.content.items[0].item_label;
            string quantity = this.itemPackage.content.items[0].quantity.ToString();
            MenuPopup_Notification.ImageToDisplayType imgType = MenuPopup_Notification.ImageToDisplayType.None;
            // Builds the "quantity name" text and the popup image for each label. A label without
            // a case here, such as C_GEM, leaves the name empty and the image as None.
            switch (itemKey)
            {
                case "C_GOLD":
                    itemName = quantity + " " + Localization.Get("soft_currency");
                    imgType = MenuPopup_Notification.ImageToDisplayType.Coin;
                    break;
                case "C_GACHA_NORMAL":
                    itemName = quantity + " " + Localization.Get(GachaType.NORMAL_GACHA.ToString());
                    imgType = MenuPopup_Notification.ImageToDisplayType.NGacha;
                    break;
                case "C_GACHA_SUPER":
                    itemName = quantity + " " + Localization.Get(GachaType.SUPER_GACHA.ToString());
                    imgType = MenuPopup_Notification.ImageToDisplayType.SGacha;
                    break;
                case "C_GACHA_HYPER":
                    itemName = quantity + " " + Localization.Get(GachaType.HYPER_GACHA.ToString());
                    imgType = MenuPopup_Notification.ImageToDisplayType.HGacha;
                    break;
            }
            // The cast relies on the notification just pushed being the current popup.
            // PurchaseItemPackage is passed as its confirm action.
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
            MenuPopup_Notification menuPopup_Notification = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
            menuPopup_Notification.SetNotificationPopup(MenuPopup_Notification.NotificationType.Information, Localization.Get("BUY_WITH_GEMS"),
                                                            string.Format(Localization.Get("DO_YOU_WANT_TO_BUY"), itemName, cost),
                                                            this.PurchaseItemPackage, null, imgType, true, Localization.Get("BUY_WITH_GEMS"), Localization.Get("CANCEL"));
        }
    }

    /// <summary>
    /// Passes the gem amount to SpendGems along with a callback. That callback pushes a Loading
    /// popup and asks BelviniaManager to buy the package with its first price set. On success it
    /// pops Loading, records analytics or achievement progress by item label, and shows the success
    /// notification. On failure it only pops Loading. Loading is popped before the notification is
    /// pushed, so CurrentMenuPopup returns the notification for the cast.
    /// </summary>
    private void PurchaseItemPackage()
    {
        GameDataManager.Instance.PlayerData.SpendGems((int)this.itemPackage.Prices[0]["C_GEM"], () =>
        {
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
            BelviniaManager.Instance.BuyItemPackage(this.itemPackage, this.itemPackage.Prices[0], 1,
                () =>
                {
                    AudioManager.Instance.PlaySound(AudioManager.SoundKey.MenuSpend);

                    MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                    Debug.Log("Bought Item success");
                    string itemKey = this.itemPackage.content.items[0].item_label;
                    string amount = this.itemPackage.content.items[0].quantity.ToString();
                    switch (itemKey)
                    {
                        case "C_GOLD":
                            // Each label sends its own analytics event carrying the last unlocked
                            // level and the bought amount.
                            AnalyticsEvent.Create("Purchase coin in shop").SetParam("last_unlocked_level", GameDataManager.Instance.LastUnlockedLevelID).SetParam("amount", amount).Send();
                            break;
                        case "C_GACHA_NORMAL":
                            AchievementsManager.Instance.AddValue("BuySuperGacha", 1);
                            AchievementsManager.Instance.CheckAchievement("ACHIEV_BUY_SUPER_GACHA");

                            AnalyticsEvent.Create("Purchase normal gacha in shop").SetParam("last_unlocked_level", GameDataManager.Instance.LastUnlockedLevelID).SetParam("amount", amount).Send();
                            break;
                        case "C_GACHA_SUPER":
                            AchievementsManager.Instance.AddValue("BuySuperGacha", 1);
                            AchievementsManager.Instance.CheckAchievement("ACHIEV_BUY_SUPER_GACHA");

                            AnalyticsEvent.Create("Purchase super gacha in shop").SetParam("last_unlocked_level", GameDataManager.Instance.LastUnlockedLevelID).SetParam("amount", amount).Send();
                            break;
                        case "C_GACHA_HYPER":
                            AchievementsManager.Instance.AddValue("BuySuperGacha", 1);
                            AchievementsManager.Instance.CheckAchievement("ACHIEV_BUY_SUPER_GACHA");

                            AnalyticsEvent.Create("Purchase hyper gacha in shop").SetParam("last_unlocked_level", GameDataManager.Instance.LastUnlockedLevelID).SetParam("amount", amount).Send();
                            break;
                    }

                    MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
                    MenuPopup_Notification menuPopup_Notification = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
                    menuPopup_Notification.SetNotificationPopup(MenuPopup_Notification.NotificationType.Information, Localization.Get("IAP_SUCCESS_TITLE"), Localization.Get("IAP_SUCCESS_DESC"), null, null, MenuPopup_Notification.ImageToDisplayType.None);
                }
                ,
                () =>
                {
                    MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                });
        },
        null, true);
    }
}
