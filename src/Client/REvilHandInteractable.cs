/*
 * Sends a click on an entity to the server. The GameObject or Component overload resolves the
 * server entity id, and the private overload logs, writes the header and that id, then sends.
 */
using System;
using Seltalia;
using Seltalia.Internal;
using Seltalia.Internal.Client;
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using UnityEngine;

namespace Seltalia.Client
{
	[RemoteStubForAttribute("EvilHandInteractable")]
	public class REvilHandInteractable
	{
		public REvilHandInteractable () {}

		/////////
		//
		// NetMessage Factory methods for calling the Server
		//
		/////////

		public static void Click (GameObject gameObject) { Click(UtilsClient.GetServerEntityId(gameObject)); }
		public static void Click (Component comp) { Click(UtilsClient.GetServerEntityId(comp)); }
		private static void Click (int entityID) {
			LoggingBase<UnityEngine.Object>.RpcInfo(entityID, "Send EvilHandInteractable.Click()");

			var netMsg = Seltalia.Internal.Client.NetworkClient.Instance.SerializeRpcHeader (10285);
			// The entity id is the only payload, written right after the header.
			Factory<System.Int32>.Instance.SerializeComplete(entityID, netMsg);

			Seltalia.Internal.Client.NetworkClient.Instance.SendToServer (netMsg);
		}

	} // class EvilHandInteractable
} // namespace Seltalia.Client
