/*
 * Copies the persisted per-instance settings into static fields on every creation, new or loaded,
 * so CombatTest can read them without looking up this component. The last instance created wins;
 * until then, AllowActiveSkills is true and the other two are false.
 */
using UnityEngine;
namespace Seltalia.Server
{
    public class CombatTestGlobalSettings : IComponent, IComponentCreationCallback
    {
        [Persist]
        bool allowActiveSkills;
        public static bool AllowActiveSkills = true;

        [Persist]
        bool showResultStatsAfterEachFight;

        /// <summary>
        /// The instance default is true, but the static stays false until OnEndCreate runs.
        /// </summary>
        [Persist][Description("If true, there will be no crits but the damage is increased by the critical hit chance")]
        bool convertCritIntoDps = true;


        public static bool ConvertCritIntoDps;

        public static bool ShowResultStatsAfterEachFight;

      	public Entity Entity { get; private set; }

        public void OnEndCreate(bool isNewCreated)
        {
            AllowActiveSkills = allowActiveSkills;
            ConvertCritIntoDps = convertCritIntoDps;
            ShowResultStatsAfterEachFight = showResultStatsAfterEachFight;

        }
    }
}
