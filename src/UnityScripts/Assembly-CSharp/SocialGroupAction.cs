/*
 * Base for the social screen's tab actions. The group's first entry shows the gift-point currency
 * and adds the SocialGroup page, whose callback caches the panel in a static field and selects the
 * remembered tab. Each tab action subscribes to tab clicks on entry and unsubscribes when it
 * starts to leave. The static currentTab carries the selection between tab actions and resets to 0
 * when the group is left. It also shows a friend's car in the car room and starts a test
 * time-attack race against a player's car.
 */
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Newtonsoft.Json;
using UnityEngine;

[ActionCategory("GameUI")]
public class SocialGroupAction : WDGroupedAction
{
	/// <summary>
	/// Static, so every action in the group shares it; the value is both the panel's selected tab
	/// and the group action index.
	/// </summary>
	protected static int currentTab = 0;
	/// <summary>
	/// firstPageEntering and atBeginLeave use this panel, so the SocialGroup page callback must
	/// have assigned it before a tab action enters.
	/// </summary>
	protected static SocialGroupPanel socialGroupPanel;

	/// <summary>
	/// stageIDSelected and raceGroup are FSM variables that startTestRace fills in before the race
	/// starts.
	/// </summary>
	[UIHint(UIHint.Variable)]
	public FsmString stageIDSelected;
	[UIHint(UIHint.Variable)]
	public FsmInt raceGroup;

	public override void OnClickMenuOption()
	{
		// Always opens group action 0 and leaves currentTab unchanged.
		changeGroupAction(0,ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
	}

	protected void handleOnClickTab(int _idx)
	{
		// A click on the tab already selected is ignored, so the current action is not reloaded.
		if (_idx != currentTab)
		{
			currentTab = _idx;
			socialGroupPanel.ChangeSelectedTab(_idx);
			changeGroupAction(_idx, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
		}
	}

	protected override void firstPageEntering()
	{
		base.firstPageEntering();

		// Paired with the unsubscribe in atBeginLeave so that repeated entries do not stack
		// handlers.
		socialGroupPanel.OnClickTab += handleOnClickTab;
	}
		
	protected override void atBeginLeave(string _executingEvent)
	{	
		socialGroupPanel.OnClickTab -= handleOnClickTab;
		base.atBeginLeave(_executingEvent);
	}
		
	protected override void groupFirstPageEntering()
	{
		MainUIController.MenuPair.PlayerInfo.ShowGiftPoints(GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.giftpoints));
		addGroupPage(MainUIController.PageEnum.SocialGroup,
							() => {
								socialGroupPanel = (SocialGroupPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.SocialGroup);
								socialGroupPanel.ChangeSelectedTab(currentTab);
							},
							null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle
		);
		base.groupFirstPageEntering();
	}
		
	protected override void groupLeaving()
	{
		// Resetting here means the next time the group opens, it starts on tab 0.
		currentTab = 0;
		CarRoomController.Instance.HideCar();
		base.groupLeaving();
	}
		
	/// <summary>
	/// Loads a player's car into the car room for viewing. It shows the Loader page, sets up the
	/// model car, points the camera at FriendCar, switches animator 2 from state 0 to 1, and adds a
	/// CarInfo page that compares that car with the player's main car. Going back reverses this: it
	/// runs exitCallback, returns the camera to TimeAttack, switches animator 2 from 1 to 0 and
	/// removes the CarInfo page.
	/// </summary>
	protected void ShowFirendCarDetial(Dictionary<string, object> targetPlayerInfo, Action exitCallback)
	{
		Action CarInfoPanelPageBack = delegate
		{
			exitCallback();
			CarRoomController.Instance.LookAtPoint(CustomizingRoom.CameraPointID.TimeAttack);
			CarRoomController.Instance.CustomModelCarUIInterface.Anims[2].CurrentStateIndex = 1;
			CarRoomController.Instance.CustomModelCarUIInterface.Anims[2].RequestedStateIndex = 0;
			removePage(MainUIController.PageEnum.CarInfo, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
		};

		RaceCarData targetRaceCarData = GameDataManager.PartsDataManager.GetRaceCarData((Dictionary<string, object>)targetPlayerInfo["car"]);
		RaceCarData playerCarData = GameDataManager.PlayerDataManager.GetMainRaceCarData();

		addPage(MainUIController.PageEnum.Loader, null, delegate
		{
			CarManager.SetupRaceCar(CarRoomController.Instance.CustomModelCar, targetRaceCarData, delegate(string carName)
			{
				CarRoomController.Instance.ShowCar();
				LightingController.SetSelectCar();
				CarRoomController.Instance.SelelctAllCarPart();
				CarRoomController.Instance.LookAtPoint(CustomizingRoom.CameraPointID.FriendCar);
				CarRoomController.Instance.CustomModelCarUIInterface.Anims[2].CurrentStateIndex = 0;
				CarRoomController.Instance.CustomModelCarUIInterface.Anims[2].RequestedStateIndex = 1;

				addPage(MainUIController.PageEnum.CarInfo, delegate
				{
					CarInfoPanel carInfo = (CarInfoPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.CarInfo);
					carInfo.SetCarData(targetRaceCarData, playerCarData, true);
					// The back handler is added with +=, but the race handler is assigned, which
					// replaces any earlier one.
					carInfo.OnClickBackButton += CarInfoPanelPageBack;
					carInfo.OnClickRaceButton = delegate
					{
						startTestRace(targetPlayerInfo);
					};
				}, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
				removePage(MainUIController.PageEnum.Loader, null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
			});
		},ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
	}

	/// <summary>
	/// Hides the custom car and its shadow and resets their rotations. It writes the main car into
	/// the dictionary returned by BasicData and builds the race list with the player first and the
	/// target second, setting shadow on the target's own car dictionary. It then sets the FSM stage
	/// and group to the current PvP stage and TEST_TA, and switches to TEST_RACE with the menu pair
	/// hidden.
	/// </summary>
	protected void startTestRace(Dictionary<string, object> targetPlayerInfo)
	{
		CarRoomController.Instance.CustomModelCar.transform.localEulerAngles = Vector3.zero;
		CarRoomController.Instance.CustomModelCarUIInterface.CarShadow.transform.localEulerAngles = Vector3.zero;
		CarRoomController.Instance.CustomModelCarUIInterface.CarShadow.gameObject.SetActive(false);
		CarRoomController.Instance.SetCustomCarVisible(false);

		Dictionary<string, object> playerInfo = GameDataManager.PlayerDataManager.BasicData;
		playerInfo["car"] = GameDataManager.PlayerDataManager.GetCar(GameDataManager.PlayerDataManager.MainCarId);
		List<Dictionary<string, object>> players = new List<Dictionary<string, object>>();
		players.Add(playerInfo);

		Dictionary<string, object> enemyCar = (Dictionary<string, object>)targetPlayerInfo["car"];
		enemyCar["shadow"] = true;
		players.Add(targetPlayerInfo);

		stageIDSelected.Value = GameDataManager.PvpDataManager.GetCurrentPvpStageId();
		raceGroup.Value = (int)RaceMode.TEST_TA;
		RaceManager.Instance.SetupData(RaceMode.TEST_TA, players, GameDataManager.PvpDataManager.GetCurrentPvpStageData(), false, 0);
		changeAction("TEST_RACE", null, ChangePanelSubmission.ChangeActionFlag.HideMenuPair);
	}
}
