/*
 * Exposes the synced payday time and blocked flag through static accessors backed by the last
 * awakened instance.
 */
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
    public class PaydayCounterClient : EvilBehaviour
    {
        public static PaydayCounterClient Instance;

        [SynchFrom((ushort)3002)]
        private float nextPaydayTime;
        [SynchFrom((ushort)21286)]
        private bool blocked;

        public static float NextPaydayTime
        {
            get
            {
                return Instance == null ? 0f : Instance.nextPaydayTime;
            }
        }

        /// <summary>
        /// Without an instance this reports blocked, while NextPaydayTime reports 0.
        /// </summary>
        public static bool Blocked
        {
            get
            {
                return Instance == null || Instance.blocked;
            }
        }

        protected override void EvilAwake()
        {
            base.EvilAwake();
            // A later awakened instance replaces an earlier one.
            Instance = this;
        }
    }
}
