/*
 * Drives the car-edit screen where the player picks a part for one slot of the car being edited,
 * linking the part select panel, the 3D car preview and player data. On entry it wires the panel
 * callbacks and calls ReloadPartData, which builds the sorted inventory list that the panel
 * renders cell by cell through CreateNewPartCell. Focus, equip and unequip clicks change
 * partIDFocused and partIDEquipped, update ModifiedCarDetail and the per-part in-use records, and
 * ask for confirmation through popups when other slots or cars are affected. The type arrows move
 * to the neighbouring slot type and reload everything, and sorting choices are saved per slot
 * type.
 */
using UnityEngine;
using System.Collections.Generic;

[HutongGames.PlayMaker.ActionCategory("GameUI")]
public class PartsSelectAction : CarEditGroupAction
{
	private PartsSelectPanel partSelectPanel;
	/// <summary>
	/// Hint text for each slot type that cannot be edited on this car, keyed by the integer value
	/// of EditablePartTypeEnum and filled by CarRoomController.RetrieveUneditablePartType.
	/// </summary>
	private Dictionary<int, string> partsNotEditableHint;
	/// <summary>
	/// Part ID to the reason it cannot be equipped; emptied on every reload and filled as
	/// CreateNewPartCell builds each cell.
	/// </summary>
	private Dictionary<string, string> unequiptablePartInvsIDs;
	/// <summary>
	/// Inventory IDs for the current part type after sorting; an index here is the same index the
	/// panel uses for its cells.
	/// </summary>
	private List<string> partInvsIDs;
	public string partIDFocused;
	public string partIDEquipped;
	private bool partTypeEquipable = false;
	/// <summary>
	/// Set when a part that cannot be equipped is focused and the preview deselects every part, so
	/// the next equippable focus selects the slot again.
	/// </summary>
	private bool partsDeselected = false;
	private bool orderReverse = false;
	private string selectedSortType = "level";

	public PartsSelectAction ()
	{
	}

	public override void OnEnter ()
	{
		base.OnEnter ();
	}

	public override void OnExit ()
	{
		base.OnExit ();
	}

	/// <summary>
	/// Removing each handler before adding it keeps it subscribed only once when the page is
	/// entered again; the other callbacks are plain assignments, which replace any earlier handler.
	/// </summary>
	protected override void firstPageEntering()
	{
		partSelectPanel = (PartsSelectPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.PartSelect);
		partSelectPanel.onTypeArrowClicked -= HandleOnClickTypeArrow;
		partSelectPanel.onTypeArrowClicked += HandleOnClickTypeArrow;
		partSelectPanel.onClickHints -= HandleOnClickHints;
		partSelectPanel.onClickHints += HandleOnClickHints;
		partSelectPanel.onPartModify = HandleOnModifyPart;
		partSelectPanel.onPartEquip = HandleOnEquipPart;
		partSelectPanel.onPartFocus = HandleOnFocusPart;
		partSelectPanel.OnClickBackButton = pageBacked;
		partSelectPanel.onClickSort = HandleOnClickSort;

		CarRoomController.RetrieveUneditablePartType(ModifiedCarDetail, out this.partsNotEditableHint);
		// A slot type with an entry in the hint dictionary cannot be edited, so every cell built
		// for it is marked unable.
		this.partTypeEquipable = !partsNotEditableHint.ContainsKey((int)editablePartType);

		// select car part and set title/preview
		ReloadPartData(partsType);
	}

	/// <summary>
	/// Loads the part, mounts it on the preview car and, once the mount finishes, fills the detail
	/// view with it and the equipped part for comparison before running the callback. The sticker
	/// is only read for body parts.
	/// </summary>
	private void SetPartFocused(string _partID, System.Action callback)
	{
		PartsData partData = GameDataManager.PlayerDataManager.GetPartsData(_partID);
		string sticker = (partData.type == PartsType.body)? ((BodyData)partData).sticker : string.Empty;
		CarRoomController.Instance.SetCarPart(editablePartType, partData.partsId, sticker, () => {
			// Color is applied inside the mount callback so that it reaches the newly mounted body
			// model.
			if(editablePartType == EditablePartTypeEnum.body)
				CarRoomController.Instance.CustomModelCar.SetBodyColor(((BodyData)partData).color);

			PartsData partEquiped = GameDataManager.PlayerDataManager.GetPartsData(partIDEquipped);

			partSelectPanel.SetPartDetail(Twitchy.Localization.TwitchyDynamicLocalizer.Get(partData.partsId), partData, partEquiped);

			callback ();
		});
	}

