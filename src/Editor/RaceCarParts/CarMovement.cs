using UnityEngine;

public class CarMovement : MoveOnTrack
{
    public override Vector3 InterpConstantSpeed(float t, ref int pIdx, ref float st)
    {
        currPt = pIdx;
        double j = (s + sizes[currPt]) / mag;

        //add total distance from current pos to seg end pos
        //until it reaches t
        float dirt = 0;
        while (j < t)
        {
            dirt += sizes[currPt];
            currPt++;
            currPt = (int)Mathf.Repeat(currPt, posPath.Length - 1);
            j = (s + dirt + sizes[currPt]) / mag;
        }

        //add to total dist
        s += dirt;

        //calc lerp coeff based on dist from t to distT
        //	(t - distT_prev) / (distT - distT_prev)
        double w = s / mag;

        u = (t - w) / (j - w);
        u = Mathf.Clamp01((float)u);
        //when  t==1 reset s for loop
        if (t >= 1f)
        {
            s = 0;
        }

        targetPoints[0] = posPath[(int)Mathf.Repeat(currPt - 1, posPath.Length - 1)];
        targetPoints[1] = posPath[currPt];
        targetPoints[2] = posPath[(int)Mathf.Repeat(currPt + 1, posPath.Length - 1)];
        targetPoints[3] = posPath[(int)Mathf.Repeat(currPt + 2, posPath.Length - 1)];

        st = (float)u;
        pIdx = (int)Mathf.Repeat(currPt, posPath.Length - 1);

        return 0.5f * ((-targetPoints[0] + 3 * targetPoints[1] - 3 * targetPoints[2] + targetPoints[3]) * (float)(u * u * u) + (2 * targetPoints[0] - 5 * targetPoints[1] + 4 * targetPoints[2] - targetPoints[3]) * (float)(u * u) + (-targetPoints[0] + targetPoints[2]) * (float)u + 2 * targetPoints[1]);
    }
}
