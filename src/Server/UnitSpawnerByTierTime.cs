/*
 * Picks which entity templates a unit spawner produces, based on the enemy human player's tier and
 * on the time since that player reached it. The tier selects a SpawnTier entry, the possibly
 * scaled time selects a bracket, and that bracket's weighted groups pick one template list at
 * random. When a player has reached a higher tier sooner than expected, the tier and time are
 * mapped back onto earlier tiers so that spawns ramp up gradually. Difficulties other than Normal
 * multiply the time and then append extra templates through AddAdditionalSpawn, which works on a
 * copy of the chosen list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaliaAsync.Evil;
using Seltalia.Shared;

namespace Seltalia.Server
{
    [EvilRequireComponent(typeof(UnitSpawner))]
    public class UnitSpawnerByTierTime : UnitSpawnerSelection
    {
        [ExpectedSceneChanged]
        [PersistAttribute]
        [Description("Available brackets. parameter -> weighted spawn groups -> spawn templates. The bracket with the smallest matching parameter will be used.")]
        [AllowInplace(typeof(SpawnTier))]
        SpawnTier[] TierSpawns = new SpawnTier[3];

        public struct SpawnTier
        {
            [PersistAttribute]
            [AllowInplace(typeof(SpawnBracket))]
            [Description("Available brackets. parameter -> weighted spawn groups -> spawn templates. The bracket with the smallest matching parameter will be used.")]
            public List<SpawnBracket> Brackets;
        }

        public struct SpawnBracket
        {
            [PersistAttribute]
            [Description("The minimum parameter value needed to activate this bracket.")]
            public int Parameter;

            [PersistAttribute]
            [AllowInplace(typeof(SpawnGroup))]
            public List<SpawnGroup> Spawns;

            /// <summary>
            /// Weighted randomizer over the groups' Spawns lists, filled in GetSpawnTemplates from
            /// each group's Probability and excluded from serialization.
            /// </summary>
            [NonSerialized]
            [HiddenCompletely]
            public ProbabilityRandomizer<List<EntityTemplate>> probabilities;
        }

        public struct SpawnGroup
        {
            /// <summary>
            /// Weight of this group relative to the other groups in the same bracket, passed to
            /// ProbabilityRandomizer.Add.
            /// </summary>
            [PersistAttribute]
            public int Probability;

            [PersistAttribute]
            [AllowInplace(typeof(EntityTemplate))]
            [NoAllowAbstract]
            public List<EntityTemplate> Spawns;
        }

        protected override List<EntityTemplate> GetSpawnTemplates()
        {
            var enemyPlayer = Entity.Cmp<UnitSpawner>().EnemyPlayer;
            Assert(enemyPlayer.IsHuman(), "UnitSpawner's EnemyPlayer must be a human if you want to use a UnitSpawnerByTierTime");
            var playerStats = ManagerComponent<PlayerStats>.GetInstance(enemyPlayer, false);
            Assert(playerStats != null, "An enemy needs playerstats to get his dungeon level and time spent in tier");

            // Without stats the spawner falls back to tier 1 and an upgrade time of zero.
            int tier = MathEx.Clamp(playerStats == null ? 1 : playerStats.Tier, 1, 3);
            float tierUpgradeTime = playerStats == null ? 0 : playerStats.TierUpgradeTime;
            // Time spent in the current tier, e.g. AI.Time 900 with an upgrade at 600 gives 300.
            float parameter = AI.Time - tierUpgradeTime;
            // only for the first time a player reaches a tier we start again at the beginning of this difficulty
            if (tier > 1 && tierUpgradeTime == 0)
            {
                // Expected arrival time is 1200 for each tier below the current one, so tier 3
                // expects 2400; the remap runs only while AI.Time is still below that.
                var expectedTime = (tier - 1) * 1200;
                float time = AI.Time;
                if (time < expectedTime)
                {
                    //adjust parameter to previous tier
                    var percent = time / expectedTime;
                    // Raising the elapsed fraction to 0.85 lifts it, e.g. 0.5 becomes about 0.555,
                    // so the remapped time lands a little later than a linear share.
                    percent = (float)Math.Pow(percent, 0.85);

                    var estimatedTime = new float[(tier - 1)];
                    var totalStayTime = time;
                    //we add the max time spawntier-1 for adjustment. This should mirror the intent that each spawn tier will take around 20 minutes to play once, fast players still have a chance to enjoy the harder tiers.
                    for (int i = 0; i < (tier - 1); i++)
                    {
                        // The span of an earlier tier is its highest bracket Parameter plus 360,
                        // e.g. a highest bracket of 900 gives 1260.
                        estimatedTime[i] = TierSpawns[i].Brackets.Max(b => b.Parameter) + 360;
                        totalStayTime += estimatedTime[i];
                    }
                    // Worked example: tier 3 at time 1200 with two spans of 1260 gives
                    // totalStayTime 3720, percent about 0.555, and a desired time of about 2065.
                    float desiredAdjustedTime = totalStayTime * percent;
                    int adjustedTier = 1;
                    // Whole spans are subtracted while the remainder exceeds the current span:
                    // 2065 is above 1260, so it drops to about 805 at tier 2, where 805 is not
                    // above 1260 and the loop stops. The loop never goes past the real tier.
                    for (; adjustedTier < tier && desiredAdjustedTime > estimatedTime[adjustedTier - 1]; desiredAdjustedTime -= estimatedTime[adjustedTier - 1], adjustedTier++)
                    {
                    }
                    Assert(adjustedTier > 0 && adjustedTier <= tier, "Unit spawner consistency error: Current tier {0}, difficulty adjusted tier {1}", tier, adjustedTier);
                    Assert(desiredAdjustedTime >= 0 && (adjustedTier < tier || desiredAdjustedTime <= time), "Unit spawner consistency error: Current tier {0}, difficulty adjusted tier {1}, current time {2}, difficulty adjusted time {3}", tier, adjustedTier, time, desiredAdjustedTime);

                    tier = adjustedTier;
                    parameter = desiredAdjustedTime;
                }
            }

            var gameSettings = ServerUtils.CurrentGameSettings;
            // Hard scales the time by 1.25, VeryHard by 1.5 and Impossible by 2, so later brackets
            // are reached sooner; a time of 400 on VeryHard reads as 600. Any other non-Normal
            // value only logs an error.
            if (gameSettings.Difficulty != Difficulty.Normal)
            {
                switch (gameSettings.Difficulty)
                {
                    case Difficulty.Impossible:
                        parameter *= 2f;
                        break;
                    case Difficulty.VeryHard:
                        parameter *= 1.5f;
                        break;
                    case Difficulty.Hard:
                        parameter *= 1.25f;
                        break;
                    default:
                        Error("Unexpected difficulty setting {0}", ServerUtils.CurrentGameSettings.Difficulty);
                        break;
                }
            }

            // A tier beyond the configured array spawns nothing.
            if (TierSpawns.Length < tier)
            {
                Fail("UnitSpawnerByTierTime doesn't have anything defined for tier {0}", tier);
                return new List<EntityTemplate>();
            }
            var brackets = TierSpawns[tier - 1];
            // Takes the bracket with the largest Parameter that is at or below the time. If none
            // qualifies, FirstOrDefault returns a default struct whose null Spawns is caught next.
            var bracket = brackets.Brackets.Where(b => b.Parameter <= parameter).OrderByDescending(b => b.Parameter).FirstOrDefault();
            if (bracket.Spawns == null || bracket.Spawns.Count == 0)
            {
                return new List<EntityTemplate>();
            }

            if (bracket.probabilities == null)
            {
                bracket.probabilities = new ProbabilityRandomizer<List<EntityTemplate>>();
                foreach (var spawnGroup in bracket.Spawns)
                {
                    bracket.probabilities.Add(spawnGroup.Probability, spawnGroup.Spawns);
                }
            }

            var result = bracket.probabilities.Next();
            if (ServerUtils.CurrentGameSettings.Difficulty != Difficulty.Normal)
            {
                // Extras are appended to a copy, so the list stored in the group configuration
                // stays unchanged.
                result = new List<EntityTemplate>(result);
                switch (ServerUtils.CurrentGameSettings.Difficulty)
                {
                    case Difficulty.Impossible:
                        AddAdditionalSpawn(result, 2, 1, 0);
                        break;
                    case Difficulty.VeryHard:
                        // In tier 1 VeryHard adds a median spawn once the already scaled time is
                        // above 600, otherwise a minimum spawn; the -1 adds nothing. In higher
                        // tiers it adds a maximum and a minimum spawn. Impossible adds a maximum,
                        // a median and a minimum spawn. Hard adds a minimum spawn in tier 1, a
                        // median in tier 2 and a maximum in tier 3.
                        AddAdditionalSpawn(result, tier <= 1 ? parameter > 600 ? 1 : 0 : 2, tier <= 1 ? -1 : 0);
                        break;
                    case Difficulty.Hard:
                        AddAdditionalSpawn(result, tier - 1);
                        break;
                    default:
                        Error("Unexpected difficulty setting {0}", ServerUtils.CurrentGameSettings.Difficulty);
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Each parameter picks 0 for the minimum, 1 for the median or 2 for the maximum
        /// RaidSpawnToughness across the list, and appends a random template with exactly that
        /// value. Templates without FightActivity rate 0. An empty or null list gets nothing.
        /// </summary>
        void AddAdditionalSpawn(List<EntityTemplate> list, params int[] ps)
        {
            if (list == null || list.Count == 0)
            {
                return;
            }
            var spawnRatings = list.Select((item, index) =>
            {
                var fightActivityTemplate = item.Cmp<FightActivity>();
                return new { Item = item, Index = index, 
                    Value = fightActivityTemplate == null ? 0f : fightActivityTemplate.GetDefaultValue<float>("RaidSpawnToughness")
                };
            });
            var sortedSpawnRatings = spawnRatings.OrderBy(x => x.Value).ToArray();
            var values = new[]
            {
                sortedSpawnRatings.First().Value, //min
                sortedSpawnRatings.ElementAt(list.Count / 2).Value, //median
                sortedSpawnRatings.Last().Value, //max
            };
            foreach (var p in ps)
            {
                if (p < 0)
                {
                    continue;
                }
                if (p > 2)
                {
                    Fail("shouldn't be getting a parameter {0}", p);
                    continue;
                }
                // The compared values come from the same sorted array, so at least one item always
                // matches; ties are broken at random.
                list.Add(RandomUtil.RandomItem(sortedSpawnRatings.Where(x => x.Value == values[p]).Select(x => x.Item)));
            }
        }
    }
}
