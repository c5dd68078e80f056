/*
 * Shows and edits the lobby's game settings: endless mode, fast game, starting gold, starting
 * dungeon tier, victory points and difficulty. ShowGameSettings pulls the server's current
 * settings into gameSettings and aligns the controls with them. The Set* methods, meant for the
 * controls' change events, alter gameSettings only for the hosting player and mark it dirty.
 * EvilUpdate then sends the whole settings object to the server at most once per update. Most
 * sliders hold option indices that MetaGameSettings maps to values and localized labels. Controls
 * are locked for non-hosts and in save-game scenes.
 */
using System;

using Seltalia.Internal.Client;
using Seltalia.Shared;

using UnityEngine;
using UnityEngine.UI;

using LocaManager = Seltalia.Internal.Client.LocaManager;

namespace Seltalia.Client
{
    public class MapSettingsPanel : EvilBehaviour, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate
    {
        [SerializeField] private Toggle endlessGame;
        [SerializeField] private Toggle fastGame;
        [SerializeField] private Slider startResourcesSlider;
        /// <summary>
        /// The value labels are stored as plain objects and written only through the wrapper
        /// properties declared below.
        /// </summary>
        [SerializeField] private UnityEngine.Object startResourcesValue;
        [SerializeField] private Slider startingDungeonTierSlider;
        [SerializeField] private UnityEngine.Object startingDungeonTierValue;
        [SerializeField] private Slider victoryPointsSlider;
        [SerializeField] private UnityEngine.Object victoryPointsValue;
        /// <summary>
        /// Container for the victory-points row, hidden in the deathmatch modes.
        /// </summary>
        [SerializeField] private GameObject victoryPoints;
        [SerializeField] private Slider difficultySlider;
        [SerializeField] private UnityEngine.Object difficultyValue;

        /// <summary>
        /// Option tables used to map slider indices to values. Set on enable before Init, which
        /// reads their lengths.
        /// </summary>
        private MetaGameSettings metaSettings;
        /// <summary>
        /// Filled by ShowGameSettings; UpdateHostingPlayer and the Set* methods read it, so they
        /// expect it to have been loaded.
        /// </summary>
        private GameSettings gameSettings;

        /// <summary>
        /// Batches edits: several Set* changes within one frame lead to a single SetGameSettings
        /// call.
        /// </summary>
        private bool mapSettingsDirty;

        /// <summary>
        /// The flag is cleared before sending, so each batch of edits is sent once.
        /// </summary>
        void IEvilUpdate.EvilUpdate()
        {
            if (mapSettingsDirty)
            {
                mapSettingsDirty = false;
                RNetworkServer.SetGameSettings(gameSettings);
            }
        }

        /// <summary>
        /// Each access builds a new wrapper around the serialized label object.
        /// </summary>
        private UpgradeToTMPro _startResourcesValue { get { return new UpgradeToTMPro(startResourcesValue); } }
        private UpgradeToTMPro _startingDungeonTierValue { get { return new UpgradeToTMPro(startingDungeonTierValue); } }
        private UpgradeToTMPro _victoryPointsValue { get { return new UpgradeToTMPro(victoryPointsValue); } }
        private UpgradeToTMPro _difficultyValue { get { return new UpgradeToTMPro(difficultyValue); } }

        /// <summary>
        /// Order matters here: metaSettings must be set before Init reads option counts. Controls
        /// are locked if there is no local player, the player is not the host, or the current scene
        /// is a save game. ShowGameSettings then loads the values.
        /// </summary>
        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            metaSettings = MetaGameSettings.Instance;
            Init();

            if (NetworkClient.Instance != null)
            {
                // Host status can change when player slots change, so interactability is
                // re-evaluated on that event.
                NetworkClient.Instance.PlayerSlotsChanged += UpdateHostingPlayer;
                if (NetworkClient.Instance.LocalPlayer == null || !NetworkClient.Instance.LocalPlayer.IsHostingPlayer || NetworkClient.Instance.CurrentScene.IsSaveGame())
                {
                    if (endlessGame != null)
                        endlessGame.interactable = false;
                    if (fastGame != null)
                        fastGame.interactable = false;
                    if (startResourcesSlider != null)
                        startResourcesSlider.interactable = false;
                    if (startingDungeonTierSlider)
                        startingDungeonTierSlider.interactable = false;
                    if (victoryPointsSlider != null)
                        victoryPointsSlider.interactable = false;
                    if (difficultySlider != null)
                        difficultySlider.interactable = false;
                }
                NetworkClient.Instance.OnCurrentGameSettingsChanged += ShowGameSettings;
                NetworkClient.Instance.OnCurrentSceneChanged += SceneChanged;
            }

