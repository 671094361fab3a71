/*
 * Grid cell object for an add-car slot. It exposes the slot component that the spiral layout calls
 * AcceptStartCrossGlowing on.
 */
using UnityEngine;

using Twitchy;

public class CarSelect3DWorld_AddCarSlotObj : CarSelect3DWorld_WorldObject {
    [SerializeField]
    protected CarSelect3DWorld_AddCarSlot addCarSlot;

    public CarSelect3DWorld_AddCarSlot AddCarSlot { get { return addCarSlot; } }
}
