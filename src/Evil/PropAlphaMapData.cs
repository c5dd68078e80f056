/*
 * Holds terrain splat weights in its own RGBA textures rather than in the terrain, four layers per
 * texture: layer l lives in texture l/4, channel l%4. CopyFromTerrain takes the dimensions and all
 * weights from a terrain. SetAlphamaps and GetAlphamaps convert between float[y, x, layer] arrays
 * and texture pixels, first creating or resizing textures through PrepareTextures. Changing the
 * width or height resamples the existing textures with nearest-neighbour sampling.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Seltalia.Evil {
    public class PropAlphaMapData : AlphaMapData {
        [SerializeField]
        private int alphamapWidth;

        [SerializeField]
        private int alphamapLayers;

        [SerializeField]
        private int alphamapHeight;

        [SerializeField]
        private Texture2D[] textures;

        // See AlphaMapData for documentation of these
        public override int AlphamapLayers {
            get { return alphamapLayers; }
            set { alphamapLayers = value; }
        }
        public override int AlphamapWidth {
            get { return alphamapWidth; }
            // Setting the width and then the height resamples twice, once at the intermediate
            // size.
            set { alphamapWidth = value; AdjustResolution(); }
        }
        public override int AlphamapHeight {
            get { return alphamapHeight; }
            set { alphamapHeight = value; AdjustResolution(); }
        }

        private void OnEnable() {
        }
        /// <summary>
        /// The texture array is emptied only in play mode; in the editor the textures are kept.
        /// </summary>
        private void OnDisable() {
            if (!Application.isPlaying)
                return;

            if (textures != null) {
                TextureExtensions.ResizeTexture2DArray(ref textures, 0);
            }
        }

        /// <summary>
        /// Fields are set directly rather than through the properties, so no resampling happens
        /// before the textures are rebuilt from the terrain's full alpha map.
        /// </summary>
        public void CopyFromTerrain(Terrain terrain) {
            alphamapLayers = terrain.terrainData.alphamapLayers;
            alphamapWidth = terrain.terrainData.alphamapWidth;
            alphamapHeight = terrain.terrainData.alphamapHeight;
            var data = terrain.terrainData.GetAlphamaps(0, 0, AlphamapWidth, AlphamapHeight);
            FillTextures(data);
        }

        /// <summary>
        /// Sizes the array to AlphamapTextureCount and creates missing textures as linear RGBA32
        /// without mipmaps, clamped and bilinear; existing textures of another size are resampled.
        /// </summary>
        private void PrepareTextures() {            
            int AlphamapCount = AlphamapTextureCount;
            TextureExtensions.ResizeTexture2DArray(ref textures, AlphamapCount);
            for (int i = 0; i < AlphamapCount; i++) {
                if (!textures[i]) { // Texture creation
                    textures[i] = new Texture2D(AlphamapWidth, AlphamapHeight, TextureFormat.RGBA32, false, true);
                    textures[i].name = "PropAlphaMapData";
                    textures[i].wrapMode = TextureWrapMode.Clamp;
                    textures[i].filterMode = FilterMode.Bilinear;
                } else if (textures[i].width != AlphamapWidth || textures[i].height != AlphamapHeight) {
                    AdjustResolution(textures[i]);
                }
            }
        }

        private void AdjustResolution() {
            for (int i = 0; i < textures.Length; i++) {
                AdjustResolution(textures[i]);
            }
        }

        /// <summary>
        /// Old pixels are read before Resize because Resize leaves the contents undefined. Each new
        /// pixel takes the old pixel at the proportional integer position, e.g. widening 4 to 8
        /// maps x=5 to 4*5/8 = 2.
        /// </summary>
        private void AdjustResolution(Texture2D texture) {
            Color[] oldPixels = texture.GetPixels();
            int oldWidth = texture.width;
            int oldHeight = texture.height;

            texture.Resize(AlphamapWidth, AlphamapHeight);
            Color[] newPixels = texture.GetPixels();

            int newWidth = texture.width;
            int newHeight = texture.height;
            for (int y = 0; y < newHeight; y++) {
                int oldY = (oldHeight * y) / newHeight;
                for (int x = 0; x < newWidth; x++) {
                    int oldX = (oldWidth * x) / newWidth;
                    newPixels[x + y * newWidth] = oldPixels[oldX + oldY * oldWidth];
                }
            }
            texture.SetPixels(newPixels);
            texture.Apply();
        }

        public override Texture2D GetAlphamapTexture(int index) {
            return textures[index];
        }

        private void FillTextures(float[,,] alphamaps) {
            FillTextures(0, 0, alphamaps);
        }

        /// <summary>
        /// alphamaps is indexed [y, x, layer] and written at (left, top) in every texture. With 6
        /// layers, texture 0 gets layers 0-3 in r, g, b and a, and texture 1 gets layers 4 and 5 in
        /// r and g.
        /// </summary>
        private void FillTextures(int left, int top, float[,,] alphamaps) {
            int AlphamapCount = AlphamapTextureCount;
            int widthCount = alphamaps.GetLength(1);
            int heightCount = alphamaps.GetLength(0);

            PrepareTextures();
            // One color buffer is reused for every texture.
            Color[] colors = new Color[widthCount * heightCount];

            // Fill with data actual data
            for (int i = 0; i < AlphamapCount; i++) {
                int j = i * 4;
                int last = Mathf.Min(j + 4, AlphamapLayers);// exclusive
                int count = last - j;

                for (int y = 0; y < heightCount; y++) {
                    int widthOffset = y * widthCount;
                    int ay = y;
                    for (int x = 0; x < widthCount; x++) {
                        int colorIndex = x + widthOffset;
                        int ax = x;
                        for (int l = 0; l < count; l++) {
                            float val = alphamaps[ay, ax, l + j];
                            colors[colorIndex][l] = val;
                        }
                    }
                }

                // Apply uploads the changed pixels to the GPU.
                textures[i].SetPixels(left, top, widthCount, heightCount, colors);
                textures[i].Apply();
            }
        }

        /// <summary>
        /// Returns an array of [height, width, layers]; the textures are prepared first so that
        /// reads never hit a missing texture.
        /// </summary>
        public override float[,,] GetAlphamaps(int left, int top, int width, int height) {
            float[,,] data = new float[height, width, AlphamapLayers];

            int alphamapTextureCount = AlphamapTextureCount;
            PrepareTextures();
            for (int ti = 0; ti < alphamapTextureCount; ti++) {
                var tex = textures[ti];
                // GetPixels returns the block row by row, so pixel (x, y) sits at y*width + x.
                Color[] colors = tex.GetPixels(left, top, width, height);
                int start = ti * 4;
                int last = Mathf.Min(AlphamapLayers, start + 4);
                int end = last - start;

                for (int y = 0; y < height; y++) {
                    int w = y * width;
                    for (int x = 0; x < width; x++) {
                        int index = w + x;
                        for (int l = 0; l < end; l++) {
                            int alphamapTextureIndex = start + l;
                            data[y, x, alphamapTextureIndex] = colors[index][l];
                        }
                    }
                }
            }
            return data;
        }

        public override void SetAlphamaps(int left, int top, float[,,] maps) {
            FillTextures(left, top, maps);
        }
    }
}
