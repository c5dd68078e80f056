using UnityEngine;
using Seltalia.Client;

namespace Seltalia.Evil
{
  public abstract class AlphaMapData : ScriptableObject
  {
    public abstract int AlphamapLayers { get; set; }
    public abstract int AlphamapWidth { get; set; }
    public abstract int AlphamapHeight { get; set; }
    /// <summary>
    /// Four layers fit in each RGBA texture, so 5 layers need 2 textures and 0 layers need 0.
    /// </summary>
    public int AlphamapTextureCount { get { return Mathf.CeilToInt(AlphamapLayers / 4.0f); } }

    /// <summary>
    /// left, top are indices (not pixels)
    /// </summary>
    public abstract float[,,] GetAlphamaps(int left, int top, int width, int height);

    /// <summary>
    /// left, top are indices (not pixels)
    /// </summary>
    public abstract void SetAlphamaps(int left, int top, float[,,] alphamaps);

    public abstract Texture2D GetAlphamapTexture(int index);
  }
}
