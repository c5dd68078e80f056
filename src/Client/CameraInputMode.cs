/*
 * Moves the shared god camera from player input. A middle-button drag pans across the terrain, a
 * right-button drag turns the free camera, axes zoom and move the camera or cursor, and a mouse
 * held at the edge of a fullscreen window scrolls. MouseButtonDown stores the press time and
 * viewport position, and MouseMove uses them to start and continue a pan. The pan ends in
 * TryFinishDragMove, called on middle release or on any move without the middle button. The static
 * BlockScroll flag turns off panning, axis handling, cheat keys and edge scrolling for every
 * instance.
 */
using SeltaliaAsync.Evil;
using Seltalia.Shared;
using UnityEngine;
using TeamUtility.IO;
using Seltalia.Internal.Client;
using System.IO;

namespace Seltalia.Client {
	public class CameraInputMode : InputMode {
		/// <summary>
		/// Only gates the save/load menu in OnGUI; screenshot handling runs either way.
		/// </summary>
		public bool UseSelmevikGUI = true;

		public CameraInputMode ()
		{
		}

		private GodsCamera godsCamera { get { return GodsCamera.instance; } }

		/// <summary>
		/// Time.time at which UpdateMode pauses the game again after Step; -1 means no pause is
		/// pending.
		/// </summary>
		private float stopAtTime = -1;

		/// <summary>
		/// Unscaled time of the last right or middle press; a pan held longer than 0.25 s after it
		/// becomes exclusive.
		/// </summary>
		private float clickTime;
		/// <summary>
		/// Width in pixels of the edge-scroll band, e.g. on a 1920-wide screen x &gt;= 1916 scrolls
		/// right and x &lt;= 3 scrolls left.
		/// </summary>
		public const int ScreenBorderScrollTolerance = 3;

		/// <summary>
		/// Set on middle press and cleared on release or on any move without the middle button, so
		/// a pan never starts from an old click position.
		/// </summary>
		private bool middleClickPositionValid;
		private Vector2 clickPositionVP;
		/// <summary>
		/// Previous cursor position, used as the base for the rotation delta of the next right-drag
		/// move.
		/// </summary>
		private Vector2 lastPositionVP;
		/// <summary>
		/// Static, so setting it affects every camera input mode at once.
		/// </summary>
		[HideInInspector]
		public static bool BlockScroll;

		/// <summary>
		/// Clears any half-finished drag state and arms blockScrollAfterStart so that UpdateMode
		/// skips edge scrolling while the mouse still reads (0,0).
		/// </summary>
		protected override void OnEvilEnable () {
			base.OnEvilEnable ();
			dragMoveStarted = dragMoveExclusive = dragRotate = false;
			TeamUtility.IO.InputManager.Reinitialize ();
			blockScrollAfterStart = true;
		}

		/// <summary>
		/// Both right and middle presses reset the anchor and the last position to the press point;
		/// only the middle press makes a pan possible.
		/// </summary>
		public override InputResult MouseButtonDown (MouseEventArgs e)
		{
			if (e.Right) {
				clickTime = Time.unscaledTime;
				clickPositionVP = e.positionVP;
				lastPositionVP = e.positionVP;
				return InputResult.Handled;
			} else if (e.Middle) {
				middleClickPositionValid = true;
				clickTime = Time.unscaledTime;
				clickPositionVP = e.positionVP;
				lastPositionVP = e.positionVP;
				if (!BlockScroll)
					EvilHand.MyHand.sageController.dragMouse = true;
				return InputResult.Handled;
			}
			return InputResult.Nothing;
		}

		/// <summary>
		/// Prefers a hit on the dungeon top, then falls back to the ground plane y = 0. A ray that
		/// is parallel to the plane or points away from it yields Vector3.zero.
		/// </summary>
		private Vector3 GetTerrainHitPoint (Ray ray) 
		{
			Vector3 stuff;
			if (Picking.PickDungeonTop (ray, out stuff))
				return stuff;
			var terrainPlane = new Plane (Vector3.up, 0f);
			float distance;
			if (terrainPlane.Raycast (ray, out distance)) 
			{
				return ray.GetPoint (distance);
			}
			return Vector3.zero;
		}


