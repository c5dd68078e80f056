/*
 * Component, requiring a Location, that stores one persisted, synchronized float; its setter
 * writes through ServerUtils.Set rather than assigning the field directly.
 */
using Seltalia.Shared;

namespace Seltalia.Server {
	[EvilRequireComponent(typeof(Location))]
	public class CarriedTreasure : IComponent, IValidatableObject {
		public Entity	Entity { get; private set; }

		[Persist, Synch]
		float			current;
		public float Current { get { return this.current; } set { ServerUtils.Set<float>(this, 20484, ref this.current, value); } }
	}
}
