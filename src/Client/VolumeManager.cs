/*
 * Sets the volume of five audio buses as a product of a duck factor, a per-bus volume kept in
 * persistent settings, the config master volume and the config category volume. Start fetches the
 * buses and stored volumes and applies them, and config reloads apply them again. Update fades the
 * music, 2D and 3D duck factors for a timed duck and reapplies every bus volume each frame. The
 * public getters return the same products clamped to 0..1.
 */
using UnityEngine;
using Seltalia.Internal.Client;
using static Seltalia.Shared.Loca;
using Seltalia;
using Seltalia.Client;
using Seltalia.Shared;
using DarkTonic.MasterAudio;


namespace Seltalia.Client 
{
	public class VolumeManager : MonoBehaviour
	{
		float languageVolumeFactor	= 1;
		
		
		float persistMusicVolume;
		float persistDialogVolume;
		float persistDialog3dVolume;
		float persist2DVolume;
		float persist3DVolume;
		
		GroupBus musicBus;
		GroupBus dialogBus;
		GroupBus dialog3dBus;
		GroupBus bus3d;
		GroupBus bus2d;
		
		float duckFactorMusicCur 	= 1;
		float duckFactor2DCur		= 1;
		float duckFactor3DCur		= 1;
		float unduckAtTime		= 0;//when we unduck, 0 == not ducking atm.

		private float GetPersistVolume(string busName)
		{
			// On first use for a bus the stored value is missing, so the bus's current volume is
			// recorded and used as the stored level from then on.
			float? val = PersistentAudioSettings.GetBusVolume(busName);
			if (val == null)
			{
				//first time - cache bus volume into persistent audio settings
				float busVol = MasterAudio.GrabBusByName(busName).volume;
				PersistentAudioSettings.SetBusVolume(busName, busVol);
				return busVol;
			}
			return val ?? 1;
		}

		void Start()
		{
			Config.OnAfterConfigReloadClient += OnAfterConfigReload;
			
			musicBus = MasterAudio.GrabBusByName("MUSIC-BUS");
			dialog3dBus = MasterAudio.GrabBusByName("DIALOG3D-BUS");
			dialogBus = MasterAudio.GrabBusByName("DIALOG-BUS");
			bus3d = MasterAudio.GrabBusByName("3D-BUS");
			bus2d = MasterAudio.GrabBusByName("2D-BUS");
			
			
			persistMusicVolume = GetPersistVolume("MUSIC-BUS");
			persistDialogVolume = GetPersistVolume("DIALOG-BUS");
			persistDialog3dVolume = GetPersistVolume("DIALOG3D-BUS");
			persist2DVolume = GetPersistVolume("2D-BUS");
			persist3DVolume = GetPersistVolume("3D-BUS");

			
			OnAfterConfigReload();
		}

		void OnDestroy()
		{
			Config.OnAfterConfigReloadClient -= OnAfterConfigReload;
		}

		void OnApplicationFocus(bool focusStatus)
		{
			if (Config.MuteOnFocusLost)
			{
				// Losing focus sets the master volume to 0, and regaining focus restores
				// Config.VolumeMaster.
				MasterAudio.MasterVolumeLevel = focusStatus ? Config.VolumeMaster : 0f;
			}
		}

		public float GetMusicVolume()
		{
			return Mathf.Clamp01(duckFactorMusicCur * persistMusicVolume * Config.VolumeMaster * Config.VolumeMusic);
		}
		/// <summary>
		/// Non-3D dialog has no duck factor; both dialog getters include the language factor set in
		/// OnAfterConfigReload.
		/// </summary>
		public float GetDialogVolume()
		{
			return Mathf.Clamp01(1 * languageVolumeFactor *  persistDialogVolume * Config.VolumeMaster * Config.VolumeDialog);;
		}
		public float GetDialog3dVolume()
		{
			return Mathf.Clamp01(duckFactor3DCur * languageVolumeFactor *  persistDialog3dVolume * Config.VolumeMaster * Config.VolumeDialog);;
		}
		
