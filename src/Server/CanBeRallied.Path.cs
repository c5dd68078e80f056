using System.Collections.Generic;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
    public partial class CanBeRallied
    {
        /// <summary>
        /// Shortest four-connected walk over dug tiles from 'from' to 'target', doors ignored, listed
        /// backwards: index 0 is the target, the last entry is 'from'. Empty when both are the same
        /// tile, null when no walk exists.
        /// </summary>
        private List<Tile> FindReversePath(Tile from, Tile target)
        {
            if (from == target)
                return new List<Tile>();

            var cameFrom = new Dictionary<Tile, Tile>(TileComparer.Default);
            var open = new Queue<Tile>();
            cameFrom[from] = from;
            open.Enqueue(from);
            while (open.Count > 0)
            {
                Tile tile = open.Dequeue();
                if (tile == target)
                {
                    var path = new List<Tile>();
                    for (Tile t = target; t != from; t = cameFrom[t])
                        path.Add(t);
                    path.Add(from);
                    return path;
                }
                foreach (Tile next in tile.FourNeighbours())
                {
                    if (cameFrom.ContainsKey(next) || !next.IsDigged())
                        continue;
                    cameFrom[next] = tile;
                    open.Enqueue(next);
                }
            }
            return null;
        }
    }
}
