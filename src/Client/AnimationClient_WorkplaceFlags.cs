/*
 * Drives legacy Animation clips from a synced bit field: bit i of the value under id 60448
 * switches entries[i] on or off. EvilAwake registers every entry clip on layer 1, limited to its
 * root bones, and starts the optional idle clip on layer 0. When a bit changes, OnWorkingChanged
 * blends out the clip that entry was playing. When a bit turns on, it blends in a randomly picked
 * clip from that entry and records the clip name per entry in playing.
 */
using System;


using UnityEngine;
using Seltalia.Client;
using Random = UnityEngine.Random;

namespace Seltalia.Client
{
    /// <summary>
    /// Improved workplace animation script that works without playmaker
    /// </summary>
    public class AnimationClient_WorkplaceFlags : EvilBehaviour
    {
        [Serializable]
        struct Entry
        {
            public AnimationClip[] animations;
            public Transform[] rootBones;
            
            internal void SetupBones(Animation animComponent)
            {
                for (int i = 0; i < animations.Length; i++)
                    AnimationClient_WorkplaceFlags.Setup(animComponent, animations[i], rootBones, 1);
            }
        }
        [SerializeField]
        AnimationClip idleAnimation;
        [SerializeField]
        Transform[] idleBones;

        [SerializeField]
        Entry[] entries;

        [NonSerialized]
        Animation animComponent;

        [NonSerialized]
        string[] playing;

        internal static void Setup(Animation animComponent, AnimationClip clip, Transform[] bones, int layer)
        {
            if (clip == null)
                return;
            var anim = animComponent[clip.name];
            if (anim == null)
            {
                // The clip is registered under its own name, which is the name later passed to
                // Play and Blend.
                animComponent.AddClip(clip, clip.name);
                anim = animComponent[clip.name];
            }
            if (bones != null)
            {
                for (int i = 0; i < bones.Length; i++)
                {
                    if (bones[i] != null)
                    {
                        anim.AddMixingTransform(bones[i]);
                        // The layer is only assigned when at least one non-null bone exists, so a
                        // clip without bones keeps its existing layer.
                        anim.layer = layer;
                    }
                }
            }
        }

        protected override void EvilAwake()
        {
            base.EvilAwake();

            animComponent = this.GetComponentInChildren<Animation>();
            Assert(this, animComponent != null, "Could not find legacy Animation component in {0}", this.GetComponent<AssetLink>().GetAssetInstance());

            for (int i = 0; i < entries.Length; i++)
                entries[i].SetupBones(animComponent);
            if (idleAnimation != null)
            {
                Setup(animComponent, idleAnimation, idleBones, 0);
                animComponent.Play(idleAnimation.name);
            }

            playing = new string[entries.Length];
        }

        [SynchFromAttribute(60448)]
        void OnWorkingChanged(int oldValue, int newValue)
        {
            // playing stays null until EvilAwake has run, so synch calls that arrive earlier are
            // ignored.
            if (oldValue == newValue || playing == null)
                return;
            for (int i = 0; i < entries.Length; i++)
            {
                // Any change of the bit, on or off, first fades the entry's current clip to weight
                // 0 over 0.1 seconds.
                if (Has(oldValue, i) != Has(newValue, i))
                {
                    if (playing[i] != null)
                    {
                        animComponent.Blend(playing[i], 0, 0.1f);
                        playing[i] = null;
                    }
                }
                
                // Entries with no clips ignore their bit turning on.
                if (!Has(oldValue, i) && Has(newValue, i) && entries[i].animations.Length > 0)
                {
                    playing[i] = RandomUtil.RandomItem(entries[i].animations).name;
                    animComponent.Blend(playing[i], 1, 0.1f);
                }
            }
        }

        /// <summary>
        /// For example, value 5 (binary 101) gives true for i 0 and 2 and false for i 1. Only bits
        /// below entries.Length are ever checked.
        /// </summary>
        private bool Has(int value, int i)
        {
            return (value & (1 << i)) != 0;
        }
    }
}
