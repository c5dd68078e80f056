/*
 * Tracks which tiles an owner has marked for digging, split into tiles that already border a dug
 * tile and queued tiles that do not yet. RPCs add or remove marks after checking the sender owns
 * this manager, while TileManager events promote queued tiles once a neighbour is dug and drop
 * marks that fall out of cloak range. Changes are pushed to clients through SetDirty as the union
 * of both sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SeltaliaAsync.Evil;
using Seltalia.Shared;

namespace Seltalia.Server
	{
	public class DigManager : ManagerComponent<DigManager>, IDisposable, IComponentCreationCallback
		{
		[Persist] private HashSet<Tile> queuedTiles = new HashSet<Tile>(TileComparer.Default); // tiles that are awaiting waiting until they are reachable
		[Persist] private HashSet<Tile> tilesToDig = new HashSet<Tile>(TileComparer.Default);

		[Synch]
		private IEnumerable<Tile> markedForDigging
			{
			// Builds a fresh set on each read, so callers can iterate it while the underlying sets
			// are modified.
			get { return new HashSet<Tile>(queuedTiles.Concat(tilesToDig), TileComparer.Default); }
			}

		public bool IsMarkedForDigging(Tile tile)
			{
			return tilesToDig.Contains(tile) || queuedTiles.Contains(tile);
			}

		public IEnumerable<Tile> GetDiggableTiles()
			{
			return tilesToDig;
			}

		public EventRegistrar<Action<Tile, bool>, Tile, bool> OnMarkedForDiggingChanged { get { return new EventRegistrar<Action<Tile, bool>, Tile, bool>(this, "OnMarkedForDiggingChanged"); } }

		public void OnEndCreate(bool isNewCreated)
			{
			if (isNewCreated)
				{
				TileManager.TileDiggedStatusChanged.Register(OnTileDigFill);
				TileManager.CloakedTileDiscoveredStatusChanged.Register(OnTileDiscoveredChanged);
				}
			}

		public void Dispose()
			{
			TileManager.TileDiggedStatusChanged.Unregister(OnTileDigFill);
			TileManager.CloakedTileDiscoveredStatusChanged.Unregister(OnTileDiscoveredChanged);
			}

		void OnTileDigFill(Tile tile, bool digged)
			{
			// A newly dug tile stops being a target and may make queued neighbours reachable; a
			// filled tile is ignored, so marks stay unchanged.
			if (digged)
				{
				bool changed = queuedTiles.Remove(tile);
				changed |= tilesToDig.Remove(tile);
				changed |= CheckQueuedTiles();
				if (changed)
					SetDirty();
				}
			}

		void OnTileDiscoveredChanged(Tile tile, bool discovered)
			{
			// Runs the legality sweep only if the changed tile or one of its eight neighbours is
			// marked, and at most once per event.
			foreach (var t in tile.EightNeighboursAndSelf())
				if (IsMarkedForDigging(t))
					{
					var changed = RemoveIllegal();
					changed |= CheckQueuedTiles();
					if (changed) SetDirty();
					return;
					}
			}

		private void SetDirty()
			{
			Dirty_DigManager.MarkedForDigging(this, new List<Tile>(markedForDigging));
			}

		void AddTileInternal(Tile tile)
			{
			if (IsMarkedForDigging(tile)) return;
			if (tile.CanNeverBeDigging(Region.GetRegion(tile).CloakedTileField)) return; // Can't mark tile for digging if too far away from cloak.
			// A tile goes straight to tilesToDig when one of its four neighbours is already dug;
			// otherwise it waits in queuedTiles until CheckQueuedTiles promotes it.
			if (CanBeDigged(tile))
				tilesToDig.Add(tile);
			else
				queuedTiles.Add(tile);
			SetDirty();
			}

		public void AddTile(Tile tile)
			{
			AddTileInternal(tile);
			// AddTileInternal has already called SetDirty, so the state is sent twice here.
			SetDirty();
			}

		[RPCTarget]
		public void AddTiles(List<Tile> tileList, Player sendingPlayer)
			{
			if (sendingPlayer.Owner != Entity.Owner)
				{
				Warn("DigManager.AddTiles: sendingPlayer.Owner != Entity.Owner: {0} != {1}", sendingPlayer.Owner, Entity.Owner);
				return;
				}

			foreach (var tile in tileList)
				AddTileInternal(tile);

			// Events are raised for every tile in the list, including tiles AddTileInternal
			// skipped as already marked or out of cloak range.
			foreach (var tile in tileList)
				OnMarkedForDiggingChanged.Raise(tile, true);

			if (tileList.Count > 0)
				SetDirty();
			}

		[RPCTarget]
		public void RemoveTiles(List<Tile> tileList, Player sendingPlayer)
			{
			if (sendingPlayer.Owner != Entity.Owner)
				{
				Warn("DigManager.RemoveTiles: sendingPlayer.Owner != Entity.Owner");
				return;
				}

			foreach (var tile in tileList)
				{
				queuedTiles.Remove(tile);
				tilesToDig.Remove(tile);
				}

			foreach (var tile in tileList)
				OnMarkedForDiggingChanged.Raise(tile, false);

			if (tileList.Count > 0)
				SetDirty();
			}

		/// <summary>
		/// Removes all illegal tiles. Returns true if at least one tile was removed.
		/// </summary>
		private bool RemoveIllegal()
			{
			// Must not have any markings outside cloak range. Removed cheaters.

			var toRemove=new List<Tile>();

			// Collects first and removes in a second loop, so the tile sets are not changed while
			// the snapshot is being checked.
			foreach (var tile in markedForDigging)
				if (tile.CanNeverBeDigging(Region.GetRegion(tile).CloakedTileField))
					toRemove.Add(tile);

			foreach (var tile in toRemove)
				{
				queuedTiles.Remove(tile);
				tilesToDig.Remove(tile);
				}

			return toRemove.Count > 0;
			}

		private bool CheckQueuedTiles()
			{
			var toDig = new List<Tile>();

			// A single pass: only tiles that border an already dug tile move, since tiles promoted
			// here are still undug and cannot unlock their own neighbours.
			foreach (var qTile in queuedTiles)
				if (CanBeDigged(qTile))
					toDig.Add(qTile);

			foreach (var bTile in toDig)
				{
				queuedTiles.Remove(bTile);
				tilesToDig.Add(bTile);
				}

			return toDig.Count > 0;
			}

		private bool CanBeDigged(Tile tc)
			{
			// Only the four orthogonal neighbours count, so a dug tile touching only diagonally
			// does not make a tile diggable.
			foreach(var tile in tc.FourNeighbours())
				if (tile.IsCloakDigged())
					return true;

			return false;
			}
		}
	}
