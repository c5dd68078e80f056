/*
 * Button that hosts a game, locally or over the internet, then waits for the game server
 * connection before opening its menu. A click starts hosting and records the real time. Each
 * update keeps waiting while the client is still connecting and within timeOut seconds, then opens
 * the menu if connected or cleans up the network otherwise.
 */
using Seltalia.Internal.Client;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Seltalia.Client
{
	public class HostGameButton : OpenMenuButton, IEvilUpdate
	{
		public bool FakeMultiplayerLoad;

		/// <summary>
		/// Local host or internet
		/// </summary>
		public bool internet;

		private bool loadMenu;
		private float timeStamp;
		public float timeOut = 5;

		void IEvilUpdate.EvilUpdate ()
		{
			if (loadMenu) {
				if (NetworkClient.Instance != null) {
					// e.g. with timeOut 5, a connection still pending after 5 real seconds falls
					// through and ends in cleanup, because it is not yet connected.
					if (NetworkClient.Instance.IsConnectingToGameServer && Time.realtimeSinceStartup - timeStamp < timeOut) {
						return;
					}

					loadMenu = false;
					if (NetworkClient.Instance.IsConnectedToGameServer) {
						OpenMenu ();
					} else {
						UtilsClient.CleanupNetwork ();
					}
				}
			}
		}

		public override void OnPointerClick (UnityEngine.EventSystems.PointerEventData eventData)
		{
			if (FakeMultiplayerLoad) {
				// Skips networking and loads the Multiplayer scene directly.
				Application.LoadLevel ("Multiplayer");
				return;
			}

			// Ignores clicks while a connection is already under way or open.
			if (NetworkClient.Instance != null && (NetworkClient.Instance.IsConnectingToMaster || NetworkClient.Instance.IsConnectingToGameServer || NetworkClient.Instance.IsConnectedToGameServer)) {
				return;
			}

			if (!UtilsClient.HostGame (internet, false)) {
				UtilsClient.CleanupNetwork ();
			} else {
				loadMenu = true;
				timeStamp = Time.realtimeSinceStartup;
			}
		}
	}
}
