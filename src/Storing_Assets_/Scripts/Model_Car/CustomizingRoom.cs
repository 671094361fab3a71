using UnityEngine;

/**
 * The car room: the points the garage camera looks from.
 * - cameraPoint[]: one point for each CameraPointID
 * - partsCameraPoints[]: one point for each EditablePartTypeEnum
 */
public class CustomizingRoom : ObjectWithCamersPoint {
    public enum CameraPointID {
        Select,
        Preview,
        FrontPoint,
        BackPoint,
        PlayerInfo,
        TimeAttack,
        WholeCar,
        FriendCar,
    }

    [SerializeField]
    protected Transform[] partsCameraPoints;

    public Transform GetCameraPoint (CameraPointID _id) {
        return cameraPoint[(int)_id];
    }

    /// <summary>
    /// the same point, for a camera that moves to it freely (tweened) instead of being set there
    /// </summary>
    public Transform GetCameraPointFreely (CameraPointID _id) {
        return GetCameraPoint (_id);
    }

    public Transform GetPartsCameraPoint (EditablePartTypeEnum _id) {
        return partsCameraPoints[(int)_id];
    }
}
