using System;
using System.Collections.Generic;

using SeltaliaAsync;
using SeltaliaAsync.Evil;
using SeltaliaCommon;
using Seltalia.Shared;
using Seltalia.Internal.Server;

namespace Seltalia.Server
{
/// <summary>
/// Server only util functions
/// </summary>
public static class ServerUtils
{
	public static GameMode CurrentGameMode
	{
		get
		{
			// The assert reports a missing server, yet the getter still returns a fallback:
			// SinglePlayer, or default settings or scene info.
			LoggingBase<IComponent>.Assert(NetworkServer.Instance != null, "NetworkServer not initialized");
			return NetworkServer.Instance == null ? GameMode.SinglePlayer : NetworkServer.Instance.CurrentGameMode;
		}
	}

	public static GameSettings CurrentGameSettings
	{
		get
		{
			LoggingBase<IComponent>.Assert(NetworkServer.Instance != null, "NetworkServer not initialized");
			return NetworkServer.Instance == null ? (new GameSettings()) : NetworkServer.Instance.CurrentGameSettings;
		}
	}

	public static SceneInfo CurrentSceneInfo
	{
		get
		{
			LoggingBase<IComponent>.Assert(NetworkServer.Instance != null, "NetworkServer not initialized");
            return NetworkServer.Instance == null ? (new SceneInfo()) : NetworkServer.Instance.CurrentScene;
		}
	}
	

	#region Entity Extensions

	/// <summary>
	/// Returns the region of the given entity
	/// </summary>
	public static Region GetRegion(this Entity self)
	{
		return Region.GetRegion(self);
	}

	/// <summary>
	/// Returns the region of the given entity
	/// </summary>
	public static Region GetRegion(this IComponent self)
	{
		return Region.GetRegion(self.Entity);
	}


	/// <summary>
	/// Returns the cost field of the entity for the default owner lock for this entity template
	/// </summary>
	public static ICostField GetCostField(this Entity self)
	{
		Region region = self.GetRegion();
		if(region == null)
			return null;

		return region.GetCostField(self.Owner);
	}

	/// <summary>
	/// Returns the cost field of the region for the given owner
	/// </summary>
	public static ICostField GetCostField(this Region region, OwnerEn owner)
	{
		Region homeRegion = Region.GetHomeRegion(owner);

		// The home-region check comes first, so a human owner inside its own home region gets the
		// home-region field, not the human one.
		if (homeRegion == region) {
			return region.CostFieldUnitsInHomeRegion;
		} else if (owner.IsHuman()) {
			return region.CostFieldHumanPlayer;
		} else
			return region.CostFieldEnemy;
	}	
	
	/// <summary>
	/// Maps a lock state to the field that blocks the matching units. Unlocked and unknown states
	/// return null.
	/// </summary>
	public static CostFieldCombined GetCostField(this Entity self, LockedEn state)
	{
		Region region = self.Region;
		if(region == null)
			return null;

		switch (state) {
			case LockedEn.Unlocked:
				return null;
			case LockedEn.LockedForAll:  // units cannot pass maybe should be moved (in a few months) to the new cost field types for free movement
				return region.CostFieldEnemy;
			case LockedEn.LockedForPlayer:	// basically all humans cannot pass
				return region.CostFieldHumanPlayer;

			case LockedEn.LockedForUnitsInHomeRegion: // evil + any units inside can get out
				return region.CostFieldUnitsInHomeRegion;

			default:
				return null;
		}
	}

	#endregion



    /// <summary>
    /// More accurate line-of-sight test for a unit which the visible cost field (the basis for CanSee)
    /// Does not take an agent's size int account which can lead to false positives
    /// But it is true if a unit thinks that it can reach its target
    /// </summary>
    public static bool HasLineOfSight(this Entity self, Pos to)
    {
        // A null entity, a missing location or a missing cost field gives false.
        if(self == null || self.Location == null) return false;

        var costField = self.GetCostField();
        if (costField == null) return false;

        return CostFieldExtensions.HasLineOfSight(costField, self.Location.Position, to);
    }


	/// <summary>
	/// Returns the distance in steps/tiles traveling from self tile to targetTile
	/// </summary>
	public static float DistancePath(ICostField costField, Tile self, Tile targetTile)
	{
		Region region = Region.GetRegion(self);

		// Without a nav grid this falls back to the straight-line distance between tile centres.
		if (region == null || region.NavGrid == null)
			return self.Center.Distance(targetTile.Center);

		return region.NavGrid.ShortestPathLength(costField, self, targetTile);
	}


	/// <summary>
	///  Optimized version for multiple checks from the same source
	///  See NavGrid.FindNearestTile
	///  for point/tile centers specific methods in Pos/Tile classes
	///  Return null if nothing found
	/// </summary>
	public static T FindNearestTile<T>(ICostField costField, Tile self, Func<T, Tile> getTile, IEnumerable<T> to)
	{
		Region region = Region.GetRegion(self);

		if (region==null || region.NavGrid == null)
			return default(T);
		 
		return region.NavGrid.FindNearestTile(costField, getTile, self, to);
	}


