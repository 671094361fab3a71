/*
 * Places the chosen car at carPoint and the camera at camPoint, and shows the player's name and
 * car name. It puts the car's Anims[1] into the panel animation grid so the car animates with the
 * panel. Internal buttons 0 and 1 raise the two confirm actions.
 */
using System;
using Twitchy;
using Twitchy.Animation;
using UnityEngine;

public class PlayerConfirmationPanel : NewPlayerPanel
{
    /// <summary>
    /// Layer and slot of the panel animation entry that receives the car's Anims[1], taken from x
    /// and y truncated to int.
    /// </summary>
    [SerializeField]
    protected Vector2 carAnimPos;

    [SerializeField]
    protected UITextBox titleBox;
    [SerializeField]
    protected UITextBox dataBox;

    protected Camera main3dCam;
    protected ModelCarUIInterface car;

    [SerializeField]
    protected Transform camPoint;
    [SerializeField]
    protected Transform carPoint;

    [SerializeField]
    protected Twitchy.UI.TwitchyAccelerometer accelerometer;

    public Action onConfirm;
    public Action onConfirmByFacebook;

    protected override void Set()
    {
        base.Set();
        // The 3D camera reference is read from MainUIController after base.Set.
        main3dCam = MainUIController.Instance.Main3DCamera;
    }
    protected override void SetInternalBtns()
    {
        internalButtonAry[0].onClick = (GameObject go) =>
        {
            if (onConfirm != null)
            {
                onConfirm();
            }
        };
        internalButtonAry[1].onClick = (GameObject go) =>
        {
            if (onConfirmByFacebook != null)
            {
                onConfirmByFacebook();
            }
        };
        base.SetInternalBtns();
    }

    protected void setCarTrans(ModelCarUIInterface _car)
    {
        _car.transform.position = carPoint.position;
        _car.transform.eulerAngles = carPoint.eulerAngles;
    }
    protected void setCameraTrans(UnityEngine.Camera _camera)
    {
        _camera.transform.position = camPoint.position;
        _camera.transform.eulerAngles = camPoint.eulerAngles;
    }
    public void SetStartingState(string _newPlayerName, string _selectedCarName, ModelCarUIInterface _car, UnityEngine.Camera _camera)
    {
        car = _car;
        setCarTrans(car);
        setCameraTrans(_camera);
        dataBox.ShowText(_newPlayerName, _selectedCarName);
        // ReportSet runs only after the car and camera are placed and the texts are shown.
        ReportSet();

        ((TwitchyTransformDynamic)car.Anims[1]).SetDefaultStateAsCurrent();
        // The pose just set from carPoint becomes the default for Anims[1] before the animation is
        // placed in the panel grid.
        panelChangeAnimationController.LayeredAnimations[(int)carAnimPos.x, (int)carAnimPos.y] = car.Anims[1];
        accelerometer.onAccelerometerValueChange =
            new Action<Vector3>((Vector3 _vector) =>
            {
                Vector3 delta = Vector3.zero;
                Vector2 v2 = Twitchy.Math.VectorCollection.RotateVector2(new Vector2(_vector.x, 0), -car.transform.rotation.eulerAngles.y);
                delta.x = v2.x;
                delta.z = v2.y;
            });
    }
    protected void Start() { }

    public override void PlayViewEnterAnimation(Action _callback)
    {
        base.PlayViewEnterAnimation(_callback);
    }
    public override void PlayViewLeaveAnimation(Action _callback)
    {
        // Wraps the callback so that a null _callback is skipped when the leave animation
        // finishes.
        Action call = () =>
        {
            if (_callback != null)
                _callback();
        };
        base.PlayViewLeaveAnimation(call);
    }
}
