using System;
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using Tile = SeltaliaAsync.Evil.Tile;
namespace Seltalia.Server
{
/// <summary>
/// Internally stores costs, heights and opaques dense. User only deals with global space.
/// This is used for manually editable cost fieldsm, which also stretch over blocks but are used for manual manipulation.
/// </summary>
[RequireCanNotMove]
public class CostFieldCheap: IComponent, ICostField, ICostFieldChangeable, IValidatableObject, IDebugInfo
{
	public enum CostEn: byte {Flat, Gravel, Rough, Wall};
	/// <summary>
	/// Indexed by the CostEn value, so the two arrays must stay in the same order.
	/// </summary>
	public static Int32[] /**/  CostValues = { 0,    100,   10000, -1 };

	/// <summary>
	/// One uint per tile: 16 nav cells at 2 bits each fill exactly 32 bits.
	/// </summary>
	[Persist][Hidden][ExpectedSceneChanged]
	private uint[] /*      */ data;        	//!< The cost field. For each cell stores 2 bits, two consecutive bits form one of the above CostEn values.

	/// <summary>
	/// This is the width in tiles. Bounds derives the height as data.Length / row, so data must
	/// stay a whole number of rows.
	/// </summary>
	[Persist][Hidden][ExpectedSceneChanged]
	private int  /*        */ row;         	//!< We only know the start tile and have to be able to infer it. The SeltaLia.Tile has this info => CostField must only contain all cells of a rectangular tile set
	[Persist][ExpectedSceneChanged]
	private Tile /*        */ start;       	//!< the start tile

	/// <summary>
	/// One ulong per tile: 16 nav cells at 4 bits each fill exactly 64 bits.
	/// </summary>
	[Persist][Hidden][ExpectedSceneChanged]
	private ulong[] /*     */ heightField; 	//!< The height and opaque flag per cell. Four consecutive bits form the value. height = bits 0-2, opaque flag = bit 3

	[NonSerialized]
	float /*               */ _creationTime;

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
		get { return new TileBounds(start, new Tile(row, data.Length / row)); }
	}

	public int _Debug_GetMemoryUsage()
	{
		return (data == null ? 0 : data.Length)*4 + (heightField == null ? 0 : heightField.Length) * 8;
	}
	public float _Debug_GetCreationTime() { return _creationTime; }

	// ############## Reset methods ##############

	/// <summary>
	/// Access the internal data. Very unsafe!!
	/// </summary>
	/// <returns>the internal data</returns>
	public uint[] _EditorGetDataRef()
	{
		return data;
	}

	/// <summary>
	/// Access the internal data. Very unsafe!!
	/// </summary>
	/// <returns>the internal data</returns>
	public ulong[] _EditorGetHeightRef()
	{
		return heightField;
	}

	/// <summary>
	/// Resets the costfield to fit the tile field.
	/// </summary>
	/// <param name="tf"></param>
	public void ResetFromTileField(TileFieldAccess tf)
	{
		var watch = new System.Diagnostics.Stopwatch();
		watch.Start();
		var tileField = tf.internalData;

		row = tileField.Width;
		data = new UInt32[tileField.Width * tileField.Height];
		heightField = new UInt64[tileField.Width * tileField.Height];
		start = new Tile(tileField.MinX, tileField.MinY);

		for (int z = 0; z < tileField.Height; ++z)
		{
			for (int x = 0; x < tileField.Width; ++x)
			{
				var tile = new Tile(x + tileField.MinX, z + tileField.MinY);
				// The arrays start as all zero, which is Flat. Only tiles that are invalid or
				// whose wall type is not 1 are turned into Wall.
				if (!tile.IsValid(tileField) || (byte)tileField.GetValue(tile, AsyncTileFieldData.WALLTYPE) != 1) SetDiggedNoDirtyEvent(tile, false);
			}
		}
		_creationTime += (float)watch.Elapsed.TotalSeconds;
		if (World.Instance != null) Dirty.Raise(Bounds, this); // need NotNull check as PlayMaker starts TileManager before going through the Domains
	}

