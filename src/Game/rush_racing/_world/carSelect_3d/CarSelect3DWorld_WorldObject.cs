/*
 * Base type of every grid cell object. Focus aligns the selection frame onto SelectFramePoint and
 * turns the rig to this object's rotation.
 */
using UnityEngine;

using Twitchy;

public class CarSelect3DWorld_WorldObject : MonoBehaviour {
    [SerializeField]
    protected Transform camPoint;
    [SerializeField]
    protected Transform selectFramePoint;

    public Transform CamPoint { get { return camPoint; } }
    public Transform SelectFramePoint { get { return selectFramePoint; } }
}
