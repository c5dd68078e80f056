using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Seltalia.Shared;

using TeamUtility.IO;

using Debug = UnityEngine.Debug;

namespace Seltalia.Client
{
	[ExecuteInEditMode]
	[UpdatePriority(100)]
	public class EvilInputManager : EvilBehaviour, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate
	{
		// This is the ordered list of all the modes
		[NonSerialized]
		List<InputMode> _modes;
		List<InputMode> modes
		{
			get
			{
				// fill list
				if (_modes == null)
				{
					_modes = new List<InputMode>();
					foreach (Type type in defaultModes)
					{
						Component item = GetComponent(type);
						if (item == null)
							item = gameObject.AddComponent(type);
						_modes.Add((InputMode) item);
					}
				}
				return _modes;
			}
		}


		[NonSerialized]
		public bool applicationHasFocus = true;


		// Order is important!
		/* List of all modes, not dependent on game state */
		private static Type[] defaultModes = {
				typeof (PausedInputMode),
				typeof (ChatInputMode),
				typeof (GUIInputMode),
				typeof (RingMenuInputMode),
				typeof (CameraInputMode),
				typeof (SkillCastMode),
				typeof (MoveToMode),
				typeof (RTSInputMode),
				typeof (BuildGimmickInputMode),
				typeof (BuildRoomMode),
				typeof (FillTileInputMode),
				typeof (DungeonInputMode),
				typeof (DigTileInputMode),
				typeof (HotkeyInputMode),
			};
			/* List of modes according to the active game mode */
		private static Type[][] defaultActiveModes =
		{
			// Dungeon
			new Type[]
			{
				typeof (ChatInputMode),
				typeof (GUIInputMode),
				typeof (RingMenuInputMode),
				typeof (CameraInputMode),
				typeof (HotkeyInputMode),
				typeof (DungeonInputMode),
				typeof (DigTileInputMode)
			},
			// RTS
			new Type[]
			{
				typeof (ChatInputMode),
				typeof (GUIInputMode),
				typeof (RingMenuInputMode),
				typeof (CameraInputMode),
				typeof (HotkeyInputMode),
				typeof (RTSInputMode)
			},
			// Cinematic
			new Type[]
			{
				typeof (ChatInputMode),
				typeof (GUIInputMode),
				typeof (RingMenuInputMode),
				typeof (CameraInputMode),
				typeof (HotkeyInputMode)
			},
		};	
		
		void IEvilUpdate.EvilUpdate()
		{
			if (EvilUI.IsVideoPlaying() && SkipVideoPressed())
			{
				EvilUI.StopVideo();
				return;
			}

			if (CinematicManagerClient.IsCinematicModeEnabled() && SkipVideoPressed())
			{
				CinematicManagerClient.CancelCinematic();
				return;
			}

			if (!Application.isPlaying || IsInputBlocked())
			{
				return;
			}

			Profiler.BeginSample("UpdateModes");
			for (int i = 0; i < modes.Count; i++)
			{
				if (blockDigging && modes[i] is DigTileInputMode)
					continue;

				Profiler.BeginSample(modes[i].GetType().Name);
				modes[i].UpdateMode();
				Profiler.EndSample();
			}
			Profiler.EndSample();

			Profiler.BeginSample("KeyboardUpdate");
			KeyboardUpdate();
			Profiler.EndSample();

			Profiler.BeginSample("ButtonUpdate");
			ButtonUpdate();
			Profiler.EndSample();

			Profiler.BeginSample("MouseUpdate");
			MouseUpdate();
			Profiler.EndSample();

			Profiler.BeginSample("AxisUpdate");
			AxisUpdate();
			Profiler.EndSample();
		}


		public static bool IsInputBlocked()
		{
			return EvilUI.IsLoading || CinematicManagerClient.IsCinematicModeEnabled();
		}

		private static EvilInputManager _instance;

		private Vector2 lastMousePos;
		public static EvilInputManager instance
		{ get
			{

				EvilInputManager result;
				if (_instance != null)
				{
					result = _instance;
				}
				else
				{
					result = FindObjectOfType<EvilInputManager>();
					_instance = result;
				}
				return result;
			} }
		bool joystick;

		public static bool Joystick
		{
			get
			{
				return instance != null && _instance.joystick;
			}
		}

		public bool blockDigging;

