/*
 * Lists campaign missions and preselects one. On enable all mission buttons are hidden, the menu
 * subscribes to the network client's available-scenes event and asks the server to rescan. Each
 * time the event fires, buttons of available missions are shown, and the first available
 * uncompleted one is highlighted and selected, falling back to the last button; the subscription
 * is dropped on disable.
 */
using Seltalia.Internal.Client;
using Seltalia.Shared;
using System.Collections.Generic;
using UnityEngine;


namespace Seltalia.Client
{
    public class CampaignMenu : FullScreenMenu
    {
        [SerializeField]
        private List<MissionSelectButton> MissionButtons;


        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            for (int i = 0; i < MissionButtons.Count; i++)
            {
                MissionButtons[i].gameObject.SetActive(false);
            }

            if (NetworkClient.Instance != null)
            {
                NetworkClient.Instance.AvailableScenesChanged += this.ScanCampaignMissions;
            }

            RNetworkServer.ScanAvailableScenes();
        }


        protected override void OnEvilDisable()
        {
            if (NetworkClient.Instance != null)
            {
                NetworkClient.Instance.AvailableScenesChanged -= this.ScanCampaignMissions;
            }

            base.OnEvilDisable();
        }


        private void ScanCampaignMissions()
        {
            MissionSelectButton lastAvailableButton = null;

            // Walks from the end so lastAvailableButton ends on the lowest-indexed available,
            // uncompleted mission; with buttons 0 to 3 where 0 and 1 are completed and 2 and 3
            // open, button 2 is chosen.
            for (int i = MissionButtons.Count - 1; i >= 0; i--)
            {
                if (MissionButtons[i].IsMissionAvailable())
                {
                    // If this mission has never been completed we assign the next
                    MissionButtons[i].gameObject.SetActive(true);
                    
                    if (!MissionButtons[i].IsMissionCompleted())
                    {
                        lastAvailableButton = MissionButtons[i];
                    }
                }
                else
                {
                    MissionButtons[i].gameObject.SetActive(false);
                }
            }

            if (lastAvailableButton != null)
            {
                lastAvailableButton.Highlight();
            }
            else if (MissionButtons.Count > 0)
            {
                // No open mission: the last button is selected without a highlight, even when it
                // is hidden.
                lastAvailableButton = MissionButtons[MissionButtons.Count - 1];
            }

            if (lastAvailableButton != null)
            {
                lastAvailableButton.SelectMission();
            }
        }
    }
}
