/*
 * Binds components to named Sage state-machine libraries and gives game code typed handles on
 * them. Each abstract base controller picks its library asset by name in Reset, resolves its named
 * float and trigger variables from LibraryRuntime in DoAwake, and offers one enter and one exit
 * event per state. Each event keeps a multicast delegate in a private field and hands the whole
 * delegate to SetStateEnteredDelegate or SetStateExitedDelegate, keyed by two names such as
 * ("Default", "active"). Variable accessors work only after DoAwake has run. Each base has an
 * empty concrete subclass with a menu entry.
 */
using System;
using UnityEngine;
using Seltalia.Shared;
using SageInternal;

namespace Seltalia.Client
{
    /// <summary>GENERATED INSTANCED EVENT MANAGER FOR SageStateMachine 'atmo_fish'</summary>
    public abstract class atmo_fish_BaseController : SeltaliaSageController
    {
        /// <summary>
        /// Resolved in DoAwake. The "as" cast leaves it null if the library's variable is missing
        /// or of another type. LoopSelection then throws NullReferenceException, just as it does
        /// before DoAwake has run.
        /// </summary>
        SageFloatVariable floatVar_LoopSelection;
        /// <summary>
        /// Each get or set goes straight to the resolved variable's Value and keeps no copy in this
        /// class, so a read returns whatever the variable holds at that moment.
        /// </summary>
        public float LoopSelection { get { return floatVar_LoopSelection.Value; } set { floatVar_LoopSelection.Value = value; } }
        /// <summary>
        /// Binds the first loaded SageLibraryAsset whose name matches "atmo_fish", ignoring case
        /// under the current culture. FindObjectsOfTypeAll sees only assets already loaded. With no
        /// match, libraryAsset keeps whatever base.Reset left.
        /// </summary>
        public override void Reset()
        {
            // Runs before the search, so when a matching asset exists the assignment below is the
            // last write to libraryAsset.
            base.Reset();
            // The search covers every loaded SageLibraryAsset, not only those the scene
            // references, in the order Unity returns them.
            SageLibraryAsset[] p = (SageLibraryAsset[])Resources.FindObjectsOfTypeAll(typeof(SageLibraryAsset));
            // Stops at the first hit, so with assets named "atmo_fish" and "Atmo_Fish" both
            // loaded, whichever comes first in the array is bound.
            for (int i = 0; i < p.Length; ++i) { if (p[i].name.Equals("atmo_fish", StringComparison.CurrentCultureIgnoreCase)) { libraryAsset = p[i]; break; } }
        }
        /// <summary>
        /// Overrides the base hook; the one resolved field below is the only state this class adds
        /// to it.
        /// </summary>
        public override void DoAwake()
        {
            base.DoAwake();
            // Runs after base.DoAwake, so the lookup uses the runtime as the base leaves it.
            floatVar_LoopSelection = LibraryRuntime.FindVariable("LoopSelection") as SageFloatVariable;
        }

