/*
 * Client side of a capturable flag pole: it drives a capture progress bar from synchronized state
 * and swaps the pole's asset and flag texture when its sector's owner changes. EvilStart finds the
 * sector at the pole's position, subscribes to its owner changes and applies the current owner at
 * once. Each owner change picks a faction asset and re-raises OwnerChanged for listeners of this
 * pole. Each EvilUpdate turns the synchronized remaining capture time into a 0 to 1 progress
 * value.
 */
using System;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client 
{
  public class FlagPoleClient : ProgressBarProvider, IEvilUpdateBase, IEvilUpdate
  {
    [SynchFrom(65383)]
    private FlagState state;

    [SynchFrom(6134)]
    private float secondsToCapture;

    [SynchFrom(15815)]
    private float remainingCaptureTime;

    /// <summary>
    /// Cached bar value computed in EvilUpdate and returned by Progress.
    /// </summary>
    private float progress;

    [NonSerialized]
    private AssetLink assetLink;

    public event Action<FlagPoleClient, OwnerEn> OwnerChanged;

    // -------------------------------------------------------------------------
    // UnityBehaviour events:
    // -------------------------------------------------------------------------

    void IEvilUpdate.EvilUpdate()
    {
      switch (state)
      {
        case FlagState.Owned:
          progress = 0;
          break;
        case FlagState.Stealing:
          // Progress rises as the remaining time falls: 10 seconds to capture with 4 remaining
          // gives 1 - 0.4 = 0.6. States other than Owned and Stealing leave the last value in
          // place.
          progress = 1 - remainingCaptureTime / secondsToCapture;
          break;
      }
    }

    // -------------------------------------------------------------------------
    // ProgressBarProvider:
    // -------------------------------------------------------------------------

    public override float Progress
    {
      get
      {
        return progress;
      }
    }

    public override ProgressBarType BarType
    {
      get
      {
        return ProgressBarType.FlagPoleCapture;
      }
    }

    public override bool ShowOnlyMine
    {
      get
      {
        return false;
      }
    }

    public override bool ShowOnlyWhenForced
    {
      get
      {
        return false;
      }
    }

    // -------------------------------------------------------------------------
    // Public properties:
    // -------------------------------------------------------------------------

    public ClientSector Sector { get; private set; }
    
    public OwnerEn Owner
    {
      get
      {
        // Stays Invalid until EvilStart has found a sector.
        return Sector == null ? OwnerEn.Invalid : Sector.Owner;
      }
    }

    // -------------------------------------------------------------------------
    // Private methods:
    // -------------------------------------------------------------------------

    protected override void EvilStart()
    {
      base.EvilStart();
      // The AssetLink is created here if missing, so OnOwnerChanged can always assign an asset to
      // it.
      assetLink = gameObject.GetOrAddComponent<AssetLink>();
      progress  = 0;

      Sector = TerrainSectors.GetSector(transform.position.ToPos(), this, true);
      if (Sector != null)
      {
        Sector.OwnerChanged += OnOwnerChanged;
        // Applied immediately so the initial asset and texture match the current owner instead of
        // waiting for the first change.
        OnOwnerChanged(Sector, Sector.owner);
      }
      else
      {
        // In this branch no owner asset is applied and Owner stays Invalid.
        DebugUtils.Fail("No sector in ClientFlagpPole! Shouldn't ever happen!"
          + " Initial flag texture is now going to be incorrect, but this needs to be looked at");
      }
    }

    private void OnOwnerChanged(Sector sector, OwnerEn newOwner)
    {
      // Hero is the fallback faction for non-human owners or when no player stats are found for
      // the owner.
      var faction = PlayerFaction.Hero;

      if (OwnerClient.IsOwnerHuman(newOwner))
      {
        var playerStats = PlayerStatsClient.GetInstance(this, newOwner, false);
        if (playerStats != null)
        {
          faction = playerStats.CurrentFaction;
          var meshRenderer = GetComponentInChildren<MeshRenderer>();
          if (meshRenderer != null && meshRenderer.material != null)
          {
            // Only human owners with stats get their own flag texture; others keep whatever
            // texture the material already has.
            meshRenderer.material.mainTexture = playerStats.flag;
          }
        }
      }

      assetLink.Asset = ConstantsClient.Instance.GetFlagPole(faction);
      
      assetLink.InitAssetLinkInThis();

      // Listeners receive this pole rather than the sector, so they can tell poles apart.
      if (OwnerChanged != null)
      {
        OwnerChanged(this, newOwner);
      }
    }
  }
}
