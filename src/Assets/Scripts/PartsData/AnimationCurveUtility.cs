using UnityEngine;

/// <summary>
/// AnimationCurve helpers.
/// </summary>
public static class AnimationCurveUtility
{
    /// <summary>
    /// Makes the curve a straight line between each pair of keys: every key's tangents point at its neighbours.
    /// </summary>
    public static void SetCurveLinear(AnimationCurve curve)
    {
        Keyframe[] keys = curve.keys;
        for (int i = 0; i < keys.Length; i++)
        {
            if (i > 0)
            {
                keys[i].inTangent = (keys[i].value - keys[i - 1].value) / (keys[i].time - keys[i - 1].time);
            }
            if (i < keys.Length - 1)
            {
                keys[i].outTangent = (keys[i + 1].value - keys[i].value) / (keys[i + 1].time - keys[i].time);
            }
        }
        curve.keys = keys;
    }
}
