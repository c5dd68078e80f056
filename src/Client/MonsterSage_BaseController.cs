/*
 * Exposes the MonsterSage library's variables, triggers and state events as typed members of a
 * controller. DoAwake must run first: it looks each variable up by name in LibraryRuntime and
 * caches it, and every property and trigger method reads those cached fields. Boolean and enum
 * properties live in float and enum variables and are converted on each access. Each state event
 * keeps its own multicast delegate and hands the whole combined delegate to the base controller
 * whenever a handler is added or removed. Reset picks the MonsterSage library asset by name.
 */
namespace Seltalia.Client {
	using System;

	using UnityEngine;

	using SageInternal;
	using Seltalia.Shared;

	// Generated code for the Sage Library 'MonsterSage'
	public abstract class MonsterSage_BaseController : SeltaliaSageController {
		// Properties
		public bool ragdoll	{
			// Stored as a float: any value above 0.01 reads as true, so 0.005 reads false and 0.5
			// reads true.
			get {
				return this.boolVar_ragdoll.Value > 0.01f;
			}
			set {
				// True is stored as 1 and false as 0, each well clear of the 0.01 threshold the
				// getter uses.
				this.boolVar_ragdoll.Value = (value ? 1f : 0f);
			}
		}
		/// <summary>
		/// Same float encoding and 0.01 threshold as ragdoll.
		/// </summary>
		public bool supine	{
			get {
				return this.boolVar_supine.Value > 0.01f;
			}
			set {
				this.boolVar_supine.Value = (value ? 1f : 0f);
			}
		}
		/// <summary>
		/// Float properties pass the value through unchanged; like every property here, using one
		/// before DoAwake, or after its lookup found no float variable, throws a
		/// NullReferenceException on the null cached field.
		/// </summary>
		public float always_one	{
			get {
				return this.floatVar_always_one.Value;
			}
			set {
				this.floatVar_always_one.Value = value;
			}
		}
		public float attack_animation	{
			get {
				return this.floatVar_attack_animation.Value;
			}
			set {
				this.floatVar_attack_animation.Value = value;
			}
		}
		public float config_run_speed	{
			get {
				return this.floatVar_config_run_speed.Value;
			}
			set {
				this.floatVar_config_run_speed.Value = value;
			}
		}
		public float config_walk_speed	{
			get {
				return this.floatVar_config_walk_speed.Value;
			}
			set {
				this.floatVar_config_walk_speed.Value = value;
			}
		}
		public float energylevel	{
			get {
				return this.floatVar_energylevel.Value;
			}
			set {
				this.floatVar_energylevel.Value = value;
			}
		}
		public float fetch_gold_variation	{
			get {
				return this.floatVar_fetch_gold_variation.Value;
			}
			set {
				this.floatVar_fetch_gold_variation.Value = value;
			}
		}
		public float special_animation	{
			get {
				return this.floatVar_special_animation.Value;
			}
			set {
				this.floatVar_special_animation.Value = value;
			}
		}
		public float walk_speed	{
			get {
				return this.floatVar_walk_speed.Value;
			}
			set {
				this.floatVar_walk_speed.Value = value;
			}
		}
		/// <summary>
		/// The enum travels as its integer; any int held by the variable is cast back, even one
		/// that matches no named AnimationMainState member.
		/// </summary>
		public AnimationMainState main_state	{
			get {
				return (AnimationMainState)this.enumVar_main_state.Value;
			}
			set {
				this.enumVar_main_state.Value = (int)value;
			}
		}
		/// <summary>
		/// Same integer round trip as main_state, here for MonsterMainState.
		/// </summary>
		public MonsterMainState monster_state	{
			get {
				return (MonsterMainState)this.enumVar_monster_state.Value;
			}
			set {
				this.enumVar_monster_state.Value = (int)value;
			}
		}

