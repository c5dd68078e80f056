/*
 * Runs the end-of-match UI for one player's manager instance. Won and Lost arrive as RPCs, record
 * the outcome and do the bookkeeping for config, campaign progress, video, achievement and
 * autosave counter, but only set a pending flag. On a later update, once no video is playing,
 * EvilUpdate instantiates the win, outro-credits or lose prefab under the EvilUI root and pauses
 * the game. The static WinLose event lets another handler take over: when it returns true, neither
 * RPC records anything. HasAnyoneWon checks every owner's instance.
 */
using UnityEngine;
using Seltalia.Internal.Client;
using Seltalia.Shared;

namespace Seltalia.Client
{
    public class GameOverManagerUI : ManagerBehaviour<GameOverManagerUI>, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate
    {
        public delegate bool WinLoseEventHandler();

        [SerializeField]
        GameObject WinScreen;
        [SerializeField]
        GameObject LoseScreen;
		[SerializeField]
		GameObject OutroCredits;

        public static event WinLoseEventHandler WinLose;
        /// <summary>
        /// With several subscribers, a multicast delegate returns only the last handler's result,
        /// so that handler alone decides whether the default handling is skipped.
        /// </summary>
        protected static bool OnWinLose() { return WinLose != null && WinLose(); }

        bool winNextFrame = false;
        bool loseNextFrame = false;

		public bool HasWon { get; private set; }
		public bool HasLost { get; private set; }

		/// <summary>
		/// Walks the owner enum from SinglePlayer through Player4 inclusive, so those values must
		/// be contiguous; owners without an instance are skipped.
		/// </summary>
		public static bool HasAnyoneWon
		{
			get
			{
				for (OwnerEn i = OwnerEn.SinglePlayer; i <= OwnerEn.Player4; i++)
				{
					var manager = GetInstance(i, false);
					if (manager != null && manager.HasWon)
						return true;
				}
				return false;
			}
		}

        [RPCTarget(SpecialRPC.SystemUserWon, true)]
        void Won()
        {
            if (OnWinLose()) return;

            // The continue option is cleared and saved only outside multiplayer; in multiplayer
            // the flag keeps its value.
            if (Config.ShowContinue)
            {
                SceneInfo info = UtilsClient.CurrentSceneInfo;
                if (!info.IsMultiplayer())
                {
                    Config.ShowContinue = false;
                    Config.WriteConfig();
                }
            }

            HasWon = true;
            Info("We've won, hurray: {0}", NetworkClient.Instance.CurrentScene);

            var sceneInfo = UtilsClient.CurrentSceneInfo;
            // Progress is stored under the scene's campaign with the current scene name, before
            // any win screen is shown.
            if (sceneInfo.IsCampaign())
            {
                var milestone = UtilsClient.CurrentSceneInfo;
                Config.AddCampaignProgress(milestone.Campaign, NetworkClient.Instance.CurrentScene.SceneName);
            }

            var no = UtilsClient.CurrentSceneInfo;
            // Starting the extro video here delays the win screen, because EvilUpdate returns
            // early while a video plays.
            if (!string.IsNullOrEmpty(no.ExtroVideo))
            {
                var yo = UtilsClient.CurrentSceneInfo;
                EvilUI.StartVideo(yo.ExtroVideo, true);
            }
            winNextFrame = true;

            if (UtilsClient.CurrentSceneInfo.IsMultiplayer() && UtilsClient.CurrentGameMode == GameMode.KingOfTheHill)
                GlobalPlatformManager.SetAchievement(SteamAchievement.ACH_kingofthehill);

            if (NetworkClient.Instance != null)
                NetworkClient.Instance.ResetAutosaveCounter();
        }
        
        [RPCTarget(SpecialRPC.SystemUserLost, true)]
        void Lost()
        {
            if (OnWinLose()) return;

            HasLost = true;
            Info("We've lost, sniff: {0}", NetworkClient.Instance.CurrentScene);

            // The camera moves to this owner's throne room only if one exists; otherwise it stays
            // where it is.
            OwnerEn owner = GetComponent<EntityReference>().Owner;
            ThroneRoomClient throne = ThroneRoomClient.GetInstance(owner);
            if (throne != null)
            {
                GodsCamera.instance.MoveCameraTo(throne.transform.position);
            }
            loseNextFrame = true;

            if (NetworkClient.Instance != null)
                NetworkClient.Instance.ResetAutosaveCounter();
        }

        /// <summary>
        /// Treats the current campaign map as the last one when no scene in the same campaign lists
        /// it in UnlockDependencies. Non-campaign scenes and the map Demon2 always give false.
        /// Example: if a later map lists the current one as a dependency, the loop returns false
        /// and the normal win screen is used.
        /// </summary>
        private bool IsLastCampaignMap()
        {
            if (NetworkClient.Instance == null || !NetworkClient.Instance.CurrentScene.IsCampaign())
                return false;

            SceneInfo currentScene = NetworkClient.Instance.CurrentScene;
            if (currentScene.SceneName.EqualsIgnoreCase("Demon2"))
                return false;

            for (var i = 0; i < NetworkClient.Instance.AvailableScenes.Count; i++)
            {
                SceneInfo sceneInfo = NetworkClient.Instance.AvailableScenes[i];
                if (sceneInfo.Campaign != currentScene.Campaign || sceneInfo.UnlockDependencies == null)
                    continue;

                for (int d = 0; d < sceneInfo.UnlockDependencies.Length; ++d)
                {
                    if (sceneInfo.UnlockDependencies[d].EqualsIgnoreCase(currentScene.SceneName.ToLower()))
                        return false;
                }
            }

            return true;
        }

        public void EvilUpdate()
        {
            if (EvilUI.IsVideoPlaying())
                return;

            // Win comes first: if both flags are set, the lose screen waits until the win flag has
            // been cleared.
            if (winNextFrame)
            {
                EvilUI ui = EvilUI.Instance;
                if (ui != null)
                {
					// The flag is cleared only once the prefab sits under the EvilUI root, so
					// without an EvilUI instance the attempt repeats on every update while
					// PauseGame is still called each time.
					GameObject go = GameObject.Instantiate((IsLastCampaignMap() ? OutroCredits : WinScreen)) as GameObject;
                    go.transform.SetParent(ui.transform, false);
					winNextFrame = false;
                }
				UtilsClient.PauseGame();
            }
            else if (loseNextFrame)
            {
                EvilUI ui = EvilUI.Instance;
                if (ui != null)
                {
                    GameObject go = GameObject.Instantiate(LoseScreen) as GameObject;
                    go.transform.SetParent(ui.transform, false);
                    loseNextFrame = false;
                }
				UtilsClient.PauseGame();
            }
        }

        EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
        {
            get { return _Debug_Updater; }
            set { _Debug_Updater = value; }
        }

    }
}
