/*
 * Holds a camera placement made of two transforms: a base (cacheTransform) that can copy a
 * reference transform's position and rotation, and an offset point (offsetPoint) that can aim at a
 * spot near that reference. UpdateTransform applies the follow and look-at flags each time it is
 * called. GetData and SetData round-trip the placement and flags through a string-keyed
 * dictionary, writing vectors as "(x, y, z)" text so that SetData can read back what GetData
 * wrote.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class CameraPoint : MonoBehaviour
{
    public Transform cacheTransform;
    public Transform offsetPoint;
    public bool followPosition = false;
    public bool followRotation = false;
    public bool lookAtTarget = false;

    public float fieldOfView = 70f;

    /// <summary>
    /// The look-at target is taken from refTrans's position even when followPosition is off. Rotate
    /// runs after LookAt, so camRotateOffset is added as Euler degrees on top of the aimed
    /// rotation, in offsetPoint's own space.
    /// </summary>
    public void UpdateTransform(Transform refTrans, Vector3 targetOffset, Vector3 camRotateOffset)
    {
        if (followPosition)
        {
            cacheTransform.position = refTrans.position;
        }

        if (followRotation)
        {
            cacheTransform.rotation = refTrans.rotation;
        }

        if (lookAtTarget)
        {
            Vector3 targetPos = refTrans.position + targetOffset;

            offsetPoint.LookAt(targetPos);
            offsetPoint.Rotate(camRotateOffset);
        }
    }

    /// <summary>
    /// Positions and angles are local, so the saved values only mean something relative to each
    /// transform's parent.
    /// </summary>
    public Dictionary<string, object> GetData()
    {
        return new Dictionary<string, object>
        {
            { "position", Vector3ToString(cacheTransform.localPosition) },
            { "rotateAngles", Vector3ToString(cacheTransform.localEulerAngles) },
            { "fieldOfView", fieldOfView },
            { "followPosition", followPosition },
            { "followRotation", followRotation },
            { "lookAtTarget", lookAtTarget }, 
            { "offsetPosition", Vector3ToString(offsetPoint.localPosition) },
            { "offsetRotateAngles", Vector3ToString(offsetPoint.localEulerAngles) },
        };
    }

    /// <summary>
    /// Every key must be present, or the lookup throws. Convert accepts any convertible number or
    /// bool, such as a boxed double 60.0 for fieldOfView.
    /// </summary>
    public void SetData(Dictionary<string, object> data)
    {
        cacheTransform.localPosition = StringToVector3((string)data["position"]);
        cacheTransform.localEulerAngles = StringToVector3((string)data["rotateAngles"]);
        fieldOfView = System.Convert.ToSingle(data["fieldOfView"]);
        followPosition = System.Convert.ToBoolean(data["followPosition"]);
        followRotation = System.Convert.ToBoolean(data["followRotation"]);
        lookAtTarget = System.Convert.ToBoolean(data["lookAtTarget"]);
        offsetPoint.localPosition = StringToVector3((string)data["offsetPosition"]);
        offsetPoint.localEulerAngles = StringToVector3((string)data["offsetRotateAngles"]);
    }

    /// <summary>
    /// "R" with the invariant culture gives text that parses back to the same float and never uses
    /// a comma as the decimal separator, which would break the split on ','. For example, (1, 2.5,
    /// -3) becomes "(1, 2.5, -3)".
    /// </summary>
    private static string Vector3ToString(Vector3 v)
    {
        return "(" + v.x.ToString("R", CultureInfo.InvariantCulture) + ", "
            + v.y.ToString("R", CultureInfo.InvariantCulture) + ", "
            + v.z.ToString("R", CultureInfo.InvariantCulture) + ")";
    }

    /// <summary>
    /// Strips the parentheses and splits on commas; float.Parse accepts the spaces left before y
    /// and z. Text that does not give exactly three parts yields Vector3.zero, while a part that is
    /// not a number throws.
    /// </summary>
    private Vector3 StringToVector3(string pointString)
    {
        Vector3 resultVec = Vector3.zero;
        string[] array = pointString.Replace("(", System.String.Empty).Replace(")", System.String.Empty).Split(',');
        if (array.Length == 3)
        {
            resultVec.x = float.Parse(array[0], CultureInfo.InvariantCulture);
            resultVec.y = float.Parse(array[1], CultureInfo.InvariantCulture);
            resultVec.z = float.Parse(array[2], CultureInfo.InvariantCulture);
        }

        return resultVec;
    }
}
