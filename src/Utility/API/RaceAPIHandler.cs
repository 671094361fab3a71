/*
 * Sends race and event requests through ServerCommManager and turns each reply into local data
 * updates plus a call to the caller's callback. Story, activity, ranked and time-attack start and
 * finish calls share HandleRaceStart and HandleRaceFinish, which branch on RaceMode. Each of these
 * calls passes a retry delegate that calls the same public method again with its original
 * arguments. On failure an error confirm popup opens: Yes replays the request, and a new popup
 * follows each further failure. No gives the caller a failure result and, in every method except
 * GetPlayerRankRecords, also moves the UI to the RESTART action.
 */
using UnityEngine;
using System.Collections.Generic;

using MiniJSON;

public static class RaceAPIHandler
{
	// StartStoryRace
	public static void StartStoryRace(string _stageID, Dictionary<string, object> extraData, System.Action<bool, string> _callback)
	{
		// The inner delegate is the retry: it calls StartStoryRace again with the same stage,
		// extra data and callback, so a retried request matches the first one.
		ServerCommManager.StartStoryRace(_stageID, extraData, delegate(bool _isSuccess, Dictionary<string, object> _data) {
			HandleRaceStart(RaceMode.STORY, _stageID, _isSuccess, _data, _callback, delegate() {
				StartStoryRace(_stageID, extraData, _callback);
			});
		});
	}
	
	// FinishStoryRace
	public static void FinishStoryRace(string stageID, string storyRaceID, int rank, Dictionary<string, object> raceData, System.Action<bool, Dictionary<string, object>> _callback)
	{
		// Only storyRaceID, rank and raceData go to the server. stageID stays local:
		// HandleRaceFinish uses it to store the stage record and to tag logged reward drops.
		ServerCommManager.FinishStoryRace(storyRaceID, rank, raceData, delegate(bool _isSuccess, Dictionary<string, object> _data) {
			HandleRaceFinish(RaceMode.STORY, stageID, storyRaceID, rank, _isSuccess, _data, _callback, delegate() {
				FinishStoryRace(stageID, storyRaceID, rank, raceData, _callback);
			});
		});
	}
	
	// StartActivityRace
	public static void StartActivityRace(string _eventID, string _stageID, int _level, Dictionary<string, object> extraData, System.Action<bool, string> _callback)
	{
		// Uses the event endpoint with ACTIVITY mode. HandleRaceStart treats ACTIVITY like STORY:
		// it refreshes stamina if present and hands the callback the reply's raceId.
		ServerCommManager.StartEventRaces(_eventID, _stageID, _level, extraData, delegate(bool _isSuccess, Dictionary<string, object> _data) {
			HandleRaceStart(RaceMode.ACTIVITY, _stageID, _isSuccess, _data, _callback, delegate() {
				StartActivityRace(_eventID, _stageID, _level, extraData, _callback);
			});
		});
	}
	
	// FinishActivityRace
	public static void FinishActivityRace(string eventID, string stageID, string raceID, int rank, Dictionary<string, object> extraData, System.Action<bool, Dictionary<string,object>> _callback)
	{
		// ACTIVITY finishes are handled like STORY ones, so a positive rank is stored as a stage
		// record under stageID.
		ServerCommManager.FinishEventRaces(eventID, raceID, rank, extraData, delegate(bool _isSuccess, Dictionary<string, object> _data) {
			HandleRaceFinish(RaceMode.ACTIVITY, stageID, raceID, rank, _isSuccess, _data, _callback, delegate() {
				FinishActivityRace(eventID, stageID, raceID, rank, extraData, _callback);
			});
		});
	}