	/// <summary>
	/// Opens the modify page (group action 0) for the given part. Missing core parts block saving
	/// only for the main car: the player can then revert to the saved car detail and continue
	/// without saving; other cars are saved first and the page opens only if the save succeeds.
	/// </summary>
	private void ModifyingPart(string _partID)
	{
		List<string> missingParts = CarRoomController.GetMissingCoreParts(ModifiedCarDetail);
		if(missingParts.Count > 0 && GameDataManager.PlayerDataManager.MainCarId == selectedCarID.Value){ // only mainCar need to ensure core parts are equiped
			PopupPanel popup = PopupController.AddMissingPartsInMainCarPopup(missingParts);
			popup.onResponded = delegate(PopupPanel.ResponseEnum _respond) {
				if(_respond == PopupPanel.ResponseEnum.Yes){
					this.RevertCarDetail();
					partModifying = GameDataManager.PlayerDataManager.GetPartsData(_partID);
					changeGroupAction(0);
				}
			};
		}else{
			this.saveCar((bool success) => {
				if(success){
					partModifying = GameDataManager.PlayerDataManager.GetPartsData(_partID);
					changeGroupAction(0);
				}
			});
		}
	}

	private void ReloadPartData(PartsType _type)
	{
		// view
		MainUIController.Instance.SetMenuTitle("SEL|LANGUAGE_SPACE|" + Util.GetName(editablePartType).ToUpper(), true, true, true);
            
		// The type label's screen position is passed so the camera frames the selected part next
		// to it.
		Vector3 pos = MainUIController.Instance.FrontUICanvas.worldCamera.WorldToScreenPoint(partSelectPanel.TypeDisplayArea.position);
		this.partsDeselected = false;
		CarRoomController.Instance.SelectAndLookAtCarPart(editablePartType, 0.5f, pos);
            
		// data
		partsType = _type;
		updateInventorySize(partsType);
		// Rebuilt here because CreateNewPartCell adds to it with Add, which would throw on an ID
		// that is already present.
		unequiptablePartInvsIDs = new Dictionary<string, string>();

		if(ModifiedCarDetail.ContainsKey(Util.GetName(editablePartType)))
			partIDEquipped = ModifiedCarDetail[Util.GetName(editablePartType)];
		else
			partIDEquipped = null;

		// Focus starts on the equipped part so the detail view and the highlighted cell agree
		// after a reload.
		partIDFocused = partIDEquipped;

		partSelectPanel.SetEquipMode(false);

		partInvsIDs = GameDataManager.PlayerDataManager.GetPartsList(partsType);
		partInvsIDs.Sort();

		// Taken after sorting so it matches the panel's cell order; -1 when nothing is equipped or
		// the ID is not in the list.
		int usedIdx = partInvsIDs.IndexOf(partIDEquipped);
		partSelectPanel.SetData(partInvsIDs, CreateNewPartCell, InitSortParts);

		if(partIDEquipped != null && partIDEquipped != ""){
			SetPartFocused(partIDEquipped, ()=>{
				partSelectPanel.FocusedPart(usedIdx, true);
				partSelectPanel.EquippedPart(usedIdx);
			});
		}else{
			// With an empty slot the preview part is removed and the panel shows no detail, focus
			// or equipped cell, all marked by index -1.
			CarRoomController.Instance.UnmountCarPart(editablePartType);
			partSelectPanel.SetPartDetail(string.Empty, null, null);
			partSelectPanel.FocusedPart(-1,false);
			partSelectPanel.EquippedPart(-1);
		}
	}

