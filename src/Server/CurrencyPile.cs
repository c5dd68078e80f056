/*
 * A currency pile component that holds a synced, persisted amount and capacity and also acts as a
 * navigation cost field. On first creation it picks one random variation of cost positions,
 * converts them to world space and registers itself with its region's enemy cost field, which
 * Dispose undoes. GetCost charges a fixed cost for cells inside any position whose currency
 * threshold the current amount has reached, and changing the amount raises DirtyNoWalkable only
 * when the set of reached thresholds changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SeltaliaAsync.Evil;
using Seltalia.Shared;

namespace Seltalia.Server
	{
	public class CurrencyPile : IDisposable, IComponent, IComponentCreationCallback, ICostField, ICostFieldChangeable, IValidatableObject, IDebugInfo
		{
		public Entity Entity { get; private set; }

		[Synch]
		[Persist]
		float current;
		public float Current
			{
			get { return current; }
			set
				{
				if (current == value) return;
				var old = current;
				this.Set(31598, ref current, value);
				var positions = costFieldPositions;
				if (positions != null)
					{
					// Finds the last position whose AtCurrency is at or below the old and new
					// amounts; e.g. thresholds 0, 10, 20 with the amount going from 5 to 15 give
					// index 0 then 1, so the field is marked dirty, while 12 to 18 keeps index 1
					// and raises nothing.
					int oldPositionIndex = -1;
					int newPositionIndex = -1;
					for (int i = 0;i < positions.Count;++i)
						{
						if (positions[i].AtCurrency <= old) oldPositionIndex = i;
						if (positions[i].AtCurrency <= value) newPositionIndex = i;
						}

					if (oldPositionIndex != newPositionIndex)
						DirtyNoWalkable.Raise(Bounds, this);
					}
				}
			}

		[Synch]
		[Persist]
		float capacity = 50;
		public float Capacity
			{
			get { return capacity; }
			set { this.Set(5477, ref capacity, value); }
			}

		public EventRegistrar<ChangeableCostFieldDirtyFn, TileBounds, ICostField> Dirty { get { return new EventRegistrar<ChangeableCostFieldDirtyFn, TileBounds, ICostField>(this, "Dirty"); } }

		public EventRegistrar<ChangeableCostFieldDirtyFn, TileBounds, ICostField> DirtyNoWalkable { get { return new EventRegistrar<ChangeableCostFieldDirtyFn, TileBounds, ICostField>(this, "DirtyNoWalkable"); } }

		[Persist]
		int costFieldCost = 250;

		[Persist]
		[RelativePosition]
		[AllowChildSceneView]
		CostFieldInfo costFieldInfo;
		List<CostFieldPositionEntry> costFieldPositions
			{
			// Null when there are no variations; otherwise the positions of the variation picked
			// at creation.
			get { return costFieldInfo.Variations == null ? null : costFieldInfo.Variations[visualVariation].Positions; }
			}

		TileBounds bounds;
		public TileBounds Bounds
			{
			get
				{
				// A zero size means the bounds have not been computed yet; after the first call
				// the cached value is returned.
				if (bounds.Size == new Tile())
					{
					var gim = GimmickDimensionRequirement.GetDimRequirement(Entity);
					var b = GimmickDimensionRequirement.GetBounds(gim.X, gim.Z, Entity.Location.location).ToTileBounds();
					// Grows the footprint by one tile on every side, e.g. a 2x2 footprint starting
					// at (5,5) becomes 4x4 starting at (4,4).
					b.Start = b.Start - new Tile(1, 1);
					b.Size = b.Size + new Tile(2, 2);
					bounds = b;
					}

				return bounds;
				}
			}

		public void OnEndCreate(bool isNewCreated)
			{
			if (isNewCreated)
				{
				// An empty list is turned into null so every later check only needs to test for
				// null.
				if (costFieldInfo.Variations != null && costFieldInfo.Variations.Count == 0)
					costFieldInfo.Variations = null;

				if (costFieldInfo.Variations != null)
					{
					visualVariation = RandomUtil.Next(costFieldInfo.Variations.Count);
					var h = Entity.Location.location;
					foreach (var variation in costFieldInfo.Variations)
						{
						for (int i = 0;i < variation.Positions.Count;++i)
							{
							var pos = variation.Positions[i];
							// Each relative position is moved into world space by the entity's
							// location, once, on first creation only.
							pos.Position = h * pos.Position;
							pos.Radius += 3f / 8f; // add avatar radius
							variation.Positions[i] = pos;
							}
						}

					var region = Entity.Region;
					if (region != null) region.CostFieldEnemy.Add(this, true); // manual register, because ICostField is too generic to register it to regions
					}
				}
			}

		public void CheckInit() {}

		public int GetCost(NavCell cell)
			{
			if (costFieldPositions == null) return 0;
			foreach (var v in costFieldPositions)
				{
				// Stops at the first entry whose threshold is above the current amount, so entries
				// are read in ascending AtCurrency order; e.g. with 15 currency, thresholds 0 and
				// 10 are tested and 20 ends the loop.
				if (Current < v.AtCurrency) break;
				var position = cell.GetCenter(Bounds.Start);
				if (v.Position.InRange(position, v.Radius))
					return costFieldCost;
				}
			return 0;
			}

		public void Dispose()
			{
			// Unregisters under the same condition that OnEndCreate used to register.
			if (costFieldInfo.Variations != null)
				{
				var region = Entity.Region;
				if (region != null) region.CostFieldEnemy.Remove(this, true); // manual register, because ICostField is too generic to register it to regions
				}
			}

		public bool IsOpaque(NavCell cell)
			{
			return false;
			}

		public byte GetHeight(NavCell cell)
			{
			return 0;
			}

		public struct CostFieldInfo
			{
			public List<CostFieldVariation> Variations;
			}

		public struct CostFieldVariation
			{
			[AllowChildSceneView]
			public List<CostFieldPositionEntry> Positions;
			}

		public struct CostFieldPositionEntry
			{
			public float AtCurrency;
			[RelativePosition]
			public Pos Position;
			[EditorRadius("0.5,0.5,1", CenterProperty="Position")]
			public float Radius;
			}

		[Hidden]
		[Synch]
		[Persist]
		int visualVariation;

		public int _Debug_GetMemoryUsage()
			{
			return 0;
			}

		public float _Debug_GetCreationTime()
			{
			return 0;
			}
		}
	}
