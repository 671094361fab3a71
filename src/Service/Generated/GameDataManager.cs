/*
 * Loads the game's configuration data from a downloaded asset bundle, checks each data text
 * against a stored checksum, and hands it to the child data managers in a fixed order. Initialize
 * drives everything. It first calls LoadGameData, which caches the bundle, marks the instance
 * initialized and reads the code table that CheckTCode compares against. System, parts, store,
 * player, stage and PvP data are then set up in turn, the last three through nested callbacks. The
 * Get...Json readers and the static data getters read from the bundle only once the initialized
 * flag is set. The same component also unloads its bundles on destroy and schedules local
 * notifications around pause and quit.
 */
using System;
using System.Collections.Generic;
using Twitchy;
using Twitchy.Localization;
using UnityEngine;

/// <summary>
/// Persistent singleton whose serialized manager references are exposed through static properties,
/// so callers reach them as GameDataManager.PartsDataManager and so on without holding the
/// instance.
/// </summary>
public class GameDataManager : TwitchySingleton<GameDataManager>
{
	/// <summary>
	/// ゲーム内設定のデータファイル名
	/// </summary>
	public const string twitchyDataTxtFile = "TwitchyData";

	/// <summary>
	/// Names of text assets inside the game data bundle; the ones passed to CheckTCode also serve
	/// as keys into twitchyDataDict, whose entry holds the expected checksum for that text.
	/// </summary>
	public const string systemDataTxtFile = "SystemData";
	public const string avatarDataTxtFile = "AvatarData";
	public const string badgePathDataTxtFile = "BadgePathData";
	public const string beginningDataTxtFile = "BeginningData";
	public const string partsDataTxtFile = "PartsData";
	public const string raceDataTxtFile = "RaceData";
	public const string modDataTxtFile = "ModData";
	public const string carAbilityTxtFile = "CarAbility";
	public const string playerDataTxtFile = "PlayerData";
	public const string storeDataTxtFile = "StoreData";
	public const string popupDataTxtFile = "PopupData";
	public const string drawListDataTxtFile = "DrawList";
	/// <summary>
	/// Bundle name that LoadGameData requests from DLCManager.
	/// </summary>
	public const string gameDataAssetName = "gameData.unity3d";

	
	/// <summary>
	/// Set by LoadGameData once the bundle download succeeds and unloaded in OnDestroy; while it is
	/// null, LoadDataInAsset returns an empty string for every file.
	/// </summary>
	private AssetBundle gameDataAsset;

	/// <summary>
	/// 翻訳ファイル名
	/// </summary>
	public const string localizationAssetName = "localization.unity3d";

	/// <summary>
	/// Fetched lazily by GetLanguageDataCSV on first use and kept for later calls.
	/// </summary>
	private AssetBundle localizationAsset;

	/// <summary>
	/// 初期化が完了しているかどうか
	/// </summary>
	private bool _initialized;

	// ゲーム内設定のDictionary
	private Dictionary<string, object> twitchyDataDict;

	/// <summary>
	/// Serialized references; Initialize looks up every one except _settingManager among child
	/// components when it is left unassigned.
	/// </summary>
	[SerializeField]
	private SystemSettingManager _settingManager;

	[SerializeField]
	private PlayerDataManager _playerDataManager;

	[SerializeField]
	private PartsDataManager _partsDataManager;

	[SerializeField]
	private PvpDataManager _pvpDataManager;

	[SerializeField]
	private StageDataManager _stageDataManager;
	
	[SerializeField]
	private StoreDataManager _storeDataManager;

	[SerializeField]
	private SocialManager _socialManager;

	public Dictionary<string, object> TwitchyDataDict {
		get {
			return this.twitchyDataDict;
		}
	}

	/// <summary>
	/// Returns the stored code for key, or an empty string when the table hasn't been loaded yet or
	/// has no such key; a non-string value under key makes the cast throw.
	/// </summary>
	public string GetTwitchyCode (string key) {
		if ( null == twitchyDataDict ) {
			return string.Empty;
		}

		if ( twitchyDataDict.ContainsKey(key) ) {
			return (string)twitchyDataDict[key];
		}

		return string.Empty;
	}

	/// <summary>
	/// True only when the Util.Md5Sum of json equals the code stored under key; for example,
	/// CheckTCode(partsJson, "PartsData") compares against twitchyDataDict["PartsData"].
	/// </summary>
	public static bool CheckTCode (string json, string key) {
		return Util.Md5Sum(json) == GameDataManager.instance.GetTwitchyCode(key);
	}

