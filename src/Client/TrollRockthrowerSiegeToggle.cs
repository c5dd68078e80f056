/*
 * While the synchronized siege flag is set, keeps one pooled siege effect placed at the current
 * position with a random heading, and releases it to the pool once the flag clears.
 */
using UnityEngine;

namespace Seltalia.Client
{
    class TrollRockthrowerSiegeToggle : EvilBehaviour
    {
        public GameObject siegeEffectPrefab;

        GameObject siegeInstance;

        [SynchFrom(30428)]
        void OnSiegedChange(bool isSieged)
        {
            // Unity's object truth test treats a destroyed instance as absent, so in that case a
            // new effect is claimed.
            if (isSieged && !siegeInstance) {
                siegeInstance = Globals.EffectPool.Claim(siegeEffectPrefab, EffectPool.Placement.TransformWS(transform.position, RandomUtil.Heading().ToQuaternion()));
            }
            else if(!isSieged && siegeInstance)
            {
                Globals.ReleaseEffect(siegeInstance, EffectPool.ReleaseOptions.Default);
                siegeInstance = null;
            }
        }
    }
}
