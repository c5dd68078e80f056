/*
 * Spawns units through the sibling UnitSpawner on a periodic timer of interval seconds while the
 * component is enabled. Each tick first checks the sector-ownership flags and any
 * UnitSpawnerRestriction components. Only then is interval added to totalTimeActive, after which
 * NotWhenLastSpawnIsAlive can still skip the spawn while the previous group lives. With that flag,
 * the deaths of the spawned units are watched; when the whole group is dead, the timer restarts
 * and OnLastSpawnGroupDied is raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaliaAsync.Evil;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class UnitSpawnerConstantInterval : UnitSpawnerTiming, IComponentCreationCallback
    {
        [ConstantAttribute]
        [PersistAttribute]
        public SpawnRestrictionsEn SpawnRestrictions;

        /// <summary>
        /// Grows by interval on each tick that passes the sector and component restrictions,
        /// including ticks skipped because the last group is still alive.
        /// </summary>
        [PersistAttribute]
        public float totalTimeActive = 0;

        [ExpectedSceneChanged]
        [PersistAttribute]
        [Description("Spawn interval in seconds. If NotWhenLastSpawnIsAlive is set, this restarts on death of the last spawns group member.")]
        float interval = 120;

        [Hidden]
        [PersistAttribute]
        List<Entity> lastSpawns;

        public float TotalTimeActive { get { return totalTimeActive; } }

        [Flags]
        public enum SpawnRestrictionsEn
        {
            NotWhenSectorOwnerIsEnemyPlayer = 0x1,
            NotWhenSectorOwnedByAI = 0x2,
            NotWhenLastSpawnIsAlive = 0x4,
        }

        public EventRegistrar OnLastSpawnGroupDied { get { return new EventRegistrar(this, "OnLastSpawnGroupDied"); } }

        public void OnEndCreate(bool isNewCreated)
        {
            // The timer is started here only for newly created components that begin enabled.
            if (isNewCreated && Enabled)
            {
                SetSpawnerEnabled(Enabled);
            }
        }

        void OnSpawnTimer(float timeLeft, Updater.TimedEvent timedEvent)
        {
            if (!Enabled)
            {
                return;
            }

            if ((SpawnRestrictions & (SpawnRestrictionsEn.NotWhenSectorOwnerIsEnemyPlayer |SpawnRestrictionsEn.NotWhenSectorOwnedByAI)) != 0)
            {
                var sec = RegionSectors.GetSector(this.Entity.Location.Position);
                var enemyPlayer = this.Entity.Cmp<UnitSpawner>().EnemyPlayer;
                Assert(sec != null || (SpawnRestrictions & (SpawnRestrictionsEn.NotWhenSectorOwnerIsEnemyPlayer | SpawnRestrictionsEn.NotWhenSectorOwnedByAI)) == 0, 
                    "UnitSpawner {0} is not in a sector, but has component Sector-based restrictions", Entity);
                if (sec != null)
                {
                    if ((SpawnRestrictions & SpawnRestrictionsEn.NotWhenSectorOwnerIsEnemyPlayer) != 0 && sec.Owner == enemyPlayer)
                    {
                        return;
                    }

                    // A sector owner that is not human counts as AI ownership.
                    if ((SpawnRestrictions & SpawnRestrictionsEn.NotWhenSectorOwnedByAI) != 0 && !sec.Owner.IsHuman())
                    {
                        return;
                    }
                }
            }
            // Any attached restriction that currently blocks vetoes the tick before
            // totalTimeActive grows.
            var componentList = this.Entity.CmpList<UnitSpawnerRestriction>();
            if (componentList.Any(restriction => restriction.IsCurrentlyRestricted()))
            {
                return;
            }

            totalTimeActive += interval;
            if ((SpawnRestrictions & SpawnRestrictionsEn.NotWhenLastSpawnIsAlive) != 0 && lastSpawns != null)
            {
                foreach (var lastSpawn in lastSpawns)
                {
                    if (Combat.IsAlive(lastSpawn))
                    {
                        return;
                    }
                }
            }

            var spawns = this.Entity.Cmp<UnitSpawner>().Spawn();
            if ((SpawnRestrictions & SpawnRestrictionsEn.NotWhenLastSpawnIsAlive) != 0)
            {
                // spawns.First holds the units just spawned. Each unit that has a Combat reports
                // its death to SomeoneInLastSpawnsDied, which checks the whole group.
                lastSpawns = spawns.First;
                if (lastSpawns != null)
                {
                    foreach (var s in lastSpawns)
                    {
                        if (s.Combat != null)
                        {
                            s.Combat.Died.Register0(SomeoneInLastSpawnsDied);
                        }
                    }
                }
            }
        }

        void SomeoneInLastSpawnsDied()
        {
            if ((SpawnRestrictions & SpawnRestrictionsEn.NotWhenLastSpawnIsAlive) != 0 && lastSpawns != null)
            {
                if (lastSpawns.All(s => !Combat.IsAlive(s)))
                {
                    if (Enabled)
                    {
                        // Removing and re-adding the event restarts the period, so the next spawn
                        // comes a full interval after the group's last death.
                        AI.Updater.RemoveEvent(OnSpawnTimer);
                        AI.Updater.AddPeriodicEvent(OnSpawnTimer, interval);
                    }
                    OnLastSpawnGroupDied.Raise();
                }
            }
        }

        public override void SetSpawnerEnabled(bool state)
        {
            Enabled = state;

            // The event is always removed first, so enabling twice never registers the timer
            // twice.
            AI.Updater.RemoveEvent(OnSpawnTimer);
            if (state)
            {
                AI.Updater.AddPeriodicEvent(OnSpawnTimer, interval);
            }
        }
    }
}
