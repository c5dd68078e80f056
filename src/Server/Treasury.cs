/*
 * Tracks gold kept on a room's tiles. CurrentGold is the sum of the owner TreasureManager's
 * amounts over the area, and Capacity is GoldPerTile times the number of tiles. On first creation
 * it subscribes to tile, owner, currency and gold-per-tile changes. When the owner changes, it
 * moves those subscriptions to the new owner's manager. Units with evil interest are drawn here
 * while any gold is stored, and sent to the tiles that hold it.
 */
using System;
using System.Collections.Generic;
using Seltalia.Shared;
using System.Linq;
using SeltaliaAsync.Evil;

namespace Seltalia.Server {

public class Treasury : IDisposable, IEvilInterestRoomChecker, IComponent, IComponentCreationCallback, IRoomStorage, IRoom, IValidatableObject { //!value
	[NonSerialized] TileArea area;
	[NonSerialized, Synch] float currentGold;
	[Synch] private float goldCapacity;

	public Entity Entity { get; private set; }

	public float CurrentGold {
		get { return currentGold; }
		private set { ServerUtils.Set(this, 63182, ref currentGold, value); }
	}

	public float Capacity {
		get { return goldCapacity; }
		private set { ServerUtils.Set(this, 6789, ref goldCapacity, value); }
	}

	public bool IsFull {
		get { return CurrentGold >= Capacity; }
	}

	public CurrencyManagerBase CurrencyManager { get { return Entity.GetManager<TreasureManager>(); } }

	public void OnEndCreate(bool isNewCreated) {
		area = Entity.Area;
		if(isNewCreated) {
			area.TileAreaChanged.Register(OnTileChanged);
			Entity.OnOwnerChanged.Register(OnOwnerChanged);
			// Passing OwnerEn.Invalid runs the first subscription and calculation without
			// unregistering from any previous manager.
			OnOwnerChanged(Entity, OwnerEn.Invalid);
		} else {
			// On load nothing is registered here; both values are only recalculated.
			RecalculateGoldCapacity();
			OnGoldChanged();
		}
	}

	/// <summary>
	/// Detaches from the old owner's manager and refreshes it, then recalculates and attaches to
	/// the new owner's manager, if there is one.
	/// </summary>
	void OnOwnerChanged(Entity entity, OwnerEn oldOwner) {
		if(oldOwner != OwnerEn.Invalid) {
			var old = ManagerComponentHelper.GetInstance<TreasureManager>(oldOwner, false);
			if(old != null) {
				old.Refresh();
				old.CurrencyChanged.Unregister(OnGoldChanged);
				old.GoldPerTileChanged.Unregister(OnGoldPerTileChanged);
			}
		}

		var tm = Entity.GetManager<TreasureManager>(false);
		OnGoldChanged();
		OnGoldPerTileChanged(tm);
			
		if(tm != null) {
			tm.Refresh();
			tm.CurrencyChanged.Register(OnGoldChanged);
			tm.GoldPerTileChanged.Register(OnGoldPerTileChanged);
		}
	}

	void OnGoldChanged() {
		var current = 0f;
		var treasureManager = Entity.GetManager<TreasureManager>();

		foreach(var tile in area.Tiles) {
			current += treasureManager.Get(tile);
		}
		CurrentGold = current;
	}

	void OnTileChanged(Tile tile, bool added) {
		var tm = Entity.GetManager<TreasureManager>();
		RecalculateGoldCapacity(tm);
		tm.RefreshTileUsability(tile);
		tm.Refresh();
	}

	void OnGoldPerTileChanged(TreasureManager tm) {
		RecalculateGoldCapacity(tm);
	}

	void RecalculateGoldCapacity(TreasureManager tm = null) {
		if(tm == null)
			tm = Entity.GetManager<TreasureManager>();
		// For example, GoldPerTile 500 over 9 tiles gives a capacity of 4500.
		Capacity = tm.GoldPerTile * area.Count;
	}

	public void Dispose() {
		var tm = Entity.GetManager<TreasureManager>(false);
		if(tm != null) {
			tm.Refresh();
		}
	}

	public bool CanFullfillEvilInterest(Entity unit) {
		return CurrentGold > 0f;
	}

	public IEnumerable<Pair<IEnumerable<Pos>, Entity>> GetEntitiesOfEvilInterest() {
		var tm = Entity.GetManager<TreasureManager>();
		// Yields one pair: the centres of tiles holding gold, with this entity.
		yield return Pair.Create(from t in area.Tiles where tm.Get(t) > 0f select t.Center, Entity);
	}

	public IEnumerable<Tile> StorageTiles { get { return area.Tiles; } }
}
}
