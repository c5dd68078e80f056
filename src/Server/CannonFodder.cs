/*
 * Spawns a unit when the sector containing this spawner becomes owned by this entity's owner. When
 * ownership moves elsewhere, it kills that unit after a random delay.
 */
using System;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class CannonFodder : IDisposable, IComponent, IComponentCreationCallback
	{
		[Constant]
		[NoAllowNull]
		[Persist]
		[Description("Spawn this unit when sector owner gets equal to this Entity.Owner")]
		private EntityTemplate unitToSpawn;

		[Constant]
		[NoAllowInvalidOwner]
		[Persist]
		[Description("Owner to set the spawned unit to.")]
		private OwnerEn ownerOfSpawnedUnit;

		[NoConstant]
		[Persist]
		[Hidden]
		private Entity spawnedEntity;

		[Constant]
		[Persist]
		[Description("Kill unit after [KillDelayMin; KillDelayMax] seconds if still alive and sector owner changes to anything other than this Entity.Owner")]
		private float killDelayMin = 2f;

		[Constant]
		[Persist]
		[Description("Kill unit after [KillDelayMin; KillDelayMax] seconds if still alive and sector owner changes to anything other than this Entity.Owner")]
		private float killDelayMax = 7f;

		[NoPersist]
		private Sector sector;

		public Entity Entity { get; private set; }

		public void OnEndCreate(bool isNewCreated)
		{
			if (unitToSpawn == null || ownerOfSpawnedUnit == OwnerEn.Invalid)
				return;

			// A reversed range is clamped so NextFloat gets an ordered range. For example, a min
			// of 9 with a max of 7 makes every delay 7.
			if (killDelayMin > killDelayMax)
			{
				LoggingBase<IComponent>.Warn(false, LogModuleEn.Default, this, "CannonFodder.killDelayMin must be less equal than CannonFodder.killDelayMax ({0} > {1})", this.killDelayMin, this.killDelayMax);
				killDelayMin = killDelayMax;
			}

			this.sector = RegionSectors.GetSector(Entity.Location.Position, false);

			LoggingBase<IComponent>.Assert(this, sector != null, "CannonFodder spawner outside of all sectors, will not work");

			// The subscription is only made for newly created entities; the sector saves its
			// handlers, so a reloaded spawner still follows owner changes.
			if (isNewCreated && this.sector != null)
			{
				sector.OwnerChanged += SectorOwnerChanged;
				// Applies the current owner at once, so a sector that already matches spawns the
				// unit immediately.
				SectorOwnerChanged(this.sector, this.sector.Owner);
			}
		}
		/// <summary>
		/// The subscription exists only after a successful OnEndCreate, which is the only place
		/// sector is set.
		/// </summary>
		public void Dispose()
		{
			if (this.sector != null)
			{
				this.sector.OwnerChanged -= this.SectorOwnerChanged;
			}
		}

		/// <summary>
		/// A unit with Combat dies through Kill; any other unit is destroyed outright. Clearing the
		/// field lets a later matching owner spawn a fresh unit.
		/// </summary>
		private void OnKillSpawnedUnitNow(float timeLeft, Updater.TimedEvent timedEvent)
		{
			// Ok the spawned entity may have been destroyed in the meanwhile, check for it.
			if (!spawnedEntity.IsValid())
				return;

			var c = spawnedEntity.Combat;

			if (c != null)
			{
				c.Kill();
			}
			else
			{
				World.Destroy(spawnedEntity);
			}

			this.spawnedEntity = null;
		}

		private void SectorOwnerChanged(Sector sector, OwnerEn newOwner)
		{
			if (newOwner == Entity.Owner)
			{
				if (!spawnedEntity.IsValid())
				{
					// Owner and placement are set between BeginCreate and EndCreate, so the unit
					// finishes creation already positioned.
					spawnedEntity = World.BeginCreate(unitToSpawn);

					spawnedEntity.Owner = this.ownerOfSpawnedUnit;
					spawnedEntity.Location.Position = Entity.Location.Position;
					spawnedEntity.Location.Heading = Entity.Location.Heading;

					World.EndCreate(spawnedEntity);
				}
			}
			else
			{
				if (spawnedEntity.IsValid())
				{
					// Sector owner changed! The battle is won (or lost), kill this cannon fodder...
					var delay = RandomUtil.NextFloat(killDelayMin, killDelayMax);

					AI.Updater.AddTimedEvent(OnKillSpawnedUnitNow, delay);
				}
			}
		}
	}
}
