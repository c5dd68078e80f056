using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
    /// <summary>
    /// Visualizes the change in level.
    /// </summary>
    class LevelUpEffect : MonoBehaviour
    {
        /// <summary>
        /// The particle system played upon level up - PREFAB.
        /// </summary>
        public GameObject combatLevelUpEffect;
        public GameObject productionLevelUpEffect;

        bool started;

        void Start()
        {
            started = true;
        }

        #region SynchAttributes
        /// <summary>
        /// Both handlers use the same sync id, so one synced value triggers both effects.
        /// </summary>
        [SynchFrom(38946, false)]
        void OnLevelUpCombat(int level)
        {
            if (level > 0) // don't animate downwards
                Play(level, combatLevelUpEffect);
        }

        [SynchFrom(38946, false)]
        void OnLevelUpProduction(int level)
        {
            if (level > 0) // don't animate downwards
                Play(level, productionLevelUpEffect);
        }
        #endregion

        void Play(int level, GameObject effect)
        {
            // Syncs arriving before Start happen during world loading and are not animated.
            if (!started) // don't show upon world loading
                return;

            if (effect == null)
                return;

            Globals.EffectPool.Claim(effect, EffectPool.Placement.AttachedLS(this.transform));
        }
    }
}
