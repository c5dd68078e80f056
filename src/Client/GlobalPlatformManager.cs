/*
 * Static front for platform services: lobbies, stats, achievements, persona name and DLC purchase.
 * Nearly every member forwards to one PlatformManager, which the static constructor fixes as a
 * NullPlatformManager. As a component it drives that instance's Start and Update, adds one played
 * minute every minute, and stores stats when a level loads. AddStat links stats to achievements:
 * it reads, increments and writes a stat, then awards each threshold in AchievementRequirements
 * that the new value reaches.
 */
using System;
using System.Collections.Generic;
using Seltalia.Internal.Client;
using Seltalia.Shared;
using UnityEngine;
using Debug = UnityEngine.Debug;
using System.Diagnostics;

namespace Seltalia.Client
{
    [RPCClientClass]
    public class GlobalPlatformManager : EvilBehaviour, IEvilUpdate
    {
        /// <summary>
        /// Per stat, ascending thresholds and the achievement each one unlocks. AddStat awards
        /// every entry whose threshold the new value reaches, so one large increase can award
        /// several at once. For example, gold going from 5000 to 150000 awards both the 10000 and
        /// the 100000 entries.
        /// </summary>
        public static readonly Dictionary<SteamStat, Pair<float, SteamAchievement>[]> AchievementRequirements = new Dictionary<SteamStat, Pair<float, SteamAchievement>[]>
        {
            {SteamStat.STAT_goldinbank, new[]
                                        {
                                            Pair.Create(10000f, SteamAchievement.ACH_goldcollector_10000),
                                            Pair.Create(100000f, SteamAchievement.ACH_goldcollector_100000),
                                            Pair.Create(1000000f, SteamAchievement.ACH_goldcollector_1000000)
                                        }},
            {SteamStat.STAT_manainbank, new[]
                                        {
                                            Pair.Create(2500f, SteamAchievement.ACH_manacollector_2500),
                                            Pair.Create(25000f, SteamAchievement.ACH_manacollector_25000),
                                            Pair.Create(250000f, SteamAchievement.ACH_manacollector_250000)
                                        }},
            {SteamStat.STAT_minutesplayed, new[]
                                        {
                                            Pair.Create(1500f, SteamAchievement.ACH_longerthanexpected),
                                        }},
        };

        /// <summary>
        /// Achievements already awarded by this process. HashSet.Add returns false for one already
        /// present, which stops a threshold from being awarded again on later AddStat calls.
        /// </summary>
        private static readonly HashSet<SteamAchievement> UnlockedAchievements = new HashSet<SteamAchievement>();

        private static readonly PlatformManager Instance;
        private float nextMinutePlayed;

        /// <summary>
        /// Runs once before first use, so every static member forwards to this one
        /// NullPlatformManager instance.
        /// </summary>
        static GlobalPlatformManager()
        {
            Instance = new NullPlatformManager();
        }

        /// <summary>
        /// Ordered from least to most capable. AddStat compares with &lt;, so only StatsAvailable
        /// lets stats change.
        /// </summary>
        public enum Availability
        {
            None,
            Initialized,
            Authenticated,
            StatsAvailable,
        }

        public static Availability CurrentAvailability { get { return Instance.CurrentAvailability; } }

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
        }

        protected override void OnEvilDisable()
        {
            base.OnEvilDisable();
            // With config loaded, the instance is told to disable. Otherwise the reload handler is
            // removed so it cannot enable the instance afterwards.
            if (Config.IsConfigLoaded)
                Instance.Disable();
            else
                Seltalia.Shared.Config.OnAfterConfigReloadClient -= OnAfterConfigReload;
        }

        private static void OnAfterConfigReload()
        {
            // Unsubscribes itself first so a later config reload does not enable the instance a
            // second time.
            Seltalia.Shared.Config.OnAfterConfigReloadClient -= OnAfterConfigReload;
            Info("Enabling PlatformManager instance of type {0}.", Instance.GetType().Name);
            Instance.Enable();
        }

        protected override void EvilStart()
        {
            base.EvilStart();
            Instance.Start();
        }

        /// <summary>
        /// Forwards the frame to the instance, then counts play time. The first pass only schedules
        /// the next tick 60 unscaled seconds ahead, and each later pass beyond that time adds one
        /// minute. For example, a first frame at 0.5 s schedules 60.5, and a frame at 60.6 adds 1
        /// and schedules 120.6.
        /// </summary>
        public void EvilUpdate()
        {
            Instance.Update();

            if(Time.unscaledTime > nextMinutePlayed)
            {
                try
                {
                    if(nextMinutePlayed > 0f)
                    {
                        AddStat(SteamStat.STAT_minutesplayed, 1f);
                    }

                    nextMinutePlayed = Time.unscaledTime + 60f;
                }
                catch(Exception ex)
                {
                    Warn("Failed updating playtime stat, disabling! {0}", ex);
                    // Pushing the next tick to infinity makes the time check fail on every later
                    // frame, so a throwing stat call is never retried.
                    nextMinutePlayed = float.PositiveInfinity;
                }
            }
        }

