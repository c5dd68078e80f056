/*
 * Fires a script trigger without arguments when one chosen tile becomes discovered and the owner's
 * home region also reports it as discovered. The tile is read from the parent's variables each
 * time an event arrives. The subscription is to an event on the TileManager type, so each
 * discovery change is checked against that tile.
 */
using System.ComponentModel;

using Seltalia.Shared;

// ReSharper disable once CheckNamespace 
namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Room")]
    public class RoomDiscovered : ScriptTrigger
    {
        // === Members ===

        [Persist, NoAllowNull]
        private TileVariable tile;

        /// <summary>
        /// Picks the home region whose tile field is consulted. It is not used as an owner filter.
        /// </summary>
        [Persist, Constant]
        private OwnerEn owner;


        // === Methods ===

        // --- Constructor ---

        public RoomDiscovered()
        {
        }

        // --- IScriptTrigger ---

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);
            // Discovery changes for all tiles arrive through this event on the TileManager type.
            TileManager.TileDiscoveredStatusChanged.Register(OnTileDiscovered);
        }

        public override void DeInit()
        {
            TileManager.TileDiscoveredStatusChanged.Unregister(OnTileDiscovered);
            base.DeInit();
        }

        /// <summary>
        /// The parameter tile hides the field, so the field is reached through this.tile.
        /// </summary>
        private void OnTileDiscovered(SeltaliaAsync.Evil.Tile tile, bool discovered)
        {
            // Three conditions must all hold: the change is toward discovered, the tile equals the
            // variable's current value, and the owner's home region tile field marks it
            // discovered. Changes back to undiscovered never fire.
            if (discovered && tile == this.tile.GetValue(Parent.VariableContainer)
                && Region.GetHomeRegion(owner).TileManager.TileField.GetDiscovered(tile))
            {
                // No triggering variables are passed, since the tile is already known to the
                // script.
                DoTrigger();
            }
        }
    }
}
