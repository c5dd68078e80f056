/*
 * Fires a script trigger when a tile's dug status changes to the configured value, and passes that
 * tile on. All status changes arrive through one event on the TileManager type. The handler
 * compares each reported status with the digged field.
 */
using System.ComponentModel;

using SeltaliaAsync.Evil;

using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Tile")]
    public class TileDiggedStatusChanged : ScriptTrigger
    {
        // === Members ===

        [Persist, Constant]
        private OwnerEn player;

        /// <summary>
        /// Without a stored value this field is false, so only tiles changing to not dug would
        /// fire.
        /// </summary>
        [Persist, Constant]
        private bool digged;

        // === Methods ===

        // --- Constructor ---

        public TileDiggedStatusChanged()
        {
        }

        // --- IScriptTrigger ---

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);
            // Changes for all tiles arrive through this event on the TileManager type.
            TileManager.TileDiggedStatusChanged.Register(OnTileDiggedStatusChanged);
        }

        public override void DeInit()
        {
            TileManager.TileDiggedStatusChanged.Unregister(OnTileDiggedStatusChanged);
            base.DeInit();
        }

        /// <summary>
        /// The parameter digged hides the field, so the field is reached as this.digged.
        /// </summary>
        private void OnTileDiggedStatusChanged(SeltaliaAsync.Evil.Tile tile, bool digged)
        {
            // For example, with the field true, a tile reported as dug fires and a tile reported
            // as not dug is ignored.
            if (this.digged == digged)
            {
                // The tile from the event becomes the triggering tile.
                var triggeringTile = new TriggeringTile(tile);
                DoTrigger(triggeringTile);
            }
        }
    }
}
