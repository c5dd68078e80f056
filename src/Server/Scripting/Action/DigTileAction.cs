/*
 * Script action that digs out each tile of a tile area entity through the tile manager that owns
 * that tile, creating loot as it goes. Tiles are handled in area order. A tile with no manager
 * stops the loop, while mixing managers only produces a warning.
 */
using System;
using System.ComponentModel;
using SeltaliaAsync.Evil;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Room")]
    public class DigTileAction : ScriptActionImmediate
    {
        [NoAllowNull, EvilRequireComponent(typeof(TileArea)), Persist]
        public EntityVariable tileArea;

        public override void Perform(ScriptActivity parent)
        {
            var area = tileArea.GetCmp<TileArea>(parent);
            if (area == null) {
                parent.ScriptWarn("No tile area entity provided in ScriptAction: DigTileAction");
                return;
            }

            TileManager expectedTileManger = null;
            foreach (var tile in area.Tiles) {
                var tileManager = tile.GetTileManager();
                if (tileManager == null) {
                    parent.ScriptWarn("Cannot find TileField for Tile {0} in ScriptAction: DigTileAction",
                                tile);
                    // Tiles before this one have already been dug, so break leaves them destroyed
                    // and skips the rest.
                    break;
                }

                tileManager.DestroyTileAndCreateLoot(null, tile);

                // check if all tiles have the same tile manager
                if (expectedTileManger != null && expectedTileManger != tileManager) {
                    parent.ScriptWarn("You may not specify tiles of different TileFields in ScriptAction: DigTileAction (Tile: {0}; TileManager: {1} != {2})",
                                 tile, tileManager, expectedTileManger);

                }
                // Only the last manager seen is remembered, so each tile is compared with its
                // predecessor alone.
                expectedTileManger = tileManager;
            }
        }

    }
}
