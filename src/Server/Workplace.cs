/*
 * Represents one work spot in a room. It finds its Room from its tile on first use and caches it
 * until OnRoomMerged clears the cache. It finds its Workstation by searching the RoomCollection at
 * its tile. GetWorkplaces returns an entity's provider workplaces, or an empty set.
 */
using System;
using System.Collections.Generic;
using Seltalia.Shared;
using System.Linq;
using UnityEngine;

namespace Seltalia.Server {

[RequireValidOwner]
public class Workplace : IComponent, IWorkplaceProvider, IValidatableObject { //!value

[Persist, Hidden, AllowNull] public Entity CurrentUnit;
[Persist, Hidden] private Room room; //private

IEnumerable<Workplace> IWorkplaceProvider.Workplaces {
	get {
		yield return this;
	}
}

public Entity Entity { get; private set; }

public OwnerEn Owner { get { return Room == null ? OwnerEn.Invalid : Room.Entity.Owner; } }

public Room Room {
	// A cached room stays in use until OnRoomMerged resets it, so a stale value persists if that
	// reset is not called.
	get { return room ?? (room = Seltalia.Server.Room.Get(Entity.Location.Tile)); }
}

public void OnRoomMerged() {
	room = null;
}

/// <summary>
/// Returns the first workstation at this tile that lists this workplace, or null when there is none
/// or no RoomCollection.
/// </summary>
public Workstation Workstation {
	get {
		var rc = Seltalia.Server.Room.Get<RoomCollection>(Entity.Location.Tile);
		if(rc == null)
			return null;
		foreach(var w in rc.Workstations) {
			if (w.Workplaces.Contains(this)) {
				return w;
			}
		}
		return null;
	}
}

public static IEnumerable<Workplace> GetWorkplaces(Entity entity) {
	if(entity == null)
		return EvilEnumerable.Empty<Workplace>();
	var wpp = entity.Cmp<IWorkplaceProvider>();
	if(wpp != null)
		return wpp.Workplaces;
	return EvilEnumerable.Empty<Workplace>();
}
}
}
