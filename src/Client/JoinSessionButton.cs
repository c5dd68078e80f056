/*
 * Button that joins a session by a numeric id entered in a dialog, then waits for the connection
 * before opening its menu. A click opens a keyboard InputDialog or a gamepad id entry, depending
 * on the current input device. Submitting parses the id, starts the join and shows a cancellable
 * loading dialog. Each update then waits up to timeOut seconds for the session lookup and, after
 * restarting the timer, up to timeOut seconds for the game server, then either opens the menu or
 * shows an error and cleans up the network.
 */
using System;
using Seltalia.Internal.Client;
using TeamUtility.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using Seltalia.Shared;

namespace Seltalia.Client
{
	public class JoinSessionButton : OpenMenuButton, IEvilUpdate
	{
		[SerializeField]
		private InputDialog inputDialog;
		[SerializeField]
		private GamepadMenuControlGameID inputDialogGamepad;
		[SerializeField]
		private MessageDialog messageDialog;

		/// <summary>
		/// The entry dialog currently open, kept so a device change can replace it.
		/// </summary>
		private GameObject openInputDialog;
		private MessageDialog loadingDialog;
		private int sessionId;

		private bool loadMenu;
		private float timeStamp;
		private bool lookupTimeReset;

		[SerializeField]
		private float timeOut = 5;

		void IEvilUpdate.EvilUpdate ()
		{
			if (loadMenu) {
				// The network client is gone, so the join is reported as failed.
				if (NetworkClient.Instance == null) {
					loadMenu = false;
					if (loadingDialog != null) {
						Destroy (loadingDialog.gameObject);
					}

					ConnectionError ();
					UtilsClient.CleanupNetwork ();
					return;
				}

				// Still looking up the session id and under the time limit; e.g. with timeOut 5,
				// the lookup may take up to 5 real seconds before the code moves on.
				if (NetworkClient.Instance.IsConnectingToSessionId != 0 && Time.realtimeSinceStartup - timeStamp < timeOut) {
					return;
				}

				// The timeout restarts once here, so the game-server wait below gets its own full
				// timeOut seconds on the next update.
				if (!lookupTimeReset) {
					lookupTimeReset = true;
					timeStamp = Time.realtimeSinceStartup;
				}

				// e.g. if the lookup ended at 3 seconds, the timer reset there lets the game
				// server connection run until 8 seconds.
				if (NetworkClient.Instance.IsConnectingToGameServer && Time.realtimeSinceStartup - timeStamp < timeOut) {
					return;
				}

				if (NetworkClient.Instance.IsConnectedToGameServer) {
					// Connected but with no session id yet: the wait continues on the next update.
					if (NetworkClient.Instance.SessionId != 0) {
						loadMenu = false;
						if (loadingDialog != null) {
							Destroy (loadingDialog.gameObject);
						}
						OpenMenu ();
					}
				} else {
					// Not connected after the waits, whether the connection failed or timed out.
					loadMenu = false;
					if (loadingDialog != null) {
						Destroy (loadingDialog.gameObject);
					}

					ConnectionError ();
					UtilsClient.CleanupNetwork ();
				}
			}
		}

		protected override void OnEvilEnable ()
		{
			base.OnEvilEnable ();
			if (InputAdapter.Instance != null) {
				InputAdapter.Instance.InputDeviceChanged += InputDeviceChanged;
			}
		}

		protected override void OnEvilDisable ()
		{
			if (InputAdapter.Instance != null) {
				InputAdapter.Instance.InputDeviceChanged -= InputDeviceChanged;
			}
			base.OnEvilDisable ();
		}

		protected virtual void InputDeviceChanged (InputDevice device)
		{
			// Rebuilds an open dialog so it matches the new input device.
			if (openInputDialog != null) {
				Destroy (openInputDialog);
				OpenInputDialog ();
			}
		}

		public void SetSessionIdFromString (string stringId)
		{
			// A failed parse leaves sessionId 0; e.g. "12345" gives 12345, while "9999999999"
			// exceeds Int32 and gives 0.
			Int32.TryParse (stringId, out sessionId);
		}

		public override void OnPointerClick (PointerEventData eventData)
		{
			OpenInputDialog ();
		}

		private void OpenInputDialog ()
		{
			if (InputAdapter.inputDevice == InputDevice.KeyboardAndMouse) {
				InputDialog dialog = Instantiate (inputDialog);
				dialog.transform.SetParent (CurrentMenu.transform, false);
				dialog.DescriptionLabel = LocaManager.Get (Loca.ui_menu_join_session);
				dialog.YesButtonLabel = LocaManager.Get (Loca.ui_menu_ok);
				dialog.NoButtonLabel = LocaManager.Get (Loca.ui_menu_cancel);
				dialog.Placeholder = LocaManager.Get (Loca.ui_menu_enter_session_id);
				// At most ten characters, limited to integer input.
				dialog.inputField.characterLimit = 10;
				dialog.inputField.characterValidation = UnityEngine.UI.InputField.CharacterValidation.Integer;
				dialog.OnYesClicked = JoinSession;

				openInputDialog = dialog.gameObject;
			} else {
				GamepadMenuControlGameID dialog = Instantiate (inputDialogGamepad);
				dialog.transform.SetParent (CurrentMenu.transform, false);
				dialog.OnSubmit = JoinSession;
				openInputDialog = dialog.gameObject;
			}
		}

		private void JoinSession (string session)
		{
			SetSessionIdFromString (session);

			if (NetworkClient.Instance != null) {
				// Ignores another submit while already connected or joining.
				if (NetworkClient.Instance.IsConnectedToGameServer || NetworkClient.Instance.IsConnectingToSessionId != 0 || NetworkClient.Instance.IsConnectingToGameServer) {
					return;
				}
			}

			if (!UtilsClient.JoinSessionId (sessionId)) {
				UtilsClient.CleanupNetwork ();
			} else {
				loadMenu = true;
				// Lets the one-time timer reset happen again for this attempt.
				lookupTimeReset = false;
				timeStamp = Time.realtimeSinceStartup;
				LoadingScreen ();
			}
		}

		private void ConnectionError ()
		{
			MessageDialog _messageDialog = Instantiate (messageDialog);
			_messageDialog.transform.SetParent (CurrentMenu.transform, false);
			_messageDialog.DescriptionLabel = LocaManager.Get (Loca.ui_menu_wrongid);
			_messageDialog.ButtonLabel = LocaManager.Get (Loca.ui_menu_ok);
		}

		private void LoadingScreen ()
		{
			// Only one loading dialog exists at a time.
			if (loadingDialog != null) {
				Destroy (loadingDialog.gameObject);
			}

			loadingDialog = Instantiate (messageDialog);
			loadingDialog.transform.SetParent (CurrentMenu.transform, false);
			loadingDialog.DescriptionLabel = LocaManager.Get (Loca.ui_menu_joining_session);
			loadingDialog.ButtonLabel = LocaManager.Get (Loca.ui_menu_cancel);
			loadingDialog.OnButtonClicked = CancelJoin;
		}

		private void CancelJoin ()
		{
			// Stops the update loop from opening the menu or showing an error for this attempt.
			loadMenu = false;
			UtilsClient.CleanupNetwork ();
		}
	}
}
