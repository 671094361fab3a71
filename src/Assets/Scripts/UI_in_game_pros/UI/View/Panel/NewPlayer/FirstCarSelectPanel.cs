/*
 * Runs a car chooser in which a row of 3D car models moves together with a TwitchyScroller of data
 * cells, driven by dragging, SelectNextCar, SelectPrevCar or tilt. setSelectableCars places car i
 * at focusCarPoint plus i times nextSelectableCarOffsetPoint and sizes the cell container. SetData
 * also places the camera and fills the panel's animation slots. Set then links cell movement to
 * car movement, wrapping cars around the ends of the row. The IsMoving property turns the internal
 * buttons off while anything moves and back on when the move ends, and internal button 0 reports
 * the focused cell index through onSelectCar.
 */
using System;
using Twitchy;
using Twitchy.Animation;
using Twitchy.Localization;
using Twitchy.Math;
using Twitchy.UI;
using UnityEngine;

public class FirstCarSelectPanel : NewPlayerPanel
{
    /// <summary>
    /// Set from the cell container's focus index when the select button is clicked; reset to 0 on
    /// panel entry.
    /// </summary>
    protected int selectedCarPackIdx;
    /// <summary>
    /// Backing field for IsMoving. Writing it directly, as SetData and PlayViewEnterAnimation do,
    /// skips the button updates.
    /// </summary>
    protected bool isMoving;
    /// <summary>
    /// Non-null only during a drag: it is created on the first accepted drag frame and cleared at
    /// drag end, so a drag end with no accepted frame does nothing.
    /// </summary>
    protected DragAnalyser dragAnalyser;
    public UIAnalogControl ac_carPackSelectPanel;
    public float[] targetRotateValue;

    [SerializeField]
    protected Vector2 carDataDisplayAnimPos;
    [SerializeField]
    protected Vector2 carAnimPos;
    [SerializeField]
    protected Vector2 carShadowAnimPos;

    /// <summary>
    /// World-space spacing between cars; its x also scales how far cars move per cell and sets the
    /// wraparound bounds.
    /// </summary>
    [SerializeField]
    protected Vector3 nextSelectableCarOffsetPoint;

    [SerializeField]
    protected Transform focusCarPoint;
    [SerializeField]
    protected Transform camPoint;

    [SerializeField]
    protected float dragSpeedMultiply = 3;

    public UITextBox titleBox;
    public UITextBox[] dataBoxAry;

    private ObjectWithCamersPoint obj_selectedCarPack;
    protected ModelCarUIInterface[] selectableCars;
    protected CarSpecs[] selectableCarSpecs;
    protected string[] carNameKey;

    [SerializeField]
    protected TwitchyScroller carDataCellContainer;
    [SerializeField]
    protected TwitchyAccelerometer accelerometer;

    private Camera main3dCam;

    public System.Action<int> onSelectCar;

    protected bool IsMoving
    {
        get { return isMoving; }
        // Only a change of value has an effect: true calls AtCarScrolling, false calls
        // AtCarFocused.
        set
        {
            if (isMoving == value)
                return;
            isMoving = value;
            if (isMoving == true)
            {
                AtCarScrolling();
            }
            else
            {
                AtCarFocused();
            }
        }
    }
    public Vector3 NextSelectableCarOffsetPoint
    {
        get { return nextSelectableCarOffsetPoint; }
    }

