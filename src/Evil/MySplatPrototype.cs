/*
 * Serializable splat entry: a texture with a tiling size (1, 1 by default) and offset (0, 0 by
 * default).
 */
using System;
using UnityEngine;
using Seltalia.Client;

namespace Seltalia.Evil
{
  [Serializable]
  public class MySplatPrototype
  {
    public Texture2D texture;
    public Vector2 tileSize = new Vector2(1f, 1f);
    public Vector2 tileOffset = new Vector2(0f, 0f);
  }
}
