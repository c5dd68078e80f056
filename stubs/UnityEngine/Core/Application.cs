// Stand-in for the Unity engine: Application. Levels load at the end of the frame (StandIn.Engine); the data
// folders lie below the program's working folder.
using System;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXPlayer = 1,
		WindowsPlayer = 2,
		LinuxPlayer = 13
	}

	public sealed class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		static LogCallback s_RegisteredCallback;
		static string s_LoadedLevelName = "";

		public static event LogCallback logMessageReceived;

		internal static void CallLogCallbacks(string condition, string stackTrace, LogType type)
		{
			if (s_RegisteredCallback != null)
				s_RegisteredCallback(condition, stackTrace, type);
			if (logMessageReceived != null)
				logMessageReceived(condition, stackTrace, type);
		}

		[Obsolete("Application.RegisterLogCallback is deprecated. Use Application.logMessageReceived instead.")]
		public static void RegisterLogCallback(LogCallback handler)
		{
			s_RegisteredCallback = handler;
		}

		public static string loadedLevelName
		{
			get { return s_LoadedLevelName; }
			internal set { s_LoadedLevelName = value; }
		}

		public static void LoadLevel(string name)
		{
			Engine.RequestLevel(name);
		}

		public static void Quit()
		{
			Engine.QuitRequested = true;
		}

		public static bool isPlaying { get { return true; } }
		public static string unityVersion { get { return "5.3.0f1"; } }

		public static RuntimePlatform platform
		{
			get
			{
				switch (Environment.OSVersion.Platform)
				{
					case PlatformID.Unix: return RuntimePlatform.LinuxPlayer;
					case PlatformID.MacOSX: return RuntimePlatform.OSXPlayer;
					default: return RuntimePlatform.WindowsPlayer;
				}
			}
		}

		static string Folder(string name)
		{
			return Path.Combine(Directory.GetCurrentDirectory(), name).Replace('\\', '/');
		}

		public static string dataPath { get { return Folder("Data"); } }
		public static string persistentDataPath { get { return Folder("PersistentData"); } }
		public static string streamingAssetsPath { get { return Folder("Data/StreamingAssets"); } }

		public static int targetFrameRate { get; set; } = -1;

		/// <summary>
		/// Does nothing here; Unity opens the address in the system's default browser.
		/// </summary>
		public static void OpenURL(string url)
		{
		}

		/// <summary>
		/// Writes no file here; Unity saves a screenshot to filename, enlarged superSize times.
		/// </summary>
		public static void CaptureScreenshot(string filename, int superSize)
		{
		}
	}
}