	// GetRankRecords
	public static void GetPlayerRankRecords(string eventID, List<string> playerIds, System.Action<bool, List<object>> callback)
	{
		ServerCommManager.GetRankRecords(eventID, playerIds, delegate(bool _isSuccess, Dictionary<string, object> _data){
			if (_isSuccess)
			{
				// The caller gets the reply's data entry cast straight to a list of untyped rows.
				callback.Invoke(true, (List<object>)_data["data"]);
			}
			else
			{
				// handle error
				var popup = PopupController.AddErrorConfirmPopup(_data);
				popup.onResponded = delegate(PopupPanel.ResponseEnum _response)
				{
					if (_response == PopupPanel.ResponseEnum.Yes)
					{
						GetPlayerRankRecords(eventID, playerIds, callback);
					}
					else
					{
						// Declining gives the caller (false, null) but, unlike the other fetches
						// here, leaves the current screen in place.
						callback.Invoke(false, null);
					}
				};
			}
		});
	}

	public static void GetRankRecords(string eventID, List<string> playerIds, System.Action<bool, Dictionary<string, object>> callback)
	{
		ServerCommManager.GetRankRecords(eventID, playerIds, delegate(bool _isSuccess, Dictionary<string, object> _data){
			if (_isSuccess)
			{
			}
			else
			{
				// handle error
				var popup = PopupController.AddErrorConfirmPopup(_data);
				popup.onResponded = delegate(PopupPanel.ResponseEnum _response)
				{
					if (_response == PopupPanel.ResponseEnum.Yes)
					{
						GetRankRecords(eventID, playerIds, callback);
					}
					else
					{
						// The caller is told about the failure before the UI moves to RESTART.
						callback.Invoke(false, null);
						MainUIController.Instance.MoveToAction("RESTART");
					}
				};
			}
		});
	}

	public static void GetLeaderboard(string eventID, System.Action<bool, List<object>> callback)
	{
		ServerCommManager.GetLeaderboard(eventID, delegate(bool _isSuccess, Dictionary<string, object> _data){
			if (_isSuccess)
			{
				// Leaderboard rows come back as the untyped list under data.
				callback.Invoke(true, (List<object>)_data["data"]);
			}
			else
			{
				// handle error
				var popup = PopupController.AddErrorConfirmPopup(_data);
				popup.onResponded = delegate(PopupPanel.ResponseEnum _response)
				{
					if (_response == PopupPanel.ResponseEnum.Yes)
					{
						GetLeaderboard(eventID, callback);
					}
					else 
					{
						callback.Invoke(false, null);
						MainUIController.Instance.MoveToAction("RESTART");
					}
				};
			}
		});
	}

	public static void GetTicketRecord(string eventID, System.Action<bool, Dictionary<string, object>> callback)
	{
		ServerCommManager.GetTicketRecord(eventID, delegate(bool _isSuccess, Dictionary<string, object> _data){
			if (_isSuccess)
			{
				TwitchyDebug.UpdateDictionary("GetTicketRecord", _data);
				// The caller gets the inner data dictionary, not the whole reply.
				callback.Invoke(true, (Dictionary<string, object>)_data["data"]);
			}
			else
			{
				// A failure whose desc is exactly "Tournament Record Not Found." reaches the
				// caller as (true, null) with no popup. The ContainsKey check keeps the cast from
				// throwing when desc is absent.
				if (_data.ContainsKey("desc") && (string)_data["desc"] == "Tournament Record Not Found.")
				{
					callback.Invoke(true, null);
				}
				else
				{
					// handle error
					var popup = PopupController.AddErrorConfirmPopup(_data);
					popup.onResponded = delegate(PopupPanel.ResponseEnum _response)
					{
						if (_response == PopupPanel.ResponseEnum.Yes)
						{
							GetTicketRecord(eventID, callback);
						}
						else 
						{
							callback.Invoke(false, null);
							MainUIController.Instance.MoveToAction("RESTART");
						}
					};
				}
			}
		});
	}
	
