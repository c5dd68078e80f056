/*
 * Whenever the buffed entity damages a living, non-ignored defender, and neither the attack nor
 * the damage is flagged as ignored, this creates a new buff from buffTemplate with that defender
 * as its caster.
 */
using UnityEngine;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
	public class BuffApplyBuffOnDealDamage : Buff.Part
	{
        [Persist]
        [AllowNew(AssetFolder = "Assets/Templates/Misc/Buffs", AssetNameHint = "Buff")]
        [AllowInplace]
        [EvilRequireComponent(typeof(Buff))]
        EntityTemplate buffTemplate;

        public Entity Entity { get; private set; }

        public override void Apply(Entity e)
		{
			e.Combat.DealDamage.Register(OnDealDamage);
		}

        private void OnDealDamage(Combat.DamageData data, Combat defender)
        {
            if (defender != null && !data.IgnoreAttack && !data.IgnoreDamage && !defender.Ignored && defender.Alive)
            {
                // Caster is assigned between BeginCreate and EndCreate, before the new buff's
                // creation finishes.
                var summon = Entity.BeginCreate(buffTemplate);
                Buff buff = summon.CmpOrAdd<Buff>();
                buff.Caster = defender.Entity;
                World.EndCreate(summon);
            }
        }

		public override void UnApply(Entity e)
		{
			e.Combat.DealDamage.Unregister(OnDealDamage);
		}
	}
}
