/*
 * Kills or destroys a stationary entity once the sector under it passes to the owner held in
 * sectorOwner, which defaults to SinglePlayer. A newly created entity subscribes to its sector's
 * OwnerChanged and checks the current owner at once, so an entity placed in a sector that already
 * matches is removed immediately. Dispose removes the subscription.
 */
using System;
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class DestroyOnSectorOwner :
		IDisposable,
		IComponent,
		IComponentCreationCallback,
		IValidatableObject
	{
		public Entity Entity { get; private set; }

		[NoPersist]
		Sector sector;

		[Persist, Description("Destroy/Kill this entity if the sector he is in gets set to this player.")]
		OwnerEn sectorOwner = OwnerEn.SinglePlayer;
				
		public void OnEndCreate(bool isNewCreated)
		{
			var loc = Entity.Location;
			LoggingBase<IComponent>.Assert(this, loc != null && loc.CanNotMove, "DestroyOnSectorOwner is only supported for components that have a Location and has CanNotMove enabled.");
			
			sector = RegionSectors.GetSector(Entity.Location.Position);
			
			if (isNewCreated && sector != null)
			{
				sector.OwnerChanged += SectorOwnerChanged;
				SectorOwnerChanged(sector, sector.Owner);
			}
		}

		public void Dispose()
		{
			if (sector != null)
			{
				sector.OwnerChanged -= SectorOwnerChanged;
			}
		}

		void SectorOwnerChanged(Sector sector, OwnerEn newOwner)
		{
			if (newOwner == sectorOwner)
			{
				// Entities with a Combat component go through Combat.Kill; entities without one
				// are destroyed outright.
				if (Entity.Combat != null)
					Entity.Combat.Kill();
				else
					World.Destroy(this);
			}
		}
	}
}
