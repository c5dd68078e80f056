/*
 * Makes a door tile block sight while the door is visually closed, adding opacity but no cost or
 * height to the region's enemy cost field. The door counts as open when its gimmick is
 * deactivated, when its entity is dead, or when it is unlocked with something inside a sensor box.
 * Gimmick, death and revive events and the sensor's enter and leave callbacks re-evaluate this,
 * and DirtyHeight is raised so listeners refresh the tile.
 */
using System;
using System.Linq;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
	/// Blocks sight through a door tile unless the door is visually open.
	[EvilRequireComponent(typeof(Door))]
	public class SightBlockerDoor : SensorTracker<Combat>, IDisposable, IComponent, ICostField, ICostFieldHeightChangeable, IValidatableObject, IDebugInfo
	{
		[NonSerialized]
		private Tile position;

		[NonSerialized]
		private bool horizontal;

		[NonSerialized]
		private Door door;

		[NonSerialized]
		private Gimmick gimmick;

		[NonSerialized]
		private bool visualOpen;

		[Persist]
		private PhxAABBSensor doorOpenSensor;

		public TileBounds Bounds
		{
			get
			{
				return new TileBounds(this.position, new Tile(1, 1));
			}
		}

		public EventRegistrar<ChangeableCostFieldDirtyFn, TileBounds, ICostField> DirtyHeight
		{
			get
			{
				return new EventRegistrar<ChangeableCostFieldDirtyFn, TileBounds, ICostField>(this, "DirtyHeight");
			}
		}

		public void CheckInit()
		{
		}

		public int GetCost(NavCell cell)
		{
			return 0;
		}

		public bool IsOpaque(NavCell cell)
		{
			if (this.visualOpen)
			{
				return false;
			}
			// Uses the same strip as the door's path cost: across index 1 or 2 is opaque, and
			// horizontal picks the axis.
			int index = !horizontal ? cell.X : cell.Z;
			return index > 0 && index < 3;
		}

		public byte GetHeight(NavCell cell)
		{
			return 0;
		}

		public override void OnEndCreate(bool isNewCreated)
		{
			// Position, orientation and component references are not serialized, so they are
			// rebuilt on every creation, loads included.
			this.position = this.Entity.Location.Tile;
			float angleFrom180 = Math.Abs(this.Entity.Location.Heading.Angle - 180f);
			this.horizontal = (angleFrom180 <= 45f || angleFrom180 >= 135f);
			this.door = this.Entity.Cmp<Door>();
			this.gimmick = this.Entity.Cmp<Gimmick>();
			if (isNewCreated)
			{
				// The sensor is persisted, so it is built only on first creation. It is handed to
				// the inherited sensor field before the base OnEndCreate runs.
				this.doorOpenSensor = new PhxAABBSensor(1.5f, 1.25f);
				this.doorOpenSensor.SetParent(this);
				this.doorOpenSensor.SetLocationComponent(this.Entity.Location);
				this.doorOpenSensor.SetEnabled();
				this.sensor = this.doorOpenSensor;
			}
			this.visualOpen = this.FindOpenState();
			base.OnEndCreate(isNewCreated);
			// Cost-field registration and the event hooks also happen only for new entities;
			// Dispose removes the field from the region again.
			if (isNewCreated)
			{
				Region region = this.Entity.Region;
				if (region != null)
				{
					region.CostFieldEnemy.Add(this, false);
				}
				if (this.gimmick != null)
				{
					this.gimmick.Deactivated.OnActivated.Register0(new Action(this.UpdateVisualOpenState));
					this.gimmick.Deactivated.OnDeactivated.Register0(new Action(this.UpdateVisualOpenState));
				}
				if (this.Entity.Combat != null)
				{
					this.Entity.Combat.Died.Register0(new Action(this.UpdateVisualOpenState));
					this.Entity.Combat.Revived.Register0(new Action(this.UpdateVisualOpenState));
				}
			}
			// Raised on every creation so the tile is refreshed with the state computed above.
			this.DirtyHeight.Raise(this.Bounds, this);
		}

		private void UpdateVisualOpenState()
		{
			bool open = this.FindOpenState();
			if (open == this.visualOpen)
			{
				return;
			}
			this.visualOpen = open;
			this.DirtyHeight.Raise(this.Bounds, this);
		}

		private bool FindOpenState()
		{
			// The sensor clause counts any stimulus currently inside the box.
			return (this.gimmick != null && this.gimmick.Deactivated) || !Combat.IsAlive(this.Entity) || (this.door.State == DoorStateEn.Unlocked && Enumerable.Any<PhxStimulus>(this.doorOpenSensor.CurrentlyInside));
		}

		public override bool IsApplicable(Combat e)
		{
			// Only combatants with the door's owner that are not being carried trigger
			// re-evaluation.
			return e.Entity.Owner == this.Entity.Owner && (e.Entity.Pickup == null || !e.Entity.Pickup.Carried);
		}

		protected override void OnEnterSensorTracker(Combat e)
		{
			this.UpdateVisualOpenState();
		}

		protected override void OnLeftSensorTracker(Combat e)
		{
			this.UpdateVisualOpenState();
		}

		public int _Debug_GetMemoryUsage()
		{
			return 4;
		}

		public float _Debug_GetCreationTime()
		{
			return 0f;
		}

		public void Dispose()
		{
			Region region = this.Entity.Region;
			if (region != null)
			{
				region.CostFieldEnemy.Remove(this, false);
			}
		}
	}
}
