/*
 * Builds the page where the player picks an act or event, and routes taps on the map panel to the
 * other race modes. firstPageEntering waits until the group data is set, then calls moveToActPage.
 * moveToActPage sets the title, the map highlight and eventMode from the shared currentRaceGroup,
 * then fills the act menu from the shared raceGroupData. Map buttons 0 and 2 reload story or
 * activity data and rebuild this same page. Buttons 1, 3 and 4 fire PVP, guild or time-attack
 * events, with the PVP and time-attack paths first checking that a stage is available. OnExit
 * hides the loader, which button 2 turns on.
 */
using HutongGames.PlayMaker;
using System.Collections.Generic;

using Twitchy.Localization;

/// <summary>
/// This action will be responsible for Act menu.
/// 
/// Define event transitions of ORDER:
/// SUCCESS    -> Back button.
/// CANCELLED  -> Whole page return back.
/// </summary>

[ActionCategory("GameUI")]
public class ActEventMenuAction : RaceMenuGroupAction
{
	// Defined event ---------------------------------
	[UIHint(UIHint.FsmEvent)]
	public FsmEvent pvpEvent;
	
	/// <summary>
	/// Fired by map button 4, but only when a time-attack event and stage id are present.
	/// </summary>
	[UIHint(UIHint.FsmEvent)]
	public FsmEvent taEvent;

	/// <summary>
	/// Fired by map button 3 without any availability check.
	/// </summary>
	[UIHint(UIHint.FsmEvent)]
	public FsmEvent guildEvent;
	
	/// <summary>
	/// moveToActPage writes false for STORY and true for every other race group.
	/// </summary>
	[UIHint(UIHint.Variable)]
	public FsmBool eventMode;

	// Common components -----------------------------
	protected ActMenuView actMenu;
	/// <summary>
	/// Assigned in moveToActPage, so handleOnClickMapPanelButton relies on that method having run
	/// first.
	/// </summary>
	protected MapPanelView mapView;

	/// <summary>
	/// True when raceGroupData has at least one entry; decides between filling the act menu and
	/// showing its empty state.
	/// </summary>
	bool hasAct = false;

	// Private methods -------------------------------	
	protected void moveToActPage ()
	{	
		CarRoomController.Instance.HideCar ();
		mapView = (MapPanelView)MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.MapMenu);

		// STORY highlights map point 0 and any other group highlights point 2, which matches the
		// button indices the click handler uses for story and event.
		if (currentRaceGroup == RaceMode.STORY)
		{
			eventMode.Value = false;
			MainUIController.Instance.SetMenuTitle ("SELECT_ACT", true, true, true);
			mapView.HighLightMapPoint (0, false);
		}
		else
		{	
			eventMode.Value = true;	
			MainUIController.Instance.SetMenuTitle ("SELECT_EVENT", true, true, true);
			mapView.HighLightMapPoint (2, false);
		}
		
		string[] tOrder; int tNoOrderNum;
		// tOrder holds each act key at its ORDER position for the menu; the count of acts without
		// ORDER is not used here.
		this.extractRaceGroupDataOrder(raceGroupData, out tOrder, out tNoOrderNum);
		
		// The handler is replaced, not added to, each time the page is rebuilt, so repeated
		// rebuilds do not stack handlers.
		mapView.OnClickPanelButton = handleOnClickMapPanelButton;
		