	/// <summary>
	/// System setting manager
	/// </summary>
	/// <value>System setting manager.</value>
	public static SystemSettingManager SystemSettingManager {
		get {
			return GameDataManager.instance._settingManager;
		}

	}

	/// <summary>
	/// PlayerDataManager
	/// </summary>
	/// <value>The player data manager.</value>
	public static PlayerDataManager PlayerDataManager {

		get {
			return GameDataManager.instance._playerDataManager;
		}

	}

	/// <summary>
	/// PartsDataManager
	/// </summary>
	/// <value>The parts data manager.</value>
	public static PartsDataManager PartsDataManager {
		get {
			return GameDataManager.instance._partsDataManager;
		}
	}

	/// <summary>
	/// PvpDataManager
	/// </summary>
	/// <value>The pvp data manager.</value>
	public static PvpDataManager PvpDataManager {

		get {
			return GameDataManager.instance._pvpDataManager;
		}

	}

	/// <value>The stage data manager.</value>
	public static StageDataManager StageDataManager {
		get {
			return instance._stageDataManager;
		}
	}
  

	/// <summary>
	/// Stores the data manager.
	/// </summary>
	/// <value>The store data manager.</value>
	public static StoreDataManager StoreDataManager {
		get {
			return GameDataManager.instance._storeDataManager;
		}
	}

	/// <summary>
	/// SNS接続関係
	/// </summary>
	/// <value>The social manager.</value>
	public static SocialManager SocialManager {
		get {
			return GameDataManager.instance._socialManager;
		}
	}


	/// <summary>
	/// Instanceが作られているかどうかわかる
	/// </summary>
	/// <value>初期化進行状況</value>
	public static bool IsInitialized {
		get {
			// Also true partway through Initialize, because LoadGameData sets the flag before the
			// remaining managers are set up; it drops back to false if any later step fails.
			return GameDataManager.instance._initialized;
		}
	}

