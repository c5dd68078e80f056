/*
 * On each enable, a button flagged hideInMultiplayer is made non-interactable in multiplayer
 * scenes unless showForHost is set and the local player is hosting; in every other case its
 * interactable state is left unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using Seltalia.Internal.Client;
using Seltalia.Shared;
using static Seltalia.Shared.Loca;
using Seltalia;

namespace Seltalia.Client
{
    public class MultiplayerButton : EvilBehaviour
    {
        [SerializeField]
        private bool hideInMultiplayer;
        [SerializeField]
        private bool showForHost;
        
        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            Button button = GetComponent<Button>();

            if(button != null)
            {

                if(hideInMultiplayer)
                {
                    if(UtilsClient.CurrentSceneInfo.IsMultiplayer())
                    {
                        button.interactable = showForHost && NetworkClient.Instance.LocalPlayer != null && NetworkClient.Instance.LocalPlayer.IsHostingPlayer;
                    }
                }
            }
        }
    }
}
