/*
 * Renders outdoor fog of war on the GPU, with a top-down orthographic camera that draws uncover
 * geometry into one of two render textures. After each render the result is copied to a stable
 * texture, which Texture exposes. It is also passed through the clear material into the other
 * buffer, which becomes the next camera target, so each frame starts from the previous one.
 * FogOfWarOutside creates the renderer on a child named Fow and forwards its calls to it.
 */
using System;
using System.Collections;
using SeltaliaAsync;
using SeltaliaAsync.Evil;
using Seltalia.Shared;
using Seltalia.Client;
using UnityEngine;

namespace Seltalia.Client {
	public class FogOfWarOutside : FogOfWar
	{
		FogOfWarOutsideRenderer fowRenderer;

		public override Texture Texture {
			get {
				return fowRenderer.Texture;
			}
		}

		public bool Cheat_NeverDeUncover
		{
			get { return fowRenderer.Cheat_NeverDeUncover; }
			set { fowRenderer.Cheat_NeverDeUncover = value; }
		}

		protected override void EvilAwake()
		{
			base.EvilAwake();

			fowRenderer = gameObject.GetOrAddChild("Fow").AddComponent<FogOfWarOutsideRenderer>();

			bounds = fowRenderer.bounds;
		}

		protected override void EvilDestroy()
		{
			if (fowRenderer != null)
				GameObject.Destroy(fowRenderer.gameObject);

			base.EvilDestroy();
		}


		public byte[] SaveFowTexturePNG()
		{
			return fowRenderer.SaveFowTexturePNG();
		}

		public void LoadFowTexture(byte[] fowTexture)
		{
			fowRenderer.LoadFowTexture(fowTexture);
		}

		[ContextMenu("BackToBlack")]
		public void BackToBlack()
		{
			fowRenderer.BackToBlack();
		}

		[ContextMenu("UncoverAll")]
		public override void UncoverAll()
		{
			fowRenderer.UncoverAll();
		}

		public void UncoverForMultiplayer()
		{
			fowRenderer.UncoverForMultiplayer();
		}

		public void DeUncoverAll()
		{
			fowRenderer.DeUncoverAll();
		}
	}

	public class FogOfWarOutsideRenderer : EvilBehaviour
	{
		const int pixelPerMeter = 4;

		public EvilBounds bounds;
		public RenderTexture ping;
		public RenderTexture pong;
		public RenderTexture stable;

		public Material clearMaterial_;
		protected Material clearMaterial
		{
			get
			{
				if (clearMaterial_ == null)
				{
					clearMaterial_ = new Material(Shader.Find("Seltalia/Engine/FogOfWar/ClearFogOfWar"));
					clearMaterial_.SetHideFlags(GoodHideFlags.DontSave);
				}

				return clearMaterial_;
			}
		}
		public Camera fowCamera;

		public Texture Texture
		{
			get
			{
				return stable;
			}
		}

		GameObject fowUncoverAllMesh = null;
		[NonSerialized]
		public bool Cheat_NeverDeUncover;
		private bool dontClear = false;

