/*
 * Asks RNetworkServer to rescan available scenes each time this pre-lobby menu becomes enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using Seltalia.Internal.Client;
using Seltalia.Shared;
using static Seltalia.Shared.Loca;
using Seltalia;

namespace Seltalia.Client
{
    public class MultiplayerPreLobby : FullScreenMenu
    {
        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            RNetworkServer.ScanAvailableScenes();
        }
    }
}
