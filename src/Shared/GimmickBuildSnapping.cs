/*
 * How gimmick placement snaps: freely, or to nav cells, tiles or crystals.
 */
namespace Seltalia.Shared{
    public enum GimmickBuildSnapping
    {
        Free,
        NavCell,
        Tile,
        Crystal
    }
}