		protected override void EvilStart()
		{
			base.EvilStart();
			if (!Application.isPlaying)
				return;

			// Deactivate all modes, the game mode will turn on the ones it needs
			DungeonInputMode dungeonMode = Get<DungeonInputMode>();
			if (dungeonMode != null)
				dungeonMode.isActive = false;
			RTSInputMode rtsMode = Get<RTSInputMode>();
			if (rtsMode != null)
				rtsMode.isActive = false;

			receivedMouseDown = new InputMode[8];
			
			InputMode mode5 = Get<BuildRoomMode>();
			if (mode5)
				mode5.isActive = false;
			mode5 = Get<SkillCastMode>();
			if (mode5)
				mode5.isActive = false;
			mode5 = Get<MoveToMode>();
			if (mode5)
				mode5.isActive = false;
			mode5 = Get<BuildGimmickInputMode>();
			if (mode5)
				mode5.isActive = false;
			mode5 = Get<FillTileInputMode>();
			if (mode5)	
				mode5.isActive = false;
		}

		InputDevice currentDevice;
		

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();
			allKeyCodes = Enum<KeyCode>.GetValues();
			allAxes = InputManager.GetAllAxisNames();
			allButtons = InputManager.GetAllButtonNames();
			if (InputAdapter.Instance != null)
			{
				currentDevice = InputAdapter.inputDevice;
				joystick = (currentDevice == InputDevice.Joystick);
				InputAdapter.Instance.InputDeviceChanged += InputDeviceChanged;
			}
		}

		void InputDeviceChanged(InputDevice device)
		{
			currentDevice = device;
			allAxes = InputManager.GetAllAxisNames();
			allButtons = InputManager.GetAllButtonNames();

			var actionPanels = ListPool<ActionsPanel>.Get();
			var ringPanels = ListPool<RingMenuPanel>.Get();
			try
			{
				joystick = (device == global::TeamUtility.IO.InputDevice.Joystick);
				if (joystick)
				{
					EvilUI.Instance.GetComponentsInChildren<ActionsPanel>(true, actionPanels);
					for (int i = 0; i < actionPanels.Count; i++)
						actionPanels[i].gameObject.SetActive(false);
					EvilUI.Instance.GetComponentsInChildren<RingMenuPanel>(true, ringPanels);
					for (int i = 0; i < ringPanels.Count; i++)
						ringPanels[i].gameObject.SetActive(true);
				}
				else
				{
					EvilUI.Instance.GetComponentsInChildren<RingMenuPanel>(true, ringPanels);
					for (int i = 0; i < ringPanels.Count; i++)
						ringPanels[i].gameObject.SetActive(false);
					EvilUI.Instance.GetComponentsInChildren<ActionsPanel>(true, actionPanels);
					for (int i = 0; i < actionPanels.Count; i++)
						actionPanels[i].gameObject.SetActive(true);
				}
			}
			finally
			{
				ListPool<ActionsPanel>.Free(ref actionPanels);
				ListPool<RingMenuPanel>.Free(ref ringPanels);
			}
		}

		public bool[] GetDefaultActiveModes(GameInputMode.Mode mode)
		{
			bool[] active = new bool[modes.Count];
			for (int j = 0; j < modes.Count; j++)
			{
				Type[] activeList = defaultActiveModes[(int)mode];
				if (Array.IndexOf(activeList, modes[j].GetType()) != -1)
					active[j] = true;
			}
			return active;
		}

		public bool[] GetModesActiveState()
		{
			return modes.Select(m => m.isActive).ToArray();
		}

		public void SetModesActiveState(bool[] active)
		{
			if (active == null)
				return;
			LoggingBase<UnityEngine.Object>.Assert(this, modes.Count == active.Length, "Number of modes doesn't match number of activations");
			for (int i = 0; i < active.Length; i++)
				modes[i].isActive = active[i];
		}

		void OnApplicationFocus(bool focusStatus)
		{
			applicationHasFocus = focusStatus;
		}

		bool SkipVideoPressed()
		{
			return Joystick ?
			InputManager.GetButtonDown("InGameMenu") || InputManager.GetButtonDown("Cancel") :
				Input.GetKeyDown(KeyCode.Escape);
		}

		InputMode Send(Func<InputMode, InputResult> fn)
		{
			return Send(fn, null);
		}

