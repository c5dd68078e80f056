/*
 * Makes TimeCounter's start, stop, counter and update calls run one at a time when several threads
 * use the same counter.
 */
using Seltalia.Shared;
using Debug = UnityEngine.Debug;

namespace Seltalia.Internal.Shared
{
    public class AsyncTimeCounter : TimeCounter
    {
        public AsyncTimeCounter(ProfilerType type, string name) : base(type, name)
        {
        }

        public override void Start(string key)
        {
            // All four overrides lock the instance itself, so a Start on one thread waits while
            // another thread is inside Update.
            lock (this)
            {
                base.Start(key);
            }
        }

        public override void Stop(string key)
        {
            lock (this)
            {
                base.Stop(key);
            }
        }

        public override void AddCounter(string key, long value)
        {
            lock (this)
            {
                base.AddCounter(key, value);
            }
        }

        public override DebugCounter.CounterSendInfo Update(int currentSampleNr, bool skipUnity = false)
        {
            lock (this)
            {
                // The lock stays held until base.Update returns.
                return base.Update(currentSampleNr, skipUnity);
            }
        }
    }
}
