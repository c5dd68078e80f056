/*
 * Finishes one fortify-wall job near the dungeon heart on a random timer. A movement-distance
 * field from the heart's tile is computed on the thread pool. It is rebuilt whenever the home
 * region's cost field reports dirty. OnUpgradeWallPiece waits until that field is finished, then
 * picks a random job among the five closest unfinished ones and upgrades it to the throne room's
 * tier.
 */
using Seltalia.Shared;
using static Seltalia.Shared.Updater;
using System.Linq;

namespace Seltalia.Server
{
    public class FortifyWallOverTimeManager : ManagerComponent<FortifyWallOverTimeManager>, IComponentCreationCallback 
    {
        /// <summary>
        /// Has no Persist attribute, so OnEndCreate rebuilds it on every creation, not only new
        /// ones.
        /// </summary>
        Job.CalculateMovementData distances;

        public FortifyWallOverTimeManager()
        {
        }

        public void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated)
            {
                AI.Updater.AddTimedEvent(OnUpgradeWallPiece, NextUpgradeWallTime());
                Region.GetHomeRegion(Owner).CostFieldUnitsInHomeRegion.Dirty.Register0(RebuildDistancesToHeart);
            }
            RebuildDistancesToHeart();
        }

        /// <summary>
        /// Flags the previous calculation as cancelled before replacing it with a new one.
        /// </summary>
        void RebuildDistancesToHeart()
        {
            if (distances != null)
            {
                distances.Cancel = true;
            }
            distances = new Job.CalculateMovementData(new[] { DungeonHeart.GetInstance(Owner).Entity.Location.Tile });
            SeltaliaAsync.Evil.ThreadPool.Instance.QueueAsyncExecution(distances.Run);
        }

        /// <summary>
        /// Divides the base delay by one plus the number of living monster productions in the home
        /// region, then adds jitter. Example: a base of 60 with two productions gives 20, then a
        /// random value from 18 to 22.2.
        /// </summary>
        float NextUpgradeWallTime()
        {
            var multiply = 1;
            var homeRegion = Region.GetHomeRegion(Owner);
            foreach (var monsterProduction in World.CmpList<MonsterProductionBase>(Owner))
            {
                if (monsterProduction.Combat.Alive && monsterProduction.Entity.Region == homeRegion)
                {
                    ++multiply;
                }
            }
            var baseSeconds = Constants.Instance.TimeToAutoFortifyDemonWall / multiply;
            return RandomUtil.NextFloat(baseSeconds * 0.9f, baseSeconds * 1.11f);
        }

        void OnUpgradeWallPiece(float timeLeft, TimedEvent timedEvent)
        {
            // While the distance field is still being computed, the timer tries again after 0.1
            // seconds.
            if (distances.Finished)
            {
                var throneRoom = World.CmpList<ThroneRoom>(Owner).FirstOrDefault();
                if (throneRoom != null)
                {
                    var jobManager = Entity.GetManager<JobManager>();
                    // Jobs whose tile has no distance entry sort last, with int.MaxValue.
                    var fortifyWallJobs = jobManager.GetFortifyWallJobs().Where(j => j.Stage != Job.Progress.Finished).OrderBy(j => distances.Data.TryGetValueOrDefault(((FortifyWallJob)j).WorkingTile, int.MaxValue)); ;
                    var randomSelection = fortifyWallJobs.Take(5).ToList();
                    if (randomSelection.Count > 0)
                    {
                        var job = RandomUtil.RandomItem(randomSelection);
                        ((FortifyWallJob)job).UpgradeWall(throneRoom.Tier);
                        job.Stage = Job.Progress.Finished;
                    }
                }
                // Runs even when there is no throne room, so the timer keeps going without an
                // upgrade.
                timedEvent.Interval = NextUpgradeWallTime();
            }
            else
            {
                timedEvent.Interval = 0.1f;
            }
        }
    }
}
