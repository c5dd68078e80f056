/*
 * The dialog form of the quickgame flow. StartQuickgame uses the faction from the embedded
 * selection box, or Any if there is none, and shows a loading dialog whose text changes from
 * connecting to searching once the master connection is up. Cancelling stops a pending quickgame
 * search, stops the server and disposes the network instances.
 */
using Seltalia.Internal.Client;
using Seltalia.Internal.Server;
using Seltalia.Shared;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Seltalia.Client
{
	public class QuickgameLobby : YesNoDialog, IEvilUpdate
	{
		[SerializeField] FactionSelectionBox factionSelection;

		MessageDialog loadingDialog;

		void IEvilUpdate.EvilUpdate()
		{
			if (loadingDialog != null && NetworkClient.Instance != null && NetworkClient.Instance.IsConnectedToMaster)
				loadingDialog.DescriptionLabel = LocaManager.Get(Loca.ui_menu_quickgame_searching);
		}

		public FullScreenMenu CurrentMenu
		{
			get
			{
				return GetComponentInParent<FullScreenMenu>();
			}
		}

		public void StartQuickgame()
		{
			UtilsClient.StartQuickgame(factionSelection != null ? factionSelection.SelectedFaction : PlayerFaction.Any);
			LoadingScreen();
		}

		void CleanUpNetwork()
		{
			if (NetworkServer.Instance != null) NetworkServer.Instance.Dispose();
			if (NetworkClient.Instance != null) NetworkClient.Instance.Dispose();
		}

		void LoadingScreen()
		{
			if (loadingDialog != null)
				Destroy(loadingDialog.gameObject);

			loadingDialog = EvilUI.CreateMessageDialog();
			loadingDialog.transform.SetParent(CurrentMenu.transform, false);
			loadingDialog.DescriptionLabel = LocaManager.Get(Loca.ui_menu_master_connecting);
			loadingDialog.ButtonLabel = LocaManager.Get(Loca.ui_menu_cancel);
			loadingDialog.OnButtonClicked = CancelJoin;
		}

		void CancelJoin()
		{
			// The search is stopped through the client only while it is still waiting for players,
			// and before the server and instances are torn down.
			if (NetworkClient.Instance != null && NetworkClient.Instance.IsWaitingForQuickgamePlayers)
			{
				NetworkClient.Instance.StopQuickgame();
			}
			UtilsClient.StopServer();
			CleanUpNetwork();
		}
	}
}
