using System;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// The player's strategy camera: it looks down at LookAtPosition from a yaw, pitch and zoom
	/// distance, can follow an entity or glide to a point, shakes, and reports the region it looks
	/// at (CurrentTerrain) and what kind of region that is (CameraStatus).
	/// </summary>
	[RPCClientClass]
	[RequireComponent(typeof(Camera))]
	public class GodsCamera : MonoBehaviour
	{
		public enum CameraStatus
		{
			Invalid,
			Home,
			DungeonMine,
			DungeonNotMine,
			OutsideGood,
			OutsideEvil,
		}

		/// <summary>View angles and zoom range of one kind of region.</summary>
		[Serializable]
		public class Settings
		{
			public float YawBase;
			public float Pitch = 55f;
			public float MinDistance = 8f;
			public float MaxDistance = 30f;
		}

		public static GodsCamera instance;
		public static Camera mainCamera;
		public static bool Debug_DisableAutoFocus;

		public static readonly Settings SettingsInside = new Settings { YawBase = 45f };
		public static readonly Settings SettingsOutside = new Settings { YawBase = 0f, Pitch = 50f, MaxDistance = 45f };

		/// <summary>The camera that renders the world at the moment: the main camera, or a camera of a cinematic.</summary>
		public static Camera CurrentRenderCamera { get { return Camera.current != null ? Camera.current : mainCamera; } }

		/// <summary>
		/// The cursor in viewport coordinates: the mouse, or with a joystick the virtual cursor
		/// MoveCursor moves.
		/// </summary>
		public static Vector3 MousePositionViewport
		{
			get
			{
				if (instance != null && instance.useVirtualCursor)
					return instance.virtualCursor;
				return new Vector3(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height, 0f);
			}
		}

		/// <summary>The camera is moved by hand (debug): the input moves and turns it freely, nothing else positions it.</summary>
		public bool FreeCam;

		/// <summary>Height of the camera above the ground it looks at.</summary>
		public float Height
		{
			get { return transform.position.y - lookAtPosition.ToVector3Ground().y; }
		}

		/// <summary>How fast ZoomCamera changes ZoomPercentage per unit of input.</summary>
		public float zoomSpeed = 0.1f;

		bool useVirtualCursor;
		Vector3 virtualCursor = new Vector3(0.5f, 0.5f, 0f);

		/// <summary>Moves the looked-at point by the screen-aligned offset in metres (x to the right, y up the screen).</summary>
		public void MoveCamera(Vector2 delta)
		{
			var yaw = Quaternion.Euler(0f, GetRotatedYaw(), 0f);
			MoveCameraWorldSpace(yaw * new Vector3(delta.x, 0f, delta.y));
		}

		/// <summary>Moves the looked-at point by the world offset (height ignored).</summary>
		public void MoveCameraWorldSpace(Vector3 delta)
		{
			glideUntil = 0f;
			followTarget = null;
			delta.y = 0f;
			LookAtPosition = (lookAtPosition.ToVector3Ground() + delta).ToPos();
		}

		/// <summary>Moves the virtual (joystick) cursor; the amount is in the same units as MoveCamera, 100 crossing the screen.</summary>
		public void MoveCursor(Vector2 delta)
		{
			useVirtualCursor = true;
			virtualCursor.x = Mathf.Clamp01(virtualCursor.x + delta.x / 100f);
			virtualCursor.y = Mathf.Clamp01(virtualCursor.y + delta.y / 100f);
		}

		/// <summary>Zooms out for positive amounts and in for negative ones.</summary>
		public void ZoomCamera(float amount)
		{
			ZoomPercentage = Mathf.Clamp01(ZoomPercentage + amount * zoomSpeed);
			UpdateTransform();
		}

		/// <summary>Makes the camera render into the texture, or to the screen for null.</summary>
		public void SetRenderTexture(RenderTexture texture)
		{
			if (Camera != null)
				Camera.targetTexture = texture;
		}

		public event Action<CameraStatus, OwnerEn> OnModeChanged;
		public event Action CurrentTerrainChanged;

		public CameraStatus cameraStatus { get; private set; }
		public CameraStatus CameraStatusCached { get { return cameraStatus; } }
		public EvilTerrain CurrentTerrain { get; private set; }

		/// <summary>0 when zoomed in fully, 1 when zoomed out fully.</summary>
		public float ZoomPercentage = 0.5f;

		public float moveSpeed = 8f;

		Pos lookAtPosition;
		int rotationSteps;
		float shakeForce;
		float shakeUntil;
		Transform followTarget;
		Pos followOffset;
		float followUntil;
		Vector3 glideTarget;
		float glideUntil;

		public Camera Camera { get; private set; }

		public Pos LookAtPosition
		{
			get { return lookAtPosition; }
			set
			{
				lookAtPosition = value;
				UpdateTransform();
			}
		}

		Settings CurrentSettings { get { return CurrentTerrain is OutsideTerrain ? SettingsOutside : SettingsInside; } }

		void Awake()
		{
			instance = this;
			Camera = GetComponent<Camera>();
			mainCamera = Camera;
		}

		void OnDestroy()
		{
			if (instance == this)
			{
				instance = null;
				mainCamera = null;
			}
		}

		void Update()
		{
			if (followTarget != null && Time.time < followUntil)
				LookAtPosition = followTarget.position.ToPos() + followOffset;
			else if (Time.time < glideUntil)
				LookAtPosition = Vector3.Lerp(lookAtPosition.ToVector3Ground(), glideTarget, 1f - Mathf.Exp(-moveSpeed * Time.deltaTime)).ToPos();
			else
				UpdateTransform();
		}

		/// <summary>The yaw the view has: the region's base yaw turned by the steps of 90 degrees the player rotated.</summary>
		public float GetRotatedYaw()
		{
			return CurrentSettings.YawBase + rotationSteps * 90f;
		}

		/// <summary>Turns the view by steps of 90 degrees; 0 turns it back to the region's base yaw.</summary>
		public void RotateCamera(int direction)
		{
			rotationSteps = direction == 0 ? 0 : (rotationSteps + direction + 4) % 4;
			UpdateTransform();
		}

		public void MoveCameraTo(Vector3 position)
		{
			glideUntil = 0f;
			followTarget = null;
			LookAtPosition = position.ToPos();
		}

		/// <summary>
		/// Glides to the position plus offset within duration seconds when it is farther than
		/// threshold, jumps there otherwise; zoomPercentage below 0 keeps the zoom.
		/// </summary>
		public void MoveCameraSmoothThreshold(Vector3 position, Pos offset, float threshold, float zoomPercentage, float duration)
		{
			var target = position + offset.ToVector3Zero();
			if (zoomPercentage >= 0f)
				ZoomPercentage = Mathf.Clamp01(zoomPercentage);
			if ((target - lookAtPosition.ToVector3Ground()).magnitude > threshold)
				MoveCameraTo(target);
			else
			{
				followTarget = null;
				glideTarget = target;
				glideUntil = Time.time + duration;
			}
		}

		public Ray ViewportPointToRay(Vector3 viewportPoint)
		{
			return Camera.ViewportPointToRay(viewportPoint);
		}

		/// <summary>Renders the camera's view at the given size, as PNG data.</summary>
		public byte[] MakeScreenShot(int width, int height)
		{
			var rt = new RenderTexture(width, height, 24);
			var previous = Camera.targetTexture;
			Camera.targetTexture = rt;
			Camera.Render();
			var active = RenderTexture.active;
			RenderTexture.active = rt;
			var shot = new Texture2D(width, height, TextureFormat.RGB24, false);
			shot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
			shot.Apply();
			RenderTexture.active = active;
			Camera.targetTexture = previous;
			Destroy(rt);
			var png = shot.EncodeToPNG();
			Destroy(shot);
			return png;
		}

		void UpdateTransform()
		{
			if (FreeCam)
				return;
			var settings = CurrentSettings;
			var distance = Mathf.Lerp(settings.MinDistance, settings.MaxDistance, ZoomPercentage);
			var rotation = Quaternion.Euler(settings.Pitch, GetRotatedYaw(), 0f);
			var center = lookAtPosition.ToVector3Ground();
			var shake = Time.time < shakeUntil ? UnityEngine.Random.insideUnitSphere * shakeForce : Vector3.zero;
			transform.rotation = rotation;
			transform.position = center - rotation * Vector3.forward * distance + shake;
			UpdateRegion(center);
		}

		void UpdateRegion(Vector3 center)
		{
			var terrain = EvilTerrain.GetClosestTerrain(center);
			if (terrain == CurrentTerrain)
				return;
			CurrentTerrain = terrain;
			var owner = terrain == null ? OwnerEn.Invalid : OwnerClient.Get(terrain.gameObject);
			if (terrain == null)
				cameraStatus = CameraStatus.Invalid;
			else if (terrain is OutsideTerrain)
				cameraStatus = OwnerClient.IsOwnerEvil(owner) ? CameraStatus.OutsideEvil : CameraStatus.OutsideGood;
			else
				cameraStatus = owner == OwnerClient.Myself ? CameraStatus.DungeonMine : CameraStatus.DungeonNotMine;
			if (CurrentTerrainChanged != null)
				CurrentTerrainChanged();
			if (OnModeChanged != null)
				OnModeChanged(cameraStatus, owner);
		}

		#region RPCs

		[RPCTarget]
		public static void StartCameraShake(float force, float duration)
		{
			if (instance == null)
				return;
			instance.shakeForce = force;
			instance.shakeUntil = Time.time + duration;
		}

		[RPCTarget]
		static void MoveCameraToPos(Pos pos, float duration, Pos offset)
		{
			if (instance != null)
				instance.MoveCameraSmoothThreshold(pos.ToVector3Ground(), offset, 0f, -1f, duration);
		}

		[RPCTarget]
		static void MoveCameraFollowEntity(GameObject target, float duration, Pos offset)
		{
			if (instance == null || target == null)
				return;
			instance.followTarget = target.transform;
			instance.followOffset = offset;
			instance.followUntil = Time.time + duration;
		}

		[RPCTarget]
		public static void StopCameraFollow()
		{
			if (instance == null)
				return;
			instance.followTarget = null;
			instance.glideUntil = 0f;
		}

		/// <summary>A unit of the player went through a teleporter he was watching: the camera goes along.</summary>
		[RPCTarget]
		static void ConsiderMoveCameraFromTeleportToTarget(GameObject obj, Pos teleporterPosition, Pos targetPosition)
		{
			if (instance == null || Debug_DisableAutoFocus)
				return;
			if (instance.Camera.IsPointVisible(teleporterPosition.ToVector3Ground()))
				instance.MoveCameraTo(targetPosition.ToVector3Ground());
		}

		#endregion
	}

	public static class CameraExtensions
	{
		/// <summary>True if the point is in front of the camera and inside its view.</summary>
		public static bool IsPointVisible(this Camera camera, Vector3 point)
		{
			return IsInView(camera, point, 0f);
		}

		/// <summary>As IsPointVisible, with a margin of a fifth of the view around it.</summary>
		public static bool IsPointNearlyVisible(this Camera camera, Vector3 point)
		{
			return IsInView(camera, point, 0.2f);
		}

		static bool IsInView(Camera camera, Vector3 point, float margin)
		{
			var vp = camera.WorldToViewportPoint(point);
			return vp.z > 0f && vp.x >= -margin && vp.x <= 1f + margin && vp.y >= -margin && vp.y <= 1f + margin;
		}
	}
}
