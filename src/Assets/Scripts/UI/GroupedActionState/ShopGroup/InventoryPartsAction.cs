/*
 * Shows the player's parts inventory with filtering and sorting, and sells or decomposes selected
 * parts after a confirmation popup. The first page restores the filter settings from local save,
 * writing defaults when none exist. It subscribes to the group panel's filter buttons and the
 * parts panel's action buttons, then, under a loader page, rebuilds the part list and hands
 * selection handlers to the panel. Selected ids live in a set that HandlePartSelected toggles and
 * ReloadParts replaces. Sell and decompose send that set to the server, reload on success and pop
 * the loader. Leaving the group unloads part icons and saves the current filters.
 */
using System.Collections.Generic;
using System;
using Twitchy.Localization;
using System.Linq;

[HutongGames.PlayMaker.ActionCategoryAttribute("GameUI")]
public class InventoryPartsAction : InventoryGroupAction {
	/// <summary>
	/// Sort direction, star minimum, other filter and type filter are passed together to the panel
	/// on every reload or refilter, and are saved when the group is left.
	/// </summary>
	protected bool isPartOrderReversed = false;
	protected OtherFilterEnum otherFilter;
	protected HashSet<PartsType> partsTypeFilter;

	#region Panels and Popups
	private InventoryPartsPanel partPanel;
	protected List<PartsData> playerPartDataList;
	protected HashSet<string> partsIDsSelected;
	#endregion

	/// <summary>
	/// Initial value only; firstPageEntering replaces it from save or from defaults.
	/// </summary>
	private int starFilterValue = 6;

