/*
 * Fetches event definitions and event progress from the server and routes them into the stage,
 * store and pvp data managers. Every GetEvent loader funnels its reply into HandleLoadEvents,
 * which dispatches each event by its "type" field. On failure HandleLoadEvents shows a localized
 * retry popup whose cancel path sends the player back to title login. The progress loaders build a
 * request path for ServerCommManager.GetProgress. Only LoadCurrentEventsProgress stores the reply
 * and offers a retry; the other two call back whatever the result.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Twitchy;
using Twitchy.Localization;

public static class EventAPIHandler
{
	/// <summary>
	/// Loads the story progress.
	/// </summary>
	public static void LoadStoryProgress(System.Action callback)
	{
		// The callback runs once the request finishes, whether or not it succeeded.
		ServerCommManager.GetProgress("stage", (bool _isSuccess, Dictionary<string, object> _data) =>
		{
			callback.Invoke();
		});
	}

	public static void LoadCurrentEventsProgress(System.Action<bool> callback)
	{
		// A null id list ends the call with false and sends no request. Otherwise the ids are
		// joined with commas, so "e1" and "e2" give "events?q=e1,e2", while an empty list sends
		// "events?q=" with nothing after it.
		List<string> currentIDList = GameDataManager.StageDataManager.GetCurrentEventIds();
		if (currentIDList == null)
		{
			callback.Invoke(false);
			return;
		}
		string path = "events?q=";
		for (int i = 0; i < currentIDList.Count; i++)
		{
			path += currentIDList[i];
			if (i != currentIDList.Count - 1)
			{
				path += ",";
			}
		}
		ServerCommManager.GetProgress(path, (bool _isSuccess, Dictionary<string, object> _data) =>
		{
			if (_isSuccess)
			{
				// The whole "data" dictionary is handed to PlayerDataManager in one call.
				GameDataManager.PlayerDataManager.UpdataAllEventProgress((Dictionary<string, object>)_data["data"]);
				callback.Invoke(true);
			}
			else
			{
				PopupPanel _errorPopup = PopupController.AddConfirmPopup(" ", TwitchyDynamicLocalizer.Get("CONNECT_ERROR"),
					TwitchyDynamicLocalizer.Get("RETRY"), TwitchyDynamicLocalizer.Get("CANCEL"),
					PopupController.PopupActionEnum.Queue, null);
				_errorPopup.onResponded = (PopupPanel.ResponseEnum _response) =>
				{
					if (_response == PopupPanel.ResponseEnum.Yes)
					{
						LoadCurrentEventsProgress(callback);
					}
					else
					{
						// Unlike HandleLoadEvents, cancelling here only reports false and does not
						// return to title login.
						callback.Invoke(false);
					}
				};
			}
		});
	}

	public static void LoadActivityProgress(string eventId, System.Action callback)
	{
		ServerCommManager.GetProgress("events/" + eventId, (bool _isSuccess, Dictionary<string, object> _data) =>
		{
			callback.Invoke();
		});
	}

	public static void LoadStoryEvents(System.Action<bool> callback)
	{
		// Event paths start with a slash, and LoadAllEvents passes an empty string instead.
		ServerCommManager.GetEvent("/story", (bool _isSuccess, Dictionary<string, object> _data) =>
		{
			HandleLoadEvents(_isSuccess, _data, callback, () =>
				{
					LoadStoryEvents(callback);
				});
		});
	}

	public static void LoadTimeAttackEvents(System.Action<bool> callback)
	{
		ServerCommManager.GetEvent("/ta", (bool _isSuccess, Dictionary<string, object> _data) =>
			{
				HandleLoadEvents(_isSuccess, _data, callback, () =>
					{
						LoadTimeAttackEvents(callback);
					});
			});
	}

	public static void LoadPvpEvents(System.Action<bool> callback)
	{
		ServerCommManager.GetEvent("/pvp", (bool _isSuccess, Dictionary<string, object> _data) =>
			{
				HandleLoadEvents(_isSuccess, _data, callback, () =>
					{
						LoadPvpEvents(callback);
					});
			});
	}	

	public static void LoadDrawEvents(System.Action<bool> callback)
	{
		ServerCommManager.GetEvent("/draw", (bool _isSuccess, Dictionary<string, object> _data) =>
			{
				TwitchyDebug.UpdateDictionary("GetEvent Draw", _data);
				HandleLoadEvents(_isSuccess, _data, callback, () =>
					{
						LoadDrawEvents(callback);
					});
			});
	}

	public static void LoadActivityEvents(System.Action<bool> callback)
	{
		ServerCommManager.GetEvent("/race", (bool _isSuccess, Dictionary<string, object> _data) =>
		{		
			if (_isSuccess)
			{
				// Existing activity activation is cleared only after a successful request and
				// before HandleLoadEvents applies the reply's entries, so a failed request leaves
				// the previous activation in place.
				GameDataManager.StageDataManager.ClearActivityActivation();
			}
			HandleLoadEvents(_isSuccess, _data, callback, () =>
				{
					LoadActivityEvents(callback);
				});
		});
	}

	public static void LoadAllEvents(System.Action<bool> callback)
	{
		ServerCommManager.GetEvent(string.Empty, (bool _isSuccess, Dictionary<string, object> _data) =>
		{
			HandleLoadEvents(_isSuccess, _data, callback, () =>
				{
					LoadAllEvents(callback);
				});
		});
	}

	/// <summary>
	/// Both "story" and "race" events update stage activation, "draw" goes to the store, and "pvp"
	/// and "ta" go to the pvp manager. Entries of any other type are skipped.
	/// </summary>
	static void HandleLoadEvents(bool _isSuccess, Dictionary<string, object> _returnData, System.Action<bool> _callback, System.Action _retryCallback)
	{
		TwitchyDebug.UpdateDictionary("HandleLoadEvents", _returnData);
		if (_isSuccess)
		{			
			List<object> _eventsDataList = (List<object>)_returnData["data"];
			foreach (var eventData in _eventsDataList)
			{
				Dictionary<string, object> _eventDict = (Dictionary<string, object>)eventData;
				// A "type" value that is not a string makes this cast throw.
				string typeStr = (string)_eventDict["type"];

				if (typeStr == "story")
				{
					GameDataManager.StageDataManager.UpdateStageActivation(_eventDict);
				}
				else if (typeStr == "race")
				{
					GameDataManager.StageDataManager.UpdateStageActivation(_eventDict);
				}
				else if (typeStr == "draw")
				{
					GameDataManager.StoreDataManager.UpdateDrawActivation(_eventDict);
				}
				else if (typeStr == "pvp")
				{
					GameDataManager.PvpDataManager.UpdatePvpActivation(_eventDict);
				}
				else if (typeStr == "ta")
				{
					GameDataManager.PvpDataManager.UpdateTimeAttackActivation(_eventDict);
				}		
			}
			_callback.Invoke(true);
		} else
		{
			// The server's "error" value is used directly as a localization key, with
			// "UnknownError" used when the reply has none.
			string _error = "UnknownError";
			if (_returnData.ContainsKey("error"))
			{
				_error = (string)_returnData["error"];
			}
			PopupPanel _errorPopup = PopupController.AddConfirmPopup(" ", TwitchyDynamicLocalizer.Get(_error),
				TwitchyDynamicLocalizer.Get("RETRY"), TwitchyDynamicLocalizer.Get("CANCEL"),
				PopupController.PopupActionEnum.Queue, null);
			_errorPopup.onResponded = (PopupPanel.ResponseEnum _response) =>
			{
				if (_response == PopupPanel.ResponseEnum.Yes)
				{
					_retryCallback.Invoke();
				}
				else
				{
					_callback.Invoke(false);			
					MainUIController.Instance.TitleRelogin(string.Empty);
				}
			};
		}
	}
}
