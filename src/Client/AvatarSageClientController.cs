/*
 * Wraps the named variables of the "CreepSage" animation library in typed C# properties, triggers
 * and state events, and adds a game-side controller that drives them from synchronized data. Reset
 * finds the library asset by name. DoAwake binds each field by looking up its variable name, and
 * it must run before any property, trigger or event handler is used, because every accessor
 * dereferences those fields. Each state event keeps a combined delegate and passes the whole
 * combination to the base class for its layer and state. CreepSage_GameController wires a helper
 * component and a nav agent in Awake, and after each property sync it applies attack triggers, the
 * main state and a randomized idle-animation timer.
 */
using System;
using Seltalia.Shared;
using Biped;
using UnityEngine;

namespace Seltalia.Client
{
  /// <summary>
  /// Abstract base whose properties, triggers and events all go through variables bound in DoAwake.
  /// Before that call, or when a lookup returns a variable of another type, the matching field is
  /// null and its accessor throws a NullReferenceException.
  /// </summary>
  public abstract class CreepSage_BaseController : SeltaliaSageController
  {
    /// <summary>
    /// Boolean kept in a float variable, written as 1 for true and 0 for false.
    /// </summary>
    private SageInternal.SageFloatVariable boolVar_ragdoll;

    public bool ragdoll
    {
      get
      {
        // Any value above 0.01 reads as true, so 0.005 reads false and 0.5 reads true; values only
        // slightly off zero still count as false.
        return (boolVar_ragdoll.Value > 0.01f);
      }
      set
      {
        // Writes exactly 1 or 0, which the getter's 0.01 threshold reads back unchanged.
        boolVar_ragdoll.Value = value ? 1f : 0f;
      }
    }

    /// <summary>
    /// Uses the same float encoding and 0.01 threshold as ragdoll.
    /// </summary>
    private SageInternal.SageFloatVariable boolVar_supine;

    public bool supine
    {
      get
      {
        return (boolVar_supine.Value > 0.01f);
      }
      set
      {
        boolVar_supine.Value = value ? 1f : 0f;
      }
    }

    /// <summary>
    /// CreepSage_GameController.OnAfterPropertySynch sets this to the attack index from the helper
    /// just before it calls Trigger_attack.
    /// </summary>
    private SageInternal.SageFloatVariable floatVar_attack_animation;

    public float attack_animation
    {
      get
      {
        return floatVar_attack_animation.Value;
      }
      set
      {
        floatVar_attack_animation.Value = value;
      }
    }

    private SageInternal.SageFloatVariable floatVar_config_run_speed;

    public float config_run_speed
    {
      get
      {
        return floatVar_config_run_speed.Value;
      }
      set
      {
        floatVar_config_run_speed.Value = value;
      }
    }

    private SageInternal.SageFloatVariable floatVar_config_walk_speed;

    public float config_walk_speed
    {
      get
      {
        return floatVar_config_walk_speed.Value;
      }
      set
      {
        floatVar_config_walk_speed.Value = value;
      }
    }

    private SageInternal.SageFloatVariable floatVar_energylevel;

    public float energylevel
    {
      get
      {
        return floatVar_energylevel.Value;
      }
      set
      {
        floatVar_energylevel.Value = value;
      }
    }

    /// <summary>
    /// Written by the helper through the SetSpecialAnimation callback wired in
    /// CreepSage_GameController.Awake.
    /// </summary>
    private SageInternal.SageFloatVariable floatVar_special_animation;

    public float special_animation
    {
      get
      {
        return floatVar_special_animation.Value;
      }
      set
      {
        floatVar_special_animation.Value = value;
      }
    }

    /// <summary>
    /// Set from the nav agent's movement speed divided by the helper's global animation speed, in
    /// CreepSage_GameController.Awake.
    /// </summary>
    private SageInternal.SageFloatVariable floatVar_walk_speed;

    public float walk_speed
    {
      get
      {
        return floatVar_walk_speed.Value;
      }
      set
      {
        floatVar_walk_speed.Value = value;
      }
    }

