/*
 * Builds a gearset part whose resistanceless grows with level along an optional easing curve. The
 * gear ratio and the double-shaft flag are taken unchanged from master data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GearsetData : PartsData
{
	public float ratio;
	public float resistanceless;
	public bool doubleShaft;
	
	public GearsetData(int pLv, int pExp, int pMaxExp, Dictionary<string, object> playerData, Dictionary<string, object> partsDict)
		: base(pLv, pExp, pMaxExp, playerData, partsDict)
	{		
		type = PartsType.gearset;
		
		// This local shadows the ratio field, which is why the gear ratio below is written through
		// this.ratio.
		float ratio = 0f;
		if (maxLevel > 1)
		{
			ratio = (float)(level - 1) / (float)(maxLevel - 1);
		}
		
		float r = ratio;
		if (partsDict.ContainsKey("resistancelessCurve"))
		{
			string curve = (string)partsDict["resistancelessCurve"];
			if (curve == "EARLY")
			{
				r = (float)Easing.EaseOut(ratio, EasingType.Quad);
			}
			else if (curve == "LATE")
			{
				r = (float)Easing.EaseIn(ratio, EasingType.Quad);
			}
		}
		resistanceless = Convert.ToInt32(partsDict["resistanceless"]);
		float resistancelessAdj = Convert.ToSingle(partsDict["resistancelessAdj"]);
		resistanceless += Mathf.Lerp(0f, resistancelessAdj, r);
		
		this.ratio = Convert.ToSingle(partsDict["ratio"]);
		
		// The unboxing cast requires the stored value to be a bool.
		doubleShaft = (bool)partsDict["doubleShaft"];
	}
}
