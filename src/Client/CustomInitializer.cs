/*
 * Hands ICustomInitialized objects their enable and disable calls straight away, without ordering
 * them by the priority passed in. On enable it reloads the shared config and prepares one list per
 * byte priority.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Seltalia.Client
{
    [ExecuteInEditMode]
    public class CustomInitializer : EvilBehaviour
    {
        const bool initializerActive = false;
        [NonSerialized]
        bool inDeInit;
        [NonSerialized]
        int currentInit = -1;

        [NonSerialized]
        List<List<ICustomInitialized>> buckets = new List<List<ICustomInitialized>>();

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            Shared.Config.ReloadConfig();
            // byte.MaxValue is 255, so this stops at 256 lists, indices 0 to 255; later enables
            // add nothing.
            while (buckets.Count <= byte.MaxValue)
            {
                buckets.Add(new List<ICustomInitialized>());
            }
        }

        protected override void OnEvilDisable()
        {
            DeInit();
            base.OnEvilDisable();
        }

        public bool FirstInitDone()
        {
            return true;
        }

        public void Init()
        {
        }

        public void DeInit()
        {
        }

        public void AddCustom(ICustomInitialized obj, byte priority)
        {
            Enable(obj);
        }

        public void OnUnityDisable(ICustomInitialized obj, byte priority)
        {
            Disable(obj);
        }

        void Enable(ICustomInitialized obj)
        {
            obj.OnCustomEnable();
        }
        
        void Disable(ICustomInitialized obj)
        {
            // Casting to UnityEngine.Object makes the null test use Unity's equality, so an object
            // Unity has destroyed is skipped.
            if ((UnityEngine.Object)(object)obj != null)
            {
                obj.OnCustomDisable();
            }
        }
    }
}
