/*
 * Builds a roller part, scaling resistanceless and stability by level progress along optional
 * easing curves, and reads its size and roller type from master data. The roller type's numeric
 * value also decides which height band the roller falls into.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class RollerData : PartsData
{
	public SizeType size;
	public float resistanceless;
	public float stabVal;
	public RollerType rollerType;
	
	public RollerData(int pLv, int pExp, int pMaxExp, Dictionary<string, object> playerData, Dictionary<string, object> partsDict)
		: base(pLv, pExp, pMaxExp, playerData, partsDict)
	{
		type = PartsType.roller;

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

		r = ratio;
		if (partsDict.ContainsKey("stabValCurve"))
		{
			string curve = (string)partsDict["stabValCurve"];
			if (curve == "EARLY")
			{
				r = (float)Easing.EaseOut(ratio, EasingType.Quad);
			}
			else if (curve == "LATE")
			{
				r = (float)Easing.EaseIn(ratio, EasingType.Quad);
			}
		}
		// Base stability is converted to an integer before the fractional level bonus is added.
		stabVal = Convert.ToInt32(partsDict["stabVal"]);
		float stabValAdj = Convert.ToSingle(partsDict["stabValAdj"]);
		stabVal += Mathf.Lerp(0f, stabValAdj, r);

		size = Util.ParseTo<SizeType>((string)partsDict["size"]);
		// The master value is cast to the enum by its number, the same number that RollerHeight
		// reads back.
		rollerType = (RollerType) Convert.ToInt32(partsDict["rollerType"]);
	}

	public RollerHeight RollerHeight
	{
		get
		{
			// Maps the type's number to a band: 0 to 2 give LOW, 3 gives MIDDLE, and 4 or more
			// give HIGH.
			int index = (int)rollerType;
			if (index < 3)
			{
				return RollerHeight.LOW;
			}
			else if (index == 3)
			{
				return RollerHeight.MIDDLE;
			}
			else
			{
				return RollerHeight.HIGH;
			}
		}
	}
}
