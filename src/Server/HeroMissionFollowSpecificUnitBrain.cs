/*
 * Drives a hero following the mission's target unit. Each round it follows the target at the
 * mission's DistanceToTarget when one exists. It then always waits 3.17 seconds before looking up
 * the target again.
 */
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class HeroMissionFollowSpecificUnitBrain : HeroMissionActivity<HeroMissionFollowSpecificUnit>, IActivityPerformAll
    {
        public IEnumerable<BrainInstruction> PerformAll()
        {
            while (true)
            {
                Entity target = Mission.GetTarget();
                if (target.IsValid())
                {
                    // GetTarget is called again here, but it returns the cached valid target, so
                    // this is the same entity checked above.
                    yield return Follow(Mission.GetTarget().Location, Mission.DistanceToTarget);
                }
                yield return Wait(3.17f);
            }
        }
    }
}
