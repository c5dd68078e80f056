// Stand-in for the Unity engine: Input. There is no device: no key, button or axis is ever reported.
namespace UnityEngine
{
	public sealed class Input
	{
		public static Vector3 mousePosition { get { return Vector3.zero; } }

		public static bool GetKey(KeyCode key)
		{
			return false;
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return false;
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return false;
		}

		public static bool GetMouseButton(int button)
		{
			return false;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return false;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return false;
		}
	}
}
