/*
 * Builds a tire part whose resistance and thickness each grow with level progress. Each stat reads
 * a base value, an adjustment and an optional EARLY or LATE easing curve from master data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TireData : PartsData
{
	public float thickness;
	public float resistance;

	public TireData(int pLv, int pExp, int pMaxExp, Dictionary<string, object> playerData, Dictionary<string, object> partsDict)
		: base(pLv, pExp, pMaxExp, playerData, partsDict)
	{
		type = PartsType.tire;
		
		float ratio = 0f;
		if (maxLevel > 1)
		{
			ratio = (float)(level - 1) / (float)(maxLevel - 1);
		}
		
		float r = ratio;
		if (partsDict.ContainsKey("resistanceCurve"))
		{
			string curve = (string)partsDict["resistanceCurve"];
			if (curve == "EARLY")
			{
				r = (float)Easing.EaseOut(ratio, EasingType.Quad);
			}
			else if (curve == "LATE")
			{
				r = (float)Easing.EaseIn(ratio, EasingType.Quad);
			}
		}
		// The base is converted to an integer before the level bonus is added: a base of 20 with
		// resistanceAdj 4 at fraction 0.25 ends at 21.
		resistance = Convert.ToInt32(partsDict["resistance"]);
		float resistanceAdj = Convert.ToSingle(partsDict["resistanceAdj"]);
		resistance += Mathf.Lerp(0f, resistanceAdj, r);
		
		// Reset so the resistance curve does not shape thickness.
		r = ratio;
		if (partsDict.ContainsKey("thicknessCurve"))
		{
			string curve = (string)partsDict["thicknessCurve"];
			if (curve == "EARLY")
			{
				r = (float)Easing.EaseOut(ratio, EasingType.Quad);
			}
			else if (curve == "LATE")
			{
				r = (float)Easing.EaseIn(ratio, EasingType.Quad);
			}
		}
		thickness = Convert.ToInt32(partsDict["thickness"]);
		float thicknessAdj = Convert.ToSingle(partsDict["thicknessAdj"]);
		thickness += Mathf.Lerp(0f, thicknessAdj, r);
	}
}
