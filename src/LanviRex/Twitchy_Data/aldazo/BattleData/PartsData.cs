/*
 * Holds the stats shared by every car part and fills them from two dictionaries: player data for
 * the owned item and its mod slots, and master data for limits, grade, base weight and prices. The
 * five-argument constructor first runs the two-argument one and then sets level and experience.
 * Subclass constructors run after both, so they can rely on level, maxLevel and weight being
 * ready. One mod slot is built per master slot count, each filled from the player's slot list when
 * an entry exists.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// Parts data

[Serializable]
public class PartsData
{

	public string id;
	
	public int grade;
	
	public float weight;

	public PartsType type;

	public string partsId;

	public string carId;

	public int level;
	public int currentExp;
	public int maxExp;
	public int maxLevel;
	public ModSlotData[] modSlots;

	public int fodderExp;
	
	// パーツ強化済みの時の売却値を求めるようのフィールド
	public int frag;
	public int sellPrice;

	/// UI表示用リソース
	public string resId;

	public string modMatId;

	/// <summary>
	/// Defaults for parts built without player data; sellPrice and frag stay 0.
	/// </summary>
	public PartsData()
	{
		id = "";
		grade = 1;
		weight = 0f;
		type = PartsType.body;
		partsId = "";
		carId = "";
		level = 1;
		currentExp = 0;
		maxExp = 0;
		maxLevel = 1;
		modSlots = null;
		fodderExp = 0;
		resId = "";
		
		modMatId = "";
	}

	public PartsData(int pLv, int pExp, int pMaxExp, Dictionary<string, object> playerData, Dictionary<string, object> partsDict)
		: this(playerData, partsDict)
	{		
		level = pLv;
		currentExp = pExp;
		maxExp = pMaxExp;

		// Fodder experience scales with the part's level: a master value of 10 at level 3 gives
		// 30.
		fodderExp = Convert.ToInt32(partsDict["fodderExp"]) * level;
		sellPrice = Convert.ToInt32(partsDict["sell"]);
		frag = Convert.ToInt32(partsDict["frag"]);
	}

	// コンストラクタでパーツデータを作成する
	public PartsData(Dictionary<string, object> playerData, Dictionary<string, object> partsDict)
	{
		id = (string)playerData["itemId"];
		partsId = (string)playerData["partId"];
		if (partsDict.ContainsKey("modelId"))
		{
			resId = (string)partsDict["modelId"];
		}
		else
		{
			resId = partsId;
		}

		if (playerData.ContainsKey("carId"))
		{
			carId = (string)playerData["carId"];
		}
		else
		{
			carId = null;
		}
		
		int slot = 0;
		if (partsDict.ContainsKey("slot"))
		{
			slot = Convert.ToInt32(partsDict["slot"]);
		}
		else
		{	// プレイヤーのパーツデータを正しく取得できていない場合があるので
			// デバッグ用ログを追加
			TwitchyDebug.Log("PartsData: " + partsId + " !ContainsKey slot");
		}
		if (slot > 0)
		{
			// Read only when master data grants slots, so player data must then carry a slot list.
			List<object> slotList = (List<object>)playerData["slot"];
			modSlots = new ModSlotData[slot];
			for (int i = 0; i < slot; i++)
			{
				if (i < slotList.Count)
				{	// プレイヤーのパーツにアビリティが埋め込まれている
					modSlots[i] = CreateModData((Dictionary<string, object>)slotList[i]);
				}
				else
				{	// プレイヤーのパーツにアビリティが埋め込まれてない
					modSlots[i] = new ModSlotData();
					modSlots[i].type = ModSlotType.none;
					modSlots[i].subType = "NONE";
					modSlots[i].count = 0;
				}
			}
		}
		else
		{
			modSlots = null;
		}
		
		// 上限レベル
		maxLevel = Convert.ToInt32(partsDict["maxLevel"]);
		grade = Convert.ToInt32(partsDict["grade"]);
		// Base weight is converted to an integer, and subclasses add their level bonuses on top of
		// it.
		weight = Convert.ToInt32(partsDict["weight"]);
		modMatId = (string)partsDict["decomp_mat1"];
	}

	private ModSlotData CreateModData(Dictionary<string, object> slotDict)
	{
		ModSlotData data = new ModSlotData();

		data.type = Util.ParseTo<ModSlotType>((string)slotDict["type"]);
		data.count = Convert.ToInt32(slotDict["count"]);
		data.subType = (string)slotDict["subType"];
		
		// Empty slots keep value 0 and no attributes.
		if (data.subType != "NONE")
		{
			data.value = Convert.ToSingle(slotDict["value"]);
			
			Dictionary<string, object> dict = GameDataManager.PartsDataManager.GetModData(data.subType);
			// With no mod definition the slot keeps its value, but its attributes stay null.
			if (dict == null)
			{
				return data;
			}
			List<object> attList = (List<object>)dict["modAttribute"];
			
			data.attributes = new ModAttributeData[attList.Count];
			
			for (int j = 0; j < attList.Count; ++j)
			{
				ModAttributeData att = new ModAttributeData();
				Dictionary<string, object> att_dict = (Dictionary<string, object>)attList[j];
				att.type = Util.ParseTo<ModAttributeType>((string)att_dict["attribute"]);
				att.valueType = Util.ParseTo<ValueType>((string)att_dict["valueType"]);
				
				float value = 0f;
				// A value above 1 takes the fixed procVal. Otherwise the value picks a point
				// between minVal and maxVal, so min 10, max 20 and value 0.3 give 13.
				if (data.value > 1f)
				{
					value = Convert.ToInt32(att_dict["procVal"]);
				}
				else
				{
					float min = Convert.ToInt32(att_dict["minVal"]);
					float max = Convert.ToInt32(att_dict["maxVal"]);
					value = Mathf.Lerp(min, max, data.value);
				}
				att.value = value;
				
				data.attributes[j] = att;
			}
		}

		return data;
	}
}
