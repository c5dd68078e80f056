/*
 * A click opens a faction selection dialog under the enclosing full-screen menu. Confirming it
 * starts a quickgame with the chosen faction and shows a loading dialog with a cancel button.
 * While that dialog exists, each update changes its text from connecting to searching once the
 * client is connected to the master server. Cancelling disposes any network server and client
 * instances.
 */
using Seltalia.Internal.Client;
using Seltalia.Internal.Server;
using Seltalia.Shared;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Seltalia.Client
{
	public class QuickgameButton : EvilBehaviour, IPointerClickHandler, IEvilUpdate
	{
		[SerializeField] FactionSelectionDialog factionSelectionDialogPrefab;
		FactionSelectionDialog factionSelectionDialog;

		MessageDialog loadingDialog;

		void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
		{
			// A second click replaces the earlier dialog instead of stacking another one.
			if (factionSelectionDialog != null)
				Destroy(factionSelectionDialog.gameObject);

			factionSelectionDialog = Instantiate(factionSelectionDialogPrefab);
			factionSelectionDialog.transform.SetParent(CurrentMenu.transform, false);
			factionSelectionDialog.OnYesClicked = StartQuickgame;
		}

		void IEvilUpdate.EvilUpdate()
		{
			if (loadingDialog != null && NetworkClient.Instance != null && NetworkClient.Instance.IsConnectedToMaster)
				loadingDialog.DescriptionLabel = LocaManager.Get(Loca.ui_menu_quickgame_searching);
		}

		public FullScreenMenu CurrentMenu
		{
			get
			{
				// Looked up on every access; it is null when no FullScreenMenu is an ancestor.
				return GetComponentInParent<FullScreenMenu>();
			}
		}

		public void StartQuickgame()
		{
			// Falls back to PlayerFaction.Any when no selection dialog exists.
			UtilsClient.StartQuickgame(factionSelectionDialog != null ? factionSelectionDialog.SelectedFaction : PlayerFaction.Any);
			LoadingScreen();
		}

		void CleanUpNetwork()
		{
			if (NetworkServer.Instance != null) NetworkServer.Instance.Dispose();
			if (NetworkClient.Instance != null) NetworkClient.Instance.Dispose();
		}

		void LoadingScreen()
		{
			// Any earlier loading dialog is destroyed, so only one is shown at a time.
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
			CleanUpNetwork();
		}
	}
}
