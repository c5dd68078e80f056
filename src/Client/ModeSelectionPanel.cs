/*
 * Shows the lobby's game mode buttons for the modes the current map offers and lets the hosting
 * player pick one. Buttons pair with gameModes by index, and entries beyond the shorter list are
 * left out. Enabling adds the click listeners and subscribes Refresh to scene changes; disabling
 * removes both.
 */
using System.Collections.Generic;
using Seltalia.Internal.Client;
using Seltalia.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace Seltalia.Client
{
	/// <summary>
	/// The lobby's game mode buttons: Modes[i] chooses gameModes[i] for the chosen map; a button
	/// shows only when the map offers its mode.
	/// </summary>
	public class ModeSelectionPanel : EvilBehaviour
	{
		public List<Button> Modes = new List<Button>();
		[SerializeField] GameMode[] gameModes = new GameMode[0];

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();
			for (int i = 0; i < Modes.Count && i < gameModes.Length; i++)
			{
				// Copying into mode gives each listener its own mode; a lambda that read
				// gameModes[i] would see i after the loop ends.
				var mode = gameModes[i];
				Modes[i].onClick.AddListener(() => SelectMode(mode));
			}
			if (NetworkClient.Instance != null)
				NetworkClient.Instance.OnCurrentSceneChanged += Refresh;
			Refresh();
		}

		protected override void OnEvilDisable()
		{
			for (int i = 0; i < Modes.Count; i++)
				Modes[i].onClick.RemoveAllListeners();
			if (NetworkClient.Instance != null)
				NetworkClient.Instance.OnCurrentSceneChanged -= Refresh;
			base.OnEvilDisable();
		}

		void Refresh()
		{
			if (NetworkClient.Instance == null)
				return;
			var scene = NetworkClient.Instance.CurrentScene;
			for (int i = 0; i < Modes.Count && i < gameModes.Length; i++)
				Modes[i].gameObject.SetActive(scene.SceneName != null && scene.IsGameModeAvailable(gameModes[i]));
		}

		void SelectMode(GameMode mode)
		{
			// Clicks by players who are not hosting do nothing; the host sends the current scene
			// with the new mode to the server.
			if (NetworkClient.Instance != null && NetworkClient.Instance.LocalPlayer.IsHostingPlayer)
				RNetworkServer.SetScene(NetworkClient.Instance.CurrentScene, mode);
		}
	}
}
