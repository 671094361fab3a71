// Stand-in for UnityEngine's immediate-mode GUI (GUI, GUILayout), used by debug screens in OnGUI.
// Nothing is drawn and no pointer reaches it; a window runs its contents. The player loop sends OnGUI after LateUpdate;
// the texts of the labels and buttons a frame's OnGUI laid out stay in Drawn, and a test's own call (GUILayout.Press)
// presses the button of that text in the next frame's OnGUI.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GUILayoutOption
	{
		internal readonly string kind; internal readonly float value;
		internal GUILayoutOption(string kind, float value) { this.kind = kind; this.value = value; }
	}

	public static class GUI
	{
		public delegate void WindowFunction(int id);
	}

	public static class GUILayout
	{
		public static GUILayoutOption Width(float width) { return new GUILayoutOption("Width", width); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption("Height", height); }
		static string pressed;
		static List<string> drawing = new List<string>();
		public static IReadOnlyList<string> Drawn { get; private set; } = new List<string>();
		public static void Press(string text) { pressed = text; }
		internal static void EndFrame() { Drawn = drawing; drawing = new List<string>(); pressed = null; }
		public static bool Button(string text, params GUILayoutOption[] options)
		{
			drawing.Add(text);
			if (text != pressed) return false;
			pressed = null;
			return true;
		}
		public static void Label(string text, params GUILayoutOption[] options) { drawing.Add(text); }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
		public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
		{
			func(id);
			return screenRect;
		}
	}
}
