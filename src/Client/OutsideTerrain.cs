/*
 * Drives a Unity terrain that keeps its splat prototypes, alpha maps, tree and detail data in its
 * own serialized objects, and binds them together with a per-tile meta render texture into a
 * custom terrain material. On enable, and again on start while playing, Apply replaces missing
 * splat textures, sizes the meta texture from the terrain size, initializes the evilification
 * object, collider, sectors and layer, then assigns the material and rebinds the shaders. The
 * first read of SplatPrototypes or TerrainAlphaMapData migrates the terrain: prototypes and alpha
 * maps are copied out, and the Unity terrain keeps at most one splat at a low alphamap resolution.
 * Editor-side helpers create or load fill and type splat textures for each paint layer and group
 * splats into runs of the same layer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SeltaliaAsync;
using UnityEditor;
using UnityEngine;
using Seltalia.Evil;
using SeltaliaAsync.Evil;
using static Seltalia.Shared.Loca;

namespace Seltalia.Client
{
  /// <summary>
  /// Runs in edit mode, so the enable, start and destroy paths also fire in the editor; several of
  /// them branch on Application.isPlaying to keep the two modes apart.
  /// </summary>
  [ExecuteInEditMode]
  public class OutsideTerrain : EvilTerrain, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate
  {
    /// <summary>
    /// Base name given to generated type splat textures; their asset file name adds an underscore
    /// and the layer number.
    /// </summary>
    public const string TYPESPLAT_TEXTURE_NAME = "TypeSplatTexture";
    /// <summary>
    /// Name given to the in-memory fill splat textures that GetFillSplat generates.
    /// </summary>
    public const string FILLSPLAT_TEXTURE_NAME = "FillSplatTexture";
    /// <summary>
    /// Meta texture pixels per tile on each axis, used by GetMetaResolution.
    /// </summary>
    private const int PIXELS_PER_TILE = 1;
    public const int CURRENT_DUNGEONTERRAIN_VERSION = 2;

    /// <summary>
    /// Render texture sized by GetMetaResolution; created or recreated in Apply, bound by
    /// BindMetaTexture and disposed in EvilDestroy.
    /// </summary>
    private UpdateTexture metaTexture;

    /// <summary>
    /// Collisiondata of the terrains floor.
    /// </summary>
    private TerrainData floorCollisionData;

    #region SERIALIZEDFIELDS

    [SerializeField] private Texture goodMiniMap;
    [SerializeField] private Texture evilMiniMap;
    /// <summary>
    /// Set only by DeactivateTerrain, so ReactivateTerrain re-enables only a terrain that this
    /// component disabled; being serialized, the flag survives reloads.
    /// </summary>
    [SerializeField] private bool didDeactivateTerrain;
    public int dungeonTerrainVersion;

    /// <summary>
    /// Name of this area.
    /// </summary>
    [SynchFrom(57669)]
    private EntryP<Player> _name;

    [SerializeField, HideInInspector]
    private Material _TerrainMaterial;

    [SerializeField]
    private MySplatPrototype[] _SplatPrototypes;

    [SerializeField]
    private Evilification evilification;
    /// <summary>
    /// Alpha maps copied from the terrain, created lazily by the PropAlphaMapData property.
    /// </summary>
    [SerializeField]
    private PropAlphaMapData propAlphaMaps;
    /// <summary>
    /// Alpha maps that the material reads through BindTerrainTextures; filled during migration.
    /// </summary>
    [SerializeField]
    private PropAlphaMapData terrainAlphaMaps;

    [SerializeField]
    private TreeData treeData;
    [SerializeField]
    private DetailData detailData;

    [HideInInspector] [SerializeField] 
    private List<Texture2D> fillSplats = new List<Texture2D>();

    /// <summary>
    /// Type splat textures indexed by (int)PaintLayer, cached after loading or generating.
    /// </summary>
    [HideInInspector] [SerializeField] 
    List<Texture2D> typeSplats = new List<Texture2D>();

    /// <summary>
    /// Paint layer type of each splat prototype.
    /// </summary>
    [SerializeField] [HideInInspector] 
    List<PaintLayer> splatTextureLayerTypes = new List<PaintLayer>();
    #endregion //SERIALIZEDFIELDS SERIALIZEDFIELDS SERIALIZEDFIELDS

    public static int SplatLayerTypeCount = Enum.GetValues(typeof(PaintLayer)).Length;

    /// <summary>
    /// Runs only in play mode; each tick passes updateView as true and does not read what
    /// UpdateAlways writes back.
    /// </summary>
    void IEvilUpdate.EvilUpdate()
    {
      if (Application.isPlaying)
      {
        bool createTerrainMesh = true;
        UpdateAlways(ref createTerrainMesh);
      }
    }

    public Texture GoodMiniMap
    {
      get { return goodMiniMap; }
    }

    public Texture EvilMiniMap
    {
      get { return evilMiniMap; }
    }

    public override EntryP<Player> Name
    {
      get { return _name; }
    }

    public Material TerrainMaterial
    {
      get { return _TerrainMaterial; }
      set
      {
        // Assigning the same reference does nothing; any other value is put on the terrain at
        // once.
        if (_TerrainMaterial == value) return;
        _TerrainMaterial = value;
        AssignMaterialToTerrain(_TerrainMaterial);
      }
    }

    public MySplatPrototype[] SplatPrototypes
    {
      get
      {
        // A null array starts the migration, which fills _SplatPrototypes before it is returned.
        if (_SplatPrototypes == null)
        {
          UpdateToDeferredTerrain();
        }
        return _SplatPrototypes;
      }
      set
      {
        _SplatPrototypes = value;
        // Marks the object dirty so the editor keeps the new prototypes.
        UtilsClient.SetEvilDirty(this);
      }
    }

    public Evilification Evilification
    {
      get { return evilification; }
    }

    public AlphaMapData PropAlphaMapData
    {
      get
      {
        // Created on first access from the terrain's current alpha maps.
        if (propAlphaMaps == null)
        {
          propAlphaMaps = ScriptableObject.CreateInstance<PropAlphaMapData>();
          propAlphaMaps.CopyFromTerrain(terrain);
        }
        return propAlphaMaps;
      }
    }

    public AlphaMapData TerrainAlphaMapData
    {
      get
      {
        // The migration is what creates these alpha maps, so reading this property can change the
        // Unity terrain.
        if (terrainAlphaMaps == null)
        {
          UpdateToDeferredTerrain();
        }
        return terrainAlphaMaps;
      }
    }

    public TreeData TreeData
    {
      get
      {
        // Created and initialized from the terrain on first access.
        if (treeData == null)
        {
          treeData = ScriptableObject.CreateInstance<TreeData>();
          treeData.Init(terrain);
        }

        return treeData;
      }
    }

    public DetailData DetailData
    {
      get
      {
        // Created on first access; once the field is set, calling Init through the property does
        // not create a second instance.
        if (detailData == null)
        {
          detailData = ScriptableObject.CreateInstance<DetailData>();
          DetailData.Init(terrain);
        }

        return detailData;
      }
    }

    /// <summary>
    /// Copies alpha maps and prototypes out of the Unity terrain while it still holds all splats,
    /// then cuts the terrain down to at most its first prototype and a 16-texel alphamap.
    /// </summary>
    private void UpdateToDeferredTerrain()
    {
      // Read for its side effect: the prop copy must be made now, before the terrain's splats and
      // alpha maps are reduced below.
      var propAlphaMapsLocal = PropAlphaMapData;

      terrainAlphaMaps = ScriptableObject.CreateInstance<PropAlphaMapData>();
      terrainAlphaMaps.CopyFromTerrain(terrain);

      SplatPrototype[] splatPrototypesOriginal = terrain.terrainData.splatPrototypes;
      _SplatPrototypes = new MySplatPrototype[splatPrototypesOriginal.Length];
      for (int i = 0; i < splatPrototypesOriginal.Length; i++)
      {
        _SplatPrototypes[i] = new MySplatPrototype()
        {
          texture = splatPrototypesOriginal[i].texture,
          tileOffset = splatPrototypesOriginal[i].tileOffset,
          tileSize = splatPrototypesOriginal[i].tileSize
        };
      }
      // For example, three prototypes become one that keeps index 0; an array with one entry or
      // none is written back unchanged.
      if (splatPrototypesOriginal.Length > 1)
        Array.Resize(ref splatPrototypesOriginal, 1);
      terrain.terrainData.splatPrototypes = splatPrototypesOriginal;
      terrain.terrainData.alphamapResolution = 16;

      UtilsClient.SetEvilDirty(this);
    }

    /// <param name="minCount">
    /// The minimal amount of layers is generated based on the splat prototypes. 
    /// You may need more layers in case you 
    /// add new splat prototypes later on. 
    /// Layer indexing matches prototype indexing.
    /// </param>
    public List<PaintLayer> GetSplatTextureLayerTypes(int minCount)
    {
      // Pads with Neutral so that any splat index below minCount is valid; it never shrinks, and
      // the live serialized list is returned, so changes made by callers persist.
      while (splatTextureLayerTypes.Count < minCount)
      {
        splatTextureLayerTypes.Add(PaintLayer.Neutral);
      }
      return splatTextureLayerTypes;
    }

    /// <summary>
    /// A shared fill asset at the fixed path wins for every layer; only without it is a 32x32 solid
    /// green texture made for each layer, once, and cached.
    /// </summary>
    public MySplatPrototype GetFillSplat(PaintLayer layerType)
    {
      MySplatPrototype fillSplat = new MySplatPrototype();
      Texture2D sharedTexture = AssetDatabase.LoadAssetAtPath("Assets/Terrain/MetaTextures/FillSplatTexture.png", typeof(Texture2D)) as Texture2D;
      if (sharedTexture != null)
      {
        fillSplat.texture = sharedTexture;
        return fillSplat;
      }

      // Padding keeps (int)layerType in range; an empty list grows to one null slot per enum
      // value.
      while (fillSplats.Count < Enum.GetValues(typeof(PaintLayer)).Length)
      {
        fillSplats.Add(null);
      }
      if (fillSplats[(int)layerType] == null)
      {
        Texture2D tex = new Texture2D(32, 32);
        tex.name = FILLSPLAT_TEXTURE_NAME;
        fillSplats[(int)layerType] = tex;

        for (int y = 0; y < tex.height; y++)
          for (int x = 0; x < tex.width; x++)
            tex.SetPixel(x, y, Color.green);
        tex.Apply();
      }
      fillSplat.texture = fillSplats[(int)layerType];
      return fillSplat;
    }

    string GetTypeSplatFilename(PaintLayer layerType)
    {
      // For example, Good (1) gives Assets/Terrain/MetaTextures/TypeSplatTexture_1.png.
      return string.Format("Assets/Terrain/MetaTextures/{0}_{1}.png", TYPESPLAT_TEXTURE_NAME, (int)layerType);
    }

    /// <summary>
    /// Passed by ref because the caller's in-memory texture is swapped for the asset loaded back
    /// after the forced import.
    /// </summary>
    void SaveTypeSplat(ref Texture2D texture, PaintLayer layerType)
    {
      var bytes = texture.EncodeToPNG();
      string filePath = GetTypeSplatFilename(layerType);
      File.WriteAllBytes(filePath, bytes);
      AssetDatabase.ImportAsset(filePath, ImportAssetOptions.ForceUpdate);

      texture = AssetDatabase.LoadAssetAtPath(filePath, typeof(Texture2D)) as Texture2D;
    }

    /// <summary>
    /// Looks in the cache first, then for the asset on disk, and only then generates a solid
    /// texture, saves it as an asset and uses the imported copy.
    /// </summary>
    public MySplatPrototype GetTypeSplat(PaintLayer layerType)
    {
      MySplatPrototype typeSplat = new MySplatPrototype();

      while (typeSplats.Count < Enum.GetValues(typeof(PaintLayer)).Length)
      {
        typeSplats.Add(null);
      }

      Texture2D tex = typeSplats[(int)layerType];
      if (tex == null)
      {
        tex = AssetDatabase.LoadAssetAtPath(GetTypeSplatFilename(layerType), typeof(Texture2D)) as Texture2D;
        if (tex == null)
        {
          tex = new Texture2D(32, 32);
          tex.name = TYPESPLAT_TEXTURE_NAME;
          Color color = new Color(0f, 0f, 0f, 0f);
          // The layer value selects the channel: Neutral sets red, Good green, Evil blue and
          // Preview alpha; Color accepts channel indices 0 to 3 only.
          color[(int) layerType] = 1f;
          for (int y = 0; y < tex.height; y++)
            for (int x = 0; x < tex.width; x++)
              tex.SetPixel(x, y, color);

          tex.Apply();
          SaveTypeSplat(ref tex, layerType);
        }
      }
      // Cached whether it was loaded or generated, so later calls skip the disk.
      typeSplats[(int)layerType] = tex;
      typeSplat.texture = tex;

      return typeSplat;
    }

    #region UNITY CALLBACKS

    protected override void OnEvilEnable()
    {
      base.OnEvilEnable();

      // Enabling goes through the same path as a dependency being enabled.
      OnDepEnabled();
    }

    public override void OnDepEnabled()
    {
      base.OnDepEnabled();

      // Creates a fresh evilification when none was serialized, so Apply and UpdateAlways can call
      // it without a null check.
      if (evilification == null)
      {
        evilification = ScriptableObject.CreateInstance<Evilification>();
      }
      // Removed again in OnDepDisabled, so each enable and disable pair leaves no extra handler.
      evilification.OnEvilificationDirty += OnEvilificationDirty;
      // The terrain is re-enabled before Apply rebuilds textures and the material.
      ReactivateTerrain();
      Apply();
      if (!Application.isPlaying) //automatically raised as ClientPrefabInit by NetGameObject
      {
        RaiseTerrainCreated();
      }
    }

    public override void OnDepDisabled()
    {
      // Depends on OnDepEnabled having run, which ensures evilification is not null.
      evilification.OnEvilificationDirty -= OnEvilificationDirty;
      base.OnDepDisabled();
    }

    public override void OnClientPrefabInit()
    {
      // Reached only in play mode; edit mode raises the same event from OnDepEnabled instead.
      LoggingBase<UnityEngine.Object>.Assert(Application.isPlaying);
      gameObject.AddComponent<FogOfWarOutside>();
      IsClientPrefabInitialized = true;
      RaiseTerrainCreated();
    }

    protected override void EvilStart()
    {
      base.EvilStart();

      // In play mode, start repeats the reactivation and rebuild after enable.
      if (Application.isPlaying)
      {
        ReactivateTerrain();
        Apply();
      }
    }

    protected override void EvilDestroy()
    {
      if (metaTexture != null)
      {
        metaTexture.Dispose();
        metaTexture = null;
      }
      // The terrain alpha maps are destroyed in both modes; the other data objects are destroyed
      // only while playing.
      if (terrainAlphaMaps != null)
        DestroyImmediate(terrainAlphaMaps);
      if (Application.isPlaying)
      {
        if (evilification != null)
          DestroyImmediate(evilification);
        if (treeData != null)
          DestroyImmediate(treeData);
        if (detailData != null)
          DestroyImmediate(detailData);
        if (propAlphaMaps != null)
          DestroyImmediate(propAlphaMaps);
        if (terrainAlphaMaps != null)
          DestroyImmediate(terrainAlphaMaps);
      }
      base.EvilDestroy();
    }
    #endregion //UNITY CALLBACKS UNITY CALLBACKS UNITY CALLBACKS UNITY CALLBACKS UNITY CALLBACKS UNITY CALLBACKS

    #region EVILIFICATION

    /// <summary>
    /// Adds the instance only when its persistentId resolves to a prototype that has a prefab;
    /// otherwise the tree is dropped silently.
    /// </summary>
    private void AddTreeIfValidPrefab(TreeList list, TreeList.MyTreeInstance tree)
    {
      TreePrototypeEx prototype = list.TreePrototypes.GetPrototype(tree.persistentId);
      if (prototype != null && prototype.prefab != null)
      {
        list.AddInstance(tree);
      }      
    }

    /// <summary>
    /// Puts the material on the terrain as a custom template, swapping in a DontSave clone when the
    /// material is a saved asset, and rebinds the shaders when the template changes.
    /// </summary>
    private void AssignMaterialToTerrain(Material material)
    {
      terrain.materialType = Terrain.MaterialType.Custom;
      Material oldMat = terrain.materialTemplate;
      Material newMat = material;
      
      //clone assets before assigning
      if (newMat != null && EditorUtility.IsPersistent(newMat))
      {
        newMat = newMat.Clone();
        newMat.SetHideFlags(GoodHideFlags.DontSave);
      }

    
      // Because an asset always becomes a new clone above, only a non-asset material that is
      // already assigned matches here.
      if (oldMat == newMat)
        return;

      //delete previous cloned template
      if (oldMat != null && !EditorUtility.IsPersistent(oldMat))
      {
        DestroyImmediate(oldMat);
      }

      if (oldMat == newMat)
        return;
      
      terrain.materialTemplate = newMat;
      UpdateTerrainShaders();
    }
    #endregion //EVILIFICATION EVILIFICATION EVILIFICATION EVILIFICATION EVILIFICATION

    #region INTERFACE

    public void Editor_InitObjectEvilification()
    {
      evilification.Editor_InitObjectEvilification();
    }

    public void OnEvilificationDirty()
    {
    }
    #endregion //INTERFACE INTERFACE INTERFACE INTERFACE INTERFACE

    #region AUTO UPDATE

    public override void UpdateAlways(ref bool updateView)
    {
      base.UpdateAlways(ref updateView);
      // Updates evilification on each tick after the base update.
      evilification.UpdateEvilification();
    }

    public override void UpdateAndFixTerrain()
    {
      base.UpdateAndFixTerrain();
      // Replaces null splat textures after the base repair.
      FixBadSplats();
    }

    private void DeactivateTerrain()
    {
      // If the terrain is already disabled, the flag stays unset, so ReactivateTerrain will not
      // turn it on later.
      if (!terrain.enabled)
        return;
      terrain.enabled = false;
      didDeactivateTerrain = true;
    }
    private void ReactivateTerrain()
    {
      if (!didDeactivateTerrain)
        return;
      didDeactivateTerrain = false;
      terrain.enabled = true;
    }
    #endregion //AUTO UPDATE AUTO UPDATE AUTO UPDATE AUTO UPDATE

    /// <summary>
    /// Adds 100 to every sample of the square heightmap; for example, 0 becomes 100.
    /// </summary>
    private void OffsetTerrain()
    {
      float heightOffset = 100f;
      var data = terrain.terrainData;
      int length = data.heightmapResolution;
      float[,] niceHeights = data.GetNiceHeights(0, 0, length, length);
      for (int y = 0; y < length; y++)
      {
          for (int x = 0; x < length; x++)
          {
              niceHeights[x, y] += heightOffset;
          }
      }
      data.SetNiceHeights(0, 0, niceHeights);
    }
    
    private void OnSizeChanged(object sender, EventArgs e)
    {
      Apply();
    }

    public UpdateTexture GetMetaTexture()
    {
      return metaTexture;
    }

    /// <summary>
    /// Rounds up, so a partial tile still gets a pixel; for example, a width of 100 with a
    /// Tile.SIZE of 8 gives ceil(12.5) = 13.
    /// </summary>
    public void GetMetaResolution(out int width, out int height)
    {
      Pos terrainSize = TerrainSize;
      width = Mathf.CeilToInt((float)terrainSize.X * PIXELS_PER_TILE / Tile.SIZE);
      height = Mathf.CeilToInt((float)terrainSize.Z * PIXELS_PER_TILE / Tile.SIZE);
    }

    public int GetMetaPixelsPerTile()
    {
      return PIXELS_PER_TILE;
    }

    [ContextMenu("Shift down 1 meter")]
    void ShiftDownOneMeter()
    {
      Shift(-1f);
    }
    [ContextMenu("Shift up 1 meter")]
    void ShiftUpOneMeter()
    {
      Shift(1f);
    }

    /// <summary>
    /// Adds shift to every height sample, then calls any OnAnyHeightsChanged receiver on the
    /// terrain object; a receiver is not required.
    /// </summary>
    private void Shift(float shift)
    {
      var a = terrain.terrainData.GetNiceHeights(0, 0, terrain.terrainData.heightmapWidth, terrain.terrainData.heightmapHeight);
      for (int i = 0; i < a.GetLength(0); i++)
        for (int j = 0; j < a.GetLength(1); j++)
          a[i, j] += shift;
      terrain.terrainData.SetNiceHeights(0, 0, a);
      terrain.gameObject.SendMessage("OnAnyHeightsChanged", SendMessageOptions.DontRequireReceiver);
    }

    [ContextMenu("Reapply")]
    void Apply()
    {
      FixBadSplats();

      //ensure meta texture is a valid rendertexture
      int width;
      int height;
      GetMetaResolution(out width, out height);
      if (metaTexture != null)
      {
        // A size mismatch disposes the texture so that the block below creates one at the new
        // size; a matching texture is reused.
        if (width != metaTexture.width || height != metaTexture.height)
        {
          metaTexture.Dispose();
          metaTexture = null;
        }
      }
      if (metaTexture == null)
      {
        metaTexture = UpdateTexture.Create("DungeonTerrainMeta", width, height, TextureFormat.RGBA32, true);
      }
      evilification.Init(this);
      terrain.castShadows = false;
      // The terrain's own data serves as collision data; the height sampling methods below read
      // it, so they depend on Apply having run.
      floorCollisionData = terrain.terrainData;
      TerrainCollider tc = GetComponent<Collider>() as TerrainCollider;
      if (tc != null)
        tc.terrainData = floorCollisionData;

      // Each sector on the TerrainSectors component resets its visual state after a rebuild.
      foreach (ClientSector sector in GetComponent<TerrainSectors>())
      {
        sector.InitVisualState();
      }

      wasBuild = true;

      gameObject.SetLayer(ConstantsClient.Layers.DeferredTerrain_Floor); 
     
      // Falls back to the terrain_base resource when no material is set.
      if (TerrainMaterial == null)
      {
        TerrainMaterial = Resources.Load<Material>("Materials/Terrain/terrain_base");
      }
      AssignMaterialToTerrain(TerrainMaterial);
      UpdateTerrainShaders();
      // Tree and detail data are re-initialized last, after the material is in place.
      TreeData.Init(terrain);
      DetailData.Init(terrain);
    }

    /// <summary>
    /// Passes the new size to detail and tree data, restarts the enabled export and detail manager
    /// components, then rebuilds everything through Apply.
    /// </summary>
    public override void Resize(Tile position, Tile size)
    {
      base.Resize(position, size);

      DetailData.OnRegionResize(size);
      TreeData.OnRegionResize(size);
      // GetOrAddComponent adds the component if it is missing; a component added this way is
      // enabled, so it is toggled too.
      TerrainHeightmapExport export = gameObject.GetOrAddComponent<TerrainHeightmapExport>();
      if (export.enabled)
      {
        // Turning it off and on again makes Unity call its OnDisable and OnEnable.
        export.enabled = false;
        export.enabled = true;
      }
      TerrainDetailManager detailmgr = gameObject.GetOrAddComponent<TerrainDetailManager>();
      if (detailmgr.enabled)
      {
        detailmgr.enabled = false;
        detailmgr.enabled = true;
      }

      Apply();
    }

    private void OnHeightmapChanged(object e)
    {
    }

    #region PUBLIC METHODS
    /// <summary>
    /// Clamps each axis on its own.
    /// </summary>
    private Vector2 CmpClamp(Vector2 v, Vector2 min, Vector2 max)
    {
      return new Vector2(Mathf.Clamp(v.x, min.x, max.x), Mathf.Clamp(v.y, min.y, max.y));
    }
    struct HeightIndex
    {
      public int x, y;
    }
    struct HeightArea
    {
      public HeightIndex index;
      public int width;
      public int height;
    }
    /// <summary>
    /// Maps the tile's world square to heightmap indices using the export component's scale (x, y)
    /// and offset (z, w), clamps both corners into the heightmap, rounds them and returns an area
    /// with both ends included.
    /// </summary>
    private HeightArea GetTileHeightSamples(Tile tile)
    {
      var matrix = GetComponent<TerrainHeightmapExport>();
      Vector4 worldToTexel = matrix.worldToTexelTransform;

      Vector3 tilePos = tile.GetCenterVec3();
      // One corner is the tile centre minus 1.5 on x and z; the opposite corner lies Tile.SIZE
      // further along each axis.
      Vector2 leftUpXZ = new Vector2(tilePos.x - 1.5f, tilePos.z - 1.5f);
      Vector2 rightDownXZ = new Vector2(leftUpXZ.x + Tile.SIZE, leftUpXZ.y + Tile.SIZE);

      Vector2 leftUpInd = new Vector2(leftUpXZ.x * worldToTexel.x + worldToTexel.z, leftUpXZ.y * worldToTexel.y + worldToTexel.w);
      Vector2 rightDownInd = new Vector2(rightDownXZ.x * worldToTexel.x + worldToTexel.z, rightDownXZ.y * worldToTexel.y + worldToTexel.w);

      Vector2 zero = Vector2.zero;
      Vector2 max = new Vector2(floorCollisionData.heightmapWidth - 1f, floorCollisionData.heightmapHeight - 1f);
      leftUpInd = CmpClamp(leftUpInd, zero, max);
      rightDownInd = CmpClamp(rightDownInd, zero, max);

      // For example, corners at 10.4 and 13.6 round to 10 and 14, giving index 10 and width 5.
      HeightArea area = new HeightArea()
      {
        index = new HeightIndex() { x = (int)Mathf.Round(leftUpInd.x), y = (int)Mathf.Round(leftUpInd.y) },
        width = 1 + (int)Mathf.Round(rightDownInd.x) - (int)Mathf.Round(leftUpInd.x),
        height = 1 + (int)Mathf.Round(rightDownInd.y) - (int)Mathf.Round(leftUpInd.y)
      };
      return area;
    }
    private void GetTileHeights(Tile tile, out HeightIndex index, out float[,] heights, bool inMoutain)
    {
      var area = GetTileHeightSamples(tile);
      index = area.index;
      heights = floorCollisionData.GetNiceHeights(area.index.x, area.index.y, area.width, area.height);
      // Inside a mountain, every sample is raised by 2.2.
      if (inMoutain)
      {
        float heightOffset = 2.2f;
        if (heightOffset != 0f)
        {
          for (int zSample = 0; zSample < area.height; zSample++)
            for (int xSample = 0; xSample < area.width; xSample++)
              heights[xSample, zSample] += heightOffset;
        }
      }
    }

    #endregion //PUBLIC METHODS PUBLIC METHODS PUBLIC METHODS PUBLIC METHODS PUBLIC METHODS PUBLIC METHODS

    /// <summary>
    /// Binds the shader variables needed to display this terrain.
    /// </summary>
    /// <param name="material"></param>
    protected override void UpdateTerrainShaders(Material material)
    {
      // Binds without an offset and with the terrain alpha maps; reading that property can trigger
      // the migration.
      BindMetaTexture(material, false, TerrainAlphaMapData);
    }

    /// <param name="alphaMaps">Or null if not defined</param>
    public void BindMetaTexture(Material material, bool useTrue_toRemove_setOffset = false, AlphaMapData alphaMaps = null)
    {
      // A material without the meta texture property is skipped entirely, including the alpha map
      // binding.
      if (!material.HasProperty(MaterialProperties.metaTexture.nameId))
        return;
      // Depends on Apply having created metaTexture.
      Texture tex = metaTexture.Texture;
      tex.filterMode = FilterMode.Bilinear;
      material.SetTexture(MaterialProperties.metaTexture.nameId, tex);
      Pos pos = TerrainPosition;
      Pos terrainSize = TerrainSize;
      // Scale maps the terrain's extent to 0..1; for example, a size of 200 gives 0.005.
      Vector2 scale = new Vector2(1f / terrainSize.X, 1f / terrainSize.Z);
      Vector2 offset = new Vector2(0, 0);
      if (useTrue_toRemove_setOffset)
      {
        // The offset is -position times scale; for example, position 400 with size 200 gives -2.
        offset = new Vector2(-pos.X, -pos.Z);
        offset = offset.CmpMultiply2(scale);
      }
      material.SetTextureOffset("_MetaTexture", offset);
      material.SetTextureScale("_MetaTexture", scale);

      if (alphaMaps != null)
      {
        BindTerrainTextures(material, alphaMaps);
      }
    }
    /// <summary>
    /// Binds, as the good and evil control textures, the alpha map textures holding the
    /// lowest-index Good and Evil splats; if a type has no splat, the default resource stays bound.
    /// </summary>
    private void BindTerrainTextures(Material material, AlphaMapData alphaMaps)
    {
      int length = SplatPrototypes.Length;
      var layerTypes = GetSplatTextureLayerTypes(length);
      
      int firstGoodSplat = -1;
      int firstEvilSplat = -1;
      // Scanning downward leaves the lowest index; for example, types Neutral, Good, Evil, Good
      // give Good 1 and Evil 2.
      for (int idx = length - 1; idx >= 0; idx--) //identify the first good and evil layers
      {
        if (layerTypes[idx] == PaintLayer.Good)
          firstGoodSplat = idx;
        else if (layerTypes[idx] == PaintLayer.Evil)
          firstEvilSplat = idx;
      }

      Texture2D firstGoodTex = Resources.Load<Texture2D>("EngineTextures/255_0_0_0"); //default neutral alphamap
      Texture2D firstEvilTex = Resources.Load<Texture2D>("EngineTextures/255_0_0_0");
      if (firstGoodSplat >= 0)
      {
        // For example, splat 5 lives in alpha map texture 1.
        firstGoodSplat = firstGoodSplat / 4; //devide by 4 because we have 4 channels in one texture
        firstGoodTex = alphaMaps.GetAlphamapTexture(firstGoodSplat);
      }
      if (firstEvilSplat >= 0)
      {
        firstEvilSplat = firstEvilSplat / 4;
        firstEvilTex = alphaMaps.GetAlphamapTexture(firstEvilSplat);
      }

      material.SetTexture("_FirstGoodControl", firstGoodTex as Texture);
      material.SetTexture("_FirstEvilControl", firstEvilTex as Texture);
    }

    private void FixBadSplats()
    {
      // Null textures are replaced in place with the missing_texture resource; reading
      // SplatPrototypes can trigger the migration.
      Texture2D missingTexture = Resources.Load("missing_texture", typeof(Texture2D)) as Texture2D;
      var splatPrototypes = SplatPrototypes;
      for (int i = 0; i < splatPrototypes.Length; ++i)
      {
        if (splatPrototypes[i].texture == null)
          splatPrototypes[i].texture = missingTexture;
      }
    }

    /// <summary>
    /// Grows from splatIndex to the run of neighbouring splats with the same paint layer and
    /// returns that layer; lower is inclusive and upper exclusive.
    /// </summary>
    public PaintLayer GetMatchingLayerIndices(int splatIndex, out int lower, out int upper)
    {
      int layerCount = SplatPrototypes.Length;
      lower = splatIndex;
      upper = splatIndex;

      OutsideTerrain area = terrain.GetComponent<OutsideTerrain>();
      var layerTypes = area.GetSplatTextureLayerTypes(layerCount);
      PaintLayer activeLayerType = layerTypes[splatIndex];

      //extend to the contiguous splat layer range of its type
      while (lower - 1 >= 0 && layerTypes[lower - 1] == activeLayerType)
      {
        lower -= 1;
      }
      while (upper + 1 < layerCount && layerTypes[upper + 1] == activeLayerType)
      {
        upper += 1;
      }
      upper += 1;

      return activeLayerType;
    }

    /// <summary>
    /// Values 0 to 3 also serve as RGBA channel indices in GetTypeSplat; Default is another name
    /// for None.
    /// </summary>
    public enum PaintLayer
    {
      [Description("Paint neutral terrain layer")]
      Neutral,
      [Description("Paint good terrain layer")]
      Good,
      [Description("Paint evil terrain layer")]
      Evil,
      [Description("Preview evilification. No painting possible.")]
      Preview,
      None,
      Default = None,
    }

    EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater { get; set; }
  }
}