		hasAct = raceGroupData.Count > 0; 
		actMenu = (ActMenuView)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.ActMenu);
		if (hasAct)
		{
			// The last selected act id is passed so the menu can start on that act.
			actMenu.SetStartingState (raceGroupData, tOrder, actEventIDSelected.Value);
			actMenu.PlayViewEnterAnimation();
			// Picking an act stores its id for later actions, then moves to grouped action 0.
			actMenu.OnActChoose = delegate(string _actID) {
				actEventIDSelected.Value = _actID;	
				changeGroupAction(0, ChangePanelSubmission.ChangeActionFlag.Default);
			};
		}
		else
		{
			actMenu.SetEmpty();
		}
	}
	
	/// <summary>
	/// checkgateIsGroupSet defers moveToActPage until groupSet has filled raceGroupData and
	/// currentRaceGroup.
	/// </summary>
	protected override void firstPageEntering ()
	{		
		// This menu must wait for group info to be set before entering.
		checkgateIsGroupSet (moveToActPage);
		
		base.firstPageEntering ();
	}

	public override void OnExit ()
	{
		// Button 2 turns the loader on and turns it off only after both event loads finish with
		// the panel still shown, so leaving early would leave the loader visible without this.
		MainUIController.Instance.SetLoaderVisible (false);
		base.OnExit ();
	}
	
	protected void handleOnClickMapPanelButton (int _mapBtnIdx)
	{
		// Kept so that dismissing a "not ready" popup can move the highlight back to where it was.
		int listHighlightPoint = mapView.CurrentHighlightPoint;
		// when highlight same button twice, eject event.
		if (mapView.CurrentHighlightPoint == _mapBtnIdx)
		{
			// Tapping the button that is already highlighted does nothing.
			return;
		}

		// The highlight moves before availability is checked; the PVP and time-attack popups
		// restore the old point on any response.
		mapView.HighLightMapPoint (_mapBtnIdx, true);
		if (_mapBtnIdx == 0)
		{
			// story
			ChangePanelSubmission tSubmission = new ChangePanelSubmission (
				MainUIController.PanelViewID.ActMenu,
				MainUIController.PanelViewID.ActMenu,
				ChangePanelSubmission.ChangeActionFlag.SkipEnterAnim,
				delegate {
					// Inside the callback, the group switches to STORY and the story data is
					// reloaded before the act page is rebuilt.
					CurrentRaceGroup = RaceMode.STORY;
					raceGroupData = GameDataManager.StageDataManager.GetStoryUIData();
					moveToActPage();
				});		
		}
		else if (_mapBtnIdx == 1)
		{
			// pvp
			{
				// PVP needs both the event flag and a non-empty current stage id.
				if (GameDataManager.PvpDataManager.HasPvpEvent && !Util.IsNullOrEmpty(GameDataManager.PvpDataManager.GetCurrentPvpStageId()))
				{
					changeAction (pvpEvent, null, ChangePanelSubmission.ChangeActionFlag.Default);
				}
				else
				{
					PopupPanel popup = PopupController.AddMessagePopup(" ", TwitchyDynamicLocalizer.Get("PVP_NOT_READY"), string.Empty, PopupController.PopupActionEnum.Queue, null);
					popup.onResponded = delegate(PopupPanel.ResponseEnum respond)
					{
						mapView.HighLightMapPoint (listHighlightPoint, true);
					};
				}
			}
		}
		else if (_mapBtnIdx == 2)
		{
			//event
			MainUIController.Instance.SetLoaderVisible (true);
			// Load event information
			EventAPIHandler.LoadActivityEvents (delegate(bool _success) {
				EventAPIHandler.LoadCurrentEventsProgress(delegate (bool _isSuccess) {
					// The two loads are asynchronous, so if the map panel was closed meanwhile the
					// result is dropped and OnExit hides the loader.
					if (mapView == null || !mapView.IsPanelShown)
						return;
					
					ChangePanelSubmission tSubmission = new ChangePanelSubmission (
						MainUIController.PanelViewID.ActMenu,
						MainUIController.PanelViewID.ActMenu,
						ChangePanelSubmission.ChangeActionFlag.SkipEnterAnim,
						delegate {
							MainUIController.Instance.SetLoaderVisible (false);
							// Switches to activity data only after both the events and their
							// progress have loaded.
							CurrentRaceGroup = RaceMode.ACTIVITY;
							raceGroupData = GameDataManager.StageDataManager.GetActivityUIData();
							moveToActPage();
						});
				});
			});				

		}
		else if (_mapBtnIdx == 3)
		{
			// Guild -----------------------------------------------------	
			changeAction (guildEvent, null, ChangePanelSubmission.ChangeActionFlag.Default);
		}
		else if (_mapBtnIdx == 4)
		{
			// Time attack needs the event flag and a non-null stage id before taskEvent is fired.
			if(GameDataManager.PvpDataManager.HasTimeAttackEvent && GameDataManager.PvpDataManager.GetCurrentTimeAttackStageId () != null)
			{
				changeAction (taEvent, null, ChangePanelSubmission.ChangeActionFlag.Default);
			}
			else
			{
				PopupPanel popup = PopupController.AddMessagePopup(" ", TwitchyDynamicLocalizer.Get("TA_NOT_READY"), string.Empty, PopupController.PopupActionEnum.Queue, null);
				popup.onResponded = delegate(PopupPanel.ResponseEnum respond)
				{
					mapView.HighLightMapPoint (listHighlightPoint, true);
				};
			}
		}
		else
		{
		}
	}
}
