/*
 * Runs a full-screen menu. On each EvilUpdate it hides the cursor during video or loading, and
 * outside the game it forwards Escape and Return to EvilUI. It also counts down any pending return
 * to the main menu. HandleKeyDown gives keys to an open MenuDialog first, or turns Escape into a
 * click on the cancel button. The main-menu and restart actions spawn a YesNoDialog under this
 * object. A confirmed return may autosave or ask a host again, and then sets
 * backToMainMenuNextFrame, which EvilUpdate turns into the scene switch.
 */
using TeamUtility.IO;
using Seltalia.Shared;
using Seltalia.Internal.Client;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Seltalia.Client
{
	public class FullScreenMenu : EvilBehaviour, IEvilUpdate
	{
		[SerializeField]
		protected YesNoDialog yesNoDialog;
		[SerializeField]
		protected GameObject cancelButton;

		protected override void OnEvilEnable()
		{
            base.OnEvilEnable();
			EvilCursor.Show = true;
			EvilCursor.SetCursor(CursorEn.Default);
		}

		/// <summary>
		/// True only when an input adapter exists, the current device is a joystick, and InGameMenu
		/// or Cancel went down this frame.
		/// </summary>
		private bool SkipVideoPressed()
		{
			return InputAdapter.Instance != null &&
				InputAdapter.inputDevice == InputDevice.Joystick &&
				(InputManager.GetButtonDown("InGameMenu") || InputManager.GetButtonDown("Cancel"));
		}

		public virtual void EvilUpdate()
		{
			// Cursor visibility is reapplied on every update, so it follows video and loading
			// state without separate hooks.
			if(EvilUI.IsVideoPlaying() || EvilUI.IsLoading)
			{
				EvilCursor.Show = false;
			}
			else
			{
				EvilCursor.SetCursor(CursorEn.Default);
				EvilCursor.Show = true;
			}

			// Outside the game, keyboard Escape and Return reach EvilUI here, with KeypadEnter
			// sent as Return; joystick InGameMenu or Cancel only stops a playing video.
			if(!EvilUI.InGame)
			{
				if(EvilUI.IsVideoPlaying() && SkipVideoPressed())
				{
					EvilUI.StopVideo();
				}

				if(Input.GetKeyDown(KeyCode.Escape))
				{
					EvilUI.Instance.HandleKeyDown(KeyCode.Escape);
				}
				
				if(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
				{
					EvilUI.Instance.HandleKeyDown(KeyCode.Return);
				}
			}

			// The countdown is armed with 2: the first update drops it to 1 and the second to 0
			// and then switches, so one full update passes after the loading screen is shown.
			if (this.backToMainMenuNextFrame > 0)
			{
				this.backToMainMenuNextFrame--;
				if (this.backToMainMenuNextFrame == 0)
				{
					UtilsClient.BackToMainMenu();
				}
			}
		}

		/// <summary>
		/// Time.frameCount of the last key a menu consumed; static, so it is shared by all
		/// instances.
		/// </summary>
		private static float keyDownHandledFrame = 0f;

		public virtual InputResult HandleKeyDown(KeyCode key)
		{
			// Dialogs are searched under EvilUI when it exists, otherwise under this menu; an open
			// MenuDialog takes every key before the cancel button does.
			var mgr = (EvilUI.Instance != null) ? (Component)EvilUI.Instance : (Component)this;

			var dialog = mgr.GetComponentInChildren<MenuDialog>();
			if(dialog != null)
			{
				keyDownHandledFrame = Time.frameCount;
				return dialog.HandleKeyDown(key);
			}

			if(cancelButton != null && key == KeyCode.Escape)
			{
				keyDownHandledFrame = Time.frameCount;
				// Escape becomes a synthetic click on every IPointerClickHandler on the cancel
				// button; the pooled list is returned in finally even if a handler throws.
				var components = ListPool<MonoBehaviour>.Get();
				try
				{
					cancelButton.GetComponents<MonoBehaviour>(components);
					for(int i = 0; i < components.Count; i++)
					{
						var handler = components[i] as UnityEngine.EventSystems.IPointerClickHandler;
						if(handler != null)
						{
							handler.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
						}
					}
				}
				finally
				{
					ListPool<MonoBehaviour>.Free(ref components);
				}
				return InputResult.Completed;
			}

			return InputResult.Nothing;
		}

		/// <summary>
		/// True only for the hosting player in a multiplayer scene before anyone has won; false
		/// whenever there is no NetworkClient.
		/// </summary>
		private bool ShowHostWarning()
		{
			if(NetworkClient.Instance != null)
            {
                if(UtilsClient.CurrentSceneInfo.IsMultiplayer() && NetworkClient.Instance.LocalPlayer.IsHostingPlayer && !GameOverManagerUI.HasAnyoneWon)
                {
                    return true;
                }
            }
			return false;
		}

		public void BackToMainMenuDialog()
		{
			var dialog = Instantiate(yesNoDialog);
			dialog.transform.SetParent(this.transform, false);
			dialog.DescriptionLabel = LocaManager.Get(
				ShowHostWarning()
					? Loca.ui_menu_server_warning
					: Loca.ui_menu_main_menu_confirm
			);
			dialog.YesButtonLabel = LocaManager.Get(Loca.ui_menu_yes);
			dialog.NoButtonLabel = LocaManager.Get(Loca.ui_menu_no);
			dialog.OnYesClicked = BackToMainMenu;
		}
		int backToMainMenuNextFrame = 0;
		/// <summary>
		/// Unsubscribing first makes this a one-shot callback; the switch proceeds whether or not
		/// saving succeeded.
		/// </summary>
		private void OnSavingFinished(bool success)
		{
			if(NetworkClient.Instance != null)
			{
				NetworkClient.Instance.OnSavingGameFinished -= OnSavingFinished;
			}
			EvilUI.ShowLoadingScreen();
			this.backToMainMenuNextFrame = 2;
		}
		/// <summary>
		/// A single-player game with AutosaveOnQuit that is neither won nor lost saves to
		/// "autosave" and leaves through OnSavingFinished. A multiplayer host before any win gets a
		/// server-warning dialog whose Yes sets the countdown. Every other case, including no
		/// NetworkClient, sets the countdown at once.
		/// </summary>
		public void BackToMainMenu()
		{
			if(NetworkClient.Instance != null)
			{
				if(!UtilsClient.CurrentSceneInfo.IsMultiplayer())
				{
					if(Seltalia.Shared.Config.AutosaveOnQuit)
					{
						var over = GameOverManagerUI.GetInstance(OwnerEn.Client, false);
						if(over == null || (!over.HasWon && !over.HasLost))
						{
							NetworkClient.Instance.OnSavingGameFinished += OnSavingFinished;
							NetworkClient.Instance.DoSaveGame("autosave");
							return;
						}
					}
				}
                else
                {
                    if(NetworkClient.Instance.LocalPlayer.IsHostingPlayer && !GameOverManagerUI.HasAnyoneWon)
                    {
                        var dialog = Instantiate(yesNoDialog);
			            dialog.transform.SetParent(this.transform, false);
			            dialog.DescriptionLabel = LocaManager.Get(Loca.ui_menu_server_warning);
			            dialog.YesButtonLabel = LocaManager.Get(Loca.ui_menu_yes);
			            dialog.NoButtonLabel = LocaManager.Get(Loca.ui_menu_no);
			            dialog.OnYesClicked = () => {
				            EvilUI.ShowLoadingScreen();
				            this.backToMainMenuNextFrame = 2;
			            };
                        return;
                    }
                }
			}
			EvilUI.ShowLoadingScreen();
			this.backToMainMenuNextFrame = 2;
		}

		public void RestartMapDialog()
		{
			var dialog = Instantiate(yesNoDialog);
			dialog.transform.SetParent(this.transform, false);
			dialog.DescriptionLabel = LocaManager.Get(Loca.ui_menu_victory_map_restart_confirm);
			dialog.YesButtonLabel = LocaManager.Get(Loca.ui_menu_yes);
			dialog.NoButtonLabel = LocaManager.Get(Loca.ui_menu_no);
			dialog.OnYesClicked = RestartMap;
		}

		private void RestartMap()
		{
			UtilsClient.InGameRestartScene();
		}
	}
}
