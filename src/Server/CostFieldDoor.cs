/*
 * Supplies a one-tile navigation cost field for a door. CheckInit, run from OnEndCreate, caches
 * the tile and the orientation that Bounds and GetCost depend on. Changing Active re-costs the
 * door and raises Dirty over its tile so listeners can rebuild.
 */
using System;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
	/// Cost field of a door tile; changes the path cost through the door while active.
	public class CostFieldDoor : IComponent, IComponentCreationCallback, ICostField, ICostFieldChangeable, IValidatableObject, IDebugInfo
	{
		[NonSerialized]
		private Tile position;

		[NonSerialized]
		private bool horizontal;

		[Hidden]
		[Persist]
		private bool active;

		public Entity Entity { get; private set; }

		public bool Active
		{
			get
			{
				return this.active;
			}

			set
			{
				// Assigning the current value again returns early, so Dirty is raised only on a
				// real change.
				if (this.active == value)
				{
					return;
				}

				this.active = value;
				this.Dirty.Raise(this.Bounds, this);
			}
		}

		public EventRegistrar<ChangeableCostFieldDirtyFn, TileBounds, ICostField> Dirty
		{
			get
			{
				return new EventRegistrar<ChangeableCostFieldDirtyFn, TileBounds, ICostField>(this, "Dirty");
			}
		}

		public EventRegistrar<ChangeableCostFieldDirtyFn, TileBounds, ICostField> DirtyNoWalkable
		{
			get
			{
				return new EventRegistrar<ChangeableCostFieldDirtyFn, TileBounds, ICostField>(this, "DirtyNoWalkable");
			}
		}

		public TileBounds Bounds
		{
			get
			{
				return new TileBounds(this.position, new Tile(1, 1));
			}
		}

		public int GetCost(NavCell cell)
		{
			// Cells whose across-door index is 1 or 2 form the passage strip. Inactive example for
			// a horizontal door: X=0, Z=1 gives across 1 (in the strip) and along 0 (outside the
			// centre), so the cost is 200. Z=0 is outside the strip, so the cost is 100. X=1, Z=2
			// is in the centre, so the cost is 0. When active, strip cells return -1 and all
			// others return 0.
			int acrossIndex = !horizontal ? cell.X : cell.Z;
			bool outsideStrip = acrossIndex < 1 || acrossIndex > 2;
			if (this.Active)
			{
				return !outsideStrip ? -1 : 0;
			}
			int alongIndex = !horizontal ? cell.Z : cell.X;
			bool outsideCentre = alongIndex < 1 || alongIndex > 2;
			if (!outsideStrip && !outsideCentre)
			{
				return 0;
			}
			return !outsideStrip ? 200 : 100;
		}

		public bool IsOpaque(NavCell cell)
		{
			return false;
		}

		public byte GetHeight(NavCell cell)
		{
			return 0;
		}

		public void OnEndCreate(bool isNewCreated)
		{
			this.CheckInit();
		}

		public void CheckInit()
		{
			this.position = this.Entity.Location.Tile;
			Heading heading = this.Entity.Location.Heading;
			// Headings within 45 degrees of 180, or at least 135 degrees away from it, count as
			// horizontal, so both 0 and 180 make Z the across index.
			float angleFrom180 = Math.Abs(heading.Angle - 180f);
			this.horizontal = (angleFrom180 <= 45f || angleFrom180 >= 135f);
		}

		public int _Debug_GetMemoryUsage()
		{
			return 4;
		}

		public float _Debug_GetCreationTime()
		{
			return 0f;
		}
	}
}
