/*
 * Picks background music from the god camera's mode and the owner of the viewed terrain, and
 * crossfades between tracks. SoundManager creates this component and forwards camera registration
 * to it. OnCameraModeChanged either switches tracks at once or starts a countdown that EvilUpdate
 * completes. PlayMusic keeps at most two tracks, a rising current one and a fading previous one,
 * and UpdateCrossfade shifts volume between them each frame. New tracks can be synced to the
 * global unscaled clock so a song continues at the same point across scenes.
 */
using UnityEngine;
using System.Collections.Generic;

using DarkTonic.MasterAudio;
using Seltalia.Shared;

namespace Seltalia.Client
{
	public class MusicManager : EvilBehaviour, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate
	{
		private PlaySoundResult currentMusic;
		private PlaySoundResult lastMusic;
		/// <summary>
		/// Runs from 1 down to 0. The current track's volume is 1 minus this value, and the
		/// previous track's volume is this value.
		/// </summary>
		private float crossFade;
		
		/// <summary>
		/// Unscaled time at which the pending switch to changeModeTo fires; 0 means no switch is
		/// pending.
		/// </summary>
		private float changeModeAtTime;
		private GodsCamera.CameraStatus changeModeTo;
		private GodsCamera.CameraStatus currentMode;
		private OwnerEn currentOwner;

		public bool AllowSwitchMusic; // Checked by the Evil Modifier kickstarter reward.
		
		/// <summary>
		/// Tracks whose play position can only be set once their clip is available.
		/// </summary>
		private List<PlaySoundResult> postponedGlobalStartTime = new List<PlaySoundResult>();
	
		void IEvilUpdate.EvilUpdate()
		{
			// Set the start time of newly started songs to the global time of game.
			// We had problems where the music from single player didn't continue in multi player when not using this.
			// The main issue is that the AudioListener is different there
			for (int i=0; i<this.postponedGlobalStartTime.Count; ++i)
			{
				var sound = this.postponedGlobalStartTime[i];
				var clip = sound.ActingVariation.VarAudio.clip;
				if (clip != null)
				{
					// For example, at unscaled time 250 s with a 120 s clip, playback jumps to 10
					// s.
					sound.ActingVariation.VarAudio.time = Time.unscaledTime % clip.length;
					// Removing at i shifts later entries down, so i is decremented to revisit the
					// same slot.
					this.postponedGlobalStartTime.RemoveAt(i);
					--i;
				}
			}
			
			if (this.crossFade > 0.0f)
			{
				this.UpdateCrossfade();
			}
			
			if (this.AllowSwitchMusic)
			{
				if (this.changeModeAtTime > 0.0f && Time.unscaledTime >= this.changeModeAtTime)
				{
					this.changeModeAtTime = 0f;
					
					// The owner is read at switch time, not when the camera event arrived.
					OwnerEn owner = OwnerClient.Get(GodsCamera.instance.CurrentTerrain);
					string musicName = GetDesiredMusic(this.changeModeTo, owner);
					
					this.currentMode = this.changeModeTo;
					this.currentOwner = owner;
					
					this.PlayMusic(musicName);
				}
			}
			else if (this.changeModeAtTime > 0.0f)
			{
				// While switching is not allowed, a pending switch keeps being pushed a full delay
				// into the future. It therefore fires only MusicGoodEvilChangeDelay seconds after
				// switching becomes allowed.
				this.changeModeAtTime = Time.unscaledTime + Config.MusicGoodEvilChangeDelay;
			}
		}
		
		public void RegisterCamera (GodsCamera godsCamera)
		{
			godsCamera.OnModeChanged += OnCameraModeChanged;
		}
		
		public void UnRegisterCamera (GodsCamera godsCamera)
		{
			godsCamera.OnModeChanged -= OnCameraModeChanged;

            // Losing the camera returns the music to the main theme.
            PlayMainTheme();
		}
	
		protected override void EvilStart ()
		{
			base.EvilStart ();
			
			PlayMainTheme();
		}
		
		private void OnLevelWasLoaded (int level)
		{
			// Stop dialog sound effects again
			MasterAudio.StopBus("2D-BUS");
			MasterAudio.StopBus("3D-BUS");
		}
		
		public void PlayMainTheme ()
		{
			// The main theme starts from its beginning rather than following the global clock.
			this.ForcePlayMusic("Maintheme", false);
		}
		
		public void ForcePlayMusic (string name, bool useGlobalStartTime = true)
		{
			// Resetting the modes to Invalid makes the next camera event count as a real change
			// rather than an outside-to-outside countdown.
			this.changeModeAtTime = 0f;
			this.changeModeTo = GodsCamera.CameraStatus.Invalid;
			this.currentMode = GodsCamera.CameraStatus.Invalid;
			
			this.PlayMusic(name, useGlobalStartTime);
		}
		
