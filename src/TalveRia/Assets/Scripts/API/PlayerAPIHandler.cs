/*
 * Wraps the game's server calls for signup, login, Facebook linking, player data reloads, daily
 * bonus, mail and profile changes, turning each raw (bool, dictionary) server response into local
 * state updates and a simpler callback. Most methods follow one shape: on success they read values
 * out of the response dictionary, push them into GameDataManager.PlayerDataManager or
 * GameLocalSaveManager, and then call the callback. On failure they show a popup whose Yes answer
 * calls the same method again with the same captured arguments, and whose other answer reports
 * false, often also sending the UI to "RESTART". The signup variants share HandleSignup and the
 * login variants share HandleLogin, each given a retry delegate that re-enters the public method.
 * Callbacks are asynchronous and may fire only after the user answers a popup.
 */
using System;
using System.Collections.Generic;
using Twitchy.Localization;
using UnityEngine;

/// <summary>
/// Holds no fields of its own; all persistent state lives in the managers it calls.
/// </summary>
public static class PlayerAPIHandler
{
	/// <summary>
	/// On success, passes the list stored under "data". On failure, each Yes issues a fresh
	/// request, so the callback fires once, either after a success or after the user declines.
	/// </summary>
	public static void GetServerList(Action<bool, List<object>> callback)
	{
		ServerCommManager.GetServerList(delegate(bool success, Dictionary<string, object> data)
		{
			if (success)
			{
				// The cast assumes "data" holds a List<object>; if the key is missing, the indexer
				// throws KeyNotFoundException.
				List<object> obj = (List<object>)data["data"];
				callback(success, obj);
			}
			else
			{
				PopupPanel popupPanel = PopupController.AddErrorConfirmPopup(data);
				popupPanel.onResponded = delegate(PopupPanel.ResponseEnum _response)
				{
					if (_response == PopupPanel.ResponseEnum.Yes)
					{
						GetServerList(callback);
					}
					else
					{
						// The caller is notified before the UI is moved to "RESTART".
						callback(arg1: false, null);
						MainUIController.Instance.MoveToAction("RESTART");
					}
				};
			}
		});
	}

	/// <summary>
	/// The closure captures all arguments, so a retry from the failure popup resends an identical
	/// signup request.
	/// </summary>
	public static void Signup(string playerName, string avatarId, string startPackId, Action<bool> callback)
	{
		ServerCommManager.Signup(playerName, avatarId, startPackId, delegate(bool _isSuccess, Dictionary<string, object> _returnData)
		{
			HandleSignup(_isSuccess, _returnData, callback, delegate
			{
				Signup(playerName, avatarId, startPackId, callback);
			});
		});
	}

	/// <summary>
	/// Like Signup but also sends the beta and reservation keys. HandleSignup clears the saved beta
	/// key on success, or when the server reports the voucher was not found.
	/// </summary>
	public static void SignupBeta(string playerName, string avatarId, string startPackId, string betaKey, string rsvKey, Action<bool> callback)
	{
		ServerCommManager.SignupBeta(playerName, avatarId, startPackId, betaKey, rsvKey, delegate(bool _isSuccess, Dictionary<string, object> _returnData)
		{
			HandleSignup(_isSuccess, _returnData, callback, delegate
			{
				SignupBeta(playerName, avatarId, startPackId, betaKey, rsvKey, callback);
			});
		});
	}

	/// <summary>
	/// Runs the Facebook login first and only then the server signup, using the returned Facebook
	/// id and token. loginState is matched against "SUCCESSFUL" and "ERROR"; any other value ends
	/// the flow.
	/// </summary>
	public static void SignupByFacebook(string name, string avatarId, string startPack, Action<bool> callback)
	{
		FacebookManager.Login(delegate(string loginState, string fbid, string fbtoken)
		{
			if (loginState == "SUCCESSFUL")
			{
				ServerCommManager.SignupByFacebook(fbid, fbtoken, name, avatarId, startPack, delegate(bool _isSuccess, Dictionary<string, object> _returnData)
				{
					if (_isSuccess)
					{
						// Facebook access is saved before HandleSignup runs, so a later Login sees
						// HasFacebookAccess and takes the Facebook path.
						GameLocalSaveManager.SetFacebookAccess(fbid, fbtoken);
					}
					HandleSignup(_isSuccess, _returnData, callback, delegate
					{
						SignupByFacebook(name, avatarId, startPack, callback);
					});
				});
			}
			else if (loginState == "ERROR")
			{
				// Passing null data makes HandleSignup show the generic SIGNUP_FAIL title. Its
				// Retry repeats the whole flow, including the Facebook login.
				HandleSignup(_isSuccess: false, null, callback, delegate
				{
					SignupByFacebook(name, avatarId, startPack, callback);
				});
			}
			else
			{
				// Any other login state reports false without showing a popup.
				callback(obj: false);
			}
		});
	}

