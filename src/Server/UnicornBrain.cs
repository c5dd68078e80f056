/*
 * Wanders forever: it moves to a random point of its tile area, then waits a random 6 to 12
 * seconds. It is offered as a start activity at priority 120.
 */
using System;
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
    [AllowInvalidTileArea]
    [EvilRequireComponent(typeof(Combat))]
    [EvilRequireComponent(typeof(TileArea))]
    class UnicornBrain : ActivityFightAware, IActivityPerformAll, IActivityPriorized, IBrainStartActivity
    {
        public IEnumerable<BrainInstruction> PerformAll()
        {
            while (true)
            {
                yield return MoveIfPossible(Entity.Area.Random.GetRandomPoint());
                yield return Wait(RandomUtil.NextFloat(6f, 12f));
            }
        }

        public int ActivityPriority
        {
            get { return 120; }
        }
    }
}