    public void SelectNextCar()
    {
        IsMoving = true;
        // Requests the index MathGeneral.IndexLoop returns for one step forward; the callback ends
        // the moving state once the container reports the move is done.
        carDataCellContainer.SetRequestedFocusButtonIndex(MathGeneral.IndexLoop(carDataCellContainer.Items.Count, carDataCellContainer.RequestedFocusButtonIndex, 1),
            () =>
        {
            IsMoving = false;
        });
    }
    public void SelectPrevCar()
    {
        IsMoving = true;
        carDataCellContainer.SetRequestedFocusButtonIndex(MathGeneral.IndexLoop(carDataCellContainer.Items.Count, carDataCellContainer.RequestedFocusButtonIndex, -1),
            () =>
        {
            IsMoving = false;
        });
    }
    protected void enableOrDisableSelectBtn(bool _isEnable)
    {
        internalButtonAry[0].Btn.enabled = _isEnable;
        ((TwitchyAnimation)internalButtonAry[0].TwitchyChangerAry[0]).RequestedStateIndex = _isEnable ? 1 : 0;
    }
    protected void AtCarScrolling()
    {
        // Stops at the first button already in state 0 and leaves the buttons after it unchanged;
        // every button before it is disabled and set to state 0.
        for (int i = 0; i < internalButtonAry.Length; i++)
        {
            if (((TwitchyAnimation)internalButtonAry[i].TwitchyChangerAry[0]).RequestedStateIndex == 0)
                return;
            internalButtonAry[i].Btn.enabled = false;
            ((TwitchyAnimation)internalButtonAry[i].TwitchyChangerAry[0]).RequestedStateIndex = 0;
        }
    }
    protected void AtCarFocused()
    {
        for (int i = 0; i < internalButtonAry.Length; i++)
        {
            internalButtonAry[i].Btn.enabled = true;
            ((TwitchyAnimation)internalButtonAry[i].TwitchyChangerAry[0]).RequestedStateIndex = 1;
        }
    }

    private void OnDragCarPack(Vector2 delta)
    {
        // Drags are ignored while an animated move runs, so a drag can't compete with
        // SetRequestedFocusButtonIndex.
        if (IsMoving == false)
        {
            if (dragAnalyser == null)
            {
                dragAnalyser = new DragAnalyser(delta);
            }
            else
            {
                dragAnalyser.AddFrameDelta(delta);
            }
            AtCarScrolling();

            // Example: a delta.x of 10, a pixel ratio of 2 and the default multiplier of 3 move
            // the cells 60 units in local x.
            float pixelRatio = MainUIController.Instance.PixelRatio;
            float xDisplacement = delta.x * pixelRatio;
            xDisplacement *= dragSpeedMultiply;
            carDataCellContainer.AcceptMoveItemsInLocalSpace(new Vector3(xDisplacement, 0), false);
        }
    }
    private void OnEndDragCarPack(Vector2 delta)
    {
        // Returns when no drag frame was accepted, for example when every frame arrived while
        // IsMoving was true.
        if (dragAnalyser == null)
            return;
        IsMoving = true;
        // Snaps to the cell nearest the centre. IsMoving becomes true now, which runs
        // AtCarScrolling if it was false, and becomes false again when the snap ends.
        carDataCellContainer.SetRequestedFocusButtonIndex(carDataCellContainer.GetClosestItemIdx(),
            () =>
        {
            IsMoving = false;
        });

        dragAnalyser = null;
    }

