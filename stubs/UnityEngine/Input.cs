// Stand-in for UnityEngine's Input: no device is read. Touches, the mouse, keys and the accelerometer are
// values that a test (or the host) sets; by default nothing is touched or pressed and the device lies flat.
// Keys pressed through Press/Release count as "down"/"up" only during the frame in which they changed.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Menu = 319,
		Mouse0 = 323, Mouse1, Mouse2
	}

	public static class Input
	{
		static readonly Dictionary<KeyCode, int> pressedAt = new Dictionary<KeyCode, int>();
		static readonly Dictionary<KeyCode, int> releasedAt = new Dictionary<KeyCode, int>();

		// The touches on the screen now.
		public static readonly List<Touch> touches = new List<Touch>();
		public static int touchCount { get { return touches.Count; } }
		public static Touch GetTouch(int index) { return touches[index]; }
		public static bool multiTouchEnabled { get; set; } = true;
		public static bool touchSupported { get; set; }

		public static Vector3 mousePosition { get; set; }
		// Gravity along the device: lying flat, face up.
		public static Vector3 acceleration { get; set; } = new Vector3(0f, 0f, -1f);

		// Holds the key down from this frame on, until Release.
		public static void Press(KeyCode key) { pressedAt[key] = Time.frameCount; releasedAt.Remove(key); }
		public static void Release(KeyCode key) { if (pressedAt.Remove(key)) releasedAt[key] = Time.frameCount; }
		public static bool GetKey(KeyCode key) { return pressedAt.ContainsKey(key); }
		public static bool GetKeyDown(KeyCode key) { return pressedAt.TryGetValue(key, out int f) && f == Time.frameCount; }
		public static bool GetKeyUp(KeyCode key) { return releasedAt.TryGetValue(key, out int f) && f == Time.frameCount; }
		public static bool anyKey { get { return pressedAt.Count > 0; } }
		public static bool anyKeyDown { get { return pressedAt.Values.Any(f => f == Time.frameCount); } }

		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

		// Lets go of every touch and key, for a new start.
		public static void ResetInputAxes() { touches.Clear(); pressedAt.Clear(); releasedAt.Clear(); }
	}
}
