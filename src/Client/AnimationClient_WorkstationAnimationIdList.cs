/*
 * Caches the Animation component from the same object in EvilAwake. Evaluate, bound to synch id
 * 947, returns early when the synced id list or that component is null.
 */
using System;
using Seltalia;

using UnityEngine;

namespace Seltalia.Client
{
    public class AnimationClient_WorkstationAnimationIdList : EvilBehaviour
    {
        [NonSerialized]
        [SynchFromAttribute(947)]
        string[] animationIds;

        [NonSerialized]
        Animation anim;

        [SerializeField]
        string[] animationIdNames;

        protected override void EvilAwake()
        {
            base.EvilAwake();
            anim = GetComponent<Animation>();
        }

        [SynchFromAttribute(947)]
        void Evaluate()
        {
            if (animationIds == null || anim == null)
                return;
        }
    }
}
