/*
 * Estimates a skill's total damage from the default Damage of the SkillDamage on the monster that
 * this entity's SkillSummonMonster spawns, scaled by the master's damage factor.
 */
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Server
{
	public class SkillUseDamageProviderFromSpawn : SkillComponent, ISkillTotalDamageProvider
	{
		Damage ISkillTotalDamageProvider.ApproximatelyTotalDamage {
			get {
				var skillSummonMonster = Entity.Cmp<SkillSummonMonster>();
				// Without a SkillSummonMonster, a default Damage is returned with no report; a
				// summon that lacks SkillDamage also reports a failure.
				if (skillSummonMonster == null) return new Damage();

				var summon = skillSummonMonster.summon;
				var skillDamage = summon != null ? summon.Cmp<SkillDamage>() : null;
				if (skillDamage == null) {
					Fail ("No damage provider found to be used in summon {0}", summon);
					return new Damage();
				}

				return skillDamage.GetDefaultValue<Damage> ("Damage") * Attack.GetDamageFactor(Skill.Master);
			}
		}
	}
}
