// Stand-in for UnityEngine's audio: AudioClip is a blank placeholder (its name and length), AudioSource
// holds its settings and records what it is asked to play, AudioListener holds the volume. No sound is output.
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class AudioClip : Object
	{
		public AudioClip() { }
		public AudioClip(string name, float length) { this.name = name; this.length = length; }
		// The length in seconds; 0 when the clip's data is not known.
		public float length { get; internal set; }
		public int frequency { get; internal set; } = 44100;
		public int channels { get; internal set; } = 1;
		public int samples { get { return (int)(length * frequency); } }
	}

	public partial class AudioSource : Behaviour
	{
		float startedAt;
		bool playing, paused;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public bool ignoreListenerVolume { get; set; }
		public float spatialBlend { get; set; }
		// Every clip that this source was asked to play, in order (Play and PlayOneShot).
		public readonly List<AudioClip> played = new List<AudioClip>();

		// How far into the clip the source is, by the game clock.
		public float time
		{
			get { return playing ? (paused ? pausedAt : (Time.time - startedAt) * Mathf.Abs(pitch)) : 0f; }
			set { startedAt = Time.time - value / Mathf.Max(Mathf.Abs(pitch), 0.0001f); pausedAt = value; }
		}
		float pausedAt;

		// A clip of known length ends by itself unless it loops; a clip of unknown length plays until stopped.
		public bool isPlaying
		{
			get
			{
				if (!playing || paused) return false;
				if (loop || clip == null || clip.length <= 0f) return true;
				return time < clip.length;
			}
		}

		public void Play() { Play(0f); }
		public void PlayDelayed(float delay) { Play(delay); }
		void Play(float delay)
		{
			playing = true; paused = false;
			startedAt = Time.time + delay;
			if (clip != null) played.Add(clip);
		}
		public void PlayOneShot(AudioClip oneShot) { PlayOneShot(oneShot, 1f); }
		public void PlayOneShot(AudioClip oneShot, float volumeScale) { if (oneShot != null) played.Add(oneShot); }
		public void Stop() { playing = false; paused = false; }
		public void Pause() { if (playing && !paused) { pausedAt = time; paused = true; } }
		public void UnPause() { if (paused) { paused = false; startedAt = Time.time - pausedAt / Mathf.Max(Mathf.Abs(pitch), 0.0001f); } }
	}

	public partial class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}
}
