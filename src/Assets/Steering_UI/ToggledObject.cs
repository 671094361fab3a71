/*
 * Shows or hides this GameObject to match a Toggle's isOn.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggledObject : MonoBehaviour {

	public void OnToggle(Toggle tg)
	{
		gameObject.SetActive(tg.isOn);
	}
}
