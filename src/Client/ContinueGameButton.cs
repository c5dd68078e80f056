/*
 * Enables a Continue button when Config.ShowContinue is on and at least one save's scene is
 * available according to the DLC manager. A click loads the first save in the sorted list. In game
 * it loads directly. From the menu it starts a single-player connection and remembers the scene.
 * EvilUpdate then polls until the connection is made or times out, and either sets the scene and
 * starts loading or cleans up the network.
 */
namespace Seltalia.Client
{
    using Seltalia.Shared;

    public class ContinueGameButton : EvilBehaviour, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate
    {
        [UnityEngine.SerializeField]
        private UnityEngine.UI.Button continueButton;
        private Seltalia.Shared.SceneInfo scene;
        private bool startGame;
        private float timeStamp;
        /// <summary>
        /// Seconds to wait for the game-server connection after Continue is pressed.
        /// </summary>
        [UnityEngine.SerializeField]
        private float timeOut = 5.0f;
        void Seltalia.Client.IEvilUpdate.EvilUpdate()
        {
            if (this.startGame && (Seltalia.Internal.Client.NetworkClient.Instance != null))
            {
                // Waits while still connecting and less than timeOut has passed. With timeOut 5
                // and a click at 100.0, polling stops at 105.0 even if the connection is still
                // pending.
                if (Seltalia.Internal.Client.NetworkClient.Instance.IsConnectingToGameServer && ((UnityEngine.Time.realtimeSinceStartup) - this.timeStamp < this.timeOut))
                {
                    return;
                }
                // Cleared before acting, so the load or the cleanup happens once.
                this.startGame = false;
                if (Seltalia.Internal.Client.NetworkClient.Instance.IsConnectedToGameServer)
                {
                    RNetworkServer.SetScene(this.scene, GameMode.SinglePlayer);
                    Seltalia.Internal.Client.LoadingManager.StartGame(this.scene);
                }
                else
                {
                    UtilsClient.CleanupNetwork();
                }
            }
        }
        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            if (this.continueButton == null)
            {
                // Without an assigned button, the first Button found among the children is used.
                this.continueButton = this.GetComponentInChildren<UnityEngine.UI.Button>();
            }
            if (this.continueButton != null)
            {
                this.UpdateButtonState();
            }
            // Subscribed even when no button was found; OnDlcListUpdated checks for null itself.
            Seltalia.Internal.Client.GlobalDlcManager.OnDlcListUpdated += this.OnDlcListUpdated;
        }
        protected override void OnEvilDisable()
        {
            base.OnEvilDisable();
            Seltalia.Internal.Client.GlobalDlcManager.OnDlcListUpdated -= this.OnDlcListUpdated;
        }
        private void OnDlcListUpdated()
        {
            // Only rechecks while the button is disabled, so a DLC update never disables an
            // already enabled button.
            if ((this.continueButton != null) && !this.continueButton.interactable)
            {
                this.UpdateButtonState();
            }
        }
        private void UpdateButtonState()
        {
            var saves = System.Linq.Enumerable.ToList<SceneInfo>(System.Linq.Enumerable.Where<SceneInfo>((System.Collections.Generic.IEnumerable<SceneInfo>)SceneInfo.GetSortedSaves(true, false, false, false), (global::System.Func<SceneInfo, bool>)(Seltalia.Internal.Client.GlobalDlcManager.IsSceneAvailable)));
            if (Seltalia.Shared.Config.ShowContinue && (saves.Count > 0))
            {
                this.continueButton.interactable = true;
                // Removing before adding keeps a single ContinueGame listener when this method
                // runs several times.
                this.continueButton.onClick.RemoveListener(this.ContinueGame);
                this.continueButton.onClick.AddListener((UnityEngine.Events.UnityAction)this.ContinueGame);
            }
            else
            {
                this.continueButton.interactable = false;
            }
        }
        private void ContinueGame()
        {
            var saves = System.Linq.Enumerable.ToList<SceneInfo>(System.Linq.Enumerable.Where<SceneInfo>((System.Collections.Generic.IEnumerable<SceneInfo>)SceneInfo.GetSortedSaves(true, false, false, false), (global::System.Func<SceneInfo, bool>)(Seltalia.Internal.Client.GlobalDlcManager.IsSceneAvailable)));
            // The saves are gathered again at click time because they may have changed since the
            // button state was set.
            if (!Seltalia.Shared.Config.ShowContinue || (!(saves.Count > 0)))
            {
                return;
            }
            if (!EvilUI.InGame)
            {
                if (Seltalia.Internal.Client.NetworkClient.Instance != null)
                {
                    // Clicks are ignored while a game-server connection is pending or already
                    // open.
                    if (Seltalia.Internal.Client.NetworkClient.Instance.IsConnectingToGameServer || Seltalia.Internal.Client.NetworkClient.Instance.IsConnectedToGameServer)
                    {
                        return;
                    }
                }
                if (!UtilsClient.StartSingleplayer())
                {
                    UtilsClient.CleanupNetwork();
                    return;
                }
                this.scene = saves[0];
                this.startGame = true;
                this.timeStamp = UnityEngine.Time.realtimeSinceStartup;
            }
            else
            {
                // In game, the first save is loaded directly as the Evil faction.
                UtilsClient.InGameLoadGame(saves[0], PlayerFaction.Evil);
            }
        }
        EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
        {
            get
            {
                return this._Debug_Updater;
            }
            set
            {
                this._Debug_Updater = value;
            }
        }
    }
}
