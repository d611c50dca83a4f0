/*
 * Binds each scroll-view cell according to the static MenuScreen_Shop.shopType. On the gems tab
 * the row is an IAPPackage bound with its store product; on the packs and coins tabs it is a
 * gem-priced ItemPackage. The populated list must match the current tab.
 */
using Belvinia.Entities;
using UnityEngine;

public class ShopViewPopulator : BaseScrollViewPopulator
{
    protected override void PopulateCell(GameObject Cell, int dataIndex)
    {
        switch (MenuScreen_Shop.shopType)
        {
            case MenuScreen_Shop.ShopType.GEMS:
                {
                    ShopIAPView shopIAPView = Cell.GetComponent<ShopIAPView>();
                    IAPPackage package = this.GetDataObjectAtIndex<IAPPackage>(dataIndex);

                    // should already be fetched for displaying this view
                    if (IAPManager.Instance.IAPPackageDictionary.ContainsKey(package))
                    {
                        // A package with no entry in IAPPackageDictionary is skipped, so SetIAP
                        // never runs for that cell.
                        shopIAPView.SetIAP(package, IAPManager.Instance.IAPPackageDictionary[package], dataIndex);
                    }
                    break;
                }
            case MenuScreen_Shop.ShopType.PACKS:
            case MenuScreen_Shop.ShopType.COINS:
                {
                    ShopIAPView shopItemCell = Cell.GetComponent<ShopIAPView>();
                    ItemPackage itemPackage = this.GetDataObjectAtIndex<ItemPackage>(dataIndex);
                    shopItemCell.SetItemPackage(itemPackage, dataIndex);
                    break;
                }
        }
    }
}
