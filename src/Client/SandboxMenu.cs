/*
 * A menu that rescans the available scenes when enabled. StartLevel gives the local player the
 * faction picked in a child selection box, if there is one, and then starts the game.
 */
using Seltalia.Internal.Client;
using TMPro;
using UnityEngine;

namespace Seltalia.Client
{
	public class SandboxMenu : FullScreenMenu
	{
		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();
			RNetworkServer.ScanAvailableScenes();
		}

		public void StartLevel()
		{
			FactionSelectionBox factionBox = GetComponentInChildren<FactionSelectionBox>();
			if (factionBox != null)
			{
				RNetworkServer.SetFaction(NetworkClient.Instance.LocalPlayerUniqueID, factionBox.SelectedFaction, UtilsClient.GetAvailableFactions());
			}
			LoadingManager.StartGame();
		}
	}
}
