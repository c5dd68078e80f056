/*
 * Keeps reusable instances of effect prefabs so that spawning and removing effects avoids repeated
 * instantiation. Claim turns a Placement into a world pose, takes a free instance from the
 * per-prefab cache or clones an inactive poolable template, activates it and optionally parents
 * it. _Release either returns the instance at once or schedules it in waitForFree, where
 * EvilUpdate first deactivates it and later hands it to MakeAvailable. MakeAvailable resets the
 * instance's transforms from the template and puts it back in the cache. Outside play mode both
 * paths skip pooling and instantiate or destroy directly.
 */
using System;
using System.Collections.Generic;
using ShurikenMagic;
using UnityEngine;

namespace Seltalia.Client
{
    public class EffectPool : EvilBehaviour, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate
    {
        /// <summary>
        /// Bit flags, so NoFadeout and Detach can be combined; Default sets neither.
        /// </summary>
        [Flags]
        public enum ReleaseOptions
        {
            Default = 0,
            NoFadeout = 1,
            Detach = 2,
        }

        /// <summary>
        /// Describes where a claimed effect goes: a world pose, an optional parent to attach to, an
        /// optional bone offset that replaces the pose, and an optional look direction that
        /// replaces the rotation.
        /// </summary>
        public struct Placement
        {
            public GameObject parent;
            public Vector3 positionWS;
            public Quaternion rotationWS;
            /// <summary>
            /// When set, Claim ignores positionWS and rotationWS and asks this object for the world
            /// transform relative to parent.
            /// </summary>
            public CommonBonePositionOffset relativePosition;
            /// <summary>
            /// Left at zero by the factory methods; Claim only uses it when its squared length
            /// exceeds 0.0001, so it overrides rotationWS only after SetLookVector.
            /// </summary>
            public Vector3 lookVector;
            public bool attach;

            public static Placement TransformWS(Vector3 positionWS, Quaternion rotationWS)
            {
                return new Placement
                {
                    parent = null,
                    positionWS = positionWS,
                    rotationWS = rotationWS,
                    relativePosition = null,
                    attach = false
                };
            }

            /// <summary>
            /// Converts the local offset into world space once, at creation: a parent at (0,1,0)
            /// with identity rotation and positionLS (2,0,0) gives positionWS (2,1,0). Parent
            /// movement between this call and Claim is not reflected.
            /// </summary>
            public static Placement AttachedLS(Transform parent, Vector3 positionLS, Quaternion rotationLS)
            {
                return new Placement
                {
                    parent = parent.gameObject,
                    positionWS = parent.transform.TransformPoint(positionLS),
                    rotationWS = parent.transform.rotation * rotationLS,
                    relativePosition = null,
                    attach = true
                };
            }

            public static Placement AttachedLS(Transform parent, Vector3 positionLS)
            {
                return AttachedLS(parent, positionLS, Quaternion.identity);
            }

            public static Placement AttachedLS(Transform parent)
            {
                return AttachedLS(parent, Vector3.zero, Quaternion.identity);
            }

            /// <summary>
            /// Unlike AttachedLS, the pose is taken as world space unchanged; attaching keeps that
            /// world pose because Claim parents with worldPositionStays set.
            /// </summary>
            public static Placement AttachedWS(GameObject parent, Vector3 positionWS, Quaternion rotationWS)
            {
                return new Placement
                {
                    parent = parent,
                    positionWS = positionWS,
                    rotationWS = rotationWS,
                    relativePosition = null,
                    attach = true
                };
            }

            /// <summary>
            /// Leaves positionWS and rotationWS at their defaults; Claim fills them from
            /// relativePosition before using them.
            /// </summary>
            public static Placement CommonBone(GameObject parent, CommonBonePositionOffset relativePosition, bool attach)
            {
                return new Placement
                {
                    parent = parent,
                    relativePosition = relativePosition,
                    attach = attach
                };
            }

            public void SetLookVector(Vector3 look)
            {
                lookVector = look;
            }
        }

        /// <summary>
        /// Per-prefab entry: poolablePrefab is the inactive template new instances are cloned from,
        /// and instances holds only the free instances waiting to be claimed.
        /// </summary>
        private class PrefabCache
        {
            public GameObject poolablePrefab;
            public List<GameObject> instances;
        }