    /// <summary>
    /// The enum travels as its underlying int in both directions; a library value with no matching
    /// AnimationMainState member still casts without error.
    /// </summary>
    private SageInternal.SageEnumVariable enumVar_main_state;

    public AnimationMainState main_state
    {
      get
      {
        return (AnimationMainState)enumVar_main_state.Value;
      }
      set
      {
        enumVar_main_state.Value = (int)value;
      }
    }

    /// <summary>
    /// Each Trigger_ method only calls Set on its trigger variable; nothing here reads or clears
    /// these triggers.
    /// </summary>
    private SageInternal.SageTriggerVariable triggerVar_attack;
    public void Trigger_attack()
    {
      triggerVar_attack.Set();
    }

    private SageInternal.SageTriggerVariable triggerVar_special_once;
    public void Trigger_special_once()
    {
      triggerVar_special_once.Set();
    }

    private SageInternal.SageTriggerVariable triggerVar_trigger_cast;
    public void Trigger_trigger_cast()
    {
      triggerVar_trigger_cast.Set();
    }

    /// <summary>
    /// Searches every loaded SageLibraryAsset, including ones not placed in a scene, and takes the
    /// first whose name equals CreepSage, ignoring case under the current culture. If none matches,
    /// libraryAsset keeps its previous value.
    /// </summary>
    public override void Reset()
    {
      base.Reset();

      SageLibraryAsset[] objects = (SageLibraryAsset[])(UnityEngine.Resources.FindObjectsOfTypeAll(typeof(SageLibraryAsset)));
      for (int j = 0; j < objects.Length; j++)
      {
        if (objects[j].name.Equals("CreepSage", StringComparison.CurrentCultureIgnoreCase))
        {
          libraryAsset = objects[j];
          break;
        }
      }
    }

