/*
 * Stores a chain of cubic Bézier curves as one control-point list. Every index divisible by 3 is
 * an anchor shared by neighbouring curves, and the points on either side of it are its handles, so
 * n curves use 3n+1 points and n+1 modes. A point's mode is looked up at (index + 1) / 3, the
 * anchor it belongs to. SetControlPoint and AddCurve call EnforceControlPointMode after changing
 * points, so the opposite handle follows the chosen mode. In a loop, the last anchor is kept equal
 * to the first.
 */
using System.Collections.Generic;
using UnityEngine;
using Twitchy.Math;

public class TwitchyBezierSpline : MonoBehaviour
{
	public enum BezierControlPointMode {
		Free,
		Aligned,
		Mirrored
	}

	[SerializeField]
	protected List<Vector3> controlPoints;

	[SerializeField]
	protected List<BezierControlPointMode> controlPointsModes;

	[SerializeField]
	protected bool isLoop;

	public Vector3 GetControlPoint (int _index) {
		return controlPoints[_index];
	}

	/// <summary>
	/// Example: indices 2, 3 and 4 all map to mode 1, which belongs to the anchor at index 3.
	/// </summary>
	public BezierControlPointMode GetControlPointMode (int _index) {
		return controlPointsModes[(_index + 1) / 3];
	}

	public void SetControlPointMode (int _index, BezierControlPointMode _mode) {
		controlPointsModes[(_index + 1) / 3] = _mode;
        EnforceControlPointMode(_index);
	}

	public bool IsLoop {
		get {
			return isLoop;
		}
		// Copies the first mode to the last anchor. Re-setting point 0 then moves the last anchor
		// onto the first.
		set {
			isLoop = value;
			if (isLoop) {
				controlPointsModes[controlPointsModes.Count - 1] = controlPointsModes[0];
				SetControlPoint(0, controlPoints[0]);
			}
		}
	}

	public int ControlPointNum {
		get {
			return controlPoints.Count;
		}
	}

	public int CurveNum {
		get {
			return (controlPoints.Count - 1) / 3;
		}
	}

	/// <summary>
	/// Moving an anchor carries both of its handles by the same delta. In a loop the first and last
	/// anchors are one point, so the handles on both sides of it move.
	/// </summary>
	public void SetControlPoint (int _index, Vector3 _newControlPointPos) {
		if (_index % 3 == 0)
		{
			Vector3 delta = _newControlPointPos - controlPoints[_index];
			if (IsLoop) {
				if (_index == 0) {
					controlPoints[1] += delta;
					controlPoints[controlPoints.Count - 2] += delta;
					controlPoints[controlPoints.Count - 1] = _newControlPointPos;
				}
				else if (_index == controlPoints.Count - 1) {
					controlPoints[0] = _newControlPointPos;
					controlPoints[1] += delta;
					controlPoints[_index - 1] += delta;
				}
				else {
                    controlPoints[_index - 1] += delta;
                    controlPoints[_index + 1] += delta;
				}
			} else {
                if (_index > 0)
                {
                    controlPoints[_index - 1] += delta;
                }
                if (_index + 1 < controlPoints.Count)
                {
                    controlPoints[_index + 1] += delta;
                }
            }
        }
        controlPoints[_index] = _newControlPointPos;
        EnforceControlPointMode(_index);
	}

    public void Reset () {
		controlPoints = new List<Vector3>() {
			new Vector3(1f, 0f, 0f),
			new Vector3(2f, 0f, 0f),
			new Vector3(3f, 0f, 0f),
			new Vector3(4f, 0f, 0f)
		};
		controlPointsModes = new List<BezierControlPointMode>() {
			BezierControlPointMode.Free,
			BezierControlPointMode.Free
        };
    }

	/// <summary>
	/// The three new points are spaced 1 unit apart in x past the current end. Count - 4 is then
	/// the former last anchor, which now joins two curves.
	/// </summary>
	public void AddCurve () {
		Vector3 point = controlPoints[controlPoints.Count - 1];
		point.x += 1f;
		controlPoints.Add(new Vector3(point.x, point.y, point.z));
		point.x += 1f;
		controlPoints.Add(new Vector3(point.x, point.y, point.z));
		point.x += 1f;
		controlPoints.Add(new Vector3(point.x, point.y, point.z));

		controlPointsModes.Add(BezierControlPointMode.Free);
        EnforceControlPointMode(controlPoints.Count - 4);

		if (IsLoop) {
            controlPoints[controlPoints.Count - 1] = controlPoints[0];
			controlPointsModes[controlPointsModes.Count - 1] = controlPointsModes[0];
            EnforceControlPointMode(0);
        }
	}

