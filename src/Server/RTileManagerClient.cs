/*
 * Broadcasts tile map changes for an entity to all clients. These cover batches of newly
 * discovered tiles with their depths, digging, changes of wall type and wall tier, changes to the
 * discovered flag or the visualization index, and damage to gold tiles. Every call follows one
 * pattern: public Entity and IComponent overloads turn their argument into the entity id and
 * forward it to a private int overload. That overload logs the call, writes a header number unique
 * within this class, the entity id and then the arguments in parameter order, and sends the
 * message to every client. No state is kept between calls.
 */
using System.Collections.Generic;
using Seltalia;
using Seltalia.Shared;
using Seltalia.Internal.Server;


/// DO NOT MODIFY! Auto-generated file.

namespace Seltalia.Server
{
	[RemoteStubFor("TileManagerClient")]
	public class RTileManagerClient
	{
		public RTileManagerClient()
		{
		}

		/// <summary>
		/// Reading entity.Id throws NullReferenceException when entity is null, before anything is
		/// logged or sent; every IComponent overload in this class likewise throws if comp or
		/// comp.Entity is null.
		/// </summary>
		public static void DiscoverTiles(Entity entity, List<SeltaliaAsync.Evil.Tile> tiles, List<int> depths)
		{
			DiscoverTiles(entity.Id, tiles, depths);
		}


		public static void DiscoverTiles(IComponent comp, List<SeltaliaAsync.Evil.Tile> tiles, List<int> depths)
		{
			DiscoverTiles(comp.Entity.Id, tiles, depths);
		}


		/// <summary>
		/// The tiles and depths are written as two separate lists, one after the other, and nothing
		/// here checks that their counts match; for example, 3 tiles and 2 depths are serialized
		/// exactly as given.
		/// </summary>
		private static void DiscoverTiles(int entityID, List<SeltaliaAsync.Evil.Tile> tiles, List<int> depths)
		{
			LoggingBase<IComponent>.RpcDebug(entityID, "Send TileManagerClient.DiscoverTiles({0}, {1})", tiles, depths);
			
			// The header is written before anything else and the entity id right after it, so each
			// message in this class starts with header, then id.
			var writer = NetworkServer.Instance.SerializeRpcHeader(8120);
			Factory<int>.Instance.SerializeComplete(entityID, writer, null);
			Factory<List<SeltaliaAsync.Evil.Tile>>.Instance.SerializeComplete(tiles, writer, null);
			Factory<List<int>>.Instance.SerializeComplete(depths, writer, null);
			
			NetworkServer.Instance.SendToAllClients(writer);
		}



		public static void TileDigged(Entity entity, SeltaliaAsync.Evil.Tile tile, bool digged)
		{
			TileDigged(entity.Id, tile, digged);
		}


		public static void TileDigged(IComponent comp, SeltaliaAsync.Evil.Tile tile, bool digged)
		{
			TileDigged(comp.Entity.Id, tile, digged);
		}


		/// <summary>
		/// The layout is id, Tile, bool, the same as in TileDiscoveredChanged, so the header number
		/// is the only thing in the payload that tells these two messages apart.
		/// </summary>
		private static void TileDigged(int entityID, SeltaliaAsync.Evil.Tile tile, bool digged)
		{
			LoggingBase<IComponent>.RpcDebug(entityID, "Send TileManagerClient.TileDigged({0}, {1})", tile, digged);
			
			var writer = NetworkServer.Instance.SerializeRpcHeader(4790);
			Factory<int>.Instance.SerializeComplete(entityID, writer, null);
			Factory<SeltaliaAsync.Evil.Tile>.Instance.SerializeComplete(tile, writer, null);
			Factory<bool>.Instance.SerializeComplete(digged, writer, null);
			
			NetworkServer.Instance.SendToAllClients(writer);
		}



		public static void TileWallTypeChanged(Entity entity, SeltaliaAsync.Evil.Tile tile, SeltaliaAsync.Evil.WallType wallType)
		{
			TileWallTypeChanged(entity.Id, tile, wallType);
		}


		public static void TileWallTypeChanged(IComponent comp, SeltaliaAsync.Evil.Tile tile, SeltaliaAsync.Evil.WallType wallType)
		{
			TileWallTypeChanged(comp.Entity.Id, tile, wallType);
		}


		/// <summary>
		/// WallType is serialized by its own Factory right after the tile, so the payload is id,
		/// Tile, WallType.
		/// </summary>
		private static void TileWallTypeChanged(int entityID, SeltaliaAsync.Evil.Tile tile, SeltaliaAsync.Evil.WallType wallType)
		{
			LoggingBase<IComponent>.RpcDebug(entityID, "Send TileManagerClient.TileWallTypeChanged({0}, {1})", tile, wallType);
			
			var writer = NetworkServer.Instance.SerializeRpcHeader(4862);
			Factory<int>.Instance.SerializeComplete(entityID, writer, null);
			Factory<SeltaliaAsync.Evil.Tile>.Instance.SerializeComplete(tile, writer, null);
			Factory<SeltaliaAsync.Evil.WallType>.Instance.SerializeComplete(wallType, writer, null);
			
			NetworkServer.Instance.SendToAllClients(writer);
		}



		public static void TileUpgradeWall(Entity entity, SeltaliaAsync.Evil.Tile floorTile, SeltaliaAsync.Evil.Tile wallTile, SeltaliaAsync.Evil.WallTier wallTier)
		{
			TileUpgradeWall(entity.Id, floorTile, wallTile, wallTier);
		}


