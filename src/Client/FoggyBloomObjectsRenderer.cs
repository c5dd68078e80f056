/*
 * Renders the objects on one layer into a separate glow pass and blends the result back over a
 * scene that has already been rendered; Hologram separately converts object hierarchies. An owner
 * calls Init with the main camera, or OnEnable does so when one is assigned, and this creates a
 * hidden, disabled sub-camera. OnPostSceneRender then runs while the scene's render texture is
 * active. Each run copies the main camera's pose and projection, draws the layer into a full-size
 * texture that shares the scene's depth, downsamples and blurs it to quarter size, and draws it
 * over the scene with a fullscreen quad.
 */
using UnityEngine;
using System;

namespace Seltalia.Client
{
	[ExecuteInEditMode]
	public class FoggyBloomObjectsRenderer : MonoBehaviour
	{
		[SerializeField]
		public Camera mainCamera;

		[SerializeField]
		public Camera replacementCamera;

		[SerializeField]
		public Shader replacementShader;

		private Material outputBlend;

		private Material screenBlend;

		private Material blurAndFlaresMaterial;

		private Mesh fullscreenQuad;

		/// <summary>
		/// Built lazily on first use and destroyed in OnDisable. The corners span -1 to 1 in x and
		/// y at z 0.5, with UVs flipped vertically so corner (-1,-1) samples v = 1; indices 0,2,1
		/// and 0,3,2 split the quad into two triangles.
		/// </summary>
		private Mesh FullscreenQuad
		{ get {
				if (fullscreenQuad == null) {
					fullscreenQuad = new Mesh();
					fullscreenQuad.name = "FullscreenQuad";
					fullscreenQuad.vertices = new Vector3[] {
						new Vector3 (-1f, -1f, 0.5f),
						new Vector3 (-1f, 1f, 0.5f),
						new Vector3 (1f, 1f, 0.5f),
						new Vector3 (1f, -1f, 0.5f),
					};
					fullscreenQuad.uv = new Vector2[] {
						new Vector2 (0f, 1f),
						new Vector2 (0f, 0f),
						new Vector2 (1f, 0f),
						new Vector2 (1f, 1f),
					};

					// On OpenGL devices every vertex goes through CmpMultiply with (1, -1, -1);
					// Mesh.vertices returns a copy, so the edited array must be assigned back for
					// the change to take effect.
					if (SystemInfo.graphicsDeviceVersion.StartsWith("OpenGL")) {
						Vector3[] vs = fullscreenQuad.vertices;
						for (int i = 0; i < vs.Length; ++i)
							vs[i] = vs[i].CmpMultiply(new Vector3(1, -1, -1));
						fullscreenQuad.vertices = vs;
					}
					fullscreenQuad.SetIndices(new int[] { 0, 2, 1, 0, 3, 2 }, MeshTopology.Triangles, 0);
				}
				return fullscreenQuad;
			}
		}

		/// <summary>
		/// The replacement shader is looked up before Init, so a sub-camera created here gets it
		/// even after OnDisable has cleared it.
		/// </summary>
		void OnEnable ()
		{
			replacementShader = Shader.Find ("Seltalia/Engine/FoggyBloomObjects/Replacement");
			if (mainCamera != null) {
				Init (mainCamera);
			}

			// These three materials back the downsample, blur and blend passes and exist only
			// while the component is enabled.
			outputBlend = CreateMaterial ("Seltalia/Engine/FoggyBloomObjects/OutputBlend");
			screenBlend = CreateMaterial ("Seltalia/Engine/FoggyBloomObjects/BlendForBloom");
			blurAndFlaresMaterial = CreateMaterial ("Seltalia/Engine/FoggyBloomObjects/BlurAndFlares");
		}

		/// <summary>
		/// Looks the shader up by name and marks the material DontSave so it is not written into
		/// the scene or assets.
		/// </summary>
		private Material CreateMaterial (string shader)
		{
			var me = new Material (Shader.Find (shader));
			me.SetHideFlags (GoodHideFlags.DontSave);
			return me;
		}

		/// <summary>
		/// Tears down in roughly the reverse of Init; the cached quad is nulled so FullscreenQuad
		/// rebuilds it on next use.
		/// </summary>
		void OnDisable ()
		{
			DestroySubCamera ();
			DestroyRenderTargets ();
			DestroyImmediate (fullscreenQuad);
			fullscreenQuad = null;
			replacementShader = null;
			DestroyImmediate (outputBlend);
		}

		/// <summary>
		/// Must run before OnPostSceneRender, which uses both mainCamera and replacementCamera.
		/// </summary>
		public void Init (Camera mainCamera)
		{
			this.mainCamera = mainCamera;

			CreateSubCamera ();
			CreateRenderTargets ();
		}