    /// <summary>
    /// The "as" casts give null instead of throwing when a name is missing or has another variable
    /// type, so a mismatch only shows up later, on first use of the matching property or trigger.
    /// </summary>
    public override void DoAwake()
    {
      base.DoAwake();

      // Ragdoll and supine are looked up as float variables to match the float encoding their
      // properties use.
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





    /// <summary>
    /// Holds the combined handlers for this event; it is null while no handler is subscribed.
    /// </summary>
    SageStateEnteredDelegate callback_attach_2_Enter;

    /// <summary>
    /// Each add re-registers the whole combined delegate for layer "attack", state "attach_2".
    /// Each remove re-registers it the same way.
    /// </summary>
    public event SageStateEnteredDelegate attach_2_Enter
    {
      add
      {
        callback_attach_2_Enter += value;
        SetStateEnteredDelegate("attack", "attach_2", callback_attach_2_Enter);
      }
      remove
      {
        callback_attach_2_Enter -= value;
        // After the last handler is removed, the field becomes null, and null is what gets passed
        // for this state.
        SetStateEnteredDelegate("attack", "attach_2", callback_attach_2_Enter);
      }
    }

    /// <summary>
    /// Exit counterpart of attach_2_Enter. It follows the same combine-then-register pattern, but
    /// goes through SetStateExitedDelegate.
    /// </summary>
    SageStateExitedDelegate callback_attach_2_Exit;

    public event SageStateExitedDelegate attach_2_Exit
    {
      add
      {
        callback_attach_2_Exit += value;
        SetStateExitedDelegate("attack", "attach_2", callback_attach_2_Exit);
      }
      remove
      {
        callback_attach_2_Exit -= value;
        SetStateExitedDelegate("attack", "attach_2", callback_attach_2_Exit);
      }
    }

    /// <summary>
    /// Here the layer and the state share the name attack; the first argument is the layer, the
    /// second the state.
    /// </summary>
    SageStateEnteredDelegate callback_attack_Enter;

    public event SageStateEnteredDelegate attack_Enter
    {
      add
      {
        callback_attack_Enter += value;
        SetStateEnteredDelegate("attack", "attack", callback_attack_Enter);
      }
      remove
      {
        callback_attack_Enter -= value;
        SetStateEnteredDelegate("attack", "attack", callback_attack_Enter);
      }
    }

    SageStateExitedDelegate callback_attack_Exit;

    public event SageStateExitedDelegate attack_Exit
    {
      add
      {
        callback_attack_Exit += value;
        SetStateExitedDelegate("attack", "attack", callback_attack_Exit);
      }
      remove
      {
        callback_attack_Exit -= value;
        SetStateExitedDelegate("attack", "attack", callback_attack_Exit);
      }
    }

    SageStateEnteredDelegate callback_exit_Enter;

    public event SageStateEnteredDelegate exit_Enter
    {
      add
      {
        callback_exit_Enter += value;
        SetStateEnteredDelegate("attack", "exit", callback_exit_Enter);
      }
      remove
      {
        callback_exit_Enter -= value;
        SetStateEnteredDelegate("attack", "exit", callback_exit_Enter);
      }
    }

    SageStateExitedDelegate callback_exit_Exit;

    public event SageStateExitedDelegate exit_Exit
    {
      add
      {
        callback_exit_Exit += value;
        SetStateExitedDelegate("attack", "exit", callback_exit_Exit);
      }
      remove
      {
        callback_exit_Exit -= value;
        SetStateExitedDelegate("attack", "exit", callback_exit_Exit);
      }
    }

    /// <summary>
    /// From here through walk_Exit the events belong to the Default layer; the ones after that use
    /// the ragdoll and walk layers.
    /// </summary>
    SageStateEnteredDelegate callback_carried_Enter;

    public event SageStateEnteredDelegate carried_Enter
    {
      add
      {
        callback_carried_Enter += value;
        SetStateEnteredDelegate("Default", "carried", callback_carried_Enter);
      }
      remove
      {
        callback_carried_Enter -= value;
        SetStateEnteredDelegate("Default", "carried", callback_carried_Enter);
      }
    }

    SageStateExitedDelegate callback_carried_Exit;

    public event SageStateExitedDelegate carried_Exit
    {
      add
      {
        callback_carried_Exit += value;
        SetStateExitedDelegate("Default", "carried", callback_carried_Exit);
      }
      remove
      {
        callback_carried_Exit -= value;
        SetStateExitedDelegate("Default", "carried", callback_carried_Exit);
      }
    }

    SageStateEnteredDelegate callback_cast_Enter;

    public event SageStateEnteredDelegate cast_Enter
    {
      add
      {
        callback_cast_Enter += value;
        SetStateEnteredDelegate("Default", "cast", callback_cast_Enter);
      }
      remove
      {
        callback_cast_Enter -= value;
        SetStateEnteredDelegate("Default", "cast", callback_cast_Enter);
      }
    }

    SageStateExitedDelegate callback_cast_Exit;

    public event SageStateExitedDelegate cast_Exit
    {
      add
      {
        callback_cast_Exit += value;
        SetStateExitedDelegate("Default", "cast", callback_cast_Exit);
      }
      remove
      {
        callback_cast_Exit -= value;
        SetStateExitedDelegate("Default", "cast", callback_cast_Exit);
      }
    }

    SageStateEnteredDelegate callback_dead_Enter;

    public event SageStateEnteredDelegate dead_Enter
    {
      add
      {
        callback_dead_Enter += value;
        SetStateEnteredDelegate("Default", "dead", callback_dead_Enter);
      }
      remove
      {
        callback_dead_Enter -= value;
        SetStateEnteredDelegate("Default", "dead", callback_dead_Enter);
      }
    }

    SageStateExitedDelegate callback_dead_Exit;

    public event SageStateExitedDelegate dead_Exit
    {
      add
      {
        callback_dead_Exit += value;
        SetStateExitedDelegate("Default", "dead", callback_dead_Exit);
      }
      remove
      {
        callback_dead_Exit -= value;
        SetStateExitedDelegate("Default", "dead", callback_dead_Exit);
      }
    }

    SageStateEnteredDelegate callback_idle_Enter;

    public event SageStateEnteredDelegate idle_Enter
    {
      add
      {
        callback_idle_Enter += value;
        SetStateEnteredDelegate("Default", "idle", callback_idle_Enter);
      }
      remove
      {
        callback_idle_Enter -= value;
        SetStateEnteredDelegate("Default", "idle", callback_idle_Enter);
      }
    }

    SageStateExitedDelegate callback_idle_Exit;

    public event SageStateExitedDelegate idle_Exit
    {
      add
      {
        callback_idle_Exit += value;
        SetStateExitedDelegate("Default", "idle", callback_idle_Exit);
      }
      remove
      {
        callback_idle_Exit -= value;
        SetStateExitedDelegate("Default", "idle", callback_idle_Exit);
      }
    }

    /// <summary>
    /// The state named ragdoll in the Default layer is separate from the layer named ragdoll used
    /// by do_nothing and the get_up events below.
    /// </summary>
    SageStateEnteredDelegate callback_ragdoll_Enter;

    public event SageStateEnteredDelegate ragdoll_Enter
    {
      add
      {
        callback_ragdoll_Enter += value;
        SetStateEnteredDelegate("Default", "ragdoll", callback_ragdoll_Enter);
      }
      remove
      {
        callback_ragdoll_Enter -= value;
        SetStateEnteredDelegate("Default", "ragdoll", callback_ragdoll_Enter);
      }
    }

    SageStateExitedDelegate callback_ragdoll_Exit;

    public event SageStateExitedDelegate ragdoll_Exit
    {
      add
      {
        callback_ragdoll_Exit += value;
        SetStateExitedDelegate("Default", "ragdoll", callback_ragdoll_Exit);
      }
      remove
      {
        callback_ragdoll_Exit -= value;
        SetStateExitedDelegate("Default", "ragdoll", callback_ragdoll_Exit);
      }
    }

    SageStateEnteredDelegate callback_special_loop_Enter;

    public event SageStateEnteredDelegate special_loop_Enter
    {
      add
      {
        callback_special_loop_Enter += value;
        SetStateEnteredDelegate("Default", "special_loop", callback_special_loop_Enter);
      }
      remove
      {
        callback_special_loop_Enter -= value;
        SetStateEnteredDelegate("Default", "special_loop", callback_special_loop_Enter);
      }
    }

    SageStateExitedDelegate callback_special_loop_Exit;

    public event SageStateExitedDelegate special_loop_Exit
    {
      add
      {
        callback_special_loop_Exit += value;
        SetStateExitedDelegate("Default", "special_loop", callback_special_loop_Exit);
      }
      remove
      {
        callback_special_loop_Exit -= value;
        SetStateExitedDelegate("Default", "special_loop", callback_special_loop_Exit);
      }
    }

    SageStateEnteredDelegate callback_special_once_Enter;

    public event SageStateEnteredDelegate special_once_Enter
    {
      add
      {
        callback_special_once_Enter += value;
        SetStateEnteredDelegate("Default", "special_once", callback_special_once_Enter);
      }
      remove
      {
        callback_special_once_Enter -= value;
        SetStateEnteredDelegate("Default", "special_once", callback_special_once_Enter);
      }
    }

    SageStateExitedDelegate callback_special_once_Exit;

    public event SageStateExitedDelegate special_once_Exit
    {
      add
      {
        callback_special_once_Exit += value;
        SetStateExitedDelegate("Default", "special_once", callback_special_once_Exit);
      }
      remove
      {
        callback_special_once_Exit -= value;
        SetStateExitedDelegate("Default", "special_once", callback_special_once_Exit);
      }
    }

    SageStateEnteredDelegate callback_stunned_Enter;

    public event SageStateEnteredDelegate stunned_Enter
    {
      add
      {
        callback_stunned_Enter += value;
        SetStateEnteredDelegate("Default", "stunned", callback_stunned_Enter);
      }
      remove
      {
        callback_stunned_Enter -= value;
        SetStateEnteredDelegate("Default", "stunned", callback_stunned_Enter);
      }
    }

    SageStateExitedDelegate callback_stunned_Exit;

    public event SageStateExitedDelegate stunned_Exit
    {
      add
      {
        callback_stunned_Exit += value;
        SetStateExitedDelegate("Default", "stunned", callback_stunned_Exit);
      }
      remove
      {
        callback_stunned_Exit -= value;
        SetStateExitedDelegate("Default", "stunned", callback_stunned_Exit);
      }
    }

    SageStateEnteredDelegate callback_walk_Enter;

    public event SageStateEnteredDelegate walk_Enter
    {
      add
      {
        callback_walk_Enter += value;
        SetStateEnteredDelegate("Default", "walk", callback_walk_Enter);
      }
      remove
      {
        callback_walk_Enter -= value;
        SetStateEnteredDelegate("Default", "walk", callback_walk_Enter);
      }
    }

    SageStateExitedDelegate callback_walk_Exit;

    public event SageStateExitedDelegate walk_Exit
    {
      add
      {
        callback_walk_Exit += value;
        SetStateExitedDelegate("Default", "walk", callback_walk_Exit);
      }
      remove
      {
        callback_walk_Exit -= value;
        SetStateExitedDelegate("Default", "walk", callback_walk_Exit);
      }
    }

    /// <summary>
    /// These ragdoll-layer events cover do_nothing and the two get-up states.
    /// </summary>
    SageStateEnteredDelegate callback_do_nothing_Enter;

    public event SageStateEnteredDelegate do_nothing_Enter
    {
      add
      {
        callback_do_nothing_Enter += value;
        SetStateEnteredDelegate("ragdoll", "do_nothing", callback_do_nothing_Enter);
      }
      remove
      {
        callback_do_nothing_Enter -= value;
        SetStateEnteredDelegate("ragdoll", "do_nothing", callback_do_nothing_Enter);
      }
    }

    SageStateExitedDelegate callback_do_nothing_Exit;

    public event SageStateExitedDelegate do_nothing_Exit
    {
      add
      {
        callback_do_nothing_Exit += value;
        SetStateExitedDelegate("ragdoll", "do_nothing", callback_do_nothing_Exit);
      }
      remove
      {
        callback_do_nothing_Exit -= value;
        SetStateExitedDelegate("ragdoll", "do_nothing", callback_do_nothing_Exit);
      }
    }

    SageStateEnteredDelegate callback_get_up_prone_Enter;

    public event SageStateEnteredDelegate get_up_prone_Enter
    {
      add
      {
        callback_get_up_prone_Enter += value;
        SetStateEnteredDelegate("ragdoll", "get_up_prone", callback_get_up_prone_Enter);
      }
      remove
      {
        callback_get_up_prone_Enter -= value;
        SetStateEnteredDelegate("ragdoll", "get_up_prone", callback_get_up_prone_Enter);
      }
    }

    SageStateExitedDelegate callback_get_up_prone_Exit;

    public event SageStateExitedDelegate get_up_prone_Exit
    {
      add
      {
        callback_get_up_prone_Exit += value;
        SetStateExitedDelegate("ragdoll", "get_up_prone", callback_get_up_prone_Exit);
      }
      remove
      {
        callback_get_up_prone_Exit -= value;
        SetStateExitedDelegate("ragdoll", "get_up_prone", callback_get_up_prone_Exit);
      }
    }

    SageStateEnteredDelegate callback_get_up_supine_Enter;

    public event SageStateEnteredDelegate get_up_supine_Enter
    {
      add
      {
        callback_get_up_supine_Enter += value;
        SetStateEnteredDelegate("ragdoll", "get_up_supine", callback_get_up_supine_Enter);
      }
      remove
      {
        callback_get_up_supine_Enter -= value;
        SetStateEnteredDelegate("ragdoll", "get_up_supine", callback_get_up_supine_Enter);
      }
    }

    SageStateExitedDelegate callback_get_up_supine_Exit;

    public event SageStateExitedDelegate get_up_supine_Exit
    {
      add
      {
        callback_get_up_supine_Exit += value;
        SetStateExitedDelegate("ragdoll", "get_up_supine", callback_get_up_supine_Exit);
      }
      remove
      {
        callback_get_up_supine_Exit -= value;
        SetStateExitedDelegate("ragdoll", "get_up_supine", callback_get_up_supine_Exit);
      }
    }

    /// <summary>
    /// The walk_bg state lives in the walk layer, which is distinct from the walk state in the
    /// Default layer.
    /// </summary>
    SageStateEnteredDelegate callback_walk_bg_Enter;

    public event SageStateEnteredDelegate walk_bg_Enter
    {
      add
      {
        callback_walk_bg_Enter += value;
        SetStateEnteredDelegate("walk", "walk_bg", callback_walk_bg_Enter);
      }
      remove
      {
        callback_walk_bg_Enter -= value;
        SetStateEnteredDelegate("walk", "walk_bg", callback_walk_bg_Enter);
      }
    }

    SageStateExitedDelegate callback_walk_bg_Exit;

    public event SageStateExitedDelegate walk_bg_Exit
    {
      add
      {
        callback_walk_bg_Exit += value;
        SetStateExitedDelegate("walk", "walk_bg", callback_walk_bg_Exit);
      }
      remove
      {
        callback_walk_bg_Exit -= value;
        SetStateExitedDelegate("walk", "walk_bg", callback_walk_bg_Exit);
      }
    }
  }