    protected override void Set()
    {
        base.Set();

        internalButtonAry[0].onClick = (GameObject go) =>
        {
            if (onSelectCar != null)
            {
                // The focus index is read at click time, so the index reported matches the cell
                // shown.
                this.selectedCarPackIdx = carDataCellContainer.CurrentFocusButtonIndex;
                onSelectCar(selectedCarPackIdx);
            }
        };


        carDataCellContainer.AcceptSet();
        carDataCellContainer.onItemMove = (Vector3 _velocity) =>
        {
            // Converts cell movement into car movement: velocity divided by the average cell
            // spacing gives the cells moved, and that times the car spacing gives world units.
            // Example: a velocity x of 50, a cell spacing of 200 and a car spacing of 4 move each
            // car by 1.
            float k = _velocity.x / carDataCellContainer.AverageDistanceBetweenItems.x * NextSelectableCarOffsetPoint.x;

            for (int i = 0; i < selectableCars.Length; i++)
            {
                selectableCars[i].transform.position += new Vector3(k, 0);
                // For 5 cars, cloestCarGoingEnd is 2 and cloestCarGoingOutEnd is 3; for 4 cars
                // both are 2. The two always add up to the car count.
                int cloestCarGoingEnd = selectableCars.Length / 2;
                int cloestCarGoingOutEnd = cloestCarGoingEnd + selectableCars.Length % 2;
                // A car at or past spacing times cloestCarGoingOutEnd jumps left by spacing times
                // the car count, and a car below minus spacing times cloestCarGoingEnd jumps right
                // by the same amount, so the row loops. With 5 cars and a spacing of 4, a car at x
                // of 12 or more drops by 20 and a car below -8 rises by 20.
                if (selectableCars[i].transform.position.x >= Mathf.Abs(NextSelectableCarOffsetPoint.x * cloestCarGoingOutEnd))
                {
                    selectableCars[i].transform.position -= new Vector3(Mathf.Abs(NextSelectableCarOffsetPoint.x) * (cloestCarGoingEnd + cloestCarGoingOutEnd), 0);
                }
                else if (selectableCars[i].transform.position.x < -Mathf.Abs(NextSelectableCarOffsetPoint.x * cloestCarGoingEnd))
                {
                    selectableCars[i].transform.position += new Vector3(Mathf.Abs(NextSelectableCarOffsetPoint.x) * (cloestCarGoingEnd + cloestCarGoingOutEnd), 0);
                }
            }
        };

        // Loops over dataBoxAry's length, so Items, carNameKey and selectableCarSpecs each need at
        // least that many entries.
        for (int i = 0; i < dataBoxAry.Length; i++)
        {
            carDataCellContainer.Items[i].GetComponent<SelectCarPanel_CarDataDisplay>().Set(TwitchyDynamicLocalizer.Get(carNameKey[i]), selectableCarSpecs[i]);
        }
    }
    protected override void OnEnable()
    {
        base.OnEnable();
        // Listeners are added on enable and removed on disable, so drags reach this panel only
        // while it is active.
        ac_carPackSelectPanel.AddMoveListener(OnDragCarPack);
        ac_carPackSelectPanel.AddMoveEndListener(OnEndDragCarPack);

    }
    protected override void OnDisable()
    {
        base.OnDisable();
        MainUIController.Instance.MainCameraSwinger.Reset();

        ac_carPackSelectPanel.RemoveMoveListener(OnDragCarPack);
        ac_carPackSelectPanel.RemoveMoveEndListener(OnEndDragCarPack);
    }

    public void setPositionCamera(Camera _camera3D)
    {
        _camera3D.transform.position = camPoint.position;
        _camera3D.transform.eulerAngles = camPoint.eulerAngles;
    }

