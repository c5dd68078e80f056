/*
 * A production room whose stored amount, Current, is the sum of the owner WorkshopManager's
 * per-tile amounts, while Capacity comes from the RoomCollection. Work and evil interest are
 * allowed while a workstation is researching, even if the room is full. Otherwise they need
 * workstations and free space.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Seltalia.Internal.Server;
using System.Linq;
using UnityEngine;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server {

[EvilRequireComponent(typeof(RoomCollection))] 
public class Workshop : ProductionRoom, IEvilInterestRoomChecker, IRoomStorage {
	[NonSerialized, Synch]
	float current;

	public float Current {
		get { return current; }
		private set { ServerUtils.Set(this, 58386, ref current, value); }
	}

	public bool IsFull { get { return Current >= Capacity; } }
	public CurrencyManagerBase CurrencyManager { get { return Entity.GetManager<WorkshopManager>(); } }

	public bool CanFullfillEvilInterest(Entity unit) {
		return roomCollection.HasWorkstations && (!IsFull || roomCollection.AnyWorkstationIsResearching);
	}

	[NonSerialized]
	RoomCollection roomCollection;

	/// <summary>
	/// Handlers are registered only on new creation and only if a WorkshopManager exists. Current
	/// is recalculated every time, loads included.
	/// </summary>
	public override void OnEndCreate(bool isNewCreated) {
		roomCollection = Entity.Cmp<RoomCollection>();
		base.OnEndCreate(isNewCreated);
		if(isNewCreated) {
			var wm = Entity.GetManager<WorkshopManager>(false);
			if(wm != null) {
				wm.CurrencyChanged.Register0(OnCurrentChanged);
				Entity.OnOwnerChanged.Register0(OnCurrentChanged);
				roomCollection.OnWorkstationCreated.Register(OnWorkstationCreated);
				wm.RefreshLater();
			}
		}
		OnCurrentChanged();
	}

	/// <summary>
	/// Adjusts the room collection's capacity for the manager before recalculating Current.
	/// </summary>
	private void OnWorkstationCreated() {
		roomCollection.TryFixCurrencyCapacity(Entity.GetManager<WorkshopManager>());
		OnCurrentChanged();
	}

	void OnCurrentChanged() {
		var wm = Entity.GetManager<WorkshopManager>(false);
		if(wm == null)
			return;
		var current = 0f;

		foreach(var tile in Area.Tiles) {
			current += wm.Get(tile);
		}
		Current = current;
	}

	/// <summary>
	/// Research overrides fullness; otherwise the room must have space and workstations and meet
	/// the base checks.
	/// </summary>
	public override bool CanWorkHere() {
		if(roomCollection.AnyWorkstationIsResearching)
			return true;

		return !IsFull && roomCollection.HasWorkstations && base.CanWorkHere();
	}

	public IEnumerable<Pair<IEnumerable<Pos>, Entity>> GetEntitiesOfEvilInterest() {
		// One pair per workstation, holding the centres of every tile that workstation touches.
		return from w in roomCollection.Workstations select Pair.Create(from t in ServerUtils.GetAllTouchedTiles(w.Entity) select t.Center, w.Entity);
	}

	public float Capacity { get { return roomCollection.Capacity; } }

	public IEnumerable<Tile> StorageTiles { get { return Area.Tiles; } }
}
}
