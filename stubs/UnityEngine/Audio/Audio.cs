// Stand-in for the Unity engine (AudioSource, AudioClip, AudioListener): they keep their clips and settings
// and play no sound; a source counts as playing from Play until Stop.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length { get; set; }

		public int samples { get; set; }

		public int channels { get; set; } = 1;
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }

		public float volume { get; set; } = 1f;

		public float pitch { get; set; } = 1f;

		public bool loop { get; set; }

		public float time { get; set; }

		public float dopplerLevel { get; set; } = 1f;

		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = clip != null;
		}

		public void Stop()
		{
			isPlaying = false;
			time = 0f;
		}

		public void Pause()
		{
			isPlaying = false;
		}

		public void UnPause()
		{
			isPlaying = clip != null;
		}

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
		{
		}
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;

		public static bool pause { get; set; }
	}
}
