/*
 * Defines the raid-level hero mission and the behaviour shared by each member's brain. HeroMission
 * sits on the raid entity, adds a HeroRaidActivity to each member on first creation, and holds
 * shared state such as the list of members who must regroup. HeroMissionActivity<T> runs on each
 * member, finds the mission through its RaidMember's raid, and runs periodic thoughts for
 * regrouping and for trap alarms. HeroMissionWaitUntilTrapDisarmed keeps a member at a safe
 * distance from the nearest active trap posted on the raid whiteboard until that trap is
 * deactivated.
 */
namespace Seltalia.Server {
	using System.Collections.Generic;
	using System.Linq;
	using Seltalia.Shared;

	/// <summary>
	/// Marks this entity as being in a special heroic mission
	/// </summary>
	[Once]
	public class HeroMission : IComponent, IComponentCreationCallback, IValidatableObject {
		[Constant]
		[Persist]
		public OwnerEn EnemyPlayer;

		[Hidden]
		[Persist]
		public Pos FormationGoal;

		[Persist]
		[Hidden]
		public List<Combat> DestroyTheseThings;

		/// <summary>
		/// Members who must walk to the leader; Gather fills it and HeroMissionBrainComeToLeader
		/// removes each member as it arrives.
		/// </summary>
		[Hidden]
		[Persist]
		public List<Entity> ComeToLeader = new List<Entity>();

		[Hidden]
		[NoAllowAbstract]
		[Persist]
		[NeedsInterfaceOrBase(typeof(HeroMissionActivityBase))]
		public System.Type BrainActivityType = typeof(HeroMissionBrainDoNothing);

		public virtual void OnEndCreate(bool isNewCreated) {
			// Runs only for new components, so loading a saved mission adds no member activities;
			// CmpOrAdd keeps any activity already present.
			if (!isNewCreated)
				return;
			var raid = Entity.Cmp<Raid>();
			if (raid != null) {
				foreach (var m in raid.Members) {
					m.Entity.CmpOrAdd<HeroRaidActivity>();
				}
			}
		}

		public Entity Entity { get; private set; }
	}

	[Once]
	public abstract class HeroMissionActivityBase : ActivityFightAware {
	}

	public abstract class HeroMissionActivity<T> : HeroMissionActivityBase where T : HeroMission {
		[Persist]
		[Hidden]
		public T Mission;

		public RaidMember Member { get { return Entity.Cmp<RaidMember>(); } }
		public Pos LeaderPosition { get { return Entity.Cmp<RaidMember>().Leader.Entity.Location.Position; } }
		public bool IsLeader { get { return Entity.Cmp<RaidMember>().IsLeader; } }

		public override void OnPush() {
			base.OnPush();

			// Mission is looked up again on each push from this member's raid entity instead of
			// relying on the persisted value.
			Mission = Entity.Cmp<RaidMember>().Raid.Entity.Cmp<T>();
			Entity.Brain.AddStunHandler(this);

			Thought
				.Every(2.5f)
				.When(SomeMemberIsVeryFar)
				.Do(Gather);

			Thought
				.Every(1.4f)
				.When(ShouldComeToLeader)
				.Do(GoToLeader);

			// Units with DisarmTrapsOutsideCombat skip the trap alarm, so they are not held back
			// by the traps they are meant to disarm.
			if(!Entity.Has<DisarmTrapsOutsideCombat>()) {
				Thought
					.Every(1.3f)
					.When(TrapAlarm)
					.Do(WaitUntilTrapDisarmed);
			}

			Thought
				.When(ShouldComeToLeader)
				.Do(GoToLeader);
		}

		bool TrapAlarm() {
			if(!Mission.IsValid())
				return false;
			if(Entity.Fight.Running)
				return false;
			var wb = Mission.Entity.CmpOrAdd<Whiteboard>();

			// Any disarm_trap offer whose Gimmick is still active raises the alarm; the check is
			// skipped while fighting.
			if(wb.AllOffers("disarm_trap").Any(e => !e.Cmp<Gimmick>().Deactivated)) {
				return true;
			}

			return false;
		}

		BrainInstruction WaitUntilTrapDisarmed() {
			return Wait(Entity.CmpOrAdd<HeroMissionWaitUntilTrapDisarmed>(), BrainAbortAction.Abort);
		}

		public override void OnPop() {
			base.OnPop();

			Entity.Brain.RemoveStunHandler(this);
		}

		BrainInstruction GoToLeader() {
			return Wait(Entity.CmpOrAdd<HeroMissionBrainComeToLeader>(), BrainAbortAction.Abort);
		}

