using UnityEngine;

/// <summary>
/// A smooth path through points (Catmull-Rom), drawn for the editor's gizmos.
/// </summary>
public static class Spline
{
    /// <summary>
    /// Draws the path through pts in slices lines, its colour going from startColor to endColor.
    /// Where the slices fall along the path follows the easing over the duration: eased in, out, both or neither.
    /// </summary>
    public static void GizmoDraw(Vector3[] pts, float duration, EasingType ease, bool easeIn, bool easeOut, int slices)
    {
        GizmoDraw(pts, duration, ease, easeIn, easeOut, slices, Color.white, Color.white);
    }

    public static void GizmoDraw(Vector3[] pts, float duration, EasingType ease, bool easeIn, bool easeOut, int slices, Color startColor, Color endColor)
    {
        if (pts == null || pts.Length < 2 || slices < 1)
        {
            return;
        }

        Vector3 prev = pts[0];
        for (int i = 1; i <= slices; i++)
        {
            float elapsed = duration * i / slices;
            float step = Ease(elapsed / duration, ease, easeIn, easeOut);
            Vector3 next = GetPoint(pts, step);
            Debug.DrawLine(prev, next, Color.Lerp(startColor, endColor, (float)i / slices));
            prev = next;
        }
    }

    static float Ease(float step, EasingType ease, bool easeIn, bool easeOut)
    {
        if (easeIn && easeOut)
        {
            return step < 0.5f
                ? (float)Easing.EaseIn(step * 2f, ease) / 2f
                : 0.5f + (float)Easing.EaseOut(step * 2f - 1f, ease) / 2f;
        }
        if (easeIn)
        {
            return (float)Easing.EaseIn(step, ease);
        }
        if (easeOut)
        {
            return (float)Easing.EaseOut(step, ease);
        }
        return step;
    }

    /// <summary>
    /// the point at t (0 to 1) along the whole path
    /// </summary>
    static Vector3 GetPoint(Vector3[] pts, float t)
    {
        int sections = pts.Length - 1;
        int idx = Mathf.Min(Mathf.FloorToInt(t * sections), sections - 1);
        float u = t * sections - idx;

        Vector3 p0 = pts[Mathf.Max(idx - 1, 0)];
        Vector3 p1 = pts[idx];
        Vector3 p2 = pts[idx + 1];
        Vector3 p3 = pts[Mathf.Min(idx + 2, pts.Length - 1)];

        return 0.5f * ((2f * p1)
            + (-p0 + p2) * u
            + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u * u
            + (-p0 + 3f * p1 - 3f * p2 + p3) * u * u * u);
    }
}