		/// <summary>
		/// Keeps an existing camera. Otherwise it adds one to this GameObject that sees only the
		/// foggy bloom layer, renders through replacementShader's FoggyBloomObjects tag, and stays
		/// disabled so it renders only when Render is called explicitly.
		/// </summary>
		private void CreateSubCamera ()
		{
			if (replacementCamera) {
				return;
			}

			replacementCamera = gameObject.AddComponent<Camera>();
			replacementCamera.clearStencilAfterLightingPass = false;
			replacementCamera.useOcclusionCulling = false;
			replacementCamera.renderingPath = RenderingPath.Forward;
			replacementCamera.cullingMask = ConstantsClient.Layers.FoggyBloomObject.Mask ();

			replacementCamera.SetReplacementShader (replacementShader, "FoggyBloomObjects");
			replacementCamera.enabled = false;
			replacementCamera.SetHideFlags (GoodHideFlags.HideAndDontSave);
		}

		void DestroySubCamera ()
		{
			if (!replacementCamera) {
				return;
			}
			DestroyImmediate (replacementCamera);
			replacementCamera = null;
		}

		/// <summary>
		/// The sub-camera must already exist. Its clearing is set to Nothing because
		/// DrawBloomObjects clears the colour target itself while keeping the scene's depth.
		/// </summary>
		private void CreateRenderTargets ()
		{
			DestroyRenderTargets ();

			replacementCamera.clearFlags = CameraClearFlags.Nothing;
		}

		private void DestroyRenderTargets ()
		{
		}

		/// <summary>
		/// A null or destroyed texture just has its reference nulled. A live one is unbound from
		/// RenderTexture.active first, so the active target never points at a destroyed texture.
		/// </summary>
		void DestroyRenderTexture(ref RenderTexture rt)
		{
			if (!rt) {
				rt = null;
				return;
			}

			if (RenderTexture.active == rt)
				RenderTexture.active = null;

			DestroyImmediate (rt);
			rt = null;
		}

		/// <summary>
		/// Runs the whole pass on whatever render texture is active when called; the result is
		/// drawn back into that same texture.
		/// </summary>
		public void OnPostSceneRender()
		{
			DrawFoggyBloom ();
		}

