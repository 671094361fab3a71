/*
 * Drives the race-car selection screens of a PlayMaker state machine. RaceCarSelectGroupAction is
 * the shared base. It holds the FSM variables for race group, stage and car, and a static
 * toBeSelectedCarID that carries the pending car between the derived actions. Its atStartRace
 * calls the race API for story or activity mode and hands the racer list to RaceManager. Each
 * derived action fetches its panel view on first page entry, wires panel callbacks to handlers,
 * and ends by firing an FSM event, switching group action or starting a race.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using HutongGames.PlayMaker;
using Twitchy.Animation;
using Twitchy.Localization;

/// <summary>
/// Shows one car in the car room with a detail panel. The player can rotate it by dragging, tap it
/// or press button 0 to race with it, or press button 1 to open the mod flow for it.
/// </summary>
[ActionCategory("GameUI")]
public class RaceCarDetailAction : RaceCarSelectGroupAction
{
	[UIHint(UIHint.Variable)]
	public FsmInt selectedCar;

	[UIHint(UIHint.Variable)]
	public FsmString editCarID;

	/// <summary>
	/// Indexed by entry action: entry 0 goes to atStartRace for StageMenu, entry 1 is fired for Pvp
	/// and entry 2 for PvpTrackInfo.
	/// </summary>
	[UIHint(UIHint.FsmEvent)]
	public FsmEvent[] selectEvents;

	[UIHint(UIHint.FsmEvent)]
	public FsmEvent modEvent;

	/// <summary>
	/// Car list keyed by car ID. It is filled in firstPageEntering before MoveToCarSelectPage reads
	/// it by toBeSelectedCarID.
	/// </summary>
	protected Dictionary<string, Dictionary<string, string>> carsDatas;

	protected RaceCarDetailPanel carDetailPanel;

	protected bool isCarReady;

	protected System.Action onCarReady;

	/// <summary>
	/// Fills the detail panel with the pending car, subscribes the drag, tap and button handlers,
	/// and plays the panel's enter animations, then sets up the car room camera and model.
	/// </summary>
	protected virtual void MoveToCarSelectPage()
	{
		// toBeSelectedCarID must be a key of carsDatas, or the dictionary indexer throws
		// KeyNotFoundException.
		var curRaceCarData = GameDataManager.PlayerDataManager.GetRaceCarData(carsDatas[toBeSelectedCarID]);
		carDetailPanel.SetData(selectedCar.Value, curRaceCarData);
		carDetailPanel.OnClickBackButton = pageBacked;
		carDetailPanel.onCarDrag += handleOnCarDrag;
		carDetailPanel.onCarEndDrag += handleOnCarEndDrag;
		carDetailPanel.onCarTapped += handleOnCarTapped;
		carDetailPanel.OnClickPanelButton += handleOnClickCarDetailPanelBtn;
		carDetailPanel.PlayViewEnterAnimation();
		carDetailPanel.PlayAnimation(0);

		CarRoomController.Instance.ShowCar();
		CarRoomController.Instance.SelelctAllCarPart();
		
		// Coming back from TypeSelect only frees the camera and requests the shadow's state 1,
		// skipping SetupPlayerCar. Any other entry rebuilds the player car model for
		// toBeSelectedCarID.
		if (MainUIController.Instance.UIFsm.Fsm.PreviousActiveState.Name == "TypeSelect")
		{
			CarRoomController.Instance.LookAtFreely(CustomizingRoom.CameraPointID.WholeCar);
			CarRoomController.Instance.CustomModelCarUIInterface.CarShadow.anims[1].RequestedStateIndex = 1;
		}
		else
		{
			CarRoomController.Instance.LookAt(6);

			// The model animation is reset to state 0 first. It is requested to state 1 only once
			// SetupPlayerCar reports the car loaded, so the entry animation plays on the finished
			// model.
			CarRoomController.Instance.CustomModelCarUIInterface.Anims[0].CurrentStateIndex = 0;
			CarManager.SetupPlayerCar(CarRoomController.Instance.CustomModelCar, toBeSelectedCarID, (string carName) =>
			{
				CarRoomController.Instance.CustomModelCarUIInterface.Anims[0].RequestedStateIndex = 1;
			});
		}
	}

	/// <summary>
	/// Adds the loader page. If the pending car's parts make it raceable, it commits the car to
	/// selectedCarID and routes by the entry recorded for RaceCarSelect3DWorld. Otherwise it swaps
	/// the loader for the not-raceable popup.
	/// </summary>
	protected void atSelectCar()
	{
		addPage(MainUIController.PageEnum.Loader, () =>
		{
			var carPartsDic = GameDataManager.PlayerDataManager.GetCarPartIdDict(toBeSelectedCarID);
			// groupEntryDict must hold a RaceCarSelect3DWorld key. Its Name picks one of the three
			// branches below; any other name takes no action after the loader page is added.
			var entryAction = RaceCarSelectGroupAction.groupEntryDict["RaceCarSelect3DWorld"].Name;
			if (CarRoomController.CheckIsCarRaceable(carPartsDic))
			{
				selectedCarID.Value = toBeSelectedCarID;
				if (entryAction == "StageMenu")
				{
					var raceCarData = GameDataManager.PlayerDataManager.GetRaceCarData(selectedCarID.Value);
					var carSpecs = new CarSpecs(raceCarData, GameDataManager.PartsDataManager.RaceStaticFactors);
					Dictionary<string, object> extraData = new Dictionary<string, object>();
					// The factors come from CarSpecs built from the car data and the static race
					// factors, and reach the race API through atStartRace.
					extraData.Add("coinfactor", carSpecs.coinFactor);
					extraData.Add("expfactor", carSpecs.expFactor);
					extraData.Add("itemfactor", carSpecs.giftFactor);	
					extraData.Add("carId", selectedCarID.Value);
					atStartRace(selectEvents[0], extraData);
				}
				else if (entryAction == "Pvp")
				{
					changeAction(selectEvents[1]);
				}
				else if (entryAction == "PvpTrackInfo")
				{
					changeAction(selectEvents[2]);
				}
			}
			else
			{
				swapPage(MainUIController.PageEnum.CarNotRaceablePopPanel, MainUIController.PageEnum.Loader, () =>
				{
					// The back button, the popup's select callback and a tap on the dim background
					// all close the popup the same way.
					System.Action popPanelBack = () =>
					{
						removePage(MainUIController.PageEnum.CarNotRaceablePopPanel, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
					};

					var carNotRaceablePopPanel = (ConfirmPopPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.CarNotRaceablePopPanel);
					var bg = (PopPanelDimBackgroundPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.PopPanelDimBackground);
					carNotRaceablePopPanel.OnClickBackButton += popPanelBack;
					carNotRaceablePopPanel.onSelected += (bool _isSelected) =>
					{
						popPanelBack();
					};
					bg.OnClickDimBackground += popPanelBack;
				}, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
			}
		}, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
	}

	/// <summary>
	/// Picks which car-room animation to reset before leaving. Leaving through modEvent resets the
	/// shadow animation; every other event, group-internal or not, resets the model animation.
	/// </summary>
	protected override void atBeginLeave(string _executingEvent)
	{
		if (checkExecutedEventIsGroupInternal(_executingEvent))
		{
			CarRoomController.Instance.CustomModelCarUIInterface.Anims[0].RequestedStateIndex = 0;
		}
		else if (_executingEvent == modEvent.Name)
		{
			CarRoomController.Instance.CustomModelCarUIInterface.CarShadow.anims[1].RequestedStateIndex = 0;
		}
		else
		{
			CarRoomController.Instance.CustomModelCarUIInterface.Anims[0].RequestedStateIndex = 0;
		}

		base.atBeginLeave(_executingEvent);
	}

	/// <summary>
	/// The panel and car list must be fetched before MoveToCarSelectPage, which reads both.
	/// </summary>
	protected override void firstPageEntering()
	{
		carDetailPanel = (RaceCarDetailPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.RaceCarDetail);

		carsDatas = GameDataManager.PlayerDataManager.GetCarList();
		MoveToCarSelectPage();

		base.firstPageEntering();
	}

	/// <summary>
	/// Button 0 races with the pending car. Button 1 stores the car's ID in editCarID and fires
	/// modEvent. Other indices are ignored.
	/// </summary>
	protected void handleOnClickCarDetailPanelBtn(int _idx)
	{
		if (_idx == 0)
		{
			atSelectCar();
		}
		else if (_idx == 1)
		{
			editCarID.Value = toBeSelectedCarID;
			changeAction(modEvent);
		}
	}

	/// <summary>
	/// Sets the model and its shadow to zero rotation, so drag rotation starts from a known
	/// heading.
	/// </summary>
	public override void OnEnter()
	{
		base.OnEnter();

		CarRoomController.Instance.CustomModelCarUIInterface.CarShadow.gameObject.SetActive(true);
		CarRoomController.Instance.CustomModelCar.transform.localEulerAngles = Vector3.zero;
		CarRoomController.Instance.CustomModelCarUIInterface.CarShadow.transform.localEulerAngles = Vector3.zero;
	}

	protected void handleOnCarDrag(Vector2 _drag)
	{
		var modCar = CarRoomController.Instance.CustomModelCar.transform;
		var uiCar = CarRoomController.Instance.CustomModelCarUIInterface.CarShadow.transform;

		// A drag across the full screen width turns the car one full turn. On a 1080-pixel-wide
		// screen, dragging 270 pixels right gives -270/1080*360 = -90 degrees about Y. Model and
		// shadow get the same delta, so they stay aligned.
		float yValue = -_drag.x / Screen.width * 360f;
		modCar.localEulerAngles = new Vector3(modCar.localEulerAngles.x, modCar.localEulerAngles.y + yValue, modCar.localEulerAngles.z);
		uiCar.localEulerAngles = new Vector3(uiCar.localEulerAngles.x, uiCar.localEulerAngles.y + yValue, uiCar.localEulerAngles.z);
	}

	protected void handleOnCarEndDrag(Vector2 _drag)
	{

	}

	/// <summary>
	/// Tapping the car acts the same as panel button 0.
	/// </summary>
	protected void handleOnCarTapped()
	{
		atSelectCar();
	}

}

/// <summary>
/// Shows all player cars in a navigable 3D world. Focusing a car makes it the pending selection and
/// shows its details, selecting a car opens editing, and an add slot creates a new car.
/// </summary>
[ActionCategory("GameUI")]
public class RaceCarSelect3DWorldAction : RaceCarSelectGroupAction
{
	[UIHint(UIHint.Variable)]
	public FsmString raceEntryAction;

	[UIHint(UIHint.Variable)]
	public FsmInt selectedCar;

	[UIHint(UIHint.Variable)]
	public FsmString editCarID;

	[UIHint(UIHint.FsmEvent)]
	public FsmEvent selectEvent;

	[UIHint(UIHint.FsmEvent)]
	public FsmEvent editEvent;

	protected Dictionary<string, Dictionary<string, string>> carsDatas;

	protected CarSelect3DWorldPanel carSelect3DWorldPanel;

	protected CarSelect3DWorld world;

	/// <summary>
	/// Stays true until the first focus callback after the world is built, so that first focus
	/// refreshes the detail panel even when the car matches selectedCarID.
	/// </summary>
	private bool firstSet = true;

	/// <summary>
	/// Builds a fresh world from the car room and wires panel gestures to the world, and world
	/// callbacks back to the panel and this action. It then starts the world, after loading the
	/// team emblem material when the player has a team ID. atAddCar calls it again after
	/// AcceptEndWorld to rebuild with new car data.
	/// </summary>
	protected void CreateWorld()
	{
		firstSet = true;
		world = CarRoomController.AcceptCreateCarSelect3DWorld();
		carSelect3DWorldPanel.onDrag = world.HandleOnDrag;
		carSelect3DWorldPanel.onEndDrag = world.HandleOnEndDrag;
		carSelect3DWorldPanel.onScaled = world.HandleScaled;
		carSelect3DWorldPanel.onScaleEnd = world.HandleScaleEnd;
		carSelect3DWorldPanel.onRotated = world.HandleRotated;
		carSelect3DWorldPanel.onRotateEnd = world.HandleRotateEnd;
		carSelect3DWorldPanel.onTapped = world.HandleTapped;
		// When the EDIT_CAR_NAME function is locked, name editing is disabled on the panel instead
		// of being handled.
		if (GameDataManager.SystemSettingManager.CheckFunctionUnlock("EDIT_CAR_NAME"))
		{
			carSelect3DWorldPanel.OnCarNameEdited = atCarNameEdited;
		}
		else
		{
			carSelect3DWorldPanel.DisableCarNameEdit();
		}
		carSelect3DWorldPanel.OnClickInternalPanelButton = handleOnClickCarDetailPanelBtn;

		world.onScalingStarted = carSelect3DWorldPanel.HandleOnWorldScalingStarted;
		world.onScalingCompleted = carSelect3DWorldPanel.HandleOnWorldScalingCompleted;
		world.onCarFocused = (string _carID) =>
		{
			if (startedRace)
			{
				return;
			}

			// Refocusing the already selected car only re-enables the roller display. A different
			// car, or the first focus, updates both selected IDs, the detail panel and the roller
			// setup.
			if (_carID != selectedCarID.Value || firstSet)
			{
				firstSet = false;
				selectedCarID.Value = _carID;
				toBeSelectedCarID = _carID;

				var raceCarData = GameDataManager.PlayerDataManager.GetRaceCarData(_carID);
				carSelect3DWorldPanel.AcceptShowCarDetail(raceCarData);
				world.CarSelectFrame.SetCarRollorType(raceCarData.GetRollerWidthSetUp(), raceCarData.GetRollerPosSetUp());
			}
			else
			{
				world.CarSelectFrame.EnableCarRollorType();
			}
		};
		world.onCarSelected = (string _carID) =>
		{
			// Selection is ignored until the tutorial is done, and after a race has started.
			if (!GameDataManager.PlayerDataManager.TutorialDone)
			{
				return;
			}
			if (startedRace)
			{
				return;
			}
			
			// selectedCar gets the car's position in carsDatas enumeration order. If the ID is
			// absent, selectedCar keeps its old value.
			int idx = 0;
			foreach (var carData in carsDatas)
			{
				if (carData.Key == _carID)
				{
					selectedCar.Value = idx;
					break;
				}
				idx++;
			}
		
			selectedCarID.Value = _carID;
			toBeSelectedCarID = _carID;

			atEditeCar();
		};

		world.onAddCarSlotFocused = (int _addCarSlotIdx) =>
		{
			if (startedRace)
			{
				return;
			}

			firstSet = false;
			carSelect3DWorldPanel.AcceptWorldAddCarSlotFocused();
		};

		world.onMoving = carSelect3DWorldPanel.HandleOnWorldMoving;

		world.onAddCar = atAddCar;

		// Fake Cars to test
		var carList = GameDataManager.PlayerDataManager.GetCarList();
		int excessCarCnt = carList.Count - PlayerData.MyPlayer.Cars.Count;

		for (int i = 0; i < excessCarCnt; i++)
		{
			PlayerData.MyPlayer.Cars.Add(new LogicalClasses.CarData(	Random.Range(0,50).ToString(),
																		Random.Range(0,50),
																		Random.Range(0,50),
																		Random.Range(0,50),
																		Random.Range(0,50),
																		Random.Range(0,50),
																		Random.Range(0,50),
																		"Car00" + PlayerData.MyPlayer.Cars.Count));
		}
	
		// carsDatas is replaced on every world build, so after a rebuild atAddCar focuses index
		// carsDatas.Count - 1.
		carsDatas = carList;
		// Without a team ID the world starts with no emblem material. Otherwise it starts inside
		// the emblem load callback, so world creation waits on that load.
		if (Util.IsNullOrEmpty(GameDataManager.PlayerDataManager.TeamId))
		{
			world.AcceptStartSquareSpiralBasedWorld(null, carsDatas, atWorldCreated);
		}
		else
		{
			EmblemManager.LoadEmblemMaterial(GameDataManager.PlayerDataManager.TeamId, (Dictionary<string, object>)GameDataManager.PlayerDataManager.TeamBasicData["emblem"], (Material mat) =>
			{
				world.AcceptStartSquareSpiralBasedWorld(mat, carsDatas, atWorldCreated);
			});
		}

		carSelect3DWorldPanel.PlayViewEnterAnimation();
	}

	protected override void firstPageEntering()
	{
		AdManager.RequestAd("modpage");
		carSelect3DWorldPanel = (CarSelect3DWorldPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.CarSelect3DWorld);
		carSelect3DWorldPanel.SetSelectMode();
		carSelect3DWorldPanel.MenuBackButtonHandled = true;
		carSelect3DWorldPanel.OnClickBackButton += pageBacked;
		carSelect3DWorldPanel.SetCurtainSprite(MainUIController.Instance.BackgroundController.LastMainBGSprite);
		carSelect3DWorldPanel.OnEnterAnimComplete += handleOnEnterAnimComplete;
		// The main 3D camera stays off while the world is shown and is turned back on in OnExit.
		MainUIController.Instance.Main3DCamera.gameObject.SetActive(false);

		// Records the group entry name for the active state; atSelectCar branches on this value.
		raceEntryAction.Value = groupEntryDict[Fsm.ActiveState.Name].Name;
		checkgateIsGroupSet(CreateWorld);
		// raceMode is a direct cast of raceGroup's int value.
		raceMode = (RaceMode)raceGroup.Value;

		base.firstPageEntering();
	}

	void handleOnEnterAnimComplete()
	{
		AdManager.ShowAd("modpage");
	}
	
	/// <summary>
	/// If the name is unchanged, the panel label is reset from stored data and no request is made.
	/// Otherwise the new name is written into the cached part dictionary before the update call,
	/// and the label is refreshed from player data only on success.
	/// </summary>
	protected void atCarNameEdited(string _newName)
	{
		var carPartIdDict = carsDatas[selectedCarID.Value];
		var originCarName = carPartIdDict["name"];

		if (originCarName == _newName)
		{
			var carData = GameDataManager.PlayerDataManager.GetRaceCarData(selectedCarID.Value);
			carSelect3DWorldPanel.SetCarName(carData.Name);
			return;
		}

		carPartIdDict["name"] = _newName;

		addPage(MainUIController.PageEnum.Loader, () =>
		{
			CustomizationAPIHandler.UpdateCar(selectedCarID.Value, carPartIdDict, (bool _isSuccess) =>
			{
				if (_isSuccess)
				{
					var carData = GameDataManager.PlayerDataManager.GetRaceCarData(selectedCarID.Value);
					carSelect3DWorldPanel.SetCarName(carData.Name);
				}
				
				removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
			});
		}, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
	}

	/// <summary>
	/// Button 0 opens editing and button 4 races; other indices are ignored.
	/// </summary>
	protected void handleOnClickCarDetailPanelBtn(int _idx)
	{
		if (_idx == 0)
		{
			atEditeCar();
		}
		else if (_idx == 4)
		{
			atSelectCar();
		}
	}

	/// <summary>
	/// Copies the pending car ID to editCarID before switching to group action 0, then logs the
	/// edit click with whether this is the main car.
	/// </summary>
	private void atEditeCar()
	{
		editCarID.Value = toBeSelectedCarID;
		changeGroupAction(0);

		//Flurry Log
		FlurryTopManager.LogClickEditCarBtn("Race", GameDataManager.PlayerDataManager.MainCarId == editCarID.Value);
	}

	/// <summary>
	/// Called once the world has started; it focuses the pending car without animation.
	/// </summary>
	protected void atWorldCreated()
	{
		world.AcceptFocusCarImmediately(toBeSelectedCarID);
	}

	/// <summary>
	/// Creates a car from free parts through the API. On success the curtain covers the screen
	/// while the world is ended, rebuilt with the new list and focused on the last car. The loader
	/// is removed whether or not the call succeeds.
	/// </summary>
	protected void atAddCar()
	{
		if (startedRace)
		{
			return;
		}

	    var carDic = GameDataManager.PlayerDataManager.CreateCarFromFreeParts();
		
		addPage(MainUIController.PageEnum.Loader, null, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
		CustomizationAPIHandler.CreateCar(carDic, (bool _isSuccess) =>
		{
			if (_isSuccess)
			{
				carSelect3DWorldPanel.SetCurtainSprite(carSelect3DWorldPanel.CurtainOriginalSprite);
				carSelect3DWorldPanel.ShowOrHideCurtain(true, () =>
				{
					world.AcceptEndWorld();
					CreateWorld();
					world.AcceptFocusCarImmediately(carsDatas.Count - 1);
					carSelect3DWorldPanel.AtWorldAddCar();
				});
			}
		
			removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
		});
	}

	/// <summary>
	/// Besides checking raceability, this checks the stage's race restriction. A non-empty message
	/// is shown in a popup, and the loader is removed only when that popup is answered.
	/// </summary>
	protected void atSelectCar()
	{
		addPage(MainUIController.PageEnum.Loader, () =>
		{
			var carPartsDic = GameDataManager.PlayerDataManager.GetCarPartIdDict(toBeSelectedCarID);
			if (CarRoomController.CheckIsCarRaceable(carPartsDic))
			{
				var msg = StageDataManager.CheckRaceRestriction(raceMode, stageIDSelected.Value, selectedCarID.Value);
				if (Util.IsNullOrEmpty(msg))
				{
					selectedCarID.Value = toBeSelectedCarID;
					// Only the StageMenu entry starts a race. Any other entry goes back a page
					// with the car stored in selectedCarID.
					if (raceEntryAction.Value == "StageMenu")
					{
						var raceCarData = GameDataManager.PlayerDataManager.GetRaceCarData(selectedCarID.Value);
						var carSpecs = new CarSpecs(raceCarData, GameDataManager.PartsDataManager.RaceStaticFactors);
						Dictionary<string, object> extraData = new Dictionary<string, object>();
						extraData.Add("coinfactor", carSpecs.coinFactor);
						extraData.Add("expfactor", carSpecs.expFactor);
						extraData.Add("itemfactor", carSpecs.giftFactor);
						atStartRace(selectEvent, extraData);
					}
					else
					{
						pageBacked();
					}
				}
				else
				{
					PopupPanel pop = PopupController.AddMessagePopup(" ", msg, string.Empty, PopupController.PopupActionEnum.Queue);
					pop.onResponded = (PopupPanel.ResponseEnum _respond) =>
					{
						removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
					};
				}
			}
			else
			{
				PopupPanel pop = PopupController.AddMessagePopup(" ", TwitchyDynamicLocalizer.Get("CAT_NOT_RACEABLE"), string.Empty, PopupController.PopupActionEnum.Queue);
				pop.onResponded = (PopupPanel.ResponseEnum _respond) =>
				{
					removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
				};
			}
		}, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
	}

	protected override void atBeginLeave(string _executingEvent)
	{
		carSelect3DWorldPanel.SetCurtainSprite(carSelect3DWorldPanel.CurtainOriginalSprite);
		base.atBeginLeave(_executingEvent);
	}

	/// <summary>
	/// Ends the world and restores the main 3D camera before the base OnExit runs, which clears
	/// startedRace.
	/// </summary>
	public override void OnExit()
	{
		world.AcceptEndWorld();
		MainUIController.Instance.Main3DCamera.gameObject.SetActive(true);
		base.OnExit();
	}

	public override void OnEnter()
	{
		base.OnEnter();
		LightingController.SetSelectCar();
	}

}

/// <summary>
/// Base for the race-car selection group. It shares the FSM variables, the pending car ID and the
/// race start flow.
/// </summary>
[ActionCategory("GameUI")]
public class RaceCarSelectGroupAction : WDGroupedAction
{
	[UIHint(UIHint.Variable)]
	public FsmInt raceGroup;

	[UIHint(UIHint.Variable)]
	public FsmString selectedCarID;

	[UIHint(UIHint.Variable)]
	public FsmInt stageIdxSelected;

	[UIHint(UIHint.Variable)]
	public FsmString stageIDSelected;

	[UIHint(UIHint.Variable)]
	public FsmString raceID;
	
	public RaceMode raceMode;

	/// <summary>
	/// Static, so the pending car ID is shared by every instance and survives switching between the
	/// actions of the group.
	/// </summary>
	protected static string toBeSelectedCarID = string.Empty;
	/// <summary>
	/// Set when a race request starts and checked by the world callbacks, which ignore input while
	/// it is set. It is cleared in OnExit, and also when raceGroup is neither 0 nor 1.
	/// </summary>
	protected bool startedRace;

	/// <summary>
	/// When the previous UI state is TypeSelect, the pending car keeps its value. Otherwise it is
	/// reset to the committed selectedCarID.
	/// </summary>
	protected override void groupSet()
	{
		if (MainUIController.Instance.UIFsm.Fsm.PreviousActiveState.Name == "TypeSelect")
		{

		}
		else
		{
			toBeSelectedCarID = selectedCarID.Value;
		}
		
		base.groupSet();
	}

	public override void OnExit()
	{
		startedRace = false;
		base.OnExit();
	}
	
	/// <summary>
	/// Whatever the response, the popup's callback jumps to the race menu shortcut.
	/// </summary>
	private void ShowTimeExpiredPopup()
	{
		PopupController.AddMessagePopup(string.Empty, TwitchyDynamicLocalizer.Get("ITEM_TIME_EXPIRED"), string.Empty, PopupController.PopupActionEnum.Overlap,
			(PopupPanel.ResponseEnum responsed) =>
			{
				MainUIController.MenuPair.GoToShortcut(MenuShortcut.MenuBtnIdx.RACE);
			});
	}
	
	// The race of a stage, as RaceManager runs it: the player's selected car against the stage's enemies.
	protected void setupStageRace(RaceMode _mode, Dictionary<string, object> _stageData)
	{
		// The player's basic data gets car and player entries and goes first in the list. One
		// entry per enemy_id follows, in the stage's order.
		var racers = new List<Dictionary<string, object>>();
		var player = GameDataManager.PlayerDataManager.BasicData;
		player["car"] = GameDataManager.PlayerDataManager.GetCar(selectedCarID.Value);
		player["player"] = true;
		racers.Add(player);
		foreach (object enemyId in (List<object>)_stageData["enemy_id"])
		{
			racers.Add(GameDataManager.StageDataManager.GetEnemyInfo((string)enemyId));
		}
		RaceManager.Instance.SetupData(_mode, racers, _stageData, false);
	}

	/// <summary>
	/// Group 0 starts a story race and group 1 an activity race. On success, raceID is stored, the
	/// racers are set up and the start event fires with the menu pair hidden. On failure, the
	/// loader is removed.
	/// </summary>
	protected void atStartRace(FsmEvent _startRaceEvent, Dictionary<string, object> extraData)
	{
		addPage(MainUIController.PageEnum.Loader, () =>
		{
			startedRace = true;
			if (raceGroup.Value == 0)
			{
				raceMode = RaceMode.STORY;

				RaceAPIHandler.StartStoryRace(stageIDSelected.Value, extraData, (bool _isSuccess, string _raceId) =>
				{
					if (_isSuccess)
					{
						raceID.Value = _raceId;
						setupStageRace(RaceMode.STORY, GameDataManager.StageDataManager.GetStoryStage(stageIDSelected.Value));
						changeAction(_startRaceEvent, null, ChangePanelSubmission.ChangeActionFlag.HideMenuPair);
					}
					else
					{
						removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
					}
				});
			}
			else if (raceGroup.Value == 1)
			{
				raceMode = RaceMode.ACTIVITY;

				Dictionary<string, object> stageData = GameDataManager.StageDataManager.GetStageActivationData(stageIDSelected.Value);

				string eventID = (string)stageData["eventId"];
				int eventLevel = System.Convert.ToInt32(stageData["level"]);
				
				Dictionary<string, object> curEventData = GameDataManager.StageDataManager.GetEventData(eventID);
				// A missing event is handled like an expired one: the loader is removed and the
				// expired popup shown.
				if (curEventData != null)
				{
					// endDate is parsed with DateTime.Parse and compared with UtcNow. The race
					// starts only if more than one second remains, so 0.5 seconds left shows the
					// expired popup.
					System.DateTime endDate = System.DateTime.Parse((string)curEventData["endDate"]);
					double deltaTime = (endDate - System.DateTime.UtcNow).TotalSeconds;

					if(deltaTime > 1)
					{
						RaceAPIHandler.StartActivityRace(eventID, stageIDSelected.Value, eventLevel, extraData,
							(bool _isSuccess, string _raceId) =>
							{
								if (_isSuccess)
								{
									raceID.Value = _raceId;
									setupStageRace(RaceMode.ACTIVITY, GameDataManager.StageDataManager.GetActivityStage(stageIDSelected.Value));
									changeAction(_startRaceEvent, null, ChangePanelSubmission.ChangeActionFlag.HideMenuPair);
								}
								else
								{
									removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
								}
							});
					}
					else
					{
						removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
						ShowTimeExpiredPopup();
					}
				}
				else
				{
					removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
					ShowTimeExpiredPopup();
				}
			}
			else
			{
				// Other groups start no race, so the flag is cleared again.
				startedRace = false;
			}
		}, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
	}
}

/// <summary>
/// Lists the player's cars as models in the car room. Targeting or selecting one updates
/// selectedCarNo and selectedCarID by index into carsIDs.
/// </summary>
[ActionCategory("GameUI")]
public class RaceCarSelectAction : RaceMenuGroupAction
{
    [UIHint(UIHint.FsmEvent)]
	public FsmEvent editRaceCarEvent;

	[UIHint(UIHint.FsmEvent)]
	public FsmEvent select;

	protected Dictionary<string, Dictionary<string, string>> carsDatas;

	protected List<string> carsIDs;

	protected CarSelectList carList;

	protected int selectedCarNo;

	/// <summary>
	/// Only adds the loader page; no race request is made here.
	/// </summary>
	protected void atStartRace()
	{
		addPage(MainUIController.PageEnum.Loader, null, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
	}

	protected override void firstPageEntering()
	{
		var stageSelectCarPanel = (StageSelectCarPanelView)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.StageSelectCar);
		stageSelectCarPanel.OnClickPanelButton += handleOnClickStageSelectCarPanelBtn;
		stageSelectCarPanel.OnClickBackButton = pageBacked;
	
		stageSelectCarPanel.PlayAnimation(1);
		stageSelectCarPanel.PlayAnimation(0);
	
		carsDatas = GameDataManager.PlayerDataManager.GetCarList();
		carList = CarRoomController.Instance.CreateCarSelectList(carsDatas.Count);
		carsIDs = new List<string>();
		// carsIDs and carList.Cars follow carsDatas enumeration order, so an index from the panel
		// maps to the same car in both. selectedCarNo becomes the index matching selectedCarID, or
		// keeps its old value if no key matches.
		int idx = 0;
		foreach (var item in carsDatas)
		{
			var car = CarRoomController.Instance.CreateModelCar();
			carList.Cars[idx].SetModelCar(car);
			( ( TwitchyTransformDynamic )( carList.Cars[ idx ].Anims[ 0 ] ) ).Items[ 0 ] = car.gameObject;
			carsIDs.Add(item.Key);

			if (selectedCarID.Value == item.Key)
			{
				selectedCarNo = idx;
			}

			idx++;
		}

		stageSelectCarPanel.SetData(carList, carsDatas);
		stageSelectCarPanel.AcceptSetCarDataCells();
		stageSelectCarPanel.AcceptSetCarShadows();
		stageSelectCarPanel.AcceptSetNumberDots();
		stageSelectCarPanel.AcceptSetCarNameLabels();
		stageSelectCarPanel.SelectStartCar(selectedCarNo);
		stageSelectCarPanel.ShowCarListVisible(true);
		stageSelectCarPanel.onTargetCar += (int selected) =>
		{
			selectedCarNo = selected;
			selectedCarID.Value = carsIDs[selectedCarNo];
		};
		stageSelectCarPanel.onSelectCar += (int selected) =>
		{
			selectedCarNo = selected;
			selectedCarID.Value = carsIDs[selectedCarNo];
		};
	
		stageSelectCarPanel.CurrentSelectedCarIndex = stageSelectCarPanel.carList.SelectedCarIdx;
		stageSelectCarPanel.SetAnimations();
		stageSelectCarPanel.PlayAnimation(1);
		stageSelectCarPanel.PlayAnimation(0);

		int cntCarSetting = 0;
		// Counts completed car loads. The panel's enter animation plays once every car in carsIDs
		// has reported, so with an empty car list it never plays.
		System.Action<string> onCarLoaded = (string carName) =>
		{
			cntCarSetting++;
			if (cntCarSetting >= carsIDs.Count)
			{
				stageSelectCarPanel.PlayViewEnterAnimation();
			}
		};
	
		for (int i = 0; i < carsIDs.Count; i++)
		{
			CarManager.SetupPlayerCar(carList.Cars[i].car, carsIDs[i], onCarLoaded);
		}
		
		base.firstPageEntering();
	}

	/// <summary>
	/// Button 0 adds the loader and button 1 fires the edit event by name; other indices are
	/// ignored.
	/// </summary>
	protected void handleOnClickStageSelectCarPanelBtn(int _idx)
	{
		if (_idx == 0)
		{
			atStartRace();
		}
		else if (_idx == 1)
		{
			changeAction(editRaceCarEvent.Name);
		}
	}
	
	/// <summary>
	/// Destroys the car list object created in firstPageEntering.
	/// </summary>
	public override void OnExit()
	{
		base.OnExit();
		Object.Destroy(carList.gameObject);
	}
}
