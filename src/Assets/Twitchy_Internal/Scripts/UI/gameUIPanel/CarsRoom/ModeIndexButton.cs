/*
 * Index button that exposes a mod display and separate content and empty layers for callers to
 * toggle.
 */
using UnityEngine;

public class ModeIndexButton : IndexButton {
	[SerializeField] private ModDisplayPanel modDataDisplay;
	[SerializeField] private GameObject contentLayer;
	[SerializeField] private GameObject emptyLayer;

	public GameObject ContentLayer {
		get {
			return contentLayer;
		}
	}

	public GameObject EmptyLayer {
		get {
			return emptyLayer;
		}
	}

	public ModDisplayPanel ModDataDisplay {
		get {
			return modDataDisplay;
		}
	}
}
