/*
 * Gives game code typed access to the 'HeroSage' Sage library: float, boolean and enum variables
 * as properties, three triggers as methods, and enter and exit events for states under the
 * 'attack', 'Default' and 'walk' names. Reset finds the library asset by name, DoAwake caches
 * every variable the properties and triggers use, and those members then read and write the cached
 * objects directly. Event accessors keep handlers in private backing events and pass the full
 * combined delegate to the base class each time. None of these members may be used before DoAwake,
 * because the cached fields stay null until then.
 */
using UnityEngine;
using System;

/*
	This is a wrapper for easy access to the Sage Library currently assigned to this object in the 'Library' variable.
*/

namespace Seltalia.Client
{
abstract public class HeroSage_BaseController : SeltaliaSageController
{
	/// <summary>
	/// Boolean flags held in float variables, which the ragdoll and supine properties convert.
	/// </summary>
	SageInternal.SageFloatVariable boolVar_ragdoll;
	SageInternal.SageFloatVariable boolVar_supine;
	/// <summary>
	/// Float variables exposed one to one by the properties of the same name, with no conversion
	/// and no limits.
	/// </summary>
	SageInternal.SageFloatVariable floatVar_attack_animation;
	SageInternal.SageFloatVariable floatVar_config_run_speed;
	SageInternal.SageFloatVariable floatVar_config_walk_speed;
	SageInternal.SageFloatVariable floatVar_energylevel;
	SageInternal.SageFloatVariable floatVar_special_animation;
	SageInternal.SageFloatVariable floatVar_walk_speed;
	/// <summary>
	/// Integer-backed enum, read and written as AnimationMainState.
	/// </summary>
	SageInternal.SageEnumVariable enumVar_main_state;
	/// <summary>
	/// Triggers fired only through the Trigger_ methods.
	/// </summary>
	SageInternal.SageTriggerVariable triggerVar_attack;
	SageInternal.SageTriggerVariable triggerVar_special_once;
	SageInternal.SageTriggerVariable triggerVar_trigger_cast;

	/// <summary>
	/// Each add or remove re-registers the combined delegate with the library.
	/// </summary>
	public event SageStateEnteredDelegate attach_2_Enter
	{
		// The first string here is 'attack', not 'Default', so this pair targets 'attach_2' under
		// that name. Both strings must match the library asset.
		add { callback_attach_2_Enter += value; SetStateEnteredDelegate("attack", "attach_2", callback_attach_2_Enter); }
		remove { callback_attach_2_Enter -= value; SetStateEnteredDelegate("attack", "attach_2", callback_attach_2_Enter); }
	}
	/// <summary>
	/// Holds the combined handlers; it becomes null again once every handler is removed, and that
	/// null is passed to the library.
	/// </summary>
	event SageStateEnteredDelegate callback_attach_2_Enter;

	public event SageStateExitedDelegate attach_2_Exit
	{
		add { callback_attach_2_Exit += value; SetStateExitedDelegate("attack", "attach_2", callback_attach_2_Exit); }
		remove { callback_attach_2_Exit -= value; SetStateExitedDelegate("attack", "attach_2", callback_attach_2_Exit); }
	}
	event SageStateExitedDelegate callback_attach_2_Exit;

	public event SageStateEnteredDelegate attack_Enter
	{
		// The group and the state are both called 'attack'. The registration still uses both
		// strings, so a rename in the library requires both arguments to be updated.
		add { callback_attack_Enter += value; SetStateEnteredDelegate("attack", "attack", callback_attack_Enter); }
		remove { callback_attack_Enter -= value; SetStateEnteredDelegate("attack", "attack", callback_attack_Enter); }
	}
	event SageStateEnteredDelegate callback_attack_Enter;

	public event SageStateExitedDelegate attack_Exit
	{
		add { callback_attack_Exit += value; SetStateExitedDelegate("attack", "attack", callback_attack_Exit); }
		remove { callback_attack_Exit -= value; SetStateExitedDelegate("attack", "attack", callback_attack_Exit); }
	}
	event SageStateExitedDelegate callback_attack_Exit;

