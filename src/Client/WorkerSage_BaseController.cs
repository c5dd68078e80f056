/*
 * Wraps a named Sage animation library for a worker character so other code can drive it through
 * typed members instead of string lookups. Reset picks the library asset whose name matches
 * "WorkerSage", and DoAwake looks up each named variable in LibraryRuntime and caches it in a
 * field. The properties and Trigger_ methods then read or write those cached variables, so DoAwake
 * must have run before any of them is used. Each event keeps its own combined delegate and, on
 * every add or remove, passes that whole delegate to the runtime under a fixed pair of state
 * strings.
 */
using System;
using UnityEngine;
using SageInternal;

namespace Seltalia.Client {

/// <summary>
/// Abstract, so a concrete subclass supplies whatever SeltaliaSageController still needs. This
/// class only adds the worker-specific variables, triggers and state events on top of the base
/// controller.
/// </summary>
public abstract class WorkerSage_BaseController : SeltaliaSageController
{
	/// <summary>
	/// Flags such as ragdoll and supine are held as float variables in the library. The bool
	/// properties below turn them into true or false.
	/// </summary>
	private SageFloatVariable boolVar_ragdoll;
	private SageFloatVariable boolVar_supine;
	private SageFloatVariable floatVar_config_run_speed;
	private SageFloatVariable floatVar_config_walk_speed;
	private SageFloatVariable floatVar_energylevel;
	private SageFloatVariable floatVar_special_animation;
	private SageFloatVariable floatVar_walk_speed;
	/// <summary>
	/// Enum variables hold plain ints in the runtime. The properties cast them to and from
	/// AnimationMainState, WorkerTrapType and WorkerAnimationSubState.
	/// </summary>
	private SageEnumVariable enumVar_main_state;
	private SageEnumVariable enumVar_trap_type;
	private SageEnumVariable enumVar_worker_state;
	/// <summary>
	/// Trigger variables are only fired through Trigger_idle_animation and Trigger_special_once,
	/// never read back here.
	/// </summary>
	private SageTriggerVariable triggerVar_idle_animation;
	private SageTriggerVariable triggerVar_special_once;

	/// <summary>
	/// Backing delegates for the events below, one field per state and direction. Each field holds
	/// every handler currently attached, because the runtime is handed the whole combined delegate
	/// rather than single handlers.
	/// </summary>
	private SageStateEnteredDelegate callback_die_Enter;
	private SageStateExitedDelegate callback_die_Exit;
	private SageStateEnteredDelegate callback_get_up_prone_Enter;
	private SageStateExitedDelegate callback_get_up_prone_Exit;
	private SageStateEnteredDelegate callback_get_up_supine_Enter;
	private SageStateExitedDelegate callback_get_up_supine_Exit;
	private SageStateEnteredDelegate callback_admire_Enter;
	private SageStateExitedDelegate callback_admire_Exit;
	private SageStateEnteredDelegate callback_brewery_Enter;
	private SageStateExitedDelegate callback_brewery_Exit;
	private SageStateEnteredDelegate callback_build_trap_Enter;
	private SageStateExitedDelegate callback_build_trap_Exit;
	private SageStateEnteredDelegate callback_carried_Enter;
	private SageStateExitedDelegate callback_carried_Exit;
	private SageStateEnteredDelegate callback_dead_Enter;
	private SageStateExitedDelegate callback_dead_Exit;
	private SageStateEnteredDelegate callback_dig_Enter;
	private SageStateExitedDelegate callback_dig_Exit;
	private SageStateEnteredDelegate callback_fill_Enter;
	private SageStateExitedDelegate callback_fill_Exit;
	private SageStateEnteredDelegate callback_idle_Enter;
	private SageStateExitedDelegate callback_idle_Exit;
	private SageStateEnteredDelegate callback_pray_Enter;
	private SageStateExitedDelegate callback_pray_Exit;
	private SageStateEnteredDelegate callback_ragdoll_Enter;
	private SageStateExitedDelegate callback_ragdoll_Exit;
	private SageStateEnteredDelegate callback_special_loop_Enter;
	private SageStateExitedDelegate callback_special_loop_Exit;
	private SageStateEnteredDelegate callback_special_once_Enter;
	private SageStateExitedDelegate callback_special_once_Exit;
	private SageStateEnteredDelegate callback_stunned_Enter;
	private SageStateExitedDelegate callback_stunned_Exit;
	private SageStateEnteredDelegate callback_transport_Enter;
	private SageStateExitedDelegate callback_transport_Exit;
	private SageStateEnteredDelegate callback_walk_Enter;
	private SageStateExitedDelegate callback_walk_Exit;
	private SageStateEnteredDelegate callback_idle_animation_Enter;
	private SageStateExitedDelegate callback_idle_animation_Exit;
	private SageStateEnteredDelegate callback_do_nothing_Enter;
	private SageStateExitedDelegate callback_do_nothing_Exit;
	private SageStateEnteredDelegate callback_walk_bg_Enter;
	private SageStateExitedDelegate callback_walk_bg_Exit;

