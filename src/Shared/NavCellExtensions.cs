/*
 * Converts a world position to a nav cell index by offsetting by the start tile and truncating
 * each axis.
 */
using SeltaliaAsync.Evil;

namespace Seltalia.Shared {
public static class NavCellExtensions {
    public static NavCell ToNavCell(this Pos self, Tile start) {
        var x = (int)((self.X - start.X * Tile.SIZE) / NavCell.Width);
        var z = (int)((self.Z - start.Z * Tile.SIZE) / NavCell.Width);
        return new NavCell(x, z);
    }
}
}
