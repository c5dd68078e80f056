/*
 * Fires a script trigger for each tile of a newly created room, filtered by the room's owner. The
 * Room type's creation event supplies the room and its tiles. Every tile that passes the filter
 * fires the trigger once, with that tile as the triggering tile.
 */
using System.ComponentModel;

using SeltaliaAsync.Evil;

using Seltalia.Shared;

// ReSharper disable once CheckNamespace 
namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Room")]
    public class RoomCreated : ScriptTrigger
    {
        // === Members ===

        [Persist, Constant]
        private OwnerEn owner;


        // === Methods ===

        // --- Constructor ---

        public RoomCreated()
        {
        }

        // --- IScriptTrigger ---

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);
            // This is an event on the Room type, so room creations for all owners arrive here.
            Room.OnRoomCreated.Register(OnRoomCreated);
        }

        public override void DeInit()
        {
            Room.OnRoomCreated.Unregister(OnRoomCreated);
            base.DeInit();
        }

        /// <summary>
        /// For example, a new room covering four tiles with a matching owner fires four times. With
        /// an empty tile array nothing fires.
        /// </summary>
        private void OnRoomCreated(Room room, SeltaliaAsync.Evil.Tile[] tiles)
        {
            foreach (SeltaliaAsync.Evil.Tile tile in tiles)
            {
                // Owner SinglePlayer accepts every room; any other value accepts only rooms whose
                // entity has that owner. The result is the same for all tiles of one room.
                if (owner == OwnerEn.SinglePlayer || owner == room.Entity.Owner)
                {
                    // One triggering tile is created for each tile that passes.
                    var evlTile = new TriggeringTile(tile);
                    DoTrigger(evlTile);
                }
            }            
        }
    }
}
