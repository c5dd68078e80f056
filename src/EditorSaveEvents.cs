/*
 * Static editor events for scene saves, scene changes and compile start; each Raise method wraps
 * its event in a profiler sample and runs every subscriber through ExecuteAllCatchEach, so one
 * throwing handler does not stop the rest.
 */
using System;
using UnityEngine;

public static class EditorSaveEvents
{
	public static event Action OnBeforeSceneSave;

	public static event Action OnAfterSceneSave;

	public static event Action OnAfterSceneChanged;

	public static event Action OnCompileStarted;

	public static void RaiseOnBeforeSceneSave()
	{
		Profiler.BeginSample("RaiseOnBeforeSceneSave");
		ExecuteAllCatchEach(OnBeforeSceneSave, a => a());
		Profiler.EndSample();
	}

	public static void RaiseOnAfterSceneSave()
	{
		Profiler.BeginSample("RaiseOnAfterSceneSave");
		ExecuteAllCatchEach(OnAfterSceneSave, a => a());
		Profiler.EndSample();
	}

	public static void RaiseOnAfterSceneChanged()
	{
		Profiler.BeginSample("RaiseOnAfterSceneChanged");
		ExecuteAllCatchEach(OnAfterSceneChanged, a => a());
		Profiler.EndSample();
	}

	public static void RaiseOnCompileStarted()
	{
		Profiler.BeginSample("RaiseOnCompileStarted");
		ExecuteAllCatchEach(OnCompileStarted, a => a());
		Profiler.EndSample();
	}

	public static void ExecuteAllCatchEach<T>(T multiAction, Action<T> invoker)
	{
		{
			// Casting through Delegate lets any delegate type be split into its invocation list; a
			// null event has no subscribers and just returns.
			var d = multiAction as Delegate;

			if (d == null)
			{
				return;
			}

			var exs = new System.Collections.Generic.List<Exception>();

			foreach (var invocation in d.GetInvocationList())
			{
				try
				{
					invoker((T)(object)invocation);
				}
				catch (Exception ex)
				{
					exs.Add(ex);
				}
			}

			// Exceptions are logged only after all handlers have run, in the order they were
			// thrown.
			for (int i = 0; i < exs.Count; i++)
			{
				UnityEngine.Debug.LogException(exs[i]);
			}
		}
	}
}
