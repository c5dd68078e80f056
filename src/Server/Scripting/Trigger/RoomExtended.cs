/*
 * Fires a script trigger for each tile added when a room is extended, filtered by the room's
 * owner. The Room type's extension event supplies the room and the tiles. Every tile that passes
 * fires the trigger on its own, with that tile as the triggering tile.
 */
using System.ComponentModel;

using SeltaliaAsync.Evil;
using Seltalia.Shared;

// ReSharper disable once CheckNamespace 
namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Room")]
    public class RoomExtended : ScriptTrigger
    {
        // === Members ===

        [Persist, Constant]
        private OwnerEn owner;


        // === Methods ===

        // --- Constructor ---

        public RoomExtended()
        {
        }

        // --- IScriptTrigger ---

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);
            // This is an event on the Room type, so extensions of rooms by all owners arrive here.
            Room.OnRoomExtended.Register(OnRoomExtended);
        }

        public override void DeInit()
        {
            Room.OnRoomExtended.Unregister(OnRoomExtended);
            base.DeInit();
        }

        /// <summary>
        /// For example, extending a room by two tiles with a matching owner fires twice. An empty
        /// tile array fires nothing.
        /// </summary>
        private void OnRoomExtended(Room room, SeltaliaAsync.Evil.Tile[] tiles)
        {
            foreach (SeltaliaAsync.Evil.Tile tile in tiles)
            {
                // SinglePlayer accepts any owner. Since the check uses only the room, all tiles of
                // one extension either fire or none do.
                if (owner == OwnerEn.SinglePlayer || owner == room.Entity.Owner)
                {
                    // Each firing carries just one tile.
                    var evlTile = new TriggeringTile(tile);
                    DoTrigger(evlTile);
                }
            }            
        }
    }
}