	/// <summary>
	/// On success the response must carry "friendCode" and "startingData" because both are cast
	/// without a key check. Credentials are saved only when "playerId" and "secret" are both
	/// present. On failure, a Retry/Cancel popup either runs _retryCallback or reports false.
	/// </summary>
	private static void HandleSignup(bool _isSuccess, Dictionary<string, object> _returnData, Action<bool> _callback, Action _retryCallback)
	{
		if (_isSuccess)
		{
			if (_returnData.ContainsKey("playerId") && _returnData.ContainsKey("secret"))
			{
				GameLocalSaveManager.SetPlayerCredential(Convert.ToString(_returnData["playerId"]), (string)_returnData["secret"]);
			}
			GameDataManager.PlayerDataManager.SetFriendCode((string)_returnData["friendCode"]);
			GameDataManager.PlayerDataManager.SetStartingData((Dictionary<string, object>)_returnData["startingData"]);
			// Store initialization is started but its result is ignored, and callback(true) fires
			// without waiting for it.
			VirtualStoreManager.Initialize(delegate(bool a, Dictionary<string, object> b)
			{
			});
			// Clears any saved beta key once an account exists.
			GameLocalSaveManager.SaveBetaKey(string.Empty, string.Empty);
			_callback(obj: true);
			return;
		}
		// How the title is chosen: null data or no "desc" gives SIGNUP_FAIL. A desc containing
		// "Voucher code not found" gives BETA_KEY_ERROR and clears the saved beta key. One
		// containing "Voucher already reserved" gives BETA_KEY_INUSE and keeps the key. Any other
		// desc gives CONNECT_ERROR. Matching uses case-sensitive substring search.
		string titleKey = "SIGNUP_FAIL";
		if (_returnData != null && _returnData.ContainsKey("desc"))
		{
			string text = (string)_returnData["desc"];
			if (text.Contains("Voucher code not found"))
			{
				GameLocalSaveManager.SaveBetaKey(string.Empty, string.Empty);
				titleKey = "BETA_KEY_ERROR";
			}
			else if (text.Contains("Voucher already reserved"))
			{
				titleKey = "BETA_KEY_INUSE";
			}
			else
			{
				titleKey = "CONNECT_ERROR";
			}
		}
		PopupPanel popupPanel = PopupController.AddConfirmPopup(" ", TwitchyDynamicLocalizer.Get(titleKey), TwitchyDynamicLocalizer.Get("RETRY"), TwitchyDynamicLocalizer.Get("CANCEL"));
		popupPanel.onResponded = delegate(PopupPanel.ResponseEnum _response)
		{
			if (_response == PopupPanel.ResponseEnum.Yes)
			{
				_retryCallback();
			}
			else
			{
				_callback(obj: false);
			}
		};
	}

	/// <summary>
	/// Saved Facebook access takes precedence over saved credentials. The retry delegate re-enters
	/// this overload, so each retry re-reads whatever is stored at that moment.
	/// </summary>
	public static void Login(Action<bool> callback)
	{
		if (GameLocalSaveManager.HasFacebookAccess())
		{
			LoginWithFacebook(callback);
			return;
		}
		Dictionary<string, object> playerCredential = GameLocalSaveManager.GetPlayerCredential();
		if (playerCredential == null)
		{
			// With no stored credentials, no server call is made; false is reported only after the
			// message is dismissed.
			PopupController.AddMessagePopup(" ", TwitchyDynamicLocalizer.Get("PLAYER_CREDENTIAL_NULL"), string.Empty).onResponded = delegate
			{
				callback(obj: false);
			};
		}
		else
		{
			ServerCommManager.LoginByCredentials(playerCredential, delegate(bool _isSuccess, Dictionary<string, object> _returnData)
			{
				HandleLogin(_isSuccess, _returnData, callback, delegate
				{
					Login(callback);
				});
			});
		}
	}