		public bool IsDragging { get { return dragMoveStarted; } }

		private bool dragRotate;
		private bool dragMoveExclusive;
		private bool dragMoveStarted;
		/// <summary>
		/// World point under the cursor when the pan began; the camera is shifted so this point
		/// stays under the cursor.
		/// </summary>
		private Vector3 dragMoveWorldPos;
		/// <summary>
		/// True after enabling until the first frame whose mouse position is not (0,0).
		/// </summary>
		bool blockScrollAfterStart;

		public override InputResult MouseMove (MouseEventArgs e) 
		{

			if (godsCamera == null || EvilHand.MyHand == null) return InputResult.Nothing;

			// Any move event without the middle button ends a pan that is running.
			if(! e.Middle)	{
				TryFinishDragMove();	
				middleClickPositionValid = false;
			}

			if (e.Middle && !BlockScroll) 
			{
				// Once started, the pan keeps running even if the cursor returns exactly to the
				// click point.
				var moved = (Vector2.Distance(clickPositionVP, e.positionVP) > 0 || dragMoveStarted);
				if (moved && middleClickPositionValid)
				{
					// The anchor is taken from the original click position, not from the current
					// one, so the first move already pans by the full offset.
					if (!dragMoveStarted)	{
						var ray = godsCamera.ViewportPointToRay (clickPositionVP);
						dragMoveWorldPos = GetTerrainHitPoint (ray);
						dragMoveStarted = true;
					}
					// Only exclusive pans make MouseButtonUp report Completed; a quick middle
					// click returns Nothing and falls through.
					if (Time.unscaledTime - clickTime > 0.25f)
						dragMoveExclusive = true;
					var ray2 = godsCamera.ViewportPointToRay (e.positionVP);
					var newWorldPos = GetTerrainHitPoint (ray2);
					// Flattened offset between the anchor and the current hit. E.g. anchor
					// (10,0,5) and a current hit of (12,0,5) give diff (2,0,0), so the camera
					// moves by (-2,0,0) and the anchor slides back under the cursor.
					var diff = newWorldPos - dragMoveWorldPos;
					diff.y = 0;
					godsCamera.MoveCameraWorldSpace (-diff);
					return InputResult.Handled;
				} else 
					lastPositionVP = e.positionVP;
			}

			// Turns the viewport delta into degrees. E.g. with Screen.width 1920 an upward move of
			// 0.01 lowers x by 1920*0.01/4 = 4.8.
			if (godsCamera.FreeCam && e.Right) {

				var ownDiff = e.positionVP - lastPositionVP;
				var v = godsCamera.Camera.transform.localEulerAngles;
				v.x -= Screen.width * ownDiff.y / 4;	
				v.y += Screen.height * ownDiff.x / 4;
				godsCamera.Camera.transform.localEulerAngles = v;

				lastPositionVP = e.positionVP;
			}

			return base.MouseMove (e);
		}

		public override InputResult MouseButtonUp (MouseEventArgs e)
		{
			if (e.Middle) {
				middleClickPositionValid = false;
				var finishResult = TryFinishDragMove ();
				if (finishResult != InputResult.Nothing)
					return finishResult;
			}
			return InputResult.Nothing;
		}

		/// <summary>
		/// Always clears both drag flags and the hand's dragMouse. It returns Completed only if the
		/// pan had become exclusive.
		/// </summary>
		InputResult TryFinishDragMove ()
		{
			var res = dragMoveExclusive;
			dragMoveExclusive = dragMoveStarted = false;
			EvilHand.MyHand.sageController.dragMouse = false;
			return res ? InputResult.Completed : InputResult.Nothing;
		}

