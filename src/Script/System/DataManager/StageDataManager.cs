/*
 * Loads a downloaded asset bundle of stage data, parses its JSON text files for story and activity
 * stages, dialogs, tracks and enemies, and answers lookups over the resulting tables. Initialize
 * prepares the activation and farming maps and starts the asynchronous bundle load. Its callback
 * reports success only after the story, activity, dialog and track tables all parsed and the enemy
 * table was split into enemies and parts. Separately, UpdateStageActivation records server event
 * data per stage, which GetUIData combines with the player's stage records to decide which stages
 * are listed and unlocked. Enemy lookups resolve part ids into part tables, and a static check
 * compares a car's part with a stage's restriction, returning an empty string when the race is
 * allowed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using Twitchy.Localization;

/// <summary>
/// Table fields stay null until the bundle is loaded and parsed, and most getters test
/// stageDataAsset first, so they return null while no bundle is held.
/// </summary>
public class StageDataManager : MonoBehaviour
{
    /// <summary>
    /// Bundle name requested from DLCManager; the constants below name text assets inside it, read
    /// through GameDataManager.LoadDataInAsset.
    /// </summary>
    public const string gameDataAssetName = "stageData.unity3d";

    public const string storyDataTxtFile = "ActData";
    public const string activityDataTxtFile = "EventData";
    public const string pvpDataTxtFile = "PvpData";
    public const string dialogDataTxtFile = "DialogData";
    public const string trackDataTxtFile = "TrackData";
    public const string enemyDataTxtFile = "EnemyData";

    /// <summary>
    /// Non-null means a bundle is held, which is what IsLoaded reports; UnloadStageDataAsset and
    /// OnDestroy call Unload(true) on it.
    /// </summary>
    private AssetBundle stageDataAsset;

    /// <summary>
    /// Story stages keyed by stage id; each value is a dictionary that GetUIData reads for act_id,
    /// stage_id, track_id, bg_id and stam_value.
    /// </summary>
    private Dictionary<string, object> _storyDatas;
    /// <summary>
    /// Stage id to the stage dictionary from event data, extended with eventId and level; a stage
    /// counts as active only while its id is a key here.
    /// </summary>
    private Dictionary<string, Dictionary<string, object>> _stageActivation;
    /// <summary>
    /// Material id to the ids of the stages whose first reward group contains that material.
    /// </summary>
    private Dictionary<string, List<string>> _matFarmingData;
    private Dictionary<string, object> _activityDatas;
    private Dictionary<string, object> _dialogDatas;
    private Dictionary<string, object> _trackDatas;
    private Dictionary<string, object> _enemyDatas;
    /// <summary>
    /// Part definitions keyed by part id; enemy entries refer to them by string values.
    /// </summary>
    private Dictionary<string, object> _enemyParts;
    /// <summary>
    /// Event id to the whole event dictionary last passed to UpdateStageActivation; null until the
    /// first such call.
    /// </summary>
    private Dictionary<string, Dictionary<string, object>> _eventData;

    public bool IsLoaded {
        get
        {
            return stageDataAsset != null;
        }
    }

    /// <summary>
    /// The maps are created only when absent, so a repeated call keeps the activation and farming
    /// data collected so far. The callback receives (true, "") on success, or false with
    /// "DATA_CHECK_ERROR" or "DLC_ERROR".
    /// </summary>
    public void Initialize(Action<bool, string> callback) {
        if (_stageActivation == null)
        {
            _stageActivation = new Dictionary<string, Dictionary<string, object>>();
        }
        if (_matFarmingData == null)
        {
            _matFarmingData = new Dictionary<string, List<string>>();
        }
        LoadStageDataAsset(callback);
    }

    public void LoadStageDataAsset(Action<bool, string> callback) {
        // Runs when the download finishes; an empty or null error message means the bundle
        // arrived.
        DLCManager.GetDownloadedAssetBundle(gameDataAssetName, (errorMsg, asset)=>{
            if (string.IsNullOrEmpty(errorMsg)) {
                stageDataAsset = asset;
                // The story and activity getters parse only when their cache field is null, which
                // is why UnloadStageDataAsset clears those two; the dialog and track getters parse
                // on every call and are stored here.
                _storyDatas = GetStoryData();
				_activityDatas = GetActivityData();
                _dialogDatas = GetDialogData();
                _trackDatas = GetTrackData();
				// A table comes back null when its text fails CheckTCode, so one bad file fails
				// the whole load.
				if (_storyDatas == null || _activityDatas == null || _dialogDatas == null || _trackDatas == null) {
					callback(false, "DATA_CHECK_ERROR");
				}else{
					// The enemy text holds two top-level objects, "enemy" and "enemyParts", kept
					// as separate lookups.
					Dictionary<string, object> enemyDatas = GetEnemyData();
					_enemyDatas = (Dictionary<string, object>)enemyDatas["enemy"];
					_enemyParts = (Dictionary<string, object>)enemyDatas["enemyParts"];
					callback(true, string.Empty);
				}
            }else{
                callback(false, "DLC_ERROR");
            }
        });
    }

    /// <summary>
    /// Needs a held bundle. Unload(true) also destroys objects loaded from it. Only the story and
    /// activity caches are cleared here; the activation, farming and event maps survive for the
    /// next load.
    /// </summary>
    public void UnloadStageDataAsset() {
        stageDataAsset.Unload(true);
        stageDataAsset = null;
        _storyDatas = null;
        _activityDatas = null;
    }

    /// <summary>
    /// Expects "eventId" and a "stages" list; GetUIData and ClearActivityActivation later read
    /// "type", "startDate" and "endDate" from the same stored dictionary. The stage dictionaries
    /// are changed in place, so the stored event shares them. A stage id already registered by
    /// another event is overwritten.
    /// </summary>
    public void UpdateStageActivation(Dictionary<string, object> eventData) {
        string eventId = (string)eventData["eventId"];
        List<object> stageList = (List<object>)eventData["stages"];
        for (int i = 0; i < stageList.Count; i++) {
            Dictionary<string, object> stageData = (Dictionary<string, object>)stageList[i];
            stageData["eventId"] = eventId;
            // Position within the event's stage list: for stages [x, y, z], levels are 0, 1, 2.
            // GetUIData uses it to find the stage that must be cleared first.
            stageData["level"] = i;
            string stageId = (string)stageData["stageId"];
            if (stageData.ContainsKey("rewards")) {
                UpdateFarmingData(stageId, (List<object>)stageData["rewards"]);
            }
            _stageActivation[stageId] = stageData;
        }

        // Created lazily here, so before any event arrives GetCurrentEventIds returns null.
        if (_eventData == null) {
            _eventData = new Dictionary<string, Dictionary<string, object>>();
        }
        // Sending the same event id again replaces its earlier entry.
        _eventData[eventId] = eventData;
    }

    /// <summary>
    /// Only the first reward group is read. For each reward of type "mat" or "rndmat", the stage id
    /// is added under its rewardItemId without duplicates. Example: {rewardType:"mat",
    /// rewardItemId:"m1"} for stage "x" yields ["x"] under "m1"; a second call for "x" leaves that
    /// list unchanged.
    /// </summary>
    private void UpdateFarmingData(string stageId, List<object> list) {
        //RewardsGroup.
        if (list.Count == 0) {
            return;
        }
        // Each element of rewards is itself a list of reward dictionaries.
        List<object> firstRewardGroup = (List<object>)list[0];
        for(int i=0; i < firstRewardGroup.Count; i++) {
            Dictionary<string, object> reward = (Dictionary<string, object>)firstRewardGroup[i];
            string rewardType = (string)reward["rewardType"];
            if (rewardType == "rndmat"
                || rewardType == "mat")
            {
                string matId = (string)reward["rewardItemId"];
                List<string> stageIdList;
                if (_matFarmingData.ContainsKey(matId))
                {
                    stageIdList = _matFarmingData[matId];
                }
                else
                {
                    stageIdList = new List<string>();
                }
                if (!stageIdList.Contains(stageId))
                {
                    stageIdList.Add(stageId);
                }
                // For a new material this stores the new list; for a known one it writes back the
                // same list reference.
                _matFarmingData[matId] = stageIdList;
            }
        }
    }

    /// <summary>
    /// Drops every event whose type is "race", along with its stages' activation entries; other
    /// event types and all farming data are kept. Ids are gathered first because a Dictionary
    /// cannot be changed while it is being enumerated.
    /// </summary>
    public void ClearActivityActivation() {
        if (_eventData != null) {
            List<string> removeEventIds = new List<string>();
            foreach(KeyValuePair<string, Dictionary<string, object>> pair in _eventData) {
                Dictionary<string, object> eventData = pair.Value;
                if(eventData["type"].ToString() == "race") {
                    removeEventIds.Add(pair.Key);

                    List<object> stages = (List<object>)eventData["stages"];
                    for (int i = 0; i < stages.Count; i++) {
                        Dictionary<string, object> stageData = (Dictionary<string, object>)stages[i];
                        string stageId = stageData["stageId"].ToString();
                        // Removal is by stage id, so the entry goes even if another event had
                        // registered the same id later.
                        _stageActivation.Remove(stageId);
                    }
                }
            }
            foreach(string id in removeEventIds) {
                if (_eventData.ContainsKey(id)) {
                    _eventData.Remove(id);
                }
            }
        }
    }

    public List<string> GetCurrentEventIds() {
        if (_eventData != null) {
            // A copy of the keys, so callers can alter the list without touching _eventData.
            return new List<string>(_eventData.Keys);
        }
        return null;
    }

    /// <summary>
    /// Without a bundle this yields an empty string, which the callers then pass to CheckTCode.
    /// </summary>
    private string LoadDataInAsset(string fileName) {
        if (stageDataAsset == null) {
            return string.Empty;
        }
        return GameDataManager.LoadDataInAsset(fileName, stageDataAsset);
    }

    /// <summary>
    /// Builds the stage-select data: act id to a dictionary with NAME, STAGES (each with NAME,
    /// STAGE_ID, TRACK_ID, BG_ID, STAM, RANK), EVENT_ID, START_DATE, END_DATE, STAGE_COUNT and
    /// ORDER. Stages of one act are expected to come consecutively and in play order, since
    /// counting and activity unlocking both depend on it.
    /// </summary>
    Dictionary<string, object> GetUIData(Dictionary<string, object> datas, bool activity = false) {

        Dictionary<string, object> UI_DATA = new Dictionary<string, object>();
        int stage_count = 0;
        string last_act = string.Empty;
        // The enumeration order of datas decides both the order inside STAGES and the ORDER
        // numbers given later.
        foreach (KeyValuePair<string, object> data in datas) {
            Dictionary<string, object> ACT_DATA = (Dictionary<string, object>)data.Value;

            string act_id = (string)ACT_DATA["act_id"];
            //最初のact以外で、前のactから、act_idが変更されたら、stageカウント
            if (last_act != act_id) {
                // When the act changes, the finished run's count is written onto the previous act,
                // provided that act got a listed stage.
                if (!string.IsNullOrEmpty(last_act) && UI_DATA.ContainsKey(last_act)) {
                    Dictionary<string, object> last_UI_ACT = (Dictionary<string, object>)UI_DATA[last_act];
                    last_UI_ACT["STAGE_COUNT"] = stage_count;
                }
                last_act = act_id;//現在最後のアクトに更新
                stage_count = 0;
            }
            // Counted before the skips below, so STAGE_COUNT includes hidden or locked stages.
            // Example: act a1 with s1, s2, s3 where s3 is locked gives STAGE_COUNT 3 but two
            // STAGES.
            stage_count++;

            // Reuses the act's dictionary if an earlier stage already added it; a new one is kept
            // only once a stage is added to it.
            Dictionary<string, object> UI_ACT = new Dictionary<string, object>();
            if (UI_DATA.ContainsKey(act_id)) {
                UI_ACT = (Dictionary<string, object>)UI_DATA[act_id];
            }
            UI_ACT["NAME"] = TwitchyDynamicLocalizer.Get(act_id);
            string stage_id = (string)ACT_DATA["stage_id"];

            List<object> STAGES_LIST = new List<object>();

            if (UI_ACT.ContainsKey("STAGES")) {
                STAGES_LIST = (List<object>)UI_ACT["STAGES"];
            }

            // Stages of act "a0" disappear once the player has a record for them.
            if (act_id == "a0" && GameDataManager.PlayerDataManager.HasStageRecord(stage_id)) {
                continue;
            }
            // Only stages registered through UpdateStageActivation pass, which also makes
            // stageActivationData below non-null.
            if (!IsStageActived(stage_id)) {
                TwitchyDebug.Log("Stage not actived:" + stage_id);
                continue;
            }
            Dictionary<string, object> stageActivationData = GetStageActivationData(stage_id);
            string eventId = (string)stageActivationData["eventId"];
            bool UNLOCK = false;
            // Activity stages: level 0 is always open; level n opens when this act already lists
            // at least n stages and the one at index n-1 has a player record. STAGES_LIST holds
            // only listed stages, so index n-1 is the previous stage only when all earlier ones
            // were listed. Example: level 2 with two listed stages checks STAGES_LIST[1]; with one
            // listed stage it stays locked.
            if (activity) {
                int level = System.Convert.ToInt32(stageActivationData["level"]);
                if(level == 0) {
                    UNLOCK = true;
                }else if (level <= STAGES_LIST.Count) {//仮に最後のステージが救済ステージだったとしても、解禁判定はその1つ前のステージを参照
                    Dictionary<string, object> lastStageData = (Dictionary<string, object>)STAGES_LIST[level-1];
                    string lastStageId = lastStageData["STAGE_ID"].ToString();
                    if (GameDataManager.PlayerDataManager.HasStageRecord(lastStageId)) {
                        UNLOCK = true;
                    }else {
                        TwitchyDebug.Log("!HasStageRecord lastStageId :" + stage_id);
                        UNLOCK = false;
                    }
                }else {
                    TwitchyDebug.Log("!level <= STAGES_LIST.Count" + stage_id);
                }
            }
            else if (stageActivationData.ContainsKey("prereqId")) {
                string prereqId = (string)stageActivationData["prereqId"];
                UNLOCK = GameDataManager.PlayerDataManager.HasStageRecord(prereqId);
            }
            else {
                UNLOCK = true;
            }
            if (!UNLOCK) {
                continue;
            }

            Dictionary<string, object> STAGE = new Dictionary<string, object>();
            STAGE["NAME"] = TwitchyDynamicLocalizer.Get(stage_id);
            STAGE["STAGE_ID"] = stage_id;
            STAGE["TRACK_ID"] = (string)ACT_DATA["track_id"];
            STAGE["BG_ID"] = (string)ACT_DATA["bg_id"];
            STAGE["STAM"] = ACT_DATA["stam_value"];
            STAGE["RANK"] = GameDataManager.PlayerDataManager.GetStageRank(stage_id);

            STAGES_LIST.Add(STAGE);

            UI_ACT["STAGES"] = STAGES_LIST;

            UI_ACT["EVENT_ID"] = eventId;

            // The stage's eventId needs an entry in _eventData, since GetEventData indexes it
            // without a check.
            Dictionary<string, object> eventData = GetEventData(eventId);

            UI_ACT["START_DATE"] = eventData["startDate"];

            UI_ACT["END_DATE"] = eventData["endDate"];

            // Holds after the Add above, so an act enters UI_DATA only with at least one listed
            // stage.
            if (STAGES_LIST.Count > 0) {
                UI_DATA[act_id] = UI_ACT;
            }
        }

        // Closes the last run, which the loop never reaches a following act for.
        if (!string.IsNullOrEmpty(last_act) && UI_DATA.ContainsKey(last_act)) {
            Dictionary<string, object> last_UI_ACT = (Dictionary<string, object>)UI_DATA[last_act];
            last_UI_ACT["STAGE_COUNT"] = stage_count;
        }

        // Numbers the acts 0, 1, 2 and so on in UI_DATA's enumeration order.
        int order = 0;
        foreach (KeyValuePair<string, object> data in UI_DATA) {
            Dictionary<string, object> UI_ACT = (Dictionary<string, object>)data.Value;
            UI_ACT["ORDER"] = order;

            order++;
        }

        return UI_DATA;
    }

    /// <summary>
    /// Null until the load has parsed the story table.
    /// </summary>
    public Dictionary<string, object> GetStoryUIData() {
        if (_storyDatas != null) {
            return GetUIData(_storyDatas);
        }
        return null;
    }

    /// <summary>
    /// Parses once and caches the result. Returns null with no bundle, or when CheckTCode fails;
    /// the cache then stays null, so the next call tries again.
    /// </summary>
    public Dictionary<string, object> GetStoryData() {
        if (stageDataAsset != null)
        {
            if (_storyDatas == null)
            {
                string stageDataTxt = LoadDataInAsset(storyDataTxtFile);
                if (GameDataManager.CheckTCode(stageDataTxt, storyDataTxtFile))
                {
                    _storyDatas = (Dictionary<string, object>)MiniJSON.Json.Deserialize(stageDataTxt);
                }
            }
            return _storyDatas;
        }
        return null;

    }

    /// <summary>
    /// Returns the live map, so changes made by callers affect activation checks.
    /// </summary>
    public Dictionary<string, Dictionary<string, object>> GetStageActivationData() {
        return _stageActivation;
    }

    /// <summary>
    /// Also the live map, filled by UpdateFarmingData.
    /// </summary>
    public Dictionary<string, List<string>> FarmingData {
        get {
            return _matFarmingData;
        }
    }

    public Dictionary<string, object> GetStageActivationData(string id) {
        if (_stageActivation != null && _stageActivation.ContainsKey(id)) {
            return _stageActivation[id];
        }
        return null;
    }

    public bool IsStageActived(string id) {
        return _stageActivation != null && _stageActivation.ContainsKey(id);
    }

    /// <summary>
    /// The copy is shallow: adding trackData leaves the cached story entry alone, while nested
    /// values stay shared. The entry needs a track_id present in the track table, since GetTrack
    /// indexes directly.
    /// </summary>
    public Dictionary<string, object> GetStoryStage(string id) {
        if (stageDataAsset != null && _storyDatas != null && _storyDatas.ContainsKey(id))
        {
            Dictionary<string, object> data = new Dictionary<string, object>((Dictionary<string, object>)_storyDatas[id]);
            string trackId = (string)data["track_id"];
            data["trackData"] = GetTrack(trackId);
            TwitchyDebug.UpdateDictionary("GetActivityStage:" + id, data);

            return data;
        }
        return null;
    }

    /// <summary>
    /// The true flag makes GetUIData apply level-based unlocking.
    /// </summary>
    public Dictionary<string, object> GetActivityUIData() {
        if (_activityDatas != null) {
            return GetUIData(_activityDatas, true);
        }
        return null;
    }

    /// <summary>
    /// Same parse-once caching as GetStoryData.
    /// </summary>
    public Dictionary<string, object> GetActivityData() {
        if (stageDataAsset != null)
        {
            if (_activityDatas == null)
            {
                string activityDataTxt = LoadDataInAsset(activityDataTxtFile);
                if (GameDataManager.CheckTCode(activityDataTxt, activityDataTxtFile))
                {
                    _activityDatas = (Dictionary<string, object>)MiniJSON.Json.Deserialize(activityDataTxt);
                }
            }
            return _activityDatas;
        }
        return null;
    }

    /// <summary>
    /// Same copy-and-attach steps as GetStoryStage, for activity stages.
    /// </summary>
    public Dictionary<string, object> GetActivityStage(string id) {
        if (stageDataAsset != null && _activityDatas != null && _activityDatas.ContainsKey(id))
        {
            Dictionary<string, object> data = new Dictionary<string, object>((Dictionary<string, object>)_activityDatas[id]);
            string trackId = (string)data["track_id"];
            data["trackData"] = GetTrack(trackId);
            TwitchyDebug.UpdateDictionary("GetActivityStage:" + id, data);
            return data;
        }
        return null;
    }

    /// <summary>
    /// Indexes without checks: id must be a known event, and at least one event must have been
    /// recorded.
    /// </summary>
    public Dictionary<string, object> GetEventData(string id) {
        return _eventData[id];
    }

    public Dictionary<string, Dictionary<string, object>> GetEventData() {
        return _eventData;
    }

    //Pvp

    public Dictionary<string, object> GetPvpData() {
        // Parses on every call without caching; null with no bundle or when the text fails
        // CheckTCode.
        if (stageDataAsset != null) {
            string pvpDataTxt = LoadDataInAsset(pvpDataTxtFile);
            if (GameDataManager.CheckTCode(pvpDataTxt, pvpDataTxtFile)) {
                return (Dictionary<string, object>)MiniJSON.Json.Deserialize(pvpDataTxt);
            }
            return null;
        }
        return null;
    }

    //Dialogs

    public Dictionary<string, object> GetDialogData() {
        // Parses on every call; the load callback keeps the result in _dialogDatas for the lookups
        // below.
        if (stageDataAsset != null) {
            string activityDataTxt = LoadDataInAsset(dialogDataTxtFile);
            if (GameDataManager.CheckTCode(activityDataTxt, dialogDataTxtFile)) {
                return (Dictionary<string, object>)MiniJSON.Json.Deserialize(activityDataTxt);
            }
            return null;
        }
        return null;
    }

    /// <summary>
    /// False until the load has stored the dialog table.
    /// </summary>
    public bool HasDialog(string id) {
        if (_dialogDatas != null && _dialogDatas.ContainsKey(id)) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Indexes directly, so the id must exist; HasDialog tells whether it does.
    /// </summary>
    public List<object> GetDialogActList(string id) {
        if (stageDataAsset != null && _dialogDatas != null)
        {
            return (List<object>)_dialogDatas[id];
        }
        return null;
    }

    //Track

    public Dictionary<string, object> GetTrackData() {
        // Parses on every call; the load callback keeps the result in _trackDatas.
        if (stageDataAsset != null) {
            string trackDataTxt = LoadDataInAsset(trackDataTxtFile);
            if(GameDataManager.CheckTCode(trackDataTxt, trackDataTxtFile)) {
                return (Dictionary<string, object>)MiniJSON.Json.Deserialize(trackDataTxt);
            }
            return null;
        }
        return null;
    }

    /// <summary>
    /// Indexes directly, so the id must exist in the track table.
    /// </summary>
    public Dictionary<string, object> GetTrack(string id) {
        if (stageDataAsset != null && _trackDatas != null)
        {
            return (Dictionary<string, object>)_trackDatas[id];
        }
        return null;
    }

    /// <summary>
    /// Parsed without a CheckTCode step; the load callback expects the result to hold "enemy" and
    /// "enemyParts".
    /// </summary>
    public Dictionary<string, object> GetEnemyData()
    {
        if (stageDataAsset != null)
        {
            return (Dictionary<string, object>)MiniJSON.Json.Deserialize(LoadDataInAsset(enemyDataTxtFile));
        }
        return null;
    }

    /// <summary>
    /// Indexes directly, so the id must exist in the enemy table.
    /// </summary>
    public Dictionary<string, object> GetEnemy(string id) {
        if (stageDataAsset != null && _enemyDatas != null)
        {
            return (Dictionary<string, object>)_enemyDatas[id];
        }
        return null;
    }

    /// <summary>
    /// Unlike GetEnemy, an unknown id gives null here.
    /// </summary>
    public Dictionary<string, object> GetEnemyPart(string id) {
        if (stageDataAsset != null && _enemyParts != null && _enemyParts.ContainsKey(id))
        {
            return (Dictionary<string, object>)_enemyParts[id];
        }
        return null;
    }

    //2019/02/18　敵は毎回データを細分化して作るの面倒だからもうキーで全部持ってくる
    public Dictionary<string, object> GetEnemyInfo(string npc_id){
        var retAll = new Dictionary<string, object>();
        var retParts = new Dictionary<string, object>();
        Dictionary<string, object> enemyData = GetEnemy(npc_id);
        //key from enemyData
        foreach (KeyValuePair<string, object> data in enemyData) {
            if(data.Key == "car_name") {
                retParts["name"] = data.Value;
                continue;
            }
            if(data.Key == "enemy_id") {
                retAll["id"] = data.Value;
                continue;
            }
            if(data.Key == "name" || data.Key == "avatarId" || data.Key == "rankingPts" || data.Key == "wins" || data.Key == "losses")
            {
                retAll[data.Key] = data.Value;
                continue;
            }
            // Null and non-string values are skipped; any other string field is taken as a part
            // id.
            if(data.Value == null || !data.Value.IsType<string>()){
                continue;
            }
            string partId = (string)data.Value;
            if (string.IsNullOrEmpty(partId)){
                continue;
            }
            Dictionary<string, object> partData = GetEnemyPart(partId);
            // Stores null when the part id is unknown.
            retParts[data.Key] = partData;
        }

        if(string.IsNullOrEmpty((string)retParts["name"])
        && retParts.ContainsKey("body")){
            retParts["name"] = TwitchyDynamicLocalizer.Get((string)retParts["body"]);
        }

        retAll["car"] = retParts;
        return retAll;
    }

    /// <summary>
    /// Looks up the enemy entry by id and converts it with the overload below.
    /// </summary>
    public RaceCarData GetEnemyRaceCarData(string id) {
        return GetEnemyRaceCarData(GetEnemy(id));
    }

    /// <summary>
    /// Turns an enemy entry into RaceCarData: enemy_id becomes the id, and each string field whose
    /// key parses to a defined EditablePartTypeEnum member becomes a part built by
    /// PartsDataManager.
    /// </summary>
    public RaceCarData GetEnemyRaceCarData(Dictionary<string, object> carDict) {
        RaceCarData enemyRaceData = new RaceCarData();
        enemyRaceData.partsDict = new Dictionary<EditablePartTypeEnum, PartsData>();

        // Logs the whole input dictionary as JSON.
        Debug.Log("carDict=" + Json.Serialize(carDict));

        foreach (KeyValuePair<string, object> data in carDict) {
            if (data.Key == "car_name") {
                continue;
            }
            if(data.Key == "enemy_id") {
                enemyRaceData.id = (string)data.Value;
                continue;
            }
            // These fields hold names and statistics, not part ids.
            if (data.Key == "name" || data.Key == "avatarId" || data.Key == "rankingPts" || data.Key == "wins" || data.Key == "losses" || data.Key == "rank" || data.Key == "total")
            {
                continue;
            }
            if (data.Value == null || !data.Value.IsType<string>())
            {
                continue;
            }
            string partId = (string)data.Value;
            if (string.IsNullOrEmpty(partId)){
                continue;
            }
            Dictionary<string, object> partData = GetEnemyPart(partId);
            EditablePartTypeEnum editablePartTypeEnum = Util.ParseTo<EditablePartTypeEnum>(data.Key, true);
            // Keys that do not map to a defined member, such as car_name's neighbours outside the
            // enum, are skipped.
            if(Enum.IsDefined(typeof(EditablePartTypeEnum), editablePartTypeEnum)){
                PartsData enemyPartData = GameDataManager.PartsDataManager.CreatePartsData(partData);

                // A part that CreatePartsData cannot build is left out of partsDict.
                if(enemyPartData == null){
                    continue;
                }

                enemyRaceData.partsDict.Add(editablePartTypeEnum, GameDataManager.PartsDataManager.CreatePartsData(partData));
            }else{
                //body or etc
                continue;
            }
        }

        // With no name set, the localized body part id is used as the car's name.
        if(string.IsNullOrEmpty(enemyRaceData.Name)
         && enemyRaceData.partsDict.ContainsKey(EditablePartTypeEnum.body)){
            enemyRaceData.Name = TwitchyDynamicLocalizer.Get(enemyRaceData.partsDict[EditablePartTypeEnum.body].partsId);
        }

        return enemyRaceData;
    }

    /// <summary>
    /// Returns "" when the restriction feature is locked, the stage lacks a complete restriction,
    /// or the car meets it; otherwise a localized message. restriction_type names the car slot; a
    /// non-empty restriction_id demands that exact part and takes precedence over restriction_star,
    /// which demands a matching grade.
    /// </summary>
    public static string CheckRaceRestriction(RaceMode mode, string stageId, string carId) {
        if (!GameDataManager.SystemSettingManager.CheckFunctionUnlock("RACE_RESTRICTION")) {
            return string.Empty;
        }

        Dictionary<string, object> stageData = null;
        // PVP, TEST_PVP, TA and TEST_TA stages all come from PvpDataManager; any other mode leaves
        // stageData null and returns STAGE_DATA_NOT_FOUND.
        if (mode == RaceMode.STORY) {
            stageData = GameDataManager.StageDataManager.GetStoryStage(stageId);
        } else if (mode == RaceMode.ACTIVITY) {
            stageData = GameDataManager.StageDataManager.GetActivityStage(stageId);
        } else if(mode == RaceMode.PVP || mode == RaceMode.TEST_PVP) {
            stageData = GameDataManager.PvpDataManager.GetPvpStage(stageId);
        } else if (mode == RaceMode.TA || mode == RaceMode.TEST_TA) {
            stageData = GameDataManager.PvpDataManager.GetPvpStage(stageId);
        }
        if (stageData == null) {
            return TwitchyDynamicLocalizer.Get("STAGE_DATA_NOT_FOUND");
        }
        // All three keys must be present, even if some of them are empty.
        if (!stageData.ContainsKey("restriction_type") || !stageData.ContainsKey("restriction_id") || !stageData.ContainsKey("restriction_star")) {
            return string.Empty;
        }
        string restrictionPartType = (string)stageData["restriction_type"];
        if (Util.IsNullOrEmpty(restrictionPartType)) {
            return string.Empty;
        }
        Dictionary<string, object> carData = GameDataManager.PlayerDataManager.GetCar(carId);
        string restrictionPartId = (string)stageData["restriction_id"];
        // ToString, since the star value may be stored as a number.
        string restrictionPartStar = stageData["restriction_star"].ToString();
        // A restriction with neither a part id nor a star allows any car.
        if (Util.IsNullOrEmpty(restrictionPartId) && Util.IsNullOrEmpty(restrictionPartStar)) {
            return string.Empty;
        }
        // An empty slot fails: the part message if an id is required, otherwise the star message.
        if (!carData.ContainsKey(restrictionPartType) || carData[restrictionPartType] == null) {
            if (!Util.IsNullOrEmpty(restrictionPartId)) {
                return string.Format(TwitchyDynamicLocalizer.Get("RACE_RESTRICTION_PART"), TwitchyDynamicLocalizer.Get(restrictionPartType), TwitchyDynamicLocalizer.Get(restrictionPartId));
            } else {
                return string.Format(TwitchyDynamicLocalizer.Get("RACE_RESTRICTION_STAR"), TwitchyDynamicLocalizer.Get(restrictionPartType), TwitchyDynamicLocalizer.Get("GRADE_" + restrictionPartStar));
            }
        }
        Dictionary<string, object> carPartData = (Dictionary<string, object>)carData[restrictionPartType];
        // Example: restriction type "engine", id "", star "3"; an engine part with grade 3 passes,
        // grade 2 gives RACE_RESTRICTION_STAR with localized "engine" and "GRADE_3".
        if (carPartData.ContainsKey("partId") && !Util.IsNullOrEmpty(carPartData["partId"].ToString())) {
            string carPartId = (string)carPartData["partId"];
            if (!Util.IsNullOrEmpty(restrictionPartId)) {
                if (restrictionPartId == carPartId) {
                    return string.Empty;
                }
                return string.Format(TwitchyDynamicLocalizer.Get("RACE_RESTRICTION_PART"), TwitchyDynamicLocalizer.Get(restrictionPartType), TwitchyDynamicLocalizer.Get(restrictionPartId));
            } else if (!Util.IsNullOrEmpty(restrictionPartStar)) {
                // A part without a grade entry yields PART_DATA_NOT_FOUND rather than a
                // restriction message.
                Dictionary<string, object> partData = GameDataManager.PartsDataManager.GetPartsDict(carPartId);
                if (partData.ContainsKey("grade")) {
                    if (restrictionPartStar == partData["grade"].ToString()) {
                        return string.Empty;
                    }
                    return string.Format(TwitchyDynamicLocalizer.Get("RACE_RESTRICTION_STAR"), TwitchyDynamicLocalizer.Get(restrictionPartType), TwitchyDynamicLocalizer.Get("GRADE_" + restrictionPartStar));
                }
                return TwitchyDynamicLocalizer.Get("PART_DATA_NOT_FOUND");
            }
            return string.Empty;
        }

        // A slot present but without a part id is treated like an empty slot.
        if (!Util.IsNullOrEmpty(restrictionPartId)) {
            return string.Format(TwitchyDynamicLocalizer.Get("RACE_RESTRICTION_PART"), TwitchyDynamicLocalizer.Get(restrictionPartType), TwitchyDynamicLocalizer.Get(restrictionPartId));
        } else if (!Util.IsNullOrEmpty(restrictionPartStar)) {
            return string.Format(TwitchyDynamicLocalizer.Get("RACE_RESTRICTION_STAR"), TwitchyDynamicLocalizer.Get(restrictionPartType), TwitchyDynamicLocalizer.Get("GRADE_" + restrictionPartStar));
        }
        return TwitchyDynamicLocalizer.Get("PART_DATA_NOT_FOUND");
    }

    /// <summary>
    /// Returns the text before the first lowercase 's', or before the first 'S' if there is none.
    /// Example: "a3s2" gives "a3", "A3S2" gives "A3", "a1" gives "", and null or empty gives "".
    /// </summary>
    public static string GetActByStageId(string unlock_stage_id) {
        if (Util.IsNullOrEmpty(unlock_stage_id)) {
            return string.Empty;
        }
        int validIndex = unlock_stage_id.IndexOf('s');
        if (validIndex == -1) {
            validIndex = unlock_stage_id.IndexOf('S');
            if (validIndex == -1) {
                return string.Empty;
            }
            return unlock_stage_id.Substring(0, validIndex);
        }
        return unlock_stage_id.Substring(0, validIndex);
    }

    /// <summary>
    /// Unloads the bundle and its objects when the component is destroyed; the table fields are
    /// left as they are.
    /// </summary>
    void OnDestroy() {
        if (stageDataAsset != null) {
            stageDataAsset.Unload(true);
        }
    }
}
