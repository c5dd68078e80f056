/*
 * Static entry point for game audio built on MasterAudio, backed by one enabled instance that also
 * creates the VolumeManager and MusicManager on its object. Volume getters and ducking forward to
 * VolumeManager and fall back to 0.5 or do nothing without it; camera registration forwards to
 * MusicManager. A looped sound may have intro and extro groups. The loop starts silent behind its
 * "_intro" sound and fades in over the intro's length. Stopping the loop plays its "_extro" sound
 * and fades out over that length, or over Config.LoopFadeTime if there is no extro. Four pending
 * lists hold these fades, and EvilUpdate advances them every frame on unscaled time.
 */
using Seltalia.Shared;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

namespace Seltalia.Client
{
	// Attribute used to make string fields in components display a pop-up menu
	// with possible string values.
	public class SoundAttribute : PropertyAttribute
	{
		/// <summary>
		/// Stays at its default value when the parameterless constructor is used.
		/// </summary>
		public LoopAllowEn Loop;
		
		public SoundAttribute()
		{
		}
		
		public SoundAttribute(LoopAllowEn loop)
		{
			this.Loop = loop;
		}
	}
	
	public class SoundManager : EvilBehaviour, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate
	{
		public static SoundManager instance;

		private VolumeManager volumeManager;
		private MusicManager musicManager;
		
		/// <summary>
		/// Null when no SoundManager instance is enabled.
		/// </summary>
		public static MusicManager MusicManager
		{
			get
			{
				return (instance == null) ? null : instance.musicManager;
			}
		}

		public static void RegisterCamera(GodsCamera godsCamera)
		{
            // Calls made outside play mode do nothing.
            if (!Application.isPlaying)
            {
                return;
            }

			Assert(godsCamera, instance != null, "SoundManager not initialized");
			
			if (instance == null || instance.musicManager == null)
			{
				return;
			}
			
			instance.musicManager.RegisterCamera(godsCamera);
		}
		
		public static void UnRegisterCamera(GodsCamera godsCamera)
		{
            if (!Application.isPlaying)
            {
                return;
            }

			if (instance == null || instance.musicManager == null)
			{
				return;
			}
			
			instance.musicManager.UnRegisterCamera(godsCamera);
		}
		
		public static void OptionsTabVolumesChanged()
		{
			if (instance == null || instance.volumeManager == null)
			{
				return;
			}
			
			// Makes VolumeManager reapply volumes after the options tab changes them, using the
			// same path as a config reload.
			instance.volumeManager.OnAfterConfigReload();
		}
		
		public static float GetMusicVolume ()
		{
			Assert(instance != null, "SoundManager not initialized");
			if (instance == null || instance.volumeManager == null)
			{
				// 0.5 is the fallback volume when no VolumeManager is available; the dialog and 3D
				// getters below use the same fallback.
				return 0.5f;
			}
			
			return instance.volumeManager.GetMusicVolume();
		}
		
		public static float GetSoundFx3DVolume ()
		{
			Assert(instance != null, "SoundManager not initialized");
			if (instance == null || instance.volumeManager == null)
			{
				return 0.5f;
			}
			
			return instance.volumeManager.GetSoundFx3DVolume();
		}
		
		public static float GetDialogVolume ()
		{
			Assert(instance != null, "SoundManager not initialized");
			if (instance == null || instance.volumeManager == null)
			{
				return 0.5f;
			}
			
			return instance.volumeManager.GetDialogVolume();
		}
		
		public static void StartDuck (float length)
		{
			Assert(instance != null, "SoundManager not initialized");
			if (instance == null || instance.volumeManager == null)
			{
				return;
			}
			
			instance.volumeManager.StartDuck(length);
		}

