using System;
using System.Collections.Generic;
using System.IO;
using Seltalia.Shared;
using Tile = SeltaliaAsync.Evil.Tile;
namespace Seltalia.Server
{
/// <summary>
/// Merges several cost fields into one combined. This is mainly used for server side pathfinding.
/// </summary>
public class CostFieldCombined: IComponent, IComponentCreationCallback, ICostField, ICostFieldChangeable, ICostFieldLockedChangeable, ICostFieldHeightChangeable, IValidatableObject, IDebugInfo
{
	/// <summary>
	/// The member fields are merged in list order. Entries that become null are dropped in
	/// CheckInit and skipped in UpdateFieldData.
	/// </summary>
	[Persist]
	List<ICostField> /**/ costFields = new List<ICostField>(); 	//!< The data structure which is used to merge the cost fields
	[Persist][HideInScene]
	Tile /*          */ size;       	//!< The size of the final cost field, used to optimize the computation by discarding invisible fields
	[Persist][HideInScene]
	Tile /*          */ start;      	//!< The start of the final cost field, used to optimize the computation by discarding invisible fields

	/// <summary>
	/// Holds 16 nav cells per tile, indexed by NavCell.GetTotalIndex(size.X). A size of 10x5 tiles
	/// gives 800 entries. -1 means blocked, and any other value is the sum of the member costs.
	/// </summary>
	int[] /*         */ data;       	//!< The merged cost field 
	/// <summary>
	/// Packs two cells per byte: an even index uses the low nibble and an odd index the high
	/// nibble. A size of 10x5 tiles gives 400 bytes.
	/// </summary>
	byte[] /*        */ heightField;	//!< The merged height and opaque flag per cell, where the height is bits 0-2 and the opaque flag is bit 3
	[NonSerialized]
	float /*         */ _creationTime;

	public Entity Entity { get; private set; }

	/// <summary>
	/// Access the internal data. Very unsafe!!
	/// </summary>
	/// <returns>the internal data</returns>
	public int[] _GetDataDirectAccess() { return data; }

	public TileBounds Bounds
	{
		get { return new TileBounds(start, size); }
	}

	public EventRegistrar<ChangeableCostFieldDirtyFn, TileBounds, ICostField> Dirty
	{
		get { return new EventRegistrar<ChangeableCostFieldDirtyFn, TileBounds, ICostField>(this, "Dirty"); }
	}

	public EventRegistrar<ChangeableCostFieldDirtyFn, TileBounds, ICostField> DirtyNoWalkable
	{
		get { return new EventRegistrar<ChangeableCostFieldDirtyFn, TileBounds, ICostField>(this, "DirtyNoWalkable"); }
	}

	public EventRegistrar<ChangeableCostFieldDirtyFn, TileBounds, ICostField> DirtyHeight
	{
		get { return new EventRegistrar<ChangeableCostFieldDirtyFn, TileBounds, ICostField>(this, "DirtyHeight"); }
	}

	/// <summary>
	/// debug function to dump the height field into a file on disk
	/// </summary>
	/// <param name="filename">the file to store the data in</param>
	public void DumpHeightsToDisk(string filename)
	{
		// The file holds the width and height as two ints, followed by each packed byte split into
		// its two nibbles, each times 100, as raw ints.
		using (var bw = new BinaryWriter(new FileStream(filename, FileMode.Create)))
		{
			bw.Write(size.X);
			bw.Write(size.Z);
			// need to convert it into byte array
			var bytes = new int[data.Length];
			for (var i = 0; i < heightField.Length; ++i) {
				bytes[i * 2 + 0] = (heightField[i] & 0xf) * 100;
				bytes[i * 2 + 1] = ((heightField[i] >> 4) & 0xf) * 100;
			}
			var buffer = new byte[bytes.Length * 4];
			Buffer.BlockCopy(bytes, 0, buffer, 0, buffer.Length);
			bw.Write(buffer);
		}
	}
	
	/// <summary>
	/// debug function to dump the combined cost field into a file on disk
	/// </summary>
	/// <param name="filename">the file to store the data in</param>
	public void DumpToDisk(string filename)
	{
		using (var bw = new BinaryWriter(new FileStream(filename, FileMode.Create)))
		{
			bw.Write(size.X);
			bw.Write(size.Z);
			var buffer = new byte[data.Length * 4];
			Buffer.BlockCopy(data, 0, buffer, 0, buffer.Length);
			bw.Write(buffer);
		}
	}
	
