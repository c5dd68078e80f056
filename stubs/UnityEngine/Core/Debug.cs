// Stand-in for the Unity engine: Debug writes to the console and hands each message to the registered log callbacks.
using System;
using System.Diagnostics;

namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public sealed class Debug
	{
		/// <summary>
		/// This stub always gives false. Unity gives true in the editor and in development builds.
		/// </summary>
		public static bool isDebugBuild { get { return false; } }

		static void Write(LogType type, string message, string stackTrace)
		{
			if (type == LogType.Log)
				Console.Out.WriteLine(message);
			else if (type == LogType.Exception)
				Console.Error.WriteLine(type + ": " + message + Environment.NewLine + stackTrace);
			else
				Console.Error.WriteLine(type + ": " + message);
			Application.CallLogCallbacks(message, stackTrace, type);
		}

		static string Text(object message)
		{
			return message == null ? "Null" : message.ToString();
		}

		static string Trace()
		{
			return new StackTrace(2, true).ToString();
		}

		public static void Log(object message)
		{
			Write(LogType.Log, Text(message), Trace());
		}

		/// <summary>
		/// The context object is dropped here and in every overload below that takes one. Unity
		/// keeps it with the console entry, so clicking the message selects that object in the
		/// editor.
		/// </summary>
		public static void Log(object message, Object context)
		{
			Write(LogType.Log, Text(message), Trace());
		}

		public static void LogFormat(string format, params object[] args)
		{
			Write(LogType.Log, string.Format(format, args), Trace());
		}

		public static void LogFormat(Object context, string format, params object[] args)
		{
			Write(LogType.Log, string.Format(format, args), Trace());
		}

		public static void LogWarning(object message)
		{
			Write(LogType.Warning, Text(message), Trace());
		}

		public static void LogWarning(object message, Object context)
		{
			Write(LogType.Warning, Text(message), Trace());
		}

		public static void LogWarningFormat(string format, params object[] args)
		{
			Write(LogType.Warning, string.Format(format, args), Trace());
		}

		public static void LogWarningFormat(Object context, string format, params object[] args)
		{
			Write(LogType.Warning, string.Format(format, args), Trace());
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, Text(message), Trace());
		}

		public static void LogError(object message, Object context)
		{
			Write(LogType.Error, Text(message), Trace());
		}

		public static void LogErrorFormat(string format, params object[] args)
		{
			Write(LogType.Error, string.Format(format, args), Trace());
		}

		public static void LogErrorFormat(Object context, string format, params object[] args)
		{
			Write(LogType.Error, string.Format(format, args), Trace());
		}

		public static void LogException(Exception exception)
		{
			// The cause of a wrapping exception comes first in the trace, as the engine's console shows it.
			string cause = exception.InnerException != null ? exception.InnerException + "\nRethrow as " + exception.GetType().Name + "\n" : "";
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, cause + (exception.StackTrace ?? ""));
		}

		public static void LogException(Exception exception, Object context)
		{
			LogException(exception);
		}

		[Conditional("UNITY_ASSERTIONS")]
		public static void Assert(bool condition)
		{
			if (!condition)
				Write(LogType.Assert, "Assertion failed", Trace());
		}

		[Conditional("UNITY_ASSERTIONS")]
		public static void Assert(bool condition, object message)
		{
			if (!condition)
				Write(LogType.Assert, Text(message), Trace());
		}

		[Conditional("UNITY_ASSERTIONS")]
		public static void Assert(bool condition, string message)
		{
			if (!condition)
				Write(LogType.Assert, message, Trace());
		}

		[Conditional("UNITY_ASSERTIONS")]
		public static void Assert(bool condition, object message, Object context)
		{
			if (!condition)
				Write(LogType.Assert, Text(message), Trace());
		}

		/// <summary>
		/// These overloads draw nothing in this stub. Unity draws the line in the Scene view, and
		/// in the Game view when gizmos are shown.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest)
		{
		}
	}
}
