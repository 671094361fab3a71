/*
 * Builds a chassis part, scaling weight and resistanceless by level progress, each along its own
 * easing curve, and reads fixed layout flags from master data. Unlike most parts, both curve keys
 * are read without a presence check, so master data must supply them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ChassisData : PartsData
{
	public float resistanceless;
	public bool rearBumper;
	public bool doubleShaft;
	public PartPosition motorPosition;
	public float brakeLevel;
	public float rollerAngle;
	public ChassisData(int pLv, int pExp, int pMaxExp, Dictionary<string, object> playerData, Dictionary<string, object> partsDict)
		: base(pLv, pExp, pMaxExp, playerData, partsDict)
	{
		type = PartsType.chassis;
		
		float ratio = 0f;
		if (maxLevel > 1)
		{
			ratio = (float)(level - 1) / (float)(maxLevel - 1);
		}

		float r = ratio;
		string curve = (string)partsDict["weightCurve"];
		if (curve == "EARLY")
		{
			r = (float)Easing.EaseOut(ratio, EasingType.Quad);
		}
		else if (curve == "LATE")
		{
			r = (float)Easing.EaseIn(ratio, EasingType.Quad);
		}
		float weightAdj = Convert.ToSingle(partsDict["weightAdj"]);
		weight += Mathf.Lerp(0f, weightAdj, r);
		
		// Reset to the linear fraction so the weight curve does not carry into the resistanceless
		// scaling.
		r = ratio;
		curve = (string)partsDict["resistancelessCurve"];
		if (curve == "EARLY")
		{
			r = (float)Easing.EaseOut(ratio, EasingType.Quad);
		}
		else if (curve == "LATE")
		{
			r = (float)Easing.EaseIn(ratio, EasingType.Quad);
		}
		// The base value is converted to an integer before the fractional level bonus is added.
		resistanceless = Convert.ToInt32(partsDict["resistanceless"]);
		float resistancelessAdj = Convert.ToSingle(partsDict["resistancelessAdj"]);
		resistanceless += Mathf.Lerp(0f, resistancelessAdj, r);
		
		rearBumper = (bool)partsDict["rearBumper"];

		motorPosition = Util.ParseTo<PartPosition>((string)partsDict["centerWeight"]);
		// doubleShaft is set only for a centered motor; any other position leaves it false.
		if (motorPosition == PartPosition.C)
		{
			doubleShaft = true;
		}

		brakeLevel = Convert.ToSingle(partsDict["brakeLevel"]);
		rollerAngle = Convert.ToSingle(partsDict["rollerAngle"]);
	}
}
