/*
 * Static vector helpers. The protected constructor keeps the class from being created outside its
 * subclasses.
 */
using UnityEngine;
namespace Twitchy.Math{
	public class VectorCollection {
		protected VectorCollection(){
		}

		public static Vector3 FloatToVector3(float value){
			return new Vector3 (value, value, value);
		}

		// Whether pos lies in the box spanned by the two corners.
		public static bool IsInArea(Vector2 corner_1, Vector2 corner_2, Vector2 pos){
			// Min and max make the order of the corners irrelevant, and the bounds are inclusive:
			// corners (0,0) and (2,2) hold (2,1).
			return pos.x >= Mathf.Min (corner_1.x, corner_2.x) && pos.x <= Mathf.Max (corner_1.x, corner_2.x)
				&& pos.y >= Mathf.Min (corner_1.y, corner_2.y) && pos.y <= Mathf.Max (corner_1.y, corner_2.y);
		}

		// Rotates counterclockwise by degrees.
		public static Vector2 RotateVector2(Vector2 vector, float degrees){
			float rad = degrees * Mathf.Deg2Rad;
			float cos = Mathf.Cos (rad);
			float sin = Mathf.Sin (rad);
			// Standard 2D rotation: (1,0) turned by 90 degrees gives about (0,1).
			return new Vector2 (vector.x * cos - vector.y * sin, vector.x * sin + vector.y * cos);
		}
	}
}
