/*
 * Moves a share of each hit that the buffed entity receives onto the buff's caster. Apply and
 * UnApply hook and unhook the target's AttackReceived event. On each hit the caster must still
 * exist and no other absorb buff on the target may have a nearer caster; only then is the damage
 * split.
 */
using Seltalia.Server;
using UnityEngine;
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using System;
using System.Linq;

namespace Seltalia.Server
{
	public class AbsorbDamageToCaster : Buff.Part
	{
        /// <summary>
        /// Percent of each hit sent to the caster; the defender keeps the remainder.
        /// </summary>
        [Persist]
        float percentOfDamageAbsorbed = 50.0f;

        public Entity Entity { get; private set; }

		public override void Apply(Entity e)
		{
            e.Combat.AttackReceived.Register(OnAttackReceived);
		}

		public override void UnApply(Entity e)
		{
			e.Combat.AttackReceived.Unregister(OnAttackReceived);
		}

	    void OnAttackReceived(Combat.DamageData data, Combat defender)
		{
            if (Buff == null || !Buff.Caster.IsValid())
            {
                return;
            }
            if (AnyOtherBuffCasterNearer(defender.Entity))
            {
                return;
            }
            // Example with 50: a 100-point hit sends 50 to the caster and leaves 50 on the
            // defender; with 30 the split is 30 and 70.
            Damage damage = data.Damage * (this.percentOfDamageAbsorbed / 100.0f);
            data.Damage *= (100.0f - this.percentOfDamageAbsorbed) / 100.0f;
            Buff.Caster.Combat.ReceiveDamage(data.Attacker, damage);
        }

        // if multiple AbsorbDamageToCasters are on a monster, only the closest should work
        private bool AnyOtherBuffCasterNearer(Entity defender)
        {
            // Stays at MaxValue when no other absorb buff with a caster is on the defender, so the
            // method then returns false.
            float casterdistancesq = Single.MaxValue;
            int casterId = Int32.MaxValue;
            foreach (Buff buff in defender.Cmp<BuffManager>().CurrentAppliedBuffs)
            {
                if (buff == this.Buff)
                {
                    continue;
                }
                if (buff.Caster == null)
                {
                    continue;
                }
                if (buff.Parts.Any(p => p is AbsorbDamageToCaster))
                {
                    float newDist = defender.Location.Position.DistanceSq(buff.Caster.Location.Position);
                    if (newDist < casterdistancesq)
                    {
                        casterdistancesq = newDist;
                        casterId = buff.Caster.Id;
                    }
                }
            }

            if (casterdistancesq != Single.MaxValue)
            {
                float ownDist = defender.Location.Position.DistanceSq(this.Buff.Caster.Location.Position);
                if (ownDist > casterdistancesq)
                {
                    return true;
                }
                // On equal distance the lower caster Id wins, so two equally near casters with
                // different Ids do not both absorb.
                if (ownDist == casterdistancesq && casterId < Buff.Caster.Id)
                {
                    return true;
                }
            }
            return false;
        }
	}
}