        /// <summary>
        /// Writes stat changes out whenever a level loads.
        /// </summary>
        private void OnLevelWasLoaded(int level)
        {
            StoreStats();
        }

        public static bool CreateLobby()
        {
            return Instance.CreateLobby();
        }

        public static bool LeaveLobby()
        {
            return Instance.LeaveLobby();
        }

        public static bool CanInviteFriend()
        {
            return Instance.CanInviteFriend();
        }

        public static bool InviteFriend()
        {
            return Instance.InviteFriend();
        }

        public static bool GetStat(SteamStat stat, out float value)
        {
            return Instance.GetStat(stat, out value);
        }

        public static void SetStat(SteamStat stat, float value)
        {
            Instance.SetStat(stat, value);
        }

        /// <summary>
        /// Requires StatsAvailable. If the read fails, nothing is written and no achievement is
        /// checked.
        /// </summary>
        [RPCTarget(true)]
        public static void AddStat(SteamStat stat, float amount)
        {
            if(CurrentAvailability < Availability.StatsAvailable)
                return;

            Info("AddStat({0}, {1})", stat, amount);
            float value;
            if(GetStat(stat, out value))
            {
                var newValue = value + amount;
                SetStat(stat, newValue);
                Info("GetStat({0}, {1}) -> SetStat({0}, {2})", stat, value, newValue);

                Pair<float, SteamAchievement>[] requirements;
                if(AchievementRequirements.TryGetValue(stat, out requirements))
                    for(int i = 0; i < requirements.Length; i++)
                    {
                        var requirement = requirements[i];
                        // The threshold test comes first, so Add only marks achievements that were
                        // actually reached. Stats are stored after each award.
                        if(newValue >= requirement.First && UnlockedAchievements.Add(requirement.Second))
                        {
                            SetAchievement(requirement.Second);
                            Instance.StoreStats();
                        }
                    }
            }
        }

        [RPCTarget(true)]
        public static void SetAchievement(SteamAchievement achievement)
        {
            Assert(achievement != SteamAchievement.Invalid, "Cannot award SteamAchievement.Invalid!");
            Instance.SetAchievement(achievement);
        }

        public static void StoreStats()
        {
            Instance.StoreStats();
        }

        /// <summary>
        /// Conditional attribute: calls compile away unless NOT_GOLDMASTER is defined where they
        /// are made.
        /// </summary>
        [Conditional("NOT_GOLDMASTER")]
        public static void ResetStats()
        {
            Instance.ResetStats();
        }

        public static string GetPersonaName()
        {
            return Instance.GetPersonaName();
        }

        internal static void RefreshDlc()
        {
            Instance.RefreshDlc();
        }

        public static bool IsPurchaseImmediate { get { return Instance.IsPurchaseImmediate; } }
        public static bool CanRestoreTransactions { get { return Instance.CanRestoreTransactions; } }


        public static void Purchase(GlobalDlcManager.Dlc dlc)
        {
            Instance.Purchase(dlc);
        }

        public static void RestoreTransactions()
        {
            Instance.RestoreTransactions();
        }
    }

    /// <summary>
    /// Availability stays at Initialized, so AddStat never changes stats here. DLC ownership comes
    /// from FileBasedDlcCheck.
    /// </summary>
    class QuatetroPlatformManager : NullPlatformManager
    {
        internal override GlobalPlatformManager.Availability CurrentAvailability { get { return GlobalPlatformManager.Availability.Initialized; } }

        internal override void Enable()
        {
            RefreshDlc();
        }

        internal override void Purchase(GlobalDlcManager.Dlc dlc)
        {
            // A DLC that is not purchasable does nothing; otherwise its link opens through
            // Application.OpenURL.
            if(!dlc.IsPurchasable)
                return;

            Application.OpenURL(dlc.QuatetroStoreLink);
        }

        /// <summary>
        /// Overwrites IsOwned on every DLC, so a DLC whose file is gone from the list is cleared
        /// too.
        /// </summary>
        internal override void RefreshDlc()
        {
            foreach(var dlc in GlobalDlcManager.Dlcs)
            {
                dlc.IsOwned = FileBasedDlcCheck.DlcFileExists(dlc);
            }
        }
    }
}