		void DrawFoggyBloom ()
		{
			var sceneTexture = RenderTexture.active;

			// Probably, OnPostRender was called when Project Settings were edited
			if (sceneTexture == null)
				return;

			// Despite its name, this full-size texture receives the bloom objects' colour. The
			// second texture is a quarter of the scene in each dimension, so 1920x1080 gives
			// 480x270, and it holds the blurred result.
			var depthTexture = RenderTexture.GetTemporary (sceneTexture.width, sceneTexture.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
			var foggyBloomObjectTexture = RenderTexture.GetTemporary (sceneTexture.width / 4, sceneTexture.height / 4, 0, sceneTexture.format);

			// Order matters: the sub-camera must match the main camera before drawing, and the
			// blur reads what DrawBloomObjects wrote. The finally block returns both temporaries
			// even if a step throws.
			try {
				UpdateCameraParameters ();
				DrawBloomObjects (sceneTexture, depthTexture);
				ApplyEffects (depthTexture, foggyBloomObjectTexture);
				AddToScene (foggyBloomObjectTexture, sceneTexture);
			} finally {
				RenderTexture.ReleaseTemporary (depthTexture);
				RenderTexture.ReleaseTemporary (foggyBloomObjectTexture);
			}
		}

		/// <summary>
		/// Clears only colour, to transparent black, and keeps the scene's depth buffer, so bloom
		/// objects behind scene geometry fail the depth test. The camera's target is reset
		/// afterwards so it does not keep the texture.
		/// </summary>
		void DrawBloomObjects (RenderTexture sceneTexture, RenderTexture targetTexture)
		{
			Graphics.SetRenderTarget (targetTexture.colorBuffer, sceneTexture.depthBuffer);
			GL.Clear (false, true, new Color (0, 0, 0, 0));

			replacementCamera.SetTargetBuffers (targetTexture.colorBuffer, sceneTexture.depthBuffer);
			replacementCamera.Render ();
			replacementCamera.targetTexture = null;
		}

		/// <summary>
		/// Moves this GameObject, which carries the sub-camera when CreateSubCamera added it, onto
		/// the main camera's pose. Each projection setting is written only when it differs.
		/// </summary>
		void UpdateCameraParameters()
		{
			transform.position = mainCamera.transform.position;
			transform.rotation = mainCamera.transform.rotation;

			if (replacementCamera.orthographic != mainCamera.orthographic)
				replacementCamera.orthographic = mainCamera.orthographic;
			if (replacementCamera.orthographicSize != mainCamera.orthographicSize)
				replacementCamera.orthographicSize = mainCamera.orthographicSize;

			if (replacementCamera.fieldOfView != mainCamera.fieldOfView)
				replacementCamera.fieldOfView = mainCamera.fieldOfView;

			if (replacementCamera.nearClipPlane != mainCamera.nearClipPlane)
				replacementCamera.nearClipPlane = mainCamera.nearClipPlane;

			if (replacementCamera.farClipPlane != mainCamera.farClipPlane)
				replacementCamera.farClipPlane = mainCamera.farClipPlane;
		}

		public int bloomBlurIterations = 1;
		public float sepBlurSpread = 0.5f;

		/// <summary>
		/// Downsamples source into target, then blurs target in place with separable vertical and
		/// horizontal passes; hlTexture and quarter1 are scratch buffers the size of target.
		/// </summary>
		private void ApplyEffects (RenderTexture source, RenderTexture target)
		{
			var width = target.width;
			var height = target.height;
			var format = target.format;

			// 2 × 1/1024 = 1/512 converts spread into a UV offset. With sepBlurSpread 0.5, the
			// first vertical offset is 0.5/512 ≈ 0.00098.
			float widthMod = 2.0f * 0.0009765625f;

			RenderTexture hlTexture = RenderTexture.GetTemporary (width, height, 0, format);
			RenderTexture quarter1 = RenderTexture.GetTemporary (width, height, 0, format);
			bool oldSrgb = GL.sRGBWrite;

			GL.sRGBWrite = true; // We're always in sRGB space when using a hdr camera
			try {
				float rtAspect = (float)source.width / (float)source.height;
				Downsample (source, target);

				// The clamp writes back to the public field, so an inspector value outside 1..10
				// stays corrected for later frames.
				bloomBlurIterations = Mathf.Clamp (bloomBlurIterations, 1, 10);

				// Seeds quarter1 with the downsampled image; the first pass reads target directly
				// and later passes read quarter1.
				Graphics.Blit (target, quarter1);

				for (int i = 0; i < bloomBlurIterations; i++) {
					// Spread grows by a quarter per pass: with sepBlurSpread 0.5, pass 0 uses 0.5
					// and pass 1 uses 0.625.
					float spreadForPass = (1.0f + (i * 0.25f)) * sepBlurSpread;
					blurAndFlaresMaterial.SetVector (MaterialProperties.offsets.nameId, new Vector4 (0.0f, spreadForPass * widthMod, 0.0f, 0.0f));
					// vertical blur
					if (i == 0)
						Graphics.Blit (target, hlTexture, blurAndFlaresMaterial, 4);
					else
						Graphics.Blit (quarter1, hlTexture, blurAndFlaresMaterial, 4);

					// horizontal blur
					blurAndFlaresMaterial.SetVector (MaterialProperties.offsets.nameId, new Vector4 (spreadForPass / rtAspect * widthMod, 0.0f, 0.0f, 0.0f));
					// The horizontal offset was divided by the source aspect ratio so the blur
					// covers equal screen distance in x and y; for a 16:9 source, pass 0 gives
					// 0.5/1.78/512 ≈ 0.00055.
					Graphics.Blit (hlTexture, quarter1, blurAndFlaresMaterial, 4);
					// Pass 0 replaces target's contents after clearing it, and later passes blend
					// onto target through screenBlend. MarkRestoreExpected tells Unity that
					// drawing onto the uncleared target is intended.
					if (i == 0) {
						Graphics.SetRenderTarget (target);
						GL.Clear (false, true, Color.black);
						Graphics.Blit (quarter1, target);
					} else {
						target.MarkRestoreExpected ();
						Graphics.Blit (quarter1, target, screenBlend, 1 + 9);
					}
				}
			} finally {
				RenderTexture.ReleaseTemporary (hlTexture);
				RenderTexture.ReleaseTemporary (quarter1);
				GL.sRGBWrite = oldSrgb;
			}
		}

		/// <summary>
		/// Halves source twice with screenBlend pass 2 and writes the last step into target through
		/// pass 6, for example 1920x1080 to 960x540 to 480x270 to target. Target is expected to be
		/// a quarter of source, as DrawFoggyBloom allocates it.
		/// </summary>
		void Downsample(RenderTexture source, RenderTexture target)
		{
			int width1 = source.width / 2;
			int height1 = source.height / 2;
			int width2 = source.width / 4;
			int height2 = source.height / 4;

			RenderTexture quarter1 = RenderTexture.GetTemporary (width1, height1, 0, source.format);
			Graphics.Blit (source, quarter1, screenBlend, 2);
			RenderTexture quarter2 = RenderTexture.GetTemporary (width2, height2, 0, source.format);
			Graphics.Blit (quarter1, quarter2, screenBlend, 2);
			Graphics.Blit (quarter2, target, screenBlend, 6);
			RenderTexture.ReleaseTemporary (quarter2);
			RenderTexture.ReleaseTemporary (quarter1);
		}

		/// <summary>
		/// Draws the blurred texture over the scene with outputBlend. sRGB writing is forced on
		/// only for non-HDR main cameras and restored under the same condition, so an HDR camera's
		/// setting is never touched.
		/// </summary>
		void AddToScene (RenderTexture bloomResult, RenderTexture outputTarget)
		{
			Graphics.SetRenderTarget (outputTarget);
			bool oldSrgb = GL.sRGBWrite;
			if (!mainCamera.hdr)
				GL.sRGBWrite = true;
			try {
				outputBlend.mainTexture = bloomResult;
				RenderQuad (outputBlend);
			} finally {
				if (!mainCamera.hdr)
					GL.sRGBWrite = oldSrgb;
			}
		}

		/// <summary>
		/// Binds pass 0 and draws the quad immediately with an identity matrix; the caller must set
		/// the render target first.
		/// </summary>
		void RenderQuad(Material material)
		{
			material.SetPass (0);
			Graphics.DrawMeshNow (FullscreenQuad, Matrix4x4.identity);
		}
	}

