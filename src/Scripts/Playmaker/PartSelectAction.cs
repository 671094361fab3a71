/*
 * Runs the part selection screen for one car slot, editablePartType. It lists the player's parts
 * of the matching partsType, previews the focused part on the car model, and equips or unequips
 * parts by editing ModifiedCarDetail, a map from slot name to part id kept alongside
 * originalCarDetail. Rollers can sit in the front, middle or rear slot, so equipping or
 * unequipping one may move it between slots, and parts taken from another car are tracked in
 * partsWithOriCarsRefRemoved. The type arrows reset ModifiedCarDetail to the original, step to the
 * next editable slot and restart the group at action 2. Choosing modify saves the car, stores the
 * part in partModifying and moves to action 0.
 */
using System;
using UnityEngine;
using HutongGames.PlayMaker;
using Twitchy.Localization;

[ActionCategory("GameUI")]
public class PartSelectAction : CarEditGroupAction {
    /// <summary>
    /// Parts type at entry. OnExit unloads the icons for this type, because changeType may have
    /// changed partsType by then.
    /// </summary>
    protected PartsType startingPartsType;
    /// <summary>
    /// Screen position of the panel's type display area, passed to SelectAndLookAtCarPart.
    /// </summary>
    protected Vector3 typeDisplayAreaCenterPixelPos;
    protected int partToLoadPerFrame = 1;
    /// <summary>
    /// Duration passed to SelectAndLookAtCarPart when the camera turns to the slot.
    /// </summary>
    public float timeToLookAtPartType = 0.5f;
    protected PartSelectPanel partSelectPanel;

    //Part invs's id
    protected System.Collections.Generic.List<string> partInvsIDs;

    //store the id of the focused part invs
    protected string partIDFocused;
    //part id of the equipped part invs
    protected string partIDEquipped;

    /// <summary>
    /// Loads the part ids for partsType and derives the equipped and focused ids. Both come from
    /// the slot's entry in ModifiedCarDetail when it holds a non-empty id; a non-null partModifying
    /// then overrides the focus, so the part last opened for modding stays focused. With no entry
    /// and no partModifying, both stay null.
    /// </summary>
    protected void ReportEquiptablePartInvsListAndPartIdxStates()
    {
        partInvsIDs = GameDataManager.PlayerDataManager.GetPartsList(partsType);
        partIDEquipped = null;
        partIDFocused = null;

        string tempPartId = null;
        if (ModifiedCarDetail.ContainsKey(Util.GetName(editablePartType)))
        {
            tempPartId = ModifiedCarDetail[Util.GetName(editablePartType)];
        }

        if (tempPartId != null && !string.IsNullOrEmpty(tempPartId))
        {
            partIDEquipped = tempPartId;
            partIDFocused = tempPartId;
        }

        if (partModifying != null)
        {
            partIDFocused = partModifying.id;
        }
    }

