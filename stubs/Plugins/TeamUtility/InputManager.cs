// Stand-in for the TeamUtility Input Manager (TeamUtility.IO) and its input adapter: keeps the configurations it is
// given; no button or key is ever down, every axis reads 0, and a rebinding scan finishes at once with no key.
namespace TeamUtility.IO
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public enum InputType
	{
		Button,
		MouseAxis,
		DigitalAxis,
		AnalogAxis
	}

	public enum InputDevice
	{
		KeyboardAndMouse,
		Joystick
	}

	[Flags]
	public enum ScanFlags
	{
		None = 0,
		Key = 1
	}

	public struct ScanSettings
	{
		public ScanFlags scanFlags;
		public int joystick;
		public float timeout;
		public string cancelScanButton;
		public object userData;
	}

	public struct ScanResult
	{
		public KeyCode key;
		public object userData;
	}

	/// <summary>
	/// Gets the result of a scan; returning false asks for the scan to go on.
	/// </summary>
	public delegate bool ScanHandler(ScanResult result);

	[Serializable]
	public class AxisConfiguration
	{
		public string name;
		public KeyCode positive;
		public KeyCode negative;
		public InputType type;
		public bool invert;
		public int axis;
	}

	[Serializable]
	public class InputConfiguration
	{
		public string name;
		public List<AxisConfiguration> axes = new List<AxisConfiguration>();
	}

	public class InputManager : MonoBehaviour
	{
		public List<InputConfiguration> inputConfigurations = new List<InputConfiguration>();

		public static InputManager Instance { get; private set; }

		public static bool IsScanning { get; private set; }

		void Awake()
		{
			Instance = this;
		}

		public static bool GetButton(string name)
		{
			return false;
		}

		public static bool GetButtonDown(string name)
		{
			return false;
		}

		public static bool GetButtonUp(string name)
		{
			return false;
		}

		public static float GetAxis(string name)
		{
			return 0;
		}

		public static float GetAxisRaw(string name)
		{
			return 0;
		}

		/// <summary>
		/// Names of the axes, of all configurations, that are not buttons.
		/// </summary>
		public static string[] GetAllAxisNames()
		{
			return Names(false);
		}

		public static string[] GetAllButtonNames()
		{
			return Names(true);
		}

		static string[] Names(bool buttons)
		{
			List<string> names = new List<string>();
			if (Instance != null)
			{
				foreach (InputConfiguration configuration in Instance.inputConfigurations)
				{
					foreach (AxisConfiguration axis in configuration.axes)
					{
						if ((axis.type == InputType.Button) == buttons && !names.Contains(axis.name))
							names.Add(axis.name);
					}
				}
			}
			return names.ToArray();
		}

		/// <summary>
		/// No key is ever pressed: the handler gets a result without a key at once, and the scan ends.
		/// </summary>
		public static void StartScan(ScanSettings settings, ScanHandler scanHandler)
		{
			ScanResult result = new ScanResult();
			result.key = KeyCode.None;
			result.userData = settings.userData;
			scanHandler(result);
			IsScanning = false;
		}

		public static void Reinitialize()
		{
		}
	}

	public class InputAdapter : MonoBehaviour
	{
		static InputDevice device = InputDevice.KeyboardAndMouse;

		public event Action<InputDevice> InputDeviceChanged;

		public static InputAdapter Instance { get; private set; }

		/// <summary>
		/// The device used last; no input ever comes, so it changes only when set. A change is reported to the listeners.
		/// </summary>
		public static InputDevice inputDevice
		{
			get { return device; }
			set
			{
				if (device == value)
					return;
				device = value;
				if (Instance != null && Instance.InputDeviceChanged != null)
					Instance.InputDeviceChanged(value);
			}
		}

		void Awake()
		{
			Instance = this;
		}
	}
}