		void IEvilUpdate.EvilUpdate()
		{
			// This is done here, because PositionableSound uses its own time.
			// Because PositionableSound is static we don't have anything to run updates on.
			// MA uses FixedUpdate for timestamps, and that resets at loading levels. So we use realtime.
			
			for (int i = 0; i < this.soundsFadingIn.Count; i++)
			{
				SoundFade s = this.soundsFadingIn[i];

				float currentVolume = s.sound.ActingVariation.GetAdjustedVolume();
				// Fades are linear, starting from the current adjusted volume. For example, a 2 s
				// intro at 60 frames per second adds about 0.0083 a frame and reaches 1 after 2 s.
				currentVolume += Time.unscaledDeltaTime / s.time;

				if (currentVolume < 1f)
				{
					s.sound.ActingVariation.AdjustVolume(currentVolume);
				}
				else
				{
					s.sound.ActingVariation.AdjustVolume(1f);
					// Reaching full volume ends the fade. The i-- makes the loop recheck this
					// slot, which now holds a different entry.
					this.soundsFadingIn.RemoveAtUnsorted(i);
					i--;
				}
			}

			for (int i = 0; i < this.soundsFadingOut.Count; i++)
			{
				SoundFade s = this.soundsFadingOut[i];
				
				float currentVolume = s.sound.ActingVariation.GetAdjustedVolume();
				currentVolume -= Time.unscaledDeltaTime / s.time;
				
				if (currentVolume > 0f)
				{
					s.sound.ActingVariation.AdjustVolume(currentVolume);
				}
				else
				{
					// At zero the loop is stopped, not just muted.
					s.sound.ActingVariation.Stop(false);
					this.soundsFadingOut.RemoveAtUnsorted(i);

					i--;
				}
			}

			for (int i = 0; i < this.soundsFadingIntro.Count; i++)
			{
				SoundFadeIntro s = this.soundsFadingIntro[i];

				float t;
				// The entry stays queued until the intro's clip length is known, then becomes a
				// linear fade-in lasting that long.
				if (GetFadeIntroExtroTime(s.intro, out t))
				{
					this.soundsFadingIn.Add(new SoundFade() { sound = s.sound, time = t });
					this.soundsFadingIntro.RemoveAtUnsorted(i);
					i--;
				}
			}
			
			for (int i = 0; i < this.soundsFadingExtro.Count; i++)
			{
				SoundFadeExtro s = this.soundsFadingExtro[i];
				
				float t;
				if (GetFadeIntroExtroTime(s.extro, out t))
				{
					// Extros work the same way, becoming a fade-out that lasts the extro's length.
					this.soundsFadingOut.Add(new SoundFade() { sound = s.sound, time = t });
					this.soundsFadingExtro.RemoveAtUnsorted(i);
					i--;
				}
			}
		}

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();

			Assert(instance == null, "You cannot create SoundManager twice!");
			instance = this;

			// Both helpers live on this GameObject and are added here if missing.
			this.volumeManager = this.GetOrAddComponent<VolumeManager>();
			this.musicManager = this.GetOrAddComponent<MusicManager>();
		}

		protected override void OnEvilDisable()
		{
			Assert(instance == this, "SoundManager.instance set but it's not us. Did you create it twice?");
			instance = null;
			
			base.OnEvilDisable();
		}

		/// <summary>
		/// Pending fade work consumed by EvilUpdate: linear fades in and out, plus loops waiting
		/// for an intro or extro clip before their fade length is known.
		/// </summary>
		private List<SoundFade> soundsFadingIn = new List<SoundFade>();
		private List<SoundFade> soundsFadingOut = new List<SoundFade>();
		private List<SoundFadeIntro> soundsFadingIntro = new List<SoundFadeIntro>();
		private List<SoundFadeExtro> soundsFadingExtro = new List<SoundFadeExtro>();

		private struct SoundFade
		{
			public PlaySoundResult sound;
			public float time;
		}

		private struct SoundFadeIntro
		{
			public PlaySoundResult sound;
			public PlaySoundResult intro;
		}

		private struct SoundFadeExtro
		{
			public PlaySoundResult sound;
			public PlaySoundResult extro;
		}

		/// <summary>
		/// Gives the fade length in seconds as the full clip length of the intro or extro. If the
		/// intro or extro is no longer playing, it returns 0.5 s at once. False means the clip is
		/// not available yet, so the caller retries next frame.
		/// </summary>
		private bool GetFadeIntroExtroTime(PlaySoundResult sound, out float fade)
		{
			if (!sound.ActingVariation.IsPlaying)
			{
				fade = 0.5f; // should never happen
				return true;
			}

			AudioClip clip = sound.ActingVariation.VarAudio.clip;
			if (clip != null)
			{
				fade = clip.length;
				return true;
			}

			fade = 0f;
			return false;
		}
		
		[RPCTarget(true)]
		public static PlaySoundResult PlaySound(GameObject go, string name, bool isLooped = false)
		{
            if (!Application.isPlaying)
            { 
                return null;
            }

	        if (string.IsNullOrEmpty(name))
	        {
				return null;
	        }
		
			if (instance == null)
			{
				return null; // We're not sure if this can happen, since all sounds originate from ourselves. If we can prove it cannot happen we can move the check out and it won't be optimized away by the compiler.
			}
			
			return instance.PlaySoundInternal(go, name, isLooped);
		}
		