	/// <summary>
	/// Fills one panel cell from the part at the given list index and returns its data. A cell
	/// shows either the in-use marker or the new marker, never both, with in-use taking priority.
	/// </summary>
	private PartsData CreateNewPartCell(int idx, PartSelectCell partCell)
	{
		PartsData data = GameDataManager.PlayerDataManager.GetPartsData (partInvsIDs[idx]);
		UIResourceManager.SetPartIcon (data.resId, partCell.IconImage, data.type, true);
		if(data is BodyData){
			partCell.IconImage.color = ((BodyData)data).color;
			UIResourceManager.SetPartIcon (((BodyData)data).sticker, partCell.IconCoverImg, data.type, true);
		}else if(data is WheelData){
			partCell.size = Util.GetName(((WheelData)data).size);
		}

		// A part at or above its max level shows the localized MAX label; a part at level 3 of 5
		// shows "Lv.3".
		if(data.level >= data.maxLevel)
			partCell.level = Twitchy.Localization.TwitchyDynamicLocalizer.Get("MAX");
		else
			partCell.level = "Lv."+data.level;
		partCell.rank = UIResourceManager.GetGradeIcon ((GradeStar)data.grade);

		if(GameDataManager.PlayerDataManager.IsPartInUse(data.id))
			partCell.SetInUse(true);
		else if(GameLocalSaveManager.IsNewPart(data.id))
			partCell.SetNew(true);

		partCell.SetLocked(GameLocalSaveManager.IsPartLocked(data.id));

		// Parts that fail CheckPartEquiptable against the car being edited keep their hint for
		// HandleOnFocusPart, which shows it when such a part is focused.
		if(partTypeEquipable){
			string resultHint;	
			if(CarRoomController.CheckPartEquiptable (data, ModifiedCarDetail, out resultHint)){
				// Equiptable part
			}else{
				this.unequiptablePartInvsIDs.Add(data.id, resultHint);
				partCell.SetUnable(true);
			}
		}else{
			partCell.SetUnable(true);
		}

		// Up to three mod slot icons are shown. An icon value is the slot type's number, plus 3
		// when the slot has count 0 and a non-zero type, so type 2 with count 0 shows icon 5;
		// positions beyond the part's slots show None.
		if(data.modSlots != null){
			for(int i=0;i<3;i++){
				if(i < data.modSlots.Length){
					int modIdx = (int)data.modSlots[i].type;
					if(modIdx != 0 && data.modSlots[i].count == 0)
						modIdx += 3;
					partCell.SetMod(i, modIdx);
				}else
					partCell.SetMod(i, (int)ModSlotsDetail.TypeEnum.None);
			}
		}

		return data;
	}
	
	/// <summary>
	/// Steps to the neighbouring slot type and reloads the list for it. The uneditable table is
	/// read again first because equips on the previous type may have changed which slots are
	/// editable.
	/// </summary>
	private void ChangeType(int delta)
	{
		CarRoomController.RetrieveUneditablePartType(ModifiedCarDetail, out this.partsNotEditableHint);

		editablePartType = NextEditablePartTypeEnum(editablePartType, delta);
		this.partTypeEquipable = !partsNotEditableHint.ContainsKey((int)editablePartType);

		if(!this.partTypeEquipable){
			partSelectPanel.SetHintsBoxVisible(true, partsNotEditableHint[(int)editablePartType]);
		}else{
			partSelectPanel.SetHintsBoxVisible(false, Twitchy.Localization.TwitchyDynamicLocalizer.Get(Util.GetName(editablePartType)+"_detail"));
		}

		ReloadPartData(CarRoomController.ConvertEditablePartTypeNameToPartType(editablePartType));

		// The arrows disabled by HandleOnClickTypeArrow come back after half a second, which stops
		// rapid clicks from starting overlapping reloads.
		TweenBridge.delayedCall(0.5f, ()=> {
			partSelectPanel.EnableArrow(true);
		});
	}

	/// <summary>
	/// Wraps the enum index over 0 to 11 with Mathf.Repeat: index 0 with delta -1 gives 11, and
	/// index 11 with delta +1 gives 0.
	/// </summary>
	private EditablePartTypeEnum NextEditablePartTypeEnum(EditablePartTypeEnum current, int delta)
	{
		int length = 12;
		int index = (int)current;
		int newIndex = (int)Mathf.Repeat(index + delta, length*1f);
		return (EditablePartTypeEnum)newIndex;
	}