	/// <summary>
	/// Every event follows the same pattern: change the backing field, then register the new
	/// combined delegate for its two strings. After the last handler is removed the field becomes
	/// null, and that null is what gets passed on.
	/// </summary>
	public event SageStateEnteredDelegate die_Enter
	{
		// Adding the same handler twice puts it in the combined delegate twice, so it runs twice
		// per state entry until removed twice.
		add { callback_die_Enter += value; SetStateEnteredDelegate("dead", "die", callback_die_Enter); }
		// Remove registers the remaining combined delegate again, so a removed handler no longer
		// fires.
		remove { callback_die_Enter -= value; SetStateEnteredDelegate("dead", "die", callback_die_Enter); }
	}
	/// <summary>
	/// Exit handlers are kept in separate fields from enter handlers, so removing one never touches
	/// the other.
	/// </summary>
	public event SageStateExitedDelegate die_Exit
	{
		add { callback_die_Exit += value; SetStateExitedDelegate("dead", "die", callback_die_Exit); }
		remove { callback_die_Exit -= value; SetStateExitedDelegate("dead", "die", callback_die_Exit); }
	}
	/// <summary>
	/// The die and both get-up states are registered under "dead", not "Default". Keep these
	/// strings in step with the library, or handlers attach to a different state pair.
	/// </summary>
	public event SageStateEnteredDelegate get_up_prone_Enter
	{
		add { callback_get_up_prone_Enter += value; SetStateEnteredDelegate("dead", "get_up_prone", callback_get_up_prone_Enter); }
		remove { callback_get_up_prone_Enter -= value; SetStateEnteredDelegate("dead", "get_up_prone", callback_get_up_prone_Enter); }
	}
	public event SageStateExitedDelegate get_up_prone_Exit
	{
		add { callback_get_up_prone_Exit += value; SetStateExitedDelegate("dead", "get_up_prone", callback_get_up_prone_Exit); }
		remove { callback_get_up_prone_Exit -= value; SetStateExitedDelegate("dead", "get_up_prone", callback_get_up_prone_Exit); }
	}
	public event SageStateEnteredDelegate get_up_supine_Enter
	{
		add { callback_get_up_supine_Enter += value; SetStateEnteredDelegate("dead", "get_up_supine", callback_get_up_supine_Enter); }
		remove { callback_get_up_supine_Enter -= value; SetStateEnteredDelegate("dead", "get_up_supine", callback_get_up_supine_Enter); }
	}
	public event SageStateExitedDelegate get_up_supine_Exit
	{
		add { callback_get_up_supine_Exit += value; SetStateExitedDelegate("dead", "get_up_supine", callback_get_up_supine_Exit); }
		remove { callback_get_up_supine_Exit -= value; SetStateExitedDelegate("dead", "get_up_supine", callback_get_up_supine_Exit); }
	}
	/// <summary>
	/// From here through walk, every state is registered under "Default". The second string must
	/// match the library's state name exactly, since no lookup or check happens here.
	/// </summary>
	public event SageStateEnteredDelegate admire_Enter
	{
		add { callback_admire_Enter += value; SetStateEnteredDelegate("Default", "admire", callback_admire_Enter); }
		remove { callback_admire_Enter -= value; SetStateEnteredDelegate("Default", "admire", callback_admire_Enter); }
	}
	public event SageStateExitedDelegate admire_Exit
	{
		add { callback_admire_Exit += value; SetStateExitedDelegate("Default", "admire", callback_admire_Exit); }
		remove { callback_admire_Exit -= value; SetStateExitedDelegate("Default", "admire", callback_admire_Exit); }
	}
	public event SageStateEnteredDelegate brewery_Enter
	{
		add { callback_brewery_Enter += value; SetStateEnteredDelegate("Default", "brewery", callback_brewery_Enter); }
		remove { callback_brewery_Enter -= value; SetStateEnteredDelegate("Default", "brewery", callback_brewery_Enter); }
	}
	public event SageStateExitedDelegate brewery_Exit
	{
		add { callback_brewery_Exit += value; SetStateExitedDelegate("Default", "brewery", callback_brewery_Exit); }
		remove { callback_brewery_Exit -= value; SetStateExitedDelegate("Default", "brewery", callback_brewery_Exit); }
	}
	public event SageStateEnteredDelegate build_trap_Enter
	{
		add { callback_build_trap_Enter += value; SetStateEnteredDelegate("Default", "build_trap", callback_build_trap_Enter); }
		remove { callback_build_trap_Enter -= value; SetStateEnteredDelegate("Default", "build_trap", callback_build_trap_Enter); }
	}
	public event SageStateExitedDelegate build_trap_Exit
	{
		add { callback_build_trap_Exit += value; SetStateExitedDelegate("Default", "build_trap", callback_build_trap_Exit); }
		remove { callback_build_trap_Exit -= value; SetStateExitedDelegate("Default", "build_trap", callback_build_trap_Exit); }
	}
	public event SageStateEnteredDelegate carried_Enter
	{
		add { callback_carried_Enter += value; SetStateEnteredDelegate("Default", "carried", callback_carried_Enter); }
		remove { callback_carried_Enter -= value; SetStateEnteredDelegate("Default", "carried", callback_carried_Enter); }
	}
	public event SageStateExitedDelegate carried_Exit
	{
		add { callback_carried_Exit += value; SetStateExitedDelegate("Default", "carried", callback_carried_Exit); }
		remove { callback_carried_Exit -= value; SetStateExitedDelegate("Default", "carried", callback_carried_Exit); }
	}
	/// <summary>
	/// The state named dead is itself registered under "Default". It is separate from the die and
	/// get-up entries above, which use "dead" as their first string.
	/// </summary>
	public event SageStateEnteredDelegate dead_Enter
	{
		add { callback_dead_Enter += value; SetStateEnteredDelegate("Default", "dead", callback_dead_Enter); }
		remove { callback_dead_Enter -= value; SetStateEnteredDelegate("Default", "dead", callback_dead_Enter); }
	}
	public event SageStateExitedDelegate dead_Exit
	{
		add { callback_dead_Exit += value; SetStateExitedDelegate("Default", "dead", callback_dead_Exit); }
		remove { callback_dead_Exit -= value; SetStateExitedDelegate("Default", "dead", callback_dead_Exit); }
	}
	public event SageStateEnteredDelegate dig_Enter
	{
		add { callback_dig_Enter += value; SetStateEnteredDelegate("Default", "dig", callback_dig_Enter); }
		remove { callback_dig_Enter -= value; SetStateEnteredDelegate("Default", "dig", callback_dig_Enter); }
	}
	public event SageStateExitedDelegate dig_Exit
	{
		add { callback_dig_Exit += value; SetStateExitedDelegate("Default", "dig", callback_dig_Exit); }
		remove { callback_dig_Exit -= value; SetStateExitedDelegate("Default", "dig", callback_dig_Exit); }
	}
	public event SageStateEnteredDelegate fill_Enter
	{
		add { callback_fill_Enter += value; SetStateEnteredDelegate("Default", "fill", callback_fill_Enter); }
		remove { callback_fill_Enter -= value; SetStateEnteredDelegate("Default", "fill", callback_fill_Enter); }
	}
	public event SageStateExitedDelegate fill_Exit
	{
		add { callback_fill_Exit += value; SetStateExitedDelegate("Default", "fill", callback_fill_Exit); }
		remove { callback_fill_Exit -= value; SetStateExitedDelegate("Default", "fill", callback_fill_Exit); }
	}
	public event SageStateEnteredDelegate idle_Enter
	{
		add { callback_idle_Enter += value; SetStateEnteredDelegate("Default", "idle", callback_idle_Enter); }
		remove { callback_idle_Enter -= value; SetStateEnteredDelegate("Default", "idle", callback_idle_Enter); }
	}
	public event SageStateExitedDelegate idle_Exit
	{
		add { callback_idle_Exit += value; SetStateExitedDelegate("Default", "idle", callback_idle_Exit); }
		remove { callback_idle_Exit -= value; SetStateExitedDelegate("Default", "idle", callback_idle_Exit); }
	}
	public event SageStateEnteredDelegate pray_Enter
	{
		add { callback_pray_Enter += value; SetStateEnteredDelegate("Default", "pray", callback_pray_Enter); }
		remove { callback_pray_Enter -= value; SetStateEnteredDelegate("Default", "pray", callback_pray_Enter); }
	}
	public event SageStateExitedDelegate pray_Exit
	{
		add { callback_pray_Exit += value; SetStateExitedDelegate("Default", "pray", callback_pray_Exit); }
		remove { callback_pray_Exit -= value; SetStateExitedDelegate("Default", "pray", callback_pray_Exit); }
	}
	/// <summary>
	/// The ragdoll state here is separate from the ragdoll bool property. The property writes a
	/// library variable, while this event only reports entering the state.
	/// </summary>
	public event SageStateEnteredDelegate ragdoll_Enter
	{
		add { callback_ragdoll_Enter += value; SetStateEnteredDelegate("Default", "ragdoll", callback_ragdoll_Enter); }
		remove { callback_ragdoll_Enter -= value; SetStateEnteredDelegate("Default", "ragdoll", callback_ragdoll_Enter); }
	}
	public event SageStateExitedDelegate ragdoll_Exit
	{
		add { callback_ragdoll_Exit += value; SetStateExitedDelegate("Default", "ragdoll", callback_ragdoll_Exit); }
		remove { callback_ragdoll_Exit -= value; SetStateExitedDelegate("Default", "ragdoll", callback_ragdoll_Exit); }
	}
	public event SageStateEnteredDelegate special_loop_Enter
	{
		add { callback_special_loop_Enter += value; SetStateEnteredDelegate("Default", "special_loop", callback_special_loop_Enter); }
		remove { callback_special_loop_Enter -= value; SetStateEnteredDelegate("Default", "special_loop", callback_special_loop_Enter); }
	}
	public event SageStateExitedDelegate special_loop_Exit
	{
		add { callback_special_loop_Exit += value; SetStateExitedDelegate("Default", "special_loop", callback_special_loop_Exit); }
		remove { callback_special_loop_Exit -= value; SetStateExitedDelegate("Default", "special_loop", callback_special_loop_Exit); }
	}
	public event SageStateEnteredDelegate special_once_Enter
	{
		add { callback_special_once_Enter += value; SetStateEnteredDelegate("Default", "special_once", callback_special_once_Enter); }
		remove { callback_special_once_Enter -= value; SetStateEnteredDelegate("Default", "special_once", callback_special_once_Enter); }
	}
	public event SageStateExitedDelegate special_once_Exit
	{
		add { callback_special_once_Exit += value; SetStateExitedDelegate("Default", "special_once", callback_special_once_Exit); }
		remove { callback_special_once_Exit -= value; SetStateExitedDelegate("Default", "special_once", callback_special_once_Exit); }
	}
	public event SageStateEnteredDelegate stunned_Enter
	{
		add { callback_stunned_Enter += value; SetStateEnteredDelegate("Default", "stunned", callback_stunned_Enter); }
		remove { callback_stunned_Enter -= value; SetStateEnteredDelegate("Default", "stunned", callback_stunned_Enter); }
	}
	public event SageStateExitedDelegate stunned_Exit
	{
		add { callback_stunned_Exit += value; SetStateExitedDelegate("Default", "stunned", callback_stunned_Exit); }
		remove { callback_stunned_Exit -= value; SetStateExitedDelegate("Default", "stunned", callback_stunned_Exit); }
	}
	public event SageStateEnteredDelegate transport_Enter
	{
		add { callback_transport_Enter += value; SetStateEnteredDelegate("Default", "transport", callback_transport_Enter); }
		remove { callback_transport_Enter -= value; SetStateEnteredDelegate("Default", "transport", callback_transport_Enter); }
	}
	public event SageStateExitedDelegate transport_Exit
	{
		add { callback_transport_Exit += value; SetStateExitedDelegate("Default", "transport", callback_transport_Exit); }
		remove { callback_transport_Exit -= value; SetStateExitedDelegate("Default", "transport", callback_transport_Exit); }
	}
	public event SageStateEnteredDelegate walk_Enter
	{
		add { callback_walk_Enter += value; SetStateEnteredDelegate("Default", "walk", callback_walk_Enter); }
		remove { callback_walk_Enter -= value; SetStateEnteredDelegate("Default", "walk", callback_walk_Enter); }
	}
	public event SageStateExitedDelegate walk_Exit
	{
		add { callback_walk_Exit += value; SetStateExitedDelegate("Default", "walk", callback_walk_Exit); }
		remove { callback_walk_Exit -= value; SetStateExitedDelegate("Default", "walk", callback_walk_Exit); }
	}
	/// <summary>
	/// idle_animation is registered under "idle" rather than "Default", in the same way do_nothing
	/// uses "ragdoll" and walk_bg uses "walk".
	/// </summary>
	public event SageStateEnteredDelegate idle_animation_Enter
	{
		add { callback_idle_animation_Enter += value; SetStateEnteredDelegate("idle", "idle_animation", callback_idle_animation_Enter); }
		remove { callback_idle_animation_Enter -= value; SetStateEnteredDelegate("idle", "idle_animation", callback_idle_animation_Enter); }
	}
	public event SageStateExitedDelegate idle_animation_Exit
	{
		add { callback_idle_animation_Exit += value; SetStateExitedDelegate("idle", "idle_animation", callback_idle_animation_Exit); }
		remove { callback_idle_animation_Exit -= value; SetStateExitedDelegate("idle", "idle_animation", callback_idle_animation_Exit); }
	}
	/// <summary>
	/// do_nothing is paired with "ragdoll", so its handlers are tied to that pair of strings rather
	/// than to the "Default" ragdoll state above.
	/// </summary>
	public event SageStateEnteredDelegate do_nothing_Enter
	{
		add { callback_do_nothing_Enter += value; SetStateEnteredDelegate("ragdoll", "do_nothing", callback_do_nothing_Enter); }
		remove { callback_do_nothing_Enter -= value; SetStateEnteredDelegate("ragdoll", "do_nothing", callback_do_nothing_Enter); }
	}
	public event SageStateExitedDelegate do_nothing_Exit
	{
		add { callback_do_nothing_Exit += value; SetStateExitedDelegate("ragdoll", "do_nothing", callback_do_nothing_Exit); }
		remove { callback_do_nothing_Exit -= value; SetStateExitedDelegate("ragdoll", "do_nothing", callback_do_nothing_Exit); }
	}
	/// <summary>
	/// walk_bg is paired with "walk". Its handlers are separate from the walk_Enter and walk_Exit
	/// handlers registered under "Default".
	/// </summary>
	public event SageStateEnteredDelegate walk_bg_Enter
	{
		add { callback_walk_bg_Enter += value; SetStateEnteredDelegate("walk", "walk_bg", callback_walk_bg_Enter); }
		remove { callback_walk_bg_Enter -= value; SetStateEnteredDelegate("walk", "walk_bg", callback_walk_bg_Enter); }
	}
	public event SageStateExitedDelegate walk_bg_Exit
	{
		add { callback_walk_bg_Exit += value; SetStateExitedDelegate("walk", "walk_bg", callback_walk_bg_Exit); }
		remove { callback_walk_bg_Exit -= value; SetStateExitedDelegate("walk", "walk_bg", callback_walk_bg_Exit); }
	}