	/// <summary>
	/// Unlike the parameterless overload, a retry here resends the same credential dictionary
	/// instead of the stored one.
	/// </summary>
	public static void Login(Dictionary<string, object> playerCredentials, Action<bool> callback)
	{
		ServerCommManager.LoginByCredentials(playerCredentials, delegate(bool _isSuccess, Dictionary<string, object> _returnData)
		{
			HandleLogin(_isSuccess, _returnData, callback, delegate
			{
				Login(playerCredentials, callback);
			});
		});
	}

	public static void LoginWithFacebook(Action<bool> callback)
	{
		FacebookManager.Login(delegate(string loginState, string fbUserID, string fbAccessToken)
		{
			if (loginState == "SUCCESSFUL")
			{
				Dictionary<string, object> facebookAccess = GameLocalSaveManager.GetFacebookAccess();
				// If the stored Facebook user differs from the user just logged in,
				// account-related local data is removed before the server login. This keeps the
				// previous user's saved data out of this session.
				if (facebookAccess != null && facebookAccess.ContainsKey("UserId") && facebookAccess["UserId"].ToString() != fbUserID)
				{
					GameLocalSaveManager.RemoveAccountRelatedData();
				}
				ServerCommManager.LoginByFacebook(fbUserID, fbAccessToken, delegate(bool _isSuccess, Dictionary<string, object> _returnData)
				{
					if (_isSuccess)
					{
						GameLocalSaveManager.SetFacebookAccess(fbUserID, fbAccessToken);
					}
					// Here the retry delegate only reports _isSuccess, which is false on any
					// failure path. Choosing Retry in HandleLogin's popup therefore ends the flow
					// without repeating the login. fbLogin: true turns on the SRVERR_IDNOTFOUND
					// handling.
					HandleLogin(_isSuccess, _returnData, callback, delegate
					{
						callback(_isSuccess);
					}, fbLogin: true);
				});
			}
			else if (loginState == "ERROR")
			{
				// HandleLogin with null data shows the LOGIN_FAIL popup; both answers end with
				// false.
				HandleLogin(_isSuccess: false, null, callback, delegate
				{
					callback(obj: false);
				});
			}
			else
			{
				callback(obj: false);
			}
		});
	}

	/// <summary>
	/// The success path does not call _callback directly. It hands _callback to LoadPlayerTeamData,
	/// so the caller's result is the result of that team data load. A failure carrying "error"
	/// shows the localized error code. A failure without it, including null data, shows LOGIN_FAIL.
	/// </summary>
	private static void HandleLogin(bool _isSuccess, Dictionary<string, object> _returnData, Action<bool> _callback, Action _retryCallback, bool fbLogin = false)
	{
		// Records the raw response for debugging, including null on failure paths.
		TwitchyDebug.UpdateDictionary("HandleLogin", _returnData);
		if (_isSuccess)
		{
			if (_returnData.ContainsKey("playerId") && _returnData.ContainsKey("secret"))
			{
				GameLocalSaveManager.SetPlayerCredential(Convert.ToString(_returnData["playerId"]), (string)_returnData["secret"]);
			}
			GameDataManager.PlayerDataManager.SetFriendCode((string)_returnData["friendCode"]);
			GameDataManager.PlayerDataManager.SetStartingData((Dictionary<string, object>)_returnData["startingData"]);
			VirtualStoreManager.Initialize(delegate(bool a, Dictionary<string, object> b)
			{
			});
			// Ads are initialized with the player id, and a "homescreen" ad is requested only if
			// that succeeds. Neither outcome affects the login callback.
			AdManager.Initialize(Convert.ToString(_returnData["playerId"]), delegate(bool _success)
			{
				if (_success)
				{
					AdManager.RequestAd("homescreen");
				}
			});
			GameDataManager.PlayerDataManager.LoadPlayerTeamData(_callback);
		}
		else if (_returnData != null && _returnData.ContainsKey("error"))
		{
			string text = _returnData["error"].ToString();
			// Only for Facebook logins: the server does not know this Facebook id. The Facebook
			// session is logged out, and false is reported after the message is dismissed, with no
			// retry offered.
			if (fbLogin && text == "SRVERR_IDNOTFOUND")
			{
				FacebookManager.Logout();
				if (text == "SRVERR_IDNOTFOUND")
				{
					PopupController.AddMessagePopup(" ", TwitchyDynamicLocalizer.Get("FB_ID_NOT_FOUND"), string.Empty).onResponded = delegate
					{
						_callback(obj: false);
					};
					return;
				}
			}
			Debug.Log(TwitchyDynamicLocalizer.Get(text));
			Debug.Log("HandleLogin:" + MiniJsonTools.ToJson(_returnData));
			// The error code doubles as the localization key; for example, an "error" of "X" shows
			// TwitchyDynamicLocalizer.Get("X") as the popup text.
			PopupController.AddConfirmPopup(string.Empty, TwitchyDynamicLocalizer.Get(text), TwitchyDynamicLocalizer.Get("RETRY"), TwitchyDynamicLocalizer.Get("CANCEL")).onResponded = delegate(PopupPanel.ResponseEnum _response)
			{
				if (_response == PopupPanel.ResponseEnum.Yes)
				{
					_retryCallback();
				}
				else
				{
					_callback(obj: false);
				}
			};
		}
		else
		{
			string get = TwitchyDynamicLocalizer.Get("LOGIN_FAIL");
			PopupController.AddConfirmPopup(string.Empty, get, TwitchyDynamicLocalizer.Get("RETRY"), TwitchyDynamicLocalizer.Get("CANCEL")).onResponded = delegate(PopupPanel.ResponseEnum _response)
			{
				if (_response == PopupPanel.ResponseEnum.Yes)
				{
					_retryCallback();
				}
				else
				{
					_callback(obj: false);
				}
			};
		}
	}