		private void PlayMusic (string name, bool useGlobalStartTime = true)
		{
			if (this.currentMusic != null && this.currentMusic.ActingVariation != null && name == this.currentMusic.ActingVariation.name)
			{
				// Already playing, no need to do anything
				return;
			}
			
			// Stop last if there's two.
			if (this.lastMusic != null && this.lastMusic.ActingVariation != null)
			{
				// A previous track that is still fading is cut at once, so no more than two tracks
				// play together.
				this.lastMusic.ActingVariation.Stop(false);
			}
			
			// Scroll over
			this.lastMusic = this.currentMusic;
			this.crossFade = 1.0f;
			
			// A null name, which comes from a mode with no mapping, fades the current track out to
			// silence.
			if (string.IsNullOrEmpty(name))
			{
				this.currentMusic = null;
			}
			else
			{
				this.currentMusic = MasterAudio.PlaySound(name);
				
				if (this.currentMusic != null)
				{
					// Because crossFade was just set to 1, the new track starts silent and rises
					// over Config.MusicFadeTime.
					this.currentMusic.ActingVariation.AdjustVolume(1f - this.crossFade);
					
					if (useGlobalStartTime)
					{
						this.postponedGlobalStartTime.Add(this.currentMusic);
					}
				}
			}
		}
		
		private string GetDesiredMusic (GodsCamera.CameraStatus mode, OwnerEn owner)
		{
			if (mode == GodsCamera.CameraStatus.OutsideEvil)
			{
				return "OutsideEvil"+PlayerStatsClient.Instance.CurrentFaction;
			}
			if (mode == GodsCamera.CameraStatus.OutsideGood)
			{
				return "Outside"; // Is same for all factions.
			}
			if (mode == GodsCamera.CameraStatus.DungeonMine)
			{
				return "Dungeon"+PlayerStatsClient.Instance.CurrentFaction;
			}
			if (mode == GodsCamera.CameraStatus.DungeonNotMine)
			{
				// For example, a dungeon owned by a human gives "DungeonEnemy"; any other owner
				// gives "DungeonNeutral".
				return "Dungeon"+(owner.IsHuman() ? "Enemy" : "Neutral");
			}

			return null;
		}
		
		private bool IsOutside (GodsCamera.CameraStatus mode)
		{
			return mode == GodsCamera.CameraStatus.OutsideEvil || mode == GodsCamera.CameraStatus.OutsideGood;
		}
		
		private void OnCameraModeChanged (GodsCamera.CameraStatus mode, OwnerEn owner)
		{
			if (!Seltalia.Internal.Client.LoadingManager.HasGameServerStarted || CinematicManagerClient.IsCinematicModeEnabled())
			{
				// Before the game server starts, or during cinematics, nothing switches
				// immediately; the mode is queued behind the usual delay.
				this.changeModeTo = mode;
				this.changeModeAtTime = Time.unscaledTime + Config.MusicGoodEvilChangeDelay;
				return;
			}
		
			bool wasOutside = IsOutside(this.currentMode);
			bool isOutside = IsOutside(mode);
			
			// Returning to the mode and owner already playing also cancels any pending countdown.
			if (this.currentMode == mode && this.currentOwner == owner)
			{
				// back to the same music. Abort the countdown.
				this.changeModeAtTime = 0f;
				return;
			}
			
			if (wasOutside && isOutside)
			{
				// Countdown to change music.
				// It's "outside" to "outside". Only the mode can change.
				this.changeModeTo = mode;
				this.changeModeAtTime = Time.unscaledTime + Config.MusicGoodEvilChangeDelay;
				return;
			}
			
			string musicName = this.GetDesiredMusic(mode, owner);
			
			this.PlayMusic(musicName);
			
			this.currentMode = mode;
			this.currentOwner = owner;
		}
		
		private void UpdateCrossfade ()
		{
			// For example, with MusicFadeTime 2 s at 60 frames per second, crossFade drops by
			// about 0.0083 a frame. Halfway through, both tracks sit at 0.5.
			this.crossFade -= Time.unscaledDeltaTime / Config.MusicFadeTime;
				
			if (this.crossFade > 0.0f)
			{
				if (this.currentMusic != null)
				{
					this.currentMusic.ActingVariation.AdjustVolume(1.0f - this.crossFade);
				}
				
				if (this.lastMusic != null)
				{
					this.lastMusic.ActingVariation.AdjustVolume(this.crossFade);
				}
			}
			else
			{
				if (this.currentMusic != null)
				{
					this.currentMusic.ActingVariation.AdjustVolume(1.0f);
				}
				
				if (this.lastMusic != null)
				{
					// Once the fade completes, the old track is stopped and dropped.
					this.lastMusic.ActingVariation.Stop(false);
					this.lastMusic = null;
				}
				
				this.crossFade = 0.0f;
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
