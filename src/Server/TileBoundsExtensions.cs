/*
 * Converts world-space bounds into the tiles they cover, as a minimum tile plus a size.
 */
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
public static class TileBoundsExtensions
{
    public static TileBounds ToTileBounds(this EvilBounds b)
    {
        // 0.01f safety margin
        var min = (b.Min + new Pos(0.01f, 0.01f)).ToTile();
        // The 0.01 inset keeps an edge lying exactly on a tile border from including the next
        // tile. The size then adds 1 because both ends are inclusive.
        var max = (b.Max - new Pos(0.01f, 0.01f)).ToTile();
        return new TileBounds(min, max - min + new Tile(1, 1));
    }
}
}
