using System;
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using Tile = SeltaliaAsync.Evil.Tile;
namespace Seltalia.Server
{
/// <summary>
/// Instead of computing from Models like done in CostField, this costfield uses the (dynamically changing) tile field
/// and returns a cost of one for cells falling into non digged tiles. It slims down on memory usage and computation time.
/// It is mainly thought as a constant base costfield overlayed by addtional costfields.
/// </summary>
public class CostFieldTileField: IDisposable, IComponent, IComponentCreationCallback, ICostField, ICostFieldChangeable, IValidatableObject, IDebugInfo
{
	/// <summary>
	/// Borrowed from the Region on the same entity. It is null until CheckInit finds one.
	/// </summary>
	private TileFieldAccess tileField;

	public Entity Entity { get; private set; }
	public EventRegistrar<ChangeableCostFieldDirtyFn, TileBounds, ICostField> Dirty
	{
		get { return new EventRegistrar<ChangeableCostFieldDirtyFn, TileBounds, ICostField>(this, "Dirty"); }
	}
	public EventRegistrar<ChangeableCostFieldDirtyFn, TileBounds, ICostField> DirtyNoWalkable
	{
		get { return new EventRegistrar<ChangeableCostFieldDirtyFn, TileBounds, ICostField>(this, "DirtyNoWalkable"); }
	}
	
	public TileBounds Bounds
	{
		get { return new TileBounds(new Tile(tileField.MinX, tileField.MinY), new Tile(tileField.Width, tileField.Height)); }
	}

	public Int32 GetCost(NavCell cell)
	{
	    // Undug tiles return -1, so in a combined field they block the cell regardless of other
	    // members.
	    return tileField.IsDigged(cell.GetTile(new Tile(tileField.MinX, tileField.MinY))) ? 0 : -1;
	}

	public Boolean IsOpaque(NavCell cell)
	{
		return !tileField.IsDigged(cell.GetTile(new Tile(tileField.MinX, tileField.MinY)));
	}

	public byte GetHeight(NavCell cell)
	{
	  return 0;
	}

	public int _Debug_GetMemoryUsage()
	{
		return 0;
	}

	public float _Debug_GetCreationTime() { return 0; }
	
	public void CheckInit()
	{
		if (tileField != null) return;

		var region = this.Entity.Cmp<Region>();
		LoggingBase<IComponent>.Assert(region != null, "CostFieldTileField needs to be attached to a Region");
		if (region != null) tileField = region.TileField;
	}

	public void OnEndCreate(Boolean isNewCreated)
	{
		CheckInit();
		// Registers only on first creation and only when a tile field was found. Dispose
		// unregisters under the same non-null condition.
		if (isNewCreated && tileField != null) TileManager.TileDiggedStatusChanged.Register(OnTileDiggedStatusChanged);
	}

	public void Dispose()
	{
		if (tileField != null)
		{
			TileManager.TileDiggedStatusChanged.Unregister(OnTileDiggedStatusChanged);
			tileField = null;
		}
	}

	private void OnTileDiggedStatusChanged(Tile tile, bool digged)
	{
		// Events arriving before this component is initialised are dropped. Every digging change
		// raises Dirty for that single tile.
		if (this.Entity.IsInitialized(this))
		{
			Dirty.Raise(new TileBounds(tile, new Tile(1, 1)), this);
		}
	}
}
}
