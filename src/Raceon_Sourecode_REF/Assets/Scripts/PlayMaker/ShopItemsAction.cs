/*
 * Runs one shop category's item page as a PlayMaker action, with the category taken from
 * shopCategoryIndex. First entry takes the ShopItemsPanelView, sets its package type, wires the
 * back, click, purchase and expiry callbacks, shows the loader, and fills the view through
 * SetupPanelData. Currency, stamina and inventory build from data already held locally and hide
 * the loader at once; the item category fetches the item shop from the server first. Clicking a
 * package only logs analytics. Purchasing pushes the Loader page, calls the matching store API,
 * shows result popups, refreshes the view where needed and logs successes. The purchasing and
 * itemExpired flags hold back an item-expiry popup until an item purchase in flight has returned.
 */
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Twitchy.Localization;
using UnityEngine;

/// <summary>
/// View 對應的 POP Panel 鎖內層邏輯區，只處理一次 lifecycle 的邏輯
/// </summary>
[ActionCategory("GameUI")]
public class ShopItemsAction : ShopGroupAction
{
    /// <summary>
    /// Set on first entry; all later callbacks use it.
    /// </summary>
    ShopItemsPanelView shopItemsPanelView;
    /// <summary>
    /// Set when an item's time runs out; cleared only once the expiry popup is answered.
    /// </summary>
    bool itemExpired;
    /// <summary>
    /// True only while PurchaseItem is awaiting its callback.
    /// </summary>
    bool purchasing;
    /// <summary>
    /// Read only in ClickPackage, to choose which cash-package log call is made.
    /// </summary>
    bool isMyCardPackage;

    /// <summary>
    /// Has no real loading step. Index 0 recurses with 1, which falls to default and calls
    /// _callback once, so pageLoading(0, cb, r) ends in exactly one cb(). _completionRatioCallback
    /// is never called.
    /// </summary>
    protected override void pageLoading(int _loadItemIdx, Action _callback, Action<float> _completionRatioCallback)
    {
        switch (_loadItemIdx)
        {
            // The only step slot; it does nothing but move on to index 1.
            case 0:
                pageLoading(_loadItemIdx + 1, _callback, _completionRatioCallback);
                return;
            default:
                if (_callback != null) _callback();
                break;
        }
    }

