/*
 * Two conditions over the tiles of a TileArea entity and the room each tile sits in.
 * CompareTileAreaRoomType needs every tile to pass the per-tile test and stops at the first
 * failure. CompareAnyTileAreaRoomType needs only one passing tile and stops at the first success.
 * A missing or empty area is false for both. For three tiles, two in the room type and one without
 * a room, equal=true gives false for the all-version and true for the any-version.
 */
using System;
using System.ComponentModel;
using Seltalia.Shared;
using Seltalia.Server;
using Seltalia.Server.Scripting;
using SeltaliaAsync.Evil;

namespace Seltalia.Server.Scripting.Condition
{
    [Category("Room"), Description("Use this if you want area tiles to be /all/ of a certain room type (equal=true), or /none/ of the given room type (equal=false)")]
    public class CompareTileAreaRoomType : ScriptCondition
    {
        [PersistAttribute, NoAllowNull, EvilRequireComponent(typeof(TileArea))]
        public EntityVariable tileArea;

        [PersistAttribute, Constant, NeedsInterfaceOrBase(typeof(IRoom)), NoAllowNull, NeedsInterfaceOrBase(typeof(IComponent))]
        Type room;

        [PersistAttribute]
        bool equal = true;

        public CompareTileAreaRoomType () {
        }

        public override bool CheckCondition(ScriptVariableContainer variableContainer) {

            // Checks the variable field itself before any lookup, and logs against the container's
            // parent.
            if(this.tileArea == null) {
                LoggingBase<IComponent>.Fail(variableContainer.Parent, "CompareTileAreaRoomType tileArea variable is not set");
                return false;
            }

            bool fulfilled = true;

            TileArea cmpTileArea = this.tileArea.GetCmp<TileArea>(variableContainer);
            if(cmpTileArea == null || cmpTileArea.Count == 0)
                return false;

            foreach(var tile in cmpTileArea.Tiles) {

                Room cmpRoom = Room.Get(tile);
                // Per tile: with a room type set, a match means the tile's room entity has that
                // component; with none set, a match means the tile has no room. equal=false
                // inverts each tile's result.
                fulfilled &= !equal ^ (this.room != null ? cmpRoom != null && cmpRoom.Entity.Has(this.room) : cmpRoom == null);

                if(!fulfilled)
                    break;
            }

            return fulfilled;
        }
    }

    [Category("Room"), Description("Use this if you want area tiles to be at least one /of/ a certain room type (equal=true), or at least one /not of/ the given room type (equal=false)")]
    public class CompareAnyTileAreaRoomType : ScriptCondition
    {
        [PersistAttribute, NoAllowNull, EvilRequireComponent(typeof(TileArea))]
        public EntityVariable tileArea;

        [PersistAttribute, Constant, NeedsInterfaceOrBase(typeof(IRoom)), NoAllowNull, NeedsInterfaceOrBase(typeof(IComponent))]
        Type room;

        [PersistAttribute]
        bool equal = true;

        public CompareAnyTileAreaRoomType () {
        }

        public override bool CheckCondition(ScriptVariableContainer variableContainer) {
            TileArea cmpTileArea = this.tileArea.GetCmp<TileArea>(variableContainer);
            if(cmpTileArea == null || cmpTileArea.Count == 0)
                return false;

            foreach(var tile in cmpTileArea.Tiles) {

                Room cmpRoom = Room.Get(tile);
                // Same per-tile test as CompareTileAreaRoomType; the first passing tile ends the
                // check.
                bool fulfilled = !equal ^ (this.room != null ? cmpRoom != null && cmpRoom.Entity.Has(this.room) : cmpRoom == null);

                if(fulfilled)
                    return true;
            }

            return false;
        }
    }

}
