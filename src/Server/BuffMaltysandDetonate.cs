/*
 * Puts a damage over time on the target for as long as the buff lasts. If the target is dead when
 * the buff is removed, it starts a follow-up skill of the caster on it.
 */
using UnityEngine;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
	public class BuffMaltysandDetonate : Buff.Part
	{
        [Persist]
        [Hidden]
        Damage damage;

        [Persist]
        [EvilRequireComponent(typeof(Skill))]
        EntityTemplate skillWhenDied;

        public Entity Entity { get; private set; }

        public override void Apply(Entity e)
		{
			Combat c = e.Combat;
			if (c != null)
			{
                // The damage is kept in the field so UnApply removes the same object. The amount
                // is a tenth of max health, e.g. 50 for 500, with a 100 IgnoreArmorPercent aspect.
                damage = new Damage() { Amount = c.MaxHealth / 10.0f, Aspects = new DamageAspect[] { new DamageAspect() { Aspect = Aspect.IgnoreArmorPercent, DamageBonus = 100 } } };
                c.AddDamageOverTime(damage, Buff.Caster);
			}
		}

		public override void UnApply(Entity e)
		{
			Combat c = e.Combat;
			if (c != null)
			{
				c.RemoveDamageOverTime(damage, Buff.Caster);
				if (!c.Alive)
				{
					if (skillWhenDied != null && Buff.Caster.IsValid())
					{
                        Skill s = Buff.Caster.Child<Skill>(skillWhenDied);
                        // Skipped while that skill is already running.
                        if (s != null && !s.Running)
                        {
                            s.StartSkill(Skill.SkillData.FromTarget(c.Entity), false, false);
                        }
					}
				}
			}
		}
	}
}
