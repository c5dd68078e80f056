/*
 * Inspector settings supplying the blood decal template and its textures.
 */
using UnityEngine;

namespace Seltalia.Client
{
  public class GoreManagerConfig : EvilBehaviour
  {
    public UnityEngine.GameObject bloodTemplate;
    public UnityEngine.Texture2D[] bloodTextures;
  }
}