	/// <summary>
	/// Clears the equipped part of the current slot, releases its in-use record, clears the linked
	/// slots through ConfirmUnequip and resets the panel so nothing is focused or equipped.
	/// </summary>
	private void UnequipPart(List<EditablePartTypeEnum> linkedPartList)
	{
		GameDataManager.PlayerDataManager.SetPartInUse(partIDEquipped, null);
		partIDEquipped = null;
		partIDFocused = null;

		ConfirmUnequip(editablePartType, linkedPartList);

		partSelectPanel.SetPartDetail(string.Empty, null, null);
		partSelectPanel.FocusedPart(-1,false);
		partSelectPanel.EquippedPart(-1);
		partSelectPanel.SetEquipMode(true);
	}

	/// <summary>
	/// Clears a slot in ModifiedCarDetail and removes it from the preview. Linked slots are only
	/// cleared in the data, and the in-use record of each part they held is released using the ID
	/// that UpdateModifiedCarDetail returns.
	/// </summary>
	private void ConfirmUnequip(EditablePartTypeEnum targetType, List<EditablePartTypeEnum> linkedPartList = null)
	{
		CarRoomController.Instance.UnmountCarPart(targetType);
		UpdateModifiedCarDetail(Util.GetName(targetType), null);

		if(linkedPartList != null){
			foreach(EditablePartTypeEnum partType in linkedPartList){
				string linkedPartID = UpdateModifiedCarDetail(Util.GetName(partType), null);
				GameDataManager.PlayerDataManager.SetPartInUse(linkedPartID, null);
			}
		}
	}

	/// <summary>
	/// Frees the target slot and its linked slots in another car's stored part dictionary, then
	/// saves that car. The target part's own in-use record is left as is; ConfirmEquip later
	/// reassigns it to the current car.
	/// </summary>
	private void UnequipPartInOtherCar(string carId, EditablePartTypeEnum targetType, System.Action<bool> _isCarSaveCallback = null)
	{
		List<EditablePartTypeEnum> linkedParts = ModelCar.GetLinkedPartsType(targetType);
		Dictionary<string, string> equippedParts = GameDataManager.PlayerDataManager.GetCarPartIdDict(carId);
		equippedParts[Util.GetName(targetType)] = null;
		if(linkedParts != null){
			foreach(EditablePartTypeEnum linkedType in linkedParts){
				string linkedParttypeName = Util.GetName(linkedType);
				if(equippedParts.ContainsKey(linkedParttypeName)){
					string linkedPartID = equippedParts[linkedParttypeName];
					equippedParts[linkedParttypeName] = null;
					GameDataManager.PlayerDataManager.SetPartInUse(linkedPartID, null);
				}
			}
		}
		this.saveCar(carId, equippedParts, _isCarSaveCallback);
	}

	/// <summary>
	/// Chooses how to equip the focused part from the car that last used it: no car equips at once;
	/// the current car asks before moving it out of its other slot; the main car only shows a
	/// message and does not equip; any other car asks, frees the part there, saves that car and
	/// then equips.
	/// </summary>
	private void EquipPart(List<EditablePartTypeEnum> linkedPartList)
	{
		string lastCarId = GameDataManager.PlayerDataManager.GetPartCarId(partIDFocused);
		// no last use
		if(Util.IsNullOrEmpty(lastCarId)){
			ConfirmEquip(linkedPartList);
		}else if(lastCarId == selectedCarID.Value){ // last use in current car
			string useInType = GetPartPosUseInCar(partIDFocused, ModifiedCarDetail);
			// The popup only appears when the part occupies a slot in the edited car detail.
			if(!Util.IsNullOrEmpty(useInType)){
				PopupPanel popup = PopupController.AddConfirmPopup(string.Empty, string.Format(Twitchy.Localization.TwitchyDynamicLocalizer.Get("PART_USEIN_CURRENT"), Twitchy.Localization.TwitchyDynamicLocalizer.Get(useInType), Twitchy.Localization.TwitchyDynamicLocalizer.Get(Util.GetName(editablePartType))), Twitchy.Localization.TwitchyDynamicLocalizer.Get("YES"), Twitchy.Localization.TwitchyDynamicLocalizer.Get("NO"), PopupController.PopupActionEnum.Queue);
				popup.onResponded = delegate(PopupPanel.ResponseEnum _respond) {
					if (_respond == PopupPanel.ResponseEnum.Yes)
					{
						ConfirmUnequip(Util.ParseTo<EditablePartTypeEnum>(useInType));
						ConfirmEquip(linkedPartList);
					}
				};
			}
		}else if(GameDataManager.PlayerDataManager.MainCarId == lastCarId){ // last use in mainCar
			PopupController.AddMessagePopup(string.Empty, Twitchy.Localization.TwitchyDynamicLocalizer.Get("PART_USEIN_MAINCAR"));
		}else{
			PopupPanel popup = PopupController.AddConfirmPopup(string.Empty, Twitchy.Localization.TwitchyDynamicLocalizer.Get("PART_USEIN_OTHERCAR"), Twitchy.Localization.TwitchyDynamicLocalizer.Get("YES"), Twitchy.Localization.TwitchyDynamicLocalizer.Get("NO"), PopupController.PopupActionEnum.Queue);
			popup.onResponded = delegate(PopupPanel.ResponseEnum _respond) {
				if (_respond == PopupPanel.ResponseEnum.Yes)
				{
					UnequipPartInOtherCar(lastCarId, editablePartType, delegate(bool success) {
						ConfirmEquip(linkedPartList);
						removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
					});
				}
			};
		}
	}

