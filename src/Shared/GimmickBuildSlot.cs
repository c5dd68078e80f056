/*
 * Where a gimmick is built: on a tile, the floor, or surroundings.
 */
namespace Seltalia.Shared {
    public enum GimmickBuildSlot
    {
        Tile,
        Floor,
        Surrounding
    }
}
