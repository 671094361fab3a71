using UnityEngine;
using Twitchy;
using Twitchy.Animation;

/**
 * The UI side of a ModelCar in the car room:
 * - holds the car (SetModelCar puts it under the car holder)
 * - the car's shadow with its own animations
 * - the animations that move the car in and out (Anims, from TwitchyGeneralInterface)
 * - the swinger and the 360 rotation of the car
 */
public class ModelCarUIInterface : TwitchyGeneralInterface {
    [SerializeField]
    protected Transform carHolder;
    [SerializeField]
    protected TwitchyGeneralInterface carShadow;
    [SerializeField]
    protected TwitchySwinger swinger;

    public ModelCar car;

    public TwitchyGeneralInterface CarShadow { get { return carShadow; } }
    public TwitchySwinger Swinger { get { return swinger; } }

    public void SetModelCar (ModelCar _modelCar) {
        car = _modelCar;
        car.transform.SetParent (carHolder != null ? carHolder : transform);
        car.transform.localPosition = Vector3.zero;
        car.transform.localEulerAngles = Vector3.zero;
    }

    public void StartRotate () {
        GetComponent<TwitchySimple360Rotation> ().StartAnimation ();
    }

    public void StopRotate () {
        GetComponent<TwitchySimple360Rotation> ().StopAnimation ();
    }
}