		// State Entered Handlers
		public event SageStateEnteredDelegate arena_train_Enter {
			// The handler is merged into the stored delegate first, and the merged delegate, not
			// the single handler, is passed on for state arena_train under Default.
			add {
				callback_arena_train_Enter += value;
				this.SetStateEnteredDelegate("Default", "arena_train", callback_arena_train_Enter);
			} remove {
				// Remove passes the list on again, so a removed handler is no longer called.
				callback_arena_train_Enter -= value;
				this.SetStateEnteredDelegate("Default", "arena_train", callback_arena_train_Enter);
			}
		}
		public event SageStateEnteredDelegate attack_Enter {
			// Adding the same handler twice puts it in the delegate twice, so it runs twice; one
			// remove takes out only the last copy.
			add {
				callback_attack_Enter += value;
				this.SetStateEnteredDelegate("Default", "attack", callback_attack_Enter);
			} remove {
				// Removing a handler that was never added leaves the delegate as it was, yet it is
				// still passed on again.
				callback_attack_Enter -= value;
				this.SetStateEnteredDelegate("Default", "attack", callback_attack_Enter);
			}
		}
		public event SageStateEnteredDelegate beat_worker_Enter {
			add {
				callback_beat_worker_Enter += value;
				this.SetStateEnteredDelegate("Default", "beat_worker", callback_beat_worker_Enter);
			} remove {
				callback_beat_worker_Enter -= value;
				this.SetStateEnteredDelegate("Default", "beat_worker", callback_beat_worker_Enter);
			}
		}
		public event SageStateEnteredDelegate cast_Enter {
			add {
				callback_cast_Enter += value;
				this.SetStateEnteredDelegate("Default", "cast", callback_cast_Enter);
			} remove {
				callback_cast_Enter -= value;
				this.SetStateEnteredDelegate("Default", "cast", callback_cast_Enter);
			}
		}
		public event SageStateEnteredDelegate dead_Enter {
			add {
				callback_dead_Enter += value;
				this.SetStateEnteredDelegate("Default", "dead", callback_dead_Enter);
			} remove {
				// Once the last handler is removed the stored field is null, and that null is what
				// gets passed on.
				callback_dead_Enter -= value;
				this.SetStateEnteredDelegate("Default", "dead", callback_dead_Enter);
			}
		}
		public event SageStateEnteredDelegate drink_beer_Enter {
			add {
				callback_drink_beer_Enter += value;
				this.SetStateEnteredDelegate("Default", "drink_beer", callback_drink_beer_Enter);
			} remove {
				callback_drink_beer_Enter -= value;
				this.SetStateEnteredDelegate("Default", "drink_beer", callback_drink_beer_Enter);
			}
		}
		public event SageStateEnteredDelegate evil_hand_is_near_Enter {
			add {
				callback_evil_hand_is_near_Enter += value;
				this.SetStateEnteredDelegate("Default", "evil_hand_is_near", callback_evil_hand_is_near_Enter);
			} remove {
				callback_evil_hand_is_near_Enter -= value;
				this.SetStateEnteredDelegate("Default", "evil_hand_is_near", callback_evil_hand_is_near_Enter);
			}
		}
		public event SageStateEnteredDelegate fetch_gold_Enter {
			add {
				callback_fetch_gold_Enter += value;
				this.SetStateEnteredDelegate("Default", "fetch_gold", callback_fetch_gold_Enter);
			} remove {
				callback_fetch_gold_Enter -= value;
				this.SetStateEnteredDelegate("Default", "fetch_gold", callback_fetch_gold_Enter);
			}
		}
		public event SageStateEnteredDelegate fortify_wall_Enter {
			add {
				callback_fortify_wall_Enter += value;
				this.SetStateEnteredDelegate("Default", "fortify_wall", callback_fortify_wall_Enter);
			} remove {
				callback_fortify_wall_Enter -= value;
				this.SetStateEnteredDelegate("Default", "fortify_wall", callback_fortify_wall_Enter);
			}
		}
		public event SageStateEnteredDelegate heal_hospital_Enter {
			add {
				callback_heal_hospital_Enter += value;
				this.SetStateEnteredDelegate("Default", "heal_hospital", callback_heal_hospital_Enter);
			} remove {
				callback_heal_hospital_Enter -= value;
				this.SetStateEnteredDelegate("Default", "heal_hospital", callback_heal_hospital_Enter);
			}
		}
		/// <summary>
		/// The stored delegates are instance fields, so handlers added on one controller never
		/// reach another.
		/// </summary>
		public event SageStateEnteredDelegate idle_Enter {
			add {
				callback_idle_Enter += value;
				this.SetStateEnteredDelegate("Default", "idle", callback_idle_Enter);
			} remove {
				callback_idle_Enter -= value;
				this.SetStateEnteredDelegate("Default", "idle", callback_idle_Enter);
			}
		}
		public event SageStateEnteredDelegate none_Enter {
			add {
				callback_none_Enter += value;
				this.SetStateEnteredDelegate("Default", "none", callback_none_Enter);
			} remove {
				callback_none_Enter -= value;
				this.SetStateEnteredDelegate("Default", "none", callback_none_Enter);
			}
		}
		/// <summary>
		/// The only camel-case state name here; the string is passed exactly as written.
		/// </summary>
		public event SageStateEnteredDelegate onStrike_Enter {
			add {
				callback_onStrike_Enter += value;
				this.SetStateEnteredDelegate("Default", "onStrike", callback_onStrike_Enter);
			} remove {
				callback_onStrike_Enter -= value;
				this.SetStateEnteredDelegate("Default", "onStrike", callback_onStrike_Enter);
			}
		}
		/// <summary>
		/// The state ragdoll shares its name with the ragdoll bool property, but they are separate:
		/// the property writes a variable, this event registers for the state of that name.
		/// </summary>
		public event SageStateEnteredDelegate ragdoll_Enter {
			add {
				callback_ragdoll_Enter += value;
				this.SetStateEnteredDelegate("Default", "ragdoll", callback_ragdoll_Enter);
			} remove {
				callback_ragdoll_Enter -= value;
				this.SetStateEnteredDelegate("Default", "ragdoll", callback_ragdoll_Enter);
			}
		}
		public event SageStateEnteredDelegate resurrect_Enter {
			add {
				callback_resurrect_Enter += value;
				this.SetStateEnteredDelegate("Default", "resurrect", callback_resurrect_Enter);
			} remove {
				callback_resurrect_Enter -= value;
				this.SetStateEnteredDelegate("Default", "resurrect", callback_resurrect_Enter);
			}
		}
		public event SageStateEnteredDelegate special_loop_Enter {
			add {
				callback_special_loop_Enter += value;
				this.SetStateEnteredDelegate("Default", "special_loop", callback_special_loop_Enter);
			} remove {
				callback_special_loop_Enter -= value;
				this.SetStateEnteredDelegate("Default", "special_loop", callback_special_loop_Enter);
			}
		}
		public event SageStateEnteredDelegate special_once_Enter {
			// special_once is also the name of a trigger variable set by Trigger_special_once;
			// this event concerns the state of the same name.
			add {
				callback_special_once_Enter += value;
				this.SetStateEnteredDelegate("Default", "special_once", callback_special_once_Enter);
			} remove {
				callback_special_once_Enter -= value;
				this.SetStateEnteredDelegate("Default", "special_once", callback_special_once_Enter);
			}
		}
		public event SageStateEnteredDelegate staff_room_Enter {
			add {
				callback_staff_room_Enter += value;
				this.SetStateEnteredDelegate("Default", "staff_room", callback_staff_room_Enter);
			} remove {
				callback_staff_room_Enter -= value;
				this.SetStateEnteredDelegate("Default", "staff_room", callback_staff_room_Enter);
			}
		}
		public event SageStateEnteredDelegate stunned_Enter {
			add {
				callback_stunned_Enter += value;
				this.SetStateEnteredDelegate("Default", "stunned", callback_stunned_Enter);
			} remove {
				callback_stunned_Enter -= value;
				this.SetStateEnteredDelegate("Default", "stunned", callback_stunned_Enter);
			}
		}
		public event SageStateEnteredDelegate walk_Enter {
			add {
				callback_walk_Enter += value;
				this.SetStateEnteredDelegate("Default", "walk", callback_walk_Enter);
			} remove {
				callback_walk_Enter -= value;
				this.SetStateEnteredDelegate("Default", "walk", callback_walk_Enter);
			}
		}
		public event SageStateEnteredDelegate work_Enter {
			add {
				callback_work_Enter += value;
				this.SetStateEnteredDelegate("Default", "work", callback_work_Enter);
			} remove {
				callback_work_Enter -= value;
				this.SetStateEnteredDelegate("Default", "work", callback_work_Enter);
			}
		}