	/// <summary>
	/// Links Facebook to the current account, passing force through to the server. retryCallback
	/// shows a CONNECT_FB_FAIL popup whose Yes restarts the whole flow, including a new Facebook
	/// login.
	/// </summary>
	public static void ConnectFacebook(bool force, Action<bool, Dictionary<string, object>> callback)
	{
		Action retryCallback = delegate
		{
			PopupController.AddConfirmPopup(" ", TwitchyDynamicLocalizer.Get("CONNECT_FB_FAIL"), TwitchyDynamicLocalizer.Get("RETRY"), TwitchyDynamicLocalizer.Get("CANCEL")).onResponded = delegate(PopupPanel.ResponseEnum _response)
			{
				if (_response == PopupPanel.ResponseEnum.Yes)
				{
					ConnectFacebook(force, callback);
				}
				else
				{
					callback(arg1: false, null);
				}
			};
		};
		FacebookManager.Login(delegate(string loginState, string fbUserID, string fbAccessToken)
		{
			if (loginState == "SUCCESSFUL")
			{
				ServerCommManager.ConnectFacebook(fbUserID, fbAccessToken, force, delegate(bool _isSuccess, Dictionary<string, object> _returnData)
				{
					if (_isSuccess)
					{
						GameLocalSaveManager.SetFacebookAccess(fbUserID, fbAccessToken);
						// On success the raw server response is handed to the caller unchanged.
						callback(arg1: true, _returnData);
					}
					else
					{
						// On every server failure the Facebook session is logged out first. The
						// cast assumes a string "error" is present.
						FacebookManager.Logout();
						if ((string)_returnData["error"] == "SRVERR_DUPID")
						{
							// SRVERR_DUPID reports false at once, without waiting for the message
							// to be dismissed, and offers no retry.
							PopupController.AddMessagePopup(" ", TwitchyDynamicLocalizer.Get("FB_AC_USED"), string.Empty);
							callback(arg1: false, null);
						}
						else
						{
							retryCallback();
						}
					}
				});
			}
			else if (loginState == "ERROR")
			{
				retryCallback();
			}
			else
			{
				callback(arg1: false, null);
			}
		});
	}

