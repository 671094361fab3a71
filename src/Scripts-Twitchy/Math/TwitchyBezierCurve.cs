/*
 * Evaluates a cubic Bezier curve and its tangent from four control points, with t clamped to
 * [0,1].
 */
using UnityEngine;
namespace Twitchy.Math{
	public static class BezierCurve {		
		public static Vector3 GetPoint (Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t){
			t = Mathf.Clamp01(t);
			float oneMinusT = 1f - t;
			return oneMinusT * oneMinusT * oneMinusT * p0 +
			3f * oneMinusT * oneMinusT * t * p1 +
			3f * oneMinusT * t * t * p2 +
			t * t * t * p3;
		}

		/// <summary>
		/// At t=0 this is 3(p1-p0) and at t=1 it is 3(p3-p2), so its length is a speed, not a unit
		/// direction.
		/// </summary>
		public static Vector3 GetFirstDerivative (Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t) {
			t = Mathf.Clamp01(t);
			float oneMinusT = 1f - t;
			return
			3f * oneMinusT * oneMinusT * (p1 - p0) +
			6f * oneMinusT * t * (p2 - p1) +
			3f * t * t * (p3 - p2);
		}
	}
}