	/// <summary>
	/// With 7 points, indices 3 to 5 are removed and the old end point becomes anchor 3. At least
	/// one curve always remains.
	/// </summary>
	public void DeleteCurve () {
		if (controlPoints.Count > 4) {
			controlPoints.RemoveRange(controlPoints.Count - 4, 3);
			controlPointsModes.RemoveAt(controlPointsModes.Count - 1);
		}
	}

	/// <summary>
	/// t spans all curves: with 2 curves, t 0.75 becomes 1.5, which selects the curve starting at
	/// index 3 with local t 0.5. A t of 1 or more evaluates the end of the last curve.
	/// </summary>
	public Vector3 GetPoint (float t) {
		int i;
		if (t >= 1f) {
			t = 1f;
			i = controlPoints.Count - 4;
		}
		else {
			t = Mathf.Clamp01(t) * CurveNum;
			i = (int)t;
			t -= i;
			i *= 3;
		}
		return transform.TransformPoint(BezierCurve.GetPoint(
            controlPoints[i], controlPoints[i + 1], controlPoints[i + 2], controlPoints[i + 3], t));
	}

	public Vector3 GetVelocity (float t) {
		int i;
		if (t >= 1f) {
			t = 1f;
			i = controlPoints.Count - 4;
		}
		else {
			t = Mathf.Clamp01(t) * CurveNum;
			i = (int)t;
			t -= i;
			i *= 3;
		}
		return transform.TransformPoint(BezierCurve.GetFirstDerivative(
			controlPoints[i], controlPoints[i + 1], controlPoints[i + 2], controlPoints[i + 3], t)
		) - transform.position;
	}

	public Vector3 GetDirection(float t) {
		return GetVelocity(t).normalized;
	}

    /// <summary>
    /// End anchors are skipped unless the spline loops. The handle on the side of _index is kept
    /// and the opposite one is recomputed, with indices wrapping across the loop seam.
    /// </summary>
    protected void EnforceControlPointMode (int _index) {
        int curveIndex = (_index + 1) / 3;
        BezierControlPointMode mode = controlPointsModes[curveIndex];

        if (mode == BezierControlPointMode.Free || (!IsLoop && (curveIndex == 0 || (curveIndex == controlPointsModes.Count - 1)))) {
            return;
        }
        int middleIndex = curveIndex * 3;

        int fixedIndex, enforcedIndex;
		if (_index <= middleIndex) {
			fixedIndex = middleIndex - 1;
			if (fixedIndex < 0) {
				fixedIndex = controlPoints.Count - 2;
			}
			enforcedIndex = middleIndex + 1;
			if (enforcedIndex >= controlPoints.Count) {
				enforcedIndex = 1;
			}
		}
		else {
			fixedIndex = middleIndex + 1;
			if (fixedIndex >= controlPoints.Count) {
				fixedIndex = 1;
			}
			enforcedIndex = middleIndex - 1;
			if (enforcedIndex < 0) {
				enforcedIndex = controlPoints.Count - 2;
			}
		}

        // Example: middle (0,0,0), fixed handle (-1,0,0), enforced handle (0,2,0). Aligned keeps
        // the enforced handle's length of 2 and gives (2,0,0). Mirrored leaves the tangent
        // unscaled and gives (1,0,0).
        Vector3 middle = controlPoints[middleIndex];
        Vector3 enforcedTangent = middle - controlPoints[fixedIndex];
		if (mode == BezierControlPointMode.Aligned) {
			enforcedTangent = enforcedTangent.normalized * Vector3.Distance(middle, controlPoints[enforcedIndex]);
		}
		else if (mode == BezierControlPointMode.Mirrored) {
		}

		controlPoints[enforcedIndex] = middle + enforcedTangent;
    }
}
