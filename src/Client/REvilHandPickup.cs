/*
 * Sends five entity-bound calls to the server. Each call has GameObject and Component overloads
 * that resolve the server entity id and forward it to a private int overload. That overload logs,
 * writes the header, the id and then any argument, and hands the message to SendToServer.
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
	[RemoteStubForAttribute("EvilHandPickup")]
	public class REvilHandPickup
	{
		public REvilHandPickup () {}

		/////////
		//
		// NetMessage Factory methods for calling the Server
		//
		/////////

		public static void CancelPickup (GameObject gameObject) { CancelPickup(UtilsClient.GetServerEntityId(gameObject)); }
		public static void CancelPickup (Component comp) { CancelPickup(UtilsClient.GetServerEntityId(comp)); }
		/// <summary>
		/// Carries only the entity id, the same payload as EvilHandIsNear below.
		/// </summary>
		private static void CancelPickup (int entityID) {
			LoggingBase<UnityEngine.Object>.RpcInfo(entityID, "Send EvilHandPickup.CancelPickup()");

			var netMsg = Seltalia.Internal.Client.NetworkClient.Instance.SerializeRpcHeader (8869);
			Factory<System.Int32>.Instance.SerializeComplete(entityID, netMsg);

			Seltalia.Internal.Client.NetworkClient.Instance.SendToServer (netMsg);
		}

		/// <summary>
		/// The public overloads take a scene object and resolve it to an id before the private
		/// method runs, so the private one only ever receives an int.
		/// </summary>
		public static void FirePutdown (GameObject gameObject, PosHead clientPosHead_TODO) { FirePutdown(UtilsClient.GetServerEntityId(gameObject), clientPosHead_TODO); }
		public static void FirePutdown (Component comp, PosHead clientPosHead_TODO) { FirePutdown(UtilsClient.GetServerEntityId(comp), clientPosHead_TODO); }
		/// <summary>
		/// Writes the id, then the PosHead; FirePutdownFinished builds the same layout under a
		/// different header number.
		/// </summary>
		private static void FirePutdown (int entityID, PosHead clientPosHead_TODO) {
			LoggingBase<UnityEngine.Object>.RpcInfo(entityID, "Send EvilHandPickup.FirePutdown({0})", clientPosHead_TODO);

			// Each call starts its own message from SerializeRpcHeader, passes that same object to
			// every serializer, and then passes it to SendToServer.
			var netMsg = Seltalia.Internal.Client.NetworkClient.Instance.SerializeRpcHeader (8748);
			Factory<System.Int32>.Instance.SerializeComplete(entityID, netMsg);
			Factory<PosHead>.Instance.SerializeComplete(clientPosHead_TODO, netMsg);

			Seltalia.Internal.Client.NetworkClient.Instance.SendToServer (netMsg);
		}

		public static void RetrieveEvilInterest (GameObject gameObject, Pos position) { RetrieveEvilInterest(UtilsClient.GetServerEntityId(gameObject), position); }
		public static void RetrieveEvilInterest (Component comp, Pos position) { RetrieveEvilInterest(UtilsClient.GetServerEntityId(comp), position); }
		/// <summary>
		/// Same shape as FirePutdown but takes a Pos instead of a PosHead, so a different argument
		/// serializer writes it.
		/// </summary>
		private static void RetrieveEvilInterest (int entityID, Pos position) {
			LoggingBase<UnityEngine.Object>.RpcInfo(entityID, "Send EvilHandPickup.RetrieveEvilInterest({0})", position);

			var netMsg = Seltalia.Internal.Client.NetworkClient.Instance.SerializeRpcHeader (9545);
			Factory<System.Int32>.Instance.SerializeComplete(entityID, netMsg);
			Factory<Pos>.Instance.SerializeComplete(position, netMsg);

			Seltalia.Internal.Client.NetworkClient.Instance.SendToServer (netMsg);
		}

		public static void FirePutdownFinished (GameObject gameObject, PosHead clientPosHead_TODO) { FirePutdownFinished(UtilsClient.GetServerEntityId(gameObject), clientPosHead_TODO); }
		public static void FirePutdownFinished (Component comp, PosHead clientPosHead_TODO) { FirePutdownFinished(UtilsClient.GetServerEntityId(comp), clientPosHead_TODO); }
		/// <summary>
		/// The PosHead is logged before it is serialized into the message.
		/// </summary>
		private static void FirePutdownFinished (int entityID, PosHead clientPosHead_TODO) {
			LoggingBase<UnityEngine.Object>.RpcInfo(entityID, "Send EvilHandPickup.FirePutdownFinished({0})", clientPosHead_TODO);

			var netMsg = Seltalia.Internal.Client.NetworkClient.Instance.SerializeRpcHeader (10942);
			Factory<System.Int32>.Instance.SerializeComplete(entityID, netMsg);
			Factory<PosHead>.Instance.SerializeComplete(clientPosHead_TODO, netMsg);

			Seltalia.Internal.Client.NetworkClient.Instance.SendToServer (netMsg);
		}

		public static void EvilHandIsNear (GameObject gameObject) { EvilHandIsNear(UtilsClient.GetServerEntityId(gameObject)); }
		public static void EvilHandIsNear (Component comp) { EvilHandIsNear(UtilsClient.GetServerEntityId(comp)); }
		/// <summary>
		/// Log text and header differ from CancelPickup, but the payload is the same single id.
		/// </summary>
		private static void EvilHandIsNear (int entityID) {
			LoggingBase<UnityEngine.Object>.RpcInfo(entityID, "Send EvilHandPickup.EvilHandIsNear()");

			var netMsg = Seltalia.Internal.Client.NetworkClient.Instance.SerializeRpcHeader (12228);
			Factory<System.Int32>.Instance.SerializeComplete(entityID, netMsg);

			Seltalia.Internal.Client.NetworkClient.Instance.SendToServer (netMsg);
		}

	} // class EvilHandPickup
} // namespace Seltalia.Client