        /// <summary>
        /// When set during play, every claim returns one shared empty object and releases of that
        /// object are ignored.
        /// </summary>
        public bool _DEBUG_DeactivateEffects;

        /// <summary>
        /// Static, so one dummy is shared by all pools and is not destroyed when a pool is
        /// disabled.
        /// </summary>
        private static GameObject dummyEffect;

        // containers for hierarchy
        private GameObject templateContainer;

        /// <summary>
        /// Parent for free instances and for released instances detached with
        /// ReleaseOptions.Detach.
        /// </summary>
        private GameObject poolContainer;
        /// <summary>
        /// Parent for claimed instances that were not attached to another parent.
        /// </summary>
        private GameObject claimedContainer;

        /// <summary>
        /// Time.time at which the two claimed-object sets next rotate; moved 60 seconds ahead at
        /// each rotation.
        /// </summary>
        private float claimedObjectsNextFlipTime;

        /// <summary>
        /// Keyed by the prefab passed to Claim, not by its poolable copy; entries are created
        /// lazily by GetPrefabCache.
        /// </summary>
        private Dictionary<GameObject, PrefabCache> cache = new Dictionary<GameObject, PrefabCache>();

        /// <summary>
        /// Released instances still fading out; each has a PooledObject holding absolute
        /// deactivation and availability times.
        /// </summary>
        private List<GameObject> waitForFree = new List<GameObject>();
        /// <summary>
        /// Claimed non-looped instances from the current 60-second window and the previous one;
        /// MakeAvailable removes an instance from both when it returns to the pool.
        /// </summary>
        private HashSet<GameObject> claimedObjectsThisMinute = new HashSet<GameObject>();
        private HashSet<GameObject> claimedObjectsLastMinute = new HashSet<GameObject>();

        /// <summary>
        /// Runs each update: processes pending releases, then rotates the claimed-object windows.
        /// </summary>
        void IEvilUpdate.EvilUpdate()
        {
            // Instances are only made available once everything happended, what they're supposed to do
            for (int i = 0; i < waitForFree.Count; ++i)
            {
                var go = waitForFree[i];
                // Unity's overloaded equality makes destroyed objects compare equal to null here;
                // the i-- makes the loop re-check index i after the removal.
                if (go == null)
                {
                    // aparently owners deleted us...
                    waitForFree.RemoveAtUnsorted(i--);
                    continue;
                }
                var po = go.GetComponent<PooledObject>();
                // Zero marks a deactivation already done, so it fires once. Since MakeAvailableIn
                // keeps availableTime at or after deactivationTime and this check runs first, an
                // instance is deactivated before or in the same update as it is returned.
                if (po.deactivationTime != 0)
                {
                    if (po.deactivationTime < Time.time)
                    {
                        OnDeactivationTime(go);
                        po.deactivationTime = 0;
                    }
                }
                if (po.availableTime < Time.time)
                {
                    waitForFree.RemoveAtUnsorted(i--);
                    OnAvailableTime(go);
                }
            }

            if (claimedObjectsNextFlipTime < Time.time)
            {
                // The old last-minute set is cleared and becomes the new current set, while the
                // current set becomes last minute, so an instance claimed mid-window is remembered
                // until the end of the following window.
                claimedObjectsNextFlipTime = Time.time + 60f;
                claimedObjectsLastMinute.Clear();
                var tmp = claimedObjectsLastMinute;
                claimedObjectsLastMinute = claimedObjectsThisMinute;
                claimedObjectsThisMinute = tmp;
            }
        }

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();

            // Created on each enable under the runtime container and destroyed on disable;
            // claiming, releasing and returning instances all parent into them.
            templateContainer = GameObjectUtil.CreateInContainer("EffectPoolTemplates", GameObjectContainers.RuntimeObjects);
            poolContainer = GameObjectUtil.CreateInContainer("EffectPool", GameObjectContainers.RuntimeObjects);
            claimedContainer = GameObjectUtil.CreateInContainer("EffectPoolClaimed", GameObjectContainers.RuntimeObjects);

            // The first rotation happens one minute after enabling.
            claimedObjectsNextFlipTime = Time.time + 60f;
        }

