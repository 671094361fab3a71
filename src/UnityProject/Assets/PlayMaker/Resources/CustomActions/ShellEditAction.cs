/*
 * Runs the body editing page, where the player repaints the body or swaps its sticker and previews
 * the result on a rotating car before saving. firstPageEntering records the part's starting color
 * and sticker, loads the sticker list for the body resource and wires the shell editor panel. Each
 * pick updates newColor or newSticker and the preview. atSave sends the new values to the server
 * and charges for a sticker change after a confirmation. atReset restores the starting values.
 * pageBacked asks to save or discard when either value differs from its starting value.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Twitchy.Localization;

[HutongGames.PlayMaker.ActionCategory("GameUI")]
public class ShellEditAction : CarEditGroupAction
{
	/// <summary>
	/// Sticker resources for this body, keyed by sticker name; stickerKeys lists the same keys so
	/// that panel indexes map to names.
	/// </summary>
	private Dictionary<string, StickerResData> stickersDict = null;
	private List<string> stickerKeys = null;
	
	private ShellEditPanel shellEditorPanel;

	/// <summary>
	/// Last saved values; newColor and newSticker hold the unsaved picks that are compared against
	/// them.
	/// </summary>
	private Color startingColor;
	private string startingSticker;

	private Color newColor;
	private string newSticker;

	protected virtual void atReset()
	{
		atReset(null);
	}

	/// <summary>
	/// Puts the picks back to the starting values and remounts the starting sticker; the color is
	/// applied only after the sticker finishes loading, and callback runs last.
	/// </summary>
	protected virtual void atReset(System.Action callback)
	{
		newColor = startingColor;
		newSticker = startingSticker;
		
		SetSticker(startingSticker, () => 
		           {
					CarRoomController.Instance.CustomModelCar.SetBodyColor(startingColor);

					if (callback != null)
					{
						callback();
					}
				});

	}

	protected override void firstPageEntering()
	{
		var bodyData = (BodyData)partModifying;

		stickersDict = ResourcesManager.GetStickerResList(bodyData.resId);
		// stickerKeys is built from the same dictionary passed to the panel, so an index from the
		// panel can be turned back into a sticker name.
		stickerKeys = new List<string>(stickersDict.Keys);

		startingColor = (partModifying as BodyData).color;
		startingSticker = (partModifying as BodyData).sticker;
		newColor = startingColor;
		newSticker = startingSticker;
		
		shellEditorPanel = (ShellEditPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.ShellEditor);
		
		shellEditorPanel.OnRevert = atReset;
		shellEditorPanel.OnSave = atSave;
		shellEditorPanel.OnChangeMode = handleOnChangeMode;
		shellEditorPanel.OnClickBackButton = pageBacked;
		shellEditorPanel.OnClickPanelButton = (_btnIdx) => changeGroupAction(_btnIdx, ChangePanelSubmission.ChangeActionFlag.Default);
		shellEditorPanel.OnColorPicked = handleOnColorPicked;
		shellEditorPanel.OnStickerPicked = handleOnStickerPicked;

        shellEditorPanel.SetStartingColor(CarRoomController.Instance.CustomModelCar.GetPart(PartsID.Body).PartsMaterial.color);

        // The sticker-change price and currency come from the change_sticker entry of
        // BodyEditCost; atSave reads the same entry.
        Dictionary<string, object> stickersConfig = (Dictionary<string, object>)GameDataManager.PartsDataManager.BodyEditCost["change_sticker"];
		int cost = System.Convert.ToInt32(stickersConfig["currency"]);
		StoreDataManager.Currency type = Util.ParseTo<StoreDataManager.Currency>((string)stickersConfig["currency_type"]);
		shellEditorPanel.SetStickers(type, cost, stickersDict);

		// IndexOf gives -1 when the starting sticker is not in the list.
		int stickerIdx = stickerKeys.IndexOf(startingSticker);
		shellEditorPanel.FocusedSticker(stickerIdx);
		shellEditorPanel.EquippedSticker(stickerIdx);

		// The rotation started here is stopped and its angles reset in OnExit.
		CarRoomController.Instance.CustomModelCarUIInterface.StartRotate();

		base.firstPageEntering();
	}
	
	private void handleOnColorPicked(Color _color)
	{
		newColor = _color;
		CarRoomController.Instance.CustomModelCar.SetBodyColor(_color);
	}
	
	private void handleOnChangeMode(bool editColor)
	{
		// Switching to sticker mode tints the sticker previews with the current color pick.
		if(!editColor)
		{
			shellEditorPanel.SetStickerColor(newColor);
		}
	}

	private void handleOnStickerPicked(int idx)
	{
		// Picking the sticker that is already chosen does nothing, so the part is not remounted.
		if(newSticker == stickerKeys[idx])
		{
			return;
		}

		newSticker = stickerKeys[idx];
		
		SetSticker(newSticker, () => 
		           {
					// The body color is reapplied once the new sticker has loaded, and only then
					// is that sticker focused in the panel.
					CarRoomController.Instance.CustomModelCar.SetBodyColor(newColor);
					shellEditorPanel.FocusedSticker(idx);
		           });
	}

	private void SetSticker(string sticker, System.Action callback)
	{
		// The sticker name must be a key of stickersDict, which supplies the target resource to
		// mount.
		CarRoomController.Instance.SetCarPart(EditablePartTypeEnum.body, stickersDict[sticker].target, sticker, ()=>
				{
					callback();
				});
	}

	protected override void atBeginLeave(string _executingEvent)
	{
		stickersDict = null;

		base.atBeginLeave (_executingEvent);
	}

	public override void OnExit()
	{
		CarRoomController.Instance.CustomModelCarUIInterface.StopRotate();

		// Car and shadow are turned back to zero so the preview rotation does not carry over after
		// leaving.
		CarRoomController.Instance.CustomModelCar.transform.localEulerAngles = Vector3.zero;
		CarRoomController.Instance.CustomModelCarUIInterface.CarShadow.transform.localEulerAngles = Vector3.zero;

		base.OnExit();
	}

	protected override void pageBacked()
	{
		// With no changes the page is left at once; otherwise Yes saves and No reverts, and the
		// page is left only after that finishes.
		if(newSticker == startingSticker && newColor == startingColor)
		{
			base.pageBacked();
		}
		else
		{
			PopupPanel popup = PopupController.AddConfirmPopup(string.Empty, string.Format("EXIT_BODY_EDIT_MSG".Localize()), "YES".Localize(), "NO".Localize(), PopupController.PopupActionEnum.Queue);
			popup.onResponded = (PopupPanel.ResponseEnum _response) => 
			{
				if (_response == PopupPanel.ResponseEnum.Yes)
				{
					atSave(()=>
					{
						base.pageBacked();
					});
				}
				else
				{
					atReset(()=>
					{
						base.pageBacked();
					});
				}
			};
		}
	}
	
	protected virtual void atSaved()
	{
		// Reloads the part after a successful save and makes the saved values the new baseline for
		// later comparisons and resets.
		partModifying = GameDataManager.PlayerDataManager.GetPartsData(partModifying.id);
		startingColor = (partModifying as BodyData).color;
		startingSticker = (partModifying as BodyData).sticker;
		newColor = startingColor;
		newSticker = startingSticker;

		int stickerIdx = stickerKeys.IndexOf(startingSticker);
		shellEditorPanel.EquippedSticker(stickerIdx);
	}

	protected virtual void atSave()
	{
		atSave(null);
	}

	protected virtual void atSave(System.Action callback)
	{
		// Returns without running callback when both picks equal the starting values.
		if(newSticker == startingSticker && newColor == startingColor)
		{
			return;
		}

		// The loader page stays up for the whole save, including while the confirmation popup
		// waits.
		addPage(MainUIController.PageEnum.Loader);

		if(newSticker == startingSticker) // only repaint body
		{
			// A color-only change is sent without a cost check or confirmation.
			CustomizationAPIHandler.UpdateBodySticker(partModifying.id, newSticker, newColor, (_isSuccess) =>
			{
				removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
				if(_isSuccess)
				{
					atSaved();
					if(callback != null)
					{
						callback();
					}
				}
				else
				{
					// On failure the preview and picks revert to the starting values.
					atReset(callback);
				}
			});
		}
		else
		{
			// A sticker change costs the configured amount, shown in the confirmation with the
			// localized currency name.
			Dictionary<string, object> stickersConfig = (Dictionary<string, object>)GameDataManager.PartsDataManager.BodyEditCost["change_sticker"];
			int cost = System.Convert.ToInt32(stickersConfig["currency"]);
			StoreDataManager.Currency currencyType = Util.ParseTo<StoreDataManager.Currency>((string)stickersConfig["currency_type"]);

			PopupPanel popup = PopupController.AddConfirmPopup(string.Empty, string.Format("STICKER_CONFIRM_MSG".Localize(), cost, ((string)stickersConfig["currency_type"]).Localize()), "YES".Localize(), "NO".Localize(), PopupController.PopupActionEnum.Queue);
			popup.onResponded = (PopupPanel.ResponseEnum _response) => 
			{
				if (_response == PopupPanel.ResponseEnum.Yes)
				{
					// The balance is checked only after the player confirms, and a shortfall opens
					// the shortage popup.
					if(cost > GameDataManager.PlayerDataManager.GetCurrency(currencyType))
					{
						GameDataManager.StoreDataManager.ShowCurrencyNotEnoughPopup(currencyType, (add) =>
						{
							if(add)
							{
								// Going to the shop leaves the picks as they are and then runs
								// callback.
								MainUIController.Instance.MoveTo("SHOP/CURRENCY");

								if (callback != null)
								{
									callback();
								}
							}
							else
							{
								// Declining the shop reverts the picks, then removes the loader
								// and runs callback.
								atReset(()=>
										{
											removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);

											if(callback != null)
											{
												callback();
											}
										});
							}
						}, PopupController.PopupActionEnum.Queue);
					}
					else
					{
							CustomizationAPIHandler.UpdateBodySticker(partModifying.id, newSticker, newColor, (_isSuccess) =>
				                                                   	{
							removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
							if(_isSuccess)
							{
								atSaved();
								if(callback != null)
								{
									callback();
								}
							}
							else
							{
								atReset(()=>
								        {
									        removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
									
									        if(callback != null)
									        {
										        callback();
									        }
								        });
							}
						});
					}
				}
				else
				{
					// Answering No to the charge reverts both the color and the sticker, not just
					// the sticker.
					atReset(()=>
					        {
						        removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
						
						        if(callback != null)
						        {
							        callback();
						        }
					        });
				}
			};
		}
	}
}
