/*
 * Shared base for the inventory screen's tabbed actions. It opens the group panel, keeps one
 * static reference to it, and routes the panel's tab and back-button events.
 * groupFirstPageEntering registers the group page, whose enter callback fetches the panel, selects
 * tab 0 and plays its enter animation. firstPageEntering then subscribes to the panel's events,
 * and atBeginLeave unsubscribes them before handing off to the base. It also pushes or pops the
 * part sort-and-type filter popup as a page.
 */
using System;
using Twitchy.Localization;
using HutongGames.PlayMaker;

[ActionCategory("GameUI")]
public class InventoryGroupAction : WDGroupedAction {
	[UIHint(UIHint.Variable)]
	public FsmInt playerCoins;
	[UIHint(UIHint.Variable)]
	public FsmInt playerGems;

	/// <summary>
	/// Static, so every instance and subclass shares the one panel assigned in the group page's
	/// enter callback; it stays null until that callback has run.
	/// </summary>
	protected static InventoryGroupPanel inventoryGroupPanel;

	protected void handleOnClickTab(int _idx) {
		inventoryGroupPanel.ChangeSelectedTab(_idx);
		// Keeps the highlighted tab and the active grouped action on the same index without
		// touching the title. For example, clicking tab 1 highlights tab 1 and switches to action
		// 1.
		changeGroupAction(_idx, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
	}

	protected override void firstPageEntering() {
		base.firstPageEntering();

		// Each subscription here is undone in atBeginLeave; an entry without a matching leave
		// would make a handler run twice on the next entry.
		inventoryGroupPanel.OnClickTab += handleOnClickTab;
		inventoryGroupPanel.OnClickBackButton += pageBacked;
	}

	protected override void atBeginLeave(string _executingEvent) {
		inventoryGroupPanel.OnClickTab -= handleOnClickTab;
		inventoryGroupPanel.OnClickBackButton -= pageBacked;
		base.atBeginLeave(_executingEvent);
	}

	protected override void groupFirstPageEntering() {
		addGroupPage(MainUIController.PageEnum.InventoryGroup,
							() => {
								// The panel is fetched inside the enter callback, and tab 0 is
								// selected again each time the group page enters.
								inventoryGroupPanel = (InventoryGroupPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.InventoryGroup);
								inventoryGroupPanel.ChangeSelectedTab(0);
								inventoryGroupPanel.PlayViewEnterAnimation();
							},
							null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle
		);

		//reset the default page changed in sub class
		base.groupFirstPageEntering();
	}


	/// <summary>
	/// Filter part: isAdd = true => add; isAdd = false => remove
	/// </summary>
	public void AddOrRemovePartSortAndTypeFilterPopPanel(bool _isAdd, Action _callback = null) {
		// Adding pushes the popup page and wires both the dim background and the popup's back
		// button to pop it. _callback runs after that wiring, so a caller can attach its own
		// handlers to the same panels. Removing pops the page and passes _callback to removePage.
		if (_isAdd) {
			Action popPanelBack = () => {
				removePage(MainUIController.PageEnum.PartSortAndTypeFilterPopPanel, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
			};
			addPage(MainUIController.PageEnum.PartSortAndTypeFilterPopPanel,
			() => {
				PartSortAndTypeFilterPopPanel popPanel;
				PopPanelDimBackgroundPanel dimedBackground;

				popPanel = (PartSortAndTypeFilterPopPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.PartSortAndTypeFilterPopPanel);
				dimedBackground = (PopPanelDimBackgroundPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.PopPanelDimBackground);

				dimedBackground.OnClickDimBackground += popPanelBack;
				popPanel.OnClickBackButton += popPanelBack;

				if (_callback != null)
					_callback();
			}, null,
			ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
		}
		else {
			removePage(MainUIController.PageEnum.PartSortAndTypeFilterPopPanel, _callback, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
		}
	}
}