		// State Exited Handlers
		public event SageStateExitedDelegate arena_train_Exit {
			// As with the Enter events: the merged delegate is passed again on every add and remove.
			add {
				// Exit handlers are stored apart from enter handlers, so changing
				// arena_train_Enter leaves this list untouched.
				callback_arena_train_Exit += value;
				this.SetStateExitedDelegate("Default", "arena_train", callback_arena_train_Exit);
			} remove {
				// Passed on again after removal, same as the Enter removals.
				callback_arena_train_Exit -= value;
				this.SetStateExitedDelegate("Default", "arena_train", callback_arena_train_Exit);
			}
		}
		public event SageStateExitedDelegate attack_Exit {
			add {
				callback_attack_Exit += value;
				this.SetStateExitedDelegate("Default", "attack", callback_attack_Exit);
			} remove {
				callback_attack_Exit -= value;
				this.SetStateExitedDelegate("Default", "attack", callback_attack_Exit);
			}
		}
		public event SageStateExitedDelegate beat_worker_Exit {
			add {
				callback_beat_worker_Exit += value;
				this.SetStateExitedDelegate("Default", "beat_worker", callback_beat_worker_Exit);
			} remove {
				callback_beat_worker_Exit -= value;
				this.SetStateExitedDelegate("Default", "beat_worker", callback_beat_worker_Exit);
			}
		}
		public event SageStateExitedDelegate cast_Exit {
			add {
				callback_cast_Exit += value;
				this.SetStateExitedDelegate("Default", "cast", callback_cast_Exit);
			} remove {
				callback_cast_Exit -= value;
				this.SetStateExitedDelegate("Default", "cast", callback_cast_Exit);
			}
		}
		public event SageStateExitedDelegate dead_Exit {
			// Adding or removing state handlers touches only the delegate fields, never the cached
			// variables, so it does not depend on their lookups.
			add {
				callback_dead_Exit += value;
				this.SetStateExitedDelegate("Default", "dead", callback_dead_Exit);
			} remove {
				callback_dead_Exit -= value;
				this.SetStateExitedDelegate("Default", "dead", callback_dead_Exit);
			}
		}
		public event SageStateExitedDelegate drink_beer_Exit {
			add {
				callback_drink_beer_Exit += value;
				this.SetStateExitedDelegate("Default", "drink_beer", callback_drink_beer_Exit);
			} remove {
				callback_drink_beer_Exit -= value;
				this.SetStateExitedDelegate("Default", "drink_beer", callback_drink_beer_Exit);
			}
		}
		public event SageStateExitedDelegate evil_hand_is_near_Exit {
			add {
				callback_evil_hand_is_near_Exit += value;
				this.SetStateExitedDelegate("Default", "evil_hand_is_near", callback_evil_hand_is_near_Exit);
			} remove {
				callback_evil_hand_is_near_Exit -= value;
				this.SetStateExitedDelegate("Default", "evil_hand_is_near", callback_evil_hand_is_near_Exit);
			}
		}
		public event SageStateExitedDelegate fetch_gold_Exit {
			add {
				callback_fetch_gold_Exit += value;
				this.SetStateExitedDelegate("Default", "fetch_gold", callback_fetch_gold_Exit);
			} remove {
				callback_fetch_gold_Exit -= value;
				this.SetStateExitedDelegate("Default", "fetch_gold", callback_fetch_gold_Exit);
			}
		}
		public event SageStateExitedDelegate fortify_wall_Exit {
			add {
				callback_fortify_wall_Exit += value;
				this.SetStateExitedDelegate("Default", "fortify_wall", callback_fortify_wall_Exit);
			} remove {
				callback_fortify_wall_Exit -= value;
				this.SetStateExitedDelegate("Default", "fortify_wall", callback_fortify_wall_Exit);
			}
		}
		public event SageStateExitedDelegate heal_hospital_Exit {
			add {
				callback_heal_hospital_Exit += value;
				this.SetStateExitedDelegate("Default", "heal_hospital", callback_heal_hospital_Exit);
			} remove {
				callback_heal_hospital_Exit -= value;
				this.SetStateExitedDelegate("Default", "heal_hospital", callback_heal_hospital_Exit);
			}
		}
		public event SageStateExitedDelegate idle_Exit {
			add {
				callback_idle_Exit += value;
				this.SetStateExitedDelegate("Default", "idle", callback_idle_Exit);
			} remove {
				callback_idle_Exit -= value;
				this.SetStateExitedDelegate("Default", "idle", callback_idle_Exit);
			}
		}
		public event SageStateExitedDelegate none_Exit {
			add {
				callback_none_Exit += value;
				this.SetStateExitedDelegate("Default", "none", callback_none_Exit);
			} remove {
				callback_none_Exit -= value;
				this.SetStateExitedDelegate("Default", "none", callback_none_Exit);
			}
		}
		/// <summary>
		/// Exit counterpart of onStrike_Enter, with the same camel-case state string.
		/// </summary>
		public event SageStateExitedDelegate onStrike_Exit {
			add {
				callback_onStrike_Exit += value;
				this.SetStateExitedDelegate("Default", "onStrike", callback_onStrike_Exit);
			} remove {
				callback_onStrike_Exit -= value;
				this.SetStateExitedDelegate("Default", "onStrike", callback_onStrike_Exit);
			}
		}
		/// <summary>
		/// Exit counterpart of the ragdoll state, still separate from the ragdoll bool property.
		/// </summary>
		public event SageStateExitedDelegate ragdoll_Exit {
			add {
				callback_ragdoll_Exit += value;
				this.SetStateExitedDelegate("Default", "ragdoll", callback_ragdoll_Exit);
			} remove {
				callback_ragdoll_Exit -= value;
				this.SetStateExitedDelegate("Default", "ragdoll", callback_ragdoll_Exit);
			}
		}
		public event SageStateExitedDelegate resurrect_Exit {
			add {
				callback_resurrect_Exit += value;
				this.SetStateExitedDelegate("Default", "resurrect", callback_resurrect_Exit);
			} remove {
				callback_resurrect_Exit -= value;
				this.SetStateExitedDelegate("Default", "resurrect", callback_resurrect_Exit);
			}
		}
		public event SageStateExitedDelegate special_loop_Exit {
			add {
				callback_special_loop_Exit += value;
				this.SetStateExitedDelegate("Default", "special_loop", callback_special_loop_Exit);
			} remove {
				callback_special_loop_Exit -= value;
				this.SetStateExitedDelegate("Default", "special_loop", callback_special_loop_Exit);
			}
		}
		public event SageStateExitedDelegate special_once_Exit {
			add {
				callback_special_once_Exit += value;
				this.SetStateExitedDelegate("Default", "special_once", callback_special_once_Exit);
			} remove {
				callback_special_once_Exit -= value;
				this.SetStateExitedDelegate("Default", "special_once", callback_special_once_Exit);
			}
		}
		public event SageStateExitedDelegate staff_room_Exit {
			add {
				callback_staff_room_Exit += value;
				this.SetStateExitedDelegate("Default", "staff_room", callback_staff_room_Exit);
			} remove {
				callback_staff_room_Exit -= value;
				this.SetStateExitedDelegate("Default", "staff_room", callback_staff_room_Exit);
			}
		}
		public event SageStateExitedDelegate stunned_Exit {
			add {
				callback_stunned_Exit += value;
				this.SetStateExitedDelegate("Default", "stunned", callback_stunned_Exit);
			} remove {
				callback_stunned_Exit -= value;
				this.SetStateExitedDelegate("Default", "stunned", callback_stunned_Exit);
			}
		}
		public event SageStateExitedDelegate walk_Exit {
			add {
				callback_walk_Exit += value;
				this.SetStateExitedDelegate("Default", "walk", callback_walk_Exit);
			} remove {
				callback_walk_Exit -= value;
				this.SetStateExitedDelegate("Default", "walk", callback_walk_Exit);
			}
		}
		public event SageStateExitedDelegate work_Exit {
			add {
				callback_work_Exit += value;
				this.SetStateExitedDelegate("Default", "work", callback_work_Exit);
			} remove {
				callback_work_Exit -= value;
				this.SetStateExitedDelegate("Default", "work", callback_work_Exit);
			}
		}