		public static PlaySoundResult PlaySoundAt(Vector3 position, string name, bool isLooped = false)
		{
            if (!Application.isPlaying)
            { 
                return null;
            }

	        if (string.IsNullOrEmpty(name))
	        {
				return null;
	        }
		
			if (instance == null)
			{
				return null; // We're not sure if this can happen, since all sounds originate from ourselves. If we can prove it cannot happen we can move the check out and it won't be optimized away by the compiler.
			}
			
			return instance.PlaySoundInternal(position, name, isLooped);
		}
		
		private PlaySoundResult PlaySoundInternal(GameObject go, string name, bool isLooped = false)
		{
			// Without a GameObject the sound plays at the world origin.
			return PlaySoundInternal(go != null ? go.transform.position : Vector3.zero, name, isLooped);
		}
		
		private PlaySoundResult PlaySoundInternal(Vector3 position, string name, bool isLooped = false)
		{
			SoundInfo ("PlaySoundInternal: {0} at pos {1} {2}", name, position, isLooped ? "(looped)" : string.Empty);

			PlaySoundResult introSound = null;
			if (isLooped)
			{
				// For example, a looped "fire" looks for a group named "fire_intro".
				string introName = name + "_intro";
				if (MasterAudio.GetGroupInfo(introName) != null)
				{
					introSound = MasterAudio.PlaySound3DAtVector3(introName, position);
				}
			}

			// The intro and the loop start in the same frame at the same position.
			PlaySoundResult soundResult = MasterAudio.PlaySound3DAtVector3(name, position);
			if (soundResult != null && introSound != null)
			{
				if (isLooped)
				{
					// The loop is silenced so the intro is heard first; it fades in from 0 once
					// the intro's length is known.
					soundResult.ActingVariation.AdjustVolume(0f);

					soundsFadingIntro.Add(new SoundFadeIntro()
					{
						sound = soundResult,
						intro = introSound
					});
				}
			}

			return soundResult;
		}
		
		public static void StopSound(PlaySoundResult sound)
		{
			if (instance == null)
			{
				return;
			}
			
			instance.StopSoundInternal(sound);
		}

		/// <summary>
		/// Both plain fade-outs and loops waiting on an extro count as stopping.
		/// </summary>
		private bool IsFadingOut(PlaySoundResult sound)
		{
			for (int i = 0; i < soundsFadingOut.Count; i++)
			{
				if (soundsFadingOut[i].sound == sound)
				{
					return true;
				}
			}

			for (int i = 0; i < soundsFadingExtro.Count; i++)
			{
				if (soundsFadingExtro[i].sound == sound)
				{
					return true;
				}
			}

			return false;
		}
		
		void StopSoundInternal(PlaySoundResult sound)
		{
			Assert (sound != null, "StopLoopedSound() arugment is null");
			if (sound == null || sound.ActingVariation == null || sound.ActingVariation.VarAudio == null)
			{
				return;
			}
			
			string groupName = sound.ActingVariation.name;
			bool groupLooped = sound.ActingVariation.VarAudio.loop;

			SoundInfo ("StopSoundInternal: {0} {1}", groupName, groupLooped ? "(looped)" : string.Empty);
			Assert (!IsFadingOut(sound), "We're already stopping sound: {0}", groupName);
		
			if (groupLooped)
			{
				// Pending fade-ins are dropped so they cannot raise the volume again while the
				// loop fades out.
				soundsFadingIn.RemoveAll(f => f.sound == sound);
				soundsFadingIntro.RemoveAll(f => f.sound == sound);

				// A second stop on a sound that is already fading out does nothing.
				if (!IsFadingOut(sound))
				{
					string extroName = groupName + "_extro";
					PlaySoundResult extro = null;
					if (MasterAudio.GetGroupInfo(extroName) != null)
					{
						// The extro plays where the loop's acting variation sits.
						extro = MasterAudio.PlaySound3DAtVector3(extroName, sound.ActingVariation.transform.position);
					}

					if (extro == null)
					{
						// Without an extro group, the loop fades out over Config.LoopFadeTime.
						soundsFadingOut.Add(new SoundFade()
						{
							sound = sound,
							time = Config.LoopFadeTime
						});
					}
					else
					{
						soundsFadingExtro.Add(new SoundFadeExtro()
						{
							sound = sound,
							extro = extro
						});
					}
				}
			}
			else
			{
				// Non-looped sounds stop immediately, with no fade.
				sound.ActingVariation.Stop(false);
			}
		}

		EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
		{
			get
			{
				return _Debug_Updater;
			}
			set
			{
				_Debug_Updater = value;
			}
		}
	}
}
