/*
 * Client-side tile queries that look up the tile manager owning a tile and ask its tile field
 * about digging, granite, validity and neighbours. Every lookup goes through GetTileField or
 * GetCloakedTileField, and when no tile manager is found the checks return false and the neighbour
 * queries return a default list. CanNeverBeDigging and GetAround build on these single-tile
 * checks.
 */
using System;
using System.Collections.Generic;
using SeltaliaAsync.Evil;
using UnityEngine;

namespace Seltalia.Client
{
	public static class TileExtensionsClient
	{
		/// <summary>
		/// If a players mouse moves over tile (left or right), there could be rooms added/removed at the
		/// players mouse cursor. they will be canceled anyway, so start the request now, so players
		/// get lag concealing (especially when digging)
		/// </summary>
		/// <param name="tile"></param>
		/// <param name="tileField"></param>
		public static bool CanNeverBeDigging(
			this Tile tile,
			TileFieldAccess tileField
		)
		{
			// This uses the tile's own tile field, not the tileField argument, so a tile whose
			// tile manager is missing counts as never digging.
			if (IsValid(tile) == false)
				return true;
			if (tileField.IsInTileField(tile) == false)
				return true;
			if (tileField.IsDigged(tile) || tileField.IsGranite(tile))
				return true;
			// If any of the eight neighbours belongs to a throne room, the tile is ruled out.
			var neighbours = tile.EightNeighbours(tileField.internalData);
			for (int i = 0; i < neighbours.Length; ++i)
			{
				var neighbour = neighbours[i];
				var client = RoomClient.Get(neighbour);
				if (client && client is ThroneRoomClient)
					return true;
			}
			return false;
		}
		
		public static bool IsCorridor(
			this Tile tile
		)
		{
			var data = GetTileField(tile);
			if (data == null)
				return false;
			// With the north tile digged, the tile is a north-south corridor only when south is
			// digged and east and west are not.
			if (data.IsDigged(tile.North))
				return data.IsDigged(tile.East) == false && data.IsDigged(tile.West) == false && data.IsDigged(tile.South) == true;
			// Otherwise, with north not digged, it is an east-west corridor only when east and
			// west are digged and south is not, as for a tile inside a horizontal tunnel.
			return data.IsDigged(tile.East) == true && data.IsDigged(tile.West) == true && data.IsDigged(tile.South) == false;
		}
		
		public static IEnumerable<Tile> GetAround(
			this Tile tile,
			float distance,
			bool diggedOnly
		)
		{
			if (diggedOnly)
			{
				// The filtered branch reuses the unfiltered square-and-circle walk and keeps only
				// digged tiles.
				foreach (var t in tile.GetAround(distance, false))
				{
					if (diggedOnly && t.IsDigged() == false)
						continue;
					yield return t;
				}
			}
			else
			{
				// The distance in tiles, rounded up. A distance of 7 covers ±3 tiles before the
				// circular check.
				var tileDist = (int)Math.Ceiling(distance / Tile.SIZE);
				// Squared distances are compared, so no square root is needed per tile.
				var distSq = distance * distance;
				var c = tile.Center;
				// Rows go by Z, then X within a row, so tiles come out row by row; each candidate
				// in the square is dropped when it is invalid or when its centre lies beyond the
				// distance.
				for (int iy = tile.Z - tileDist; iy <= tile.Z + tileDist; ++iy)
				{
					for (int ix = tile.X - tileDist; ix <= tile.X + tileDist; ++ix)
					{
						var t = new Tile(ix, iy);
						if (t.IsValid() == false)
							continue;
						if (t.Center.DistanceSq(c) > distSq)
							continue;
						yield return t;
					}
				}
			}
		}
				
		public static TileFieldAccess GetTileField(
			this Tile self
		)
		{
			var tileManager = TileManagerClient.GetTileManager(self);
			return tileManager == null ? null : tileManager.TileFieldEx;
		}
		
		public static TileFieldAccess GetCloakedTileField(
			this Tile self
		)
		{
			var tileManager = TileManagerClient.GetTileManager(self);
			return tileManager == null ? null : tileManager.CloakedTileField;
		}
				
		public static bool IsDigged(
			this Tile self
		)
		{
			var tileField = GetTileField(self);
			return tileField != null && tileField.IsDigged(self);
		}

		public static bool IsCloakDigged(
			this Tile self
		)
		{
			var tileField = GetCloakedTileField(self);
			return tileField != null && tileField.IsDigged(self);
		}

		public static bool IsGranite(
			this Tile self
		)
		{
			var tileField = GetTileField(self);
			return tileField != null && tileField.IsGranite(self);
		}
		
		public static bool IsValid(
			this Tile self
		)
		{
			// Tile.Invalid is rejected before any tile manager lookup.
			if (self == Tile.Invalid)
				return false;
			var tileField = GetTileField(self);
			return tileField != null && self.IsValid(tileField.internalData);
		}
		
		public static SmallTileList EightNeighboursAndSelf(
			this Tile self
		)
		{
			var tileField = GetTileField(self);
			// Without a tile field, the default SmallTileList is returned.
			if (tileField == null)
				return default(SmallTileList);
			return self.EightNeighboursAndSelf(tileField.internalData);
		}
		
		public static SmallTileList EightNeighbours(
			this Tile self
		)
		{
			var tileField = GetTileField(self);
			if (tileField == null)
				return default(SmallTileList);
			return self.EightNeighbours(tileField.internalData);
		}

		public static SmallTileList FourNeighboursAndSelf(
			this Tile self
		)
		{
			var tileField = GetTileField(self);
			if (tileField == null)
				return default(SmallTileList);
			return self.FourNeighboursAndSelf(tileField.internalData);
		}
		
		public static SmallTileList FourNeighbours(
			this Tile self
		)
		{
			var tileField = GetTileField(self);
			if (tileField == null)
				return default(SmallTileList);
			return self.FourNeighbours(tileField.internalData);
		}
	}
}