		public float GetSoundFx3DVolume()
		{
			return Mathf.Clamp01(duckFactor3DCur * persist3DVolume * Config.VolumeMaster * Config.VolumeSoundFx);
		}
		
		void SetMusicVolume()
		{
			MasterAudio.SetBusVolume(musicBus, duckFactorMusicCur * persistMusicVolume * Config.VolumeMaster * Config.VolumeMusic);
		}
		
		void SetDialogVolume()
		{
			MasterAudio.SetBusVolume(dialogBus, GetDialogVolume());
			MasterAudio.SetBusVolume(dialog3dBus, GetDialog3dVolume());
		}
		
		void SetSoundFxVolume()
		{
			MasterAudio.SetBusVolume(bus2d, duckFactor2DCur * persist2DVolume * Config.VolumeMaster * Config.VolumeSoundFx);
			MasterAudio.SetBusVolume(bus3d, GetSoundFx3DVolume());
		}
		
		public void OnAfterConfigReload()
		{
			if (!Application.isPlaying)
				return;
			
			languageVolumeFactor = 1;
			// Only 'de' and 'es' audio get their own dialog gain from config; every other language
			// uses 1.
			if (LocaManager.AudioLanguage == "de")
			{
				languageVolumeFactor = Config.VolumeLanguageDe;
			}
			else if (LocaManager.AudioLanguage == "es")
			{
				languageVolumeFactor = Config.VolumeLanguageEs;
			}
			MasterAudio.MasterVolumeLevel = Config.VolumeMaster;
			
			SetMusicVolume();
			SetDialogVolume();
			SetSoundFxVolume();

		}
		
		
		/// <summary>
		/// Begins the duck.
		/// </summary>
		/// <param name="length">Length in seconds.</param>
		public void StartDuck(float length)
		{
			// Calling again while ducking moves the end time, which extends or shortens the duck.
			unduckAtTime = Time.unscaledTime + length;
		}
		
		void Update()
		{
			// A DuckFadeTime of 0 disables duck handling and leaves the factors as they are. Each
			// step moves a factor by (1 - target) / DuckFadeTime per second. Example: DuckMusic
			// 0.4 and DuckFadeTime 0.5 give 1.2 per second, so music falls from 1 to 0.4 in 0.5 s,
			// holds until unduckAtTime, then climbs back over the next 0.5 s.
			if (unduckAtTime != 0 && Config.DuckFadeTime != 0)
			{
				float fadeStep = (Time.unscaledDeltaTime / Config.DuckFadeTime);
				float musicStep = (1 - Config.DuckMusic) * fadeStep;
				float fx2dStep = (1 - Config.Duck2D) * fadeStep;
				float fx3dStep = (1 - Config.Duck3D) * fadeStep;
				if (Time.unscaledTime < unduckAtTime)//should we currently duck? hmm hacky.	
				{
					duckFactorMusicCur = Mathf.Max(duckFactorMusicCur - musicStep, Config.DuckMusic);
					duckFactor2DCur = Mathf.Max(duckFactor2DCur - fx2dStep, Config.Duck2D);
					duckFactor3DCur = Mathf.Max(duckFactor3DCur - fx3dStep, Config.Duck3D);
				}
				else if (Time.unscaledTime < unduckAtTime + Config.DuckFadeTime)//unduck
				{
					duckFactorMusicCur = Mathf.Min(duckFactorMusicCur + musicStep, 1);
					duckFactor2DCur = Mathf.Min(duckFactor2DCur + fx2dStep, 1);
					duckFactor3DCur = Mathf.Min(duckFactor3DCur + fx3dStep, 1);
				}
				else//unducked. reset
				{
					// After the fade-up window all factors are set to exactly 1 and unduckAtTime
					// returns to 0, which ends the duck.
					duckFactorMusicCur = 1;
					duckFactor2DCur = 1;
					duckFactor3DCur = 1;
					unduckAtTime = 0;
				}
			}
			
			// Volumes are reapplied every frame, so config or duck changes take effect without an
			// explicit call.
			SetMusicVolume();
			SetDialogVolume();
			SetSoundFxVolume();
		}
	}
}
