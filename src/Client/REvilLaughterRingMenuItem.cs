/*
 * Sends a chosen index to the server with no entity attached. It logs the call, writes the header
 * and the int, and sends the message.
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
	[RemoteStubForAttribute("EvilLaughterRingMenuItem")]
	public class REvilLaughterRingMenuItem
	{
		public REvilLaughterRingMenuItem () {}

		/////////
		//
		// NetMessage Factory methods for calling the Server
		//
		/////////

		public static void Laugh (System.Int32 laughterIndex) {
			// Passes 0 in place of an entity id; the index is the only value written into the
			// message.
			LoggingBase<UnityEngine.Object>.RpcInfo(0, "Send EvilLaughterRingMenuItem.Laugh({0})", laughterIndex);

			var netMsg = Seltalia.Internal.Client.NetworkClient.Instance.SerializeRpcHeader (12233);
			Factory<System.Int32>.Instance.SerializeComplete(laughterIndex, netMsg);

			Seltalia.Internal.Client.NetworkClient.Instance.SendToServer (netMsg);
		}

	} // class EvilLaughterRingMenuItem
} // namespace Seltalia.Client