		protected override void EvilAwake()
		{
			base.EvilAwake();

			var t = GetComponentInParent<EvilTerrain>();

			Pos terrainPos = t.TerrainPosition;
			Pos terrainSize = t.TerrainSize;

			// Four texels per metre: a 256 by 128 m terrain gives 1024 by 512 render textures.
			int width = (int) (terrainSize.X * pixelPerMeter);
			int height = (int) (terrainSize.Z * pixelPerMeter);

			// ping and pong carry a 24-bit depth buffer because the camera renders into them;
			// stable only receives blits and has none.
			ping = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
			ping.name = "__FogOfWarOutside_0";
			ping.wrapMode = TextureWrapMode.Clamp;
			pong = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
			pong.name = "__FogOfWarOutside_1";
			pong.wrapMode = TextureWrapMode.Clamp;
			stable = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
			stable.name = "__FogOfWarOutside_Stable";
			stable.wrapMode = TextureWrapMode.Clamp;

			bounds = new EvilBounds();
			bounds.SetMinMax(terrainPos, terrainPos + terrainSize);

			fowCamera = gameObject.AddComponent<Camera>();
			fowCamera.orthographic = true;
			// Orthographic size is half the vertical view, so half the Z extent; with aspect X/Z
			// the view covers the terrain exactly, centred on it.
			fowCamera.orthographicSize = terrainSize.Z / 2;
			fowCamera.transform.parent = transform;
			// The camera sits at y -50 looking straight down, and with near 5 and far 55 it sees
			// only the band from y -55 to -105.
			fowCamera.transform.position = new Vector3(transform.position.x + terrainSize.X / 2, -50f, transform.position.z + terrainSize.Z / 2); ;
			fowCamera.transform.rotation = Quaternion.Euler(90, 0, 0);
			fowCamera.targetTexture = ping;
			fowCamera.aspect = terrainSize.X / terrainSize.Z;
			fowCamera.nearClipPlane = 5;
			fowCamera.farClipPlane = 55;
			fowCamera.backgroundColor = new Color(0, 0, 0, 0);
			fowCamera.cullingMask = ConstantsClient.Layers.FogOfWarUncover.Mask();
			fowCamera.renderingPath = RenderingPath.Forward;
			// On OutsideTerrain only depth is cleared, so colour from earlier frames stays and
			// uncovered areas accumulate; other terrains clear to transparent black each frame and
			// show only current uncoverers.
			fowCamera.clearFlags =
				(t is OutsideTerrain) ?
				CameraClearFlags.Depth :
				CameraClearFlags.SolidColor;
			fowCamera.depthTextureMode = DepthTextureMode.Depth;

			// Both paths wait half a second and then clear all three textures; multiplayer also
			// adds a transparent full-terrain plane and removes it about 1.1 seconds after that.
			if (UtilsClient.CurrentSceneInfo.IsMultiplayer())
			{
				StartCoroutine(LateUncoverForMultiplayer());
			}
			else
			{
				StartCoroutine(LateInitForSingleplayer());
			}
		}

		IEnumerator LateUncoverForMultiplayer()
		{
			yield return new WaitForSeconds(0.5f);

			ClearTextures();
			UncoverForMultiplayer();

			yield return new WaitForSeconds(0.5f);

			Destroy(fowUncoverAllMesh, 0.6f);
			fowUncoverAllMesh = null;
		}

		IEnumerator LateInitForSingleplayer()
		{
			yield return new WaitForSeconds(0.5f);

			ClearTextures();
		}

		void ClearTextures()
		{
			ClearTexture(ping);
			ClearTexture(pong);
			ClearTexture(stable);

			RenderTexture.active = null;
		}

		/// <summary>
		/// Clears colour and depth to transparent black by making the texture active; callers must
		/// reset RenderTexture.active afterwards, as ClearTextures does.
		/// </summary>
		static void ClearTexture(RenderTexture texture)
		{
			RenderTexture.active = texture;
			GL.Begin(GL.TRIANGLES);
			GL.Clear(true, true, Color.clear);
			GL.End();
		}

		protected override void EvilDestroy()
		{
			if (fowCamera != null)
				fowCamera.targetTexture = null;

			if (RenderTexture.active == ping || RenderTexture.active == pong)
				RenderTexture.active = null;

			Destroy(fowUncoverAllMesh);
			Destroy(ping);
			Destroy(pong);
			Destroy(stable);

			base.EvilDestroy();
		}

		public byte[] SaveFowTexturePNG()
		{
			// After the swap in OnPostRender, ping is the camera's next target and holds the last
			// frame passed through the clear material; that is what gets encoded.
			var prevActive = RenderTexture.active;

			try
			{
				RenderTexture.active = ping;

				var tex2 = new Texture2D(ping.width, ping.height, TextureFormat.ARGB32, false);
				tex2.ReadPixels(new Rect(0f, 0f, ping.width, ping.height), 0, 0);

				return tex2.EncodeToPNG();
			}
			finally
			{
				RenderTexture.active = prevActive;
			}
		}

		public void LoadFowTexture(byte[] fowTexture)
		{
			if (fowTexture == null)
				return;

			// Stopping coroutines cancels any pending startup clear, which would otherwise wipe
			// the loaded image when its half-second wait ends.
			StopAllCoroutines();
			StartCoroutine(LateLoadFogOfWar(fowTexture));
		}

		IEnumerator LateLoadFogOfWar(System.Object loadedTextureObj)
		{
			byte[] loadedTexture = loadedTextureObj as byte[];

			yield return new WaitForSeconds(0.5f);

			var tex = new Texture2D(ping.width, ping.height, TextureFormat.ARGB32, false);
			if (tex.LoadImage(loadedTexture))
			{
				Graphics.Blit(tex, ping, clearMaterial);
				Graphics.Blit(tex, pong, clearMaterial);
				Graphics.Blit(tex, stable, clearMaterial);

				dontClear = true;
			}
			else
				LoggingBase<UnityEngine.Object>.Assert(this, false, "Could not load Fow texture");
		}

