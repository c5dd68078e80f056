/*
 * Ties a library room to mana: it builds small extractors on crystals inside the room and keeps
 * StoredAmount equal to the spell manager's mana summed over the room's tiles. On fresh creation
 * it subscribes to capacity, tile-area, workstation-creation and currency events. Area changes
 * recheck crystals, rebuild every workstation's workplaces and recompute stored mana. TryStoreMana
 * places mana through the spell manager on the first tile that accepts it. Whether units may work
 * here, or take interest in the room, depends on research, free storage and crystals still holding
 * mana.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Seltalia.Shared;
using SeltaliaAsync.Evil;


namespace Seltalia.Server
{
	/// <summary>
	/// Combines RoomCollection and SpellManager so that mana crystals inside this room will gather up mana to power all Workstations configured
	/// in said room.
	/// </summary>
	[EvilRequireComponent(typeof(RoomCollection))]
	public class Library : ProductionRoom, IEvilInterestRoomChecker, IComponent, IRoomStorage, IRoom, IValidatableObject
	{
		[NonSerialized]
		private RoomCollection roomCollection;
		[NonSerialized]
		[Synch]
		private float storedAmount;


		[Persist]
		[EvilRequireComponent(typeof(CrystalMiningWorkstation))]
		private EntityTemplate smallExtractorTemplate;

		public float StoredAmount
		{
			get { return storedAmount; }
			set { ServerUtils.Set(this, 12398, ref storedAmount, value); }
		}


		public CurrencyManagerBase CurrencyManager { get { return Entity.GetManager<SpellManager>(); } }

		/// <summary>
		/// How much mana is left in the surrounding crystals
		/// </summary>
		public float RemainingMana
		{
			get
			{
				var result = 0f;

				foreach (var ws in roomCollection.Workstations)
				{
					var minerWorkstation = ws as CrystalMiningWorkstation;
					// A remaining mana of -1 from any valid crystal makes the property return -1
					// at once. For example, crystals holding 30 and -1 give -1, while 30 and 20
					// give 50.
					if (minerWorkstation == null || !minerWorkstation.Crystal.IsValid()) continue;
					if (minerWorkstation.Crystal.RemainingMana == -1)
						return -1;
					result += minerWorkstation.Crystal.RemainingMana;
				}

				return result;
			}
		}

		public float Capacity { get { return roomCollection.Capacity; } }

		public IEnumerable<Tile> StorageTiles
		{
			get { return Area.Tiles; }
		}


		public override bool CanWorkHere()
		{
			// Research bypasses both the storage cap and the check for crystals that still hold
			// mana.
			if (roomCollection.AnyWorkstationIsResearching)
			{
				return true;
			}
			if (StoredAmount >= roomCollection.Capacity)
				return false;
			if (!roomCollection.ProductionWorkstations.Any(HasWorkstationStillMana))
				return false;
			return base.CanWorkHere();
		}

		
		private bool HasWorkstationStillMana(Workstation w)
		{
			var cmw = w as CrystalMiningWorkstation;
			if (cmw == null)
				return false;
			if (cmw.Crystal == null)
				return false;
			return !cmw.Crystal.IsEmpty;
		}

		public override void OnEndCreate(bool isNewCreated)
		{
			// Set before the base call. The handlers wired below also rely on Area, which the base
			// call sets.
			roomCollection = Entity.Cmp<RoomCollection>();
			base.OnEndCreate(isNewCreated);
			if (isNewCreated)
			{
				roomCollection.OnCapacityDirty.Register(UpdateSpellManagerMana);
				Area.TileAreaChanged.Register(OnTileAreaChanged);

				CheckAllCrystalsForFreeExtractors();

				roomCollection.OnWorkstationCreated.Register(OnWorkstationCreated);

				var manager = Entity.GetManager<SpellManager>(false);
				if (manager != null)
				{
					manager.CurrencyChanged.Register(OnCurrentChanged);
					manager.RefreshLater();
				}
			}

			// Runs on load as well as creation. Because storedAmount is not serialized, it is
			// rebuilt here from the spell manager.
			OnCurrentChanged();
		}

		private void OnWorkstationCreated()
		{
			roomCollection.TryFixCurrencyCapacity(Entity.GetManager<WorkshopManager>());
			OnCurrentChanged();
		}

		private void OnCurrentChanged()
		{
			var am = 0f;

			var sManager = Entity.GetManager<SpellManager>(false);
			if (sManager == null)
				return;

			// For example, three tiles holding 10, 0 and 5 give a StoredAmount of 15.
			foreach (var cell in Area.Tiles)
			{
				am += sManager.Get(cell);
			}

			StoredAmount = am;
		}

		private void OnTileAreaChanged(Tile tile, bool added)
		{
			CheckAllCrystalsForFreeExtractors();
			if (roomCollection.Workstations != null)
			{
				foreach (var ws in roomCollection.Workstations)
				{
					ws.RebuildWorkplaces();
				}
			}

			OnCurrentChanged();
		}

		public void CheckAllCrystalsForFreeExtractors()
		{
			var buildSmallExtractors = false;

			foreach (var crystal in World.CmpList<ManaCrystal>())
			{
				var loc = crystal.Entity.Location.Tile;

				// Only crystals whose tile lies in this library are considered.
				if (Room.Get<Library>(loc) != this)
					continue;

				// Any extractor of the same owner on the crystal's tile, large or small, counts as
				// occupying it.
				if (World.CmpList<CrystalMiningWorkstation>(Entity.Owner).Any(c => c.Entity.Location.Tile == crystal.Entity.Location.Tile))
					continue;

				var e = Entity.BeginCreate(smallExtractorTemplate);
				e.Location.Tile = loc;
				// The heading is one of 0, 90, 180 or 270 degrees.
				e.Location.Heading = new Heading(RandomUtil.Next(0, 4) * 90);
				foreach (var c in Entity.CmpList<IRoomGimmickBuildCallback>())
					c.OnGimmickBuildPreEndCreate(e);
				World.EndCreate(e);
				foreach (var c in Entity.CmpList<IRoomGimmickBuildCallback>())
					c.OnGimmickBuildPostEndCreate(e);

				buildSmallExtractors = true;
			}

			// The workstation scan runs once after all new extractors exist, not once per
			// extractor.
			if (buildSmallExtractors)
				roomCollection.ScanWorkstations();
		}

		private void UpdateSpellManagerMana()
		{
			var spellManager = Entity.GetManager<SpellManager>(false);
			if (spellManager != null)
				spellManager.Refresh();
		}

		private void AddHeat(List<Pair<Tile, float>> heatMap, Tile tile, float amount)
		{
			if (amount == 0)
				return;

			for (var i = 0; i < heatMap.Count; i++)
			{
				var f = heatMap[i].Second;
				var nf = amount - heatMap[i].First.Center.Distance(tile.Center) / 3;
				if (nf > 0)
					heatMap[i] = Pair.Create(heatMap[i].First, f + nf);
			}
		}


		public bool TryStoreMana(ref float amount)
		{
			// checks how much mana can be stored and stores it
			if (amount <= 0)
			{
				return true;
			}

			var sManager = Entity.GetManager<SpellManager>(false);
			if (sManager == null)
			{
				return false;
			}
			foreach (var cell in Area.Tiles)
			{
				// Tiles are tried in order at a random point on each, and the method returns at
				// the first success. StoredAmount is refreshed here only when every tile declined.
				if (sManager.TryAdd(cell.GetRandomPoint(), ref amount, null))
				{
					// Mana placed successfully.
					return true;
				}
			}


			OnCurrentChanged();

			return false;
		}


		public bool CanFullfillEvilInterest(Entity unit)
		{
			// A RemainingMana of -1 is not zero, so it keeps the room of interest.
			return RemainingMana != 0 &&
				(StoredAmount < roomCollection.Capacity || roomCollection.AnyWorkstationIsResearching);
		}

		/// <summary>
		/// Anything that wants to charm units in this room may call this
		/// </summary>
		public IEnumerable<Pair<IEnumerable<Pos>, Entity>> GetEntitiesOfEvilInterest()
		{
			// Only production workstations with at least one workplace are offered, each paired
			// with the centers of every tile it touches.
			return roomCollection.ProductionWorkstations.Where(
				(w) => w.Workplaces.Any())
				.Select((w) => Pair.Create(ServerUtils.GetAllTouchedTiles(w.Entity).Select(t=>t.Center), w.Entity));
		}

		/// <summary>
		/// Special case functions, for mana extractors.
		/// Copies research progress for extractors added on already existing big idols on the same tile.
		/// </summary>
		public void CheckCopyExtractor(Entity e)
		{
			if (!e.Has<CrystalMiningWorkstation>())
				return;

			var loc = e.Location.Tile;
			foreach (var ws in roomCollection.Workstations)
			{
				var wsLoc = ws.Entity.Location.Tile;
				if (wsLoc == loc)
				{
					// Every workstation already on the new extractor's tile passes its research
					// state to the new extractor.
					ResearchStation.CopyResearch(ws.Entity.Cmp<ResearchStation>(), e.Cmp<ResearchStation>());
				}
			}
		}
	}
}
