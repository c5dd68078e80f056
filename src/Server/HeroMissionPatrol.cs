/*
 * Patrol mission that leaves path following to a Patrol component on each member. Each member's
 * brain copies the mission's path settings into its Patrol, adds formation movement data when that
 * is enabled, and waits on it. SetNewPath stores the new path name and triggers a brain wash on
 * each running member brain; its next Perform copies the new name.
 */
namespace Seltalia.Server {
	using System.Collections.Generic;
	using Seltalia.Server.Scripting;
	using Seltalia.Shared;

	/// <summary>
	/// ... using an existing path
	/// </summary>
	public class HeroMissionPatrol : HeroMission {
		public HeroMissionPatrol() {
			BrainActivityType = typeof(HeroMissionPatrolBrain);
		}

		public void SetNewPath(string newPath) {
			PathVariableName = newPath;

			var heroRaid = Entity.Cmp<Raid>();
			if(heroRaid != null) {
				foreach (var raidMember in heroRaid.Members) {
					var pb = raidMember.Entity.Cmp<HeroMissionPatrolBrain>();
					if(pb != null)
						pb.NewPath();
				}
			}
		}

		[Persist]
		[GlobalScriptVariable(Type = typeof(List<Entity>))]
		public string PathVariableName;

		[Persist]
		public bool stopAtEndOfPath;

		[Persist]
		[HiddenIf("StopAtEndOfPath", "True")]
		public bool LoopPatrol;

		[Persist]
		public bool UseFormationWalk = true;
	}

	public class HeroMissionPatrolBrain : HeroMissionActivity<HeroMissionPatrol>, IActivityPerform {
		public BrainInstruction Perform() {
			// Dead members wait here and leave their Patrol unchanged.
			if(!Seltalia.Server.Combat.IsAlive(Entity))
				return Wait();
			// The settings are copied on every Perform, so changes to the mission reach the Patrol
			// the next time this runs.
			var w = Entity.CmpOrAdd<Patrol>();
			w.PathVariableName = Mission.PathVariableName;
			w.Loop = Mission.LoopPatrol;
			w.stopAtEndOfPath = Mission.stopAtEndOfPath;
			w.fight = false;

			LoggingBase<IComponent>.Assert(this, this.IsValid(),"HeroMissionPatrolBrain requires a valid entity (duh!), but '{0}' isn't one", Entity);
			LoggingBase<IComponent>.Assert(this, Member != null,"HeroMissionPatrolBrain requires the entity to have a RaidMember component, but '{0}' doesn't", Entity);
			// A missing leader is reported with every raid member's state and then retried after 2
			// s instead of walking.
			if (Member.Leader == null) {
				var raidMembersEnumeration = new System.Text.StringBuilder();
				var idx = 0;
				foreach (var mg in Member.Raid.Members) {
					raidMembersEnumeration.AppendLine(string.Format("{0}: '{1}', cmp-valid:{2}, entity-valid:{3}, has-combat:{4}, alive:{5}", idx++, mg.Entity, mg.IsValid(), mg.Entity.IsValid(), mg.Entity.Combat != null, Seltalia.Server.Combat.IsAlive(mg.Entity)));
				}
				LoggingBase<IComponent>.Fail(this, "HeroMissionPatrolBrain requires a raid leader, but '{0}' doesn't have one. Raid members are:\n{1}", Member.Raid, raidMembersEnumeration);
			}
			LoggingBase<IComponent>.Assert(this, Entity.Cmp<Mover>() != null,"HeroMissionPatrolBrain requires a Mover component, but '{0}' doesn't have one", Member.Raid);

			if (Member.Leader == null)
				return Wait(2);

			if(Mission.UseFormationWalk) {
				// Formation data is built the same way as in the other missions; the speed factor
				// matches the slowest raid member.
				w.FormationMovementData = new Mover.MovementData {
					FormationOffset = Member.GetFormationPosition(),
					FormationSpeedFactor = Member.RaidMinSpeed / Entity.Cmp<Mover>().MaxSpeed
				};
			}
			return Wait(w, BrainAbortAction.Abort);
		}

		public void NewPath() {
			// Only running brains are triggered; the others read PathVariableName on their next
			// Perform.
			if(Running) {
				Thought.WhenTriggered("NewPath").DoBrainWash().Trigger();
			}
		}
	}
}
