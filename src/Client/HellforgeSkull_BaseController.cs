/*
 * Wraps the 'HellforgeSkull' Sage library with two trigger methods and enter/exit events for its
 * 'idle' state. Reset binds the library asset by case-insensitive name, DoAwake caches the two
 * trigger variables, and the Trigger_ methods fire them, so DoAwake must come first. Each event
 * re-registers its full combined delegate with the base class on every add and remove.
 */
using UnityEngine;
using System;

/*
	This is a wrapper for easy access to the Sage Library currently assigned to this object in the 'Library' variable.
*/

namespace Seltalia.Client
{
abstract public class HellforgeSkull_BaseController : SeltaliaSageController
{
	SageInternal.SageTriggerVariable triggerVar_trigger_cast;
	SageInternal.SageTriggerVariable triggerVar_trigger_cast_end;

	public event SageStateEnteredDelegate idle_Enter
	{
		add { callback_idle_Enter += value; SetStateEnteredDelegate("Default", "idle", callback_idle_Enter); }
		remove { callback_idle_Enter -= value; SetStateEnteredDelegate("Default", "idle", callback_idle_Enter); }
	}
	event SageStateEnteredDelegate callback_idle_Enter;

	public event SageStateExitedDelegate idle_Exit
	{
		add { callback_idle_Exit += value; SetStateExitedDelegate("Default", "idle", callback_idle_Exit); }
		remove { callback_idle_Exit -= value; SetStateExitedDelegate("Default", "idle", callback_idle_Exit); }
	}
	event SageStateExitedDelegate callback_idle_Exit;

	public void Trigger_trigger_cast()
	{
		triggerVar_trigger_cast.Set();
	}

	public void Trigger_trigger_cast_end()
	{
		triggerVar_trigger_cast_end.Set();
	}

	public override void Reset()
	{
		base.Reset();
		// The first loaded asset named 'HellforgeSkull', ignoring case, is used. If none matches,
		// libraryAsset stays as base.Reset left it.
		SageLibraryAsset[] sageObjects = (SageLibraryAsset[]) Resources.FindObjectsOfTypeAll(typeof(SageLibraryAsset));
		for (var i = 0; i < sageObjects.Length; i++)
		{
			if (sageObjects[i].name.Equals("HellforgeSkull", System.StringComparison.OrdinalIgnoreCase))
			{
				libraryAsset = sageObjects[i];
				break;
			}
		}
	}

	public override void DoAwake()
	{
		base.DoAwake();
		// A lookup that yields nothing or a variable of another type leaves the field null, and
		// the matching Trigger_ call then throws.
		triggerVar_trigger_cast = LibraryRuntime.FindVariable("trigger_cast") as SageInternal.SageTriggerVariable;
		triggerVar_trigger_cast_end = LibraryRuntime.FindVariable("trigger_cast_end") as SageInternal.SageTriggerVariable;
	}
}
}
