using Seltalia.Shared;

namespace Seltalia.Server
{
	/// <summary>
	/// Marks an entity a worker can carry, and remembers which worker carries it.
	/// </summary>
	public class WorkerCollectible : IComponent, IValidatableObject
	{
		[Persist, AllowNull, Hidden]
		private Entity carriedBy;

		public Entity Entity { get; private set; }

		public Entity CarriedBy
		{
			get { return carriedBy; }
			set { carriedBy = value; }
		}
	}
}
