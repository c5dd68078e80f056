/*
 * Sends one server call for an entity. The public overloads turn a GameObject or Component into
 * its server entity id. The private overload then logs, writes the header and the id, and sends
 * the message.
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
	[RemoteStubForAttribute("Combat")]
	public class RCombat
	{
		public RCombat () {}

		/////////
		//
		// NetMessage Factory methods for calling the Server
		//
		/////////

		public static void CheatMakeInvulnerable (GameObject gameObject) { CheatMakeInvulnerable(UtilsClient.GetServerEntityId(gameObject)); }
		public static void CheatMakeInvulnerable (Component comp) { CheatMakeInvulnerable(UtilsClient.GetServerEntityId(comp)); }
		/// <summary>
		/// Private, so outside callers can only reach it through the scene-object overloads above,
		/// and the id lookup stays in one place.
		/// </summary>
		private static void CheatMakeInvulnerable (int entityID) {
			LoggingBase<UnityEngine.Object>.RpcInfo(entityID, "Send Combat.CheatMakeInvulnerable()");

			var netMsg = Seltalia.Internal.Client.NetworkClient.Instance.SerializeRpcHeader (11956);
			Factory<System.Int32>.Instance.SerializeComplete(entityID, netMsg);

			Seltalia.Internal.Client.NetworkClient.Instance.SendToServer (netMsg);
		}

	} // class Combat
} // namespace Seltalia.Client
