/*
 * Runs the multiplayer lobby screen while connected to a game server: each update refreshes the
 * session ID and the player slots from NetworkClient, and enables Play only for the host once at
 * least two players are present and all of them are ready. Enabling hides every slot, subscribes
 * to the kick and color-taken events and rescans available scenes; disabling removes those
 * handlers and leaves the platform lobby. The host creates the platform lobby once per enable,
 * after the session has a non-zero ID. Being kicked shows a dialog whose button replaces this
 * screen with the multiplayer menu.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Seltalia.Internal.Client;
using Seltalia.Shared;
using static Seltalia.Shared.Loca;
using static Seltalia.Shared.NetworkShared;
using Seltalia;

namespace Seltalia.Client
{
    public class MultiplayerLobby : FullScreenMenu
    {
        [SerializeField]
        private UnityEngine.Object sessionID;
        [SerializeField]
        private Button playButton;
        [SerializeField]
        private Toggle readyToggle;
        [SerializeField]
        private MessageDialog messageDialog;
        [SerializeField]
        private FullScreenMenu multiplayerMenu;

        private UpgradeToTMPro _sessionID { get { return new UpgradeToTMPro(sessionID); } }

        /// <summary>
        /// Slot widgets by index; indexes past the scene's player count stay hidden.
        /// </summary>
        [SerializeField]
        private List<PlayerSlot> players = new List<PlayerSlot>();

        /// <summary>
        /// Reset on each enable, so the host creates at most one platform lobby per opening of the
        /// screen.
        /// </summary>
        private bool steamLobbyCreated;

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            for(int i = 0; i < players.Count; i++)
            {
                players[i].gameObject.SetActive(false);
            }
            steamLobbyCreated = false;
            NetworkClient.Instance.OnGotKicked += GotKicked;
            NetworkClient.Instance.OnPlayerColorUsed += PlayerColorUsed;
            RNetworkServer.ScanAvailableScenes();
        }

        protected override void OnEvilDisable()
        {
            base.OnEvilDisable();
            if(NetworkClient.Instance != null)
            {
                NetworkClient.Instance.OnGotKicked -= GotKicked;
                NetworkClient.Instance.OnPlayerColorUsed -= PlayerColorUsed;
            }
            // Runs on every disable, pairing with the CreateLobby call in EvilUpdate.
            GlobalPlatformManager.LeaveLobby();
        }

        public override void EvilUpdate()
        {
            base.EvilUpdate();
            if(NetworkClient.Instance != null && NetworkClient.Instance.IsConnectedToGameServer)
            {
                _sessionID.s_text(NetworkClient.Instance.SessionId.ToString());
                bool isHost = NetworkClient.Instance.LocalPlayer != null && NetworkClient.Instance.LocalPlayer.IsHostingPlayer;
                if(!steamLobbyCreated)
                {
                    if(isHost && NetworkClient.Instance.UseMasterServer && NetworkClient.Instance.SessionId != 0)
                    {
                        steamLobbyCreated = true;
                        GlobalPlatformManager.CreateLobby();
                    }
                }
                SceneInfo scene = NetworkClient.Instance.CurrentScene;
                // Hides slots beyond the scene's player count, e.g. slots 4 onward in a 4-player
                // scene.
                for(int i = scene.PlayerCount; i < players.Count; i++)
                {
                    players[i].gameObject.SetActive(false);
                }
                // count keeps the loop within both the scene's player count and the number of slot
                // widgets.
                int count = Mathf.Min(NetworkClient.Instance.CurrentScene.PlayerCount, players.Count);
                int realPlayers = 0;
                bool everyoneIsReady = true;
                for(int i = 0; i < count; i++)
                {
                    PlayerInfo info = NetworkClient.Instance.PlayerSlots[i];
                    PlayerSlot slot = players[i];
                    slot.gameObject.SetActive(true);
                    // Only the host gets enabled slot components; SetPlayer also receives isHost.
                    slot.enabled = isHost;
                    // UniqueID 0 marks an empty slot: it is reset and counts neither as a player
                    // nor against readiness.
                    if(info.UniqueID == 0)
                    {
                        slot.Reset();
                    }
                    else
                    {
                        realPlayers++;
                        everyoneIsReady &= info.IsReadyInLobby;
                        slot.gameObject.SetActive(true);
                        slot.SetPlayer(info, isHost);
                    }
                }
                // Example: 3 joined players with one not ready keep Play disabled, and so does a
                // host alone, since realPlayers must reach 2.
                playButton.interactable = isHost && everyoneIsReady && realPlayers >= 2;
            }
            else
            {
                playButton.interactable = false;
            }
        }

        public void SetReady(bool ready)
        {
            // Un-readying is always sent; readying is sent only when the local player's faction is
            // available, otherwise the toggle is switched back off and a dialog reports the
            // missing DLC.
            if(!ready || GlobalDlcManager.IsFactionAvailable(NetworkClient.Instance.LocalPlayer.Faction))
            {
                RNetworkServer.SetReadyInLobby(NetworkClient.Instance.LocalPlayerUniqueID, ready);
            }
            else
            {
                readyToggle.isOn = false;
                MessageDialog dialog = EvilUI.CreateMessageDialog();
                dialog.DescriptionLabel = LocaManager.Get(Loca.ui_menu_multiplayer_missing_dlc);
                dialog.ButtonLabel = LocaManager.Get(Loca.ui_menu_ok);
            }
        }

        private void PlayerColorUsed()
        {
            // The server reported the chosen color as taken, so the ready state is dropped and a
            // dialog is parented to this screen.
            readyToggle.isOn = false;
            MessageDialog dialog = GameObject.Instantiate(messageDialog);
            dialog.transform.SetParent(transform, false);
            dialog.DescriptionLabel = LocaManager.Get(Loca.ui_menu_multiplayer_color_used);
            dialog.ButtonLabel = LocaManager.Get(Loca.ui_menu_ok);
        }

        public void KickPlayer(int index)
        {
            // index is a slot position and is mapped to that slot's unique ID before the server
            // call.
            RNetworkServer.KickPlayer(NetworkClient.Instance.PlayerSlots[index].UniqueID);
        }
        
        public void StartGame()
        {
            if(NetworkClient.Instance != null && NetworkClient.Instance.IsConnectedToGameServer)
            {
                // Starts only while still connected; otherwise the click does nothing.
                LoadingManager.StartGame();
            }
        }

        private void GotKicked()
        {
            MessageDialog dialog = GameObject.Instantiate(messageDialog);
            dialog.transform.SetParent(transform, false);
            dialog.DescriptionLabel = LocaManager.Get(Loca.ui_menu_multiplayer_kicked);
            dialog.ButtonLabel = LocaManager.Get(Loca.ui_menu_ok);
            // Closing the kick dialog runs OpenMultiplayerMenu.
            dialog.OnButtonClicked = OpenMultiplayerMenu;
        }

        private void OpenMultiplayerMenu()
        {
            // The menu is created under the enclosing EvilUI; if that or the menu prefab is
            // missing, no menu appears but the lobby is still destroyed.
            EvilUI parentUI = GetComponentInParent<EvilUI>();
            if(parentUI != null && multiplayerMenu != null)
            {
                GameObject multiplayerGO = GameObject.Instantiate(multiplayerMenu.gameObject);
                multiplayerGO.transform.SetParent(parentUI.transform, false);
            }
            Destroy(gameObject);
        }
    }
}
