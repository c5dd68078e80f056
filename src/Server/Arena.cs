/*
 * Exposes this room's stored, buffable speedup percentage as a multiplier.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    [EvilRequireComponent(typeof(RoomCollection))]
    public class Arena : IComponent, IRoom
    {
        [Persist]
        [Buffable]
        [Description("Speedup percentage bonus of units relaxing in this room.")]
        [Hidden]
        private float speedupPercentage;

        public Entity Entity { get; private set; }

        public float SpeedupFactor
        {
            // Turns a percentage into a multiplier: 25 gives 25/100 + 1 = 1.25, and 0 gives 1,
            // which means no change.
            get { return speedupPercentage / 100 + 1; }
        }
    }
}
