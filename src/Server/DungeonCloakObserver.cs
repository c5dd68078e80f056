/*
 * Announces each newly created observer through a static event and reports the tile its entity
 * occupies, which DungeonCloak uses as a flood origin.
 */
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using System;

namespace Seltalia.Server
{
	/// Marks an entity whose position reveals the connected dug tiles in DungeonCloak
	[EvilRequireComponent(typeof(Location))]
	public class DungeonCloakObserver : IComponent, IComponentCreationCallback, IValidatableObject
	{
		public Entity Entity { get; private set; }

		public static EventRegistrar<Action<DungeonCloakObserver>, DungeonCloakObserver> DungeonCloakObserverCreated
		{
			get
			{
				// Passes null as the owner, to match the static property.
				return new EventRegistrar<Action<DungeonCloakObserver>, DungeonCloakObserver>(null, "DungeonCloakObserverCreated");
			}
		}

		public void OnEndCreate(bool isNewCreated)
		{
			if (isNewCreated)
			{
				DungeonCloakObserver.DungeonCloakObserverCreated.Raise(this);
			}
		}

		public virtual Tile GetTilePos()
		{
			// Falls back from the location's position to the area's sample tile, and then to
			// Tile.Invalid when the entity has neither.
			Location location = this.Entity.Location;
			if (location != null)
			{
				return location.Position.ToTile();
			}
			TileArea area = this.Entity.Area;
			if (area != null)
			{
				return area.SampleTile;
			}
			return Tile.Invalid;
		}
	}
}
