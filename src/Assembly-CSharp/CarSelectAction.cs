/*
 * Drives the car-detail page inside the car-edit group. On first entry it waits for the group
 * gate, then aims the camera. It enables the revert, set-main and delete buttons by comparing
 * ModifiedCarDetail with originalCarDetail and checking the main car, raceability and car count.
 * MoveToCarSelectPage then fills the panel and subscribes its events. The model car's first UI
 * animation drives the enter, swap and revert transitions. Dragging rotates the car and its shadow
 * together.
 */
using HutongGames.PlayMaker;
using System;
using System.Collections.Generic;
using Twitchy;
using Twitchy.Iterators;
using UnityEngine;

[Serializable]
[ActionCategory("GameUI")]
public class CarSelectAction : CarEditGroupAction
{
    [UIHint(UIHint.Variable)]
    public FsmString mainCarID;
    [UIHint(UIHint.Variable)]
    public FsmInt selectedCar;
    [UIHint(UIHint.FsmEvent)]
    public FsmEvent selectCarEvent;
    [UIHint(UIHint.FsmEvent)]
    public FsmEvent deleteCarEvent;
    [UIHint(UIHint.FsmEvent)]
    public FsmEvent inventoryEvent;
    /// <summary>
    /// The delete button does nothing while this is null or holds at most one entry.
    /// </summary>
    protected Dictionary<string, object> carsDatas;
    protected CarDetailPanel carDetailPanel;

    /// <summary>
    /// The swap transition hands the panel only the model car's first animation.
    /// </summary>
    protected void setCarAnimAsPageSwapping() => this.carDetailPanel.SetAnimations(new TwitchyAnimation[1]
    {
        CarRoomController.Instance.CustomModelCarUIInterface.Anims[0]
    });

    /// <summary>
    /// An empty array leaves the panel with no car animations.
    /// </summary>
    protected void setCarAnimsAsShadowingHiding() => this.carDetailPanel.SetAnimations(new TwitchyAnimation[0]);

    /// <summary>
    /// When coming from another group action, "MaterialDetail" gets the swap animation and every
    /// other state gets none. Otherwise the enter animation is reset to state 0 and moved to state
    /// 1 once the car is ready. isCarEnterAnimDone makes that run only once, even if both
    /// onCarReady and the immediate isCarReady path fire.
    /// </summary>
    protected void SetCarAnims()
    {
        ModelCarUIInterface customModelCarUiInterface = CarRoomController.Instance.CustomModelCarUIInterface;
        if (this.checkLastStateActionIsGroup())
        {
            if (this.Fsm.PreviousActiveState.Name == "MaterialDetail")
                this.setCarAnimAsPageSwapping();
            else
                this.setCarAnimsAsShadowingHiding();
        }
        else
        {
            bool isCarEnterAnimDone = false;
            TwitchyAnimation anim = customModelCarUiInterface.Anims[0];
            anim.CurrentStateIndex = 0;
            Action action = (Action) (() =>
            {
                if (isCarEnterAnimDone)
                    return;
                isCarEnterAnimDone = true;
                anim.CurrentStateIndex = 0;
                anim.RequestedStateIndex = 1;
            });
            this.onCarReady = action;
            if (this.isCarReady)
                action();
            anim.AcceptReset();
        }
        CarRoomController.Instance.SelelctAllCarPart();
    }

    protected void DeleteCar()
    {
    }

    /// <summary>
    /// Disables revert, then plays the animation from state 1 back to 0. When state 0 is reached,
    /// the model car is rebuilt from the original detail. Once it is built, a copy of the original
    /// becomes the modified detail, so later edits leave the original untouched, the removed-part
    /// map is cleared and state 1 is requested.
    /// </summary>
    protected void RevertCarModification()
    {
        TwitchyAnimation anim = CarRoomController.Instance.CustomModelCarUIInterface.Anims[0];
        this.carDetailPanel.SetEnableRevertCarModificationBtn(false, false);
        anim.CurrentStateIndex = 1;
        anim.AcceptSetRequestedStateIndex(0, new Twitchy.Delegate.VoidDelegate(() => CarManager.SetupRaceCar(CarRoomController.Instance.CustomModelCar, GameDataManager.PlayerDataManager.GetRaceCarData(CarEditGroupAction.originalCarDetail), (Action<string>) (carName =>
        {
            this.SetModifiedCarDetail(new Dictionary<string, string>((IDictionary<string, string>) CarEditGroupAction.originalCarDetail));
            CarEditGroupAction.partsWithOriCarsRefRemoved = new Dictionary<string, string>();
            anim.RequestedStateIndex = 1;
        }))));
    }

