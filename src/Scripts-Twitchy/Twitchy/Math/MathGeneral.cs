using UnityEngine;
namespace Twitchy.Math{
	public class MathGeneral {
		protected MathGeneral(){
		}

		// idx moved by delta, wrapped into [0, count).
		public static int IndexLoop(int count, int idx, int delta){
			if (count <= 0) {
				return 0;
			}
			return ((idx + delta) % count + count) % count;
		}

		// Eases in and out from start to end.
		public static float Smooth(float start, float end, float ratio){
			ratio = Mathf.Clamp01 (ratio);
			ratio = ratio * ratio * (3f - 2f * ratio);
			return start + (end - start) * ratio;
		}

		// Eases out: fast at first, slow at the end.
		public static float SmoothEnd(float start, float end, float ratio){
			ratio = Mathf.Clamp01 (ratio);
			ratio = 1f - (1f - ratio) * (1f - ratio);
			return start + (end - start) * ratio;
		}

		// Which of partsNum equal slices of a circle, counted from 0 degrees, holds the angle.
		public static int GetCirclePartWithAngleNo(int partsNum, float degrees){
			degrees = Mathf.Repeat (degrees, 360f);
			int part = Mathf.FloorToInt (degrees / (360f / partsNum));
			return Mathf.Clamp (part, 0, partsNum - 1);
		}
	}
}
