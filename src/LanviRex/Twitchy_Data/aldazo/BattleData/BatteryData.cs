/*
 * Builds a battery part directly from its master-data entry, with no player level or mod slots.
 * The parameterless base constructor supplies the defaults, and this class then overwrites type,
 * id, weight, capacity and the two comma-delimited float arrays.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class BatteryData : PartsData
{
	public int capacity = 0;
	public float[] voltage = null;
	public float[] performance = null;

	public BatteryData(Dictionary<string, object> partsDict)
	{
		type = PartsType.battery;

		partsId = (string)partsDict["id"];
		weight = Convert.ToInt32(partsDict["weight"]);
		capacity = Convert.ToInt32(partsDict["capacity"]);
		voltage = Util.StringToFloatArray((string)partsDict["voltage"], ',');
		performance = Util.StringToFloatArray((string)partsDict["performance"], ',');
	}
}
