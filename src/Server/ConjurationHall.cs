/*
 * Room component exposing its buffable speedup percentage as a speed multiplier.
 */
using Seltalia.Shared;

namespace Seltalia.Server 
{
    [EvilRequireComponent(typeof(RoomCollection))]
    public class ConjurationHall : IComponent, IRoom
	{	

        [Persist]
        [Buffable]
        [Hidden]
        [Description("Speedup percentage bonus of units relaxing in this room.")]
        private float speedupPercentage;

		public Entity Entity {	get; private set; }

        public float SpeedupFactor
        {
            // For example, 50 becomes 50/100 + 1 = 1.5, and a buff of -20 gives 0.8.
            get { return speedupPercentage / 100 + 1; }
        }
    }
}
