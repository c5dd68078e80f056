using System.Collections.Generic;
using Seltalia.Internal.Client;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// The menu of the save games: one SaveGameButton for each save (newest first), with an empty
	/// slot on top when saving. The selected save can be loaded, overwritten or deleted.
	/// </summary>
	public class SaveGamesMenu : FullScreenMenu
	{
		[SerializeField] SaveGameButton buttonPrototype;
		[SerializeField] Transform content;
		[SerializeField] bool forSaving;

		readonly List<SaveGameButton> buttons = new List<SaveGameButton>();
		int selectedIndex = -1;

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();
			Rebuild();
		}

		void Rebuild()
		{
			foreach (var button in buttons)
				Destroy(button.gameObject);
			buttons.Clear();
			if (forSaving)
				AddButton(null);
			foreach (var save in SceneInfo.GetSortedSaves(!forSaving, false))
				AddButton(save);
			Select(buttons.Count > 0 ? 0 : -1);
		}

		void AddButton(SceneInfo? save)
		{
			var button = Instantiate(buttonPrototype);
			button.transform.SetParent(content, false);
			button.gameObject.SetActive(true);
			if (save.HasValue)
				button.SetSaveGame(save.Value);
			buttons.Add(button);
		}

		void Select(int index)
		{
			if (selectedIndex >= 0 && selectedIndex < buttons.Count)
				buttons[selectedIndex].IsSelected = false;
			selectedIndex = index;
			if (selectedIndex >= 0)
			{
				buttons[selectedIndex].IsSelected = true;
				if (!buttons[selectedIndex].IsEmpty && !buttons[selectedIndex].IsScreenshotLoaded)
					buttons[selectedIndex].LoadScreenShot();
			}
		}

		/// <summary>Selects the save the player clicked.</summary>
		public void Select(SaveGameButton button)
		{
			Select(buttons.IndexOf(button));
		}

		public void SelectNextSaveGame()
		{
			if (buttons.Count > 0)
				Select((selectedIndex + 1) % buttons.Count);
		}

		public void SelectPreviousSaveGame()
		{
			if (buttons.Count > 0)
				Select((selectedIndex + buttons.Count - 1) % buttons.Count);
		}

		SaveGameButton Selected { get { return selectedIndex >= 0 ? buttons[selectedIndex] : null; } }

		/// <summary>Loads the selected save.</summary>
		public void Load()
		{
			var selected = Selected;
			if (selected == null || selected.IsEmpty || !GlobalDlcManager.IsSceneAvailable(selected.sceneInfo))
				return;
			UtilsClient.InGameLoadGame(selected.sceneInfo, NetworkClient.Instance != null && NetworkClient.Instance.LocalPlayer != null ? NetworkClient.Instance.LocalPlayer.Faction : PlayerFaction.Any);
		}

		/// <summary>Saves the running game into the selected slot, a new one for the empty slot.</summary>
		public void Save()
		{
			var selected = Selected;
			if (selected == null || NetworkClient.Instance == null)
				return;
			var name = selected.IsEmpty ? System.DateTime.Now.ToString("yyyyMMdd-HHmmss") : System.IO.Path.GetFileNameWithoutExtension(selected.sceneInfo.FileName);
			NetworkClient.Instance.DoSaveGame(name);
		}

		/// <summary>Deletes the selected save.</summary>
		public void Delete()
		{
			var selected = Selected;
			if (selected == null || selected.IsEmpty)
				return;
			RNetworkServer.DeleteSaveGame(System.IO.Path.GetFileNameWithoutExtension(selected.sceneInfo.FileName));
			Rebuild();
		}
	}
}
