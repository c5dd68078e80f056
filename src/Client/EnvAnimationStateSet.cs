/*
 * Asset holding named lists of animation clips, found by name through a linear search.
 */
using System;
using UnityEngine;

namespace Seltalia.Client
{
    public class EnvAnimationStateSet : ScriptableObject
    {
        [Serializable]
        public struct EnvAnimationList
        {
            public string name;
            public AnimationClip[] animations;
        }

        [SerializeField] public EnvAnimationList[] AnimationSets;

        /// <summary>
        /// Returns the first matching index; when nothing matches, index ends at
        /// AnimationSets.Length and false is returned.
        /// </summary>
        public bool GetAnimationList(string name, out int index)
        {
            for (index = 0; index < AnimationSets.Length; index++)
            {
                if (AnimationSets[index].name == name)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
