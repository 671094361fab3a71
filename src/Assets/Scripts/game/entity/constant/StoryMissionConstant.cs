/*
 * Track piece kinds, lane event kinds, and a serializable struct placing one track piece by id,
 * position, Euler rotation, kind and a flip flag.
 */
using UnityEngine;

public enum TrackPartsType
{
    Straight = 0,
    Wave,
    Knoll,
    Hill,
    Mountain,
    Corner,
    UTurnSmall,
    UTurn,
    UTurnLarge,
    UTurnSlope,
    Slope,
    SlopeLarge,
    Jump,
    Cross,
    RainbowCross,

}

public enum LaneEventType
{
    Straight = 0,
    Corner,
    Uphill,
    Downhill,
    EndHill,
    Wave,
    Jump,
    LapEnd,
    Goal,
    Landing,
    OffTrack
}

[System.Serializable]
public struct TrackPartsData
{
    public int id;
    public Vector3 position;
    public Vector3 eulerAngles;
    public TrackPartsType type;
    public bool flipped;
}
