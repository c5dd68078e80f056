/*
 * Maintains per-tile discovered flags over a dungeon's tile field. On first creation it either
 * computes visibility from every observer in the region or, when inactive, marks all tiles
 * discovered. While active it reacts to dug-status changes and new observers by flooding outward
 * from a dug tile through connected dug, undiscovered neighbours. It sends the result to the
 * client when the owner is human.
 */
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using System;
using System.Collections.Generic;

namespace Seltalia.Server
{
	/// Component for traking and propagatng fog of war in a dungeon
	public class DungeonCloak : IDisposable, IComponent, IComponentCreationCallback, IValidatableObject
	{
		[Persist]
		private bool isActive = true;

		public Entity Entity { get; private set; }

		public Region Region
		{
			get
			{
				return this.Entity.Cmp<Region>();
			}
		}

		public TileManager TileManager
		{
			get
			{
				return this.Entity.Cmp<TileManager>();
			}
		}

		public TileFieldAccess TileField
		{
			get
			{
				return (this.TileManager == null) ? null : this.TileManager.TileField;
			}
		}

		public TileFieldAccess CloakedTileField
		{
			get
			{
				return (this.TileManager == null) ? null : this.TileManager.CloakedTileField;
			}
		}

		public void OnEndCreate(bool isNewCreated)
		{
			// The global setting overrides the persisted flag on every creation, loads included.
			if (Client.EvilSettings.DisableFogOfWar)
			{
				this.isActive = false;
			}
			if (isNewCreated)
			{
				if (this.isActive)
				{
					this.RecalculateWholeFow();
					TileManager.TileDiggedStatusChanged.Register(new TileManager.TileDiggedStatusChangedFn(this.OnTileDigFill));
					DungeonCloakObserver.DungeonCloakObserverCreated.Register(new Action<DungeonCloakObserver>(this.ObserverAdded));
				}
				else
				{
					TileFieldAccess tileField = this.TileField;
					foreach (Tile v in tileField.all)
					{
						tileField.SetDiscovered(v, true);
					}
				}
			}
		}

		public void Dispose()
		{
			// Unregisters under the same isActive condition that OnEndCreate registers under.
			if (this.isActive)
			{
				TileManager.TileDiggedStatusChanged.Unregister(new TileManager.TileDiggedStatusChangedFn(this.OnTileDigFill));
				DungeonCloakObserver.DungeonCloakObserverCreated.Unregister(new Action<DungeonCloakObserver>(this.ObserverAdded));
			}
		}

		private void OnTileDigFill(Tile tile, bool digged)
		{
			TileFieldAccess tileField = this.TileField;
			if (!tileField.IsInTileField(tile))
			{
				return;
			}
			// Filling a tile hides only that tile; its neighbours keep their state.
			if (!digged)
			{
				tileField.SetDiscovered(tile, false);
				return;
			}
			// Breadth-first flood from the dug tile over undiscovered dug four-neighbours.
			// ringEndCounts records the running count of added tiles at the end of each ring.
			List<Tile> revealedTiles = new List<Tile>();
			List<int> ringEndCounts = new List<int>();
			revealedTiles.Add(tile);
			int added = 0;
			int ringBound = 1;
			for (int i = 0; i < ringBound; i++)
			{
				Tile current = revealedTiles[i];
				// Each tile is marked discovered as it is processed, which, together with
				// AddUniqueStruct, keeps a tile from being queued twice.
				tileField.SetDiscovered(current, true);
				SmallTileList neighbours = current.FourNeighbours(tileField.internalData);
				for (int j = 0; j < neighbours.Length; j++)
				{
					Tile neighbour = neighbours[j];
					if (tileField.IsInTileField(neighbour))
					{
						if (tileField.IsDigged(neighbour) && !tileField.GetDiscovered(neighbour))
						{
							if (revealedTiles.AddUniqueStruct(neighbour))
							{
								added++;
							}
						}
					}
				}
				// Trace: the start tile has two new neighbours, and each of them leads to one
				// more. After i=0, added=2, ringBound=3 and ringEndCounts=[2]. i=1 and i=2 add one
				// tile each, so at i=2 ringBound=5 and the counts are [2,4]. i=3 and i=4 add
				// nothing, so at i=4 the counts become [2,4,4], ringBound stays 5 and the loop
				// ends with five tiles.
				if (i == ringBound - 1)
				{
					ringBound = added + 1;
					ringEndCounts.Add(added);
				}
			}
			// Only floods of more than two tiles with a human owner are sent to the client with
			// their ring counts, and they raise a notification and a ping at the start tile.
			if (revealedTiles.Count > 2 && this.Entity.Owner.IsHuman())
			{
				RTileManagerClient.DiscoverTiles(this, revealedTiles, ringEndCounts);
				NotificationManager notificationManager = NotificationManager.GetInstance(this.Entity.Owner, false);
				if (notificationManager != null)
				{
					notificationManager.Notify(NotificationType.NoTreasureNearby, revealedTiles[0].Center);
				}
				MissionGoalManager missionGoalManager = MissionGoalManager.GetInstance(this.Entity.Owner, true);
				if (missionGoalManager != null)
				{
					missionGoalManager.AddPing(revealedTiles[0].Center, PingType.TreasureHunt);
				}
			}
		}

