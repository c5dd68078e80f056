/*
 * Picks, once at creation, the entity of the first UnitType that matches `unitType`, and keeps it
 * persisted as the target. It then loops forever, waiting 3 seconds and following the target at
 * `distanceToTarget` if the target is still valid. With no match, it only waits.
 */
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
    /// <summary>
    /// Brain that looks for a specific unit type and than starts to follow it
    /// </summary>
    public class FollowSpecificUnitBrain : ActivityFightAware, IActivityPerformAll, IActivityPriorized, IBrainStartActivity
    {
        [Persist] string unitType;

        [Persist, Hidden] Entity target;

        [Persist] float distanceToTarget = 3;

        public override void OnEndCreate(bool isNewCreated)
        {
            base.OnEndCreate(isNewCreated);
            if (isNewCreated)
                target = FindTarget();
        }

        private Entity FindTarget()
        {
            // Returns the first match found in CmpList order; later matches are ignored.
            foreach (var type in World.CmpList<UnitType>())
            {
                if (type.HasType(unitType))
                    return type.Entity;
            }

            return null;
        }

        public IEnumerable<BrainInstruction> PerformAll()
        {
            while (true)
            {
                yield return Wait(3);

                // The location is checked as well as validity, because Follow needs a location.
                if(target.IsValid() && target.Location != null)
                    yield return Follow(target.Location, distanceToTarget);
            }
        }

        public int ActivityPriority
        {
            get { return 30; }
        }
    }
}