            ShowGameSettings();
        }

        protected override void OnEvilDisable()
        {
            if (NetworkClient.Instance != null)
            {
                NetworkClient.Instance.PlayerSlotsChanged -= UpdateHostingPlayer;
                NetworkClient.Instance.OnCurrentGameSettingsChanged -= ShowGameSettings;
                NetworkClient.Instance.OnCurrentSceneChanged -= SceneChanged;
            }
            base.OnEvilDisable();
        }

        /// <summary>
        /// Sets slider ranges. Index sliders run from 0 to the option count minus 1, e.g. 4
        /// difficulties give 0..3; the tier slider holds the tier itself, 1..3. wholeNumbers keeps
        /// values integral for the int conversions elsewhere.
        /// </summary>
        private void Init()
        {
            if (startResourcesSlider != null)
            {
                startResourcesSlider.minValue = 0;
                startResourcesSlider.maxValue = (metaSettings.GetStartGoldOptionsLength() - 1);
                startResourcesSlider.wholeNumbers = true;
            }
            if (startingDungeonTierSlider != null)
            {
                startingDungeonTierSlider.minValue = 1;
                startingDungeonTierSlider.maxValue = 3;
                startingDungeonTierSlider.wholeNumbers = true;
            }
            if (victoryPointsSlider != null)
            {
                victoryPointsSlider.minValue = 0;
                victoryPointsSlider.maxValue = (metaSettings.GetVictoryPointsOptionsLength() - 1);
                victoryPointsSlider.wholeNumbers = true;
            }
            if (difficultySlider != null)
            {
                difficultySlider.minValue = 0;
                difficultySlider.maxValue = (metaSettings.GetDifficultiesLength() - 1);
                difficultySlider.wholeNumbers = true;
            }
        }

        /// <summary>
        /// Re-applies the stored settings through the Set* methods, which refresh labels for the
        /// host and mark dirty only on a real difference, then unlocks the controls only for a host
        /// outside a save game.
        /// </summary>
        private void UpdateHostingPlayer()
        {
            bool isHost = NetworkClient.Instance != null && NetworkClient.Instance.LocalPlayer != null && NetworkClient.Instance.LocalPlayer.IsHostingPlayer && !NetworkClient.Instance.CurrentScene.IsSaveGame();
            if (endlessGame != null)
            {
                SetEndlessGame(gameSettings.EndlessMode);
                endlessGame.interactable = isHost;
            }
            if (fastGame != null)
            {
                SetFastGame(gameSettings.FastGame);
                fastGame.interactable = isHost;
            }
            if (startResourcesSlider != null)
            {
                SetStartResources(metaSettings.StartGoldIndex(gameSettings.StartGold));
                startResourcesSlider.interactable = isHost;
            }
            if (startingDungeonTierSlider)
            {
                SetStartingDungeonTier(gameSettings.StartingDungeonTier);
                startingDungeonTierSlider.interactable = isHost;
            }
            if (victoryPointsSlider != null)
            {
                SetVictoryPoints(metaSettings.GetVictoryPointsIndex(gameSettings.VictoryPoints));
                victoryPointsSlider.interactable = isHost;
            }
            if (difficultySlider != null)
            {
                SetDifficulty(metaSettings.DifficultiesIndex(gameSettings.Difficulty));
                difficultySlider.interactable = isHost;
            }
        }

        /// <summary>
        /// Recomputes slider ranges and locks every control when the new scene is a save game.
        /// Leaving a save game does not unlock anything here; that happens in UpdateHostingPlayer
        /// or on the next enable.
        /// </summary>
        private void SceneChanged()
        {
            Init();
            if (NetworkClient.Instance.CurrentScene.IsSaveGame())
            {
                if (endlessGame != null)
                    endlessGame.interactable = false;
                if (fastGame != null)
                    fastGame.interactable = false;
                if (startResourcesSlider != null)
                    startResourcesSlider.interactable = false;
                if (startingDungeonTierSlider)
                    startingDungeonTierSlider.interactable = false;
                if (victoryPointsSlider != null)
                    victoryPointsSlider.interactable = false;
                if (difficultySlider != null)
                    difficultySlider.interactable = false;
            }
        }

