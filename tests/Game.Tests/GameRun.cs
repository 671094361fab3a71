// Runs the game as the host does: the game server stand-in on 127.0.0.1 (told of the ads watched), a fresh data folder
// and PlayerPrefs, and the first scene (ServerCommManager pointed at the server, then StartUp). Keeps the console lines it prints.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Game.Tests
{
	public sealed class GameRun : IDisposable
	{
		public readonly GameServer.Server Server;
		public readonly string DataPath;
		public readonly List<string> Log = new List<string>();

		public GameRun()
		{
			Server = new GameServer.Server().Start();
			AetherAndroid.AetherNative.AdWatched = Server.AdRewarded;
			DataPath = Path.Combine(Path.GetTempPath(), "minilegend-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(DataPath);
			Application.persistentDataPath = DataPath;
			PlayerPrefs.Reload();
			// A new start of the program: AdManager's static state as a fresh process has it.
			typeof(AdManager).GetField("mediationReady", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			typeof(AdManager).GetField("UID", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			// ... and the race menu's (the race group it showed last).
			typeof(RaceMenuGroupAction).GetField("currentRaceGroup", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, RaceMode.NULL);
			// ... and the page submissions' (a page action that an earlier run left entered still listens to them).
			foreach (var f in typeof(ChangePanelSubmission).GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
				if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(null, f.FieldType == typeof(HashSet<string>) ? new HashSet<string>() : null);
			Application.logMessageReceived += OnLog;
		}

		void OnLog(string text, string stack, LogType type) { lock (Log) Log.Add(text); }

		public bool Logged(string part) { lock (Log) return Log.Any(l => l.Contains(part)); }

		// The first scene: the server setting, then StartUp.
		public void Start()
		{
			Application.levels["init"] = () =>
			{
				var scene = new GameObject("StartUp");
				scene.AddComponent<ServerCommManager>();
				ServerCommManager.SetServerURL(Server.Url);
				scene.AddComponent<StartUp>();
			};
			Application.levels["init"]();
		}

		// Starts the game and runs it until the game data is loaded and checked ("Game data loaded"), or refused.
		public bool Boot()
		{
			Start();
			RunUntil(() => Logged("Game data loaded") || Logged("Game data failed") || Logged("DLC failed"));
			return Logged("Game data loaded");
		}

		// Runs frames until the condition holds, giving the server's answers time to arrive (at most 60 s).
		public static bool RunUntil(Func<bool> condition)
		{
			var clock = System.Diagnostics.Stopwatch.StartNew();
			while (!condition())
			{
				if (clock.Elapsed.TotalSeconds > 60) return false;
				PlayerLoop.Frame();
				System.Threading.Thread.Sleep(1);
			}
			return true;
		}

		// Runs until the condition holds; else fails with the page state and the exceptions the game logged.
		public void Until(Func<bool> condition)
		{
			if (RunUntil(condition)) return;
			string log;
			lock (Log) log = string.Join("\n", Log.Where(l => l.Contains("Exception")).Select(l => string.Join("\n", l.Split('\n').Take(6))).Distinct());
			var ui = MainUIController.Instance;
			Xunit.Assert.Fail("Still in " + (ui != null && ui.UIFsm != null ? ui.UIFsm.ActiveStateName : "no UI") + "; logged:\n" + log);
		}

		// The main page's own messages (the home screen ad's reward, the daily bonus, offers) come as their answers
		// arrive: puts each away, until none has come for half a second.
		public static void PutAwayHomeScreenMessages()
		{
			var quiet = System.Diagnostics.Stopwatch.StartNew();
			while (quiet.Elapsed.TotalSeconds < 0.5)
			{
				PlayerLoop.Frame();
				System.Threading.Thread.Sleep(1);
				if (PopupController.IsShowingPopup) { PopupController.RemoveTopPopup(); PlayerLoop.RunFrames(10); quiet.Restart(); }
			}
		}

		public void Dispose()
		{
			Application.logMessageReceived -= OnLog;
			AetherAndroid.AetherNative.AdWatched = null;
			Server.Dispose();
			try { Directory.Delete(DataPath, true); } catch (IOException) { }
		}
	}
}
