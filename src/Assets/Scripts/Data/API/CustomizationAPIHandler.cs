/*
 * Sends car, part, fragment and material changes to the server through ServerCommManager and,
 * after a successful reply, copies the result into GameDataManager.PlayerDataManager before
 * calling the caller's callback. Most operations follow one pattern. The server call gets a
 * lambda, and on success the reply's "data" entry is read and applied to local player data. On
 * failure an error popup is shown: answering Yes repeats the same public call with the same
 * arguments, and any other answer calls back false and moves the UI to "RESTART". Part upgrades,
 * mods and sticker edits share HandleUpgradePart, while selling and decomposing parts have their
 * own handlers. Each handler takes a retry delegate that re-enters the public method.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Twitchy;
using Twitchy.Localization;

public static class CustomizationAPIHandler
{
	/// <summary>
	/// Keys looked up inside a reply's "data" dictionary: HandleUpgradePart reads playerInfoKey,
	/// partKey and materialKey, and RedeemFragments reads partKey.
	/// </summary>
	public const string playerInfoKey = "info";
	public const string staminaKey = "stamina";
	public const string inventoryKey = "limits";
	public const string partsKey = "parts";
	public const string partKey = "part";
	public const string materialKey = "materials";
	public const string fragmentKey = "fragments";
	public const string carKey = "cars";
	public const string pvcRecordKey = "pvcrecord";

	static System.Action<bool, Dictionary<string, object>> carInfoAction;

	#region Car Part
	/// <summary>
	/// Asks the server to build a car from the given part ids; on success the reply's "data" entry
	/// is the new car's id, and it is stored locally together with the same part dictionary.
	/// </summary>
	public static void CreateCar(Dictionary<string, string> carPartIdDict, System.Action<bool> callback)
	{
		ServerCommManager.CreateCar(carPartIdDict, (bool _isSuccess, Dictionary<string, object> _returndata) =>
		{
			if (_isSuccess)
			{
				// ToString turns whatever the parsed reply holds into the id string.
				string _carId = _returndata["data"].ToString();
				GameDataManager.PlayerDataManager.UpdateCarData(_carId, carPartIdDict);
				callback.Invoke(true);
			} else
			{
				PopupPanel _errorPopup = PopupController.AddErrorConfirmPopup(_returndata);
				// Each retry runs the whole call again and, if it fails again, opens a fresh
				// popup; the caller's callback fires once, either after the first success or after
				// the user declines.
				_errorPopup.onResponded = (PopupPanel.ResponseEnum _response) =>
				{
					if (_response == PopupPanel.ResponseEnum.Yes)
					{
						CreateCar(carPartIdDict, callback);
					}
					else
					{
						callback.Invoke(false);	
						MainUIController.Instance.MoveToAction("RESTART");
					}
				};
			}
		});
	}

	public static void UpdateCar(string carID, Dictionary<string, string> carPartIdDict, System.Action<bool> callback)
	{
		// Writes the car id into the caller's dictionary, so both the request and the locally
		// stored car data carry a "carId" entry, and the caller sees the change too; a retry
		// reassigns the same value.
		carPartIdDict["carId"] = carID;
		ServerCommManager.UpdateCar(carID, carPartIdDict, (bool _isSuccess, Dictionary<string,object> _returndata) =>
		{
			if (_isSuccess)
			{
				// The id comes from the argument rather than the reply, so the server only needs
				// to report success.
				string _carId = carID;
				GameDataManager.PlayerDataManager.UpdateCarData(_carId, carPartIdDict);
				callback.Invoke(true);
			}
			else
			{
				PopupPanel _errorPopup = PopupController.AddErrorConfirmPopup(_returndata);
				_errorPopup.onResponded = (PopupPanel.ResponseEnum _response) =>
				{
					if (_response == PopupPanel.ResponseEnum.Yes)
					{
						UpdateCar(carID, carPartIdDict, callback);
					}
					else
					{
						callback.Invoke(false);	
						MainUIController.Instance.MoveToAction("RESTART");
					}
				};
			}
		});
	}

	public static void DeleteCar(string carID, System.Action<bool> callback)
	{
		ServerCommManager.DeleteCar(carID, (bool _isSuccess, Dictionary<string, object> _returndata) =>
		{
			if (_isSuccess)
			{
				
				// The local car is removed only once the server confirms the deletion.
				GameDataManager.PlayerDataManager.DeleteCar(carID);

				callback.Invoke(true);
			}
			else
			{
				PopupPanel _errorPopup = PopupController.AddErrorConfirmPopup(_returndata);
				_errorPopup.onResponded = (PopupPanel.ResponseEnum _response) =>
				{
					if (_response == PopupPanel.ResponseEnum.Yes)
					{
						DeleteCar(carID, callback);
					}
					else
					{
						callback.Invoke(false);	
						MainUIController.Instance.MoveToAction("RESTART");
					}
				};
			}
		});
	}

	public static void SetMainCar(string carID, System.Action<bool> callback)
	{
		ServerCommManager.SetMainCar(carID, (bool _isSuccess, Dictionary<string,object> _returndata) =>
		{
            if (_isSuccess)
            {
				// Main car selection is mirrored locally only after the server accepts it.
				GameDataManager.PlayerDataManager.MainCarId = carID;
				callback.Invoke(true);
            } else
            {
				PopupPanel _errorPopup = PopupController.AddErrorConfirmPopup(_returndata);
				_errorPopup.onResponded = (PopupPanel.ResponseEnum _response) =>
				{
					if (_response == PopupPanel.ResponseEnum.Yes)
					{
						SetMainCar(carID, callback);
					}
					else
					{
						callback.Invoke(false);	
						MainUIController.Instance.MoveToAction("RESTART");
					}
				};
			}
		});
	}

	/// <summary>
	/// usedItemsIDs are passed on to the handler so the consumed parts are removed locally on
	/// success; the retry closure captures every original argument.
	/// </summary>
	public static void UpgradePart(string itemID, List<string> usedItemsIDs, System.Action<bool> callback)
	{
		ServerCommManager.UpgradePart(itemID, usedItemsIDs, (bool _isSuccess, Dictionary<string,object> _data) =>
		{
			HandleUpgradePart(usedItemsIDs, _isSuccess, _data, callback, () =>
				{
					UpgradePart(itemID, usedItemsIDs, callback);
				});
		});
	}

	public static void ModPart(string itemID, int slotNo, System.Action<bool> callback)
	{
		ServerCommManager.ModPart(itemID, slotNo, (bool _isSuccess, Dictionary<string,object> _returndata) =>
		{
			// Null for usedItemsIDs means no parts are removed locally after a mod.
			HandleUpgradePart(null, _isSuccess, _returndata, callback, () =>
				{
					ModPart(itemID, slotNo, callback);
				});
		});
	}

	public static void ConfirmMod(string itemID, string modID, System.Action<bool> callback)
	{
		ServerCommManager.ConfirmMod(itemID, modID, (bool _isSuccess, Dictionary<string,object> _returndata) =>
		{

		});
	}

	/// <summary>
	/// Applies only the sections the reply contains, each being optional: a reply whose data holds
	/// just a "part" entry updates that part and leaves player info and materials untouched. The
	/// consumed parts are removed after those updates, and then the callback gets true. On failure
	/// _retryCallback repeats whichever public call started the request.
	/// </summary>
	static void HandleUpgradePart(List<string> usedItemsIDs, bool _isSuccess, Dictionary<string,object> _returndata, System.Action<bool> _callback, System.Action _retryCallback)
	{
		if (_isSuccess)
		{					
			// A missing "data" entry, or one that is not a dictionary, throws here instead of
			// reaching the callback.
			Dictionary<string,object> _data = (Dictionary<string,object>)_returndata["data"];
			if (_data.ContainsKey(playerInfoKey))
			{
				Dictionary<string,object> _infoDict = (Dictionary<string,object>)_data[playerInfoKey];
				GameDataManager.PlayerDataManager.UpdateInfo(_infoDict);
			}

			if (_data.ContainsKey(partKey))
			{
				GameDataManager.PlayerDataManager.UpdatePart((Dictionary<string,object>)_data[partKey]);
			}

			if (_data.ContainsKey(materialKey))
			{
				// The second argument is false here, whereas HandleDecomposeParts passes true and
				// uses the returned dictionary.
				GameDataManager.PlayerDataManager.UpdateMaterials((List<object>)_data[materialKey], false);
			}

			if (usedItemsIDs != null)
			{
				GameDataManager.PlayerDataManager.RemoveParts(usedItemsIDs);
			}
			_callback.Invoke(true);
		}
		else
		{
			PopupPanel _errorPopup = PopupController.AddErrorConfirmPopup(_returndata);
			_errorPopup.onResponded = (PopupPanel.ResponseEnum _response) =>
			{
				if (_response == PopupPanel.ResponseEnum.Yes)
				{
					_retryCallback.Invoke();
				}
				else
				{
					_callback.Invoke(false);	
					MainUIController.Instance.MoveToAction("RESTART");
				}
			};
		}
	}

	public static void SellParts(List<string> itemsIDs, System.Action<bool> callback)
	{
		ServerCommManager.SellPart(itemsIDs, (bool _isSuccess, Dictionary<string,object> _data) =>
		{
			HandleSellParts(itemsIDs, _isSuccess, _data, callback, () =>
				{
					SellParts(itemsIDs, callback);
				});
		});
	}

	/// <summary>
	/// Unlike HandleUpgradePart, the whole data dictionary is treated as player info rather than
	/// being looked up under playerInfoKey. The sold parts are removed locally afterwards.
	/// </summary>
	static void HandleSellParts(List<string> itemsIDs, bool _isSuccess, Dictionary<string,object> _returndata, System.Action<bool> _callback, System.Action _retryCallback)
	{
		if (_isSuccess)
		{
			Dictionary<string,object> _data = (Dictionary<string,object>)_returndata["data"];
			GameDataManager.PlayerDataManager.UpdateInfo(_data);

			GameDataManager.PlayerDataManager.RemoveParts(itemsIDs);
			_callback.Invoke(true);
		}
		else
		{
			PopupPanel _errorPopup = PopupController.AddErrorConfirmPopup(_returndata);
			_errorPopup.onResponded = (PopupPanel.ResponseEnum _response) =>
			{
				if (_response == PopupPanel.ResponseEnum.Yes)
				{
					_retryCallback.Invoke();
				}
				else
				{
					_callback.Invoke(false);	
					MainUIController.Instance.MoveToAction("RESTART");
				}
			};
		}
	}

	public static void DecomposeParts(List<string> itemsIDs, System.Action<bool, Dictionary<string, int>> callback)
	{
		ServerCommManager.DecomposePart(itemsIDs, (bool _isSuccess, Dictionary<string,object> _data) =>
		{
			HandleDecomposeParts(itemsIDs, _isSuccess, _data, callback, () =>
				{
					DecomposeParts(itemsIDs, callback);
				});
		});
	}

	/// <summary>
	/// Here "data" is a list of material entries. UpdateMaterials, called with true, returns a
	/// dictionary that is handed to the callback, while a declined retry passes null in its place.
	/// </summary>
	static void HandleDecomposeParts(List<string> itemsIDs, bool _isSuccess, Dictionary<string,object> _returndata, System.Action<bool, Dictionary<string, int>> _callback, System.Action _retryCallback)
	{
		if (_isSuccess)
		{
			List<object> _data = (List<object>)_returndata["data"];

			Dictionary<string, int> additionDict = GameDataManager.PlayerDataManager.UpdateMaterials(_data, true);

			GameDataManager.PlayerDataManager.RemoveParts(itemsIDs);
			_callback.Invoke(true, additionDict);
		}
		else
		{
			PopupPanel _errorPopup = PopupController.AddErrorConfirmPopup(_returndata);
			_errorPopup.onResponded = (PopupPanel.ResponseEnum _response) =>
			{
				if (_response == PopupPanel.ResponseEnum.Yes)
				{
					_retryCallback.Invoke();
				}
				else
				{
					_callback.Invoke(false, null);	
					MainUIController.Instance.MoveToAction("RESTART");
				}
			};
		}
	}

	public static void UpdateBodySticker(string itemId, string stickerId, Color32 color, System.Action<bool> callback)
	{
		// The color is packed into an int by Util.ColorToInt before sending. The reply goes
		// through the upgrade handler with no parts to remove, so any info, part or material
		// sections it carries are applied.
		ServerCommManager.EditPart(itemId, Util.ColorToInt(color), stickerId, delegate(bool _isSuccess, Dictionary<string, object> _data) {
			HandleUpgradePart(null, _isSuccess, _data, callback, () =>
				{
					UpdateBodySticker(itemId, stickerId, color, callback);
				});
		});
	}

	#endregion

	#region FRAGMENT
	/// <summary>
	/// On success the reply's data holds a "fragment" dictionary with the remaining quantity and a
	/// new part under partKey. The fragment count is set to that quantity rather than reduced, the
	/// part is added, and the callback receives the quantity. On failure a generic localized retry
	/// popup appears, and cancelling gives callback(false, -1) without the restart that the other
	/// operations trigger.
	/// </summary>
	public static void RedeemFragments(string fragmentId, System.Action<bool, int> callback)
	{
		ServerCommManager.RedeemFragments(fragmentId, (bool _isSuccess, Dictionary<string,object> _returndata) =>
		{
			if (_isSuccess)
			{			
				Dictionary<string,object> _data = (Dictionary<string,object>)_returndata["data"];
				Dictionary<string,object> _fragmentDict = (Dictionary<string,object>)_data["fragment"];
				// Convert.ToInt32 accepts whichever numeric type the parsed reply holds for "qty".
				int qty = System.Convert.ToInt32(_fragmentDict["qty"]);
				GameDataManager.PlayerDataManager.SetFragments(fragmentId, qty);

				Dictionary<string,object> _partDict = (Dictionary<string,object>)_data[partKey];

				GameDataManager.PlayerDataManager.AddNewPart(_partDict);
				callback(_isSuccess, qty);
			}
			else
			{
				PopupPanel _errorPopup = PopupController.AddConfirmPopup(" ", TwitchyDynamicLocalizer.Get("RADEEM_FRAGMENT_FAIL"),
					TwitchyDynamicLocalizer.Get("RETRY"), TwitchyDynamicLocalizer.Get("CANCEL"),
					PopupController.PopupActionEnum.Queue, null);
				_errorPopup.onResponded = (PopupPanel.ResponseEnum _response) =>
				{
					if (_response == PopupPanel.ResponseEnum.Yes)
					{
						RedeemFragments(fragmentId, callback);
					}
					else
					{
						callback.Invoke(false, -1);	
					}
				};
			}
		});
	}
	#endregion

	#region MATERIAL
	public static void SellMaterial(string matId, int matQty, System.Action<bool> callback)
	{
		ServerCommManager.SellMaterial(matId, matQty, (bool _isSuccess, Dictionary<string,object> _data) =>
		{
			// The raw reply is logged before branching, so both successful and failed replies are
			// recorded.
			TwitchyDebug.UpdateDictionary("SellMaterial", _data);
			if (_isSuccess)
			{	
				GameDataManager.PlayerDataManager.UpdateInfo((Dictionary<string,object>)_data["data"]);
				// The sold quantity is subtracted locally by passing its negation; selling 3 adds
				// -3.
				GameDataManager.PlayerDataManager.AddMaterialsQty(matId, matQty * -1);
				callback.Invoke(true);
			}
			else
			{
				PopupPanel _errorPopup = PopupController.AddErrorConfirmPopup(_data);
				_errorPopup.onResponded = (PopupPanel.ResponseEnum _response) =>
				{
					if (_response == PopupPanel.ResponseEnum.Yes)
					{
						SellMaterial(matId, matQty, callback);
					}
					else
					{
						callback.Invoke(false);	
						MainUIController.Instance.MoveToAction("RESTART");
					}
				};
			}
		});
	}
	#endregion
}