	public static void DisconnectFacebook(Action<bool, Dictionary<string, object>> callback)
	{
		string fBAccessToken = string.Empty;
		string fBUserID = string.Empty;
		// The session's user id and token are needed for the server call; without a session, the
		// flow takes the local-only branch below.
		if (FacebookManager.GetFBSessionDetail(out fBUserID, out fBAccessToken))
		{
			ServerCommManager.DisconnectFacebook(fBUserID, fBAccessToken, delegate(bool _isSuccess, Dictionary<string, object> _returnData)
			{
				// Stored Facebook access is removed on every server response, success or failure.
				// After a failed attempt, the next Login therefore uses stored credentials rather
				// than Facebook.
				GameLocalSaveManager.RemoveFacebookAccess();
				TwitchyDebug.Log("DisconnectFacebook:" + _isSuccess);
				if (_isSuccess)
				{
					// Here the new playerId and secret are nested under "data" rather than at the
					// top level as in signup and login. They are saved so credential login works
					// once Facebook is unlinked.
					Dictionary<string, object> dictionary = (Dictionary<string, object>)_returnData["data"];
					if (dictionary.ContainsKey("playerId") && dictionary.ContainsKey("secret"))
					{
						GameLocalSaveManager.SetPlayerCredential(Convert.ToString(dictionary["playerId"]), (string)dictionary["secret"]);
					}
					FacebookManager.Logout();
					callback(arg1: true, _returnData);
				}
				else
				{
					PopupController.AddConfirmPopup(" ", TwitchyDynamicLocalizer.Get("DISCONNECT_FAIL"), TwitchyDynamicLocalizer.Get("RETRY"), TwitchyDynamicLocalizer.Get("CANCEL")).onResponded = delegate(PopupPanel.ResponseEnum _response)
					{
						if (_response == PopupPanel.ResponseEnum.Yes)
						{
							DisconnectFacebook(callback);
						}
						else
						{
							callback(arg1: false, null);
						}
					};
				}
			});
		}
		else
		{
			// With no Facebook session, dismissing the message refreshes the avatar icon from the
			// current AvatarId, clears stored access and reports true, treating the account as
			// already disconnected.
			PopupController.AddMessagePopup(" ", TwitchyDynamicLocalizer.Get("FB_AC_NOT_FOUND"), string.Empty).onResponded = delegate
			{
				ResourcesManager.GetIcon(GameDataManager.PlayerDataManager.AvatarId, delegate(Sprite _avatarIcon)
				{
					MainUIController.MenuPair.PlayerInfo.UpdateAvatarIcon(_avatarIcon);
				});
				GameLocalSaveManager.RemoveFacebookAccess();
				callback(arg1: true, null);
			};
		}
	}

	/// <summary>
	/// Success only reports true; nothing from the response is stored here.
	/// </summary>
	public static void ReloadAllPlayerData(Action<bool> callback)
	{
		ServerCommManager.GetAllPlayerData(delegate(bool _isSuccess, Dictionary<string, object> _data)
		{
			if (_isSuccess)
			{
				callback(obj: true);
			}
			else
			{
				PopupPanel popupPanel = PopupController.AddErrorConfirmPopup(_data);
				popupPanel.onResponded = delegate(PopupPanel.ResponseEnum _response)
				{
					if (_response == PopupPanel.ResponseEnum.Yes)
					{
						ReloadAllPlayerData(callback);
					}
					else
					{
						callback(obj: false);
					}
				};
			}
		});
	}

	/// <summary>
	/// Parts are updated only when "data" is present, but success reports true either way.
	/// </summary>
	public static void ReloadPlayerPartsData(Action<bool> callback)
	{
		ServerCommManager.GetPartsList(delegate(bool _isSuccess, Dictionary<string, object> _data)
		{
			if (_isSuccess)
			{
				TwitchyDebug.UpdateDictionary("PartsData", _data);
				if (_data.ContainsKey("data"))
				{
					GameDataManager.PlayerDataManager.UpdatePartsList((Dictionary<string, object>)_data["data"]);
				}
				callback(obj: true);
			}
			else
			{
				PopupPanel popupPanel = PopupController.AddErrorConfirmPopup(_data);
				popupPanel.onResponded = delegate(PopupPanel.ResponseEnum _response)
				{
					if (_response == PopupPanel.ResponseEnum.Yes)
					{
						ReloadPlayerPartsData(callback);
					}
					else
					{
						callback(obj: false);
						// Declining the retry reports false and then moves the UI to "RESTART", as
						// in the other reload methods.
						MainUIController.Instance.MoveToAction("RESTART");
					}
				};
			}
		});
	}