        /// <summary>
        /// Each state gets one pair of delegate fields, and a field is null while no handler is
        /// subscribed.
        /// </summary>
        private SageStateEnteredDelegate callback_Float_dead_Enter;
        /// <summary>
        /// Enter and exit handlers are kept apart and registered through different methods, so
        /// subscribing to one never registers the other.
        /// </summary>
        private SageStateExitedDelegate callback_Float_dead_Exit;
        /// <summary>
        /// Every add or remove changes the field and registers the combined delegate with the
        /// state machine.
        /// </summary>
        public event SageStateEnteredDelegate Float_dead_Enter { add { if (callback_Float_dead_Enter == null) { callback_Float_dead_Enter += value; SetStateEnteredDelegate("FishyFishyFishy", "Float_dead", callback_Float_dead_Enter); } else { callback_Float_dead_Enter += value; SetStateEnteredDelegate("FishyFishyFishy", "Float_dead", callback_Float_dead_Enter); } } remove { callback_Float_dead_Enter -= value; SetStateEnteredDelegate("FishyFishyFishy", "Float_dead", callback_Float_dead_Enter); } }
        /// <summary>
        /// The null check has no effect on behaviour, because both branches combine the handler and
        /// register the new delegate. Removing the last handler leaves the field null, and that
        /// null is what gets registered.
        /// </summary>
        public event SageStateExitedDelegate Float_dead_Exit { add { if (callback_Float_dead_Exit == null) { callback_Float_dead_Exit += value; SetStateExitedDelegate("FishyFishyFishy", "Float_dead", callback_Float_dead_Exit); } else { callback_Float_dead_Exit += value; SetStateExitedDelegate("FishyFishyFishy", "Float_dead", callback_Float_dead_Exit); } } remove { callback_Float_dead_Exit -= value; SetStateExitedDelegate("FishyFishyFishy", "Float_dead", callback_Float_dead_Exit); } }
        /// <summary>
        /// Swim_8 repeats the Float_dead pattern under the same "FishyFishyFishy" key.
        /// </summary>
        private SageStateEnteredDelegate callback_Swim_8_Enter;
        private SageStateExitedDelegate callback_Swim_8_Exit;
        public event SageStateEnteredDelegate Swim_8_Enter { add { if (callback_Swim_8_Enter == null) { callback_Swim_8_Enter += value; SetStateEnteredDelegate("FishyFishyFishy", "Swim_8", callback_Swim_8_Enter); } else { callback_Swim_8_Enter += value; SetStateEnteredDelegate("FishyFishyFishy", "Swim_8", callback_Swim_8_Enter); } } remove { callback_Swim_8_Enter -= value; SetStateEnteredDelegate("FishyFishyFishy", "Swim_8", callback_Swim_8_Enter); } }
        public event SageStateExitedDelegate Swim_8_Exit { add { if (callback_Swim_8_Exit == null) { callback_Swim_8_Exit += value; SetStateExitedDelegate("FishyFishyFishy", "Swim_8", callback_Swim_8_Exit); } else { callback_Swim_8_Exit += value; SetStateExitedDelegate("FishyFishyFishy", "Swim_8", callback_Swim_8_Exit); } } remove { callback_Swim_8_Exit -= value; SetStateExitedDelegate("FishyFishyFishy", "Swim_8", callback_Swim_8_Exit); } }
        /// <summary>
        /// Swim_Circle is the third state of the same group, and its fields and events follow the
        /// identical pattern.
        /// </summary>
        private SageStateEnteredDelegate callback_Swim_Circle_Enter;
        private SageStateExitedDelegate callback_Swim_Circle_Exit;
        public event SageStateEnteredDelegate Swim_Circle_Enter { add { if (callback_Swim_Circle_Enter == null) { callback_Swim_Circle_Enter += value; SetStateEnteredDelegate("FishyFishyFishy", "Swim_Circle", callback_Swim_Circle_Enter); } else { callback_Swim_Circle_Enter += value; SetStateEnteredDelegate("FishyFishyFishy", "Swim_Circle", callback_Swim_Circle_Enter); } } remove { callback_Swim_Circle_Enter -= value; SetStateEnteredDelegate("FishyFishyFishy", "Swim_Circle", callback_Swim_Circle_Enter); } }
        public event SageStateExitedDelegate Swim_Circle_Exit { add { if (callback_Swim_Circle_Exit == null) { callback_Swim_Circle_Exit += value; SetStateExitedDelegate("FishyFishyFishy", "Swim_Circle", callback_Swim_Circle_Exit); } else { callback_Swim_Circle_Exit += value; SetStateExitedDelegate("FishyFishyFishy", "Swim_Circle", callback_Swim_Circle_Exit); } } remove { callback_Swim_Circle_Exit -= value; SetStateExitedDelegate("FishyFishyFishy", "Swim_Circle", callback_Swim_Circle_Exit); } }
    }
    /// <summary>
    /// An empty concrete subclass so the component can be added from the menu. Unity can't add an
    /// abstract class as a component.
    /// </summary>
    [AddComponentMenu("Sage/Game/atmo_fish_GameController")]
    public class atmo_fish_GameController : atmo_fish_BaseController
    {
    }

