/*
 * Raises the attacker's critical hit chance on hits landed from far enough away. On each
 * DealDamage event it gets the attacker's range from the attack's EffectiveRange when ranged, or
 * else from the SkillRangeDistance of the FightActivity's attack skill. It then compares the
 * distance to the defender with that range times rangeFactor.
 */
using UnityEngine;

namespace Seltalia.Server
{
	public class BuffIncreaseCritWhenFar : Buff.Part
	{
        [Persist]
        float critChanceBonusPercent = 60.0f;

        [Persist]
        float rangeFactor = 0.5f;

        public Entity Entity { get; private set; }

        public override void Apply(Entity e)
		{
			e.Combat.DealDamage.Register(OnDealDamage);
		}

        private void OnDealDamage(Combat.DamageData data, Combat defender)
        {
            if (defender == null || data.Attacker == null)
            {
                return;
            }
            Location targetLoc = defender.Entity.Location;
            Location ownLoc = data.Attacker.Entity.Location;
            if (targetLoc == null || ownLoc == null)
            {
                return;
            }
            float range = 0;

            if (data.Attacker.Entity.Attack != null && data.Attacker.Entity.Attack.IsRanged)
            {
                range = data.Attacker.Entity.Attack.EffectiveRange;
            }
            else
            {
                FightActivity att = data.Attacker.Entity.Cmp<FightActivity>();
                Skill s = att == null ? null : att.AttackSkill;
                SkillRangeDistance distance = s == null ? null : s.Entity.Cmp<SkillRangeDistance>();
                // No range can be found, so the hit is left unchanged.
                if (distance == null)
                {
                    return;
                }
                range = distance.Range;
            }

            if (targetLoc.Position.Distance(ownLoc.Position) > range * rangeFactor)//default is 50% of our range, so only in the far half it applies
            {
                // The percent becomes a fraction, so 60 adds 0.6. Example: with range 10 and
                // factor 0.5, a distance of 6 exceeds 5 and gets the bonus; a distance of 5 does
                // not.
                data.CriticalHitChance += critChanceBonusPercent / 100.0f;
            }
        }

		public override void UnApply(Entity e)
		{
			e.Combat.DealDamage.Unregister(OnDealDamage);
		}
	}
}