        protected override void OnEvilDisable()
        {
            base.OnEvilDisable();

            // The cache holds only free instances; destroying the containers below also destroys
            // anything still parented under them, including templates.
            foreach (var prefab in cache.Values)
            {
                for (int i = 0; i < prefab.instances.Count; ++i)
                {
                    Destroy(prefab.instances[i]);
                }
            }
            // Cleared so the next enable rebuilds poolable templates from scratch.
            cache.Clear();

            Destroy(templateContainer);
            Destroy(poolContainer);
            Destroy(claimedContainer);
        }

        public void SetActive(GameObject go, bool state)
        {
            go.SetActive(state);
        }

        /// <summary>
        /// Returns null and reports a failure for a missing or destroyed prefab. The pose is
        /// resolved in order, bone offset first and look vector second, so a look vector overrides
        /// the bone's rotation but not its position.
        /// </summary>
        public GameObject Claim(GameObject prefab, Placement placement)
        {
            if (!prefab)
            {
                Fail(placement.parent, "EffectPool Claim called without prefab.");
                return null;
            }

            if (placement.relativePosition != null)
            {
                placement.relativePosition.GetWorldTransform(placement.parent, out placement.positionWS, out placement.rotationWS);
            }

            if (placement.lookVector.sqrMagnitude > 0.0001f)
            {
                placement.rotationWS = Quaternion.LookRotation(placement.lookVector);
            }

            GameObject go = Claim(prefab, placement.positionWS, placement.rotationWS);
            // Attaching happens after positioning, and SetParent keeps the world pose. Without a
            // parent the instance stays in the claimed container even when attach is set.
            if (placement.attach && placement.parent != null)
            {
                if (placement.relativePosition != null)
                {
                    placement.relativePosition.Attach(placement.parent, go);
                }
                else
                {
                    go.transform.SetParent(placement.parent.transform, true);
                }
            }
            return go;
        }

        /// <summary>
        /// Outside play mode a plain instance is created, activated and never pooled; _Release
        /// destroys instances outside play mode as well.
        /// </summary>
        private GameObject Claim(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            if (!Application.isPlaying)
            {
                var temp = Instantiate(prefab, position, rotation) as GameObject;
                temp.SetActive(true);
                temp.Hack_AddParticleCulling();
                return temp;
            }

            // The try/finally pairs BeginSample with EndSample on every return path, including the
            // early and recursive ones.
            Profiler.BeginSample("EffectPool.Claim");
            try
            {
                if (_DEBUG_DeactivateEffects)
                {
                    if (dummyEffect == null)
                    {
                        dummyEffect = new GameObject("EffectDummy");
                    }
                    return dummyEffect;
                }

                var instance = GetFreeInstance(prefab, position, rotation);
                var po = instance.Cmp<PooledObject>();
                if (po != null)
                {
                    // GetFreeInstance already removed the rejected instance from the free list, so
                    // the recursive call moves on to the next free instance or a fresh clone.
                    if (!po.OnPoolClaim())
                    {
                        // this can happen if a click actively destroyed it, so they  are now invalid objects that are still in our pool
                        return Claim(prefab, position, rotation);
                    }
                }

                // Fresh clones are already active from GetFreeInstance; reused instances were
                // deactivated on release and need this.
                SetActiveGameObject(instance, true);

                return instance;
            }
            finally
            {
                Profiler.EndSample();
            }
        }

        /// <summary>
        /// Releases, clears the caller's reference, and defaults to Detach, unlike the other
        /// overload whose default is Default.
        /// </summary>
        public void _Release(ref GameObject instance, ReleaseOptions options = ReleaseOptions.Detach)
        {
            _Release(instance, options);
            instance = null;
        }