    /// <summary>GENERATED INSTANCED EVENT MANAGER FOR SageStateMachine 'demo_conj_pitofevil'</summary>
    public abstract class demo_conj_pitofevil_BaseController : SeltaliaSageController
    {
        /// <summary>
        /// DoAwake sets this from the library's "trigger_cast" variable. The cast yields null if
        /// that variable is of another type.
        /// </summary>
        SageTriggerVariable triggerVar_trigger_cast;
        /// <summary>
        /// Throws NullReferenceException if called before DoAwake, or when the library has no
        /// trigger of that name.
        /// </summary>
        public void Trigger_trigger_cast() { triggerVar_trigger_cast.Set(); }
        /// <summary>
        /// Resolved separately from trigger_cast, so one can be found while the other stays null.
        /// </summary>
        SageTriggerVariable triggerVar_trigger_cast_end;
        /// <summary>
        /// Each call sets the trigger again, and this class keeps no record of earlier calls.
        /// </summary>
        public void Trigger_trigger_cast_end() { triggerVar_trigger_cast_end.Set(); }
        /// <summary>
        /// Runs base.Reset, then binds the first loaded library asset whose name matches this
        /// machine's, ignoring case.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            SageLibraryAsset[] p = (SageLibraryAsset[])Resources.FindObjectsOfTypeAll(typeof(SageLibraryAsset));
            // Same lookup as atmo_fish, keyed on "demo_conj_pitofevil".
            for (int i = 0; i < p.Length; ++i) { if (p[i].name.Equals("demo_conj_pitofevil", StringComparison.CurrentCultureIgnoreCase)) { libraryAsset = p[i]; break; } }
        }
        public override void DoAwake()
        {
            base.DoAwake();
            // A failed lookup raises no error here. The failure only shows later, when
            // Trigger_trigger_cast is called.
            triggerVar_trigger_cast = LibraryRuntime.FindVariable("trigger_cast") as SageTriggerVariable;
            // Looked up even when the first lookup failed.
            triggerVar_trigger_cast_end = LibraryRuntime.FindVariable("trigger_cast_end") as SageTriggerVariable;
        }

