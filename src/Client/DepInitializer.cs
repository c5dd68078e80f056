/*
 * Defers calling OnDepEnabled on a component until a check it supplies returns true, re-running
 * that check whenever one of the events it registered for is raised. Waiting components sit in
 * slots of pendingInits, and eventRegistrations maps each event to the slot indices listening for
 * it; a slot is free once its target or check is cleared. EachFrame is raised on every update, and
 * raising PostSceneInit also marks the scene initialized. Disabling a waiting component drops its
 * slot, while disabling one that is not waiting calls OnDepDisabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Seltalia.Client
{
    [ExecuteInEditMode]
    public class DepInitializer : EvilBehaviour, IEvilUpdate
    {
        public enum DepEvent
        {
            BucketBaker,
            StaticGeometryManager,
            DungeonInitializer,
            TileManager,
            TerrainCreated,
            MaterialCache,
            EachFrame,
            TerrainHeightmapExport,
            PostSceneInit,
        }

        void IEvilUpdate.EvilUpdate()
        {
            RaiseDepEvent(DepEvent.EachFrame);
        }

        /// <summary>
        /// A slot in pendingInits; SetInvalid clears it so GetFreeTarget can reuse the index.
        /// </summary>
        struct PendingInit
        {
            public int eventCount;
            public IDepInitialized target;
            public Func<bool> depsFullfilled;

            public void SetInvalid()
            {
                target = null;
                depsFullfilled = null;
            }

            public bool IsInvalid()
            {
                return (target == null || depsFullfilled == null);
            }
        }

        bool sceneInitialized;
        Dictionary<DepEvent, List<int>> eventRegistrations = new Dictionary<DepEvent, List<int>>();
        List<PendingInit> pendingInits = new List<PendingInit>(1024);

        public void InitOnDependency(IDepInitialized target, Func<bool> fullfillCheck, DepEvent firstEvent, params DepEvent[] otherEvents)
        {
            if (fullfillCheck())
            {
                // A passing check still waits when the first event is PostSceneInit and that event
                // has not been raised yet; it then falls through and registers like any other.
                if (firstEvent != DepEvent.PostSceneInit || sceneInitialized)
                {
                    InitTarget(target);
                    return;
                }
            }

            int targetIndex = GetTargetIndex(target);
            // An existing slot for the same target keeps its original check; only the new events
            // are added to it.
            if (targetIndex < 0)
            {
                targetIndex = GetFreeTarget();
                pendingInits[targetIndex] = new PendingInit
                {
                    target = target,
                    depsFullfilled = fullfillCheck
                };
            }


            RegisterEvent(firstEvent, targetIndex);
            for (int i = 0; i < otherEvents.Length; i++)
            {
                RegisterEvent(otherEvents[i], targetIndex);
            }
        }

        public void OnDepInitUnityDisable(IDepInitialized target)
        {
            var targetIndex = GetTargetIndex(target);
            if (targetIndex >= 0)
            {
                // A waiting target is dropped without OnDepDisabled, since OnDepEnabled was never
                // called on it.
                SetInvalid(targetIndex);
                RemoveEventsTargeting(targetIndex);
            }
            else
            {
                // Any target without a slot counts as enabled here, so it gets OnDepDisabled and
                // its WasDepEnabled flag is cleared.
                target.OnDepDisabled();
                var behaviour = target as EvilBehaviour;
                if (behaviour != null)
                    behaviour.WasDepEnabled = false;
            }
        }

        void SetInvalid(int index)
        {
            // PendingInit is a struct, so the changed copy must be written back into the list.
            var pendingInit = pendingInits[index];
            pendingInit.SetInvalid();
            pendingInits[index] = pendingInit;
        }

        public void RaiseDepEvent(DepEvent e)
        {
            if (e == DepEvent.PostSceneInit)
                sceneInitialized = true;
            List<int> targets;
            if (!eventRegistrations.TryGetValue(e, out targets))
                return;
            
            // Runs backwards because a successful target removes its own index from this list; the
            // bounds check covers the list shrinking further when removals or OnDepEnabled change
            // it.
            for (int i = targets.Count - 1; i >= 0; i--)
            {
                if (i >= targets.Count)
                    continue;

                int targetIndex = targets[i];

                PendingInit pendingInit = pendingInits[targetIndex];
                if (pendingInit.IsInvalid())
                    continue;

                try
                {
                    if (pendingInit.depsFullfilled())
                    {
                        var target = pendingInit.target;

                        // The slot is freed and unregistered before OnDepEnabled runs, so code
                        // called from it sees the target as no longer waiting; if OnDepEnabled
                        // throws, the target is not retried.
                        RemoveEventsTargeting(targetIndex);
                        pendingInit.SetInvalid();
                        pendingInits[targetIndex] = pendingInit;

                        InitTarget(target);
                    }
                }
                catch (Exception ex)
                {
                    // A throwing check or init is logged and the remaining targets are still
                    // processed.
                    Debug.LogException(ex);
                }
            }
        }

        void RemoveEventsTargeting(int index)
        {
            foreach (var targets in eventRegistrations.Values)
            {
                targets.Remove(index);
            }
        }

        void RegisterEvent(DepEvent e, int target)
        {
            List<int> targets;
            if (!eventRegistrations.TryGetValue(e, out targets))
            {
                targets = new List<int>(1024);
                eventRegistrations[e] = targets;
            }

            targets.Add(target);
        }

        void InitTarget(IDepInitialized target)
        {
            var behaviour = target as EvilBehaviour;
            if (behaviour != null)
                behaviour.WasDepEnabled = true;
            target.OnDepEnabled();
        }

        int GetTargetIndex(IDepInitialized target)
        {
            for (int i = 0; i < pendingInits.Count; i++)
            {
                var pendingInit = pendingInits[i];
                if (!pendingInit.IsInvalid())
                    if (pendingInits[i].target == target)
                        return i;
            }

            return -1;
        }

        /// <summary>
        /// Reuses the first free slot, else appends; the list never shrinks.
        /// </summary>
        int GetFreeTarget()
        {
            for (int i = 0; i < pendingInits.Count; i++)
            {
                var pendingInit = pendingInits[i];
                if (pendingInit.IsInvalid())
                    return i;
            }

            pendingInits.Add(new PendingInit());

            return pendingInits.Count - 1;
        }

        EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
        {
            get { return this._Debug_Updater; }
            set { this._Debug_Updater = value; }
        }
    }
}
