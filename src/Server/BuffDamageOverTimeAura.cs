using Seltalia.Server;
using UnityEngine;
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using System.Collections.Generic;

namespace Seltalia.Server
{
    /// <summary>
    /// when applied, loops through all the targets and adds the DamageOverTime.
    /// When target leaves combat we remove it, when he comes back in we add it.
    /// When this buff ends we remove the effect from all affected targets
    /// </summary>
    public class BuffDamageOverTimeAura : Buff.Part
    {
        [Persist]
        Damage damage;

        [Hidden]
        [Persist]
        List<Combat> affectedEnemies = new List<Combat>();

        public Entity Entity { get; private set; }

        public override void Apply(Entity e)
        {
            CloseCombatTracker tracker = e == null ? null : e.Cmp<CloseCombatTracker>();
            if (!tracker.IsValid())
            {
                return;
            }
            // Enemies already in close combat get the damage now; the tracker events keep the set
            // current afterwards.
            foreach (Combat c in e.Combat.CloseCombatEnemies)
            {
                AddDot(c);
            }
            tracker.OnEnterCloseCombat.Register(AddDot);
            tracker.OnLeftCloseCombat.Register(RemoveDot);
        }

        public override void UnApply(Entity e)
        {
            // Every affected enemy loses the damage on unapply, so the buff cannot leave damage
            // behind.
            foreach (Combat c in affectedEnemies)
            {
                c.RemoveDamageOverTime(damage, null);
            }
            affectedEnemies.Clear();

            CloseCombatTracker tracker = e == null ? null : e.Cmp<CloseCombatTracker>();
            if (!tracker.IsValid())
            {
                return;
            }
            tracker.OnEnterCloseCombat.Unregister(AddDot);
            tracker.OnLeftCloseCombat.Unregister(RemoveDot);
        }

        void AddDot(Combat c)
        {
            // Only enemies of the caster are tracked, so RemoveDot ignores allies that were never
            // added.
            if (Combat.AreEnemies(Buff.Caster, c.Entity))
            {
                c.AddDamageOverTime(damage, null);
                affectedEnemies.Add(c);
            }
        }

        void RemoveDot(Combat c)
        {
            if (affectedEnemies.Remove(c))
            {
                c.RemoveDamageOverTime(damage, null);
            }
        }
    }
}