        /// <summary>
        /// Writing Toggle.isOn or Slider.value fires the control's change event, so each control is
        /// written only when it disagrees with the server. Sliders are compared in value space: the
        /// value at the slider's index is checked against the stored setting.
        /// </summary>
        private void ShowGameSettings()
        {
            if (NetworkClient.Instance == null)
                return;

            gameSettings = NetworkClient.Instance.CurrentGameSettings;
            if (endlessGame != null)
            {
                if (endlessGame.isOn != gameSettings.EndlessMode)
                    endlessGame.isOn = gameSettings.EndlessMode;
            }
            if (fastGame != null)
            {
                if (fastGame.isOn != gameSettings.FastGame)
                    fastGame.isOn = gameSettings.FastGame;
            }
            if (startResourcesSlider != null)
            {
                // Example: if the slider sits at index 2 and option 2's value equals StartGold,
                // nothing is written.
                if (metaSettings.GetStartGoldOptionValue((int)startResourcesSlider.value) != gameSettings.StartGold)
                {
                    startResourcesSlider.value = metaSettings.StartGoldIndex(gameSettings.StartGold);
                    if (startResourcesValue != null)
                        _startResourcesValue.s_text(LocaManager.Get(metaSettings.GetStartGoldOptionLoca(metaSettings.StartGoldIndex(gameSettings.StartGold))));
                }
            }
            if (startingDungeonTierSlider != null)
            {
                // Compared directly because this slider's value is the tier, not an index.
                if ((int)startingDungeonTierSlider.value != gameSettings.StartingDungeonTier)
                {
                    startingDungeonTierSlider.value = gameSettings.StartingDungeonTier;
                    if (startingDungeonTierValue != null)
                    {
                        // Clamps the stored tier into 1..3, but only when a label exists; the
                        // label shows the clamped tier.
                        gameSettings.StartingDungeonTier = MathEx.Clamp(gameSettings.StartingDungeonTier, 1, 3);
                        _startingDungeonTierValue.s_text(gameSettings.StartingDungeonTier.ToString());
                    }
                }
            }
            if (victoryPoints != null)
            {
                // Deathmatch and TeamDeathmatch hide the victory-points row, and its slider is not
                // synced while hidden.
                if (NetworkClient.Instance.CurrentGameMode == GameMode.Deathmatch || NetworkClient.Instance.CurrentGameMode == GameMode.TeamDeathmatch)
                {
                    victoryPoints.SetActive(false);
                }
                else
                {
                    victoryPoints.SetActive(true);
                    if (victoryPointsSlider != null)
                    {
                        if (metaSettings.GetVictoryPoints((int)victoryPointsSlider.value) != gameSettings.VictoryPoints)
                        {
                            victoryPointsSlider.value = metaSettings.GetVictoryPointsIndex(gameSettings.VictoryPoints);
                            if (victoryPointsValue != null)
                                _victoryPointsValue.s_text(gameSettings.VictoryPoints.ToString());
                        }
                    }
                }
            }
            if (difficultySlider != null)
            {
                if (metaSettings.GetDifficultiesValue((int)difficultySlider.value) != gameSettings.Difficulty)
                {
                    difficultySlider.value = metaSettings.DifficultiesIndex(gameSettings.Difficulty);
                    if (difficultyValue != null)
                        _difficultyValue.s_text(LocaManager.Get(metaSettings.GetDifficultiesLoca(metaSettings.DifficultiesIndex(gameSettings.Difficulty))));
                }
            }
        }

        /// <summary>
        /// Every setter follows the same pattern: act only for the hosting player, and mark dirty
        /// only when the value actually changes.
        /// </summary>
        public void SetEndlessGame(bool active)
        {
            if (NetworkClient.Instance != null && NetworkClient.Instance.LocalPlayer != null)
            {
                if (NetworkClient.Instance.LocalPlayer.IsHostingPlayer)
                {
                    if (gameSettings.EndlessMode != active)
                    {
                        gameSettings.EndlessMode = active;
                        mapSettingsDirty = true;
                    }
                }
            }
        }

