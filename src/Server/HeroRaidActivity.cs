/*
 * Top-level hero brain that runs whatever activity the raid's mission calls for. Each round it
 * finds this hero's raid and the raid's HeroMission, then waits on that mission's brain activity
 * component on this hero. A hero with no raid gets a do-nothing brain instead. After each inner
 * activity ends it pauses 2 seconds and resolves the mission again, so a changed mission is picked
 * up.
 */
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
    [EvilRequireComponent(typeof(Combat))]
    public class HeroRaidActivity : Activity, IActivityPerformAll, IActivityPriorized, IBrainStartActivity
    {
        public IEnumerable<BrainInstruction> PerformAll()
        {
            while (true)
            {
                var raidMember = Entity.Cmp<RaidMember>();
                Raid raid = raidMember == null ? null : raidMember.Raid;
                // CmpOrAdd means a raid always has a HeroMission, so mission is null only when the
                // hero has no raid.
                HeroMission mission = raid == null ? null : raid.Entity.CmpOrAdd<HeroMission>();

                if (mission != null)
                {
                    // Adds the mission's activity type to this hero when missing; the cast assumes
                    // that type derives from Activity.
                    yield return Wait((Activity) Entity.CmpOrAdd(mission.BrainActivityType));
                }
                else
                {
                    yield return Wait((Activity) Entity.CmpOrAdd<HeroMissionBrainDoNothing>());
                }

                yield return Wait(2);
            }
        }

        /// <summary>
        /// Fixed priority of 100 for this start activity.
        /// </summary>
        public int ActivityPriority { get { return 100; }}
    }
}
