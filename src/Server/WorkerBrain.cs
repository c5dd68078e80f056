/*
 * Acts as the worker's top-level behaviour. Each Perform call takes a job from the JobManager when
 * none is held and waits on that job's activity, or falls back to WorkerIdle. When pushed, it sets
 * up combat events and a periodic close-combat check that start WorkerFlee. For evil interest, it
 * offers the JobManager's chosen job and distance to the EvilHandPickup decider. If this entry is
 * picked, the job is assigned and its category is recorded until a deadline, and a pickup clears
 * that deadline. The start-activity members limit this brain to human owners inside their home
 * region.
 */
namespace Seltalia.Server
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using Seltalia.Shared;
	using BrainInstr = Seltalia.Shared.BrainInstruction;
	using PersistAttribute = global::PersistAttribute;

	[AutoAddComponent(typeof(WorkerIdle))]
	[AutoAddComponent(typeof(Seltalia.Server.PraiseTheLord))]
	public class WorkerBrain : global::Seltalia.Server.Activity, global::Seltalia.Shared.IActivityPerform, global::Seltalia.Shared.IActivityPriorized, global::Seltalia.Shared.IBrainStartActivity, global::Seltalia.Shared.IBrainStartActivityDeactivatable
	{
		[NonSerialized()]
		private WorkerIdle idle = default(WorkerIdle);
		
		[Hidden()]
		[PersistAttribute()]
		public Job Data = null;
		
		[PersistAttribute()]
		[Hidden()]
		public float EvilInterestCategoryUntil = 0;
		
		[PersistAttribute()]
		[Hidden()]
		public Job.CategoryEn EvilInterestCategory = default(Job.CategoryEn);
		
		[Hidden()]
		[Buffable()]
		[PersistAttribute()]
		public float WorkSpeedupFactor = 1F;
		
		[Hidden()]
		[PersistAttribute()]
		[Buffable()]
		public System.Collections.Generic.List<Job.CategoryEn> ForbiddenJobCategories = new List<Job.CategoryEn>();
		
		public WorkerBrain() : base() {
		}
		
		public override void OnEndCreate(bool isNewCreated) {
			base.OnEndCreate(isNewCreated);
			this.idle = this.Entity.Cmp<WorkerIdle>();
			// The pickup handlers are registered only when isNewCreated is true.
			if (isNewCreated) {
				EvilHandPickup pickup = this.Entity.Cmp<EvilHandPickup>();
				if (pickup != null) {
					pickup.OnDecideEvilInterest.Register(this.OnDecideEvilInterest);
					pickup.Pickup.Register0(this.OnPickup);
				}
			}
		}
		
		private void OnPickup() {
			this.EvilInterestCategoryUntil = 0;
		}
		
		private void OnDecideEvilInterest(EvilHandPickup.DecideEvilInterest decider) {
			var jobAndDistance = this.Entity.GetManager<global::Seltalia.Server.JobManager>().GetEvilInterestJob(this);
			if ((jobAndDistance.First != null)) {
				// The lambda runs only when the decider picks this entry, and it takes the job
				// over with this worker as the responsible one.
				decider.Register(jobAndDistance.Second, null, (e) => 
				{
					this.Data = jobAndDistance.First;
					this.Data.ResponsibleWorker = this.Entity;
					this.EvilInterestCategory = this.Data.Category;
					// The interest lasts from now until now plus EvilInterestDuration; OnPickup
					// resets it to 0.
					this.EvilInterestCategoryUntil = (AI.Time + Constants.Instance.EvilInterestDuration);
					this.Log("Show Evil Interest in {0}", this.Data);
				});
			}
		}
		
		public override void OnPush() {
			base.OnPush();
			// Becoming anyone's enemy, being attacked, or being found in close combat every 0.9
			// all lead to the same flee reaction.
			this.Thought.WhenEvent<Combat.BecameEnemyOfSomeoneFn, Combat>(this.Combat.BecameEnemyOfSomeone).Do(this.FleeForYourLife);
			this.Thought.WhenEvent<Combat.AttackReceivedFn, Combat.DamageData, Combat>(this.Combat.AttackReceived).Do(this.FleeForYourLife);
			this.Thought.Every(0.9F).When(this.InCloseCombatWithEnemy).Do(this.FleeForYourLife);
		}
		
		private bool InCloseCombatWithEnemy() {
			List<Combat> cantBeRemoved = null;
			bool inCombat = false;
			// The loop stops at the first enemy in close combat, so enemies after it are not
			// checked for CanAttack in this pass.
			foreach (var enemy in this.Combat.Enemies) {
				if (!enemy.CanAttack(this.Combat)) {
					if (cantBeRemoved == null) {
						cantBeRemoved = new List<global::Seltalia.Server.Combat>();
					}
					cantBeRemoved.Add(enemy);
				} else if (this.Combat.InCloseCombatWith(enemy)) {
					inCombat = true;
					break;
				}
			}
			
			// Enemies that cannot attack are removed only after the enumeration of Enemies has
			// finished.
			if (cantBeRemoved != null) {
				foreach (var enemy in cantBeRemoved) {
					this.Combat.LeaveFightWithCombat(enemy);
				}
			}
			
			return inCombat;
		}
		
		private global::Seltalia.Shared.BrainInstruction FleeForYourLife() {
			var gettingSlapped = this.Entity.Cmp<GettingSlapped>();
			// A worker that is being slapped does not flee.
			if ((gettingSlapped != null) && gettingSlapped.IsSlapped) {
				return null;
			}
			
			var fleeActivity = this.Entity.CmpOrAdd<WorkerFlee>();
			// Fleeing starts only if it is not already running; Continue is passed as the abort
			// action.
			if (!fleeActivity.Running) {
				return this.Wait(this.Entity.CmpOrAdd<WorkerFlee>(), BrainAbortAction.Continue);
			}
			
			return null;
		}
		
		public global::Seltalia.Shared.BrainInstruction Perform() {
			// An immobilized worker polls every 0.2 without taking a job.
			if (this.Mover.Immobilized) {
				return this.Wait(0.2F);
			}
			if ((this.Data == null)) {
				// A new job is requested only when none is held; a job assigned through evil
				// interest is kept.
				this.Data = (this.Entity.GetManager<JobManager>()).NextJob(this.Entity.Cmp<WorkerBrain>());
			}
			if ((this.Data != null)) {
				return this.Wait(this.Data.GetActivity(this), BrainAbortAction.Continue);
			}
			// With no job, the worker waits on the idle activity, with Abort as the abort action.
			return this.Wait(this.idle, BrainAbortAction.Abort);
		}
		
		public bool CanBeUsedAsStartActivity {
			get {
				return (this.Entity.Owner.IsHuman() && (this.Entity.Region == Region.GetHomeRegion(this.Entity.Owner)));
			}
		}
		
		public int ActivityPriority {
			get {
				return -30;
			}
		}
	}
}