        /// <summary>
        /// Outside play mode the instance is destroyed instead of pooled.
        /// </summary>
        public void _Release(GameObject instance, ReleaseOptions options = ReleaseOptions.Default)
        {
            if (!Application.isPlaying)
            {
                instance.DestroyCorrectly();
                return;
            }

            Profiler.BeginSample("EffectPool.Release");
            try
            {
                // Null or destroyed instances are ignored.
                if (!instance)
                {
                    return;
                }

                if (_DEBUG_DeactivateEffects && instance == dummyEffect)
                {
                    return;
                }

                float deactivationTime, availableTime;
                var po = instance.Cmp<PooledObject>();
                if (po != null)
                {
                    // The PooledObject chooses the fade timings and can veto the release, in which
                    // case nothing else happens.
                    if (!po.OnPoolRelease(options, out deactivationTime, out availableTime))
                    {
                        return;
                    }
                }
                else
                {
                    // special treatment for splattermaps
                    deactivationTime = 3;

                    // Objects without PooledObject are destroyed by MakeAvailableIn after
                    // deactivationTime, so availableTime only mirrors it.
                    availableTime = deactivationTime;
                }

                // Marks the whole hierarchy as not saved with the scene.
                instance.SetHideFlagsRecursive(GoodHideFlags.DontSave);

                if ((options & ReleaseOptions.Detach) == ReleaseOptions.Detach)
                {
                    // Without Detach the instance stays under its current parent until
                    // MakeAvailable moves it to poolContainer.
                    instance.transform.SetParent(poolContainer.transform, true);
                }

                // NoFadeout overrides the timings: even if the PooledObject asks for 2 seconds,
                // the instance is deactivated and returned in this call, and an object without
                // PooledObject is destroyed at once.
                if ((options & ReleaseOptions.NoFadeout) == ReleaseOptions.NoFadeout)
                {
                    MakeAvailableImmediate(instance);
                }
                else
                {
                    MakeAvailableIn(instance, deactivationTime, availableTime);
                }
            }
            finally
            {
                Profiler.EndSample();
            }
        }

        /// <summary>
        /// Takes the first free instance, dropping destroyed entries and ones whose PooledObject is
        /// not Available and repeating the search. With no free instance left it clones the
        /// poolable template.
        /// </summary>
        private GameObject GetFreeInstance(GameObject prefab, Vector3 position, Quaternion orientation)
        {
            var prefabCache = GetPrefabCache(prefab);
            if (prefabCache.instances.Count > 0)
            {
                GameObject instance = prefabCache.instances[0];
                prefabCache.instances.RemoveAtUnsorted(0);
                if (instance == null)
                {
                    Debug.LogErrorFormat("FIX THIS! EffectPooled object was destroyed after it was returned: {0}", prefab.name);
                    return GetFreeInstance(prefab, position, orientation);
                }
                var po = instance.GetComponent<PooledObject>();
                if (po.state != PooledObject.PooledState.Available)
                {
                    // another true believer... better luck finding some real conspiracy next tick
                    return GetFreeInstance(prefab, position, orientation);
                }
                // worldPositionStays is false and the world pose is then set explicitly, so the
                // previous parent does not affect the result.
                instance.transform.SetParent(claimedContainer.transform, false);
                instance.transform.position = position;
                instance.transform.rotation = orientation;

                // don't tank the performance with looped effects
                if (instance.tag != "LoopedEffect")
                {
                    // Instances tagged LoopedEffect are not tracked in the claimed-object sets.
                    claimedObjectsThisMinute.Add(instance);
                }

                return instance;
            }
            else
            {
                // The template is inactive, so the clone starts inactive; its PooledObject, if
                // any, is linked to the template before activation.
                var instance = Instantiate(prefabCache.poolablePrefab, position, orientation) as GameObject;
                instance.SetHideFlagsRecursive(GoodHideFlags.DontSave);
                var po = instance.GetComponent<PooledObject>();
                if (po != null)
                {
                    po.LinkToTemplate(prefabCache.poolablePrefab);
                }

                // Because worldPositionStays is false in the next line, the clone's pose from
                // Instantiate becomes its local pose under claimedContainer.
                instance.SetActive(true);
                instance.transform.SetParent(claimedContainer.transform, false);

                // don't tank the performance with looped effects
                if (instance.tag != "LoopedEffect")
                {
                    claimedObjectsThisMinute.Add(instance);
                }

                return instance;
            }
        }

