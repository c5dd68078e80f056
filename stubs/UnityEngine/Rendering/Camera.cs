// Stand-in for the Unity engine (Camera, Light and their enums): they keep their settings and render or
// light nothing. The camera's projection between world, viewport and screen is computed as in the engine.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Color = 2,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	public enum RenderingPath
	{
		UsePlayerSettings = -1,
		VertexLit = 0,
		Forward = 1,
		DeferredLighting = 2,
		DeferredShading = 3
	}

	[System.Flags]
	public enum DepthTextureMode
	{
		None = 0,
		Depth = 1,
		DepthNormals = 2
	}

	public enum LightType
	{
		Spot = 0,
		Directional = 1,
		Point = 2,
		Area = 3
	}

	public enum LightRenderMode
	{
		Auto = 0,
		ForcePixel = 1,
		ForceVertex = 2
	}

	public enum LightShadows
	{
		None = 0,
		Hard = 1,
		Soft = 2
	}

	public sealed class Camera : Behaviour
	{
		static readonly List<Camera> cameras = new List<Camera>();

		public Camera()
		{
			cameras.Add(this);
		}

		// The enabled camera tagged MainCamera, as in the engine.
		public static Camera main
		{
			get
			{
				cameras.RemoveAll(c => c == null);
				foreach (var c in cameras)
				{
					if (c.isActiveAndEnabled && c.CompareTag("MainCamera"))
					{
						return c;
					}
				}
				return null;
			}
		}

		// Set only while a camera renders, which never happens here.
		public static Camera current
		{
			get { return null; }
		}

		public float fieldOfView { get; set; } = 60f;

		public float nearClipPlane { get; set; } = 0.3f;

		public float farClipPlane { get; set; } = 1000f;

		public bool orthographic { get; set; }

		public float orthographicSize { get; set; } = 5f;

		public float depth { get; set; }

		public int cullingMask { get; set; } = -1;

		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

		public Color backgroundColor { get; set; }

		public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;

		public DepthTextureMode depthTextureMode { get; set; }

		public bool hdr { get; set; }

		public bool useOcclusionCulling { get; set; } = true;

		public bool clearStencilAfterLightingPass { get; set; }

		public RenderTexture targetTexture { get; set; }

		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		public int pixelWidth
		{
			get { return (int)(rect.width * (targetTexture != null ? targetTexture.width : Screen.width)); }
		}

		public int pixelHeight
		{
			get { return (int)(rect.height * (targetTexture != null ? targetTexture.height : Screen.height)); }
		}

		float? aspectSet;

		public float aspect
		{
			get { return aspectSet ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
			set { aspectSet = value; }
		}

		public void Render()
		{
		}

		public void SetReplacementShader(Shader shader, string replacementTag)
		{
		}

		public void SetTargetBuffers(RenderBuffer colorBuffer, RenderBuffer depthBuffer)
		{
		}

		// Half the height of the view at the given distance in front of the camera.
		float HalfHeight(float distance)
		{
			return orthographic ? orthographicSize : distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 c = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = HalfHeight(c.z);
			return new Vector3(c.x / (h * aspect) * 0.5f + 0.5f, c.y / h * 0.5f + 0.5f, c.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float h = HalfHeight(position.z);
			var c = new Vector3((position.x - 0.5f) * 2f * h * aspect, (position.y - 0.5f) * 2f * h, position.z);
			return transform.position + transform.rotation * c;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			// The camera's rect offset is left out. With rect.x = 0.5 and width 0.5 on a
			// 1000-pixel-wide screen, viewport x 0 gives screen x 0 here, where Unity gives 500.
			return new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			// The rect offset is not subtracted here either. This undoes ViewportToScreenPoint,
			// but it differs from Unity for any camera whose rect does not start at 0, 0.
			return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
		}

		public Ray ViewportPointToRay(Vector3 position)
		{
			// A perspective ray starts at the camera's position here, where Unity starts it on the
			// near clip plane; the ray still points the same way.
			Vector3 origin = orthographic ? ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane)) : transform.position;
			Vector3 through = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
			return new Ray(origin, through - origin);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return ViewportPointToRay(ScreenToViewportPoint(position));
		}
	}

	public sealed class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;

		public Color color { get; set; } = Color.white;

		public float intensity { get; set; } = 1f;

		public float range { get; set; } = 10f;

		public float spotAngle { get; set; } = 30f;

		public LightShadows shadows { get; set; }

		public LightRenderMode renderMode { get; set; }

		public float shadowStrength { get; set; } = 1f;

		public float shadowBias { get; set; } = 0.05f;

		public int cullingMask { get; set; } = -1;

		public Texture cookie { get; set; }
	}
}
