/*
 * Binds a workstation to the mana crystal on its own tile and moves mana out of that crystal. On
 * creation it finds the crystal sharing its tile and marks it visually as being extracted. A small
 * extractor also subscribes to the enclosing library's tile-area changes, or queues its own
 * destruction if no library is there. AddProduction scales each amount by the spell manager's
 * factor and extracts it from the crystal. The result goes to an active research station, or
 * otherwise into library storage up to the room capacity. Dispose reverses the visual and the
 * subscription, then asks the library to recheck its crystals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;
using SeltaliaAsync.Evil;


namespace Seltalia.Server
{
	public class CrystalMiningWorkstation : Workstation
	{
		[NonSerialized]
		public ManaCrystal Crystal;


		public override void OnEndCreate(bool isNewCreated)
		{
			base.OnEndCreate(isNewCreated);
			// Crystals are matched by tile alone: the first crystal in list order wins, and
			// Crystal stays null when none shares the tile, which the visual update below skips.
			Crystal = World.CmpList<ManaCrystal>().FirstOrDefault(c => c.Entity.Location.Tile == Entity.Location.Tile);

			if (Crystal != null)
				RManaCrystalClient.UpdateVisualRepresentation(Crystal, true, IsSmallExtractor);
			
			// Subscribes only on fresh creation; Dispose unsubscribes under the same
			// IsSmallExtractor condition.
			if (isNewCreated && IsSmallExtractor)
			{
				var library = Room.Get<Library>(Entity.Location.Tile);
				if (library != null)
					library.Entity.Area.TileAreaChanged.Register0(RebuildWorkplaces);
				else
				{
					LoggingBase<IComponent>.Fail(this, "Extractor is not inside a library. Commiting Suicide.");
					// Destruction is queued for the next frame through Suicide rather than done
					// while OnEndCreate is still running.
					AI.Updater.AddNextFrame(Suicide);
				}
			}
		}

		private void Suicide()
		{
			World.Destroy(this);
		}

		public override void Dispose()
		{
			base.Dispose();
			if (Crystal != null)
				RManaCrystalClient.UpdateVisualRepresentation(Crystal, false, false);
			// The library is found again by tile, so the cleanup below runs only if the tile still
			// lies in a library at dispose time.
			var library = Room.Get<Library>(Entity.Location.Tile);
			if (library != null)
			{
				if (IsSmallExtractor)
					library.Entity.Area.TileAreaChanged.Unregister(RebuildWorkplaces);
				// CheckAllCrystalsForFreeExtractors builds a small extractor on any library
				// crystal tile that has none, so this lets the library refill the tile this
				// extractor leaves.
				AI.Updater.AddNextFrame(library.CheckAllCrystalsForFreeExtractors);
			}
		}

		/// <summary>
		/// Extract the amount from the crystal and add it to the STORED mana in the library
		/// </summary>
		public override void AddProduction(float amount)
		{
			var sm = Entity.GetManager<SpellManager>();
			if (sm != null)
			{
				// For example, an amount of 2 with a factor of 1.5 becomes 3 before extraction.
				amount *= sm.ManaExtractSpeedFactor;
			}

			var roomCollection = Room.Get<RoomCollection>(Entity.Location.Tile);
			if (roomCollection == null)
			{
				LoggingBase<IComponent>.Fail(this, "Cannot add production to a CrystalMiningWorkstation that is not part of a room");
				return;
			}
			var library = roomCollection.Entity.Cmp<Library>();
			if (library == null)
			{
				LoggingBase<IComponent>.Fail(this, "Cannot add mana to a room {0} that has no Library", roomCollection.Entity);
				return;
			}

			var researchStation = Entity.Cmp<ResearchStation>();
			// While research runs, the whole scaled amount is extracted and turned into points,
			// with no storage cap.
			if (researchStation != null  && researchStation.CurrentlyResearching != null)
			{
				researchStation.AddPoints(Crystal.Extract(amount));
			}
			else
			{
				// Caps the extraction at free storage, e.g. capacity 100, stored 95 and amount 10
				// give 5. A full library gives 0 or less and returns before touching the crystal.
				amount = Math.Min(amount, roomCollection.Capacity - library.StoredAmount);
				if (amount <= 0)
					return;
				var extracted = Crystal.Extract(amount);
				library.TryStoreMana(ref extracted);
			}
		}

		public override void RebuildWorkplaces()
		{
			if (!IsSmallExtractor)
			{
				base.RebuildWorkplaces();
				return;
			}

			// Fast path: a full set of workplaces, all on library tiles, is left as it is.
			if (workplaces != null && maxWorkingUnits == workplaces.Length)
			{
				var ok = true;
				for (var i = 0; i < workplaces.Length; ++i)
				{
					if (Room.Get<Library>(workplaces[i].Entity.Location.Tile) == null)
						ok = false;
				}
				if (ok)
					return;
			}

			var newWp = workplaces == null ? new List<Workplace>() : new List<Workplace>(workplaces);


			// Walks backwards so RemoveAt does not shift entries that have not been checked yet.
			for (var i = newWp.Count - 1; i >= 0; i--)
			{
				if (Room.Get<Library>(newWp[i].Entity.Location.Tile) == null)
				{
					World.Destroy(newWp[i]);
					newWp.RemoveAt(i);
				}
			}


			if (newWp.Count < maxWorkingUnits)
			{
				var validPlaces = new List<PosHead>();

				foreach (var pos in workplaceLocations)
				{
					// Multiplying by the entity's location turns each relative workplace location
					// into a world position and heading.
					var cWp = Entity.Location.location * pos;
					var locTile = cWp.Position.ToTile();
					if (Room.Get<Library>(locTile) == null)
						continue;

					// Skips tiles that already hold a kept workplace, so no tile gets two.
					if (newWp.Any(c => c.Entity.Location.Tile == locTile))
						continue;
					validPlaces.Add(cWp);
				}

				validPlaces.RandomizeList();

				foreach (var validPlace in validPlaces)
				{
					var e = Entity.BeginCreate(workplaceTemplate);
					e.Location.location = validPlace;
					newWp.Add(e.Cmp<Workplace>());
					World.EndCreate(e);

					// Stops at maxWorkingUnits. If fewer valid places exist, the array ends up
					// shorter than maxWorkingUnits.
					if (newWp.Count >= maxWorkingUnits)
						break;
				}
			}

			workplaces = newWp.ToArray();
		}

		/// <summary>
		/// Small means fewer working units than candidate locations, e.g. 2 units with 4 locations.
		/// With 4 units and 4 locations, the workstation is not small.
		/// </summary>
		public bool IsSmallExtractor { get { return workplaceLocations != null && maxWorkingUnits < workplaceLocations.Length; } }
	}
}
