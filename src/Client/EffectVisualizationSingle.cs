/*
 * Spawns one pooled effect prefab when a chosen skill event arrives, and tears it down on a second
 * event or on cancel. On the spawn event it finds the target object through the stage receiver and
 * may drop the effect when that object is off camera. It then picks either a bone placement on the
 * target or a world placement at the receiver's target position, claims the prefab from the effect
 * pool, records it as a Target and initializes any EffectVisualizationInit components on it. The
 * culling decision is computed once at awake and reused for every event.
 */
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
    [AddComponentMenu("Effects/Visualization: Single")]
    public class EffectVisualizationSingle : EffectStageHandler
    {
        public GameObject prefab;
        public CommonBonePositionOffset position;
        [Indent]
        public AnimationCastEffectTargetEn target;

        [Tooltip("Can this effect be omited, if the effect target is not visible? Auto: once-effects or effects looping until 'Effect' are are skiped. Others not")]
        [SerializeField]
        SkipWhenCulledEn skipWhenCulled;
        /// <summary>
        /// Cached result of ShouldSkipIfCulled, fixed at awake, so later changes to skipWhenCulled
        /// or destroyTime do not affect it.
        /// </summary>
        bool shouldSkipIfCulled;


        enum SkipWhenCulledEn
        {
            Auto,
            Skip,
            NeverSkip
        }

        public SkillEvent time = SkillEvent.Effect;
        public SkillEvent destroyTime;
        [Unindent]
        public bool keepAttached = true;

        protected override void EvilAwake()
        {
            base.EvilAwake();
            shouldSkipIfCulled = ShouldSkipIfCulled();
        }

        public override void OnEvent(SkillEvent ev)
        {
            if (ev == time)
            {
                GameObject anim = esr.FindTarget(target);

                // Culling is tested only when a target object exists; with no object the effect is
                // placed at the receiver's target position regardless of visibility.
                if (anim != null && shouldSkipIfCulled && !GodsCamera.mainCamera.IsPointVisible(anim.transform.position))
                {
                    return;
                }

                Target et = this.CreateTarget();
                et.target = anim;

                EffectPool.Placement animplacement;

                if (anim != null)
                {
                    // Bone placement on the target object, attached to it when keepAttached is
                    // set.
                    animplacement = EffectPool.Placement.CommonBone(et.target, this.position, this.keepAttached);

                    if (time == SkillEvent.Hit || time == SkillEvent.Effect)
                    {

                        if (target == AnimationCastEffectTargetEn.Caster)
                        {
                            if (position.bone == CommonBones.SkillEffektTarget)
                            {
                                if (esr.Master != esr.Target)
                                {
                                    // The effect faces from the master toward the target position,
                                    // e.g. master at (0,0,0) and target position (3,0,4) give a
                                    // look vector of (3,0,4); this is skipped when master and
                                    // target are the same object.
                                    animplacement.lookVector = esr.TargetPosition - esr.Master.transform.position;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without a target object, the bone offsets are applied in world space around
                    // the receiver's target position.
                    animplacement = EffectPool.Placement.TransformWS(esr.TargetPosition + position.positionOffset, position.rotationOffset);
                }

                et.created = Globals.EffectPool.Claim(this.prefab, animplacement);
                et.created.GetOrAddComponent<RendererController>();
                this.targets.Add(et);

                this.InitEffect(et);
            }

            if (ev == destroyTime)
            {
                // If time and destroyTime are equal, this runs right after the claim above, in the
                // same call.
                this.DestroyEffects(cookie);
            }
        }

        bool ShouldSkipIfCulled()
        {
            if (skipWhenCulled == SkipWhenCulledEn.NeverSkip)
            {
                return false;
            }
            if (skipWhenCulled == SkipWhenCulledEn.Skip)
            {
                return true;
            }
            // In Auto mode culled effects are skipped only when there is no destroy event or the
            // effect ends at Effect; any other destroy event keeps them.
            if (destroyTime == SkillEvent.None)
            {
                return true;
            }
            if (destroyTime == SkillEvent.Effect)
            {
                return true;
            }
            return false;
        }

        void InitEffect(Target t)
        {
            var inits = t.created.GetComponents<EffectVisualizationInit>();
            foreach (var init in inits)
            {
                // Both ends are set to the same target and bone, with zero scatter and zero speed,
                // before each init runs.
                init.from = t.target;
                init.fromPosition = this.position;
                init.to = t.target;
                init.toPosition = init.fromPosition;
                init.scatterRadius = 0;
                init.projectileSpeed = 0;
                init.OnEffectInit();
            }
        }

        public override void OnCancelEffekt()
        {
            // On cancel, effects are destroyed only when a destroy event is configured.
            if (destroyTime != SkillEvent.None)
            {
                this.DestroyEffects(cookie);
            }
        }
    }
}
