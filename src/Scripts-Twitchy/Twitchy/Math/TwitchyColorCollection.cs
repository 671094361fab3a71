/*
 * Channel-wise color math: summed and per-channel absolute differences, interpolation, Vector4
 * conversion and building a color from a base with chosen channels replaced.
 */
using System;
using UnityEngine;
namespace Twitchy.Math{
	public static class ColorCollection {
		/// <summary>
		/// Sums all four channels including alpha, so colors in [0,1] give results from 0 to 4.
		/// </summary>
		public static float ColorFloatDifference(Color color_1, Color color_2){
			return Mathf.Abs (color_1.r - color_2.r) + Mathf.Abs (color_1.g - color_2.g) + Mathf.Abs (color_1.b - color_2.b) + Mathf.Abs (color_1.a - color_2.a);
		}

		public static Color Abs(Color color_1, Color color_2){
			float r = Mathf.Abs (color_1.r - color_2.r);
			float g = Mathf.Abs (color_1.g - color_2.g);
			float b = Mathf.Abs (color_1.b - color_2.b);
			float a = Mathf.Abs (color_1.a - color_2.a);
			Color tmpColor = new Color (r, g, b, a);
			return tmpColor;
		}

		/// <summary>
		/// Each channel moves from the smaller value toward the larger, so argument order doesn't
		/// matter: ratio 0 gives the per-channel minimum, 1 the maximum. E.g. r 0.8 and 0.2 at
		/// ratio 0.25 give 0.35 either way; ratio is not clamped.
		/// </summary>
		public static Color RatioColor(Color color_1, Color color_2, float ratio){
			Color absColor = Abs (color_1, color_2);
			float rMin;
			if (color_1.r < color_2.r) {
				rMin = color_1.r;
			} else {
				rMin = color_2.r;
			}
			float gMin;
			if (color_1.g < color_2.g) {
				gMin = color_1.g;
			} else {
				gMin = color_2.g;
			}
			float bMin;
			if (color_1.b < color_2.b) {
				bMin = color_1.b;
			} else {
				bMin = color_2.b;
			}
			float aMin;
			if (color_1.a < color_2.a) {
				aMin = color_1.a;
			} else {
				aMin = color_2.a;
			}
			return new Color (rMin + absColor.r * ratio, gMin + absColor.g * ratio, bMin + absColor.b * ratio, aMin + absColor.a * ratio);
		}

		public static Vector4 ConvertColorToVector4(Color color){
			return new Vector4 (color.r, color.g, color.b, color.a);
		}

		public static Color ConvertVector4ToColor(Vector4 vector){
			return new Color (vector.x, vector.y, vector.z, vector.w);
		}

		/// <summary>
		/// A channel of exactly -1 keeps the base's value and any other number is used as given,
		/// even out of range. E.g. (base, -1, 0.5, -1, -1) changes only green.
		/// </summary>
		public static Color CreateColor(Color baseColor, float r, float g, float b, float a){
			Color tmpNewColor = Color.white;
			if (r == -1) {
				tmpNewColor.r = baseColor.r;
			} else {
				tmpNewColor.r = r;
			}
			if (g == -1) {
				tmpNewColor.g = baseColor.g;
			} else {
				tmpNewColor.g = g;
			}
			if (b == -1) {
				tmpNewColor.b = baseColor.b;
			} else {
				tmpNewColor.b = b;
			}
			if (a == -1) {
				tmpNewColor.a = baseColor.a;
			} else {
				tmpNewColor.a = a;
			}
			return tmpNewColor;
		}
	}
}