	/// <summary>
	/// Same shape as ReloadPlayerPartsData, but the "data" dictionary updates the basic player info
	/// instead.
	/// </summary>
	public static void ReloadPlayerBasicData(Action<bool> callback)
	{
		ServerCommManager.GetBasicData(delegate(bool _isSuccess, Dictionary<string, object> _data)
		{
			if (_isSuccess)
			{
				if (_data.ContainsKey("data"))
				{
					GameDataManager.PlayerDataManager.UpdateInfo((Dictionary<string, object>)_data["data"]);
				}
				callback(obj: true);
			}
			else
			{
				PopupPanel popupPanel = PopupController.AddErrorConfirmPopup(_data);
				popupPanel.onResponded = delegate(PopupPanel.ResponseEnum _response)
				{
					if (_response == PopupPanel.ResponseEnum.Yes)
					{
						ReloadPlayerBasicData(callback);
					}
					else
					{
						callback(obj: false);
						MainUIController.Instance.MoveToAction("RESTART");
					}
				};
			}
		});
	}

	public static void GetDailyBonusData(Action<bool> callback)
	{
		ServerCommManager.GetDailyBonusData(delegate(bool _isSuccess, Dictionary<string, object> _data)
		{
			if (_isSuccess)
			{
				// A success whose "data" has an empty string form reports false and stores
				// nothing; for example, "data" = "" gives callback(false). Otherwise "data" must
				// be a dictionary.
				if (string.IsNullOrEmpty(_data["data"].ToString()))
				{
					callback(obj: false);
				}
				else
				{
					GameDataManager.PlayerDataManager.UpdateDailyBonusRecord((Dictionary<string, object>)_data["data"]);
					callback(obj: true);
				}
			}
			else
			{
				PopupPanel popupPanel = PopupController.AddErrorConfirmPopup(_data);
				popupPanel.onResponded = delegate(PopupPanel.ResponseEnum _response)
				{
					if (_response == PopupPanel.ResponseEnum.Yes)
					{
						GetDailyBonusData(callback);
					}
					else
					{
						callback(obj: false);
						MainUIController.Instance.MoveToAction("RESTART");
					}
				};
			}
		});
	}

	public static void GetDailyBonusItem(Action<bool> callback)
	{
		ServerCommManager.GetDailyBonusItem(delegate(bool _isSuccess, Dictionary<string, object> _data)
		{
			if (_isSuccess)
			{
				// "data" must be a list; its items are added as daily bonus items.
				GameDataManager.PlayerDataManager.AddDailyBonusItem((List<object>)_data["data"]);
				callback(obj: true);
			}
			else
			{
				PopupPanel popupPanel = PopupController.AddErrorConfirmPopup(_data);
				popupPanel.onResponded = delegate(PopupPanel.ResponseEnum _response)
				{
					if (_response == PopupPanel.ResponseEnum.Yes)
					{
						GetDailyBonusItem(callback);
					}
					else
					{
						callback(obj: false);
						MainUIController.Instance.MoveToAction("RESTART");
					}
				};
			}
		});
	}

	public static void GetMailMessages(Action<bool> callback)
	{
		ServerCommManager.GetMailMessages(delegate(bool _isSuccess, Dictionary<string, object> _data)
		{
			if (_isSuccess)
			{
				// The whole response dictionary is passed on, not just its "data" entry.
				GameDataManager.PlayerDataManager.SetMailData(_data);
				callback(obj: true);
			}
			else
			{
				PopupPanel popupPanel = PopupController.AddErrorConfirmPopup(_data);
				popupPanel.onResponded = delegate(PopupPanel.ResponseEnum _response)
				{
					if (_response == PopupPanel.ResponseEnum.Yes)
					{
						GetMailMessages(callback);
					}
					else
					{
						callback(obj: false);
						MainUIController.Instance.MoveToAction("RESTART");
					}
				};
			}
		});
	}

	/// <summary>
	/// A direct passthrough: no popup, no retry and no local state change, so the caller handles
	/// the raw response.
	/// </summary>
	public static void MailAction(string action, List<string> msgIds, Action<bool, Dictionary<string, object>> callback)
	{
		ServerCommManager.MailAction(action, msgIds, callback);
	}

