/*
 * Builds a car body part from player data layered over master data. The base constructors fill the
 * shared fields, then the player's chosen color and sticker override the master defaults, and
 * weight grows with level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BodyData : PartsData
{
	public Color color;
	public string sticker;
	public float frontalArea;
	public float shapeCoefficient;

	public BodyData(int pLv, int pExp, int pMaxExp, Dictionary<string, object> playerData, Dictionary<string, object> partsDict)
		: base(pLv, pExp, pMaxExp, playerData, partsDict)
	{
		type = PartsType.body;

		int weightAdj = Convert.ToInt32(partsDict["weightAdj"]);
		int col = Convert.ToInt32(partsDict["color"]);
		if (playerData.ContainsKey("color"))
		{
			col = Convert.ToInt32(playerData["color"]);
		}
		color = Util.IntToColor(col);
		if (playerData.ContainsKey("sticker"))
		{
			sticker = (string)playerData["sticker"];
		}
		else
		{
			sticker = (string)partsDict["sticker"];
		}
		
		// Level progress as a 0 to 1 fraction: level 5 of 9 gives 0.5. A part with maxLevel 1
		// stays at 0, which avoids dividing by zero.
		float l = 0f;
		if (maxLevel > 1)
		{
			l = (float)(level - 1) / (float)(maxLevel - 1);
		}
		if (partsDict.ContainsKey("weightCurve"))
		{
			string curve = (string)partsDict["weightCurve"];
			// Curve names other than EARLY or LATE keep the linear fraction.
			if (curve == "EARLY")
			{
				l = (float)Easing.EaseOut(l, EasingType.Quad);
			}
			else if (curve == "LATE")
			{
				l = (float)Easing.EaseIn(l, EasingType.Quad);
			}
		}
		weight += Mathf.Lerp(0f, (float)weightAdj, l);
		if (partsDict.ContainsKey("frontalArea"))
		{
			frontalArea = Convert.ToSingle(partsDict["frontalArea"]);
		}
		if (partsDict.ContainsKey("shapeCoefficient"))
		{
			shapeCoefficient = Convert.ToSingle(partsDict["shapeCoefficient"]);
		}
	}
}
