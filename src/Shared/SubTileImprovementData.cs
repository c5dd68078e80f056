/*
 * Records a wall upgrade on a tile, with a text form and list cleanup.
 */
using System;
using System.Collections.Generic;
using Seltalia.Server;
using SeltaliaAsync.Evil;

namespace Seltalia.Shared
{
    [Serializable]
    public class SubTileImprovementData
    {
        public int tile;
        public WallTier wallTier;
        public int wallTile;

        public override string ToString()
        {
            return $"{wallTier} {tile} {wallTile}";
        }

        /// <summary>
        /// Reads the ToString form tier, tile, wallTile: a tier name followed by 12 345 gives tile
        /// 12 and wallTile 345, while with only two parts, a tier then 345, tile becomes 0. Text
        /// without a space makes Substring throw.
        /// </summary>
        public static SubTileImprovementData Parse(string value)
        {
            int ixEnd = value.IndexOf(' ');
            int ixEnd2 = value.IndexOf(' ', ixEnd + 1);
            return new SubTileImprovementData
            {
                wallTier = Enum<WallTier>.Parse(value.Substring(0, ixEnd)),
                tile = ixEnd2==-1?0:int.Parse(value.Substring(ixEnd + 1, ixEnd2-ixEnd-1)),
                wallTile = int.Parse(ixEnd2==-1?value.Substring(ixEnd+1):value.Substring(ixEnd2 + 1))
            };
        }

        public static void RemoveRedundantEntries(List<SubTileImprovementData> wallUpgrades)
        {
            // i only advances when the entry stays, since RemoveAt shifts the next entry into slot
            // i; entries whose wall tile is already dug are removed as well.
            for (int i = 0; i < wallUpgrades.Count;)
            {
                SubTileImprovementData upgrade1 = wallUpgrades[i];
                bool remove = false;

                //duplicit
                for (int j = i + 1; j < wallUpgrades.Count; j++)
                {
                    SubTileImprovementData upgrade2 = wallUpgrades[j];
                    // Entries match on tile and wallTile alone, so an earlier entry with a later
                    // duplicate is removed and the last one survives, whatever its tier.
                    if (upgrade1.tile == upgrade2.tile && upgrade1.wallTile == upgrade2.wallTile)
                    {
                        remove = true;
                        break;
                    }
                }

                //already digged
                if (remove || Tile.Uncompress(upgrade1.wallTile).IsDigged())
                    wallUpgrades.RemoveAt(i);
                else
                    i++;
            }
        }
    }
}