	/// <summary>
	/// debug function to dump all ICostfields into a file on disk
	/// </summary>
	/// <param name="directory">the directory to store the files in</param>
	public static void DumpAll(string directory)
	{
		// Writes one file per cost field in the world. The name is the optional region template
		// name, then the type name, then the entity id.
		foreach (var costField in World.CmpList<ICostField>())
		{
			var region = Region.GetRegion(costField.Bounds.Start.Center);
			var filename = directory + "/" + (region == null ? String.Empty : (region.Entity.Template.Name + "-")) + costField.GetType().Name + "-" + costField.Entity.Id;
			if (costField is CostFieldCombined)
			{
				((CostFieldCombined)costField).DumpToDisk(filename);
				continue;
			}
			using (var bw = new BinaryWriter(new FileStream(filename, FileMode.Create)))
			{
				var w = costField.Bounds.Size.X;
				var h = costField.Bounds.Size.Z;
				bw.Write(w);
				bw.Write(h);
				// Other field types are sampled through GetCost at 4x4 nav cells per tile, stored
				// row by row at w*4 cells per row.
				var data = new int[w * h * 16];
				for (int y = 0; y < h * 4; ++y) {
					for (int x = 0; x < w * 4; ++x) {
						data[y * w * 4 + x] = costField.GetCost(new NavCell(x, y));
					}
				}
				var buffer = new byte[data.Length * 4];
				Buffer.BlockCopy(data, 0, buffer, 0, buffer.Length);
				bw.Write(buffer);
			}
		}
	}

	/// <summary>
	/// Only sets the rectangle. The arrays are sized later by InitDataHeightFields, so call this
	/// first.
	/// </summary>
	public void InitPosSize(Tile start, Tile size)
	{
		this.start = start;
		this.size = size;
	}

	public void InitDataHeightFields()
	{
		data = new int[size.X * size.Z * 16];
		heightField = new byte[size.X * size.Z * 16 / 2];
	}

	/// <summary>
	/// makes sure that this cost field is in a valid state; might reserve memory
	/// </summary>
	public void CheckInit()
	{
		// A non-null data array marks the field as initialised. Arrays and merged values are built
		// once, on first use.
		if (data != null) return;

		InitDataHeightFields();

		// Members must be initialised before UpdateFieldData reads their costs and heights.
		costFields.RemoveAll(Utils.IsNull);
		foreach (var costField in costFields)
		{
			costField.CheckInit();
		}

		UpdateFieldData(Bounds);
	}

	public void OnEndCreate(bool isNewCreated)
	{
		CheckInit();
	}

	/// <summary>
	/// Adds a cost field to update.
	/// </summary>
	/// <param name="costField">the field to add</param>
	/// <param name="changesInWalkable">Whether the change is about walkable/non walkable or full cost field change</param>
	public void Add(ICostField costField, bool changesInWalkable)
	{
		if (costField == null) return;

		// Adding the same field twice is ignored, so dirty handlers are never registered twice for
		// one field.
		if (!costFields.Contains(costField))
		{
			costFields.Add(costField);
			costField.RegisterDirty(InvalidateWalkable, InvalidateNoWalkable);
			var costFields_ = costField as ICostFieldHeightChangeable;
			if (costFields_ != null) costFields_.DirtyHeight.Register1(InvalidateHeight);
			// Only the merged region covered by the new field is recomputed and announced.
			Invalidate(costField.Bounds, changesInWalkable ? ChangeTypeEn.All : ChangeTypeEn.NonWalkable);
		}
	}

	/// <summary>
	/// Removes a cost field from the update list
	/// </summary>
	/// <param name="costField">field to remove</param>
	/// <param name="changesInWalkable">Whether the change is about walkable/non walkable or full cost field change</param>
	public void Remove(ICostField costField, bool changesInWalkable)
	{
		// Unregisters only if the field was really in the list. Its old bounds are then recomputed
		// without it.
		if (costFields.Remove(costField)) {
			costField.UnregisterDirty(InvalidateWalkable, InvalidateNoWalkable);
			var costFields_ = costField as ICostFieldHeightChangeable;
			if (costFields_ != null) costFields_.DirtyHeight.Unregister(InvalidateHeight);
			Invalidate(costField.Bounds, changesInWalkable ? ChangeTypeEn.All : ChangeTypeEn.NonWalkable);
		}
	}

	public void InvalidateHeight(TileBounds bounds)
	{
		Invalidate(bounds, ChangeTypeEn.HeightOnly);
	}
	public void InvalidateNoWalkable(TileBounds bounds)
	{
		Invalidate(bounds, ChangeTypeEn.NonWalkable);
	}
	public void InvalidateWalkable(TileBounds bounds)
	{
		Invalidate(bounds, ChangeTypeEn.All);
	}
	/// <summary>
	/// Rebuilds the merged data over the given bounds and raises the event that matches the change
	/// type. Bounds lying fully outside this field stop here without an event.
	/// </summary>
	private void Invalidate(TileBounds bounds, ChangeTypeEn changeType)
	{
		var watch = new System.Diagnostics.Stopwatch();
		watch.Start();
		CheckInit();
		// Clips the bounds to this field's rectangle, so the loops below never index outside the
		// data array.
		StripBounds(ref bounds.Start, ref bounds.Size);
		if (bounds.Size.X <= 0 || bounds.Size.Z <= 0) return;

		UpdateFieldData(bounds);

		_creationTime += (float)watch.Elapsed.TotalSeconds;

		if (changeType == ChangeTypeEn.All) Dirty.Raise(bounds, this);
		else if (changeType == ChangeTypeEn.NonWalkable) DirtyNoWalkable.Raise(bounds, this);
		else DirtyHeight.Raise(bounds, this);
	}

