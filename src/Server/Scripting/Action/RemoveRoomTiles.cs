/*
 * Script action that removes the tiles of a tile area from the room that covers them. Every tile
 * is checked first and all must belong to one room. Any tile without a room, or in a different
 * room, stops the action with a warning before anything is removed.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using SeltaliaAsync.Evil;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Room")]
    public class RemoveRoomTiles : ScriptActionImmediate
    {
        [NoAllowNull, EvilRequireComponent(typeof(TileArea)), Persist]
        public EntityVariable tileArea;
        
        public override void Perform (ScriptActivity parent)
        {
            var area = tileArea.GetCmp<TileArea>(parent);
            if (area == null) {
                parent.ScriptWarn("No tile area entity provided in ScriptAction: RemoveRoomTiles");
                return;
            }

            Room foundRoom = null;

            foreach (var tile in area.Tiles) {
                var room = Room.Get(tile);
                if (room == null) {
                    parent.ScriptWarn("There is no room at tile {0} in ScriptAction: RemoveRoomTiles", tile);
                    return;
                } else if (foundRoom == null) {
                    foundRoom = room;
                } else if (foundRoom != room) {
                    parent.ScriptWarn("Room at {0} is {1}, which does match the room of another tile in area, {2}, in ScriptAction: RemoveRoomTiles", 
                                        tile, room, foundRoom);
                    return;
                }
            }

            // This is reached with no room only when the area has no tiles, because a tile without
            // a room returns earlier.
            if (foundRoom == null) {
                parent.ScriptWarn("Empty tile area in script ScriptAction: RemoveRoomTiles");
                return; 
            }

            // The room's owner is passed along with a copy of the area's tile collection.
            Room.Remove(foundRoom.Entity.Owner, new List<Tile>(area.Tiles));
        }
    }
}