		InputMode Send(Func<InputMode, InputResult> fn, InputMode stopAt)
		{
			// Send to active modes in order
			for (int i = 0; i < modes.Count; i++)
			{
				if (blockDigging && modes[i] is DigTileInputMode)
				{
					continue;
				}

				Profiler.BeginSample(modes[i].GetType().Name);
				try
				{
					if (modes[i] == stopAt)
					{
						if (modes[i].isActive)
							fn(modes[i]);
						return null;
					}
					if (!modes[i].isActive)
						continue;
					InputResult r = fn(modes[i]);
					if (r == InputResult.Completed)
						return modes[i];
				}
				finally
				{
					Profiler.EndSample();
				}
			}
			return null;
		}

		KeyCode[] allKeyCodes;
		string[] allAxes;
		string[] allButtons;

		void KeyboardUpdate()
		{
#if UNITY_STANDALONE_OSX && !UNITY_EDITOR
            ProcessDigitKeyAsNumPad();
#endif
			
            for (int i = 0; i < allKeyCodes.Length; ++i)
			{
				KeyCode code = allKeyCodes[i];
				if (Input.GetKeyDown(code))
					SendKeyDown(code);
				if (Input.GetKey(code))
					SendKey(code);
				if (Input.GetKeyUp(code))
					SendKeyUp(code);
            }
			
		}
        
#if UNITY_STANDALONE_OSX && !UNITY_EDITOR
        void ProcessDigitKeyAsNumPad()
        {
            if (Input.GetKeyDown(KeyCode.Alpha0))
            {
                ForceTapNumPadKey(KeyCode.Keypad0);
            }
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                ForceTapNumPadKey(KeyCode.Keypad1);
            }
            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                ForceTapNumPadKey(KeyCode.Keypad2);
            }
            if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                ForceTapNumPadKey(KeyCode.Keypad3);
            }
            if (Input.GetKeyDown(KeyCode.Alpha4))
            {
                ForceTapNumPadKey(KeyCode.Keypad4);
            }
            if (Input.GetKeyDown(KeyCode.Alpha5))
            {
                ForceTapNumPadKey(KeyCode.Keypad5);
            }
            if (Input.GetKeyDown(KeyCode.Alpha6))
            {
                ForceTapNumPadKey(KeyCode.Keypad6);
            }
            if (Input.GetKeyDown(KeyCode.Alpha7))
            {
                ForceTapNumPadKey(KeyCode.Keypad7);
            }
            if (Input.GetKeyDown(KeyCode.Alpha8))
            {
                ForceTapNumPadKey(KeyCode.Keypad8);
            }
            if (Input.GetKeyDown(KeyCode.Alpha9))
            {
                ForceTapNumPadKey(KeyCode.Keypad9);
            }
        }

        void ForceTapNumPadKey(KeyCode code)
        {
            SendKeyDown(code);
            SendKey(code);
            SendKeyUp(code);
        }