        /// <summary>
        /// Schedules a pooled instance for EvilUpdate. At Time.time 10 with deactivationTime 1.5
        /// and availableTime 4, it is deactivated after 11.5 and returned after 14; with
        /// availableTime 1 it is raised to 1.5, so both happen after 11.5.
        /// </summary>
        private void MakeAvailableIn(GameObject go, float deactivationTime, float availableTime)
        {
            var po = go.GetComponent<PooledObject>();
            if (po == null)
            {
                // special treatment for splattermaps which are dynamically generated
                // because we don't have a sense for the whole pooled shabang
                Destroy(go, deactivationTime);
                return;
            }

            // instances that don't have time to deactivate should be ignored
            availableTime = Mathf.Max(availableTime, deactivationTime);

            // don't immediately reactivate it
            po.deactivationTime = Time.time + deactivationTime;
            po.availableTime = Time.time + availableTime;
            waitForFree.Add(go);
        }

        private void OnAvailableTime(GameObject go)
        {
            MakeAvailable(go);
        }

        private void OnDeactivationTime(GameObject go)
        {
            SetActiveGameObject(go, false);
        }

        /// <summary>
        /// Deactivates first, since MakeAvailable itself does not change the active state.
        /// </summary>
        private void MakeAvailableImmediate(GameObject go)
        {
            SetActiveGameObject(go, false);
            MakeAvailable(go);
        }

        /// <summary>
        /// Returns an instance to the free list of its rootPrefab's cache entry, parks it under
        /// poolContainer and restores every local transform from the template so the next claim
        /// starts from the template's layout.
        /// </summary>
        private void MakeAvailable(GameObject go)
        {
            // special treatment for splattermaps which are dynamically generated
            // because we don't have a sense for the whole pooled shabang
            PooledObject po = go.GetComponent<PooledObject>();
            if (po == null)
            {
                Destroy(go);
                return;
            }
            // Zeroed so EvilUpdate treats it as having no pending timers.
            po.deactivationTime = 0;
            po.availableTime = 0;

            var prefabCache = GetPrefabCache(po.rootPrefab);
            prefabCache.instances.Add(go);

            // nobody seems to depend on the hierarchy outside...?
            go.transform.SetParent(poolContainer.transform, false);

            // make it wysiwyg for nested structures
            CopyTransformsRecursive(po.template.transform, go.transform, po.template);

            // in case it never timed out
            claimedObjectsThisMinute.Remove(go);
            claimedObjectsLastMinute.Remove(go);
        }

        /// <summary>
        /// Copies local position, rotation and scale node by node, matching children by index. A
        /// differing child count is logged and stops descent at that node; a differing child name
        /// is only logged and copying continues. contextObject is used only for the log.
        /// </summary>
        private void CopyTransformsRecursive(Transform from, Transform to, GameObject contextObject)
        {
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;

            if (from.childCount != to.childCount)
            {
                Error(contextObject, "Error when resetting transform on pooled object '{2}'. Hierarchy mismatch {0} vs. {1}", from.childCount, to.childCount, to);
                return;
            }
            for (int count = Mathf.Min(from.childCount, to.childCount), i = 0; i < count; ++i)
            {
                var fromChild = from.GetChild(i);
                var toChild = to.GetChild(i);

                if (fromChild.name != toChild.name)
                {
                    Error(contextObject, "Error when resetting transform on pooled object '{2}'. Hierarchy mismatch '{0}' vs. '{1}'", fromChild.name, toChild.name, toChild);
                }

                CopyTransformsRecursive(fromChild, toChild, contextObject);
            }
        }

        /// <summary>
        /// Creates the entry and its poolable template on first use of a prefab; later calls return
        /// the same entry.
        /// </summary>
        private PrefabCache GetPrefabCache(GameObject prefab)
        {
            PrefabCache prefabCache;
            if (!cache.TryGetValue(prefab, out prefabCache))
            {
                prefabCache = new PrefabCache
                {
                    poolablePrefab = GetPoolablePrefab(prefab),
                    instances = new List<GameObject>()
                };
                cache.Add(prefab, prefabCache);
            }
            return prefabCache;
        }