  /// <summary>
  /// Concrete controller that connects SageControllerHelper, AnimationPropsManager and
  /// ClientNavAgent to the inherited properties and exposes some of them through
  /// Biped.IAnimationInterface.
  /// </summary>
  [AddComponentMenu("Sage/Game/CreepSage_GameController")]
  public class CreepSage_GameController : CreepSage_BaseController, Biped.IAnimationInterface, ISynchDataUpdate
  {

    /// <summary>
    /// Fetched or added in Awake; every member below that reads helper assumes Awake has already
    /// run.
    /// </summary>
    private SageControllerHelper helper;
    /// <summary>
    /// Null when the object has no AnimationPropsManager, which is why SetProps checks it.
    /// </summary>
    AnimationPropsManager propsManager;


    /// <summary>
    /// Forwards to helper.PhysicAnimationMod rather than to any library variable.
    /// </summary>
    float Biped.IAnimationInterface.speed
    {
      get
      {
        return helper.PhysicAnimationMod;
      }
      set
      {
        helper.PhysicAnimationMod = value;
      }
    }


    /// <summary>
    /// Stores the synchronized string in choosenAnimationAssignment; nothing else happens when it
    /// arrives.
    /// </summary>
    [SynchFrom(17279)]
    private void OnServerAnimationAssignmentId(string s)
    {
      choosenAnimationAssignment = s;
    }