    /// <summary>
    /// Fills the panel with the selectedCar index and race data built from ModifiedCarDetail, then
    /// attaches the back, drag, tap and button handlers.
    /// </summary>
    protected void MoveToCarSelectPage()
    {
        this.SetCarAnims();
        this.carDetailPanel.SetData(this.selectedCar.Value, GameDataManager.PlayerDataManager.GetRaceCarData(CarEditGroupAction.ModifiedCarDetail));
        this.carDetailPanel.OnClickBackButton = new Action(this.pageBacked);
        this.carDetailPanel.onCarDrag += new Action<Vector2>(this.handleOnCarDrag);
        this.carDetailPanel.onCarEndDrag += new Action<Vector2>(this.handleOnCarEndDrag);
        this.carDetailPanel.onCarTapped += new Action(this.handleOnCarTapped);
        this.carDetailPanel.OnClickPanelButton += new Action<int>(this.handleOnClickCarDetailPanelBtn);
        this.carDetailPanel.PlayViewEnterAnimation();
    }

    /// <summary>
    /// Group-internal event 0 clears the car animations. A leave to outside the group while the
    /// CarSelect page is listed in actionPages uses the swap animation.
    /// </summary>
    protected override void atBeginLeave(string _executingEvent)
    {
        if (this.checkExecutedEventIsGroupInternal(_executingEvent))
        {
            if (_executingEvent == this.groupInternalEvents[0].Name)
                this.setCarAnimsAsShadowingHiding();
        }
        else if (this.actionPages.Contains(MainUIController.PageEnum.CarSelect))
        {
            this.setCarAnimAsPageSwapping();
        }
        base.atBeginLeave(_executingEvent);
    }

