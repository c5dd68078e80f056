/*
 * Keeps a ring of 50 projected blood decals built from a config template and reuses them in turn
 * when blood is placed. Awake builds the pool, spreading the config's non-null textures across it,
 * and destroy tears it down; placing does nothing unless a build succeeded. A placement is skipped
 * when the origin is not visible to the main camera or five active decals already lie within half
 * a unit. Otherwise the next slot in the ring is moved, turned to face the direction with a random
 * spin, scaled, tinted and shown, overwriting whatever that slot held before.
 */
using UnityEngine;

namespace Seltalia.Client
{
  public class GoreManager : EvilBehaviour
  {
    private const int POOL_SIZE = 50;
    private bool isInitialized;
    public GoreManagerConfig config;
    /// <summary>
    /// Index of the slot handed out last; it starts at 0, so the first placement uses slot 1 and
    /// slot 0 comes last in each round.
    /// </summary>
    private int poolPosition;

    private System.Collections.Generic.List<Seltalia.Client.ProjectedDecal> bloodPool = new System.Collections.Generic.List<Seltalia.Client.ProjectedDecal>(50);

    protected override void EvilAwake()
    {
      base.EvilAwake();
      this.CreatePool();
    }

    protected override void EvilDestroy()
    {
      this.DestroyPool();
      base.EvilDestroy();
    }

    private void CreatePool()
    {
      if (this.config == null)
      {
        UnityEngine.Debug.LogWarning("GoreManager: missing config");
        return;
      }
      UnityEngine.GameObject template = this.config.bloodTemplate;
      UnityEngine.Texture2D[] textures = this.config.bloodTextures;
      textures = textures ?? new UnityEngine.Texture2D[0] ;
      // A null array counts as empty and null entries are dropped, so the modulo below only ever
      // picks real textures.
      textures = System.Linq.Enumerable.ToArray<UnityEngine.Texture2D>(System.Linq.Enumerable.Where<UnityEngine.Texture2D>(((System.Collections.Generic.IEnumerable<UnityEngine.Texture2D>)(textures)), ((System.Func<UnityEngine.Texture2D, bool>)(
        o => o != null
        )))) ;
      if (template == null || template.GetComponent<Seltalia.Client.ProjectedDecal>() == null || textures.Length == 0)
      {
        UnityEngine.Debug.LogWarning("GoreManager: missing bloodTemplate or bloodTextures");
        return;
      }
      this.DestroyPool();
      int textureIndex = 0 ;
      for (int i = 0; i < 50; i ++)
      {
        UnityEngine.GameObject blood = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(template) ;
        blood.name = ("blood_" + i);
        blood.MakeTemp("BloodPool");
        Seltalia.Client.ProjectedDecal decal = blood.GetComponent<Seltalia.Client.ProjectedDecal>() ;
        // Textures repeat in order, e.g. with 3 textures decals 0..49 get textures 0,1,2,0,1,2 and
        // so on.
        decal.mainTex = textures[textureIndex ++ % textures.Length];
        blood.SetActive(false);
        this.bloodPool.Add(decal);
      }
      this.isInitialized = true;
    }

    private void DestroyPool()
    {
      for (int i = 0; i < this.bloodPool.Count; i ++)
      UnityEngine.Object.Destroy(this.bloodPool[i].gameObject);
      this.bloodPool.Clear();
      this.isInitialized = false;
    }

    private Seltalia.Client.ProjectedDecal GetFreeDecal()
    {
      // Wraps around the pool, e.g. from 49 back to 0.
      this.poolPosition = ((this.poolPosition + 1) % this.bloodPool.Count);
      return this.bloodPool[this.poolPosition];
    }

    private int GetBloodInDistance(Pos pos, float distance)
    {
      float distanceSq = distance * distance;
      int count = 0 ;
      for (int i = 0; i < this.bloodPool.Count; i ++)
      {
        Seltalia.Client.ProjectedDecal decal = this.bloodPool[i];
        if (!decal.gameObject.activeSelf)
        continue;
        if ((decal.transform.position.ToPos() - pos).LengthSq <= distanceSq)
        count ++ ;
      }
      return count;
    }

    public void PlaceProjectedBlood(Seltalia.Client.GoreManager.BloodParameters parameters)
    {
      if (! this.isInitialized)
      return;
      if (! GodsCamera.mainCamera.IsPointVisible(parameters.origin))
      return;
      // Caps the pile-up at five visible decals within half a unit, compared as squared lengths
      // (0.25).
      if (this.GetBloodInDistance(parameters.origin.ToPos(), 0.5f) >= 5)
      return;
      Seltalia.Client.ProjectedDecal decal = this.GetFreeDecal() ;
      decal.transform.position = parameters.origin;
      decal.transform.rotation = (UnityEngine.Quaternion.FromToRotation(UnityEngine.Vector3.forward, parameters.direction) * UnityEngine.Quaternion.Euler(0f, 0f, RandomUtil.NextFloat(- 180f, 180f)));
      decal.transform.localScale = new UnityEngine.Vector3(7f, 7f, 1.2f);
      decal.color = parameters.color;
      decal.gameObject.SetActive(true);
    }

    public struct BloodParameters
    {
      public UnityEngine.Vector3 origin;
      public UnityEngine.Vector3 direction;
      public UnityEngine.Color color;
    }
  }
}
