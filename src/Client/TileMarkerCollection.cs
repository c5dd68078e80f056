using SeltaliaAsync.Evil;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Seltalia.Client
{
    /// <summary>
    /// Simple debug help to mark some tiles via colored texture quad.
    /// </summary>
    class TileMarkerCollection
    {
        /// <summary>
        /// Keyed by the tile's compressed int, so each tile holds at most one marker; MarkedTiles
        /// rebuilds tiles from these keys.
        /// </summary>
        private Dictionary<int, TileMarker> debugMarkers = new Dictionary<int, TileMarker>();

        /// <summary>
        /// Destructor.
        /// </summary>
        ~TileMarkerCollection()
        {
            // Runs on the finalizer thread, so the Unity calls made here and in Clear happen off
            // the main thread.
            if (debugMarkers.Count > 0)
            {
                Debug.LogError("TileMarkerCollection was not cleaned up!");

                //clear forgotten markers - which can easily happen in the editor
                Clear();
            }
        }

        /// <summary>
        /// Gets list of marked tiles.
        /// </summary>
        public IEnumerable<Tile> MarkedTiles
        {
            get
            {
                foreach (int compressedTile in debugMarkers.Keys)
                {
                    yield return Tile.Uncompress(compressedTile);
                }
            }
        }

        /// <summary>
        /// Clears all markers.
        /// </summary>
        public void Clear()
        {
            // Removes through RemoveMarker so each quad is destroyed, not only dropped from the
            // dictionary; every pass removes one key, so the loop ends.
            while (debugMarkers.Count > 0)
            {
                RemoveMarker(debugMarkers.First().Key);
            }
        }

        /// <summary>
        /// Marks tile with color.
        /// If tile is already marked, it's found and the colors are compared and updated if necessary.
        /// </summary>
        public void SetTileColor(Tile tile, Color color, Texture texture)
        {
            TileMarker marker;
            // Only the colour is compared, so an existing marker of the same colour keeps its old
            // texture even if a different one is passed.
            if (debugMarkers.TryGetValue(tile.compressed, out marker))
            {
                if (marker.color == color)
                {
                    return;
                }
                RemoveMarker(tile);
            }

            // The old marker is gone by now, so a failed creation leaves the tile unmarked rather
            // than showing a stale colour.
            TileMarker tileMarker = TileMarker.CreateMarker(tile, MarkerLayer.Debug, texture, color);
            Log.Assert(tileMarker != null);
            if (tileMarker == null)
            {
                return;
            }

            debugMarkers.Add(tile.compressed, tileMarker);
        }

        public void SetSingleTileColor(Tile tile, Color color, Texture texture)
        {
            TileMarker marker;
            // A tile already shown in the requested colour returns early and keeps every other
            // marker as well.
            if (debugMarkers.TryGetValue(tile.compressed, out marker))
            {
                if (marker.color == color)
                {
                    return;
                }
            }

            // Clears all markers, including this tile's own, so afterwards only the new marker
            // exists.
            while (debugMarkers.Count > 0)
            {
                RemoveMarker(debugMarkers.First().Key);
            }


            TileMarker tileMarker = TileMarker.CreateMarker(tile, MarkerLayer.Debug, texture, color);
            Log.Assert(tileMarker != null);
            if (tileMarker == null)
            {
                return;
            }

            debugMarkers.Add(tile.compressed, tileMarker);
        }

        /// <summary>
        /// Removes marker.
        /// </summary>
        /// <param name="t"></param>
        public void RemoveMarker(Tile t)
        {
            RemoveMarker(t.compressed);
        }

        /// <summary>
        /// Remove existing marker.
        /// </summary>
        /// <param name="compressedTile"></param>
        private void RemoveMarker(int compressedTile)
        {
            // find marker
            TileMarker marker;
            // Unknown tiles are ignored, so removing twice or removing an unmarked tile is
            // harmless.
            if (!debugMarkers.TryGetValue(compressedTile, out marker))
            {
                return;
            }

            // remove
            if (marker != null)
            {
                TileMarker.DestroyMarker(ref marker);
            }
            // The key is removed even when the stored marker is null, so Clear always terminates.
            debugMarkers.Remove(compressedTile);
        }
    }
}
