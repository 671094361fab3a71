/*
 * Wraps the game server's REST API as static calls on a scene singleton. Each public request
 * method builds an endpoint path and an optional body, sometimes adding platform, package id and
 * version from getClientInfo, then hands off to apiRequest. apiRequest prefixes the server URL,
 * attaches the Authorization header and, when a challenge is pending, a tf-security-token header,
 * sends the request, and turns the reply into a (success, dictionary) callback. Signup and login
 * replies store the session secret that later Authorization headers carry. Failed requests can be
 * re-sent through retryApiRequest and the waitToRetry coroutine, which share one retry counter on
 * the instance, so every static member depends on instance having been set up in Awake.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Twitchy;

public class ServerCommManager : TwitchySingleton<ServerCommManager> {
	/// <summary>
	/// Targets reported by CurrentServerID; UNKNOWN covers any serverURL that equals none of the
	/// three URL fields.
	/// </summary>
	public enum SERVER_ID {
		PROD_HK,
		PROD_CN,
		DEV_HK,
		UNKNOWN
	};
	/// <summary>
	/// Uses exact string equality against the three URL fields, checked in enum order, so a URL set
	/// with an extra trailing slash or different letter case matches none of them and yields
	/// UNKNOWN.
	/// </summary>
	public static ServerCommManager.SERVER_ID CurrentServerID {
		get {
			if (ServerCommManager.instance.serverURL == ServerCommManager.PRODUCTION_SERVER_URL) {
				return ServerCommManager.SERVER_ID.PROD_HK;
			}
			else if (ServerCommManager.instance.serverURL == ServerCommManager.PRODUCTION_SERVER_CN_URL) {
				return ServerCommManager.SERVER_ID.PROD_CN;
			}

			else if (ServerCommManager.instance.serverURL == ServerCommManager.DEVELOPMENT_SERVER_URL) {
				return ServerCommManager.SERVER_ID.DEV_HK;
			}

			return ServerCommManager.SERVER_ID.UNKNOWN;
		}
	}

	/// <summary>
	/// Public static and not readonly, so they can be reassigned at run time; CurrentServerID
	/// compares against whatever values they hold when it is read.
	/// </summary>
	public static string PRODUCTION_SERVER_URL = "https://prod-hk.game-api.example";
	public static string PRODUCTION_SERVER_CN_URL = "https://prod-cn.game-api.example";
	public static string DEVELOPMENT_SERVER_URL = "https://dev-hk.game-api.example";

	/// <summary>
	/// Set to true by every successful signup or login callback; it is serialized but hidden from
	/// the Inspector.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	private bool isSessionEstablished = false;
	/// <summary>
	/// Count of retries already scheduled. A single counter serves all requests; retryApiRequest
	/// compares it with autoRetryTime and resets it to zero only when that limit refuses a retry.
	/// </summary>
	private int retryTime = 0;

	/// <summary>
	/// True whenever serverURL lacks the substring "dev" anywhere, so a URL that CurrentServerID
	/// reports as UNKNOWN also counts as production unless it contains "dev".
	/// </summary>
	public static bool IsProduction () {
		return !ServerCommManager.instance.serverURL.Contains("dev");
	}

	/// <summary>
	/// Sent as the "platform" value in every body built from getClientInfo.
	/// </summary>
	private string platform = "android";
	/// <summary>
	/// Becomes the last path segment of both virtual store endpoints and the storeId field of a
	/// store transaction body.
	/// </summary>
	private string storeId = "google";

	/// <summary>
	/// Number of upcoming successful replies for which the tf-security-token header stays attached.
	/// It is set to 2 whenever a response carries a tf-security header, and it drops by one for
	/// each successful reply to a request that sent the token.
	/// </summary>
	int securityTokenCount = 0;

	/// <summary>
	/// Maximum number of retries retryApiRequest schedules before giving up; because the field is
	/// serialized, a value saved in the scene overrides this initializer.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	private int autoRetryTime = 3;
	/// <summary>
	/// Seconds waitToRetry waits before re-sending a failed request.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	private float autoRetryInterval = 1.0f;

	/// <summary>
	/// Base URL for all requests; GetServerURL adds a trailing slash when one is missing before
	/// endpoint paths are appended.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	private string serverURL = string.Empty;

	/// <summary>
	/// Stores url exactly as given, with no slash normalization, so CurrentServerID compares
	/// against this exact string.
	/// </summary>
	public static void SetServerURL( string url ) {
		ServerCommManager.instance.serverURL = url;
	}

	public static string GetServerURL() {
		if( ServerCommManager.instance.serverURL.EndsWith("/")) {
			return ServerCommManager.instance.serverURL;
		}
		return ServerCommManager.instance.serverURL + "/";
	}

	/// <summary>
	/// Session string taken from the last successful signup or login reply; setHTTPRequestHeader
	/// places it into every Authorization header.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	private string sessionSecret = string.Empty;

	public static string GetSessionSecret() {
		return ServerCommManager.instance.sessionSecret;
	}

	/// <summary>
	/// Base64 text of the last non-empty tf-security response header; apiRequest decodes it and
	/// passes it to Sentinel.Challenge to build the tf-security-token header.
	/// </summary>
	private string pendingChallenge = string.Empty;
	public static string Challenge(string str) {
		return string.Empty;
	}

	/// <summary>
	/// Builds the header value from "TFTK ", the session secret, a colon and a random integer from
	/// UnityEngine.Random.Range, so two requests sharing the same secret usually carry different
	/// header values.
	/// </summary>
	protected void setHTTPRequestHeader( RESTClient.Request _request ) {
		_request.SetHeader("Authorization", "TFTK " + sessionSecret + ":"  + UnityEngine.Random.Range(int.MinValue,int.MaxValue));
	}

	protected void Awake() {
		//Constructors are never reliable in these singleton drive classes, so dont trust the value set in member variable definations
		sessionSecret = string.Empty;
		// Hands this component to the base singleton setup; every static method here reaches its
		// state through instance.
		EstablishTwitchySingleton(this);
	}

	#region Request wrappers

	//anonymous
	public static void GetServerList(Action<bool, Dictionary<string, object>> callback) {

		// Server list request, made before any session exists. It posts only the client info and
		// keeps apiRequest's default autoRetry of true.
		string requestAPIEndpoint = "servers";
		Dictionary<string, string> dict = getClientInfo();
		Hashtable data = new Hashtable();
		data.Add("platform", dict["platform"]);
		data.Add("packageId", dict["packageId"]);
		data.Add("version", dict["version"]);

		apiRequest("post", requestAPIEndpoint, data, callback:callback);
	}
	/// <summary>
	/// Reads the platform from the instance and the package id and version from GlobalSettings into
	/// a fresh dictionary; callers copy its three entries into their own Hashtable body.
	/// </summary>
	static Dictionary<string, string> getClientInfo() {
		Dictionary<string, string> dict = new Dictionary<string, string>();
		dict.Add("platform", instance.platform);
		dict.Add("packageId", GlobalSettings.bundleIdentifier);
		dict.Add("version", GlobalSettings.bundleVersion);
		return dict;
	}

	//account

	public static void Signup(string name, string avatarId, string startPack, Action<bool, Dictionary<string, object>> callback) {
		// Creating a player POSTs to "player". The same path is read with GET in GetBasicData and
		// changed with PUT in ConnectFacebook and DisconnectFacebook.
		string requestAPIEndpoint = "player";
		Dictionary<string, string> dict = getClientInfo();

		Hashtable data = new Hashtable();
		data.Add("name", name);
		data.Add("avatarId", avatarId);
		data.Add("startPack", startPack);
		data.Add("platform", dict["platform"]);
		data.Add("packageId", dict["packageId"]);
		data.Add("version", dict["version"]);

		// Signup is not retried automatically, so a failed attempt reaches the callback at once
		// instead of being posted again.
		apiRequest("post", requestAPIEndpoint, data, callback: (bool _isSuccess, Dictionary<string, object> _returnData) => {
			//established a session
			if (_isSuccess) {
				// apiRequest wraps a successful JSON object reply as {"data": copy}, and this line
				// unwraps it. On success the callback receives the server's object itself rather
				// than the wrapper; on failure it receives the error dictionary unchanged.
				Dictionary<string, object> _playerData = (Dictionary<string, object>)_returnData["data"];
				instance.sessionSecret = (string)_playerData["session"]; //update session string use to access player data. Received only after signup


				instance.isSessionEstablished = true;

				// The session secret and flag are updated before the callback runs, so any request
				// the callback issues already sends the new session in its Authorization header.
				callback(_isSuccess, _playerData);
			}
			else {
				callback(_isSuccess, _returnData);
			}

		}, autoRetry: false);
	}

	/// <summary>
	/// Same flow as Signup, with betaKey and rsvKey added to the body; unlike Signup, it is retried
	/// on failure.
	/// </summary>
	public static void SignupBeta(string name, string avatarId, string startPack, string betaKey,string rsvKey, Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "player";
		Dictionary<string, string> dict = getClientInfo();

		Hashtable data = new Hashtable();
		data.Add("name", name);
		data.Add("avatarId", avatarId);
		data.Add("startPack", startPack);
		data.Add("betaKey", betaKey);
		data.Add("rsvKey", rsvKey);
		data.Add("platform", dict["platform"]);
		data.Add("packageId", dict["packageId"]);
		data.Add("version", dict["version"]);

		apiRequest("post", requestAPIEndpoint, data, callback: (bool _isSuccess, Dictionary<string, object> _returnData) => {
			//established a session
			if (_isSuccess) {
				Dictionary<string, object> _playerData = (Dictionary<string, object>)_returnData["data"];
				instance.sessionSecret = (string)_playerData["session"]; //update session string use to access player data. Received only after signup


				instance.isSessionEstablished = true;

				callback(_isSuccess, _playerData);
			} else {
				callback(_isSuccess, _returnData);
			}

		}, autoRetry: true);
	}

	/// <summary>
	/// Signup variant that also sends the social id and token in the body; it is not retried
	/// automatically.
	/// </summary>
	public static void SignupByFacebook(string fbid, string fbtoken, string name, string avatarId, string startPack, Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "player";

		Dictionary<string, string> dict = getClientInfo();

		Hashtable data = new Hashtable();
		data.Add("fbid", fbid);
		data.Add("fbtoken", fbtoken);
		data.Add("name", name);
		data.Add("avatarId", avatarId);
		data.Add("startPack", startPack);
		data.Add("platform", dict["platform"]);
		data.Add("packageId", dict["packageId"]);
		data.Add("version", dict["version"]);

		apiRequest("post", requestAPIEndpoint, data, callback: (bool _isSuccess, Dictionary<string, object> _returnData) => {
			//established a session
			if (_isSuccess) {
				Dictionary<string, object> _playerData = (Dictionary<string, object>)_returnData["data"];
				instance.sessionSecret = (string)_playerData["session"]; //update session string use to access player data. Received only after signup

				instance.isSessionEstablished = true;

				callback(_isSuccess, _playerData);
			} else {
				callback(_isSuccess, _returnData);
			}
		}, autoRetry: false);
	}

	/// <summary>
	/// playerCredentials must hold string values under "playerId" and "secret". The dictionary
	/// indexer throws KeyNotFoundException if either key is missing, and the cast throws
	/// InvalidCastException if either value is not a string.
	/// </summary>
	public static void LoginByCredentials(Dictionary<string, object> playerCredentials, Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "sessions";
		Dictionary<string, string> dict = getClientInfo();
		Hashtable data = new Hashtable();
		data.Add("playerId", (string)playerCredentials["playerId"]);
		data.Add("secret", (string)playerCredentials["secret"]);
		data.Add("platform", dict["platform"]);
		data.Add("packageId", dict["packageId"]);
		data.Add("version", dict["version"]);

		apiRequest("post", requestAPIEndpoint, data, callback:(bool _isSuccess, Dictionary<string, object> _returnData) => {
			//established a session
			if (_isSuccess) {
					Dictionary<string, object> _playerData = (Dictionary<string, object>)_returnData["data"];
					instance.sessionSecret = (string)_playerData["session"]; //update session string use to access player data. Received only after signup

					instance.isSessionEstablished = true;
					callback(_isSuccess, _playerData);

			}
			else { 
				callback(_isSuccess, _returnData);
			}
		}, autoRetry: true);
	}

	/// <summary>
	/// The token is sent under the "secret" key, the same field name LoginByCredentials uses for
	/// the stored secret.
	/// </summary>
	public static void LoginByFacebook(string fbid, string fbtoken, Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "sessions";
		Dictionary<string, string> dict = getClientInfo();
		Hashtable data = new Hashtable();
		data.Add("fbid", fbid);
		data.Add("secret", fbtoken);
		data.Add("platform", dict["platform"]);
		data.Add("packageId", dict["packageId"]);
		data.Add("version", dict["version"]);

		apiRequest("post", requestAPIEndpoint, data, callback:(bool _isSuccess, Dictionary<string, object> _returnData) => {
			//established a session
			if (_isSuccess) {
				Dictionary<string, object> _playerData = (Dictionary<string, object>)_returnData["data"];
				instance.sessionSecret = (string)_playerData["session"]; //update session string use to access player data. Received only after signup

				instance.isSessionEstablished = true;
				// Only playerId, friendCode and startingData are passed on, so the session string
				// and any other reply fields never reach the callback. Each of those three keys
				// must be present in the reply, or the indexer throws.
				Dictionary<string,object> ret = new Dictionary<string, object>();
				ret.Add("playerId",_playerData["playerId"]);
				ret.Add("friendCode",_playerData["friendCode"]);
				ret.Add("startingData",_playerData["startingData"]);
				callback(_isSuccess, ret);
			} else { 
				callback(_isSuccess, _returnData);
			}
		}, autoRetry: false);
	}

	/// <summary>
	/// Sends a PUT to "player" with action "force" when force is true and "link" otherwise. No
	/// client info is sent and the request is not retried.
	/// </summary>
	public static void ConnectFacebook(string fbid, string fbtoken, bool force, Action<bool, Dictionary<string, object>> callback ) {
		string requestAPIEndpoint = "player";
		Hashtable data = new Hashtable();
		data.Add("fbid", fbid);
		data.Add("fbtoken", fbtoken);
		if (force) {
			data.Add("action", "force");
		} else {
			data.Add("action", "link");
		}

		apiRequest("put", requestAPIEndpoint, data, callback:callback, autoRetry: false);
	}

	/// <summary>
	/// Same PUT as ConnectFacebook with action "unlink", but this one is retried on failure.
	/// </summary>
	public static void DisconnectFacebook(string fbid, string fbtoken, Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "player";
		Hashtable data = new Hashtable();
		data.Add("fbid", fbid);
		data.Add("fbtoken", fbtoken);
		data.Add("action", "unlink");

		apiRequest("put", requestAPIEndpoint, data, callback: callback, autoRetry:true);
	}

	//mail

	public static void GetMailMessages(Action<bool, Dictionary<string, object>> callback) {
		// GET with no body; the reply's object or array arrives under "data".
		string requestAPIEndpoint = "mail";
		apiRequest("get", requestAPIEndpoint, callback: callback, autoRetry: true);
	}

	/// <summary>
	/// The action is always sent. msgIds is added only when it is non-null and non-empty, so an
	/// empty list produces a body holding just the action.
	/// </summary>
	public static void MailAction(string action, List<string> msgIds, Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "mail";

		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("action", action);
		if (msgIds != null && msgIds.Count > 0)
			data.Add("msgIds", msgIds);

		apiRequest("post", requestAPIEndpoint, postObject: data, callback: callback, autoRetry: true);
	}

	//player

	public static void GetBasicData(Action<bool, Dictionary<string, object>> callback) {

		// Plain GET of "player"; the verb is what separates this from signup on the same path.
		string requestAPIEndpoint = "player";

		apiRequest("get", requestAPIEndpoint, callback: callback, autoRetry: true);
	}

	public static void RenamePlayer(string newname, Action<bool, Dictionary<string, object>> callback) {
		// Sub-paths under "player/" are joined to the slash-terminated server URL without any
		// escaping.
		string requestAPIEndpoint = "player/name";
		Hashtable data = new Hashtable();
		data.Add("name", newname);

		apiRequest("post", requestAPIEndpoint, data, callback: callback, autoRetry: true);
	}

	public static void SetAvatar(string newavatar, Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "player/avatar";
		Hashtable data = new Hashtable();
		data.Add("avatarId", newavatar);

		apiRequest("post", requestAPIEndpoint, data, callback: callback, autoRetry:true);
	}

	public static void GetPartsList(Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "player/parts";
		apiRequest("get", requestAPIEndpoint, callback: callback, autoRetry: true);
	}
	
	public static void GetDailyBonusData(Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "player/bonus";
		apiRequest("get", requestAPIEndpoint, callback: callback, autoRetry: true);
	}

	/// <summary>
	/// Uses the same "player/bonus" path as GetDailyBonusData but with POST and no body, so the
	/// HTTP verb alone selects the action.
	/// </summary>
	public static void GetDailyBonusItem(Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "player/bonus";
		apiRequest("post", requestAPIEndpoint, callback: callback, autoRetry: true);
	}

	public static void GetStaminaData(Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "player/stamina";
		apiRequest("get", requestAPIEndpoint, callback: callback, autoRetry: true);
	}

	public static void GetAllPlayerData(Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "player/all";
		apiRequest("get", requestAPIEndpoint, callback: callback, autoRetry: true);
	}

	public static void GetMaterialsList(Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "player/materials";
		apiRequest("get", requestAPIEndpoint, callback: callback, autoRetry: true);
	}

	public static void SellMaterial(string matId, int matQty, Action<bool, Dictionary<string, object>> callback) {
		// The action travels in the query string, and the body is a one-element list holding
		// {matId, qty}.
		string requestAPIEndpoint = "player/materials?action=sell";

		List<Hashtable> data = new List<Hashtable>();
		Hashtable material = new Hashtable();
		material.Add("matId", matId);
		material.Add("qty", matQty);
		data.Add(material);
		apiRequest("post", requestAPIEndpoint, data, callback: callback, autoRetry: true);
	}

	public static void GetFragmentsList(Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "player/fragments";
		apiRequest("get", requestAPIEndpoint, callback: callback, autoRetry: true);
	}

	public static void RedeemFragments(string fragmentId, Action<bool, Dictionary<string, object>> callback) {
		// fragmentId goes into the path exactly as given, and the POST has no body.
		string requestAPIEndpoint = "player/fragments/" + fragmentId;
		apiRequest("post", requestAPIEndpoint, callback: callback, autoRetry: true);
	}

	public static void ModPart(string itemID, int slotNo, Action<bool, Dictionary<string, object>> callback) {
		// For example, itemID "p1" with slotNo 2 posts {"slot": 2} to player/parts/p1/mod;
		// ConfirmMod then posts with no body to player/parts/p1/mod/{modID}.
		string requestAPIEndpoint = "player/parts/" + itemID + "/mod";
		Hashtable data = new Hashtable();
		data.Add("slot", slotNo);
		apiRequest("post", requestAPIEndpoint, data, callback: callback, autoRetry: true);
	}

	public static void ConfirmMod(string itemID, string modID, Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "player/parts/" + itemID + "/mod/" + modID;
		apiRequest("post", requestAPIEndpoint, callback: callback, autoRetry: true);
	}

	public static void UpgradePart(string itemID, List<string> usedItemsIDs, Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "player/parts/" + itemID + "/upgrade";
		// The list itself is the body and is serialized as a JSON array of ids.
		apiRequest("post", requestAPIEndpoint, postObject: usedItemsIDs, callback: callback, autoRetry: true);
	}

	public static void EditPart(string itemID, int color, string stickerID, Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "player/parts/" + itemID + "/edit";
		Hashtable data = new Hashtable();
		data.Add("color", color);
		data.Add("sticker", stickerID);
		apiRequest("post", requestAPIEndpoint, data, callback: callback, autoRetry: true);
	}

	public static void SellPart(List<string> itemsIDs, Action<bool, Dictionary<string, object>> callback) {
		// Selling and decomposing share one path and differ only in the query action; both send
		// the id list as the body.
		string requestAPIEndpoint = "player/parts?action=sell";
		apiRequest("post", requestAPIEndpoint, postObject: itemsIDs, callback: callback, autoRetry: true);
	}

	public static void DecomposePart(List<string> itemsIDs, Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "player/parts?action=decomp";
		apiRequest("post", requestAPIEndpoint, postObject: itemsIDs, callback: callback, autoRetry: true);
	}

	public static void GetCarList(Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "player/cars";
		apiRequest("get", requestAPIEndpoint, callback: callback, autoRetry: true);
	}

	public static void CreateCar(Dictionary<string, string> carData, Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "player/cars";
		// Creating a car POSTs carData to player/cars. UpdateCar sends a PUT to
		// player/cars/{carID}, and DeleteCar sends a DELETE to the same path with no body.
		apiRequest("post", requestAPIEndpoint, postObject: carData, callback: callback, autoRetry: true);
	}

	public static void UpdateCar(string carID, Dictionary<string, string> carData, Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "player/cars/" + carID;
		apiRequest("put", requestAPIEndpoint, postObject: carData, callback: callback, autoRetry: true);
	}

	public static void DeleteCar(string carID, Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "player/cars/" + carID;
		apiRequest("delete", requestAPIEndpoint, callback: callback, autoRetry: true);
	}

	public static void SetMainCar(string carID, Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "player/maincar";
		Hashtable data = new Hashtable();
		data.Add("maincar", carID);
		apiRequest("post", requestAPIEndpoint, data, callback: callback, autoRetry: true);
	}

	public static void GetProgress(string filter, Action<bool, Dictionary<string, object>> callback) {
		// filter becomes the path segment after "player/".
		string requestAPIEndpoint = "player/" + filter;
		apiRequest("get", requestAPIEndpoint, callback: callback, autoRetry: true);
	}

	public static void GetEvent(string filter, Action<bool, Dictionary<string, object>> callback) {
		// filter is appended with no separator, so an empty filter requests "events" and "/x"
		// requests "events/x".
		string requestAPIEndpoint = "events" + filter;
		apiRequest("get", requestAPIEndpoint, callback: callback, autoRetry: true);
	}

	//race

	public static void StartStoryRace(string stageID, Dictionary<string, object> extraData,  Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "race/story";

		// extraData is copied into a new Hashtable before stageId is added, so the caller's
		// dictionary is left untouched. Hashtable.Add throws ArgumentException if extraData
		// already holds "stageId", and the Hashtable constructor throws on a null extraData.
		Hashtable data = new Hashtable(extraData);
		data.Add("stageId", stageID);

		TwitchyDebug.Log("StartStoryRace:" + requestAPIEndpoint + " data:" + MiniJSON.Json.Serialize(data));

		apiRequest("post", requestAPIEndpoint, data, callback: callback, autoRetry: true);
	}

	public static void FinishStoryRace(string storyRaceID, int rank, Dictionary<string, object> extraData, Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "race/story/" + storyRaceID;
		Hashtable data = new Hashtable();
		data.Add("rank", rank);
		// extraData is serialized into a JSON string and sent as the value of "data", so the
		// server receives a string field rather than a nested object.
		data.Add("data", MiniJSON.Json.Serialize(extraData));

		TwitchyDebug.Log("FinishStoryRace:" + requestAPIEndpoint + " data:" + MiniJSON.Json.Serialize(data));

		apiRequest("post", requestAPIEndpoint, data, callback: callback, autoRetry: true);
	}

	public static void StartEventRaces(string eventID, string stageId, int level, Dictionary<string, object> extraData, Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "race/events/" + eventID;

		// Same copy-then-add pattern as StartStoryRace; a "stageId" or "level" key already present
		// in extraData makes Add throw.
		Hashtable data = new Hashtable(extraData);
		data.Add("stageId", stageId);
		data.Add("level", level);

		TwitchyDebug.Log("StartEventRaces:" + requestAPIEndpoint + " data:" + MiniJSON.Json.Serialize(data));

		apiRequest("post", requestAPIEndpoint, data, callback: callback, autoRetry: true);
	}

	public static void FinishEventRaces(string eventID, string eventRaceID, int rank, Dictionary<string, object> extraData, Action<bool, Dictionary<string, object>> callback) {
		// Any positive rank counts as a win: rank 1 gives true, and rank 0 or a negative rank
		// gives false.
		bool win = rank > 0;

		string requestAPIEndpoint = "race/events/" + eventID + "/" + eventRaceID;
		Hashtable data = new Hashtable();
		data.Add("win", win);
		data.Add("rank", rank);
		data.Add("data", MiniJSON.Json.Serialize(extraData));

		TwitchyDebug.Log("FinishEventRaces:" + requestAPIEndpoint + " data:" + MiniJSON.Json.Serialize(data));

		apiRequest("post", requestAPIEndpoint, data, callback: callback, autoRetry: true);
	}

	// ranked event

	public static void GetLeaderboard(string eventID, Action<bool, Dictionary<string, object>> callback) {
		// Reading the board uses GET, and GetRankRecords POSTs a list of player ids to the same
		// board path.
		string requestAPIEndpoint = "/race/ranked/" + eventID + "/board";

		apiRequest("get", requestAPIEndpoint, callback: callback, autoRetry: true);
	}

	public static void GetRankRecords(string eventID, List<string> playerIds, Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "/race/ranked/" + eventID + "/board";

		// playerIds is passed positionally as postObject, so a null list sends no body.
		apiRequest("post", requestAPIEndpoint, playerIds, callback: callback, autoRetry: true);
	}

	public static void GetTicketRecord(string eventID, Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "/race/ranked/" + eventID + "/register";

		// The ticket lookup is not retried; RegisterRankedRace POSTs to the same register path and
		// is retried.
		apiRequest("get", requestAPIEndpoint, callback: callback, autoRetry: false);
	}

	public static void RegisterRankedRace(string eventID, Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "/race/ranked/" + eventID + "/register";

		apiRequest("post", requestAPIEndpoint, callback: callback, autoRetry: true);
	}

	public static void StartRankedRace(string eventID, Dictionary<string, object> extraData, Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "/race/ranked/" + eventID + "/race";

		// The body is a copy of extraData alone, and a null extraData throws from the Hashtable
		// constructor.
		Hashtable data = new Hashtable(extraData);

		TwitchyDebug.Log("StartRankedRace:" + requestAPIEndpoint + " data:" + MiniJSON.Json.Serialize(data));

		apiRequest("post", requestAPIEndpoint, data, callback: callback, autoRetry: true);
	}

	public static void FinishRankedRaces(string eventID, string raceID, int rank, int pos, Dictionary<string, object> extraData, Action<bool, Dictionary<string, object>> callback) {

		// rank and pos are sent as separate fields, together with extraData serialized into a JSON
		// string under "data".
		string requestAPIEndpoint = "race/ranked/" + eventID + "/race/" + raceID;
		Hashtable data = new Hashtable();
		data.Add("rank", rank);
		data.Add("pos", pos);
		data.Add("data", MiniJSON.Json.Serialize(extraData));

		TwitchyDebug.Log("FinishRankedRaces:" + requestAPIEndpoint + " data:" + MiniJSON.Json.Serialize(data));

		apiRequest("post", requestAPIEndpoint, data, callback: callback, autoRetry: true);
	}

	//draw

	public static void GetGashaponInfo(Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "draw/gashapons";
		apiRequest("get", requestAPIEndpoint, callback: callback, autoRetry: true);
	}

	public static void DrawGashapon(string packageId, string coupon, Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "draw/gashapons/" + packageId;
		// When Util.IsNullOrEmpty(coupon) is false, the coupon is appended as a query parameter
		// exactly as given; otherwise the path has no query.
		if (!Util.IsNullOrEmpty(coupon))
			requestAPIEndpoint += "?coupon=" + coupon;
		apiRequest("post", requestAPIEndpoint, callback: callback, autoRetry: true);
	}

	//store

	public static void RestoreStamina(string type, Action<bool, Dictionary<string, object>> callback) {
		// type becomes the final path segment, and the POST has no body.
		string requestAPIEndpoint = "player/stamina/" + type;
		apiRequest("post", requestAPIEndpoint, callback: callback, autoRetry: true);
	}

	public static void UpgradePartInventory(string partType, Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "player/limits/parts/" + partType;
		apiRequest("post", requestAPIEndpoint, callback: callback, autoRetry: true);
	}

	public static void BuyCoins(string packageId, Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "store/coins/" + packageId;
		apiRequest("post", requestAPIEndpoint, callback: callback, autoRetry: true);
	}

	public static void GetItemShop(Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "store/itemshop";
		apiRequest("get", requestAPIEndpoint, callback: callback, autoRetry: true);
	}

	public static void BuyItem(string packageID, int buyCount, Action<bool, Dictionary<string, object>> callback) {
		// The package goes in the path and the purchase count goes in the body.
		string requestAPIEndpoint = "store/itemshop/" + packageID;
		Hashtable data = new Hashtable();
		data.Add("count", buyCount);
		apiRequest("post", requestAPIEndpoint, data, callback: callback, autoRetry: true);
	}

	public static void GetVirtualStore(Action<bool, Dictionary<string, object>> callback) {
		// The path ends in the instance's storeId, so the same code serves whichever store that
		// field names.
		string requestAPIEndpoint = "store/" + ServerCommManager.instance.storeId;
		apiRequest("get", requestAPIEndpoint, callback: callback, autoRetry: true);
	}

	public static void CompleteVirtualStoreTransaction(string appStoreResponse, string signature, Action<bool, Dictionary<string, object>> callback) {

		string requestAPIEndpoint = "store/" + ServerCommManager.instance.storeId;

		// Posts to the same path GetVirtualStore reads, repeating storeId in the body next to the
		// store's receipt payload and signature.
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("storeId", ServerCommManager.instance.storeId);
		data.Add("payload", appStoreResponse);
		data.Add("signature", signature);

		apiRequest("post", requestAPIEndpoint, data, callback: callback, autoRetry: true);
	}

	public static void GetMyCardProductInfo(Action<bool, Dictionary<string, object>> callback) {
		// Payment endpoints under store/api: product info is fetched by GET, then an auth code is
		// requested for one product, then the transaction payload is posted; the last two steps
		// are not retried.
		string requestAPIEndpoint = "store/api/mycard/productinfo";
		apiRequest("get", requestAPIEndpoint, callback: callback, autoRetry: true);
	}

	public static void GetMyCardAuthCode(string packageID, Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "store/api/mycard/auth";
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("productId", packageID);
		apiRequest("post", requestAPIEndpoint, data, callback: callback, autoRetry: false);
	}

	public static void CompleteMyCardTransaction(Dictionary<string, object> payload, Action<bool, Dictionary<string, object>> callback) {

		string requestAPIEndpoint = "store/api/mycard/webtransaction";

		// payload is sent unchanged as the request body.
		apiRequest("post", requestAPIEndpoint, payload, callback: callback, autoRetry: false);
	}

	//social

	public static void GetPlayerInfo(string friendCode, Action<bool, Dictionary<string, object>> callback) {

		// Looks a player up by friend code in the path; the request is not retried.
		string requestAPIEndpoint = "players/" + friendCode;

		apiRequest("get", requestAPIEndpoint, callback: callback, autoRetry: false);
	}

	public static void ListRandomPlayer( Action<bool, Dictionary<string, object>> callback) {

		string requestAPIEndpoint = "social/random";

		apiRequest("get", requestAPIEndpoint, callback: callback, autoRetry: false);
	}

	public static void ListFriends(Action<bool, Dictionary<string, object>> callback) {

		string requestAPIEndpoint = "social/friends";

		apiRequest("get", requestAPIEndpoint, callback: callback, autoRetry: true);
	}

	public static void SendGiftPoints(string friendCode, Action<bool, Dictionary<string, object>> callback) {

		string requestAPIEndpoint = "social/friends/" + friendCode;
		// null is passed positionally as postObject, so this POST carries no body; DeleteFriend
		// does the same with DELETE.
		apiRequest("post", requestAPIEndpoint, null ,callback: callback, autoRetry: false);
	}

	public static void DeleteFriend(string friendCode, Action<bool, Dictionary<string, object>> callback) {

		string requestAPIEndpoint = "social/friends/" + friendCode;

		apiRequest("delete", requestAPIEndpoint, null, callback: callback, autoRetry: false);
	}

	public static void UpgradeFriendLimit(Action<bool, Dictionary<string, object>> callback) {

		string requestAPIEndpoint = "social/limit";

		apiRequest("post", requestAPIEndpoint, callback: callback, autoRetry: true);
	}

	public static void GetFriendRequests(Action<bool, Dictionary<string, object>> callback) {

		string requestAPIEndpoint = "social/requests";

		apiRequest("get", requestAPIEndpoint, callback: callback, autoRetry: true);
	}

	public static void SendFriendRequest(string friendCode, Action<bool, Dictionary<string, object>> callback) {

		string requestAPIEndpoint = "social/requests";

		// friendCode goes in the body here, whereas SendGiftPoints and DeleteFriend put it in the
		// path.
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("friendCode", friendCode);

		apiRequest("post", requestAPIEndpoint, data, callback: callback, autoRetry: false);
	}

	public static void AcceptFriendRequest(string requestId, Action<bool, Dictionary<string, object>> callback) {

		string requestAPIEndpoint = "social/requests/" + requestId;

		// A request is accepted with POST and rejected with DELETE on the same requests path;
		// neither call is retried.
		apiRequest("post", requestAPIEndpoint, callback: callback, autoRetry: false);
	}

	public static void RejectFriendRequest(string requestId, Action<bool, Dictionary<string, object>> callback) {

		string requestAPIEndpoint = "social/requests/" + requestId;

		apiRequest("delete", requestAPIEndpoint, callback: callback, autoRetry: false);
	}

	public static void QueryMediationData(string name, Action<bool, Dictionary<string, object>> callback) {
		// name is appended to "mediation/" as given.
		string requestAPIEndpoint = "mediation/" + name;
		apiRequest("get", requestAPIEndpoint, callback: callback, autoRetry: false);
	}

	public static void ReportVideoImpressionStart(string provider, string placementId, Action<bool, Dictionary<string, object>> callback) {
		// The start of an impression is a GET on the impression path, and
		// ReportVideoImpressionFinish posts token and extra to that same path; neither call is
		// retried.
		string requestAPIEndpoint = "adunit/" + provider + "/" + placementId + "/impression";
		apiRequest("get", requestAPIEndpoint, callback: callback, autoRetry: false);
	}

	public static void ReportVideoImpressionFinish(string provider, string placementId, string token, string data, Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "adunit/" + provider + "/" + placementId + "/impression";
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("token", token);
		dict.Add("extra", data);
		apiRequest("post", requestAPIEndpoint, dict, callback: callback, autoRetry: false);
	}

	public static void GetTeamInfo(string teamId, Action<bool, Dictionary<string, object>> callback) {
		// Team lookups are plain GETs that are not retried.
		string requestAPIEndpoint = "team/" + teamId;
		apiRequest("get", requestAPIEndpoint, callback: callback, autoRetry: false);
	}

	public static void GetTeamRanking(string teamId, Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "team/" + teamId + "/ranking";
		apiRequest("get", requestAPIEndpoint, callback: callback, autoRetry: false);
	}

	public static void GetTeamRankingTable(Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "team/rankings";
		apiRequest("get", requestAPIEndpoint, callback: callback, autoRetry: false);
	}

	/// <summary>
	/// Skips apiRequest entirely, so this request has no Authorization or security token header, is
	/// never retried, and reports plain strings instead of a dictionary.
	/// </summary>
	public static void GetDLCUpdateList(Action<bool, string> callback) {
		// Uses a local literal rather than the instance's platform field.
		string platform = "android";
		
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("platform", platform);
		data.Add("packageId", GlobalSettings.bundleIdentifier);
		data.Add("version", GlobalSettings.bundleVersion);

		TwitchyDebug.Log("Checking DLC from " + GetServerURL());

		// "dlc" is appended to the slash-terminated server URL.
		RESTClient.Request request = new RESTClient.Request("POST", GetServerURL() + "dlc", data);
		request.Send(delegate(RESTClient.Request requestCallback) {
			// A transport error reports "Connection Error". Any status other than 200 reports the
			// raw body as a failure, and status 200 reports the raw body, unparsed, as success.
			if (request.error != null) {
				callback(false, "Connection Error");
			} else {
				if (request.response.status != 200) {
					callback(false, request.response.Text);
				} else {
					callback(true, request.response.Text);
				}
			}

			
		});
	}

	#endregion

	#region Internal methods

	/// <summary>
	/// Error names compared with the server's "error" string through Enum.GetName, so renaming a
	/// member changes the text that gets matched; the code here refers to SRVERR_UNAUTHORIZED and
	/// SRVERR_UNKNOWN.
	/// </summary>
	public enum SRVERR_ERROR_KEY {
		SRVERR_NODB,
		SRVERR_CORRUPT,
		SRVERR_UNAUTHORIZED,
		SRVERR_UNKNOWN,
		SRVERR_NOTFOUND,
		SRVERR_INVALID,
		SRVERR_DUPID,
		SRVERR_INVLIMIT,
		SRVERR_NSF,
		SRVERR_FRIENDLIMIT,
		SRVERR_IDNOTFOUND,
		SRVERR_TRNRACE,
		SRVERR_TRNREG
	}

	/// <summary>
	/// Returns null only when there was no transport error and the response status equals status;
	/// otherwise it returns a dictionary holding error and desc.
	/// </summary>
	static Dictionary<string, object> expectStatusCode(int status, RESTClient.Request request) {
		Dictionary<string, object> dict = new Dictionary<string, object>();

		if (request.error != null) {
			// On a transport failure, error is the exception's full type name and desc is its
			// message.
			dict.Add("error", request.error.GetType().ToString());
			dict.Add("desc", request.error.Message);
			return dict;
		}

		if (request.response.status != status) {
			Dictionary<string, object> obj = request.response.Object;

			// Server JSON that carries "error" is passed through as is. A body exactly equal to
			// this message is mapped to SRVERR_UNAUTHORIZED so apiRequest can trigger a relogin;
			// any other body becomes SRVERR_UNKNOWN with the raw text as desc.
			if (obj != null && obj.ContainsKey("error")) {
				dict.Add("error", obj["error"]);
				dict.Add("desc", obj["desc"]);
			} else if (request.response.Text == "The supplied authentication is invalid") {
				dict.Add("error", Enum.GetName(typeof(ServerCommManager.SRVERR_ERROR_KEY), ServerCommManager.SRVERR_ERROR_KEY.SRVERR_UNAUTHORIZED));
				dict.Add ("desc", request.response.Text);
			}else {
				dict.Add("error", Enum.GetName(typeof(ServerCommManager.SRVERR_ERROR_KEY), ServerCommManager.SRVERR_ERROR_KEY.SRVERR_UNKNOWN));
				dict.Add ("desc", request.response.Text);
			}

			return dict;
		}

		return null;
	}

	/// <summary>
	/// Variant that reports failures through callback and returns false, or returns true when the
	/// status matches. It uses a plain "unknown" error and has no unauthorized mapping.
	/// </summary>
	static bool expectStatusCode(int status, RESTClient.Request request, Action<bool, object> callback) {
		Dictionary<string, object> dict = new Dictionary<string, object>();

		if (request.error != null) {
			dict.Add("error", request.error.GetType().ToString());
			dict.Add("desc", request.error.Message);			
			callback(false, dict);
			return false;
		}

		if (request.response.status != status) { 

			Dictionary<string, object> obj = request.response.Object;

			if (obj != null && obj.ContainsKey("error")) {
				dict.Add("error", obj["error"]);
				dict.Add("desc", obj["desc"]);
				callback(false, dict);
			} else {
				dict.Add("error", "unknown");
				dict.Add("desc", request.response.Text);
				callback(false, dict);
			}

			return false;
		}

		return true;
	}
		
	//postObject is a 
	//IDictionary, IList, int, long, float, double, string, null, bool
	private static void apiRequest(string action, string requestEndpoint, object postObject = null, Action<bool, Dictionary<string, object>> callback = null, bool autoRetry = true) {
		// Central send path for every wrapper except GetDLCUpdateList.
		RESTClient.Request request;

		// The request gets a body only when postObject is non-null; GET calls pass none.
		if (postObject != null) {
			request = new RESTClient.Request(action, ServerCommManager.GetServerURL() + requestEndpoint, postObject);
		} else {
			request = new RESTClient.Request(action, ServerCommManager.GetServerURL() + requestEndpoint);
		}

		// The token header is added only while a challenge is pending and securityTokenCount is
		// positive. The stored challenge is Base64, so it is decoded and read as UTF-8 text before
		// being passed to Sentinel.Challenge.
		if (ServerCommManager.instance.pendingChallenge != string.Empty && ServerCommManager.instance.securityTokenCount > 0) {
			request.AddHeader("tf-security-token", Sentinel.Challenge(System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(ServerCommManager.instance.pendingChallenge))));
		}

		// The Authorization header is added after the token header and uses the session secret
		// current at send time.
		ServerCommManager.instance.setHTTPRequestHeader(request);

		request.Send(delegate(RESTClient.Request internalCallback) {
			// When there is no response at all, the result is reported as CONNECT_ERROR if a
			// callback exists; this case is never retried.
			if (request.response == null) {
				if (callback != null) {
					Dictionary<string, object> dictCONNECT_ERR = new Dictionary<string, object>();
					dictCONNECT_ERR.Add("error", "CONNECT_ERROR");
					dictCONNECT_ERR.Add("desc", "CONNECT_ERROR");
					callback(false, dictCONNECT_ERR);
				}
				return;
			}

			// The tf-security header is read before the callback null check, so requests without a
			// callback still refresh the challenge. For example, a reply carrying the header sets
			// the count to 2; the next two successful replies to requests that sent the token
			// bring it to 0, and no token header is sent after that until another challenge
			// arrives.
			string securityToken = request.response.GetHeaderRaw("tf-security");
			if (securityToken != string.Empty) {
				ServerCommManager.instance.pendingChallenge = securityToken;

				if (ServerCommManager.instance.pendingChallenge != string.Empty) {
					ServerCommManager.instance.securityTokenCount = 2;
				}
            }
            
            // Without a callback there is nothing to report, so status handling, retries and
            // relogin are all skipped.
            if( callback == null ) {
                return;
            }

			Dictionary<string, object> expectDict = expectStatusCode(200, request);

			if (expectDict != null) {
				//not match
				if ((string)expectDict["error"] == Enum.GetName(typeof(ServerCommManager.SRVERR_ERROR_KEY), ServerCommManager.SRVERR_ERROR_KEY.SRVERR_UNAUTHORIZED) && !((string)expectDict["desc"]).Contains("Credentials")) {
					// An unauthorized error whose desc does not mention "Credentials" sends the UI
					// to relogin and stops here, with no callback and no retry. Any other error is
					// retried when allowed, and the callback gets the failure only when no retry
					// was scheduled.
					MainUIController.Instance.TitleRelogin("RELOGIN_TITLE");
				} else
				if (!autoRetry || !retryApiRequest(action, requestEndpoint, postObject, expectDict, callback)) {
					callback(false, expectDict);
				}                
				return;
			} else {

				Dictionary<string, object> dictResult = new Dictionary<string, object>();

				//request succeed
				if (request.response.Object != null) {
					// An HTTP 200 reply whose JSON object contains an "error" key is still treated
					// as a failure and follows the same retry rule.
					if (request.response.Object.ContainsKey("error")) {
						//however there was error
						if (!autoRetry || !retryApiRequest(action, requestEndpoint, postObject, request.response.Object, callback)) {
							dictResult.Add("error", request.response.Object["error"]);
							dictResult.Add("desc", request.response.Object["desc"]);
							callback(false, dictResult);
						}
					} else {
						// The callback receives {"data": new dictionary built from the response
						// object}, so later changes to the response object do not reach it.
						dictResult["data"] = new Dictionary<string, object>(request.response.Object);
						// Only replies to requests that actually carried the token header use up
						// one of the counted tokens.
						if (request.GetHeaderRaw("tf-security-token") != string.Empty) {
							ServerCommManager.instance.securityTokenCount -= 1;
						}

						callback(true, dictResult);
					}
				} else if (request.response.Array != null) {
					// A top-level JSON array is delivered as a List under "data".
					dictResult["data"] = new List<object>(request.response.Array);

					if (request.GetHeaderRaw("tf-security-token") != string.Empty) {
						ServerCommManager.instance.securityTokenCount -= 1;
					}

					callback(true, dictResult);				
				} else {
					// Neither an object nor an array was parsed, so the raw text is examined next.
					Debug.Log("request.response.Object == null:" + request.response.Text);
					// An empty body becomes a JSONError failure once any allowed retries have run
					// out.
					if(string.IsNullOrEmpty(request.response.Text)) {
						if(! autoRetry || !retryApiRequest(action, requestEndpoint, postObject, null, callback)) {
							dictResult.Add("error", "JSONError");
							dictResult.Add("desc", request.response.Text);
							callback(false, dictResult);
						}
					} else {
						object serverData = MiniJSON.Json.Deserialize(request.response.Text);
						// If parsing fails and the text contains Environment.NewLine, the body may
						// be raw HTTP text. When its first line mentions application/json, parsing
						// restarts at the first '{', so a header line, a newline and then {"a":1}
						// yields {"a":1}; otherwise the whole text becomes the data string.
						if(serverData == null && request.response.Text.IndexOf(Environment.NewLine) != -1) {
							//HTTP/1.1 200 OK content-type:application/json <proceded by new line>
							string firstLine = request.response.Text.Substring(0, request.response.Text.IndexOf(Environment.NewLine));
							if(firstLine.Contains("application/json")) {
								string jsonData = request.response.Text.Substring(request.response.Text.IndexOf('{'));
								serverData = MiniJSON.Json.Deserialize(jsonData);
								// A second parse failure returns JSONError at once, with no retry
								// and no desc key.
								if(serverData == null) {
									dictResult.Add("error", "JSONError");
									callback(false, dictResult);
									return;
								} else {
									dictResult["data"] = serverData;
								}
							} else {
								dictResult["data"] = request.response.Text;
							}
						} else {
							dictResult["data"] = serverData;
						}

						// Any occurrence of "error" in the raw text, even inside a value, marks
						// the reply as failed; the callback then receives the parsed data rather
						// than an error and desc pair.
						if (request.response.Text.Contains("error")) {
                            if(!autoRetry || !retryApiRequest(action, requestEndpoint, postObject, null, callback)){
                                callback(false, dictResult);
                            }
						} else {
							callback(true, dictResult);
						}
					}

				}
			}



		});
	}

	/// <summary>
	/// Coroutine run on the singleton: it waits autoRetryInterval seconds, then re-sends through
	/// apiRequest with the original callback and with autoRetry true, so any further retries are
	/// bounded only by retryTime.
	/// </summary>
	IEnumerator waitToRetry(string action, string requestEndpoint, object postObject, Action<bool, Dictionary<string, object>> callback) {
		yield return new WaitForSeconds(autoRetryInterval);
		apiRequest(action, requestEndpoint, postObject, callback: callback, autoRetry: true);
	}


	/// <summary>
	/// Returns false when no retry is scheduled and true after scheduling one. With autoRetryTime 3
	/// and retryTime starting at 0, repeated failures run the original request plus three retries,
	/// retryTime going 1, 2, 3; the fourth failure finds 3 &gt;= 3, resets the counter to 0 and
	/// returns false. A success does not reset the counter, so retries used by one request reduce
	/// the budget of the next.
	/// </summary>
	static bool retryApiRequest(string action, string requestEndpoint, object postObject, Dictionary<string, object> errorDict, Action<bool, Dictionary<string, object>> callback) {
		if (ServerCommManager.instance.retryTime >= ServerCommManager.instance.autoRetryTime) { 
			ServerCommManager.instance.retryTime = 0;
			return false;
		}

		// errorDict is null for the failures built from raw text bodies, which skips both the
		// timeout check and the logging.
		if(errorDict != null && errorDict.ContainsKey("error") && errorDict.ContainsKey("desc")) {
			string error = (string)errorDict["error"];
			string desc = (string)errorDict["desc"];

			switch(error) {
				case "SRVERR_UNKNOWN":
					// This exact timeout desc under SRVERR_UNKNOWN is never retried, and the
					// counter is left unchanged.
					if(desc == "The server was not able to produce a timely response to your request.") {
						return false;
					}
					break;
			}

			// Every retried error that carries both error and desc is logged through LogRetryApi.
			FlurryTopManager.LogRetryApi(error, desc);
		}

		ServerCommManager.instance.retryTime++;
		TwitchyDebug.Log("Auto Retry ApiRequest action:" + action + " request:" + requestEndpoint + " retryTime:" + ServerCommManager.instance.retryTime );

		// StartCoroutine is an instance method of MonoBehaviour, so the static method starts the
		// wait on the singleton.
		ServerCommManager.instance.StartCoroutine(ServerCommManager.instance.waitToRetry(action, requestEndpoint, postObject, callback));

		return true;
	}

	#endregion

	#region Voucher

	/// <summary>
	/// Reserving is not retried, because the last positional argument is false. RedeemKey keeps the
	/// default autoRetry of true and sends the code under "key" rather than "code".
	/// </summary>
	public static void ReserveKey(string code, Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "voucher/" + "reserve";

		Hashtable hashtable = new Hashtable();
		hashtable.Add("code", code);

		apiRequest("post", requestAPIEndpoint, hashtable, callback, false);
	}

	public static void RedeemKey(string code, string dataString, Action<bool, Dictionary<string, object>> callback) {
		string requestAPIEndpoint = "voucher/" + "redeem";

		Hashtable hashtable = new Hashtable();
		hashtable.Add("key", code);
		hashtable.Add("data", dataString);

		apiRequest("post", requestAPIEndpoint, hashtable, callback);
	}
	#endregion

	#region DEBUG Version ONLY
	/// <summary>
	/// The debug endpoints post no body, keep the amount fixed in the path, and use apiRequest's
	/// default retry.
	/// </summary>
	public static void DebugAddCoins (int coinValue, Action<bool, Dictionary<string, object>> callback) {			
		string requestAPIEndpoint = "debug/coins/10000";
		apiRequest("post", requestAPIEndpoint, callback: callback);
	}

	public static void DebugAddGems(int gemValue, Action<bool, Dictionary<string, object>> callback) {			
		string requestAPIEndpoint = "debug/gems/10000";
		apiRequest("post", requestAPIEndpoint, callback: callback);
	}

	public static void DebugFillStamina(Action<bool, Dictionary<string, object>> callback) {			
		string requestAPIEndpoint = "debug/stamina";
		apiRequest("post", requestAPIEndpoint, callback: callback);
	}

	public static void DebugAddAllParts(Action<bool, Dictionary<string, object>> callback) {			
		string requestAPIEndpoint = "debug/allparts";
		apiRequest("post", requestAPIEndpoint, callback: callback);
	}
	#endregion
}
