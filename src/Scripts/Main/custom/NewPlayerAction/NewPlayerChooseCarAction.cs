/*
 * Builds the starting-car choice from beginningData's "startPack" list. One model car per pack is
 * created on the 3D camera's layer. Each pack's car data then gives a name key from its body part
 * and a spec set, and dresses the model. The panel receives its arrays as soon as the loops
 * finish, while its enter animation waits for every car setup callback. Choosing index i stores
 * pack i as newPlayerPack and moves on.
 */
using HutongGames.PlayMaker;
using System;
using System.Collections.Generic;

[ActionCategoryAttribute(TwitchyPlaymakerCategories.GAME_UI)]
public class NewPlayerChooseCarAction : NewPlayerGroupAction {
	protected List<object> startingPacks;
	protected ModelCarUIInterface[] beginningCars;
	protected CarSpecs[] carSpecsList;
	private string[] carNameKey;

	protected override void firstPageEntering() {
		FirstCarSelectPanel carSelectPanel = (FirstCarSelectPanel) MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.FirstCarSelect);
		carSelectPanel.ButtonList[0].onClick.AddListener(delegate () {
			pageBacked();
		});

		carSelectPanel.OnClickBackButton = pageBacked;

		carSelectPanel.onSelectCar = delegate(int _carSelectedIdx) {
			// The index maps straight into startingPacks, because the arrays handed to the panel
			// were filled in the same pack order.
			NewPlayerGroupAction.newPlayerPack = (Dictionary<string, object>) (startingPacks[_carSelectedIdx]);
			changeGroupAction(0);
		};
		SetBeginningCars(delegate() {
			carSelectPanel.SetData(carNameKey, beginningCars, carSpecsList, MainUIController.Instance.Main3DCamera);
			carSelectPanel.PlayAnimation(0, true);
		}, delegate () {
			carSelectPanel.PlayViewEnterAnimation();
		});
		base.firstPageEntering();
	}

	protected void SetBeginningCars (Action _dataReadyCallback, Action _carSetCakkbacj) {
		startingPacks = (List<object>) beginningData["startPack"];
		int loadCarModelCnt = 0;
		// This counts car setup callbacks. With 3 packs, the third one fires _carSetCakkbacj,
		// which plays the panel's enter animation.
		Action<string> addLoadCarModelCnt = delegate (string carName) {
			loadCarModelCnt++;
			if(loadCarModelCnt >= startingPacks.Count) {
				if(_carSetCakkbacj != null) _carSetCakkbacj();
			}
		};
		carNameKey = new string[startingPacks.Count];
		beginningCars = new ModelCarUIInterface[startingPacks.Count];
		carSpecsList = new CarSpecs[startingPacks.Count];
		for(int i = 0; i < startingPacks.Count; i++) {
			ModelCar car = CarRoomController.Instance.CreateModelCar();
			car.gameObject.SetLayerRecursively(MainUIController.Instance.Main3DCamera.gameObject.layer);
			ModelCarUIInterface carUICompo = CarRoomController.Instance.CreateModelCarUIInterface(car);
			beginningCars[i] = carUICompo;
		}
		for(int i = 0; i < startingPacks.Count; i++) {
			RaceCarData raceCarData = GameDataManager.PartsDataManager.GetRaceCarData((Dictionary<string, object>) (((Dictionary<string, object>) startingPacks[i])["car"]));
			// A pack whose car has no body part leaves its name key null.
			if(raceCarData.partsDict.ContainsKey(EditablePartTypeEnum.body)) carNameKey[i] = raceCarData.partsDict[EditablePartTypeEnum.body].partsId;
			carSpecsList[i] = new CarSpecs(raceCarData, GameDataManager.PartsDataManager.RaceStaticFactors);
			CarManager.SetupRaceCar(beginningCars[i].car, raceCarData, addLoadCarModelCnt);
		}
		// This is called right after the setup requests are issued, so the panel gets its data
		// before the car models report loaded.
		if(_dataReadyCallback != null) _dataReadyCallback();
	}
	public override void OnExit() {
		// Destroys the GameObject of each UI interface created in SetBeginningCars before the base
		// exit runs.
		for(int i = 0; i < beginningCars.Length; i++) {
			UnityEngine.Object.Destroy(beginningCars[i].gameObject);
		}
		base.OnExit();
	}

	public override void OnEnter()
	{
		base.OnEnter();
		// Sign-up lighting is applied after the base entry.
		LightingController.SetSignUp();
	}

    public override void OnUpdate() {
        if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Escape))
        {
            pageBacked();
        }
    }
}
