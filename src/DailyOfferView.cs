/*
 * Shows a one-time offer. SetIAP copies the coin, gem and gacha quantities of a package into
 * labels and keeps the package. It switches to a bought state when the player's inventory holds a
 * positive I_STARTER_PACK count. BuyClicked passes the stored package to IAPManager.Purchase
 * unless the offer is bought. A static Instance points at the first enabled view.
 */
using Belvinia.Entities;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DailyOfferView : MonoBehaviour {

    public Text CoinsAmount;
    public Text GemsAmount;
    public Text GachaAmount;
    public Image GachaImage;
    public Sprite NGacha;
    public Sprite SGacha;
    public Sprite HGacha;

    public Text FreeOffer;
    public Text IAPCost;

    private IAPPackage package;
    /// <summary>
    /// Only SetBought sets this, and nothing in this class clears it, so once bought the offer
    /// stays bought for this component's lifetime.
    /// </summary>
    private bool alreadyBought;

    private static DailyOfferView instance;
    public static DailyOfferView Instance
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
        // The first view enabled claims Instance, and a second one enabled meanwhile does not
        // replace it.
        if(Instance == null)
        {
            Instance = this;
        }
    }

    public void OnDisable()
    {
        // Only the registered view clears Instance, so disabling another copy leaves the active
        // one reachable.
        if(Instance == this)
        {
            Instance = null;
        }
    }

    public void SetIAP(IAPPackage package, GoogleSkuInfo product)
    {
        List<AddedValue> addedValues = package.content.added_value;
        for (int i = 0; i < addedValues.Count; i++)
        {
            AddedValue added = addedValues[i];
            // All three gacha kinds share one label and image, so the last gacha entry in the list
            // wins; unlisted labels are ignored.
            switch (added.item_label)
            {
                case "C_GOLD":
                    CoinsAmount.text = "x " + added.quantity;
                    break;
                case "C_GEM":
                    GemsAmount.text = "x " + added.quantity;
                    break;
                case "C_GACHA_SUPER":
                    GachaAmount.text = "x " + added.quantity;
                    GachaImage.sprite = SGacha;
                    break;
                case "C_GACHA_NORMAL":
                    GachaAmount.text = "x " + added.quantity;
                    GachaImage.sprite = NGacha;
                    break;
                case "C_GACHA_HYPER":
                    GachaAmount.text = "x " + added.quantity;
                    GachaImage.sprite = HGacha;
                    break;
            }
        }
        this.package = package;
        if(Singleton<BelviniaManager>.Instance.CurrentInventory.ContainsKey("I_STARTER_PACK")&& Singleton<BelviniaManager>.Instance.CurrentInventory["I_STARTER_PACK"] >0)
        {
            SetBought();
        }
        // SetBought has already written the bought text, so the price is written only when it
        // would not overwrite it.
        if (!alreadyBought)
        {
            IAPCost.text = Localization.Get("ONLY") + "\n" + product.price;
        }
    }

    public void SetBought()
    {
        alreadyBought = true;
        IAPCost.text = Localization.Get("BOUGHT");
        IAPCost.transform.parent.GetComponent<Button>().interactable = false;
    }
    public void BuyClicked()
    {
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.MenuSpend);
        // The sound plays before this check, so tapping a bought offer is still heard but starts
        // no purchase.
        if (alreadyBought)
        {
            return;
        }
        Singleton<IAPManager>.Instance.Purchase(package);
    }
}
