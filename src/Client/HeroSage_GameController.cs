/*
 * Hero animation component that connects a SageControllerHelper to the base controller's generated
 * states and parameters. Awake wires the helper callbacks and nav agent speed before the base
 * Awake runs. DoAwake looks up library variables, hooks state enter and exit events to props and
 * trail cleanup, and starts idle polling. After each property synch, OnAfterPropertySynch pushes
 * the synched weapon state, attack trigger and main state into the animation and reschedules the
 * random idle.
 */
using Biped;
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
	[AddComponentMenu("Sage/Game/HeroSage_GameController")]
	public class HeroSage_GameController : HeroSage_BaseController, IAnimationInterface, ISynchDataUpdate
	{
		private SageControllerHelper helper;
		private AnimationPropsManager propsManager;
		private SageInternal.SageFloatVariable weapon_drawn;
		
		[SynchFromAttribute(1780)]
		private int weaponDrawn;
		
		private SageInternal.SageTriggerVariable triggerIdleAnimation;
		
		private float nextIdleAnimation = float.MaxValue;
		
		float IAnimationInterface.speed
		{
			get { return helper.PhysicAnimationMod; }
			set { helper.PhysicAnimationMod = value; }
		}
		
		#region Sync
		
		[SynchFromAttribute(17279)]
		private void OnServerAnimationAssignmentId(string s)
		{
			choosenAnimationAssignment = s;
		}

		#endregion
		
	    // Use this for initialization
	    public new void Awake()
	    {
			helper = this.GetOrAddComponent<SageControllerHelper>();
			helper.UpdateProperties = OnAfterPropertySynch;
		    helper.SetSpecialAnimation = s => special_animation = s;
		    helper.SpecialAnimationOnce = Trigger_special_once;
			propsManager = GetComponent<AnimationPropsManager>();
		    // Movement speed is divided by the helper's global animation speed; for example, 4
		    // with a global speed of 2 gives walk_speed 2.
		    this.GetOrAddComponent<ClientNavAgent>().OnSetMovementSpeed += s => walk_speed = s / helper.globalAnimationSpeed;
			
			base.Awake();
	    }
		
		public override void DoAwake()
		{
			base.DoAwake();
			
			triggerIdleAnimation = LibraryRuntime.FindVariable("idle_animation") as SageInternal.SageTriggerVariable;
			
			if(triggerIdleAnimation != null)
			{
				SetNextIdle();
				// Invoked by method name, so renaming CheckNextIdle breaks it; polling starts
				// after 12 s and repeats every 0.4 s.
				InvokeRepeating("CheckNextIdle", 12f, 0.4f);
			}
			
			helper.LibraryRuntime = this.LibraryRuntime;
			
			// Leaving a special animation or entering attack or death switches back to the weapon
			// props.
			special_once_Exit += () => SetProps(AnimationPropsEn.Weapon);
			special_loop_Exit += () => SetProps(AnimationPropsEn.Weapon);
			attack_Enter += () => SetProps(AnimationPropsEn.Weapon);
			dead_Enter += () => SetProps(AnimationPropsEn.Weapon);

			attack_Exit += helper.EnsureAttackTrailDisable;
			special_once_Exit += helper.EnsureAttackTrailDisable;
			special_loop_Exit += helper.EnsureAttackTrailDisable;
			
			// Stays null if the library has no float variable with this name; OnAfterPropertySynch
			// then skips it.
			weapon_drawn = LibraryRuntime.FindVariable("weapon_drawn") as SageInternal.SageFloatVariable;
		}
		
		private void CheckNextIdle()
		{
			if (Time.time > nextIdleAnimation)
			{
				triggerIdleAnimation.Set();
				SetNextIdle();
			}
		}
		
		private void SetProps(AnimationPropsEn props)
		{
			if(propsManager)
			{
				propsManager.SetProps(props);
			}
		}

		/// <summary>
		/// A pending manualAwake runs DoAwake once, before anything below reads the library
		/// variables it sets up.
		/// </summary>
		public virtual void OnAfterPropertySynch()
		{
			if (manualAwake)
			{
				manualAwake = false;
				DoAwake();
			}
			
			if(weapon_drawn != null)
			{
				// Any positive synched value becomes 1; zero or a negative value becomes 0.
				weapon_drawn.Value = weaponDrawn <= 0? 0 : 1;
			}

			var attackTrigger = helper.FetchAttackTrigger();
			// -1 means no attack is pending.
			if (attackTrigger != -1)
			{
				attack_animation = attackTrigger;
				Trigger_attack();
			}
			
			helper.HandleLookAt();

			var idle = main_state == AnimationMainState.idle;
			main_state = helper.FindState();
			
			var idleAfter = main_state == AnimationMainState.idle;
			if(triggerIdleAnimation != null)
			{
				// The idle timer is pushed back unless the state was idle both before and after
				// the update, so an idle animation fires only after 12 to 17 s of uninterrupted
				// idle.
				if(!idleAfter || !idle)
				{
					SetNextIdle();
				}
			}
		}
		
		private void SetNextIdle()
		{
			// For example, at Time.time 100 the next idle falls between 112 and 117.
			nextIdleAnimation = Time.time + RandomUtil.NextFloat(12f, 17f);
		}
        
		bool IAnimationInterface.supine
		{
			get { return supine; }
			set { supine = value; }
		}
		bool IAnimationInterface.ragdoll
		{
			get { return ragdoll; }
			set { ragdoll = value; }
		}
	}
}