	/// <summary>
	/// Moves the in-use record from the previously equipped part to the focused one under the
	/// current car, updates the panel and car detail, then clears the given linked slots and
	/// releases their parts.
	/// </summary>
	private void ConfirmEquip(List<EditablePartTypeEnum> linkedPartList)
	{
		GameDataManager.PlayerDataManager.SetPartInUse(partIDEquipped, null);

		partIDEquipped = partIDFocused;
		GameDataManager.PlayerDataManager.SetPartInUse(partIDEquipped, selectedCarID.Value);

		int idx = partInvsIDs.IndexOf(partIDEquipped);
		partSelectPanel.EquippedPart(idx);
		partSelectPanel.SetEquipMode(false);
		UpdateModifiedCarDetail(Util.GetName(editablePartType), partIDEquipped);

		// unequip the linked parts
		foreach(EditablePartTypeEnum linkedType in linkedPartList)
		{
			string linkedPartID = UpdateModifiedCarDetail(Util.GetName(linkedType), null);
			GameDataManager.PlayerDataManager.SetPartInUse(linkedPartID, null);
		}
	}

	/// <summary>
	/// Lists equipped slots that conflict with a chassis candidate: a rear stay when the chassis
	/// has no rear bumper, and a motor or gearset whose double-shaft setting differs from the
	/// chassis. Parts of any other type return an empty list.
	/// </summary>
	private List<EditablePartTypeEnum> GetUnablePartsType(PartsData partsData)
	{
		List<EditablePartTypeEnum> unablePartList = new List<EditablePartTypeEnum>();

		if(partsData.type == PartsType.chassis)
		{
			ChassisData chassisData = (ChassisData)partsData;
			if(ModifiedCarDetail.ContainsKey("rearstay") && (!Util.IsNullOrEmpty(ModifiedCarDetail["rearstay"])) && !chassisData.rearBumper)
				unablePartList.Add(EditablePartTypeEnum.rearstay);

			if(ModifiedCarDetail.ContainsKey("motor") && (!Util.IsNullOrEmpty(ModifiedCarDetail["motor"]))){
				MotorData motorData = (MotorData)GameDataManager.PlayerDataManager.GetPartsData(ModifiedCarDetail["motor"]);
				if(motorData.doubleShaft != chassisData.doubleShaft)
					unablePartList.Add(EditablePartTypeEnum.motor);
			}

			if(ModifiedCarDetail.ContainsKey("gearset") && (!Util.IsNullOrEmpty(ModifiedCarDetail["gearset"]))){
				GearsetData gearsetData = (GearsetData)GameDataManager.PlayerDataManager.GetPartsData(ModifiedCarDetail["gearset"]);
				if(gearsetData.doubleShaft != chassisData.doubleShaft)
					unablePartList.Add(EditablePartTypeEnum.gearset);
			}
		}

		return unablePartList;
	}

