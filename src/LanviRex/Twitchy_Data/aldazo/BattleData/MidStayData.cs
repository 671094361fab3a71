/*
 * Mid stay part that adds nothing to StayData except tagging its type as midstay.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MidStayData : StayData
{
    public MidStayData(int pLv, int pExp, int pMaxExp, Dictionary<string, object> playerData, Dictionary<string, object> partsDict)
		: base(pLv, pExp, pMaxExp, playerData, partsDict)
	{
		type = PartsType.midstay;
	}
}
