/*
 * Client-side helper that turns synchronized unit state (stun, movement, life, strike, special
 * animation, look-at targets) into decisions for a Sage animation library. FindState picks the
 * main animation state by a fixed priority, HandleLookAt picks what to face, and RPC handlers set
 * library triggers and variables, then call UpdateProperties, a delegate supplied from outside
 * that defaults to a no-op. The per-frame update schedules idle animations, ends slaps after two
 * seconds and eases the library's global speed toward FinalAnimationSpeed. InitAnimationVariations
 * reads the special, attack and idle variations once, and every lookup that needs them calls it
 * first. A second class swaps the visual representation when the life flag changes.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Seltalia;
using UnityEngine;

using SageInternal;
using Seltalia.Shared;
using PigeonCoopToolkit.Effects.Trails;

using Vector3 = UnityEngine.Vector3;
using Object = UnityEngine.Object;

using Log = LoggingBase<UnityEngine.Object>;

namespace Seltalia.Client {

	/// <summary>
	/// The delegate fields are wired to the real animator by other code; only UpdateProperties gets
	/// a default, so IsIdle must be set before Begin/EndHandleIdle run and Trigger_idle_animation
	/// before an idle animation can fire.
	/// </summary>
	public class SageControllerHelper : EvilBehaviour, ISynchDataUpdate, IEvilUpdate {

		/// <summary>
		/// Any value above zero makes FindState return stunned.
		/// </summary>
		[SynchFrom(28057, false)] private int stunned = 0;
		[SynchFrom(56440, false)] private MovementTypesEn movement;
		[SynchFrom(12760, false)] private string specialAnimation;
		/// <summary>
		/// When non-null, this takes precedence over the synchronized specialAnimation in
		/// FindState.
		/// </summary>
		private string forcedSpecialAnimationFromClient;
		[SynchFrom(6265, false)] private bool specialAnimationOnce = false;
		[SynchFrom(20603, false)] public bool carried;
		private bool hasIdleAnimations;
		[SynchFrom(64656, false)] private GameObject currentAnimationPartner;
		[SynchFrom(57314, false)] private bool currentAnimationPartnerLookAt;
		[SynchFrom(34715, false)] private GameObject scriptLookAtTarget;

		public bool debugLogEvents;

		/// <summary>
		/// State returned by FindState while the movement flags contain knockback.
		/// </summary>
		public AnimationMainState knockedType = AnimationMainState.dead;

		[SynchFrom(57683, false)] private bool alive = true;
		[SynchFrom(51421, false)] private bool strikeOnPosition = false;
		[SynchFrom(10599, false)] private AnimationPropsEn reason;

		[SynchFrom(23828, false)] private bool allowIdleAnimation = true;
		/// <summary>
		/// float.MaxValue means no idle animation is scheduled until EndHandleIdle sees the unit
		/// become idle.
		/// </summary>
		private float nextIdleAnimation = float.MaxValue;

		[SynchFrom(58931, false)] public float globalAnimationSpeed = 1.0f;

		private float clientAnimationMod = 1.0f;
		public float ClientAnimationMod { get { return this.clientAnimationMod; } set { this.clientAnimationMod = value; } }
		private float physicAnimationMod = 1.0f;
		public float PhysicAnimationMod { get { return this.physicAnimationMod; } set { this.physicAnimationMod = value; } }

		/// <summary>
		/// Product of the three factors, e.g. 1.2 * 0.5 * 1.0 gives 0.6.
		/// </summary>
		public float FinalAnimationSpeed { get { return this.globalAnimationSpeed * this.clientAnimationMod * this.physicAnimationMod; } }

		public void SetFinalAnimationSpeedFromClient(float speed) {
			// Solves for the client factor; the final speed equals speed only while
			// physicAnimationMod is 1, e.g. global 2 and speed 1 give 0.5.
			this.clientAnimationMod = speed / this.globalAnimationSpeed;
		}
		/// <summary>
		/// -1 means not slapped; isSlapped also requires the unit to be alive.
		/// </summary>
		private float slappedUntilClientTime = -1f;
		public bool isSlapped { get { return 0 <= this.slappedUntilClientTime && this.alive; } }

		public System.Action Trigger_idle_animation;

		public System.Action UpdateProperties;
		public System.Func<bool> IsIdle;
		public System.Action<float> SetSpecialAnimation;
		public System.Action SpecialAnimationOnce;
		public System.Action UpdateAnimationProp;

		private LookAtTarget lookAt;
		private List<string> specialAnimations = new List<string>();
		private List<string> attackAnimations = new List<string>();

		private int attackAnimation = -1;

		void IEvilUpdate.EvilUpdate() {
			// When the scheduled time passes, an idle animation fires if allowed, and the next one
			// is rescheduled regardless, using RandomUtil.Next(8, 15) seconds.
			if(Time.time > nextIdleAnimation) {
				Profiler.BeginSample("Update Idle");
				if(allowIdleAnimation && hasIdleAnimations) {
					this.Trigger_idle_animation();
				}
				this.nextIdleAnimation = Time.time + RandomUtil.Next(8, 15);
				Profiler.EndSample();
			}
			// Ends a slap: clears the timer, resets the facing with Heading.Invalid and refreshes
			// properties.
			if(this.slappedUntilClientTime >= 0 && Time.time >= this.slappedUntilClientTime) {
				Profiler.BeginSample("Update Slapped");
				this.slappedUntilClientTime = -1f;
				this.gameObject.GetOrAddComponent<LookAtTarget>().LookAtDirection(Heading.Invalid);
				UpdateProperties();
				Profiler.EndSample();
			}
			if(this.LibraryRuntime != null && this.LibraryRuntime.GlobalSpeed != this.FinalAnimationSpeed) {
				Profiler.BeginSample("Update Speed");
				// Eases the library speed: it snaps once within 0.01, otherwise closes 3 *
				// deltaTime of the gap, about 5% per frame at 60 fps.
				if(Math.Abs(this.LibraryRuntime.GlobalSpeed - this.FinalAnimationSpeed) < 0.01f) {
					this.LibraryRuntime.GlobalSpeed = this.FinalAnimationSpeed;
				} else {
					this.LibraryRuntime.GlobalSpeed = Mathf.Lerp(this.LibraryRuntime.GlobalSpeed, this.FinalAnimationSpeed, 3.0f * Time.deltaTime);
				}
				Profiler.EndSample();
			}
		}

		void ISynchDataUpdate.OnAfterPropertySynch() {
			UpdateProperties();
		}

		/// <summary>
		/// RPC that jumps straight into the special_once state of the Default layer with the named
		/// variation; an unknown name or a missing animator does nothing.
		/// </summary>
		[RPCTargetAttribute] private void SetSpecialAnimationImmediate(string specialAnimation) {
			if(this.SetSpecialAnimation == null)
				return;

			SageController anim = GetComponent<SageController>();
			if(anim != null) {
				int ai = this.FindSpecialAnimation(specialAnimation);
				if(ai != -1) {
					this.SetSpecialAnimation((float) ai);
					anim.ForceState("Default", "special_once", 0f);
				}
			}
		}

		EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater { get { return _Debug_Updater; } set { _Debug_Updater = value; } }

		/// <summary>
		/// Carries the same SynchFrom ids as strikeOnPosition and reason, so it reruns when either
		/// changes. A strike shows the props for reason; otherwise the UpdateAnimationProp delegate
		/// decides, or the idle prop is used when that delegate is missing.
		/// </summary>
		[SynchFrom(51421, false)]
		[SynchFrom(10599, false)]
		public void UpdateStrikeProp() {
			AnimationPropsManager props = this.GetComponent<AnimationPropsManager>();
			if(props != null) {
				if(strikeOnPosition) {
					props.SetProps(reason);
				} else {
					if(this.UpdateAnimationProp != null) {
						this.UpdateAnimationProp();
					} else {
						props.SetProps(props.idleProp);
					}
				}
			}
		}

		/// <summary>
		/// The library variable of this name, looked up once it exists; initVariations first runs
		/// InitAnimationVariations, which takes LibraryRuntime from the SageController.
		/// </summary>
		private T Cached<T>(string name, ref T cache, bool initVariations) where T : SageVariable {
			// A null result is not remembered, so lookups are retried on each access until the
			// variable is found.
			if(cache == null) {
				if(initVariations) {
					this.InitAnimationVariations();
				}
				if(this.LibraryRuntime != null) {
					cache = this.LibraryRuntime.FindVariable(name) as T;
				}
			}
			return cache;
		}

		private SageEnumVariable cast_stateCache;
		/// <summary>
		/// Unlike the triggers, this does not initialize variations, so it stays null until
		/// LibraryRuntime has been set elsewhere.
		/// </summary>
		private SageEnumVariable cast_state { get { return this.Cached("cast_state", ref this.cast_stateCache, false); } }
		private SageTriggerVariable trigger_castCache;
		private SageTriggerVariable trigger_cast { get { return this.Cached("trigger_cast", ref this.trigger_castCache, true); } }
		private SageTriggerVariable trigger_cast_endCache;
		private SageTriggerVariable trigger_cast_end { get { return this.Cached("trigger_cast_end", ref this.trigger_cast_endCache, true); } }
		/// <summary>
		/// Only filled from the SageController when still null, so a value assigned beforehand is
		/// kept.
		/// </summary>
		public SageInternal.SageBaseLibrary LibraryRuntime;

		[RPCTargetAttribute]
		public void TriggerAttack(string attackAnimation){
			if(this.debugLogEvents) {
				Log.Info(this, Time.frameCount + ": TriggerAttack(\""+attackAnimation+"\")");
			}

			// listening only to last attack that was sent
			if(this.currentAnimationPartner != null && this.currentAnimationPartner.GetComponent<SuppressAttackAnimation>() != null) {
				// When the animation partner suppresses attack animations, the attack is dropped
				// unless this unit's types include "Boss".
				UnitTypeClient uType = GetComponent<UnitTypeClient>();
				if(uType == null || !uType.Types.Contains("Boss")) return;
			}
			// Unknown names give -1, the same value FetchAttackTrigger uses for no pending attack.
			this.attackAnimation = this.attackAnimations.IndexOf(attackAnimation);
			this.UpdateProperties();

			if(this.OnTriggerAttack != null) {
				this.OnTriggerAttack();
			}
		}

		public event Action OnTriggerAttack;

		[RPCTargetAttribute]
		private void TriggerCast(bool effectStage, int castState) {

			if(this.debugLogEvents) {
				Log.Info(this, Time.frameCount + ": TriggerCast(" + effectStage+", " + castState+ ")");
			}

			// A castState of -1 leaves the library's cast_state unchanged.
			if(castState != -1 && this.cast_state != null) {
				this.cast_state.Value = castState;
			}

			// The effect stage fires trigger_cast_end; the start of a cast fires trigger_cast.
			if(effectStage) {
				if(this.trigger_cast_end != null) {
					this.trigger_cast_end.Set();
				} else {
					Log.Warn(this, "TriggerCast: {0} does not have a trigger_cast_end trigger in its SageController {1}", this.name, this.LibraryRuntime);
				}
			} else {
				if(this.trigger_cast != null) {
					this.trigger_cast.Set();
				} else {
					Log.Warn(this, "TriggerCast: {0} does not have a trigger_cast trigger in its SageController {1}. What we currently can find is: '{2}'.\ngo active {3}, in hierarchy {4}, component {5}",
					         this.name, this.LibraryRuntime,
					         this.LibraryRuntime.Variables.Select(v => v.Name).ToStringSeparator("', '"),
					         this.gameObject.activeSelf, this.gameObject.activeInHierarchy, this.enabled);
				}
			}
			UpdateProperties();
		}

		private VisualController visualController;

		protected override void EvilAwake() {
			base.EvilAwake();

			// The no-op default keeps the sync callback and RPC handlers from failing before a
			// real handler is wired.
			if(this.UpdateProperties == null)
				this.UpdateProperties = () => {};

			visualController = GetComponent<VisualController>();
		}

		protected override void EvilStart() {
			base.EvilStart();

			this.InitAnimationVariations();
		}

		/// <summary>Animation Variation Init can't happen before the visual representation has finished loading,
		/// so call it either from EvilStart (after visual was loaded), or call it prior to using any of its variables
		/// if you want to do the initialization of references in SageController at an earlier point.</summary>
		private void InitAnimationVariations() {
			// The flag is set before the lookups, so a call made before the SageController or its
			// retarget exists still counts, and later calls do not retry.
			if(this.animationVariationsInitialized) {
				return;
			}
			this.animationVariationsInitialized = true;

			SageController anim = this.GetComponent<SageController>();
			if(anim != null && this.LibraryRuntime == null) {
				LibraryRuntime = anim.LibraryRuntime;
			}
			if(anim != null && anim.retarget != null) {
				SingleClip[] variations = anim.retarget.GetVariations("special");
				this.specialAnimations.Clear();
				for(int i = 0; i < variations.Length; ++i)
					this.specialAnimations.Add(variations[i].clip == null ? null : variations[i].clip.name);

				variations = anim.retarget.GetVariations("attack");
				this.attackAnimations.Clear();
				for(int i = 0; i < variations.Length; ++i)
					this.attackAnimations.Add(variations[i].clip == null ? null : variations[i].clip.name);

				// The attack list always holds at least one entry: an empty name when no
				// variations exist.
				if(this.attackAnimations.Count == 0) {
					this.attackAnimations.Add(string.Empty);
				}

				if(anim.retarget.GetVariations("idle_animation").Length > 0) {
					hasIdleAnimations = true;
				}
			} else {
				// Without an animator or retarget, only the empty attack entry exists and no
				// specials can be found.
				this.attackAnimations.Clear();
				this.attackAnimations.Add(string.Empty);
			}
		}

		private bool wasIdle;
		private bool animationVariationsInitialized;

		public void BeginHandleIdle() {
			// Call before a state change, then EndHandleIdle after it; a transition into idle
			// schedules the next idle animation RandomUtil.Next(12, 17) seconds later.
			this.wasIdle = this.IsIdle();
		}
		public void EndHandleIdle() {
			if(!this.wasIdle && this.IsIdle()) {
				this.nextIdleAnimation = Time.time + RandomUtil.Next(12, 17);
			}
		}

		/// <summary>
		/// Priority: carried, looping special, any other non-empty special name (idle), dead,
		/// stunned, ground movement, knockback, strike, then idle. For example, with both the
		/// ground and knockback flags set the result is walk.
		/// </summary>
		public AnimationMainState FindState() {
			if(this.carried) {
				return AnimationMainState.idle;
			}

			string anim = this.forcedSpecialAnimationFromClient ?? this.specialAnimation;
			if(HandleSpecialAnimation(anim)) {
				return AnimationMainState.special;
			}
			if(!string.IsNullOrEmpty(anim)) {
				return AnimationMainState.idle;
			}

			if(!this.alive)
				return AnimationMainState.dead;

			if(stunned > 0) {
				return AnimationMainState.stunned;
			}

			if((this.movement & MovementTypesEn.ground) != 0)
				return AnimationMainState.walk;
			if((this.movement & MovementTypesEn.knockback) != 0)
				return this.knockedType;

			if(this.strikeOnPosition)
				return AnimationMainState.onStrike;

			return AnimationMainState.idle;
		}

		/// <summary>
		/// Sets the variation index and fires SpecialAnimationOnce as side effects; one-shot or
		/// unknown animations return false, so the main state falls back to idle.
		/// </summary>
		private bool HandleSpecialAnimation(string anim) {
			if(!string.IsNullOrEmpty(anim)) {
				int i = this.FindSpecialAnimation(anim);
				if(i == -1) {
					Log.Warn(this, "Could not find special animation " + anim + " on " + this.gameObject);
					return false;
				}
				if(this.SetSpecialAnimation != null) {
					this.SetSpecialAnimation((float)i);
				}
				if(this.specialAnimationOnce && this.SpecialAnimationOnce != null) {
					this.SpecialAnimationOnce();
				}
				return !this.specialAnimationOnce;
			}
			return false;
		}

		private int FindSpecialAnimation(string anim) {
			this.InitAnimationVariations();
			// A query without '@' is compared against stored names with everything up to the first
			// '@' removed, e.g. "wave" matches "hero@wave"; a query containing '@' must match the
			// whole name, ignoring case, and the first match wins.
			bool findWithoutName = (anim.IndexOf('@') == -1);
			for(int i = 0;i<this.specialAnimations.Count; ++i) {
				string s = this.specialAnimations[i];
				if(s == null) continue;
				if(findWithoutName) {
					// Entries without a clip were skipped above.
					int at = s.IndexOf('@');
					if(at != -1) s = s.Substring(at+1);
				}
				if(s.EqualsIgnoreCase(anim)) {
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Read-and-clear: each attack index is handed out once, then -1 until the next
		/// TriggerAttack.
		/// </summary>
		public int FetchAttackTrigger() {
			int retTrigger = this.attackAnimation;
			this.attackAnimation = -1;
			return retTrigger;
		}

		public void HandleLookAt(Transform forceThisObject = null) {
			// Slaps override every other look target for their duration.
			if(this.isSlapped)
				return;
			// Look target priority: forced object, script target, animation partner when its
			// look-at flag is set, then the main camera during a strike.
			Transform lookAtTrans = forceThisObject;
			if(lookAtTrans == null && this.scriptLookAtTarget != null) {
				lookAtTrans = this.scriptLookAtTarget.transform;
			}
			if(lookAtTrans == null && this.currentAnimationPartner != null && this.currentAnimationPartnerLookAt) {
				lookAtTrans = this.currentAnimationPartner.transform;
			}

			if(lookAtTrans == null && this.strikeOnPosition && GodsCamera.mainCamera != null) {
				lookAtTrans = GodsCamera.mainCamera.transform;
			}

			// LookAtTarget is added only once there is something to face; after that, LookAt is
			// called every time, even with a null target.
			if(lookAt == null) {
				if(lookAtTrans == null) return;
				lookAt = this.GetOrAddComponent<LookAtTarget>();
			}
			lookAt.LookAt(lookAtTrans);
		}
		public void HandleSlap() {
			// A slap lasts two seconds and turns the unit toward the hand's position.
			this.slappedUntilClientTime = Time.time + 2;
			var posDiff = EvilHand.MyHand.transform.position - this.gameObject.transform.position;
			this.gameObject.GetOrAddComponent<LookAtTarget>().LookAtDirection(posDiff.ToPos().ToHeading());
		}

		public void ForceSpecialAnimationFromClient(AnimationClip animation, bool once) {
			// A null clip clears the override, so the synchronized special animation applies
			// again.
			this.forcedSpecialAnimationFromClient = animation != null ? animation.name : null;
			this.specialAnimationOnce = once;
			this.UpdateProperties();
		}

		public void EnsureAttackTrailDisable() {
			if(visualController) {
				visualController.OnAttackTrailDisable(AttackTrailGroupEn.All);
			}
		}

	}

	/// <summary>
	/// Switches to representation 1 when the synced alive flag becomes false and back to 0 when it
	/// is true; the SynchFrom id matches the helper's alive field.
	/// </summary>
	class SetRepresentationWhenKilled : EvilBehaviour {

		[SynchFrom(57683)] void OnDied(bool alive) {
			GetComponent<VisualRepresentationController>().SetRepresentation(alive ? 0 : 1);
		}

	}

}
