/*
 * Builds a motor part by scaling four stats with level progress: weight, rpm, torque and current
 * consumption. Each stat reads a base value and an adjustment from master data and may name its
 * own EARLY or LATE easing curve. The engine type and double-shaft flag are copied as they are,
 * with engType defaulting to 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MotorData : PartsData
{
	public float rpm;
	public float torque;
	public int engType;
	public float currentCnsp;
	public bool doubleShaft;

	public MotorData(int pLv, int pExp, int pMaxExp, Dictionary<string, object> playerData, Dictionary<string, object> partsDict)
		: base(pLv, pExp, pMaxExp, playerData, partsDict)
	{
		type = PartsType.motor;

		// 0 at level 1 and 1 at maxLevel. When maxLevel is 1 the division is skipped and the
		// fraction stays 0.
		float ratio = 0f;
		if (maxLevel > 1)
		{
			ratio = (float)(level - 1) / (float)(maxLevel - 1);
		}
		
		float r = ratio;
		if (partsDict.ContainsKey("engType"))
		{
			engType = Convert.ToInt32(partsDict["engType"]);
		}
		else
		{
			engType = 0;
		}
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
		// Mathf.Lerp clamps its fraction, so the bonus runs from 0 to weightAdj; weightAdj 6 at
		// fraction 0.5 adds 3.
		weight += Mathf.Lerp(0f, weightAdj, r);
		
		// Each stat restarts from the linear fraction so that the previous stat's curve never
		// applies to it.
		r = ratio;
		if (partsDict.ContainsKey("rpmCurve"))
		{
			string curve = (string)partsDict["rpmCurve"];
			if (curve == "EARLY")
			{
				r = (float)Easing.EaseOut(ratio, EasingType.Quad);
			}
			else if (curve == "LATE")
			{
				r = (float)Easing.EaseIn(ratio, EasingType.Quad);
			}
		}
		rpm = Convert.ToSingle(partsDict["rpm"]);
		float rpmAdj = Convert.ToSingle(partsDict["rpmAdj"]);
		rpm += Mathf.Lerp(0f, rpmAdj, r);
		
		r = ratio;
		if (partsDict.ContainsKey("torqueCurve"))
		{
			string curve = (string)partsDict["torqueCurve"];
			if (curve == "EARLY")
			{
				r = (float)Easing.EaseOut(ratio, EasingType.Quad);
			}
			else if (curve == "LATE")
			{
				r = (float)Easing.EaseIn(ratio, EasingType.Quad);
			}
		}
		torque = Convert.ToSingle(partsDict["torque"]);
		float torqueAdj = Convert.ToSingle(partsDict["torqueAdj"]);
		torque += Mathf.Lerp(0f, torqueAdj, r);
		
		r = ratio;
		if (partsDict.ContainsKey("curCnspCurve"))
		{
			string curve = (string)partsDict["curCnspCurve"];
			if (curve == "EARLY")
			{
				r = (float)Easing.EaseOut(ratio, EasingType.Quad);
			}
			else if (curve == "LATE")
			{
				r = (float)Easing.EaseIn(ratio, EasingType.Quad);
			}
		}
		currentCnsp = Convert.ToSingle(partsDict["curCnsp"]);
		float curCnspAdj = Convert.ToSingle(partsDict["curCnspAdj"]);
		currentCnsp += Mathf.Lerp(0f, curCnspAdj, r);
		
		doubleShaft = (bool)partsDict["doubleShaft"];
	}
}
