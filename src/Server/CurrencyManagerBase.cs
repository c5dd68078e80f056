/*
 * Keeps per-tile currency amounts in two dictionaries: tiles that count as player storage and
 * tiles that do not. It keeps the running totals and one pile entity per tile in step with those
 * amounts. TryAdd and the Pay methods send every change through Set, which updates the dictionary,
 * the total and the pile together. Refresh rebuilds everything from the dictionaries: it moves
 * tiles whose usability changed, recounts the totals, recomputes capacity and pushes synch
 * updates. Reservations hold claims on a tile's amount. Picking up a pile moves currency into a
 * carried entity, and dropping that entity returns it to a room or a loot bag.
 */
using UnityEngine;
using System.Linq;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
    /// <summary>
    /// Subclasses supply the per-tile maximum, the storage tiles and rooms, the usability test, the
    /// synch hooks and the drop handling.
    /// </summary>
    public abstract class CurrencyManagerBase : Logging, IComponent, IComponentCreationCallback, IValidatableObject
    {
        #region Members


        /// <summary>
        /// Set adjusts this by each change to storage, and Refresh recounts it from scratch.
        /// </summary>
        [NonSerialized][Description("The total amount of currency the player posesses (not inside lootbags) in all rooms but not including 'resources dropped into non-rooms'.")]
	private float current;

        /// <summary>
        /// Set adjusts this by each change to unusableStorage, and Refresh recounts it from
        /// scratch.
        /// </summary>
        [NonSerialized][Description("The total amount of currency not inside lootbags and not inside rooms.")]
	private float currentNonUsable;

        /// <summary>
        /// Only Refresh recomputes this, through CalculateCapacity.
        /// </summary>
        [NonSerialized][Description("The total amount of usable currency the player can posses (storage capacity of all rooms)")]
	private float capacity;

        /// <summary>
        /// Scales WorkerCarryBaseCapacity in EffectiveWorkerCarryCapacity; for example, a base of
        /// 100 with a factor of 1.5 gives 150.
        /// </summary>
        [Persist]
	[Multiplicative]
	[Buffable]
	private float workerCarryingBonusFactor = 1.0f;

        /// <summary>
        /// Upper limit for a single CarriedTreasure; pickups take at most CarryMax minus what is
        /// already carried.
        /// </summary>
        [Persist]
	private float carryMax = 500;

        [Persist][Description("If true, grabbing in to a pile will try to grab carryMax. If false, it will try to grab exactly '1' currency.")]
	private bool carryAsMuchAsPossible = true;

        /// <summary>
        /// Get, IsTileFull and TryAdd read this dictionary first and fall back to unusableStorage
        /// when the tile is absent.
        /// </summary>
        [Hidden]
	[Persist]
	private Dictionary<Tile, float> storage = new Dictionary<Tile, float>(TileComparer.Default); // A dict is much better than listicules marked as 'N eliminated' when there are >2000 resources going on.
        [Hidden]
	[Persist]
	private Dictionary<Tile, float> unusableStorage = new Dictionary<Tile, float>(TileComparer.Default);

        /// <summary>
        /// A 2x1 pile entity is stored here under both of the tiles it covers.
        /// </summary>
        [Persist]
	[Hidden]
	private Dictionary<Tile, Entity> visualizations = new Dictionary<Tile, Entity>(TileComparer.Default);

	/// <summary>
	/// Not persisted. Each tile's list keeps tokens in reservation order, which
	/// IsReserveTokenAvailable depends on.
	/// </summary>
	private Dictionary<Tile, List<CurrencyReserveToken>> reserveTokens = new Dictionary<Tile, List<CurrencyReserveToken>>(TileComparer.Default);

        /// <summary>
        /// Spawned by PutIntoCarried when the owner has no CarriedTreasure yet.
        /// </summary>
        [EvilRequireComponent(typeof(CarriedTreasure))]
        [Persist]
	[Hidden]
	public EntityTemplate carriedTemplate;

        [Persist][Hidden][EvilRequireComponent(typeof(Loot))]
	private EntityTemplate lootTemplate;

        /// <summary>
        /// Lets repeated RefreshLater calls in one frame schedule a single Refresh.
        /// </summary>
        [Persist]
	[Hidden]
	private bool dirty;

        #endregion


        #region Methods


        [Persist]
	[Hidden]
	private EntityTemplate pileTemplate1x1;
	/// <summary>
	/// When null, AddVisualization never tries to join neighbouring tiles into one pile.
	/// </summary>
	[Persist][Hidden][AllowNull]
	private EntityTemplate pileTemplate2x1;

	protected CurrencyManagerBase()
	{
	}

	/// <summary>
	/// Called after the totals change so clients receive the new values.
	/// </summary>
	protected abstract void UpdateCurrentSynch();
	protected abstract ushort CapacitySynchId { get; }
	protected abstract float WorkerCarryBaseCapacity { get; }
	public abstract float GetMaxStorage(Tile tile);
	public abstract IEnumerable<Tile> AllStorageTiles { get; }
	public abstract IEnumerable<IRoomStorage> AllStorageRooms { get; }
	public abstract Type RoomType { get; }
	protected abstract bool IsPlayerUsableStorage(Tile tile);
	protected abstract void OnCarriedPutdown(EvilHandPickup sender);
	protected abstract AnimationPropsEn AnimationProp { get; }

	public Entity Entity { get; private set; }

	public virtual float Current { get { return current; } }
	/// <summary>
	/// Each access builds a new registrar bound to this component and the event name.
	/// </summary>
	public EventRegistrar CurrencyChanged { get { return new EventRegistrar(this, "CurrencyChanged"); } }
	public float CurrentNonUsable { get { return currentNonUsable; } }
	public float Capacity { get { return capacity; } }
	public float EffectiveWorkerCarryCapacity { get { return WorkerCarryBaseCapacity * workerCarryingBonusFactor; } }
	[Synch]
	public float CarryMax { get { return carryMax; } }
	public bool IsFull { get { return Current >= Capacity; } }

	/// <summary>
	/// A tile with a non-positive maximum counts as full. For example, with a maximum of 100 and
	/// 100 stored, the tile is full; with 99 stored, it is not.
	/// </summary>
	public bool IsTileFull(Tile tile)
	{
		float maxStorage = GetMaxStorage(tile);
		if (maxStorage <= 0)
			return true;
		float current;
		if (!storage.TryGetValue(tile, out current))
		{
			unusableStorage.TryGetValue(tile, out current);
		}
		return current >= maxStorage;
	}

	protected virtual float CalculateCapacity()
	{
		var capacity = 0f;
		foreach (var room in AllStorageRooms)
		{
			capacity += room.Capacity;
		}
		return capacity;
	}

	public IEnumerable<Tile> AllUnusableCurrencyTiles { get { return unusableStorage.Keys; } }

	/// <summary>
	/// Moves one tile's amount into the dictionary that matches its current usability.
	/// </summary>
	public void RefreshTileUsability(Tile tile)
	{
		var amount = Get(tile);
		if (amount == 0f)
			return;

		var isInUsableDict = storage.ContainsKey(tile);
		var isPlayerUsable = IsPlayerUsableStorage(tile);
		if (isInUsableDict == isPlayerUsable)
			return; // No change

		// Remove from old dict and add to new one
		Set(tile.Center, isInUsableDict, 0, amount);
		Set(tile.Center, isPlayerUsable, amount, 0);
	}

	/// <summary>
	/// Defers Refresh to the next frame, scheduling it once no matter how often this is called.
	/// </summary>
	public void RefreshLater()
	{
		if (dirty)
			return;
		dirty = true;
		AI.Updater.AddNextFrame(Refresh);
	}

	/// <summary>
	/// The dirty flag is cleared first so a RefreshLater issued during or after this call schedules
	/// a new pass.
	/// </summary>
	public void Refresh()
	{
		dirty = false;
		// Moves are collected first because the dictionaries cannot be changed while they are
		// being enumerated.
		var listToUsableDict = new List<KeyValuePair<Tile, float>>();
		var listToUnusabelDict = new List<KeyValuePair<Tile, float>>();
		foreach (var kv in unusableStorage)
		{
			if (IsPlayerUsableStorage(kv.Key))
			{
				listToUsableDict.Add(kv);
			}
		}
		foreach (var kv in storage)
		{
			if (!IsPlayerUsableStorage(kv.Key))
			{
				listToUnusabelDict.Add(kv);
			}
		}

		// PayFrom empties the unusable tile along with its pile. The original kv.Value then goes
		// back through the room, so it may land on nearer storage tiles or become loot if the room
		// is full.
		foreach (var kv in listToUsableDict)
		{
			var amount = kv.Value;
			PayFrom(kv.Key, ref amount);
			AddToRoomOrCreateLoot(kv.Value, kv.Key.Center);
		}

		// These entries move without going through Set, so their totals and piles are corrected by
		// the recount below.
		foreach (var kv in listToUnusabelDict)
		{
			storage.Remove(kv.Key);
			unusableStorage.Add(kv.Key, kv.Value);
		}

		// Update visualizations and current currency values and change events
		var oldCurrentNonUsable = currentNonUsable;
		var oldCurrent = current;

		currentNonUsable = 0;
		foreach (var kv in unusableStorage)
		{
			currentNonUsable += kv.Value;
			// Piles that already exist are updated with capacity included, which covers every tile
			// a 2x1 pile spans.
			if (!visualizations.ContainsKey(kv.Key))
			{
				AddVisualization(kv.Key.Center, unusableStorage);
			}
			else
			{
				UpdateVisualization(kv.Key, kv.Value, true);
			}
		}

		current = 0;
		foreach (var kv in storage)
		{
			current += kv.Value;
			if (!visualizations.ContainsKey(kv.Key))
			{
				AddVisualization(kv.Key.Center, storage);
			}
			else
			{
				UpdateVisualization(kv.Key, kv.Value, true);
			}
		}

		// Update capacity
		var capacity_ = CalculateCapacity();
		// The capacity is only sent through synch when it changes and the subclass provides a
		// nonzero synch id.
		if (capacity_ != capacity)
		{
			capacity = capacity_;
			if (CapacitySynchId != 0)
				NOMServer.Instance.SetDirty(this, CapacitySynchId, capacity);
		}

		if (oldCurrentNonUsable != currentNonUsable || oldCurrent != current)
			UpdateCurrentSynch();
	}

	/// <summary>
	/// The totals and capacity are not serialized, so they are rebuilt here from the persisted
	/// dictionaries.
	/// </summary>
	public virtual void OnEndCreate(bool isNewCreated)
	{
		Refresh();
	}

	/// <summary>
	/// Draws only from usable tiles, in dictionary order, and leaves any unpaid remainder in
	/// amount. For example, with tiles holding 30 and 50 and an amount of 60: the first tile is
	/// emptied, leaving 30 to pay, and the second drops to 20. The event and synch fire only if
	/// something was paid.
	/// </summary>
	public void PayAsMuchAsPossible(ref float amount)
	{
		if (amount <= 0)
			return;
		var oldAmount = amount;
		var remove = new List<Tile>();
		foreach (var kv in storage)
		{
			var newAmount = kv.Value - amount;

			// Is there more storage than we need?
			if (newAmount >= 0)
			{
				amount = 0;
				// Removing here inside the loop is possible only because break follows
				// immediately.
				Set(kv.Key.Center, true, newAmount, kv.Value);
				break;
			}
			else
			{
				//  Nope - fully remove this storage then
				amount -= kv.Value;
				// Emptied tiles are queued in remove because the enumeration of storage continues.
				Set( kv.Key.Center, true, 0,  kv.Value, remove);
			}
		}
		foreach (Tile tile in remove)
		{
			storage.Remove(tile);
		}
		if (oldAmount != amount)
		{
			CurrencyChanged.Raise();
			UpdateCurrentSynch();
		}
	}

	/// <summary>
	/// All-or-nothing against Current. If one usable tile covers the whole amount, it is taken from
	/// there. Otherwise the amount is drained across tiles; for example, 70 from tiles holding 30
	/// and 50 empties the first and leaves 10 on the second.
	/// </summary>
	public bool TryPay(float amount)
	{
		if (amount <= 0)
			return true;

		if (amount > Current)
			return false;

		// If a useable storage has enough currency, extract it all from there
		foreach (var kv in storage)
		{
			if (kv.Value >= amount)
			{
				var tile = kv.Key;
				Set(tile.Center, true, kv.Value - amount, kv.Value);
				if(kv.Value == amount)
					storage.Remove(kv.Key);
				CurrencyChanged.Raise();
				UpdateCurrentSynch();
				return true;
			}
		}

		var remove = new List<Tile>();

		// Extract emount from multiple storages
		foreach (var kv in storage)
		{
			if (kv.Value >= amount)
			{
				Set(kv.Key.Center, true, kv.Value - amount, kv.Value, remove);
				break;
			}
			else
			{
				Set(kv.Key.Center, true, 0, kv.Value, remove);
				amount -= kv.Value;
			}
		}
		foreach (var tile in remove)
		{
			storage.Remove(tile);
		}
		CurrencyChanged.Raise();
		UpdateCurrentSynch();
		return true;
	}

	/// <summary>
	/// Takes up to amount from one tile, usable or not, and returns the sum taken. For example, a
	/// tile holding 40 with an amount of 100 returns 40, leaves 60 in amount and removes the tile.
	/// </summary>
	public float PayFrom(Tile tile, ref float amount, Entity variationHint = null)
	{
		if (!tile.IsValid())
			return 0f;

		if (amount <= 0)
			return 0f;

		float value;
		var isUsable = true;
		if (!storage.TryGetValue(tile, out value))
		{
			if (!unusableStorage.TryGetValue(tile, out value))
			{
				return 0f;
			}
			isUsable = false;
		}

		var payment = Math.Min(amount, value);
		Set(tile.Center, isUsable, value - payment, value, variationHint: variationHint);
		amount -= payment;
		CurrencyChanged.Raise();
		UpdateCurrentSynch();
		return payment;
	}

	/// <summary>
	/// Returns Pos.Zero when there is no home region or no candidate. Candidates must be reachable
	/// from `from` in the home region's cost field. With dept above 0, a tile must hold at least
	/// dept both in total and after reservations: 50 stored with 30 reserved fails for dept 25.
	/// With dept 0, reservations are not checked.
	/// </summary>
	public Pos FindClosestUnreservedPileWithCurrency(Pos from, float dept = 0, Func<Pos, bool> predicate = null)
	{
		var home = Region.GetHomeRegion(Entity.Owner);
		if (home == null)
			return Pos.Zero;
		var cf = home.CostFieldUnitsInHomeRegion;

		var tiles = storage.Concat(unusableStorage)
			.Where(kv => FlowFieldManager.Instance.IsReachable(cf, @from, kv.Key.Center));

		if (dept > 0f)
		{
			tiles = tiles.Where(kv => kv.Value >= dept && kv.Value - GetReservedAmount(kv.Key) >= dept);
		}
		var nonReserved = tiles.Select(kv => kv.Key);

		if (predicate != null)
			nonReserved = nonReserved.Where(t => predicate(t.Center));

		var nearestTile = ServerUtils.FindNearestTile(cf, from.ToTile(), t => t, nonReserved);
		return nearestTile != default(Tile) && nearestTile != Tile.Invalid ? nearestTile.Center : Pos.Zero;
	}

	/// <summary>
	/// Appends to the list without clearing it. Tiles are not filtered by reachability here.
	/// </summary>
	public virtual void GetAllPilesWithCurrency(List<Pos> list, Func<Pos, bool> predicate = null)
	{
		var home = Region.GetHomeRegion(Entity.Owner);
		if (home == null)
			return;

		var tiles = storage.Concat(unusableStorage)
			.Select(kv => kv.Key);

		if (predicate != null)
			tiles = tiles.Where(t => predicate(t.Center));
		list.AddRange(tiles.Select(t => t.Center));
	}

	/// <summary>
	/// Does not check the available amount; availability is judged later by
	/// IsReserveTokenAvailable. Returns null for amounts of zero or below.
	/// </summary>
	public CurrencyReserveToken Reserve(Tile tile, float amount)
	{
		if (amount <= 0)
			return null;
		var reserveToken = new CurrencyReserveToken(tile, amount, this);
		reserveTokens.AddToList(tile, reserveToken);
		return reserveToken;
	}

	public void Unreserve(CurrencyReserveToken token)
	{
		reserveTokens.RemoveFromList(token.Tile, token);
		token._CleanManager();
	}

	/// <summary>
	/// A token is available only if the tile covers its own amount plus every token reserved before
	/// it on that tile. For example, a tile holding 100 with tokens A 60, B 30 and C 20 leaves 40
	/// after A and 10 after B, then goes negative at C, so only C is unavailable.
	/// </summary>
	public bool IsReserveTokenAvailable(CurrencyReserveToken token)
	{
		if (!token.Manager.IsValid() || token.Manager != this)
			return false;
		var availiable = Get(token.Tile);
		if (availiable < token.Amount)
			return false;

		List<CurrencyReserveToken> list;
		if (!reserveTokens.TryGetValue(token.Tile, out list))
			return false;

		foreach (var reserveToken in list)
		{
			availiable -= reserveToken.Amount;
			if (availiable < 0)
				return false;
			if (reserveToken == token)
				break;
		}
		return true;
	}

	private float GetReservedAmount(Tile tile)
	{
		List<CurrencyReserveToken> reserves;
		if (!reserveTokens.TryGetValue(tile, out reserves))
			return 0f;
		return reserves.Sum(t => t.Amount);
	}

	/// <summary>
	/// Returns the stored amount minus all reservations, floored at 0. For example, 100 stored with
	/// reservations of 60 and 50 gives 0.
	/// </summary>
	public float GetAvailable(Tile tile)
	{
		var availiable = Get(tile);
		List<CurrencyReserveToken> reserves;
		if (reserveTokens.TryGetValue(tile, out reserves))
		{
			foreach (var reserveToken in reserves)
			{
				availiable -= reserveToken.Amount;
				if (availiable <= 0)
					return 0;
			}
		}
		return availiable;
	}

	/// <summary>
	/// Try to add 'amount' currency at the given position. If there is insufficient space left, 'amount' is set to the leftover amount, and it returns false.
	/// </summary>
	/// <param name="position">The position containing the tile to add to.</param>
	/// <param name="amount">The amount to add - as ref as it is returned if an overflow had to be issued.</param>
	public bool TryAdd(Pos position, ref float amount, Entity variationHint = null)
	{
		if (amount <= 0)
			return true;

		// Pos.Zero serves elsewhere as a "no position" value, so it is never stored as a pile
		// position.
		if (position == Pos.Zero)
		{
			LoggingBase<IComponent>.Fail("Can not add to 0,0. Tell Dana.");
			return false;
		}

		var tile = position.ToTile();

		if (!tile.IsValid())
			return false;

		// The existing amount is read from either dictionary, but the target dictionary is chosen
		// by IsPlayerUsableStorage at the time of this call.
		if (!storage.TryGetValue(tile, out var value))
		{
			unusableStorage.TryGetValue(tile, out value);
		}

		var maxCapacity = GetMaxStorage(tile);
		var space = maxCapacity - value;
		// A full tile leaves amount unchanged and raises no event.
		if (space <= 0)
		{
			return false;
		}

		if (space >= amount)
		{
			Set(position, IsPlayerUsableStorage(tile), value + amount, value, variationHint: variationHint);
			amount = 0;

			var ev = CurrencyChanged;
			ev.Raise();
			UpdateCurrentSynch();
			return true;
		}
		else
		{
			// Partial fill: with a maximum of 100, 80 stored and an amount of 50, the tile becomes
			// 100, amount becomes 30, and the method returns false.
			Set(position, IsPlayerUsableStorage(tile), maxCapacity, value, variationHint: variationHint);
			amount -= space;

			CurrencyChanged.Raise();
			UpdateCurrentSynch();
			return false;
		}
	}



	// Set is called for every change in an existing pile, or for a new pile. 
	// But it can be either a usable or unusable storage.
	private void Set(Pos pos, bool usable, float newAmount, float oldAmount, List<Tile> toRemove = null, Entity variationHint = null)
	{
		var tile = pos.ToTile();
		var dict = usable ? storage : unusableStorage;
		if (newAmount == 0)
		{
			if (toRemove != null)
				toRemove.Add(tile);
			else
				dict.Remove(tile);
		}
		else
		{
			dict[tile] = newAmount;
		}

		// Change current amount and visualization pile
		if (usable)
			current += newAmount - oldAmount;
		else
			currentNonUsable += newAmount - oldAmount;

		// Moving from empty to non-empty creates a pile, moving from non-empty to empty destroys
		// it, and any other positive amount only updates the pile's displayed value.
		if (newAmount > 0f && oldAmount == 0f)
		{
			AddVisualization(pos, dict, variationHint);
		}
		else if (newAmount == 0f && oldAmount > 0f)
		{
			RemoveVisualization(tile, dict, variationHint);
		}
		else if (newAmount > 0)
		{
			UpdateVisualization(tile, newAmount, false, variationHint);
		}
	}

	// Set visualization amount and, if requested, its capacity (from all tiles the pile covers)
	private void UpdateVisualization(Tile tile, float newAmount, bool includeCapacity, Entity variationHint = null)
	{
		Entity visualization;
		if (visualizations.TryGetValue(tile, out visualization) && visualization.IsValid())
		{
			var pile = visualization.Cmp<CurrencyPile>();
			if (pile != null)
			{
				if (variationHint != null && pile.Current < newAmount)
				{
					SendVariationHint(variationHint, pile);
				}
				pile.Current = newAmount;

				if (includeCapacity)
				{
					var capacity = 0f;
					var dim = visualization.Cmp<GimmickDimensionRequirement>();
					if (dim != null)
					{
						var region = Region.GetRegion(tile.Center);
						foreach (var t in dim.GetBounds().GetAllTouchedTiles(region.TileField.internalData))
							capacity += GetMaxStorage(t);
					}
					else
					{
						capacity += GetMaxStorage(tile);
					}
					pile.Capacity = capacity;
				}
			}
		}
	}

	/// <summary>
	/// The four axis neighbours. Each AddVisualization shuffles this shared array in place, so the
	/// join direction is random.
	/// </summary>
	private static Pair<int, int>[] dirs = new[]
	{
		Pair.Create(1, 0),
		Pair.Create(-1, 0),
		Pair.Create(0, 1),
		Pair.Create(0, -1)
	};

	/// <summary>
	/// s is the dictionary the tile belongs to, so a pile only joins a neighbour from the same
	/// dictionary. An existing pile on the tile is logged as a failure and left alone.
	/// </summary>
	private void AddVisualization(Pos pos, Dictionary<Tile, float> s, Entity variationHint = null)
	{
		var tile = pos.ToTile();

		if (visualizations.ContainsKey(tile))
		{
			LoggingBase<IComponent>.Fail(
				"Unexpected visualization found on {0} at {1}",
				tile,
				pos);
			return;
		}

		if (pileTemplate2x1 != null) // If the visual has potential of being 2x1, try it out
		{
			RandomUtil.RandomizeList(dirs);
			foreach (var d in dirs)
			{
				if (TryJoin(tile, s, d.First, d.Second, variationHint : variationHint))
					return;
			}
		}
		SetSingleVisualization(pos, variationHint);
	}

	private void SetSingleVisualization(Pos pos, Entity variationHint)
	{
		var tile = pos.ToTile();
		SetVisualization(tile, new PosHead(pos, RandomUtil.Heading()), pileTemplate1x1, Get(tile), GetMaxStorage(tile), variationHint);
	}

	/// <summary>
	/// Registers OnBeforePickupPile so that picking up a pile goes through PutIntoCarried. The
	/// entity is recorded under the tile only after EndCreate.
	/// </summary>
	protected virtual Entity SetVisualization(Tile tile, PosHead location, EntityTemplate template, float current, float capacity, Entity variationHint)
	{
		var p = Entity.BeginCreate(template);
		p.Location.location = location;
		var p_pile = p.Cmp<CurrencyPile>();
		if (p_pile != null)
		{
			p_pile.Current = current;
			p_pile.Capacity = capacity;
		}
		if (p.Pickup != null)
			p.Pickup.BeforePickup.Register(OnBeforePickupPile);

		if (variationHint != null)
		{
			// Special effect to hint that something is approaching from variationHint to the target.
			SendVariationHint(variationHint, p_pile);
		}

		World.EndCreate(p);

		visualizations[tile] = p;
		return p;
	}

	private void SendVariationHint(Entity entity, CurrencyPile pile)
	{
		var info = new UpcomingCurrencyVariationInfo
			{
				FromTargetId = entity.Id,
				AnimationProp = AnimationProp
			};
		RCollectiblePileClient.SetUpcomingVisualization(pile, info);
	}

	/// <summary>
	/// The picked-up pile is swapped for the carried entity, or for nothing when it has no
	/// CurrencyPile or nothing is moved into a new carrier.
	/// </summary>
	private void OnBeforePickupPile(EvilHandPickup pickup, EvilHandPickup.ReplacementPickup replacement)
	{
		var pile = pickup.Entity.Cmp<CurrencyPile>();

		if (pile == null)
		{
			replacement.Replacement = null;
			return;
		}
		var amount = pile.Current;
		PutIntoCarried(pickup.Entity.Location.location, ref replacement.Replacement, ref amount, true);
	}

	/// <summary>
	/// If the owner already has a CarriedTreasure, the currency goes into it and no replacement is
	/// returned. Otherwise a new carried entity is built at fromPlace and filled before EndCreate.
	/// When removeFromGround is false, the amount is not taken from any tile.
	/// </summary>
	public void PutIntoCarried(PosHead fromPlace, ref Entity replacement, ref float amount, bool removeFromGround)
	{
		if (amount <= 0)
		{
			replacement = null;
			return;
		}

		var tile = fromPlace.Position.ToTile();
		var carried = World.CmpList<CarriedTreasure>(Entity.Owner).FirstOrDefault();
		if (carried != null)
		{
			DoPutIntoCarried(tile, ref amount, carried, removeFromGround);
			replacement = null;
			return;
		}

		var p = Entity.BeginCreate(carriedTemplate);
		p.Location.location = fromPlace;
		var pickup = p.Cmp<EvilHandPickup>();
		if (pickup != null)
		{
			pickup.PutdownFinished.Register(OnCarriedPutdown);
		}

		var treasure = p.Cmp<CarriedTreasure>();
		DoPutIntoCarried(tile, ref amount, treasure, removeFromGround);

		World.EndCreate(p);
		replacement = p;
	}

	private void DoPutIntoCarried(Tile tile, ref float amount, CarriedTreasure carried, bool removeFromGround)
	{
		if (removeFromGround)
		{
			// The change is measured by what PayFrom actually removed. For example, with 450
			// carried, CarryMax 500, a tile holding 80 and an amount of 80: 50 is picked, carried
			// becomes 500 and amount becomes 30.
			var amountThatShouldBePickedUp = GetAmountThatShouldBePickedUp(amount, carried, tile);

			if (amountThatShouldBePickedUp > 0)
			{
				var orig = amountThatShouldBePickedUp;

				var workerEntity = World.Cmp<ServerEvilHand>(Entity.Owner);

				PayFrom(tile, ref amountThatShouldBePickedUp, workerEntity == null ? null : workerEntity.Entity); // Extract from the ground

				var change = orig - amountThatShouldBePickedUp;
				carried.Current += change;
				amount -= change;
			}
		}
		else // Take from void
		{
			var x = Math.Min(amount, CarryMax - carried.Current);
			amount -= x;
			carried.Current += x;
		}
	}

	/// <summary>
	/// When carryAsMuchAsPossible is false, only 1 or 0 is returned; with less than 1 unit of room,
	/// nothing is picked.
	/// </summary>
	private float GetAmountThatShouldBePickedUp(float amount, CarriedTreasure carried, Tile tile)
	{
		if (amount <= 0)
			return 0;

		var carriedCurrency = carried == null ? 0f : carried.Current;
		var maxPick = Math.Min(CarryMax - carriedCurrency, Get(tile));
		if(carryAsMuchAsPossible)
			return Math.Min(maxPick, amount); // Always pick as much from the tile as possible
		else
		{
			return maxPick >= 1f ? 1 : 0; // Pick exactly 1 if there is room for it - otherwise pick 0 (it does not fit).
		}
	}

	/// <summary>
	/// The whole carried amount goes to the room at the drop point, or to loot, so amount always
	/// ends at 0.
	/// </summary>
	protected virtual void DoDropCarried(EvilHandPickup sender, ref float amount)
	{
		var workerEntity = World.Cmp<ServerEvilHand>(Entity.Owner);

		AddToRoomOrCreateLoot(amount, sender.Entity.Location.Position, workerEntity == null ? null : workerEntity.Entity);

		amount = 0;
	}

	/// <summary>
	/// A join is skipped whenever NextChance(80f) returns true. The neighbour must be dug and must
	/// hold currency in the same dictionary. A neighbour's existing pile larger than 1x1 blocks the
	/// join; a 1x1 pile is destroyed and replaced.
	/// </summary>
	private bool TryJoin(Tile tile, Dictionary<Tile, float> s, int dx, int dz, Entity variationHint)
	{
		if(pileTemplate2x1 == null)
			return false;
		if(RandomUtil.NextChance(80f))
			return false;
		var nextTile = new Tile(tile.X + dx, tile.Z + dz);
		if (!nextTile.IsDigged())
			return false;

		float amount;
		if (!s.TryGetValue(nextTile, out amount) || amount == 0)
			return false;

		Entity existingVisualization;
		if (visualizations.TryGetValue(nextTile, out existingVisualization) && existingVisualization.IsValid())
		{
			var dim = GimmickDimensionRequirement.GetDimRequirement(existingVisualization);
			if(dim.X > 1 || dim.Z > 1)
				return false; // Found an existing but too large visualization

			World.Destroy(existingVisualization);
		}

		// Visualize two tiles
		var rot = RandomUtil.NextBool() ? 0f : 180f;
		if (dz != 0)
			rot += 90f;
		// SetVisualization maps the tile itself, and this line maps the neighbour, so both tiles
		// share one entity with their amounts and maxima summed.
		visualizations[nextTile] = SetVisualization(tile, new PosHead((tile.Center + nextTile.Center) / 2f, new Heading(rot)), pileTemplate2x1, amount + Get(tile), GetMaxStorage(tile) + GetMaxStorage(nextTile), variationHint);

		return true;
	}


	/// <summary>
	/// Debug menu action that groups tiles by pile entity and logs the mapped tiles beside the
	/// tiles the pile's bounds cover, so mismatches show up.
	/// </summary>
	[ServerContextMenu]
	public void PrintVisualization()
	{
		// Find all currency piles
		var pileToTiles = new Dictionary<Entity, List<Tile>>();
		foreach (var kv in visualizations)
		{
			pileToTiles.AddToList(kv.Value, kv.Key);
		}
		foreach (var kv in pileToTiles)
		{
			var pileTiles = string.Join(", ", kv.Value.Select(v => v.ToString()).ToArray());
			var boundsTiles = string.Empty;
			var dim = kv.Key.Cmp<GimmickDimensionRequirement>();
			if (dim != null)
			{
				var bounds = dim.GetBounds();
				var region = Region.GetRegion(kv.Key.Location.Position);
				foreach (var t in bounds.GetAllTouchedTiles(region.TileField.internalData))
				{
					if (boundsTiles != string.Empty) 
						boundsTiles += ", ";
					boundsTiles += t;
				}
			}
			kv.Key.Location.Info(kv.Key + " - " + pileTiles + " - " + boundsTiles);
		}

	}

	/// <summary>
	/// Destroying a multi-tile pile rebuilds a 1x1 pile with its own amount on each other tile it
	/// covered. A different entity found on such a tile is destroyed, and the new pile is placed 40
	/// to 90 percent of the way from that entity's position toward the tile centre.
	/// </summary>
	private void RemoveVisualization(Tile tile, Dictionary<Tile, float> s, Entity variationHint = null)
	{
		Entity p;
		if (!visualizations.TryGetValue(tile, out p))
			return;
		visualizations.Remove(tile);
		if (!p.IsValid())
			return;
		var dim = p.Cmp<GimmickDimensionRequirement>();
		if (dim != null)
		{
			var region = Region.GetRegion(tile.Center);
			foreach (var t in dim.GetBounds().GetAllTouchedTiles(region.TileField.internalData))
			{
				if (t == tile)
					continue; // already removing it

				var pos = t.Center;

				LoggingBase<IComponent>.Assert(visualizations.ContainsKey(t) && visualizations[t] == p,
					"visualizations dictionary is corrupt for tile {0}. Expected '{1}' but was '{2}'", t, p,
					visualizations.ContainsKey(t) ? visualizations[t] : null);

				if (visualizations.ContainsKey(t) && visualizations[t] != p)
				{
					// Unexpectedly, there was another visualization element on this tile.
					// Probably a join that was not supposed to join.
					// First remove it.
					var e = visualizations[t];
					var newPos = e.Location.Position;
					pos = Pos.Lerp(newPos, pos, RandomUtil.NextFloat(0.4f, 0.9f));
					World.Destroy(e);
					visualizations.Remove(t);
				}
				
				SetSingleVisualization(pos, variationHint);

			}
		}
		else if(variationHint != null)
		{
			var info = new UpcomingCurrencyVariationInfo {FromTargetId = variationHint.Id, AnimationProp = AnimationProp};
			RCollectiblePileClient.SetUpcomingVisualization(p, info);
		}

		World.Destroy(p);
	}

	/// <summary>
	/// Checks usable storage first; a tile in neither dictionary returns 0.
	/// </summary>
	public float Get(Tile tile)
	{
		float val;
		if (!storage.TryGetValue(tile, out val))
			unusableStorage.TryGetValue(tile, out val);
		return val;
	}

    #endregion // Methods


	public Loot CreateLoot(float amount, Pos place)
	{
		this.Assert(amount > 0, "Trying to create a lootbag without currency in it?");
		this.Assert(lootTemplate != null, "lootTemplate is not set for {0}.", GetType().Name);
		var p = Entity.BeginCreate(lootTemplate);
		var loot = p.Cmp<Loot>();
		loot.Current += amount;
		// Records the concrete manager type on the loot.
		loot.ResourceManagerType = GetType();
		p.Location.Position = place;
		p.Location.Heading = RandomUtil.Heading();
		World.EndCreate(p);
		return loot;
	}

	/// <summary>
	/// Inside a storage room of RoomType, the amount fills that room's storage tiles nearest first,
	/// with the exact position kept for the drop tile itself. Outside a room, only the drop tile is
	/// tried. Any remainder becomes loot; for example, 120 dropped into a room with 100 free yields
	/// a loot bag of 20.
	/// </summary>
	public void AddToRoomOrCreateLoot(float amount, Pos position, Entity variationHint = null)
	{
		var r = Room.Get(RoomType, position.ToTile()) as IRoomStorage;

		if (amount > 0 && r != null)
		{
			// Add to the closest storage tiles first.
			foreach (var t in r.StorageTiles.OrderBy(t => t.Center.DistanceSq(position)))
			{
				TryAdd(t == position.ToTile() ? position : t.Center, ref amount, variationHint);
				if (amount <= 0)
					return;
			}
		}

		if (amount > 0 && r == null)
		{
			// No room detected. Just add it here.
			TryAdd(position, ref amount, variationHint);
		}

		if (amount > 0)
		{
			// No room to store currency - create a loot.
			CreateLoot(amount, position);
		}
	}

	/// <summary>
	/// Whatever a partial TryAdd leaves over becomes loot.
	/// </summary>
	public void AddOrCreateLootAtPosition(float amount, Pos position, Entity variationHint = null)
	{
		if (TryAdd(position, ref amount, variationHint))
			return;
		// No room to store currency - create a loot.
		CreateLoot(amount, position);
	}

	/// <summary>
	/// Tries, in order: the given position if it is usable storage, then a random point on each
	/// storage tile, then the fallback positions or the given position again. Each step only
	/// receives the remainder left by the ones before it.
	/// </summary>
	public void AddOrCreateLootGlobal(float amount, [Optional] Pos position /* Defaults to zero, which means "all storages" */)
	{
		if(amount <= 0)
			return;

		// Try to add close to specified position
		if (position != Pos.Zero && IsPlayerUsableStorage(position.ToTile()) && TryAdd(position, ref amount))
		{
			return;
		}

		// Try to add to a reachable room
		foreach (var tile in AllStorageTiles)
		{
			if(TryAdd(tile.GetRandomPoint(), ref amount))
				return;
		}

		if (amount > 0)
		{
			if (position == Pos.Zero)
			{
				foreach (var fallbackLootPosition in FallbackLootPositions)
				{
					TryAdd(fallbackLootPosition, ref amount);
					if (amount <= 0)
						break;
				}
			}
			else
			{
				if (!TryAdd(position, ref amount))
					CreateLoot(amount, position);
			}
        }
    }

	/// <summary>
	/// Empty by default; subclasses override this to offer places for currency that fits nowhere
	/// else.
	/// </summary>
	protected virtual IEnumerable<Pos> FallbackLootPositions { get { return EvilEnumerable.Empty<Pos>(); } }
}
}