	/// <summary>
	/// On success, "info" and "stamina" are applied only if present, but "rewards" is required. The
	/// rewards are added, the given messages are marked read locally, and the reward list is
	/// returned.
	/// </summary>
	public static void RedeemMail(List<string> msgIds, Action<bool, List<object>> callback)
	{
		ServerCommManager.MailAction("redeem", msgIds, delegate(bool _success, Dictionary<string, object> _redeemdata)
		{
			if (_success)
			{
				Dictionary<string, object> dictionary = (Dictionary<string, object>)_redeemdata["data"];
				if (dictionary.ContainsKey("info"))
				{
					GameDataManager.PlayerDataManager.UpdateInfo((Dictionary<string, object>)dictionary["info"]);
				}
				if (dictionary.ContainsKey("stamina"))
				{
					GameDataManager.PlayerDataManager.UpdateStamina((Dictionary<string, object>)dictionary["stamina"]);
				}
				List<object> list = (List<object>)dictionary["rewards"];
				GameDataManager.PlayerDataManager.AddRewards(list);
				GameDataManager.PlayerDataManager.ReadMail(msgIds);
				callback(_success, list);
			}
			else
			{
				PopupPanel popupPanel = PopupController.AddErrorConfirmPopup(_redeemdata);
				// No retry is offered here: any answer reports false and then moves the UI to
				// "RESTART".
				popupPanel.onResponded = delegate(PopupPanel.ResponseEnum _response)
				{
					callback(arg1: false, null);
					MainUIController.Instance.MoveToAction("RESTART");
				};
			}
		});
	}

	public static void DeleteMail(List<string> msgIds, Action<bool, Dictionary<string, object>> callback)
	{
		// Local mail data is not changed here; the caller must handle the response.
		ServerCommManager.MailAction("delete", msgIds, callback);
	}

	public static void ReadMail(List<string> msgIds, Action<bool, Dictionary<string, object>> callback)
	{
		// Only the server is told; unlike RedeemMail, this does not call
		// PlayerDataManager.ReadMail.
		ServerCommManager.MailAction("read", msgIds, callback);
	}

	public static void GetStaminaData(Action<bool, Dictionary<string, object>> callback)
	{
		// The raw stamina response goes to the caller without any local update.
		ServerCommManager.GetStaminaData(callback);
	}

	public static void RestoreStamina(Action<bool, Dictionary<string, object>> callback)
	{
	}

	public static void SetAvatar(string _avatarID, Action<bool> callback)
	{
		// The response's "data" is the updated player info; a retry resends the same avatar id.
		ServerCommManager.SetAvatar(_avatarID, delegate(bool _isSuccess, Dictionary<string, object> _data)
		{
			if (_isSuccess)
			{
				GameDataManager.PlayerDataManager.UpdateInfo((Dictionary<string, object>)_data["data"]);
				callback(obj: true);
			}
			else
			{
				PopupPanel popupPanel = PopupController.AddErrorConfirmPopup(_data);
				popupPanel.onResponded = delegate(PopupPanel.ResponseEnum _response)
				{
					if (_response == PopupPanel.ResponseEnum.Yes)
					{
						SetAvatar(_avatarID, callback);
					}
					else
					{
						callback(obj: false);
						MainUIController.Instance.MoveToAction("RESTART");
					}
				};
			}
		});
	}

	public static void RenamePlayer(string newName, Action<bool> callback)
	{
		// Same shape as SetAvatar: "data" updates player info, and a retry resends the same name.
		ServerCommManager.RenamePlayer(newName, delegate(bool _isSuccess, Dictionary<string, object> _data)
		{
			if (_isSuccess)
			{
				GameDataManager.PlayerDataManager.UpdateInfo((Dictionary<string, object>)_data["data"]);
				callback(obj: true);
			}
			else
			{
				PopupPanel popupPanel = PopupController.AddErrorConfirmPopup(_data);
				popupPanel.onResponded = delegate(PopupPanel.ResponseEnum _response)
				{
					if (_response == PopupPanel.ResponseEnum.Yes)
					{
						RenamePlayer(newName, callback);
					}
					else
					{
						callback(obj: false);
						MainUIController.Instance.MoveToAction("RESTART");
					}
				};
			}
		});
	}
}