	/// <summary>
	/// 初期処理
	/// </summary>
	/// <param name="callback"></param>
	public static void Initialize(Action<bool, string> callback, Action<string> possessCallback) {

		// Persistentフォルダの場所をセット
		Sentinel.SetPersistentDataPath(UnityEngine.Application.persistentDataPath);

		// スリープしないように設定
		UnityEngine.Screen.sleepTimeout = (int)UnityEngine.SleepTimeout.NeverSleep;

		TwitchyDebug.Log ("GameDataManager - Start Initializing");
		// A second call after success reports success at once without reloading anything.
		if ( GameDataManager.instance._initialized ) {

			// 初期化済みの場合は終わり
            TwitchyDebug.Log ("GameDataManager - Initialized");
			callback (true, string.Empty);
			return;
		}

		// The wrapper clears _initialized on any failure, so the flag that LoadGameData set early
		// does not stay true after a failed check, and a later Initialize call repeats the whole
		// load.
		Action<bool, string> resultCallback = callback;
		callback = ( ok, msg ) => {
			if ( ! ok ) {
				GameDataManager.instance._initialized = false;
			}
			resultCallback( ok, msg );
		};

		// Managers not assigned in the inspector are taken from the first matching component under
		// this object.
		if ( null == GameDataManager.instance._playerDataManager ) {
            GameDataManager.instance._playerDataManager = GameDataManager.instance.gameObject.GetComponentInChildren<PlayerDataManager>();
		}

		if ( null == GameDataManager.instance._partsDataManager ) {
            GameDataManager.instance._partsDataManager = GameDataManager.instance.gameObject.GetComponentInChildren<PartsDataManager>();
		}

		if ( null == GameDataManager.instance._pvpDataManager ) {
            GameDataManager.instance._pvpDataManager = GameDataManager.instance.gameObject.GetComponentInChildren<PvpDataManager>();
		}

		if ( null == GameDataManager.instance._stageDataManager ) {
            GameDataManager.instance._stageDataManager = GameDataManager.instance.gameObject.GetComponentInChildren<StageDataManager>();
		}

		if ( null == GameDataManager.instance._storeDataManager ) {
            GameDataManager.instance._storeDataManager = GameDataManager.instance.gameObject.GetComponentInChildren<StoreDataManager>();
		}

		if ( null == GameDataManager.instance._socialManager ) {
            GameDataManager.instance._socialManager = GameDataManager.instance.gameObject.GetComponentInChildren<SocialManager>();
		}
		
        TwitchyDebug.Log ("GameDataManager - LoadGameData");
        // Must come first: it loads the bundle, sets the flag that the Get...Json readers test,
        // and fills twitchyDataDict, which every CheckTCode below needs.
        GameDataManager.instance.LoadGameData( (success)=> {

		    if ( ! success ){

                TwitchyDebug.Log ("GameDataManager - LoadGameData failed");
		        callback( false, "LOAD_DATA_FAILED");
		        return;
		    }
		    
            TwitchyDebug.Log ("GameDataManager - System Data");

            string systemDataJson = GameDataManager.instance.GetSystemSettingJson();
		    // Each data text is verified before its manager sees it; the first mismatch ends the
		    // chain with DATA_CHECK_ERROR, and the managers after it are left uninitialized.
		    if( ! CheckTCode( systemDataJson, systemDataTxtFile ) ) {
		        callback( false, "DATA_CHECK_ERROR");
		        return;
		    }

            GameDataManager.instance._settingManager.Initialize(systemDataJson);


            // Parts Data
            TwitchyDebug.Log ("GameDataManager - Parts Setting");

            string partsDataJson = GameDataManager.instance.GetPartsDataJson();
		    if( ! CheckTCode( partsDataJson, partsDataTxtFile ) ) {
		        callback( false, "DATA_CHECK_ERROR");
		        return;
		    }

		    string raceDataJson = GameDataManager.instance.GetRaceDataJson();
		    if( ! CheckTCode( raceDataJson, raceDataTxtFile ) ) {
		        callback( false, "DATA_CHECK_ERROR");
		        return;
		    }

		    string modDataJson = GameDataManager.instance.GetModJson();
		    if( ! CheckTCode( modDataJson, modDataTxtFile ) ) {
		        callback( false, "DATA_CHECK_ERROR");
		        return;
		    }

		    // Unlike the other parts inputs, the car ability text is passed on without a checksum
		    // check.
		    string carAbility = GameDataManager.instance.CarAbilityJson();
		    

            GameDataManager.instance._partsDataManager.Initialize(partsDataJson, raceDataJson, modDataJson, carAbility);


            // Store data
            TwitchyDebug.Log ("GameDataManager - Store Setting");


			//Drawlist data
            string drawListDataJson = GameDataManager.instance.GetDrawListDataJson();
		    if( ! CheckTCode( drawListDataJson, drawListDataTxtFile ) ) {
		        callback( false, "DATA_CHECK_ERROR");
		        return;
		    }


            string storeDataJson = GameDataManager.instance.GetStoreDataJson();
		    if( ! CheckTCode( storeDataJson, storeDataTxtFile ) ) {
		        callback( false, "DATA_CHECK_ERROR");
		        return;
		    }

            // The draw list and store texts are both checked before StoreDataManager receives them
            // together.
            GameDataManager.instance._storeDataManager.Initialize(drawListDataJson, storeDataJson);

            // Player Data
            TwitchyDebug.Log ("GameDataManager - Player Data");
			// possessCallback receives a progress label before each of the last three stages:
			// PLAYER, STAGE and PVP.
			possessCallback("PLAYER");
            string playerDataJson = GameDataManager.instance.GetPlayerDataJson();
		    if( ! CheckTCode( playerDataJson, playerDataTxtFile ) ) {
		        callback( false, "DATA_CHECK_ERROR");
		        return;
		    }


	        // Player setup is asynchronous; stage loading starts only in its completion callback,
	        // which carries no failure argument.
	        GameDataManager.instance._playerDataManager.Initialize( playerDataJson, () => {

	            TwitchyDebug.Log ("GameDataManager - Stage Data");
				possessCallback("STAGE");

	            GameDataManager.instance._stageDataManager.Initialize(( stageSuccess, stageErrorMsg ) => {

                    if ( stageSuccess ) {

							TwitchyDebug.Log ("GameDataManager - Pvp Data");

							possessCallback("PVP");

							// PvP data comes from the stage manager, so it is read only after
							// stage initialization reports success; a null dictionary counts as a
							// data check error.
							Dictionary<string, object> pvpDataDict = GameDataManager.instance._stageDataManager.GetPvpData();

							if (null == pvpDataDict) {
                                callback( false, "DATA_CHECK_ERROR");
							    return;
							}

							GameDataManager.instance._pvpDataManager.Initialize( 
							pvpDataDict,
							() => {
							
	                            TwitchyDebug.Log ("GameDataManager - Initialized");
                                // The flag is set again here, after the last manager finishes, and
                                // only then is success reported.
                                GameDataManager.instance._initialized = true;
                                callback( true, string.Empty );
                                return;
							}
							);
                    } else {
                        // A stage failure forwards the stage manager's own message instead of a
                        // fixed code.
                        callback( false, stageErrorMsg );
                    }
	            }
	            );
	        }
	        );
	    });
	}

