using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// Renders the deferred terrain layers from the view of the main camera into a texture before
	/// the scene is drawn; shaders read it as _DeferredTerrainTex.
	/// </summary>
	public class DeferredTerrainRenderer : MonoBehaviour
	{
		static readonly MaterialProperty textureProperty = new MaterialProperty("_DeferredTerrainTex");

		public Camera mainCamera { get; private set; }

		Camera terrainCamera;
		RenderTexture target;

		public void Init(Camera cam)
		{
			mainCamera = cam;
			terrainCamera = gameObject.AddComponent<Camera>();
			terrainCamera.enabled = false;
			terrainCamera.cullingMask = ConstantsClient.Layers.DeferredTerrain.Mask() | ConstantsClient.Layers.DeferredTerrain_Floor.Mask();
			terrainCamera.clearFlags = CameraClearFlags.SolidColor;
			terrainCamera.backgroundColor = Color.clear;
		}

		/// <summary>Renders the terrain for the coming frame of the main camera.</summary>
		public void OnPreSceneRender()
		{
			if (mainCamera == null)
				return;
			int width = mainCamera.pixelWidth, height = mainCamera.pixelHeight;
			if (target == null || target.width != width || target.height != height)
			{
				if (target != null)
					DestroyImmediate(target);
				target = new RenderTexture(width, height, 24);
			}
			terrainCamera.transform.position = mainCamera.transform.position;
			terrainCamera.transform.rotation = mainCamera.transform.rotation;
			terrainCamera.fieldOfView = mainCamera.fieldOfView;
			terrainCamera.nearClipPlane = mainCamera.nearClipPlane;
			terrainCamera.farClipPlane = mainCamera.farClipPlane;
			terrainCamera.targetTexture = target;
			terrainCamera.Render();
			Shader.SetGlobalTexture(textureProperty.nameId, target);
		}

		void OnDestroy()
		{
			if (target != null)
				DestroyImmediate(target);
		}
	}
}
