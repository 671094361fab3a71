/*
 * Caches the player's friends, sent and received friend requests and a list of random players as
 * dictionaries keyed by friend code, and wraps the server calls that fill and change them. Server
 * replies go through the Deserialize methods, which rebuild a whole cache, while local edits such
 * as removing a friend or a request or stamping a gift time patch single entries. Most server
 * wrappers show a retry/cancel popup on failure and call themselves again on Yes, so their
 * callback fires only after success or after the user cancels. UpdateFirendList runs the friend
 * and request fetches side by side and joins the two results. Random players are filtered against
 * the other three caches, so those should be loaded first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using Twitchy;
using Twitchy.Localization;

public class SocialManager : MonoBehaviour {
	/// <summary>
	/// Each cache stays null until its first successful load, so null means "never loaded" and an
	/// empty dictionary means "loaded, nothing there". Friend and request entries are dictionaries
	/// holding a "profile" dictionary with the friend code.
	/// </summary>
	private Dictionary<string, object> friendDict;
	private Dictionary<string,object> randomPlayerDict;
	private Dictionary<string, object> sentRequestsDict;
	private Dictionary<string,object> receivedRequestsDict;
	/// <summary>
	/// Set only when both the friend fetch and the request fetch succeed in UpdateFirendList;
	/// AcceptFriendRequest resets it to DateTime.MinValue to force the next refresh.
	/// </summary>
	private DateTime lastUpdateFirendListTime;
	/// <summary>
	/// Age in seconds after which UpdateFirendList treats the loaded caches as stale and fetches
	/// them again.
	/// </summary>
	private int firendListExpiredLimit = 20; // second
	/// <summary>
	/// When nothing is loaded, a new empty dictionary is returned, so writes to it never reach the
	/// cache; once loaded, callers get the live cache and their edits change it.
	/// </summary>
	public Dictionary<string,object> FriendList{
		get{
			if(friendDict!=null){
				return friendDict;
			}else{
				return new Dictionary<string,object>();
			}
		}
	}
	public bool HasFriendData(string friendCode) {
		return friendDict!=null && friendDict.ContainsKey(friendCode);
	}
	public bool HasSendRequestsData(string friendCode) {
		return sentRequestsDict!=null && sentRequestsDict.ContainsKey(friendCode);
	}
	public bool HasReceivedRequestsData(string friendCode) {
		return receivedRequestsDict!=null && receivedRequestsDict.ContainsKey(friendCode);
	}
	public Dictionary<string, object> GetFriendData(string friendCode) {
		if (HasFriendData(friendCode)) {
			Dictionary<string, object> friendData = (Dictionary<string, object>)friendDict [friendCode];
			return friendData;
		} else {
			return null;
		}
	}
	/// <summary>
	/// Fetches only when the friend list was never loaded; it ignores the expiry time and the
	/// request caches, so an old list is still reported as success.
	/// </summary>
	public void CheckFirendList(Action<bool> callback){
		if(friendDict == null){
			UpdateFirendList(callback);
		}else{
			callback(true);
		}
	}
	/// <summary>
	/// Returns one of five labels. An empty code or the player's own code is "SELF" with no fetch.
	/// Friends are checked before received requests, and received before sent, so a code found in
	/// several caches gets the first label. A failed load also yields "SELF".
	/// </summary>
	public void CheckFirendMode(string friendCode,Action<string> callback){
		if(Util.IsNullOrEmpty(friendCode) || friendCode == GameDataManager.PlayerDataManager.FriendCode ){
			callback("SELF");
		}else{
			CheckFirendList(delegate(bool success) {
				if (success) {
					if (GameDataManager.SocialManager.HasFriendData(friendCode)) {
						callback ("FRIEND");
					} else if (GameDataManager.SocialManager.HasReceivedRequestsData (friendCode)) {
						callback ("PENDING");
					} else if (GameDataManager.SocialManager.HasSendRequestsData (friendCode)) {
						callback ("SENT");
					} else {
						callback ("PLAYER");
					}
				} else {
					callback ("SELF");
				}
			});
		}
	}
	/// <summary>
	/// Refreshes when any of the three caches is missing or the last full refresh is more than 20
	/// seconds old. Example: refreshed at 12:00:00, called at 12:00:25 gives 25 &gt; 20, so it
	/// refetches; called at 12:00:15, it answers true without a server call.
	/// </summary>
	public void UpdateFirendList(Action<bool> callback){		
		bool needUpdate = false;
		if (friendDict == null || receivedRequestsDict == null || sentRequestsDict == null) {
			needUpdate = true;
		} else {
			if ((DateTime.UtcNow - lastUpdateFirendListTime).TotalSeconds > firendListExpiredLimit) {
				needUpdate = true;
			}
		}
		if (needUpdate) {
			// Both callbacks share these locals. Whichever finishes first only records its result;
			// the second sees aotherFinished set and reports the combined result once. The
			// timestamp moves only when both succeed, so a partial failure leaves the data stale
			// and the next call refetches.
			bool aotherFinished = false;
			bool aotherSuccessed = false;
			GetFriendRequests (delegate(bool _isSuccess) {
				if (aotherFinished) {
					if (_isSuccess && aotherSuccessed) {
						lastUpdateFirendListTime = DateTime.UtcNow;
					}
					callback (_isSuccess && aotherSuccessed);
				} else {	
					aotherFinished = true;
					aotherSuccessed = _isSuccess;
				}
			});
			GetFriendList (delegate(bool _isSuccess) {
				if (aotherFinished) {
					if (_isSuccess && aotherSuccessed) {
						lastUpdateFirendListTime = DateTime.UtcNow;
					}
					callback (_isSuccess && aotherSuccessed);
				} else {	
					aotherFinished = true;
					aotherSuccessed = _isSuccess;
				}
			});
		} else {
			callback (true);
		}
	}
	/// <summary>
	/// Same empty-dictionary fallback as FriendList: a new dictionary is returned until random
	/// players are loaded.
	/// </summary>
	public Dictionary<string,object> RandomPlayerList{
		get{
			if(randomPlayerDict!=null){
				return randomPlayerDict;
			}else{
				return new Dictionary<string,object>();
			}
		}
	}
	public bool HasRandomPlayerInList(string friendCode) {
		return randomPlayerDict!=null && randomPlayerDict.ContainsKey(friendCode);
	}
	public Dictionary<string, object> GetRandomPlayerData(string friendCode) {
		if (HasRandomPlayerInList(friendCode)) {
			Dictionary<string, object> friendData = (Dictionary<string, object>)randomPlayerDict [friendCode];
			return friendData;
		} else {
			return null;
		}
	}
// Sent requests
	public Dictionary<string,object> SentRequestsList{
		get{
			if(sentRequestsDict!=null){
				return sentRequestsDict;
			}else{
				return new Dictionary<string,object>();
			}
		}
	}
	public bool IsRequestSent(string friendCode){
		return sentRequestsDict != null && sentRequestsDict.ContainsKey(friendCode);
	}
	public Dictionary<string,object> GetSentRequest(string friendCode){
		if(IsRequestSent(friendCode)){
			Dictionary<string,object> requestData = (Dictionary<string,object>)sentRequestsDict[friendCode];
			return requestData;

		} else {
			return null;
		}
	}


// Received requests
	public Dictionary<string,object> ReceivedRequestsList {
		get {
			if (receivedRequestsDict!=null){
				return receivedRequestsDict;
			}else{
				return new Dictionary<string,object>();
			}
		}
	}
	public Dictionary<string,object> GetReceivedRequest(string friendCode){
		if(IsRequestReceived(friendCode)){
			Dictionary<string,object> requestData = (Dictionary<string,object>)receivedRequestsDict[friendCode];
			return requestData;
		} else {
			return null;
		}
	}
	public bool IsRequestReceived(string friendCode){
		return receivedRequestsDict != null && receivedRequestsDict.ContainsKey(friendCode);
	}

//utils
	private void DeserializeFriendList(List<object> list){
		friendDict = new Dictionary<string,object>();
		foreach(object item in list){
			Dictionary<string,object> data = (Dictionary<string,object>)item;
            Dictionary<string,object> profile = (Dictionary<string,object>)data["profile"];
            string friendCode = (string) profile ["friendCode"];
            friendDict[friendCode] = data;
		}
	}
	/// <summary>
	/// Skips the player, existing friends, and anyone in either request cache, so loading friends
	/// and requests before this keeps them out of the random list. Unlike the other lists, these
	/// entries carry "friendCode" at the top level rather than under "profile".
	/// </summary>
	public void DeserializeRandomPlayerList(List<object> list){		
		randomPlayerDict = new Dictionary<string,object>();
		foreach(object item in list){
			Dictionary<string,object> _randomData = (Dictionary<string,object>)item;
			string friendCode = (string) _randomData ["friendCode"];
			if(friendCode == GameDataManager.PlayerDataManager.FriendCode) {
				continue;
			}
			if(friendDict != null && friendDict.ContainsKey(friendCode)){
				continue;
			}
			if(sentRequestsDict != null && sentRequestsDict.ContainsKey(friendCode)){
				continue;
			}
			if(receivedRequestsDict != null && receivedRequestsDict.ContainsKey(friendCode)){
				continue;
			}
			randomPlayerDict[friendCode] = _randomData;
		}
	}
	/// <summary>
	/// Both request caches are rebuilt even when "sent" or "received" is absent; they end up empty
	/// rather than null and so count as loaded.
	/// </summary>
	public void DeserializeFriendRequests(Dictionary<string,object> requestsdata){
		TwitchyDebug.Log("DeserializeFriendRequests:"+requestsdata.ToJson());
		sentRequestsDict = new Dictionary<string,object>();
		receivedRequestsDict = new Dictionary<string,object>();
		if(requestsdata.ContainsKey("sent")){
			List<object> list = (List<object>)requestsdata["sent"];
			foreach(Dictionary<string,object> requestdata in list){
				Dictionary<string,object> profile = (Dictionary<string,object>)requestdata["profile"];
				string friendCode = (string) profile ["friendCode"];
				sentRequestsDict[friendCode] = requestdata;

				// remove random player in list
				if(randomPlayerDict != null && randomPlayerDict.ContainsKey(friendCode)){
					randomPlayerDict.Remove(friendCode);
				}
			}
		}
		if(requestsdata.ContainsKey("received")){
			List<object> list = (List<object>)requestsdata["received"];
			foreach(Dictionary<string,object> requestdata in list){
				Dictionary<string,object> profile = (Dictionary<string,object>)requestdata["profile"];
				string friendCode = (string) profile ["friendCode"];
				receivedRequestsDict[friendCode] = requestdata;

				// remove random player in list
				if(randomPlayerDict != null && randomPlayerDict.ContainsKey(friendCode)){
					randomPlayerDict.Remove(friendCode);
				}
			}

		}
	}
	// Remove Data
	public void UpdateGiftTime(string friendCode){
		if(friendDict!=null && friendDict.ContainsKey(friendCode)){
			Dictionary<string,object> friendData = (Dictionary<string,object>)friendDict[friendCode];
			friendData["giftTime"] = DateTime.UtcNow.ToString();
			friendDict[friendCode] = friendData;
		}
	}
	public void RemoveFriendData(string friendCode) {
		if (friendDict!=null && friendDict.ContainsKey(friendCode)) {
			friendDict.Remove (friendCode);
		}
	}
	/// <summary>
	/// Clears the code from both request caches, since a request could sit in either one.
	/// </summary>
	public void RemoveRequestData(string friendCode) {
		if (sentRequestsDict!=null && sentRequestsDict.ContainsKey(friendCode)) {
			sentRequestsDict.Remove (friendCode);
		}
		if (receivedRequestsDict!=null && receivedRequestsDict.ContainsKey(friendCode)) {
			receivedRequestsDict.Remove (friendCode);
		}
	}

	// web request
	public void SendRequestOrAcceptFriend(string friendCode,Action<bool> callback){
		if(friendDict.ContainsKey(friendCode)){
			callback(true);
		}
		else if(receivedRequestsDict.ContainsKey(friendCode)){
			AcceptFriendRequest(friendCode,callback);
		}else if(sentRequestsDict.ContainsKey(friendCode)){
			callback(true);
		}else{
			SendFriendRequest(friendCode,callback);
		}
	}

	/// <summary>
	/// Passes an empty friendId so RemoveFriend looks it up in the cached entry. Sent and received
	/// requests both go to RejectFriendRequest; an unknown code counts as success.
	/// </summary>
	public void RejectRequesOrRemoveFriend(string friendCode,Action<bool> callback){
		if(friendDict.ContainsKey(friendCode)){
			RemoveFriend(friendCode,string.Empty,callback);
		}
		else if(receivedRequestsDict.ContainsKey(friendCode) || sentRequestsDict.ContainsKey(friendCode)){
			RejectFriendRequest(friendCode,callback);
		}else{
			callback(true);
		}
	}

	//http request

	public void GetFriendList(Action<bool> callback){
		// On success the "data" list replaces the friend cache. On failure the popup is queued and
		// the callback waits for the user's answer: Yes repeats the whole call, anything else
		// reports false.
		ServerCommManager.ListFriends (delegate(bool _isSuccess, Dictionary<string, object> _data) {
			if (_isSuccess) {
				DeserializeFriendList((List<object>)_data ["data"]);
				callback (true);
			} else {
				PopupPanel panel = PopupController.AddConfirmPopup (" ", TwitchyDynamicLocalizer.Get ("LIST_FRIENDS_FAIL"), TwitchyDynamicLocalizer.Get ("RETRY"), TwitchyDynamicLocalizer.Get ("CANCEL"), PopupController.PopupActionEnum.Queue);
				panel.onResponded = delegate(PopupPanel.ResponseEnum _response) {
					if (_response == PopupPanel.ResponseEnum.Yes) {
						GetFriendList(callback); 
					} else {
						callback(false);
					}
				};

			}
		});
	}

	public void GetRandomPlayer(Action<bool> callback){
		// Friends and requests should be loaded before this call so that
		// DeserializeRandomPlayerList can filter them out.
		ServerCommManager.ListRandomPlayer (delegate(bool _isSuccess, Dictionary<string, object> _data) {
			if (_isSuccess) {
				DeserializeRandomPlayerList((List<object>)_data ["data"]);
				callback (true);
			} else {
				PopupPanel panel = PopupController.AddConfirmPopup (" ", TwitchyDynamicLocalizer.Get ("LIST_RANDOM_FAIL"), TwitchyDynamicLocalizer.Get ("RETRY"), TwitchyDynamicLocalizer.Get ("CANCEL"), PopupController.PopupActionEnum.Queue);
				panel.onResponded = delegate(PopupPanel.ResponseEnum _response) {
					if (_response == PopupPanel.ResponseEnum.Yes) {
						GetRandomPlayer(callback); 
					} else {
						callback(false);
					}
				};
			}
		});
	}

	/// <summary>
	/// Returns the player's "data" dictionary to the caller without touching any cache; on cancel
	/// the dictionary is null.
	/// </summary>
	public void SearchPlayerByFriendCode(string friendCode,Action<bool,Dictionary<string, object>> callback){
		ServerCommManager.GetPlayerInfo (friendCode, delegate(bool _isSuccess, Dictionary<string, object> _data) {
			if (_isSuccess) {
				callback(true,(Dictionary<string,object>)_data ["data"]);
			} else {
				PopupPanel panel = PopupController.AddConfirmPopup (" ", TwitchyDynamicLocalizer.Get ("SEARCH_FRIENDS_FAIL"), TwitchyDynamicLocalizer.Get ("RETRY"), TwitchyDynamicLocalizer.Get ("CANCEL"), PopupController.PopupActionEnum.Queue);
				panel.onResponded = delegate(PopupPanel.ResponseEnum _response) {
					if (_response == PopupPanel.ResponseEnum.Yes) {
						SearchPlayerByFriendCode(friendCode,callback); 
					} else {
						callback(false,null);
					}
				};
			}
		});
	}
	/// <summary>
	/// A success rebuilds both request caches and prunes the random list; a failure follows the
	/// same retry/cancel flow as GetFriendList.
	/// </summary>
	public void GetFriendRequests(Action<bool> callback){
		ServerCommManager.GetFriendRequests (delegate(bool _isSuccess, Dictionary<string, object> _data) {
			if (_isSuccess) {
				DeserializeFriendRequests((Dictionary<string,object>)_data["data"]);
				callback (true);
			} else {
				PopupPanel panel = PopupController.AddConfirmPopup (" ", TwitchyDynamicLocalizer.Get ("LIST_REQUESTS_FAIL"), TwitchyDynamicLocalizer.Get ("RETRY"), TwitchyDynamicLocalizer.Get ("CANCEL"), PopupController.PopupActionEnum.Queue);
				panel.onResponded = delegate(PopupPanel.ResponseEnum _response) {
					if (_response == PopupPanel.ResponseEnum.Yes) {
						GetFriendRequests(callback); 
					} else {
						callback(false);
					}
				};
			}
		});
	}



	/// <summary>
	/// The friend's code stamps the local gift time, while friendId is what the server receives. On
	/// failure the reply must be non-null, since its "desc" is read.
	/// </summary>
	public void SendGiftPoints(string friendCode,string friendId,Action<bool> callback,bool noPopup = false){
		ServerCommManager.SendGiftPoints (friendId, delegate(bool _isSuccess, Dictionary<string, object> _data) {
			if (_isSuccess) {
				UpdateGiftTime(friendCode);
				callback (true);
			} else {

				string _desc = string.Empty;
				if (_data.ContainsKey ("desc")) {
					_desc = (string)_data ["desc"];
				}

				// A "Not eligible" reply is reported as success without updating the gift time.
				// With noPopup it returns at once; otherwise a message popup is shown first.
				if (_desc.Contains ("Not eligible")) {
					if(noPopup){
						callback (true);
					}else{
						PopupPanel panel = PopupController.AddMessagePopup (" ",TwitchyDynamicLocalizer.Get ("GIFT_ALREADY_SENT"),string.Empty, PopupController.PopupActionEnum.Queue);
						panel.onResponded = delegate(PopupPanel.ResponseEnum _response) {
							callback (true);
						};
					}
				} else if (noPopup) {
					callback (false);
				} else {
					PopupPanel panel = PopupController.AddConfirmPopup (" ", TwitchyDynamicLocalizer.Get ("SEND_GIFT_FAIL"), TwitchyDynamicLocalizer.Get ("RETRY"), TwitchyDynamicLocalizer.Get ("CANCEL"), PopupController.PopupActionEnum.Queue);
					panel.onResponded = delegate(PopupPanel.ResponseEnum _response) {
						if (_response == PopupPanel.ResponseEnum.Yes) {
							// Retries pass noPopup as false, which matches this branch, since it
							// is only reached when noPopup is false.
							SendGiftPoints (friendCode, friendId, callback,false);
						} else {
							callback (false);
						}
					};
				}
			}
		});
				

	}

	/// <summary>
	/// Checks the local caches before calling the server. An already-sent request shows a message
	/// and then reports true; a received request is accepted instead; an existing friend shows a
	/// message and reports false.
	/// </summary>
	public void SendFriendRequest(string friendCode,Action<bool> callback){
		if(IsRequestSent(friendCode)){
			PopupPanel panel = PopupController.AddMessagePopup (" ",TwitchyDynamicLocalizer.Get ("REQUEST_ALREADY_SENT"),string.Empty, PopupController.PopupActionEnum.Overlap);
			panel.onResponded = delegate(PopupPanel.ResponseEnum _response) {
				callback(true);
			};
		} else if (IsRequestReceived (friendCode)) {
			AcceptFriendRequest(friendCode,callback);
		} else if (HasFriendData(friendCode)) {
			PopupPanel panel = PopupController.AddMessagePopup (" ",TwitchyDynamicLocalizer.Get ("IN_FRIENDLIST"),string.Empty, PopupController.PopupActionEnum.Overlap);
			panel.onResponded = delegate(PopupPanel.ResponseEnum _response) {
				callback(false);
			};
		} else {
			// On success the requests are fetched again so the new sent entry appears in the
			// cache, and the callback reports whether that fetch succeeded.
			ServerCommManager.SendFriendRequest (friendCode, delegate (bool _isSuccess, Dictionary<string, object> _data) {
				if (_isSuccess) {
					GetFriendRequests(delegate(bool success) {
						callback(success);
					});
				} else {
					string _desc = string.Empty;
					if (_data.ContainsKey ("desc")) {
						_desc = (string)_data ["desc"];
					}

					// A server reply that the request was already sent is shown to the user and
					// treated as success.
					if (_desc.Contains ("already sent")) {
						PopupPanel panel = PopupController.AddMessagePopup (" ",TwitchyDynamicLocalizer.Get ("REQUEST_ALREADY_SENT"),string.Empty, PopupController.PopupActionEnum.Queue);
						panel.onResponded = delegate(PopupPanel.ResponseEnum _response) {
							callback(true);
						};
					} else {
						PopupPanel panel = PopupController.AddConfirmPopup (" ", TwitchyDynamicLocalizer.Get ("SEND_REQUESTS_FAIL"), TwitchyDynamicLocalizer.Get ("RETRY"), TwitchyDynamicLocalizer.Get ("CANCEL"), PopupController.PopupActionEnum.Queue);
						panel.onResponded = delegate(PopupPanel.ResponseEnum _response) {
							if (_response == PopupPanel.ResponseEnum.Yes) {
								SendFriendRequest (friendCode,callback);
							} else {
								callback (false);
							}
						};
					}	
				}
			});
		}
	}
	/// <summary>
	/// The request id comes from the received cache. GetReceivedRequest returns null for an unknown
	/// code, so the code must be a received request.
	/// </summary>
	public void AcceptFriendRequest(string friendCode,Action<bool> callback){
		Dictionary<string,object> requestData = GetReceivedRequest (friendCode);
		ServerCommManager.AcceptFriendRequest ((string)requestData ["requestId"], delegate(bool _isSuccess, Dictionary<string, object> _data) {
			if (_isSuccess) {
				RemoveRequestData (friendCode);
				// Resetting the timestamp to DateTime.MinValue makes the age check in
				// UpdateFirendList far exceed 20 seconds, so the new friend is fetched even right
				// after a refresh.
				lastUpdateFirendListTime = DateTime.MinValue;
				UpdateFirendList (delegate(bool success) {
					callback(success);
				});
			} else {
				PopupPanel panel = PopupController.AddConfirmPopup (" ", TwitchyDynamicLocalizer.Get ("ACCEPT_REQUESTS_FAIL"), TwitchyDynamicLocalizer.Get ("RETRY"), TwitchyDynamicLocalizer.Get ("CANCEL"), PopupController.PopupActionEnum.Queue);
				panel.onResponded = delegate(PopupPanel.ResponseEnum _response) {
					if (_response == PopupPanel.ResponseEnum.Yes) {
						AcceptFriendRequest (friendCode,callback);
					} else {
						callback (false);
					}
				};
			}
		});
	}

	/// <summary>
	/// One server call handles both directions, using the requestId from whichever cache holds the
	/// code, with received checked first. A code in neither cache reports true with no call.
	/// </summary>
	public void RejectFriendRequest(string friendCode,Action<bool> callback){
		if(HasReceivedRequestsData(friendCode)){
			Dictionary<string,object> requestData = GetReceivedRequest (friendCode);
			ServerCommManager.RejectFriendRequest ((string)requestData ["requestId"], delegate(bool _isSuccess, Dictionary<string, object> _data) {
				if (_isSuccess) {
					RemoveRequestData (friendCode);
					callback (true);
				} else {
					PopupPanel panel = PopupController.AddConfirmPopup (" ", TwitchyDynamicLocalizer.Get ("REJECT_REQUESTS_FAIL"), TwitchyDynamicLocalizer.Get ("RETRY"), TwitchyDynamicLocalizer.Get ("CANCEL"), PopupController.PopupActionEnum.Queue);
					panel.onResponded = delegate(PopupPanel.ResponseEnum _response) {
						if (_response == PopupPanel.ResponseEnum.Yes) {
							RejectFriendRequest (friendCode,callback);
						} else {
							callback (false);
						}
					};
				}
			});
		} else if (HasSendRequestsData(friendCode)) {
			Dictionary<string,object> requestData = GetSentRequest (friendCode);
			ServerCommManager.RejectFriendRequest ((string)requestData ["requestId"], delegate(bool _isSuccess, Dictionary<string, object> _data) {
				if (_isSuccess) {
					RemoveRequestData (friendCode);
					callback (true);
				} else {
					PopupPanel panel = PopupController.AddConfirmPopup (" ", TwitchyDynamicLocalizer.Get ("REJECT_REQUESTS_FAIL"), TwitchyDynamicLocalizer.Get ("RETRY"), TwitchyDynamicLocalizer.Get ("CANCEL"), PopupController.PopupActionEnum.Queue);
					panel.onResponded = delegate(PopupPanel.ResponseEnum _response) {
						if (_response == PopupPanel.ResponseEnum.Yes) {
							RejectFriendRequest (friendCode,callback);
						} else {
							callback (false);
						}
					};
				}
			});
		}else{
			callback(true);
		}
	}

	/// <summary>
	/// An empty friendId is filled from the cached "friendId" field. Retries pass on the resolved
	/// id. A code that is not a cached friend reports false with no server call.
	/// </summary>
	public void RemoveFriend(string friendCode,string friendId,Action<bool> callback){
		if (HasFriendData(friendCode)) {
			if (Util.IsNullOrEmpty (friendId)) {
				friendId = (string)GetFriendData (friendCode) ["friendId"];
			}
			ServerCommManager.DeleteFriend (friendId, delegate (bool _isSuccess, Dictionary<string, object> _data) {
				if (_isSuccess) {
					RemoveFriendData (friendCode);
					callback (true);
				} else {
					PopupPanel panel = PopupController.AddConfirmPopup (" ", TwitchyDynamicLocalizer.Get ("REMOVE_FRIEND_FAIL"), TwitchyDynamicLocalizer.Get ("RETRY"), TwitchyDynamicLocalizer.Get ("CANCEL"), PopupController.PopupActionEnum.Queue);
					panel.onResponded = delegate(PopupPanel.ResponseEnum _response) {
						if (_response == PopupPanel.ResponseEnum.Yes) {
							RemoveFriend (friendCode,friendId,callback);
						} else {
							callback (false);
						}
					};
				}
			});	
		} else {
			callback (false);
		}
	}
}