		// Functions
		public void Trigger_attack() {
			// Each trigger method calls Set on a variable cached by DoAwake, so calling one
			// earlier, or after its lookup failed, throws on the null field.
			this.triggerVar_attack.Set();
		}
		public void Trigger_beat_worker() {
			this.triggerVar_beat_worker.Set();
		}
		/// <summary>
		/// The method name repeats the variable name, so fetch_gold_trigger is a separate variable
		/// from the fetch_gold state used by the events above.
		/// </summary>
		public void Trigger_fetch_gold_trigger() {
			this.triggerVar_fetch_gold_trigger.Set();
		}
		public void Trigger_idle_animation() {
			this.triggerVar_idle_animation.Set();
		}
		public void Trigger_special_once() {
			this.triggerVar_special_once.Set();
		}
		/// <summary>
		/// trigger_cast and trigger_cast_end are separate variables; nothing here pairs or orders
		/// them.
		/// </summary>
		public void Trigger_trigger_cast() {
			this.triggerVar_trigger_cast.Set();
		}
		public void Trigger_trigger_cast_end() {
			this.triggerVar_trigger_cast_end.Set();
		}

		public override void Reset() {
			// base.Reset runs first, so an asset found below overrides whatever libraryAsset it
			// left.
			base.Reset();
			// Resources.FindObjectsOfTypeAll returns every loaded SageLibraryAsset, not only those
			// in a scene; the first in that returned order whose name equals MonsterSage under
			// current-culture case-insensitive comparison wins, and with no match libraryAsset
			// keeps its earlier value.
			SageLibraryAsset[] foundAssets = (SageLibraryAsset[])Resources.FindObjectsOfTypeAll(typeof(SageLibraryAsset));
			for (int i = 0; i < foundAssets.Length; i++) {
				if(foundAssets[i].name.Equals("MonsterSage", System.StringComparison.CurrentCultureIgnoreCase)) {
					this.libraryAsset = foundAssets[i];
					break;
				}
			}
		}

