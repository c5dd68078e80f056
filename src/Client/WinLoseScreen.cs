/*
 * Runs the win or lose screen. When enabled, it leaves cinematic mode, shows the default cursor
 * and rearranges the buttons by scene type, hiding the ones that do not apply and moving the rest
 * into the freed slots. Escape is swallowed. ContinueCampaignDialog and LoadGameMenu each spawn a
 * menu under this screen's parent and clear the two prefab targets on its OpenMenuButton.
 */
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	public class WinLoseScreen : FullScreenMenu
	{
		/// <summary>
		/// Picks the win or the lose layout within each scene type.
		/// </summary>
		[SerializeField]
		private bool winScreen;
		[SerializeField]
		private GameObject continueButton;
		[SerializeField]
		private GameObject restartButton;
		[SerializeField]
		private GameObject loadGameButton;
		[SerializeField]
		private GameObject backToMainMenuButton;
		[SerializeField]
		private FullScreenMenu loadGameMenu;
		[SerializeField]
		private CampaignMenu campaignMenu;
		[SerializeField]
		private CampaignMenu campaignMenuUndead;

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();

			if (CinematicManagerClient.IsCinematicModeEnabled())
			{
				CinematicManagerClient.DisableCinematicMode();
			}
			EvilCursor.Show = true;
			EvilCursor.SetCursor(CursorEn.Default);

			Seltalia.Shared.SceneInfo sceneInfo = UtilsClient.CurrentSceneInfo;
			if (sceneInfo.IsCampaign())
			{
				if (winScreen)
				{
					// After a campaign win only continue and main menu remain, with main menu
					// taking restart's slot.
					backToMainMenuButton.transform.position = restartButton.transform.position;
					restartButton.SetActive(false);
					loadGameButton.SetActive(false);
				}
				else
				{
					// Each button moves up one slot. Main menu must read load-game's position
					// before load-game moves, so these assignments only work in this order.
					backToMainMenuButton.transform.position = loadGameButton.transform.position;
					loadGameButton.transform.position = restartButton.transform.position;
					restartButton.transform.position = continueButton.transform.position;
					continueButton.SetActive(false);
				}
			}
			else if (sceneInfo.IsSandbox())
			{
				if (winScreen)
				{
					// After a sandbox win only main menu remains, placed in continue's slot.
					backToMainMenuButton.transform.position = continueButton.transform.position;
					continueButton.SetActive(false);
					restartButton.SetActive(false);
					loadGameButton.SetActive(false);
				}
				else
				{
					backToMainMenuButton.transform.position = loadGameButton.transform.position;
					loadGameButton.transform.position = restartButton.transform.position;
					restartButton.transform.position = continueButton.transform.position;
					continueButton.SetActive(false);
				}
			}
			else if (sceneInfo.IsMultiplayer())
			{
				// Multiplayer keeps only the main menu button, whether won or lost.
				backToMainMenuButton.transform.position = continueButton.transform.position;
				continueButton.SetActive(false);
				restartButton.SetActive(false);
				loadGameButton.SetActive(false);
			}
		}

		public override InputResult HandleKeyDown(KeyCode key)
		{
			// Returning Completed stops Escape before base handling, so the key cannot dismiss
			// this screen.
			if (key == KeyCode.Escape)
			{
				return InputResult.Completed;
			}
			return base.HandleKeyDown(key);
		}

		public void ContinueCampaignDialog()
		{
			UnityEngine.Transform parentTransform = null;
			WinLoseScreen menu = this;
			if (menu != null)
				parentTransform = menu.transform.parent;
			// Scenes whose campaign name is "undead" in any case get the undead menu, and every
			// other campaign gets the default one.
			var campaign = Instantiate(UtilsClient.CurrentSceneInfo.Campaign.ToLowerInvariant() != "undead" ? campaignMenu.gameObject : campaignMenuUndead.gameObject);
			// Passing false keeps the prefab's local layout under the new parent instead of its
			// world position.
			campaign.transform.SetParent(parentTransform, false);
			OpenMenuButton button = campaign.GetComponentInChildren<OpenMenuButton>();
			// Only the first OpenMenuButton found in the spawned menu has both targets cleared.
			button.menuPrefabToOpen = null;
			button.inGameMenuPrefabToOpen = null;
		}

		public void LoadGameMenu()
		{
			UnityEngine.Transform parentTransform = null;
			WinLoseScreen menu = this;
			if (menu != null)
				parentTransform = menu.transform.parent;
			var campaign = Instantiate(loadGameMenu.gameObject);
			campaign.transform.SetParent(parentTransform, false);
			OpenMenuButton button = campaign.GetComponentInChildren<OpenMenuButton>();
			button.menuPrefabToOpen = null;
			button.inGameMenuPrefabToOpen = null;
		}
	}
}