    /// <summary>
    /// Hands back null when the instance is missing or not initialized, and otherwise the avatar
    /// text parsed as a JSON object.
    /// </summary>
    public static void GetAvatarDataDict( Action<Dictionary<string, object>> callback ) {

        if ( null != GameDataManager.instance 
            && GameDataManager.instance._initialized ) {

            callback((Dictionary<string, object>)MiniJSON.Json.Deserialize(GameDataManager.instance.LoadGameDataInAsset(avatarDataTxtFile)));
        } else {

            callback(null);
        }
    }

    string LoadGameDataInAsset(string fileName) {
        return LoadDataInAsset(fileName, gameDataAsset);
    }

	/// <summary>
	/// ビルド内データからロード
	/// </summary>
	public static string LoadBuildInData(string path) {

		// Reads from Resources instead of a bundle, applying the same format rules as
		// LoadDataInAsset.
		var textAsset = Resources.Load(path, typeof(TextAsset)) as TextAsset;
		if ( null == textAsset ) {
			TwitchyDebug.Log("LoadBuildInData: text null " + path);
			return string.Empty;
		}

		string json = textAsset.text;

		if ( string.IsNullOrEmpty(json) || json == "null" ) {
			return "{}";
		}
				
		if ( json[0] == '{' || json[0] == '[' || json.Substring(0,3) == "KEY" ) {
			// JSON or CSV
			return json;
		}
		
		return EncryptTools.Decrypt(json, md5Key);
	}


    /// <summary>
    /// Returns an empty string when the bundle or asset is missing, "{}" for empty text or the
    /// literal null, and the raw text when it starts with '{', '[' or the CSV header KEY. Any other
    /// text is decrypted with md5Key.
    /// </summary>
    public static string LoadDataInAsset(string fileName, AssetBundle asset)
    {
        TwitchyDebug.Log("LoadDataInAsset:" + fileName);
        if (null == asset)
        {
            TwitchyDebug.Log("LoadDataInAsset: asset null " + fileName);
            return string.Empty;
        }

        var textAsset = asset.LoadAsset(fileName) as TextAsset;
        if ( null == textAsset ) {
            TwitchyDebug.Log("LoadDataInAsset: text null " + fileName);
            return string.Empty;
        }

        string json = textAsset.text;

        if ( string.IsNullOrEmpty(json) || json == "null" ) {

            return "{}";
        }

        if ( json[0] == '{' || json[0] == '[' || json.Substring(0,3) == "KEY" ) {

            // JSON or CSV
            return json;
        }

        return EncryptTools.Decrypt(json, md5Key);
    }

	/// <summary>
	/// Unlike the other readers, falls back to "{}" rather than an empty string, both before
	/// initialization and whenever Util.IsNullOrEmpty rejects the loaded text.
	/// </summary>
	string GetSystemSettingJson() {

		if ( null != GameDataManager.instance 
            && GameDataManager.instance._initialized ) {

		    string json = LoadGameDataInAsset(systemDataTxtFile);
		    if ( Util.IsNullOrEmpty(json) ) {
		        return "{}";
		    }
		    return json;
		}
		return "{}";
	}

    /// <summary>
    /// Returns an empty string before initialization; Initialize calls these readers only after
    /// LoadGameData has set the flag.
    /// </summary>
    string GetDrawListDataJson() {
        if ( null != GameDataManager.instance 
            && GameDataManager.instance._initialized ) {

            return LoadGameDataInAsset(drawListDataTxtFile);
        }

        return string.Empty;
    }

	string GetPopupDataJson() {
		if ( null != GameDataManager.instance 
            && GameDataManager.instance._initialized ) {

            return LoadGameDataInAsset(popupDataTxtFile);
        }

        return string.Empty;
	}


	string GetPlayerDataJson() {
		if ( null != GameDataManager.instance 
            && GameDataManager.instance._initialized ) {

            return LoadGameDataInAsset(playerDataTxtFile);
        }

        return string.Empty;
	}