	/// <summary>
	/// The getter treats any stored value above 0.01 as true. For example, 0.005 reads as false and
	/// 0.5 reads as true. The setter only ever writes exactly 1.0 or 0.0.
	/// </summary>
	public bool ragdoll
	{
		get { return boolVar_ragdoll.Value > 0.01f; }
		set { boolVar_ragdoll.Value = value ? 1.0f : 0.0f; }
	}
	/// <summary>
	/// supine uses the same float encoding and 0.01 threshold as ragdoll.
	/// </summary>
	public bool supine
	{
		get { return boolVar_supine.Value > 0.01f; }
		set { boolVar_supine.Value = value ? 1.0f : 0.0f; }
	}
	/// <summary>
	/// Float properties pass values straight through with no clamping or conversion. Whatever the
	/// library stores comes back unchanged.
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
	/// <summary>
	/// energylevel and the other float values are not range-checked here, so negative or very large
	/// values reach the library as given.
	/// </summary>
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
	/// The getter casts the stored int without checking it. A value with no matching enum member
	/// still comes back as that enum type, just not as a named member. The setter stores the enum's
	/// underlying int.
	/// </summary>
	public AnimationMainState main_state
	{
		get { return (AnimationMainState)enumVar_main_state.Value; }
		set { enumVar_main_state.Value = (int)value; }
	}
	/// <summary>
	/// trap_type follows the same int casting as main_state, so the enum values must line up with
	/// the library's enum entries.
	/// </summary>
	public WorkerTrapType trap_type
	{
		get { return (WorkerTrapType)enumVar_trap_type.Value; }
		set { enumVar_trap_type.Value = (int)value; }
	}
	public WorkerAnimationSubState worker_state
	{
		get { return (WorkerAnimationSubState)enumVar_worker_state.Value; }
		set { enumVar_worker_state.Value = (int)value; }
	}

