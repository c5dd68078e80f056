/*
 * Picks a random position in an owner's home region and stores it in a position variable. A
 * candidate tile must be dug, have no NoRoomAllowed room, and have zero enemy cost in four nav
 * cells. The candidates are shuffled, and the first one whose center lies outside every
 * GimmickDimensionRequirement bound wins. If none qualifies, it falls back to the owner's dungeon
 * heart attack spot, then to the first candidate, then to Pos.Zero.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Seltalia.Shared;
using Seltalia.Server;
using Seltalia.Server.Scripting;
using SeltaliaAsync.Evil;

namespace Seltalia.Server.Scripting.Action
{
    [Description("Returns a free spot in the dungeon of a given owner."),
    Category("Variable")]
    public class FindFreeTilePosition : ScriptActionImmediate
    {
        [PersistAttribute]
        OwnerEn ownerDungeon;

        [NoConstant, NoAllowNull, PersistAttribute]
        PosVariable variable;

        public FindFreeTilePosition () {
        }

        Pos GetFreeSpot() {
            Region region = Region.GetHomeRegion(ownerDungeon);
            LoggingBase<IComponent>.Assert(region != null && region.CloakedTileField != null, "Owner {0} does not have a home dungeon", ownerDungeon);

            List<Tile> freeTiles = new List<Tile>();
            TileFieldAccess cloakedTileField = region.CloakedTileField;
            CostFieldCombined costFieldEnemy = region.CostFieldEnemy;
            Tile regionTileOffset = new Tile(cloakedTileField.MinX, cloakedTileField.MinY);
            Tile regionTileSize   = new Tile(cloakedTileField.Width, cloakedTileField.Height);

            foreach (Tile tile in cloakedTileField.all) {
                if (!cloakedTileField.IsDigged(tile))
                    continue;

                if(Room.Get<NoRoomAllowed>(tile) != null) // Check if room can be builded above
                    continue;

                // A positive enemy cost in any of the four checked sub-cells rejects the tile;
                // only zero on all four keeps it.
                if(costFieldEnemy.GetCost(new NavCell(regionTileOffset, tile, 5)) > 0
                   || costFieldEnemy.GetCost(new NavCell(regionTileOffset, tile, 6)) > 0
                   || costFieldEnemy.GetCost(new NavCell(regionTileOffset, tile, 9)) > 0
                   || costFieldEnemy.GetCost(new NavCell(regionTileOffset, tile, 10)) > 0)
                    continue;

                freeTiles.Add(tile);
            }

            // Shuffled so repeated calls spread over the free tiles instead of always taking the
            // first one in field order.
            RandomUtil.RandomizeList<Tile>(freeTiles);

            foreach (Tile tile in freeTiles) {
                bool blocked = World.CmpList<GimmickDimensionRequirement>().Any(g => g.GetBounds().Contains(tile.Center));
                if (!blocked) {
                    return tile.Center;
                }
            }

            DungeonHeart heart = DungeonHeart.GetInstance(ownerDungeon);
            if (heart != null)
                return heart.AttackSpot;

            // Reached only when every candidate is blocked by a gimmick and there is no heart; the
            // first shuffled tile is then returned despite the block.
            if (freeTiles.Count > 0)
                return freeTiles[0].Center;

            return Pos.Zero;
        }

        public override void Perform (ScriptActivity parent) {
            variable.SetValue(parent, GetFreeSpot());
        }
    }
}
