/*
 * Start activity with no behaviour of its own, priority 205; it is offered only while DoNothing is
 * true.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class DoNothingDeactivatable : Activity, IActivityPriorized, IBrainStartActivity, IBrainStartActivityDeactivatable
    {
        [Persist] public bool DoNothing = true;

        public bool CanBeUsedAsStartActivity
        {
            get { return DoNothing; }
        }

        public int ActivityPriority
        {
            get { return 205; }
        }
    }
}