	/// <summary>
	/// Turns this object and all of its descendants into a hologram each time it is enabled.
	/// </summary>
	class Hologram : MonoBehaviour
	{
		void OnEnable ()
		{
			SetHologram (transform, Shader.Find ("Seltalia/Engine/Hologram"));
		}

		private void SetHologram (Transform t, Shader shader)
		{
			// Light, Animation and Animator are all Behaviours, so one cast disables any of them;
			// particle systems are paused together with their children, and their renderers are
			// hidden.
			foreach (var i in t.GetComponents<Component>()) {
				if (i is Light || i is Animation || i is Animator) {
					((Behaviour)i).enabled = false;
				} else if (i is Collider) {
					((Collider)i).enabled = false;	
				} else if (i is ParticleSystem) {
					((ParticleSystem)i).Pause(true);
				} else if (i is ParticleSystemRenderer) {
					((ParticleSystemRenderer)i).enabled = false;
				}
			}
			if (t.GetComponent<Renderer> () != null) {
				// Renderer.materials returns per-renderer copies, so edits leave the shared assets
				// untouched. The array is assigned back only when some entry changed.
				var materials = t.GetComponent<Renderer> ().materials;
				bool applyMat = false;
				for (int i = 0; i < materials.Length; ++i) {
					var mat = materials [i];
					if (mat.shader == shader) {
						continue;
					}

					// Materials already on the hologram shader, or on shaders that
					// ApplySpecialShader rejects, are left as they are.
					if (!ApplySpecialShader (mat.shader)) {
						continue;
					}
					applyMat = true;

					mat.SetColor (MaterialProperties.color.nameId, Color.white);
					// HasProperty is checked against the old shader; the cutoff is forced to 0
					// only when that shader lacked the property.
					if (mat.HasProperty (MaterialProperties.cutoff.nameId)) {
						mat.shader = shader;
					} else {
						mat.shader = shader;
						mat.SetFloat (MaterialProperties.cutoff.nameId, 0.0f);
					}
				}
				if (applyMat) {
					t.GetComponent<Renderer> ().materials = materials;
				}
			}
			// Recurses into every child, last to first.
			for (int i = t.childCount-1; i >= 0; --i) {
				SetHologram (t.GetChild (i), shader);
			}
		}

		/// <summary>
		/// Accepts a fixed set of exact shader names and name prefixes; any other shader returns
		/// false.
		/// </summary>
		public static bool ApplySpecialShader (Shader shader)
		{
			if (shader.name == "Seltalia/Mega") {
				return true;
			}
			if (shader.name.StartsWith ("Seltalia/Legacy/")) {
				return true;
			}
			if (shader.name.StartsWith ("Seltalia/WavingFlag")) {
				return true;
			}
			if (shader.name.StartsWith ("Seltalia/Evilificatable/")) {
				return true;
			}
			if (shader.name == "Legacy Shaders/Bumped Specular") {
				return true;
			}
			if (shader.name == "Legacy Shaders/Self-Illumin/Bumped Specular") {
				return true;
			}
			if (shader.name == "Legacy Shaders/Self-Illumin/Diffuse") {
				return true;
			}
			if (shader.name == "Legacy Shaders/Bumped Diffuse") {
				return true;
			}
			return false;
		}
	}
}