	/// <summary>
	/// When another part is only being previewed, the equipped part is mounted again before the
	/// type changes so the preview matches the saved choice. Button 0 moves back and any other
	/// button moves forward.
	/// </summary>
	private void HandleOnClickTypeArrow(int buttonIdx)
	{
		partSelectPanel.EnableArrow(false);
		if(!string.IsNullOrEmpty(this.partIDEquipped)){
			if(this.partIDEquipped != this.partIDFocused){
				this.partIDFocused = this.partIDEquipped;
				this.SetPartFocused(this.partIDFocused, ()=>{
					ChangeType(buttonIdx == 0? -1 : 1);
				});
			}else{
				ChangeType(buttonIdx == 0? -1 : 1);
			}
		}else{
			ChangeType(buttonIdx == 0? -1 : 1);
		}
	}

	private void HandleOnClickHints()
	{
		// Passes null when the type cannot be edited or nothing is focused, and otherwise the
		// localized detail text for the current slot type.
		if(!this.partTypeEquipable){
			this.partSelectPanel.SetHintsBoxVisible(null);
		}else if(string.IsNullOrEmpty(this.partIDFocused)){
			this.partSelectPanel.SetHintsBoxVisible(null);
		}else{
			this.partSelectPanel.SetHintsBoxVisible(Twitchy.Localization.TwitchyDynamicLocalizer.Get(Util.GetName(editablePartType)+"_detail"));
		}
	}

	private void HandleOnModifyPart()
	{
		this.ModifyingPart(this.partIDFocused);
	}
	
	/// <summary>
	/// Equip is ignored when the focused part is already equipped, and unequip is ignored unless
	/// the focused part is the equipped one. When other slots are affected a popup lists them and
	/// the change runs only on Yes.
	/// </summary>
	private void HandleOnEquipPart(bool equip)
	{
		if(Util.IsNullOrEmpty(partIDFocused))
			return;

		if(equip)
		{
			if(partIDFocused == partIDEquipped)
				return;
			AudioManager.PlaySFX(AudioManager.SFXEnum.PART_EQUIP);
			PartsData partsData = GameDataManager.PlayerDataManager.GetPartsData(partIDFocused);

			List<EditablePartTypeEnum> unablePartList = GetUnablePartsType(partsData);
			if(unablePartList.Count == 0)
			{
				// The list is empty here, so EquipPart clears no linked slots.
				EquipPart(unablePartList);
			}
			else
			{
				PopupPanel popup = PopupController.AddUnablePartsInCarPopup(editablePartType, unablePartList);

				popup.onResponded = delegate(PopupPanel.ResponseEnum _response) {
					if(_response == PopupPanel.ResponseEnum.Yes)
					{
						EquipPart(unablePartList);
					}
				};
			}
		}
		else
		{
			if(partIDFocused != partIDEquipped)
				return;
			AudioManager.PlaySFX(AudioManager.SFXEnum.PART_UNEQUIP);
			List<EditablePartTypeEnum> linkedPartList = ModelCar.GetLinkedPartsType(editablePartType);

			if(linkedPartList.Count == 0)
			{
				UnequipPart(linkedPartList);
			}
			else
			{
				PopupPanel popup = PopupController.AddUnequipLinkedPartsPopup(editablePartType, linkedPartList);

				popup.onResponded = delegate(PopupPanel.ResponseEnum _response) {
					if(_response == PopupPanel.ResponseEnum.Yes)
					{
						UnequipPart(linkedPartList);
					}
				};
			}
		}
	}
	
