// Stand-in for the Unity engine: Screen, Resolution and Cursor keep what is set on them; nothing is shown.
namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity, currentResolution is fixed at 1920 x 1080, 60 Hz, SetResolution just stores
	/// its values, and SetCursor does nothing.
	/// </summary>
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }

		public override string ToString()
		{
			return string.Format("{0} x {1} @ {2}Hz", width, height, refreshRate);
		}
	}

	public sealed class Screen
	{
		public static int width { get; private set; } = 1024;
		public static int height { get; private set; } = 768;
		public static bool fullScreen { get; set; }

		public static Resolution currentResolution
		{
			get { return new Resolution { width = 1920, height = 1080, refreshRate = 60 }; }
		}

		public static Resolution[] resolutions
		{
			get { return new Resolution[] { currentResolution }; }
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}

	public enum CursorLockMode
	{
		None = 0,
		Locked = 1,
		Confined = 2
	}

	public enum CursorMode
	{
		Auto = 0,
		ForceSoftware = 1
	}

	public class Cursor
	{
		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; }

		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
		{
		}
	}
}