	public void SetDigged(Tile t, bool digged)
	{
		if (SetDiggedNoDirtyEvent(t, digged)) Dirty.Raise(new TileBounds(t, new Tile(1, 1)), this);
	}

	/// <summary>
	/// Sets all 16 nav cells of the tile. Returns true only if at least one cell changed, so
	/// callers raise no event for no-op edits.
	/// </summary>
	private bool SetDiggedNoDirtyEvent(Tile t, bool digged)
	{
		if (!Bounds.Contains(t)) return false;

		var changed = false;
		for (int nav = 0; nav < 16; ++nav)
		{
			var navcell = new NavCell(start, t, nav);
			var cost = digged ? CostEn.Flat : CostEn.Wall;
			if (!changed && GetCostAsEnum(navcell) != cost) changed = true;
			SetCost(navcell, cost);
		}

		return changed;
	}

	public void ResetBlank(Tile start, Tile size)
	{
		this.start = start;
		row = size.X;
		var height = size.Z;

		data = new UInt32[row * height];
		heightField = new UInt64[row * height];
	}

	/// <summary>
	/// Rebuilds the field by sampling each nav cell at its centre. Each tile is 3 units wide and
	/// each nav cell 0.75, so x=1 and i=5 sample at x 4.125.
	/// </summary>
	public void ResetFromScan(Tile start, Tile size, Func<Pos, Boolean> isWalkable, Func<Pos, CostEn?> getCost, Func<Pos, Boolean> isOccluding, Func<Pos, byte> getHeight)
	{
		var watch = new System.Diagnostics.Stopwatch();
		watch.Start();
		ResetBlank(start, size);

		var endX = size.Z;
		var endZ = start.Z + endX;
		for (var z = start.Z; z < endZ; ++z)
		{
			for (var x = start.X; x < start.X + row; ++x)
			{
				for (var i = 0; i < NavCell.PER_TILE * NavCell.PER_TILE; ++i)
				{
					var pos = new Pos(x * Tile.SIZE + (i % NavCell.PER_TILE * Tile.SIZE / NavCell.PER_TILE) + Tile.SIZE / 8f,
										 z * Tile.SIZE + (i / NavCell.PER_TILE * Tile.SIZE / NavCell.PER_TILE) + Tile.SIZE / 8f);

					var w				= isWalkable(pos);
					var cell			= new NavCell(start, new Tile(x, z), i);
					SetOpaque(cell, isOccluding(pos));
					SetHeight(cell, getHeight(pos));

					// A blocked cell turns its Flat neighbours into Gravel, adding a cost margin
					// around walls. Only Flat cells are upgraded.
					if (!w)
					{
						SetCost(cell, CostEn.Wall);

						NavCell neighbour;
						if (cell.TryGetNeighbour( 0,  1, row, endX, out neighbour) && GetCostAsEnum(neighbour) == CostEn.Flat) SetCost(neighbour, CostEn.Gravel);
						if (cell.TryGetNeighbour( 1,  0, row, endX, out neighbour) && GetCostAsEnum(neighbour) == CostEn.Flat) SetCost(neighbour, CostEn.Gravel);
						if (cell.TryGetNeighbour( 0, -1, row, endX, out neighbour) && GetCostAsEnum(neighbour) == CostEn.Flat) SetCost(neighbour, CostEn.Gravel);
						if (cell.TryGetNeighbour(-1,  0, row, endX, out neighbour) && GetCostAsEnum(neighbour) == CostEn.Flat) SetCost(neighbour, CostEn.Gravel);
					}

					// The explicit cost is applied last, so it overrides both the Wall and the
					// Gravel set above.
					if (getCost != null)
					{
						var cost = getCost(pos);
						if (cost != null) SetCost(cell, cost.Value);
					}
				}
			}
		}
		_creationTime += (Single)watch.Elapsed.TotalSeconds;
	}