		public override void DoAwake() {
			// base.DoAwake runs ahead of the lookups that read LibraryRuntime.
			base.DoAwake();
			// Cache Variables
			this.boolVar_ragdoll = this.LibraryRuntime.FindVariable("ragdoll") as SageFloatVariable;
			// Like ragdoll, supine is a bool property looked up as a float variable, matching the
			// float encoding in its getter; the as cast gives null when the name is missing or the
			// variable has another type.
			this.boolVar_supine = this.LibraryRuntime.FindVariable("supine") as SageFloatVariable;
			this.floatVar_always_one = this.LibraryRuntime.FindVariable("always_one") as SageFloatVariable;
			this.floatVar_attack_animation = this.LibraryRuntime.FindVariable("attack_animation") as SageFloatVariable;
			this.floatVar_config_run_speed = this.LibraryRuntime.FindVariable("config_run_speed") as SageFloatVariable;
			this.floatVar_config_walk_speed = this.LibraryRuntime.FindVariable("config_walk_speed") as SageFloatVariable;
			this.floatVar_energylevel = this.LibraryRuntime.FindVariable("energylevel") as SageFloatVariable;
			this.floatVar_fetch_gold_variation = this.LibraryRuntime.FindVariable("fetch_gold_variation") as SageFloatVariable;
			this.floatVar_special_animation = this.LibraryRuntime.FindVariable("special_animation") as SageFloatVariable;
			this.floatVar_walk_speed = this.LibraryRuntime.FindVariable("walk_speed") as SageFloatVariable;
			// The enum properties need enum variables here; a variable of another kind under these
			// names would also cast to null.
			this.enumVar_main_state = this.LibraryRuntime.FindVariable("main_state") as SageEnumVariable;
			this.enumVar_monster_state = this.LibraryRuntime.FindVariable("monster_state") as SageEnumVariable;
			// Trigger lookups use the bare variable names, without the Trigger_ prefix of their
			// methods.
			this.triggerVar_attack = this.LibraryRuntime.FindVariable("attack") as SageTriggerVariable;
			this.triggerVar_beat_worker = this.LibraryRuntime.FindVariable("beat_worker") as SageTriggerVariable;
			this.triggerVar_fetch_gold_trigger = this.LibraryRuntime.FindVariable("fetch_gold_trigger") as SageTriggerVariable;
			this.triggerVar_idle_animation = this.LibraryRuntime.FindVariable("idle_animation") as SageTriggerVariable;
			this.triggerVar_special_once = this.LibraryRuntime.FindVariable("special_once") as SageTriggerVariable;
			this.triggerVar_trigger_cast = this.LibraryRuntime.FindVariable("trigger_cast") as SageTriggerVariable;
			this.triggerVar_trigger_cast_end = this.LibraryRuntime.FindVariable("trigger_cast_end") as SageTriggerVariable;
		}

