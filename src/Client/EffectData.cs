/*
 * Returns the serialized audio clip arrays for the step or dig effect, and an empty array for any
 * other value.
 */
using UnityEngine;

namespace Seltalia.Client {
	public class EffectData : MonoBehaviour {

		public enum EffectAudioType {
			step,
			dig
		};

		public AudioClip[] stepSounds;
		public AudioClip[] digSounds;

		public AudioClip[] GetAudioVariations( EffectAudioType type )
		{
			switch( type )
			{
			case EffectAudioType.step:
				return stepSounds;
			case EffectAudioType.dig:
				return digSounds;
			default:
				return new AudioClip[]{ };
			}
		}
	}

}
