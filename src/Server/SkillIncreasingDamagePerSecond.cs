using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
	/// <summary>
	/// Damages every affected unit once a second. The damage grows by one stage each second the unit
	/// stays affected; the last stage repeats. The stages are synched for the gaze visualization.
	/// </summary>
	public class SkillIncreasingDamagePerSecond : SkillComponent
	{
		[Persist, Description("Damage dealt each second, one entry per stage.")]
		private Damage[] damagePerStage = new Damage[0];

		[Persist, Synch, Hidden]
		private List<DamageStage> appliedStages = new List<DamageStage>();

		public override void OnEntityAffected(Entity target)
		{
			if (target.Combat == null)
				return;
			// The ticker stops itself once the list is empty, so one runs exactly while units are listed.
			if (appliedStages.Count == 0)
				AI.Updater.AddPeriodicEvent(DamagePerSecond, 1);
			appliedStages.Add(new DamageStage { EntityId = target.Id, Stage = 0 });
			Dirty_SkillIncreasingDamagePerSecond.AppliedStages(this, appliedStages);
		}

		public override void OnEntityUnaffected(Entity target)
		{
			if (appliedStages.RemoveAll(s => s.EntityId == target.Id) > 0)
				Dirty_SkillIncreasingDamagePerSecond.AppliedStages(this, appliedStages);
		}

		public override void OnEnd()
		{
			appliedStages.Clear();
			Dirty_SkillIncreasingDamagePerSecond.AppliedStages(this, appliedStages);
		}

		private void DamagePerSecond(float timeLeft, Seltalia.Shared.Updater.TimedEvent timedEvent)
		{
			for (int i = appliedStages.Count - 1; i >= 0; i--)
			{
				DamageStage stage = appliedStages[i];
				Entity target = World.Get(stage.EntityId);
				if (target == null || !Combat.IsAlive(target) || damagePerStage.Length == 0)
				{
					appliedStages.RemoveAt(i);
					continue;
				}
				Damage damage = damagePerStage[System.Math.Min(stage.Stage, damagePerStage.Length - 1)];
				stage.AppliedDamage = damage * Attack.GetDamageFactor(Skill.Master);
				target.Combat.ReceiveDamage(Skill.Master.Combat, stage.AppliedDamage);
				stage.Stage++;
				appliedStages[i] = stage;
			}
			Dirty_SkillIncreasingDamagePerSecond.AppliedStages(this, appliedStages);
			if (appliedStages.Count == 0)
				timedEvent.Interval = 0;
		}
	}
}