		/// <summary>
		/// Runs after the fog camera renders into ping: stable gets the raw result, pong gets it
		/// through the clear material, and the camera is retargeted to pong before the names swap,
		/// so the next frame draws over the processed copy.
		/// </summary>
		void OnPostRender()
		{
			var prev = RenderTexture.active;
			try
			{
				Graphics.Blit(ping, stable);
				Graphics.Blit(ping, pong, clearMaterial);

				fowCamera.targetTexture = pong;

				var swap = ping; ping = pong; pong = swap;
			}
			finally
			{
				RenderTexture.active = prev;
			}
		}

		[ContextMenu("BackToBlack")]
		public void BackToBlack()
		{
			if (gameObject.activeInHierarchy)
				StartCoroutine(ClearFow());
		}

		/// <summary>
		/// Forces one solid clear to transparent black on the next render, wiping everything
		/// accumulated, then restores the previous flags at end of frame.
		/// </summary>
		IEnumerator ClearFow()
		{
			var backupClearFlags = fowCamera.clearFlags;
			fowCamera.clearFlags = CameraClearFlags.SolidColor;
			yield return new WaitForEndOfFrame();
			fowCamera.clearFlags = backupClearFlags;
		}

		[ContextMenu("UncoverAll")]
		public void UncoverAll()
		{
			// Only one uncover plane exists at a time; a call while one is present does nothing.
			if (fowUncoverAllMesh != null)
				return;

			var t = GetComponentInParent<EvilTerrain>();

			Pos terrainPos = t.TerrainPosition;
			Pos terrainSize = t.TerrainSize;

			fowUncoverAllMesh = GameObject.CreatePrimitive(PrimitiveType.Plane);
			fowUncoverAllMesh.name = name + "_FogOfWarUncover";
			fowUncoverAllMesh.MakeTemp();
			fowUncoverAllMesh.layer = 16;
			fowUncoverAllMesh.transform.position = (terrainPos + 0.5f * terrainSize).ToVector3Zero();
			// A Unity plane primitive is 10 by 10 units, so scaling by a tenth matches the
			// terrain: 256 m wide gives scale 25.6.
			fowUncoverAllMesh.transform.localScale = (terrainSize * 0.1f).ToVector3();
			// Lowered by 60 units, below the fog camera at y -50.
			fowUncoverAllMesh.transform.position -= Vector3.up * 60;
			fowUncoverAllMesh.GetComponent<Renderer>().material.shader = Shader.Find("Seltalia/Engine/Unlit/Color");
			fowUncoverAllMesh.SetActive(true);
			fowUncoverAllMesh.AddComponent<FogOfWarMine>();
		}

		public void UncoverForMultiplayer()
		{
			if (fowUncoverAllMesh != null)
				return;

			var t = GetComponentInParent<EvilTerrain>();

			Pos terrainPos = t.TerrainPosition;
			Pos terrainSize = t.TerrainSize;

			fowUncoverAllMesh = GameObject.CreatePrimitive(PrimitiveType.Plane);
			fowUncoverAllMesh.name = name + "_FogOfWarUncover";
			fowUncoverAllMesh.MakeTemp();
			fowUncoverAllMesh.layer = 16;
			fowUncoverAllMesh.transform.position = (terrainPos + 0.5f * terrainSize).ToVector3Zero();
			fowUncoverAllMesh.transform.localScale = (terrainSize * 0.1f).ToVector3();
			fowUncoverAllMesh.transform.position -= Vector3.up * 60;

			var mat = fowUncoverAllMesh.GetComponent<Renderer>().material;
			mat.shader = Shader.Find("Seltalia/Engine/Unlit/Color");
			mat.color = new Color(1, 1, 1, 0);

			fowUncoverAllMesh.SetActive(true);
			fowUncoverAllMesh.AddComponent<FogOfWarMine>();
		}

		public void DeUncoverAll()
		{
			// The cheat flag leaves everything uncovered; otherwise the plane is removed at once
			// and the buffers are blacked out.
			if (Cheat_NeverDeUncover)
				return;

			if (fowUncoverAllMesh != null)
			{
				DestroyImmediate(fowUncoverAllMesh);
				fowUncoverAllMesh = null;
			}

			BackToBlack();
		}
	}
}
