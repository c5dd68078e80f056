using System;

namespace Seltalia.Shared
{
    public partial class Updater
    {
        /// <summary>
        /// True when the event was added for this Action, i.e. its callback is the Action's
        /// SimpleActionWrapper.
        /// </summary>
        private static bool IsSimpleCallbackToAction(TimedEvent timedEvent, Action callback)
        {
            if (timedEvent == null || timedEvent.Callback == null)
                return false;
            var wrapper = timedEvent.Callback.Target as SimpleActionWrapper;
            return wrapper != null && wrapper.action == callback;
        }

        public void RemoveEvent(TimedCallback callback)
        {
            // The running event is stopped from re-enqueueing instead of being removed.
            if (currentTimedEvent != null && currentTimedEvent.Callback == callback)
            {
                currentTimedEvent.Interval = 0;
                return;
            }

            // Only the first match is removed, as in RemoveEvent(Action).
            if (timedEvents.RemoveFirstWhere(kv => kv.Value.Callback == callback))
                return;

            for (int i = 0; i < nextFrame.Count; i++)
            {
                if (nextFrame[i] != null && nextFrame[i].Callback == callback)
                {
                    nextFrame[i] = null;
                    return;
                }
            }

            for (int i = 0; i < oldNextFrame.Count; i++)
            {
                if (oldNextFrame[i] != null && oldNextFrame[i].Callback == callback)
                {
                    oldNextFrame[i] = null;
                    return;
                }
            }
        }
    }
}
