/*
 * Walks a creature to an inactive instructor, flags it as sacrificing and starts the instructor's
 * KillWorkerSkill on it.
 */
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class SacrificeToActivateMonsterInstructor : ActivityData<MonsterInstructor>, IActivityPerformAll
	{
		[Synch]
		private bool sacrifice;

		public bool Sacrifice
		{
			get
			{
				return sacrifice;
			}
		}

		public void StartSacrificing(MonsterInstructor instructor)
		{
			if (instructor.EffectiveIsActive)
			{
				RPopup.Add(Entity.Owner, Loca.error_pentagram_already_active);
				return;
			}

			Entity.Puppet.SetOrderActivity(this, instructor);
		}

		public IEnumerable<BrainInstruction> PerformAll()
		{
			yield return Move(Data.Entity.Location.Position);
			// The instructor may have been destroyed or activated during the walk.
			if (!Data.IsValid() || Data.EffectiveIsActive)
			{
				yield break;
			}

			this.SynchSet(true, ref sacrifice);
			// The death message is suppressed and despawn is made immediate before the skill
			// targets this creature.
			InformWhenDied iwd = Entity.Cmp<InformWhenDied>();
			if (iwd != null)
			{
				iwd.SuppressMessage = true;
			}

			Entity.Cmp<DestroyWhenKilled>().TimeUntilDespawn = 0f;
			Data.Entity.Child<Skill>(Data.KillWorkerSkill).StartSkill(Skill.SkillData.FromTarget(Entity), false);

			yield return BrainDead();
		}
	}
}
