/*
 * After a spawn, moves each unit that has a Location to a random tile in the entity's TileArea
 * where the unit's template fits, with the identity heading. Units with no fitting tile keep their
 * position.
 */
using System.Collections.Generic;
using System.Linq;
using SeltaliaAsync.Evil;
using Seltalia.Shared;

namespace Seltalia.Server
{
    [EvilRequireComponent(typeof(TileArea))]
    public class UnitSpawnerImmediatelyAtRandomTileInTileArea : UnitSpawnerProcess
    {
        public override void FinishSpawn(List<Entity> units, Raid raid)
        {
            foreach (var unit in units)
            {
                var loc = unit.Location;
                if (loc != null)
                {
                    var possibleTiles = GimmickDimensionRequirement.PossibleTilesInArea(unit.Template, Entity.Area).ToArray();
                    if (possibleTiles.Length > 0)
                    {
                        var dimReq = GimmickDimensionRequirement.GetDimRequirement(unit.Template);
                        var tile = RandomUtil.RandomItem(possibleTiles);
                        // The unit is shifted from the tile centre by 1.5 for each extra tile of
                        // its dimensions, e.g. dimensions (3,3) give an offset of (2,2) * 1.5 =
                        // (3,3).
                        loc.Position = tile.Center + (dimReq - new Pos(1, 1)) * 1.5f;
                        loc.Heading = Heading.Identity;
                    }
                }
            }
        }
    }
}
