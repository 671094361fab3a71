/*
 * Builds a wheel part. Weight gains a level bonus along an optional easing curve, while radius and
 * size come unchanged from master data.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[Serializable]
public class WheelData : PartsData
{
	public float radius;
	public SizeType size;
	
	public WheelData(int pLv, int pExp, int pMaxExp, Dictionary<string, object> playerData, Dictionary<string, object> partsDict)
		: base(pLv, pExp, pMaxExp, playerData, partsDict)
	{
		type = PartsType.wheel;
		
		// Fraction of the level range. Level 1 gives 0, so a new wheel keeps its base weight.
		float ratio = 0f;
		if (maxLevel > 1)
		{
			ratio = (float)(level - 1) / (float)(maxLevel - 1);
		}

		float r = ratio;
		if (partsDict.ContainsKey("weightCurve"))
		{
			string curve = (string)partsDict["weightCurve"];
			if (curve == "EARLY")
			{
				r = (float)Easing.EaseOut(ratio, EasingType.Quad);
			}
			else if (curve == "LATE")
			{
				
				r = (float)Easing.EaseIn(ratio, EasingType.Quad);
			}
		}
		float weightAdj = Convert.ToSingle(partsDict["weightAdj"]);
		weight += Mathf.Lerp(0f, weightAdj, r);
		
		// Both keys are read without a presence check, so master data must supply them.
		radius = Convert.ToSingle(partsDict["radius"]);
		size = Util.ParseTo<SizeType>((string)partsDict["size"]);
	}
}