    public void setSelectableCars(string[] _carNameKeys, ModelCarUIInterface[] _selectableCars, CarSpecs[] _carSpecs)
    {
        this.carNameKey = _carNameKeys;
        selectableCarSpecs = _carSpecs;
        this.selectableCars = _selectableCars;

        carDataCellContainer.SetItemsCount(_selectableCars.Length);

        for (int i = 0; i < selectableCars.Length; i++)
        {
            // Car i is placed i spacings from the focus point, so car 0 starts in focus; a spacing
            // of (4, 0, 0) puts car 2 at the focus point plus (8, 0, 0).
            selectableCars[i].transform.position = focusCarPoint.position + i * nextSelectableCarOffsetPoint;
            selectableCars[i].transform.eulerAngles = focusCarPoint.eulerAngles;
            selectableCars[i].Swinger.AcceptReset();
        }

        MainUIController.Instance.MainCameraSwinger.AcceptSet();
        accelerometer.onAccelerometerValueChange =
            new Action<Vector3>((Vector3 _vector) =>
            {
                for (int i = 0; i < selectableCars.Length; i++)
                {
                    Vector3 delta = Vector3.zero;
                    // For each car, the tilt x is rotated by minus the car's yaw, and the negated
                    // x is passed to the main camera swinger.
                    Vector2 v2 = VectorCollection.RotateVector2(new Vector2(_vector.x, 0), -selectableCars[i].transform.rotation.eulerAngles.y);
                    delta.x = -v2.x;
                    delta.z = v2.y;
                    MainUIController.Instance.MainCameraSwinger.DelegatePosValue(delta.x);
                }
            });
    }
    public void SetData(string[] _carNameKeys, ModelCarUIInterface[] _selectableCars, CarSpecs[] _carSpecs, Camera _camera)
    {
        // The order matters: cars and camera are placed, isMoving is set without toggling buttons,
        // ReportSet runs, the cells return to rest, and only then are the focused car and cell
        // animations put into their slots.
        setSelectableCars(_carNameKeys, _selectableCars, _carSpecs);
        setPositionCamera(_camera);
        isMoving = true;
        ReportSet();
        carDataCellContainer.AcceptResetItemsVisualPos();
        ((TwitchyTransformDynamic)selectableCars[carDataCellContainer.CurrentFocusButtonIndex].Anims[1]).SetDefaultStateAsCurrent();
        panelChangeAnimationController.LayeredAnimations[(int)carAnimPos.x, (int)carAnimPos.y] = selectableCars[carDataCellContainer.CurrentFocusButtonIndex].Anims[1];
        panelChangeAnimationController.LayeredAnimations[(int)carDataDisplayAnimPos.x, (int)carDataDisplayAnimPos.y] = carDataCellContainer.Items[carDataCellContainer.GetClosestItemIdx()].GetComponent<TwitchyCustomLineAnimation>();
        panelChangeAnimationController.LayeredAnimations[(int)carDataDisplayAnimPos.x, (int)carDataDisplayAnimPos.y].AcceptReset();
        for (int i = 0; i < selectableCars.Length; i++)
        {
            selectableCars[i].Swinger.Items.Add(selectableCars[carDataCellContainer.CurrentFocusButtonIndex].car.gameObject);
            selectableCars[i].Swinger.AcceptReset();
        }
    }

    public override void PlayViewEnterAnimation(Action _callback)
    {
        // Writes the field rather than IsMoving, so no buttons are toggled here; the loop below
        // turns them off directly.
        isMoving = true;

        for (int i = 0; i < internalButtonAry.Length; i++)
        {
            internalButtonAry[i].Btn.enabled = false;
            internalButtonAry[i].TwitchyChangerAry[0].CurrentStateIndex = 0;
        }

        selectedCarPackIdx = 0;
        enableOrDisableSelectBtn(false);
        Action callback = () =>
        {
            // Changing IsMoving from true to false runs AtCarFocused, which enables every internal
            // button once the enter animation ends.
            IsMoving = false;
            AtCarFocused();
            if (_callback != null)
                _callback.Invoke();
        };
        base.PlayViewEnterAnimation(callback);
    }
    public override void PlayViewLeaveAnimation(Action _callback)
    {
        ((TwitchyTransformDynamic)selectableCars[carDataCellContainer.CurrentFocusButtonIndex].Anims[1]).SetDefaultStateAsCurrent();
        // The focused car's current pose becomes the default for Anims[1], and both slots are
        // reassigned, so the leave animation starts from what is on screen.
        panelChangeAnimationController.LayeredAnimations[(int)carAnimPos.x, (int)carAnimPos.y] = selectableCars[carDataCellContainer.CurrentFocusButtonIndex].Anims[1];
        panelChangeAnimationController.LayeredAnimations[(int)carDataDisplayAnimPos.x, (int)carDataDisplayAnimPos.y] = carDataCellContainer.Items[carDataCellContainer.GetClosestItemIdx()].GetComponent<TwitchyCustomLineAnimation>();
        panelChangeAnimationController.LayeredAnimations[(int)carDataDisplayAnimPos.x, (int)carDataDisplayAnimPos.y].AcceptReset();
        enableOrDisableSelectBtn(false);
        base.PlayViewLeaveAnimation(_callback);
    }
}
