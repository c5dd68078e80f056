/*
 * Hands out shader keyword variants of materials, using the scene cache during play and the
 * persisted asset cache otherwise. Enabling raises the MaterialCache dependency event.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Seltalia.Client
{
  [ExecuteInEditMode]
  public class MaterialCache : EvilBehaviour
  {
    public MaterialCacheScene sceneCache;
    public MaterialCachePersisted assetCache;

    protected override void OnEvilEnable()
    {
      base.OnEvilEnable();
      Globals.DepInitializer.RaiseDepEvent(DepInitializer.DepEvent.MaterialCache);
    }

    public UnityEngine.Material GetNonSaved(UnityEngine.Material assigned, string[] keywords, bool nonShared = false)
    {
      return this.sceneCache.GetMaterial(assigned, keywords, nonShared);
    }

    public UnityEngine.Material GetMaterial(UnityEngine.Material assigned, string[] keywords, bool nonShared = false)
    {
      return
      Application.isPlaying
      ? this.sceneCache.GetMaterial(assigned, keywords, nonShared)
      : this.assetCache.GetMaterial(assigned, keywords, nonShared);
    }

    public void Return(UnityEngine.Material material)
    {
      // The asset cache claims any material it holds, even during play, so only unmatched
      // materials reach the scene cache.
      if (this.assetCache.Return(material))
      {
	return;
      }
      this.sceneCache.Return(material);
    }
  }
}