		public override InputResult Axis (AxisEventArgs e)
		{
			if (BlockScroll)
				return base.Axis(e);

			// 24 units per second, or 60 with Shift held, applied through unscaledDeltaTime so
			// movement still works while the game is paused.
			var speedFactor = 24f;

			if (ShiftPressed ())
				speedFactor *= 2.5f;

			switch (e.name) 
			{
				case "Zoom":
					if (godsCamera.FreeCam) {
						// Free-camera zoom changes the field of view only while Control is held: a
						// value of 1 lowers it by 15 degrees, or by 112.5 with Shift, clamped to
						// 1..179.
						if(ControlPressed ())
							godsCamera.GetComponent<Camera>().fieldOfView = Mathf.Clamp(godsCamera.GetComponent<Camera>().fieldOfView - e.value * 15 * (!ShiftPressed()?1:7.5f), 1, 179);
					} else {
						godsCamera.ZoomCamera (-e.value);
					}
					break;
				case "Vertical":
					if (godsCamera.FreeCam) {
						godsCamera.Camera.transform.position += godsCamera.Camera.transform.forward * e.value * speedFactor * Time.unscaledDeltaTime;
					} else {
						godsCamera.MoveCamera (new Vector2 (0, e.value * speedFactor) * Time.unscaledDeltaTime);
					}
					break;
				case "Horizontal":
					if (godsCamera.FreeCam) {
						godsCamera.Camera.transform.position += godsCamera.Camera.transform.right * e.value * speedFactor * Time.unscaledDeltaTime;
					} else {
						godsCamera.MoveCamera (new Vector2 (e.value * speedFactor, 0) * Time.unscaledDeltaTime);
					}
					break;
				case "MoveCursorVertical":
					godsCamera.MoveCursor (new Vector2 (0, e.value * speedFactor) * Time.unscaledDeltaTime);
					break;
				case "MoveCursorHorizontal":
					godsCamera.MoveCursor (new Vector2 (e.value * speedFactor, 0) * Time.unscaledDeltaTime);
					break;
				default: break;
			}

			return base.Axis (e);
		}

		/// <summary>
		/// Cheat keys need Config.EnableCheats, or Config.IsDebugVersion when that is null, and the
		/// profiler must be hidden. F3 and F4 halve or double the speed within 0..100, e.g. 1 → 2 →
		/// 4. A speed of 0 stays 0 under both keys. Each speed change is also sent to the server.
		/// </summary>
		public override InputResult KeyDown (KeyCode key) {
			if(BlockScroll)
				return base.KeyDown(key);
			if (Config.EnableCheats ?? Config.IsDebugVersion) {
				if (ProfilerClient.Instance == null || !ProfilerClient.Instance.ShowProfiler) {
					switch (key) {
					case KeyCode.F2:
						if (Time.timeScale == 0)
							Time.timeScale = 1;
						else
							Time.timeScale = 0;
						RNetworkServer.SetServerSpeed(Time.timeScale);
						return InputResult.Completed;
					case KeyCode.F3:
						Time.timeScale = Mathf.Clamp (Time.timeScale / 2, 0, 100); //100 should be enough to test
						RNetworkServer.SetServerSpeed(Time.timeScale);
						DPM.AddText2D ("Setting speed to: " + Time.timeScale, new Vector2 (100, 100), Color.white, 1);
						return InputResult.Completed;
					case KeyCode.F4:
						Time.timeScale = Mathf.Clamp (Time.timeScale * 2, 0, 100); //100 should be enough to test
						RNetworkServer.SetServerSpeed(Time.timeScale);
						DPM.AddText2D ("Setting speed to: " + Time.timeScale, new Vector2 (100, 100), Color.white, 1);
						return InputResult.Completed;
					case KeyCode.F11:
						godsCamera.FreeCam = !godsCamera.FreeCam;
						return InputResult.Completed;
					}
				}
			}
			return base.KeyDown (key);
		}

