/*
 * Applies the client's graphics settings to the Unity runtime: screen resolution and fullscreen
 * mode, a quality level picked by name, shader keywords, texture filtering, terrain detail and
 * camera post effects. ApplyConfigSettings runs the resolution step before the quality steps, so a
 * scene render texture made for experimental fullscreen already exists when the camera is handed
 * it. That texture is the state the methods share. It holds the game resolution whenever that
 * differs from the output size, and ActiveResolution, the camera setup and the windowed restore
 * all read it. After a config reload the only work done is filling in a resolution that was never
 * stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Seltalia.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace Seltalia.Client
{
	/** Manages graphic quality and resolution. Bridges graphic related settings from Seltalia.Shared.Config with Unity default configurations. */
	public class GraphicSettingsManager : EvilBehaviour
	{
		/// <summary>
		/// Name of a Resources prefab whose components hold the settings copied onto the camera's
		/// AA, SSAO and glow effects.
		/// </summary>
		private const string effectConfigResource = "CameraPostEffectsSettings";
		/// <summary>
		/// Off-screen target the camera draws into when the game resolution differs from the screen
		/// resolution in experimental fullscreen, and null otherwise.
		/// </summary>
		private RenderTexture sceneRenderTexture = null;

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();
			Config.OnAfterConfigReloadClient += OnConfigReloaded;
		}

		protected override void OnEvilDisable()
		{
			Config.OnAfterConfigReloadClient -= OnConfigReloaded;
			base.OnEvilDisable();
		}

		private void OnConfigReloaded()
		{
			StoreScreenSettingsInConfigIfUnset();
		}

		public void ApplyConfigSettings()
		{
			if (!Application.isPlaying)
				return; // never called from editor

			ApplyResolution();
			ApplyQuality();
			// Set after ApplyQuality because SetQualityLevel applies the chosen level's own vSync
			// value, which would otherwise replace the configured one.
			QualitySettings.vSyncCount = (int)Config.GraphicVSync;
		}

		public void ApplyQualityToScene()
		{
			if (!Application.isPlaying)
				return; // never called from editor

			ApplyQuality();
		}

		#region Resolution
		private void ApplyResolution()
		{
			StoreScreenSettingsInConfigIfUnset(); // ensure persistence during first run
			// The experimental path can render at a game resolution that differs from the output
			// size, so it does not compare against the current screen the way the plain branch
			// does.
			if (Config.ExperimentalFullscreen && Config.FullScreen)
			{
				Experimental_InitFullscreen(EvilUI.ParseResolution(Config.Resolution));
			}
			else if (Config.Resolution != EvilUI.ResolutionToString(ActiveResolution) || Config.FullScreen != Screen.fullScreen)
			{
				Resolution res = EvilUI.ParseResolution(Config.Resolution);
				Screen.SetResolution(res.width, res.height, Config.FullScreen);
			}
		}

		/// <summary>
		/// Picks an output size from the largest display mode, capped near 1920x1080 with the
		/// display's aspect ratio kept, then kept between the game size and the display size. A
		/// render texture at the game size is created whenever the output size differs from it.
		/// Returns false without any change when the experimental mode is off.
		/// </summary>
		public bool Experimental_InitFullscreen(Resolution gameResolution)
		{
			if (!Config.ExperimentalFullscreen)
				return false;

			Resolution current = DisplayResolution;
			Resolution target = current;

			const int maxOutputWidth = 1920;
			const int maxOutputHeight = 1080;
			// Example: a 2560x1600 display has a ratio of 1.6, which is below 1.78, so the else
			// branch sets width 1920 and height about 1200. When both ratios are exactly equal,
			// neither branch runs and the target keeps the full display size.
			if (target.width > maxOutputWidth && target.height > maxOutputHeight)
			{
				// maintain aspect ratio
				float displayAR = (float)target.width / target.height;
				float maximumAR = (float)maxOutputWidth / maxOutputHeight;
				if (displayAR > maximumAR)
				{
					target.height = maxOutputHeight;
					target.width = (int)(displayAR * maxOutputHeight);
				}
				else if (maximumAR > displayAR)
				{
					target.height = (int)(maxOutputWidth / displayAR);
					target.width = maxOutputWidth;
				}
			}

			// Raising to the game size first and then lowering to the display size means the
			// display bounds win when the game resolution is larger than the display.
			target.width = Mathf.Max(target.width, gameResolution.width);
			target.height = Mathf.Max(target.height, gameResolution.height);
			target.width = Mathf.Min(target.width, current.width);
			target.height = Mathf.Min(target.height, current.height);

			// True when the game renders wider than the screen, so the texture is scaled down and
			// is forced to bilinear filtering. Otherwise the configured filter is used.
			bool useInterpolation = target.width < gameResolution.width;

			Globals.Info("Set Resolution {0}x{1} fullscreen={2}", target.width, target.height, Config.FullScreen);
			Screen.SetResolution(target.width, target.height, Config.FullScreen);

			// When the sizes match, the camera renders straight to the screen and any old texture
			// is released. A texture that already has the right size is kept as it is.
			if (target.width == gameResolution.width && target.height == gameResolution.height)
			{
				DestroySceneRenderTexture();
			}
			else if (sceneRenderTexture == null || sceneRenderTexture.width != gameResolution.width || sceneRenderTexture.height != gameResolution.height)
			{
				DestroySceneRenderTexture();
				sceneRenderTexture = new RenderTexture(gameResolution.width, gameResolution.height, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
				sceneRenderTexture.name = "Scene";
				if (useInterpolation)
				{
					sceneRenderTexture.filterMode = FilterMode.Bilinear;
				}
				else
				{
					sceneRenderTexture.filterMode = Enum<FilterMode>.Parse(Config.ExperimentalFullscreenFilter.ToString());
				}
			}

			return true;
		}

		private void DestroySceneRenderTexture()
		{
			// Detaches the texture from the camera before destroying it, so the camera does not
			// keep a reference to a destroyed target.
			GodsCamera godsCamera = GodsCamera.instance;
			if (godsCamera != null)
			{
				godsCamera.SetRenderTexture(null);
			}
			Destroy(sceneRenderTexture);
			sceneRenderTexture = null;
		}

		public bool Experimental_InitWindow()
		{
			if (!Config.ExperimentalFullscreen)
				return false;

			// Returns to a window at the game resolution held by the scene texture if one exists,
			// or else at the current screen size, and drops the texture because windowed mode
			// renders directly.
			Resolution target = default(Resolution);
			target.width = Screen.width;
			target.height = Screen.height;
			target.refreshRate = Screen.currentResolution.refreshRate;
			if (sceneRenderTexture != null)
			{
				target.width = sceneRenderTexture.width;
				target.height = sceneRenderTexture.height;
			}

			if (sceneRenderTexture != null)
			{
				DestroySceneRenderTexture();
			}

			Globals.Info("Set Resolution {0}x{1} fullscreen={2}", target.width, target.height, false);
			Screen.SetResolution(target.width, target.height, false);
			return true;
		}

		/// <summary>
		/// Only writes when no resolution is stored yet, which makes the first run's screen size
		/// persist. Heights of 200 or less are logged as an error and not saved.
		/// </summary>
		public static void StoreScreenSettingsInConfigIfUnset()
		{
			if (String.IsNullOrEmpty(Config.Resolution))
			{
				if (ActiveResolution.height <= 200) // sanity check for broken unity apis
				{
					Globals.Error("Storing invalid resolution!");
					return;
				}

				Config.Resolution = EvilUI.ResolutionToString(ActiveResolution);
				Config.FullScreen = Screen.fullScreen;
			}
		}
		#endregion

		#region Quality
		private void ApplyQuality()
		{
			// Shadow quality goes first because it calls SetQualityLevel, which resets Unity
			// quality values. The anisotropic and antiAliasing values set after it therefore
			// override that level's own values.
			ApplyShadowQuality();
			ApplyShaderQuality();
			ApplyTextureSettings();
			ApplyQualityToCamera();
			ApplyQualityToTerrain();
			QualitySettings.antiAliasing = 1;
		}

		private static void ApplyShaderQuality()
		{
			// Both keywords are cleared first so that a previous setting does not linger. Only
			// PARALLAX_OFF is ever enabled, and only when parallax mapping is off.
			Shader.DisableKeyword("PARALLAX_ON");
			Shader.DisableKeyword("PARALLAX_OFF");
			if (!Config.GraphicQualityParallaxMapping)
			{
				Shader.EnableKeyword("PARALLAX_OFF");
			}
		}

		private static void ApplyShadowQuality()
		{
			// Maps the shadow option to a Unity quality level name, for example Low with soft
			// particles becomes "ENG_MEDIUM_SP". Enum values not listed keep "ENG_HIGH".
			string quality = "ENG_HIGH";
			switch (Config.GraphicQualityShadows)
			{
				case Config.Shadows.Off: quality = "ENG_LOW"; break;
				case Config.Shadows.Low: quality = "ENG_MEDIUM"; break;
				case Config.Shadows.High: quality = "ENG_HIGH"; break;
			}
			if (Config.GraphicQualitySoftParticles)
			{
				quality += "_SP";
			}
			SetUnityQuality(quality);
		}

		private void ApplyTextureSettings()
		{
			QualitySettings.anisotropicFiltering = AnisotropicFiltering.Enable;
			foreach (Texture2D t in Resources.FindObjectsOfTypeAll(typeof(Texture2D)))
			{
				// Point-filtered textures are skipped. Every other loaded Texture2D gets trilinear
				// filtering unless Bilinear is chosen, and an aniso level equal to the numeric
				// value of the filtering option.
				if (t.filterMode != FilterMode.Point)
				{
					t.filterMode = Config.GraphicQualityFiltering != Config.Filtering.Bilinear ? FilterMode.Trilinear : FilterMode.Bilinear;
					t.anisoLevel = (int) Config.GraphicQualityFiltering;
					float textureLodBonus = (float) (2 - (int) Config.GraphicQualityTextures);
					if (t.width < 256 || t.height < 256) textureLodBonus = 0;
					textureLodBonus = 0; // okay... unfortunately I can't ensure textures which haven't been initialized
					t.mipMapBias = textureLodBonus;
				}
			}
		}

		private void ApplyQualityToTerrain()
		{
			if (!Globals.HasInstance())
				return;

			List<EvilTerrain> evilTerrains = EvilTerrain.EvilTerrains;
			for (int i = 0; i < evilTerrains.Count; i++)
			{
				EvilTerrain terrain = evilTerrains[i];
				ApplyQualityToTerrain(terrain);
			}
		}

		private void ApplyQualityToTerrain(EvilTerrain terrain)
		{
			// Details are always enabled outside play mode. In play they follow the config, and
			// terrains without a TerrainDetailManager are left unchanged.
			bool enableDetails = !Application.isPlaying || Config.GraphicQualityTerrainDetails;

			TerrainDetailManager detailManager = terrain.GetComponent<TerrainDetailManager>();
			if (detailManager != null)
				detailManager.enabled = enableDetails;
		}

		private void ApplyQualityToCamera()
		{
			GodsCamera godsCamera = GodsCamera.instance;
			if (godsCamera != null)
			{
				ApplyQualityToCamera(godsCamera);
			}
		}

		private void ApplyQualityToCamera(GodsCamera camera)
		{
			// Passes the scene texture, or null when there is none, so the camera targets the
			// texture or the screen in step with the current resolution mode.
			camera.SetRenderTexture(sceneRenderTexture);

			ApplyAA(Config.GraphicQualityAA, camera);
			ApplySSAO(Config.GraphicQualitySSAO, camera);
			ApplyGlow(Config.GraphicQualityGlow, camera);
		}

		private bool IsSupersampling
		{
			get 
			{
				// True when a fullscreen output is narrower than the configured resolution,
				// meaning the game renders at a larger size that is scaled down.
				Resolution current = EvilUI.ParseResolution(Config.Resolution);
				return Screen.fullScreen && Screen.width < current.width;
			}
		}

		private void ApplyAA(Config.AntiAliasing aa, GodsCamera camera)
		{
			AntialiasingAsPostEffect fxaa = camera.GetComponent<AntialiasingAsPostEffect>();

			// Supersampling already smooths edges, so FXAA is removed whatever the config says.
			if (IsSupersampling)
			{
				// don't use AA when working in supersampling
				aa = Config.AntiAliasing.None;
			}

			// None removes the component and FXAA adds or reuses it, then loads its settings from
			// the prefab. Any other enum value leaves the camera as it is.
			switch (aa)
			{
				case Config.AntiAliasing.None:
					if (fxaa != null) fxaa.DestroyCorrectly();
					break;

				case Config.AntiAliasing.FXAA:
					fxaa = camera.GetOrAddComponent<AntialiasingAsPostEffect>();
					CopyComponentConfig(effectConfigResource, fxaa);
					break;
			}
		}

		private void ApplySSAO(Config.SSAO ssao, GodsCamera camera)
		{
			SSAOEffect ssaoEffect = camera.GetComponent<SSAOEffect>();

			switch (ssao)
			{
				case Config.SSAO.Off:
					if (ssaoEffect != null) ssaoEffect.DestroyCorrectly();
					break;

				case Config.SSAO.On:
					ssaoEffect = camera.GetOrAddComponent<SSAOEffect>();
					CopyComponentConfig(effectConfigResource, ssaoEffect);
					break;
			}
		}

		private void ApplyGlow(Config.Glow glow, GodsCamera camera)
		{
			GlowEffect glowEffect = camera.GetComponent<GlowEffect>();

			switch (glow)
			{
				case Config.Glow.Off:
					if (glowEffect != null) glowEffect.DestroyCorrectly();
					break;

				case Config.Glow.On:
					glowEffect = camera.GetOrAddComponent<GlowEffect>();
					CopyComponentConfig(effectConfigResource, glowEffect);
					break;
			}
		}

		private void CopyComponentConfig<T>(string source, T target) where T : MonoBehaviour
		{
			// Loads the prefab on each call and copies from its component of the same type T. If
			// the prefab has no such component, the null check in the copy returns without
			// changing anything.
			GameObject prefab = Resources.Load<GameObject>(source);
			CopyPublicComponentFields(prefab.GetComponent<T>(), target);
		}

		private void CopyPublicComponentFields(MonoBehaviour source, MonoBehaviour target)
		{
			if (source == null || target == null)
				return;
			Type t = source.GetType();

			// Copies every public instance field of the source's runtime type except those marked
			// NonSerialized, so the target matches the prefab's inspector settings.
			FieldInfo[] fields = t.GetFields(BindingFlags.Public | BindingFlags.Instance);
			for (int i = 0; i < fields.Length; i++)
			{
				FieldInfo info = fields[i];
				if (TypeUtils.GetCustomAttribute<NonSerializedAttribute>(info) == null)
				{
					info.SetValue(target, info.GetValue(source));
				}
			}
		}

		private static void SetUnityQuality(string name)
		{
			string[] qualities = QualitySettings.names;
			for (int i = 0; i < qualities.Length; i++)
			{
				// The name comparison ignores case. If no level matches, the quality level stays
				// unchanged.
				if (qualities[i].EqualsIgnoreCase(name))
				{
					QualitySettings.SetQualityLevel(i);
					break;
				}
			}
		}
		#endregion

		#region Static
		public static Resolution DisplayResolution
		{
			get 
			{
				Resolution result = default(Resolution);
				// Picks the mode with the largest pixel area, and the first mode wins a tie. With
				// no modes listed, the result is a zero-sized default.
				foreach (Resolution resolution in Screen.resolutions)
				{
					if (resolution.height * resolution.width > result.height * result.width)
						result = resolution;
				}
				return result;
			}
		}

		public static Resolution ActiveResolution
		{
			get
			{
				GraphicSettingsManager graphic = AppGlobals.GraphicSettingsManager;
				// In fullscreen with a scene texture, reports the texture size, which is the game
				// resolution, instead of the output size. This keeps it comparable with
				// Config.Resolution.
				RenderTexture renderTexture = graphic.sceneRenderTexture;
				if (Screen.fullScreen && renderTexture != null)
				{
					Resolution result = default(Resolution);
					result.width = renderTexture.width;
					result.height = renderTexture.height;
					result.refreshRate = Screen.currentResolution.refreshRate;
					return result;
				}
				return new Resolution
				{
					width = Screen.width,
					height = Screen.height,
					refreshRate = Screen.currentResolution.refreshRate
				};
			}
		}

		public static Resolution[] GetSupportedResolutions(bool fullscreen)
		{
			// Returns a one-element array holding the configured resolution.
			Resolution[] resolutions = { EvilUI.ParseResolution(Config.Resolution) };
			return resolutions;
		}

		private static void AddExperimentalResolutions(List<Resolution> resolutions)
		{
			const int supportedDynamicResolutionCount = 12;
			Resolution display = DisplayResolution;
			
			// Adds fractions i/12 of the display size from largest to smallest while both sides
			// stay at least 320. For 1920x1080, i=4 gives 640x360 and i=3 gives 480x270, which
			// stops there, so 9 entries are added.
			for (int i = supportedDynamicResolutionCount; i > 0; --i)
			{
				int newW = i * display.width / supportedDynamicResolutionCount;
				int newH = i * display.height / supportedDynamicResolutionCount;
				if (newW >= 320 && newH >= 320)
				{
					resolutions.Add(new Resolution { width = newW, height = newH, refreshRate = display.refreshRate });
				}
			}
		}

		private static void AddExperimentalSupersamplingResolutions(List<Resolution> resolutions)
		{
			const int supportedDynamicResolutionCount = 4;
			Resolution display = DisplayResolution;
			
			for (int i = 1; i <= supportedDynamicResolutionCount; ++i)
			{
				// The multipliers are 1.25, 1.5, 1.75 and 2.0. For 1920x1080 this adds 2400x1350
				// up to 3840x2160. Sizes over 4096 on either side are skipped.
				float mul = (1f + i * 0.25f);
				Resolution dynamicResolution = default(Resolution);
				dynamicResolution.width = (int)(display.width * mul);
				dynamicResolution.height = (int)(display.height * mul);
				dynamicResolution.refreshRate = display.refreshRate;
				if (dynamicResolution.width <= 4096 && dynamicResolution.height <= 4096)
				{
					resolutions.Add(dynamicResolution);
				}
			}
		}

		private static void RemoveDuplicatesAndSort(List<Resolution> resolutions)
		{
			// After sorting by width and then height, equal entries are adjacent. Refresh rate is
			// ignored, so modes that differ only in refresh rate collapse to one.
			resolutions.Sort(CompareResolutions);
			for (int i = 1; i < resolutions.Count; i++)
			{
				Resolution current = resolutions[i];
				Resolution previous = resolutions[i - 1];
				if (CompareResolutions(current, previous) == 0)
				{
					resolutions.RemoveAt(i);
					// Steps back so that the entry which moved into index i is compared with the
					// same predecessor again. This handles runs of three or more equal entries.
					i -= 1;
				}
			}
		}

		private static int CompareResolutions(Resolution one, Resolution two)
		{
			int result = one.width.CompareTo(two.width);
			if (result != 0)
			{
				return result;
			}
			return one.height.CompareTo(two.height);
		}
		#endregion
	}
}
