/*
 * Brain activity with priority 0 that issues a single Move instruction toward the persisted
 * target's position when PerformAll runs, passing 2 as the second argument.
 */
using SeltaliaAsync.Evil;
using Seltalia.Shared;
using System.Collections.Generic;


namespace Seltalia.Server
{
    public class MoveWithStoppingDistance : Activity, IActivityPerformAll, IActivityPriorized, IBrainStartActivity
    {
        [Persist]
        private Entity target;

        #region IActivityPerformAll Members

        public IEnumerable<BrainInstruction> PerformAll()
        {
            yield return Move(target.Location.Position, 2f);
        }

        #endregion

        #region IActivityPriorized Members

        public int ActivityPriority
        {
            get { return 0; }
        }

        #endregion
    }
}
