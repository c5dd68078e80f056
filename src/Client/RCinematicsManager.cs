/*
 * Sends one server call that takes no arguments. It logs the send, builds a message that holds
 * only the RPC header, and passes it to the shared network client to send.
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
	[RemoteStubForAttribute("CinematicsManager")]
	public class RCinematicsManager
	{
		public RCinematicsManager () {}

		/////////
		//
		// NetMessage Factory methods for calling the Server
		//
		/////////

		public static void UserCanceledCinematics () {
			// Logged with 0 where other stubs pass an entity id, because no entity is involved
			// here.
			LoggingBase<UnityEngine.Object>.RpcInfo(0, "Send CinematicsManager.UserCanceledCinematics()");

			var netMsg = Seltalia.Internal.Client.NetworkClient.Instance.SerializeRpcHeader (8721);

			Seltalia.Internal.Client.NetworkClient.Instance.SendToServer (netMsg);
		}

	} // class CinematicsManager
} // namespace Seltalia.Client
