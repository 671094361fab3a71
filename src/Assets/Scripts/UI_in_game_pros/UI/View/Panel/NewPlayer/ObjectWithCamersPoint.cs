using UnityEngine;

/// <summary>
/// An object shown in 3D with the points a camera looks at it from.
/// </summary>
public class ObjectWithCamersPoint : MonoBehaviour
{
    public Transform[] cameraPoint;
    public GameObject targetObject;
}
