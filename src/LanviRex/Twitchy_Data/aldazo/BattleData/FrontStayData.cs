/*
 * Front stay part. StayData first applies the level-scaled weight, size and down force, then this
 * class adds brake level and roller angle, each left at 0 when master data omits it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class FrontStayData : StayData
{
    public float brakeLevel = 0;
	public float rollerAngle = 0;

	public FrontStayData(int pLv, int pExp, int pMaxExp, Dictionary<string, object> playerData, Dictionary<string, object> partsDict)
		: base(pLv, pExp, pMaxExp, playerData, partsDict)
	{
        type = PartsType.frontstay;

		if (partsDict.ContainsKey("brakeLevel"))
		{
			brakeLevel = Convert.ToSingle(partsDict["brakeLevel"]);
		}
		
		if (partsDict.ContainsKey("rollerAngle"))
		{
			rollerAngle = Convert.ToSingle(partsDict["rollerAngle"]);
		}
	}
}
