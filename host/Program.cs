// The host: what Unity's player does for the game. It builds the first scene (one object with StartUp)
// and runs the player loop at the game's frame rate until the game quits, or for the frames ("600")
// or seconds ("10s") given on the command line. Another first argument names a Resources prefab to run
// as the scene instead, e.g. "ListScrollerExample 5s" for the ListScroller's own example.
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

static class Program
{
	static int Main(string[] args)
	{
		int frames = int.MaxValue;
		string scene = null;
		if (args.Length > 0 && !char.IsDigit(args[0][0]))
		{
			scene = args[0];
			args = args[1..];
		}
		if (args.Length > 0)
		{
			var arg = args[0];
			frames = arg.EndsWith("s") ? (int)Math.Ceiling(float.Parse(arg.TrimEnd('s')) / Time.fixedDeltaTime) : int.Parse(arg);
		}
		// The game's server stand-in, on 127.0.0.1, as ServerCommManager's setting names it.
		using var server = new GameServer.Server().Start();
		// which the ads' mediation tells of the ads watched to their end
		AetherAndroid.AetherNative.AdWatched = server.AdRewarded;
		// and its team server, at RPCManager's port
		using var teams = server.TeamServerFor().Start(4198);
		if (scene != null)
			UnityEngine.Object.Instantiate(Resources.Load<GameObject>(scene));
		else
		{
			// The first scene, "init", which the game loads again to start over.
			Application.levels["init"] = () =>
			{
				var first = new GameObject("StartUp");
				first.AddComponent<ServerCommManager>();
				ServerCommManager.SetServerURL(server.Url);
				first.AddComponent<StartUp>();
			};
			Application.levels["init"]();
		}
		var clock = Stopwatch.StartNew();
		for (int i = 0; i < frames && !Application.quitting; i++)
		{
			PlayerLoop.Frame();
			var wait = TimeSpan.FromSeconds(Time.unscaledTime) - clock.Elapsed;
			if (wait > TimeSpan.Zero) Thread.Sleep(wait);
		}
		Console.WriteLine("Host stopped after " + Time.frameCount + " frames, " + Time.time.ToString("F2") + " s of game time.");
		return 0;
	}
}
