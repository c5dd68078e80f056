/*
 * Keeps an AI-owned flag pole stocked with guards. spawnTemplates is the pool of guards still to
 * spawn: on first creation an AI non-neutral owner spawns the whole pool at once, each spawn
 * removes its template, and a guard's death puts its template back and starts a respawn timer.
 * Spawned guards join the pole's Guarded component and a Raid owned like the pole. Respawn spawns
 * one guard per timer expiry unless the pole is being captured, then rearms while templates
 * remain. An owner change drops the raid and re-evaluates the timer for the new owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
    [EvilRequireComponent(typeof (Guarded.IGuardedReciver))]
    [EvilRequireComponent(typeof (Location))]
    public class FlagPoleGuardSpawner : IComponent, IComponentCreationCallback
    {
        [Hidden]
        [Description("Raid with all living guards spawned by this template")]
        [Persist]
        private Raid raid;

        [Hidden]
        [Persist]
        private bool spawnCountdownActive;

        [Persist]
        [Description("Templates to be spawned by this guard spawner")]
        private List<EntityTemplate> spawnTemplates = new List<EntityTemplate>();

        public Entity Entity { get; private set; }

        public void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated)
            {
                Entity.OnOwnerChanged.Register(OnOwnerChanged);

                if (Entity.Owner.IsAINonNeutral())
                {
                    // Each SpawnOne call removes one entry, so this loop ends once every template,
                    // null ones included, has been consumed.
                    while (spawnTemplates.Count > 0)
                        SpawnOne();
                }
            }
        }

        private Raid GetValidRaid()
        {
            // Creates a fresh Raid entity with the pole's current owner when none is valid, e.g.
            // on the first spawn or after OnOwnerChanged cleared the field.
            if (!raid.IsValid())
            {
                var raidEntity = World.BeginCreate(typeof(Raid));
                raidEntity.Owner = Entity.Owner;
                raid = raidEntity.Cmp<Raid>();
                World.EndCreate(raid.Entity);
            }

            return raid;
        }

        private void SpawnOne()
        {
            LoggingBase<IComponent>.Assert(this, Entity.Owner.IsAINonNeutral(), "Flagpole spawner owned by {0}, which is not an AI, is asked to spawn. The countdown isn't supposed to be running though!", Entity.Owner);
            
            int i = RandomUtil.Next(0, spawnTemplates.Count);
            var tmp = spawnTemplates[i];
            spawnTemplates.RemoveAt(i);

            // A null entry spawns nothing, but it has already been taken out of the pool.
            if (tmp == null)
                return; // supposedly a destroyed guard, ignore spawn

            var entity = Entity.BeginCreate(tmp);
            var member = entity.CmpOrAdd<RaidMember>();

            var guardCbt = entity.Cmp<Combat>();
            if (guardCbt != null)
                guardCbt.Died.Register1(SpawnDied);
            
            var guardPos = entity.Location;
            if (guardPos != null)
            {
                // The guard is placed on a free spot near the pole and given a random heading.
                guardPos.Position = ServerUtils.GetFreeSpot(
                        ArcSlice.FromCircle(1, 4), Entity.Owner, 
                        new PosHead(Entity.Location.Position, Heading.Identity));
                guardPos.Heading = RandomUtil.Heading();
            }
            
            // Guarded.AddGuard asserts the guard is alive, so registration comes only after
            // EndCreate has finished the entity.
            World.EndCreate(entity);

            if (guardCbt != null)
                Entity.CmpOrAdd<Guarded>().AddGuard(guardCbt);
            GetValidRaid().AddMember(member);

            LoggingBase<IComponent>.Assert(this, raid.Entity.Owner == entity.Owner, "Raid vs. FlagPoleGuardSpawner owner mismatch. Did the owner of the guard spawner ");
        }

        private void SpawnDied(Combat victim)
        {
            // The dead guard's template returns to the pool so a replacement can be spawned later.
            spawnTemplates.Add(victim.Entity.Template);
            ConsiderStartRespawnTimer();
        }

        private void ConsiderStartRespawnTimer()
        {
            // The timer starts only for AI non-neutral owners, never while one is already pending,
            // and only when something is left to spawn.
            if (Entity.Owner.IsAINonNeutral() && !spawnCountdownActive && spawnTemplates.Count > 0)
            {
                AI.Updater.AddTimedEvent(Respawn, Constants.Instance.flagPoleGuardRespawnTimer, this);
                spawnCountdownActive = true;
            }

        }

        private void Respawn(float timeLeft, Updater.TimedEvent timedEvent)
        {
            LoggingBase<IComponent>.Assert(this, spawnCountdownActive, "Logic fail: !spawnCountdownActive");
            spawnCountdownActive = false;
            LoggingBase<IComponent>.Assert(this, spawnTemplates.Count > 0, "Logic fail: spawnTemplates.Count==0");

            var fp = Entity.Cmp<FlagPole>();
            // While the pole is being captured the spawn is skipped, but the template stays in the
            // pool and the timer is rearmed below.
            if (fp != null && !fp.IsBeingCaptured)
                SpawnOne();

            ConsiderStartRespawnTimer();
        }


        private void OnOwnerChanged(Entity entity, OwnerEn oldOwner)
        {
            LoggingBase<IComponent>.Assert(this, raid == null || raid.Members.All(m => !m.IsValid() || m.Entity.Combat == null || m.Entity.Combat.IsDead()), "Changing an owner while auto-guards are still alive is not supported");
            // Clearing raid makes GetValidRaid create a raid with the new owner on the next spawn;
            // a pending respawn from the old owner is cancelled before the timer is re-evaluated.
            raid = null;
            if (spawnCountdownActive)
            {
                AI.Updater.RemoveEvent(Respawn);
                spawnCountdownActive = false;
            }
            ConsiderStartRespawnTimer();
        }
    }
}
