/*
 * Lets performance tests observe serialization. Calling OnSerialize or OnDeserialize invokes
 * whichever static callback a test has assigned, and does nothing when none is set.
 */
using System.Diagnostics;

namespace Assets.Code.Utils.UnityEditor
{
    public class PerformanceTestHooks
    {
        public delegate void Callback();
        public static Callback OnSerializeCallback;
        public static Callback OnDeserializeCallback;

        /// <summary>
        /// Calls to this method are removed from the callers' compiled code unless the
        /// PERFORMANCE_TEST symbol is defined, so other builds skip even the null check.
        /// </summary>
        [Conditional("PERFORMANCE_TEST")]
        public static void OnSerialize()
        {
            if (OnSerializeCallback != null)
            {
                OnSerializeCallback();
            }
        }

        [Conditional("PERFORMANCE_TEST")]
        public static void OnDeserialize()
        {
            if (OnDeserializeCallback != null)
            {
                OnDeserializeCallback();
            }
        }
    }
}