	string GetStoreDataJson() {

		if ( null != GameDataManager.instance 
            && GameDataManager.instance._initialized ) {

		    return LoadGameDataInAsset(storeDataTxtFile);
        }

        return string.Empty;
	}

	string GetRaceDataJson() {
		if ( null != GameDataManager.instance 
            && GameDataManager.instance._initialized ) {

		    return LoadGameDataInAsset(raceDataTxtFile);
        }

        return string.Empty;
	}


	string GetPartsDataJson() {
		if ( null != GameDataManager.instance 
            && GameDataManager.instance._initialized ) {

		    return LoadGameDataInAsset(partsDataTxtFile);
        }

        return string.Empty;
	}


	string GetModJson() {
		if ( null != GameDataManager.instance 
            && GameDataManager.instance._initialized ) {

		    return LoadGameDataInAsset(modDataTxtFile);
        }

        return string.Empty;
	}

	string CarAbilityJson() {
		if ( null != instance 
            && instance._initialized ) {

		    return LoadGameDataInAsset(carAbilityTxtFile);
        }

        return string.Empty;
	}

	string GetBadgePathDataJson() {

		if ( null != GameDataManager.instance 
            && GameDataManager.instance._initialized ) {

            return LoadGameDataInAsset(badgePathDataTxtFile);
        }

        return string.Empty;
	}

	public string GetBeginningDataJson() {
		
		if ( null != GameDataManager.instance 
            && GameDataManager.instance._initialized ) {

            return LoadGameDataInAsset(beginningDataTxtFile);
        }

		return string.Empty;
	}

	/// <summary>
	/// ポップアップ各種データを取得
	/// </summary>
	/// <param name="callback">Popup data dict callback.</param>

	public static void GetPopupDataDict ( Action<Dictionary<string, object>> callback ) {

		// Before initialization, reads the copy built into Resources instead of the bundle.
		if ( instance._initialized ) {

			callback((Dictionary<string, object>)MiniJSON.Json.Deserialize(instance.LoadGameDataInAsset(popupDataTxtFile)));
		} else {

			var textAsset = Resources.Load(popupDataTxtFile, typeof(TextAsset)) as TextAsset;

			callback((Dictionary<string, object>)MiniJSON.Json.Deserialize(textAsset.text));
		}
	}

	/// <summary>
	/// 初回イベントや説明書などを取得
	/// </summary>
	/// <param name="callback">The beginning data callback.</param>
	public static void GetBeginningData (Action<Dictionary<string, object>> callback) {

		if ( instance._initialized ) {

			callback((Dictionary<string, object>)MiniJSON.Json.Deserialize(instance.LoadGameDataInAsset(beginningDataTxtFile)));
		} else {

			// Before initialization, gives an empty dictionary rather than null, unlike
			// GetAvatarDataDict.
			callback(new Dictionary<string, object>());
		}
	}

	/// <summary>
	/// Downloads the localization bundle on first use, caches it, then calls itself once more so
	/// the read goes through the cached branch. A missing instance reports an empty string, while a
	/// download error reports null.
	/// </summary>
	public static void GetLanguageDataCSV( string txtFile, Action<bool, string> callback ) {
		if ( null == instance ) {

			callback(false, string.Empty);
		} else {

			if ( null == instance.localizationAsset ) {

				DLCManager.GetDownloadedAssetBundle(GameDataManager.localizationAssetName,
					( errorMsg, asset ) => {

						if ( string.IsNullOrEmpty(errorMsg) ) {
							instance.localizationAsset = asset;
							GetLanguageDataCSV(txtFile, callback);
						} else {
							callback(false, null);
						}
					});
			} else {

				callback(true, GameDataManager.LoadDataInAsset(txtFile, instance.localizationAsset));
			}
		}
	}


	/// <summary>
	/// シーン移行時もデータを引き継ぐようにAwake
	/// </summary>
	protected void Awake() {
		EstablishTwitchySingleton(this);
	}

