/*
 * Base for the car-editing actions, a group of pages that share static state about the car being
 * edited. groupSet snapshots the car's stored layout (slot name to part id) into originalCarDetail
 * and a separate working copy, ModifiedCarDetail, which the pages change as parts are equipped.
 * saveCar sends the working copy to the server only when it differs from the stored layout, then
 * re-reads both copies. While the group is active it acts as a change-panel submission blocker, so
 * navigating outside the group first saves the edits, or for a main car missing core parts asks to
 * revert. OnExit tears down the edit page and car view only when the group itself is left.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using HutongGames.PlayMaker;
using Twitchy;
using Twitchy.Localization;
using Twitchy.Iterators;


[ActionCategory("GameUI")]
public class CarEditGroupAction : WDGroupedAction
{
	public const string KEY_partUnequipped = null;

	/// <summary>
	/// Stored layout as last read from player data; RevertCarDetail copies it back into the working
	/// copy.
	/// </summary>
	protected static Dictionary<string, string> originalCarDetail = null;

	/// <summary>
	/// Id of the car being edited, read through .Value by groupSet, saveCar and the blocker
	/// handler.
	/// </summary>
	public FsmString selectedCarID;

	protected Dictionary<string, object> inventoryData;

	/// <summary>
	/// Static so every action in the group, each a separate instance, shares the same panel, part
	/// and slot.
	/// </summary>
	protected static EditPanel editPanel;
	protected static PartsType partsType;
	protected static EditablePartTypeEnum editablePartType;
	protected static PartsData partModifying;
	protected static ModSlotData modSlotData;

	/// <summary>
	/// Working copy of slot-to-part-id; SetModifiedCarDetail replaces it with a copy,
	/// UpdateModifiedCarDetail edits it in place.
	/// </summary>
	private static Dictionary<string, string> modifiedCarDetail;
	protected static Dictionary<string, string> partsWithOriCarsRefRemoved;

	/// <summary>
	/// Set once the 3D car is set up; onCarReady is invoked at that moment if it is assigned.
	/// </summary>
	protected bool isCarReady = false;
	protected System.Action onCarReady;

	protected static Dictionary<string, string> ModifiedCarDetail { get { return modifiedCarDetail; } }

	/// <summary>
	/// Discards unsaved edits by restoring the stored layout and resetting the player data's in-use
	/// part tracking.
	/// </summary>
	protected void RevertCarDetail()
	{
		SetModifiedCarDetail(originalCarDetail);
		GameDataManager.PlayerDataManager.ResetInUseParts();
	}

	protected void SetModifiedCarDetail(Dictionary<string, string> newCarDetail)
	{
		// Copies, so later edits to the working copy never alter the caller's dictionary, such as
		// originalCarDetail.
		modifiedCarDetail = new Dictionary<string, string>(newCarDetail);
		TwitchyDebug.UpdateDictionary("modifiedCarDetail", modifiedCarDetail);
	}

	/// <summary>
	/// Returns the id that was in the slot, or null if the key was absent, so the caller can
	/// unmount it; e.g. a slot holding A, given B, stores B and returns A.
	/// </summary>
	protected string UpdateModifiedCarDetail(string key, string value)
	{
		TwitchyDebug.Log("UpdateModifiedCarDetail- " + key + ":" + value);
		string toUnmountId = null;

		if (modifiedCarDetail.ContainsKey(key))
		{
			toUnmountId = modifiedCarDetail[key];
		}

		modifiedCarDetail[key] = value;
		TwitchyDebug.UpdateDictionary("modifiedCarDetail", modifiedCarDetail);

		return toUnmountId;
	}

	/// <summary>
	/// Reverse lookup: returns the first slot key whose part id equals value, or null when none
	/// does.
	/// </summary>
	protected string GetPartPosUseInCar(string value, Dictionary<string, string> carDetail)
	{
		foreach(KeyValuePair<string, string> kv in carDetail)
		{
			if (kv.Value == value) { return kv.Key; }
		}
		return null;
	}

	/// <summary>
	/// Returns true when the part may not be used in the slot being edited. A roller already in one
	/// of this car's roller slots is blocked unless that slot is _currentEditingPartType; otherwise
	/// a part is blocked only when its carId is set to a different car. Example: roller R sits in
	/// midroller and frontroller is being edited, so the result is true.
	/// </summary>
	public static bool CheckIsPartUsed(Dictionary<string, string> _carData, EditablePartTypeEnum _currentEditingPartType, string _carID, PartsData _partData)
	{
		if (_partData.type == PartsType.roller)
		{
			var outEditablePartType = EditablePartTypeEnum.body;
			// The out value matters only when this returns true, and then names the slot that
			// holds the roller.
			if (CheckIsRollerUsedInCar(_carData, _partData.id, editablePartType, out outEditablePartType))
			{
				if (_currentEditingPartType == outEditablePartType)
					return false;	//used in current editing, can use.
				return true;		//used in other type in current editing car.
			}
			else
			{
				//not in current editing car, check carID.
				if (string.IsNullOrEmpty(_partData.carId))
					return false;	//not used in any other car, can use.
				else if (_partData.carId != _carID)
					return true;	//used in other cars, can't use.
				return false;		//used in current editng car but not right in this editing, can use.
			}
		}
		else
		{
			if(!string.IsNullOrEmpty(_partData.carId))
			{
				if (_partData.carId == _carID)
					return false;	//used in current editng car but not right in this editing, can use.
				return true;		//used in other cars, can't use.
			}
			return false;
		}
	}

	/// <summary>
	/// Checks front, mid and rear in that order and reports the first match; with no match the out
	/// value is currentType.
	/// </summary>
	public static bool CheckIsRollerUsedInCar(Dictionary<string, string> _carData, string _partId, EditablePartTypeEnum currentType, out EditablePartTypeEnum _usedAtPartType)
	{
		if (_carData.ContainsKey(Util.GetName(EditablePartTypeEnum.frontroller))&& _carData[Util.GetName(EditablePartTypeEnum.frontroller)] == _partId)
		{
			_usedAtPartType = EditablePartTypeEnum.frontroller;
			return true;
		}
		if (_carData.ContainsKey(Util.GetName(EditablePartTypeEnum.midroller))&& _carData[Util.GetName(EditablePartTypeEnum.midroller)] == _partId)
		{
			_usedAtPartType = EditablePartTypeEnum.midroller;
			return true;
		}
		if (_carData.ContainsKey(Util.GetName(EditablePartTypeEnum.rearroller))&& _carData[Util.GetName(EditablePartTypeEnum.rearroller)] == _partId)
		{
			_usedAtPartType = EditablePartTypeEnum.rearroller;
			return true;
		}
		_usedAtPartType = currentType;
		return false;
	}

	/// <summary>
	/// Shows owned count against the limit stored in inventory data under the type's name, e.g. 12
	/// owned with a limit of 50; inventoryData is refreshed even when no panel exists.
	/// </summary>
	protected void updateInventorySize(PartsType partsType)
	{
		inventoryData = GameDataManager.PlayerDataManager.InventoryData;
		if (editPanel != null)
		{
			int currentSize = GameDataManager.PlayerDataManager.GetPartsList(partsType).Count;
			int maxSize = Convert.ToInt32(inventoryData[Util.GetName(partsType)]);
			editPanel.SetInventorySize(currentSize, maxSize);
		}
	}

	/// <summary>
	/// Activates the panel, then plays its enter animation; callback runs when that animation
	/// finishes.
	/// </summary>
	protected void showEditPage(System.Action callback = null)
	{
		editPanel.gameObject.SetActive(true);
		if (editPanel.gameObject.activeSelf)
		{
			editPanel.PlayViewEnterAnimation(() => {
				if(callback != null) { callback(); }
			});
		}
	}

	/// <summary>
	/// Deactivation waits for the leave animation so the panel stays visible while it animates.
	/// </summary>
	protected void hideEditPage()
	{
		if (editPanel.gameObject.activeSelf)
		{
			editPanel.PlayViewLeaveAnimation(() => {
				editPanel.gameObject.SetActive(false);
			});
		}
	}

	/// <summary>
	/// After the request, whatever the outcome, both layouts are re-read from player data, so after
	/// a failure the working copy falls back to the stored layout.
	/// </summary>
	protected void saveCar(System.Action<bool> _isCarSaveCallback = null)
	{
		saveCar(selectedCarID.Value, ModifiedCarDetail, delegate(bool _isSuccess) {
			Dictionary<string, string> orinCarDataDic = GameDataManager.PlayerDataManager.GetCarPartIdDict(selectedCarID.Value);
			originalCarDetail = new Dictionary<string, string>(orinCarDataDic);
			TwitchyDebug.UpdateDictionary("originalCarDetail", originalCarDetail);
			SetModifiedCarDetail(new Dictionary<string, string>(originalCarDetail));

			if (_isCarSaveCallback != null)
			{
				_isCarSaveCallback(_isSuccess);
			}
		});
	}

	/// <summary>
	/// Work runs in the Loader page's entry callback. DictFindValueDiff compares the given layout
	/// with the stored one; zero differences reports success without a server request.
	/// </summary>
	protected void saveCar(string carId, Dictionary<string, string> carDetail, System.Action<bool> _isCarSaveCallback = null)
	{
		addPage(MainUIController.PageEnum.Loader, () => {
			Dictionary<string, string> orinCarDataDic = GameDataManager.PlayerDataManager.GetCarPartIdDict(carId);

			int count = IteratorGeneral.DictFindValueDiff(carDetail, orinCarDataDic).Length;

			if(count <= 0)
			{
				if (_isCarSaveCallback != null)
				{
					_isCarSaveCallback(true);
				}
				return;
			}

			CustomizationAPIHandler.UpdateCar(carId, 
											  carDetail, 
											  delegate(bool _isSuccess) {

				if (_isCarSaveCallback != null)
				{
					_isCarSaveCallback(_isSuccess);
				}
			});
		}
		, null
		, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
	}

	/// <summary>
	/// Coming from RaceCarDetail the model is treated as already set up, so readiness is flagged at
	/// once; otherwise the model is built for selectedCarID asynchronously and shown.
	/// </summary>
	protected override void groupFirstPageEntering()
	{
		if (MainUIController.Instance.UIFsm.Fsm.PreviousActiveState.Name == "RaceCarDetail") {
			isCarReady = true;
			if (onCarReady != null) { onCarReady(); }
		} else {
			CarManager.SetupPlayerCar(CarRoomController.Instance.CustomModelCar, selectedCarID.Value, (string carName) => {
				isCarReady = true;
				if (onCarReady != null) { onCarReady(); }
			});

			CarRoomController.Instance.ShowCar();
		}

		// The Edit page is added without its enter animation and then deactivated; pages reveal it
		// with showEditPage.
		addGroupPage(MainUIController.PageEnum.Edit, () => {
			editPanel = (EditPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.Edit);
			editPanel.OnClickPanelButton += HandleOnClickPanelButton;
			editPanel.gameObject.SetActive(false);
		}, null, ChangePanelSubmission.ChangeActionFlag.SkipEnterAnim);

		// Clears any part left over from an earlier visit to the group.
		partModifying = null;
		base.groupFirstPageEntering();
	}

	void HandleOnClickPanelButton (int idx)
	{
		// Only index 0 is handled; other indices do nothing.
		if (idx == 0) { // GO TO SHOP
			MainUIController.Instance.MoveTo("SHOP/CURRENCY");
		}
	}

	/// <summary>
	/// Called when a page change is held by the blocker. Group-internal events pass; an outside
	/// event is refused and replayed with changeAction after the blocker is removed. That happens
	/// after a save, whether it succeeded or failed, or, when the main car lacks core parts, after
	/// the player agrees to revert. Any other popup response leaves the player on the page with the
	/// blocker in place.
	/// </summary>
	protected virtual void handleOnChangePanelSubmissionBlocked (System.Action<bool> _letPassCallback)
	{
		if (ChangePanelSubmission.isCurrentSubmissionEvent)
		{
			string submissionEvent = ChangePanelSubmission.CurrentEventToExecuteName;
			if (checkExecutedEventIsGroupInternal(submissionEvent))
			{
				_letPassCallback(true);
			}
			else
			{
				// The change is refused here and is issued again below once saving or reverting is
				// done.
				_letPassCallback(false);

				List<string> missingParts = CarRoomController.GetMissingCoreParts(ModifiedCarDetail);
				if (missingParts.Count > 0 && GameDataManager.PlayerDataManager.MainCarId == selectedCarID.Value)
				{
					PopupPanel _popup = PopupController.AddMissingPartsInMainCarPopup(missingParts);
					_popup.onResponded = (response) => {
						if (response == PopupPanel.ResponseEnum.Yes) {
							RevertCarDetail();
							ChangePanelSubmission.RemoveSubmissionBlocker(stateGroupName, isPlayCurrentLeave: false);
							changeAction(submissionEvent);
						}
					};
				}
				else
				{
					saveCar(delegate(bool success) {
						ChangePanelSubmission.RemoveSubmissionBlocker(stateGroupName, isPlayCurrentLeave: false);
						changeAction(submissionEvent);
					});
				}
			}
		}
		else
		{
			_letPassCallback(true);
		}
	}

	protected override void groupSet()
	{
		// Registers this group so page changes are routed to handleOnChangePanelSubmissionBlocked.
		ChangePanelSubmission.AddSubmissionBlocker(stateGroupName);

		Dictionary<string, string> orinCarDataDic = GameDataManager.PlayerDataManager.GetCarPartIdDict(selectedCarID.Value);
		originalCarDetail = new Dictionary<string, string>(orinCarDataDic);
		TwitchyDebug.UpdateDictionary("originalCarDetail", originalCarDetail);
		SetModifiedCarDetail(new Dictionary<string, string>(orinCarDataDic));
		// Cleared on every group entry.
		partsWithOriCarsRefRemoved = new Dictionary<string, string>();

		base.groupSet();
	}

	public override void OnEnter()
	{
		// Paired with the removal in OnExit, so handlers do not pile up across state entries.
		ChangePanelSubmission.OnSubmissionBlocked += handleOnChangePanelSubmissionBlocked;

		base.OnEnter();
	}
	
	public override void OnExit()
	{
		ChangePanelSubmission.OnSubmissionBlocked -= handleOnChangePanelSubmissionBlocked;

		// Moving to another state in the same group keeps the edit page and car; only leaving the
		// group tears them down and drops the blocker while keeping the current submission.
		if (checkExecutedEventIsGroupInternal())
		{
		}
		else
		{
			MainUIController.Instance.DestoryPage(MainUIController.PageEnum.Edit);
			ResourcesManager.UnloadPartIcons(partsType);
			// Resets any rotation of the car model and its shadow.
			CarRoomController.Instance.CustomModelCar.transform.localEulerAngles = Vector3.zero;
			CarRoomController.Instance.CustomModelCarUIInterface.CarShadow.transform.localEulerAngles = Vector3.zero;
			CarRoomController.Instance.HideCar();

			ChangePanelSubmission.RemoveSubmissionBlocker (stateGroupName, isRemoveCurrentSubmssion: false);
		}

		base.OnExit();
	}
}