	public event SageStateEnteredDelegate exit_Enter
	{
		// As far as this code goes, 'exit' is an ordinary state name inside 'attack', registered
		// like the others.
		add { callback_exit_Enter += value; SetStateEnteredDelegate("attack", "exit", callback_exit_Enter); }
		remove { callback_exit_Enter -= value; SetStateEnteredDelegate("attack", "exit", callback_exit_Enter); }
	}
	event SageStateEnteredDelegate callback_exit_Enter;

	public event SageStateExitedDelegate exit_Exit
	{
		add { callback_exit_Exit += value; SetStateExitedDelegate("attack", "exit", callback_exit_Exit); }
		remove { callback_exit_Exit -= value; SetStateExitedDelegate("attack", "exit", callback_exit_Exit); }
	}
	event SageStateExitedDelegate callback_exit_Exit;

	public event SageStateEnteredDelegate cast_Enter
	{
		// From here on the group is 'Default' again, up to walk_bg.
		add { callback_cast_Enter += value; SetStateEnteredDelegate("Default", "cast", callback_cast_Enter); }
		remove { callback_cast_Enter -= value; SetStateEnteredDelegate("Default", "cast", callback_cast_Enter); }
	}
	event SageStateEnteredDelegate callback_cast_Enter;

	public event SageStateExitedDelegate cast_Exit
	{
		add { callback_cast_Exit += value; SetStateExitedDelegate("Default", "cast", callback_cast_Exit); }
		remove { callback_cast_Exit -= value; SetStateExitedDelegate("Default", "cast", callback_cast_Exit); }
	}
	event SageStateExitedDelegate callback_cast_Exit;

	public event SageStateEnteredDelegate dead_Enter
	{
		add { callback_dead_Enter += value; SetStateEnteredDelegate("Default", "dead", callback_dead_Enter); }
		remove { callback_dead_Enter -= value; SetStateEnteredDelegate("Default", "dead", callback_dead_Enter); }
	}
	event SageStateEnteredDelegate callback_dead_Enter;

	public event SageStateExitedDelegate dead_Exit
	{
		add { callback_dead_Exit += value; SetStateExitedDelegate("Default", "dead", callback_dead_Exit); }
		remove { callback_dead_Exit -= value; SetStateExitedDelegate("Default", "dead", callback_dead_Exit); }
	}
	event SageStateExitedDelegate callback_dead_Exit;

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

	/// <summary>
	/// These ragdoll state events are separate members from the ragdoll property below: the events
	/// listen for the state, while the property writes a variable of the same name.
	/// </summary>
	public event SageStateEnteredDelegate ragdoll_Enter
	{
		add { callback_ragdoll_Enter += value; SetStateEnteredDelegate("Default", "ragdoll", callback_ragdoll_Enter); }
		remove { callback_ragdoll_Enter -= value; SetStateEnteredDelegate("Default", "ragdoll", callback_ragdoll_Enter); }
	}
	event SageStateEnteredDelegate callback_ragdoll_Enter;

	public event SageStateExitedDelegate ragdoll_Exit
	{
		add { callback_ragdoll_Exit += value; SetStateExitedDelegate("Default", "ragdoll", callback_ragdoll_Exit); }
		remove { callback_ragdoll_Exit -= value; SetStateExitedDelegate("Default", "ragdoll", callback_ragdoll_Exit); }
	}
	event SageStateExitedDelegate callback_ragdoll_Exit;

	public event SageStateEnteredDelegate special_loop_Enter
	{
		add { callback_special_loop_Enter += value; SetStateEnteredDelegate("Default", "special_loop", callback_special_loop_Enter); }
		remove { callback_special_loop_Enter -= value; SetStateEnteredDelegate("Default", "special_loop", callback_special_loop_Enter); }
	}
	event SageStateEnteredDelegate callback_special_loop_Enter;

	public event SageStateExitedDelegate special_loop_Exit
	{
		add { callback_special_loop_Exit += value; SetStateExitedDelegate("Default", "special_loop", callback_special_loop_Exit); }
		remove { callback_special_loop_Exit -= value; SetStateExitedDelegate("Default", "special_loop", callback_special_loop_Exit); }
	}
	event SageStateExitedDelegate callback_special_loop_Exit;

