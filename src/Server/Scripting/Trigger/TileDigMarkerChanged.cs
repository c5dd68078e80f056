/*
 * Fires a script trigger when a tile's dig marker changes to the configured state, and passes that
 * tile on. The player field selects which DigManager instance is subscribed to. Init and DeInit
 * both look that instance up by the field, and the handler compares each reported marker state
 * with markedForDigging.
 */
using System.ComponentModel;

using SeltaliaAsync.Evil;

using Seltalia.Server;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Tutorial")]
    public class TileDigMarkerChanged : ScriptTrigger
    {
        // === Members ===

        [Persist, Constant]
        private OwnerEn player;

        /// <summary>
        /// Defaults to true, so unless changed only newly marked tiles fire. Setting it to false
        /// makes only tiles that lose their marker fire.
        /// </summary>
        [Persist, Constant]
        private bool markedForDigging = true;

        // === Methods ===

        // --- Constructor ---

        public TileDigMarkerChanged()
        {
        }

        // --- IScriptTrigger ---

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);

            // Each player has its own DigManager instance, so only that player's marker changes
            // arrive here.
            ManagerComponent<DigManager>.GetInstance(player).OnMarkedForDiggingChanged.Register(OnMarkedForDiggingChanged);
        }

        public override void DeInit()
        {
            // Uses the same player lookup as Init to remove the handler from the right instance.
            ManagerComponent<DigManager>.GetInstance(player).OnMarkedForDiggingChanged.Unregister(OnMarkedForDiggingChanged);

            base.DeInit();
        }

        private void OnMarkedForDiggingChanged(SeltaliaAsync.Evil.Tile tile, bool marked)
        {
            // For example, with the default true, marking a tile fires and unmarking it does not.
            if (marked == markedForDigging)
            {
                // The tile whose marker changed becomes the triggering tile.
                var triggeringTile = new TriggeringTile(tile);
                DoTrigger(triggeringTile);
            }
        }
    }
}