	enum ChangeTypeEn { All, NonWalkable, HeightOnly }

	/// <summary>
	/// Recomputes every nav cell of the bounds from scratch by clearing it first, then accumulating
	/// all members.
	/// </summary>
	void UpdateFieldData(TileBounds bounds)
	{
		for (var y = 0; y < bounds.Size.Z; ++y)
		{
			for (var x = 0; x < bounds.Size.X; ++x)
			{
				for (var i = 0; i < 16; ++i)
				{
					var cell = new NavCell(start, new Tile(x + bounds.Start.X, y + bounds.Start.Z), i);
					var idx = cell.GetTotalIndex(size.X);
					data[idx] = 0;
					// The mask keeps the other cell's nibble: 0xf0 for even indices and 0x0f for
					// odd ones.
					heightField[idx / 2] &= (byte)(0xf0 >> (4 * (idx % 2))); // reset height field
					for (var cfNr = 0; cfNr < costFields.Count; ++cfNr)
					{
						LoggingBase<IComponent>.Assert(this, costFields[cfNr] != null, "CostFieldCombined.costFields[{0}] is null. Did you delete it but didn't tell us? Is there a (de)serialize problem?", cfNr);
						if (costFields[cfNr] == null) continue;
						var routedStart = costFields[cfNr].Bounds.Start;
						// Each member is addressed relative to its own start tile, because members
						// may cover different rectangles.
						var cell2 = new NavCell(routedStart, new Tile(x + bounds.Start.X, y + bounds.Start.Z), i);
						if (!costFields[cfNr].IsInside(cell2)) continue;

						// Once any member reports a negative cost, the cell stays -1, and later
						// costs are not read. Heights and opaque flags are still merged.
						if (data[idx] >= 0)
						{
							var cost = costFields[cfNr].GetCost(cell2);
							if (cost < 0) data[idx] = -1;
							else data[idx] += cost;
						}
						var opaque = costFields[cfNr].IsOpaque(cell2);
						var height = costFields[cfNr].GetHeight(cell2);
						// Heights from several members are combined with bitwise OR, not a
						// maximum. Bit 3 carries opacity.
						if (opaque || height != 0)
						{
							if (opaque) height |= (1 << 3);
							heightField[idx / 2] |= (byte)(height << (4 * (idx % 2)));
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Clips start and size to this field's rectangle. With this.start.X = 2, start.X = 0 and
	/// size.X = 5, the result is start.X = 2 and size.X = 3. A rectangle fully outside ends with a
	/// size of zero or less.
	/// </summary>
	void StripBounds(ref Tile start, ref Tile size)
	{
		Int32 diff = this.start.X - start.X;
		if (diff > 0)
		{
			size.X = size.X - diff;
			start.X = start.X + diff;
		}

		diff = this.start.Z - start.Z;
		if (diff > 0)
		{
			size.Z = size.Z - diff;
			start.Z = start.Z + diff;
		}

		diff = start.X + size.X - this.start.X - this.size.X;
		if (diff > 0)
		{
			size.X = size.X - diff;
		}

		diff = start.Z + size.Z - this.start.Z - this.size.Z;
		if (diff > 0)
		{
			size.Z = size.Z - diff;
		}
	}

	public int GetCost(NavCell cell)
	{
		// The cell must lie inside Bounds. No range check happens here.
		return data[cell.GetTotalIndex(Bounds.Size.X)];
	}

	byte GetHeightAndOpaqueByIndex(int idx)
	{
		return (byte)((heightField[idx / 2] >> (4 * (idx % 2))) & 0xf);
	}

	public bool IsOpaque(NavCell cell)
	{
		return (GetHeightAndOpaqueByIndex(cell.GetTotalIndex(Bounds.Size.X)) & 0x8) != 0;
	}

	public byte GetHeight(NavCell cell)
	{
		return (byte)(GetHeightAndOpaqueByIndex(cell.GetTotalIndex(Bounds.Size.X)) & 0x7);
	}

	public int _Debug_GetMemoryUsage()
	{
		return data.Length*4 + heightField.Length*1 + 4*costFields.Count;
	}

	public float _Debug_GetCreationTime() { return _creationTime; }

	/// <summary>
	/// Forwards the state only to members that support locking. Other members are left as they are.
	/// </summary>
	public void SetLockedState(LockedEn state)
	{
		foreach (var field in costFields)
		{
			if (field is ICostFieldLockedChangeable) ((ICostFieldLockedChangeable)field).SetLockedState(state);
		}
	}
}
}