    protected override void firstPageEntering()
    {
        shopItemsPanelView = (ShopItemsPanelView) MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.ShopItems);
        // The int value is cast to the enum with no range check here; SetupPanelData throws
        // ArgumentOutOfRangeException for a value outside the four handled types.
        shopItemsPanelView.PackageType = (StoreDataManager.PackageType) shopCategoryIndex.Value;
        shopItemsPanelView.OnClickBackButton = pageBacked;
        shopItemsPanelView.OnClickPackage = ClickPackage;
        shopItemsPanelView.OnClickPurchasePackage = PurchasePackage;
        shopItemsPanelView.OnItemExpired = OnItemExpired;
        // The loader shown here is hidden by SetupPanelData, either directly or once the item shop
        // request returns.
        MainUIController.Instance.SetLoaderVisible(true);
        pageLoading(SetupPanelData, null);
        base.firstPageEntering();
    }

    public override void OnExit()
    {
        // Hides the loader in case it is still showing on exit, for example while the item shop
        // request has not returned, and unloads the package icons.
        MainUIController.Instance.SetLoaderVisible(false);
        ResourcesManager.UnloadPackageIcon();
        base.OnExit();
    }

    #region Internal

    /// <summary>
    /// Also called after successful purchases to rebuild the view from updated data.
    /// </summary>
    void SetupPanelData()
    {
        switch ((StoreDataManager.PackageType) shopCategoryIndex.Value)
        {
            // The view receives three sources: local coin package data plus the store's product
            // data and metadata.
            case StoreDataManager.PackageType.CURRENCY:
                MainUIController.Instance.SetLoaderVisible(false);
                Dictionary<string, object> coinData = GameDataManager.StoreDataManager.GetCoinsData();
                Dictionary<string, object> storeProductData = VirtualStoreManager.GetStoreProductData();
                Dictionary<string, object> storeMetaData = VirtualStoreManager.GetStoreMetaData();
                shopItemsPanelView.SetupCurrencyPackage(coinData, storeProductData, storeMetaData);
                // Logs the category visit with the current gem and coin balances.
                FlurryTopManager.LogClickCurrencyCategory(GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.gems), GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.coins));
                break;

            case StoreDataManager.PackageType.STAMINA:
                MainUIController.Instance.SetLoaderVisible(false);
                Dictionary<string, object> staminaData = GameDataManager.PlayerDataManager.StaminaData;
                Dictionary<string, object> costData = GameDataManager.StoreDataManager.GetRefillStaminaData();
                shopItemsPanelView.SetupStaminaPackage(staminaData, costData);
                // Logs the current Stamina and EventKey amounts.
                FlurryTopManager.LogClickStaminaCategory(GameDataManager.PlayerDataManager.GetStamina(StaminaType.Stamina), GameDataManager.PlayerDataManager.GetStamina(StaminaType.EventKey));
                break;

            case StoreDataManager.PackageType.INVENTORY:
                MainUIController.Instance.SetLoaderVisible(false);
                Dictionary<string, object> inventoryData = GameDataManager.PlayerDataManager.InventoryData;
                Dictionary<string, object> upgradeData = GameDataManager.StoreDataManager.GetInventoryData();
                shopItemsPanelView.SetupInventoryPackage(inventoryData, upgradeData);
                FlurryTopManager.LogClickInventoryCategory();
                break;

            case StoreDataManager.PackageType.ITEM:
                shopItemsPanelView.PackageType = StoreDataManager.PackageType.ITEM;
                // The loader is hidden whether or not the fetch succeeds. On failure the view is
                // not rebuilt and keeps whatever it showed before.
                StoreAPIHandler.GetItemShop((success)=>
                {
                    if (success)
                    {
                        shopItemsPanelView.SetupItemPackage(GameDataManager.StoreDataManager.GetItemData());
                    }
                    MainUIController.Instance.SetLoaderVisible(false);
                });
                break;

            default:
                // Only the four package types are handled; any other value throws.
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// 點擊 package，紀錄 flurry 用
    /// </summary>
    void ClickPackage(StoreDataManager.PackageType type, string packageId, StoreDataManager.Currency currency)
    {
        // Analytics only; no purchase is made here.
        switch (type)
        {
            case StoreDataManager.PackageType.INVENTORY:
                FlurryTopManager.LogClickInventoryExpan(packageId);
                break;

            case StoreDataManager.PackageType.STAMINA:
                // Only the ids "Stamina" and "EventKey" are logged, each with its own timer's
                // value and maximum; any other id logs nothing.
                if (packageId == "Stamina") FlurryTopManager.LogClickStaminaRestore(packageId, StaminaTimer.Value, StaminaTimer.MaxValue);
                else if (packageId == "EventKey") FlurryTopManager.LogClickStaminaRestore(packageId, EventKeyTimer.Value, EventKeyTimer.MaxValue);
                break;

            case StoreDataManager.PackageType.CURRENCY:
                //Cash Payment
                if (currency == StoreDataManager.Currency.cash)
                {
                    // Cash packages are logged under one of two events, chosen by isMyCardPackage.
                    if (isMyCardPackage)
                    {
                        FlurryTopManager.LogClickMyCardPackage(packageId, GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.gems));
                    }
                    else
                    {
                        FlurryTopManager.LogClickIAPPackage(packageId, GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.gems));
                    }
                }
                else
                {
                    // Non-cash currency packages are logged with both gem and coin balances.
                    FlurryTopManager.LogClickCoinsPackage(packageId, GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.gems), GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.coins));
                }
                break;

            case StoreDataManager.PackageType.ITEM:
                FlurryTopManager.LogClickItemPackage(packageId, GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.coins));
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// 購入 package
    /// </summary>
    void PurchasePackage(string packageID, int cost, StoreDataManager.Currency currency)
    {
        // The branch is chosen by the page's category, not by the package.
        StoreDataManager.PackageType type = (StoreDataManager.PackageType) shopCategoryIndex.Value;
        // Pushes the Loader once. Each branch's callback removes it: the cash and coin-package
        // branches do so before showing popups, the others after.
        addPage(MainUIController.PageEnum.Loader, null, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
        if (type == StoreDataManager.PackageType.INVENTORY)
        {
            TwitchyDebug.Log("PurchasePackage:" + packageID);
            StoreAPIHandler.UpgradePartLimit(packageID, cost, currency,
                success =>
                {
                    if (success)
                    {
                        // Rebuilds the view from the new data before the success popup is queued.
                        SetupPanelData();
                        PopupController.AddMessagePopup(" ", TwitchyDynamicLocalizer.Get("PURCHASE_SUCCESSFUL"), string.Empty, PopupController.PopupActionEnum.Queue);
                        FlurryTopManager.LogInventoryExpanSuccess(packageID);
                    }
                    removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                });
        }
        else if (type == StoreDataManager.PackageType.STAMINA)
        {
            // No failure popup in this branch; on failure only the Loader is removed.
            StoreAPIHandler.RefillStamina(packageID,
                success =>
                {
                    if (success)
                    {
                        SetupPanelData();
                        PopupController.AddMessagePopup(" ", TwitchyDynamicLocalizer.Get("PURCHASE_SUCCESSFUL"), string.Empty, PopupController.PopupActionEnum.Queue);
                        if (packageID == "Stamina") FlurryTopManager.LogStaminaRestoreSuccess(packageID, StaminaTimer.Value, StaminaTimer.MaxValue);
                        else if (packageID == "EventKey") FlurryTopManager.LogStaminaRestoreSuccess(packageID, EventKeyTimer.Value, EventKeyTimer.MaxValue);
                    }
                    removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                });
        }
        else if (type == StoreDataManager.PackageType.CURRENCY)
        {
            TwitchyDebug.Log("PurchasePackage:" + packageID);

            if (currency == StoreDataManager.Currency.cash)
            {
                // Cash goes through the store product purchase; the else branch buys with in-game
                // currency.
                StoreAPIHandler.PurchaseProduct(packageID,
                    (success, data) =>
                    {
                        // Every purchase response is recorded in the debug dictionary under
                        // "PurchaseProduct", whether it succeeded or not.
                        TwitchyDebug.UpdateDictionary("PurchaseProduct", data);
                        removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                        if (success)
                        {
                            // On success: a "rewards" list gives an item popup, else a "desc" key
                            // is localized and shown, else a generic success message appears.
                            if (data.ContainsKey("rewards") == true)
                            {
                                PopupController.AddItemPopup((List<object>) data["rewards"], TwitchyDynamicLocalizer.Get("PURCHASE_SUCCESSFUL"), popup => { }, PopupController.PopupActionEnum.Queue);
                            }
                            else if (data.ContainsKey("desc") == true)
                            {
                                PopupController.AddMessagePopup(string.Empty, TwitchyDynamicLocalizer.Get((string) data["desc"]), string.Empty, PopupController.PopupActionEnum.Queue);
                            }
                            else
                            {
                                PopupController.AddMessagePopup(string.Empty, TwitchyDynamicLocalizer.Get("PURCHASE_SUCCESSFUL"), string.Empty, PopupController.PopupActionEnum.Queue);
                            }

                            // Success analytics are skipped when the response's "data" field
                            // equals "auth_err", even though the call reported success.
                            if (data.ContainsKey("data") == false || (string) data["data"] != "auth_err")
                            {
                                FlurryTopManager.LogIAPSuccess(packageID, GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.gems));
                                
                                Dictionary<string, object> productPackageE = VirtualStoreManager.GetProductData(packageID);
                                // The revenue event needs a chain of lookups: package to
                                // productId, then productId to metadata holding both CurrencyCode
                                // and PriceValue. If any link is missing, the event is silently
                                // skipped.
                                if(productPackageE != null && productPackageE.ContainsKey("productId"))
                                {
                                    string iapProductId = (string) productPackageE["productId"];
                                    Dictionary<string, object> productMetadataE = VirtualStoreManager.GetProductMetaData(iapProductId);
    
                                    if (productMetadataE != null && productMetadataE.ContainsKey("CurrencyCode") && productMetadataE.ContainsKey("PriceValue"))
                                    {
                                        Dictionary<string, object> afPurchaseEventValues = new Dictionary<string, object>();
                                        afPurchaseEventValues.Add("af_content_id", packageID);
                                        afPurchaseEventValues.Add("af_content_type", "gem");
                                        afPurchaseEventValues.Add("af_currency", (string) productMetadataE["CurrencyCode"]);
                                        afPurchaseEventValues.Add("af_revenue", (string) productMetadataE["PriceValue"]);
                                        afPurchaseEventValues.Add("af_quantity", "1");
                                        var analyticsService = Aether.SDK.getService("analytics") as Aether.AnalyticsService;
                                        // The filter is changed only for this single LogEvent call
                                        // and set back to -1 straight after, so later events run
                                        // with -1.
                                        analyticsService.SetLogEventFilter(2);
                                        analyticsService.LogEvent("af_purchase", afPurchaseEventValues);
                                        analyticsService.SetLogEventFilter(-1);
                                    }
                                }
                            }
                        }
                        else if(data.ContainsKey("COMP_TRANS_FAIL"))
                        {
                            // A "COMP_TRANS_FAIL" key takes priority over "desc" on failure.
                            PopupController.AddMessagePopup(" ", TwitchyDynamicLocalizer.Get("COMP_TRANS_FAIL"), string.Empty, PopupController.PopupActionEnum.Queue);
                        }
                        else if (data.ContainsKey("desc"))
                        {
                            // Contains is case-sensitive, so both spellings are checked. A desc
                            // holding either one suppresses the popup entirely.
                            if (((string)data["desc"]).Contains("cancelled") || ((string)data["desc"]).Contains("Canceled"))
                            {
                                // User cancelled the purchase, don't show any popups
                            }
                            else
                            {
                                // Any other desc is shown raw, without localization.
                                PopupController.AddMessagePopup(" ", (string)data["desc"], string.Empty, PopupController.PopupActionEnum.Queue);
                            }
                        }
                        else
                        {
                            PopupController.AddMessagePopup(" ", TwitchyDynamicLocalizer.Get("PURCHASE_ERROR"), string.Empty, PopupController.PopupActionEnum.Queue);
                        }
                    });
            }
            else
            {
                // No failure popup in this branch; a failed coin purchase only removes the Loader.
                StoreAPIHandler.PurchaseCoinPackage(packageID, (success,data) =>
                {
                    TwitchyDebug.UpdateDictionary("PurchaseCoinPackage", data);
                    removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);

                    if (success)
                    {
                        if (data.ContainsKey("rewards"))
                        {
                            PopupController.AddItemPopup((List<object>) data["rewards"], TwitchyDynamicLocalizer.Get("PURCHASE_SUCCESSFUL"), popup => { }, PopupController.PopupActionEnum.Queue);   
                        }
                        else
                        {
                            PopupController.AddMessagePopup(" ", TwitchyDynamicLocalizer.Get("PURCHASE_SUCCESSFUL"), string.Empty, PopupController.PopupActionEnum.Queue);
                        }
                        // Same "auth_err" exclusion as the cash branch before success is logged.
                        if (data.ContainsKey("data") == false || (string)data["data"] != "auth_err")
                        {
                        FlurryTopManager.LogCoinsSuccess(packageID, GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.gems), GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.coins));
                        }
                    }
                });
            }
        }
        else if (type == StoreDataManager.PackageType.ITEM)
        {
            // Set before the request so an expiry arriving meanwhile only records itemExpired (see
            // OnItemExpired).
            purchasing = true;
            StoreAPIHandler.PurchaseItem(packageID, cost,
                (success, rewards) =>
                {
                    purchasing = false;
                    // Runs a deferred expiry now. It goes before the success popup, so with both
                    // queued the expiry message comes first.
                    if (itemExpired) OnItemExpired();
                    if (success)
                    {
                        SetupPanelData();
                        // Confirm popup: NO shows "OK", and YES shows "INVENTORY" and switches to
                        // the INVENTORY action.
                        PopupController.AddItemPopup(new Dictionary<string, object>() {{"MSG", TwitchyDynamicLocalizer.Get("PURCHASE_SUCCESSFUL")}, {"CONFIRM", true}, {"NO", TwitchyDynamicLocalizer.Get("OK")}, {"YES", TwitchyDynamicLocalizer.Get("INVENTORY")}}, rewards,
                                                     popup =>
                                                     {
                                                         popup.onResponded = response =>
                                                                             {
                                                                                 if (response == PopupPanel.ResponseEnum.Yes)
                                                                                 {
                                                                                     changeAction("INVENTORY", null, ChangePanelSubmission.ChangeActionFlag.Default);
                                                                                 }
                                                                             };
                                                     },
                                                     PopupController.PopupActionEnum.Queue);
                        FlurryTopManager.LogPurchaseItemSuccess(packageID, GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.coins));
                    }
                    else
                    {
                        PopupController.AddMessagePopup(" ", TwitchyDynamicLocalizer.Get("PURCHASE_ERROR"), string.Empty, PopupController.PopupActionEnum.Queue);
                    }

                    // The Loader is removed after the result popups have been queued, unlike the
                    // cash branch.
                    removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                });
        }
    }

    /// <summary>
    /// 商店某道具購買時間到
    /// </summary>
    void OnItemExpired()
    {
        // Trace: expiry during a purchase sets itemExpired and returns. The purchase callback then
        // clears purchasing and calls this again, which now queues the popup. Answering it clears
        // the flag and rebuilds the item list from held data, without refetching from the server.
        itemExpired = true;
        if (purchasing) return;
        PopupPanel popup = PopupController.AddMessagePopup(string.Empty, TwitchyDynamicLocalizer.Get("ITEM_TIME_EXPIRED"), string.Empty, PopupController.PopupActionEnum.Queue);
        popup.onResponded = _response =>
                            {
                                itemExpired = false;
                                shopItemsPanelView.SetupItemPackage(GameDataManager.StoreDataManager.GetItemData());
                            };
    }

    #endregion
}
