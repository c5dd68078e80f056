/*
 * Exposes a Unity terrain's own alpha maps through AlphaMapData by forwarding every read and write
 * to terrain.terrainData. The dimensions are fixed by the terrain data, so their setters throw
 * InvalidOperationException. The terrain must be assigned, through serialization or the write-only
 * Terrain property, before any call.
 */
using System;
using UnityEngine;

namespace Seltalia.Evil {
    public class TerrainAlphaMapData : AlphaMapData {
        [SerializeField]
        private Terrain terrain;

        // See AlphaMapData for documentation of these

        public override int AlphamapLayers {
            get { return terrain.terrainData.alphamapLayers; }
            set { throw new InvalidOperationException(); }
        }
        public override int AlphamapWidth {
            get { return terrain.terrainData.alphamapWidth; }
            set { throw new InvalidOperationException(); }
        }
        public override int AlphamapHeight {
            get { return terrain.terrainData.alphamapHeight; }
            set { throw new InvalidOperationException(); }
        }

        public Terrain Terrain {
            set { terrain = value; }
        }

        /// <summary>
        /// The result keeps the terrain data layout, [y, x, layer].
        /// </summary>
        public override float[,,] GetAlphamaps(int left, int top, int width, int height) {
            return terrain.terrainData.GetAlphamaps(left, top, width, height);
        }

        public override void SetAlphamaps(int left, int top, float[,,] alphamaps) {
            terrain.terrainData.SetAlphamaps(left, top, alphamaps);
        }

        public override Texture2D GetAlphamapTexture(int index) {
            return terrain.terrainData.GetAlphamapTexture(index);
        }
    }
}
