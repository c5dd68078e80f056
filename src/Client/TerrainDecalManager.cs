/*
 * Tracks only whether it is initialized: the flag is set after the base enable hook runs and
 * cleared before the base disable hook runs.
 */
using System;

using UnityEngine;

namespace Seltalia.Client
{
    [ExecuteInEditMode]
    public class TerrainDecalManager : EvilBehaviour
    {
        [NonSerialized]
        private bool initialized = false;

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();

            Init();
        }

        protected override void OnEvilDisable()
        {
            DeInit();

            base.OnEvilDisable();
        }

        private void Init()
        {
            // Guards make a repeated Init or DeInit a no-op.
            if (initialized)
            {
                return;
            }

            initialized = true;
        }

        private void DeInit()
        {
            if (!initialized)
            {
                return;
            }

            initialized = false;
        }
    }
}
