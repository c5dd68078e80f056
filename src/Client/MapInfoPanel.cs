/*
 * Fills the map info panel from the network client's current scene when the panel is enabled and
 * again whenever the scene changes. With no network client an empty SceneInfo is used. An empty
 * scene name blanks every assigned field and hides the preview; otherwise the title, description,
 * preview and size, player and sector counts are filled. Each refill resets the scrollbar.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Seltalia.Shared;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class MapInfoPanel : EvilBehaviour 
	{
		[SerializeField]
		private UnityEngine.Object mapName;

		[SerializeField]
		private Image mapPreview;

		[SerializeField]
		private UnityEngine.Object mapDescription;

		[SerializeField]
		private UnityEngine.Object mapSize;

		[SerializeField]
		private UnityEngine.Object playerCount;
		
		[SerializeField]
		private UnityEngine.Object sectorCount;

		[SerializeField]
		private EvilScrollRect scrollRect;

		private UpgradeToTMPro _mapName
		{
			get { return new UpgradeToTMPro(mapName); }
		}

		private UpgradeToTMPro _mapDescription
		{
			get { return new UpgradeToTMPro(mapDescription); }
		}

		private UpgradeToTMPro _mapSize
		{
			get { return new UpgradeToTMPro(mapSize); }
		}

		private UpgradeToTMPro _playerCount
		{
			get { return new UpgradeToTMPro(playerCount); }
		}

		private UpgradeToTMPro _sectorCount
		{
			get { return new UpgradeToTMPro(sectorCount); }
		}

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();

			ShowMapInfo();
			if (Seltalia.Internal.Client.NetworkClient.Instance != null)
			{
				// Subscribed only if a client exists at enable time; OnEvilDisable checks again
				// before removing the handler.
				Seltalia.Internal.Client.NetworkClient.Instance.OnCurrentSceneChanged += ShowMapInfo;
			}
		}

		protected override void OnEvilDisable()
		{
			if (Seltalia.Internal.Client.NetworkClient.Instance != null)
			{
				Seltalia.Internal.Client.NetworkClient.Instance.OnCurrentSceneChanged -= ShowMapInfo;
			}
			base.OnEvilDisable();
		}

		private void ShowMapInfo()
		{
			var scene = Seltalia.Internal.Client.NetworkClient.Instance != null ? Seltalia.Internal.Client.NetworkClient.Instance.CurrentScene : new SceneInfo();
			if (string.IsNullOrEmpty(scene.SceneName))
			{
				if (mapName != null) _mapName.s_text(string.Empty);

				if (mapPreview != null)
				{
					// A fully transparent colour hides the image while it has no sprite.
					mapPreview.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
					mapPreview.sprite = null;
				}

				if (mapDescription != null) _mapDescription.s_text(string.Empty);
				if (mapSize != null) _mapSize.s_text(string.Empty);
				if (playerCount != null) _playerCount.s_text(string.Empty);
				if (sectorCount != null) _sectorCount.s_text(string.Empty);
			}
			else
			{
				_mapName.s_text(LocaManager.Get(scene.MapTitle));
				_mapDescription.s_text(LocaManager.Get(scene.MapDescription));

				if (scene.IsMultiplayer())
				{
				    // Reads the title back from the label and appends the localized current game
				    // mode after a dash.
				    _mapName.s_text(_mapName.text + " - " + LocaManager.Get(Seltalia.Internal.Client.NetworkClient.Instance.CurrentGameMode.ToLoca()));
				}

				if (mapPreview != null)
				{
					mapPreview.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
					mapPreview.sprite = EvilUI.LoadSprite(scene.TextureMinimapPath);
				}

				// Example: a map of size X 128 and Z 96 shows the localized size label followed by
				// "128 x 96".
				if (mapSize != null) _mapSize.s_text(LocaManager.Get(Loca.ui_menu_map_info_size) + " " + scene.MapSize.X + " x " + scene.MapSize.Z);
				if (playerCount != null) _playerCount.s_text(LocaManager.Get(Loca.ui_menu_map_info_player_count) + " " + scene.PlayerCount);
				if (sectorCount != null) _sectorCount.s_text(LocaManager.Get(Loca.ui_menu_map_info_sector_count) + " " + scene.SectorCount);
			}
			// Resets the scrollbar to 0 so new content is not shown at the previous scroll offset.
			scrollRect.SetScrollbarValue(0.0f);
		}
	}
}
