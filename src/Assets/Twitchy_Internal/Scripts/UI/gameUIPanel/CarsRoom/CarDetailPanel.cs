/*
 * Adds car-detail controls on top of RaceCarDetailPanel: it forwards car-name edits and toggles
 * the delete, revert and set-as-main-car buttons.
 */
using UnityEngine;
using Twitchy;
using System;

public class CarDetailPanel : RaceCarDetailPanel {

	/// <summary>
	/// Indices into internalButtonAry for the delete, revert and main-car buttons.
	/// </summary>
	protected const int ORDER_deleteBtn = 2;
	protected const int ORDER_revertBtn = 3;
	protected const int ORDER_mainCarBtn = 4;

	public Action<string> OnCarNameEdited;

	protected override void Set () {
		// Subscribes whatever delegate OnCarNameEdited holds at this moment. Assigning
		// OnCarNameEdited later does not reach carDataDisplay.
		carDataDisplay.OnCarNameEdited += OnCarNameEdited;
		base.Set ();
	}

	void Awake () {
		// Starts the delete button in its disabled visual state, 0.
		internalButtonAry [ORDER_deleteBtn].TwitchyAnimations [0].CurrentStateIndex = 0;
	}

	/// <summary>
	/// Sets interactable together with animation state 1 or 0. The immediate option writes
	/// CurrentStateIndex; otherwise only RequestedStateIndex is set.
	/// </summary>
	public void SetEnableDeleteCarBtn(bool _isEnable, bool _isAnimImmediate = false) {
		internalButtonAry [ORDER_deleteBtn].Btn.interactable = _isEnable;
		int _state = _isEnable? 1 : 0;
		if (_isAnimImmediate) {
			internalButtonAry [ORDER_deleteBtn].TwitchyAnimations [0].CurrentStateIndex = _state;
		} else {
			internalButtonAry [ORDER_deleteBtn].TwitchyAnimations [0].RequestedStateIndex = _state;
		}
	}
	public void SetEnableRevertCarModificationBtn(bool _isEnable, bool _isAnimImmediate = false) {
		internalButtonAry [ORDER_revertBtn].Btn.interactable = _isEnable;
		int _state = _isEnable? 1 : 0;
		if (_isAnimImmediate) {
			internalButtonAry [ORDER_revertBtn].TwitchyAnimations [0].CurrentStateIndex = _state;
		} else {
			internalButtonAry [ORDER_revertBtn].TwitchyAnimations [0].RequestedStateIndex = _state;
		}
	}
	public void SetEnableSetAsMainCarBtn(bool _isEnable, bool _isAnimImmediate = false) {
		internalButtonAry [ORDER_mainCarBtn].Btn.interactable = _isEnable;
		int _state = _isEnable? 1 : 0;
		if (_isAnimImmediate) {
			internalButtonAry [ORDER_mainCarBtn].TwitchyAnimations [0].CurrentStateIndex = _state;
		} else {
			internalButtonAry [ORDER_mainCarBtn].TwitchyAnimations [0].RequestedStateIndex = _state;
		}
	}
	public void DisableCarNameEdit() {
		carDataDisplay.SetCarNameEditActive (false);
	}
}
