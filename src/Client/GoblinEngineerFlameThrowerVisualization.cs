/*
 * Runs a flame effect on two named cannon transforms for the length of a cast. Both effects are
 * claimed from the effect pool on Casting, attached to the cannons, and released on Ended.
 */
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
    public class GoblinEngineerFlameThrowerVisualization : EffectStageHandler
    {
        public GameObject fireEffectPrefab;
        public string rightCannonName;
        public string leftCannonName;

        Transform rightCannon;
        Transform leftCannon;
        GameObject rightEffect;
        GameObject leftEffect;

        void Awake()
        {
            base.Awake();

            // Cannons are found by name anywhere below the parent object.
            rightCannon = this.transform.parent.FindChildRecursive(this.rightCannonName);
            leftCannon = this.transform.parent.FindChildRecursive(this.leftCannonName);
        }

        public override void OnEvent(SkillEvent ev)
        {
            // Outside play mode, the cannon lookup is repeated on every event instead of relying
            // on the values cached in Awake.
            if (!Application.isPlaying)
            {
                rightCannon = this.transform.parent.FindChildRecursive(this.rightCannonName);
                leftCannon = this.transform.parent.FindChildRecursive(this.leftCannonName);
            }

            if (ev == SkillEvent.Casting)
            {
                rightEffect = Globals.EffectPool.Claim(this.fireEffectPrefab, EffectPool.Placement.AttachedLS(this.rightCannon));
                leftEffect = Globals.EffectPool.Claim(this.fireEffectPrefab, EffectPool.Placement.AttachedLS(this.leftCannon));
            }
            else if (ev == SkillEvent.Ended)
            {
                // Both checks use Unity's overloaded null test, so destroyed effects are skipped
                // as well.
                if (rightEffect != null)
                {
                    Globals.ReleaseEffect(rightEffect, EffectPool.ReleaseOptions.Default);
                }
                if (leftEffect)
                {
                    Globals.ReleaseEffect(leftEffect, EffectPool.ReleaseOptions.Default);
                }
            }
        }
    }
}
