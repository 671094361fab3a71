/*
 * Holds store and draw configuration parsed from JSON, and shows the popups used when a currency
 * or stamina runs short. Initialize deserializes the store JSON and marks the manager ready. The
 * draw table is filled through UpdataDarwList or UpdataDarwDict, and UpdateDrawActivation then
 * patches groups already in it and records each group's event payload. Instance getters return
 * null until Initialize has run and their table exists. Two static helpers compute fragment
 * prices.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Twitchy.Localization;

public class StoreDataManager : MonoBehaviour {
    
    public enum PackageType
    {
        DRAW,
        CURRENCY,
        ITEM,
        STAMINA,
        INVENTORY
    }

    public enum Currency
    {
        coins,
        gems,
        giftpoints,
        cash
    }

    public enum PackageGrade
    {
        Gift,
        Normal,
        Gold,
        Premium
    }

    public enum UpsFlag
    {
        x3, x6, x9
    }

    public enum PromoFlag
    {
        Sale, Feature, Hot
    }

    /// <summary>
    /// Both tables are keyed by draw group id. Draw entries carry "config" and "active" fields, and
    /// event entries hold the whole payload last passed to UpdateDrawActivation for that group.
    /// </summary>
    private Dictionary<string, object> _drawEventDatas;
    private Dictionary<string, object> _drawDatas;
    private Dictionary<string, object> _storeDatas;
    private bool _initialized = false;
    [SerializeField]
    private string testItemPackageJson;
    #region getter & setter
    public bool IsInitialized
    {
        get { return _initialized; }
    }
    #endregion

    #region public
    public void Initialize(string drawListData, string storeData)
    {
        // If deserialization yields null, _storeDatas stays null and the store getters keep
        // returning null even though IsInitialized is true.
        _initialized = true;
        SetupStoreData(storeData);
    }

    void SetupStoreData(string storeData)
    {
        _storeDatas = (Dictionary<string, object>)MiniJSON.Json.Deserialize(storeData);
    }

    public void UpdateItemData(Dictionary<string, object> data)
    {
        // Throws if Initialize has not run. Afterwards GetItemData returns this replacement
        // dictionary.
        _storeDatas["itemPackages"] = data;
    }

    public Dictionary<string, object> StoreDatas
    {
        get { return _initialized && _storeDatas != null ? _storeDatas : null; }
    }

    /// <summary>
    /// This getter and the ones below index a fixed key, so a missing section throws
    /// KeyNotFoundException rather than returning null. They return null only before
    /// initialization.
    /// </summary>
    public Dictionary<string, object> GetInventoryData()
    {
        if (_initialized && _storeDatas != null)
        {
            return (Dictionary<string, object>)_storeDatas["LimitCost"];
        }
        return null;
    }

    public Dictionary<string, object> GetRefillStaminaData()
    {
        if (_initialized && _storeDatas != null)
        {
            return (Dictionary<string, object>)_storeDatas["StaminaRefill"];
        }
        return null;
    }

    public Dictionary<string, object> GetCoinsData()
    {
        if (_initialized && _storeDatas != null)
        {
            return (Dictionary<string, object>)_storeDatas["CoinsPackages"];
        }
        return null;
    }

    public Dictionary<string, object> GetIAPData()
    {
        if (_initialized && _storeDatas != null)
        {
            return (Dictionary<string, object>)_storeDatas["iapPackages"];
        }
        return null;
    }

    public Dictionary<string, object> GetItemData()
    {
        if (_initialized && _storeDatas != null)
        {
            return (Dictionary<string, object>)_storeDatas["itemPackages"];
        }
        return null;
    }
    #endregion

    #region Draw Data

    void SetupDrawData(string drawListData)
    {
    }

    public void UpdateDrawActivation(Dictionary<string, object> dict)
    {
        // Does nothing until a draw list has been loaded, and only groups already present in
        // _drawDatas are updated.
        if (_drawDatas == null)
            return;
        if (_drawEventDatas == null) 
            _drawEventDatas = new Dictionary<string, object>();
        // The payload must hold "eventData" with "drawevent_id". "flag" and "ups" are copied into
        // the group's config only when present, while "active" is required and throws if missing.
        if (dict.ContainsKey("eventData"))
        {
            var eventData = (Dictionary<string, object>)dict["eventData"];
            if (eventData.ContainsKey("drawevent_id"))
            {
                string groupId = (string)eventData["drawevent_id"];
                if (_drawDatas.ContainsKey(groupId))
                {
                    var drawInGroup = (Dictionary<string, object>)_drawDatas[groupId];
                    var config = (Dictionary<string, object>)drawInGroup["config"];
                    if (eventData.ContainsKey("flag"))
                        config["flag"] = eventData["flag"];
                    if (eventData.ContainsKey("ups"))
                        config["ups"] = eventData["ups"];
                    // config and drawInGroup are the same objects already stored, so these
                    // assignments re-store references and the edits above have already taken
                    // effect in place.
                    drawInGroup["config"] = config;
                    drawInGroup["active"] = eventData["active"];
                    _drawDatas[groupId] = drawInGroup;
                    _drawEventDatas[groupId] = dict;
                }
            }
        }
    }

    /// <summary>
    /// Merges into the existing table under each entry's "groupId" string. A later entry with the
    /// same id overwrites an earlier one, and an entry without "groupId" throws.
    /// </summary>
    public void UpdataDarwList(List<object> _data)
    {
        if (_drawDatas == null) _drawDatas = new Dictionary<string, object>();
        foreach (var d in _data)
        {
            var _d = (Dictionary<string, object>)d;
            string groupId = (string)_d["groupId"];
            _drawDatas[groupId] = d;
        }
    }

    /// <summary>
    /// Merges key by key, so groups absent from _data are kept.
    /// </summary>
    public void UpdataDarwDict(Dictionary<string, object> _data)
    {
        if (_drawDatas == null) _drawDatas = new Dictionary<string, object>();

        foreach (var d in _data)
        {
            _drawDatas[d.Key] = d.Value;
        }
    }

    public Dictionary<string, object> GetDrawDatas()
    {
        // Returns the live table, so callers' edits change the stored draw data.
        return _initialized && _drawDatas != null ? _drawDatas : null;
    }

    public Dictionary<string, object> GetActiveDrawDatas()
    {
        // Builds a new dictionary of the entries whose "active" converts to true, such as bool
        // true or the string "true". The stored entry objects are shared, not copied.
        if(_initialized && _drawDatas != null)
        {
            Dictionary<string, object> retDict = new Dictionary<string, object>();
            foreach (var d in _drawDatas)
            {
                var _d = (Dictionary<string, object>)d.Value;
                if(Convert.ToBoolean(_d["active"])) retDict.Add(d.Key, d.Value);
            }
            return retDict;
        }
        return null;
    }

    public Dictionary<string, object> DrawEventDatas
    {
      get { return _initialized && _drawEventDatas != null ? _drawEventDatas : null; }
    }

    public Dictionary<string, object> GetDrawData(string drawId)
    {
        if(_initialized && _drawDatas != null && _drawDatas.ContainsKey(drawId))
        {
            return (Dictionary<string, object>)_drawDatas[drawId];
        }
        return null;
    }

    public Dictionary<string, object> GetDrawEvent(string drawId)
    {
        if (_initialized && _drawEventDatas != null && _drawEventDatas.ContainsKey(drawId))
        {
            return (Dictionary<string, object>)_drawEventDatas[drawId];
        }
        return null;
    }

    #endregion

    /// <summary>
    /// For giftpoints, a message popup appears and any response calls callback(false). Other
    /// currencies get a confirm popup where Yes calls callback(true) and any other response calls
    /// callback(false). The message formats the localized template with the localized enum name, so
    /// gems looks up the key "gems".
    /// </summary>
    public void ShowCurrencyNotEnoughPopup(Currency type, Action<bool> callback, PopupController.PopupActionEnum action = PopupController.PopupActionEnum.Queue)
    {
        if(type == Currency.giftpoints)
        {
            var popup = PopupController.AddMessagePopup(string.Empty, string.Format(TwitchyDynamicLocalizer.Get("CURRENCY_NOT_ENOUGH_MSG"), TwitchyDynamicLocalizer.Get(Enum.GetName(typeof(Currency), type))), string.Empty, action);
            popup.onResponded = (_response) =>
            {
                callback(false);
            };
        }
        else {
            var popup = PopupController.AddConfirmPopup(string.Empty, string.Format(TwitchyDynamicLocalizer.Get("CURRENCY_NOT_ENOUGH"), TwitchyDynamicLocalizer.Get(Enum.GetName(typeof(Currency), type))), TwitchyDynamicLocalizer.Get("PURCHASE"), TwitchyDynamicLocalizer.Get("CANCEL"), action);
            popup.onResponded = (_response) =>
            {
                if (_response == PopupPanel.ResponseEnum.Yes)
                {
                    callback(true);
                }
                else
                {
                    callback(false);
                }
            };
        }
        
    }

    /// <summary>
    /// Follows the same pattern as ShowCurrencyNotEnoughPopup, with PVCTicket as the message-only
    /// case. The popup is always queued.
    /// </summary>
    public void ShowRefillStaminaPopup(StaminaType type, Action<bool> callback)
    {
        if (type == StaminaType.PVCTicket)
        {
            var popup = PopupController.AddMessagePopup(string.Empty, string.Format(TwitchyDynamicLocalizer.Get("STAMINA_NOT_ENOUGH_MSG"), TwitchyDynamicLocalizer.Get(Enum.GetName(typeof(StaminaType), type))), string.Empty, PopupController.PopupActionEnum.Queue);
            popup.onResponded = (_response) =>
            {
                callback(false);
            };
        }
        else {
            var popup = PopupController.AddConfirmPopup(string.Empty, string.Format(TwitchyDynamicLocalizer.Get("STAMINA_NOT_ENOUGH"), TwitchyDynamicLocalizer.Get(Enum.GetName(typeof(StaminaType), type))), TwitchyDynamicLocalizer.Get("PURCHASE"), TwitchyDynamicLocalizer.Get("CANCEL"), PopupController.PopupActionEnum.Queue);
            popup.onResponded = (_response) =>
            {
                if (_response == PopupPanel.ResponseEnum.Yes)
                {
                    callback(true);
                }
                else
                {
                    callback(false);
                }
            };
        }
    }

    public void ShowNotStaminaPopup()
    {
        PopupController.AddMessagePopup(string.Empty, string.Format(TwitchyDynamicLocalizer.Get("PVCTICKET_NOT_ENOUGH")), string.Empty, PopupController.PopupActionEnum.Queue);
    }

    #region
    /// <summary>
    /// Prices unit k at (k + 1) × basePrice and sums units bought+1 through bought+current, using
    /// n(n+1)/2 + n as the sum for units 1..n. For current 2, bought 1, basePrice 10: currentAll 3
    /// gives 9, minus 2 gives 7, result 70. When current + bought is 1 the subtraction is skipped,
    /// so current 0, bought 1 gives 2 × basePrice.
    /// </summary>
    public static int FindFragCost(int current, int bought, int basePrice)
    {
        int currentAll = current + bought;
        int totalCost = ((currentAll) * (currentAll + 1)) / 2 + (currentAll);
        if (currentAll != 1) totalCost -= ((bought) * (bought + 1)) / 2 + (bought);
        
        return basePrice * totalCost;
    }

    /// <summary>
    /// A positive basePrice is returned unchanged. Zero or negative falls back by grade: 3 gives
    /// 10, 4 gives 14, and 5 or any other grade gives 30.
    /// </summary>
    public static int GetFragBasePrice(int basePrice, int grade)
    {
        if (basePrice <= 0)
        {
            if (grade == 3) return 10;
            else if(grade == 4) return 14;
            else if(grade == 5) return 30;
            else return 30;
        }
        return basePrice;
    }
    #endregion

}
