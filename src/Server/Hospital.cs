using Seltalia.Shared;


namespace Seltalia.Server
{
	/// <summary>
	/// Unit standing in the HospitalBed will regenerate HP.
	/// Hospital may display in the HospitalBed that unit is healing (and not sleeping).
	/// </summary>
	[EvilRequireComponent(typeof(RoomCollection))]
	public class Hospital : IComponent, IRoom, IRoomWithEfficiency, IValidatableObject
	{
		public Entity Entity { get; private set; }


		[Description("Speedup percentage bonus of units healing in this room.")]
		[Persist]
		[Buffable]
		[Hidden]
		private float speedupPercentage;

		public float SpeedupFactor
		{
			// Converts a percentage bonus into a multiplier: 25 gives 1.25, 0 gives 1, and -50
			// gives 0.5.
			get { return speedupPercentage / 100 + 1; }
		}
	}
}
