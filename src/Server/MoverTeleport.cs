/*
 * Movement that teleports toward the move target when possible. Each Perform asks GetTeleportData
 * for a skill target. If one exists, it pauses the nav agent and waits on the teleport skill;
 * otherwise it unpauses and moves normally.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class MoverTeleport : RegionMover, IComponentCreationCallbackLate
	{
		[Buffable, Persist] private bool canTeleport;
		[Persist, Hidden] private Skill teleportSkill;

		public override BrainInstruction Perform()
		{
			var skillTarget = GetTeleportData();

		    if (skillTarget != null)
			{
				agent.PauseMovement = true;
				return Wait(teleportSkill, skillTarget, BrainAbortAction.Abort);
			}

			Unpause();

			return base.Perform();
		}

		public override void OnPop()
		{
			Unpause();
			base.OnPop();
		}

		private void Unpause()
		{
			agent.PauseMovement = false;
		}

		Skill.SkillData GetTeleportData()
		{
			if(teleportSkill == null)
				return null;

			if (Entity.ServerAnimation.IsTransportingSomething)
				return null;

			if (!IsTargetReachable())
				return null;
			// With several targets, the one with the smallest squared distance to the entity is
			// used.
			Pos targetPos = Data.MultiTargets == null ? Data.Target.Position : Data.MultiTargets.MinItem(p => p.DistanceSq(Entity.Location.Position));
			// Targets within 4.5 units are walked to, not teleported to.
			if (Entity.Location.Position.InRange(targetPos, 4.5f)) return null;

            var target = Skill.SkillData.FromPosition(targetPos);
			if (teleportSkill.CouldPerform(target).Valid) return null;

			return target;
		}

		public void OnEndCreateLate(bool isNewCreated)
		{
			if (isNewCreated)
			{
				// The skill is looked up only for newly created entities; otherwise the persisted
				// reference is kept.
				teleportSkill = Entity.Child<Skill>("Teleport");
			}
		}
	}
}
