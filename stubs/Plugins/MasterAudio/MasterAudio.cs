// Stand-in for Master Audio (DarkTonic.MasterAudio): buses, volumes and created variations keep their values; no sound
// is ever played, so every PlaySound* call gives null (nothing played) and no group info is found.
namespace DarkTonic.MasterAudio
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public class GroupBus
	{
		public string busName;
		public float volume = 1;
	}

	/// <summary>
	/// A custom event group, as listed by an ICustomEventReceiver.
	/// </summary>
	public class AudioEventGroup
	{
	}

	public class PlaySoundResult
	{
		public SoundGroupVariation ActingVariation;
	}

	public class SoundGroupVariation : MonoBehaviour
	{
		public delegate void SoundFinishedEventHandler();

		public event SoundFinishedEventHandler SoundFinished;

		public float fadeInTime;
		float adjustedVolume = 1;

		public AudioSource VarAudio
		{
			get { return GetComponent<AudioSource>(); }
		}

		public bool IsPlaying
		{
			// Always false in this stub, since no variation ever plays; in Master Audio it follows
			// whether the variation's AudioSource is playing.
			get { return false; }
		}

		public void Stop(bool stopEndDetection = false)
		{
		}

		public void FadeOutNow()
		{
		}

		public void FadeToVolume(float newVolume, float fadeTime)
		{
		}

		public void AdjustVolume(float volumePercentage)
		{
			adjustedVolume = volumePercentage;
		}

		public float GetAdjustedVolume()
		{
			return adjustedVolume;
		}
	}

	public class MasterAudio : MonoBehaviour
	{
		public class AudioGroupInfo
		{
		}

		static readonly Dictionary<string, GroupBus> buses = new Dictionary<string, GroupBus>();
		static readonly Dictionary<string, List<string>> variations = new Dictionary<string, List<string>>();

		public static float MasterVolumeLevel { get; set; } = 1;

		public static GroupBus GrabBusByName(string busName)
		{
			GroupBus bus;
			if (!buses.TryGetValue(busName, out bus))
			{
				bus = new GroupBus { busName = busName };
				buses.Add(busName, bus);
			}
			return bus;
		}

		public static void SetBusVolume(GroupBus bus, float newVolume)
		{
			bus.volume = newVolume;
		}

		public static void StopBus(string busName)
		{
		}

		public static AudioGroupInfo GetGroupInfo(string soundGroupName)
		{
			// Always null here, so no group is ever found, whereas Master Audio gives the info of
			// a group that exists.
			return null;
		}

		public static bool HasVariation(string soundGroupName, string variationName)
		{
			List<string> names;
			return variations.TryGetValue(soundGroupName, out names) && names.Contains(variationName);
		}

		/// <summary>
		/// Only the variation name is recorded here; the clip, volume and pitch are ignored, unlike
		/// Master Audio, which builds a playable variation from the clip.
		/// </summary>
		public static void CreateGroupVariationFromClip(string soundGroupName, AudioClip clip, string variationName, float volume, int pitch)
		{
			List<string> names;
			if (!variations.TryGetValue(soundGroupName, out names))
			{
				names = new List<string>();
				variations.Add(soundGroupName, names);
			}
			if (!names.Contains(variationName))
				names.Add(variationName);
		}

		public static PlaySoundResult PlaySound(string sType)
		{
			return null;
		}

		public static PlaySoundResult PlaySound3DAtVector3(string sType, Vector3 sourcePosition)
		{
			return null;
		}

		public static PlaySoundResult PlaySound3DAtTransform(string sType, Transform sourceTrans)
		{
			return null;
		}

		public static PlaySoundResult PlaySound3DFollowTransform(string sType, Transform sourceTrans, float volumePercentage, float? pitch, float delaySoundTime, string variationName)
		{
			return null;
		}

		public static bool PlaySound3DAndForget(string sType, Transform sourceTrans)
		{
			return false;
		}
	}

	/// <summary>
	/// Bus volumes the player set, kept for the session.
	/// </summary>
	public static class PersistentAudioSettings
	{
		static readonly Dictionary<string, float> busVolumes = new Dictionary<string, float>();

		public static float? GetBusVolume(string busName)
		{
			float volume;
			return busVolumes.TryGetValue(busName, out volume) ? volume : (float?)null;
		}

		public static void SetBusVolume(string busName, float vol)
		{
			busVolumes[busName] = vol;
		}
	}
}
