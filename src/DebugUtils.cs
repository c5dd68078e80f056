/*
 * Debug-only wrappers that forward assertions, failures, warnings and errors to LoggingBase, using
 * int as the type argument for calls without a context and UnityEngine.Object when a context
 * object is passed. Every method is marked Conditional("DEBUG"), so without the DEBUG symbol the
 * calls to them, along with their argument expressions, are dropped from the build.
 */
using System.Diagnostics;
using Seltalia.Shared;

public static class DebugUtils
{
	#region "Methods"
	[DebuggerHidden]
	[Conditional("DEBUG")]
	public static void Assert(bool condition)
	{
		DebugUtils.Assert(condition, string.Empty);
	}

	[Conditional("DEBUG")]
	[DebuggerHidden]
	public static void Fail(string reason)
	{
		LoggingBase<int>.Assert(false, reason);
	}


	[Conditional("DEBUG")]
	[DebuggerHidden]
	public static void Fail(string reason, params object[] args)
	{
		LoggingBase<int>.Assert(false, reason, args);
	}

	[DebuggerHidden]
	[Conditional("DEBUG")]
	public static void Assert(bool condition, string message, params object[] args)
	{
		LoggingBase<int>.Assert(condition, message, args);
	}

	[DebuggerHidden]
	[Conditional("DEBUG")]
	public static void Assert(bool condition, string message)
	{
		// Returns before reaching LoggingBase when the assertion holds, so LoggingBase is only
		// called on failure.
		if (condition)
			return;
		LoggingBase<int>.Assert(condition, message);
	}

	[DebuggerHidden]
	[Conditional("DEBUG")]
	public static void Warn(string message, params object[] args)
	{
		LoggingBase<int>.Warn(message, args);
	}

	[DebuggerHidden]
	[Conditional("DEBUG")]
	public static void Warn(UnityEngine.Object context, string message, params object[] args)
	{
		LoggingBase<UnityEngine.Object>.Warn(context, message, args);
	}

	[DebuggerHidden]
	[Conditional("DEBUG")]
	public static void Error(UnityEngine.Object context, string message, params object[] args)
	{
		LoggingBase<UnityEngine.Object>.Error(context, message, args);
	}
	#endregion
}