	/// <summary>
	/// Calls Set on the cached trigger variable. It throws a NullReferenceException if DoAwake has
	/// not run or the lookup found nothing.
	/// </summary>
	public void Trigger_idle_animation()
	{
		triggerVar_idle_animation.Set();
	}
	/// <summary>
	/// Same as Trigger_idle_animation, but for the special_once trigger variable.
	/// </summary>
	public void Trigger_special_once()
	{
		triggerVar_special_once.Set();
	}

	/// <summary>
	/// base.Reset runs first, then this method may replace libraryAsset. It scans every loaded
	/// SageLibraryAsset and takes the first whose name equals "WorkerSage", ignoring case under the
	/// current culture. If none matches, libraryAsset keeps whatever value it already had.
	/// </summary>
	public override void Reset()
	{
		base.Reset();
		
		SageLibraryAsset[] libs = (SageLibraryAsset[])UnityEngine.Resources.FindObjectsOfTypeAll(typeof(SageLibraryAsset));
		for (int i = 0; i < libs.Length; ++i)
		{
			// The break keeps the first match, so if several assets share the name, the one
			// earliest in the returned array wins.
			if (libs[i].name.Equals("WorkerSage", StringComparison.CurrentCultureIgnoreCase)) { this.libraryAsset = libs[i]; break; }
		}
	}

