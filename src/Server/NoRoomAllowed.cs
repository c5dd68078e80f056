using System;
using Seltalia.Shared;


namespace Seltalia.Server
{
	/// <summary>
	/// No room component is allowed in a tile where this component exists.
	/// </summary>
	public class NoRoomAllowed : IComponent, IRoom, IValidatableObject
	{
		public Entity Entity { get; private set; }

		/// <summary>
		/// If this is set jobs to fortify this tile will never be issued.
		/// </summary>
		[Persist]
		public bool NoFortifyJobsAllowed;

		/// <summary>
		/// Objects may not be dropped here
		/// </summary>
		[Persist]
		public bool NoDropAllowed;
	}

	/// <summary>
	/// Destroys NoRoomAllowed Component of tile it was disposed.
	/// </summary>
	[EvilRequireComponent(typeof(Location))]
	public class DestroyContainingNoRoomAllowedWhenDestroyed : IDisposable, IComponent, IValidatableObject
	{
		public Entity Entity { get; private set; }

		public void Dispose()
		{
			// Destroys the NoRoomAllowed found on this entity's tile when this component is
			// disposed.
			var nora = Room.Get<NoRoomAllowed>(Entity.Location.Tile);
			World.Destroy(nora);
		}
	}
}