		private void RecalculateWholeFow()
		{
			Region region = this.Region;
			List<Tile> observerTiles = new List<Tile>();
			foreach (DungeonCloakObserver dungeonCloakObserver in World.CmpList<DungeonCloakObserver>())
			{
				if (!object.ReferenceEquals(ServerUtils.GetRegion(dungeonCloakObserver), region))
				{
					continue;
				}
				observerTiles.Add(dungeonCloakObserver.GetTilePos());
			}
			TileFieldAccess tileField = this.TileField;
			foreach (Tile tile in tileField.all)
			{
				bool discovered = false;
				if (tileField.IsDigged(tile))
				{
					foreach (Tile observerTile in observerTiles)
					{
						// A dug tile is discovered when it can be reached on the enemy cost field
						// from any observer tile in the region; undug tiles are hidden. This makes
						// one reachability query per dug tile and observer until one succeeds.
						if (FlowFieldManager.Instance.IsReachable(this.Region.CostFieldEnemy, tile.Center, observerTile.Center))
						{
							discovered = true;
							break;
						}
					}
				}
				tileField.SetDiscovered(tile, discovered);
			}
		}

		private void ObserverAdded(DungeonCloakObserver observer)
		{
			// Observers without a Location fail the assert and get no hooks. The others get
			// teleport and owner-change hooks and an immediate flood from their tile.
			global::LoggingBase<IComponent>.Assert(this, observer.Entity.Location != null, "DungeonCloakObserver doesn't have a location: {0}", new object[]
			{
				observer.Entity
			});
			if (observer.Entity.Location != null)
			{
				observer.Entity.Location.OnTeleport.Register(new Action<Entity>(this.ObserverTeleported));
				observer.Entity.OnOwnerChanged.Register(new Entity.OnOwnerChangedFn(this.ObserverOwnerChanged));
				this.OnTileDigFill(observer.GetTilePos(), true);
			}
		}

		private void ObserverTeleported(Entity entity)
		{
			// Both hooks re-run the flood from the observer's current tile; the flood only sets
			// tiles discovered and never hides any.
			DungeonCloakObserver dungeonCloakObserver = entity.Cmp<DungeonCloakObserver>();
			this.OnTileDigFill(dungeonCloakObserver.GetTilePos(), true);
		}

		private void ObserverOwnerChanged(Entity entity, OwnerEn oldOwner)
		{
			DungeonCloakObserver dungeonCloakObserver = entity.Cmp<DungeonCloakObserver>();
			this.OnTileDigFill(dungeonCloakObserver.GetTilePos(), true);
		}
	}
}
