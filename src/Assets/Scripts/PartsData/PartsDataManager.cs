/*
 * Loads race, parts, mod and car-ability JSON once through Initialize and keeps them as
 * dictionaries and lookup tables for the rest of the game. The race data builds the level and
 * upgrade-cost tables that ExpToLevelData reads, and CreatePartsData uses that to turn a player
 * item dictionary plus the static part record into a typed PartsData. GetRaceCarData assembles
 * such parts, keyed by mount point, into a RaceCarData and checks each part's stored "sum" hash.
 * Static helpers map part-id prefixes and mount points to PartsType and supply the sort keys that
 * ComparePartData understands. Ability curves turn raw car values into grades.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;
using MiniJSON;
using Twitchy.Localization;



/// <summary>
/// パーツデータの管理クラス
/// Jsonデータを保持してパーツデータを取得/作成します
/// </summary>
public class PartsDataManager : MonoBehaviour
{
    /// <summary>
    /// Maps cumulative exp (curve time) to level (curve value); LoadLevelExpCurve replaces any
    /// serialized value.
    /// </summary>
    [SerializeField]
    AnimationCurve levelExpCurve = null;
    /// <summary>
    /// levelData[i] is the cumulative exp at which level i+1 starts, taken from the i-th
    /// "PartsLevel" entry.
    /// </summary>
    [SerializeField]
    int[] levelData = null;
    /// <summary>
    /// upgradeCostTable[i] is the "upgradeCost" of the i-th "PartsLevel" entry and is read by
    /// GetUpgradeCost with index level-1.
    /// </summary>
    [SerializeField]
    int[] upgradeCostTable = null;
    /// <summary>
    /// Key of the "RaceFactorSetting" entry that RaceStaticFactors reads; the entry must exist or
    /// the getter throws.
    /// </summary>
    [SerializeField]
    string raceStaticKey = "DEFAULT";

    /// <summary>
    /// Each value's integer is its index into carAbilityCurves, and array sizes are computed from
    /// DownForce, so DownForce must stay the last member.
    /// </summary>
    public enum CarAbility
    {
        Speed,
        Torque,
        Weight,
        AntiResiset,
        Stability,
        DownForce
    }

    public AnimationCurve[] engineCurves;
    /// <summary>
    /// One curve per CarAbility, indexed by its integer value, mapping a raw value (time) to a
    /// grade (value).
    /// </summary>
    public AnimationCurve[] carAbilityCurves;

    /// <summary>
    /// Part ids per type, in the order they appear in the parts JSON.
    /// </summary>
    Dictionary<PartsType, List<string>> _partsListDict = null;
    /// <summary>
    /// Part id to its static record across every type, so ids must be unique over all types.
    /// </summary>
    Dictionary<string, Dictionary<string, object>> _partsDataDict = null;
    /// <summary>
    /// The "Mod", "ModMaterials" and "Materials" sections of the mod JSON, stored as read.
    /// </summary>
    Dictionary<string, object> _modDataDict;
    Dictionary<string, object> _modMatDataDict;
    Dictionary<string, object> _matDataDict;
    /// <summary>
    /// "RaceFactorSetting", "BodyEditCost" and "ModCost" sections of the race JSON.
    /// </summary>
    Dictionary<string, object> _staticFactorDict;
    Dictionary<string, object> _bodyEditCost;
    Dictionary<string, object> _modCost;

    private bool _initialized = false;
    public bool IsInitialized { get { return _initialized; } }

    /// <summary>
    /// The race JSON needs "PartsLevel", "RaceFactorSetting", "BodyEditCost" and "ModCost", and the
    /// mod JSON needs "Mod", "ModMaterials" and "Materials". A null or empty ability JSON leaves
    /// carAbilityCurves as it was. The accessors that check IsInitialized return null until this
    /// has been called.
    /// </summary>
    public void Initialize(string partsData, string raceDataJson, string modJsonData, string abilityJsonData)
    {
        _initialized = true;
        SetupRaceData(raceDataJson);
        SetupPartsData(partsData);
        SetupModData(modJsonData);
        SetupCarAbilityCurves(abilityJsonData);
	}

    void SetupRaceData(string raceJson)
    {
        var tempRaceData = MiniJsonTools.JsonToDictionary(raceJson);

        LoadLevelExpCurve((List<object>)tempRaceData["PartsLevel"]);
        _staticFactorDict = (Dictionary<string, object>)tempRaceData["RaceFactorSetting"];

        _bodyEditCost = (Dictionary<string, object>)tempRaceData["BodyEditCost"];
        _modCost = (Dictionary<string, object>)tempRaceData["ModCost"];
    }

    /// <summary>
    /// Entry i gives level i+1, so the curve gets keys (exp, level): entries with exp 0, 100 and
    /// 300 add keys (0,1), (100,2) and (300,3).
    /// </summary>
    void LoadLevelExpCurve(List<object> tempLevel)
    {
        levelExpCurve = new AnimationCurve();
        levelData = new int[tempLevel.Count];
        upgradeCostTable = new int[tempLevel.Count];

        for (int i = 0; i < tempLevel.Count; i++)
        {
            var tempData = (Dictionary<string, object>)tempLevel[i];
            var level = i + 1;

            int exp = Convert.ToInt32(tempData["exp"]);
            levelData[i] = exp;
            levelExpCurve.AddKey(exp, level);

            int upgradeCost = Convert.ToInt32(tempData["upgradeCost"]);
            upgradeCostTable[i] = upgradeCost;
        }

        AnimationCurveUtility.SetCurveLinear(levelExpCurve);
    }

    /// <summary>
    /// Splits total exp into the level from the curve, the exp earned inside that level and that
    /// level's span. With thresholds [0,100,300] and currentExp 100, the curve returns 2, so level
    /// 2, exp 100-100 = 0 and maxExp 300-100 = 200. The cast truncates, so a value between two keys
    /// counts toward the lower level.
    /// </summary>
    public void ExpToLevelData(int currentExp, out int level, out int exp, out int maxExp)
    {
        level = (int)levelExpCurve.Evaluate(currentExp);
        maxExp = GetMaxExp(level);
        // Level 1 reports the raw total rather than subtracting levelData[0].
        if (level > 1)
        {
            exp = currentExp - levelData[level - 1];
        }
        else
        {
            exp = currentExp;
        }
    }

    /// <summary>
    /// Returns the exp from this level's threshold to the next one; at the top level, where level
    /// equals levelData.Length, there is no next threshold and it returns 0. Level must be at least
    /// 1 because levelData[level - 1] is read.
    /// </summary>
    public int GetMaxExp(int level)
    {
        if (level < levelData.Length)
            return levelData[level] - levelData[level - 1];
        return 0;
    }

    /// <summary>
    /// A new RaceStaticFactors is built on every read, from the entry chosen by raceStaticKey.
    /// </summary>
    public RaceStaticFactors RaceStaticFactors { get { return new RaceStaticFactors((Dictionary<string, object>)_staticFactorDict[raceStaticKey]); } }

    public Dictionary<string, object> BodyEditCost { get { return _bodyEditCost; } }

    public Dictionary<string, object> ModCost { get { return _modCost; } }

    /// <summary>
    /// count is the number of mods already applied, so the next one uses key count+1, clamped to
    /// the number of ModCost entries, whose keys are expected to be "1" to N. With 3 entries, count
    /// 4 and grade 2, this reads ModCost["3"]["rank2"].
    /// </summary>
    public int GetModCost(int count, int grade)
    {
        int useCount = count + 1;
        if (useCount > ModCost.Count)
            useCount = ModCost.Count;
        var tempCosts = (Dictionary<string, object>)ModCost[useCount.ToString()];
        var key = "rank" + grade;
        return Convert.ToInt32(tempCosts[key]);
    }

    /// <summary>
    /// Reads upgradeCostTable[level - 1]. Level 0 or below returns 0, and so does level equal to or
    /// above the table length: with 5 entries, level 3 returns upgradeCostTable[2] and level 5
    /// returns 0.
    /// </summary>
    public int GetUpgradeCost(int level)
    {
        if (level < upgradeCostTable.Length && level > 0)
            return upgradeCostTable[level - 1];
        return 0;
    }

    /// <summary>
    /// Every EditablePartTypeEnum value in declaration order except battery.
    /// </summary>
    public EditablePartTypeEnum[] GetEditablePartTypes()
    {
        var allTypeNames = new List<EditablePartTypeEnum>((EditablePartTypeEnum[])Enum.GetValues(typeof(EditablePartTypeEnum)));
        allTypeNames.Remove(EditablePartTypeEnum.battery);

        return allTypeNames.ToArray();
    }

    /// <summary>
    /// Must list the same members as GetEditablePartTypes, since battery is dropped here by its
    /// name string.
    /// </summary>
    public string[] GetEditablePartTypeNames()
    {
        var allTypeNames = new List<string>(Enum.GetNames(typeof(EditablePartTypeEnum)));
        allTypeNames.Remove("battery");

        return allTypeNames.ToArray();
    }

    /// <summary>
    /// The part type comes from the text before the first underscore: "tr_001" gives tire. An id
    /// with no underscore or an unknown prefix falls back to battery.
    /// </summary>
    public static PartsType GetPartsTypeByPartId(string partId)
    {
        int pos = partId.IndexOf('_');
        if (pos == -1)
        {
            return PartsType.battery;
        }

        string category = partId.Substring(0, pos);
        switch (category)
        {
            case "sh": return PartsType.body;
            case "c": return PartsType.chassis;
            case "m": return PartsType.motor;
            case "gr": return PartsType.gearset;
            case "wh": return PartsType.wheel;
            case "tr": return PartsType.tire;
			case "stf": return PartsType.frontstay;
            case "stm": return PartsType.midstay;
            case "str": return PartsType.rearstay;
            case "rr": return PartsType.roller;
        }

        return PartsType.battery;
    }

    // EditablePartTypeから対応するPartsTypeを得る
    // 設置できるパーツの数と、持っているパーツの数が違うのでこの形
    // バッテリーは編集用パーツでは入っていないので例外的に設定
    public static PartsType GetPartsTypeInMountPoint(EditablePartTypeEnum mountType)
    {
        // The three roller mount points share the single roller PartsType; a value not listed
        // falls back to body.
        switch (mountType)
        {
            case EditablePartTypeEnum.body: return PartsType.body;
            case EditablePartTypeEnum.chassis: return PartsType.chassis;
            case EditablePartTypeEnum.motor: return PartsType.motor;
            case EditablePartTypeEnum.gearset: return PartsType.gearset;
            case EditablePartTypeEnum.wheel: return PartsType.wheel;
            case EditablePartTypeEnum.tire: return PartsType.tire;
            case EditablePartTypeEnum.frontstay: return PartsType.frontstay;
            case EditablePartTypeEnum.midstay: return PartsType.midstay;
            case EditablePartTypeEnum.rearstay: return PartsType.rearstay;
            case EditablePartTypeEnum.frontroller:
            case EditablePartTypeEnum.midroller:
            case EditablePartTypeEnum.rearroller: return PartsType.roller;
            case EditablePartTypeEnum.battery: return PartsType.battery;
        }

        return PartsType.body;
    }

    /// <summary>
    /// Builds a fresh player item with defaults (unlocked, zero exp, empty item id, no slots),
    /// takes the type from the id prefix, and passes it to the dictionary overload.
    /// </summary>
    public PartsData CreatePartsData(string partId)
    {
        Dictionary<string, object> playerData = new Dictionary<string, object>();
        playerData["locked"] = false;
        playerData["exp"] = 0;
        playerData["itemId"] = string.Empty;
        playerData["slot"] = new List<object>();
        playerData["partId"] = partId;
        playerData["partType"] = Util.GetName(GetPartsTypeByPartId(partId));

        return CreatePartsData(playerData);
    }

    /// <summary>
    /// プレイヤーアイテムDictからパーツデータを作成
    /// </summary>
    /// <returns></returns>
    public PartsData CreatePartsData(Dictionary<string, object> playerData)
    {
        // The value under "partId" must be a string or the cast throws; null or empty gives null,
        // and callers such as GetRaceCarData skip it.
        string partId = (string)playerData["partId"];
        if (string.IsNullOrEmpty(partId))
        {
            return null;
        }

        int exp = Convert.ToInt32(playerData["exp"]);
        int l, e, m;
        // Level, exp in level and level span are worked out once here and handed to the part
        // constructor.
        ExpToLevelData(exp, out l, out e, out m);

        // The type comes from the item's "partType" string after lower-casing, not from the id
        // prefix.
        PartsType partType = playerData["partType"].ToString().ToLower().ParseTo<PartsType>();
        switch (partType)
        {
            case PartsType.body: return new BodyData(l, e, m, playerData, GetPartsDict(partId));
            case PartsType.chassis: return new ChassisData(l, e, m, playerData, GetPartsDict(partId));
            case PartsType.motor: return new MotorData(l, e, m, playerData, GetPartsDict(partId));
            case PartsType.gearset: return new GearsetData(l, e, m, playerData, GetPartsDict(partId));
            case PartsType.wheel: return new WheelData(l, e, m, playerData, GetPartsDict(partId));
            case PartsType.tire: return new TireData(l, e, m, playerData, GetPartsDict(partId));
            // Battery is built from static data alone and gets no level or player data.
            case PartsType.battery: return new BatteryData(GetPartsDict(partId));
            case PartsType.frontstay: return new FrontStayData(l, e, m, playerData, GetPartsDict(partId));
            case PartsType.midstay: return new MidStayData(l, e, m, playerData, GetPartsDict(partId));
            case PartsType.rearstay: return new RearStayData(l, e, m, playerData, GetPartsDict(partId));
            case PartsType.roller: return new RollerData(l, e, m, playerData, GetPartsDict(partId));
        }
        // Base PartsData for any parsed type that no case above handles.
        return new PartsData(l, e, m, playerData, GetPartsDict(partId));
    }

    /// <summary>
    /// プレイヤーアイテムDictからレース用の車データを作成
    /// </summary>
    public RaceCarData GetRaceCarData(Dictionary<string, object> carDict)
    {
        // Key "name", "carId", "powerups" and "shadow" set car fields. Any other key with a
        // dictionary value is treated as a part, and the key names its mount point. real starts
        // true and is ANDed with the sum check of every such part, including parts skipped later
        // because the mount point is undefined or the part id is empty.
        var data = new RaceCarData();
        data.partsDict = new Dictionary<EditablePartTypeEnum, PartsData>();
        data.powerups = new HashSet<PowerupsTypeEnum>();
        data.real = true;

        foreach (var keypair in carDict)
        {
            if (keypair.Key == "name")
            {
                data.Name = (string)keypair.Value;
            }
            else if (keypair.Key == "carId")
            {
                data.id = (string)keypair.Value;
            }
            else if (keypair.Key == "powerups")
            {
                var powerups = (List<object>)keypair.Value;
                foreach (var powerup in powerups)
                {
                    data.powerups.Add(((string)powerup).ParseTo<PowerupsTypeEnum>());
                }
            }
            else if(keypair.Key == "shadow")
            {
                data.shadow = Convert.ToBoolean(keypair.Value);
            }
            else
            {
                // Null and string values under other keys are passed over; any other
                // non-dictionary value would throw at the cast below.
                if(keypair.Value == null)
                {
                    continue;
                }
                if (keypair.Value.IsType<string>())
                {
                    continue;
                }
                
                var partDict = (Dictionary<string, object>)keypair.Value;
                data.real &= CheckPartSum(partDict);
                
                var editType = keypair.Key.ParseTo<EditablePartTypeEnum>(true);
                // The parsed mount point must be a defined enum member before it is used as a key.
                if (!Enum.IsDefined(typeof(EditablePartTypeEnum), editType))
                {
                    continue;
                }

                PartsData partsData = CreatePartsData(partDict);
                if (partsData == null)
                {
                    continue;
                }
                // Dictionary.Add throws if two keys resolve to the same mount point.
                data.partsDict.Add(editType, CreatePartsData(partDict));
            }
        }

        // Without a stored name, the car takes the localized text for its body part id; a car with
        // no body keeps an empty name.
        if(string.IsNullOrEmpty(data.Name) && data.partsDict.ContainsKey(EditablePartTypeEnum.body))
        {
            data.Name = TwitchyDynamicLocalizer.Get(data.partsDict[EditablePartTypeEnum.body].partsId);
        }

        return data;
    }

    /// <summary>
    /// Compares the stored "sum" as a string with GetPartSum over the same dictionary. A mismatch
    /// makes GetRaceCarData mark the car as not real.
    /// </summary>
    public bool CheckPartSum(Dictionary<string, object> partD)
    {
        if (partD.ContainsKey("sum"))
        {
            var s1 = partD["sum"].ToString();
            var s2 = GetPartSum(partD);
            bool check = s1 == s2;
            return check;
        }
        else
        {
            //締められていない場合 trueを返す
            return true;
        }
    }

    /// <summary>
    /// Adds every numeric value except "color" and hashes the total's text with Util.Md5Sum. For
    /// values 3, 1.5 and color 7 the total is 4.5, so the hash is of "4.5". double.ToString uses
    /// the current culture, so a stored sum only matches when it was made with the same formatting.
    /// </summary>
    static string GetPartSum(Dictionary<string, object> partD)
    {
        double sum = 0;
        
        for (int i = 0; i < partD.Count; ++i)
        {
            var key = partD.ElementAt(i).Key;
            if (key == "color")
            {
                continue;
            }

            var obj = partD.ElementAt(i).Value;
            var isNumber = obj.IsNumber();
            if(!isNumber)
            {
                continue;
            }
            sum += Convert.ToDouble(obj);
        }
        return Util.Md5Sum(sum.ToString());
    }

    // Json単体ファイルからパーツデータを作成
    public void SetupPartsData(string jsonData)
    {
        // Both tables are rebuilt from scratch, so calling again replaces all parts data.
        _partsDataDict = new Dictionary<string, Dictionary<string, object>>();
        _partsListDict = new Dictionary<PartsType, List<string>>();

        var dict = (Dictionary<string, object>)Json.Deserialize(jsonData);

        // Every PartsType name must be a top-level key in the JSON or the lookup throws.
        foreach (var key in Enum.GetNames(typeof(PartsType)))
        {
            var keyList = new List<string>();
            var typeDict = (Dictionary<string, object>)dict[key];
            for (int i = 0; i < typeDict.Count; i++)
            {
                var id = typeDict.ElementAt(i).Key;
                keyList.Add(id);
                var partDict = (Dictionary<string, object>)typeDict.ElementAt(i).Value;
                // Add throws if the same id appears under two types.
                _partsDataDict.Add(id, partDict);
            }
            _partsListDict.Add(key.ParseTo<PartsType>(), keyList);
        }
    }

    public Dictionary<string, object> StaticFactorDict
    {
        get
        {
            return _staticFactorDict;
        }
    }

    public Dictionary<string, Dictionary<string, object>> AllPartsDataDict
    {
        get
        {
            // Returns the live dictionary, not a copy, so changes by callers affect every later
            // lookup.
            return _initialized ? _partsDataDict : null;
        }
    }

    public Dictionary<PartsType, List<string>> AllPartsListDict
    {
        get
        {
            return _initialized ? _partsListDict : null;
        }
    }

    public List<string> GetPartsList(PartsType type)
    {
        // Throws KeyNotFoundException for a type missing from the table; null only before
        // Initialize.
        return _initialized ? _partsListDict[type] : null;
    }

    public bool HasPartsDict(string id)
    {
        // Not gated on IsInitialized, so it throws NullReferenceException before SetupPartsData
        // has run.
        return _partsDataDict.ContainsKey(id);
    }

    // パーツのデータ
    public Dictionary<string, object> GetPartsDict(string id)
    {
        // An unknown id gives a new empty dictionary, not null, so part constructors still get an
        // object; each call allocates a new one.
        if (_partsDataDict.ContainsKey(id))
            return _partsDataDict[id];
        else return new Dictionary<string, object>();
    }

    void SetupModData(string modJsonData)
    {
        var dict = (Dictionary<string, object>)Json.Deserialize(modJsonData);
        _modDataDict = (Dictionary<string, object>)dict["Mod"];
        _modMatDataDict = (Dictionary<string, object>)dict["ModMaterials"];
        _matDataDict = (Dictionary<string, object>)dict["Materials"];
    }

    /// <summary>
    /// Logic利用用Dict
    /// </summary>
    public Dictionary<string, object> AllModDataDict
    {
        get
        {
            return _initialized ? _modDataDict : null;
        }
    }

    public Dictionary<string, object> GetModData(string subType)
    {
        // Null both before Initialize and for an unknown sub type.
        if (_initialized && _modDataDict.ContainsKey(subType))
            return (Dictionary<string, object>)_modDataDict[subType];
        return null;
    }

    /// <summary>
    /// Logic利用用Dict
    /// </summary>
    public Dictionary<string, object> AllModMaterialDict
    {
        get
        {
            return _initialized ? _modMatDataDict : null;
        }
    }

    /// <summary>
    /// Logic利用用Dict
    /// </summary>
    public Dictionary<string, object> AllMaterialDataDict
    {
        get
        {
            return _initialized ? _matDataDict : null;
        }
    }

    public Dictionary<string, object> GetMaterialData(string matId)
    {
        // Unlike GetModData, an unknown matId throws KeyNotFoundException instead of returning
        // null.
        if (_initialized)
            return (Dictionary<string, object>)_matDataDict[matId];
        return null;
    }

    /// <summary>
    /// Finds the single "ModMaterials" entry whose "partType", "modSlotType" and "rank" match the
    /// part's type name, the slot type name and the part's grade; zero or several matches return
    /// null. The result lists the mounted mod material first with the "m0qty" amount, then the
    /// "matlist" entries, adding to the mounted entry when the material is the same and dropping
    /// zero quantities. With "matA" mounted, m0qty 2 and matlist [matA 3, matB 1, matC 0], the
    /// result is [{matA,5},{matB,1}].
    /// </summary>
    public List<object> FindModMaterialList(PartsData partData, ModSlotType mType)
    {
        if (_modMatDataDict == null)
            return null;

        var pTypeStr = Enum.GetName(typeof(PartsType), partData.type);
        var mTypeStr = Enum.GetName(typeof(ModSlotType), mType);

        var conditions = _modMatDataDict.Where(kvp =>
        {
            var temp = (Dictionary<string, object>)kvp.Value;
            if ((string)temp["partType"] == pTypeStr
                && (string)temp["modSlotType"] == mTypeStr
                && Convert.ToInt32(temp["rank"]) == partData.grade)
                return true;
            return false;
        });

        var list = conditions.ToList();
        // ToList never returns null, so only the count decides here.
        if (list == null || list.Count != 1)
            return null;

        var modMatdata = (Dictionary<string, object>)list[0].Value;

        //結果格納
        var results = new List<object>();
        string centralMatId = string.Empty;
        int centralQty = 0;

        //すでに装着されているパーツを予約する
        if (!string.IsNullOrEmpty(partData.modMatId))
        {
            centralMatId = partData.modMatId;
            centralQty = Convert.ToInt32(modMatdata["m0qty"]);
            // With "m0qty" 0 nothing is added and centralQty stays 0, which turns off the merge
            // branch below.
            if (!string.IsNullOrEmpty(centralMatId) && centralQty != 0)
            {
                var sMat = new Dictionary<string, object>();
                sMat["mat"] = centralMatId;
                sMat["qty"] = centralQty;
                results.Add(sMat);
            }
        }

        //流し込み
        var matlist = (List<object>)modMatdata["matlist"];
        for (int i = 0; i < matlist.Count; i++)
        {
            var item = matlist[i];

            var sMat = (Dictionary<string, object>)item;
            var matId = (string)sMat["mat"];
            var qty = Convert.ToInt32(sMat["qty"]);

            //中央にはすでに値が入っているので、加算する
            if (matId == centralMatId && centralQty != 0)
            {
                var n_sMat = new Dictionary<string, object>();
                n_sMat["mat"] = centralMatId;
                n_sMat["qty"] = centralQty + qty;
                results[0] = n_sMat;
            }
            else
            {
                // The "matlist" dictionary itself is added, not a copy, so changing it in the
                // result changes the stored mod data.
                if (qty != 0) results.Add(item);
            }
        }

        return results;
    }

    public static List<string> GetPartSortOptions(EditablePartTypeEnum type)
    {
        // Goes through the mount-point mapping so the three roller mounts share the roller
        // options.
        var partsType = GetPartsTypeInMountPoint(type);
        return GetPartSortOptions(partsType);
    }

    public static List<string> GetPartSortOptions(PartsType type)
    {
        // The order is "level" and "rare", then the type's own keys, then "WEIGHT" and
        // "new_parts"; each string is a case handled in ComparePartData.
        List<string> optionList = new List<string>();

        //共通
        optionList.Add("level");
        optionList.Add("rare");

        //パーツ別
        switch (type)
        {
            case PartsType.body:
                optionList.Add("F_AREA");
                optionList.Add("AERO");
                break;

            case PartsType.chassis:
                optionList.Add("RESISTANCELESS");
                optionList.Add("BRAKE");
                optionList.Add("ROLLERANGLE");
                optionList.Add("MOTORCENTER");
                optionList.Add("DOUBLESHAFT");
                optionList.Add("REARBUMPER");
                break;

            case PartsType.motor:
                optionList.Add("RPM");
                optionList.Add("TORQUE");
                optionList.Add("CURRENTSNSP");
                optionList.Add("DOUBLESHAFT");
                break;

            case PartsType.gearset:
                optionList.Add("RATIO");
                optionList.Add("RESISTANCELESS");
                optionList.Add("DOUBLESHAFT");
                break;

            case PartsType.wheel:
                optionList.Add("RADIUS");
                optionList.Add("SIZE");
                break;

            case PartsType.tire:
                optionList.Add("THICKNESS");
                optionList.Add("RESISTANCE");
                break;
            case PartsType.battery:
                break;

            case PartsType.frontstay:
                optionList.Add("DOWNFORCE");
                optionList.Add("SIZE");
                optionList.Add("BRAKE");
                optionList.Add("ROLLERANGLE");
                break;
            case PartsType.midstay:
                optionList.Add("DOWNFORCE");
                optionList.Add("SIZE");
                break;
            case PartsType.rearstay:
                optionList.Add("DOWNFORCE");
                optionList.Add("SIZE");
                optionList.Add("BRAKE");
                break;
            case PartsType.roller:
                optionList.Add("TYPE");
                optionList.Add("SIZE");
                optionList.Add("RESISTANCELESS");
                optionList.Add("STAB");
                break;
        }

        optionList.Add("WEIGHT");
        optionList.Add("new_parts");

        return optionList;
    }

    /// <summary>
    /// A Comparison for List.Sort. "level", "type" and "rare" break ties by partsId; "sys_id"
    /// breaks them by level. Attribute keys cast both parts to the subclass that has the attribute,
    /// so both must be of a type that offers that key in GetPartSortOptions. Where the case
    /// switches on partDataX.type, partDataY is assumed to be the same type, and unmatched types
    /// compare equal. Unknown keys compare by id.
    /// </summary>
    public static int ComparePartData(PartsData partDataX, PartsData partDataY, string _otherFilter)
    {
        switch (_otherFilter)
        {
            case "level":
                if (partDataX.level == partDataY.level)
                {
                    return partDataX.partsId.CompareTo(partDataY.partsId);
                }
                else
                {
                    return partDataX.level.CompareTo(partDataY.level);
                }
            case "type":
                if (partDataX.type == partDataY.type)
                {
                    return partDataX.partsId.CompareTo(partDataY.partsId);
                }
                else
                {
                    return partDataX.type.CompareTo(partDataY.type);
                }
            case "rare":
                if (partDataX.grade == partDataY.grade)
                {
                    return partDataX.partsId.CompareTo(partDataY.partsId);
                }
                else
                {
                    return partDataX.grade.CompareTo(partDataY.grade);
                }
            case "sys_id":
                if (partDataX.partsId == partDataY.partsId)
                {
                    return partDataX.level.CompareTo(partDataY.level);
                }
                else
                {
                    return partDataX.partsId.CompareTo(partDataY.partsId);
                }
            case "new_parts":
                bool isNewPartX = GameLocalSaveManager.IsNewPart(partDataX.id);
                bool isNewPartY = GameLocalSaveManager.IsNewPart(partDataY.id);
                // When only one part is new, the new one sorts after the other in ascending order
                // because X being new returns 1.
                if (isNewPartX != isNewPartY)
                    return isNewPartX ? 1 : -1;

                return partDataX.partsId.CompareTo(partDataY.partsId);
            case "WEIGHT":
                return partDataX.weight.CompareTo(partDataY.weight);
            case "F_AREA":
                return ((BodyData)partDataX).frontalArea.CompareTo(((BodyData)partDataY).frontalArea);
            case "AERO":
                return ((BodyData)partDataX).shapeCoefficient.CompareTo(((BodyData)partDataY).shapeCoefficient);
            case "RESISTANCELESS":
                switch (partDataX.type)
                {
                    case PartsType.chassis:
                        return ((ChassisData)partDataX).resistanceless.CompareTo(((ChassisData)partDataY).resistanceless);
                    case PartsType.gearset:
                        return ((GearsetData)partDataX).resistanceless.CompareTo(((GearsetData)partDataY).resistanceless);
                    case PartsType.roller:
                        return ((RollerData)partDataX).resistanceless.CompareTo(((RollerData)partDataY).resistanceless);
                    default:
                        return 0;
                }
            case "BRAKE":
                switch (partDataX.type)
                {
                    case PartsType.chassis:
                        return ((ChassisData)partDataX).brakeLevel.CompareTo(((ChassisData)partDataY).brakeLevel);
                    case PartsType.frontstay:
                        return ((FrontStayData)partDataX).brakeLevel.CompareTo(((FrontStayData)partDataY).brakeLevel);
                    case PartsType.rearstay:
                        return ((RearStayData)partDataX).brakeLevel.CompareTo(((RearStayData)partDataY).brakeLevel);
                    default:
                        return 0;
                }
            case "ROLLERANGLE":
                switch (partDataX.type)
                {
                    case PartsType.chassis:
                        return ((ChassisData)partDataX).rollerAngle.CompareTo(((ChassisData)partDataY).rollerAngle);
                    case PartsType.frontstay:
                        return ((FrontStayData)partDataX).rollerAngle.CompareTo(((FrontStayData)partDataY).rollerAngle);
                    default:
                        return 0;
                }
            case "MOTORCENTER":
                return ((ChassisData)partDataX).motorPosition.CompareTo(((ChassisData)partDataY).motorPosition);
            case "DOUBLESHAFT":
                switch (partDataX.type)
                {
                    case PartsType.chassis:
                        return ((ChassisData)partDataX).doubleShaft.CompareTo(((ChassisData)partDataY).doubleShaft);
                    case PartsType.motor:
                        return ((MotorData)partDataX).doubleShaft.CompareTo(((MotorData)partDataY).doubleShaft);
                    case PartsType.gearset:
                        return ((GearsetData)partDataX).doubleShaft.CompareTo(((GearsetData)partDataY).doubleShaft);
                    default:
                        return 0;
                }
            case "REARBUMPER":
                return ((ChassisData)partDataX).rearBumper.CompareTo(((ChassisData)partDataY).rearBumper);
            case "RPM":
                return ((MotorData)partDataX).rpm.CompareTo(((MotorData)partDataY).rpm);
            case "TORQUE":
                return ((MotorData)partDataX).torque.CompareTo(((MotorData)partDataY).torque);
            case "CURRENTSNSP":
                return ((MotorData)partDataX).currentCnsp.CompareTo(((MotorData)partDataY).currentCnsp);
            case "RATIO":
                return ((GearsetData)partDataX).ratio.CompareTo(((GearsetData)partDataY).ratio);
            case "RADIUS":
                return ((WheelData)partDataX).radius.CompareTo(((WheelData)partDataY).radius);
            case "SIZE":
                switch (partDataX.type)
                {
                    case PartsType.wheel:
                        return ((WheelData)partDataX).size.CompareTo(((WheelData)partDataY).size);
                    case PartsType.frontstay:
                    case PartsType.midstay:
                    case PartsType.rearstay:
                        return ((StayData)partDataX).size.CompareTo(((StayData)partDataY).size);
                    case PartsType.roller:
                        return ((RollerData)partDataX).size.CompareTo(((RollerData)partDataY).size);
                    default:
                        return 0;
                }
            case "THICKNESS":
                return ((TireData)partDataX).thickness.CompareTo(((TireData)partDataY).thickness);
            case "RESISTANCE":
                return ((TireData)partDataX).resistance.CompareTo(((TireData)partDataY).resistance);
            case "DOWNFORCE":
                return ((StayData)partDataX).downForce.CompareTo(((StayData)partDataY).downForce);
            case "TYPE":
                return ((RollerData)partDataX).rollerType.CompareTo(((RollerData)partDataY).rollerType);
            case "STAB":
                return ((RollerData)partDataX).stabVal.CompareTo(((RollerData)partDataY).stabVal);
            default:
                break;
        }

        return partDataX.id.CompareTo(partDataY.id);
    }

    /// <summary>
    /// Each top-level key "0" to "n-1" is a grade, and its dictionary gives each ability's raw
    /// threshold for that grade; keys must be contiguous from "0" because they are looked up by
    /// loop index. For grade 2 with Speed 20, the Speed curve gets key (20, 2).
    /// </summary>
    void SetupCarAbilityCurves(string abilityJsonData)
    {
        if(Util.IsNullOrEmpty(abilityJsonData))
        {
            return;
        }

        var dict = (Dictionary<string, object>)Json.Deserialize(abilityJsonData);
        // One slot per CarAbility member, because DownForce is last.
        carAbilityCurves = new AnimationCurve[(int)CarAbility.DownForce + 1];

        for (int i = 0; i < dict.Keys.Count; i++)
        {
            var valDict = (Dictionary<string, object>)dict[i.ToString()];
            for (int k = 0; k < carAbilityCurves.Length; k++)
            {
                if(carAbilityCurves[k] == null)
                {
                    carAbilityCurves[k] = new AnimationCurve();
                }
                CarAbility c = (CarAbility)k;
                // Every grade entry must hold a value for each ability under the name Util.GetName
                // gives, or the lookup throws.
                carAbilityCurves[k].AddKey(Convert.ToInt32(valDict[Util.GetName(c)]), i);
            }
        }
    }

    /// <summary>
    /// Built-in thresholds for grades 0 to 5; a raw value between two keys gets a grade between
    /// them, for example Torque 600 lies between 400 (grade 2) and 800 (grade 3).
    /// </summary>
    public void SetupCarAbilityCurves()
    {
        carAbilityCurves = new AnimationCurve[(int)CarAbility.DownForce + 1];
        for (int i = 0; i < carAbilityCurves.Length; i++)
        {
            carAbilityCurves[i] = new AnimationCurve();
        }
        
        carAbilityCurves[(int)CarAbility.Speed].AddKey(0, 0);
        carAbilityCurves[(int)CarAbility.Speed].AddKey(10, 1);
        carAbilityCurves[(int)CarAbility.Speed].AddKey(20, 2);
        carAbilityCurves[(int)CarAbility.Speed].AddKey(30, 3);
        carAbilityCurves[(int)CarAbility.Speed].AddKey(40, 4);
        carAbilityCurves[(int)CarAbility.Speed].AddKey(50, 5);
        
        carAbilityCurves[(int)CarAbility.Torque].AddKey(0, 0);
        carAbilityCurves[(int)CarAbility.Torque].AddKey(200, 1);
        carAbilityCurves[(int)CarAbility.Torque].AddKey(400, 2);
        carAbilityCurves[(int)CarAbility.Torque].AddKey(800, 3);
        carAbilityCurves[(int)CarAbility.Torque].AddKey(1600, 4);
        carAbilityCurves[(int)CarAbility.Torque].AddKey(3200, 5);

        // Keys run from heavy to light, so the grade rises as weight falls; AddKey keeps the keys
        // sorted by time whatever order they are added in.
        carAbilityCurves[(int)CarAbility.Weight].AddKey(600, 0);
        carAbilityCurves[(int)CarAbility.Weight].AddKey(500, 1);
        carAbilityCurves[(int)CarAbility.Weight].AddKey(400, 2);
        carAbilityCurves[(int)CarAbility.Weight].AddKey(300, 3);
        carAbilityCurves[(int)CarAbility.Weight].AddKey(200, 4);
        carAbilityCurves[(int)CarAbility.Weight].AddKey(100, 5);

        carAbilityCurves[(int)CarAbility.AntiResiset].AddKey(0, 0);
        carAbilityCurves[(int)CarAbility.AntiResiset].AddKey(600, 1);
        carAbilityCurves[(int)CarAbility.AntiResiset].AddKey(1200, 2);
        carAbilityCurves[(int)CarAbility.AntiResiset].AddKey(1800, 3);
        carAbilityCurves[(int)CarAbility.AntiResiset].AddKey(2400, 4);
        carAbilityCurves[(int)CarAbility.AntiResiset].AddKey(3000, 5);

        carAbilityCurves[(int)CarAbility.Stability].AddKey(0, 0);
        carAbilityCurves[(int)CarAbility.Stability].AddKey(400, 1);
        carAbilityCurves[(int)CarAbility.Stability].AddKey(800, 2);
        carAbilityCurves[(int)CarAbility.Stability].AddKey(1200, 3);
        carAbilityCurves[(int)CarAbility.Stability].AddKey(1600, 4);
        carAbilityCurves[(int)CarAbility.Stability].AddKey(2400, 5);

        carAbilityCurves[(int)CarAbility.DownForce].AddKey(0, 0);
        carAbilityCurves[(int)CarAbility.DownForce].AddKey(1200, 1);
        carAbilityCurves[(int)CarAbility.DownForce].AddKey(2400, 2);
        carAbilityCurves[(int)CarAbility.DownForce].AddKey(3600, 3);
        carAbilityCurves[(int)CarAbility.DownForce].AddKey(4800, 4);
        carAbilityCurves[(int)CarAbility.DownForce].AddKey(6000, 5);
    }

    /// <summary>
    /// The curves must have been built by one of the SetupCarAbilityCurves overloads first, or the
    /// array or its slot is null and the call throws.
    /// </summary>
    public float GetCarAbilityGrade(CarAbility ability, float value)
    {
        return carAbilityCurves[(int)ability].Evaluate(value);
    }
}
