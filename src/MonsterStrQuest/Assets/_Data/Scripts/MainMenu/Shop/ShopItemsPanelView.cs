/*
 * Builds the rows of the shop's item list for one package type at a time: storage upgrades,
 * stamina refills, currency (store packages or MyCard, then coin packs) or timed item offers. It
 * then turns a row click into a confirmation popup or a purchase callback. Each Setup method fills
 * rows through an ItemCellSetter and rebuilds packageType and packageKeys. Every row's button
 * carries an index into packageKeys, so HandleOnClickItem always works on the data of the most
 * recent Setup call. The item view also runs a countdown. When it expires, the open confirmation
 * popup is deleted and OnItemExpired is raised. The enter and leave animations move the timer
 * animation only while the item view is showing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Twitchy;
using Twitchy.Localization;
using UnityEngine;
using UnityEngine.UI;

public class ShopItemsPanelView : UIPanelView
{
    
    /// <summary>
    /// Receives the package key, an amount and a currency. For every type except ITEM the amount is
    /// the cell's cost. For ITEM it is the quantity to buy: BuyQty from the fragment popup, or 1.
    /// HandleOnClickItem calls it without a null check, so it must be assigned before any row can
    /// be clicked.
    /// </summary>
    public Action<string, int, StoreDataManager.Currency> OnClickPurchasePackage;
    /// <summary>
    /// Raised on every row click before any balance or limit check, so it also fires for clicks
    /// that end in an error popup.
    /// </summary>
    public Action<StoreDataManager.PackageType, string, StoreDataManager.Currency> OnClickPackage;
    /// <summary>
    /// Raised by onExpiredTimer after the item timer runs out and any open confirmation popup has
    /// been deleted.
    /// </summary>
    public Action OnItemExpired;
    
    //========================================
    [SerializeField] private Sprite[] staminaIcons;
    [SerializeField] private ScrollRect scrollRect;
    /// <summary>
    /// There is one setter per list. The currency view fills iapPackageSetter first and then adds
    /// coin rows through currencyPackageSetter.
    /// </summary>
    [SerializeField] private ItemCellSetter inventorySetter;
    [SerializeField] private ItemCellSetter refillPackageSetter;
    [SerializeField] private ItemCellSetter currencyPackageSetter;
    [SerializeField] private ItemCellSetter iapPackageSetter;
    [SerializeField] private ItemCellSetter itemPackageSetter;
    [SerializeField] private UITimer itemTimer;
    /// <summary>
    /// State 1 is requested when the ITEM view enters and state 0 when it leaves. The other views
    /// leave the state at 0.
    /// </summary>
    [SerializeField] private Twitchy.Animation.TwitchyCustomLinearAnimation timerAnimation;
    /// <summary>
    /// Shown for an empty inventory list and for the item-shop time note. No code in this class
    /// sets it inactive again.
    /// </summary>
    [SerializeField] private GameObject msgItem;
    [SerializeField] private Text msgText;

    /// <summary>
    /// Chooses which confirmation path HandleOnClickItem takes. Each Setup method overwrites it.
    /// </summary>
    private StoreDataManager.PackageType packageType = StoreDataManager.PackageType.INVENTORY;
    
    // Current view info
    private List<string> packageKeys;
    /// <summary>
    /// Holds the popup opened by the latest click, so that timer expiry can delete it. It is
    /// reassigned on each confirm and is not cleared afterwards.
    /// </summary>
    private PopupPanel confirmPopup;    
    //========================================
    // Stamina Purchase Data
    private Dictionary<string, object> playerStaminaData;
    private Dictionary<string, object> storeStaminaData;
    //========================================
    // Item Purchase Data
    private List<object> itemPackageList;

    //========================================
    public StoreDataManager.PackageType PackageType
    {
        get => packageType;
        set => packageType = value;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        FlurryTopManager.LogEnterPage("Shop", "Item Select");
        // Attached again on every enable, so the expiry handler is in place whenever the panel is
        // visible.
        itemTimer.OnExpiredTimer = onExpiredTimer;
    }
    
    
    /// <summary>
    /// Offers the next storage size for each store key. The player's current size is looked up in
    /// the store's size list, and the next entry's size, cost and currency are shown. For example,
    /// with sizes [20,30,40] and a player size of 30, the index is 1, so the row shows 30 → 40 at
    /// cost[2] and currency[2].
    /// </summary>
    public void SetupInventoryPackage(Dictionary<string, object> playerInventoryData, Dictionary<string, object> storeInventoryData)
    {
        MainUIController.Instance.SetMenuTitle("INV_SHOP");
        packageType = StoreDataManager.PackageType.INVENTORY;

        packageKeys = new List<string>(storeInventoryData.Keys);
        // "friend" is removed before the row count is taken, so it never gets a row and indices
        // refer to the remaining keys.
        packageKeys.Remove("friend");

        // Captured by both lambdas. It stays true only if no row callback reaches the end.
        bool noItems = true;

        inventorySetter.SetItems(packageKeys.Count,
            (idx, item) =>
            {
                Dictionary<string, object> costInfo = (Dictionary<string, object>)storeInventoryData[packageKeys[idx]];
                List<object> sizeList = (List<object>)(costInfo["size"]);
                List<object> costList = (List<object>)(costInfo["cost"]);
                List<object> currencyList = (List<object>)(costInfo["currency"]);

                object currentPkgData = playerInventoryData[packageKeys[idx]];
                // A player value that is not in the list gives -1, which offers the first entry of
                // the list.
                int sizeInfoIndex = sizeList.IndexOf(currentPkgData);
                // At the last size, or somehow beyond it, there is no next step, so the row
                // callback returns false. With sizes [20,30,40] and a player size of 40, the index
                // is 2, and 2 >= 2 takes this branch.
                if (sizeInfoIndex >= sizeList.Count - 1)
                {
                    return false;
                }

                StorePackageCell packageCell = (StorePackageCell)item;
                EditablePartTypeEnum editablePartType = EditablePartTypeEnum.frontroller;
                // The "roller" key shows the frontroller part icon. Every other key must parse as
                // an EditablePartTypeEnum name.
                if (packageKeys[idx] != "roller")
                {
                    editablePartType = Util.ParseTo<EditablePartTypeEnum>(packageKeys[idx]);
                }
                
                packageCell.icon = UIResourceManager.GetEditablePartTypesSprite(editablePartType);
                packageCell.Text = string.Format(TwitchyDynamicLocalizer.Get("INVENTORY_LIMIT"), TwitchyDynamicLocalizer.Get(packageKeys[idx]));
                packageCell.SubText(0, currentPkgData.ToString());
                packageCell.SubText(1, sizeList[sizeInfoIndex + 1].ToString());
                packageCell.Currency = Util.ParseTo<StoreDataManager.Currency>((string)currencyList[sizeInfoIndex + 1]);
                packageCell.Cost = Convert.ToInt32(costList[sizeInfoIndex + 1]);

                // The button carries idx, which HandleOnClickItem uses to read packageKeys[idx].
                packageCell.SetupButtonListener(idx, HandleOnClickItem);
                noItems = false;
                
                return true;
            },()=>
            {
                // Shows the empty-shop message when every row callback returned false, which means
                // every storage is already at its last size.
                if (noItems)
                {
                    msgItem.SetActive(true);
                    msgText.text = TwitchyDynamicLocalizer.Get("SHOP_EMPTY");
                }
            });
    }

    public void SetupStaminaPackage(Dictionary<string, object> _playerStaminaData, Dictionary<string, object> _storeStaminaData)
    {
        MainUIController.Instance.SetMenuTitle("STAMINA_SHOP");
        playerStaminaData = _playerStaminaData;
        storeStaminaData = _storeStaminaData;
        
        packageType = StoreDataManager.PackageType.STAMINA;
        packageKeys = new List<string>(storeStaminaData.Keys);
        
        refillPackageSetter.SetItems(packageKeys.Count, (idx, item) =>
        {
            Dictionary<string, object> storeItemInfo = (Dictionary<string, object>)storeStaminaData[packageKeys[idx]];

            // An empty "repeat" value becomes -1 and counts as no limit. A value of 0 means no
            // refills are offered, and the row callback returns false. A positive value is a limit
            // shown as "used / limit".
            int availableRefills = -1;
            if (!string.IsNullOrEmpty(storeItemInfo["repeat"].ToString()))
            {
                availableRefills = Convert.ToInt32(storeItemInfo["repeat"]);
            }
            
            if (availableRefills == 0)
            {
                return false;   
            }
            
            Dictionary<string, object> playerStaminaInfo = (Dictionary<string, object>)playerStaminaData[packageKeys[idx]];
            int currentAmount = Convert.ToInt32(playerStaminaInfo["qty"]);
            int maxAmount = Convert.ToInt32(playerStaminaInfo["max"]);
            
            StorePackageCell packageCell = (StorePackageCell)item;
            StaminaType staminaType = Util.ParseTo<StaminaType>(packageKeys[idx]);
                                            
            // The stamina key must parse as a StaminaType, and its integer value picks the sprite.
            packageCell.icon = staminaIcons[(int)staminaType];                                          
            packageCell.Text = string.Format(TwitchyDynamicLocalizer.Get("REFILL_STAMINA"), TwitchyDynamicLocalizer.Get(packageKeys[idx]));
            packageCell.SubText(0, currentAmount.ToString());
            // When stamina is already at or above max, "--" is shown in place of a target amount.
            if (currentAmount >= maxAmount)
            {
                packageCell.SubText(1, "--");
            }
            else
            {
                packageCell.SubText(1, (currentAmount + maxAmount).ToString());    
            }

            // With no limit (-1) the third line is hidden, because there is no "used / limit" to
            // show.
            if (availableRefills < 1)
            {
                packageCell.SubTexts[2].enabled = false;
            }
            else
            {
                int currentRefills = 0;
                // A player entry without "refills" counts as 0 refills used.
                if (playerStaminaInfo.ContainsKey("refills"))
                {
                    currentRefills = Convert.ToInt32(playerStaminaInfo["refills"]);
                }
                
                packageCell.SubText(2, 
                    string.Format(TwitchyDynamicLocalizer.Get("REFILL_LEFT"), currentRefills, availableRefills));
            }
            packageCell.Currency = Util.ParseTo<StoreDataManager.Currency>((string)storeItemInfo["currency"]);
            packageCell.Cost = Convert.ToInt32(storeItemInfo["cost"]);

            packageCell.SetupButtonListener(idx, HandleOnClickItem);

            return true;

        },null);
    }
    
    /// <summary>
    /// Store package keys go first and coin keys are appended after them, so a coin row's button
    /// index is shifted by the number of store packages. For example, with 3 store packs and 2 coin
    /// packs, packageKeys is [p0,p1,p2,c0,c1], and coin row 1 gets button index 4, which is c1.
    /// </summary>
    public void SetupCurrencyPackage(Dictionary<string, object> storeCoinsData, Dictionary<string, object> storeIAPData, Dictionary<string, object> storeIAPMetaData)
    {
        MainUIController.Instance.SetMenuTitle("CURRENCY_SHOP");
        packageType = StoreDataManager.PackageType.CURRENCY;
        packageKeys = new List<string>(storeIAPData.Keys);
        int numOfIAPPackage = packageKeys.Count;
        
        // This must run before SetupCoinPackages, which appends to the packageKeys list built
        // here.
        SetupIAPPackages(storeIAPData, storeIAPMetaData);
        SetupCoinPackages(storeCoinsData, numOfIAPPackage);

    }

    /// <summary>
    /// Same layout as the overload above, but the first block comes from MyCard data. It also fills
    /// iapPackageSetter and offsets the coin rows the same way.
    /// </summary>
    public void SetupCurrencyPackage(Dictionary<string, object> storeCoinsData, Dictionary<string, object> storeMyCardData)
    {
        MainUIController.Instance.SetMenuTitle("CURRENCY_SHOP");
        packageType = StoreDataManager.PackageType.CURRENCY;
        packageKeys = new List<string>(storeMyCardData.Keys);
        int numOfIAPPackage = packageKeys.Count;
        
        SetupMyCardPackages(storeMyCardData);
        SetupCoinPackages(storeCoinsData, numOfIAPPackage);
    }

    /// <summary>
    /// Builds one row per store package key. A package is hidden when data.hidden is true. An
    /// optional promo flag sets the highlight. Each reward is shown as a gem quantity, and the
    /// price label comes from store metadata looked up by productId.
    /// </summary>
    private void SetupIAPPackages(Dictionary<string, object> storeIAPData,  Dictionary<string, object> storeIAPMetaData)
    {
        iapPackageSetter.SetItems(packageKeys.Count, (idx, item) =>
        {
            Dictionary<string, object> storePackageData = (Dictionary<string, object>)storeIAPData[packageKeys[idx]];

            if (storePackageData.ContainsKey("data"))
            {
                Dictionary<string, object> IAPMetaData = (Dictionary<string, object>) storePackageData["data"];
                
                // When a "data" entry is present, it must contain "hidden", because that key is
                // read directly.
                if (Convert.ToBoolean(IAPMetaData["hidden"]))
                {
                    return false;
                }
            }

            StorePackageCell packageCell = (StorePackageCell)item;

            // -1 stands for no promo flag. It is set on every row before the optional flag is
            // parsed.
            packageCell.HighlightFlag = -1;
            if (storePackageData.ContainsKey("flag"))
            {
                string flagStr = (string) storePackageData["flag"];
                if (!Util.IsNullOrEmpty(flagStr))
                {
                    packageCell.HighlightFlag = (int)Util.ParseTo<StoreDataManager.PromoFlag>(flagStr, true);
                }
            }
            
            List<object> rewardList = (List<object>)storePackageData["rewards"];
            // Reward i fills SubImages[i] and SubText(i), so a package needs at least as many
            // slots as it has rewards.
            for (int i = 0; i < rewardList.Count; i++)
            {
                Dictionary<string, object> reward = (Dictionary<string, object>)rewardList[i];
                packageCell.SubImages[i].sprite = UIResourceManager.GetCurrencyIcon(StoreDataManager.Currency.gems);
                packageCell.SubText(i, reward["qty"].ToString());
            }
            
            
            
            packageCell.icon = ResourcesManager.GetIcon(packageKeys[idx]);
            packageCell.Text = TwitchyDynamicLocalizer.Get(packageKeys[idx]);
            // Marking the row as cash makes HandleOnClickItem pass the click straight to
            // OnClickPurchasePackage, with no balance check or confirmation.
            packageCell.Currency = StoreDataManager.Currency.cash;
            packageCell.CurrencyImage.gameObject.SetActive(false);
            
            string proccessId = string.Empty;
            if (storePackageData.ContainsKey("productId"))
            {
                proccessId = (string) storePackageData["productId"];
            }
            // The localized price is used only when metadata exists for this productId and
            // contains "CurrencyCode". Otherwise a fixed label is shown.
            if (storeIAPMetaData != null && storeIAPMetaData.ContainsKey(proccessId) &&
                ((Dictionary<string,object>)storeIAPMetaData[proccessId]).ContainsKey("CurrencyCode"))
            {
                Dictionary<string, object> IAPMetaData = (Dictionary<string, object>)storeIAPMetaData[proccessId];
                string iapPriceStr = IAPMetaData["Price"].ToString();
                // Drops a trailing ".00", so "120.00" shows as "120", while "4.99" stays as it is.
                if (iapPriceStr.Substring(iapPriceStr.Length - 3) == ".00")
                {
                    iapPriceStr = iapPriceStr.Remove(iapPriceStr.Length - 3);
                }
                packageCell.CostText.text = iapPriceStr;
            }
            else
            {
                packageCell.CostText.text = "HKD";
            }
            
            packageCell.SetupButtonListener(idx, HandleOnClickItem);
            return true;
        }, null);
        
    }
    
    /// <summary>
    /// Builds the MyCard rows. Unlike the store-package rows, "hidden" and "amount" are read only
    /// when present. Icon and title come from productId, not from the package key. There is no
    /// promo highlight, and the cost label is "MyCard" with the amount on a second line.
    /// </summary>
    private void SetupMyCardPackages(Dictionary<string, object> storeMyCardData)
    {
        iapPackageSetter.SetItems(packageKeys.Count, (idx, item) =>
        {
            Dictionary<string, object> storePackageData = (Dictionary<string, object>)storeMyCardData[packageKeys[idx]];

            string amountStr = string.Empty;
            if (storePackageData.ContainsKey("data"))
            {
                Dictionary<string, object> IAPMetaData = (Dictionary<string, object>) storePackageData["data"];
                
                if (IAPMetaData.ContainsKey("hidden") && Convert.ToBoolean(IAPMetaData["hidden"]))
                {
                    return false;
                }

                if (IAPMetaData.ContainsKey("amount"))
                {
                    amountStr = IAPMetaData["amount"].ToString();
                }
            }

            
            // Every MyCard package must have a "productId" string. It is read without a key check.
            var productId = (string) storePackageData["productId"];
            
            StorePackageCell packageCell = (StorePackageCell)item;
            packageCell.HighlightFlag = -1;
            
            List<object> rewardList = (List<object>)storePackageData["rewards"];
            for (int i = 0; i < rewardList.Count; i++)
            {
                Dictionary<string, object> reward = (Dictionary<string, object>)rewardList[i];
                packageCell.SubImages[i].sprite = UIResourceManager.GetCurrencyIcon(StoreDataManager.Currency.gems);
                packageCell.SubText(i, reward["qty"].ToString());
            }
            
            
            packageCell.icon = ResourcesManager.GetIcon(productId);
            packageCell.Text = TwitchyDynamicLocalizer.Get(productId);
            packageCell.Currency = StoreDataManager.Currency.cash;
            packageCell.CurrencyImage.gameObject.SetActive(false);
            packageCell.CostText.text = "MyCard\n"+amountStr;
            
            packageCell.SetupButtonListener(idx, HandleOnClickItem);
            return true;
        }, null);
    }

    /// <summary>
    /// Appends coin keys to packageKeys and adds their rows after the rows already filled. Each
    /// button's index is shifted by numOfIapPackage so that it lands on the appended key.
    /// </summary>
    private void SetupCoinPackages(Dictionary<string, object> storeCoinsData, int numOfIapPackage)
    {
        // Coins Packages
        List<string> coinKeys = new List<string>(storeCoinsData.Keys);
        packageKeys.AddRange(coinKeys);

        currencyPackageSetter.AddItems(coinKeys.Count, (idx, item) =>
        {
            Dictionary<string, object> storeItemInfo = (Dictionary<string, object>) storeCoinsData[coinKeys[idx]];

            StorePackageCell packageCell = (StorePackageCell)item;
            packageCell.HighlightFlag = -1;
            if (storeItemInfo.ContainsKey("flag"))
            {
                string flagStr = (string) storeItemInfo["flag"];
                if (!Util.IsNullOrEmpty(flagStr))
                {
                    packageCell.HighlightFlag = (int)Util.ParseTo<StoreDataManager.PromoFlag>(flagStr, true);
                }
            }
            packageCell.icon = ResourcesManager.GetIcon(coinKeys[idx]);
            packageCell.Text = TwitchyDynamicLocalizer.Get(coinKeys[idx]);
            packageCell.SubText(0, storeItemInfo["coins"].ToString());
            // A bonus of 0 or less hides the second line, so only packs with extra coins show it.
            int extraCoins = Convert.ToInt32(storeItemInfo["extraCoins"]);
            if (extraCoins > 0)
            {
                packageCell.SubText(1, extraCoins.ToString());

            }
            else
            {
                packageCell.SubTexts[1].enabled = false;
            }
            // Coin packs are paid in gems, so clicking one goes through the gem balance check in
            // HandleOnClickItem.
            packageCell.Currency = StoreDataManager.Currency.gems;
            packageCell.Cost = Convert.ToInt32(storeItemInfo["gems"]);

            packageCell.SetupButtonListener(idx + numOfIapPackage, HandleOnClickItem);
            
            return true;
        }, null);
    }

    /// <summary>
    /// Starts the offer timer from "expires", sorts the offered items by itemId and builds one
    /// part-style row per item. A row's cost comes from its base cost, the part grade and how many
    /// units have already been bought.
    /// </summary>
    public void SetupItemPackage(Dictionary<string, object> itemsData)
    {
        TwitchyDebug.UpdateDictionary("SetupItemPackage",itemsData);
        // Setup Timer
        DateTime expireTime = Convert.ToDateTime((string)itemsData["expires"]);
        SetTimer(expireTime);
        // Setup Item List
        itemPackageList = (List<object>) itemsData["items"];
        // Sorted by itemId as strings, not as numbers. Under ordinary string comparison, "item10"
        // comes before "item2". The sort changes the list passed in by the caller.
        itemPackageList.Sort((x, y) =>
        {
            var xDic = (Dictionary<string, object>) x;
            var yDic = (Dictionary<string, object>) y;
            return xDic["itemId"].ToString().CompareTo(yDic["itemId"].ToString());
        });
        
        MainUIController.Instance.SetMenuTitle("ITEM_SHOP");
        msgItem.SetActive(true);
        msgText.text = TwitchyDynamicLocalizer.Get("ITEM_SHOP_TIME_MSG");

        
        packageType = StoreDataManager.PackageType.ITEM;
        // Filled with each item's "sku" inside the row callback. HandleOnClickItem reads
        // packageKeys[idx], so this relies on the callback running once per index in ascending
        // order.
        packageKeys = new List<string>();

        itemPackageSetter.SetItems(itemPackageList.Count, (idx, item) =>
        {
            Dictionary<string, object> storeItemInfo = (Dictionary<string, object>)itemPackageList[idx];
            packageKeys.Add((string)storeItemInfo["sku"]);
            
            StorePartCell packageCell = (StorePartCell)item;


            SetItems(packageCell, storeItemInfo);
            
            // Set Cost
            string fragId = storeItemInfo["itemId"].ToString();
            PartsData fragPart = GameDataManager.PartsDataManager.CreatePartsData(fragId);
            string currencyType = (string) storeItemInfo["costType"];
            
            packageCell.Currency = Util.ParseTo<StoreDataManager.Currency>(currencyType);
            int buyCount = Convert.ToInt32(storeItemInfo["buyCount"]);
            // The base price depends on "baseCost" and the part's grade. FindFragCost is then
            // asked for the cost of 1 unit, given the "buyCount" already bought.
            int unitPrice = StoreDataManager.GetFragBasePrice(Convert.ToInt32(storeItemInfo["baseCost"]), fragPart.grade);
            packageCell.Cost = StoreDataManager.FindFragCost(1, buyCount, unitPrice);

            packageCell.SetupButtonListener(idx, HandleOnClickItem);
            
            return true;
            
        }, null);
    }

    public void SetTimer(DateTime expireTime)
    {
        // A time in the future starts a countdown. A time now or in the past disables the timer,
        // so the expiry handler will not fire from this call.
        if ((expireTime - DateTime.UtcNow).TotalSeconds > 0)
        {
            itemTimer.SetCountDownTimer(expireTime);    
        }
        else
        {
            itemTimer.DisableTimer();
        }
    }
    
    private void onExpiredTimer()
    {
        itemTimer.DisableTimer();
        // Deleting the open confirmation keeps an expired offer from being confirmed after the
        // list it came from has become outdated.
        if(confirmPopup != null)
        {
            PopupController.DeletePopup(confirmPopup);
        }
        OnItemExpired?.Invoke();
    }

    /// <summary>
    /// Sets the item cell's icon, text and grade according to "itemType". Currency types use
    /// currency icons with the image enabled. Stamina types use stamina icons. Parts and fragments
    /// build a PartsData for icon, grade, body sticker and details. Materials read their grade from
    /// material data. An itemType not listed here leaves the cell unchanged.
    /// </summary>
    private void SetItems(StorePartCell packageCell, Dictionary<string, object> itemData)
    {
        var packageItemCell = packageCell.ItemCell;
        string itemType = (string)itemData["itemType"];
        
        if (itemType == "gems")
        {
            packageItemCell.icon = UIResourceManager.GetCurrencyIcon(StoreDataManager.Currency.gems);
            packageItemCell.IconImage.enabled = true;
            packageItemCell.Text = itemData["qty"].ToString();
        }
        else if (itemType == "coins")
        {
            packageItemCell.icon = UIResourceManager.GetCurrencyIcon(StoreDataManager.Currency.coins);
            packageItemCell.IconImage.enabled = true;
            packageItemCell.Text = itemData["qty"].ToString();
        }
        else if (itemType == "giftpoints")
        {
            packageItemCell.icon = UIResourceManager.GetCurrencyIcon(StoreDataManager.Currency.giftpoints);
            packageItemCell.IconImage.enabled = true;
            packageItemCell.Text = itemData["qty"].ToString();
        }
        else if (itemType == "Stamina")
        {
            packageItemCell.icon = UIResourceManager.GetStaminaIcon(StaminaType.Stamina);
            packageItemCell.Text = itemData["qty"].ToString();
        }
        else if (itemType == "EventKey")
        {
            packageItemCell.icon = UIResourceManager.GetStaminaIcon(StaminaType.EventKey);
            packageItemCell.Text = itemData["qty"].ToString();
        }
        else if (itemType == "PVCTicket")
        {
            packageItemCell.icon = UIResourceManager.GetStaminaIcon(StaminaType.PVCTicket);
            packageItemCell.Text = itemData["qty"].ToString();
        }
        else if (itemType == "part" || itemType == "frag")
        {
            string fragId = itemData["itemId"].ToString();
            if (itemData.ContainsKey("qty"))
            {
                // The "x" prefix is stripped again by HandleOnClickItem to put the bare quantity
                // into the purchase message.
                packageItemCell.Text = "x" + itemData["qty"];                
            }
            PartsData part = GameDataManager.PartsDataManager.CreatePartsData(fragId);
            UIResourceManager.SetPartIcon(part.resId, packageItemCell.IconImage, part.type);
            // Only "part" or "frag" reach here, and both must be names in PartItemCell.ItemType.
            packageItemCell.Type = Util.ParseTo<PartItemCell.ItemType>(itemType);
            packageItemCell.rank = UIResourceManager.GetGradeIcon((GradeStar) part.grade);

            // A body part draws a second, sticker layer over the icon and tints the base image
            // with the body color.
            if (part.type == PartsType.body)
            {
                string stickerId = ((BodyData) part).sticker;
                packageItemCell.IconImage.color = ((BodyData) part).color;
                UIResourceManager.SetPartIcon(stickerId, packageItemCell.IconCoverImg, part.type);
            }
            packageCell.DetailsBox.SetData(TwitchyDynamicLocalizer.Get(fragId), part);

            if (itemType == "frag")
            {
                // For fragments, the row title shows how many the player owns against part.frag.
                packageCell.Text = string.Format(TwitchyDynamicLocalizer.Get("PLAYER_FRAG_LEFT"), GameDataManager.PlayerDataManager.GetFragmentsCount(fragId), part.frag);
            }
        }
        else if (itemType == "mat")
        {
            packageItemCell.Type = PartItemCell.ItemType.mat;
            UIResourceManager.SetMaterialIcon((string)itemData["id"], packageItemCell.IconImage);
            packageItemCell.Text = itemData["qty"].ToString();
            string matType = (string) itemData["id"];
            Dictionary<string, object> matContent = GameDataManager.PartsDataManager.GetMaterialData(matType);
            int grade = Convert.ToInt32(matContent["grade"]);
            packageItemCell.rank= UIResourceManager.GetGradeIcon((GradeStar) grade);
        }
        else if (itemType == "draw")
        {
            UIResourceManager.SetDrawTicketIcon((string)itemData["id"], packageItemCell.IconImage);
            packageItemCell.Text = itemData["qty"].ToString();
        }
        else if (itemType == "drawticket")
        {
            UIResourceManager.SetDrawTicketIcon((string)itemData["id"], packageItemCell.IconImage);
            packageItemCell.Text = itemData["qty"].ToString();
        }
    }

    /// <summary>
    /// Handles a row click in this order: report the click, send cash packages straight to
    /// purchase, stop with a currency popup if the balance is too low, then build a type-specific
    /// message and ask for confirmation. The cost is read from the cell before any popup opens, and
    /// that value is passed on for the non-item types.
    /// </summary>
    private void HandleOnClickItem(int packageIdx, StoreCell cell)
    {
        OnClickPackage?.Invoke(packageType, packageKeys[packageIdx], cell.Currency);
        int cost = cell.Cost;
        //一般商品狀態
        if (cell.Currency == StoreDataManager.Currency.cash)
        {
            OnClickPurchasePackage(packageKeys[packageIdx], cost, StoreDataManager.Currency.cash);
            return;
        }

        //金不足
        if (cost > GameDataManager.PlayerDataManager.GetCurrency(cell.Currency))
        {
            GameDataManager.StoreDataManager.ShowCurrencyNotEnoughPopup(
                cell.Currency,
                (goPurchase) => { if (goPurchase)
                    {
                        MainUIController.Instance.MoveTo("SHOP/CURRENCY");
                    } }, PopupController.PopupActionEnum.Queue);
            return;
        }
        
                                                                                                             
        
        string purchaseMsg = string.Empty;
        
        // The currency name is localized from its enum member name.
        string currencyName = TwitchyDynamicLocalizer.Get(Enum.GetName(typeof(StoreDataManager.Currency), cell.Currency));

        switch (packageType)
        {
            case StoreDataManager.PackageType.INVENTORY:
                purchaseMsg = string.Format(TwitchyDynamicLocalizer.Get("PURCHASE_INVENTORY"), 
                    cell.Cost.ToString(),
                    currencyName,
                    cell.Text);
                
                break;
            case StoreDataManager.PackageType.STAMINA:
                // Check Refill Available
                Dictionary<string, object> playerStaminaInfo = (Dictionary<string, object>)playerStaminaData[packageKeys[packageIdx]];
                int currentAmount = Convert.ToInt32(playerStaminaInfo["qty"]);
                int maxAmount = Convert.ToInt32(playerStaminaInfo["max"]);
                if (currentAmount >= maxAmount)
                {
                    PopupController.AddMessagePopup(string.Empty, 
                        string.Format(TwitchyDynamicLocalizer.Get("STAMINA_FULL"), 
                            TwitchyDynamicLocalizer.Get(packageKeys[packageIdx])));
                    return;
                }
                
                Dictionary<string, object> storeItemInfo = (Dictionary<string, object>)storeStaminaData[packageKeys[packageIdx]];
                
                int availableRefills = -1;
                if (!string.IsNullOrEmpty(storeItemInfo["repeat"].ToString()))
                {
                    availableRefills = Convert.ToInt32(storeItemInfo["repeat"]);
                }
                
                // The refill limit applies only when "repeat" is positive and the player entry has
                // "refills". For example, with repeat 3 and 3 refills used, the limit popup opens
                // and nothing is bought.
                if (availableRefills > 0)
                {
                    int currentRefills = 0;
                    if (playerStaminaInfo.ContainsKey("refills"))
                    {
                        currentRefills = Convert.ToInt32(playerStaminaInfo["refills"]);
                        if (currentRefills >= availableRefills)
                        {
                            PopupController.AddMessagePopup(string.Empty, 
                                string.Format(TwitchyDynamicLocalizer.Get("STAMINA_REFILL_LIMIT"), 
                                    TwitchyDynamicLocalizer.Get(packageKeys[packageIdx]), availableRefills));
                            return;
                        }
                    }
                    
                }
                
                purchaseMsg = string.Format(TwitchyDynamicLocalizer.Get("PURCHASE_REFILL_STAMINA"), 
                    cell.Cost.ToString(),
                    currencyName,
                    cell.Text);
                
                break;
            
            case StoreDataManager.PackageType.CURRENCY:
                purchaseMsg = string.Format(TwitchyDynamicLocalizer.Get("PURCHASE_CURRENCY"), 
                    cell.Cost.ToString(),
                    currencyName,
                    cell.Text);
                break;
            case StoreDataManager.PackageType.ITEM:

                Dictionary<string, object> storeItemInfo1 = (Dictionary<string, object>)itemPackageList[packageIdx];
                string fragId = (string) storeItemInfo1["itemId"];
                int haveCount = GameDataManager.PlayerDataManager.GetFragmentsCount(fragId);

                var packageCell = (StorePartCell)cell;

                PartsData fragPart = GameDataManager.PartsDataManager.CreatePartsData(fragId);
                // 判斷能否快速購買
                if (GameDataManager.SystemSettingManager.CheckFunctionUnlock("BUY_FRAG_POPUP"))
                {
                    Dictionary<string, object> popupData = new Dictionary<string, object>();
                    popupData.Add("TYPE","BuyFrag");
                    popupData.Add("PART_DATA", fragPart);
                    popupData.Add("PACKAGE_DATA", storeItemInfo1);
                    
                    PartsType partsTypeByPartId = PartsDataManager.GetPartsTypeByPartId(fragId);
                    popupData.Add("TITLE",TwitchyDynamicLocalizer.Get("BUY_FRAG"));
                    popupData.Add("MSG",TwitchyDynamicLocalizer.Get("BUY_FRAG_MSG"));
                    popupData.Add("OK", TwitchyDynamicLocalizer.Get("CONFIRM"));

                    confirmPopup = PopupController.AddPopup(popupData);
                    confirmPopup.onResponded = (_response) =>
                    {
                        if (_response == PopupPanel.ResponseEnum.Ok)
                        {
                            // The cast reads the confirmPopup field when the player responds, so
                            // it expects that field to still hold the fragment popup opened above.
                            OnClickPurchasePackage(packageKeys[packageIdx], ((BuyFragPopup) confirmPopup).BuyQty, cell.Currency);
                        }
                    };
                } else 
                {
                    // The message gets the unit cost, currency, item type name, part name,
                    // quantity with the "x" removed, the number owned, and part.frag.
                    purchaseMsg = string.Format(
                    TwitchyDynamicLocalizer.Get("PURCHASE_ITEM"),
                    cell.Cost.ToString(),
                    currencyName,
                    TwitchyDynamicLocalizer.Get(Util.GetName(packageCell.ItemCell.Type)),
                     packageCell.PartName,
                     packageCell.ItemCell.Text.Replace("x", string.Empty),
                     haveCount,
                     fragPart.frag
                    );


                    confirmPopup = PopupController.AddConfirmPopup(string.Empty, purchaseMsg,  TwitchyDynamicLocalizer.Get("YES"), TwitchyDynamicLocalizer.Get("NO"));
                    confirmPopup.onResponded = (_response) =>
                    {
                        if (_response == PopupPanel.ResponseEnum.Yes)
                        {
                            OnClickPurchasePackage(packageKeys[packageIdx], 1, cell.Currency);
                        }
                    };
                }
                break;
            default:
                // Any package type not handled above throws here, before a popup is opened.
                throw new ArgumentOutOfRangeException();
        }

        // The ITEM case has already opened its own popup. Every other type reaching this point
        // shares this yes/no confirmation, using the message built above.
        if (packageType != StoreDataManager.PackageType.ITEM)
        {
            confirmPopup = PopupController.AddConfirmPopup(string.Empty, purchaseMsg,  TwitchyDynamicLocalizer.Get("YES"), TwitchyDynamicLocalizer.Get("NO"));
            confirmPopup.onResponded = (_response) =>
            {
                if (_response == PopupPanel.ResponseEnum.Yes)
                {
                    OnClickPurchasePackage(packageKeys[packageIdx], cost, cell.Currency);
                }
            };    
        }
        
    }

    public override void PlayViewEnterAnimation(Action callback)
    {
        // Reset to state 0 on every entry, so the timer animation starts from the same state
        // whichever view is shown.
        timerAnimation.CurrentStateIndex = 0;
        if (packageType == StoreDataManager.PackageType.ITEM)
        {
            timerAnimation.RequestedStateIndex = 1;
        }
        base.PlayViewEnterAnimation(callback);
    }

    public override void PlayViewLeaveAnimation(Action callback)
    {
        // Only the ITEM view requested state 1 on entry, so only the ITEM view sends it back to 0.
        if (packageType == StoreDataManager.PackageType.ITEM)
        {
            timerAnimation.RequestedStateIndex = 0;
        }
        base.PlayViewLeaveAnimation(callback);
    }
}
