// Stand-in for UnityEngine's audio: AudioClip is a blank placeholder (its name and length), AudioSource
// holds its settings and records what it is asked to play, AudioListener only marks the listening object.
// No sound is output.
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class AudioClip : Object
	{
		internal AudioClip() { }
		// A blank clip of that name and length (as the prefabs' { "clip": ... } makes; tests make them too).
		public AudioClip(string name, float length) { this.name = name; this.length = length; }
		// The length in seconds; 0 when the clip's data is not known.
		public float length { get; internal set; }
	}

	public partial class AudioSource : Behaviour
	{
		float startedAt;
		bool playing;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public bool ignoreListenerVolume { get; set; }
		// Every clip that this source was asked to play, in order.
		public readonly List<AudioClip> played = new List<AudioClip>();

		// How far into the clip the source is, by the game clock.
		float time { get { return playing ? Time.time - startedAt : 0f; } }

		// A clip of known length ends by itself unless it loops; a clip of unknown length plays until stopped.
		public bool isPlaying
		{
			get
			{
				if (!playing) return false;
				if (loop || clip == null || clip.length <= 0f) return true;
				return time < clip.length;
			}
		}

		public void Play()
		{
			playing = true;
			startedAt = Time.time;
			if (clip != null) played.Add(clip);
		}
		public void Stop() { playing = false; }
	}

	public partial class AudioListener : Behaviour { }
}
