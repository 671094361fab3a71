/*
 * Shared base for stay parts. It adds a level-scaled weight bonus and reads an optional size and
 * down force, leaving the type tag to subclasses.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class StayData : PartsData
{
	public float downForce = 0f;
	public SizeType size = SizeType.S;

	public StayData(int pLv, int pExp, int pMaxExp, Dictionary<string, object> playerData, Dictionary<string, object> partsDict)
		: base(pLv, pExp, pMaxExp, playerData, partsDict)
	{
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
		// weightAdj is required even though its curve key is optional.
		float weightAdj = Convert.ToSingle(partsDict["weightAdj"]);
		weight += Mathf.Lerp(0f, weightAdj, r);
		
		// Size stays S and downForce stays 0 when master data leaves them out.
		if (partsDict.ContainsKey("size"))
		{
			size = Util.ParseTo<SizeType>((string)partsDict["size"]);
		}

		if (partsDict.ContainsKey("downForce"))
		{
			downForce = Convert.ToSingle(partsDict["downForce"]);
		}
	}
}