	public static void RegisterRankedRace(RaceMode mode, string eventID, System.Action<bool> callback)
	{
		ServerCommManager.RegisterRankedRace(eventID, delegate(bool _isSuccess, Dictionary<string, object> _data){
			if (_isSuccess)
			{
				// The rest of the success path reads this data payload rather than the outer
				// reply.
				var data = (Dictionary<string, object>)_data["data"];

				TwitchyDebug.UpdateDictionary("RegisterRankedRace", _data);

				// Only PVP calls UsePvcTicket here, so other modes such as TA register without
				// changing the local ticket count.
				if (mode == RaceMode.PVP)
					GameDataManager.PlayerDataManager.UsePvcTicket();

				if (data.ContainsKey("info"))
					GameDataManager.PlayerDataManager.UpdateInfo((Dictionary<string, object>)data["info"]);

				// The whole data dictionary, not a sub-entry, is stored as the ticket record for
				// eventID.
				GameDataManager.PvpDataManager.UpdataTicketRecords(eventID, data);

				callback.Invoke(true);
			}
			else
			{
				// handle error
				var popup = PopupController.AddErrorConfirmPopup(_data);
				popup.onResponded = delegate(PopupPanel.ResponseEnum _response)
				{
					if (_response == PopupPanel.ResponseEnum.Yes)
					{
						RegisterRankedRace(mode, eventID, callback);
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

	public static void StartRankedRace(string eventID, Dictionary<string, object> extraData, System.Action<bool, string> callback)
	{
		ServerCommManager.StartRankedRace(eventID, extraData, delegate(bool _isSuccess, Dictionary<string, object> _returndata) {
			// eventID fills the stage-id slot, which HandleRaceStart does not read.
			HandleRaceStart(RaceMode.PVP, eventID, _isSuccess, _returndata, callback, delegate() {
				StartRankedRace(eventID, extraData, callback);
			});
		});
	}

	public static void FinishRankedRaces(string eventID, string stageID, string raceID, int rank, int pos, Dictionary<string, object> extraData, System.Action<bool, Dictionary<string,object>> callback)
	{
		ServerCommManager.FinishRankedRaces(eventID, raceID, rank, pos, extraData, delegate(bool _isSuccess, Dictionary<string, object> _data) {
			// pos goes to the server only. In PVP mode HandleRaceFinish stores any returned
			// ranking under PvpDataManager's PVP event id, not under this eventID.
			HandleRaceFinish(RaceMode.PVP, stageID, raceID, rank, _isSuccess, _data, callback, delegate() {
				FinishRankedRaces(eventID, stageID, raceID, rank, pos, extraData, callback);
			});
		});
	}
	
	public static void StartTimeAttackRace(string eventID, Dictionary<string, object> extraData, System.Action<bool, string> callback)
	{
		// Time attack sends the same ranked-race start request. Only the TA mode differs, and it
		// makes HandleRaceStart drop the time-attack event's ticket record.
		ServerCommManager.StartRankedRace(eventID, extraData, delegate(bool _isSuccess, Dictionary<string, object> _returndata) {
			HandleRaceStart(RaceMode.TA, eventID, _isSuccess, _returndata, callback, delegate() {
				StartTimeAttackRace(eventID, extraData, callback);
			});
		});
	}
	
	public static void FinishTimeAttackRaces(string eventID, string stageID, string raceID, int rank, int pos, Dictionary<string, object> extraData, System.Action<bool, Dictionary<string,object>> callback)
	{
		// Sends the same finish request as FinishRankedRaces, but TA mode stores the returned
		// ranking under the time-attack event id.
		ServerCommManager.FinishRankedRaces(eventID, raceID, rank, pos, extraData, delegate(bool _isSuccess, Dictionary<string, object> _data) {
			HandleRaceFinish(RaceMode.TA, stageID, raceID, rank, _isSuccess, _data, callback, delegate() {
				FinishTimeAttackRaces(eventID, stageID, raceID, rank, pos, extraData, callback);
			});
		});
	}

	
	// ================Private Function=============================
	private static void HandleRaceStart(RaceMode mode, string _stageID, bool _isSuccess, Dictionary<string, object> _returndata, System.Action<bool, string> _callback, System.Action _retryCallback)
	{
		// The reply is serialized and logged before it is read, so failed replies appear in the
		// log too.
		TwitchyDebug.Log("HandleRaceStart=\n" + MiniJSON.Json.Serialize(_returndata));
		if (_isSuccess)
		{
			// Each of the three branches reads data.raceId and refreshes stamina when present. A
			// mode outside STORY, ACTIVITY, PVP and TA matches no branch, and the callback is not
			// invoked.
			if (mode == RaceMode.STORY || mode == RaceMode.ACTIVITY)
			{
				var data = (Dictionary<string, object>)_returndata["data"];
				if (data.ContainsKey("stamina"))
					GameDataManager.PlayerDataManager.UpdateStamina((Dictionary<string, object>)data["stamina"]);

				// The raceId from the reply is what the matching finish call later sends back to
				// the server.
				string _raceID = (string)data["raceId"];

				_callback.Invoke(_isSuccess, _raceID);
			}
			else if (mode == RaceMode.PVP)
			{
				// The event id comes from PvpDataManager, not from the id the caller passed in.
				GameDataManager.PvpDataManager.RemoveTicketRecord(GameDataManager.PvpDataManager.GetPvpEventId());

				var data = (Dictionary<string, object>)_returndata["data"];
				if (data.ContainsKey("stamina"))
					GameDataManager.PlayerDataManager.UpdateStamina((Dictionary<string, object>)data["stamina"]);
				
				string _raceID = (string)data["raceId"];
				
				_callback.Invoke(_isSuccess, _raceID);
			}
			else if (mode == RaceMode.TA)
			{
				GameDataManager.PvpDataManager.RemoveTicketRecord(GameDataManager.PvpDataManager.GetTimeAttackEventId());
				
				var data = (Dictionary<string, object>)_returndata["data"];
				if (data.ContainsKey("stamina"))
					GameDataManager.PlayerDataManager.UpdateStamina((Dictionary<string, object>)data["stamina"]);
				
				string _raceID = (string)data["raceId"];
				
				_callback.Invoke(_isSuccess, _raceID);
			}
		}
		else
		{
			// handle error
			var popup = PopupController.AddErrorConfirmPopup(_returndata);
			popup.onResponded = delegate(PopupPanel.ResponseEnum _response)
			{
				if (_response == PopupPanel.ResponseEnum.Yes)
				{
					// The retry delegate replays the original public call, including its own reply
					// handling.
					_retryCallback.Invoke();
				}
				else // No
				{
					// The caller gets an empty race id with false, before the UI moves to RESTART.
					_callback.Invoke(false, string.Empty);
					MainUIController.Instance.MoveToAction("RESTART");
				}
			};
		}
	}
	
	private static void HandleRaceFinish(RaceMode mode, string stageID, string storyRaceID, int rank, bool _isSuccess, Dictionary<string, object> _returndata, System.Action<bool, Dictionary<string,object>> _callback, System.Action _retryCallback)
	{
		TwitchyDebug.Log("HandleRaceFinish=\n" + MiniJSON.Json.Serialize(_returndata));
		if (_isSuccess)
		{
			var data = (Dictionary<string, object>)_returndata["data"];
			
			// These empty defaults keep the later Count checks and the stamina entry valid when
			// the reply has no info or stamina.
			Dictionary<string, int> playerInfoUpdate = new Dictionary<string, int>();
			Dictionary<string, int> staminaUpdate = new Dictionary<string, int>();
			Dictionary<string, object> retData = new Dictionary<string, object>();
			
			if (data.ContainsKey("info"))
				playerInfoUpdate = GameDataManager.PlayerDataManager.UpdateInfo((Dictionary<string, object>)data["info"]);
			
			if (data.ContainsKey("stamina"))
				staminaUpdate = GameDataManager.PlayerDataManager.UpdateStamina((Dictionary<string, object>)data["stamina"]);
			
			// limits, when present, go to UpdateInventory and are not passed on in retData.
			if (data.ContainsKey("limits"))
				GameDataManager.PlayerDataManager.UpdateInventory((Dictionary<string, object>)data["limits"]);
			
			var rewards = new List<object>();
			if (data.ContainsKey("rewards"))
			{
				rewards = (List<object>)data["rewards"];
				
				// Add to player data
				GameDataManager.PlayerDataManager.AddRewards(rewards);
				
				foreach (var reward in rewards)
				{
					var rewardData = (Dictionary<string, object>)reward;

					// Coins, exp and zero-quantity entries are not logged. qty goes through
					// Convert.ToInt32 because MiniJSON returns numbers as long or double.
					if ((string)rewardData["type"] == "coins" || (string)rewardData["type"] == "exp" || System.Convert.ToInt32(rewardData["qty"]) == 0)
						continue;
					
					string s_reward_type = (string)rewardData["type"];
					// For example, {type:"rndpart", qty:1, data:{partId:"p7"}} logs (stageID,
					// "part", "p7"). A part's id sits in its nested data, while mats and frags
					// keep id at the top level. Other types are skipped.
					if (s_reward_type == "part" || s_reward_type == "rndpart")
					{
						var part = (Dictionary<string, object>)rewardData["data"];
						string partTypeId = (string)part["partId"];
						
						FlurryTopManager.LogRewardDropped(stageID, "part", partTypeId);
					}
					else if (s_reward_type == "mat" || s_reward_type == "rndmat")
					{
						string matId = (string)rewardData["id"];
						FlurryTopManager.LogRewardDropped(stageID, "mat", matId);
					}
					else if (s_reward_type == "frag" || s_reward_type == "rndfrag")
					{
						string fragId = (string)rewardData["id"];
						FlurryTopManager.LogRewardDropped(stageID, "frag", fragId);
					}
				}
			}
			
			// A stage record is stored only when rank is above 0; a rank of 0 or below leaves the
			// records unchanged.
			if (mode == RaceMode.STORY || mode == RaceMode.ACTIVITY)
			{
				// Update player record
				if (rank > 0)
					GameDataManager.PlayerDataManager.AddStageRecord(stageID, rank);
			}
			else if (mode == RaceMode.PVP)
			{
				if (data.ContainsKey("ranking"))
				{
					// The ranking is both returned to the caller and cached for the event.
					retData.Add("ranking", (Dictionary<string, object>)data["ranking"]);
					GameDataManager.PvpDataManager.SetPlayerRanking(GameDataManager.PvpDataManager.GetPvpEventId(), (Dictionary<string, object>)data["ranking"]);
				}
			}
			else if (mode == RaceMode.TA)
			{
				if (data.ContainsKey("ranking"))
				{
					retData.Add("ranking", (Dictionary<string, object>)data["ranking"]);
					GameDataManager.PvpDataManager.SetPlayerRanking(GameDataManager.PvpDataManager.GetTimeAttackEventId(), (Dictionary<string, object>)data["ranking"]);
				}
			}
			
			// retData always holds mode (the enum name, e.g. "PVP") and stamina. update, rewards
			// and ranking appear only when present and non-empty.
			retData.Add("mode", System.Enum.GetName(typeof(RaceMode), mode));
			
			if (playerInfoUpdate.Count > 0)
				retData.Add("update", playerInfoUpdate);
			
			if (rewards.Count > 0)
				retData.Add("rewards", rewards);
			
			retData.Add("stamina", staminaUpdate);
			
			FlurryTopManager.LogRaceResult(mode, stageID, "No Error");
			
			_callback.Invoke(_isSuccess, retData);
		}
		else
		{
			// handle error
			var popup = PopupController.AddErrorConfirmPopup(_returndata);
			popup.onResponded = delegate(PopupPanel.ResponseEnum _response)
			{
				if (_response == PopupPanel.ResponseEnum.Yes)
				{
					_retryCallback.Invoke();
				}
				else // No
				{
					// A failure is logged only when the player declines to retry, using the
					// reply's error string.
					FlurryTopManager.LogRaceResult(mode, stageID, (string)_returndata["error"]);
					
					_callback.Invoke(false, null);
					MainUIController.Instance.MoveToAction("RESTART");
				}
			};
		}
	}
}
