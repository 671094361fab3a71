/*
 * Holds PVP and time-attack event state for a Unity scene object. That state is the stage and
 * settings tables loaded once by Initialize, the active event dictionaries pushed in by
 * UpdatePvpActivation and UpdateTimeAttackActivation, and per-event caches of ticket records,
 * player records and leaderboards filled from server callbacks. Stage lookups copy the stored
 * stage entry and attach track data, and the current-event helpers chain event id, event
 * dictionary, stageId and stage. Ticket, player-record and leaderboard getters return cached data
 * when it is fresh enough and otherwise call RaceAPIHandler or ServerCommManager, answering
 * through a callback either way. The activation calls must run before the badge methods, which
 * read the rank tables those calls store in reversed order.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Twitchy;
using Twitchy.Localization;

public class PvpDataManager : MonoBehaviour
{
    /// <summary>
    /// Seconds a ticket stays valid after its startTime; the inspector value is only a default,
    /// replaced by LoadSetting from the DEFAULT setting entry.
    /// </summary>
    [SerializeField]
    private int ticketTime = 3600;

    /// <summary>
    /// Race count per ticket; set first by LoadSetting and then by each UpdatePvpActivation from
    /// the event's numRaces.
    /// </summary>
    private int ticketRound = 10;


    private bool _initialized = false;

    public bool IsInitialized
    {
        get { return _initialized; }
    }

    public int TicketTime
    {
        get
        {
            return ticketTime;
        }
    }

    public int TicketRound
    {
        get
        {
            return ticketRound;
        }
    }

    /// <summary>
    /// Raw stage table keyed by stage id, shared by PVP and time-attack lookups; GetPvpStage reads
    /// it but never writes to it.
    /// </summary>
    private Dictionary<string, object> _pvpStage;

    public Dictionary<string, object> PvpStage
    {
        get { return _pvpStage; }
    }

    /// <summary>
    /// Runs once: a repeated call skips loading and only invokes callback, so data passed later is
    /// ignored. Expects data to hold a "setting" dictionary with a "DEFAULT" entry and a "stages"
    /// dictionary; the callback runs synchronously on both paths.
    /// </summary>
    public void Initialize(Dictionary<string, object> data, Action callback)
    {
        if (_initialized)
        {
            callback();
            return;
        }
        LoadSetting((Dictionary<string, object>)data["setting"]);
        _pvpStage = (Dictionary<string, object>)data["stages"];

        // If any cast or key lookup above throws, this line is not reached, the flag stays false
        // and the callback is not invoked.
        _initialized = true;
        callback();
    }

    void LoadSetting(Dictionary<string, object> dict)
    {
        Dictionary<string, object> d = (Dictionary<string, object>)dict["DEFAULT"];

        // Convert.ToInt32 accepts any boxed numeric type, e.g. a long 3600 or a double 3600.0,
        // rather than requiring a boxed int.
        ticketTime = Convert.ToInt32(d["ticket_time"]);
        ticketRound = Convert.ToInt32(d["ticket_round"]);
    }


    /// <summary>
    /// Returns a shallow copy of the stage entry with "trackData" added, so the cached table is
    /// left unchanged while nested values stay shared. The indexer is used directly, so an unknown
    /// id throws; null comes back only when stages were never loaded.
    /// </summary>
    public Dictionary<string, object> GetPvpStage(string id)
    {
        if (_pvpStage != null)
        {
            Dictionary<string, object> pvpStageData = new Dictionary<string, object>((Dictionary<string, object>)_pvpStage[id]);
            string tackId = (string)pvpStageData["track_id"];            
            pvpStageData["trackData"] = GameDataManager.StageDataManager.GetTrack(tackId);

            TwitchyDebug.UpdateDictionary("GetPvpStage:" + id, pvpStageData);
            return pvpStageData;
        }
        return null;
    }

    /// <summary>
    /// Activation dictionaries for both PVP and time-attack events, keyed by event id; created
    /// lazily by either activation method.
    /// </summary>
    private Dictionary<string, Dictionary<string, object>> pvpEventData;
    public Dictionary<string, Dictionary<string, object>> GetPvpEventData()
    {
        return pvpEventData;
    }

    public Dictionary<string, object> GetEventData(string eventID)
    {
        if (pvpEventData == null || !pvpEventData.ContainsKey(eventID))
        {
            return null;
        }
        return pvpEventData[eventID];
    }

    /// <summary>
    /// Id of the most recently activated PVP event; every Current PVP helper resolves through it.
    /// </summary>
    private string pvpEventId;

    /// <summary>
    /// True only when an id was activated and its dictionary is stored under that id.
    /// </summary>
    public bool HasPvpEvent
    {
        get
        {
            return pvpEventId != null && pvpEventData.Count > 0 && pvpEventData.ContainsKey(pvpEventId);
        }
    }

    public string GetPvpEventId()
    {
        return pvpEventId;
    }

    /// <summary>
    /// Walks current event, then "eventData", then "stageId", returning null at the first missing
    /// level instead of throwing.
    /// </summary>
    public string GetCurrentPvpStageId()
    {
        Dictionary<string, object> evDict = GetCurrentPvpEventData();
        if (evDict == null || !evDict.ContainsKey("eventData"))
        {
            return null;
        }
        Dictionary<string, object> evData = (Dictionary<string, object>)evDict["eventData"];
        if (evData == null || !evData.ContainsKey("stageId"))
        {
            return null;
        }
        return (string)evData["stageId"];
    }

    public Dictionary<string, object> GetCurrentPvpStageData()
    {
        string pvpStageId = GetCurrentPvpStageId();
        if(string.IsNullOrEmpty(pvpStageId))
        {
            return null;
        }        
        return GetPvpStage(pvpStageId);
    }

    public Dictionary<string, object> GetCurrentPvpEventData()
    {
        return GetEventData(GetPvpEventId());
    }

    /// <summary>
    /// Stores the event, makes it the current PVP event, and replaces ticketRound and both rank
    /// tables; e.g. numRaces 5 replaces a configured ticketRound of 10.
    /// </summary>
    public void UpdatePvpActivation(Dictionary<string, object> dict)
    {
        if (pvpEventData == null)
        {
            pvpEventData = new Dictionary<string, Dictionary<string, object>>();
        }


        TwitchyDebug.UpdateDictionary("UpdatePvpActivation", dict);

        pvpEventId = (string)dict["eventId"];       

        pvpEventData[pvpEventId] = dict;

        Dictionary<string, object> eventData = (Dictionary<string, object>)dict["eventData"];

        ticketRound = Convert.ToInt32(eventData["numRaces"]);
        // Reverse works in place, so the "ranks" list inside dict itself ends up reversed as well;
        // the badge methods rely on this reversed order.
        pvpRankData = (List<object>)eventData["ranks"];
        pvpRankData.Reverse();

        teamPvpRankData = (List<object>)eventData["teamRanks"];
        teamPvpRankData.Reverse();
    }


    /// <summary>
    /// Opponent display data keyed by player or NPC id, rebuilt from scratch on every
    /// UpdataPvpTicketRecords call.
    /// </summary>
    private Dictionary<string, Dictionary<string, object>> pvpOpponentData;

    public Dictionary<string, Dictionary<string, object>> PvpOpponentData
    {
        get { return pvpOpponentData; }
    }

    /// <summary>
    /// Indexes directly, so an unknown id throws KeyNotFoundException instead of returning null.
    /// </summary>
    public Dictionary<string, object> GetOpponent(string selectedOpponentID)
    {
        return pvpOpponentData[selectedOpponentID];
    }

    /// <summary>
    /// Car data for the same ids as pvpOpponentData; the two dictionaries are always filled
    /// together.
    /// </summary>
    private Dictionary<string, RaceCarData> pvpRaceCarData;
    public Dictionary<string, RaceCarData> PvpRaceCarData
    {
        get { return pvpRaceCarData; }
    }

    public RaceCarData GetRaceCarData(string opId)
    {
        if (pvpRaceCarData.ContainsKey(opId))
        {
            return pvpRaceCarData[opId];
        }
        return null;
    }

    /// <summary>
    /// Last ticket record per event id, for both PVP and time-attack events.
    /// </summary>
    private Dictionary<string, Dictionary<string, object>> lastTicketRecords;

    public Dictionary<string, Dictionary<string, object>> LastTicketRecords
    {
        get { return lastTicketRecords; }
    }
        

    /// <summary>
    /// True when the current PVP event has a cached ticket record, whether or not that ticket has
    /// expired.
    /// </summary>
    public bool HasPvpTicketRecord
    {
        get
        {
            return lastTicketRecords != null
            && !Util.IsNullOrEmpty(GetPvpEventId())
            && lastTicketRecords.ContainsKey(GetPvpEventId());
        }
    }

    public bool HasTimeAttackTicketRecord
    {
        get
        {
            return lastTicketRecords != null
            && GetTimeAttackEventId() != null
            && lastTicketRecords.ContainsKey(GetTimeAttackEventId());
        }        
    }

    /// <summary>
    /// Synchronous cache read with no expiry check; null for a null id or a missing entry.
    /// </summary>
    public Dictionary<string, object> GetTicketRecord(string eventId)
    {
        if(eventId!=null && lastTicketRecords!=null && lastTicketRecords.ContainsKey(eventId))
        {
            return lastTicketRecords[eventId];
        }
        return null;
    }

    /// <summary>
    /// Creates the table even when eventId is null, in which case nothing is stored; a null
    /// ticketData is stored as is.
    /// </summary>
    public void SetTicketRecord(string eventId, Dictionary<string, object> ticketData)
    {
        if (lastTicketRecords == null)
        {
            lastTicketRecords = new Dictionary<string, Dictionary<string, object>>();
        }
        if (eventId != null)
        {
            lastTicketRecords[eventId] = ticketData;
        }
    }

    public void RemoveTicketRecord(string eventId)
    {
        if (eventId != null && lastTicketRecords != null && lastTicketRecords.ContainsKey(eventId))
        {
            lastTicketRecords.Remove(eventId);
        }
    }

    /// <summary>
    /// Serves the cached record unless reload is set or the ticket has expired, otherwise asks
    /// RaceAPIHandler and re-reads the cache after UpdataTicketRecords has rebuilt it. The callback
    /// gets false with null for an empty id or a failed request.
    /// </summary>
    public void GetTicketRecord(string eventId, Action<bool, Dictionary<string, object>> callback, bool reload = false)
    {
        if(Util.IsNullOrEmpty(eventId))
        {
            callback(false, null);
            return;
        }

        Dictionary<string, object> record = null;
        if (!reload)
        {
            record = GetTicketRecord(eventId);
        }
        if (record != null)
        {
            string startTimeStr = (string)record["startTime"];
            DateTime startTime = Convert.ToDateTime(startTimeStr);
            // Remaining seconds = startTime + TicketTime - now. Example: startTime 10:00,
            // TicketTime 3600, now 10:30 gives 1800, so the cache is used; at 11:00 it gives 0 and
            // the record is treated as expired.
            double rtime = (startTime.AddSeconds(TicketTime) - DateTime.UtcNow).TotalSeconds;
            if (rtime <= 0)
            {
                record = null;
            }
        }
        if (record != null)
        {
            callback(true, record);
        }
        else
        {
            RaceAPIHandler.GetTicketRecord(eventId, (bool _isSuccess, Dictionary<string, object> _data) => {
                if (_isSuccess)
                {
                    if (_data != null)
                    {
                        UpdataTicketRecords(eventId, _data);
                    }                    
                    // Reads back through the cache rather than passing _data on, so a PVP caller
                    // receives the normalized record built by UpdataPvpTicketRecords; for an id
                    // matching neither current event it gets whatever was cached before.
                    callback(_isSuccess, GetTicketRecord(eventId));
                }
                else
                {
                    callback(_isSuccess, null);
                }
            });
        }
    }

    /// <summary>
    /// Routes by current event id with PVP checked first; a record for any other event id is not
    /// stored.
    /// </summary>
    public void UpdataTicketRecords(string eventId, Dictionary<string, object> record)
    {
        if (eventId == GetPvpEventId())
        {
            UpdataPvpTicketRecords(eventId, record);
        }
        else if (eventId == GetTimeAttackEventId())
        {
            UpdataTimeAttackTicketRecords(eventId, record);
        }
    }

    /// <summary>
    /// Normalizes a server ticket into startTime, racesLeft, eventId, playerId and an opponents
    /// list of id/isNpc entries, filling pvpOpponentData and pvpRaceCarData alongside. Both
    /// dictionaries are reset before the null and "opponents" checks, so those early returns leave
    /// them empty and the old ticket record in place. Needs the current PVP stage to exist with an
    /// "enemy_id" list.
    /// </summary>
    public void UpdataPvpTicketRecords(string eventId, Dictionary<string, object> record)
    {
        pvpRaceCarData = new Dictionary<string, RaceCarData>();
        pvpOpponentData = new Dictionary<string, Dictionary<string, object>>();

        if (record == null)
        {
            return;
        }

        if (!record.ContainsKey("opponents"))
            return;

        Dictionary<string, object> ticketData = new Dictionary<string, object>();

        ticketData["startTime"] = record["startTime"];
        ticketData["racesLeft"] = record["racesLeft"];
        ticketData["eventId"] = record["eventId"];
        ticketData["playerId"] = record["playerId"];

        Dictionary<string, object> pvpStageData = GetCurrentPvpStageData();


        // Copied so removing picked NPC ids below does not shrink the stage table's own list.
        List<object> enemyIdList = new List<object>((List<object>)pvpStageData["enemy_id"]);

        List<object> ops = (List<object>)record["opponents"];

        List<object> npcList = new List<object>();

        for (int i = 0; i < ops.Count; ++i)
        {
            Dictionary<string, object> op = (Dictionary<string, object>)ops[i];


            Dictionary<string, object> opNormal = new Dictionary<string, object>();
            Dictionary<string, object> opPvpData = new Dictionary<string, object>();

            // info
            Dictionary<string, object> info = (Dictionary<string, object>)op["info"];
            opNormal["id"] = info["playerId"];
            opNormal["isNpc"] = false;

            // Written into the server's info dictionary, which opPvpData["info"] then shares.
            info["friendCode"] = (string)op["friendCode"];
            info["car"] = op["car"];

            // rank
            opPvpData = new Dictionary<string, object>((Dictionary<string, object>)op["rank"]);
            opPvpData["info"] = info;



            // The first opponent with a given playerId wins; later duplicates add nothing to
            // either dictionary or to the opponents list.
            if (!pvpRaceCarData.ContainsKey((string)info["playerId"]))
            {
                // car
                pvpRaceCarData[(string)info["playerId"]] = GameDataManager.PartsDataManager.GetRaceCarData((Dictionary<string, object>)op["car"]);

                pvpOpponentData[(string)info["playerId"]] = opPvpData;

                npcList.Add(opNormal);
            }

        }

        // Tops the field up to two opponents with NPCs. Example: one real opponent gives addCount
        // 1; three distinct real opponents give -1, so the loop adds none.
        int addCount = 2 - pvpRaceCarData.Count;
        for (int i = 0; i < addCount; ++i)
        {
            Dictionary<string, object> npc = new Dictionary<string, object>();
            // Random.Range with int arguments excludes the upper bound, so idx is a valid index;
            // removing the picked id keeps NPCs distinct, which needs at least addCount ids in
            // enemy_id.
            int idx = UnityEngine.Random.Range(0, enemyIdList.Count);
            string ppId = (string)enemyIdList[idx];
            npc["id"] = ppId;
            enemyIdList.RemoveAt(idx);
            npc["isNpc"] = true;
            npcList.Add(npc);

            pvpOpponentData[ppId] = GameDataManager.StageDataManager.GetEnemyInfo(ppId);

            // Add rather than the indexer, so an NPC id equal to a real opponent's playerId throws
            // ArgumentException.
            pvpRaceCarData.Add(ppId, GameDataManager.StageDataManager.GetEnemyRaceCarData(ppId));
        }

        // opponent
        ticketData["opponents"] = npcList;

        SetTicketRecord(eventId, ticketData);
    }

    /// <summary>
    /// Time-attack records are stored unchanged, with no opponent processing.
    /// </summary>
    void UpdataTimeAttackTicketRecords(string eventId, Dictionary<string, object> record)
    {
        SetTicketRecord(eventId, record);
    }



    /// <summary>
    /// Player ranking record per event id, each stamped with "updateTime" for expiry checks.
    /// </summary>
    private Dictionary<string, Dictionary<string, object>> playerRaceRecords;

    public bool HasRaceRecord(string eventId)
    {
        return playerRaceRecords != null && !Util.IsNullOrEmpty(eventId) && playerRaceRecords.ContainsKey(eventId);
    }

    public bool HasPvpRaceRecord
    {
        get 
        {
            return HasRaceRecord(GetPvpEventId());
        }
    }

    public bool HasTimeAttackRaceRecord
    {
        get
        {
            return HasRaceRecord(GetTimeAttackEventId());
        }
    }

    public Dictionary<string, object> GetPlayerRaceRecord(string eventId)
    {
        if (!Util.IsNullOrEmpty(eventId) && playerRaceRecords!=null && playerRaceRecords.ContainsKey(eventId))
        {
            return playerRaceRecords[eventId];
        }
        return null;
    }

    /// <summary>
    /// Mutates data by adding "updateTime" as a UTC DateTime, which UpdatePlayerRecord later casts
    /// back; an empty id stores nothing.
    /// </summary>
    public void SetPlayerRanking(string eventId, Dictionary<string, object> data)
    {
        if (playerRaceRecords == null)
        {
            playerRaceRecords = new Dictionary<string, Dictionary<string, object>>();
        }
        if (Util.IsNullOrEmpty(eventId))
        {
            return;
        }

        data["updateTime"] = DateTime.UtcNow;
        playerRaceRecords[eventId] = data;       

    }
    /// <summary>
    /// Keeps only the first returned record; an empty list stores a placeholder with rank and total
    /// -1 and zero points, wins and losses, so the event still counts as having a record.
    /// </summary>
    void SetPlayerRecord(string eventId, List<object> records)
    {
        if (playerRaceRecords == null)
        {
            playerRaceRecords = new Dictionary<string, Dictionary<string, object>>();
        }
        if (Util.IsNullOrEmpty(eventId))
        {
            return;
        }

        if (records.Count == 0)
        {
            Dictionary<string, object> player = new Dictionary<string, object>();
            player["rank"] = -1;
            player["total"] = -1;
            player["eventId"] = eventId;
            player["playerId"] = GameDataManager.PlayerDataManager.PlayerId;
            player["name"] = GameDataManager.PlayerDataManager.PlayerName;
            player["rankingPts"] = 0;
            player["wins"] = 0;
            player["losses"] = 0;
            SetPlayerRanking(eventId, player);
        }
        else
        {
            Dictionary<string, object> record = (Dictionary<string, object>)records[0];
            SetPlayerRanking(eventId, record);
        }
              
    }

    /// <summary>
    /// Seconds a player record stays fresh before UpdatePlayerRecord fetches it again.
    /// </summary>
    private int playerRecordExpiredLimit = 10;

    /// <summary>
    /// Fetches the local player's record when none is cached or the cached one is older than
    /// playerRecordExpiredLimit, e.g. 12 seconds old against 10. The callback gets true at once
    /// when the cache is fresh, otherwise the request's success flag; a failed request leaves the
    /// old record in place.
    /// </summary>
    public void UpdatePlayerRecord(string eventID, Action<bool> callback)
    {
        bool needUpdate = false;
        
        if (!HasRaceRecord(eventID))
        {
            needUpdate = true;
        }
        else
        {
            DateTime lastTime = (DateTime)playerRaceRecords[eventID]["updateTime"];
            if ((DateTime.UtcNow - lastTime).TotalSeconds > playerRecordExpiredLimit)
            {
                needUpdate = true;
            }
        }

        if (needUpdate)
        {
            List<string> ids = new List<string>();
            ids.Add(GameDataManager.PlayerDataManager.PlayerId);
            RaceAPIHandler.GetPlayerRankRecords(eventID, ids, (bool success, List<object> list)=> {
                if (success)
                {
                    SetPlayerRecord(eventID, list);
                }
                
                callback(success);
            });
        }
        else
        {
            callback(true);
        }
    }

    /// <summary>
    /// Reversed "ranks" list of the current PVP event, read by GetPvpBadge and the display helpers.
    /// </summary>
    private List<object> pvpRankData;
    public List<object> GetPvpRankData()
    {
        return pvpRankData;
    }


    /// <summary>
    /// One timestamp below covers every event in this map, so refreshing any event restarts the
    /// freshness window for all of them.
    /// </summary>
    private Dictionary<string, List<object>> topPlayersLists; // eventId , List
    private DateTime lastUpdateLeaderboardTime;

    public Dictionary<string, List<object>> TopPlayersList
    {
        get { return topPlayersLists; }
    }
    public Dictionary<string, List<object>> FriendLeaderboardRecord
    {
        get { return friendLeaderboardRecord; }
    }

    public List<object> GetTopPlayersList(string eventId)
    {

        if (topPlayersLists != null && topPlayersLists.ContainsKey(eventId))
        {
            return topPlayersLists[eventId];
        }
        return null;
    }
    /// <summary>
    /// Freshness window in seconds, shared by the top, friend and team leaderboards.
    /// </summary>
    private int leaderboardExpiredLimit = 10;

    /// <summary>
    /// Returns the cached list when present and fetched within leaderboardExpiredLimit seconds;
    /// otherwise asks RaceAPIHandler and caches only on success. A failure reports false with null
    /// and keeps any old list.
    /// </summary>
    public void GetLeaderboard(string eventId, Action<bool, List<object>> callback)
    {
        bool needUpdate = false;
                
        if(topPlayersLists==null || !topPlayersLists.ContainsKey(eventId))
        {
            needUpdate = true;
        }  
        else
        {
            double dt = (DateTime.UtcNow - lastUpdateLeaderboardTime).TotalSeconds;
            if (dt > leaderboardExpiredLimit)
            {
                needUpdate = true;
            }
        }

        if (needUpdate)
        {
            if (topPlayersLists == null)
            {
                topPlayersLists = new Dictionary<string, List<object>>();
            }

            RaceAPIHandler.GetLeaderboard(eventId, (bool _isSuccess, List<object> list) => {
                if (_isSuccess)
                {
                    TwitchyDebug.UpdateList("Leaderboard " + (GetPvpEventId() == eventId? "PVP": "TA"), list);
                    TwitchyDebug.Log(MiniJsonTools.ToJson(list));
                    topPlayersLists[eventId] = list;
                    lastUpdateLeaderboardTime = DateTime.UtcNow;
                    callback(_isSuccess, list);
                }
                else
                {
                    callback(_isSuccess, null);
                }
            });
        }
        else
        {
            callback(true, topPlayersLists[eventId]);
        }
    }


    private Dictionary<string, List<object>> friendLeaderboardRecord; // eventId , FriendRecord
    private DateTime lastUpdateFriendLeaderboardTime;

    /// <summary>
    /// Refreshes the friend list through SocialManager, then requests rank records for every friend
    /// id. A failed friend check, or a declined retry after a failed request, reports false with
    /// null and moves the UI to RESTART; accepting the error popup reruns the whole method, friend
    /// check included.
    /// </summary>
    public void GetFriendLeaderboard(string eventId, Action<bool, List<object>> callback)
    {
        bool needUpdate = false;

        if (friendLeaderboardRecord == null || !friendLeaderboardRecord.ContainsKey(eventId))
        {
            needUpdate = true;
        }
        else
        {
            double dt = (DateTime.UtcNow - lastUpdateFriendLeaderboardTime).TotalSeconds;
            if (dt > leaderboardExpiredLimit)
            {
                needUpdate = true;
            }
        }

        if (needUpdate)
        {
            if (friendLeaderboardRecord == null)
            {
                friendLeaderboardRecord = new Dictionary<string, List<object>>();
            }

            GameDataManager.SocialManager.CheckFirendList((bool success) => {

                if (success)
                {
                    List<string> ids = new List<string>(GameDataManager.SocialManager.FriendList.Keys);
                    ServerCommManager.GetRankRecords(eventId, ids, (bool _isSuccess, Dictionary<string, object> _data) =>
                    {
                        if (_isSuccess)
                        {
                            List<object> list = (List<object>)_data["data"];
                            TwitchyDebug.UpdateList("FriendLeaderboard " + (GetPvpEventId() == eventId ? "PVP" : "TA"), list);
                            TwitchyDebug.Log(MiniJsonTools.ToJson(list));
                            friendLeaderboardRecord[eventId] = list;
                            lastUpdateFriendLeaderboardTime = DateTime.UtcNow;

                            callback(_isSuccess, list);
                        }
                        else
                        {
                            var popup = PopupController.AddErrorConfirmPopup(_data);
                            popup.onResponded = (PopupPanel.ResponseEnum _response) =>
                            {
                                if (_response == PopupPanel.ResponseEnum.Yes)
                                {
                                    // The retry passes the original callback on, so the caller
                                    // hears only the retried attempt's outcome.
                                    GetFriendLeaderboard(eventId, callback);
                                }
                                else
                                {                                    
                                    callback(_isSuccess, null);
                                    MainUIController.Instance.MoveToAction("RESTART");
                                }
                            };
                        }
                    });
                }
                else
                {
                    callback(false, null);
                    MainUIController.Instance.MoveToAction("RESTART");
                }
            });
                       
        }
        else
        {
            callback(true, friendLeaderboardRecord[eventId]);
        }
    }


    /// <summary>
    /// First ranking entry per team id, written by GetTeamRanking.
    /// </summary>
    private Dictionary<string, Dictionary<string, object>> teamRankingRecords;

    public Dictionary<string, Dictionary<string, object>> TeamRankingRecords
    {
        get { return teamRankingRecords; }
    }
    public Dictionary<string, object> GetTeamRaceRecord(string teamId)
    {
        if (!Util.IsNullOrEmpty(teamId) && teamRankingRecords!=null && teamRankingRecords.ContainsKey(teamId))
        {
            return teamRankingRecords[teamId];
        }
        return null;
    }

    private List<object> teamPvpRankData;
    public List<object> GetTeamPvpRankData()
    {
        return teamPvpRankData;
    }
            
    private Dictionary<string, List<object>> teamLeaderboardRecord;
    public Dictionary<string, List<object>> TeamLeaderboardRecord
    {
        get { return teamLeaderboardRecord; }
    }

    /// <summary>
    /// Always asks the server without reading this cache; caches and returns the first entry of
    /// "data", or null when that list is empty. An empty teamId reports success with null and sends
    /// no request.
    /// </summary>
    public void GetTeamRanking(string teamId, Action<bool, Dictionary<string, object>> callback)
    {
        if(Util.IsNullOrEmpty(teamId))
        {
            callback(true, null);
            return;
        }

        if (teamRankingRecords==null)
        {
            teamRankingRecords = new Dictionary<string, Dictionary<string, object>>();
        }

        ServerCommManager.GetTeamRanking(teamId, (bool _isSuccess, Dictionary<string, object> _data) =>
        {
            if (_isSuccess)
            {
                List<object> list = (List<object>)_data["data"];
                TwitchyDebug.UpdateList("GetTeamRanking:" + teamId, list);
                if(list.Count > 0)
                {
                    teamRankingRecords[teamId] = (Dictionary<string, object>)list[0];
                    callback(_isSuccess, (Dictionary<string, object>)list[0]);
                }
                else
                {
                    callback(_isSuccess, null);
                }
                TwitchyDebug.UpdateDictionary("GetTeamRanking:" + teamId, _data);
            }
            else
            {
                var popup = PopupController.AddErrorConfirmPopup(_data);
                popup.onResponded = (PopupPanel.ResponseEnum _response) =>
                {
                    if (_response == PopupPanel.ResponseEnum.Yes)
                    {
                        GetTeamRanking(teamId, callback);
                    }
                    else
                    {                        
                        callback(false, null);
                        MainUIController.Instance.MoveToAction("RESTART");
                    }
                };
            }
        });
    }



    /// <summary>
    /// Shared across all event ids in teamLeaderboardRecord, like the other leaderboard timestamps.
    /// </summary>
    private DateTime lastUpdateTeamLeaderboardTime;

    /// <summary>
    /// Like GetLeaderboard but for teams, with update forcing a fetch. The server call takes no
    /// event id, so eventId only chooses the cache slot the table is stored under.
    /// </summary>
    public void GetTeamLeaderboard(string eventId, Action<bool, List<object>> callback, bool update = false)
    {
        bool needUpdate = update;
        if (!needUpdate)
        {
            if (teamLeaderboardRecord == null || !teamLeaderboardRecord.ContainsKey(eventId))
            {
                needUpdate = true;
            }
            else
            {
                double dt = (DateTime.UtcNow - lastUpdateTeamLeaderboardTime).TotalSeconds;
                if (dt > leaderboardExpiredLimit)
                {
                    needUpdate = true;
                }
            }
        }
        if (needUpdate)
        {
            if (teamLeaderboardRecord == null)
            {
                teamLeaderboardRecord = new Dictionary<string, List<object>>();
            }

            ServerCommManager.GetTeamRankingTable((bool _isSuccess, Dictionary<string, object> _data) =>
            {
                if (_isSuccess)
                {
                    List<object> teamlist = (List<object>)_data["data"];

                    TwitchyDebug.UpdateDictionary("GetTeamRankingTable ", _data);
                    teamLeaderboardRecord[eventId] = teamlist;
                    lastUpdateTeamLeaderboardTime = DateTime.UtcNow;
                    callback(_isSuccess, teamlist);
                }
                else
                {
                    var popup = PopupController.AddErrorConfirmPopup(_data);
                    popup.onResponded = (PopupPanel.ResponseEnum _response) =>
                    {
                        if (_response == PopupPanel.ResponseEnum.Yes)
                        {
                            // needUpdate is true on this path, so the retry always fetches again
                            // instead of reading the cache.
                            GetTeamLeaderboard(eventId, callback, needUpdate);
                        }
                        else
                        {                            
                            callback(false, null);
                            MainUIController.Instance.MoveToAction("RESTART");
                        }
                    };
                }
            });
        }
        else
        {
            callback(true, teamLeaderboardRecord[eventId]);
        }
    }


    /// <summary>
    /// Member names are parsed from the "name" strings of rank entries in GetPvpBadge, and ordinals
    /// serve as indexes into pvpRankData in GetPVPBadgeName, GetPointString and GetPointPercent, so
    /// reordering members changes which rank entry each badge reads.
    /// </summary>
    public enum PVP_Badge
    {
        p1,
        p2,
        p3,
        p4,
        p5,
        p6,
        p7,
        p8,
        p9,
        p10,
        p11_20,
        p21_50,
        p51_100,
        p101_150,
        p151_200,
        p201_500,
        p501_1000,
        p1001_2000,
        p2001_4000,
        p4001_99999,
        nothing,
    }


    /// <summary>
    /// Same naming and ordinal use as PVP_Badge, against the time-attack rank table.
    /// </summary>
    public enum TA_Badge
    {
        ta1,
        ta2,
        ta3,
        ta4,
        ta5,
        ta6,
        ta7,
        ta8,
        ta9,
        ta10,
        ta11_20,
        ta21_50,
        ta51_100,
        ta101_150,
        ta151_200,
        ta201_500,
        ta501_1000,
        ta1001_2000,
        ta2001_4000,
        ta4001_99999,
        nothing
    }

    /// <summary>
    /// Same scheme for teams, indexing teamPvpRankData; it has fewer members than the other two
    /// badge enums.
    /// </summary>
    public enum Team_Badge
    {
        t1,
        t2,
        t3,
        t4,
        t5,
        t6,
        t7,
        t8,
        t9,
        t10,
        t11_20,
        t21_50,
        t51_100,
        t101_150,
        t151_200,
        t201_99999,
        nothing
    }

    /// <summary>
    /// Same rule as HasPvpEvent, applied to the current time-attack event id.
    /// </summary>
    public bool HasTimeAttackEvent
    {
        get
        {
            return timeAttackEventId != null && pvpEventData.Count > 0 && pvpEventData.ContainsKey(timeAttackEventId);
        }
    }

    public string GetTimeAttackEventId()
    {
        return timeAttackEventId;
    }
    public string GetCurrentTimeAttackStageId()
    {
        Dictionary<string, object> evDict = GetCurrentTimeAttackEventData();
        if (evDict == null || !evDict.ContainsKey("eventData"))
        {
            return null;
        }
        Dictionary<string, object> evData = (Dictionary<string, object>)evDict["eventData"];
        if (evData == null || !evData.ContainsKey("stageId"))
        {
            return null;
        }
        return (string)evData["stageId"];
    }

    /// <summary>
    /// Time-attack stages come from the same stage table as PVP ones, through GetPvpStage.
    /// </summary>
    public Dictionary<string, object> GetCurrentTimeAttackStageData()
    {
        string stageId = GetCurrentTimeAttackStageId();
        if (string.IsNullOrEmpty(stageId))
        {
            return null;
        }
        return GetPvpStage(stageId);
    }

    public Dictionary<string, object> GetCurrentTimeAttackEventData()
    {
        return GetEventData(GetTimeAttackEventId());
    }

    private string timeAttackEventId;


    private List<object> timeAttackRankData;

    public List<object> GetCurrentTimeAttackRankData()
    {
        return timeAttackRankData;
    }

    /// <summary>
    /// Makes this the current time-attack event, stored in the same dictionary as PVP events;
    /// unlike UpdatePvpActivation it leaves ticketRound alone, and reversing in place also reverses
    /// the list inside dict.
    /// </summary>
    public void UpdateTimeAttackActivation(Dictionary<string, object> dict)
    {
        if (pvpEventData == null)
        {
            pvpEventData = new Dictionary<string, Dictionary<string, object>>();
        }
        
        timeAttackEventId = (string)dict["eventId"];

        pvpEventData[timeAttackEventId] = dict;

        Dictionary<string, object> eventData = (Dictionary<string, object>)dict["eventData"];

        timeAttackRankData = (List<object>)eventData["ranks"];
        timeAttackRankData.Reverse();
    }

    /// <summary>
    /// Returns the badge of the first reversed rank entry whose range matches, or nothing when no
    /// table is loaded, points are zero or no entry matches; entry order therefore decides between
    /// overlapping ranges.
    /// </summary>
    public PVP_Badge GetPvpBadge(int rank, int total, int rankingPts)
    {
        if (pvpRankData == null || rankingPts == 0)
        {
            return PVP_Badge.nothing;
        }

        for (int i = 0; i < pvpRankData.Count; ++i)
        {
            Dictionary<string, object> data = (Dictionary<string, object>)pvpRankData[i];
            string type = (string)data["type"];
            int lo = Convert.ToInt32(data["lo"]);
            int hi = Convert.ToInt32(data["hi"]);
            string name = (string)data["name"];            

            // Points use a half-open range [lo, hi); e.g. 150 points match lo 100, hi 200.
            if (type == "points")
            {
                if (rankingPts >= lo && rankingPts < hi)
                {
                    return Util.ParseTo<PVP_Badge>(name, true);
                }
            }
            else if (type == "percent")
            {
                // Percent ranges run downward, lo being the upper bound and hi the lower. Example:
                // rank 30 of 1000 gives 3.0, which matches lo 5, hi 1 since 3 <= 5 and 3 > 1. A
                // total of 0 makes per infinite or NaN, which matches nothing.
                float per = (float)rank / (float)total * 100;
                if (per <= lo && per > hi)
                {
                    return Util.ParseTo<PVP_Badge>(name, true);
                }
            }
            else if (type == "rankrange")
            {
                // Half-open rank range; e.g. lo 11, hi 21 covers ranks 11 to 20.
                if (rank >= lo && rank < hi)
                {
                    return Util.ParseTo<PVP_Badge>(name, true);
                }
            }
            else if (type == "rank")
            {
                // Exact-rank entries compare the rank with hi.
                if (rank == hi)
                {
                    return Util.ParseTo<PVP_Badge>(name, true);
                }
            }
        }
        
        return PVP_Badge.nothing;

    }

    /// <summary>
    /// Looks up the rank entry at the badge's ordinal and formats by its type: points and percent
    /// badges use the localized badge name, while ranges and single ranks fill the RANKRANGE_NO or
    /// RANK_NO pattern with the bounds. Unknown types give an empty string.
    /// </summary>
    public string GetPVPBadgeName(PVP_Badge badge)
    {
        Dictionary<string, object> data = (Dictionary<string, object>)(pvpRankData[(int)badge]);
        string type = (string)data["type"];
        int lo = Convert.ToInt32(data["lo"]);
        int hi = Convert.ToInt32(data["hi"]);

        if (type == "points")
        {
            return TwitchyDynamicLocalizer.Get(Util.GetName(badge));
        }
        else if (type == "percent")
        {
            return TwitchyDynamicLocalizer.Get(Util.GetName(badge));
        }
        else if (type == "rankrange")
        {
            return string.Format(TwitchyDynamicLocalizer.Get("RANKRANGE_NO"), lo, hi);
        }
        else if (type == "rank")
        {
            return string.Format(TwitchyDynamicLocalizer.Get("RANK_NO"), lo);
        }

        return string.Empty;
    }

    /// <summary>
    /// Progress text for the player's badge: points show progress within the band, e.g. 150 in
    /// [100, 200) gives "50/100"; percent shows rank over total with three decimals; rankrange
    /// shows the bounds; rank shows the localized badge name.
    /// </summary>
    public string GetPointString(int rankingPts, int rank, int total)
    {
        PVP_Badge badge = GetPvpBadge(rank, total, rankingPts);
        Dictionary<string, object> data = (Dictionary<string, object>)(pvpRankData[(int)badge]);
        string type = (string)data["type"];
        int lo = Convert.ToInt32(data["lo"]);
        int hi = Convert.ToInt32(data["hi"]);

        string t = string.Empty;
        if (type == "points")
        {
            t += (rankingPts - lo) + "/" + (hi - lo);
        }
        else if (type == "percent")
        {
            // Scaling by 100000, rounding, then dividing by 1000 keeps three decimals: rank 7 of
            // 300 gives 2333.33, rounded to 2333, shown as "2.333%".
            t += Mathf.Round((float)rank / total * 100000) / 1000 + "%";
        }
        else if (type == "rankrange")
        {
            t = "NO. " + lo + "-" + hi;
        }
        else if (type == "rank")
        {
            t = TwitchyDynamicLocalizer.Get(Util.GetName(badge));
        }

        return t;
    }

    /// <summary>
    /// Fraction for a progress bar: points give (pts - lo) / (hi - lo), e.g. 150 in [100, 200)
    /// gives 0.5; percent gives rank / total as a fraction, not times 100; rank, rankrange and
    /// unknown types stay 1.
    /// </summary>
    public float GetPointPercent(int rankingPts, int rank, int total)
    {
        PVP_Badge badge = GetPvpBadge(rank, total, rankingPts);
        Dictionary<string, object> data = (Dictionary<string, object>)(pvpRankData[(int)badge]);
        string type = (string)data["type"];
        int lo = Convert.ToInt32(data["lo"]);
        int hi = Convert.ToInt32(data["hi"]);

        float progress = 1;
        if (type == "points")
        {
            progress = (float)(rankingPts - lo) / (float)(hi - lo);
        }
        else if (type == "percent")
        {
            progress = (float)rank / (float)total;
        }
        else if (type == "rank" || type == "rankrange")
        {
            progress = 1;
        }

        return progress;
    }


    /// <summary>
    /// Same matching rules and zero-points check as GetPvpBadge, over the reversed team rank table.
    /// </summary>
    public Team_Badge GetTeamBadge(int rank, int total, int rankingPts)
    {

        if (teamPvpRankData == null || rankingPts == 0)
        {
            return Team_Badge.nothing;
        }

        for (int i = 0; i < teamPvpRankData.Count; ++i)
        {
            Dictionary<string, object> data = (Dictionary<string, object>)teamPvpRankData[i];
            string type = (string)data["type"];
            int lo = Convert.ToInt32(data["lo"]);
            int hi = Convert.ToInt32(data["hi"]);
            string name = (string)data["name"];

            if (type == "points")
            {
                if (rankingPts >= lo && rankingPts < hi)
                {
                    return Util.ParseTo<Team_Badge>(name, true);
                }
            }
            else if (type == "percent")
            {
                float per = (float)rank / (float)total * 100;
                if (per <= lo && per > hi)
                {
                    return Util.ParseTo<Team_Badge>(name, true);
                }
            }
            else if (type == "rankrange")
            {
                if (rank >= lo && rank < hi)
                {
                    return Util.ParseTo<Team_Badge>(name, true);
                }
            }
            else if (type == "rank")
            {
                if (rank == hi)
                {
                    return Util.ParseTo<Team_Badge>(name, true);
                }
            }
        }
        
        return Team_Badge.nothing;
    }

    /// <summary>
    /// Same formatting as GetPVPBadgeName, indexing teamPvpRankData by the team badge ordinal.
    /// </summary>
    public string GetTeamBadgeName(Team_Badge badge)
    {
        Dictionary<string, object> data = (Dictionary<string, object>)teamPvpRankData[(int)badge];
        string type = (string)data["type"];
        int lo = Convert.ToInt32(data["lo"]);
        int hi = Convert.ToInt32(data["hi"]);

        if (type == "points")
        {
            return TwitchyDynamicLocalizer.Get(Util.GetName(badge));
        }
        else if (type == "percent")
        {
            return TwitchyDynamicLocalizer.Get(Util.GetName(badge));
        }
        else if (type == "rankrange")
        {
            return string.Format(TwitchyDynamicLocalizer.Get("RANKRANGE_NO"), lo, hi);
        }
        else if (type == "rank")
        {
            return string.Format(TwitchyDynamicLocalizer.Get("RANK_NO"), lo);
        }

        return string.Empty;
    }


    /// <summary>
    /// Same range rules as GetPvpBadge but without the zero-points check, so rank-based entries can
    /// match a player with no points.
    /// </summary>
    public TA_Badge GetTaBadge(int rank, int total, int rankingPts)
    {

        if (timeAttackRankData == null)
        {
            return TA_Badge.nothing;
        }

        for (int i = 0; i < timeAttackRankData.Count; ++i)
        {
            Dictionary<string, object> data = (Dictionary<string, object>)timeAttackRankData[i];
            string type = (string)data["type"];
            int lo = Convert.ToInt32(data["lo"]);
            int hi = Convert.ToInt32(data["hi"]);
            string name = (string)data["name"];

            if (type == "rankrange")
            {
                if (rank >= lo && rank < hi)
                {
                    return Util.ParseTo<TA_Badge>(name, true);
                }
            }
            else if (type == "percent")
            {
                float per = (float)rank / (float)total * 100;
                if (per <= lo && per > hi)
                {
                    return Util.ParseTo<TA_Badge>(name, true);
                }
            }
            else if (type == "points")
            {
                if (rankingPts >= lo && rankingPts < hi)
                {
                    return Util.ParseTo<TA_Badge>(name, true);
                }
            }
            else if (type == "rank")
            {
                if (rank == hi)
                {
                    return Util.ParseTo<TA_Badge>(name, true);
                }
            }
        }
        
        return TA_Badge.nothing;
    }


    /// <summary>
    /// Same formatting as GetPVPBadgeName, indexing timeAttackRankData by the time-attack badge
    /// ordinal.
    /// </summary>
    public string GetTABadgeName(TA_Badge badge)
    {
        Dictionary<string, object> data = (Dictionary<string, object>)(timeAttackRankData[(int)badge]);
        string type = (string)data["type"];
        int lo = Convert.ToInt32(data["lo"]);
        int hi = Convert.ToInt32(data["hi"]);

        if (type == "points")
        {
            return TwitchyDynamicLocalizer.Get(Util.GetName(badge));
        }
        else if (type == "percent")
        {
            return TwitchyDynamicLocalizer.Get(Util.GetName(badge));
        }
        else if (type == "rankrange")
        {
            return string.Format(TwitchyDynamicLocalizer.Get("RANKRANGE_NO"), lo, hi);
        }
        else if (type == "rank")
        {
            return string.Format(TwitchyDynamicLocalizer.Get("RANK_NO"), lo);
        }

        return string.Empty;
    }
}
