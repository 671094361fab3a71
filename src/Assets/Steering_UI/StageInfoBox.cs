/*
 * Turns clicks on two buttons into one onConfirm event, true for the auto button and false for the
 * manual one; listeners exist only while the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class StageInfoBox : MonoBehaviour {

	[SerializeField]
	private Button autoButton;
	[SerializeField]
	private Button manualButton;

	public event System.Action<bool> onConfirm;

	private void OnEnable()
	{
		autoButton.onClick.AddListener(OnClickAuto);
		manualButton.onClick.AddListener(OnClickManual);
	}

	private void OnDisable()
	{
		autoButton.onClick.RemoveListener(OnClickAuto);
		manualButton.onClick.RemoveListener(OnClickManual);
	}

	public void OnClickAuto()
	{
		if(onConfirm != null)
			onConfirm(true);
	}

	public void OnClickManual()
	{
		if(onConfirm != null)
			onConfirm(false);
	}
}
