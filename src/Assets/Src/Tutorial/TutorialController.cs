/*
 * Runs a scripted tutorial from a JSON list of steps, where each step is a dictionary of "type",
 * "value" and "state" strings. StartTutorial loads the saved step, rounds it back to a checkpoint
 * and caches that step's fields. OnPanelsAdded, raised by MainUIController, passes each new UI
 * state to OnStateChange, which runs the step's dialog, button or event action once the state
 * matches the step's target. handleOnTutorialEnd, the popup's end callback, repeats the
 * highlighted click in code, advances and saves the step, and loads the next one. connectStep
 * queues the menu clicks replayed when resuming at a deeper screen, and EndTutorial finishes up
 * when the list runs out.
 */
using UnityEngine;
using System.Collections.Generic;
using Twitchy;
using Twitchy.Localization;
using MiniJSON;
using System;
using Aether;

public class TutorialController : TwitchySingleton<TutorialController>
{
	public List<object> TutorialData {
		get {
			return tutorialData;
		}
	}

	public int TutorialStep {
		get {
			return tutorialStep;
		}
	}

	/// <summary>
	/// Set by Init; StartTutorial checks it so that it calls Init only if Init has not run yet.
	/// </summary>
	bool _ready = false;

	/// <summary>
	/// JSON array text from the inspector; Init parses it into tutorialData, and each step's
	/// "type", "value" and "state" entries are cast to string, so a missing key or non-string value
	/// throws when that step is loaded.
	/// </summary>
	[SerializeField]
	string teamTutorialData;

	/// <summary>
	/// Stays null until Init parses teamTutorialData; Init keeps an earlier parse rather than
	/// parsing again.
	/// </summary>
	List<object> tutorialData = null;
	/// <summary>
	/// Copies of the current step's fields, refreshed by StartTutorial and handleOnTutorialEnd
	/// whenever tutorialStep changes.
	/// </summary>
	string tutorialType = string.Empty;
	string tutorialValue = string.Empty;
	string targetState = string.Empty;
	/// <summary>
	/// Last UI state forwarded by OnPanelsAdded, so OnStateChange runs only when the state name
	/// changes, not on every panel addition.
	/// </summary>
	string lastEnterState = string.Empty;

	int tutorialStep = 0;
	/// <summary>
	/// Guards EndTutorial so the analytics event and panel removal happen once.
	/// </summary>
	bool endTutorial = false;

	TutorialPopup tutPopup;

	/// <summary>
	/// Set on resume so that the first visit to the "Main" state shows a continue prompt, even
	/// though the step targets a different state.
	/// </summary>
	bool firstStep = false;

	/// <summary>
	/// True while handleOnTutorialEnd is consuming a connectStep entry; it keeps those replayed
	/// clicks from advancing tutorialStep.
	/// </summary>
	bool connecting = false;

	/// <summary>
	/// Queue of button values built by OnStateChange when a resumed step targets PartSelect;
	/// handleOnTutorialEnd removes entries from the front.
	/// </summary>
	List<string> connectStep = null;

	public static TutorialController Instance{
		get{ return TwitchySingleton<TutorialController>.instance; }
	}

	/// <summary>
	/// Subscribes OnPanelsAdded to panel additions each time it is called, and parses the JSON only
	/// while tutorialData is null.
	/// </summary>
	public void Init()
	{
		MainUIController.Instance.onPanelsAdded += OnPanelsAdded;

		if (tutorialData == null) {
			tutorialData = Json.Deserialize (teamTutorialData) as List<object>;
		}

		_ready = true;
	}

	protected void Awake()
	{
		EstablishTwitchySingleton (this);
	}


	/// <summary>
	/// Logs a "tutorial" analytics event with finished set to "true", marks TutorialDone on the UI
	/// controller, and destroys the tutorial popup and any dim background panel. Every later call
	/// returns at once.
	/// </summary>
	void EndTutorial(){

		if (endTutorial) {
			return;
		}

		AnalyticsService analytics = SDK.getService ("analytics") as AnalyticsService;
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("finished", "true");
		analytics.LogEvent("tutorial", param);

		MainUIController.Instance.TutorialDone = true;
		MainUIController.Instance.DestroyPanelView (MainUIController.PanelViewID.Tutorial);

		// The dim background panel is destroyed only when GetPanelView finds one.
		UIPanelView DimPanel = MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.PopPanelDimBackground);
		if( DimPanel != null )
		{
			MainUIController.Instance.DestroyPanelView( MainUIController.PanelViewID.PopPanelDimBackground );
		}

