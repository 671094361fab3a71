/*
 * Grid cell object for one car. CreateVisualCars assigns the instantiated car model through
 * VisualCar_.
 */
using UnityEngine;

using Twitchy;

public class CarSelect3DWorld_VisualCarObjInterface : CarSelect3DWorld_WorldObject {
    [SerializeField]
    protected ModelCar visualCar;

    public ModelCar VisualCar_ { get { return visualCar; } set { visualCar = value; } }
}
