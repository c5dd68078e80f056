/*
 * Holds the option lists that game settings menus offer and maps between stored values, list
 * indices and localized labels for each of them. A single scene instance is reached through the
 * static Instance property, which finds it lazily; enabling the component registers it and
 * disabling it clears the reference again. Victory point lookups switch on the current game mode
 * reported by NetworkClient and fall back to 0 when no client exists or the mode has no list.
 * Lookups that miss return a fallback index or value instead of throwing.
 */
using System;

using UnityEngine;

using Seltalia.Internal.Client;
using Seltalia.Shared;
using static Seltalia.Shared.Config;

using Seltalia.Client;

namespace Seltalia.Client
{
    public class MetaGameSettings : EvilBehaviour
    {
        /// <summary>
        /// Shared reference read by Instance and set and cleared by the enable and disable
        /// handlers, whose asserts allow only one live component.
        /// </summary>
        private static MetaGameSettings instance;

        /// <summary>
        /// Each label array gets one slot per name in its enum, so adding an enum member adds a
        /// slot; the inspector supplies the actual entries.
        /// </summary>
        [SerializeField]
        public LocaSerializable[] VSyncSettings = new LocaSerializable[Enum.GetNames(typeof(VSync)).Length];
        [SerializeField]
        public LocaSerializable[] QualitySettings = new LocaSerializable[Enum.GetNames(typeof(QualityPreset)).Length];
        [SerializeField]
        public LocaSerializable[] AntiAliasingSettings = new LocaSerializable[Enum.GetNames(typeof(AntiAliasing)).Length];
        [SerializeField]
        public LocaSerializable[] FilteringSettings = new LocaSerializable[Enum.GetNames(typeof(Filtering)).Length];
        [SerializeField]
        public LocaSerializable[] ShadowsSettings = new LocaSerializable[Enum.GetNames(typeof(Shadows)).Length];
        [SerializeField]
        public LocaSerializable[] BloomSettings = new LocaSerializable[Enum.GetNames(typeof(Glow)).Length];
        [SerializeField]
        public LocaSerializable[] SSAOSettings = new LocaSerializable[Enum.GetNames(typeof(SSAO)).Length];
        [SerializeField]
        public LocaSerializable[] TexturesSettings = new LocaSerializable[Enum.GetNames(typeof(Textures)).Length];
        [SerializeField]
        public LocaSerializable[] EffectsSettings = new LocaSerializable[Enum.GetNames(typeof(Effects)).Length];

        /// <summary>
        /// Not serialized, so these four values always come from code and any scene data for the
        /// field is ignored.
        /// </summary>
        [NonSerialized]
        public float[] AutoSaveIntervals = new float[] { 0.0f, 900.0f, 1800.0f, 3600.0f };

        /// <summary>
        /// Victory point choices per game mode, filled in the inspector; they start empty, and
        /// while empty every lookup for that mode returns 0.
        /// </summary>
        [SerializeField]
        private int[] DominationVictoryPointsOptions = new int[] { };
        [SerializeField]
        private int[] KOTHVictoryPointsOptions = new int[] { };
        [SerializeField]
        private int[] TeamDominationVictoryPointsOptions = new int[] { };

        /// <summary>
        /// Gold choices pairing a numeric value with its label; see StartGoldIndex for where an
        /// unmatched value lands.
        /// </summary>
        [SerializeField]
        private StartGoldOption[] StartGoldOptions = new StartGoldOption[] { };

        /// <summary>
        /// Sized by the count of Difficulty values, one label each; the helpers below treat an
        /// index and the enum value as the same number.
        /// </summary>
        [SerializeField]
        private LocaSerializable[] Difficulties = new LocaSerializable[Enum.GetValues(typeof(Difficulty)).Length];

        /// <summary>
        /// Falls back to a scene search when the cached reference is null, for example when read
        /// before the component's enable handler has run; the assert reports a scene without one,
        /// but null is still returned.
        /// </summary>
        public static MetaGameSettings Instance
        {
            get
            {
                if (MetaGameSettings.instance == null)
                {
                    MetaGameSettings.instance = UnityEngine.Object.FindObjectOfType<MetaGameSettings>();
                }
                LoggingBase<UnityEngine.Object>.Assert(MetaGameSettings.instance != null, "You have no MetaGameSettings in your scene!");
                return MetaGameSettings.instance;
            }
        }