	/// <summary>
	/// Focusing the part that is already focused does nothing. Equip mode is on whenever the
	/// focused part is not the equipped one.
	/// </summary>
	private void HandleOnFocusPart(int idx)
	{
		if(partIDFocused == partInvsIDs[idx])
			return;
		partIDFocused = partInvsIDs[idx];
		partSelectPanel.SetEquipMode(partIDFocused != partIDEquipped);

		if(GameLocalSaveManager.IsNewPart(partIDFocused))
		{
			// The new marker is cleared in the cell and in local save at the moment of focus.
			partSelectPanel.GetPartCell(partIDFocused).SetNew(false);
			// update the new label immediately
			GameLocalSaveManager.RemoveNewParts(partIDFocused);
			GameLocalSaveManager.SaveLastNewParts();
		}

		// Equippable parts are mounted on the preview; other parts leave the preview with nothing
		// selected and show their details without an equipped part to compare, plus a hint giving
		// why the slot or part is unavailable.
		if(this.partTypeEquipable && !this.unequiptablePartInvsIDs.ContainsKey(partInvsIDs[idx])){
			if(this.partsDeselected){
				this.partsDeselected = false;
				CarRoomController.Instance.SelectCarPart(editablePartType);
			}
			SetPartFocused(partIDFocused, ()=>{
				partSelectPanel.FocusedPart(idx, true);
			});
			this.partSelectPanel.SetHintsBoxVisible(false, Twitchy.Localization.TwitchyDynamicLocalizer.Get(Util.GetName(editablePartType) + "_detail"));
			return;
		}

		this.partsDeselected = true;
		this.partSelectPanel.FocusedPart(idx, false);
		CarRoomController.Instance.DeselectAllCarPart();

		if(!this.partTypeEquipable){
			this.partSelectPanel.SetHintsBoxVisible(true, partsNotEditableHint[(int)editablePartType]);
		}else{
			this.partSelectPanel.SetHintsBoxVisible(true, Twitchy.Localization.TwitchyDynamicLocalizer.Get(Util.GetName(editablePartType) + "_unable"));
		}

		PartsData partData = GameDataManager.PlayerDataManager.GetPartsData(partIDFocused);
		partSelectPanel.SetPartDetail(Twitchy.Localization.TwitchyDynamicLocalizer.Get(partData.partsId), partData, null);
	}

	private void HandleOnClickSort(int subBtnIdx)
	{
		// Sub-button 0 flips the order of the current sort; any other index opens the sort type
		// popup.
		if(subBtnIdx == 0){ // reverse order
			orderReverse = !orderReverse;
			partSelectPanel.SortItems(selectedSortType, orderReverse);
		}else{ // select sort type
			selectSortType(editablePartType, (string sortType, bool reverse)=>{
				partSelectPanel.SortItems(sortType, reverse);
			});
		}
	}

	/// <summary>
	/// Given to the panel's SetData; loads the saved sort type and order for the current slot type
	/// and applies them.
	/// </summary>
	private void InitSortParts()
	{
		GameLocalSaveManager.InitSortParts(editablePartType, delegate(string type, bool reverse) {
			this.selectedSortType = type;
			this.orderReverse = reverse;
			partSelectPanel.SortItems(selectedSortType, orderReverse);
		});
	}

	/// <summary>
	/// Saves the current reverse flag with the option, so orderReverse must already hold its new
	/// value when this is called.
	/// </summary>
	private void SaveSortType(EditablePartTypeEnum type, string option)
	{
		GameLocalSaveManager.SaveSortType (type, option, this.orderReverse);
	}

	/// <summary>
	/// Opens a selection popup with the sort options for the slot type, with the current sort
	/// preselected (-1 if it is not among them). Picking the current option again flips the order:
	/// with "level" ascending, choosing "level" gives "level" reversed, while a different option
	/// keeps the current order.
	/// </summary>
	private void selectSortType(EditablePartTypeEnum type, System.Action<string, bool> callback)
	{
		List<string> options = PartsDataManager.GetPartSortOptions(type);
		int selected = 0;
		selected = options.IndexOf(this.selectedSortType);

		Dictionary<string, object> data = new Dictionary<string, object>() {
			{"TYPE", "Selection"},
			{"TITLE", Twitchy.Localization.TwitchyDynamicLocalizer.Get("SELECT_SORT_TYPE")},
			{"OPTIONS", options},
			{"SMALL_OPTIONS", true},
			{"LOCALIZE_OPTIONS", true},
			{"SELECTED", selected}
		};
		SelectionPopup popup = (SelectionPopup)PopupController.AddPopup(data, PopupController.PopupActionEnum.Queue);

		popup.onSelected = delegate(int idx) {
			if(idx == selected)
				this.orderReverse = !this.orderReverse;
			this.selectedSortType = options[idx];
			SaveSortType(type, this.selectedSortType);
			callback.Invoke(this.selectedSortType, this.orderReverse);
			PopupController.DeletePopup(popup);
		};
		// A Yes response applies the current sort type with the reverse flag false, without
		// changing or saving the stored state.
		popup.onResponded = delegate(PopupPanel.ResponseEnum respond) {
			if(respond == PopupPanel.ResponseEnum.Yes){
				callback.Invoke(this.selectedSortType, false);
			}
		};
	}
}
