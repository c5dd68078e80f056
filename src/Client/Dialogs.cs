/*
 * Plays localized 2D dialog lines through one AudioSource held by a single scene-wide instance,
 * and shows the matching subtitles. OnEnable registers the instance, attaches an AudioSource and
 * an AudioListener, hooks game pause and config reload, and reads the suppressed tags; OnDisable
 * undoes the hooks. Play filters each line by those tags, loads its clip, ducks other audio for
 * the clip's length and shows the subtitle. Positional lines are handed to a Dialog3D component on
 * the target object.
 */
using UnityEngine;
using Seltalia.Shared;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class Dialogs : MonoBehaviour
	{
		public static Dialogs Instance { get; private set; }

		private AudioSource source;
		/// <summary>
		/// Tags come from Config.SuppressDialogTags. A line that carries any of them is skipped
		/// entirely, both audio and subtitle.
		/// </summary>
		private string[] supressDialogTags = LocaManager.EmptyTags;

		void OnEnable()
		{
			LoggingBase<UnityEngine.Object>.Assert(Instance == null, "You cannot create Dialogs twice!");
			Instance = this;
			source = this.GetOrAddComponent<AudioSource>();
			source.dopplerLevel = 0; // Disable doppler effect, it sounded bad
			
			this.GetOrAddComponent<AudioListener>();
			
			if (Seltalia.Internal.Client.NetworkClient.Instance != null)
			{
				Seltalia.Internal.Client.NetworkClient.Instance.OnPausedGame += this.OnPause;
			}
			
			Config.OnAfterConfigReloadClient += this.OnAfterConfigReload;
			
			this.ReloadTags();
		}

		void OnDisable()
		{
			Config.OnAfterConfigReloadClient -= this.OnAfterConfigReload;
			if (Seltalia.Internal.Client.NetworkClient.Instance != null)
			{
				Seltalia.Internal.Client.NetworkClient.Instance.OnPausedGame -= this.OnPause;
			}
			
			LoggingBase<UnityEngine.Object>.Assert(Instance == this, "Dialogs.Instance set but it's not us. Did you create it twice?");
			Instance = null;
		}
		
		/// <summary>
		/// Pause and UnPause keep the playback position, so a line resumes where it stopped.
		/// </summary>
		private void OnPause(bool paused)
		{
			if (this.source != null)
			{
				if (paused)
				{
					this.source.Pause();
				}
				else
				{
					this.source.UnPause();
				}
			}
		}
		
		/// <summary>
		/// Reapplies the dialog volume and reparses the suppressed tags after a config reload.
		/// </summary>
		private void OnAfterConfigReload()
		{
			if (this.source != null)
			{
				Instance.source.volume = SoundManager.GetDialogVolume();
			}
			
			this.ReloadTags();
		}
		
		private void ReloadTags()
		{
			if (string.IsNullOrEmpty(Config.SuppressDialogTags))
			{
				this.supressDialogTags = LocaManager.EmptyTags;
			}
			else
			{					
				// The list is space-separated; for example, "combat tutorial" gives two tags.
				this.supressDialogTags = Config.SuppressDialogTags.Split(' ');
			}
		}
		
		[RPCTarget(true)]
		public static void Play (Loca.Entry loca, bool cancelAlreadyPlaying)
		{
			// Don't play if our instance is destroyed. This can happen after disconnect.
			if (Instance != null)
			{
				for (int i = 0; i < Instance.supressDialogTags.Length; i++)
				{
					if (LocaManager.HasTag(loca.id, Instance.supressDialogTags[i]))
					{
						return;
					}
				}
			
				AudioClip audioClip = LocaManager.LoadAudioLocalizedAsset(loca.id);
				if (audioClip != null)
				{
					// A line that is already playing is either cut off or left alone. With
					// cancelAlreadyPlaying false, the new line is dropped, subtitle included.
					if (Instance.source.isPlaying)
					{
						if (cancelAlreadyPlaying)
						{
							Instance.source.Stop();
						}
						else
						{
							return;
						}
					}
					
					Instance.source.clip = audioClip;
					Instance.source.Play();
					
					Instance.source.volume = SoundManager.GetDialogVolume();

					// Other audio is ducked for exactly the clip length.
					SoundManager.StartDuck(Instance.source.clip.length);
				}

				// This is also reached when no localized clip exists, so text-only lines still get
				// a subtitle.
				SubtitleUI.ShowSubtitle(loca, DialogsShared.GetDialogLength(loca)); 
			}
		}
		
		/// <summary>
		/// Stops only the 2D line and clears subtitles; 3D lines are untouched.
		/// </summary>
		public static void Stop ()
		{
			if (Instance != null)
			{
				if (Instance.source.isPlaying)
				{
					Instance.source.Stop();
				}
			
				SubtitleUI.Clear(); 
			}
		}
		
		public static bool IsPlaying ()
		{
			return Instance != null && Instance.source.isPlaying;
		}
		
		[RPCTarget]
		public static void Play3D(GameObject go, Loca.Entry loca)
		{
			LoggingBase<UnityEngine.Object>.Assert(go != null, "Cannot call Dialogs.Play3D() with go == null");
			if (go == null)
			{
				return;
			}
			
			// Positional lines are dropped while cinematic mode is on.
			if (CinematicManagerClient.IsCinematicModeEnabled())
			{
				return;
			}
			
			var dialog = go.GetOrAddComponent<Dialog3D>();
			dialog.Play(loca);
		}
		
		[RPCTarget]
		public static void Stop3D(GameObject go)
		{
			LoggingBase<UnityEngine.Object>.Assert(go != null, "Cannot call Dialogs.Stop3D() with go == null");
			if (go == null)
			{
				return;
			}
			
			// GetOrAddComponent means that stopping an object that never played adds an idle
			// Dialog3D first.
			var dialog = go.GetOrAddComponent<Dialog3D>();
			dialog.Stop();
		}
	}
}
