/*
 * Fires a script trigger without arguments when a tile inside a configured area becomes discovered
 * and the owner's home region also reports it as discovered. Discovery changes for all tiles come
 * through one event on the TileManager type. The handler checks each one against the area, so
 * several tiles in the area can each fire the trigger.
 */
using System;
using SeltaliaAsync.Evil;

using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger
{
    [System.ComponentModel.Category("Room")]
    public class RoomTileAreaDiscovered : ScriptTrigger
    {
        // === Members ===

        [Persist, Constant, NoAllowNull]
        private TileArea area;

        /// <summary>
        /// Selects the home region whose tile field confirms the discovery. It does not filter by
        /// owner.
        /// </summary>
        [Persist, Constant]
        private OwnerEn owner;


        // === Methods ===

        // --- Constructor ---

        public RoomTileAreaDiscovered()
        {
        }

        // --- IScriptTrigger ---

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);
            // This event on the TileManager type reports discovery changes for all tiles.
            TileManager.TileDiscoveredStatusChanged.Register(OnTileDiscovered);
        }

        public override void DeInit()
        {
            TileManager.TileDiscoveredStatusChanged.Unregister(OnTileDiscovered);
            base.DeInit();
        }

        private void OnTileDiscovered(SeltaliaAsync.Evil.Tile tile, bool discovered)
        {
            // Reports a missing area, with the parent shown in the message.
            Assert(area != null, "RoomTileAreaDiscoverd has no specified TileArea: {0}", Parent);

            // The explicit null check stops Contains from being called on a null area even if the
            // assertion lets execution continue. Changes to undiscovered never fire.
            if (discovered && area != null && area.Contains(tile)
                && Region.GetHomeRegion(owner).TileManager.TileField.GetDiscovered(tile))
            {
                // Fires once for each matching tile. Discovering three tiles of the area fires
                // three times.
                DoTrigger();
            }
        }
    }
}