		// Cached Variables
		private SageFloatVariable boolVar_ragdoll;
		/// <summary>
		/// Filled only by DoAwake; null before it runs or when a lookup failed.
		/// </summary>
		private SageFloatVariable boolVar_supine;
		private SageFloatVariable floatVar_always_one;
		private SageFloatVariable floatVar_attack_animation;
		private SageFloatVariable floatVar_config_run_speed;
		private SageFloatVariable floatVar_config_walk_speed;
		private SageFloatVariable floatVar_energylevel;
		private SageFloatVariable floatVar_fetch_gold_variation;
		private SageFloatVariable floatVar_special_animation;
		private SageFloatVariable floatVar_walk_speed;
		/// <summary>
		/// Read and written as ints by main_state and monster_state.
		/// </summary>
		private SageEnumVariable enumVar_main_state;
		private SageEnumVariable enumVar_monster_state;
		/// <summary>
		/// Each is used only by its matching Trigger_ method.
		/// </summary>
		private SageTriggerVariable triggerVar_attack;
		private SageTriggerVariable triggerVar_beat_worker;
		private SageTriggerVariable triggerVar_fetch_gold_trigger;
		private SageTriggerVariable triggerVar_idle_animation;
		private SageTriggerVariable triggerVar_special_once;
		private SageTriggerVariable triggerVar_trigger_cast;
		private SageTriggerVariable triggerVar_trigger_cast_end;