    SageInternal.SageTriggerVariable triggerIdleAnimation;
    /// <summary>
    /// Starting at float.MaxValue keeps CheckNextIdle from firing until SetNextIdle schedules a
    /// real time.
    /// </summary>
    float nextIdleAnimation = float.MaxValue;

    /// <summary>
    /// Configures the helper and the nav agent first and calls base.Awake last, so these callbacks
    /// already exist when base.Awake runs.
    /// </summary>
    public void Awake()
    {
      helper = UtilsClient.GetOrAddComponent<SageControllerHelper>(this);
      // OnAfterPropertySynch becomes the helper's update callback, where attacks, look-at, main
      // state and idle timing are applied.
      helper.UpdateProperties = OnAfterPropertySynch;
      helper.knockedType = AnimationMainState.stunned;
      helper.SetSpecialAnimation = (float s) => { special_animation = s; };
      helper.SpecialAnimationOnce = Trigger_special_once;

      propsManager = GetComponent<AnimationPropsManager>();
      var navAgent = UtilsClient.GetOrAddComponent<ClientNavAgent>(this);
      // Converts the agent's speed into library units: a speed of 3 with a global animation speed
      // of 1.5 gives walk_speed 2. A global speed of 0 yields infinity or NaN under float
      // division.
      navAgent.OnSetMovementSpeed += (float s) => { walk_speed = s / helper.globalAnimationSpeed; };

      

      base.Awake();
    }

