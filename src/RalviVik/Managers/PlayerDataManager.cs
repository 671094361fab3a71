/*
 * Keeps the client-side copy of one player's server data: currencies, experience and level,
 * stamina-style counters, inventory limits, materials, fragments, parts, cars, daily bonus, mail,
 * stage records and team. Initialize must run first, because it parses the settings JSON, builds
 * the exp-to-level curve and creates the material and fragment dictionaries. SetStartingData then
 * loads the starting payload through deserializeAllData, which also subscribes to the stamina
 * timers. Later server responses go through the Update* methods, many of which return a per-key
 * dictionary of changes. Parts are indexed by item id and by PartsType, while cars map slot names
 * to part ids. _inUsePartsList is a reverse index from part to car that the car and part methods
 * keep in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

/// <summary>
/// Being a MonoBehaviour matters here: UpdateStamina schedules ReloadStamina with Invoke and
/// CancelInvoke, so the component must sit on an active GameObject for the periodic reload to run.
/// </summary>
public class PlayerDataManager : MonoBehaviour {
    /// <summary>
    /// Top-level keys of the starting payload read by deserializeAllData; inventoryKey is also read
    /// by UpdatePartsList when only the parts and slot limits are refreshed.
    /// </summary>
    public const string playerBasicDataKey = "info";
    public const string staminaKey = "stamina";
    public const string inventoryKey = "limits";
    public const string partsKey = "parts";
    public const string materialKey = "materials";
    public const string fragmentKey = "fragments";
    public const string carKey = "cars";
    public const string pvcRecordKey = "pvcrecord";

    /// <summary>
    /// Fired by UpdateInfo with (level, exp within the level, exp span of the level) whenever total
    /// exp changes; subscribe through AddOnPlayerExpChangeCallBack.
    /// </summary>
    private Action<int, int, int> onPlayerExpChange;

    /// <summary>
    /// Rebuilt by LoadLevelExpCurve with one key per level (required total exp, level) and made
    /// linear, so truncating Evaluate gives the level. With keys (0,1), (100,2) and (250,3), exp
    /// 175 evaluates to 2.5 and truncates to level 2.
    /// </summary>
    [SerializeField] private AnimationCurve levelExpCurve;

    /// <summary>
    /// Required total exp per level, stored in the level table's iteration order. GetMaxExp and
    /// ExpToLevelData treat index i as the threshold of level i+1, so the table must list levels in
    /// ascending order starting from 1.
    /// </summary>
    [SerializeField] private int[] levelData;
    /// <summary>
    /// Raw "PlayerLevel" settings table keyed by the level number as a string; each value is a
    /// dictionary with at least "exp".
    /// </summary>
    protected Dictionary<string, object> _levelData;

    //Base data
    protected Dictionary<string, object> _playerBasicDataDict;
    //Energy(Stamina)
    protected Dictionary<string, object> _playerStaminaDataDict;
    //Num of Inventory slot
    protected Dictionary<string, object> _playerInventoryDataDict;
    /// <summary>
    /// Material id to quantity. Created in Initialize, so UpdateMaterials needs Initialize to have
    /// run; AddMaterialsQty drops an entry once its total reaches zero or below.
    /// </summary>
    protected Dictionary<string, int> _playerMaterialQtyData;
    //{"010027FF":2,"010028FF":4}
    protected Dictionary<string, int> _playerFragmentQtyData;
    //{"car0001":{"front":"010017FF","mid":"010018FF","rear":""},"car0002":{"front":"010017FF","mid":"010018FF","rear":"","mimic":"010019FF"}}
    protected Dictionary<string, Dictionary<string, string>> _playerCarDataDict;

    //Parts data
    //{"010027FF":{...},"010028FF":{...}}
    private Dictionary<string, Dictionary<string, object>> _playerPartDict;
    //{"010017FF":["010027FF","010028FF"],"010018FF":["010029FF","010030FF"]}
    private Dictionary<PartsType, List<string>> _playerPartsTypeList;

    /// <summary>
    /// Holds up to three entries: "data" with the bonus definitions from settings, "record" from
    /// UpdateDailyBonusRecord (its presence is what HasDailyBonus checks), and "items", the pending
    /// rewards that GotDailyBonusItems applies.
    /// </summary>
    private Dictionary<string, object> _dailyBonusData;

    /// <summary>
    /// Mail list set by SetMailData; CheckAndRedeemRewardMail walks it once and then sets it to
    /// null.
    /// </summary>
    private List<object> _mailData;

    /// <summary>
    /// Reverse index from part item id to the car id using it. Created in deserializeCarData and
    /// filled by ToCarPartIdDict, then rebuilt by ResetInUseParts and edited by SetPartInUse. It
    /// stays null until car data is loaded, so IsPartInUse and GetPartCarId need car data first.
    /// </summary>
    private Dictionary<string, string> _inUsePartsList;

    //player data
    private bool _initialized = false;
    /// <summary>
    /// Set from the "playerId" entry of the basic info in deserializeAllData; it is also passed to
    /// the analytics service as the customer id.
    /// </summary>
    private string _playerId;
    public string PlayerId {
        get {
            return _playerId;
        }
    }

    /// <summary>
    /// Only assigned through SetFriendCode; nothing in this class reads it back from the local
    /// save.
    /// </summary>
    private string _friendCode;

    public string FriendCode {
        get {
            return _friendCode;
        }
    }

    /// <summary>
    /// Updates the in-memory code and persists it locally at once, so it survives a restart without
    /// a server round trip.
    /// </summary>
    public void SetFriendCode(string code) {
        _friendCode         = code;
        GameLocalSaveManager.SaveFriendCode(code);
    }

    /// <summary>
    /// Loaded from basic info at start and replaced on every UpdateInfo call.
    /// </summary>
    private string _playerName;

    public string PlayerName {
        get {
            return _playerName;
        }
    }

    /// <summary>
    /// True once Initialize has finished parsing settings; it says nothing about whether
    /// SetStartingData has loaded the player payload yet.
    /// </summary>
    public bool IsInitialized {
        get {
            return _initialized;
        }
    }

    /// <summary>
    /// Cache only: every read of TutorialDone recomputes it. Values written here by UpdateInfo or
    /// the stage methods matter only through the data TutorialDone reads.
    /// </summary>
    [SerializeField]
    private bool _tutorialDone = false;

    [SerializeField]
    private int _tutorialStep = 0;

    /// <summary>
    /// The tutorial counts as done if any of three sources says so: the server flag in basic info,
    /// a stage record for "a0s4", or a local tutorial step of 64 or more. With the flag false and
    /// no record, step 64 gives true and step 63 gives false. Needs basic info loaded, and it reads
    /// the local save on every access.
    /// </summary>
    public bool TutorialDone {
        get {
            _tutorialDone = Convert.ToBoolean(_playerBasicDataDict["tutorialDone"]) || HasStageRecord("a0s4");
            if (!_tutorialDone) {
                _tutorialDone = TutorialStep >= 64;
            }
            return _tutorialDone;
        }
    }

    /// <summary>
    /// The getter always reloads from the local save, and the setter only writes the field. A value
    /// set here is therefore replaced on the next read unless GameLocalSaveManager was updated too.
    /// </summary>
    public int TutorialStep {
        get {
            _tutorialStep = GameLocalSaveManager.LoadTutorialStep();
            return _tutorialStep;
        }

        set {
            _tutorialStep = value;
        }
    }

    /// <summary>
    /// Currency caches that mirror the "coins", "gems" and "giftPoints" entries of
    /// _playerBasicDataDict; the Add* methods write to both places.
    /// </summary>
    private int _coins;
    private int _gems;
    private int _giftPoints;

    /// <summary>
    /// Returns 0 for any currency type other than the three handled here.
    /// </summary>
    public int GetCurrency(StoreDataManager.Currency type) {
        switch (type) {
            case StoreDataManager.Currency.coins:
                return _coins;

            case StoreDataManager.Currency.gems:
                return _gems;

            case StoreDataManager.Currency.giftpoints:
                return _giftPoints;

            default: return 0;
        }
    }

    /// <summary>
    /// Last values read from the three ticket timers; the timers' OnValueChange handlers also
    /// refresh them.
    /// </summary>
    private int _stamina;
    private int _eventKey;
    private int _pvcTicket;

    /// <summary>
    /// Reads the live timer value, so regeneration since the last server update is included; the
    /// field is refreshed as a side effect. Unhandled types return 0.
    /// </summary>
    public int GetStamina(StaminaType type) {
        switch (type) {
            case StaminaType.Stamina:
                _stamina = StaminaTimer.Value;
                return _stamina;

            case StaminaType.EventKey:
                _eventKey = EventKeyTimer.Value;
                return _eventKey;

            case StaminaType.PVCTicket:
                _pvcTicket = PVCTicketTimer.Value;
                return _pvcTicket;

            default:
                return 0;
        }
    }

    /// <summary>
    /// Delay in seconds, as Unity's Invoke takes it, between each UpdateStamina call and the
    /// ReloadStamina it schedules; the inspector can override the 120 default.
    /// </summary>
    [SerializeField] private int reloadStaminaInterval = 120;

    // For calculate timer from server
    public TimeSpan ServerTimeOffset = new TimeSpan(0);

    /// <summary>
    /// Total accumulated exp, not exp within the current level; set at start and by UpdateInfo.
    /// </summary>
    private int _exp;
    public int TotalExp {
        get {
            return _exp;
        }
    }

    private int _level;
    /// <summary>
    /// Computed from the curve only while _level is 0; after that only UpdateInfo changes it. It
    /// needs Initialize to have rebuilt the curve, otherwise the serialized curve is used.
    /// </summary>
    public int PlayerLevel {
        get {
            if (_level == 0) {
                _level = (int)levelExpCurve.Evaluate(_exp);
            }
            return _level;
        }
    }

    private string _avatarId;
    public string AvatarId {
        get {
            return _avatarId;
        }
    }

    /// <summary>
    /// Main car id from basic info "carId"; UpdateInfo also replaces it.
    /// </summary>
    private string _mainCarId;

    public string MainCarId {
        get {
            return _mainCarId;
        }
        // Also writes "carId" into the basic info dictionary so BasicData copies agree. Nothing
        // here sends the change to the server.
        set {
            _mainCarId = value;
            _playerBasicDataDict["carId"] = _mainCarId;
        }
    }

    /// <summary>
    /// Falls back to 1 when car data has not been loaded, even though no car is known then.
    /// </summary>
    public int NumOfCar {
        get {
            if (_playerCarDataDict != null) {
                return _playerCarDataDict.Count;
            }
            return 1;
        }
    }

    /// <summary>
    /// The inventory "car" limit counts only while the MULTI_CAR function is unlocked; otherwise
    /// one slot is reported.
    /// </summary>
    public int NumOfCarSlot {
        get {
            if (_playerInventoryDataDict != null && GameDataManager.SystemSettingManager.CheckFunctionUnlock("MULTI_CAR")) {
                return Convert.ToInt32(_playerInventoryDataDict["car"]);
            }
            return 1;
        }
    }

    /// <summary>
    /// The copy is shallow: callers can add or remove top-level keys safely, but the nested
    /// "record" dictionary is shared with the cache.
    /// </summary>
    public Dictionary<string, object> DailyBonusData {
        get {
            if (_dailyBonusData != null) {
                return new Dictionary<string, object>(_dailyBonusData);
            }
            return null;
        }
    }

    /// <summary>
    /// Returns a copy of the list; the mail dictionaries inside it are the cached objects.
    /// </summary>
    public List<object> MailData {
        get {
            if (_mailData != null) {
                return new List<object>(_mailData);
            }
            return null;
        }
    }

    /// <summary>
    /// Live reference to the level table, not a copy.
    /// </summary>
    public Dictionary<string, object> LevelData {
        get {
            return _levelData;
        }
    }

    /// <summary>
    /// Looks up by the level's string form, so level 5 reads key "5". Returns null before
    /// Initialize or for a level not in the table.
    /// </summary>
    public Dictionary<string, object> GetLevelData(int level) {
        if (_levelData != null && _levelData.ContainsKey(level.ToString())) {
            return (Dictionary<string, object>)_levelData[level.ToString()];
        }
        return null;
    }

    /// <summary>
    /// This and the similar getters below (stamina, inventory, materials, fragments) return shallow
    /// copies, so key changes by callers do not reach the cache, while nested dictionaries stay
    /// shared.
    /// </summary>
    public Dictionary<string, object> BasicData {
        get {
            if (_playerBasicDataDict != null) {
                return new Dictionary<string, object>(_playerBasicDataDict);
            }
            return null;
        }
    }

    public Dictionary<string, object> StaminaData {
        get {
            if (_playerStaminaDataDict != null) {
                return new Dictionary<string, object>(_playerStaminaDataDict);
            }
            return null;
        }
    }

    public Dictionary<string, object> InventoryData {
        get {
            if (_playerInventoryDataDict != null) {
                return new Dictionary<string, object>(_playerInventoryDataDict);
            }
            return null;
        }
    }

    /// <summary>
    /// Returns the live dictionary, but only after Initialize. Initialize does not load parts
    /// itself, so this can still be null until the starting data arrives.
    /// </summary>
    public Dictionary<string, Dictionary<string, object>> PlayerPartDict {
        get {
            if (_initialized == true) {
                return _playerPartDict;
            }

            return null;
        }
    }

    /// <summary>
    /// Live reference: changes made by callers go straight into the per-type index used by
    /// GetFreeParts and CheckPartInventory.
    /// </summary>
    public Dictionary<PartsType, List<string>> PlayerPartsTypeList {
        get {
            return _playerPartsTypeList;
        }
    }

    public Dictionary<string, int> MaterialData {
        get {
            if (_playerMaterialQtyData != null) {
                return new Dictionary<string, int>(_playerMaterialQtyData);
            }
            return null;
        }
    }

    public Dictionary<string, int> FragmentData {
        get {
            if (_playerFragmentQtyData != null) {
                return new Dictionary<string, int>(_playerFragmentQtyData);
            }
            return null;
        }
    }

    /// <summary>
    /// An empty list rather than null when car data is missing, unlike CarIdList.
    /// </summary>
    public List<string> CarList {
        get {
            if (_playerCarDataDict != null) {
                return new List<string>(_playerCarDataDict.Keys);
            }
            return new List<string>();
        }
    }

    /// <summary>
    /// The outer dictionary is a copy, but each car's slot dictionary is the cached instance.
    /// </summary>
    public Dictionary<string, Dictionary<string, string>> CarDataDict {
        get {
            if (_playerCarDataDict != null) {
                return new Dictionary<string, Dictionary<string, string>>(_playerCarDataDict);
            }
            return new Dictionary<string, Dictionary<string, string>>();
        }
    }

    /// <summary>
    /// Answers from the reverse index, not from the part's own "carId" field; IsPartsInUse checks
    /// the field instead.
    /// </summary>
    public bool IsPartInUse(string itemId) {
        return _inUsePartsList.ContainsKey(itemId);
    }

    /// <summary>
    /// An empty item id is ignored. An empty car id frees the part, and any other car id records it
    /// and replaces whatever car it was mapped to before.
    /// </summary>
    public void SetPartInUse(string itemId, string carId) {
        if (Util.IsNullOrEmpty(itemId)) {
            return;
        }
        if (Util.IsNullOrEmpty(carId)) {
            if (_inUsePartsList.ContainsKey(itemId)) {
                _inUsePartsList.Remove(itemId);
            }
        }
        else {
            _inUsePartsList[itemId] = carId;
        }
    }

    /// <summary>
    /// Returns null when the part is not mounted on any car.
    /// </summary>
    public string GetPartCarId(string itemId) {
        if (_inUsePartsList.ContainsKey(itemId)) {
            return _inUsePartsList[itemId];
        }
        return null;
    }

    /// <summary>
    /// Rebuilds the reverse index from the car slots alone. Only slot keys that exactly match an
    /// EditablePartTypeEnum member name count, and empty slots are skipped. If one part id sits in
    /// two cars, the car enumerated last wins.
    /// </summary>
    public void ResetInUseParts() {
        _inUsePartsList      = new Dictionary<string, string>();
        var editablePartNames = Enum.GetNames(typeof(EditablePartTypeEnum));
        foreach (var keyvalue in _playerCarDataDict) {
            var partidDict = keyvalue.Value;
            foreach (var editableTypeName in editablePartNames) {
                if (partidDict.ContainsKey(editableTypeName) && !Util.IsNullOrEmpty(partidDict[editableTypeName])) {
                    _inUsePartsList[partidDict[editableTypeName]] = keyvalue.Key;
                }
            }
        }
    }

    /// <summary>
    /// Live reference to the reverse index, not a copy.
    /// </summary>
    public Dictionary<string, string> InUsePartsList {
        get {
            return _inUsePartsList;
        }
    }

    // ===================================================================================
    /* Operations */
    // ===================================================================================

    public void Initialize(string settingJson, Action callback) {
        // Initialize must run before SetStartingData: besides the level curve, it creates the
        // material and fragment dictionaries that UpdateMaterials and UpdateFragments write into.
        _tutorialStep                 = GameLocalSaveManager.LoadTutorialStep();

        // The settings JSON must deserialize to an object containing "DailyBonus" and
        // "PlayerLevel"; a missing key makes the lookups below throw.
        Dictionary<string, object> _setting = (Dictionary<string, object>)Json.Deserialize(settingJson);
        TwitchyDebug.UpdateDictionary("PlayerData",_setting);
        _playerMaterialQtyData        = new Dictionary<string, int>();
        _playerFragmentQtyData        = new Dictionary<string, int>();
        _dailyBonusData               = new Dictionary<string, object>();
        // Only the bonus definitions are stored now; "record" and "items" are added later by their
        // own setters.
        _dailyBonusData["data"]       = _setting["DailyBonus"];
        _levelData                    = (Dictionary<string, object>)_setting["PlayerLevel"];
        // Builds levelExpCurve and levelData from the level table, which every exp and level
        // method depends on.
        LoadLevelExpCurve(_levelData);
        _initialized = true;
        TwitchyDebug.UpdateDictionary("PlayerData",_setting);
        // The callback runs synchronously before Initialize returns.
        callback();
    }

    /// <summary>
    /// Loads the full player payload; it needs Initialize first, for the material and fragment
    /// dictionaries.
    /// </summary>
    public void SetStartingData(Dictionary<string, object> _startingData) {
        deserializeAllData(_startingData);
        TwitchyDebug.Log("InjectionDetector.StartDetection");
    }

    /// <summary>
    /// Replaces the slot limits and rebuilds both part indexes from "partsList". Car data and the
    /// in-use reverse index are left unchanged.
    /// </summary>
    public void UpdatePartsList(Dictionary<string, object> _partsListData) {
        _playerInventoryDataDict = (Dictionary<string, object>)_partsListData[inventoryKey];
        deserializePartsData((List<object>)_partsListData["partsList"]);
    }

    /// <summary>
    /// Loads in a fixed order: basic info and team id, analytics id, stamina (which also starts the
    /// reload cycle), timer subscriptions, inventory limits, materials, fragments, parts, then
    /// cars. Cars come last and recreate the in-use reverse index.
    /// </summary>
    private void deserializeAllData(Dictionary<string, object> _data) {
        var alldata = _data;
        _playerBasicDataDict              = (Dictionary<string, object>)alldata[playerBasicDataKey];
        _playerId                         = (string)_playerBasicDataDict["playerId"]; //for unity player
        // "teamId" is optional in basic info; its absence means the player has no team.
        if (_playerBasicDataDict.ContainsKey("teamId")) {
            _teamId = _playerBasicDataDict["teamId"].ToString();
        }
        else {
            _teamId = string.Empty;
        }
        Aether.AnalyticsService service = Aether.SDK.getService("analytics") as Aether.AnalyticsService;
        service.SetCustomerID(_playerId);
        _playerName                       = (string)_playerBasicDataDict["name"];
        _coins                            = Convert.ToInt32(_playerBasicDataDict["coins"]);
        _tutorialDone                     = Convert.ToBoolean(_playerBasicDataDict["tutorialDone"]);
        _gems                             = Convert.ToInt32(_playerBasicDataDict["gems"]);
        _giftPoints                       = Convert.ToInt32(_playerBasicDataDict["giftPoints"]);
        _exp                              = Convert.ToInt32(_playerBasicDataDict["exp"]);
        _avatarId                         = (string)_playerBasicDataDict["avatarId"];
        _mainCarId                        = (string)_playerBasicDataDict["carId"];
        // Stamina is loaded before the timer handlers are attached, so the timers are seeded with
        // server values first.
        UpdateStamina((Dictionary<string, object>)alldata[staminaKey]);
        StaminaTimer.OnValueChange    += HandleStaminaValueChange;
        EventKeyTimer.OnValueChange   += HandleEventKeyValueChange;
        PVCTicketTimer.OnValueChange  += HandlePVCTicketValueChange;
        _playerInventoryDataDict          = (Dictionary<string, object>)alldata[inventoryKey];
        UpdateMaterials((List<object>)alldata[materialKey]);
        UpdateFragments((List<object>)alldata[fragmentKey]);
        deserializePartsData((List<object>)alldata[partsKey]);
        deserializeCarData((List<object>)alldata[carKey]);
    }

    /// <summary>
    /// Every PartsType gets a list first, so per-type queries find an empty list rather than a
    /// missing key. Dictionary.Add throws if the payload repeats an itemId.
    /// </summary>
    private void deserializePartsData(List<object> playerPartsList) {
        _playerPartDict       = new Dictionary<string, Dictionary<string, object>>();
        _playerPartsTypeList  = new Dictionary<PartsType, List<string>>();
        PartsType[] partTypes = (PartsType[])Enum.GetValues(typeof(PartsType));

        for (int i = 0; i < partTypes.Length; i++) {
            _playerPartsTypeList.Add(partTypes[i], new List<string>());
        }
        foreach (var sharedPartInfo in playerPartsList) {
            Dictionary<string, object> playerPartInfo = (Dictionary<string, object>)sharedPartInfo;
            string itemId                             = (string)playerPartInfo["itemId"];
            _playerPartDict.Add(itemId, playerPartInfo);
            // partType is lower-cased before parsing, so a payload value such as "Roller" is
            // parsed as "roller".
            PartsType type = Util.ParseTo<PartsType>((playerPartInfo["partType"].ToString()).ToLower());
            // Covers a parsed type that was not among the pre-seeded enum values.
            if (!_playerPartsTypeList.ContainsKey(type)) {
                _playerPartsTypeList.Add(type, new List<string>());
            }
            _playerPartsTypeList[type].Add(itemId);
        }
    }

    /// <summary>
    /// Also resets the reverse index, which ToCarPartIdDict refills as each car's mounted parts are
    /// read. Dictionary.Add throws if a carId appears twice.
    /// </summary>
    private void deserializeCarData(List<object> playerCarList) {
        _playerCarDataDict = new Dictionary<string, Dictionary<string, string>>();
        _inUsePartsList    = new Dictionary<string, string>();
        foreach (var sharedCarInfo in playerCarList) {
            Dictionary<string, object> playerCarInfo = (Dictionary<string, object>)sharedCarInfo;
            string carId                             = (string)playerCarInfo["carId"];

            _playerCarDataDict.Add(carId, ToCarPartIdDict(playerCarInfo));
        }
    }

    /// <summary>
    /// The base amount comes from the basic info entry rather than _coins, and the result is
    /// written back to both, keeping them equal. Negative values subtract: 100 plus -30 gives 70,
    /// and the header UI shows it at once.
    /// </summary>
    private void AddCoin(int coin) {
        int cur            = Convert.ToInt32(_playerBasicDataDict["coins"]);
        _coins             = cur + coin;
        MainUIController.MenuPair.PlayerInfo.UpdatePlayerCoin(_coins);
        _playerBasicDataDict["coins"] = _coins;
    }

    /// <summary>
    /// Same pattern as AddCoin for gems, including the header UI refresh.
    /// </summary>
    private void AddGem(int gem) {
        int cur          = Convert.ToInt32(_playerBasicDataDict["gems"]);
        _gems            = cur + gem;
        MainUIController.MenuPair.PlayerInfo.UpdatePlayerGem(_gems);
        _playerBasicDataDict["gems"] = _gems;
    }

    /// <summary>
    /// Same pattern as AddCoin, but no header UI is refreshed for gift points.
    /// </summary>
    private void AddGiftPoints(int point) {
        int cur = Convert.ToInt32(_playerBasicDataDict["giftPoints"]);
        _giftPoints = cur + point;
        _playerBasicDataDict["giftPoints"] = _giftPoints;
    }

    /// <summary>
    /// Currency types other than the three handled here are ignored.
    /// </summary>
    public void AddCurrency(StoreDataManager.Currency currency, int value) {
        switch (currency) {
            case StoreDataManager.Currency.coins:
                AddCoin(value);
                break;
            case StoreDataManager.Currency.gems:
                AddGem(value);
                break;
            case StoreDataManager.Currency.giftpoints:
                AddGiftPoints(value);
                break;
            default: break;
        }
    }

    /// <summary>
    /// Adds to the nested "Stamina" quantity (5 plus 10 stores 15) and re-seeds every ticket timer
    /// from the whole stamina dictionary, so the timers count from the new value.
    /// </summary>
    private void AddStamina(int val) {
        Dictionary<string, object> staminaData = (Dictionary<string, object>)_playerStaminaDataDict["Stamina"];
        int qty = Convert.ToInt32(staminaData["qty"]);
        _stamina = qty + val;
        staminaData["qty"] = _stamina;
        _playerStaminaDataDict["Stamina"] = staminaData;
        TicketTimer.SetAllTimerStartingStates(_playerStaminaDataDict);
    }

    /// <summary>
    /// Same pattern as AddStamina for the "EventKey" entry.
    /// </summary>
    private void AddEventKey(int val) {
        Dictionary<string, object> eventKeyData = (Dictionary<string, object>)_playerStaminaDataDict["EventKey"];
        int qty = Convert.ToInt32(eventKeyData["qty"]);
        _eventKey = qty + val;
        eventKeyData["qty"] = _eventKey;
        _playerStaminaDataDict["EventKey"] = eventKeyData;
        TicketTimer.SetAllTimerStartingStates(_playerStaminaDataDict);
    }

    /// <summary>
    /// Same pattern for the "PVCTicket" entry; the shared timer re-seed is what makes the new
    /// quantity visible through GetStamina.
    /// </summary>
    private void AddPvcTicket(int val) {
        Dictionary<string, object> pvcTicketData = (Dictionary<string, object>)_playerStaminaDataDict["PVCTicket"];
        int qty = Convert.ToInt32(pvcTicketData["qty"]);
        qty += val;
        pvcTicketData["qty"] = qty;
        _playerStaminaDataDict["PVCTicket"] = pvcTicketData;
        TicketTimer.SetAllTimerStartingStates(_playerStaminaDataDict);
    }

    /// <summary>
    /// Applies a fresh basic info payload and returns only what changed: coins, gems, friendLimit,
    /// exp, playDays and giftPoints as deltas, and "level" as the new level rather than a delta.
    /// For example, coins going from 100 to 150 gives {"coins": 50}.
    /// </summary>
    public Dictionary<string, int> UpdateInfo(Dictionary<string, object> infoData) {
        Dictionary<string, int> difference = new Dictionary<string, int>();

        _tutorialDone   = Convert.ToBoolean(infoData["tutorialDone"]);

        int curCoins    = _coins;
        _coins          = Convert.ToInt32(infoData["coins"]);

        if (_coins != curCoins) {
            MainUIController.MenuPair.PlayerInfo.UpdatePlayerCoin(_coins);
            difference["coins"] = _coins - curCoins;
        }

        int curGems = _gems;
        _gems       = Convert.ToInt32(infoData["gems"]);

        if (_gems != curGems) {
            MainUIController.MenuPair.PlayerInfo.UpdatePlayerGem(_gems);
            difference["gems"] = _gems - curGems;
        }
        // friendLimit and playDays are compared with the old basic info dictionary, so both reads
        // must happen before that dictionary is replaced below.
        int curFfrLimt  = Convert.ToInt32(_playerBasicDataDict["friendLimit"]);
        int newFriendLimit    = Convert.ToInt32(infoData["friendLimit"]);
        if(newFriendLimit != curFfrLimt) {
            difference["friendLimit"] = newFriendLimit - curFfrLimt;
        }
        int curExp = _exp;
        _exp       = Convert.ToInt32(infoData["exp"]);

        if (_exp != curExp) {
            // The old level is taken from the curve for the old exp rather than from _level, which
            // may not have been computed yet.
            int curLevel = (int)levelExpCurve.Evaluate(curExp);
            difference["exp"] = _exp - curExp;
            int level;
            int exp;
            int maxExp;
            // Splits the new total exp into level, exp within the level and the span of that
            // level, for the header bar and the exp listeners.
            ExpToLevelData(_exp, out level, out exp, out maxExp);
            _level = level;
            if (curLevel != level) {
                difference["level"] = level;
            }
            MainUIController.MenuPair.PlayerInfo.UpdataPlayerExp(level, exp, maxExp);
            if (onPlayerExpChange != null) {
                onPlayerExpChange(level, exp, maxExp);
            }
        }

        int currement_login_count = Convert.ToInt32(this._playerBasicDataDict["playDays"]);
        int new_login_count       = Convert.ToInt32(infoData["playDays"]);

        if (currement_login_count != new_login_count) {
            difference["playDays"] = new_login_count - currement_login_count;
        }

        int curgiftPoints = _giftPoints;

        _giftPoints = Convert.ToInt32(infoData["giftPoints"]);

        if (_giftPoints != curgiftPoints) {
            MainUIController.MenuPair.PlayerInfo.UpdateGiftPoints(_giftPoints);
            difference["giftPoints"] = _giftPoints - curgiftPoints;
        }
        _playerName     = (string)infoData["name"];
        _avatarId       = (string)infoData["avatarId"];
        _mainCarId      = (string)infoData["carId"];

        // The caller's dictionary becomes the live cache, so later changes to infoData also show
        // up in BasicData and in the next diff.
        _playerBasicDataDict = infoData;

        return difference;
    }

    /// <summary>
    /// Replaces the stamina data and, unlike UpdateInfo, returns absolute values: the current
    /// quantity and "…Max" for each of the three counters. Quantities are floored after float
    /// conversion, so 4.9 becomes 4.
    /// </summary>
    public Dictionary<string, int> UpdateStamina(Dictionary<string, object> data) {
        Dictionary<string, int> difference = new Dictionary<string, int>();
        _playerStaminaDataDict             = data;

        Dictionary<string, object> staminaData = (Dictionary<string, object>)_playerStaminaDataDict["Stamina"];
        _stamina              = Mathf.FloorToInt(Convert.ToSingle(staminaData["qty"]));
        difference["Stamina"] = _stamina;
        difference["StaminaMax"] = Convert.ToInt32(staminaData["max"]);
        // serverTime must match the "yyyy-MM-dd HH:mm:ss.FFF" pattern, or ParseExact throws. The
        // offset is server time minus DateTime.UtcNow: a server stamp 5 s ahead of the local UTC
        // clock gives +5 s.
        DateTime dt = DateTime.ParseExact((string)staminaData["serverTime"], "yyyy-MM-dd HH:mm:ss.FFF", null);
        ServerTimeOffset = dt - DateTime.UtcNow;

        Dictionary<string, object> eventKeyData = (Dictionary<string, object>)_playerStaminaDataDict["EventKey"];
        _eventKey = Mathf.FloorToInt(Convert.ToSingle(eventKeyData["qty"]));
        difference["EventKey"] = _eventKey;
        difference["EventKeyMax"] = Convert.ToInt32(eventKeyData["max"]);

        Dictionary<string, object> pvcTicketData = (Dictionary<string, object>)_playerStaminaDataDict["PVCTicket"];
        _pvcTicket = Mathf.FloorToInt(Convert.ToSingle(pvcTicketData["qty"]));
        difference["PVCTicket"] = _pvcTicket;
        difference["PVCTicketMax"] = Convert.ToInt32(pvcTicketData["max"]);

        // Seeds every ticket timer from the new server values before the reload is rescheduled.
        TicketTimer.SetAllTimerStartingStates(_playerStaminaDataDict);

        TwitchyDebug.Log("StaminaTimer.SecondsToIncrement:" + StaminaTimer.SecondsToFull);
        // Cancelling first keeps at most one reload pending; each stamina update restarts the
        // countdown, so reloads chain every reloadStaminaInterval seconds.
        CancelInvoke("ReloadStamina");
        Invoke("ReloadStamina", reloadStaminaInterval);

        return difference;
    }

    /// <summary>
    /// Fetches stamina from the server and feeds it back to UpdateStamina, which schedules the next
    /// reload. A failed fetch schedules nothing here; the cycle resumes with the next UpdateStamina
    /// call.
    /// </summary>
    private void ReloadStamina() {
        TwitchyDebug.Log("ReloadStamina");
        PlayerAPIHandler.GetStaminaData(
            (bool success, Dictionary<string, object> data) => {
                if (success) {
                    UpdateStamina((Dictionary<string, object>)data["data"]);
                }
            }
            );
    }

    /// <summary>
    /// Stores the caller's dictionary as the live slot-limit cache, replacing the previous one.
    /// </summary>
    public void UpdateInventory(Dictionary<string, object> dictionary) {
        _playerInventoryDataDict = dictionary;
    }

    /// <summary>
    /// Spends one PVC ticket locally, with a floor of zero (3 becomes 2, 0 stays 0), then re-seeds
    /// the timers so the change shows before the server confirms it.
    /// </summary>
    public void UsePvcTicket() {
        Dictionary<string, object> ticketData = (Dictionary<string, object>)_playerStaminaDataDict["PVCTicket"];
        _pvcTicket = Mathf.FloorToInt(Convert.ToSingle(ticketData["qty"])) - 1;
        if(_pvcTicket < 0) {
            _pvcTicket = 0;
        }
        ticketData["qty"] = _pvcTicket;
        _playerStaminaDataDict["PVCTicket"] = ticketData;
        TicketTimer.SetAllTimerStartingStates(_playerStaminaDataDict);
    }

    /// <summary>
    /// Timer handlers attached in deserializeAllData; each copies the timer's current value into
    /// its cache field.
    /// </summary>
    private void HandleStaminaValueChange() {
        _stamina = StaminaTimer.Value;
    }

    private void HandleEventKeyValueChange() {
        _eventKey = EventKeyTimer.Value;
    }

    private void HandlePVCTicketValueChange() {
        _pvcTicket = PVCTicketTimer.Value;
    }

    /// <summary>
    /// Applies a list of reward entries locally. Coin and exp entries and any entry with quantity 0
    /// are skipped; parts are added, materials and fragments are incremented, and other types are
    /// ignored. The new-part list is saved once after the loop.
    /// </summary>
    public void AddRewards(List<object> rewards) {
        bool addNewPartsFlag = false;

        foreach (object rewardItems in rewards) {
            Dictionary<string, object> reward = (Dictionary<string, object>)rewardItems;

            // The type and quantity are checked before parsing, so a skipped entry needs no "id"
            // or "data".
            if ((string)reward["type"] == "coins" || (string)reward["type"] == "exp" || Convert.ToInt32(reward["qty"]) == 0) {
                continue;
            }

            string type = (string)reward["type"];
            int qty     = Convert.ToInt32(reward["qty"]);
            if (type == "part" || type == "rndpart") {
                addNewPartsFlag        = true;
                Dictionary<string, object> partData = (Dictionary<string, object>)reward["data"];
                AddPart(partData);
            }
            else if (type == "mat" || type == "rndmat") {
                string id = (string)reward["id"];
                AddMaterialsQty(id, qty);
            }
            else if (type == "frag" || type == "rndfrag") {
                string id = (string)reward["id"];
                AddFragments(id, qty);
            }
        }
        if (addNewPartsFlag) {
            GameLocalSaveManager.SaveLastNewParts();
        }
    }

    /// <summary>
    /// Public single-part entry point: adds the part and saves the new-part marker list.
    /// </summary>
    public void AddNewPart(Dictionary<string, object> newData) {
        AddPart(newData);
        GameLocalSaveManager.SaveLastNewParts();
    }

    /// <summary>
    /// Marks the part as new in the local save, then stores the server dictionary under its itemId,
    /// replacing any existing entry. The item id is then appended to its type list, and a list is
    /// created if the type has none yet.
    /// </summary>
    private void AddPart(Dictionary<string, object> newData) {
        var itemId             = (string)newData["itemId"];
        GameLocalSaveManager.AddNewParts(itemId);
        GameLocalSaveManager.SaveLastNewParts();
        _playerPartDict[itemId] = newData;
        PartsType type         = Util.ParseTo<PartsType>((string) newData["partType"], true);
        List<string> typeParts;
        if (_playerPartsTypeList.ContainsKey(type)) {
            typeParts = _playerPartsTypeList[type];
        }
        else {
            typeParts = new List<string>();
        }
        typeParts.Add(itemId);
        _playerPartsTypeList[type] = typeParts;
    }

    /// <summary>
    /// Adds to a fragment count and returns the new total (2 plus 3 stores and returns 5). Unlike
    /// materials, entries are kept even at zero or below.
    /// </summary>
    private int AddFragments(string id, int qty) {
        int curQty = 0;

        if (_playerFragmentQtyData.ContainsKey(id)) {
            curQty = Convert.ToInt32(_playerFragmentQtyData[id]);
        }
        _playerFragmentQtyData[id] = curQty + qty;
        return curQty + qty;

    }

    /// <summary>
    /// Returns 0 for a fragment id the player has never held.
    /// </summary>
    public int GetFragmentsCount(string id) {
        if (_playerFragmentQtyData.ContainsKey(id)) {
            return _playerFragmentQtyData[id];
        }

        return 0;
    }

    /// <summary>
    /// Overwrites the count directly, with no merge.
    /// </summary>
    public void SetFragments(string id, int qty) {
        _playerFragmentQtyData[id] = qty;
    }

    /// <summary>
    /// True once any daily bonus record has been stored, whatever its contents.
    /// </summary>
    public bool HasDailyBonus() {
        return _dailyBonusData.ContainsKey("record");
    }

    /// <summary>
    /// Stored under "record"; GotDailyBonusItems later copies its "bonusDays" into "redeemedDays".
    /// </summary>
    public void UpdateDailyBonusRecord(Dictionary<string, object> dailyBonus) {
        _dailyBonusData["record"] = dailyBonus;
    }

    /// <summary>
    /// Stored under "items" as the pending rewards GotDailyBonusItems applies.
    /// </summary>
    public void AddDailyBonusItem(List<object> itemData) {
        _dailyBonusData["items"] = itemData;
    }

    /// <summary>
    /// Reloads basic info from the server first, then applies the pending items that need local
    /// updates: stamina, event keys, PVP tickets and parts. Afterwards it clears "items" and marks
    /// the record as redeemed up to "bonusDays". On success both "items" and "record" must already
    /// be set. The callback runs whether or not the reload succeeded.
    /// </summary>
    public void GotDailyBonusItems(Action callback) {
        PlayerAPIHandler.ReloadPlayerBasicData((bool b) => {
            if (b) {
                List<object> itemList = (List<object>)_dailyBonusData["items"];

                foreach (var items in itemList) {
                    Dictionary<string, object> item = (Dictionary<string, object>)items;
                    string type = (string)item["type"];

                    string amount = string.Empty;

                    // "value" takes precedence over "qty". Item types that go through int.Parse
                    // need a numeric amount, or the parse throws.
                    if (item.ContainsKey("value")) {
                        amount = item["value"].ToString();
                    }
                    else if (item.ContainsKey("qty")) {
                        amount = item["qty"].ToString();
                    }

                    if (type == "coins") {
                        //此部分由伺服器自行發放

                    }
                    else if (type == "gems") {
                        //此部分由伺服器自行發放

                    }
                    else if (type == "giftPoints" || type == "giftpoints") {
                        //此部分由伺服器自行發放

                    }
                    else if (type == "Stamina") {
                        AddStamina(int.Parse(amount));

                    }
                    else if (type == "eventTicket") {
                        AddEventKey(int.Parse(amount));
                    }
                    else if (type == "pvpTicket") {
                        AddPvcTicket(int.Parse(amount));
                    }
                    else if (type == "part") {
                        AddPart((Dictionary<string, object>)item["data"]);

                    }
                    else if (type == "premiumTicket") {

                    }
                }

                // Clearing the pending list keeps a second call from applying the same items
                // twice.
                _dailyBonusData["items"] = new List<object>();
                Dictionary<string, object> record = (Dictionary<string, object>)_dailyBonusData["record"];

                record["redeemedDays"] = record["bonusDays"];
            }

            callback();
        });
    }

    /// <summary>
    /// Marks each id as read in the local save and writes the list once at the end.
    /// </summary>
    public void ReadMail(List<string> msgIds) {
        foreach (string s in msgIds) {
            GameLocalSaveManager.AddReadMail(s);
        }
        GameLocalSaveManager.SaveReadMailsList();
    }

    /// <summary>
    /// Removes the ids from the local read list and saves it once.
    /// </summary>
    public void DeleteMails(List<string> msgIds) {
        foreach (string s in msgIds) {
            GameLocalSaveManager.RemoveReadMail(s);
        }
        GameLocalSaveManager.SaveReadMailsList();
    }

    /// <summary>
    /// A payload without "data" leaves the previous mail list unchanged.
    /// </summary>
    public void SetMailData(Dictionary<string, object> mailData) {
        if (mailData.ContainsKey("data"))
            _mailData = (List<object>)mailData["data"];
    }

    /// <summary>
    /// Sends one redeem request per reward mail whose flags are 0 or 4. Each reply is handled
    /// asynchronously: on success it applies the returned basic info and queues a popup listing the
    /// rewards. The cached list is set to null right after the requests are sent, without waiting
    /// for the replies.
    /// </summary>
    public void CheckAndRedeemRewardMail() {
        if (_mailData != null) {
            foreach (var item in _mailData) {
                Dictionary<string, object> mail = (Dictionary<string, object>)item;
                string type = (string)mail["msgType"];
                if (type == "reward") {
                    Dictionary<string, object> payload = (Dictionary<string, object>)mail["payload"];
                    string reason = (string)payload["reason"];

                    string mailId = (string)mail["msgId"];

                    // Going through ToString lets Convert parse flags whether they arrive as a
                    // number or as a string.
                    int flags = Convert.ToInt32(mail["flags"].ToString());

                    List<string> mailIds = new List<string>();
                    mailIds.Add(mailId);

                    if (flags != 0 && flags != 4)
                        continue;
                    //unredeemed rewards
                    PlayerAPIHandler.MailAction(
                        "redeem", mailIds,
                        (bool _success, Dictionary<string, object> _redeemdata) => {
                            if (_success && _redeemdata.ContainsKey("data")) {
                                Dictionary<string, object> data = (Dictionary<string, object>)_redeemdata["data"];

                                Dictionary<string, object> playerbasicInfo = (Dictionary<string, object>)data["info"];
                                List<object> rewards                       = (List<object>)data["rewards"];

                                // Updates the currency caches and the header UI; the returned
                                // difference dictionary is not used here.
                                UpdateInfo(playerbasicInfo);

                                string message = string.Empty;
                                // The popup title starts with a PVP label when the payload reason
                                // is "pvp", and a general reward label otherwise.
                                if (reason == "pvp") {
                                    message += "PVP 獎勵 ";
                                }
                                else {
                                    message += "獎勵 ";
                                }
                                string rewardsText = string.Empty;
                                List<string> rewardItems = new List<string>();
                                foreach (var rew in rewards) {
                                    Dictionary<string, object> rew1 = (Dictionary<string, object>)rew;
                                    object val                      = rew1["qty"];
                                    string type1                    = (string)rew1["type"];

                                    if (type1 == "coins") {
                                        rewardItems.Add(val.ToString() + " 金幣");
                                    }
                                    else if (type1 == "gems") {
                                        rewardItems.Add(val.ToString() + " 寶石");
                                    }
                                    rewardsText += string.Join(", ", rewardItems.ToArray());
                                }

                                // Queued rather than shown at once, so several redeemed mails
                                // produce popups one after another.
                                ItemListPopup popup = (ItemListPopup)PopupController.AddPopup(
                                    new Dictionary<string, object>() {
                                        { "TYPE", "Items" }, { "MSG", message }
                                    }, PopupController.PopupActionEnum.Queue
                                    );
                                // Fills one cell per reward. The shown amount prefers "id" over
                                // "qty". Only coins, gems and gift points get an icon and an "x"
                                // amount text; other types only have their rank cleared.
                                popup.SetItems(
                                    rewards.Count, (int idx, PartItemCell item) => {
                                        Dictionary<string, object> tempReward = (Dictionary<string, object>)rewards[idx];
                                        string type1                          = (string)tempReward["type"];
                                        string amount                         = string.Empty;

                                        if (tempReward.ContainsKey("id")) {
                                            amount = tempReward["id"].ToString();
                                        }
                                        else if (tempReward.ContainsKey("qty")) {
                                            amount = tempReward["qty"].ToString();
                                        }

                                        item.rank = null;
                                        if (type1 == "coins") {
                                            item.icon = UIResourceManager.GetCurrencyIcon(StoreDataManager.Currency.coins);
                                            item.Text = "x" + amount;
                                        }
                                        else if (type1 == "gems") {
                                            item.icon = UIResourceManager.GetCurrencyIcon(StoreDataManager.Currency.gems);
                                            item.Text = "x" + amount;
                                        }
                                        else if (type1 == "giftPoints" || type1 == "giftpoints") {
                                            item.icon = UIResourceManager.GetCurrencyIcon(StoreDataManager.Currency.giftpoints);
                                            item.Text = "x" + amount;
                                        }
                                       return true;
                                    }
                                    );
                            }
                        }
                        );
                }
            }
            // Prevents the same mails from being processed again until SetMailData supplies a new
            // list.
            _mailData = null;
        }
    }

    /// <summary>
    /// Replaces only parts already known, so an unknown id is not added. The part's "new" mark is
    /// removed in either case, which records that the player has seen the part.
    /// </summary>
    public void UpdatePart(Dictionary<string, object> newData) {
        var itemId = (string) newData["itemId"];
        if (!string.IsNullOrEmpty(itemId) && _playerPartDict.ContainsKey(itemId)) {
            _playerPartDict[itemId] = newData;
        }
        if (GameLocalSaveManager.IsNewPart(itemId)) {
            GameLocalSaveManager.RemoveNewParts(itemId);
            GameLocalSaveManager.SaveLastNewParts();
        }
    }

    /// <summary>
    /// Moves a part to a car. If the part still records a car, that car's slot named typeKey is
    /// emptied first. For example, moving a part from car A's "front" into car B's "front" leaves
    /// A's "front" empty. It then writes the new carId on the part and updates the reverse index;
    /// an empty carId frees the part.
    /// </summary>
    private void UpdatePartCarId(string partId, string typeKey, string carId) {
        if (!string.IsNullOrEmpty(partId) && _playerPartDict.ContainsKey(partId)) {
            Dictionary<string, object> partDict = _playerPartDict[partId];

            if (partDict.ContainsKey("carId")) {
                string cId = (string)partDict["carId"];

                if (!string.IsNullOrEmpty(cId) && _playerCarDataDict.ContainsKey(cId)) {
                    Dictionary<string, string> carDict = _playerCarDataDict[cId];
                    carDict[typeKey]          = string.Empty;
                    _playerCarDataDict[cId] = carDict;
                }
            }

            partDict["carId"]    = carId;
            _playerPartDict[partId] = partDict;
            SetPartInUse(partId, carId);
        }
    }

    /// <summary>
    /// Clears the "carId" field on every part mounted in the car, skipping the name and carId keys,
    /// empty slots and the literal "null". Each mounted id must exist in the part dictionary, or
    /// the indexer throws.
    /// </summary>
    private void RemovePartsCarId(string carId) {
        Dictionary<string, string> carDict = _playerCarDataDict[carId];

        foreach (KeyValuePair<string, string> pair in carDict) {
            if (pair.Key == "name" || pair.Key == "carId") {
                continue;
            }

            if (!string.IsNullOrEmpty(pair.Value) && pair.Value != "null") {
                Dictionary<string, object> partDict = _playerPartDict[pair.Value];
                partDict["carId"]          = string.Empty;
                _playerPartDict[pair.Value] = partDict;
            }
        }
    }

    /// <summary>
    /// Deletes parts from both indexes and from the new-part marks, skipping empty or unknown ids;
    /// the local new-part list is saved once at the end.
    /// </summary>
    public void RemoveParts(List<string> usedItemsIDs) {
        bool deletedNewPart = false;
        foreach (string pastUsed in usedItemsIDs) {
            if (!string.IsNullOrEmpty(pastUsed) && _playerPartDict.ContainsKey(pastUsed)) {
                Dictionary<string, object> partDict = _playerPartDict[pastUsed];
                PartsType carType       = Util.ParseTo<PartsType>((string) partDict["partType"], true);

                if (_playerPartsTypeList.ContainsKey(carType)) {
                    List<string> partList = _playerPartsTypeList[carType];

                    partList.Remove(pastUsed);
                    _playerPartsTypeList[carType] = partList;
                }

                _playerPartDict.Remove(pastUsed);

                if (GameLocalSaveManager.IsNewPart(pastUsed)) {
                    deletedNewPart = true;
                    GameLocalSaveManager.RemoveNewParts(pastUsed);
                }
            }
        }
        if (deletedNewPart) {
            GameLocalSaveManager.SaveLastNewParts();
        }
    }

    /// <summary>
    /// Unknown car ids are ignored. After the car's parts are freed and the car is removed, the
    /// reverse index is rebuilt from the remaining cars.
    /// </summary>
    public void DeleteCar(string carId) {

        if (!_playerCarDataDict.ContainsKey(carId))
            return;

        RemovePartsCarId(carId);

        _playerCarDataDict.Remove(carId);
        ResetInUseParts();
    }

    /// <summary>
    /// Replaces a car's layout. First, every part of the old layout has its carId cleared; because
    /// of that, UpdatePartCarId will not empty slots in this same car. Then each new part is moved
    /// here, which empties its slot in any other car. Mounted parts lose their "new" mark.
    /// </summary>
    public void UpdateCarData(string carId, Dictionary<string, string> carPartIdDict) {
        // The caller's dictionary is changed in place to carry its own carId, matching the shape
        // built by ToCarPartIdDict.
        carPartIdDict["carId"] = carId;

        if (_playerCarDataDict.ContainsKey(carId)) {
            Dictionary<string, string> carDict = _playerCarDataDict[carId];

            foreach (KeyValuePair<string, string> pair in carDict) {
                if (pair.Key == "name" || pair.Key == "carId") {
                    continue;
                }

                if (!string.IsNullOrEmpty(pair.Value) && _playerPartDict.ContainsKey(pair.Value)) {
                    Dictionary<string, object> partDict = _playerPartDict[pair.Value];
                    partDict["carId"]          = string.Empty;
                    _playerPartDict[pair.Value] = partDict;
                }
            }
        }
        bool deletedNewPart = false;
        foreach (KeyValuePair<string, string> pair in carPartIdDict) {
            if (pair.Key == "name" || pair.Key == "carId") {
                continue;
            }

            if (!string.IsNullOrEmpty(pair.Value)) {
                UpdatePartCarId(pair.Value, pair.Key, carId);

                if (GameLocalSaveManager.IsNewPart(pair.Value)) {
                    deletedNewPart = true;
                    GameLocalSaveManager.RemoveNewParts(pair.Value);
                }
            }
        }
        if (deletedNewPart) {
            GameLocalSaveManager.SaveLastNewParts();
        }
        // Stores the caller's dictionary itself, so later changes the caller makes to it also
        // change the cache.
        _playerCarDataDict[carId] = carPartIdDict;
    }

    /// <summary>
    /// Returns the raw sum even when the entry is removed: 3 plus -5 removes the material and
    /// returns -2.
    /// </summary>
    public int AddMaterialsQty(string id, int qty) {
        int curQty = 0;

        if (_playerMaterialQtyData.ContainsKey(id)) {
            curQty = Convert.ToInt32(_playerMaterialQtyData[id]);
        }
        int total = curQty + qty;
        if (total <= 0) {
            _playerMaterialQtyData.Remove(id);
        }
        else {
            _playerMaterialQtyData[id] = total;
        }
        return curQty + qty;
    }

    /// <summary>
    /// Without addQty the cache is cleared and refilled, so materials missing from the list
    /// disappear and a quantity of 0 is stored as is. With addQty, quantities are merged through
    /// AddMaterialsQty. The result maps each id to its input quantity, not to a delta or a new
    /// total.
    /// </summary>
    public Dictionary<string, int> UpdateMaterials(List<object> matList, bool addQty = false) {
        Dictionary<string, int> differences = new Dictionary<string, int>();

        if (addQty == false) {
            _playerMaterialQtyData.Clear();
        }

        foreach (var mats in matList) {
            Dictionary<string, object> matData = (Dictionary<string, object>)mats;
            string id  = (string)matData["matId"];
            int qty    = Convert.ToInt32(matData["qty"]);

            if (addQty) {
                AddMaterialsQty(id, qty);
            }
            else {
                _playerMaterialQtyData[id] = qty;
            }

            differences[id] = qty;
        }

        return differences;
    }

    /// <summary>
    /// Unlike UpdateMaterials there is no clearing step, so fragments missing from the list keep
    /// their old counts even in replace mode. The result holds the input quantities.
    /// </summary>
    public Dictionary<string, int> UpdateFragments(List<object> fragList, bool addQty = false) {
        Dictionary<string, int> differences = new Dictionary<string, int>();

        foreach (var frags in fragList) {
            Dictionary<string, object> fragData = (Dictionary<string, object>)frags;
            string id  = (string)fragData["fragId"];

            int qty = Convert.ToInt32(fragData["qty"]);

            if (addQty) {
                AddFragments(id, qty);
            }
            else {
                _playerFragmentQtyData[id] = qty;
            }

            differences[id] = qty;
        }

        return differences;
    }

    /// <summary>
    /// Returns the part types whose owned count has reached the slot limit; with a roller limit of
    /// 20, owning 20 rollers lists roller. The "car" and "playerId" entries of the limits are not
    /// part types and are skipped.
    /// </summary>
    public List<PartsType> CheckPartInventory() {
        List<PartsType> fullList = new List<PartsType>();

        foreach (var invslots in _playerInventoryDataDict) {
            if (invslots.Key == "car" || invslots.Key == "playerId") {
                continue;
            }

            PartsType type  = Util.ParseTo<PartsType>(invslots.Key);
            int slotCount   = Convert.ToInt32(invslots.Value);

            // Enum.IsDefined discards any parse result that is not a named member before the type
            // can be reported as full.
            if (Enum.IsDefined(typeof(PartsType), type) && GetPartsCount(type) >= slotCount) {
                fullList.Add(type);
            }
        }

        return fullList;
    }

    /// <summary>
    /// Same result as GetPartsCount.
    /// </summary>
    public int GetPartsQty(PartsType type) {
        if (_playerPartsTypeList.ContainsKey(type)) {
            return _playerPartsTypeList[type].Count;
        }

        return 0;
    }

    /// <summary>
    /// Copy of every owned part id, or an empty list before parts are loaded.
    /// </summary>
    public List<string> GetPartsList() {
        if (_playerPartDict != null) {
            return new List<string>(_playerPartDict.Keys);
        }
        return new List<string>();
    }

    /// <summary>
    /// A copy, so callers may change it without touching the type index.
    /// </summary>
    public List<string> GetPartsList(PartsType type) {
        if (_playerPartsTypeList.ContainsKey(type)) {
            return new List<string>(_playerPartsTypeList[type]);
        }

        return new List<string>();
    }

    /// <summary>
    /// Free means the part is absent from the reverse index; the part's own "carId" field is not
    /// consulted.
    /// </summary>
    public List<string> GetFreeParts(PartsType type) {
        if (_playerPartsTypeList.ContainsKey(type)) {
            List<string> freelist = new List<string>();
            foreach (var itemid in _playerPartsTypeList[type]) {
                if (!IsPartInUse(itemid)) {
                    freelist.Add(itemid);
                }
            }
            return freelist;
        }

        return new List<string>();
    }

    public int GetPartsCount(PartsType type) {
        if (_playerPartsTypeList.ContainsKey(type)) {
            return _playerPartsTypeList[type].Count;
        }

        return 0;
    }

    /// <summary>
    /// Turns the stored server dictionary into a typed PartsData through PartsDataManager. Returns
    /// null for empty or unknown ids, which lets empty car slots map to null.
    /// </summary>
    public PartsData GetPartsData(string invId) {
        if (!string.IsNullOrEmpty(invId) && _playerPartDict.ContainsKey(invId)) {
            return GameDataManager.PartsDataManager.CreatePartsData(_playerPartDict[invId]);
        }

        return null;
    }

    /// <summary>
    /// Returns a shallow copy of one part's server dictionary, or null for an empty or unknown id.
    /// </summary>
    public Dictionary<string, object> GetPlayerPart(string invId) {
        if (!string.IsNullOrEmpty(invId) && _playerPartDict.ContainsKey(invId)) {
            return new Dictionary<string, object>(_playerPartDict[invId]);
        }
        return null;
    }

    /// <summary>
    /// Checks the part's "carId" field rather than the reverse index, so the two can disagree if
    /// only one of them was updated.
    /// </summary>
    private bool IsPartsInUse(string invId) {
        if (!string.IsNullOrEmpty(invId) && _playerPartDict.ContainsKey(invId)) {
            Dictionary<string, object> partDict = _playerPartDict[invId];

            if (partDict.ContainsKey("carId")) {
                return !string.IsNullOrEmpty(partDict["carId"].ToString());
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Returns 0 when materials are not loaded or the id is absent, which includes materials
    /// dropped by AddMaterialsQty at zero.
    /// </summary>
    public int GetMaterialQty(string id) {
        if (_playerMaterialQtyData != null && _playerMaterialQtyData.ContainsKey(id)) {
            return _playerMaterialQtyData[id];
        }

        return 0;
    }

    /// <summary>
    /// Flattens a server car, in which each slot holds a full part dictionary or null, into
    /// slot-to-item-id strings. Each mounted part is recorded in the reverse index, so
    /// _inUsePartsList must exist first.
    /// {"carId":"car0001","front":{"itemId":"010017FF"},"rear":null} becomes
    /// {"carId":"car0001","front":"010017FF","rear":""}.
    /// </summary>
    private Dictionary<string, string> ToCarPartIdDict(Dictionary<string, object> carDict) {
        Dictionary<string, string> carPartDict = new Dictionary<string, string>();
        var carId                              = (string)carDict["carId"];
        foreach (string key in carDict.Keys) {
            if (key == "carId" || key == "name") {
                carPartDict.Add(key, (string)carDict[key]);
            }
            else if (carDict[key] == null) {
                carPartDict.Add(key, string.Empty);
            }
            else {
                Dictionary<string, object> tempPart = (Dictionary<string, object>)carDict[key];
                carPartDict.Add(key, (string) tempPart["itemId"]);
                _inUsePartsList[(string) tempPart["itemId"]] = carId;
            }
        }

        return carPartDict;
    }

    /// <summary>
    /// The inverse of ToCarPartIdDict. Empty slots, nulls and "NONE" become null, and other ids are
    /// replaced by the live part dictionaries, not copies. An id missing from the part dictionary
    /// makes the indexer throw.
    /// </summary>
    public Dictionary<string, object> ToCarPartDict(Dictionary<string, string> carPartIdDict) {
        Dictionary<string, object> carPartDict = new Dictionary<string, object>();
        foreach (string key in carPartIdDict.Keys) {
            if (key == "carId" || key == "name") {
                carPartDict.Add(key, carPartIdDict[key]);
            }
            else if (carPartIdDict[key] == null || string.IsNullOrEmpty(carPartIdDict[key]) || carPartIdDict[key] == "NONE") {
                carPartDict.Add(key, null);
            }
            else {
                Dictionary<string, object> tempPart = _playerPartDict[carPartIdDict[key]];
                carPartDict.Add(key, tempPart);
            }
        }
        return carPartDict;
    }

    /// <summary>
    /// With MULTI_CAR unlocked, the live car dictionary itself is returned. Otherwise the result
    /// holds only the main car, whose id must be present in the car data or the indexer throws.
    /// </summary>
    public Dictionary<string, Dictionary<string, string>> GetCarList() {
        Dictionary<string, Dictionary<string, string>> carDict = new Dictionary<string, Dictionary<string, string>>();

        if (_playerCarDataDict != null) {

            if (GameDataManager.SystemSettingManager.CheckFunctionUnlock("MULTI_CAR")) {
                carDict = new Dictionary<string, Dictionary<string, string>>(_playerCarDataDict);
                return  _playerCarDataDict;
            }
            else {
                carDict.Add(MainCarId, _playerCarDataDict[MainCarId]);
                return carDict;
            }
        }

        return carDict;
    }

    /// <summary>
    /// Returns null, not an empty list, when there are no cars.
    /// </summary>
    public List<string> CarIdList() {
        if (_playerCarDataDict == null || _playerCarDataDict.Count == 0) {
            return null;
        }
        return new List<string>(_playerCarDataDict.Keys);
    }

    public int CarListCount() {
        if (_playerCarDataDict == null || _playerCarDataDict.Count == 0) {
            return 0;
        }
        return _playerCarDataDict.Count;
    }

    /// <summary>
    /// Returns null when no cars are loaded; otherwise carId must exist, or the indexer throws.
    /// </summary>
    public Dictionary<string, object> GetCar(string carId) {
        if (_playerCarDataDict != null && _playerCarDataDict.Count > 0) {
            return ToCarPartDict(_playerCarDataDict[carId]);
        }
        return null;
    }

    /// <summary>
    /// Returns a copy of one car's slot-to-part-id map, or null when there are no cars.
    /// </summary>
    public Dictionary<string, string> GetCarPartIdDict( string carId ) {
        if( _playerCarDataDict != null && _playerCarDataDict.Count > 0 ) {
            return new Dictionary<string, string>( _playerCarDataDict[carId] );
        }
        return null;
    }

    /// <summary>
    /// Builds race data straight from a slot-to-id map. "name" and "carId" fill the header fields
    /// and null values are skipped. An empty id still adds its slot, with null data. Keys that do
    /// not parse to a defined EditablePartTypeEnum are dropped, including those that raise
    /// ArgumentException.
    /// </summary>
    public RaceCarData GetRaceCarData(Dictionary<string, string> carDict) {
        RaceCarData carData = new RaceCarData();
        carData.partsDict   = new Dictionary<EditablePartTypeEnum, PartsData>();

        foreach (KeyValuePair<string, string> pair in carDict) {
            if (pair.Key == "name") {
                carData.Name = pair.Value;
                continue;
            }

            if (pair.Key == "carId") {
                carData.id = pair.Value;
                continue;
            }

            if (pair.Value == null) {
                continue;
            }
            try {
                EditablePartTypeEnum position = Util.ParseTo<EditablePartTypeEnum>(pair.Key, true);
                if (Enum.IsDefined(typeof(EditablePartTypeEnum), position)) {
                    carData.partsDict.Add(position, GetPartsData(carDict[pair.Key]));
                }
                else {
                    continue;
                }
            }
            catch (ArgumentException) {
            }
        }
        return carData;
    }

    /// <summary>
    /// Expands the car to full part dictionaries and lets PartsDataManager build the race data;
    /// returns null when no cars are loaded.
    /// </summary>
    public RaceCarData GetRaceCarData(string carID) {
        Dictionary<string, object> carDict = GetCar(carID);
        if (carDict == null) {
            return null;
        }
        return GameDataManager.PartsDataManager.GetRaceCarData(carDict);
    }

    public RaceCarData GetMainRaceCarData() {
        return GetRaceCarData(MainCarId);
    }

    /// <summary>
    /// Builds a random car layout from parts not mounted on any car and returns it in dictionary
    /// form, without reserving the chosen parts. PartsType values are processed in enum declaration
    /// order, which matters: chassis must come before motor, gearset and rearstay, and the stays
    /// before roller. With two free rollers and both stays chosen, the front and mid rollers are
    /// filled and the rear stays empty.
    /// </summary>
    public Dictionary<string, string> CreateCarFromFreeParts() {
        RaceCarData carData = new RaceCarData();

        Dictionary<EditablePartTypeEnum, PartsData> partsDict = new Dictionary<EditablePartTypeEnum, PartsData>();

        PartsType[] types = (PartsType[])Enum.GetValues(typeof(PartsType));

        foreach (PartsType type in types) {
            List<string> freeInventoryList = GetFreeParts(type);
            if (freeInventoryList.Count > 0) {
                // The front roller is always filled first; the mid and rear rollers are filled
                // only when their stay was chosen earlier in the loop.
                if (type == PartsType.roller) {
                    if (freeInventoryList.Count >= 1) {
                        int random = UnityEngine.Random.Range(0, freeInventoryList.Count);
                        partsDict[EditablePartTypeEnum.frontroller] = GetPartsData(freeInventoryList[random]);
                        freeInventoryList.RemoveAt(random);
                    }
                    if (freeInventoryList.Count >= 1 && partsDict.ContainsKey(EditablePartTypeEnum.midstay)) {
                        int random = UnityEngine.Random.Range(0, freeInventoryList.Count);
                        partsDict[EditablePartTypeEnum.midroller] = GetPartsData(freeInventoryList[random]);
                        freeInventoryList.RemoveAt(random);
                    }
                    if (freeInventoryList.Count >= 1 && partsDict.ContainsKey(EditablePartTypeEnum.rearstay)) {
                        int random = UnityEngine.Random.Range(0, freeInventoryList.Count);
                        partsDict[EditablePartTypeEnum.rearroller] = GetPartsData(freeInventoryList[random]);
                        freeInventoryList.RemoveAt(random);
                    }
                }
                else {
                    // The first free motor whose doubleShaft matches the chassis is taken, with no
                    // random pick; without a chosen chassis, no motor is added.
                    if (type == PartsType.motor) {
                        if (partsDict.ContainsKey(EditablePartTypeEnum.chassis)) {
                            ChassisData chassisData = (ChassisData)partsDict[EditablePartTypeEnum.chassis];
                            foreach (string partInvId in freeInventoryList) {
                                MotorData motorData = (MotorData)GetPartsData(partInvId);
                                if (motorData.doubleShaft == chassisData.doubleShaft) {
                                    partsDict[EditablePartTypeEnum.motor] = motorData;
                                    break;
                                }
                            }
                        }
                    }
                    else if (type == PartsType.gearset) {
                        if (partsDict.ContainsKey(EditablePartTypeEnum.chassis)) {
                            ChassisData chassisData = (ChassisData)partsDict[EditablePartTypeEnum.chassis];
                            foreach (string partInvId in freeInventoryList) {
                                GearsetData gearData = (GearsetData)GetPartsData(partInvId);
                                if (gearData.doubleShaft == chassisData.doubleShaft) {
                                    partsDict[EditablePartTypeEnum.gearset] = gearData;
                                    break;
                                }
                            }
                        }
                    }
                    else if (type == PartsType.rearstay) {
                        if (partsDict.ContainsKey(EditablePartTypeEnum.chassis)) {
                            ChassisData chassisData = (ChassisData)partsDict[EditablePartTypeEnum.chassis];
                            // A rear stay is added only when the chosen chassis has a rear bumper.
                            if (chassisData.rearBumper) {
                                int random = UnityEngine.Random.Range(0, freeInventoryList.Count);
                                partsDict[EditablePartTypeEnum.rearstay] = GetPartsData(freeInventoryList[random]);
                                freeInventoryList.RemoveAt(random);
                            }
                        }
                    }
                    else {
                        // Remaining types go to the slot with the same name, so every such
                        // PartsType needs a matching EditablePartTypeEnum member.
                        int random = UnityEngine.Random.Range(0, freeInventoryList.Count);
                        partsDict[Util.ParseTo<EditablePartTypeEnum>(Util.GetName(type))] =
                            GetPartsData(freeInventoryList[random]);
                        freeInventoryList.RemoveAt(random);
                    }
                }
            }
        }
        carData.partsDict = partsDict;

        return carData.ToCarDictionary();
    }

    /// <summary>
    /// Stage id to best rank reached; null until the first progress update or record.
    /// </summary>
    private Dictionary<string,int> _stageRecord;
    public Dictionary<string,int> StageRecord {
        get {
            return _stageRecord;
        }
    }

    /// <summary>
    /// Merges server stage progress, keeping the higher rank per stage: a stored 2 with an incoming
    /// 3 becomes 3, and an incoming 1 leaves 2. Each value must be a dictionary with "rank".
    /// </summary>
    public void UpdataStageProgress(Dictionary<string, object> dictionary) {
        if (_stageRecord == null) {
            _stageRecord = new Dictionary<string, int>();
        }
        foreach (var item in dictionary) {
            Dictionary<string, object> tempDict = (Dictionary<string, object>)item.Value;
            int val = Convert.ToInt32(tempDict["rank"]);
            if (item.Key == "a0s4") {
                _tutorialDone = true;
            }
            if (_stageRecord.ContainsKey(item.Key)) {
                int levelval = _stageRecord[item.Key];

                if (levelval < val) {
                    _stageRecord[item.Key] = val;
                }
            }
            else {
                _stageRecord[item.Key] = val;
            }
        }
    }

    /// <summary>
    /// Event progress is one level deeper: each value is itself a stage-progress dictionary passed
    /// to UpdataStageProgress.
    /// </summary>
    public void UpdataAllEventProgress(Dictionary<string, object> dictionary) {
        foreach (var item in dictionary) {
            UpdataStageProgress((Dictionary<string, object>)item.Value);
        }
    }

    /// <summary>
    /// Records a local race result using the same keep-the-higher-rank rule as UpdataStageProgress.
    /// </summary>
    public void AddStageRecord(string storyRaceID, int rank) {
        if (_stageRecord == null) {
            _stageRecord = new Dictionary<string, int>();
        }
        int curvalue = 0;
        if (_stageRecord.ContainsKey(storyRaceID)) {
            curvalue = _stageRecord[storyRaceID];
            if (curvalue < rank) {
                _stageRecord[storyRaceID] = rank;
            }
        }
        else {
            _stageRecord[storyRaceID] = rank;
        }
        if (storyRaceID == "a0s4") {
            _tutorialDone = true;
        }
    }

    public bool HasStageRecord(string id) {
        return _stageRecord != null && _stageRecord.ContainsKey(id);
    }

    /// <summary>
    /// Returns 0 for a stage with no record, the same as when no records are loaded.
    /// </summary>
    public int GetStageRank(string id) {
        if (_stageRecord == null) {
            return 0;
        }
        if (!_stageRecord.ContainsKey(id)) {
            return 0;
        }
        return _stageRecord[id];
    }

    /// <summary>
    /// A stage is closed until the tutorial is done and closed while inactive; any stage already
    /// cleared is open. After that, "prereqId" is checked before "level", and with neither entry
    /// the stage is open.
    /// </summary>
    public bool IsStageUnlock(string id)
    {
        if (!GameDataManager.PlayerDataManager.TutorialDone)
            return false;

        if (!GameDataManager.StageDataManager.IsStageActived(id))
            return false;

        if (HasStageRecord(id)) {
            return true;
        }
        var dict = GameDataManager.StageDataManager.GetStageActivationData(id);
        if (dict.ContainsKey("prereqId")) //关卡上一关必须破解
        {
            string preId = (string)dict["prereqId"];
            return GameDataManager.PlayerDataManager.HasStageRecord(preId);
        }
        if (dict.ContainsKey("level")) //上一个关卡 rank1就解锁
        {
            var level = Convert.ToInt32(dict["level"]);
            if( level == 0)
            {
                //舊H5用0，新版用""空字串。在此檢查
                return true;
            }

            // Builds the previous stage id by keeping the text up to the first 's' and appending
            // the level. For id "a2s5" and level 3, 's' is at index 2, giving "a2s3". An id with
            // no 's' yields just the level digits.
            int index = id.IndexOf('s');
            string preId = id.Substring(0, index + 1) + level.ToString();
            return HasStageRecord(preId);
        }

        return true;
    }

    /// <summary>
    /// Rebuilds both the curve and levelData from the settings table; level keys must parse as
    /// integers, and each entry needs "exp".
    /// </summary>
    private void LoadLevelExpCurve(Dictionary<string, object> levelDict) {
        levelExpCurve   = new AnimationCurve();
        levelData       = new int[levelDict.Count];
        int count       = 0;
        foreach (var data in levelDict) {
            Dictionary<string, object> dict = (Dictionary<string, object>)data.Value;
            int level                           = int.Parse(data.Key);
            int requiredExp                     = Convert.ToInt32(dict["exp"]);
            levelData[count]                = requiredExp;
            levelExpCurve.AddKey(requiredExp, level);
            count++;
        }
        // Linear tangents keep the curve from overshooting between keys, so truncation gives the
        // level whose threshold was last passed.
        AnimationCurveUtility.SetCurveLinear(levelExpCurve);
    }

    /// <summary>
    /// With levelData [0, 100, 250], exp 175 gives level 2, maxExp 250 - 100 = 150 and exp 175 -
    /// 100 = 75. At the top level (level equals levelData.Length), exp and maxExp are both 0. At
    /// level 1 the total exp is returned as is, which assumes level 1 starts at 0.
    /// </summary>
    public void ExpToLevelData(int currentExp, out int level, out int exp, out int maxExp) {
        level = (int)levelExpCurve.Evaluate(currentExp);
        maxExp = GetMaxExp(level);
        if (level > 1) {
            if (level == levelData.Length) {
                exp = 0;
            }
            else {
                exp = currentExp - levelData[level - 1];
            }
        }
        else {
            exp = currentExp;
        }
    }

    public int GetLevel(int currentExp) {
        return (int) levelExpCurve.Evaluate(currentExp);
    }

    /// <summary>
    /// Only levels 1 to levelData.Length - 1 have a next threshold; any other level returns 0.
    /// </summary>
    public int GetMaxExp(int level) {
        if (level < levelData.Length && level > 0) {
            return levelData[level] - levelData[level - 1];
        }

        return 0;
    }

    /// <summary>
    /// Listeners receive (level, exp within the level, exp span of the level) from UpdateInfo.
    /// </summary>
    public void AddOnPlayerExpChangeCallBack(Action<int, int, int> callback) {
        onPlayerExpChange += callback;
    }

    public void RemoveOnPlayerExpChangeCallBack(Action<int, int, int> callback) {
        onPlayerExpChange -= callback;
    }

    /// <summary>
    /// Logs the event and reports the current player id through the analytics manager.
    /// </summary>
    private void OnInjectionDetected() {
        TwitchyDebug.Log("OnInjectionDetected");
        FlurryTopManager.LogInjection(_playerId);
    }

    /// <summary>
    /// Set from basic info at start and by UpdateTeamBasicData, and emptied by ClearTeamData; an
    /// empty value means no team.
    /// </summary>
    private string _teamId = string.Empty;
    public string TeamId{
        get{ return _teamId;}
    }

    public bool IsPlayerTeamExist{
        get{ return !Util.IsNullOrEmpty(_teamId);}
    }

    private Dictionary<string, object> _teamBasicData;
    public Dictionary<string, object> TeamBasicData{
        get {
            if(_teamBasicData != null)
                 return new Dictionary<string, object>(_teamBasicData);
            return null;
        }
    }

    /// <summary>
    /// Rebuilds the cached team dictionary from a TeamInfo. The emblem JSON string is parsed into a
    /// dictionary, each member becomes a dictionary with its status stored as an int, and the build
    /// time is recorded in UTC.
    /// </summary>
    public void UpdateTeamBasicData(TeamManager.TeamInfo info)
    {
        _teamId = info.TeamID;
        _teamBasicData = new Dictionary<string, object>();
        _teamBasicData["name"] = info.Name;
        _teamBasicData["emblem"] = MiniJsonTools.JsonToDictionary(info.Emblem);
        _teamBasicData["teamId"] = info.TeamID;
        _teamBasicData["limit"] = info.Limit;

        List<object> members = new List<object>();
        for(int i = 0 ; i < info.Members.Count ; ++i)
        {
            TeamManager.TeamMemberInfo member = info.Members[i];
            Dictionary<string, object> memberDict = new Dictionary<string, object>();
            memberDict["name"] = member.Name;
            memberDict["teamId"] = info.TeamID;
            memberDict["fbId"] = member.FbID;
            memberDict["rank"] = member.Rank;
            memberDict["total"] = member.RankTotal;
            memberDict["playerId"] = member.PlayerID;
            memberDict["rankingPts"] = member.RankingPts;
            memberDict["avatarID"] = member.AvatarID;
            memberDict["access"] = (int)member.Status;
            members.Add(memberDict);
        }
        _teamBasicData["members"] = members;
        _teamBasicData["updateTime"] = DateTime.UtcNow;
    }

    /// <summary>
    /// Forgets the team locally and stores emblem version -1 for the team emblem.
    /// </summary>
    public void ClearTeamData()
    {
        _teamId = string.Empty;
        _teamBasicData = null;
        GameLocalSaveManager.AddEmblemVersion("teamEmblem", -1);
    }

    /// <summary>
    /// Without a team the callback gets true immediately and synchronously. Otherwise the team info
    /// is fetched; success replaces the cache with the raw response, and failure keeps the old
    /// cache and reports false.
    /// </summary>
    public void LoadPlayerTeamData(Action<bool> callback)
    {
        if(IsPlayerTeamExist)
        {
            TeamManager.GetTeamInfo(_teamId, (bool _isSuccess, Dictionary<string, object> _data) => {
                if(_isSuccess)
                {
                    _teamBasicData = _data;
                    callback.Invoke(true);
                }
                else
                {
                    callback.Invoke(false);
                }
            }, false);
        }
        else
        {
            callback(true);
        }
    }

    /// <summary>
    /// Holds the three values that ExpToLevelData produces: level, exp within that level, and that
    /// level's exp span.
    /// </summary>
    public class PlayerData {
        public int level;
        public int exp;
        public int maxExp;
    }

}