        public void SetFastGame(bool active)
        {
            if (NetworkClient.Instance != null && NetworkClient.Instance.LocalPlayer != null)
            {
                if (NetworkClient.Instance.LocalPlayer.IsHostingPlayer)
                {
                    if (gameSettings.FastGame != active)
                    {
                        gameSettings.FastGame = active;
                        mapSettingsDirty = true;
                    }
                }
            }
        }

        /// <summary>
        /// Float overload for slider change events. Convert.ToInt32 rounds to the nearest integer,
        /// with halves going to even, so 2.5 becomes 2.
        /// </summary>
        public void SetStartResources(float index)
        {
            SetStartResources(Convert.ToInt32(index));
        }

        /// <summary>
        /// The index is expected within the 0..count-1 range that Init gives the slider. The label
        /// is refreshed even when the value is unchanged.
        /// </summary>
        public void SetStartResources(int index)
        {
            if (NetworkClient.Instance != null && NetworkClient.Instance.LocalPlayer != null)
            {
                if (NetworkClient.Instance.LocalPlayer.IsHostingPlayer)
                {
                    if (gameSettings.StartGold != metaSettings.GetStartGoldOptionValue(index))
                    {
                        gameSettings.StartGold = metaSettings.GetStartGoldOptionValue(index);
                        mapSettingsDirty = true;
                    }
                    if (startResourcesValue != null)
                        _startResourcesValue.s_text(LocaManager.Get(metaSettings.GetStartGoldOptionLoca(index)));
                }
            }
        }

        public void SetStartingDungeonTier(float index)
        {
            SetStartingDungeonTier(Convert.ToInt32(index));
        }

        public void SetStartingDungeonTier(int index)
        {
            // Clamped before the comparison, so 5 becomes 3 and 0 becomes 1.
            index = MathEx.Clamp(index, 1, 3);
            if (NetworkClient.Instance != null && NetworkClient.Instance.LocalPlayer != null)
            {
                if (NetworkClient.Instance.LocalPlayer.IsHostingPlayer)
                {
                    if (gameSettings.StartingDungeonTier != index)
                    {
                        gameSettings.StartingDungeonTier = index;
                        mapSettingsDirty = true;
                    }
                    if (startingDungeonTierValue != null)
                        _startingDungeonTierValue.s_text(index.ToString());
                }
            }
        }

        public void SetVictoryPoints(float index)
        {
            SetVictoryPoints(Convert.ToInt32(index));
        }

        public void SetVictoryPoints(int index)
        {
            if (NetworkClient.Instance != null && NetworkClient.Instance.LocalPlayer != null)
            {
                if (NetworkClient.Instance.LocalPlayer.IsHostingPlayer)
                {
                    if (gameSettings.VictoryPoints != metaSettings.GetVictoryPoints(index))
                    {
                        gameSettings.VictoryPoints = metaSettings.GetVictoryPoints(index);
                        mapSettingsDirty = true;
                    }
                    if (victoryPointsValue != null)
                        _victoryPointsValue.s_text(gameSettings.VictoryPoints.ToString());
                }
            }
        }

        public void SetDifficulty(float index)
        {
            SetDifficulty(Convert.ToInt32(index));
        }

        public void SetDifficulty(int index)
        {
            if (NetworkClient.Instance != null && NetworkClient.Instance.LocalPlayer != null)
            {
                if (NetworkClient.Instance.LocalPlayer.IsHostingPlayer)
                {
                    if (gameSettings.Difficulty != metaSettings.GetDifficultiesValue(index))
                    {
                        gameSettings.Difficulty = metaSettings.GetDifficultiesValue(index);
                        mapSettingsDirty = true;
                    }
                    if (difficultyValue != null)
                        _difficultyValue.s_text(LocaManager.Get(metaSettings.GetDifficultiesLoca(index)));
                }
            }
        }

        /// <summary>
        /// Routes the updater slot required by IEvilUpdateBase to the _Debug_Updater member.
        /// </summary>
        EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
        {
            get { return _Debug_Updater; }
            set { _Debug_Updater = value; }
        }
    }
}
