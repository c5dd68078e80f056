using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Seltalia.Shared;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	/// <summary>
	/// Main UI Manager.
	/// Should be attached to Root Canvas in each scene which uses UI.
	/// </summary>
	public class EvilUI : EvilBehaviour, IEvilUpdate {
        [SerializeField] GameObject pauseMenuPrefab;
        GameObject pauseMenu;

        [SerializeField] GameObject loadingScreenPrefab;
		GameObject loadingScreen;

		[SerializeField] StatusDialog statusDialogPrefab;
		StatusDialog status;

        [SerializeField] MessageDialog messageDialogPrefab;
        [SerializeField] YesNoDialog yesNoDialogPrefab;

        [SerializeField] bool inGame = true;

		GameObject video;
		MovieTexture videoTex;

        [SerializeField] GameObject videoPrefab;
		[SerializeField] GameObject multiplayerLobbyPrefab;

		[SerializeField] public Transform dialogLogPrefab;

		MouseOver mouseOver;
		IMouseOverProvider mouseOverProvider;

		public static EvilUI Instance { get; private set; }

		public static bool InGame
		{
			get { return Instance != null && Instance.inGame; }
		}

		RectTransform rectTransform;
		public RectTransform RectTransform { get { return rectTransform; } }

		public MouseOver mouseOverPrefab;

        public MetaGameSettings metaGameSettingsPrefab;
        MetaGameSettings metaGameSettings;

        [Range(0.5f, 1.0f)] public float uiScale;

        public static bool IsLoading
        {
            get { return Instance != null && Instance.isShowingLoadingScreen; }
        }

        Camera uiCamera;

		public static Camera Camera
		{
            get { return Instance != null ? Instance.uiCamera : null; }
		}

		protected override void OnEvilEnable()
		{
            base.OnEvilEnable();

            rectTransform = GetComponent<RectTransform>();

            // Only one instance may be live; the static Instance is the sole access point used by
            // every static helper.
            LoggingBase<UnityEngine.Object>.Assert(Instance == null, "Only one EvilUI is allowed!");
			Instance = this;

            Canvas canvas = Instance.GetComponent<Canvas>();
            if (canvas != null)
                uiCamera = canvas.worldCamera;
            else
                uiCamera = null;

            if (Seltalia.Internal.Client.NetworkClient.Instance != null)
            {
                Seltalia.Internal.Client.NetworkClient.Instance.OnPausedGame += PauseGame;
				Seltalia.Internal.Client.NetworkClient.Instance.OnSavingGameStarted += SavingGameStarted;
				Seltalia.Internal.Client.NetworkClient.Instance.OnSavingGameFinished += SavingGameFinished;
			}

            if (metaGameSettingsPrefab != null)
            {
                metaGameSettings = Instantiate(metaGameSettingsPrefab);
                metaGameSettings.transform.SetParent(transform, false);
            }

            Seltalia.Shared.Config.OnAfterConfigReloadClient += OnAfterConfigReload;
            // Applied once at enable so the current settings take effect before any reload event
            // arrives.
            OnAfterConfigReload();
        }

		protected override void OnEvilDisable()
		{
			LoggingBase<UnityEngine.Object>.Assert(Instance == this, "There was another EvilUI!");
            Instance = null;

            if (Seltalia.Internal.Client.NetworkClient.Instance != null)
            {
                Seltalia.Internal.Client.NetworkClient.Instance.OnPausedGame -= PauseGame;
				Seltalia.Internal.Client.NetworkClient.Instance.OnSavingGameStarted -= SavingGameStarted;
				Seltalia.Internal.Client.NetworkClient.Instance.OnSavingGameFinished -= SavingGameFinished;
			}

            if (metaGameSettings != null &&
                metaGameSettings.gameObject != null)
            {
                Destroy(metaGameSettings.gameObject);
            }

            Seltalia.Shared.Config.OnAfterConfigReloadClient -= OnAfterConfigReload;

            base.OnEvilDisable();
		}

        void OnAfterConfigReload()
        {
            // The reload event can also fire outside play mode, where components should not be
            // toggled.
            if (!Application.isPlaying)
                return;

            // The true argument includes inactive children, so subtitles that are hidden now still
            // pick up the setting.
            foreach (SubtitleUI subtitle in GetComponentsInChildren<SubtitleUI>(true))
                subtitle.enabled = Seltalia.Shared.Config.Subtitles;

            FloatingName.showAlways = Seltalia.Shared.Config.AlwaysShowFloatingNames;
        }

        void IEvilUpdate.EvilUpdate()
        {
            // update "always on" gui
            if (mouseOver != null && mouseOverProvider != null)
            {
                mouseOverProvider.UpdateMouseOver(mouseOver);
            }

            // A finished video removes its own screen. videoTex itself is not cleared, so this
            // check repeats every frame afterwards.
            if (videoTex != null && !videoTex.isPlaying)
            {
                Destroy(video);
            }

        }

        bool isShowingLoadingScreen = false;

		public static void ShowLoadingScreen()
		{
			if (Instance == null)
				return;

			Instance.isShowingLoadingScreen = true;
			Instance.loadingScreen = GameObject.Instantiate(Instance.loadingScreenPrefab) as GameObject;
			Instance.loadingScreen.transform.SetParent(Instance.transform, false);
			// Last sibling draws above every other child of the root canvas.
			Instance.loadingScreen.transform.SetAsLastSibling();
		}

		public static void HideLoadingScreen()
		{
			if (Instance == null)
				return; 
			
			Instance.isShowingLoadingScreen = false;

			if (Instance.loadingScreen != null)
				GameObject.Destroy(Instance.loadingScreen);
		}

		public static bool IsVideoPlaying()
		{
			return Instance != null && Instance.videoTex != null && Instance.videoTex.isPlaying;
		}
		
		
		public static void StartVideo(string filename, bool shouldHaveSubtitles)
		{
			if (Instance == null)
				return;

			Instance.videoTex = ResManager.LoadVideo(filename);
			
			if (Instance.videoTex != null)
			{
				Instance.video = GameObject.Instantiate(Instance.videoPrefab) as GameObject;
                Instance.video.transform.SetParent(Instance.transform, false);
                Instance.video.gameObject.layer = Instance.gameObject.layer;
				RawImage screen = Instance.video.GetComponentInChildren<RawImage>();
				screen.texture = Instance.videoTex;
				
				PlayMovieTexture playMovie = Instance.video.GetComponentInChildren<PlayMovieTexture>();

				if (shouldHaveSubtitles)
				{
					// The subtitle timings are read from a resource named after the video with
					// "-timings" appended.
					playMovie.ReadDialogCsv(filename + "-timings");
				}
				
				playMovie.Play();
			}
		}

		public static void StopVideo()
		{
			if (!IsVideoPlaying())
				return;
			
			Instance.videoTex.Stop();
		}

        void SavingGameStarted()
        {
			if (status != null)
				status.Close();
            status = CreateStatusDialog();
            if (status != null)
                status.DescriptionLabel = LocaManager.Get(Loca.ui_menu_status_saving);
			// Time is only frozen or resumed while no pause menu is open, so saving does not
			// unpause a game the player paused.
			if (pauseMenu == null)
                Time.timeScale = 0.0f;
        }

        void SavingGameFinished(bool success)
        {
			if (status != null)
				status.Close();
			// A failed save leaves a message dialog open; a successful one just closes the status
			// dialog.
			if (!success)
			{
				MessageDialog dialog = CreateMessageDialog();
				dialog.DescriptionLabel = LocaManager.Get(Loca.ui_menu_save_game_failed);
				dialog.ButtonLabel = LocaManager.Get(Loca.ui_menu_ok);
			}
			if (pauseMenu == null)
                Time.timeScale = 1.0f;
        }

        public static void CreateMouseOver(IMouseOverProvider provider)
		{
			if (Instance != null)
			{
				// Only one tooltip exists at a time; the current one is removed before the new one
				// is made.
				DestroyMouseOver(Instance.mouseOverProvider);
				
				Instance.mouseOver = GameObject.Instantiate<MouseOver>(Instance.mouseOverPrefab);
				Instance.mouseOver.transform.SetParent(Instance.transform, false);
				
				// A destroyed Unity object compares equal to null while the C# reference is not
				// null, so it must not fill the tooltip. Plain C# providers always fill it.
				if (!(provider is UnityEngine.Object) || (UnityEngine.Object)provider != null)
					provider.FillMouseOver(Instance.mouseOver);
				
				Instance.mouseOverProvider = provider;
			}
		}

		public static void DestroyMouseOver(IMouseOverProvider provider)
		{
			if (Instance != null)
			{
				if (Instance.mouseOver != null)
				{
					if (provider == Instance.mouseOverProvider ||
						(provider is UnityEngine.Object && (UnityEngine.Object)provider == null))
					{
						if (Instance.mouseOver.gameObject != null)
							GameObject.Destroy(Instance.mouseOver.gameObject);

						Instance.mouseOverProvider = null;
					}
				}
			}
		}

        public static void FadeIn()
        {
            for (int i = 0; i < UIFade.All.Count; ++i)
                UIFade.All[i].FadeIn();
        }

        public static void FadeIn(float fadeTime)
        {
            for (int i = 0; i < UIFade.All.Count; ++i)
                UIFade.All[i].FadeIn(fadeTime);
        }

        public static void FadeOut()
        {
            for (int i = 0; i < UIFade.All.Count; ++i)
                UIFade.All[i].FadeOut();
        }

        public static void FadeOut(float fadeTime)
        {
            for (int i = 0; i < UIFade.All.Count; ++i)
                UIFade.All[i].FadeOut(fadeTime);
        }

        public static Vector3 ViewportToGUIPoint(Vector3 position)
		{
			if (Instance == null)
				return Vector3.zero;

			// Scales the root size by a 0..1 viewport position. Example: size 1920x1080 and
			// viewport (0.5, 0.25) gives (960, 270).
			Vector2 screenPos = Instance.RectTransform.sizeDelta;
			screenPos.Scale(position);

			return screenPos;
		}

		public static Vector3 GetMouseGUIPoint()
		{
			return ScreenToGUIPoint(Input.mousePosition);
		}

		static Vector3 ScreenToGUIPoint(Vector3 position)
		{
			if (Instance == null || Camera == null)
				return Vector3.zero;

			Vector2 screenPos = Instance.RectTransform.sizeDelta;
			screenPos.Scale(Camera.ScreenToViewportPoint(position));

			return screenPos;
		}

		public static Vector3 WorldToGUIPoint(Vector3 position, out bool isOnScreen)
		{
			// Visibility is computed before the Instance check, so the out value is set even when
			// the result is zero.
			isOnScreen = GodsCamera.mainCamera.IsPointVisible(position);

			if (Instance == null)
				return Vector3.zero;

			Vector2 screenPos = Instance.RectTransform.sizeDelta;
			screenPos.Scale(GodsCamera.mainCamera.WorldToViewportPoint(position));

			return screenPos;
		}

        public static bool IsWorldPlacedVisible(Vector3 position, Vector2 size)
        {
            if (Instance == null || Camera == null)
                return false;

			Vector2 screenPos = Instance.RectTransform.sizeDelta;
			screenPos.Scale(Camera.ScreenToViewportPoint(GodsCamera.mainCamera.WorldToScreenPoint(position)));
            
            Vector2 topRight = screenPos + new Vector2(size.x, size.y);
            Vector2 bottomRight = screenPos + new Vector2(size.x, -size.y);
            Vector2 topLeft = screenPos + new Vector2(-size.x, size.y);
            Vector2 bottomLeft = screenPos + new Vector2(-size.x, -size.y);
            // True if any corner offset by size lands inside the 0..1 range checked by
            // IsScreenPointOnScreen.
            Vector2 guiScale = new Vector2(1.0f / Instance.RectTransform.sizeDelta.x, 1.0f / Instance.RectTransform.sizeDelta.y);
            return IsScreenPointOnScreen(Vector2.Scale(topRight, guiScale)) ||
                IsScreenPointOnScreen(Vector2.Scale(bottomRight, guiScale)) ||
                IsScreenPointOnScreen(Vector2.Scale(topLeft, guiScale)) ||
                IsScreenPointOnScreen(Vector2.Scale(bottomLeft, guiScale));
        }

        static bool IsScreenPointOnScreen(Vector2 pos)
        {
            return !(pos.x < 0 || pos.y < 0 || pos.x > 1 || pos.y > 1);
        }

        public static Sprite LoadSprite(string spriteName)
        {
#if UNITY_EDITOR
            if (EvilUIConstants.Instance == null)
            {
                // With no constants instance, for example outside play mode, the sprite table is
                // read from the prefab through the editor asset database.
                return ((EvilUIConstants)UnityEditor.AssetDatabase.LoadAssetAtPath("Assets/Prefabs/MetaGameSettings.prefab", typeof(EvilUIConstants))).LoadSprite(spriteName);
            }
#endif

            return EvilUIConstants.Instance.LoadSprite(spriteName);
        }

        public static string ResolutionToString(Resolution resolution)
        {
            return resolution.width + "x" + resolution.height;
        }

        public static Resolution ParseResolution(string resolution)
        {
            Resolution mode = Screen.currentResolution;
            // A refresh rate of 0 lets Unity choose its default.
            mode.refreshRate = 0; // We do not allow refresh rate settings atm, so use the default.

            string[] parts = resolution.Split('x');
            // Input not in "WxH" form, or a part that fails to parse, keeps the current
            // resolution's value for that dimension.
            if (parts.Length == 2)
            {
                int size;
                if (int.TryParse(parts[0], out size))
                    mode.width = size;
                if (int.TryParse(parts[1], out size))
                    mode.height = size;
            }

            return mode;
        }

		internal static void RegisterTooltip(ActionItem item, IMouseOverProvider provider)
		{
			item.OnMouseEnter = () =>
			{
				try
				{
					EvilUI.CreateMouseOver(provider);
				}
				catch (Exception e)
				{
					e.ModifyMessage(string.Format("OnMouseEnter: MouseOverProvider {0} exception, registered in ActionItem {1}, {2}, {3}", provider, item.Icon, item.ringItem, item.provider));
					// Rethrowing with throw e resets the stack trace to this handler; the message
					// is extended first so the provider and item are still named.
					throw e;
				}
			};
			item.OnMouseExit = () =>
			{
				try
				{
					EvilUI.DestroyMouseOver(provider);
				}
				catch (Exception e)
				{
					e.ModifyMessage(string.Format("OnMouseExit: MouseOverProvider {0} exception, registered in ActionItem {1}, {2}, {3}", provider, item.Icon, item.ringItem, item.provider));
					throw e;
				}
			};
		}
        
        static public bool DontShowPauseMenu = false;

        void PauseGame(bool pause)
        {
            // Any open tooltip is removed on both pause and resume.
            DestroyMouseOver(mouseOverProvider);
            if (pause)
            {
                // No pause menu is made over an already open full-screen menu, when no prefab is
                // set, or when suppressed by the static flag.
                if ((pauseMenuPrefab == null) || (GetComponentsInChildren<FullScreenMenu>().Length > 0) || DontShowPauseMenu)
                    return;
                pauseMenu = GameObject.Instantiate(pauseMenuPrefab);
                pauseMenu.transform.SetParent(transform, false);
                pauseMenu.transform.SetAsLastSibling();
            }
            else
            {
                CloseFullscreens();
            }
        }

        public InputResult HandleKeyDown(KeyCode key)
        {
            if (IsVideoPlaying())
            {
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    StopVideo();
                    return InputResult.Completed;
                }
            }

            // While loading or saving, every key is consumed so menus cannot react.
            if (IsLoading || status != null)
                return InputResult.Completed;

            if ((key == KeyCode.Escape) && UtilsClient.IsPaused && (pauseMenu != null))
            {
                InputResult result = InputResult.Nothing;
                result = FullScreenMenuHandleKeydown(key, result);
                // Escape first goes to the open full-screen menus; only if none completes it are
                // the menus closed and the game resumed.
                if (result != InputResult.Completed)
                {
                    CloseFullscreens();
                    UtilsClient.PauseGame(false, false);
                }
                return InputResult.Completed;
            }

            InputResult inputResult = InputResult.Nothing;
            inputResult = FullScreenMenuHandleKeydown(key, inputResult);

            return inputResult;
        }

        InputResult FullScreenMenuHandleKeydown(KeyCode key, InputResult result)
        {
            List<FullScreenMenu> fullscreenMenus = ListPool<FullScreenMenu>.Get();
            try
            {
                GetComponentsInChildren(fullscreenMenus);
                for (int i = 0; i < fullscreenMenus.Count; ++i)
                    result |= fullscreenMenus[i].HandleKeyDown(key);
            }
            finally
            {
                // The list is borrowed from a pool and must be returned even if a menu throws.
                ListPool<FullScreenMenu>.Free(ref fullscreenMenus);
            }
            return result;
        }

        public void CloseFullscreens()
        {
            if (pauseMenu != null)
                Destroy(pauseMenu);

            foreach(FullScreenMenu menu in GetComponentsInChildren<FullScreenMenu>())
            {
                Destroy(menu.gameObject);
            }
        }

		public static StatusDialog CreateStatusDialog()
		{
			StatusDialog dialog = null;
			if (Instance != null && Instance.statusDialogPrefab != null)
			{
				dialog = GameObject.Instantiate(Instance.statusDialogPrefab.gameObject).GetComponent<StatusDialog>();
				dialog.transform.SetParent(Instance.transform, false);
				dialog.transform.SetAsLastSibling();
			}
			return dialog;
		}

        public static MessageDialog CreateMessageDialog()
        {
            MessageDialog dialog = null;
            if (Instance != null && Instance.messageDialogPrefab != null)
            {
                dialog = GameObject.Instantiate(Instance.messageDialogPrefab.gameObject).GetComponent<MessageDialog>();
                dialog.transform.SetParent(Instance.transform, false);
                dialog.transform.SetAsLastSibling();
            }
            return dialog;
        }

        public static YesNoDialog CreateYesNoDialog()
        {
            YesNoDialog dialog = null;
            if (Instance != null && Instance.yesNoDialogPrefab != null)
            {
                dialog = GameObject.Instantiate(Instance.yesNoDialogPrefab.gameObject).GetComponent<YesNoDialog>();
                dialog.transform.SetParent(Instance.transform, false);
                dialog.transform.SetAsLastSibling();
            }
            return dialog;
        }

		public static void ShowMultiplayerLobby()
		{
			LoggingBase<UnityEngine.Object>.Assert(Instance != null, "EvilUI not initialized");
			if (Instance == null)
				return;

			FullScreenMenu currentMenu = Instance.GetComponentInChildren<FullScreenMenu>();

			GameObject multiplayerLobbyMenu = GameObject.Instantiate(Instance.multiplayerLobbyPrefab);
			multiplayerLobbyMenu.transform.SetParent(Instance.transform, false);
			multiplayerLobbyMenu.transform.SetAsLastSibling();

			// The old menu is destroyed after the lobby is placed, so the screen never goes
			// without a menu.
			if (currentMenu != null)
				GameObject.Destroy(currentMenu.gameObject);
		}

        public static GameObject OpenFullscreenMenu(MonoBehaviour context, FullScreenMenu menu, bool destroyCurrentMenu = true)
        {
            Transform parent = null;

            // A new menu goes beside the caller's menu; otherwise under the nearest EvilUI. With
            // neither, nothing is made but the old menu is still destroyed.
            FullScreenMenu oldMenu = context.GetComponentInParent<FullScreenMenu>();
            if (oldMenu != null)
            {
                parent = oldMenu.transform.parent;
            }
            else
            {
                EvilUI UI = context.GetComponentInParent<EvilUI>();
                if (UI != null)
                    parent = UI.transform;
            }

            GameObject newMenu = null;
            if (parent != null && menu != null)
            {
                newMenu = GameObject.Instantiate(menu.gameObject);
                newMenu.transform.SetParent(parent, false);
            }

            if (destroyCurrentMenu && oldMenu != null)
            {
                GameObject.Destroy(oldMenu.gameObject);
            }

            return newMenu;
        }

        void OnGUI()
		{
			GUI.color = Color.magenta;
			float x = Screen.width / 2 - 250;
			if (IsVideoPlaying())
			{
			}
			else if (Instance.isShowingLoadingScreen)
			{
				GUI.Label(new Rect(x, 200, 500, 25), "Awesome loading screen!");

				// nothing below here can do anything anyway
				if (Seltalia.Internal.Client.NetworkClient.Instance == null)
					return;

				if (!Seltalia.Internal.Client.NetworkClient.IsGameServerInitialized)
				{
					GUI.Label(new Rect(x, 230, 500, 25), "Waiting for IsGameServerInitialized");
				}
				else if (!Seltalia.Internal.Client.LoadingManager.HasGameServerStarted)
				{
					GUI.Label(new Rect(x, 230, 500, 25), "Waiting for HasGameServerStarted (aka. all players loaded map)");

					for (int i = 0; i < Seltalia.Internal.Client.NetworkClient.Instance.CurrentScene.PlayerCount; i++)
					{
						bool hasLoadedGame = Seltalia.Internal.Client.NetworkClient.Instance.PlayerSlots[i].HasLoadedGame;
                        string message = string.Format("Player {0}: {1}", i, hasLoadedGame ? "map loaded" : "waiting for player");
						GUI.Label(new Rect(x, 160 + i * 30, 500, 25), message);
					}

					if (GUI.Button(new Rect(x, 350, 200, 50), "Force start now!"))
                    {
                        RNetworkServer.ForceStartGame();
					}
				}
			}
		}

		public void OpenDialogLog()
		{
			Transform dialogLog = GameObject.Instantiate(dialogLogPrefab);
			dialogLog.SetParent(transform, false);
		}

        EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
        {
            get { return _Debug_Updater; }
            set { _Debug_Updater = value; }
        }

        /// <summary>
        /// Being a struct, a copy has its own state; the caller must keep and call the same stored
        /// value.
        /// </summary>
        public struct ServerConnector
        {
            const float Timeout = 5.0f;

            bool isConnecting;
            float timeStamp;
            Action onComplete;

            /// <summary>
            /// Does nothing if a connection is already open or in progress. If the single-player
            /// start fails, the network is cleaned up and no connect state is kept.
            /// </summary>
            public void BeginConnect(Action onComplete = null)
            {
                if (Seltalia.Internal.Client.NetworkClient.Instance != null)
                {
                    if (Seltalia.Internal.Client.NetworkClient.Instance.IsConnectingToGameServer ||
                        Seltalia.Internal.Client.NetworkClient.Instance.IsConnectedToGameServer)
                        return;
                }

                if (!UtilsClient.StartSingleplayer())
                {
                    UtilsClient.CleanupNetwork();
                    return;
                }

                isConnecting = true;
                timeStamp = Time.realtimeSinceStartup;
                this.onComplete = onComplete;
            }

            public void CancelConnect()
            {
                if (isConnecting)
                {
                    isConnecting = false;
                    UtilsClient.CleanupNetwork();
                }
            }

            /// <summary>
            /// Call repeatedly, for example each frame. Returns false while connecting for under 5
            /// real seconds. It returns true once, when connected, and runs onComplete then. On a
            /// timeout or a failure it cleans up the network and returns false.
            /// </summary>
            public bool EndConnect()
            {
                if (isConnecting && Seltalia.Internal.Client.NetworkClient.Instance != null)
                {
                    bool stillConnecting = Seltalia.Internal.Client.NetworkClient.Instance.IsConnectingToGameServer &&
                        Time.realtimeSinceStartup - timeStamp < Timeout;
                    if (stillConnecting)
                        return false;

                    isConnecting = false;

                    if (Seltalia.Internal.Client.NetworkClient.Instance.IsConnectedToGameServer)
                    {
                        if (onComplete != null)
                            onComplete();
                        return true;
                    }

                    UtilsClient.CleanupNetwork();
                }
                return false;
            }
        }
	}
}