		// Callback Storage
		private SageStateEnteredDelegate callback_arena_train_Enter;
		/// <summary>
		/// Each state has one enter and one exit field holding the combined handlers its event
		/// accessors pass on; null while no handler is attached.
		/// </summary>
		private SageStateExitedDelegate callback_arena_train_Exit;
		private SageStateEnteredDelegate callback_attack_Enter;
		private SageStateExitedDelegate callback_attack_Exit;
		private SageStateEnteredDelegate callback_beat_worker_Enter;
		private SageStateExitedDelegate callback_beat_worker_Exit;
		private SageStateEnteredDelegate callback_cast_Enter;
		private SageStateExitedDelegate callback_cast_Exit;
		private SageStateEnteredDelegate callback_dead_Enter;
		private SageStateExitedDelegate callback_dead_Exit;
		private SageStateEnteredDelegate callback_drink_beer_Enter;
		private SageStateExitedDelegate callback_drink_beer_Exit;
		private SageStateEnteredDelegate callback_evil_hand_is_near_Enter;
		private SageStateExitedDelegate callback_evil_hand_is_near_Exit;
		private SageStateEnteredDelegate callback_fetch_gold_Enter;
		private SageStateExitedDelegate callback_fetch_gold_Exit;
		private SageStateEnteredDelegate callback_fortify_wall_Enter;
		private SageStateExitedDelegate callback_fortify_wall_Exit;
		private SageStateEnteredDelegate callback_heal_hospital_Enter;
		private SageStateExitedDelegate callback_heal_hospital_Exit;
		private SageStateEnteredDelegate callback_idle_Enter;
		private SageStateExitedDelegate callback_idle_Exit;
		private SageStateEnteredDelegate callback_none_Enter;
		private SageStateExitedDelegate callback_none_Exit;
		private SageStateEnteredDelegate callback_onStrike_Enter;
		private SageStateExitedDelegate callback_onStrike_Exit;
		private SageStateEnteredDelegate callback_ragdoll_Enter;
		private SageStateExitedDelegate callback_ragdoll_Exit;
		private SageStateEnteredDelegate callback_resurrect_Enter;
		private SageStateExitedDelegate callback_resurrect_Exit;
		private SageStateEnteredDelegate callback_special_loop_Enter;
		private SageStateExitedDelegate callback_special_loop_Exit;
		private SageStateEnteredDelegate callback_special_once_Enter;
		private SageStateExitedDelegate callback_special_once_Exit;
		private SageStateEnteredDelegate callback_staff_room_Enter;
		private SageStateExitedDelegate callback_staff_room_Exit;
		private SageStateEnteredDelegate callback_stunned_Enter;
		private SageStateExitedDelegate callback_stunned_Exit;
		private SageStateEnteredDelegate callback_walk_Enter;
		private SageStateExitedDelegate callback_walk_Exit;
		private SageStateEnteredDelegate callback_work_Enter;
		/// <summary>
		/// Last of the enter and exit pairs for the twenty-one states named by the events above.
		/// </summary>
		private SageStateExitedDelegate callback_work_Exit;
	}
}