	/// <summary>
	/// The lookups come after base.DoAwake and read LibraryRuntime. Each uses as, so a missing name
	/// or a variable of another type leaves the field null without an error here, and the error
	/// only appears later when the matching property or trigger is used.
	/// </summary>
	public override void DoAwake()
	{
		base.DoAwake();
		// The strings must match the library's variable names exactly. The bool flags are looked
		// up as SageFloatVariable because the library stores them as floats.
		boolVar_ragdoll = this.LibraryRuntime.FindVariable("ragdoll") as SageFloatVariable;
		boolVar_supine = this.LibraryRuntime.FindVariable("supine") as SageFloatVariable;
		floatVar_config_run_speed = this.LibraryRuntime.FindVariable("config_run_speed") as SageFloatVariable;
		floatVar_config_walk_speed = this.LibraryRuntime.FindVariable("config_walk_speed") as SageFloatVariable;
		floatVar_energylevel = this.LibraryRuntime.FindVariable("energylevel") as SageFloatVariable;
		floatVar_special_animation = this.LibraryRuntime.FindVariable("special_animation") as SageFloatVariable;
		floatVar_walk_speed = this.LibraryRuntime.FindVariable("walk_speed") as SageFloatVariable;
		// The enum variables are cast to SageEnumVariable. If a name resolves to a different
		// variable type, as yields null.
		enumVar_main_state = this.LibraryRuntime.FindVariable("main_state") as SageEnumVariable;
		enumVar_trap_type = this.LibraryRuntime.FindVariable("trap_type") as SageEnumVariable;
		enumVar_worker_state = this.LibraryRuntime.FindVariable("worker_state") as SageEnumVariable;
		// The two trigger lookups use the same names as the idle_animation and special_once
		// properties' library entries. Only these two fields serve the Trigger_ methods.
		triggerVar_idle_animation = this.LibraryRuntime.FindVariable("idle_animation") as SageTriggerVariable;
		triggerVar_special_once = this.LibraryRuntime.FindVariable("special_once") as SageTriggerVariable;
	}
}

} // namespace Seltalia.Client
