/*
 * Sends console input to the server. Both methods log the call, write an RPC header, serialize
 * their arguments in parameter order into that message, and send it. Neither is tied to an entity,
 * so no id is written.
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
	[RemoteStubForAttribute("ConsoleServer")]
	public class RConsoleServer
	{
		public RConsoleServer () {}

		/////////
		//
		// NetMessage Factory methods for calling the Server
		//
		/////////

		public static void GetCompletions (string input) {
			// Logs with 0 in place of an entity id, since these calls are not bound to an entity.
			LoggingBase<UnityEngine.Object>.RpcInfo(0, "Send ConsoleServer.GetCompletions({0})", input);

			var netMsg = Seltalia.Internal.Client.NetworkClient.Instance.SerializeRpcHeader (155);
			Factory<System.String>.Instance.SerializeComplete(input, netMsg);

			Seltalia.Internal.Client.NetworkClient.Instance.SendToServer (netMsg);
		}

		/// <summary>
		/// Writes input before cursorPosition; swapping the two Serialize calls would change the
		/// layout of the message.
		/// </summary>
		public static void Run (string input, Pos cursorPosition) {
			LoggingBase<UnityEngine.Object>.RpcInfo(0, "Send ConsoleServer.Run({0}, {1})", input, cursorPosition);

			var netMsg = Seltalia.Internal.Client.NetworkClient.Instance.SerializeRpcHeader (154);
			Factory<System.String>.Instance.SerializeComplete(input, netMsg);
			Factory<Pos>.Instance.SerializeComplete(cursorPosition, netMsg);

			Seltalia.Internal.Client.NetworkClient.Instance.SendToServer (netMsg);
		}

	} // class ConsoleServer
} // namespace Seltalia.Client
