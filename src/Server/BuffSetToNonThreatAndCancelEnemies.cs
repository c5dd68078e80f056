/*
 * Pulls the target out of all fighting and marks it as no threat while the buff holds.
 */
using Seltalia.Server;
using UnityEngine;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
	public class BuffSetToNonThreatAndCancelEnemies : Buff.Part
	{
        public Entity Entity { get; private set; }

        public override void Apply(Entity e)
		{
            var c = e.Combat;
            if (c != null)
            {
                // Both directions are cut: every Combat in the world drops this one, then this one
                // drops all of its fights.
                foreach (var enemy in World.CmpList<Combat>())
                {
                    enemy.LeaveFightWithCombat(c);
                }
                c.LeaveFightWithEveryone();

                // UnApply decrements the same key, so the two calls must stay paired.
                c.NonThreat.Increment("BuffSetToNonThreatAndCancelEnemies");
            }
        }

        public override void UnApply(Entity e)
		{
            var c = e.Combat;
            if (c != null)
            {
                c.NonThreat.Decrement("BuffSetToNonThreatAndCancelEnemies");
            }
        }
    }
}
