/*
 * Evaluates one cubic Bézier from four local-space points and returns world-space results.
 * Velocity subtracts transform.position, so only rotation and scale affect the derivative.
 */
using UnityEngine;
using Twitchy.Math;

public class TwitchyBezierCurve : MonoBehaviour {

    public Vector3[] points;

    public void Reset () {
		points = new Vector3[] {
			new Vector3(1f, 0f, 0f),
			new Vector3(2f, 0f, 0f),
			new Vector3(3f, 0f, 0f),
			new Vector3(4f, 0f, 0f)
		};
	}

    public Vector3 GetPoint (float t) {
		return transform.TransformPoint(BezierCurve.GetPoint(points[0], points[1], points[2], points[3], t));
	}

	public Vector3 GetVelocity (float t) {
		return
			transform.TransformPoint(BezierCurve.GetFirstDerivative(
				points[0], points[1], points[2], points[3], t)
			) - transform.position;
	}

	public Vector3 GetDirection(float t) {
		return GetVelocity(t).normalized;
	}
}