	protected void atSell() {
		// A new list is built from the set, so the request holds its own list while ReloadParts
		// later replaces the set.
		CustomizationAPIHandler.SellParts(new List<string>(partsIDsSelected), (_isSuccess) => {
			if (_isSuccess) {
				ReloadParts();
				removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);

				FlurryTopManager.LogSuccessSellParts("Inventory");
			}
			// Reached on both outcomes, so a failed sale also drops the loader page.
			removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
		});
	}

	protected void atDecompose() {
		CustomizationAPIHandler.DecomposeParts(new List<string>(partsIDsSelected), (_isSuccess, _data) => {
			if (_isSuccess) {
				ReloadParts();
				// On success the loader is popped from the callback given to the material popup
				// rather than immediately; on failure it is popped at once.
				UIResourceManager.ShowGotMaterialPopup(_data,
				                                       () => removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle));

				FlurryTopManager.LogSuccessDecomposed("Inventory");
			} else {
				removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
			}
		});
	}

	protected void popPartSellConfirmPopPanel() {
		List<string> selectedPartsList = new List<string>(partsIDsSelected);
		int sellPrice = 0;
		// Totals the sell price of each selected part. For example, two parts worth 100 and 250
		// put 350 into the message.
		foreach (string _pId in selectedPartsList) {
			PartsData _pData = GameDataManager.PlayerDataManager.GetPartsData(_pId);
			sellPrice += _pData.sellPrice;
		}

		var _popup = PopupController.AddConfirmPopup(
			string.Empty,
			string.Format(TwitchyDynamicLocalizer.Get("PART_SELL_CONFIRM_MSG"), sellPrice),
			TwitchyDynamicLocalizer.Get("YES"),
			TwitchyDynamicLocalizer.Get("NO"));

		_popup.onResponded = _response => {
			if (_response == PopupPanel.ResponseEnum.Yes) {
				// atSell is handed to the loader page's addPage, and the loader is popped again
				// from the sale response.
				addPage(MainUIController.PageEnum.Loader, atSell, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
			}
		};

		FlurryTopManager.LogClickSellParts("Inventory");
	}

	protected void popPartDecomposeConfirmPopPanel() {
		var _popup = PopupController.AddConfirmPopup(
			string.Empty,
			string.Format(TwitchyDynamicLocalizer.Get("PARTS_DECOMPOSE_CONFIRM_MSG"), partsIDsSelected.Count),
			TwitchyDynamicLocalizer.Get("YES"),
			TwitchyDynamicLocalizer.Get("NO"));

		_popup.onResponded = _response => {
			if (_response == PopupPanel.ResponseEnum.Yes) {
				addPage(MainUIController.PageEnum.Loader, atDecompose, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
			}
		};

		FlurryTopManager.LogClickDecomposed("Inventory");
	}

	#region Load required resources
	/// <summary>
	/// Loads the icons for ten part types one at a time, each step calling back into itself with
	/// the next index. The success flag is ignored, so a failed load still advances, and index 10
	/// or higher falls to default and runs the callback. Battery has no step, and groupLeaving also
	/// skips it when unloading.
	/// </summary>
	protected override void pageLoading(int _loadItemIdx, Action _callback, Action<float> _completionRatioCallback) {
		switch (_loadItemIdx) {
		case 0:
			ResourcesManager.LoadPartsIcon(PartsType.body, (success) => pageLoading(_loadItemIdx + 1, _callback, _completionRatioCallback));
			break;
		case 1:
			ResourcesManager.LoadPartsIcon(PartsType.chassis, (success) => pageLoading(_loadItemIdx + 1, _callback, _completionRatioCallback));
			break;
		case 2:
			ResourcesManager.LoadPartsIcon(PartsType.frontstay, (success) => pageLoading(_loadItemIdx + 1, _callback, _completionRatioCallback));
			break;
		case 3:
			ResourcesManager.LoadPartsIcon(PartsType.gearset, (success) => pageLoading(_loadItemIdx + 1, _callback, _completionRatioCallback));
			break;
		case 4:
			ResourcesManager.LoadPartsIcon(PartsType.midstay, (success) => pageLoading(_loadItemIdx + 1, _callback, _completionRatioCallback));
			break;
		case 5:
			ResourcesManager.LoadPartsIcon(PartsType.motor, (success) => pageLoading(_loadItemIdx + 1, _callback, _completionRatioCallback));
			break;
		case 6:
			ResourcesManager.LoadPartsIcon(PartsType.rearstay, (success) => pageLoading(_loadItemIdx + 1, _callback, _completionRatioCallback));
			break;
		case 7:
			ResourcesManager.LoadPartsIcon(PartsType.roller, (success) => pageLoading(_loadItemIdx + 1, _callback, _completionRatioCallback));
			break;
		case 8:
			ResourcesManager.LoadPartsIcon(PartsType.tire, (success) => pageLoading(_loadItemIdx + 1, _callback, _completionRatioCallback));
			break;
		case 9:
			ResourcesManager.LoadPartsIcon(PartsType.wheel, (success) => pageLoading(_loadItemIdx + 1, _callback, _completionRatioCallback));
			break;
		default:
			if (_callback != null)
				_callback();
			break;
		}
	}
	#endregion

	protected override void firstPageEntering() {
		// Reset the default changed page to add page
		base.firstPageEntering();

		partPanel = (InventoryPartsPanel)MainUIController.Instance.GetPanelView(
			MainUIController.PanelViewID.InventoryPart
			);
		// Starts the first enter animation state immediately; the full enter animation plays later
		// in the loader callback.
		partPanel.PlayAnimation(partPanel.EnterAnimationStatesSteps[0], true);

		// Button 1 of the group panel carries the filter sub-buttons; this handler is removed
		// again in atBeginLeave.
		inventoryGroupPanel.InternalButtonAry[1].onSubBtnClicked += handleOnClickFilterBtns;
		partPanel.OnClickActionBtns += handleOnClickActionBtns;

		// Runs before the loader callback below, which passes these restored values to the panel.
		getOrAlsoSetStartingPartsFiltersData(out isPartOrderReversed, out otherFilter, out partsTypeFilter, out starFilterValue);
        
		addPage(MainUIController.PageEnum.Loader,
					null,
		() => {
			partPanel.PlayViewEnterAnimation();

			inventoryGroupPanel.SetOrderReversed(isPartOrderReversed);

			// Creates the selection set that the handlers given to SetDelegate on the next line
			// then use.
			ReloadParts();

			partPanel.SetDelegate(HandlePartSelected, HandleResetSelected);
			removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
		}, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
	}

	/// <summary>
	/// Rebuilds the part list from the player's part ids and clears the selection by replacing the
	/// set, so nothing stays selected after a sale or decompose.
	/// </summary>
	private void ReloadParts() {
		playerPartDataList = new List<PartsData>();
		partsIDsSelected = new HashSet<string>();

		List<string> playerPartsIDList = GameDataManager.PlayerDataManager.GetPartsList();

		foreach (var _partId in playerPartsIDList) {
			playerPartDataList.Add(GameDataManager.PlayerDataManager.GetPartsData(_partId));
		}

		partPanel.SetData(playerPartDataList, starFilterValue, otherFilter, partsTypeFilter, isPartOrderReversed);
	}

	protected override void atBeginLeave(string _executingEvent) {
		inventoryGroupPanel.InternalButtonAry[1].onSubBtnClicked -= handleOnClickFilterBtns;
		partPanel.OnClickActionBtns -= handleOnClickActionBtns;
		base.atBeginLeave(_executingEvent);
	}

	protected void handleOnClickActionBtns(int _idx) {
		if (_idx == 0) {
			popPartSellConfirmPopPanel();
		}
		else if(_idx == 1) {
			popPartDecomposeConfirmPopPanel();
		}
	}

	protected void handleOnClickFilterBtns(int _idx) {
		if (_idx == 0) {
			// Sub-button 0 flips the sort order and refilters the already loaded list without
			// rebuilding it.
			isPartOrderReversed = !isPartOrderReversed;

			inventoryGroupPanel.SetOrderReversed(isPartOrderReversed);

			partPanel.ShowPartsUnderFilter(starFilterValue, otherFilter, partsTypeFilter, isPartOrderReversed);
		}
		else if (_idx == 1) {
			// Sub-button 1 opens the filter popup. Type and other-filter choices go into local
			// copies that apply only when the popup is closed by its back button or the dim
			// background, but a star change writes the field at once.
			AddOrRemovePartSortAndTypeFilterPopPanel(true, () => {
				HashSet<PartsType> partTypesFilterToBe = new HashSet<PartsType>(partsTypeFilter);
				OtherFilterEnum otherFilterToBe = otherFilter;

				PartSortAndTypeFilterPopPanel popPanel;
				PopPanelDimBackgroundPanel dimedBackground;

				popPanel = (PartSortAndTypeFilterPopPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.PartSortAndTypeFilterPopPanel);
				dimedBackground = (PopPanelDimBackgroundPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.PopPanelDimBackground);

				// Applied on close. For example, picking only tires and then closing sets
				// partsTypeFilter to {tire} and refilters the panel.
				Action popPanelBack = () => {
					partsTypeFilter = partTypesFilterToBe;
					otherFilter = otherFilterToBe;
					partPanel.ShowPartsUnderFilter(starFilterValue, otherFilter, partsTypeFilter, isPartOrderReversed);
				};
				dimedBackground.OnClickDimBackground += popPanelBack;
				popPanel.OnClickBackButton += popPanelBack;

				popPanel.SetStartingState(starFilterValue, new List<PartsType>(partsTypeFilter), otherFilter);

				popPanel.OnClickPartTypeFilterBtn += _partsTypeFilter => { partTypesFilterToBe = new HashSet<PartsType>(_partsTypeFilter); };

				popPanel.OnClickOtherFilterBtn += _otherFilter => otherFilterToBe = _otherFilter;

				popPanel.OnStartValueChanged += _starVal => { starFilterValue = _starVal; };
			});
		}
	}

	protected override void groupLeaving() {
		// Unloads the icons for every part type except battery, which matches the ten types
		// pageLoading loads.
		PartsType[] partsTypeList = (PartsType[])Enum.GetValues(typeof(PartsType));
		foreach (PartsType type in partsTypeList) {
			if (type == PartsType.battery)
				continue;
			ResourcesManager.UnloadPartIcons(type);
		}

		Dictionary<string, object> _myFilter = new Dictionary<string, object>();
		// The enum is saved by name; the restore path checks that name with Enum.IsDefined before
		// parsing it.
		_myFilter.Add("OtherFilter", Util.GetName(otherFilter));
		_myFilter.Add("PartsTypeFilter", partsTypeFilter.ToList());
		_myFilter.Add("OrderReversed", isPartOrderReversed);
		_myFilter.Add("StarFilterMin", starFilterValue);
		GameLocalSaveManager.SetPlayerLocalUIData(GameLocalSaveManager.LocalUIDataKey.PartsFilter, _myFilter);

		base.groupLeaving();
	}

	protected void getOrAlsoSetStartingPartsFiltersData(
		out bool _isPartOrderReversed,
		out OtherFilterEnum _otherFitler,
		out HashSet<PartsType> _partsTypeFilter,
		out int _starFilter
	) {
		Dictionary<string, object> _partsFilterFromSave = GameLocalSaveManager.GetPlayerLocalUIData(GameLocalSaveManager.LocalUIDataKey.PartsFilter);

		// With no saved entry, the defaults are both returned and written to save.
		bool hasSavedPartFilter = _partsFilterFromSave != null;
		if (!hasSavedPartFilter)
			setStartingPartsFilters(out _starFilter, out _otherFitler, out _partsTypeFilter, out _isPartOrderReversed);


		else {
			TwitchyDebug.UpdateDictionary("partsFilterSave", _partsFilterFromSave);

			// A missing key and a name that is no longer an OtherFilterEnum member both fall back
			// to sys_id, while the no-save defaults in setStartingPartsFilters use type.
			_otherFitler = OtherFilterEnum.sys_id;
			if (_partsFilterFromSave.ContainsKey("OtherFilter")) {
				bool hasSavedPartFilterCurrent = Enum.IsDefined(typeof(OtherFilterEnum), (string)_partsFilterFromSave["OtherFilter"]);

				if (hasSavedPartFilterCurrent == false)
					_otherFitler = OtherFilterEnum.sys_id;
				else {
					_otherFitler = Util.ParseTo<OtherFilterEnum>((string)_partsFilterFromSave["OtherFilter"]);
				}
			}

			_partsTypeFilter = new HashSet<PartsType>();
			if (_partsFilterFromSave.ContainsKey("PartsTypeFilter")) {
				var _filters = (List<object>)_partsFilterFromSave["PartsTypeFilter"];
				for (int i = 0; i < _filters.Count; i++) {
					// Each saved entry is cast to string and parsed into a PartsType; duplicates
					// collapse in the set.
					_partsTypeFilter.Add(Util.ParseTo<PartsType>((string)_filters[i]));
				}
			}

			// Missing keys fall back to star 6 and an unreversed order.
			_starFilter = 6;
			if (_partsFilterFromSave.ContainsKey("StarFilterMin")) {
				_starFilter = Convert.ToInt32(_partsFilterFromSave["StarFilterMin"]);
			}

			_isPartOrderReversed = false;
			if (_partsFilterFromSave.ContainsKey("OrderReversed"))
				_isPartOrderReversed = Convert.ToBoolean(_partsFilterFromSave["OrderReversed"]);
		}
	}

	protected void setStartingPartsFilters(out int starFilter,
	                                       out OtherFilterEnum otherFitler,
	                                       out HashSet<PartsType> partsTypeFilter,
	                                       out bool isPartOrderReversed) {
		// Defaults: star 6, normal order, other filter type, and an empty type set.
		starFilter = 6;
		isPartOrderReversed = false;
		otherFitler = OtherFilterEnum.type;
		partsTypeFilter = new HashSet<PartsType>();

		Dictionary<string, object> _myFilter = new Dictionary<string, object>();
		_myFilter.Add("OtherFilter", Util.GetName(otherFitler));
		_myFilter.Add("PartsTypeFilter", partsTypeFilter.ToList());
		_myFilter.Add("OrderReversed", isPartOrderReversed);
		_myFilter.Add("StarFilterMin", starFilterValue);
		GameLocalSaveManager.SetPlayerLocalUIData(GameLocalSaveManager.LocalUIDataKey.PartsFilter, _myFilter);
	}


	/// <summary>
	/// Toggles an id and returns whether it is now selected. Removing the last id disables sell and
	/// dismantle, and any add enables both. For example, selecting A, then B, then deselecting A
	/// keeps both buttons enabled.
	/// </summary>
	private bool HandlePartSelected(string id) {
		if (partsIDsSelected.Contains(id)) {
			partsIDsSelected.Remove(id);
			if (partsIDsSelected.Count == 0) {
				partPanel.SetEnableSellBtn(false, false);
				partPanel.SetEnableDismantleBtn(false, false);
			}
			return false;
		}
		partsIDsSelected.Add(id);
		partPanel.SetEnableSellBtn(true, false);
		partPanel.SetEnableDismantleBtn(true, false);

		return true;
	}

	private void HandleResetSelected() {
		// Clears the existing set in place, unlike ReloadParts, which replaces it.
		partsIDsSelected.Clear();
	}
}
