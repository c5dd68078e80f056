/*
 * Abstract base whose subclasses report whether spawning is blocked right now; it requires a
 * UnitSpawnerConstantInterval on the same entity.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
		[EvilRequireComponent(typeof(UnitSpawnerConstantInterval))]
		public abstract class UnitSpawnerRestriction : Logging, IComponent
		{
			public Entity Entity { get; private set; }

			public abstract bool IsCurrentlyRestricted();
		}
}