    /// <summary>
    /// Adds the optional idle_animation trigger on top of the base bindings.
    /// </summary>
    public override void DoAwake()
    {
      base.DoAwake();

      triggerIdleAnimation = LibraryRuntime.FindVariable("idle_animation") as SageInternal.SageTriggerVariable;
      
      // Without an idle_animation trigger no idle timer is scheduled, and nextIdleAnimation stays
      // at float.MaxValue.
      if (triggerIdleAnimation != null)
      {
        SetNextIdle();
        // CheckNextIdle first runs 12 seconds after this call and then every 0.4 seconds.
        // InvokeRepeating finds the method by its string name, so renaming the method stops these
        // calls.
        InvokeRepeating("CheckNextIdle", 12, 0.4f);
      }

      // Gives the helper the same runtime this controller just bound its variables from.
      helper.LibraryRuntime = LibraryRuntime;

      // Subscribing through the events registers the combined delegates with the base class. These
      // handlers switch the props back to Weapon when a special animation ends and when the attack
      // or dead state begins.
      special_once_Exit += () => SetProps(AnimationPropsEn.Weapon);
      special_loop_Exit += () => SetProps(AnimationPropsEn.Weapon);
      attack_Enter += () => SetProps(AnimationPropsEn.Weapon);
      dead_Enter += () => SetProps(AnimationPropsEn.Weapon);
    }

