/*
 * Stateless static helpers for enums, colors, text parsing, hashing and files. Since none of them
 * keep state, they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
namespace Twitchy{
	public class Util {
		protected Util(){
		}

		public static bool IsNullOrEmpty(string str){
			return string.IsNullOrEmpty (str);
		}

		public static T ParseTo<T>(string str, bool ignoreCase = false){
			// Throws if str names no member of T, or if T is not an enum type.
			return (T)Enum.Parse (typeof(T), str, ignoreCase);
		}

		public static string GetName(Enum value){
			return Enum.GetName (value.GetType (), value);
		}

		// 0xRRGGBB, opaque.
		public static Color32 IntToColor(int value){
			// Alpha is fixed at 255 and bits above the low 24 are dropped: 0xFF8000 gives (255,
			// 128, 0).
			return new Color32 ((byte)((value >> 16) & 0xFF), (byte)((value >> 8) & 0xFF), (byte)(value & 0xFF), 255);
		}

		public static int ColorToInt(Color32 color){
			// The inverse of IntToColor, dropping alpha.
			return (color.r << 16) | (color.g << 8) | color.b;
		}

		public static float[] StringToFloatArray(string str, char separator){
			string[] parts = str.Split (separator);
			float[] values = new float[parts.Length];
			for (int i = 0; i < parts.Length; i++) {
				// The invariant culture reads a dot as the decimal point whatever the device
				// locale. An empty part, as in "1,,2", throws.
				values [i] = float.Parse (parts [i].Trim (), CultureInfo.InvariantCulture);
			}
			return values;
		}

		public static Vector2 StringToVector2(string str, char separator){
			float[] values = StringToFloatArray (str, separator);
			// Needs at least two values; any extra ones are ignored.
			return new Vector2 (values [0], values [1]);
		}

		public static Vector3 StringToVector3(string str, char separator){
			float[] values = StringToFloatArray (str, separator);
			// Fewer than three values throws IndexOutOfRangeException.
			return new Vector3 (values [0], values [1], values [2]);
		}

		public static string Vector2ToString(Vector2 vector, char separator){
			// The output reads back with StringToVector2 when the same separator is used.
			return vector.x.ToString (CultureInfo.InvariantCulture) + separator + vector.y.ToString (CultureInfo.InvariantCulture);
		}

		// Lower-case hex MD5 of the UTF-8 bytes.
		public static string Md5Sum(string str){
			using (MD5 md5 = MD5.Create ()) {
				byte[] hash = md5.ComputeHash (Encoding.UTF8.GetBytes (str));
				StringBuilder sb = new StringBuilder ();
				for (int i = 0; i < hash.Length; i++) {
					// x2 gives two lower-case hex digits per byte, so the 16-byte hash becomes 32
					// characters.
					sb.Append (hash [i].ToString ("x2"));
				}
				return sb.ToString ();
			}
		}

		public static void Swap<T>(IList<T> list, int idx_1, int idx_2){
			T tmp = list [idx_1];
			list [idx_1] = list [idx_2];
			list [idx_2] = tmp;
		}

		// Bit idx of flags.
		public static bool GetBool(int flags, int idx){
			// idx 0 is the lowest bit: flags 5 gives true for idx 0 and 2.
			return ((flags >> idx) & 1) == 1;
		}

		// Unzips zipPath into folderPath, overwriting files already there.
		public static void UnpackFiles(string zipPath, string folderPath){
			// Creates the folder first, which does nothing if the folder already exists.
			Directory.CreateDirectory (folderPath);
			ZipFile.ExtractToDirectory (zipPath, folderPath, true);
		}
	}
}

// The same Util, reached without the Twitchy namespace.
public class Util : Twitchy.Util {
}
