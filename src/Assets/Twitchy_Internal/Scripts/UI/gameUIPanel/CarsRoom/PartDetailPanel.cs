/*
 * Part detail screen that wraps a PartsDetailsBox. It forwards menu button indices to
 * onMenuBtnsClicked and passes lock and button-state requests through to the box.
 */
using UnityEngine;
using Twitchy;
using System;

public class PartDetailPanel : UIPanelView {

	[SerializeField]
	private PartsDetailsBox  partsDetailsBox;


	public Action<int>		onMenuBtnsClicked;
	public Action			onPartsDetailsBoxCloseBtnClicked;

	protected override void OnEnable() {
		base.OnEnable ();
		// Logs the page entry each time the panel is enabled.
		FlurryTopManager.LogEnterPage ("Edit", "Part Detail");
	}

	public PartsDetailsBox PartsDetailsBox {
		get {
			return partsDetailsBox;
		}
	}

	protected override void Set()
	{
		// Clicks on the box's menu buttons play the click sound and then forward the button index.
		partsDetailsBox.onClickMenuButton = (btnIdx)=>
		{
			AudioManager.PlaySFX (AudioManager.SFXEnum.GeneralBtnClick);
			if (onMenuBtnsClicked != null) {
				onMenuBtnsClicked (btnIdx);
			}
		};

		base.Set ();
	}

	public void SetStartingState (PartsData _partData) {
		// Starts the box with an empty string as its first argument and null as its last.
		partsDetailsBox.SetData (string.Empty, _partData, null);
	}

	public void LockPart(bool locked) {
		partsDetailsBox.LockParts (locked);
	}

	public void LockSellAndDecom(bool locked) {
		partsDetailsBox.LockSellAndDecom (locked);
	}

	/// <summary>
	/// Forwards an index as a menu click without playing the click sound.
	/// </summary>
	public void ForceMenuBtnsClicked(int btnIdx) {
		if (onMenuBtnsClicked != null) {
			onMenuBtnsClicked (btnIdx);
		}
	}

	public void ShowOrHideShellEditBtn(bool _isShow) {
		// Only toggles whether the shell-edit button is interactable; the button is not hidden.
		partsDetailsBox.SetButtonInteractable (PartsDetailsBox.MenuBtnIdx.ShellEdit, _isShow);
	}
}