        /// <summary>
        /// Builds the template instances are cloned from. If any component is one of the four
        /// listed types, no PooledObject is added, so its clones are destroyed on release instead
        /// of pooled.
        /// </summary>
        private GameObject GetPoolablePrefab(GameObject prefab)
        {
            // these behaviours should not work with the auto cleanup and we don't want empty containers
            bool canBeUsed = true;
            foreach (var component in prefab.CmpAll<Component>())
            {
                if (component is SM_destroyThisTimed || component is SM_prefabGenerator ||
                    component is VisualRepresentationController || component is AssetLinkAttachements)
                {
                    canBeUsed = false;
                    break;
                }
            }

            GameObject poolablePrefab;
            // An active prefab is used as the template itself and is deactivated further down; an
            // inactive one is copied into the template container under the same name.
            if (prefab.activeInHierarchy)
            {
                // good we can just use our prefab directly
                poolablePrefab = prefab;
            }
            else
            {
                // ok, we need to instantiate a copy for ourselves; copy our prefab if it is not active
                // because instantiating conditions are pretty wonky
                poolablePrefab = Instantiate(prefab);
                poolablePrefab.SetHideFlags(GoodHideFlags.DontSave);
                poolablePrefab.name = prefab.name;
                poolablePrefab.PutIntoContainer(templateContainer.transform);
            }

            if (canBeUsed)
            {
                // AnalyzeComponents receives the original prefab, not the copy it is attached to.
                poolablePrefab.AddComponent<ComponentIndexer>();
                PooledObject po = poolablePrefab.AddComponent<PooledObject>();
                po.AnalyzeComponents(prefab);
            }

            poolablePrefab.Hack_AddParticleCulling();
            // Templates stay inactive so clones start inactive and the template itself does not
            // run.
            poolablePrefab.SetActive(false);
            return poolablePrefab;
        }

        private void SetActiveGameObject(GameObject instance, bool active)
        {
            instance.SetActive(active);
        }

        /// <summary>
        /// Toggles one component. MonoBehaviour, Light and Animation derive from Behaviour, so they
        /// are tested before the generic Behaviour branch or their extra handling would be skipped.
        /// ReferenceEquals tests the cast result without Unity's overloaded null check. Transform
        /// and MeshFilter are skipped; unlisted types are logged.
        /// </summary>
        private void SetActiveComponent(Component c, bool active)
        {
            MonoBehaviour behaviour = c as MonoBehaviour;
            if (!ReferenceEquals(behaviour, null))
            {
                if (!active)
                {
                    // Disabling a MonoBehaviour does not stop its coroutines or pending Invoke
                    // calls, so they are cancelled explicitly.
                    behaviour.StopAllCoroutines();
                    behaviour.CancelInvoke();
                }

                behaviour.enabled = active;
                return;
            }

            var particleSystem = c as ParticleSystem;
            if (!ReferenceEquals(particleSystem, null))
            {
                if (active)
                {
                    // workaround for keeping previously emitted particles on activation, start clean
                    particleSystem.Simulate(1f, false, true);
                    particleSystem.time = 0;
                    particleSystem.Play(false);
                }
                else
                {
                    // Stop without children, then Clear removes already emitted particles so a
                    // reused instance starts empty.
                    particleSystem.Stop(false);
                    particleSystem.Clear(false);
                }
                return;
            }

            var renderer = c as Renderer;
            if (!ReferenceEquals(renderer, null))
            {
                renderer.enabled = active;
                return;
            }

            var collider = c as Collider;
            if (!ReferenceEquals(collider, null))
            {
                collider.enabled = active;
                return;
            }

            var light = c as Light;
            if (!ReferenceEquals(light, null))
            {
                light.enabled = active;
                return;
            }

            var animation = c as Animation;
            if (!ReferenceEquals(animation, null))
            {
                animation.enabled = active;
                if (!active)
                {
                    animation.Stop();
                }
                else
                {
                    // Only a clip set to play automatically is restarted on activation.
                    if (animation.clip != null && animation.playAutomatically)
                    {
                        animation.Play(animation.clip.name);
                    }
                }
                return;
            }

            var behaviour2 = c as Behaviour;
            if (!ReferenceEquals(behaviour2, null))
            {
                behaviour2.enabled = active;
                return;
            }

            if (c is Transform || c is MeshFilter)
            {
                return;
            }

            Debug.LogFormat("Unknown component {0}", c.GetType().Name);
        }

        /// <summary>
        /// Explicit interface implementation forwarding to the inherited _Debug_Updater member.
        /// </summary>
        EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
        {
            get { return _Debug_Updater; }
            set { _Debug_Updater = value; }
        }
    }
}