        /// <summary>
        /// Unlike atmo_fish, add has no null check, but it behaves the same way: it combines first
        /// and then registers.
        /// </summary>
        private SageStateEnteredDelegate callback_activate_Enter;
        private SageStateExitedDelegate callback_activate_Exit;
        /// <summary>
        /// As with the atmo_fish events, every add re-registers the combined delegate under
        /// ("Default", "activate"). The machine is handed the full list after each subscription
        /// and each removal.
        /// </summary>
        public event SageStateEnteredDelegate activate_Enter { add { callback_activate_Enter += value; SetStateEnteredDelegate("Default", "activate", callback_activate_Enter); } remove { callback_activate_Enter -= value; SetStateEnteredDelegate("Default", "activate", callback_activate_Enter); } }
        /// <summary>
        /// Exit handlers get their own field and registration call, separate from the enter
        /// handlers of the same state.
        /// </summary>
        public event SageStateExitedDelegate activate_Exit { add { callback_activate_Exit += value; SetStateExitedDelegate("Default", "activate", callback_activate_Exit); } remove { callback_activate_Exit -= value; SetStateExitedDelegate("Default", "activate", callback_activate_Exit); } }
        private SageStateEnteredDelegate callback_active_loop_Enter;
        private SageStateExitedDelegate callback_active_loop_Exit;
        /// <summary>
        /// active_loop, deactivate and inactive_loop all register under the same "Default" key,
        /// each with its own state name.
        /// </summary>
        public event SageStateEnteredDelegate active_loop_Enter { add { callback_active_loop_Enter += value; SetStateEnteredDelegate("Default", "active_loop", callback_active_loop_Enter); } remove { callback_active_loop_Enter -= value; SetStateEnteredDelegate("Default", "active_loop", callback_active_loop_Enter); } }
        public event SageStateExitedDelegate active_loop_Exit { add { callback_active_loop_Exit += value; SetStateExitedDelegate("Default", "active_loop", callback_active_loop_Exit); } remove { callback_active_loop_Exit -= value; SetStateExitedDelegate("Default", "active_loop", callback_active_loop_Exit); } }
        private SageStateEnteredDelegate callback_deactivate_Enter;
        private SageStateExitedDelegate callback_deactivate_Exit;
        public event SageStateEnteredDelegate deactivate_Enter { add { callback_deactivate_Enter += value; SetStateEnteredDelegate("Default", "deactivate", callback_deactivate_Enter); } remove { callback_deactivate_Enter -= value; SetStateEnteredDelegate("Default", "deactivate", callback_deactivate_Enter); } }
        public event SageStateExitedDelegate deactivate_Exit { add { callback_deactivate_Exit += value; SetStateExitedDelegate("Default", "deactivate", callback_deactivate_Exit); } remove { callback_deactivate_Exit -= value; SetStateExitedDelegate("Default", "deactivate", callback_deactivate_Exit); } }
        private SageStateEnteredDelegate callback_inactive_loop_Enter;
        private SageStateExitedDelegate callback_inactive_loop_Exit;
        public event SageStateEnteredDelegate inactive_loop_Enter { add { callback_inactive_loop_Enter += value; SetStateEnteredDelegate("Default", "inactive_loop", callback_inactive_loop_Enter); } remove { callback_inactive_loop_Enter -= value; SetStateEnteredDelegate("Default", "inactive_loop", callback_inactive_loop_Enter); } }
        public event SageStateExitedDelegate inactive_loop_Exit { add { callback_inactive_loop_Exit += value; SetStateExitedDelegate("Default", "inactive_loop", callback_inactive_loop_Exit); } remove { callback_inactive_loop_Exit -= value; SetStateExitedDelegate("Default", "inactive_loop", callback_inactive_loop_Exit); } }
    }
    /// <summary>
    /// Menu-addable concrete form of the pitofevil controller, adding nothing to the base.
    /// </summary>
    [AddComponentMenu("Sage/Game/demo_conj_pitofevil_GameController")]
    public class demo_conj_pitofevil_GameController : demo_conj_pitofevil_BaseController
    {
    }

    /// <summary>GENERATED INSTANCED EVENT MANAGER FOR SageStateMachine 'demon_heart_SageLibrary'</summary>
    public abstract class demon_heart_SageLibrary_BaseController : SeltaliaSageController
    {
        /// <summary>
        /// There are no variables here, so DoAwake adds nothing to the base.
        /// </summary>
        public override void Reset()
        {
            // Uses the same base-first ordering as the other Reset methods, keyed on
            // "demon_heart_SageLibrary".
            base.Reset();
            SageLibraryAsset[] p = (SageLibraryAsset[])Resources.FindObjectsOfTypeAll(typeof(SageLibraryAsset));
            for (int i = 0; i < p.Length; ++i) { if (p[i].name.Equals("demon_heart_SageLibrary", StringComparison.CurrentCultureIgnoreCase)) { libraryAsset = p[i]; break; } }
        }
        public override void DoAwake()
        {
            // Behaves exactly as the base DoAwake, since this controller resolves no variables.
            base.DoAwake();
        }

        /// <summary>
        /// random_idle in the "Idles" group is the only state this controller exposes.
        /// </summary>
        private SageStateEnteredDelegate callback_random_idle_Enter;
        private SageStateExitedDelegate callback_random_idle_Exit;
        /// <summary>
        /// Re-registers the combined delegate on every add and remove, as in atmo_fish, under
        /// ("Idles", "random_idle").
        /// </summary>
        public event SageStateEnteredDelegate random_idle_Enter { add { if (callback_random_idle_Enter == null) { callback_random_idle_Enter += value; SetStateEnteredDelegate("Idles", "random_idle", callback_random_idle_Enter); } else { callback_random_idle_Enter += value; SetStateEnteredDelegate("Idles", "random_idle", callback_random_idle_Enter); } } remove { callback_random_idle_Enter -= value; SetStateEnteredDelegate("Idles", "random_idle", callback_random_idle_Enter); } }
        public event SageStateExitedDelegate random_idle_Exit { add { if (callback_random_idle_Exit == null) { callback_random_idle_Exit += value; SetStateExitedDelegate("Idles", "random_idle", callback_random_idle_Exit); } else { callback_random_idle_Exit += value; SetStateExitedDelegate("Idles", "random_idle", callback_random_idle_Exit); } } remove { callback_random_idle_Exit -= value; SetStateExitedDelegate("Idles", "random_idle", callback_random_idle_Exit); } }
    }
    /// <summary>
    /// Concrete menu entry for the demon_heart controller, with no members of its own.
    /// </summary>
    [AddComponentMenu("Sage/Game/demon_heart_SageLibrary_GameController")]
    public class demon_heart_SageLibrary_GameController : demon_heart_SageLibrary_BaseController
    {
    }

	/// <summary>GENERATED INSTANCED EVENT MANAGER FOR SageStateMachine 'Workstation_SimpleInactiveActive'</summary>
	public abstract class Workstation_SimpleInactiveActive_BaseController : SeltaliaSageController
	{
	    /// <summary>
	    /// Same trigger pair as demo_conj_pitofevil. Each field stays null until DoAwake resolves
	    /// it, so triggering earlier throws.
	    /// </summary>
	    SageTriggerVariable triggerVar_trigger_cast;
	    public void Trigger_trigger_cast() { triggerVar_trigger_cast.Set(); }
	    SageTriggerVariable triggerVar_trigger_cast_end;
	    public void Trigger_trigger_cast_end() { triggerVar_trigger_cast_end.Set(); }
	    /// <summary>
	    /// Binds the "Workstation_SimpleInactiveActive" library. Its menu subclass sits at the end
	    /// of the file, beside the other workstation one.
	    /// </summary>
	    public override void Reset()
	    {
	        base.Reset();
	        SageLibraryAsset[] p = (SageLibraryAsset[])Resources.FindObjectsOfTypeAll(typeof(SageLibraryAsset));
	        for (int i = 0; i < p.Length; ++i) { if (p[i].name.Equals("Workstation_SimpleInactiveActive", StringComparison.CurrentCultureIgnoreCase)) { libraryAsset = p[i]; break; } }
	    }
	    /// <summary>
	    /// Resolves the same two trigger names as demo_conj_pitofevil, after the base setup has
	    /// run.
	    /// </summary>
	    public override void DoAwake()
	    {
	        base.DoAwake();
	        // The names match those of demo_conj_pitofevil, but each controller looks them up in
	        // its own LibraryRuntime and stores them in its own fields.
	        triggerVar_trigger_cast = LibraryRuntime.FindVariable("trigger_cast") as SageTriggerVariable;
	        triggerVar_trigger_cast_end = LibraryRuntime.FindVariable("trigger_cast_end") as SageTriggerVariable;
	    }

	    /// <summary>
	    /// Two states, active and inactive, under "Default", without the loop states of
	    /// demo_conj_pitofevil.
	    /// </summary>
	    private SageStateEnteredDelegate callback_active_Enter;
	    private SageStateExitedDelegate callback_active_Exit;
	    /// <summary>
	    /// Re-registers the combined delegate on every add and remove, as in demo_conj_pitofevil.
	    /// </summary>
	    public event SageStateEnteredDelegate active_Enter { add { callback_active_Enter += value; SetStateEnteredDelegate("Default", "active", callback_active_Enter); } remove { callback_active_Enter -= value; SetStateEnteredDelegate("Default", "active", callback_active_Enter); } }
	    public event SageStateExitedDelegate active_Exit { add { callback_active_Exit += value; SetStateExitedDelegate("Default", "active", callback_active_Exit); } remove { callback_active_Exit -= value; SetStateExitedDelegate("Default", "active", callback_active_Exit); } }
	    /// <summary>
	    /// Removing a handler that was never added leaves the field unchanged, yet the field is
	    /// still registered again.
	    /// </summary>
	    private SageStateEnteredDelegate callback_inactive_Enter;
	    private SageStateExitedDelegate callback_inactive_Exit;
	    public event SageStateEnteredDelegate inactive_Enter { add { callback_inactive_Enter += value; SetStateEnteredDelegate("Default", "inactive", callback_inactive_Enter); } remove { callback_inactive_Enter -= value; SetStateEnteredDelegate("Default", "inactive", callback_inactive_Enter); } }
	    public event SageStateExitedDelegate inactive_Exit { add { callback_inactive_Exit += value; SetStateExitedDelegate("Default", "inactive", callback_inactive_Exit); } remove { callback_inactive_Exit -= value; SetStateExitedDelegate("Default", "inactive", callback_inactive_Exit); } }
	}

	/// <summary>GENERATED INSTANCED EVENT MANAGER FOR SageStateMachine 'Workstation_SimpleInteractiveActive'</summary>
	public abstract class Workstation_SimpleInteractiveActive_BaseController : SeltaliaSageController
	{
	    /// <summary>
	    /// Same null rule as LoopSelection. It is usable only after DoAwake, and only if the
	    /// library holds a float variable of this name.
	    /// </summary>
	    public float NeedsToBeHereBecauseSageSucks { get { return floatVar_NeedsToBeHereBecauseSageSucks.Value; } set { floatVar_NeedsToBeHereBecauseSageSucks.Value = value; } }
	    /// <summary>
	    /// Stays null until DoAwake runs, and the property above uses it without a check.
	    /// </summary>
	    SageFloatVariable floatVar_NeedsToBeHereBecauseSageSucks;
	    SageTriggerVariable triggerVar_trigger_cast;
	    public void Trigger_trigger_cast() { triggerVar_trigger_cast.Set(); }
	    SageTriggerVariable triggerVar_trigger_cast_end;
	    public void Trigger_trigger_cast_end() { triggerVar_trigger_cast_end.Set(); }
	    /// <summary>
	    /// The name comparison ignores case under the current culture, as in every other Reset
	    /// here.
	    /// </summary>
	    public override void Reset()
	    {
	        base.Reset();
	        SageLibraryAsset[] p = (SageLibraryAsset[])Resources.FindObjectsOfTypeAll(typeof(SageLibraryAsset));
	        for (int i = 0; i < p.Length; ++i) { if (p[i].name.Equals("Workstation_SimpleInteractiveActive", StringComparison.CurrentCultureIgnoreCase)) { libraryAsset = p[i]; break; } }
	    }
	    /// <summary>
	    /// Resolves one float and two triggers, all after the base setup.
	    /// </summary>
	    public override void DoAwake()
	    {
	        base.DoAwake();
	        // These lookups are independent of each other. Each yields null on a miss rather than
	        // failing here.
	        floatVar_NeedsToBeHereBecauseSageSucks = LibraryRuntime.FindVariable("NeedsToBeHereBecauseSageSucks") as SageFloatVariable;
	        triggerVar_trigger_cast = LibraryRuntime.FindVariable("trigger_cast") as SageTriggerVariable;
	        triggerVar_trigger_cast_end = LibraryRuntime.FindVariable("trigger_cast_end") as SageTriggerVariable;
	    }

	    /// <summary>
	    /// Same state names as Workstation_SimpleInactiveActive, but registered through this
	    /// controller's own fields and calls.
	    /// </summary>
	    private SageStateEnteredDelegate callback_active_Enter;
	    private SageStateExitedDelegate callback_active_Exit;
	    public event SageStateEnteredDelegate active_Enter { add { callback_active_Enter += value; SetStateEnteredDelegate("Default", "active", callback_active_Enter); } remove { callback_active_Enter -= value; SetStateEnteredDelegate("Default", "active", callback_active_Enter); } }
	    public event SageStateExitedDelegate active_Exit { add { callback_active_Exit += value; SetStateExitedDelegate("Default", "active", callback_active_Exit); } remove { callback_active_Exit -= value; SetStateExitedDelegate("Default", "active", callback_active_Exit); } }
	    private SageStateEnteredDelegate callback_inactive_Enter;
	    private SageStateExitedDelegate callback_inactive_Exit;
	    public event SageStateEnteredDelegate inactive_Enter { add { callback_inactive_Enter += value; SetStateEnteredDelegate("Default", "inactive", callback_inactive_Enter); } remove { callback_inactive_Enter -= value; SetStateEnteredDelegate("Default", "inactive", callback_inactive_Enter); } }
	    /// <summary>
	    /// Unsubscribing every handler registers a null delegate for the state, as with every event
	    /// in this file.
	    /// </summary>
	    public event SageStateExitedDelegate inactive_Exit { add { callback_inactive_Exit += value; SetStateExitedDelegate("Default", "inactive", callback_inactive_Exit); } remove { callback_inactive_Exit -= value; SetStateExitedDelegate("Default", "inactive", callback_inactive_Exit); } }
	}

	/// <summary>
	/// These empty concrete classes exist so the abstract workstation controllers can be added as
	/// components from the menu.
	/// </summary>
	[AddComponentMenu("Sage/Game/Workstation_SimpleInactiveActive_GameController")]
	public class Workstation_SimpleInactiveActive_GameController : Workstation_SimpleInactiveActive_BaseController { }
	/// <summary>
	/// Menu entry for the interactive workstation controller. Like the other concrete classes, it
	/// adds no members.
	/// </summary>
	[AddComponentMenu("Sage/Game/Workstation_SimpleInteractiveActive_GameController")]
	public class Workstation_SimpleInteractiveActive_GameController : Workstation_SimpleInteractiveActive_BaseController { }
}
