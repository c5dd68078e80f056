// Stand-in for the Unity engine: SystemInfo describes a machine without a graphics device (the engine's null device).
using System;

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity, which reports the real hardware, most values here are fixed: zero sizes and
	/// IDs, empty strings, Desktop, and the null graphics device.
	/// </summary>
	public enum DeviceType
	{
		Unknown = 0,
		Handheld = 1,
		Console = 2,
		Desktop = 3
	}

	public sealed class SystemInfo
	{
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static string processorType { get { return ""; } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static int systemMemorySize { get { return 0; } }
		public static DeviceType deviceType { get { return DeviceType.Desktop; } }
		public static string deviceModel { get { return ""; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static string deviceUniqueIdentifier { get { return ""; } }
		public static int graphicsDeviceID { get { return 0; } }
		public static string graphicsDeviceName { get { return "Null Device"; } }
		public static Rendering.GraphicsDeviceType graphicsDeviceType { get { return Rendering.GraphicsDeviceType.Null; } }
		public static string graphicsDeviceVendor { get { return ""; } }
		public static int graphicsDeviceVendorID { get { return 0; } }
		public static string graphicsDeviceVersion { get { return "Null Device"; } }
		public static int graphicsMemorySize { get { return 0; } }
		public static int graphicsShaderLevel { get { return 0; } }
	}
}

namespace UnityEngine.Rendering
{
	public enum GraphicsDeviceType
	{
		OpenGL2 = 0,
		Direct3D9 = 1,
		Direct3D11 = 2,
		Null = 4,
		OpenGLES2 = 8,
		OpenGLES3 = 11,
		OpenGLCore = 17
	}
}
