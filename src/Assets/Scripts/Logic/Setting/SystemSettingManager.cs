/*
 * Parses a system-setting JSON string into four lookups and answers queries against them: features
 * unlocked now, features with a pending unlock value, banner lists and level-lock entries. Before
 * Initialize runs, the queries return false, a time one year ahead, level -1 with cost 0 and
 * coins, or an empty list. When the serialized functionTest flag is set, both unlock queries
 * ignore the parsed data and answer from testValue instead.
 */
using MiniJSON;
using System;
using System.Collections.Generic;
using UnityEngine;

public class SystemSettingManager : MonoBehaviour
{
    public bool FunctionTest
    {
        get { return functionTest; }
        set { functionTest = value; }
    }
    public bool TestValue
    {
        get { return testValue; }
        set { testValue = value; }
    }
    public HashSet<string> FunctionUnlock { get { return _functionUnlock; } }
    public Dictionary<string, object> FunctionUnlockTime { get { return _functionUnlockTime; } }

    public Dictionary<string, object> BannerData { get { return _bannerData; } }
    public Dictionary<string, object> LevelLockData { get { return _levelLockData; } }

    private bool _initialized = false;
    private HashSet<string> _functionUnlock;
    private Dictionary<string, object> _functionUnlockTime;
    private Dictionary<string, object> _bannerData;
    private Dictionary<string, object> _levelLockData;

    [SerializeField]
    private bool functionTest;
    [SerializeField]
    private string testBannerData;

    [SerializeField]
    private bool testValue;

    public bool IsInitialized { get { return _initialized; } }

    public void Initialize(string systemSettingJson)
    {
        // The flag is set before parsing, so IsInitialized reads true even if LoadSystemSetting
        // throws part way through.
        _initialized = true;

        LoadSystemSetting(systemSettingJson);
    }

    private void LoadSystemSetting(string systemSettingJson)
    {
        // Both unlock collections are rebuilt on every call, so a repeated Initialize drops
        // earlier unlocks. Banner and level-lock data are only replaced when their keys are
        // present, so otherwise they keep earlier values.
        _functionUnlock = new HashSet<string>();
        _functionUnlockTime = new Dictionary<string, object>();

        Dictionary<string, object> settingDict = MiniJsonTools.JsonToDictionary(systemSettingJson);

        #region debug
        TwitchyDebug.UpdateDictionary("settingDict", settingDict);
        #endregion

        // Each FunctionLock entry maps a feature name to an object whose "unlock" value is
        // compared as lowercased text. "True" goes to the unlocked set, "false" is dropped, and
        // any other value, such as a date string, is kept for GetFunctionUnlockTime. An entry
        // without "unlock" throws KeyNotFoundException.
        if (settingDict.ContainsKey("FunctionLock"))
        {
            Dictionary<string, object> temp = (Dictionary<string, object>)settingDict["FunctionLock"];
            foreach (var keyValue in temp)
            {
                Dictionary<string, object> subTemp = (Dictionary<string, object>)keyValue.Value;
                if (subTemp["unlock"].ToString().ToLower() == "true")
                {
                    _functionUnlock.Add(keyValue.Key);
                }
                else if (subTemp["unlock"].ToString().ToLower() != "false")
                {
                    _functionUnlockTime[keyValue.Key] = subTemp["unlock"];
                }
            }
        }

        if (settingDict.ContainsKey("Banners"))
        {
            _bannerData = (Dictionary<string, object>)settingDict["Banners"];
        }

        if (settingDict.ContainsKey("LevelLock"))
        {
            _levelLockData = (Dictionary<string, object>)settingDict["LevelLock"];
        }
    }

    public bool CheckFunctionUnlock(string functionName)
    {
        if (functionTest)
        {
            return testValue;
        }
        if (_functionUnlock == null) return false;
        return _functionUnlock.Contains(functionName);
    }

    public DateTime GetFunctionUnlockTime(string functionName)
    {
        if (functionTest)
        {
            // With testValue true the function counts as unlocking now; with false it unlocks one
            // year from the current UTC time.
            return testValue ? DateTime.UtcNow : DateTime.UtcNow.AddYears(1);
        }
        // Names stored as "true" or "false" never reach this table, so they also get the
        // one-year-ahead result.
        if (_functionUnlockTime == null || !_functionUnlockTime.ContainsKey(functionName)) return DateTime.UtcNow.AddYears(1);
        // DateTime.Parse uses the current culture and throws FormatException if the stored value
        // is not a date.
        return DateTime.Parse(_functionUnlockTime[functionName].ToString());
    }

    /// <summary>
    /// Returns true with the entry's level, cost and currency when functionName is in LevelLock.
    /// Otherwise it returns false with level -1, cost 0 and coins. Convert.ToInt32 accepts
    /// whichever numeric type the JSON parser produced, and a missing field throws.
    /// </summary>
    public bool GetUnlockLevelAndCost(string functionName, out int level, out int cost, out StoreDataManager.Currency currency)
    {
        if (_levelLockData != null && _levelLockData.ContainsKey(functionName))
        {
            Dictionary<string, object> lockData = (Dictionary<string, object>)_levelLockData[functionName];
            level = Convert.ToInt32(lockData["level"]);
            currency = Util.ParseTo<StoreDataManager.Currency>(lockData["currency"].ToString());
            cost = Convert.ToInt32(lockData["cost"]);
            return true;
        }
        level = -1;
        cost = 0;
        currency = StoreDataManager.Currency.coins;
        return false;
    }

    /// <summary>
    /// Each Banners key holds a list of banner objects. Only those whose "language" text equals
    /// language exactly (case-sensitive) are returned, in list order. An unknown key or absent
    /// banner data gives a new empty list, and an entry without "language" throws.
    /// </summary>
    public List<Dictionary<string, object>> GetBanners(string key, string language)
    {
        if (BannerData == null) return new List<Dictionary<string, object>>();
        if (!BannerData.ContainsKey(key)) return new List<Dictionary<string, object>>();
        var rtnDict = new List<Dictionary<string, object>>();
        var list = (List<object>)BannerData[key];
        for(int i=0; i<list.Count; ++i)
        {
            var bData = (Dictionary<string, object>)list[i];
            if (bData["language"].ToString() == language) rtnDict.Add(bData);
        }
        return rtnDict;
    }
}
