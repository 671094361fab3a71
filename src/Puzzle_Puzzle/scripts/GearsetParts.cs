/*
 * Gear set part whose double shaft flag is read from the "doubleShaft" entry after the base data.
 */
using UnityEngine;
using System.Collections.Generic;

public class GearsetParts : Parts {

	[SerializeField]
	private bool doubleShaft = false;
	public bool DoubleShaft {get{ return doubleShaft; }}

	override public void SetData(Dictionary<string, object> data) {
		base.SetData(data);
		doubleShaft = (bool)data ["doubleShaft"];
	}


}
