/*
 * Writes a player colour and a rim colour and power into an object's materials and into asset
 * instances linked to it. Setup waits on the dependency initializer, whose check passes when the
 * object has no MaterialConfig or one of them is dep-enabled; OnDepEnabled then caches the terrain
 * sectors and reapplies everything through OnValidate. The rim colour comes from a stack of pushed
 * overrides, where the last one wins, or, with dynamic rim colour, from the closest terrain and
 * the owner of the sector. Changes to the terrain-based colour fade over the configured duration
 * during culled updates, while moves of a visible object trigger a recompute and teleports snap
 * the colour at once.
 */
using System;
using System.Collections.Generic;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
  // Adjusts colors of materials that use the MaterialProperties macros.
  [ExecuteInEditMode]
  public class GameObjectColorizer : EvilBehaviour, 
                                     IAssetLinkCallbacks, 
                                     IDepInitialized,
                                     IEvilUpdateBase,
                                     IEvilUpdateTransformChanged,
                                     IEvilUpdateCulled
  {
    /// <summary>
    /// Returned for permanent overrides, which are stored under token -1 instead of this value.
    /// </summary>
    private const ushort BogusRimPusherValue = 0;
                                         
    [HideInInspector]
    [SerializeField]
    private Color color;

    /// <summary>
    /// Until SetColor runs, SetColorOfGameObject leaves the materials untouched, so objects that
    /// were never coloured keep their existing colour.
    /// </summary>
    [SerializeField]
    [HideInInspector] // hides only the dirty flag
    private bool wasColorSet = false;
    
    /// <summary>
    /// When set, the rim colour follows terrain and sector ownership, teleports are tracked, and
    /// per-frame updates are registered on outside terrain.
    /// </summary>
    [SerializeField]
    private bool useDynamicRimColor = false;

    /// <summary>
    /// Incremented on each non-permanent push; as a ushort it wraps back to 0 after 65535.
    /// </summary>
    private ushort nextToken;   // token for normal pushes.

    /// <summary>
    /// token is an int so that permanent entries can use -1, which no ushort token can equal.
    /// </summary>
    private struct RimColorOverride
    {
      public int token;
      public Color color;
      public float power;
    }
    
    /// <summary>
    /// Used as a stack: entries are appended, and ComputeAndApplyRimColor reads the last one.
    /// </summary>
    private List<RimColorOverride> rimColorOverrides = new List<RimColorOverride>(8);

    /// <summary>
    /// A fade interpolates from start to target; current holds the value last written to the
    /// materials.
    /// </summary>
    private Color startRimColor, currentRimColor, targetRimColor;
    private float startRimPower, currentRimPower, targetRimPower;
    /// <summary>
    /// Seconds left in the running fade; EvilUpdateCulled counts it down, and 0 or less means the
    /// fade is finished.
    /// </summary>
    private float rimColorFadeTime;
    /// <summary>
    /// Position at the last rim computation, used to skip recomputes when the object has not moved.
    /// </summary>
    private Vector3 lastPosition;

    private bool isVisible;

    /// <summary>
    /// Cached in OnDepEnabled; while it is null, outside positions always get the good rim colour.
    /// </summary>
    private TerrainSectors sectors;
    protected bool wasDepEnabled;
    
    // -------------------------------------------------------------------------
    // IAssetLinkCallbacks implementation:
    // -------------------------------------------------------------------------
    
    void IAssetLinkCallbacks.OnAssetLinkCreated(AssetLink owner, GameObject instance)
    {
      // A freshly created linked instance needs the player colour too.
      ApplyColor(instance);
      ComputeAndApplyRimColor(instance);
      // A call without instant does not write rim values, so the current rim colour and power are
      // copied onto the new instance explicitly.
      if (rimColorOverrides.Count > 0 || useDynamicRimColor)
      {
        MaterialProperties.SetProperty(instance, MaterialProperties.rimColor, currentRimColor);
        MaterialProperties.SetProperty(instance, MaterialProperties.rimPower, currentRimPower);
      }
    }
    
    // -------------------------------------------------------------------------
    // EvilBehaviour methods:
    // -------------------------------------------------------------------------

    protected override void OnEvilEnable()
    {
      base.OnEvilEnable();

      // game might be about to quit; if the DepInitializer cannot be referenced,
      // skip initialization.
      if (!Globals.HasInstance())
      {
        return;
      }

      Globals.DepInitializer.InitOnDependency(this,
                                              DependencyCheck,
                                              DepInitializer.DepEvent.EachFrame);
    }

    protected override void OnEvilDisable()
    {
      // Deregistration runs before the base disable, in the reverse of the enable order.
      Globals.OnDepInitUnityDisable(this);
      base.OnEvilDisable();
    }

    /// <summary>
    /// Passes when no MaterialConfig exists, or as soon as any one of them is dep-enabled; if
    /// configs exist but none is enabled, the check keeps failing.
    /// </summary>
    protected virtual bool DependencyCheck()
    {
      bool hasMaterialConfig = false;
      var materialConfigs = ComponentExtensions.CmpAll<MaterialConfig>(gameObject);
      try
      {
        while (materialConfigs.MoveNext())
        {
          hasMaterialConfig = true;
          if (materialConfigs.current.WasDepEnabled)
          {
            return true;
          }
        }
      }
      finally
      {
        // The finally block disposes the enumerator on the early return as well.
        materialConfigs.Dispose();
      }
      return !hasMaterialConfig;
    }

    public virtual void OnDepEnabled()
    {
      wasDepEnabled = true;
      // The sectors are needed to detect evil-owned sectors in ComputeAndApplyRimColor.
      sectors = FindObjectOfType<TerrainSectors>();
      OnValidate();
    }

    public virtual void OnDepDisabled()
    {
      wasDepEnabled = false;
    }

    /// <summary>
    /// Unity also calls OnValidate when serialized values change in the editor, so a toggle of
    /// useDynamicRimColor re-subscribes teleports and re-registers updates here.
    /// </summary>
    private void OnValidate()
    {
      if (!WasEnabled)
      {
        return;
      }

      UpdateOnTeleportState();
      AdjustUpdateRegistration();
      ApplyColor(gameObject);
      // instant avoids a fade when settings are reapplied.
      ComputeAndApplyRimColor(gameObject, instant: true);
    }

    protected override void EvilStart()
    {
      base.EvilStart();

      if (ConstantsClient.Instance != null)
      {
        // All three rim values start equal, so the first fade begins from a defined colour instead
        // of the default black.
        startRimColor = currentRimColor = targetRimColor = ConstantsClient.Instance.RimColorOutsideGood;
        startRimPower = currentRimPower = targetRimPower = ConstantsClient.Instance.RimPowerOutsideGood; 
      }
    }

    // -------------------------------------------------------------------------
    // Private methods:
    // -------------------------------------------------------------------------

    private void UpdateOnTeleportState()
    {
      var entity = GetComponent<EntityReference>();
      if (entity != null)
      {
        if (useDynamicRimColor)
        {
          // A teleport can jump between terrains, so the colour is snapped there rather than
          // faded.
          entity.OnTeleported += OnTeleported;
        }
        else
        {
          entity.OnTeleported -= OnTeleported;
        }
      }
    }
    
    private void OnTeleported()
    {
      AdjustUpdateRegistration();
      ComputeAndApplyRimColor(gameObject, instant: true);
    }
    
    /// <summary>
    /// Per-frame position checks only matter for dynamic rim colour on outside terrain, where the
    /// sector owner can vary with position; elsewhere updates are unregistered.
    /// </summary>
    private void AdjustUpdateRegistration()
    {
      if (useDynamicRimColor)
      {
        var terrain = EvilTerrain.GetClosestTerrain(gameObject.transform.position);
        if (terrain is OutsideTerrain)
        {
          RegisterUpdate();
          return;
        }
      }
      
      UnregisterUpdate();
    }

    // -------------------------------------------------------------------------
    // IEvilUpdate methods:
    // -------------------------------------------------------------------------

    public void EvilUpdateTransformChanged()
    {
      Profiler.BeginSample("GameObjectColorizer.EvilUpdateTransformChanged");

      // Hidden objects skip recomputes; BecameVisible snaps the colour instantly to catch up on
      // any moves missed meanwhile.
      if (isVisible)
      {
        if (transform.position != lastPosition)
        {
          lastPosition = transform.position;
          ComputeAndApplyRimColor(gameObject);
        }
      }

      Profiler.EndSample();
    }

    public void BecameVisible()
    {
      ComputeAndApplyRimColor(gameObject, instant: true);
      isVisible = true;
    }

    public void BecameInvisible()
    {
      isVisible = false;
    }

    public void EvilUpdateCulled()
    {
      Profiler.BeginSample("GameObjectColorizer.EvilUpdateCulled");
      // Once the fade time drops to 0 or below, UpdateCurrentRimColor writes the target exactly
      // and further updates do nothing.
      if (rimColorFadeTime > 0)
      {
        rimColorFadeTime -= Time.deltaTime;
        UpdateCurrentRimColor(gameObject);
      }
      Profiler.EndSample();
    }

    // -------------------------------------------------------------------------
    // GameObjectColorizer public methods:
    // -------------------------------------------------------------------------

    protected void SetColor(Color color)
    {
      this.color = color;
      // This flag is set before ApplyColor, because SetColorOfGameObject writes nothing while it
      // is false.
      wasColorSet = true;

      ApplyColor(gameObject);
    }

    public void ApplyColor(GameObject go)
    {
      SetColorOfGameObject(go, color);
    }

    // see ComputeAndApplyRimColor for documentation
    public ushort PushRimColorOverride(Color color, float power, bool permanent = false)
    {
      // Permanent pushes return BogusRimPusherValue; only non-permanent pushes consume a token.
      ushort token = BogusRimPusherValue;
      RimColorOverride roc;
      if (permanent)
      {
        // pop any pre-existing override.
        PopRimColorOverrideUnchecked(-1);
      }
      else
      {
        token = nextToken++; // note: this is barely thread safe, but in our case it's used on the client, which isn't threaded, so will be fine.
      }
      roc.token = permanent ? -1 : token;
      roc.color = color;
      roc.power = power;
      rimColorOverrides.Add(roc);
      // Overrides are applied instantly, because the non-instant path does not write override
      // values.
      ComputeAndApplyRimColor(gameObject, instant: true);
      return token;
    }

    public bool PopRimColorOverride(ushort token)
    {
      if (PopRimColorOverrideUnchecked(token))
      {
        // force makes the colour fall back to the terrain-based value even without dynamic rim
        // colour, so the popped colour does not remain on the materials.
        ComputeAndApplyRimColor(gameObject, instant: true, force: true);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Removes only the first entry that matches, searching from the bottom of the stack.
    /// </summary>
    private bool PopRimColorOverrideUnchecked(int token)
    {
      for (int i = 0; i < rimColorOverrides.Count; i += 1)
      {
        if (rimColorOverrides[i].token == token)
        {
          rimColorOverrides.RemoveAt(i);
          return true;
        }
      }
      return false;
    }
    
    private void SetColorOfGameObject(GameObject go, Color color)
    {
      if (!wasColorSet)
      {
        return;
      }

      MaterialProperties.SetProperty(go, MaterialProperties.playerColor, color);
      // Particle systems that colour by unit receive the same colour as the materials.
      var children = ComponentExtensions.CmpAll<UnitColoringParticleSystem>(go);
      try
      {
        while (children.MoveNext())
        {
          children.current.SetColor(color);
        }
      }
      finally
      {
        children.Dispose();
      }
    }
    
    // if a rim color override is pushed on the stack via PushRimColorOverride, the latest one is applied.
    // otherwise (only if forced or useDynamicRimColor is set), if the owning object's closest terrain is
    // an OutsideTerrain and it lies in a sector that is owned by evils, the evil outside rim color is used;
    // other outside positions use the good outside rim color, and dungeons use the dungeon rim color.
    // the value set is animated over the course of ConstantsClient.RimColorFadeDuration seconds.
    // it is applied instantly, though, when instant is set to true.
    public void ComputeAndApplyRimColor(GameObject go, bool instant = false, bool force = false)
    {
      Color rimColor;
      float rimPower;
      // While overrides exist, the fade fields are left unchanged and nothing is written unless
      // instant is set.
      if (rimColorOverrides.Count > 0)
      {
        RimColorOverride roc = rimColorOverrides[rimColorOverrides.Count - 1];
        rimColor = roc.color;
        rimPower = roc.power;
      }
      else
      {
        // This parses as (!force && !useDynamicRimColor) || no constants, so the method returns
        // when it is neither forced nor dynamic, or when constants are missing.
        if (!force && !useDynamicRimColor || ConstantsClient.Instance == null)
        {
          return;
        }

        var terrain = EvilTerrain.GetClosestTerrain(go.transform.position) as OutsideTerrain;

        rimColor = ConstantsClient.Instance.RimColorOutsideGood;
        rimPower = ConstantsClient.Instance.RimPowerOutsideGood;

        // A position whose closest terrain is not outside terrain counts as a dungeon.
        if (terrain == null)
        {
          rimColor = ConstantsClient.Instance.RimColorDungeon;
          rimPower = ConstantsClient.Instance.RimPowerDungeon;
        }
        else if (sectors != null)
        {
          var sector = sectors.FindSectorContaining(go.transform.position.ToPos());
          if (sector != null && OwnerClient.IsOwnerEvil(sector.Owner))
          {
            rimColor = ConstantsClient.Instance.RimColorOutsideEvil;
            rimPower = ConstantsClient.Instance.RimPowerOutsideEvil;
          }
        }

        // A fade restarts only when the target changes, starting from the value currently shown,
        // so moves within the same kind of area keep a running fade going.
        if (rimColor != targetRimColor || rimPower != targetRimPower)
        {
          startRimColor = currentRimColor;
          startRimPower = currentRimPower;
          targetRimColor = rimColor;
          targetRimPower = rimPower;
          rimColorFadeTime = ConstantsClient.Instance.RimColorFadeDuration;
        }
      }

      if (instant)
      {
        // lastPosition is refreshed so the next transform update does not recompute for the same
        // spot.
        lastPosition = transform.position;
        startRimColor = currentRimColor = targetRimColor = rimColor;
        startRimPower = currentRimPower = targetRimPower = rimPower;
        rimColorFadeTime = 0;

        UpdateCurrentRimColor(go);
      }
    }
    
    private void UpdateCurrentRimColor(GameObject go)
    {
      currentRimColor = targetRimColor;
      currentRimPower = targetRimPower;

      // With a duration of 2 and 0.5 seconds left, factorStart is 0.5 and factorEnd is 0.75, so
      // the colour is 75% of the way to the target and the power is 0.25·start + 0.75·target; a
      // negative time clamps to full target.
      float factorStart = Math.Max(0, rimColorFadeTime);
      float totalDuration = ConstantsClient.Instance.RimColorFadeDuration;
      float factorEnd = (totalDuration - factorStart) / totalDuration;
      currentRimColor = Color.Lerp(startRimColor, targetRimColor, factorEnd);

      currentRimPower = factorStart / totalDuration * startRimPower + factorEnd * targetRimPower;
      MaterialProperties.SetProperty(go, MaterialProperties.rimColor, currentRimColor);
      MaterialProperties.SetProperty(go, MaterialProperties.rimPower, currentRimPower);
    }
    
    /// <summary>
    /// In play mode the colour comes from the owner's player stats, with Player1 as the fallback;
    /// in the editor it is read from the serialized "Color" value, and magenta marks a missing
    /// entry. An invalid owner gives white.
    /// </summary>
    public static Color GetOwnerColor(UnityEngine.Object context, OwnerEn owner)
    {
      var color = Color.white;
      if (Application.isPlaying)
      {
        if (owner == OwnerEn.AIAngryMonster15)
        {
          // ignore this and leave default color white
        }
        else if (!owner.IsInvalid())
        {
          PlayerStatsClient playerStats = PlayerStatsClient.GetInstance(context, owner, true);
          if (playerStats != null)
          {
            color = playerStats.PlayerColor;
          }
          else
          {
            // An owner without stats falls back to Player1's colour.
            playerStats = PlayerStatsClient.GetInstance(context, OwnerEn.Player1, true);
            color = playerStats.PlayerColor;
          }
        }
      }
      else
      {
        IComponentAccess statsAccess = PlayerStatsClient._EditorFind(owner);
        if (statsAccess == null)
        {
          // use magenta for debugging
          color = Color.magenta;
        }
        else
        {
          var col = statsAccess.GetValue<SharedColor>("Color");
          color = new Color(col.r, col.g, col.b, col.a);
        }
      }
      return color;
    }
  }
}
