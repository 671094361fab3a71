// Stand-in for UnityEngine's Input: no device is read. Touches, the mouse, keys and the accelerometer are
// values that a test (or the host) sets; by default nothing is touched or pressed and the device lies flat.
// A key pressed through Press counts as "down" only during the frame in which it was pressed.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Touch
	{
		public Vector2 position { get; set; }
	}

	public enum KeyCode { None = 0, Escape = 27 }

	public static class Input
	{
		static readonly Dictionary<KeyCode, int> pressedAt = new Dictionary<KeyCode, int>();

		// The touches on the screen now.
		public static readonly List<Touch> touches = new List<Touch>();
		public static int touchCount { get { return touches.Count; } }
		public static Touch GetTouch(int index) { return touches[index]; }

		public static Vector3 mousePosition { get; set; }
		// Gravity along the device: lying flat, face up.
		public static Vector3 acceleration { get; set; } = new Vector3(0f, 0f, -1f);

		// Holds the key down from this frame on, until Release.
		public static void Press(KeyCode key) { pressedAt[key] = Time.frameCount; }
		public static void Release(KeyCode key) { pressedAt.Remove(key); }
		public static bool GetKeyDown(KeyCode key) { return pressedAt.TryGetValue(key, out int f) && f == Time.frameCount; }

		// Nothing touched or pressed, the mouse at the corner and the device flat: a new start.
		internal static void Reset()
		{
			touches.Clear(); pressedAt.Clear();
			mousePosition = Vector3.zero; acceleration = new Vector3(0f, 0f, -1f);
		}
	}
}
