// The host: what Unity's player does for the game. It builds the first scene (one object with StartUp)
// and runs the player loop at the game's frame rate until the game quits, or for the frames ("600")
// or seconds ("10s") given on the command line.
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

static class Program
{
	static int Main(string[] args)
	{
		int frames = int.MaxValue;
		if (args.Length > 0)
		{
			var arg = args[0];
			frames = arg.EndsWith("s") ? (int)Math.Ceiling(float.Parse(arg.TrimEnd('s')) / Time.fixedDeltaTime) : int.Parse(arg);
		}
		new GameObject("StartUp").AddComponent<StartUp>();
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
