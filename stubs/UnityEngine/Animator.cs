// Stand-in for UnityEngine's Animator: there are no clips to play, so it holds its speed and records the state
// it is asked to play.

namespace UnityEngine
{
	public partial class Animator : Behaviour
	{
		public float speed { get; set; } = 1f;
		// The state last asked for by Play.
		public string playingState { get; private set; }

		public void Play(string stateName) { playingState = stateName; }
	}
}
