/*
 * Multiplies each hit by the current Health of a chosen source: the caster, the skill's main
 * target, or the master of a summoned caster. If that entity or its Combat is missing, the hit is
 * logged and dropped.
 */
namespace Seltalia.Server
{
	using Seltalia.Server;
	using Seltalia.Shared;

	public class SkillDamageScaledByHealth : SkillDamage
	{
		public enum SourceEn
		{
			Master,
			Target,
			SummonMaster,
		}

		[Persist]
		private SourceEn sourceOfHealth;


		protected override void Deal(Entity target, Damage dam)
		{
			Entity source = null;
			switch (this.sourceOfHealth)
			{
				case SourceEn.Master:
					source = this.Skill.Master;
					break;
				case SourceEn.Target:
					source = this.Skill.Data.Target;
					break;
				case SourceEn.SummonMaster:
					SummonedMonster sm = this.Skill.Master.Cmp<SummonedMonster>();
					// A caster without SummonedMonster yields no source.
					source = sm == null ? null : sm.Master;
					break;
			}
			if (source == null)
			{
				this.Log("Could not find {0} to calculate health", this.sourceOfHealth);
				return;
			}

			Combat healthSource = source.Combat;
			if (healthSource == null)
			{
				this.Log("Cannot calculate health of {0}, because {1} does not have a Combat", this.sourceOfHealth, source);
				return;
			}

			// E.g. base damage 10 with source Health 3 passes 30 on, before the caster's damage
			// factor.
			base.Deal(target, dam * healthSource.Health);
		}
	}
}
