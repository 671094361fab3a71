/*
 * Wraps the store-related server calls used by the game. Each method sends one request and, on
 * success, reads the reply's "data" payload, writes it into GameDataManager's player or store
 * managers, and only then calls the caller's callback. On failure most methods show a popup and
 * report false only once the user answers it, and several re-issue the same request with the same
 * arguments and callback when the user picks Yes, so a callback fires once per finished attempt
 * chain. Package purchases share HandlePurchasePackage to build their result dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using Twitchy;
using MiniJSON;
using Twitchy.Localization;

public static class StoreAPIHandler
{
    #region Buy Package
    /// <summary>
    /// Marks the purchase as in-app (iap = true), so a failure goes straight to the callback with
    /// no popup; the empty retry action is therefore never run.
    /// </summary>
    public static void PurchaseProduct (string packageID, System.Action<bool, Dictionary<string,object>> callback)
    {
		VirtualStoreManager.PurchaseProduct(packageID,
			(bool success, Dictionary<string, object> data) => {
			HandlePurchasePackage(true, packageID, success, data, callback, () => { }
			);
		});
    }

	public static void PurchaseCoinPackage (string packageID, System.Action<bool, Dictionary<string,object>> callback)
	{
		// The retry action calls this method again with the same package and callback, so a Yes on
		// the failure popup starts a fresh purchase instead of reporting back.
		ServerCommManager.BuyCoins (packageID,
			(bool success, Dictionary<string,object> data) => {
				HandlePurchasePackage (false, packageID, success, data, callback, () => {
					PurchaseCoinPackage (packageID, callback);
				});
			}
		);

	}
    #endregion
    #region Buy Item
    /// <summary>
    /// Gets item shop client.
    /// 取得物品商店列表
    /// </summary>
    public static void GetItemShop(System.Action<bool> callback){
        // On success the reply's "data" dictionary goes to the store data manager before the
        // callback runs; on failure there is no retry, and false is reported after the error popup
        // is answered, whatever the response.
        ServerCommManager.GetItemShop((bool success, Dictionary<string,object> _data)=>{
            if (success) {
                var data = (Dictionary<string,object>)_data ["data"];
                GameDataManager.StoreDataManager.UpdateItemData (data);
				callback (success);
			} else {
				var popup = PopupController.AddErrorPopup (_data);
				popup.onResponded = (PopupPanel.ResponseEnum _response) => {
					callback(false);
				};
			}
          });
    }

	/// <summary>
	/// Purchases the item.
	/// 購買物品
	/// </summary>
	/// <param name="packageID">Package I.</param>
	public static void PurchaseItem(string packageID, int buyCount, System.Action<bool, List<object>> callback){
		ServerCommManager.BuyItem (packageID, buyCount,
		                           ( bool _success, Dictionary<string,object> data) => {
			// "info" and "stamina" are optional in the reply, but "rewards" is read without a key
			// check, so a successful reply must contain it; the same list is applied to the player
			// and handed to the callback.
			if(_success){
				var _data = (Dictionary<string,object>)data["data"];
                    if (_data.ContainsKey("info"))
                    {
                        GameDataManager.PlayerDataManager.UpdateInfo((Dictionary<string, object>)_data["info"]);
                    }
                    if (_data.ContainsKey("stamina")){
                        GameDataManager.PlayerDataManager.UpdateStamina((Dictionary<string, object>)_data["stamina"]);
                    }

                    
					var rewards = (List<object>)_data["rewards"] ;
					GameDataManager.PlayerDataManager.AddRewards(rewards);

				callback(_success, rewards);
			}else{
				var popup = PopupController.AddErrorPopup (data);
				popup.onResponded = (PopupPanel.ResponseEnum _response) => {
					callback(false, null);
				};
			}
		});
	}
	#endregion



	#region handle
    /// <summary>
    /// Turns a purchase reply into the dictionary the callback receives: "update" is always present
    /// (an empty map when the reply has no "info"), "rewards" only when the reply has a non-empty
    /// rewards list, and "data" only when the payload has its own nested "data". For example, a
    /// reply whose payload is info plus an empty rewards list yields just {"update": changed}, and
    /// AddRewards is not called.
    /// </summary>
    static void HandlePurchasePackage(bool iap, string packageID, bool success, Dictionary<string,object> data, System.Action<bool, Dictionary<string,object>> callback, System.Action retryCallback){
        TwitchyDebug.Log("HandlePurchasePackage:"+ MiniJsonTools.ToJson(data));
		if(success){
			var _data = (Dictionary<string,object>)data["data"];
			var changed = new Dictionary<string, int>();
			var returnData = new Dictionary<string, object>();
			if (_data.ContainsKey("info"))
				changed = GameDataManager.PlayerDataManager.UpdateInfo ((Dictionary<string, object>)_data ["info"]);
			returnData.Add ("update", changed);
			var rewards = new List<object> ();
			if (_data.ContainsKey("rewards")) {
				rewards = (List<object>)_data ["rewards"];
				if (rewards.Count > 0) {
					GameDataManager.PlayerDataManager.AddRewards (rewards);
					returnData.Add ("rewards", rewards);
				}
			}
            if (_data.ContainsKey("data")) {
                returnData["data"] = _data["data"];
            }
			callback (success, returnData);
		}else{
			if (iap) {
				// The in-app failure passes the original error dictionary, not null, so the caller
				// can inspect it.
				callback(success, data);
			}else{
				// Yes runs retryCallback; any other response reports false with null data first
				// and then moves the main UI to the "RESTART" action.
				var popup = PopupController.AddErrorConfirmPopup(data);
				popup.onResponded = (PopupPanel.ResponseEnum _response) => {
					if(_response == PopupPanel.ResponseEnum.Yes){
						retryCallback();
					}else{
						callback(false, null);
						MainUIController.Instance.MoveToAction("RESTART");
					}
				};	
			}
		}
	}
	#endregion
    #region Utilities
    /// <summary>
    /// Refills the stamina.
    /// 補充體力
    /// </summary>
    /// <param name="staminaType">Stamina type.</param>
    public static void RefillStamina(string staminaType, System.Action<bool> callback)
    {
        // A successful reply must carry both "info" and "stamina" inside "data"; neither is
        // key-checked.
        ServerCommManager.RestoreStamina(staminaType, (bool _isSuccess, Dictionary<string, object> _returndata) =>
        {
            TwitchyDebug.Log("RestoreStamina=\n" + Json.Serialize(_returndata));
            if (_isSuccess)
            {
                var ret = (Dictionary<string, object>)_returndata["data"];
                GameDataManager.PlayerDataManager.UpdateInfo((Dictionary<string, object>)ret["info"]);
                GameDataManager.PlayerDataManager.UpdateStamina((Dictionary<string, object>)ret["stamina"]);
				callback (_isSuccess);
            }
            else
            {
                // The popup has a blank title; Yes calls this method again with the same stamina
                // type and callback, any other answer reports false.
                PopupPanel popup = PopupController.AddConfirmPopup(" ", TwitchyDynamicLocalizer.Get("UPGRADE_FAIL"), TwitchyDynamicLocalizer.Get("RETRY"), TwitchyDynamicLocalizer.Get("CANCEL"), PopupController.PopupActionEnum.Queue, null);
                popup.onResponded = (PopupPanel.ResponseEnum _response) =>
                {
                    if (_response == PopupPanel.ResponseEnum.Yes)
                    {
                        RefillStamina(staminaType, callback);
                    }
                    else
                    {
                        callback(false);
                    }
                };
            }
        });
    }

	public static void UpgradePartLimit(string partType, int cost, StoreDataManager.Currency currency, System.Action<bool> callback){
		// The server reply carries only the new inventory, so the currency spent is deducted
		// locally by adding -cost after a success; for example, cost 50 lowers the given currency
		// by 50 before UpdateInventory runs.
		ServerCommManager.UpgradePartInventory(partType , (bool _isSuccess, Dictionary<string, object> _returndata) =>
			{
				TwitchyDebug.Log("UpgradePartInventory=\n" + Json.Serialize(_returndata));
				if(_isSuccess)
				{
					GameDataManager.PlayerDataManager.AddCurrency(currency, -cost);
					GameDataManager.PlayerDataManager.UpdateInventory((Dictionary<string, object>)_returndata["data"]);
					callback(_isSuccess);
				}else{
					PopupPanel popup = PopupController.AddConfirmPopup(" ", TwitchyDynamicLocalizer.Get("UPGRADE_FAIL"), TwitchyDynamicLocalizer.Get("RETRY"), TwitchyDynamicLocalizer.Get("CANCEL"), PopupController.PopupActionEnum.Queue, null);
					popup.onResponded = (PopupPanel.ResponseEnum _response) =>
					{
						if(_response == PopupPanel.ResponseEnum.Yes)
						{
							// Retrying re-sends the upgrade with the same cost and currency, so
							// the deduction happens only for the attempt that succeeds.
							UpgradePartLimit(partType, cost, currency, callback);
						}
						else
						{
							callback(false);
						}
					};
				}
			}
		);
	}
    /// <summary>
    /// Draws the gashapon.
    /// 扭蛋
    /// </summary>
    /// <param name="packageName">Package name.</param>
    /// <param name="coupon">Coupon.</param>
    /// <param name="callback">Callback.</param>
	public static void DrawGashapon(string packageName, string coupon, System.Action<bool, Dictionary<string,object>> callback){
		// On success "info" and "rewards" are required while "stamina" and "discountInfo" are
		// optional; the callback receives "update" with the changed values from UpdateInfo,
		// "rewards", and "discountInfo" only if the server sent it.
		ServerCommManager.DrawGashapon(packageName, coupon, (bool _isSuccess, Dictionary<string, object> _returndata)=>{
			if(_isSuccess){
				var _data = (Dictionary<string, object>)_returndata["data"];
                var changed = GameDataManager.PlayerDataManager.UpdateInfo((Dictionary<string, object>)_data["info"]);
                if (_data.ContainsKey("stamina"))
                {
                    GameDataManager.PlayerDataManager.UpdateStamina((Dictionary<string, object>)_data["stamina"]);
                }
				var rewards = (List<object>)_data["rewards"];
				GameDataManager.PlayerDataManager.AddRewards(rewards);
				var returnData = new Dictionary<string, object>();
				returnData.Add("update", changed);
				returnData.Add("rewards", rewards);
				if(_data.ContainsKey("discountInfo")){
					returnData.Add("discountInfo", _data["discountInfo"]);
				}
				callback(_isSuccess, returnData);
			}else{
				PopupPanel popup = PopupController.AddConfirmPopup(" ", TwitchyDynamicLocalizer.Get("DRAW_FAIL"), TwitchyDynamicLocalizer.Get("RETRY"), TwitchyDynamicLocalizer.Get("CANCEL"), PopupController.PopupActionEnum.Queue, null);
				popup.onResponded = (PopupPanel.ResponseEnum _response) =>
					{
						if(_response == PopupPanel.ResponseEnum.Yes)
						{
							// A retry sends the same package name and coupon again.
							DrawGashapon(packageName, coupon, callback);
						}
						else
						{
							callback(false, null);
						}
					};
			}
		});
	}

	public static void GetGashaponInfo(System.Action<bool> callback){
		ServerCommManager.GetGashaponInfo((bool _isSuccess, Dictionary<string, object> _returndata)=>{
			TwitchyDebug.UpdateDictionary("GetGashaponInfo", _returndata);
			if(_isSuccess){
                // The "data" payload may arrive either as a list or as a dictionary, and the
                // branch picks the matching store update method for that shape.
                if (_returndata["data"].IsType<IList>())
                {
                    var listdata = (List<object>)_returndata["data"];
                    GameDataManager.StoreDataManager.UpdataDarwList(listdata);
                }
                else
                {
                    var listdata = (Dictionary<string, object>)_returndata["data"];
                    GameDataManager.StoreDataManager.UpdataDarwDict(listdata);
                }
				callback(_isSuccess);
			}else{
				PopupPanel popup = PopupController.AddConfirmPopup(" ", TwitchyDynamicLocalizer.Get("UPDATE_DRAW_FAIL"), TwitchyDynamicLocalizer.Get("RETRY"), TwitchyDynamicLocalizer.Get("CANCEL"), PopupController.PopupActionEnum.Queue, null);
				popup.onResponded = (PopupPanel.ResponseEnum _response) =>
					{
						if(_response == PopupPanel.ResponseEnum.Yes)
						{
							// Yes refetches the info with the same callback; any other answer
							// reports false.
							GetGashaponInfo(callback);
						}
						else
						{
							callback(false);
						}
					};
			}
		});
	}
	#endregion
}
