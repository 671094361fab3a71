/*
 * Runs the part-upgrade screen. It opens the upgrade panel and lists the player's other parts of
 * the same parts type as material. It then spends the chosen materials to level up the part being
 * modified. firstPageEntering wires the panel events, and setUpgradePanelStartingStates loads the
 * ID list that the panel renders cell by cell through CreateNewPartCell. A selection goes through
 * handleOnPartsSelected for a coin check and a confirmation. After that, atUpgrade calls the
 * server under a loader page. On success it unmounts any consumed part from both car records and
 * rebuilds the list. The sort key and direction are two fields shared by the saved-preference
 * callback, the sort button and the sort popup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using Twitchy;
using Twitchy.Localization;

[HutongGames.PlayMaker.ActionCategory("GameUI")]
public class PartUpgradeAction : CarEditGroupAction
{
	/// <summary>
	/// IDs of the candidate material parts, indexed by CreateNewPartCell; rebuilt by
	/// setUpgradePanelStartingStates and never holding the part being upgraded.
	/// </summary>
	protected List<string> partInvsIDs;
	protected PartUpgradePanel upgradePanel;

	/// <summary>
	/// Current sort key and direction; overwritten by the saved preference in InitSortParts and
	/// changed by the sort button or the sort popup.
	/// </summary>
	string selectedSortType = "level";
	bool orderReverse;

	private void InitSortParts()
	{
		// The saved key and direction are copied into the fields before sorting, so later toggles
		// and popup picks start from the saved state.
		GameLocalSaveManager.InitSortParts(editablePartType, (type, reverse) => 
			{
				selectedSortType = type;
				orderReverse = reverse;
				upgradePanel.SortItems(selectedSortType, orderReverse);
			});
	}

	private void SaveSortType(EditablePartTypeEnum type, string option)
	{
		// The key is stored together with the current orderReverse, so the direction must already
		// be updated when this is called.
		GameLocalSaveManager.SaveSortType(type, option, orderReverse);
	}

	protected void setUpgradePanelStartingStates()
	{
		partInvsIDs = GameDataManager.PlayerDataManager.GetPartsList(partsType);
		// Removing the modified part's own ID keeps it from being offered as material for itself.
		partInvsIDs.Remove(partModifying.id);

		upgradePanel.SetData(partModifying.id, partInvsIDs, CreateNewPartCell, InitSortParts);
	}
	
	/// <summary>
	/// Fills one panel cell from the part at position idx in partInvsIDs and returns that part's
	/// data; idx must lie within that list.
	/// </summary>
	PartsData CreateNewPartCell(int idx, PartSelectCell partCell)
	{
		PartsData currPartData = GameDataManager.PlayerDataManager.GetPartsData(partInvsIDs[idx]);
		
		UIResourceManager.SetPartIcon(currPartData.resId, partCell.IconImage, currPartData.type, true);
		
		// Body parts get their tint and a sticker overlay on the cover image, wheels show their
		// size name, and other types show neither.
		if (currPartData is BodyData)
		{
			partCell.IconImage.color = (currPartData as BodyData).color;
			UIResourceManager.SetPartIcon((currPartData as BodyData).sticker, partCell.IconCoverImg, currPartData.type, true);
		}
		else if (currPartData is WheelData)
		{
			partCell.size = ((currPartData as WheelData).size).GetName();
		}
			
		// A part at or above maxLevel shows the localized MAX label; for example, level 5 of 5
		// shows MAX while level 4 of 5 shows Lv.4.
		if (currPartData.level >= currPartData.maxLevel)
		{
			partCell.level = "MAX".Localize();
		}
		else
		{
			partCell.level = "Lv." + currPartData.level;
		}
		
		partCell.rank = UIResourceManager.GetGradeIcon((GradeStar)currPartData.grade);

		// In-use takes precedence, so a part that is both in use and new shows only the in-use
		// mark.
		if (GameDataManager.PlayerDataManager.IsPartInUse(currPartData.id))
		{
			partCell.SetInUse(true);
		}
		else if (GameLocalSaveManager.IsNewPart(currPartData.id))
		{
			partCell.SetNew(true);
		}
		
		partCell.SetLocked(GameLocalSaveManager.IsPartLocked(currPartData.id));

		// Exactly three mod icons are set when modSlots exists: slots beyond the array get None,
		// and when modSlots is null the cell's mod icons are not touched.
		if (currPartData.modSlots != null)
		{
			for (int i = 0; i < 3; i++)
			{
				if (i < currPartData.modSlots.Length)
				{
					int modType = (int)currPartData.modSlots[i].type;
					// A non-empty slot whose count is zero is passed with its type code raised by
					// 3; for example, type 2 with count 0 is sent as 5.
					if (modType != (int)ModSlotsDetail.TypeEnum.Empty && currPartData.modSlots[i].count == 0)
					{
						modType += 3;
					}

					partCell.SetMod(i, modType);
				}
				else
				{
					partCell.SetMod(i, (int)ModSlotsDetail.TypeEnum.None);
				}
			}
		}


		
		return currPartData;
	}

	/// <summary>
	/// Upgrades with the given materials directly, without the coin check, the confirmation or the
	/// loader page that handleOnPartsSelected adds.
	/// </summary>
	public void ForceUpgrade(List<string> _usedPartsIDs)
	{
		atUpgrade(_usedPartsIDs);
	}

	protected void atUpgrade(List<string> _usedPartsIDs)
	{
		// The level is captured before the request so it can be compared once partModifying is
		// reloaded in the reply.
		int lastLevel = partModifying.level;

		CustomizationAPIHandler.UpgradePart(partModifying.id, _usedPartsIDs, (_isSuccess) =>
			{
				if(_isSuccess)
				{
					partModifying = GameDataManager.PlayerDataManager.GetPartsData(partModifying.id);
					// Level-up sound and animation play only when the level actually rose.
					if (partModifying.level > lastLevel)
					{
						AudioManager.PlaySFX(AudioManager.SFXEnum.PART_LEVELUP);
						upgradePanel.ShowLevelUpAnimation();
					}

					HashSet<string> materialPartIds = new HashSet<string>(_usedPartsIDs);
					// Rollers have three mount slots, so each roller slot is checked in both
					// ModifiedCarDetail and originalCarDetail; other types check only the slot
					// being edited.
					if(partsType == PartsType.roller)
					{
						if (ModifiedCarDetail.ContainsKey(EditablePartTypeEnum.frontroller.GetName()) && materialPartIds.Contains(ModifiedCarDetail[EditablePartTypeEnum.frontroller.GetName()]))
						{
							// A consumed roller in another slot is also removed from the displayed
							// car model; the slot being edited is only cleared in the data.
							if (editablePartType != EditablePartTypeEnum.frontroller)
							{
								CarRoomController.Instance.UnmountCarPart(EditablePartTypeEnum.frontroller);
							}

							CarRoomController.UnmountCarDataParts(ModifiedCarDetail, EditablePartTypeEnum.frontroller);
						}
						if (originalCarDetail.ContainsKey(EditablePartTypeEnum.frontroller.GetName()) && materialPartIds.Contains(originalCarDetail[EditablePartTypeEnum.frontroller.GetName()]))
						{
							CarRoomController.UnmountCarDataParts(originalCarDetail, EditablePartTypeEnum.frontroller);
						}
						if (ModifiedCarDetail.ContainsKey(EditablePartTypeEnum.midroller.GetName()) && materialPartIds.Contains(ModifiedCarDetail[EditablePartTypeEnum.midroller.GetName()]))
						{
							if (editablePartType != EditablePartTypeEnum.midroller)
							{
								CarRoomController.Instance.UnmountCarPart(EditablePartTypeEnum.midroller);
							}

							CarRoomController.UnmountCarDataParts(ModifiedCarDetail, EditablePartTypeEnum.midroller);
						}
						if (originalCarDetail.ContainsKey(EditablePartTypeEnum.midroller.GetName()) && materialPartIds.Contains(originalCarDetail[EditablePartTypeEnum.midroller.GetName()]))
						{
							CarRoomController.UnmountCarDataParts(originalCarDetail, EditablePartTypeEnum.midroller);
						}
						if (ModifiedCarDetail.ContainsKey(EditablePartTypeEnum.rearroller.GetName()) && materialPartIds.Contains(ModifiedCarDetail[EditablePartTypeEnum.rearroller.GetName()]))
						{
							if (editablePartType != EditablePartTypeEnum.rearroller)
							{
								CarRoomController.Instance.UnmountCarPart(EditablePartTypeEnum.rearroller);
							}

							CarRoomController.UnmountCarDataParts(ModifiedCarDetail, EditablePartTypeEnum.rearroller);
						}
						if (originalCarDetail.ContainsKey(EditablePartTypeEnum.rearroller.GetName()) && materialPartIds.Contains(originalCarDetail[EditablePartTypeEnum.rearroller.GetName()]))
						{
							CarRoomController.UnmountCarDataParts(originalCarDetail, EditablePartTypeEnum.rearroller);
						}
					}
					else
					{
						if (ModifiedCarDetail.ContainsKey(editablePartType.GetName()) && materialPartIds.Contains(ModifiedCarDetail[editablePartType.GetName()]))
						{
							CarRoomController.UnmountCarDataParts(ModifiedCarDetail, editablePartType);
						}
						if (originalCarDetail.ContainsKey(editablePartType.GetName()) && materialPartIds.Contains(originalCarDetail[editablePartType.GetName()]))
						{
							CarRoomController.UnmountCarDataParts(originalCarDetail, editablePartType);
						}
					}

					// Rebuilding the list drops the consumed parts and redraws the cells with
					// fresh data.
					setUpgradePanelStartingStates();

					FlurryTopManager.LogSuccessUpgrade(partModifying.type, partModifying.partsId, lastLevel, partModifying.level);
				}
				else
				{
					FlurryTopManager.LogFailUpgrade(partModifying.type, partModifying.partsId, partModifying.level, "error");
				}
				// The loader page is removed whether the upgrade succeeded or failed.
				removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
			});
	}

	protected override void firstPageEntering()
	{
		upgradePanel = (PartUpgradePanel)MainUIController.Instance.AddPanelView(MainUIController.PanelViewID.PartUpgrade);

		upgradePanel.OnClickBackButton += pageBacked;
		upgradePanel.OnPartsSelected += handleOnPartsSelected;
		upgradePanel.onClickSort += HandleOnClickSort;

		setUpgradePanelStartingStates();

		base.firstPageEntering();
	}

	protected void handleOnPartsSelected(List<string> _usedPartsIDs)
	{
		FlurryTopManager.LogClickUpgrade(partModifying.type, partModifying.partsId, partModifying.level);

		// Cost is the per-part price at the current level times the number of material parts; a
		// price of 100 with 3 parts gives 300.
		int cost = GameDataManager.PartsDataManager.GetUpgradeCost(partModifying.level) * _usedPartsIDs.Count;
		
		// With too few coins, no request is sent; the shortage popup is queued with an optional
		// jump to the currency shop, and the failure is logged.
		if (cost > GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.coins))
		{
			GameDataManager.StoreDataManager.ShowCurrencyNotEnoughPopup(StoreDataManager.Currency.coins, (gotoAdd) => 
				{
					if (gotoAdd)
					{
						MainUIController.Instance.MoveTo("SHOP/CURRENCY");
					}
				}, PopupController.PopupActionEnum.Queue);

			FlurryTopManager.LogFailUpgrade(partModifying.type, partModifying.partsId, partModifying.level, "Not Enough Coins");
		}
		else
		{
			// The confirmation formats the cost into the localized template and appends the
			// localized description of the part type.
			PopupPanel panel = PopupController.AddConfirmPopup(string.Empty, string.Format("PART_UPGRADE_CONFIRM_MSG".Localize(), cost)+"\n"+(partModifying.type.ToString()+"_desc1").Localize(), "YES".Localize(), "NO".Localize(), PopupController.PopupActionEnum.Queue);
			
			panel.onResponded = (PopupPanel.ResponseEnum _response) => 
			{
				if (_response == PopupPanel.ResponseEnum.Yes)
				{
					// atUpgrade runs from the loader page's callback, and it removes that page
					// when the server replies.
					addPage(MainUIController.PageEnum.Loader, ()=>
					{
						atUpgrade(_usedPartsIDs);
					}, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
				}
			};
		}
	}

	void HandleOnClickSort(int subBtnIdx)
	{
		// Sub-button 0 flips the direction for the current key; any other index opens the
		// sort-type popup.
		if (subBtnIdx == 0)
		{
			orderReverse = !orderReverse;

			upgradePanel.SortItems(selectedSortType, orderReverse);
		}
		else
		{
			selectSortType(editablePartType, (sortType, reverse) =>
				{
					upgradePanel.SortItems(sortType, reverse);
				});
		}
	}

	/// <summary>
	/// Queues a selection popup listing the sort options for the part type, with the current key
	/// preselected.
	/// </summary>
	private void selectSortType(EditablePartTypeEnum type, System.Action<string, bool> callback)
	{
		var options = PartsDataManager.GetPartSortOptions(type);

		var selected = 0;
		// IndexOf gives -1 when the current key is not among the options.
		selected = options.IndexOf(selectedSortType);

		var dict = new Dictionary<string, object>();
		dict.Add("TYPE", "Selection");
		dict.Add("TITLE", "SELECT_SORT_TYPE".Localize());
		dict.Add("SMALL_OPTIONS", true);
		dict.Add("OPTIONS", options);
		dict.Add("LOCALIZE_OPTIONS", true);
		dict.Add("SELECTED", selected);

		SelectionPopup popup = PopupController.AddPopup(dict, PopupController.PopupActionEnum.Queue) as SelectionPopup;

		popup.onSelected = (idx)=>
		{
			// Picking the key that is already selected flips the direction; picking a different
			// key keeps the direction as it was.
			if (idx == selected)
			{
				orderReverse = !orderReverse;
			}

			selectedSortType = options[idx];

			// The new key is saved with the direction as it stands after any flip.
			SaveSortType(type, selectedSortType);

			callback(selectedSortType, orderReverse);

			PopupController.DeletePopup(popup);
		};

		popup.onResponded = (PopupPanel.ResponseEnum respond) =>
		{
			// A Yes response re-sorts by the current key with reverse passed as false, leaving
			// orderReverse unchanged.
			if (respond == PopupPanel.ResponseEnum.Yes)
			{
				callback(selectedSortType, false);
			}
		};
	}
}
