/*
 * Lists the server's available scenes as a vertical column of buttons cloned from a prototype.
 * Scenes are filtered by the serialized map-type flags and by DLC availability. While connected to
 * a game server, the list is rebuilt whenever the available scenes, the current scene or the DLC
 * list change. The first non-empty rebuild after each enable asks the server to switch to the
 * first listed map. Next/previous navigation goes through SelectMap, which sends the scene with a
 * game mode that scene supports.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Seltalia.Shared;
using Seltalia.Internal.Client;

using UnityEngine;
using UnityEngine.UI;

namespace Seltalia.Client
{
    public class MapSelectionPanel : EvilBehaviour
    {
        /// <summary>
        /// A scene is listed when it matches any set flag. Save games are never listed, whatever
        /// the flags.
        /// </summary>
        [SerializeField, EnumFlags]
        private MapType mapType = MapType.Sandbox;

        [SerializeField]
        private RectTransform content;
        [SerializeField]
        private Scrollbar scrollbar;

        [SerializeField]
        private MapSelectButton mapSelectButtonPrototype;

        /// <summary>
        /// Buttons in display order, rebuilt from scratch by every ShowMaps call; index i holds the
        /// button with Slot i + 1.
        /// </summary>
        [HideInInspector]
        public List<MapSelectButton> maps = new List<MapSelectButton>();

        /// <summary>
        /// The panel's own height, captured on enable and used in ShowMaps to count scrollbar
        /// steps.
        /// </summary>
        private float height;
        /// <summary>
        /// Reset on every enable so that the first non-empty rebuild selects the first map; later
        /// rebuilds leave the server's current scene alone.
        /// </summary>
        private bool initialized;

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            initialized = false;
            // The prototype is hidden so that only its clones appear; each clone is activated in
            // ShowMaps.
            if (mapSelectButtonPrototype != null)
                mapSelectButtonPrototype.gameObject.SetActive(false);
            var rect = GetComponent<RectTransform>();
            height = rect.sizeDelta.y;
            // When not connected, no handlers are attached and the list stays empty until the next
            // enable.
            if (content != null && NetworkClient.Instance != null && NetworkClient.Instance.IsConnectedToGameServer)
            {
                NetworkClient.Instance.AvailableScenesChanged += ShowMaps;
                NetworkClient.Instance.OnCurrentSceneChanged += ShowMaps;
                GlobalDlcManager.OnDlcListUpdated += ShowMaps;
                ShowMaps();
            }
        }

        protected override void OnEvilDisable()
        {
            if (NetworkClient.Instance != null)
            {
                NetworkClient.Instance.AvailableScenesChanged -= ShowMaps;
                NetworkClient.Instance.OnCurrentSceneChanged -= ShowMaps;
            }
            // Removed outside the client check because the DLC event is reached through the type
            // rather than the client instance; removing a handler that was never added does
            // nothing.
            GlobalDlcManager.OnDlcListUpdated -= ShowMaps;
            base.OnEvilDisable();
        }

        private void ShowMaps()
        {
            // Old buttons are destroyed and the list is cleared before rebuilding, so repeated
            // events never stack duplicates.
            for (int i = 0; i < maps.Count; i++)
                UnityEngine.Object.Destroy(maps[i].gameObject);
            maps.Clear();

            if (NetworkClient.Instance != null)
            {
                var localPlayer = NetworkClient.Instance.LocalPlayer;
                // Buttons are created for everyone but are clickable only for the hosting player.
                var isHost = localPlayer != null && localPlayer.IsHostingPlayer;
                for (int i = 0; i < NetworkClient.Instance.AvailableScenes.Count; i++)
                {
                    var map = NetworkClient.Instance.AvailableScenes[i];
                    if (!map.IsSaveGame() && ((mapType.Has(MapType.Sandbox) && map.IsSandbox()) || (mapType.Has(MapType.Multiplayer) && map.IsMultiplayer()) || (mapType.Has(MapType.Campaign) && map.IsCampaign())))
                    {
                        if (!GlobalDlcManager.IsSceneAvailable(map))
                            continue;

                        var mapSelectButton = Instantiate(mapSelectButtonPrototype);
                        mapSelectButton.transform.SetParent(content.transform, false);
                        mapSelectButton.SetScene(map);
                        // Slot is 1-based: the first listed map gets 1, the second gets 2.
                        mapSelectButton.Slot = maps.Count() + 1;
                        mapSelectButton.IsSelected = SceneInfo.IsSame(map, NetworkClient.Instance.CurrentScene);
                        mapSelectButton.IsAvailable = map.IsGameModeAvailable(NetworkClient.Instance.CurrentGameMode);
                        // Each button is placed one previous-button height below the previous one,
                        // while the first keeps the prototype's local position; for example, a
                        // previous button at y=0 with height 40 puts this one at y=-40.
                        if (maps.Count > 0)
                            mapSelectButton.transform.localPosition = maps.Last().transform.localPosition - maps.Last().GetComponent<RectTransform>().sizeDelta.y * Vector3.up;
                        mapSelectButton.gameObject.SetActive(true);
                        mapSelectButton.GetComponent<Button>().interactable = isHost;
                        maps.Add(mapSelectButton);
                    }
                }

                if (!initialized && maps.Count > 0)
                {
                    SelectMap(maps[0]);
                    initialized = true;
                }
            }

            // Content height is count times the prototype height, e.g. 5 buttons of 40 give 200.
            // With no client this still runs and yields 0.
            content.sizeDelta = new Vector2(content.sizeDelta.x, maps.Count * mapSelectButtonPrototype.GetComponent<RectTransform>().sizeDelta.y);
            // Steps are the whole rows the content overhangs the panel, plus one; e.g. (200 - 120)
            // / 40 + 1 = 3, with the int cast truncating fractions.
            if (scrollbar != null)
                scrollbar.numberOfSteps = (int)((content.sizeDelta.y - height) / mapSelectButtonPrototype.GetComponent<RectTransform>().sizeDelta.y + 1);
        }

        /// <summary>
        /// Keeps the current game mode if the chosen scene supports it, otherwise uses the scene's
        /// first supported mode; if the scene lists no modes, nothing is sent.
        /// </summary>
        public void SelectMap(MapSelectButton mapButton)
        {
            if (NetworkClient.Instance != null)
            {
                if (mapButton.Scene.IsGameModeAvailable(NetworkClient.Instance.CurrentGameMode))
                    RNetworkServer.SetScene(mapButton.Scene, NetworkClient.Instance.CurrentGameMode);
                else
                if (mapButton.Scene.AvailableGameModes.Length > 0)
                    RNetworkServer.SetScene(mapButton.Scene, mapButton.Scene.AvailableGameModes[0]);
            }
        }

        /// <summary>
        /// Moves one entry down from the current scene and stays on the last entry at the end, with
        /// no wrap-around. If the current scene is not listed, the first entry is requested
        /// instead.
        /// </summary>
        public void SelectNextMap()
        {
            if (NetworkClient.Instance != null)
            {
                for (int i = 0; i < maps.Count; i++)
                {
                    if (SceneInfo.IsSame(maps[i].Scene, NetworkClient.Instance.CurrentScene))
                    {
                        SelectMap(i < maps.Count - 1 ? maps[i + 1] : maps[i]);
                        return;
                    }
                }
            }
            if (maps.Count > 0)
                SelectMap(maps[0]);
        }

        /// <summary>
        /// Mirror of SelectNextMap: moves one entry up and stays on the first entry at the top.
        /// </summary>
        public void SelectPreviousMap()
        {
            if (NetworkClient.Instance != null)
            {
                for (int i = 0; i < maps.Count; i++)
                {
                    if (SceneInfo.IsSame(maps[i].Scene, NetworkClient.Instance.CurrentScene))
                    {
                        SelectMap(i > 0 ? maps[i - 1] : maps[i]);
                        return;
                    }
                }
            }
            if (maps.Count > 0)
                SelectMap(maps[0]);
        }

        /// <summary>
        /// Returns a new list of the listed scenes in display order; later rebuilds do not change
        /// it.
        /// </summary>
        public List<SceneInfo> GetMaps()
        {
            return maps.Select(m => m.Scene).ToList();
        }
    }
}