    /// <summary>
    /// Uses a strict greater-than: with nextIdleAnimation at 113.4, a check at 113.2 waits, while
    /// one at 113.6 sets the trigger and reschedules. Because of the 0.4 s polling, an idle can
    /// fire up to about 0.4 s late.
    /// </summary>
    private void CheckNextIdle()
    {
      if (Time.time > nextIdleAnimation)
      {
        triggerIdleAnimation.Set();
        SetNextIdle();
      }
    }

    private void SetNextIdle()
    {
      // Schedules the next idle 12 to 17 seconds from now; at Time.time 100 it lands between 112
      // and 117.
      nextIdleAnimation = Time.time + RandomUtil.NextFloat(12, 17);
    }

    /// <summary>
    /// Skips silently when no AnimationPropsManager was found in Awake.
    /// </summary>
    private void SetProps(AnimationPropsEn prop)
    {
      if (propsManager != null)
      {
        propsManager.SetProps(prop);
      }
    }

    /// <summary>
    /// Order of work: a deferred awake, then the pending attack, then look-at, then the main state,
    /// then the idle timer.
    /// </summary>
    public void OnAfterPropertySynch()
    {
      // Clears the flag before calling DoAwake, so later syncs skip the call until manualAwake is
      // set again.
      if (manualAwake)
      {
        manualAwake = false;
        DoAwake();
      }
      // A value of -1 means no attack is pending. Any other value, such as 2, becomes
      // attack_animation 2.0 before the attack trigger is set.
      int attack = helper.FetchAttackTrigger();
      if (attack != -1)
      {
        attack_animation = attack;
        Trigger_attack();
      }
      helper.HandleLookAt();
      // The state is captured before and after FindState so the idle timer can tell whether the
      // creature stayed idle across this sync.
      var idleStart = this.main_state == AnimationMainState.idle;
      this.main_state = helper.FindState();
      var idleEnd = this.main_state == AnimationMainState.idle;

      if (triggerIdleAnimation != null)
      {
        // The timer only keeps running when the state was idle both before and after. A
        // walk-to-idle change restarts it, giving a full 12 to 17 seconds of idling before the
        // first idle animation.
        if (!idleEnd || !idleStart)
        {
          // restart the idle timer unless we stayed idle
          SetNextIdle();
        }
      }
    }
    
    /// <summary>
    /// These explicit interface members forward to the float-backed base properties, so the same
    /// 0.01 threshold applies.
    /// </summary>
    bool IAnimationInterface.supine
    {
      get
      {
        return supine;
      }
      set
      {
        supine = value;
      }
    }

    bool IAnimationInterface.ragdoll
    {
      get
      {
        return ragdoll;
      }
      set
      {
        ragdoll = value;
      }
    }

  }
}