		/// <summary>
		/// Unpauses, advances the server one step and lets UpdateMode pause again 0.05 s of game
		/// time later.
		/// </summary>
		public void Step ()
		{
			Time.timeScale = 1;
			RNetworkServer.DoOneServerStep ();
			stopAtTime = Time.time + 0.05f;//20 frames a second
		}

		/// <summary>
		/// Holds the text field contents between OnGUI calls.
		/// </summary>
		string tmpSaveName = "my new save";

		void OnGUI () {
			if (UseSelmevikGUI) {
				if (showMenu) {
					if (GUI.Button(new Rect(200, 200, 400, 40), "Quicksave")) {
						NetworkClient.Instance.DoSaveGame("quicksave");
					}
					if (GUI.Button(new Rect (200, 250, 400, 40), "Quickload")) 
					{
						UtilsClient.InGameQuickLoad ();
					}
					tmpSaveName = GUI.TextField(new Rect (200, 300, 300, 40), tmpSaveName);
					if (GUI.Button(new Rect(500, 300, 100, 40), "Save")) 
					{
						NetworkClient.Instance.DoSaveGame(tmpSaveName);
					}
					if (GUI.Button(new Rect (200, 400, 400, 40), "Back to MainMenu")) 
					{
						UtilsClient.BackToMainMenu ();
					}
				}
			}
			// The key code is tested against the Print mask and Alt must not be held. Shift and
			// Control each double the supersize: 1, then 2, or 4 with both. Use() consumes the
			// event so no other handler sees it.
			if (Event.current.type == EventType.KeyDown &&
				(Event.current.keyCode & KeyCode.Print) == KeyCode.Print &&
				!Event.current.alt)
			{
				var dir = Utils.GetScreenshotPath ();
				Directory.CreateDirectory (dir);
				int supersize = 1;
				if (Event.current.shift) { supersize *= 2; }
				if (Event.current.control) { supersize *= 2; }
				var path = Path.Combine (
						dir,
						"evil_" + System.DateTime.Now.ToString ("yyyyMMdd_HHmmssff") + ".png"
						);
				Application.CaptureScreenshot (path, supersize);
				Event.current.Use ();
			}

		}

		private bool showMenu = false;

		public override void UpdateMode ()
		{
			// Completes a Step by pausing again once its deadline passes.
			if (stopAtTime > 0 && Time.time >= stopAtTime) {
				stopAtTime = -1;
				Time.timeScale = 0;
			}
			// We need to generously ignore one frame after enabling before by default block scrolling
			if(blockScrollAfterStart) {
				// A mouse reading of exactly (0,0) is treated as not yet known, so no edge
				// scrolling happens from it.
				if(Input.mousePosition.x == 0 && Input.mousePosition.y == 0) {
					return;
				}
				blockScrollAfterStart = false;
			}
			if(BlockScroll){
				return;
			}
			if (EvilInputManager.instance.applicationHasFocus) {
				int moveX = 0;
				int moveY = 0;

				// With the cursor outside the window, MoveCamera is not called at all.
				if ((Input.mousePosition.x < 0 || Input.mousePosition.x > Screen.width || Input.mousePosition.y < 0 || Input.mousePosition.y > Screen.height)) {
					// Out of game window, no need to scroll then
				} else {
					// Edge scrolling happens only in fullscreen and not during a pan; moveX and
					// moveY each end up at -1, 0 or 1.
					if (!dragMoveStarted && Screen.fullScreen) {
						if(Input.mousePosition.x >= Screen.width - 1 - ScreenBorderScrollTolerance) {
							++moveX;
						}	else if(Input.mousePosition.x <= ScreenBorderScrollTolerance) {
							--moveX;
						}
						if(Input.mousePosition.y >= Screen.height - 1 - ScreenBorderScrollTolerance) {
							++moveY;
						} else if(Input.mousePosition.y <= ScreenBorderScrollTolerance) {
							--moveY;
						}
					}
					godsCamera.MoveCamera (new Vector2 (moveX, moveY) * Config.InputCamBorderScrollSpeed * Time.unscaledDeltaTime);
				}
			}
		}
	}
}
