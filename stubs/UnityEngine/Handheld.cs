// Stand-in for UnityEngine's Handheld: there is no screen to play a film on, so a film "plays" by being recorded.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }
	public enum FullScreenMovieScalingMode { None, AspectFit, AspectFill, Fill }

	public static class Handheld
	{
		// The films asked for, in order.
		public static readonly List<string> playedMovies = new List<string>();
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
		{
			playedMovies.Add(path);
			return true;
		}
	}
}
