/*
 * Hands out entity ids from a range, counting up or down, and lets callers reserve ids so the
 * counter moves past them. Every update goes through Interlocked, so concurrent callers get
 * distinct ids.
 */
using System;
using System.Threading;

namespace Seltalia.Server
{
    public class EntityIdGenerator
    {
        public int MinId;
        public int MaxId;
        int PreviousId;

        internal EntityIdGenerator(int from, int to = 0)
        {
            LoggingBase<IComponent>.Assert(from != 0, "0 is never a valid Entity ID.");
            MinId = from;
            // A zero upper bound means unbounded, toward int.MaxValue or int.MinValue.
            MaxId = (to != 0) ? to : (from > 0 ? int.MaxValue : int.MinValue);
            Reset();
        }

        public bool Upwards
        {
            get { return MaxId > MinId; }
        }

        public int CreateId()

        {
            int id;
            if (Upwards)
            {
                id = Interlocked.Increment(ref PreviousId);
            }
            else
            {
                id = Interlocked.Decrement(ref PreviousId);
            }

            // Reaching MaxId rewinds the counter to one step before MinId, so with 1..99999 the id
            // 99999 is followed by 1.
            if (id == MaxId)
            {
                // use one of the threads to cycle back to min
                // do NOT use Reset() here, since this would mean other threads might
                // accidentially get the same id because we reset away the previous updates!.
                Interlocked.CompareExchange(ref PreviousId, MinId + (Upwards ? -1 : 1), MaxId);
            }
            return id;
        }

        private void Reset()
        {
            PreviousId = (MinId + (Upwards ? -1 : 1));
        }

        public void InvalidateId(int invalidId)
        {
            if (invalidId < Math.Min(MinId, MaxId) || invalidId > Math.Max(MinId, MaxId))
                return;
            // Moves the counter onto invalidId only when it lags behind, and retries if another
            // thread changed it meanwhile.
            for (int prev = Volatile.Read(ref PreviousId); (Upwards && prev < invalidId) || (!Upwards && prev > invalidId); prev = Volatile.Read(ref PreviousId))
                if (Interlocked.CompareExchange(ref PreviousId, invalidId, prev) == prev)
                    break;
        }

        internal void _DebugResetIdGenerator()
        {
            Reset();
        }
    }

}
