// Twitchy
using Twitchy.Localization;

/// <summary>
/// This action should handle some events outside shop group action.
/// </summary>

[HutongGames.PlayMaker.ActionCategoryAttribute("GameUI")]
public class ShopAction : ShopGroupAction
{
	// Main UI components -----------------------------
	private ShopPanelView shopSelectPanel;

	/// <summary>
	/// The panel's button handler is rewired on every first entry, and the item shop button is
	/// disabled while ITEM_SHOP is locked.
	/// </summary>
	protected override void firstPageEntering ()
	{
		shopSelectPanel = (ShopPanelView)MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.Shop);
		shopSelectPanel.OnClickPanelButton = HandleOnClickPanelButton;

		// Check feature if it's unlocked. If not, disable buy item.
		if (!GameDataManager.SystemSettingManager.CheckFunctionUnlock ("ITEM_SHOP"))
		{
			shopSelectPanel.DisableItemShop();
		}

		base.firstPageEntering ();
	}

	private void HandleOnClickPanelButton(int btnIdx)
	{
		// A tap on button 2 is still refused while ITEM_SHOP is locked, and shopCategoryIndex is
		// left unchanged.
		if (btnIdx == 2 && !GameDataManager.SystemSettingManager.CheckFunctionUnlock ("ITEM_SHOP"))
		{
			PopupController.AddMessagePopup(" ", TwitchyDynamicLocalizer.Get("FUNCTION_NOT_READY"), string.Empty, PopupController.PopupActionEnum.Queue, null);
			return;
		}

		// Stored before the group change so the next action can read which category was chosen.
		shopCategoryIndex.Value = btnIdx;
		if (btnIdx == 0)
		{
			// Button 0 switches straight to grouped action 1. The other buttons first load package
			// icons and then switch to grouped action 0, whatever the load result.
			changeGroupAction (1, ChangePanelSubmission.ChangeActionFlag.Default);
		}
		else
        {            
            ResourcesManager.LoadPackageIcon(delegate(bool success) {
                changeGroupAction (0, ChangePanelSubmission.ChangeActionFlag.Default);
            });
        }
	}
	
	public void SelectCategory () {}
}