	public static Pos GetFreeSpot(this ArcSlice arc, OwnerEn owner, Pos center)
	{
		return arc.GetFreeSpot(owner, new PosHead(center, Heading.Identity));
	}

	public static Pos GetFreeSpot(this ArcSlice arc, OwnerEn owner, PosHead center)
	{
		Region targetRegion = Region.GetRegion(center.Position);

		if (targetRegion == null )
			return center.Position;

		var costField = targetRegion.GetCostField(owner);

		// If the owner has no field, the enemy field is used instead.
		if(costField==null)
			costField = targetRegion.CostFieldEnemy; // human players should prefer the units home region

		return arc.GetFreeSpot(costField, center);
	}

	public static Pos GetFreeSpot(this ArcSlice arc, ICostField costField, PosHead center)
	{
		Pos fallback = Pos.Zero;

		// Up to 10 random tries. A point outside the field bounds, or with a cost below 0 or above
		// 20000, is rejected outright.
		for (int i = 0; i < 10; i++)
		{
			Pos candidate = center * arc.GetRandomPoint();
			NavCell ncCandidate = candidate.ToNavCell(costField.Bounds.Start);

			if (!ncCandidate.IsValid(costField.Bounds.Size))
				continue;

			int candidateCost = costField.GetCost(ncCandidate);
			if (candidateCost < 0 || candidateCost > 20000)
				continue;

			// A passable point is kept as a fallback even if a sensor covers it. The last such
			// point wins.
			fallback = candidate;

			bool collides = false;

			foreach (var sensor in World.CmpList<PhxStimulus>())
			{
				// Sensors whose entity is not yet initialized are ignored.
				if(!sensor.Entity.IsInitialized(sensor))
					continue;

				if (sensor.Sensor.Contains(candidate, 0))
				{
					collides = true;
					break;
				}
			}

			if (collides)
				continue;

			return candidate;

		}

		// Pos.Zero marks "no fallback", so a passable point exactly at the origin counts as none.
		if (fallback != Pos.Zero)
			return fallback;

		// Every try failed, so this point is returned without any check.
		return center * arc.GetRandomPoint(); // fail - spot is not reachable
	}




	/// <summary>
	/// 	 
	/// Returns the distance in steps/tiles traveling from self tile to targetTile
	///  
	/// This distance takes solid components like walls into account and returns
	/// the real shortest path the wizard unit can take to his target.
	/// Here you could also specify paths for siege units - this does also not
	/// include hero mana checks, but should be included later on
	/// 
	/// in logical distance we mean in steps from origin
	/// 
	/// this is faster when near!
	/// if long distance, rather lock distance rather than this expensive query
	/// </summary>
	public static float DistancePath(ICostField costField, Pos from, Pos to)
	{
		var source = from.ToTile();
		var target = to.ToTile();
		float logicDist = DistancePath(costField, source, target);

		// float.MaxValue means unreachable and is passed on unchanged.
		if (logicDist == float.MaxValue)
			return logicDist;

		// puh this is very expensive hack to increase LD to fix that you may not be able to reach the center of a tile with 1 steps
		if (logicDist < 6)
		{
			return from.Distance(to);
		}

		return logicDist;
	}


	public static bool Set<T>(this IComponent self, ushort synchID, ref T backingField, T value) 
	{
		// An equal value returns false and marks nothing dirty, so it causes no sync traffic.
		if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(backingField, value))
			return false;

	    backingField = value;

		NOMServer.Instance.SetDirty<T>(self, synchID, value);

		return true;
	}


	/// <summary>
	/// Sets a synched field whose synch id the caller does not name: the component's changed
	/// synched members are queued for the clients.
	/// </summary>
	public static bool Set<T>(this IComponent self, ref T backingField, T value)
	{
		if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(backingField, value))
			return false;

		backingField = value;

		if (NOMServer.Instance != null)
			NOMServer.Instance.CheckDirty(self);

		return true;
	}

	public static bool SynchSet<T>(this IComponent self, T value, ref T backingField)
	{
		return self.Set(ref backingField, value);
	}

    /// <summary>
    /// Returns all tiles touched by the given entity (eg. EffectArea or Obstacles)
    /// </summary>
    public static IEnumerable<Tile> GetAllTouchedTiles(this Entity entity)
    {
        EvilBounds bounds = GimmickDimensionRequirement.GetBounds(entity);

        // Cleared bounds touch no tiles.
        if (bounds == EvilBounds.Cleared)
            return EvilEnumerable.Empty<Tile>();
        else
            return bounds.GetAllTouchedTiles(entity.Location.Tile.GetTileField().internalData);
    }
}
}
