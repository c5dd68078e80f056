// Stand-in for the Unity engine (AudioSource, AudioClip, AudioListener): they keep their clips and settings
// and play no sound. A source counts as playing from Play until its clip's length has passed (at once for a
// clip of no length), or until Stop; a looping source plays until stopped.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	public sealed class AudioSource : Behaviour
	{
		bool playing;
		bool paused;
		float startedAt;
		float pausedAt;

		public AudioClip clip { get; set; }

		public float volume { get; set; } = 1f;

		public bool loop { get; set; }

		public float dopplerLevel { get; set; } = 1f;

		public float time
		{
			get
			{
				if (!playing || clip == null || clip.length <= 0f)
				{
					return 0f;
				}
				float t = (paused ? pausedAt : Time.unscaledTime) - startedAt;
				return loop ? t % clip.length : Mathf.Min(t, clip.length);
			}
			set { startedAt = Time.unscaledTime - value; }
		}

		public bool isPlaying
		{
			get { return playing && !paused && clip != null && (loop || Time.unscaledTime - startedAt < clip.length); }
		}

		public void Play()
		{
			playing = true;
			paused = false;
			startedAt = Time.unscaledTime;
		}

		public void Stop()
		{
			playing = false;
			paused = false;
		}

		public void Pause()
		{
			if (playing && !paused)
			{
				paused = true;
				pausedAt = Time.unscaledTime;
			}
		}

		public void UnPause()
		{
			if (paused)
			{
				paused = false;
				startedAt += Time.unscaledTime - pausedAt;
			}
		}

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
		{
		}
	}

	public sealed class AudioListener : Behaviour
	{
	}
}
