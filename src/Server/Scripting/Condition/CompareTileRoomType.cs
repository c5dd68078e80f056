/*
 * Condition for a single tile. With a room type set, it is true when the tile's room entity has
 * that component; with none set, it is true when the tile has no room. equal=false inverts the
 * outcome.
 */
using System;
using System.ComponentModel;
using Seltalia.Shared;
using Seltalia.Server;
using Seltalia.Server.Scripting;
using SeltaliaAsync.Evil;

namespace Seltalia.Server.Scripting.Condition
{
    [Category("Room")]
    public class CompareTileRoomType : ScriptCondition
    {
        [PersistAttribute, NoAllowNull]
        TileVariable tile;

        [PersistAttribute, Constant, NeedsInterfaceOrBase(typeof(IRoom)), NoAllowNull, NeedsInterfaceOrBase(typeof(IComponent))]
        Type room;

        [PersistAttribute]
        bool equal = true;


        public CompareTileRoomType () {
        }

        public override bool CheckCondition(ScriptVariableContainer variableContainer) {
            Tile value = this.tile.GetValue(variableContainer);
            Room room = Room.Get(value);
            return !equal ^ (this.room != null ? room != null && room.Entity.Has(this.room) : room == null);
        }
    }
}
