/*
 * Keeps one marker object per marked tile, keyed by the tile's compressed int, and a marker can
 * carry several layers at once. The static methods all work through the single instance that
 * EvilAwake registers, so they fail if called before it or after EvilDestroy. Marking a tile
 * either creates its marker or adds a layer to it. Unmarking strips layers and destroys the marker
 * once its layer reads None. Dig-status changes from the local player's own tile managers, and
 * room tile changes, refresh the visual of any marker on the affected tile.
 */
#define DEBUG
using System.Collections.Generic;
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Seltalia.Client
{
    public static class MarkerLayerExtensions
    {
        public static bool Is(this MarkerLayer self, MarkerLayer layer)
        {
            return self == layer;
        }

        public static bool Has(this MarkerLayer self, MarkerLayer layer)
        {
            // True when every bit of layer is also set in self, so a marker with Hover and
            // Highlight Has Hover; Is needs an exact match instead. With layer None (0) this is
            // true for any self.
            return (self & layer) == layer;
        }
    }

    public class TileMarkerManagerClient : EvilBehaviour
    {
        public Texture highlightMarker;
        public Color highlightColor = new Color(1, 1, 0, 1);

        static TileMarkerManagerClient instance = null;

        private Dictionary<int, TileMarker> tileMarker;
        private Dictionary<int, TileMarker> tileHighlights;

        #region Init
        protected override void EvilAwake()
        {
            base.EvilAwake();

            // Only one manager may exist, because the static interface reaches everything through
            // this single instance.
            LoggingBase<Object>.Assert(this, instance == null, "Cannot create TileMarkerManager twice!");

            instance = this;

            tileMarker = new Dictionary<int, TileMarker>();
            tileHighlights = new Dictionary<int, TileMarker>();
        }
        #endregion

        #region Init
        protected override void EvilStart()
        {
            base.EvilStart();

            var mgrs = TileManagerClient.AllTileManagers;

            for (int i = 0; i < mgrs.Count; i++)
            {
                var tileManager = mgrs[i];

                // Only tile managers owned by the local player get the handler; EvilDestroy
                // applies the same filter when removing it.
                if (OwnerClient.Get(tileManager) != OwnerClient.Myself)
                    continue;

                tileManager.TileDiggedStatusChange += TileChanged;
            }

            RoomClient.OnRoomTileChanged += RoomTileChanged;
        }

        protected override void EvilDestroy()
        {
            LoggingBase<Object>.Assert(this, instance == this, "TileMarkerManager.OnDestroy called but we're not registered as instance?");
            instance = null;

            var mgrs = TileManagerClient.AllTileManagers;

            for (int i = 0; i < mgrs.Count; i++)
            {
                var tileManager = mgrs[i];

                if (OwnerClient.Get(tileManager) != OwnerClient.Myself)
                    continue;

                tileManager.TileDiggedStatusChange -= TileChanged;
            }

            RoomClient.OnRoomTileChanged -= RoomTileChanged;

            base.EvilDestroy();
        }
        #endregion

        #region Callbacks
        void TileChanged (int tileCompressed)
        {
            TileMarker marker;
            // Tiles without a marker are ignored, so changes to unmarked tiles cost only a lookup.
            if (tileMarker.TryGetValue(tileCompressed, out marker))
                marker.UpdateVisual();
        }

        void RoomTileChanged(RoomClient room, Tile tile)
        {
            TileChanged(tile.compressed);
        }
        #endregion

        #region Static Interface
        public static IEnumerable<Tile> MarkedTiles
        {
            get
            {
                // Enumerates the dictionary keys lazily, so marking or unmarking tiles while
                // iterating this changes the collection mid-enumeration and throws.
                foreach (int compressedTile in instance.tileMarker.Keys)
                    yield return Tile.Uncompress(compressedTile);
            }
        }

        public static TileMarker MarkTile(Tile tile, MarkerLayer layer, Texture texture, Color color)
        {
            int compressedTile = tile.compressed;

            if (layer == MarkerLayer.Hover)
            { // Only 1 tile should be marked as "Hover" at any time. So unmark other possible occurrences.
                // Both flags are true, so Hover is cleared on dug and undug tiles alike, while
                // other layers on those markers stay.
                UnmarkTiles(layer, true, true);
            }

            TileMarker m;

            if (!instance.tileMarker.TryGetValue(compressedTile, out m))
            {
                // A fresh marker has its Layer set to exactly this layer; an existing one merges
                // the new layer, texture and color through AddLayer.
                m = TileMarker.CreateMarker(tile, layer, texture, color);
                m.Layer = layer;
                instance.tileMarker.Add(compressedTile, m);
            }
            else
            {
                m.AddLayer(layer, texture, color);
            }

            OnCollectionChanged();

            return m;
        }

        public static void UnmarkTile(Tile tile, MarkerLayer layer)
        {
            int compressedTile = tile.compressed;

            TileMarker m;

            // An unmarked tile returns here without changing anything.
            if (!instance.tileMarker.TryGetValue(compressedTile, out m))
                return;

            m.RemoveLayer(layer);

            // Once the last layer is gone the marker is destroyed and its entry removed, so the
            // dictionary keeps no empty markers.
            if (m.Layer.Is(MarkerLayer.None))
            {
                TileMarker.DestroyMarker(ref m);
                instance.tileMarker.Remove(compressedTile);
            }

            OnCollectionChanged();
        }

        public static void UnmarkTiles(MarkerLayer layer, bool floor = true, bool wall = true)
        {
            // Keys are collected first and removed after the loop, because a Dictionary cannot be
            // changed while it is being enumerated.
            var removeMe = new List<int>();

            foreach (var kvp in instance.tileMarker)
            {
                int compressedTile = kvp.Key;
                TileMarker m = kvp.Value;

                if (m == null)
                { // The tile marker has been deleted, clean up
                    removeMe.Add(compressedTile);
                    continue;
                }
                
                if (!m.Layer.Has(layer))
                    continue;
                
                Tile tile = Tile.Uncompress(compressedTile);
                var tileField = TileManagerClient.GetCloakedTileField(tile);
                // Tiles with no cloaked tile field are skipped and keep the layer.
                if (tileField == null)
                    continue;
                bool digged = tileField.IsDigged(tile);

                // && binds before ||: with floor=true and wall=false only dug tiles lose the
                // layer; with both true every marker that Has it loses it.
                if (floor && digged || wall && !digged)
                {
                    m.RemoveLayer(layer);
                    if (m.Layer.Is(MarkerLayer.None))
                    {
                        removeMe.Add(compressedTile);
                    }
                }
            }

            for (int i = 0; i < removeMe.Count; i++)
            {
                TileMarker m = instance.tileMarker[removeMe[i]];
                TileMarker.DestroyMarker(ref m);
                instance.tileMarker.Remove(removeMe[i]);
            }

            OnCollectionChanged();
        }

        [RPCTarget]
        public static void HighlightTile(Tile tile, MarkerHighlightType type, Template room = null)
        {
            // Goes through MarkTile, so a tile that is already marked only gains the Highlight
            // layer, and the returned marker then receives the room and highlight type.
            var marker = MarkTile(tile, MarkerLayer.Highlight, instance.highlightMarker, instance.highlightColor);
            marker.HighlightRoom = room;
            marker.Highlight = type;
        }

        [RPCTarget]
        public static void RemoveHighlight(Tile tile)
        {
            UnmarkTile(tile, MarkerLayer.Highlight);
        }

        static void OnCollectionChanged()
        {
        }
        #endregion
    }
}
