/*
 * Drives the 3D car-selection screen as a PlayMaker state action. On first entry it selects the
 * main car, hides the main 3D camera and calls CreateWorld. CreateWorld connects the panel's
 * gestures and buttons to the world, and the world's focus, select and add-slot callbacks back to
 * this action. It then starts the spiral world, using the team emblem material when a team ID
 * exists. Add, delete, rename and set-main requests all show a Loader page around a
 * CustomizationAPIHandler call. A successful add or delete ends the world and rebuilds it behind
 * the curtain. selectedCarID, carsDatas, numOfCar, carNumLimit and firstSet carry the state
 * between these steps.
 */
using HutongGames.PlayMaker;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
[ActionCategory("GameUI")]
public class CarSelect3DWorldAction : WDGroupedAction
{
    [UIHint(UIHint.Variable)]
    public FsmInt selectedCar;
    [UIHint(UIHint.FsmEvent)]
    public FsmEvent selectEvent;
    [UIHint(UIHint.FsmEvent)]
    public FsmEvent selectCarEvent;
    [UIHint(UIHint.FsmEvent)]
    public FsmEvent inventoryEvent;
    [UIHint(UIHint.Variable)]
    public FsmString selectedCarID;
    /// <summary>
    /// Car list keyed by car ID, with per-car entries such as "name". Its enumeration order also
    /// defines the index written to selectedCar.
    /// </summary>
    protected Dictionary<string, Dictionary<string, string>> carsDatas;
    protected CarSelect3DWorldPanel panel;
    protected CarSelect3DWorld world;
    /// <summary>
    /// Set while a create-car request is in flight so that a second tap on the add slot is ignored.
    /// The request callback clears it.
    /// </summary>
    private bool addingCar;
    /// <summary>
    /// Number of car slots the player owns, reloaded on every CreateWorld. atAddCar refuses to add
    /// once numOfCar reaches it.
    /// </summary>
    private int carNumLimit = 1;
    private int numOfCar = 1;
    /// <summary>
    /// Makes the next onCarFocused refresh the detail panel even when the focused ID equals
    /// selectedCarID. For example, after a rebuild that refocuses the same car, the details are
    /// still shown again.
    /// </summary>
    private bool firstSet = true;

    /// <summary>
    /// Passed to the world start as its ready callback, so the selected car gets focus only after
    /// the world exists.
    /// </summary>
    protected void atWorldCreated()
    {
        this.world.AcceptFocusCarImmediately(this.selectedCarID.Value);
    }

