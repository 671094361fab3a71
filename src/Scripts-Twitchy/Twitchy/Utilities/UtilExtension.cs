/*
 * Extension helpers that forward parsing, enum names and JSON conversion to Util and
 * MiniJsonTools, and add small string, UI layout, layer and colour utilities.
 */
using System;
using UnityEngine;

public static class UtilExtension {
	public static T ParseTo<T>(this string str, bool ignoreCase = false){
		return Util.ParseTo<T> (str, ignoreCase);
	}

	public static string GetName(this Enum value){
		return Util.GetName (value);
	}

	public static bool IsType<T>(this object obj){
		return obj is T;
	}

	public static bool IsNumber(this object obj){
		// Only boxed numeric primitives count, so null, a char or a numeric string such as "5"
		// gives false.
		return obj is sbyte || obj is byte || obj is short || obj is ushort || obj is int || obj is uint
			|| obj is long || obj is ulong || obj is float || obj is double || obj is decimal;
	}

	public static bool IsStringElement(this string[] group, string str){
		for (int i = 0; i < group.Length; i++) {
			if (str == group [i]) {
				return true;
			}
		}
		return false;
	}

	public static string ToJson(this object obj){
		return MiniJsonTools.ToJson (obj);
	}

	// Shortens a digit string: a run of 3 to 28 equal characters becomes the character and a letter ('A' = 3).
	public static string SimNumString(this string str){
		System.Text.StringBuilder sb = new System.Text.StringBuilder ();
		int i = 0;
		while (i < str.Length) {
			int run = 1;
			// The run stops at 28 so the letter stays within 'A' to 'Z' (28 - 3 = 25 → 'Z'); e.g.
			// "7777" gives run 4 and becomes "7B", while "55" stays "55".
			while (i + run < str.Length && str [i + run] == str [i] && run < 28) {
				run++;
			}
			if (run >= 3) {
				sb.Append (str [i]).Append ((char)('A' + run - 3));
			} else {
				sb.Append (str [i], run);
			}
			i += run;
		}
		return sb.ToString ();
	}

	// Stretches the rect over its parent, inset by the margins (CSS order).
	public static void SetMargins(this RectTransform rectTransform, float top, float right, float bottom, float left){
		rectTransform.anchorMin = Vector2.zero;
		rectTransform.anchorMax = Vector2.one;
		rectTransform.offsetMin = new Vector2 (left, bottom);
		// offsetMax is measured from the parent's top-right corner, so insets are negated;
		// SetMargins(10, 20, 30, 40) gives offsetMin (40, 30) and offsetMax (-20, -10).
		rectTransform.offsetMax = new Vector2 (-right, -top);
	}

	public static void SetLayerRecursively(this GameObject go, int layer){
		go.layer = layer;
		// Enumerating a Transform yields its direct children, and the recursion reaches every
		// descendant.
		foreach (Transform child in go.transform) {
			child.gameObject.SetLayerRecursively (layer);
		}
	}

	// -1 keeps the channel.
	public static Color ChangeColor(this Color color, float r, float g, float b, float a = -1){
		// Only exactly -1 keeps a channel; any other negative value is used as given.
		return new Color ((r == -1) ? color.r : r, (g == -1) ? color.g : g, (b == -1) ? color.b : b, (a == -1) ? color.a : a);
	}

	public static Vector4 ConvertColorToVector4(this Color color){
		return new Vector4 (color.r, color.g, color.b, color.a);
	}

	public static Color ConvertVector4ToColor(this Vector4 vector){
		return new Color (vector.x, vector.y, vector.z, vector.w);
	}
}
