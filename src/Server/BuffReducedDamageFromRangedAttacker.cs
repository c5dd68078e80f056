/*
 * Buff part that scales incoming damage when the attacker's Attack component reports a ranged
 * attack. Apply subscribes to the target's AttackReceived event and UnApply removes that
 * subscription. The handler multiplies the Damage field of the received data.
 */
namespace Seltalia.Server
{
    public class BuffReducedDamageFromRangedAttacker : Buff.Part
    {

        [Persist]
        float damageFactor = 0.5f;

        ////////////////////////
        //IComponent interface//
        ////////////////////////
        public Entity Entity { get; private set; }

        public override void Apply(Entity e)
        {
            e.Combat.AttackReceived.Register(OnAttackReceived);
        }

        void OnAttackReceived(Combat.DamageData data, Combat defender)
        {
            // Both sides are needed to look up the attacker's Attack component.
            if (defender == null || data.Attacker == null)
                return;

            // get the attack component of the attacker
            Attack attackCmp = data.Attacker.Entity.Cmp<Attack>();
            if (attackCmp == null)
                return;

            // With the default factor 0.5, a ranged hit of 40 becomes 20; melee hits are left as
            // they are.
            if (attackCmp.IsRanged)
                data.Damage *= damageFactor;
        }
        
        public override void UnApply(Entity e)
        {
             e.Combat.AttackReceived.Unregister(OnAttackReceived);
        }
    }
}