		endTutorial = true;
	}

	/// <summary>
	/// Does nothing once player data marks the tutorial done. Otherwise it makes sure Init has run,
	/// opens the tutorial popup with handleOnTutorialEnd as its end callback, and loads the saved
	/// step's fields.
	/// </summary>
	public void StartTutorial()
	{
		if (GameDataManager.PlayerDataManager.TutorialDone == false) {
			if (!_ready) {
				Init ();
			}

			tutPopup = MainUIController.Instance.AddPanelView (MainUIController.PanelViewID.Tutorial) as TutorialPopup;
			tutPopup.SetMessage (TwitchyDynamicLocalizer.Get ("CONTINUE_TUTORIAL"));
			tutPopup.onTutorialEnd = handleOnTutorialEnd;

			tutorialStep = GameLocalSaveManager.LoadTutorialStep ();

			firstStep = true;

			// Rounds the saved step back to the start of its section. For example, a save of 12
			// resumes at 8 and a save of 20 resumes at 14. A save of exactly 60 stays 60, and
			// anything above 60 becomes 60.
			if (tutorialStep < 8) {
				tutorialStep = 0;
			} else if (tutorialStep < 16) {
				tutorialStep = 8;
			} else if (tutorialStep < 22) {
				tutorialStep = 14;
			} else if (tutorialStep < 31) {
				tutorialStep = 22;
			} else if (tutorialStep < 39) {
				tutorialStep = 31;
			} else if (tutorialStep < 47) {
				tutorialStep = 39;
			} else if (tutorialStep < 52) {

				// Saves from 47 to 51 go back to 39 while the player still has at least one free
				// motor part, and to 47 otherwise.
				if (GameDataManager.PlayerDataManager.GetFreeParts (PartsType.motor).Count >= 1) {
					tutorialStep = 39;
				} else {
					tutorialStep = 47;
				}

			} else if (tutorialStep < 60) {
				tutorialStep = 54;
			} else if (tutorialStep > 60) {
				tutorialStep = 60;
			}

			// Indexes tutorialData directly, so the resumed step must exist in the list.
			var currentData = tutorialData [tutorialStep] as Dictionary<string, object>;
			tutorialType = (string)currentData ["type"];
			tutorialValue = (string)currentData ["value"];
			targetState = (string)currentData ["state"];
		} 
	}

	/// <summary>
	/// Runs when the popup reports a step finished, and is also called directly by the race-start,
	/// Wait, confirm-dialog and Result actions. It first performs the click the highlighted control
	/// would make, then advances to the next step.
	/// </summary>
	void handleOnTutorialEnd()
	{
		// Remembers the old target so that, if the next step targets the same UI state,
		// OnStateChange is called at the end; no state change would arrive to start that step
		// otherwise.
		string checkToLastEnterState = targetState;
		connecting = false;
		string actionValue = tutorialValue;
		// While resume clicks are queued, the front entry replaces the step's value and is
		// removed, and connecting stops the step counter from moving.
		if (connectStep != null && connectStep.Count > 0) {
			connecting = true;
			actionValue = connectStep [0];
			connectStep.RemoveAt (0);
		}

		//handle tutorial action here
		if (tutorialType == "button") {
			if (actionValue == "Race") {
				MainUIController.MenuPair.GoToShortcut( MenuShortcut.MenuBtnIdx.RACE );

			} else if (actionValue == "Custom") {
				MainUIController.MenuPair.GoToShortcut( MenuShortcut.MenuBtnIdx.CUSTOMIZE );

			} else if (actionValue == "TutAct") {
				ActMenuView actMenu = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.ActMenu) as ActMenuView;
				actMenu.ForceActSelect(0);
			} else if (actionValue == "TutStage") {
				StageMenuView stageMenu = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.StageMenu) as StageMenuView;
				stageMenu.ForceStageSelect(0);
			} else if (actionValue == "SelectCar") {
				
				CarSelect3DWorldPanel carSelPanel = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.CarSelect3DWorld) as CarSelect3DWorldPanel;

				// Index 4 matches the button highlighted for SelectCar.
				carSelPanel.InternalButtonAry[4].AtClick ();

			} else if (actionValue == "EditCar") {
				
				CarSelect3DWorldPanel carSelPanel = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.CarSelect3DWorld) as CarSelect3DWorldPanel;

				carSelPanel.ForceClickButtonEvent( 0 );

			} else if (actionValue == "SelectMotor") {
				TypeSelectPanel typeSelPanel = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.TypeSelect) as TypeSelectPanel;
				typeSelPanel.ForceTypeSelect( 2 );

			} else if (actionValue == "LastNewPart") {
				PartSelectPanel partsSelPanel = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.PartSelect) as PartSelectPanel;
				var currentParts = GameDataManager.PlayerDataManager.GetFreeParts (PartsType.motor);
				// Uses the last free motor part, as the LastNewPart highlight does; an empty list
				// throws here.
				PartSelectableCell cell = partsSelPanel.GetPartCell (currentParts [currentParts.Count - 1]);
				cell.GetComponent<UnityEngine.UI.Button> ().onClick.Invoke ();

			} else if (actionValue == "EquipPart") {
				PartSelectPanel partsSelPanel = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.PartSelect) as PartSelectPanel;
				partsSelPanel.InternalButtonAry [0].AtClick ();

			} else if( actionValue == "EditPart" )
			{
				PartSelectPanel partsSelPanel = MainUIController.Instance.GetPanelView ( MainUIController.PanelViewID.PartSelect ) as PartSelectPanel ;
				partsSelPanel.InternalButtonAry[1].AtClick () ;

			} else if (actionValue == "UpgradePart") {
				PartDetailPanel partsPanel = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.PartDetail) as PartDetailPanel;
				partsPanel.ForceMenuBtnsClicked ((int)PartsDetailsBox.MenuBtnIdx.Upgrade);

			} else if (actionValue == "LastNewUpgrade") {
				PartUpgradePanel partsUpgradePanel = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.PartUpgrade) as PartUpgradePanel;
				var currentNewParts = GameLocalSaveManager.LastNewParts;
				PartSelectCell cell = partsUpgradePanel.GetPartCell (currentNewParts [currentNewParts.Count - 1]);
				cell.InvokeClickButton ();

			} else if (actionValue == "FreeItem") {
				PartUpgradePanel partsUpgradePanel = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.PartUpgrade) as PartUpgradePanel;

				var newParts = GameDataManager.PlayerDataManager.GetFreeParts (PartsType.motor);
				// Uses the first free motor part, matching the cell highlighted for FreeItem.
				PartSelectCell cell = partsUpgradePanel.GetPartCell (newParts [0]);
				cell.InvokeClickButton ();

			} else if (actionValue == "ConfirmUpgrade") {
				PartUpgradePanel partsUpgradePanel = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.PartUpgrade) as PartUpgradePanel;
				partsUpgradePanel.ForceUpgrade ();

			} else if (actionValue == "Decompose") {
				PartDetailPanel partsPanel = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.PartDetail) as PartDetailPanel;
				partsPanel.ForceMenuBtnsClicked ((int)PartsDetailsBox.MenuBtnIdx.Decompose);

			} else if (actionValue == "Mod") {
				PartDetailPanel partsPanel = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.PartDetail) as PartDetailPanel;
				partsPanel.ForceMenuBtnsClicked ((int)PartsDetailsBox.MenuBtnIdx.Mod);

			} else if (actionValue == "ModSlot01") {
				PartModPanel partsModPanel = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.PartMod) as PartModPanel;
				partsModPanel.ForceModSlot (0);

			} else if (actionValue == "Shop") {
				MainUIController.MenuPair.GoToShortcut( MenuShortcut.MenuBtnIdx.SHOP );
				MainUIController.Instance.MoveToAction ("SHOP");

			} else if (actionValue == "Draw") {
				ShopPanelView shopPanel = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.Shop) as ShopPanelView;
				shopPanel.ForceClickButtonEvent( 0 );

			} else if (actionValue == "DrawItem01") {
				DrawPanelView ItemDrawPanel = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.Draw) as DrawPanelView;
				var packageCell = ItemDrawPanel.GetPackageCell (0);
				packageCell.WdBtns [0].AtClick ();

			}
		}

		// A replayed resume click is not a step; the next state change carries on with the queue.
		if (connecting) {
			return;
		}

		// Saving after every step lets StartTutorial resume from the nearest checkpoint.
		tutorialStep++;
		GameLocalSaveManager.SaveTutorialStep (tutorialStep);

		// Past the last entry, the tutorial ends instead of indexing out of range.
		if ( tutorialStep >= tutorialData.Count ){
			EndTutorial ();
			return;
		}

		var currentData = tutorialData [tutorialStep] as Dictionary<string, object>;
		tutorialType = (string)currentData ["type"];
		tutorialValue = (string)currentData ["value"];
		targetState = (string)currentData ["state"];

		if (checkToLastEnterState == targetState) {
			OnStateChange (targetState);
		}
	}

	/// <summary>
	/// Reads the active state name of the UI state machine and forwards it only when it differs
	/// from the last one forwarded.
	/// </summary>
	void OnPanelsAdded()
	{
		var tuState = MainUIController.Instance.UIFsm.ActiveStateName;

		if (lastEnterState != tuState) {
			lastEnterState = tuState;
			OnStateChange (tuState);
		}
	}

	/// <summary>
	/// When the state equals the step's target, runs the action for the step's type; any type other
	/// than dialog, button or event does nothing. Otherwise it handles the story, resume and
	/// queued-click cases.
	/// </summary>
	void OnStateChange(string currentState){

		if (tutorialStep >= tutorialData.Count) {
			EndTutorial ();
			return;
		}

		TwitchyDebug.Log ("tutorialStep:" + tutorialStep + " tutorialValue:" + tutorialValue);


		if (currentState == targetState) {
			if (tutorialType == "dialog") {
				DoTutorialDialogAction (tutorialValue);

			} else if (tutorialType == "button") {
				DoTutorialButtonAction (tutorialValue);

			} else if (tutorialType == "event") {
				DoEventAction (tutorialValue);
			}

		} else {

			// Entering the story-before-race state hides the dim background while the step waits
			// for a different state.
			if (currentState == "StoryBeforeRace") {
				HideDimPanel ();

			} else if (currentState == "Main") {
				// After a resume, the first visit to Main shows either the step's own dialog or a
				// continue dialog. For a button step targeting PartSelect, it also queues Custom,
				// EditCar and SelectMotor. When the popup calls its end callback,
				// handleOnTutorialEnd clicks the first queued entry, and later state changes
				// highlight the rest one by one.
				if (firstStep) {
					firstStep = false;
					if (tutorialType == "dialog") {
						DoTutorialDialogAction (tutorialValue);

					} else if (tutorialType == "button") {

						if (targetState == "PartSelect") {
							connectStep = new List<string>(3);
							connectStep.Add ("Custom");
							connectStep.Add ("EditCar");
							connectStep.Add ("SelectMotor");
							DoTutorialDialogAction ("CONTINUE_TUTORIAL");

						} else {
							DoTutorialDialogAction ("CONTINUE_TUTORIAL");
						}
					}
				}

			} else {
				// In any other state, a pending queue highlights its next entry; once the queue is
				// empty, connecting is cleared so steps advance again.
				if (connecting) {
					if (connectStep.Count == 0) {
						connecting = false;

					} else {
						DoTutorialButtonAction (connectStep [0]);
					}
				}
			}
		}
	}

	/// <summary>
	/// Dims the background and shows the localized text for the given key in the popup.
	/// </summary>
	void DoTutorialDialogAction( string actionValue ){
		ShowDimPanel ();
		tutPopup.RunDialogTutorial (TwitchyDynamicLocalizer.Get (actionValue));
	}

	/// <summary>
	/// Only "Result" is handled: the step waits for the race result callback and then advances
	/// through handleOnTutorialEnd.
	/// </summary>
	void DoEventAction( string actionValue ){
		if (actionValue == "Result") {
			RaceManager.Instance.onShowResult = ()=>{
				RaceManager.Instance.onShowResult = null;	// once: the race world stays for the next race
				handleOnTutorialEnd();
			};
		}
	}

	/// <summary>
	/// Highlights the control for the given value through the popup, mostly after dimming the
	/// background. Where the panel may still be animating in, the highlight waits for its
	/// enter-animation event; some branches check a ready or shown flag and highlight at once
	/// instead. The race-start, Wait and confirm-dialog values advance the step themselves, either
	/// immediately or when the dialog finishes leaving.
	/// </summary>
	void DoTutorialButtonAction( string actionValue ){

		if (actionValue == "Race") {
			ShowDimPanel ();

			UIPanelView menu = MainUIController.Instance.GetPanelView( MainUIController.PanelViewID.ShortcutMenu ) ;
			tutPopup.RunButtonTutorial( menu.ButtonList[ (int)MenuShortcut.MenuBtnIdx.RACE] );

		} else if( actionValue == "TutAct" ){

			ShowDimPanel ();

			var actPanel = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.ActMenu) as ActMenuView;

			actPanel.OnEnterAnimComplete += ()=>{
				tutPopup.RunButtonTutorial( actPanel.GetFocusActButton() );
			};

		} else if (actionValue == "TutStage") {

			ShowDimPanel ();

			var stagePanel = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.StageMenu) as StageMenuView;

			stagePanel.OnEnterAnimComplete += ()=>{
				tutPopup.RunButtonTutorial( stagePanel.GetFocusStageButton() );
			};

		} else if (actionValue == "SelectCar") {

			ShowDimPanel ();

			var carSelPanel = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.CarSelect3DWorld) as CarSelect3DWorldPanel;

			carSelPanel.carDetailAnimationEnd += (bool show)=>{
				// The handler is not removed after this step, so it checks that the current step
				// is still SelectCar before highlighting.
				if (tutorialValue != "SelectCar") {
					return;
				}
				tutPopup.RunButtonTutorial(carSelPanel.InternalButtonAry[4].Btn);
			};

		} else if (actionValue == "DashStart") {

			HideDimPanel ();

			var raceStatus = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.RaceStatus) as RaceStatusPanelView;
			// Disables the first race-status button, starts the race-status tutorial, and then
			// advances without waiting for a click.
			raceStatus.ButtonList [0].interactable = false;
			raceStatus.StartTutorial ();

			handleOnTutorialEnd ();

		} else if (actionValue == "NormalStart") {

			HideDimPanel ();

			var raceStatus = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.RaceStatus) as RaceStatusPanelView;
			raceStatus.ButtonList [0].interactable = false;
			// Same as DashStart, but sets a 0.5 second timeout on the race status instead of
			// starting its tutorial.
			raceStatus.SetTimeOut (0.5f);

			handleOnTutorialEnd ();

		} else if (actionValue == "Wait") {

			HideDimPanel ();

			handleOnTutorialEnd ();

		} else if (actionValue == "Custom") {
			ShowDimPanel ();

			UIPanelView menu = MainUIController.Instance.GetPanelView( MainUIController.PanelViewID.ShortcutMenu ) ;
			tutPopup.RunButtonTutorial( menu.ButtonList[ (int)MenuShortcut.MenuBtnIdx.CUSTOMIZE ] );

		} else if (actionValue == "EditCar") {
			ShowDimPanel ();

			var carSelPanel = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.CarSelect3DWorld) as CarSelect3DWorldPanel;

			carSelPanel.carDetailAnimationEnd += (bool show)=>{
				tutPopup.RunButtonTutorial(carSelPanel.InternalButtonAry[0].Btn);
			};

		} else if (actionValue == "SelectMotor") {
			ShowDimPanel ();

			var typeSelPanel = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.TypeSelect) as TypeSelectPanel;
			typeSelPanel.OnEnterAnimComplete += ()=>{
				// The focus handler is added only after the enter animation; it highlights the
				// motor type button only when index 2 is focused, and focus is then set to index
				// 2.
				typeSelPanel.onTypeFocused += (idx)=>{
					if (idx == 2) {
						tutPopup.RunButtonTutorial (typeSelPanel.GetTypeButton (GlobalConst.PartType.Motor));
					}
				};

				typeSelPanel.SetTypeFocused(2);
			};

		} else if (actionValue == "LastNewPart") {
			ShowDimPanel ();
			var partsSelPanel = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.PartSelect) as PartSelectPanel;
			partsSelPanel.OnEnterAnimComplete += ()=>{
				var currentParts = GameDataManager.PlayerDataManager.GetFreeParts (PartsType.motor);
				var cell = partsSelPanel.GetPartCell (currentParts [currentParts.Count - 1]);
				tutPopup.RunButtonTutorial (cell.GetComponent<UnityEngine.UI.Button> ());
			};

		} else if (actionValue == "EquipPart") {
			ShowDimPanel ();
			var partsSelPanel = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.PartSelect) as PartSelectPanel;

			// Highlights at once when the part select view is ready, and otherwise after its enter
			// animation.
			if (partsSelPanel.IsViewReady) {
				tutPopup.RunButtonTutorial (partsSelPanel.InternalButtonAry [0].Btn, true);
			} else {
				partsSelPanel.OnEnterAnimComplete += ()=>{
					tutPopup.RunButtonTutorial (partsSelPanel.InternalButtonAry [0].Btn, true);
				};
			}

		} else if( actionValue == "EditPart" )
		{
			ShowDimPanel ();
			var partsSelPanel = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.PartSelect) as PartSelectPanel;

			if (partsSelPanel.IsViewReady) {
				tutPopup.RunButtonTutorial ( partsSelPanel.InternalButtonAry[1].Btn , true) ;
			} else {
				partsSelPanel.OnEnterAnimComplete += ()=>{
					tutPopup.RunButtonTutorial ( partsSelPanel.InternalButtonAry[1].Btn , true) ;
				};
			}

		} else if (actionValue == "UpgradePart") {
			ShowDimPanel ();
			var partDetailPanel = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.PartDetail) as PartDetailPanel;
			partDetailPanel.OnEnterAnimComplete += ()=>{
				tutPopup.RunButtonTutorial (partDetailPanel.PartsDetailsBox.GetButton (PartsDetailsBox.MenuBtnIdx.Upgrade));
			};

		} else if (actionValue == "LastNewUpgrade") {

			ShowDimPanel ();
			var partUpPanel = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.PartUpgrade) as PartUpgradePanel;
			partUpPanel.OnEnterAnimComplete += ()=>{
				var currentNewParts = GameLocalSaveManager.LastNewParts;
				var cell = partUpPanel.GetPartCell (currentNewParts [currentNewParts.Count - 1]);

				tutPopup.RunButtonTutorial (cell.Button);
			};
				
		} else if (actionValue == "ConfirmUpgrade") {

			ShowDimPanel ();
			var partUpPanel = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.PartUpgrade) as PartUpgradePanel;

			tutPopup.RunButtonTutorial (partUpPanel.InternalButtonAry [0].Btn, false, true);

		} else if (actionValue == "ConfirmPopup") {
			ShowDimPanel ();
			var confirmPopup = PopupController.GetCurrentTopPupup() as ConfirmPopup;
			// The confirm popup is made non-cancellable, the back button is left unhandled and its
			// second button is disabled; the step advances when the popup finishes leaving.
			confirmPopup.CanCancel = false;
			confirmPopup.MenuBackButtonHandled = false;
			confirmPopup.InternalButtonAry [1].Btn.interactable = false;
			confirmPopup.OnLeaveAnimComplete += ()=>{
				handleOnTutorialEnd();
			};

		} else if (actionValue == "FreeItem") {

			ShowDimPanel ();
			var partUpPanel = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.PartUpgrade) as PartUpgradePanel;
			partUpPanel.OnEnterAnimComplete += () => {
				var newParts = GameDataManager.PlayerDataManager.GetFreeParts (PartsType.motor);
				var cell = partUpPanel.GetPartCell (newParts [0]);

				tutPopup.RunButtonTutorial (cell.Button);
			};

		} else if (actionValue == "Decompose") {

			ShowDimPanel ();
			var partDetailPanel = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.PartDetail) as PartDetailPanel;
			partDetailPanel.OnEnterAnimComplete += ()=>{
				tutPopup.RunButtonTutorial (partDetailPanel.PartsDetailsBox.GetButton (PartsDetailsBox.MenuBtnIdx.Decompose));
			};

		} else if (actionValue == "ConfirmDecompose") {
			ShowDimPanel ();
			var confirmPopup = PopupController.GetCurrentTopPupup() as ItemListPopup;
			confirmPopup.CanCancel = false;
			// The decompose popup is made non-cancellable and its first button is disabled; the
			// step advances once it has left.
			confirmPopup.InternalButtonAry [0].Btn.interactable = false;
			confirmPopup.OnLeaveAnimComplete += ()=>{
				handleOnTutorialEnd();
			};

		} else if (actionValue == "Mod") {

			ShowDimPanel ();
			var partDetailPanel = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.PartDetail) as PartDetailPanel;
			partDetailPanel.OnEnterAnimComplete += ()=>{
				tutPopup.RunButtonTutorial (partDetailPanel.PartsDetailsBox.GetButton (PartsDetailsBox.MenuBtnIdx.Mod));
			};

		} else if (actionValue == "ModSlot01") {
			ShowDimPanel ();
			var modPartPanel = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.PartMod) as PartModPanel;
			tutPopup.RunButtonTutorial (modPartPanel.ModSlotButtons [0].TargetButton);

		} else if (actionValue == "ConfirmMod") {
			ShowDimPanel ();

			var confirmModDialog = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.ModPartConfirmPopPanel) as ModPartConfirmPopPanel;
			// Disables the mod confirm dialog's first button and advances the step when the dialog
			// finishes leaving.
			confirmModDialog.InternalButtonAry [0].Btn.interactable = false;
			confirmModDialog.OnLeaveAnimComplete += ()=>{
				handleOnTutorialEnd();
			};

		} else if (actionValue == "Shop") {
			ShowDimPanel ();

			UIPanelView menu = MainUIController.Instance.GetPanelView( MainUIController.PanelViewID.ShortcutMenu ) ;
			tutPopup.RunButtonTutorial( menu.ButtonList[ (int)MenuShortcut.MenuBtnIdx.SHOP ] );

		} else if (actionValue == "Draw") {
			ShowDimPanel ();

			var shopPanel = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.Shop) as ShopPanelView;
				
			if (shopPanel.IsPanelShown) {
				tutPopup.RunButtonTutorial (shopPanel.ButtonList [(int)ShopPanelView.ButtonIdx.Draw]);
			} else {
				shopPanel.OnEnterAnimComplete += () => {
					tutPopup.RunButtonTutorial (shopPanel.ButtonList [(int)ShopPanelView.ButtonIdx.Draw]);
				};
			}

		} else if (actionValue == "DrawItem01") {
			ShowDimPanel ();

			var ItemDrawPanel = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.Draw) as DrawPanelView;
			// Highlights at once only when the draw packages are ready and the panel is shown;
			// otherwise it waits for the enter animation.
			if (ItemDrawPanel.IsDrawPackageReady && ItemDrawPanel.IsPanelShown) {
				var packageCell = ItemDrawPanel.GetPackageCell (0);
				tutPopup.RunButtonTutorial (packageCell.WdBtns [0].Btn);
			} else {
				ItemDrawPanel.OnEnterAnimComplete += () => {
					var packageCell = ItemDrawPanel.GetPackageCell (0);
					tutPopup.RunButtonTutorial (packageCell.WdBtns [0].Btn);
				};
			}

		} else if (actionValue == "DrawConfirm") {
			ShowDimPanel ();

			var drawConfirmPopupPanel = MainUIController.Instance.GetPanelView (MainUIController.PanelViewID.DrawConfirmPopPanel) as DrawConfirmPopPanel;

			// Advances the step when the draw confirmation finishes leaving; nothing is
			// highlighted for this value.
			drawConfirmPopupPanel.OnLeaveAnimComplete += () => {
				handleOnTutorialEnd();
			};
		}
	}//end of button action

	/// <summary>
	/// Shows the INTRO_EARLY hint through the popup, which exists only after StartTutorial has
	/// opened it.
	/// </summary>
	public void ReleaseTooEarly()
	{
		tutPopup.ShowHints( TwitchyDynamicLocalizer.Get ("INTRO_EARLY") );
	}

	/// <summary>
	/// Hides the popup's dim background object, and does nothing when the popup has none.
	/// </summary>
	public void HideDimPanel(){
		if( tutPopup.DimBackground != null )
		{
			tutPopup.DimBackground.gameObject.SetActive( false );
		}
	}

	/// <summary>
	/// Shows the popup's dim background object, and does nothing when the popup has none.
	/// </summary>
	public void ShowDimPanel(){
		if( tutPopup.DimBackground != null )
		{
			tutPopup.DimBackground.gameObject.SetActive( true );
		}
	}
}
