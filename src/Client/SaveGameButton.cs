/*
 * One entry in the save-game list. OnEvilEnable resets it to an empty "new savegame" slot,
 * SetSaveGame fills it from a SceneInfo, and LoadScreenShot reloads the file once for its
 * screenshot. Text targets are kept as plain Object references and wrapped in a new UpgradeToTMPro
 * on every access. While enabled it listens for DLC list updates and applies the save again, so
 * the incompatibility marking follows DLC availability.
 */
using System;
using Seltalia.Internal.Client;
using Seltalia.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Seltalia.Client
{
	public class SaveGameButton : EvilBehaviour, IPointerClickHandler
	{
		[SerializeField]
		private UnityEngine.Object saveName;

		[SerializeField]
		private UnityEngine.Object date;

		[SerializeField]
		private UnityEngine.Object time;

		[SerializeField]
		private UnityEngine.Object mapName;

		[SerializeField]
		private UnityEngine.Object playTime;

		[SerializeField]
		private RawImage screenShot;

		[SerializeField]
		private Image selected;

		[SerializeField]
		private GameObject incompatible;

		[SerializeField]
		private Button doubleClickButton;

		/// <summary>
		/// Set only by SetSaveGame; stays unset while the slot is empty.
		/// </summary>
		public SceneInfo sceneInfo { get; private set; }

		public bool IsSelected
		{
			set
			{
				if (selected != null)
				{
					selected.gameObject.SetActive(value);
				}
			}
		}

		void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
		{
			// Only an exact double click is forwarded; other clicks do nothing here.
			if (eventData.clickCount == 2)
			{
				if (doubleClickButton != null)
				{
					doubleClickButton.OnPointerClick(eventData);
				}
			}
		}

		public bool IsEmpty { get; private set; }

		public bool IsScreenshotLoaded { get; private set; }

		private UpgradeToTMPro _saveName
		{
			get { return new UpgradeToTMPro(saveName); }
		}

		private UpgradeToTMPro _date
		{
			get { return new UpgradeToTMPro(date); }
		}

		private UpgradeToTMPro _time
		{
			get { return new UpgradeToTMPro(time); }
		}

		private UpgradeToTMPro _mapName
		{
			get { return new UpgradeToTMPro(mapName); }
		}

		private UpgradeToTMPro _playTime
		{
			get { return new UpgradeToTMPro(playTime); }
		}

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();
			IsEmpty = true;
			if(saveName != null)
				_saveName.s_text(LocaManager.Get(Loca.ui_menu_new_savegame));

			if(incompatible != null)
				incompatible.SetActive(false);

			if(date != null)
				_date.s_text(string.Empty);

			if(time != null)
				_time.s_text(string.Empty);

			if(mapName != null)
				_mapName.s_text(string.Empty);

			if(playTime != null)
				_playTime.s_text(string.Empty);

			if(screenShot != null)
			{	if(screenShot.texture != null)
				{	Destroy(screenShot.texture);
					screenShot.texture = null;
				}
				screenShot.color = Color.black;
			}
			GlobalDlcManager.OnDlcListUpdated += OnDlcListUpdated;
		}

		protected override void OnEvilDisable()
		{
			base.OnEvilDisable();
			GlobalDlcManager.OnDlcListUpdated -= OnDlcListUpdated;
		}

		public void SetSaveGame(SceneInfo scene)
		{
			IsEmpty = false;
			sceneInfo = scene;
			if(this.saveName != null)
			{	if(scene.IsAutosave)
					_saveName.s_text(LocaManager.Get(Loca.ui_menu_autosave));
				else if(scene.IsQuicksave)
					_saveName.s_text(LocaManager.Get(Loca.ui_menu_quicksave));
				else
					_saveName.s_text(scene.SaveName);
				// A save counts as compatible only if it passes its own check and its scene is
				// available through DLC. The tooltip shows the DLC message when the scene is
				// unavailable, and the general message otherwise.
				bool isCompatible = sceneInfo.IsCompatible() && GlobalDlcManager.IsSceneAvailable(sceneInfo);

				if (incompatible != null)
				{
					incompatible.SetActive(!isCompatible);
					if (!isCompatible)
					{
						MouseOverProvider incompatibleMouseOverProvider = incompatible.GetComponent<MouseOverProvider>();
						if (incompatibleMouseOverProvider)
						{
							incompatibleMouseOverProvider.description = !GlobalDlcManager.IsSceneAvailable(sceneInfo) ? Loca.ui_menu_savegame_incompatible_dlc.ToLocaSerializable() : Loca.ui_menu_savegame_incompatible.ToLocaSerializable();
						}
					}
				}
				if (!isCompatible)
				{
					// Dark red marks an incompatible save's name.
					_saveName.s_color(new Color(0.5f, 0f, 0f));
				}
			}
			if (date != null)
			{
				_date.s_text(LocaManager.FormatDate(scene.SaveDate.ToLocalTime()));
			}
			if (time != null)
			{
				_time.s_text(LocaManager.FormatTime(scene.SaveDate.ToLocalTime()));
			}
			if (mapName != null)
			{
				_mapName.s_text(LocaManager.Get(scene.MapTitle));
			}
			if (playTime != null)
			{
				// Hours and zero-padded minutes, e.g. Playtime 5430 gives 5430/3600 = 1 and
				// 5430/60 % 60 = 30, so "1:30".
				_playTime.s_text(LocaManager.Get(Loca.ui_menu_savegame_playtime) + " " + (int)(scene.Playtime / 3600f) + ":" + ((int)scene.Playtime / 60 % 60).ToString("D2"));
			}
			if (screenShot != null)
			{
				Texture2D image = new Texture2D(512, 512, TextureFormat.RGB24, false);
				// Missing or undecodable bytes: the new texture is destroyed and black is shown.
				// On success LoadImage resizes the texture to the image.
				if (scene.SaveScreenShot == null || !image.LoadImage(scene.SaveScreenShot))
				{
					Destroy(image);
					screenShot.color = Color.black;
				}
				else
				{
					screenShot.texture = image;
					screenShot.color = Color.white;
				}
			}
		}

		public void LoadScreenShot()
		{
			if (IsScreenshotLoaded)
			{
				return;
			}
			// The flag is set before loading, so a failed load is not retried.
			IsScreenshotLoaded = true;
			if (screenShot != null)
			{
				SceneInfo loadedSceneInfo;
				if (SceneInfo.GetSavegameSceneInfo(sceneInfo.FileName, out loadedSceneInfo, true))
				{
					Texture2D image = new Texture2D(512, 512, TextureFormat.RGB24, false);
					if (loadedSceneInfo.SaveScreenShot == null || !image.LoadImage(loadedSceneInfo.SaveScreenShot))
					{
						Destroy(image);
						// Falls back to the minimap sprite's texture, or black if there is none.
						Sprite sprite = EvilUI.LoadSprite(loadedSceneInfo.TextureMinimapPath);
						if (sprite != null)
						{
							screenShot.color = new Color(1f, 1f, 1f, 1f);
							screenShot.texture = sprite.texture;
						}
						else
						{
							screenShot.color = Color.black;
						}
					}
					else
					{
						screenShot.texture = image;
						screenShot.color = Color.white;
					}
				}
			}
		}

		private void OnDlcListUpdated()
		{
			// Empty slots are skipped; filled ones run SetSaveGame again to refresh the
			// compatibility marking.
			if(!IsEmpty)
				SetSaveGame(sceneInfo);
		}
	}

}