		public static void TileUpgradeWall(IComponent comp, SeltaliaAsync.Evil.Tile floorTile, SeltaliaAsync.Evil.Tile wallTile, SeltaliaAsync.Evil.WallTier wallTier)
		{
			TileUpgradeWall(comp.Entity.Id, floorTile, wallTile, wallTier);
		}


		/// <summary>
		/// Two tiles are written, floorTile before wallTile, through the same Tile serializer. If
		/// the arguments are swapped at a call site, the message is still well formed but carries
		/// the two roles reversed.
		/// </summary>
		private static void TileUpgradeWall(int entityID, SeltaliaAsync.Evil.Tile floorTile, SeltaliaAsync.Evil.Tile wallTile, SeltaliaAsync.Evil.WallTier wallTier)
		{
			LoggingBase<IComponent>.RpcDebug(entityID, "Send TileManagerClient.TileUpgradeWall({0}, {1}, {2})", floorTile, wallTile, wallTier);
			
			var writer = NetworkServer.Instance.SerializeRpcHeader(4628);
			Factory<int>.Instance.SerializeComplete(entityID, writer, null);
			Factory<SeltaliaAsync.Evil.Tile>.Instance.SerializeComplete(floorTile, writer, null);
			Factory<SeltaliaAsync.Evil.Tile>.Instance.SerializeComplete(wallTile, writer, null);
			Factory<SeltaliaAsync.Evil.WallTier>.Instance.SerializeComplete(wallTier, writer, null);
			
			NetworkServer.Instance.SendToAllClients(writer);
		}



		public static void TileDiscoveredChanged(Entity entity, SeltaliaAsync.Evil.Tile tile, bool state)
		{
			TileDiscoveredChanged(entity.Id, tile, state);
		}


		public static void TileDiscoveredChanged(IComponent comp, SeltaliaAsync.Evil.Tile tile, bool state)
		{
			TileDiscoveredChanged(comp.Entity.Id, tile, state);
		}


		/// <summary>
		/// The state flag goes after the tile exactly as given, with no comparison against any
		/// earlier value, so repeated calls with the same state each send a message.
		/// </summary>
		private static void TileDiscoveredChanged(int entityID, SeltaliaAsync.Evil.Tile tile, bool state)
		{
			LoggingBase<IComponent>.RpcDebug(entityID, "Send TileManagerClient.TileDiscoveredChanged({0}, {1})", tile, state);
			
			var writer = NetworkServer.Instance.SerializeRpcHeader(6362);
			Factory<int>.Instance.SerializeComplete(entityID, writer, null);
			Factory<SeltaliaAsync.Evil.Tile>.Instance.SerializeComplete(tile, writer, null);
			Factory<bool>.Instance.SerializeComplete(state, writer, null);
			
			NetworkServer.Instance.SendToAllClients(writer);
		}



		public static void TileVisualizationChanged(Entity entity, SeltaliaAsync.Evil.Tile tile, int index)
		{
			TileVisualizationChanged(entity.Id, tile, index);
		}


		public static void TileVisualizationChanged(IComponent comp, SeltaliaAsync.Evil.Tile tile, int index)
		{
			TileVisualizationChanged(comp.Entity.Id, tile, index);
		}


		/// <summary>
		/// The index is an int with no range check here; for example, a value of -1 is written
		/// unchanged.
		/// </summary>
		private static void TileVisualizationChanged(int entityID, SeltaliaAsync.Evil.Tile tile, int index)
		{
			LoggingBase<IComponent>.RpcDebug(entityID, "Send TileManagerClient.TileVisualizationChanged({0}, {1})", tile, index);
			
			var writer = NetworkServer.Instance.SerializeRpcHeader(5282);
			Factory<int>.Instance.SerializeComplete(entityID, writer, null);
			Factory<SeltaliaAsync.Evil.Tile>.Instance.SerializeComplete(tile, writer, null);
			Factory<int>.Instance.SerializeComplete(index, writer, null);
			
			NetworkServer.Instance.SendToAllClients(writer);
		}



		public static void GoldTileDamaged(Entity entity, SeltaliaAsync.Evil.Tile tile, float left)
		{
			GoldTileDamaged(entity.Id, tile, left);
		}


		public static void GoldTileDamaged(IComponent comp, SeltaliaAsync.Evil.Tile tile, float left)
		{
			GoldTileDamaged(comp.Entity.Id, tile, left);
		}


		/// <summary>
		/// The remaining amount is written as the given float; nothing here clamps it to zero or to
		/// any upper bound.
		/// </summary>
		private static void GoldTileDamaged(int entityID, SeltaliaAsync.Evil.Tile tile, float left)
		{
			LoggingBase<IComponent>.RpcDebug(entityID, "Send TileManagerClient.GoldTileDamaged({0}, {1})", tile, left);
			
			var writer = NetworkServer.Instance.SerializeRpcHeader(5987);
			Factory<int>.Instance.SerializeComplete(entityID, writer, null);
			Factory<SeltaliaAsync.Evil.Tile>.Instance.SerializeComplete(tile, writer, null);
			Factory<float>.Instance.SerializeComplete(left, writer, null);
			
			NetworkServer.Instance.SendToAllClients(writer);
		}


	}
}
