/*
 * Multiplies the efficiency of the room the buffed entity stands in, if that room has the
 * component type given by room. Apply and each tile change look up the room under the entity.
 * SetCurrentBuffedRoom moves the bonus from the old room to the new one, and UnApply passes null
 * to take it back.
 */
using System;
using UnityEngine;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
    public class BuffIncreaseRoomEfficiency : Buff.Part
	{
        [Persist]
        [NeedsInterfaceOrBase(typeof(IComponent))]
        Type room;

        [Persist]
        [Hidden]
        Room currentBuffedRoom;

        [Persist]
        float efficiencyFactor = 2.0f;

        public Entity Entity { get; private set; }

        void SetCurrentBuffedRoom(Room r)
        {
            if (r != null && !r.Entity.Has(room))
            {
                r = null;
            }

            // For the same room again, returning here keeps the factor from being applied twice.
            if (currentBuffedRoom == r)
            {
                return;
            }

            if (currentBuffedRoom != null)
            {
                // Dividing by the same factor undoes the earlier multiply: with 2, a room at 1
                // goes to 2 while buffed and back to 1 afterwards.
                currentBuffedRoom.PerkEfficiencyFactor /= efficiencyFactor;
            }

            currentBuffedRoom = r;

            if (currentBuffedRoom != null)
            {
                currentBuffedRoom.PerkEfficiencyFactor *= efficiencyFactor;
            }
        }

        public override void Apply(Entity e)
        {
            Entity = e;
            e.Location.OnTileChanged.Register(OnTileChanged);
            SetCurrentBuffedRoom(Room.Get(e.Location.Tile));
        }

        void OnTileChanged(Tile oldTile)
        {
            // The room is taken from the tile the entity now stands on.
            SetCurrentBuffedRoom(Room.Get(Entity.Location.Tile));
        }

        public override void UnApply(Entity e)
        {
            e.Location.OnTileChanged.Unregister(OnTileChanged);
            SetCurrentBuffedRoom(null);
        }
	}
}
