/*
 * Keeps small pieces of per-device state in PlayerPrefs under the fixed keys below. Dictionaries
 * and string lists go through MiniJSON text, times go as tick counts, and a few values go as plain
 * strings or ints. Every method is static, and the only field besides the key constants is the
 * static option cache. Most public setters flush with PlayerPrefs.Save themselves, while the
 * new-part, read-mail and checked-offer marks wait for their own save call. Missing keys read back
 * as defaults such as null, an empty string, -1, 0 or a zero DateTime.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The game's local save: what the device keeps between runs (account, downloads, options, marks on parts and mails).
/// Values live in PlayerPrefs as JSON; the Add/Remove calls change them in memory and the Save calls write them out.
/// </summary>
public class GameLocalSaveManager : MonoBehaviour {

    /// <summary>
    /// GetOptionData fills a default for each of these three members when its entry is missing.
    /// </summary>
    public enum OptionKey {
        BGMVolume,
        SFXVolume,
        SKIP_DIALOG
    }

    public enum LocalUIDataKey {
        PartsFilter
    }

    /// <summary>
    /// These strings are the keys on the device; changing one strands whatever was saved under the
    /// old string.
    /// </summary>
    const string credentialKey      = "PlayerCredential";
    const string facebookKey        = "FacebookAccess";
    const string betaKey            = "BetaKey";
    const string betaRsvKey         = "BetaRsvKey";
    const string updateHistoryKey   = "UpdateHistory";
    const string ticketRecordKey    = "TicketRecord";
    const string localDataKey       = "PlayerLocalData";
    const string localUIDataKey     = "PlayerLocalUIData";
    const string optionKey          = "OptionData";
    const string tutorialStepKey    = "TutorialStep";
    const string friendCodeKey      = "FriendCode";
    const string newPartsKey        = "NewParts";
    const string lockedPartsKey     = "LockedParts";
    const string readMailsKey       = "ReadMails";
    const string checkedOffersKey   = "CheckedOffers";
    const string emblemVersionKey   = "EmblemVersion";
    const string emblemClearKey     = "EmblemClearTime";
    const string rateTimeKey        = "RateTime";
    const string nextRateTimeKey    = "NextRateTime";
    const string sortTypeKey        = "SortType";
    const string raceRecordKey      = "RaceRecord";

    // STORAGE

    static Dictionary<string, object> LoadDict(string key) {
        // Null when the key is missing or holds an empty string; callers either check for null or
        // substitute a new dictionary.
        string json = PlayerPrefs.GetString(key, string.Empty);
        if (string.IsNullOrEmpty(json)) {
            return null;
        }
        return MiniJsonTools.JsonToDictionary(json);
    }

    /// <summary>
    /// Only sets the value; the callers flush it with PlayerPrefs.Save.
    /// </summary>
    static void SaveDict(string key, Dictionary<string, object> dict) {
        PlayerPrefs.SetString(key, MiniJsonTools.ToJson(dict));
    }

    static List<string> LoadList(string key) {
        List<string> list = new List<string>();
        // A missing key reads as an empty array. Text that isn't a JSON array gives an empty list,
        // and each item is turned into a string, so a saved number comes back as its text.
        List<object> saved = MiniJSON.Json.Deserialize(PlayerPrefs.GetString(key, "[]")) as List<object>;
        if (saved != null) {
            foreach (object item in saved) {
                list.Add(Convert.ToString(item));
            }
        }
        return list;
    }

    static void SaveList(string key, List<string> list) {
        PlayerPrefs.SetString(key, MiniJsonTools.ToJson(list));
    }

    /// <summary>
    /// Loads, appends and rewrites the whole list, and only when the id is new, so this call adds
    /// no duplicate; it does not flush.
    /// </summary>
    static void AddToList(string key, string id) {
        List<string> list = LoadList(key);
        if (!list.Contains(id)) {
            list.Add(id);
            SaveList(key, list);
        }
    }

    static void RemoveFromList(string key, string id) {
        List<string> list = LoadList(key);
        // Nothing is written when the id is absent.
        if (list.Remove(id)) {
            SaveList(key, list);
        }
    }

    static void SaveTime(string key, DateTime time) {
        // Only the ticks are stored, not the DateTime Kind, and the value is flushed at once.
        PlayerPrefs.SetString(key, time.Ticks.ToString());
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Ticks are read back labelled as UTC, whatever kind was saved; a missing or unparsable value
    /// gives new DateTime(), which is zero ticks.
    /// </summary>
    static DateTime LoadTime(string key) {
        long ticks;
        if (long.TryParse(PlayerPrefs.GetString(key, string.Empty), out ticks)) {
            return new DateTime(ticks, DateTimeKind.Utc);
        }
        return new DateTime();
    }

    // ACCOUNT

    public static void SetPlayerCredential(string playerId, string secret) {
        // Replaces any earlier credential and flushes immediately.
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict["playerId"] = playerId;
        dict["secret"] = secret;
        SaveDict(credentialKey, dict);
        PlayerPrefs.Save();
    }

    public static Dictionary<string, object> GetPlayerCredential() {
        return LoadDict(credentialKey);
    }

    /// <summary>
    /// True whenever LoadDict returns a dictionary, so it reports that something is stored, not
    /// that both fields are filled.
    /// </summary>
    public static bool HasPlayerCredential() {
        return GetPlayerCredential() != null;
    }

    public static void SetFacebookAccess(string userId, string accessToken) {
        // Kept under its own key, so it can be dropped alone by the remove below while the player
        // credential stays.
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict["UserId"] = userId;
        dict["AccessToken"] = accessToken;
        SaveDict(facebookKey, dict);
        PlayerPrefs.Save();
    }

    public static Dictionary<string, object> GetFacebookAccess() {
        return LoadDict(facebookKey);
    }

    public static bool HasFacebookAccess() {
        return GetFacebookAccess() != null;
    }

    public static void RemoveFacebookAccess() {
        PlayerPrefs.DeleteKey(facebookKey);
        PlayerPrefs.Save();
    }

    public static void SaveBetaKey(string key, string rsvKey) {
        // Both values are written and flushed together; the loaders return an empty string when
        // nothing was saved.
        PlayerPrefs.SetString(betaKey, key);
        PlayerPrefs.SetString(betaRsvKey, rsvKey);
        PlayerPrefs.Save();
    }

    public static string LoadBetaKey() {
        return PlayerPrefs.GetString(betaKey, string.Empty);
    }

    public static string LoadBetaRsvKey() {
        return PlayerPrefs.GetString(betaRsvKey, string.Empty);
    }

    public static void SaveFriendCode(string code) {
        PlayerPrefs.SetString(friendCodeKey, code);
        PlayerPrefs.Save();
    }

    public static string LoadFriendCode() {
        return PlayerPrefs.GetString(friendCodeKey, string.Empty);
    }

    /// <summary>
    /// Forgets everything that belongs to the signed-in player, so that another account can sign in on this device.
    /// </summary>
    public static void RemoveAccountRelatedData() {
        // Fourteen keys are dropped. Download history, emblem versions and clear time, options,
        // rating times and PlayerLocalData survive an account change, but the local UI data does
        // not.
        string[] keys = { credentialKey, facebookKey, betaKey, betaRsvKey, friendCodeKey, tutorialStepKey, newPartsKey, lockedPartsKey,
            readMailsKey, checkedOffersKey, ticketRecordKey, raceRecordKey, sortTypeKey, localUIDataKey };
        foreach (string key in keys) {
            PlayerPrefs.DeleteKey(key);
        }
        PlayerPrefs.Save();
    }

    // DOWNLOAD

    public static Dictionary<string, object> GetUpdateHistory() {
        Dictionary<string, object> history = LoadDict(updateHistoryKey);
        // Never null: an absent history reads as a new empty dictionary, which is stored only once
        // AddUpdateHistory runs.
        return history ?? new Dictionary<string, object>();
    }

    /// <summary>
    /// Returns -1 when the key was never recorded, so it compares below any saved version of 0 or
    /// more; Convert.ToInt32 takes whatever numeric type the JSON reader produced.
    /// </summary>
    public static int GetUpdateHistory(string key) {
        Dictionary<string, object> history = GetUpdateHistory();
        if (history.ContainsKey(key)) {
            return Convert.ToInt32(history[key]);
        }
        return -1;
    }

    public static void AddUpdateHistory(string key, int version) {
        // Read-modify-write of the whole history: other keys are kept and this one is overwritten.
        Dictionary<string, object> history = GetUpdateHistory();
        history[key] = version;
        SaveDict(updateHistoryKey, history);
        PlayerPrefs.Save();
    }

    public static void RemoveUpdateHistory() {
        PlayerPrefs.DeleteKey(updateHistoryKey);
        PlayerPrefs.Save();
    }

    public static void RemoveTicketRecord() {
        PlayerPrefs.DeleteKey(ticketRecordKey);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Same -1 default as GetUpdateHistory, for emblem ids.
    /// </summary>
    public static int GetEmblemVersion(string id) {
        Dictionary<string, object> versions = LoadDict(emblemVersionKey);
        if (versions != null && versions.ContainsKey(id)) {
            return Convert.ToInt32(versions[id]);
        }
        return -1;
    }

    public static void AddEmblemVersion(string id, int version) {
        Dictionary<string, object> versions = LoadDict(emblemVersionKey) ?? new Dictionary<string, object>();
        versions[id] = version;
        SaveDict(emblemVersionKey, versions);
        PlayerPrefs.Save();
    }

    public static void RemoveEmblemVersion() {
        PlayerPrefs.DeleteKey(emblemVersionKey);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Stores the current UTC time; GetEmblemClearTime returns a zero DateTime until this has run
    /// once.
    /// </summary>
    public static void SaveEmblemClearTime() {
        SaveTime(emblemClearKey, DateTime.UtcNow);
    }

    public static DateTime GetEmblemClearTime() {
        return LoadTime(emblemClearKey);
    }

    // PLAYER LOCAL DATA

    public static void SavePlayerLocalData(string key, string value) {
        // Values are kept as strings in one dictionary shared by every key.
        Dictionary<string, object> dict = LoadDict(localDataKey) ?? new Dictionary<string, object>();
        dict[key] = value;
        SaveDict(localDataKey, dict);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// A missing key and a saved empty string both read as an empty string.
    /// </summary>
    public static string GetPlayerLocalData(string key) {
        Dictionary<string, object> dict = LoadDict(localDataKey);
        if (dict != null && dict.ContainsKey(key)) {
            return Convert.ToString(dict[key]);
        }
        return string.Empty;
    }

    /// <summary>
    /// Clears the UI data too, not only PlayerLocalData.
    /// </summary>
    public static void RemovePlayerLocalData() {
        PlayerPrefs.DeleteKey(localDataKey);
        PlayerPrefs.DeleteKey(localUIDataKey);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// The entry is keyed by Util.GetName(key); the result is null when it is missing or when the
    /// stored value isn't a dictionary.
    /// </summary>
    public static Dictionary<string, object> GetPlayerLocalUIData(LocalUIDataKey key) {
        Dictionary<string, object> dict = LoadDict(localUIDataKey);
        string name = Util.GetName(key);
        if (dict != null && dict.ContainsKey(name)) {
            return dict[name] as Dictionary<string, object>;
        }
        return null;
    }

    /// <summary>
    /// Replaces the whole entry for this key; the entries of other keys stay.
    /// </summary>
    public static void SetPlayerLocalUIData(LocalUIDataKey key, Dictionary<string, object> data) {
        Dictionary<string, object> dict = LoadDict(localUIDataKey) ?? new Dictionary<string, object>();
        dict[Util.GetName(key)] = data;
        SaveDict(localUIDataKey, dict);
        PlayerPrefs.Save();
    }

    public static Dictionary<string, object> GetOptionData() {
        // Defaults (both volumes 1, dialog skipping off) fill missing entries in memory only; they
        // reach storage only when SaveOptionData runs.
        Dictionary<string, object> dict = LoadDict(optionKey) ?? new Dictionary<string, object>();
        if (!dict.ContainsKey(Util.GetName(OptionKey.BGMVolume))) {
            dict[Util.GetName(OptionKey.BGMVolume)] = 1f;
        }
        if (!dict.ContainsKey(Util.GetName(OptionKey.SFXVolume))) {
            dict[Util.GetName(OptionKey.SFXVolume)] = 1f;
        }
        if (!dict.ContainsKey(Util.GetName(OptionKey.SKIP_DIALOG))) {
            dict[Util.GetName(OptionKey.SKIP_DIALOG)] = false;
        }
        // Each call replaces the cache with a fresh copy from storage. Unsaved edits to a
        // dictionary from an earlier call are then no longer what SaveOptionData writes.
        optionData = dict;
        return dict;
    }

    // The dictionary handed out by GetOptionData, which callers change and then save.
    static Dictionary<string, object> optionData;

    public static void SaveOptionData() {
        // Writes the cached dictionary; if GetOptionData never ran, it loads and saves the
        // defaults.
        SaveDict(optionKey, optionData ?? GetOptionData());
        PlayerPrefs.Save();
    }

    public static void SaveTutorialStep(int step) {
        PlayerPrefs.SetInt(tutorialStepKey, step);
        PlayerPrefs.Save();
    }

    public static int LoadTutorialStep() {
        // Returns 0 when no step was saved; a saved EnumTutorialStep.SkipAll is 61.
        return PlayerPrefs.GetInt(tutorialStepKey, 0);
    }

    public static void SaveRateTime(DateTime time) {
        // The caller's time is stored as it is; read back, it is labelled UTC.
        SaveTime(rateTimeKey, time);
    }

    public static DateTime LoadRateTime() {
        return LoadTime(rateTimeKey);
    }

    public static void SaveNextRateTime(DateTime time) {
        SaveTime(nextRateTimeKey, time);
    }

    public static DateTime LoadNextRateTime() {
        return LoadTime(nextRateTimeKey);
    }

    public static void SaveSortType(EditablePartTypeEnum type, string option, bool reverse) {
        // Keeps one entry per part type holding the sort option and direction; the entries of
        // other types are kept.
        Dictionary<string, object> dict = LoadDict(sortTypeKey) ?? new Dictionary<string, object>();
        Dictionary<string, object> sort = new Dictionary<string, object>();
        sort["type"] = option;
        sort["reverse"] = reverse;
        dict[Util.GetName(type)] = sort;
        SaveDict(sortTypeKey, dict);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Hands the saved sort of this part type (by level, not reversed, when none is saved) to the callback.
    /// </summary>
    public static void InitSortParts(EditablePartTypeEnum type, Action<string, bool> callback) {
        // The callback runs at once, before this returns; a saved entry is cast straight to a
        // string and a bool.
        Dictionary<string, object> dict = LoadDict(sortTypeKey);
        string name = Util.GetName(type);
        if (dict != null && dict.ContainsKey(name)) {
            Dictionary<string, object> sort = (Dictionary<string, object>)dict[name];
            callback((string)sort["type"], Convert.ToBoolean(sort["reverse"]));
        } else {
            callback("level", false);
        }
    }

    /// <summary>
    /// Returns the event's record dictionary, or a new empty one, also for a null eventId.
    /// </summary>
    public static Dictionary<string, object> GetRaceRecords(string eventId) {
        Dictionary<string, object> dict = LoadDict(raceRecordKey);
        if (eventId != null && dict != null && dict.ContainsKey(eventId)) {
            return (Dictionary<string, object>)dict[eventId];
        }
        return new Dictionary<string, object>();
    }

    /// <summary>
    /// Keeps the race as the event's last record, and as its best record when its time beats the best one.
    /// </summary>
    public static void SaveRaceRecord(string eventId, Dictionary<string, object> record) {
        // Storage is loaded twice, here and in GetRaceRecords; the records from the second load
        // replace the event's entry in the first.
        Dictionary<string, object> dict = LoadDict(raceRecordKey) ?? new Dictionary<string, object>();
        Dictionary<string, object> records = GetRaceRecords(eventId);
        records["lastRecord"] = record;
        // The lower time wins, and a tie keeps the old best. With a best time of 5230, a record of
        // 5100 replaces it and one of 5230 doesn't. An event's first record becomes its best.
        if (!records.ContainsKey("bestRecord")
            || Convert.ToInt32(record["time"]) < Convert.ToInt32(((Dictionary<string, object>)records["bestRecord"])["time"])) {
            records["bestRecord"] = record;
        }
        // eventId must not be null here, because the dictionary indexer throws on a null key.
        dict[eventId] = records;
        SaveDict(raceRecordKey, dict);
        PlayerPrefs.Save();
    }

    public static void SaveDebugLog(string text) {
        // The name carries the UTC time to the second, so two logs written within one second share
        // a file and File.WriteAllText keeps only the last.
        string path = Path.Combine(Application.persistentDataPath, "DebugLog_" + DateTime.UtcNow.ToString("yyyyMMdd_HHmmss") + ".txt");
        File.WriteAllText(path, text);
    }

    // PARTS

    public static List<string> LastNewParts {
        get {
            // Builds a fresh list from storage on every read; changing it saves nothing.
            return LoadList(newPartsKey);
        }
    }

    public static bool IsNewPart(string itemId) {
        return LoadList(newPartsKey).Contains(itemId);
    }

    public static void AddNewParts(string itemId) {
        // Not flushed here; SaveLastNewParts flushes after a batch.
        AddToList(newPartsKey, itemId);
    }

    public static void RemoveNewParts(string itemId) {
        RemoveFromList(newPartsKey, itemId);
    }

    public static void SaveLastNewParts() {
        // Only flushes; the list was already set by AddNewParts and RemoveNewParts.
        PlayerPrefs.Save();
    }

    public static bool IsPartLocked(string itemId) {
        return LoadList(lockedPartsKey).Contains(itemId);
    }

    public static void AddLockedPart(string itemId) {
        // Unlike the new-part marks, lock changes are flushed immediately.
        AddToList(lockedPartsKey, itemId);
        PlayerPrefs.Save();
    }

    public static void RemoveLockedPart(string itemId) {
        RemoveFromList(lockedPartsKey, itemId);
        PlayerPrefs.Save();
    }

    // MAIL

    public static bool IsMailRead(string msgId) {
        return LoadList(readMailsKey).Contains(msgId);
    }

    public static void AddReadMail(string msgId) {
        // Not flushed here; SaveReadMailsList does that.
        AddToList(readMailsKey, msgId);
    }

    public static void RemoveReadMail(string msgId) {
        RemoveFromList(readMailsKey, msgId);
    }

    public static void SaveReadMailsList() {
        PlayerPrefs.Save();
    }

    public static bool IsOfferChecked(string mailId) {
        return LoadList(checkedOffersKey).Contains(mailId);
    }

    public static void AddCheckedOffer(string mailId) {
        // Like read mails, this waits for SaveCheckedOffers to flush; RemoveAccountRelatedData is
        // what clears the list.
        AddToList(checkedOffersKey, mailId);
    }

    public static void SaveCheckedOffers() {
        PlayerPrefs.Save();
    }
}
