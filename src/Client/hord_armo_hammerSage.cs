/*
 * Exposes the Sage library named hord_armo_hammerSage to game code. The empty GameController
 * subclass is the component offered in the menu, and the abstract base exposes enter and exit
 * events for the active and idle states of the Default machine. Reset binds libraryAsset by name,
 * DoAwake looks up two trigger variables and the Trigger methods set them, so DoAwake must run
 * before either trigger is fired.
 */
using System;
using System.Diagnostics;
using System.Timers;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = System.Random;
using SageInternal;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using System.Runtime.Remoting.Messaging;
namespace Seltalia.Client
{
 [UnityEngine.AddComponentMenu("Sage/Game/hord_armo_hammerSage_GameController")] public class hord_armo_hammerSage_GameController : hord_armo_hammerSage_BaseController {}
public abstract class hord_armo_hammerSage_BaseController : SeltaliaSageController
{
	#region Event Declarations
	private SageStateEnteredDelegate callback_active_Enter;
	public event SageStateEnteredDelegate active_Enter 
	{
		add
		{
			// As in the Awake controller, every add registers again, passing the combined
			// delegate as it stands after this subscriber is added.
			callback_active_Enter += value;
			SetStateEnteredDelegate("Default", "active", callback_active_Enter);
		}
		// Removing also registers again, passing the combined delegate that remains.
		remove { callback_active_Enter -= value; SetStateEnteredDelegate("Default", "active", callback_active_Enter); }
	}
	
	/// <summary>
	/// Exit events register through SetStateExitedDelegate with the same machine and state names as
	/// the enter event.
	/// </summary>
	private SageStateExitedDelegate callback_active_Exit;
	public event SageStateExitedDelegate active_Exit
	{
		add
		{
			callback_active_Exit += value;
			SetStateExitedDelegate("Default", "active", callback_active_Exit);
		}
		remove { callback_active_Exit -= value; SetStateExitedDelegate("Default", "active", callback_active_Exit); }
	}
	
	private SageStateEnteredDelegate callback_idle_Enter;
	public event SageStateEnteredDelegate idle_Enter 
	{
		add
		{
			callback_idle_Enter += value;
			SetStateEnteredDelegate("Default", "idle", callback_idle_Enter);
		}
		remove { callback_idle_Enter -= value; SetStateEnteredDelegate("Default", "idle", callback_idle_Enter); }
	}
	
	private SageStateExitedDelegate callback_idle_Exit;
	public event SageStateExitedDelegate idle_Exit
	{
		add
		{
			callback_idle_Exit += value;
			SetStateExitedDelegate("Default", "idle", callback_idle_Exit);
		}
		remove { callback_idle_Exit -= value; SetStateExitedDelegate("Default", "idle", callback_idle_Exit); }
	}
	
	#endregion
		
	#region Action Delegate Declarations

	#endregion

	#region Action Declarations

	#endregion

	#region Event Accessors

	#endregion
	
	#region Action Accessors
	private SageInternal.SageTriggerVariable triggerVar_trigger_cast;
	/// <summary>
	/// Throws NullReferenceException if DoAwake has not run or the lookup did not yield a
	/// SageTriggerVariable.
	/// </summary>
	public void Trigger_trigger_cast()
	{
		triggerVar_trigger_cast.Set();
	}
	private SageInternal.SageTriggerVariable triggerVar_trigger_cast_end;
	public void Trigger_trigger_cast_end()
	{
		triggerVar_trigger_cast_end.Set();
	}

	#endregion
	
	#region Getter/Setters

	#endregion
	
	public override void Reset()
	{
		base.Reset();
		// Scans every loaded SageLibraryAsset, and the name match ignores case. The first match
		// wins, and with no match libraryAsset keeps whatever base.Reset left.
		foreach (SageLibraryAsset lib in Resources.FindObjectsOfTypeAll(typeof(SageLibraryAsset)))
		{
			if (lib.name.Equals("hord_armo_hammerSage", StringComparison.OrdinalIgnoreCase))
			{
				libraryAsset = lib;
				break;
			}	
		}
	}

	public override void DoAwake()
	{
		base.DoAwake();
		// The as casts leave a field null when the found variable is not a trigger variable.
		triggerVar_trigger_cast = LibraryRuntime.FindVariable("trigger_cast") as SageInternal.SageTriggerVariable;
		triggerVar_trigger_cast_end = LibraryRuntime.FindVariable("trigger_cast_end") as SageInternal.SageTriggerVariable;
	}
}
} // Seltalia.Client
