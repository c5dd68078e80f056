using UnityEngine;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
    public class BuffPreventNextDamage : Buff.Part
    {
        public Entity Entity { get; private set; }

        public override void Apply(Entity e)
        {
            Combat c = e.Combat;
            if (c != null)
            {
                c.AttackReceived.Register(OnAttackReceived);
            }
        }

        public override void UnApply(Entity e)
        {
            Combat c = e.Combat;
            if (c != null)
            {
                c.AttackReceived.Unregister(OnAttackReceived);
            }
        }

        private void OnAttackReceived(Combat.DamageData data, Combat defender)
        {
            // Damage flagged CanDamageIgnored (it hits even ignored units, as traps do) is let
            // through, so the charge is saved for a hit it can block.
            if (data.CanDamageIgnored)
            {
                return;
            }

            // Unregisters first so that one blocked hit uses up the buff even if removing the
            // target fails.
            defender.AttackReceived.Unregister(OnAttackReceived);
            data.IgnoreAttack = true;
            RPopup.CombatDamageOn(defender.Entity, 0, DamageTypeEn.Normal);
            if (Buff.IsValid())
            {
                Buff.RemoveTarget(defender.Entity);
            }
        }
    }
}
