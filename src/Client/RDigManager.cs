/*
 * Sends tile lists to the server for an entity, as two calls that differ only in header number and
 * log text. Each public overload resolves a GameObject or Component to its server entity id. The
 * private overload logs, writes the header, then the id, then the whole list, and sends the
 * message.
 */
using System;
using System.Collections.Generic;
using Seltalia;
using Seltalia.Internal;
using Seltalia.Internal.Client;
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using UnityEngine;

namespace Seltalia.Client
{
	[RemoteStubForAttribute("DigManager")]
	public class RDigManager
	{
		public RDigManager () {}

		/////////
		//
		// NetMessage Factory methods for calling the Server
		//
		/////////

		public static void AddTiles (GameObject gameObject, List<SeltaliaAsync.Evil.Tile> tileList) { AddTiles(UtilsClient.GetServerEntityId(gameObject), tileList); }
		public static void AddTiles (Component comp, List<SeltaliaAsync.Evil.Tile> tileList) { AddTiles(UtilsClient.GetServerEntityId(comp), tileList); }
		/// <summary>
		/// The list is logged and serialized as given; nothing here checks it for null or empty, so
		/// it reaches the serializer unchanged.
		/// </summary>
		private static void AddTiles (int entityID, List<SeltaliaAsync.Evil.Tile> tileList) {
			LoggingBase<UnityEngine.Object>.RpcInfo(entityID, "Send DigManager.AddTiles({0})", tileList);

			var netMsg = Seltalia.Internal.Client.NetworkClient.Instance.SerializeRpcHeader (11559);
			// The id goes in before the list, which keeps the header, id, arguments order shared
			// by every entity-bound stub in these files.
			Factory<System.Int32>.Instance.SerializeComplete(entityID, netMsg);
			Factory<System.Collections.Generic.List<SeltaliaAsync.Evil.Tile>>.Instance.SerializeComplete(tileList, netMsg);

			Seltalia.Internal.Client.NetworkClient.Instance.SendToServer (netMsg);
		}

		public static void RemoveTiles (GameObject gameObject, List<SeltaliaAsync.Evil.Tile> tileList) { RemoveTiles(UtilsClient.GetServerEntityId(gameObject), tileList); }
		public static void RemoveTiles (Component comp, List<SeltaliaAsync.Evil.Tile> tileList) { RemoveTiles(UtilsClient.GetServerEntityId(comp), tileList); }
		private static void RemoveTiles (int entityID, List<SeltaliaAsync.Evil.Tile> tileList) {
			LoggingBase<UnityEngine.Object>.RpcInfo(entityID, "Send DigManager.RemoveTiles({0})", tileList);

			var netMsg = Seltalia.Internal.Client.NetworkClient.Instance.SerializeRpcHeader (11454);
			Factory<System.Int32>.Instance.SerializeComplete(entityID, netMsg);
			Factory<System.Collections.Generic.List<SeltaliaAsync.Evil.Tile>>.Instance.SerializeComplete(tileList, netMsg);

			Seltalia.Internal.Client.NetworkClient.Instance.SendToServer (netMsg);
		}

	} // class DigManager
} // namespace Seltalia.Client