    protected override void firstPageEntering()
    {
        this.carDetailPanel = (CarDetailPanel) MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.CarDetail);
        this.carDetailPanel.PlayAnimation(0, true);
        // The body runs once the group gate reports ready. Coming from a group action gives a free
        // look at the whole car over 0.5; otherwise the camera jumps to look point 6 instantly.
        this.checkgateIsGroupSet((Action) (() =>
        {
            if (this.checkLastStateActionIsGroup())
                CarRoomController.Instance.LookAtFreely(CustomizingRoom.CameraPointID.WholeCar, 0.5f);
            else
                CarRoomController.Instance.LookAt(6, 0.0f);
            // Any key whose value differs between the modified and original detail enables revert.
            string[] array = IteratorGeneral.DictFindValueDiff<string, string>(CarEditGroupAction.ModifiedCarDetail, CarEditGroupAction.originalCarDetail);
            this.carDetailPanel.SetEnableRevertCarModificationBtn(array.Length > 0, true);
            this.carDetailPanel.SetEnableSetAsMainCarBtn(this.mainCarID.Value != this.selectedCarID.Value && CarRoomController.CheckIsCarRaceable(CarEditGroupAction.ModifiedCarDetail), true);
            Dictionary<string, Dictionary<string, string>> carList = GameDataManager.PlayerDataManager.GetCarList();
            this.MoveToCarSelectPage();
            // Delete stays disabled unless the player owns more than one car.
            if (carList.Count <= 1)
                return;
            this.carDetailPanel.SetEnableDeleteCarBtn(true, false);
        }));
        base.firstPageEntering();
    }

    /// <summary>
    /// Index 0 edits, 1 opens inventory with the swap animation, 2 asks to confirm a delete, 3
    /// reverts, and 4 sets the main car. Index 4 changes only the mainCarID variable, and only for
    /// a raceable car.
    /// </summary>
    protected void handleOnClickCarDetailPanelBtn(int _idx)
    {
        if (_idx == 0)
            this.changeGroupAction(0, ChangePanelSubmission.ChangeActionFlag.Default);
        else if (_idx == 1)
        {
            this.setCarAnimAsPageSwapping();
            this.changeAction(this.inventoryEvent, (Action) null, ChangePanelSubmission.ChangeActionFlag.Default);
        }
        else if (_idx == 2)
        {
            if (this.carsDatas == null || this.carsDatas.Count <= 1)
                return;
            this.addPage(MainUIController.PageEnum.DeleteCarPopPanel, (Action) (() =>
            {
                ConfirmPopPanel popPanelView = (ConfirmPopPanel) MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.DeleteCarPopPanel);
                popPanelView.SetMessage(new string[] { this.selectedCarID.Value });
                popPanelView.onSelected = (Action<bool>) (_isConfirmed =>
                {
                    // On confirmation the popup page is swapped for the Loader while DeleteCar
                    // runs; a refusal just removes the popup.
                    if (_isConfirmed)
                        this.swapPage(MainUIController.PageEnum.Loader, MainUIController.PageEnum.DeleteCarPopPanel, (Action) null, new Action(this.DeleteCar), ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                    else
                        this.removePage(MainUIController.PageEnum.DeleteCarPopPanel, (Action) null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
                });
            }), (Action) null, ChangePanelSubmission.ChangeActionFlag.IgnoreTitle);
        }
        else if (_idx == 3)
            this.RevertCarModification();
        else if (_idx == 4 && CarRoomController.CheckIsCarRaceable(CarEditGroupAction.ModifiedCarDetail))
        {
            this.mainCarID.Value = this.selectedCarID.Value;
            this.carDetailPanel.SetEnableSetAsMainCarBtn(false, false);
        }
    }

    /// <summary>
    /// The shadow is shown, and both car and shadow have their rotation reset to zero so that drags
    /// start from a known pose.
    /// </summary>
    public override void OnEnter()
    {
        base.OnEnter();
        CarRoomController.Instance.CustomModelCarUIInterface.CarShadow.gameObject.SetActive(true);
        CarRoomController.Instance.CustomModelCar.transform.localEulerAngles = Vector3.zero;
        CarRoomController.Instance.CustomModelCarUIInterface.CarShadow.transform.localEulerAngles = Vector3.zero;
    }

    /// <summary>
    /// A rename only updates the modified detail under "name".
    /// </summary>
    protected void atCarNameEdited(string _newName) => this.UpdateModifiedCarDetail("name", _newName);

    protected void handleOnCarDrag(Vector2 _drag)
    {
        Transform transform = CarRoomController.Instance.CustomModelCar.transform;
        Transform target = CarRoomController.Instance.CustomModelCarUIInterface.CarShadow.transform;
        // A drag across the full screen width turns the car a full 360 degrees, and the minus sign
        // reverses the direction. For example, width 1080 and x = 270 gives -90 degrees.
        float num = (float) (-(double) _drag.x / (double) Screen.width * 360.0);
        Vector3 localEulerAngles1 = transform.localEulerAngles;
        Vector3 localEulerAngles2 = new Vector3(localEulerAngles1.x, localEulerAngles1.y + num, localEulerAngles1.z);
        transform.localEulerAngles = localEulerAngles2;
        // The shadow gets the same yaw change, so it stays aligned with the car.
        Vector3 localEulerAngles3 = target.localEulerAngles;
        Vector3 vector3 = new Vector3(localEulerAngles3.x, localEulerAngles3.y + num, localEulerAngles3.z);
        target.localEulerAngles = vector3;
    }

    protected void handleOnCarEndDrag(Vector2 _drag)
    {
    }

    /// <summary>
    /// A tap does the same as button 0 and opens group action 0.
    /// </summary>
    protected void handleOnCarTapped() => this.changeGroupAction(0, ChangePanelSubmission.ChangeActionFlag.Default);
}
