/*
 * Fires a script trigger for each tile of a room once that room is built, filtered by the room's
 * owner. One event on the Room type delivers every built room together with its tiles. Each
 * matching tile fires the trigger separately, with that tile as the triggering tile.
 */
using System.ComponentModel;

using SeltaliaAsync.Evil;
using Seltalia.Shared;

// ReSharper disable once CheckNamespace 
namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Room")]
    public class RoomBuilt : ScriptTrigger
    {
        // === Members ===

        [Persist, Constant]
        private OwnerEn owner;


        // === Methods ===

        // --- Constructor ---

        public RoomBuilt()
        {
        }

        // --- IScriptTrigger ---

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);
            // This is an event on the Room type, so rooms built by all owners arrive here.
            Room.OnRoomBuilt.Register(OnRoomBuilt);
        }

        public override void DeInit()
        {
            Room.OnRoomBuilt.Unregister(OnRoomBuilt);
            base.DeInit();
        }

        /// <summary>
        /// For example, a room with three tiles whose owner matches fires the trigger three times.
        /// An empty tile array fires nothing.
        /// </summary>
        private void OnRoomBuilt(Room room, SeltaliaAsync.Evil.Tile[] tiles)
        {
            foreach (SeltaliaAsync.Evil.Tile tile in tiles)
            {
                // The check depends only on the room, so either every tile of the room fires or
                // none does. SinglePlayer here means any owner.
                if (owner == OwnerEn.SinglePlayer || owner == room.Entity.Owner)
                {
                    // Each tile is wrapped on its own, so each firing carries one tile.
                    var evlTile = new TriggeringTile(tile);
                    DoTrigger(evlTile);
                }
            }            
        }
    }
}
