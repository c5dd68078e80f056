/*
 * Broadcasts tile marker highlights to all clients. HighlightTile writes the tile, the highlight
 * type and a room EntityTemplate, in that order, while RemoveHighlight writes only the tile.
 * Neither call is bound to an entity, so no entity id is written and debug logging passes 0.
 */
using Seltalia;
using Seltalia.Shared;
using Seltalia.Internal.Server;


/// DO NOT MODIFY! Auto-generated file.

namespace Seltalia.Server
{
	[RemoteStubFor("TileMarkerManagerClient")]
	public class RTileMarkerManagerClient
	{
		public RTileMarkerManagerClient()
		{
		}
		public static void HighlightTile(SeltaliaAsync.Evil.Tile tile, MarkerHighlightType type, EntityTemplate room)
		{
			LoggingBase<IComponent>.RpcDebug(0, "Send TileMarkerManagerClient.HighlightTile({0}, {1}, {2})", tile, type, room);
			
			var writer = NetworkServer.Instance.SerializeRpcHeader(7684);
			Factory<SeltaliaAsync.Evil.Tile>.Instance.SerializeComplete(tile, writer, null);
			Factory<MarkerHighlightType>.Instance.SerializeComplete(type, writer, null);
			Factory<EntityTemplate>.Instance.SerializeComplete(room, writer, null);
			
			NetworkServer.Instance.SendToAllClients(writer);
		}
		/// <summary>
		/// Only the tile is sent, with no highlight type or room, under a header number of its own.
		/// </summary>
		public static void RemoveHighlight(SeltaliaAsync.Evil.Tile tile)
		{
			LoggingBase<IComponent>.RpcDebug(0, "Send TileMarkerManagerClient.RemoveHighlight({0})", tile);
			
			var writer = NetworkServer.Instance.SerializeRpcHeader(5266);
			Factory<SeltaliaAsync.Evil.Tile>.Instance.SerializeComplete(tile, writer, null);
			
			NetworkServer.Instance.SendToAllClients(writer);
		}
	}
}
