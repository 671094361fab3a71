/*
 * Drives the detail page for the part held in the shared static partModifying. It fills the detail
 * panel and routes its menu buttons to group actions, confirmation popups or a lock toggle. Sell
 * and decompose follow the same path: a confirmation popup, then on Yes a Loader page whose entry
 * callback sends the server request. On success the part is taken off the displayed car and out of
 * both car-detail dictionaries, the inventory count is refreshed, and partModifying is cleared
 * before leaving the page. A failed request only removes the Loader page, and the lock state is
 * kept in local save data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using HutongGames.PlayMaker;
using Twitchy;
using Twitchy.Localization;
using Twitchy.Iterators;
using Newtonsoft.Json;

[ActionCategory("GameUI")]
public class PartDetailAction : CarEditGroupAction
{
	/// <summary>
	/// Group event fired by menu button 0 (upgrade).
	/// </summary>
	[UIHint(UIHint.FsmEvent)]
	public FsmEvent upgradeEvent;
	
	/// <summary>
	/// Group event fired by menu button 1 (mod).
	/// </summary>
	[UIHint(UIHint.FsmEvent)]
	public FsmEvent modEvent;

	/// <summary>
	/// Group event fired by menu button 4 (edit), after the edit panel starts hiding.
	/// </summary>
	[UIHint(UIHint.FsmEvent)]
	public FsmEvent editEvent;

	/// <summary>
	/// Cached in firstPageEntering so LockPart can refresh the lock and sell/decompose buttons
	/// later.
	/// </summary>
	private PartDetailPanel partDetailPanel;

	/// <summary>
	/// Runs as the Loader page's entry callback after a confirmed sale, so the request is made
	/// behind the loader.
	/// </summary>
	protected void atSell()
	{
		CustomizationAPIHandler.SellParts (new List<string> { CarEditGroupAction.partModifying.id },
			(bool _isSuccess) => {
				if (_isSuccess)
				{
					// Must run while partModifying is still set, because it matches slot ids
					// against partModifying.id.
					HandlePartDisapoear();
					CarRoomController.Instance.UnmountCarPart(CarEditGroupAction.editablePartType);
					// Reads partModifying.type before the next line nulls the field.
					updateInventorySize(CarEditGroupAction.partModifying.type);
					CarEditGroupAction.partModifying = null;
					pageBacked ();

					FlurryTopManager.LogSuccessSellParts ("Part Detail");
				}
				else
					removePage (MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
			});
	}

	protected void atDecompose()
	{
		// Same flow as atSell, but the server also returns the materials gained as id-to-count
		// pairs, which are shown in a popup given two callbacks: one removes the Loader page and
		// the other goes back a page.
		CustomizationAPIHandler.DecomposeParts (new List<string> { CarEditGroupAction.partModifying.id },
			(bool _isSuccess, Dictionary<string, int> _mats) => {
				if (_isSuccess)
				{
					HandlePartDisapoear();
					updateInventorySize(CarEditGroupAction.partModifying.type);
					CarRoomController.Instance.UnmountCarPart(CarEditGroupAction.editablePartType);
					CarEditGroupAction.partModifying = null;
					UIResourceManager.ShowGotMaterialPopup(_mats, () => {
						removePage (MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
					}, () => {
						pageBacked ();
					});
					
					FlurryTopManager.LogSuccessDecomposed ("Part Detail");
				}
				else
					removePage (MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
			});
	}

	protected void popPartSellConfirmPopPanel()
	{
		// The localized template gets the part's sell price as its {0} argument.
		PopupPanel popup = PopupController.AddConfirmPopup(string.Empty, 
														   string.Format(TwitchyDynamicLocalizer.Get("PART_SELL_CONFIRM_MSG"), CarEditGroupAction.partModifying.sellPrice), 
														   TwitchyDynamicLocalizer.Get("YES"), 
														   TwitchyDynamicLocalizer.Get("NO"),
														   action: PopupController.PopupActionEnum.Queue);
		// Only Yes acts, and it adds the Loader page with atSell as its entry callback; any other
		// response changes nothing.
		popup.onResponded = delegate(PopupPanel.ResponseEnum _response) {
			if (_response == PopupPanel.ResponseEnum.Yes)
			{
				addPage(MainUIController.PageEnum.Loader, atSell, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
			}
		};

		FlurryTopManager.LogClickSellParts ("Part Detail");
	}

	protected void popPartDecomposeConfirmPopPanel()
	{
		// Parameters read by the item-list popup; MSG gets the localized part name as its {0}
		// argument.
		Dictionary<string, object> popParam = new Dictionary<string, object>();
		popParam.Add("TYPE", "Items");
		popParam.Add("MSG", string.Format(TwitchyDynamicLocalizer.Get("PART_DECOMPOSE_CONFIRM_MSG"), TwitchyDynamicLocalizer.Get(CarEditGroupAction.partModifying.partsId)));
		popParam.Add("YES", TwitchyDynamicLocalizer.Get("YES"));
		popParam.Add("NO", TwitchyDynamicLocalizer.Get("NO"));
		popParam.Add("CONFIRM", true);

		// Static part definition whose decomp_mat1 to decomp_mat4 entries name the materials the
		// part breaks into.
		Dictionary<string, object> partData = GameDataManager.PartsDataManager.GetPartsDict(CarEditGroupAction.partModifying.partsId);
		
		ItemListPopup popup = (ItemListPopup)PopupController.AddPopup(popParam, action:PopupController.PopupActionEnum.Queue);
		// Fills up to four cells; cell idx reads key decomp_mat(idx+1), e.g. idx 0 reads
		// decomp_mat1. The callback returns false for an empty material id, and true once the
		// grade and material icons are set.
		popup.SetItems(4, (idx, item) => {
			item.Type = PartItemCell.ItemType.mat;
			string matId = partData["decomp_mat" + (idx+1)].ToString();
			if(Util.IsNullOrEmpty(matId)) { return false; }

			Dictionary<string, object> matData = GameDataManager.PartsDataManager.GetMaterialData(matId);
			// The material's grade number is cast to GradeStar to choose the rank icon.
			int grade = Convert.ToInt32 (matData ["grade"]);
			item.rank = UIResourceManager.GetGradeIcon ((GradeStar)grade);

			UIResourceManager.SetMaterialIcon(matId, item.IconImage, true);
			return true;
		});

		popup.onResponded = delegate(PopupPanel.ResponseEnum _response) {
			if(_response == PopupPanel.ResponseEnum.Yes) {
				addPage(MainUIController.PageEnum.Loader, atDecompose, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
			}
		};

		FlurryTopManager.LogClickDecomposed ("Part Detail");
	}

	protected override void firstPageEntering()
	{
		// The shared edit panel may be hidden, for instance by the edit button (index 4), so it is
		// shown again when this page is re-entered.
		if (!editPanel.gameObject.activeSelf) { showEditPage (); }

		partDetailPanel = (PartDetailPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.PartDetail);

		// Title is "MODIFY|" plus the edited slot's name in upper case.
		MainUIController.Instance.SetMenuTitle("MODIFY|" + Util.GetName(editablePartType).ToUpper(), true, true, true);
		partDetailPanel.SetStartingState(partModifying);
		partDetailPanel.AcceptSet();
		partDetailPanel.onPartsDetailsBoxCloseBtnClicked = pageBacked;
		partDetailPanel.OnClickBackButton = pageBacked;
		partDetailPanel.onMenuBtnsClicked = delegate(int btnIdx) { // 0:upgrade; 1:mod; 2:sell; 3:decompose; 4:edit; 5:lock
			if (btnIdx == 0)
			{
				changeGroupAction(upgradeEvent);
			}
			else if (btnIdx == 1)
			{
				changeGroupAction(modEvent);
			}
			else if (btnIdx == 2)
			{
				popPartSellConfirmPopPanel();
			}
			else if (btnIdx == 3)
			{
				popPartDecomposeConfirmPopPanel();
			}
			else if (btnIdx == 4)
			{
				// Hiding is animated and the panel is deactivated only when the animation ends.
				hideEditPage();
				changeGroupAction(editEvent);
			}
			else if (btnIdx == 5)
			{
				LockPart();
			}
		};
		// Sell and decompose are disabled if the part is locked or the player data reports it in
		// use; this method never enables them explicitly.
		partDetailPanel.LockPart (GameLocalSaveManager.IsPartLocked (partModifying.id));
		if (GameLocalSaveManager.IsPartLocked (partModifying.id) ||
			GameDataManager.PlayerDataManager.IsPartInUse(CarEditGroupAction.partModifying.id))
		{
			partDetailPanel.LockSellAndDecom (true);
		}

		// The shell edit button is shown only for the body slot.
		if (editablePartType == EditablePartTypeEnum.body) {
			partDetailPanel.ShowOrHideShellEditBtn (true);
		} else {
			partDetailPanel.ShowOrHideShellEditBtn (false);
		}

		base.firstPageEntering ();
	}

	/// <summary>
	/// Toggles the local lock flag, then refreshes the panel using the value from before the
	/// toggle. Locking disables sell and decompose; unlocking enables them unless the part is in
	/// use.
	/// </summary>
	private void LockPart()
	{
		bool isLocked = GameLocalSaveManager.IsPartLocked (partModifying.id);

		if (isLocked) {
			GameLocalSaveManager.RemoveLockedPart (partModifying.id);
		} else {
			GameLocalSaveManager.AddLockedPart (partModifying.id);
		}

		partDetailPanel.LockPart (!isLocked);
		partDetailPanel.LockSellAndDecom (!isLocked || GameDataManager.PlayerDataManager.IsPartInUse(CarEditGroupAction.partModifying.id));
	}

	/// <summary>
	/// Removes the part that was sold or decomposed from the displayed model and from
	/// ModifiedCarDetail and originalCarDetail. A roller can sit in any of three slots, so front,
	/// mid and rear are each checked in both dictionaries against partModifying.id. For a roller
	/// the model is unmounted here only for slots other than editablePartType, because both callers
	/// unmount that slot right after.
	/// </summary>
	private static void HandlePartDisapoear()
	{
		if (partsType == PartsType.roller)
		{
			if (ModifiedCarDetail.ContainsKey(Util.GetName(EditablePartTypeEnum.frontroller)) 
				&& ModifiedCarDetail[Util.GetName(EditablePartTypeEnum.frontroller)] == partModifying.id)
			{
				if (editablePartType != EditablePartTypeEnum.frontroller) {
					CarRoomController.Instance.UnmountCarPart(EditablePartTypeEnum.frontroller);
				}
				CarRoomController.UnmountCarDataParts(ModifiedCarDetail, EditablePartTypeEnum.frontroller);
			}
			if (originalCarDetail.ContainsKey(Util.GetName(EditablePartTypeEnum.frontroller))
				&& originalCarDetail[Util.GetName(EditablePartTypeEnum.frontroller)] == partModifying.id)
			{
				CarRoomController.UnmountCarDataParts(originalCarDetail, EditablePartTypeEnum.frontroller);
			}

			if (ModifiedCarDetail.ContainsKey(Util.GetName(EditablePartTypeEnum.midroller))
				&& ModifiedCarDetail[Util.GetName(EditablePartTypeEnum.midroller)] == partModifying.id)
			{
				if (editablePartType != EditablePartTypeEnum.midroller) {
					CarRoomController.Instance.UnmountCarPart(EditablePartTypeEnum.midroller);
				}
				CarRoomController.UnmountCarDataParts(ModifiedCarDetail, EditablePartTypeEnum.midroller);
			}
			if (originalCarDetail.ContainsKey(Util.GetName(EditablePartTypeEnum.midroller))
				&& originalCarDetail[Util.GetName(EditablePartTypeEnum.midroller)] == partModifying.id)
			{
				CarRoomController.UnmountCarDataParts(originalCarDetail, EditablePartTypeEnum.midroller);
			}

			if (ModifiedCarDetail.ContainsKey(Util.GetName(EditablePartTypeEnum.rearroller))
				&& ModifiedCarDetail[Util.GetName(EditablePartTypeEnum.rearroller)] == partModifying.id)
			{
				if (editablePartType != EditablePartTypeEnum.rearroller) {
					CarRoomController.Instance.UnmountCarPart(EditablePartTypeEnum.rearroller);
				}
				CarRoomController.UnmountCarDataParts(ModifiedCarDetail, EditablePartTypeEnum.rearroller);
			}
			if (originalCarDetail.ContainsKey(Util.GetName(EditablePartTypeEnum.rearroller))
				&& originalCarDetail[Util.GetName(EditablePartTypeEnum.rearroller)] == partModifying.id)
			{
				CarRoomController.UnmountCarDataParts(originalCarDetail, EditablePartTypeEnum.rearroller);
			}
		}
		else
		{
			// Non-roller case: only the slot being edited is checked.
			if (ModifiedCarDetail.ContainsKey(Util.GetName(editablePartType))
			    && ModifiedCarDetail[Util.GetName(editablePartType)] != null)
			{
				// If the edited slot holds the removed part, empty it on the model and in the
				// working data.
				if(ModifiedCarDetail[Util.GetName(editablePartType)] == CarEditGroupAction.partModifying.id) {
					CarRoomController.Instance.UnmountCarPart(editablePartType);
					CarRoomController.UnmountCarDataParts(ModifiedCarDetail, editablePartType);
				} else {
					// The slot holds a different part, so the model is set back to that part's
					// definition.
					PartsData equippedPartData = GameDataManager.PlayerDataManager.GetPartsData(ModifiedCarDetail[Util.GetName(editablePartType)]);
					// Only BodyData carries a sticker; other types pass an empty string.
					string sticker = partsType == PartsType.body ? ((BodyData)equippedPartData).sticker : string.Empty;
					CarRoomController.Instance.SetCarPart(editablePartType, equippedPartData.partsId, sticker, () => {
						if (partsType == PartsType.body) {
							// For a body the stored colour is applied after the part has loaded.
							CarRoomController.Instance.CustomModelCar.SetBodyColor((Color32)((BodyData)equippedPartData).color); 
						}
					});
				}
			}
			else
			{
				// No part id is recorded for this slot, so the model slot is simply emptied.
				CarRoomController.Instance.UnmountCarPart(editablePartType);
			}

			// The saved layout is cleared separately, so RevertCarDetail, which copies
			// originalCarDetail, cannot bring the removed part back.
			if (originalCarDetail.ContainsKey(Util.GetName(editablePartType))
				&& originalCarDetail[Util.GetName(editablePartType)] == CarEditGroupAction.partModifying.id)
			{
				CarRoomController.UnmountCarDataParts(originalCarDetail, editablePartType);
			}
		}
	}
}
