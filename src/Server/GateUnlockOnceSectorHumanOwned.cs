namespace Seltalia.Server {
  using System;
  using System.Linq;

  using Seltalia.Shared;

  [EvilRequireComponent(typeof(Gate))]
  [EvilRequireComponent(typeof(Location))]
  [Description("Once the sector where this Gate is located is owned by a human player, the gate is unlocked")]
  public class GateUnlockOnceSectorHumanOwned : IDisposable, IComponent, IComponentCreationCallback, IValidatableObject {

    [NonSerialized]
    [Hidden]
    Seltalia.Shared.Sector sector;

    public Entity Entity { get; private set; }

    /// <summary>
    /// Called when an Entity gets created using Create
    /// </summary>
    /// <param name="isNewCreated">True if the entity is new and not loaded from savegame. Init method of components are only called for new entities</param>
    public void OnEndCreate(bool isNewCreated)
    {
      // The sector is looked up on every creation, loaded or new, so Dispose can always
      // unsubscribe from the sector it holds.
      this.sector = RegionSectors.GetSector(this.Entity.Location.Position, false);
      Logging.Assert(this, sector != null, "GateUnlockWhenSectorOwnedByHuman '{0}' is not in a sector", this.Entity);

      if (sector == null)
      return;

      // Only new gates subscribe; the sector saves its handlers, so a loaded gate still unlocks
      // on a later owner change.
      if (isNewCreated)
      {
        // A sector already held by a human unlocks at once and never subscribes.
        if (sector.Owner.IsHuman())
          this.Entity.Cmp<Gate>().Locked = LockedEn.Unlocked;
        else
          sector.OwnerChanged += this.sector_OwnerChanged;
      }
    }


    void sector_OwnerChanged(Sector sector, OwnerEn newOwner)
    {
      if (sector.Owner.IsHuman())
      {
        this.Entity.Cmp<Gate>().Locked = LockedEn.Unlocked;
        // Unsubscribing after the first human takeover makes the unlock one-shot; the gate is not
        // relocked if the sector is lost again.
        sector.OwnerChanged -= this.sector_OwnerChanged;
      }
    }

    public void Dispose()
    {
      if (this.sector != null)
        this.sector.OwnerChanged -= this.sector_OwnerChanged;
    }

  }

}
