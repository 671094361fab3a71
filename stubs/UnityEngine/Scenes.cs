// Stand-in for UnityEngine's level loading (Application.LoadLevel). No scene file is written: a level is the
// code that a host registers under the level's name. A load happens at the start of the next frame: every root
// object not kept by DontDestroyOnLoad is destroyed, then the level's code (if any) builds the new level.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static partial class Application
	{
		// The code that builds each level, by name (the host registers these).
		public static readonly Dictionary<string, Action> levels = new Dictionary<string, Action>();
		public static string loadedLevelName { get; private set; } = "";

		// No level loaded yet (the levels the host registered stay): a new start.
		internal static void ResetLevels() { loadedLevelName = ""; }

		public static void LoadLevel(string name)
		{
			PlayerLoop.Post(() =>
			{
				foreach (var go in GameObject.all.ToArray())
					if (go.transform.parent == null && !go.keptOnLoad) go.DoDestroy();
				loadedLevelName = name;
				if (levels.TryGetValue(name, out var build)) build();
				else Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
			});
		}
	}
}