	/// <summary>
	/// The special_once state shares its name with the trigger variable that Trigger_special_once
	/// fires, but the two are looked up and registered independently.
	/// </summary>
	public event SageStateEnteredDelegate special_once_Enter
	{
		add { callback_special_once_Enter += value; SetStateEnteredDelegate("Default", "special_once", callback_special_once_Enter); }
		remove { callback_special_once_Enter -= value; SetStateEnteredDelegate("Default", "special_once", callback_special_once_Enter); }
	}
	event SageStateEnteredDelegate callback_special_once_Enter;

	public event SageStateExitedDelegate special_once_Exit
	{
		add { callback_special_once_Exit += value; SetStateExitedDelegate("Default", "special_once", callback_special_once_Exit); }
		remove { callback_special_once_Exit -= value; SetStateExitedDelegate("Default", "special_once", callback_special_once_Exit); }
	}
	event SageStateExitedDelegate callback_special_once_Exit;

	public event SageStateEnteredDelegate stunned_Enter
	{
		add { callback_stunned_Enter += value; SetStateEnteredDelegate("Default", "stunned", callback_stunned_Enter); }
		remove { callback_stunned_Enter -= value; SetStateEnteredDelegate("Default", "stunned", callback_stunned_Enter); }
	}
	event SageStateEnteredDelegate callback_stunned_Enter;

	public event SageStateExitedDelegate stunned_Exit
	{
		add { callback_stunned_Exit += value; SetStateExitedDelegate("Default", "stunned", callback_stunned_Exit); }
		remove { callback_stunned_Exit -= value; SetStateExitedDelegate("Default", "stunned", callback_stunned_Exit); }
	}
	event SageStateExitedDelegate callback_stunned_Exit;

	public event SageStateEnteredDelegate walk_Enter
	{
		add { callback_walk_Enter += value; SetStateEnteredDelegate("Default", "walk", callback_walk_Enter); }
		remove { callback_walk_Enter -= value; SetStateEnteredDelegate("Default", "walk", callback_walk_Enter); }
	}
	event SageStateEnteredDelegate callback_walk_Enter;

	public event SageStateExitedDelegate walk_Exit
	{
		add { callback_walk_Exit += value; SetStateExitedDelegate("Default", "walk", callback_walk_Exit); }
		remove { callback_walk_Exit -= value; SetStateExitedDelegate("Default", "walk", callback_walk_Exit); }
	}
	event SageStateExitedDelegate callback_walk_Exit;

	public event SageStateEnteredDelegate walk_bg_Enter
	{
		// The first string is 'walk' instead of 'Default'. The same text is also the state name in
		// walk_Enter and walk_Exit, so a rename in the library requires both places to be updated.
		add { callback_walk_bg_Enter += value; SetStateEnteredDelegate("walk", "walk_bg", callback_walk_bg_Enter); }
		remove { callback_walk_bg_Enter -= value; SetStateEnteredDelegate("walk", "walk_bg", callback_walk_bg_Enter); }
	}
	event SageStateEnteredDelegate callback_walk_bg_Enter;

	public event SageStateExitedDelegate walk_bg_Exit
	{
		add { callback_walk_bg_Exit += value; SetStateExitedDelegate("walk", "walk_bg", callback_walk_bg_Exit); }
		remove { callback_walk_bg_Exit -= value; SetStateExitedDelegate("walk", "walk_bg", callback_walk_bg_Exit); }
	}
	event SageStateExitedDelegate callback_walk_bg_Exit;

