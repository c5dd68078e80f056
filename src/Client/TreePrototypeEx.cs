/*
 * Serializable settings for one tree prototype: the persistent id that tree instances refer to,
 * its prefab, and brush tuning values.
 */
using System;
using UnityEngine;

namespace Seltalia.Client {
    [Serializable]
    public class TreePrototypeEx {
        [SerializeField]
        public int persistentId;

        [SerializeField]
        public GameObject prefab;

        [SerializeField]
        public int version;

        [SerializeField]
        public float brushMinHeight;

        [SerializeField]
        public float brushMaxHeight;

        [SerializeField]
        public float brushMaxWidthDiff;

        [SerializeField]
        public float colorVariation;

        [SerializeField]
        public float pitchVariation;

        [SerializeField]
        public float spacingPercent;

        /// <summary>
        /// Not serialized, so it holds default values after loading until assigned; TreeList sizes
        /// tree culling spheres from it.
        /// </summary>
        [NonSerialized]
        public rfBounds bounds;
    }
}