#endif

        void SendKeyDown(KeyCode key)
		{
			Send(m => m.KeyDown(key));
		}

		void SendKey(KeyCode key)
		{
			Send(m => m.Key(key));
		}

		void SendKeyUp(KeyCode key)
		{
			Send(m => m.KeyUp(key));
		}

		public static Vector2 GetViewportMousePosition()
		{
			return GodsCamera.MousePositionViewport;
		}

		void MouseUpdate()
		{
			Vector2 mousePos = GetViewportMousePosition();
			Vector2 deltaPosition = mousePos - lastMousePos;
			MouseButton mouseButton = MouseButton.None;

			mouseButton |= ((joystick ? InputManager.GetButtonDown("Submit") : Input.GetMouseButtonDown(0)) ? MouseButton.Left : 0);
			mouseButton |= ((joystick ? InputManager.GetButtonDown("Cancel") : Input.GetMouseButtonDown(1)) ? MouseButton.Right : 0);
			mouseButton |= (Input.GetMouseButtonDown(2) ? MouseButton.Middle : 0);

			if (mouseButton != MouseButton.None)
			{
				Profiler.BeginSample("Send MouseButtonDown");
				receivedMouseDown[(int)mouseButton] = Send(m => m.MouseButtonDown(new MouseEventArgs(mousePos, deltaPosition, mouseButton)));
				Profiler.EndSample();
			}
			

			mouseButton = MouseButton.None;
			mouseButton |= ((joystick ? InputManager.GetButton("Submit") : Input.GetMouseButton(0)) ? MouseButton.Left : 0);
			mouseButton |= ((joystick ? InputManager.GetButton("Cancel") : Input.GetMouseButton(1)) ? MouseButton.Right : 0);
			mouseButton |= (Input.GetMouseButton(2) ? MouseButton.Middle : 0);

			if (mouseButton != MouseButton.None)
			{
				Profiler.BeginSample("Send MouseButton");
				Send(m => m.MouseButton(new MouseEventArgs(mousePos, deltaPosition, mouseButton)));
				Profiler.EndSample();
			}
			if (deltaPosition != Vector2.zero)
			{
				Profiler.BeginSample("Send MouseMove");
				Send(m => m.MouseMove(new MouseEventArgs(mousePos, deltaPosition, mouseButton)));
				Profiler.EndSample();
			}

			mouseButton = MouseButton.None;
			mouseButton |= ((joystick ? InputManager.GetButtonUp("Submit") : Input.GetMouseButtonUp(0)) ? MouseButton.Left : 0);
			mouseButton |= ((joystick ? InputManager.GetButtonUp("Cancel") : Input.GetMouseButtonUp(1)) ? MouseButton.Right : 0);
			mouseButton |= (Input.GetMouseButtonUp(2) ? MouseButton.Middle : 0);

			if (mouseButton != MouseButton.None)
			{
				Profiler.BeginSample("Send MouseButtonUp");
				Send(m => m.MouseButtonUp(new MouseEventArgs(mousePos, deltaPosition, mouseButton)), receivedMouseDown[(int)mouseButton]);
				Profiler.EndSample();
				receivedMouseDown[(int)mouseButton] = null;
			}

			lastMousePos = mousePos;
			Profiler.BeginSample("UpdateEvilHandMode");
			UpdateEvilHandMode();
			Profiler.EndSample();
		}

		void SendButtonDown(string button)
		{
			Send(m => m.ButtonDown(button));
		}

		void SendButton(string button)
		{
			Send(m => m.Button(button));
		}

		void SendButtonUp(string button)
		{
			Send(m => m.ButtonUp(button));
		}

		void ButtonUpdate()
		{
			for (int i = 0; i < allButtons.Length; ++i)
			{
				string button = allButtons[i];
				if (button == "Submit" || button == "Cancel")
					continue;
				if (InputManager.GetButtonDown(button))
					SendButtonDown(button);
				if (InputManager.GetButton(button))
					SendButton(button);
				if (InputManager.GetButtonUp(button))
					SendButtonUp(button);
			}
		}

		private void HandleAxisUpdate(string axis)
		{
			float value =  InputManager.GetAxis(axis);
			if (Time.timeScale < 1.0f) { value = InputManager.GetAxisRaw(axis); }
			if (value != 0)
			{
				Send(m => m.Axis(new AxisEventArgs(axis, value)));
			}
		}

		void AxisUpdate()
		{
			for (int i = 0; i < allAxes.Length; ++i)
			{
				HandleAxisUpdate(allAxes[i]);
			}
		}

		public int GetIndex<T>()
		{
			for (int i = 0; i < modes.Count; i++)
			{
				if (typeof (T).IsAssignableFrom(modes[i].GetType()))
				{
					return i;
				}
			}
			return -1;
		}
		public T Get<T>() where T : InputMode
		{
			foreach (InputMode inputMode in modes)
			{
				if (typeof (T).IsAssignableFrom(inputMode.GetType()))
				{
					return (T) inputMode;
				}
			}
			return null;
		}


		InputMode[] receivedMouseDown;

		public void UpdateEvilHandMode()
		{
			if (EvilHand.MyHand == null)
				return;
			InputMode mode = Send(m => m.UpdateActionVisualization());
			if (mode == null && EvilHand.MyHand.visualizedCarry == null)
			{
				EvilHand.MyHand.SetRune(EvilHandRunes.Nothing);
				EvilHand.MyHand.SetRuneColor(Color.white);
			}
		}


		[RPCTarget(true)]
		static void BlockDigging(bool blocked)
		{
			instance.blockDigging = blocked;
			if (blocked)
				TileMarkerManagerClient.UnmarkTiles(MarkerLayer.Hover);
		}

		EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
		{
			get { return _Debug_Updater; }
			set { _Debug_Updater = value; }
		}
	}

}
