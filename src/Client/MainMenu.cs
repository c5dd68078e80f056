/*
 * Prepares the main menu each time it is enabled. It removes the DLC store entry when no DLC is
 * available, shows the cursor, stops any server and cleans up networking. It also plays the intro
 * video once per run. QuitDialog asks for confirmation before the application quits.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Seltalia.Shared;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class MainMenu : FullScreenMenu
	{
		/// <summary>
		/// Static, so the flag survives menu reloads; it is set even when the config skips the
		/// video.
		/// </summary>
		private static bool introVideoPlayed;

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();

			var dlcStore = transform.FindChild("DlcStore");
			if (dlcStore != null)
			{
				bool hasAvailableDlc = false;
				foreach (var dlc in GlobalDlcManager.Dlcs)
				{
					if (dlc.IsAvailable)
					{
						hasAvailableDlc = true;
						break;
					}
				}

				if (!hasAvailableDlc)
				{
					DestroyImmediate(dlcStore.gameObject);
				}
			}

			Cursor.visible = true;
			UtilsClient.StopServer();
			UtilsClient.CleanupNetwork();

			if (!introVideoPlayed)
			{
				introVideoPlayed = true;
				if (!Config.NoIntroVideo) EvilUI.StartVideo("Seltalia_Logo", false);
			}
		}

		public void QuitDialog()
		{
			var dialog = EvilUI.CreateYesNoDialog();
			dialog.DescriptionLabel = LocaManager.Get(Loca.ui_menu_quit_confirm);
			dialog.YesButtonLabel = LocaManager.Get(Loca.ui_menu_yes);
			dialog.NoButtonLabel = LocaManager.Get(Loca.ui_menu_no);
			dialog.OnYesClicked = Quit;
		}

		private void Quit()
		{
			Application.Quit();
		}
	}
}
