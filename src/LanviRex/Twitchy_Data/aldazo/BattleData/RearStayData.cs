/*
 * Rear stay part layered on StayData's level-scaled weight, size and down force. Brake level
 * defaults to 0 and roller height to MIDDLE when master data omits them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class RearStayData : StayData
{
    public float brakeLevel = 0;
	public RollerHeight rollerHeight;

	public RearStayData(int pLv, int pExp, int pMaxExp, Dictionary<string, object> playerData, Dictionary<string, object> partsDict)
		: base(pLv, pExp, pMaxExp, playerData, partsDict)
	{
        type = PartsType.rearstay;

		if (partsDict.ContainsKey("brakeLevel"))
		{
			brakeLevel = Convert.ToSingle(partsDict["brakeLevel"]);
		}
		
		if (partsDict.ContainsKey("rollerHeight"))
		{
			rollerHeight = Util.ParseTo<RollerHeight>((string)partsDict["rollerHeight"]);
		}
		else
		{
			rollerHeight = RollerHeight.MIDDLE;
		}
	}
}