    protected void CreateWorld()
    {
        // Reset on every build because the first focus in a fresh world must always populate the
        // panel.
        this.firstSet = true;
        this.world = CarRoomController.AcceptCreateCarSelect3DWorld();
        this.panel.onDrag = new Action<Vector2>(this.world.HandleOnDrag);
        this.panel.onEndDrag = new Action<Vector2>(this.world.HandleOnEndDrag);
        this.panel.onScaled = new Action<object, EventArgs, TouchScript.Gestures.ScaleGesture>(this.world.HandleScaled);
        this.panel.onScaleEnd = new Action<object, EventArgs, TouchScript.Gestures.ScaleGesture>(this.world.HandleScaleEnd);
        this.panel.onRotated = new Action<object, EventArgs, TouchScript.Gestures.RotateGesture>(this.world.HandleRotated);
        this.panel.onRotateEnd = new Action<object, EventArgs, TouchScript.Gestures.RotateGesture>(this.world.HandleRotateEnd);
        this.panel.onTapped = new Action<object, EventArgs, TouchScript.Gestures.TapGesture>(this.world.HandleTapped);
        // The name-edit handler is attached only when the EDIT_CAR_NAME function is unlocked;
        // otherwise the panel's editing is turned off.
        if (GameDataManager.SystemSettingManager.CheckFunctionUnlock("EDIT_CAR_NAME"))
            this.panel.OnCarNameEdited = new Action<string>(this.atCarNameEdited);
        else
            this.panel.DisableCarNameEdit();
        this.panel.OnClickPanelButton = new Action<int>(this.handleOnClickCarDetailPanelBtn);
        this.world.onScalingStarted = new Action(this.panel.HandleOnWorldScalingStarted);
        this.world.onScalingCompleted = new Action<int>(this.panel.HandleOnWorldScalingCompleted);
        // A new car, or the first focus after a reset, updates selectedCarID, the detail panel and
        // the roller setup from that car's race data. Refocusing the same car only re-enables the
        // roller display.
        this.world.onCarFocused = (Action<string>) (_carID => {
            if (_carID != this.selectedCarID.Value || this.firstSet)
            {
                this.firstSet = false;
                this.selectedCarID.Value = _carID;
                RaceCarData raceCarData = GameDataManager.PlayerDataManager.GetRaceCarData(_carID);
                this.panel.AcceptShowCarDetail(raceCarData, false);
                this.world.CarSelectFrame.SetCarRollorType(raceCarData.GetRollerWidthSetUp(), raceCarData.GetRollerPosSetUp());
            }
            else
                this.world.CarSelectFrame.EnableCarRollorType();
        });
        // Converts the car ID into its position in carsDatas' enumeration. For example, keys A, B,
        // C with C selected gives selectedCar = 2. If the ID is absent, selectedCar keeps its old
        // value; the handler then opens the editor.
        this.world.onCarSelected = (Action<string>) (_carID => {
            int num = 0;
            using (Dictionary<string, Dictionary<string, string>>.Enumerator enumerator = this.carsDatas.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current.Key == _carID)
                    {
                        this.selectedCar.Value = num;
                        break;
                    }
                    else
                        ++num;
                }
            }
            this.selectedCarID.Value = _carID;
            this.atEditeCar();
        });
        // Focusing the add slot sets firstSet, so moving back to a car repopulates the panel.
        this.world.onAddCarSlotFocused = (Action<int>) (_addCarSlotIdx => {
            this.firstSet = true;
            this.panel.AcceptWorldAddCarSlotFocused();
        });
        this.world.onMoving = new Action(this.panel.HandleOnWorldMoving);
        this.world.onAddCar = new Action(this.atAddCar);
        Dictionary<string, Dictionary<string, string>> carList = GameDataManager.PlayerDataManager.GetCarList();
        this.numOfCar = carList.Count;
        // Count shortfall between the car list and MyPlayer.Cars. Zero or negative means the loop
        // adds nothing. Each added entry gets random values in [0, 50) and the name "Car00"
        // followed by the current count.
        int num1 = this.numOfCar - PlayerData.MyPlayer.Cars.Count;
        for (int index = 0; index < num1; ++index)
            PlayerData.MyPlayer.Cars.Add(new LogicalClasses.CarData(UnityEngine.Random.Range(0, 50).ToString(), (uint) UnityEngine.Random.Range(0, 50), (uint) UnityEngine.Random.Range(0, 50), (uint) UnityEngine.Random.Range(0, 50), (uint) UnityEngine.Random.Range(0, 50), (uint) UnityEngine.Random.Range(0, 50), (uint) UnityEngine.Random.Range(0, 50), "Car00" + (object) PlayerData.MyPlayer.Cars.Count));
        // At most one add slot is shown. For example, limit 5 with 3 cars gives 2, which is capped
        // to 1; with no free slots it stays 0.
        int addCarSlots = 0;
        this.carNumLimit = GameDataManager.PlayerDataManager.NumOfCarSlot;
        if (this.carNumLimit > this.numOfCar)
        {
            addCarSlots = this.carNumLimit - this.numOfCar;
            if (addCarSlots > 1)
                addCarSlots = 1;
        }
        // Must be assigned before the world starts, because the world callbacks and the emblem
        // lambda read this.carsDatas.
        this.carsDatas = carList;
        // Without a team the world starts at once with no material. Otherwise it starts only when
        // the emblem material has loaded, and the lambda captures addCarSlots for that later call.
        if (Util.IsNullOrEmpty(GameDataManager.PlayerDataManager.TeamId))
            this.world.AcceptStartSquareSpiralBasedWorld((Material) null, this.carsDatas, new Action(this.atWorldCreated), addCarSlots);
        else
            EmblemManager.LoadEmblemMaterial(GameDataManager.PlayerDataManager.TeamId, (Dictionary<string, object>) GameDataManager.PlayerDataManager.TeamBasicData["emblem"], (Action<Material>) (mat => this.world.AcceptStartSquareSpiralBasedWorld(mat, this.carsDatas, new Action(this.atWorldCreated), addCarSlots)), false);
        this.panel.PlayViewEnterAnimation();
    }

    /// <summary>
    /// selectedCarID is set to the main car before CreateWorld, so atWorldCreated focuses the main
    /// car. The panel must be fetched first because CreateWorld wires callbacks onto it.
    /// </summary>
    protected override void firstPageEntering()
    {
        this.selectedCarID.Value = GameDataManager.PlayerDataManager.MainCarId;
        this.panel = (CarSelect3DWorldPanel) MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.CarSelect3DWorld);
        this.panel.SetEditMode();
        this.panel.SetCurtainSprite(MainUIController.Instance.BackgroundController.LastMainBGSprite);
        // The main 3D camera stays off while this world is shown; OnExit turns it back on.
        MainUIController.Instance.Main3DCamera.gameObject.SetActive(false);
        this.CreateWorld();
        base.firstPageEntering();
    }

    /// <summary>
    /// Deletes the selected car inside a Loader page. On success it recounts the cars, falls back
    /// to the main car, and rebuilds the world once the curtain is shown. Touch input, disabled by
    /// the confirm step, is re-enabled on both success and failure, and the Loader is removed
    /// either way.
    /// </summary>
    protected void DeleteCar()
    {
        this.addPage(MainUIController.PageEnum.Loader, (Action) null, (Action) (() => CustomizationAPIHandler.DeleteCar(this.selectedCarID.Value, (Action<bool>) (_isSuccess =>
        {
            if (_isSuccess)
            {
                this.numOfCar = GameDataManager.PlayerDataManager.GetCarList().Count;
                this.selectedCarID.Value = GameDataManager.PlayerDataManager.MainCarId;
                this.panel.SetCurtainSprite(this.panel.CurtainOriginalSprite);
                this.panel.ShowOrHideCurtain(true, (Action) (() =>
                {
                    this.world.AcceptEndWorld();
                    this.CreateWorld();
                    this.panel.AtWorldAddCar();
                    this.panel.SetWorldTouchable(true);
                }));
            }
            else
                this.panel.SetWorldTouchable(true);
            this.removePage(MainUIController.PageEnum.Loader, (Action) null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
        }))), ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
    }

    /// <summary>
    /// Does nothing if the selected car is already the main car. A car that is not raceable gets a
    /// message popup instead of a request. On success the panel button at index 1 is disabled and
    /// the details are redrawn with the main-car flag set.
    /// </summary>
    private void setMainCar()
    {
        if (this.selectedCarID.Value == GameDataManager.PlayerDataManager.MainCarId)
            return;
        if (CarRoomController.CheckIsCarRaceable(this.carsDatas[this.selectedCarID.Value]))
        {
            this.addPage(MainUIController.PageEnum.Loader, (Action) null, (Action) (() => CustomizationAPIHandler.SetMainCar(this.selectedCarID.Value, (Action<bool>) (_isSuccess =>
            {
                if (_isSuccess)
                {
                    ((UnityEngine.UI.Selectable) this.panel.InternalButtonAry[1].Btn).interactable = false;
                    this.panel.AcceptShowCarDetail(GameDataManager.PlayerDataManager.GetRaceCarData(this.selectedCarID.Value), true);
                }
                this.removePage(MainUIController.PageEnum.Loader, (Action) null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
            }))), ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
        }
        else
            PopupController.AddMessagePopup(" ", Twitchy.Localization.TwitchyDynamicLocalizer.Get("MAIN_CAR_MUST_RACEABLE"), string.Empty, PopupController.PopupActionEnum.Queue, (Action<PopupPanel.ResponseEnum>) null);
    }

    /// <summary>
    /// Switches to group action 0 and logs whether the car being edited is the main car.
    /// </summary>
    private void atEditeCar()
    {
        this.changeGroupAction(0, ChangePanelSubmission.ChangeActionFlag.Default);
        FlurryTopManager.LogClickEditCarBtn("Car Select", GameDataManager.PlayerDataManager.MainCarId == this.selectedCarID.Value);
    }

    /// <summary>
    /// numOfCar is incremented before the request, so the slot limit already counts the pending
    /// car. The callback recounts it from player data whatever the result. On success the world is
    /// rebuilt and the last entry, index Count - 1 of the new list, is focused.
    /// </summary>
    protected void atAddCar()
    {
        if (this.addingCar)
            return;
        if (this.numOfCar >= this.carNumLimit)
        {
            PopupController.AddMessagePopup(" ", Twitchy.Localization.TwitchyDynamicLocalizer.Get("CAR_SLOT_INVLIMIT"), string.Empty, PopupController.PopupActionEnum.Queue, (Action<PopupPanel.ResponseEnum>) null);
        }
        else
        {
            ++this.numOfCar;
            this.addingCar = true;
            Dictionary<string, string> carDetail = GameDataManager.PlayerDataManager.CreateCarFromFreeParts();
            this.addPage(MainUIController.PageEnum.Loader, (Action) (() => CustomizationAPIHandler.CreateCar(carDetail, (Action<bool>) (_isSuccess =>
            {
                this.addingCar = false;
                this.numOfCar = GameDataManager.PlayerDataManager.GetCarList().Count;
                if (_isSuccess)
                {
                    this.panel.SetCurtainSprite(this.panel.CurtainOriginalSprite);
                    this.panel.ShowOrHideCurtain(true, (Action) (() =>
                    {
                        this.world.AcceptEndWorld();
                        this.CreateWorld();
                        this.world.AcceptFocusCarImmediately(this.carsDatas.Count - 1);
                        this.panel.AtWorldAddCar();
                    }));
                    FlurryTopManager.LogClickCreateCar(GameDataManager.PlayerDataManager.NumOfCar, GameDataManager.PlayerDataManager.NumOfCarSlot);
                }
                this.removePage(MainUIController.PageEnum.Loader, (Action) null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
            }))), (Action) null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
        }
    }

    /// <summary>
    /// If the name is unchanged, the panel just shows the stored name again. Otherwise the new name
    /// is written into the carsDatas entry in place, and that same dictionary is sent to UpdateCar.
    /// The panel label changes only when the update succeeds.
    /// </summary>
    protected void atCarNameEdited(string _newName)
    {
        Dictionary<string, string> partIdDict = this.carsDatas[this.selectedCarID.Value];
        string str = partIdDict["name"];
        if (str == _newName)
        {
            this.panel.SetCarName(GameDataManager.PlayerDataManager.GetRaceCarData(this.selectedCarID.Value).Name);
        }
        else
        {
            partIdDict["name"] = _newName;
            this.addPage(MainUIController.PageEnum.Loader, (Action) (() => CustomizationAPIHandler.UpdateCar(this.selectedCarID.Value, partIdDict, (Action<bool>) (_isSuccess =>
            {
                if (_isSuccess)
                    this.panel.SetCarName(GameDataManager.PlayerDataManager.GetRaceCarData(this.selectedCarID.Value).Name);
                this.removePage(MainUIController.PageEnum.Loader, (Action) null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
            }))), (Action) null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
        }
    }

    /// <summary>
    /// Index 0 opens the editor, 1 sets the main car, 2 deletes, 3 toggles the data display; other
    /// indices are ignored. Delete is refused when the list is null, holds one car or fewer, or the
    /// selected car is the main car.
    /// </summary>
    protected void handleOnClickCarDetailPanelBtn(int _idx)
    {
        if (_idx == 0)
            this.atEditeCar();
        else if (_idx == 1)
            this.setMainCar();
        else if (_idx == 2)
        {
            if (this.carsDatas == null || this.carsDatas.Count <= 1 || this.selectedCarID.Value == GameDataManager.PlayerDataManager.MainCarId)
                return;
            // World touches are blocked while the confirm popup is open. Answering No unblocks
            // them; Yes leaves the unblocking to DeleteCar.
            this.panel.SetWorldTouchable(false);
            RaceCarData raceCarData = GameDataManager.PlayerDataManager.GetRaceCarData(this.selectedCarID.Value);
            PopupController.AddConfirmPopup(string.Empty, string.Format(Twitchy.Localization.TwitchyDynamicLocalizer.Get("DELETE_CAR_CONFIRM_MSG"), (object) raceCarData.Name), Twitchy.Localization.TwitchyDynamicLocalizer.Get("YES"), Twitchy.Localization.TwitchyDynamicLocalizer.Get("NO"), PopupController.PopupActionEnum.Queue, (Action<PopupPanel.ResponseEnum>) null).onResponded = (Action<PopupPanel.ResponseEnum>) (_response => {
                if (_response == PopupPanel.ResponseEnum.Yes)
                    this.DeleteCar();
                else
                    this.panel.SetWorldTouchable(true);
            });
        }
        else
        {
            if (_idx != 3)
                return;
            this.panel.ShowOrHideDataDisplay();
        }
    }

    /// <summary>
    /// The menu option always leads to the inventory event.
    /// </summary>
    public override void OnClickMenuOption()
    {
        FlurryTopManager.LogClickInventoryButton("Car Select");
        this.changeAction(this.inventoryEvent, (Action) null, ChangePanelSubmission.ChangeActionFlag.Default);
    }

    /// <summary>
    /// Leaving through selectEvent copies the panel's background sprite to the main background and
    /// the curtain. Any other exit restores the curtain's original sprite.
    /// </summary>
    protected override void atBeginLeave(string _executingEvent)
    {
        if (_executingEvent == this.selectEvent.Name)
        {
            Sprite backgroundSprite = ((CarSelect3DWorldPanel) MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.CarSelect3DWorld)).BackgroundSprite;
            MainUIController.Instance.BackgroundController.MainBG.sprite = backgroundSprite;
            this.panel.SetCurtainSprite(backgroundSprite);
        }
        else
            this.panel.SetCurtainSprite(this.panel.CurtainOriginalSprite);
        base.atBeginLeave(_executingEvent);
    }

    /// <summary>
    /// Ends the world built by CreateWorld and re-enables the camera hidden in firstPageEntering.
    /// </summary>
    public override void OnExit()
    {
        this.world.AcceptEndWorld();
        MainUIController.Instance.Main3DCamera.gameObject.SetActive(true);
        base.OnExit();
    }

    /// <summary>
    /// Lighting for car selection is applied after the base entry runs.
    /// </summary>
    public override void OnEnter()
    {
        base.OnEnter();
        LightingController.SetSelectCar();
    }
}