    private void LoadGameData(Action<bool> callback) {
        DLCManager.GetDownloadedAssetBundle(GameDataManager.gameDataAssetName, (errorMsg, asset)=> {
            if( string.IsNullOrEmpty(errorMsg) ) {
                gameDataAsset = asset;
                // Set before any data is read so that the Get...Json readers used by Initialize
                // pass their check.
                GameDataManager.instance._initialized = true;

                string json = LoadGameDataInAsset(twitchyDataTxtFile);
				if (!Util.IsNullOrEmpty(json)) {
					// A missing or empty code table leaves an empty dictionary, so each later
					// CheckTCode compares against an empty string.
					twitchyDataDict = MiniJsonTools.JsonToDictionary(json);
				} else {
					twitchyDataDict = new Dictionary<string, object>();
				}

                callback(true);
            } else {
                callback(false);
            }
        });
    }

	void OnDestroy() {

		if (null != gameDataAsset) {
			// Unload(true) also destroys the objects already loaded from the bundle.
			gameDataAsset.Unload(true);
		}

		if (null != localizationAsset) {
			localizationAsset.Unload(true);
		}
	}

    public static bool InjectionDetected {
        get {
            return instance.injectionDetected;
        }
    }
    
    /// <summary>
    /// A one-shot resume handler: it is called with the seconds spent paused and then cleared, so
    /// it must be set again before each pause to fire again.
    /// </summary>
    public static Action<float> OnGameResume {
        get {
            return instance.onGameResume;
        }
        set {
            instance.onGameResume = value;
        }
    }
    
    
    void OnApplicationPause(bool paused) {
        if ( paused ) {
            // UTC keeps the elapsed time independent of local time zone changes; for example,
            // pausing at 10:00:00 and resuming at 10:02:30 passes 150.
            pauseTime = DateTime.UtcNow;
        } else {
            if ( null != onGameResume ) {
                float passed = (float)(DateTime.UtcNow - pauseTime).TotalSeconds;
                onGameResume(passed);
                onGameResume = null;
            }
        }

		// With LOCAL_NOTIF unlocked, reminders are scheduled on pause and stopped on resume.
		if (SystemSettingManager.CheckFunctionUnlock("LOCAL_NOTIF")) {
			if (paused) {
				SendNitification();
			} else {
				NotificationManager.StopNotifications();
			}
		}
    }

	/// <summary>
	/// Schedules one reminder for each resource that is still refilling, with fixed ids 1 to 3,
	/// plus a return reminder with id 4 that is always sent. A timer whose SecondsToFull is zero or
	/// less schedules nothing. The final call passes 172800 where the others pass SecondsToFull;
	/// 172800 seconds is 48 hours.
	/// </summary>
	private static void SendNitification() {
		string fullMsg = TwitchyDynamicLocalizer.Get("STAMINA_FULL");
		string staminaName = TwitchyDynamicLocalizer.Get("Stamina");
		string keyName = TwitchyDynamicLocalizer.Get("EventKey");
        string raceTicketName = TwitchyDynamicLocalizer.Get("PVCTicket");
		// fullMsg is a format string whose placeholder takes the resource name.
		if (StaminaTimer.SecondsToFull > 0) {
			NotificationManager.SendNotification(
				1,
				staminaName,
				string.Format(fullMsg, staminaName),
				StaminaTimer.SecondsToFull
				);
		}

		if (EventKeyTimer.SecondsToFull > 0) {
			NotificationManager.SendNotification(
				2,
				keyName,
				string.Format(fullMsg, keyName),
				EventKeyTimer.SecondsToFull
			);
		}

        if (PVCTicketTimer.SecondsToFull > 0) {
            NotificationManager.SendNotification(
                3,
                raceTicketName,
                string.Format(fullMsg, raceTicketName),
                PVCTicketTimer.SecondsToFull
                );
        }
        
		// 戻ってきて！
		NotificationManager.SendNotification(
			4,
			TwitchyDynamicLocalizer.Get("MINI_LEGEND"),
			TwitchyDynamicLocalizer.Get("NOTIF_BACK_TO_MINI"),
			172800
		);
	}
    
    /// <summary>
    /// On quit the reminders are only scheduled; nothing is stopped here.
    /// </summary>
    void OnApplicationQuit() {

		if (SystemSettingManager.CheckFunctionUnlock("LOCAL_NOTIF")) {
			SendNitification();
		}

    }
    
    /// <summary>
    /// Key passed to EncryptTools.Decrypt for every stored text that isn't plain JSON or CSV.
    /// </summary>
    private static string md5Key = "YOUR_DATA_ENCRYPTION_KEY";
    private bool injectionDetected = false;

    
    /// <summary>
    /// Written on each pause and read on the following resume.
    /// </summary>
    private DateTime pauseTime;
    private Action<float> onGameResume;
}