	/// <summary>
	/// 0 maps to Flat, up to 100 to Gravel, and anything else to Rough. Wall is only reachable
	/// through the CostEn overload or SetBlocked.
	/// </summary>
	public void SetCost(NavCell cell, Int32 cost)
	{
		CostEn val = CostEn.Rough;
		if (cost == 0)           val = CostEn.Flat;
		else if (cost <= 100) val = CostEn.Gravel;
		SetCost(cell, val);
	}

	public void SetBlocked(NavCell cell)
	{
		SetCost(cell, CostEn.Wall);
	}

	private void SetCost(NavCell cell, CostEn cost)
	{
		var tileIdx = cell.GetTileIndex(row);
		// Writes outside the field are silently ignored.
		if (tileIdx < 0 || tileIdx >= data.Length) return;

		var subIdx = cell.SubTileIndex * 2;
		var val    = data[tileIdx];

		// Example: sub-cell 3 uses bits 6 and 7, so the mask is 0xC0.
		var mask   = (UInt32)(1 << subIdx | 1 << (subIdx + 1));
		val        &= ~mask;
		val        |= ((UInt32)cost) << (subIdx);

		data[tileIdx] = val;
	}

	public Int32 GetCost(NavCell cell)
	{
		// There is no range check here, unlike GetCostAsEnum, so the cell must lie inside Bounds.
		return CostValues[data[cell.GetTileIndex(row)] >> cell.SubTileIndex * 2 & 3];
	}

	private CostEn GetCostAsEnum(NavCell cell)
	{
		var tileIdx = cell.GetTileIndex(row);
		// Cells outside the field read as Wall.
		if (tileIdx < 0 || tileIdx >= data.Length) return CostEn.Wall;

		var subIdx = cell.SubTileIndex * 2;
		return (CostEn)((byte)(data[tileIdx] >> subIdx & 3));
	}

	public bool IsWalkable(NavCell cell)
	{
		var cost = GetCostAsEnum(cell);
		return cost != CostEn.Wall;
	}

	private void SetOpaque(NavCell cell, bool opaque)
	{
		var tileIdx = cell.GetTileIndex(row);
		LoggingBase<IComponent>.Assert(tileIdx >= 0 && tileIdx < data.Length);
		if (tileIdx < 0 || tileIdx >= data.Length) return;

		var subIdx   = cell.SubTileIndex * 4;
		var val      = heightField[tileIdx];

		// Only bit 3 of the nibble is touched, so the height bits are kept.
		var mask     = (UInt64)(0x8) << subIdx;
		if (opaque) val |= mask;
		else val &= ~mask;

		heightField[tileIdx] = val;
	}

	public bool IsOpaque(NavCell cell)
	{
		return (heightField[cell.GetTileIndex(row)] >> cell.SubTileIndex * 4 & (ulong)0x8) != 0;
	}

	private void SetHeight(NavCell cell, byte height)
	{
		LoggingBase<IComponent>.Assert(height <= 7);
		var tileIdx = cell.GetTileIndex(row);
		LoggingBase<IComponent>.Assert(tileIdx >= 0 && tileIdx < data.Length);
		if (tileIdx < 0 || tileIdx >= data.Length) return;

		var subIdx = cell.SubTileIndex * 4;
		var val    = heightField[tileIdx];

		// Only bits 0-2 are replaced, so the opaque flag is kept. Heights above 7 would spill into
		// that flag.
		var mask   = (UInt64)0x7 << subIdx;
		val        &= ~mask;
		val        |= ((UInt64)height) << (subIdx);

		heightField[tileIdx] = val;
	}

	public byte GetHeight(NavCell cell)
	{
		return (byte)(heightField[cell.GetTileIndex(row)] >> cell.SubTileIndex * 4 & 0x7);
	}

	public void CheckInit() { }
}
}