	/// <summary>
	/// Reads true only when the stored float exceeds 0.01, so 0.005 reads false and 1 reads true.
	/// Writing always stores 1 or 0.
	/// </summary>
	public bool ragdoll
	{
		get { return boolVar_ragdoll.Value > 0.01f; }
		set { boolVar_ragdoll.Value = (value) ? 1f : 0f; }
	}
	public bool supine
	{
		get { return boolVar_supine.Value > 0.01f; }
		set { boolVar_supine.Value = (value) ? 1f : 0f; }
	}
	public float attack_animation
	{
		get { return floatVar_attack_animation.Value; }
		set { floatVar_attack_animation.Value = value; }
	}
	/// <summary>
	/// Pass-through: the value is written as it is, so, for example, a negative speed is not
	/// rejected here.
	/// </summary>
	public float config_run_speed
	{
		get { return floatVar_config_run_speed.Value; }
		set { floatVar_config_run_speed.Value = value; }
	}
	public float config_walk_speed
	{
		get { return floatVar_config_walk_speed.Value; }
		set { floatVar_config_walk_speed.Value = value; }
	}
	public float energylevel
	{
		get { return floatVar_energylevel.Value; }
		set { floatVar_energylevel.Value = value; }
	}
	public float special_animation
	{
		get { return floatVar_special_animation.Value; }
		set { floatVar_special_animation.Value = value; }
	}
	public float walk_speed
	{
		get { return floatVar_walk_speed.Value; }
		set { floatVar_walk_speed.Value = value; }
	}
	/// <summary>
	/// The numeric values of AnimationMainState must match the library enum's integers, since the
	/// cast in each direction is direct. An unnamed integer still casts back without error.
	/// </summary>
	public AnimationMainState main_state
	{
		get { return (AnimationMainState) enumVar_main_state.Value; }
		set { enumVar_main_state.Value = (int) value; }
	}

	/// <summary>
	/// Calls Set on the cached trigger, which throws NullReferenceException if DoAwake has not run
	/// or the lookup did not yield a trigger.
	/// </summary>
	public void Trigger_attack()
	{
		triggerVar_attack.Set();
	}

	public void Trigger_special_once()
	{
		triggerVar_special_once.Set();
	}

	public void Trigger_trigger_cast()
	{
		triggerVar_trigger_cast.Set();
	}

	/// <summary>
	/// Runs base.Reset, then assigns the loaded SageLibraryAsset named 'HeroSage' as libraryAsset.
	/// </summary>
	public override void Reset()
	{
		base.Reset();
		// FindObjectsOfTypeAll includes loaded assets that no scene object references.
		SageLibraryAsset[] sageObjects = (SageLibraryAsset[]) Resources.FindObjectsOfTypeAll(typeof(SageLibraryAsset));
		for (var i = 0; i < sageObjects.Length; i++)
		{
			// Matching ignores case, and the first match wins. With no match, libraryAsset keeps
			// its earlier value.
			if (sageObjects[i].name.Equals("HeroSage", System.StringComparison.OrdinalIgnoreCase))
			{
				libraryAsset = sageObjects[i];
				break;
			}
		}
	}

	/// <summary>
	/// base.DoAwake runs before the lookups below.
	/// </summary>
	public override void DoAwake()
	{
		base.DoAwake();
		// Each result is narrowed with as, so a result of another type leaves the field null
		// without an error here. The property or trigger that uses that field then throws on first
		// access.
		boolVar_ragdoll = LibraryRuntime.FindVariable("ragdoll") as SageInternal.SageFloatVariable;
		boolVar_supine = LibraryRuntime.FindVariable("supine") as SageInternal.SageFloatVariable;
		floatVar_attack_animation = LibraryRuntime.FindVariable("attack_animation") as SageInternal.SageFloatVariable;
		floatVar_config_run_speed = LibraryRuntime.FindVariable("config_run_speed") as SageInternal.SageFloatVariable;
		floatVar_config_walk_speed = LibraryRuntime.FindVariable("config_walk_speed") as SageInternal.SageFloatVariable;
		floatVar_energylevel = LibraryRuntime.FindVariable("energylevel") as SageInternal.SageFloatVariable;
		floatVar_special_animation = LibraryRuntime.FindVariable("special_animation") as SageInternal.SageFloatVariable;
		floatVar_walk_speed = LibraryRuntime.FindVariable("walk_speed") as SageInternal.SageFloatVariable;
		enumVar_main_state = LibraryRuntime.FindVariable("main_state") as SageInternal.SageEnumVariable;
		triggerVar_attack = LibraryRuntime.FindVariable("attack") as SageInternal.SageTriggerVariable;
		triggerVar_special_once = LibraryRuntime.FindVariable("special_once") as SageInternal.SageTriggerVariable;
		triggerVar_trigger_cast = LibraryRuntime.FindVariable("trigger_cast") as SageInternal.SageTriggerVariable;
	}
}
}