        /// <summary>
        /// Picks the first interval at least as large as value, rounding up to the next option:
        /// 1000 skips 0 and 900 and returns 2 for 1800. A value above every entry, such as 5000,
        /// gets index 0.
        /// </summary>
        public int GetAutoSaveIntervalsIndex(float value)
        {
            for (int i = 0; i < AutoSaveIntervals.Length; i++)
            {
                if (AutoSaveIntervals[i] >= value)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Exact match only; a value missing from the list, or an empty list, gives index 0, the
        /// same result as a match in the first slot.
        /// </summary>
        public int DominationVictoryPointsIndex(int value)
        {
            for (int i = 0; i < this.DominationVictoryPointsOptions.Length; i++)
            {
                if (this.DominationVictoryPointsOptions[i] == value)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Same exact-match rule as the domination search, applied to the hill list.
        /// </summary>
        public int KOTHVictoryPointsIndex(int value)
        {
            for (int i = 0; i < this.KOTHVictoryPointsOptions.Length; i++)
            {
                if (this.KOTHVictoryPointsOptions[i] == value)
                {
                    return i;
                }
            }
            return 0;
        }

        public int TeamDominationVictoryPointsIndex(int value)
        {
            for (int i = 0; i < this.TeamDominationVictoryPointsOptions.Length; i++)
            {
                if (this.TeamDominationVictoryPointsOptions[i] == value)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Counts the list for the current mode; with no network client or any other game mode the
        /// count is 0, so there are no choices to offer.
        /// </summary>
        public int GetVictoryPointsOptionsLength()
        {
            if (NetworkClient.Instance != null)
            {
                switch (NetworkClient.Instance.CurrentGameMode)
                {
                    case GameMode.Domination: return DominationVictoryPointsOptions.Length;
                    case GameMode.KingOfTheHill: return KOTHVictoryPointsOptions.Length;
                    case GameMode.TeamDomination: return TeamDominationVictoryPointsOptions.Length;
                }
            }
            return 0;
        }

        /// <summary>
        /// Out-of-range indices, negative ones included, and unsupported modes yield 0 instead of
        /// throwing.
        /// </summary>
        public int GetVictoryPoints(int index)
        {
            if (NetworkClient.Instance != null)
            {
                switch (NetworkClient.Instance.CurrentGameMode)
                {
                    case GameMode.Domination:
                        return (0 <= index && index < DominationVictoryPointsOptions.Length) ? DominationVictoryPointsOptions[index] : 0;
                    case GameMode.KingOfTheHill:
                        return (0 <= index && index < KOTHVictoryPointsOptions.Length) ? KOTHVictoryPointsOptions[index] : 0;
                    case GameMode.TeamDomination:
                        return (0 <= index && index < TeamDominationVictoryPointsOptions.Length) ? TeamDominationVictoryPointsOptions[index] : 0;
                }
            }
            return 0;
        }

        /// <summary>
        /// Dispatches to the per-mode index search, so the result only fits the list of the mode
        /// that is active at the time of the call.
        /// </summary>
        public int GetVictoryPointsIndex(int value)
        {
            if (NetworkClient.Instance != null)
            {
                switch(NetworkClient.Instance.CurrentGameMode)
                {
                    case GameMode.Domination:
                        return DominationVictoryPointsIndex(value);
                    case GameMode.KingOfTheHill:
                        return KOTHVictoryPointsIndex(value);
                    case GameMode.TeamDomination:
                        return TeamDominationVictoryPointsIndex(value);
                }
            }
            return 0;
        }

        /// <summary>
        /// An unmatched value selects the middle option, for instance index 2 of five options or 1
        /// of three; with no options it returns 0.
        /// </summary>
        public int StartGoldIndex(int value)
        {
            for (int i = 0; i < this.StartGoldOptions.Length; i++)
            {
                if (this.StartGoldOptions[i].Value == value)
                {
                    return i;
                }
            }
            return this.StartGoldOptions.Length / 2;
        }

        public int GetStartGoldOptionsLength()
        {
            return StartGoldOptions.Length;
        }

        public int GetStartGoldOptionValue(int index)
        {
            return (0 <= index && index < StartGoldOptions.Length) ? StartGoldOptions[index].Value : 0;
        }

        /// <summary>
        /// An invalid index yields a new default label object instead of null.
        /// </summary>
        public LocaSerializable GetStartGoldOptionLoca(int index)
        {
            return (0 <= index && index < StartGoldOptions.Length) ? StartGoldOptions[index].LocaEntry : new LocaSerializable();
        }

        /// <summary>
        /// Index and enum value are the same integer, with no range check in either direction.
        /// </summary>
        public int DifficultiesIndex(Difficulty value)
        {
            return (int) value;
        }

        /// <summary>
        /// Counts the serialized label array, which can differ from the number of Difficulty values
        /// if the inspector resized it.
        /// </summary>
        public int GetDifficultiesLength()
        {
            return Difficulties.Length;
        }

        public Difficulty GetDifficultiesValue(int index)
        {
            return (Difficulty) index;
        }

        public LocaSerializable GetDifficultiesLoca(int index)
        {
            return (0 <= index && index < Difficulties.Length) ? Difficulties[index] : new LocaSerializable();
        }

        /// <summary>
        /// Claims the shared reference after asserting that no other component holds it, then
        /// subscribes to client config reloads and runs the handler once right away.
        /// </summary>
        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            LoggingBase<UnityEngine.Object>.Assert(this, MetaGameSettings.instance == this || MetaGameSettings.instance == null, "There is already another MetaGameSettings instance. Only one is allowed!");
            MetaGameSettings.instance = this;
            Config.OnAfterConfigReloadClient += OnAfterConfigReload;
            OnAfterConfigReload();

        }

        /// <summary>
        /// Asserts that this component is the registered one before clearing the reference and
        /// unsubscribing, so a later Instance read searches the scene again.
        /// </summary>
        protected override void OnEvilDisable()
        {
            base.OnEvilDisable();
            LoggingBase<UnityEngine.Object>.Assert(this, MetaGameSettings.instance == this, "There has been another MetaGameSettings instance. Only one is allowed!");
            MetaGameSettings.instance = null;
            Config.OnAfterConfigReloadClient -= OnAfterConfigReload;
        }

        /// <summary>
        /// Runs on enable and after each client config reload; it exits immediately when the
        /// application is not playing.
        /// </summary>
        private void OnAfterConfigReload()
        {
            if (!Application.isPlaying)
            {
                return;
            }
        }

        /// <summary>
        /// Serializable so that inspector-edited option lists keep both the value and its label.
        /// </summary>
        [Serializable]
        public struct StartGoldOption
        {
            public int Value;
            public LocaSerializable LocaEntry;
        }
    }
}