		bool ShouldComeToLeader() {
			if(!Mission.ComeToLeader.Contains(Entity))
				return false;

			var comeTo = Entity.Cmp<HeroMissionBrainComeToLeader>();
			// A member that is already running the come-to activity is not started again.
			if(comeTo != null && comeTo.Running) {
				return false;
			}

			return true;
		}

		BrainInstruction Gather() {
			// Marks every living member, the leader included, as needing to come to the leader;
			// each member's ShouldComeToLeader thought then starts the walk.
			Mission.ComeToLeader = Member.Members.Select(m => m.Entity).Where(e => Seltalia.Server.Combat.IsAlive(e)).ToList();
			return null;
		}

		[Hidden]
		[Persist]
		float gatheringTime;
		protected bool SomeMemberIsVeryFar() {
			// Two-step debounce: the first far member found sets gatheringTime 6 s ahead and
			// returns false, and a far member still found after that time returns true and clears
			// it. Example: first seen at T=10 gives 16, checks at 12.5 and 15 return false, and a
			// check at 17.5 returns true.
			if(gatheringTime > 0 && AI.Time < gatheringTime)
				return false;
			foreach (var member in Member.Members) {
				// Members within 20 m, dead members, and members already heading to the leader
				// don't count as far.
				if(member.Entity.Location.Position.InRange(Entity.Location.Position, 20))
					continue;
				if(!Seltalia.Server.Combat.IsAlive(member.Entity))
					continue;

				var comeTo = member.Entity.Cmp<HeroMissionBrainComeToLeader>();
				if(comeTo != null && comeTo.Running)
					continue;

				if(gatheringTime == 0) {
					gatheringTime = AI.Time + 6;
					return false;
				}

				gatheringTime = 0;
				return true;
			}

			// No far member was left, so any pending debounce is cancelled.
			gatheringTime = 0;
			return false;
		}
	}

	public class HeroMissionWaitUntilTrapDisarmed : Activity, IActivityPerformAll {
		[Persist]
		[Hidden]
		Gimmick currentDangerTrap;

		Gimmick GetTrap() {
			var member = Entity.Cmp<RaidMember>();
			if(member == null || member.Raid == null)
				return null;
			var raidwb = member.Raid.Entity.CmpOrAdd<Whiteboard>();
			var item = raidwb.Nearest("disarm_trap", Entity, o => !o.Cmp<Gimmick>().Deactivated);
			return item == null ? null : item.Cmp<Gimmick>();
		}

		public IEnumerable<BrainInstruction> PerformAll() {
			currentDangerTrap = GetTrap();
			// With no active trap found, it waits once and ends instead of looping.
			if(!currentDangerTrap.IsValid()) {
				Log("Could not find a trap that needs disarming. False alarm?");
				yield return Wait();
				yield break;
			}

			while (true) {
				if(!currentDangerTrap.IsValid() || currentDangerTrap.Deactivated)
					break;

				var nowMovingToTrap = currentDangerTrap;

				// Keeps 5 m from a trap, or 7 m from one in the Surrounding slot.
				float safeDistance = 5;
				if(currentDangerTrap.Slot == GimmickBuildSlot.Surrounding) {
					safeDistance = 7;
				}

				Log("Waiting trap {0} to be disarmed in safe distance {1}. Current distance: {2}", currentDangerTrap, safeDistance, Entity.Location.Position.Distance(currentDangerTrap.Entity.Location.Position));

				// During the move, a check every 0.7 s stops the mover when a different nearest
				// trap shows up.
				Mover.Thought.Every(0.7f).When(NewCurrentDangerTrap).Stop();
				yield return MoveIfPossible(currentDangerTrap.Entity.Location.Position, safeDistance);

				// NewCurrentDangerTrap has already replaced currentDangerTrap, so a changed
				// reference means the move was cut short; the loop restarts toward the new trap.
				if(nowMovingToTrap != currentDangerTrap)
					continue;

				yield return Wait();
				// Polls every 1.4–1.5 s until the trap is gone or deactivated, or another trap
				// becomes the nearest.
				while (currentDangerTrap.IsValid() && !currentDangerTrap.Deactivated) {
					yield return Wait(RandomUtil.NextFloat(1.4f, 1.5f));
					if(NewCurrentDangerTrap())
						break;
				}
			}
		}

		bool NewCurrentDangerTrap() {
			var trap = GetTrap();
			// Compares by reference and stores the new trap, so each call both checks for a change
			// and switches the tracked trap.
			var isNew = trap != currentDangerTrap;
			currentDangerTrap = trap;
			if (isNew) Log("Found a more dangerous trap {0}", trap);
			return isNew;
		}
	}
}
