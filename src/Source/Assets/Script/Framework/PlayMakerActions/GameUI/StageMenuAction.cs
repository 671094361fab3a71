/*
 * Runs the stage selection page for story or activity acts. firstPageEntering picks the data set
 * from eventMode and wires the view. Once the group data is set, it fills the view and hooks the
 * stage-select and event-expired callbacks. A selected stage must pass these checks in order: no
 * full part inventory, enough stamina for the stage cost, and an event that still exists and ends
 * more than a second from now. Only then are its index and id stored and selectEvent fired. If an
 * event expires, events are reloaded behind a loader page and the player is sent to the RACE
 * shortcut.
 */
using System;
using System.Collections.Generic;

using HutongGames.PlayMaker;

using Twitchy.Localization;

/// <summary>
/// This action will be responsible for Stage menu.
/// 
/// Define event transitions of ORDER:
/// SUCCESS    -> Back button.
/// CANCELLED  -> Whole page return back.
/// </summary>

[ActionCategory("GameUI")]
public class StageMenuAction : RaceMenuGroupAction
{
	// Defined event ---------------------------------
	[UIHint(UIHint.FsmEvent)]
	public FsmEvent selectEvent;
	
	[UIHint(UIHint.FsmEvent)]
	public FsmEvent inventoryEvent;
	
	/// <summary>
	/// True selects ACTIVITY data, false selects STORY data.
	/// </summary>
	[UIHint(UIHint.Variable)]
	public FsmBool eventMode;
	
	// Common components -----------------------------
	protected StageMenuView stageMenu;

	protected override void firstPageEntering ()
	{
		if (eventMode.Value)
		{
			CurrentRaceGroup = RaceMode.ACTIVITY;
			raceGroupData = GameDataManager.StageDataManager.GetActivityUIData();
		}
		else
		{
			CurrentRaceGroup = RaceMode.STORY;			
			raceGroupData = GameDataManager.StageDataManager.GetStoryUIData();
		}
		
		// Set UI
		stageMenu = (StageMenuView)MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.StageMenu);
		// The view's back button leads to the same pageBacked path used after an expiry popup.
		stageMenu.OnClickBackButton = pageBacked;
		
		// This menu must wait for group info to be set before entering.
		checkgateIsGroupSet (delegate {
			// Reads the static raceGroupData when the gate opens, so it shows the data present at
			// that moment.
			stageMenu.SetData (raceGroupData, eventMode.Value, actEventIDSelected.Value, stageIDSelected.Value);
			stageMenu.PlayViewEnterAnimation ();
			
			stageMenu.onStageSelect = onSelectStage;
			stageMenu.OnEventExpired = HandleOnEventExpired;
		});
		
		base.firstPageEntering ();
	}

	
	// Private methods -------------------------------
	private void startStageRace (int idx, string stageId)
	{
		// Stored before changeAction so the next state can read the chosen stage.
		stageIdxSelected.Value = idx;
		stageIDSelected.Value = stageId;
		
		changeAction (selectEvent, null, ChangePanelSubmission.ChangeActionFlag.Default);
	}

	private void ShowTimeExpiredPopup()
	{
		PopupController.AddMessagePopup(
			string.Empty,
			TwitchyDynamicLocalizer.Get("ITEM_TIME_EXPIRED"),
			string.Empty, PopupController.PopupActionEnum.Overlap,
			delegate(PopupPanel.ResponseEnum responsed) 
			{
				// Any response to the popup leaves the page.
				pageBacked();
			}
		);
	}
	
	private void onSelectStage (int idx, string stageId)
	{		
		// An empty list means no part inventory is full; otherwise it lists the full part types
		// for the popup.
		List<PartsType> lTypes = GameDataManager.PlayerDataManager.CheckPartInventory();
		
		// Check inventory if it's full
		if (lTypes.Count == 0)
		{			
			// Check Stamina if it's enough
			Dictionary<string, object> activationData = GameDataManager.StageDataManager.GetStageActivationData (stageId);
			// The activation data must hold "cost", "costType" and "eventId", or the dictionary
			// lookups throw.
			int cost = Convert.ToInt32 (activationData["cost"]);
			
			StaminaType type = Util.ParseTo<StaminaType> ((string)activationData["costType"]);
			
			// A cost equal to the current stamina is allowed. For example, cost 5 with stamina 5
			// proceeds.
			if (cost > GameDataManager.PlayerDataManager.GetStamina(type))
			{
				// Not enough
				GameDataManager.StoreDataManager.ShowRefillStaminaPopup (type, delegate (bool success) {
					// Goes to the stamina shop only if the refill popup reports success.
					if (success) MainUIController.Instance.MoveTo ("SHOP/STAMINA");
				});
			}
			else
			{
				// Check Event if it's exsits
				string targetEventId = (string)activationData["eventId"];
				// A missing event is treated the same as an expired one.
				Dictionary<string, object> eventData = GameDataManager.StageDataManager.GetEventData(targetEventId);

				if(eventData != null)
				{
					DateTime dtTime = DateTime.Parse((string)eventData["endDate"]);
					// At least one second must remain. For example, an end time 0.5 s ahead shows
					// the expired popup.
					if(((TimeSpan)(dtTime-DateTime.UtcNow)).TotalSeconds > 1)
					{
						startStageRace (idx, stageId);
					}
					else
						ShowTimeExpiredPopup();
				}
				else
					ShowTimeExpiredPopup();
			}
		}
		else
		{
			PopupPanel popup = PopupController.AddInventoryFullPopup(lTypes);
			popup.onResponded = delegate (PopupPanel.ResponseEnum _response)
			{
				// Only a Yes response opens the inventory shop; any other response stays on this
				// page.
				if (_response == PopupPanel.ResponseEnum.Yes)
					MainUIController.Instance.MoveTo ("SHOP/INVENTORY");
			};
		}
	}

	private void HandleOnEventExpired()
	{
		// Nothing reloads until the player answers the popup.
		PopupPanel popup = PopupController.AddMessagePopup(string.Empty, TwitchyDynamicLocalizer.Get("EVENT_EXPIRE"), string.Empty, PopupController.PopupActionEnum.Queue, null);
		popup.onResponded = delegate(PopupPanel.ResponseEnum _response)
		{
			// loader
			addPage(MainUIController.PageEnum.Loader, null, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
			EventAPIHandler.LoadActivityEvents (delegate(bool _success) {
				EventAPIHandler.LoadCurrentEventsProgress(delegate (bool _isSuccess) {
					// The loader page is removed after both loads return, whether or not they
					// succeeded.
					removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
					// Leaves the stage menu through the RACE shortcut so the act list is rebuilt
					// from the reloaded events.
					MainUIController.MenuPair.GoToShortcut(MenuShortcut.MenuBtnIdx.RACE);
				});
			});
		};
	}
}
