/*
 * Runs a scripted test as a brain activity. TestSequence performs each TestActivity in its
 * persisted actions array in order, and stops early when one is aborted. The steps share the
 * sequence's data, and any step can call Fail to clear PassTestWhenRunThrough.
 */
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class TestSequence : Activity, IActivityPerformAll, IActivityPriorized, IBrainStartActivity
    {
        [Seltalia.Shared.AllowNew]
        [Seltalia.Shared.AllowInplace()]
        [Persist]
        TestActivity[] actions;

        [Persist]
        public bool PassTestWhenRunThrough = true;

        #region IActivityPerformAll Members

        public IEnumerable<BrainInstruction> PerformAll()
        {
            foreach (TestActivity a in actions)
            {
                // Continue is passed as the abort action, so the loop checks
                // LastActivityWasAborted itself and ends the sequence.
                yield return this.Wait(a, this, Shared.BrainAbortAction.Continue);
                if (BrainData.LastActivityWasAborted)
                {
                    yield break;
                }
            }
        }

        #endregion

        #region IActivityPriorized Members

        public int ActivityPriority
        {
            get { return 0; }
        }

        #endregion
    }


    public abstract class TestActivity : ActivityData<TestSequence>, Shared.IActivityPerform
    {

        public void Fail() {
            Data.PassTestWhenRunThrough = false;
        }

        #region IActivityPerform Members

        public virtual BrainInstruction Perform()
        {


            // By default a step runs Once and then stops, so it finishes in a single Perform call.
            Once();
            return Stop();
        }

        public virtual void Once() {
        }

        #endregion
    }

    [EvilRequireComponent(typeof(TileArea))]
    public class TestMarkDigTiles : TestActivity
    {
        public override void Once()
        {
            // Queues every tile of the entity's area in the single-player DigManager.
            ManagerComponent<DigManager>.GetInstance(Shared.OwnerEn.SinglePlayer, true).AddTiles(Entity.Area.Tiles.ToList(), null);
        }
    }

    public class TestWait : TestActivity
    {
        [Persist]
        float seconds;
        public override BrainInstruction Perform()
        {
            // seconds is read before the assignment zeroes it, so with 3 the first call waits 3
            // seconds and the next call stops.
            return (seconds > 0) ? Wait(seconds + (seconds = 0)) : Stop();
        }
    }

    public class TestAssertTileDigged : TestActivity
    {

        [Persist]
        SeltaliaAsync.Evil.Tile tile;
        [Persist]
        bool isDigged = true;

        public override void Once()
        {
            if (tile.IsDigged() != isDigged) Fail();
        }

    }

    public class TestWaitForTileDigged : TestActivity
    {

        [Persist]
        SeltaliaAsync.Evil.Tile tile;

        public override BrainInstruction Perform()
        {
            if (tile.IsDigged()) return Stop();
            // Polls every 0.1 seconds until the tile is dug.
            return Wait(.1f);
        }

    }
}