    /// <summary>
    /// Releases a part from the current slot and returns true when it stays in use on another slot
    /// or car. The caller then marks it used and, for a roller, remounts it on the slot in the out
    /// value, which starts as editablePartType and is overwritten by each roller check. Example: a
    /// roller that ModifiedCarDetail places on the rear slot while the front slot is being edited
    /// is written back to the rear entry, and true is returned. A roller found at the current slot
    /// returns false, unless originalCarDetail places it on another slot, which is then restored.
    /// </summary>
    protected bool unequipPart(string _partIDToUnEquipped, out EditablePartTypeEnum _previousEquippedRollerUsedAtCarPartType) {
        _previousEquippedRollerUsedAtCarPartType = editablePartType;
        // An empty id means nothing is equipped, so there is nothing to release.
        if (string.IsNullOrEmpty(_partIDToUnEquipped)) {
            return false;
        }

        if (editablePartType == EditablePartTypeEnum.frontroller ||
            editablePartType == EditablePartTypeEnum.midroller ||
            editablePartType == EditablePartTypeEnum.rearroller) {
            if (CarEditGroupAction.CheckIsRollerUsedInCar(ModifiedCarDetail, _partIDToUnEquipped, editablePartType, out _previousEquippedRollerUsedAtCarPartType)) {
                if (_previousEquippedRollerUsedAtCarPartType == editablePartType) {
                    if (CarEditGroupAction.CheckIsRollerUsedInCar(originalCarDetail, _partIDToUnEquipped, editablePartType, out _previousEquippedRollerUsedAtCarPartType)) {
                        if (_previousEquippedRollerUsedAtCarPartType == editablePartType) {
                            return false;
                        } else {
                            UpdateModifiedCarDetail(Util.GetName(_previousEquippedRollerUsedAtCarPartType), _partIDToUnEquipped);
                            return true;
                        }
                    } else {
                        return false;
                    }
                } else {
                    UpdateModifiedCarDetail(Util.GetName(_previousEquippedRollerUsedAtCarPartType), _partIDToUnEquipped);
                    return true;
                }
            } else if (CarEditGroupAction.CheckIsRollerUsedInCar(originalCarDetail, _partIDToUnEquipped, editablePartType, out _previousEquippedRollerUsedAtCarPartType)) {
                if (_previousEquippedRollerUsedAtCarPartType == editablePartType) {
                    UpdateModifiedCarDetail(Util.GetName(_previousEquippedRollerUsedAtCarPartType), null);
                    return false;
                } else {
                    UpdateModifiedCarDetail(Util.GetName(_previousEquippedRollerUsedAtCarPartType), _partIDToUnEquipped);
                    return true;
                }
            }
        }
        // Non-roller parts, and rollers in neither map, return true only when atEquipPart recorded
        // them as taken from another car; that record is removed here.
        if (partsWithOriCarsRefRemoved.ContainsKey(_partIDToUnEquipped)) {
            partsWithOriCarsRefRemoved.Remove(_partIDToUnEquipped);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Queues a message popup with the localized PART_WAS_USED text and an empty response handler.
    /// </summary>
    protected void popPartUsedPopPanel(PartsData _partData, System.Action _handleEquipPart) {
        PopupPanel popMsg = PopupController.AddMessagePopup(
            " ",
            TwitchyDynamicLocalizer.Get("PART_WAS_USED"),
            string.Empty,
            PopupController.PopupActionEnum.Queue,
            null
        );
        popMsg.onResponded = (PopupPanel.ResponseEnum _response) => { };
    }

    //Setup functions for starting this state
    protected override void firstPageEntering() {
        // The debug dictionary is updated with both maps on entry and again after each equip
        // change.
        TwitchyDebug.UpdateDictionary("originalCarDetail", originalCarDetail);
        TwitchyDebug.UpdateDictionary("ModifiedCarDetail", ModifiedCarDetail);

        MainUIController.Instance.SetMenuTitle("SELECT|" + Util.GetName(editablePartType).ToUpper(), true, true, true);

        //get PartSelectPanel component from the UIView gameobject
        partSelectPanel = (PartSelectPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.PartSelect);
        //Add in all listeners for the different interactables

        partSelectPanel.onTypeArrowClicked -= handleOnClickTypeArrow;
        // Removing the handler before adding it keeps a single subscription when the state is
        // entered again. The other callbacks are assigned, so each assignment replaces the
        // previous one.
        partSelectPanel.onTypeArrowClicked += handleOnClickTypeArrow;
        partSelectPanel.onPartSelect = atModifyingPart;
        partSelectPanel.onPartEquipped = atEquipPart;
        partSelectPanel.onPartFocused = atFocusedPart;
        partSelectPanel.OnClickBackButton = pageBacked;

        SetTypeDisplayAreaCenterPixelPos(partSelectPanel);
        startingPartsType = partsType;

        // The camera turns to the slot only when the FSM's previous active state has the same name
        // as the current one.
        if (MainUIController.Instance.UIFsm.Fsm.PreviousActiveState.Name == MainUIController.Instance.UIFsm.Fsm.ActiveState.Name) {
            CarRoomController.Instance.SelectAndLookAtCarPart(editablePartType, timeToLookAtPartType, (Vector2)typeDisplayAreaCenterPixelPos);
        }
        partSelectPanel.PlayAnimation(0, true);

        ReportEquiptablePartInvsListAndPartIdxStates();
        partSelectPanel.SetStartingStates(partInvsIDs, partIDEquipped, partIDFocused, selectedCarID.Value, editablePartType, ModifiedCarDetail);

        // SetEquipBtnTxt gets false when the focused part is the equipped one and true otherwise;
        // two null ids count as equal.
        if (partIDFocused == partIDEquipped) {
            partSelectPanel.SetEquipBtnTxt(false);
        } else {
            partSelectPanel.SetEquipBtnTxt(true);
        }

        string why = string.Empty;
        // With nothing focused, both buttons are disabled. A focused part that CheckPartEquiptable
        // rejects disables only the equip button.
        if (partIDFocused == null) {
            partSelectPanel.SetEnableEquipBtn(false, true);
            partSelectPanel.SetEnableModifyBtn(false, true);
        } else if (!CarRoomController.CheckPartEquiptable(GameDataManager.PlayerDataManager.GetPartsData(partIDFocused), ModifiedCarDetail, out why)) {
            partSelectPanel.SetEnableEquipBtn(false, true);
        }

        partSelectPanel.PlayViewEnterAnimation();

        Action afterLoadingPartIcons = () => {
            partSelectPanel.SetCellsPartsIcons();
        };
        // Cell icons are applied only after the icons for partsType have loaded.
        ResourcesManager.CheckgateLoadPartIcons(partsType, afterLoadingPartIcons);

        // This subscription is removed in OnExit.
        CarRoomController.Instance.CustomModelCar.onPartsUnmounted += atPartsUnmountedAutomatically;

        base.firstPageEntering();
    }

    /// <summary>
    /// Keeps ModifiedCarDetail in step with the model by clearing a slot's entry when the model
    /// drops that part on its own.
    /// </summary>
    protected void atPartsUnmountedAutomatically(EditablePartTypeEnum _partMountType)
    {
        UpdateModifiedCarDetail(Util.GetName(_partMountType), null);
    }

    //player decide to go into the part menu
    protected void atModifyingPart(string _partID) {
        // The car is saved first. Then partModifying is set, and the group moves to action 0. On
        // return, ReportEquiptablePartInvsListAndPartIdxStates focuses this part again.
        saveCar((success) =>
        {
            partModifying = GameDataManager.PlayerDataManager.GetPartsData(_partID);
            changeGroupAction(0, ChangePanelSubmission.ChangeActionFlag.Default);
        });
    }

    //player pick a focused part invs
    protected void atFocusedPart(string _partID) {
        // Empty ids are ignored. Focusing only previews the part on the model and does not change
        // ModifiedCarDetail. A body part also gets its sticker and, after mounting, its color.
        if (string.IsNullOrEmpty(_partID)) {
            return;
        }
        partIDFocused = _partID;
        partSelectPanel.SetEnableModifyBtn(partIDFocused != null, false);
        string why = string.Empty;
        if (CarRoomController.CheckPartEquiptable(GameDataManager.PlayerDataManager.GetPartsData(partIDFocused), ModifiedCarDetail, out why)) {
            partSelectPanel.SetEnableEquipBtn(true, false);
        } else {
            partSelectPanel.SetEnableEquipBtn(false, false);
        }

        if (partIDFocused == partIDEquipped) {
            partSelectPanel.SetEquipBtnTxt(false);
        } else {
            partSelectPanel.SetEquipBtnTxt(true);
        }

        PartsData partData = GameDataManager.PlayerDataManager.GetPartsData(_partID);
        string sticker = ((int)partsType == (int)PartsType.body) ? ((BodyData)partData).sticker : string.Empty;
        CarRoomController.Instance.SetCarPart(editablePartType, partData.partsId, sticker, () => {
            if ((int)editablePartType == (int)PartsType.body) {
                CarRoomController.Instance.CustomModelCar.SetBodyColor(((BodyData)partData).color);
            }
        });

        partSelectPanel.SetFocusedPart(_partID, true);
    }

    //player pick the part invs to equip
    protected void atEquipPart(string _partID) {
        // partData is read for the focused part, not for _partID. Clicking the equipped part
        // unequips it: the focus stays on it, the slot is emptied on the model, and both buttons
        // are disabled.
        PartsData partData = GameDataManager.PlayerDataManager.GetPartsData(partIDFocused);
        if (partIDEquipped == _partID) {
            AudioManager.PlaySFX(AudioManager.SFXEnum.PART_UNEQUIP);
            partIDFocused = _partID;
            partIDEquipped = null;

            partSelectPanel.SetEquipPart(null, true);
            partSelectPanel.SetFocusedPart(null, true);

            partSelectPanel.SetEquipBtnTxt(true);
            partSelectPanel.SetEnableEquipBtn(false);
            partSelectPanel.SetEnableModifyBtn(false);

            CarRoomController.Instance.UnmountCarPart(editablePartType);

            EditablePartTypeEnum partPreviousUsedEditablePartType;
            // If the part is still in use elsewhere, it is marked used, and a roller is remounted
            // on the slot that unequipPart reported.
            if (unequipPart(_partID, out partPreviousUsedEditablePartType)) {
                partSelectPanel.SetUsedPart(_partID);
                PartsData _partData = GameDataManager.PlayerDataManager.GetPartsData(_partID);
                if (_partData != null && _partData.type == PartsType.roller) {
                    CarRoomController.Instance.SetCarPart(partPreviousUsedEditablePartType, _partData.partsId);
                }
            }

            // The slot entry is cleared last, after unequipPart has restored any other slot.
            UpdateModifiedCarDetail(Util.GetName(editablePartType), null);
        } else {
            AudioManager.PlaySFX(AudioManager.SFXEnum.PART_EQUIP);
            // First releases whatever this slot had equipped, remounting it only when it is a
            // roller of the selected car.
            Action handleEquipPart = () => {
                EditablePartTypeEnum partPreviousUsedEditablePartType;
                if (unequipPart(partIDEquipped, out partPreviousUsedEditablePartType)) {
                    partSelectPanel.SetUsedPart(partIDEquipped);
                    PartsData _partData = GameDataManager.PlayerDataManager.GetPartsData(partIDEquipped);
                    if (_partData != null && _partData.carId == selectedCarID.Value && _partData.type == PartsType.roller) {
                        CarRoomController.Instance.SetCarPart(partPreviousUsedEditablePartType, _partData.partsId);
                    }
                }

                bool rollerHandled = false;
                EditablePartTypeEnum rollerUsedEditablePartType = EditablePartTypeEnum.body;
                // A roller already placed in the edited or original car is moved here; if it sat
                // on another slot, that slot is unmounted and cleared. Because of ||, the slot
                // comes from ModifiedCarDetail when the roller is found there, and otherwise from
                // originalCarDetail.
                if (partData.type == PartsType.roller) {
                   if (CarEditGroupAction.CheckIsRollerUsedInCar(ModifiedCarDetail, partData.id, editablePartType, out rollerUsedEditablePartType)
                        || CarEditGroupAction.CheckIsRollerUsedInCar(originalCarDetail, partData.id, editablePartType, out rollerUsedEditablePartType)) {
                        if (rollerUsedEditablePartType == editablePartType) {
                            UpdateModifiedCarDetail(Util.GetName(editablePartType), _partID);
                        } else {
                            CarRoomController.Instance.UnmountCarPart(rollerUsedEditablePartType);
                            UpdateModifiedCarDetail(Util.GetName(editablePartType), _partID);
                            UpdateModifiedCarDetail(Util.GetName(rollerUsedEditablePartType), null);
                        }
                        rollerHandled = true;
                    }
                }

                if (!rollerHandled) {
                    // A part assigned to another car is written straight into ModifiedCarDetail,
                    // and its owner car id is recorded in partsWithOriCarsRefRemoved so
                    // unequipPart can hand it back. Rollers skip the record when it already
                    // exists. Parts of this car, or of no car, go through UpdateModifiedCarDetail.
                    if (!string.IsNullOrEmpty(partData.carId) && partData.carId != selectedCarID.Value) {
                        ModifiedCarDetail[Util.GetName(editablePartType)] = _partID;
                        if (partData.type == PartsType.roller) {
                            if (!partsWithOriCarsRefRemoved.ContainsKey(partData.id)) {
                                partsWithOriCarsRefRemoved.Add(partData.id, partData.carId);
                            }
                        } else {
                            partsWithOriCarsRefRemoved.Add(partData.id, partData.carId);
                        }
                    } else {
                        UpdateModifiedCarDetail(Util.GetName(editablePartType), _partID);
                    }
                }

                partIDFocused = _partID;
                partIDEquipped = _partID;
                partSelectPanel.SetEquipPart(_partID, true);
                partSelectPanel.SetFocusedPart(_partID, true);
                partSelectPanel.SetEquipBtnTxt(false);
            };
            // A part that CheckIsPartUsed reports as used goes to popPartUsedPopPanel instead of
            // running handleEquipPart here.
            if (CarEditGroupAction.CheckIsPartUsed(ModifiedCarDetail, editablePartType, selectedCarID.Value, partData)) {
                popPartUsedPopPanel(partData, handleEquipPart);
            } else {
                handleEquipPart();
            }
        }
        TwitchyDebug.UpdateDictionary("originalCarDetail", originalCarDetail);
        TwitchyDebug.UpdateDictionary("ModifiedCarDetail", ModifiedCarDetail);
    }

    /// <summary>
    /// Steps the enum index by delta using IndexLoop over the enum's value count, then skips
    /// battery. Landing on battery gives body when stepping forward and rearroller when stepping
    /// backward. The int is then used directly as an enum value.
    /// </summary>
    private int NextEditablePartTypeEnum(int current, int delta) {
        int idx = Twitchy.Math.MathGeneral.IndexLoop(Enum.GetValues(typeof(EditablePartTypeEnum)).Length, current, delta);
        if (idx == (int)EditablePartTypeEnum.battery && delta > 0) {
            idx = (int)EditablePartTypeEnum.body;
        } else if (idx == (int)EditablePartTypeEnum.battery && delta < 0) {
            idx = (int)EditablePartTypeEnum.rearroller;
        }
        return idx;
    }

    protected void handleOnClickTypeArrow(int _idx) {
        changeType(_idx);
    }

    //handle type of part invs changing
    private void changeType(int _idx) {
        //re-equip the original part invs's id
        if (partIDEquipped != partIDFocused && !string.IsNullOrEmpty(partIDEquipped)) {
            // A part that was previewed but not equipped is undone on the model: the equipped part
            // is remounted, or the slot is unmounted when nothing is equipped.
            PartsData partData = GameDataManager.PlayerDataManager.GetPartsData(partIDEquipped);
            string sticker = ((int)partsType == (int)PartsType.body) ? ((BodyData)partData).sticker : string.Empty;
            CarRoomController.Instance.SetCarPart(editablePartType, partData.partsId, sticker, () => {
                if ((int)partsType == (int)PartsType.body) {
                    CarRoomController.Instance.CustomModelCar.SetBodyColor(((BodyData)partData).color);
                }
            });
        } else if (partIDEquipped != partIDFocused) {
            CarRoomController.Instance.UnmountCarPart(editablePartType);
        }
        // ModifiedCarDetail is reset to a new copy of originalCarDetail, so edits to this slot and
        // any other are dropped before switching.
        SetModifiedCarDetail(new System.Collections.Generic.Dictionary<string, string>(originalCarDetail));

        int editablePartTypeEnumIndex = (int)editablePartType;
        System.Collections.Generic.Dictionary<int, string> usedCarParts_ignoreNoPrintableParts;
        // Slots listed in the map from RetrieveUneditablePartType are skipped. An _idx of 0 steps
        // backward and any other value steps forward. The loop ends only when it reaches a slot
        // that is not in that map.
        CarRoomController.RetrieveUneditablePartType(ModifiedCarDetail, out usedCarParts_ignoreNoPrintableParts);
        while (true) {
            if (_idx == 0) {
                editablePartTypeEnumIndex = NextEditablePartTypeEnum(editablePartTypeEnumIndex, -1);
            } else {
                editablePartTypeEnumIndex = NextEditablePartTypeEnum(editablePartTypeEnumIndex, 1);
            }
            if (!usedCarParts_ignoreNoPrintableParts.ContainsKey(editablePartTypeEnumIndex)) {
                break;
            }
        }
        // The group restarts at action 2 with the new slot and its parts type and inventory size.
        editablePartType = (EditablePartTypeEnum)editablePartTypeEnumIndex;
        partsType = CarRoomController.ConvertEditablePartTypeNameToPartType(editablePartType);
        updateInventorySize(partsType);
        changeGroupAction(2, ChangePanelSubmission.ChangeActionFlag.Default);
    }

    protected override void atBeginLeave(string _executingEvent) {
        // Only on internal event 1 is the model set back to what ModifiedCarDetail holds for this
        // slot. The panel's focus and buttons are cleared when the slot is empty, and
        // partModifying is cleared.
        if (_executingEvent == groupInternalEvents[1].Name) {
            PartsData partData = null;
            if (ModifiedCarDetail.ContainsKey(Util.GetName(editablePartType))) {
                partData = GameDataManager.PlayerDataManager.GetPartsData(ModifiedCarDetail[Util.GetName(editablePartType)]);
            }

            if (partData == null) {
                CarRoomController.Instance.UnmountCarPart(editablePartType);
                partSelectPanel.SetFocusedPart(null, true);
                partSelectPanel.SetEnableEquipBtn(false);
                partSelectPanel.SetEnableModifyBtn(false);
            } else {
                string sticker = ((int)partsType == (int)PartsType.body) ? ((BodyData)partData).sticker : string.Empty;
                CarRoomController.Instance.SetCarPart(editablePartType, partData.partsId, sticker, () => {
                    if ((int)partsType == (int)PartsType.body) {
                        CarRoomController.Instance.CustomModelCar.SetBodyColor(((BodyData)partData).color);
                    }
                });
            }

            partModifying = null;
        }

        base.atBeginLeave(_executingEvent);
    }

    protected void SetTypeDisplayAreaCenterPixelPos(PartSelectPanel _partSelectPanel)
    {
        // Converts the type display area's world position to screen pixels through the front
        // canvas's world camera.
        RectTransform controlPanelImgTF = _partSelectPanel.TypeDisplayArea;
        typeDisplayAreaCenterPixelPos = MainUIController.Instance.FrontUICanvas.worldCamera.WorldToScreenPoint(controlPanelImgTF.transform.position);
    }

    public override void OnExit()
    {
        // Matches the subscription added in firstPageEntering.
        CarRoomController.Instance.CustomModelCar.onPartsUnmounted -= atPartsUnmountedAutomatically;

        string _executingEvent = getExecutedEventName();
        // On internal events 1 and 2, partModifying is cleared and the icons loaded for
        // startingPartsType are unloaded.
        if (_executingEvent == groupInternalEvents[1].Name || _executingEvent == groupInternalEvents[2].Name) {
            partModifying = null;
            ResourcesManager.UnloadPartIcons(startingPartsType);
        }
        base.OnExit();
    }
}
