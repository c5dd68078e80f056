/*
 * When the target dies while buffed, spawns an entity from spawnTemplate at the target's location
 * and makes the target the master of a summoned monster. OnDied and UnApply both call Spawn, and
 * the spawned flag keeps one death to one spawn.
 */
using UnityEngine;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
	public class BuffSpawnSomethingWhenKilled : Buff.Part
	{
        [Persist]
        EntityTemplate spawnTemplate;

        bool spawned;

        public Entity Entity { get; private set; }

        public override void Apply(Entity e)
		{
            // Reset on each Apply so a new application can spawn again.
            spawned = false;
            e.Combat.Died.Register1(OnDied);
		}

        public override void UnApply(Entity e)
        {
            // A target already dead at unapply still spawns, unless OnDied already spawned for it,
            // so one death spawns only once.
            e.Combat.Died.Unregister(OnDied);
            if (!spawned && !Combat.IsAlive(e))
            {
                Spawn(e);
            }
        }

        void OnDied(Combat victim)
        {
            Entity victimEntity = victim.Entity;
            // Unregistered before spawning so this handler is not called again for a later Died
            // raise.
            victimEntity.Combat.Died.Unregister(OnDied);
            Spawn(victimEntity);
        }

        void Spawn(Entity e)
        {
            spawned = true;
            var summon = Buff.Entity.BeginCreate(spawnTemplate);
            if (summon.Location != null)
            {
                summon.Location.location = e.Location.location;
            }
            var creature = summon.Cmp<SummonedMonster>();
            if (creature != null)
            {
                creature.Master = e;
            }
            World.EndCreate(summon);
        }
    }
}
