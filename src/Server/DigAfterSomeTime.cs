/*
 * Brain activity that waits three seconds, queues its persisted tile in the single-player
 * DigManager, then waits two more seconds before finishing.
 */
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using System.Collections.Generic;

namespace Seltalia.Server
{
    public class DigAfterSomeTime : Activity, IActivityPerformAll
    {
        [Persist]
        Tile tile;
        [Persist]
        Entity bratling;

        #region IActivityPerformAll Members

        public IEnumerable<BrainInstruction> PerformAll()
        {
            yield return Wait(3f);
            ManagerComponent<DigManager>.GetInstance(OwnerEn.SinglePlayer, true).AddTile(tile);
            yield return Wait(2f);
        }

        #endregion
    }
}
