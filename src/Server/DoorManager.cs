/*
 * Tracks doors by tile and keeps a separate list of compressed tile keys for doors that currently
 * block, so callers can ask IsBlockedByDoor by coordinates. Doors join through AddDoor and leave
 * through RemoveDoor. Each registered door's state-change event updates the blocked list and
 * re-raises OnDoorLockedStateChanged for listeners. The static Instance caches the world's
 * DoorManager and fetches it again once the cached one is no longer valid.
 */
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class DoorManager : IComponent
    {
        private static DoorManager instance;

        [System.NonSerialized]
        private Dictionary<SeltaliaAsync.Evil.Tile, Door> doors = new Dictionary<SeltaliaAsync.Evil.Tile, Door>(SeltaliaAsync.Evil.TileComparer.Default);
        [System.NonSerialized]
        private List<int> blockedDoors = new List<int>();

        public Entity Entity { get; private set; }

        public static DoorManager Instance
        {
            get
            {
                if (ValidateObjectExtension.IsValid(instance))
                {
                    return instance;
                }
                instance = World.Cmp<DoorManager>();
                return instance;
            }
        }

        public EventRegistrar OnDoorLockedStateChanged {
            get { return new EventRegistrar(this, "OnDoorLockedStateChanged"); }
        }
        public void AddDoor(Door door)
        {
            doors[door.Entity.Location.Tile] = door;
            door.OnDoorStateChanged.Register(RaiseLockedStateChanged);
            if (door.EffectiveBlocked)
            {
                // Only doors that block at registration are listed here. Later changes arrive
                // through RaiseLockedStateChanged.
                blockedDoors.Add(door.Entity.Location.Tile.compressed);
            }
        }

        public void RemoveDoor(Door door)
        {
            // The event is raised and the handler unsubscribed only if a door was registered at
            // this tile, but the blocked entry is removed either way.
            if (doors.Remove(door.Entity.Location.Tile))
            {
                OnDoorLockedStateChanged.Raise();
                door.OnDoorStateChanged.Unregister(RaiseLockedStateChanged);
            }
            blockedDoors.Remove(door.Entity.Location.Tile.compressed);
        }

        void RaiseLockedStateChanged(Door sender)
        {
            if (sender.EffectiveBlocked)
            {
                // AddUnique keeps one entry per tile even when the state event fires again for a
                // door that is still blocked.
                blockedDoors.AddUnique(sender.Entity.Location.Tile.compressed);
            }
            else
            {
                blockedDoors.Remove(sender.Entity.Location.Tile.compressed);
            }
            OnDoorLockedStateChanged.Raise();
        }

        public bool IsBlockedByDoor(int x, int z)
        {
            return blockedDoors.Contains(SeltaliaAsync.Evil.Tile.Compressed(x, z));
        }

        public bool IsBlockedByDoor(SeltaliaAsync.Evil.Tile tile)
        {
            return blockedDoors.Contains(tile.compressed);
        }

        public Door GetDoor(SeltaliaAsync.Evil.Tile tile)
        {
            Door door;
            if(!doors.TryGetValue(tile, out door))
            {
                return null;
            }
            return door;
        }
    }
}
