/*
 * Manages named attachment slots on the instance an AssetLink created: a slot either claims a
 * pooled copy of a prefab and places it on a bone found by name, or only switches that bone on and
 * off. Ids of the form base|variation belong to a variation; one variation is picked at random per
 * component, and only slots without a '|' or ending in the chosen variation are brought up
 * automatically. Always slots are activated when the AssetLink reports a new instance and in
 * EvilAwake, others through Activate. OnValidate turns scene objects dropped in as assets into
 * prefab references.
 */
using System;
using System.Linq;
using UnityEditor;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Seltalia.Client
{
    public class AssetLinkAttachements : EvilBehaviour, IAssetLinkCallbacks
    {
        /// <summary>
        /// Always slots are activated automatically and OnRequest slots only through Activate.
        /// OnlyActivateBone toggles the named bone itself instead of spawning a prefab.
        /// </summary>
        public enum AttachMode
        {
            Always,
            OnRequest,
            OnlyActivateBone
        }

        /// <summary>
        /// Not serialized, so each component picks its variation at runtime. Empty means either
        /// nothing is chosen yet or no slot has a variation.
        /// </summary>
        private string choosenVariation;
        /// <summary>
        /// When set, only callbacks from this AssetLink are handled and bones are looked up in its
        /// instance. Otherwise the AssetLink on this GameObject is used.
        /// </summary>
        [SerializeField] public AssetLink target;

        [SerializeField] public Attachment[] attachments = new Attachment[0];

        /// <summary>
        /// CacheComponents fills these from this GameObject. Any of them may be null and is then
        /// skipped by Activate and Deactivate.
        /// </summary>
        [NonSerialized]
        private UnitColoring unitColoring;
        [NonSerialized]
        private VisualController visualController;

		[NonSerialized]
		private RendererController rendererController;


        #region IAssetLinkCallbacks members

        void IAssetLinkCallbacks.OnAssetLinkCreated(AssetLink owner, GameObject instance)
        {
            if (target != null && owner != target)
                return;

            CacheComponents();


            // If any Always slot id contains CustomBone, the bone lookup of every active
            // DefaultEventHandler in the new instance is refreshed once, before anything is
            // attached.
            for (int i = 0; i < attachments.Length; ++i)
            {
                if (attachments[i].attachMode == AttachMode.Always)
                {
                    if (attachments[i].id.Contains("CustomBone"))
                    {
                        foreach (var handler in instance.GetComponentsInChildren<DefaultEventHandler>(false))
                        {
                            handler._Editor_FindCommonBones();
                        }
                        break;
                    }
                }
            }

            if (string.IsNullOrEmpty(choosenVariation))
                ChooseVariation();

            // A slot whose id has a '|' is skipped unless the id ends in '|' plus the chosen
            // variation. With variation red, Hat|red and Sword are activated but Hat|blue is not.
            for (int i = 0; i < attachments.Length; ++i)
            {
                if (attachments[i].id.IndexOf('|') != -1 && !attachments[i].id.EndsWith("|" + choosenVariation))
                    continue;
                if (attachments[i].attachMode == AttachMode.Always)
                    Activate(i);
            }
        }

        #endregion

        protected override void EvilAwake()
        {
            base.EvilAwake();
            CacheComponents();

            if (string.IsNullOrEmpty(choosenVariation))
            {
                ChooseVariation();
            }

            // Nothing happens here when no slot has a variation; Always slots then appear through
            // the creation callback. Otherwise slots of other variations are deactivated and
            // matching Always slots are activated. Activation does nothing while the AssetLink has
            // no instance yet, because GetBone returns null.
            if (!string.IsNullOrEmpty(choosenVariation))
            {
                for (int i = 0; i < attachments.Length; ++i)
                {
                    int indexOfVariation = attachments[i].id.IndexOf('|');
                    if (indexOfVariation != -1 && !attachments[i].id.EndsWith("|" + choosenVariation))
                    {
                        Deactivate(i);
                    }
                    else
                    {
                        if (attachments[i].attachMode == AttachMode.Always)
                            Activate(i);
                    }
                }
            }
        }

        /// <summary>
        /// The k-th slot with a '|' replaces the current choice when RandomUtil.Next(k) is 0, so
        /// each later slot can displace an earlier pick. A variation named by several slots gets
        /// one chance per slot. The text after the first '|' becomes the variation.
        /// </summary>
        private void ChooseVariation()
        {
            var variationCount = 0;
            for (int i = 0; i < attachments.Length; ++i)
            {
                var indexOfVariation = attachments[i].id.IndexOf('|');
                if (indexOfVariation != -1)
                {
                    if (RandomUtil.Next(++variationCount) == 0)
                    {
                        choosenVariation = attachments[i].id.Substring(indexOfVariation + 1);
                    }
                }
            }
        }

        public void CacheComponents()
        {
            unitColoring = GetComponent<UnitColoring>();
            visualController = GetComponent<VisualController>();
            
            rendererController = GetComponent<RendererController>();
        }

        private void OnValidate()
        {
            // A slot loses its instance reference when that instance's name does not follow the
            // [id] asset-name pattern set by Activate and another slot holds the same instance.
            // This keeps copied array entries from sharing one object.
            for (int i = 0; i < attachments.Length; ++i)
            {
                if (attachments[i].instance != null
                    && attachments[i].asset != null
                    && attachments[i].instance.name != ("[" + attachments[i].id + "] " + attachments[i].asset.name))
                {
                    for (int j = 0; j < attachments.Length; j++)
                    {
                        if (j != i && attachments[j].instance == attachments[i].instance)
                        {
                            attachments[i].instance = null;
                            break;
                        }
                    }
                }
            }

            // The remaining checks apply only to scene objects, not to prefab assets on disk.
            if (EditorUtility.IsPersistent(this))
                return;


            if (target != null && EditorUtility.IsPersistent(target))
            {
                ShowSceneViewNotification("Linking asset to scene object is bad.");
                target = null;
            }


            for (int i = attachments.Length - 1; i >= 0; --i)
            {
                // assignPosition is a one-shot helper: its local transform is copied into the slot
                // and the field is then cleared. The scale collapses to its largest axis, so (1,
                // 2, 0.5) becomes 2.
                if (attachments[i].assignPosition != null)
                {
                    attachments[i].localPosition = attachments[i].assignPosition.localPosition;
                    attachments[i].localRotation = attachments[i].assignPosition.localRotation;
                    var scale = attachments[i].assignPosition.localScale;
                    attachments[i].localScale = Mathf.Max(scale.x, Mathf.Max(scale.y, scale.z));
                    attachments[i].assignPosition = null;
                }

                // A scene object dropped into asset must be the root of a prefab instance. It is
                // replaced by its prefab, its parent's name becomes the bone name, and its local
                // placement is copied.
                if (attachments[i].asset != null && !EditorUtility.IsPersistent(attachments[i].asset))
                {
                    GameObject prefabRoot = PrefabUtility.GetPrefabParent(attachments[i].asset) as GameObject;
                    bool isThisTheRootOfThePrefab = PrefabUtility.FindPrefabRoot(attachments[i].asset) == attachments[i].asset;
                    if (prefabRoot == null || isThisTheRootOfThePrefab == false)
                    {
                        const string ERR = "Attachment has to be an asset or an asset instance.";
                        Debug.LogError(ERR);
                        ShowSceneViewNotification(ERR);
                        attachments[i].asset = null;
                    }
                    else
                    {
                        attachments[i].boneName = attachments[i].asset.transform.parent.name;
                        attachments[i].localPosition = attachments[i].asset.transform.localPosition;
                        attachments[i].localRotation = attachments[i].asset.transform.localRotation;
                        var scale = attachments[i].asset.transform.localScale;
                        attachments[i].localScale = Mathf.Max(scale.x, Mathf.Max(scale.y, scale.z));

                        var leftOverGameObject = attachments[i].asset;
                        // Destruction is deferred to a later update because Unity does not allow
                        // DestroyImmediate inside OnValidate.
                        UpdateAlwaysCaller.UpdateOnce += () => DestroyImmediate(leftOverGameObject);

                        attachments[i].asset = prefabRoot;


                        if (attachments[i].attachMode == AttachMode.Always)
                        {
                            Activate(i);
                            ShowSceneViewNotification("Replaced by asset link");
                        }
                        else
                        {
                            ShowSceneViewNotification("Replaced by asset link; Created OnRequest");
                        }
                    }
                }
            }
        }

        private static void ShowSceneViewNotification(string text)
        {
            foreach (SceneView sv in SceneView.sceneViews)
            {
                var content = new GUIContent(text);
                sv.ShowNotification(content);
            }
        }

        public GameObject FindAssetInstance(string id)
        {
            // Returns the bone's GameObject for OnlyActivateBone slots and the claimed instance
            // for other slots. An unknown id gives null.
            var index = GetIndexOf(id);
            if (index == -1)
                return null;

            var attachement = attachments[index];
            if (attachement.attachMode == AttachMode.OnlyActivateBone)
            {
                var boneForAttachement = GetBone(attachement.boneName);
                return boneForAttachement != null ? boneForAttachement.gameObject : null;
            }
            else
                return attachement.instance;
        }

        private Transform GetBone(string name)
        {
            // Bones are searched in the instance of target if set, otherwise in the instance of
            // the AssetLink on this GameObject. Without either, or without an instance, the result
            // is null.
            AssetLink assetLink = target ?? GetComponent<AssetLink>();
            if (assetLink == null)
                return null;

            GameObject instance = assetLink.GetAssetInstance();
            if (instance == null)
                return null;

            return GetBone(name, instance.transform);
        }

        private Transform GetBone(string name, Transform parent)
        {
            // Searches depth-first by exact name, checking the parent before its children. An
            // empty or null name matches the instance root itself.
            if (parent.name == name || string.IsNullOrEmpty(name))
                return parent;

            for (int i = 0; i < parent.childCount; ++i)
            {
                var child = parent.GetChild(i);
                var result = GetBone(name, child);
                if (result != null)
                    return result;
            }
            return null;
        }


        public void SpawnOnce(string id, GameObject prefab)
        {
            // An unknown id resolves to -1, which the index overloads ignore.
            SpawnOnce(GetIndexOf(id), prefab);
        }

        public void Activate(string id)
        {
            Activate(GetIndexOf(id));
        }

        public void Deactivate(string id)
        {
            Deactivate(GetIndexOf(id));
        }

        public int GetIndexOfBase(string baseId)
        {
            // An exact match wins. Without a chosen variation, the first id starting with baseId|
            // is used next; otherwise baseId|variation is used, so with variation red, Hat
            // resolves to Hat|red.
            var index = GetIndexOf(baseId);
            if (index != -1)
            {
                return index;
            }

            if (string.IsNullOrEmpty(choosenVariation))
            {
                for (int i = 0; i < attachments.Length; ++i)
                {
                    if (attachments[i].id.StartsWith(baseId + "|"))
                    {
                        return i;
                    }
                }
                return -1;
            }
            else
            {
                return GetIndexOf(baseId + "|" + choosenVariation);
            }
        }

        public int GetIndexOf(string id)
        {
            for (int i = 0; i < attachments.Length; ++i)
            {
                if (attachments[i].id == id)
                    return i;
            }
            return -1;
        }

        public bool IsActive(int index)
        {
            if (index < 0 || index >= attachments.Length)
                return false;

            // A bone slot counts as active when the bone itself is active, regardless of its
            // parents. Any other slot counts as active when it holds an instance.
            var attachment = attachments[index];
            if (attachment.attachMode == AttachMode.OnlyActivateBone)
            {
                var bone = GetBone(attachment.boneName);
                if (bone == null)
                    return false;
                return bone.gameObject.activeSelf;
            }
            else
                return attachment.instance != null;
        }

        public void Activate(int index)
        {
            if (index < 0 || index >= attachments.Length)
                return;

            // Every mode needs the bone to resolve, so nothing happens before the AssetLink
            // instance exists.
            var attachment = attachments[index];
            var bone = GetBone(attachment.boneName);
            if (bone == null)
                return;

            if (attachment.attachMode == AttachMode.OnlyActivateBone)
            {
                bone.gameObject.SetActive(true);
                if (unitColoring != null)
                {
                    unitColoring.ApplyColor(bone.gameObject);
                }

				if (Application.isPlaying && rendererController != null){
					rendererController.ApplyVisibility(bone.gameObject);
				}
            }
            else
            {
                if (attachment.asset == null)
                    return;

                // A slot that already holds an instance is left as it is, so repeated calls do not
                // spawn duplicates.
                if (attachment.instance != null)
                    return;

                // Only Always slots record the asset's hash, and their currentHash is reset to 0.
                if (attachment.attachMode == AttachMode.Always)
                {
                    attachments[index].hash = AssetLink.GetHash(attachment.asset);
                    attachments[index].currentHash = 0;
                }

                var instance = Globals.EffectPool.Claim(attachment.asset, EffectPool.Placement.AttachedLS(bone, attachment.localPosition, attachment.localRotation));
                // OnValidate checks this name pattern to tell a slot's own instance from a copied
                // reference.
                instance.name = "[" + attachment.id + "] " + attachment.asset.name;
                instance.transform.localScale = new Vector3(attachment.localScale, attachment.localScale, attachment.localScale);

                var instanceTransform = instance.transform;
                // Written through the array because Attachment is a struct and attachment is a
                // copy.
                attachments[index].instance = instanceTransform.gameObject;

                if (unitColoring != null)
                {
                    unitColoring.ApplyColor(instanceTransform.gameObject);
                }
                if( visualController != null ){
                	visualController.InitAttackTrails(instanceTransform.gameObject);
                }

				if (Application.isPlaying && rendererController != null){
					rendererController.ApplyVisibility(instanceTransform.gameObject);
				}
            }
        }

        public void Deactivate(int index)
        {
            if (index < 0 || index >= attachments.Length)
                return;

            var attachment = attachments[index];
            if (attachment.attachMode == AttachMode.OnlyActivateBone)
            {
                if (attachment.instance != null)
                {
                    attachment.instance = null;
                }

                // The bone is disabled, not destroyed, so a later Activate can switch it on again.
                var bone = GetBone(attachment.boneName);
                if (bone == null)
                    return;
                bone.gameObject.SetActive(false);
            }
            else
            {
                if (attachment.instance == null)
                    return;

                Globals.ReleaseEffect(attachment.instance, EffectPool.ReleaseOptions.NoFadeout);
            }

            attachments[index].instance = null;
            if (this.visualController != null)
            {
                // attackTrais are now detached from visual controller and need to be resettet.
                visualController.InitAttackTrails(null);
            }
        }

        public void SpawnOnce(int index, GameObject prefab)
        {
            if (index < 0 || index >= attachments.Length)
                return;

            // Claims a pooled copy at the slot's bone and placement without storing it in the
            // slot, so IsActive and Deactivate do not track it. When prefab is null, the slot's
            // asset is used instead.
            var attachment = attachments[index];
            if (prefab == null)
                prefab = attachment.asset;

            if (prefab == null)
                return;

            var bone = GetBone(attachment.boneName);
            if (bone == null)
                return;

            var instance = Globals.EffectPool.Claim(prefab, EffectPool.Placement.AttachedLS(bone, attachment.localPosition, attachment.localRotation)).transform;
            instance.localScale = new Vector3(attachment.localScale, attachment.localScale, attachment.localScale);
        }

        public void SetReplacements(Attachment[] replacements)
        {
            // Each slot whose id equals a replacement id is overwritten with the replacement. A
            // slot that was active is deactivated first and then activated again with the new
            // data, so its visible state is kept.
            for (int r = 0; r < replacements.Length; ++r)
            {
                for (int i = 0; i < attachments.Length; ++i)
                {
                    if (attachments[i].id == replacements[r].id)
                    {
                        var wasActive = IsActive(i);

                        if (wasActive)
                            Deactivate(i);

                        attachments[i] = replacements[r];

                        if (wasActive)
                            Activate(i);
                    }
                }
            }
        }

        /// <summary>
        /// A value type: reading attachments[i] into a local gives a copy, so changes that must
        /// persist are written through attachments[index].
        /// </summary>
        [Serializable]
        public struct Attachment
        {
            public string id;
            public Transform assignPosition;
            public AttachMode attachMode;
            public string boneName;
            public GameObject asset;
            [HideInInspector]
            public int currentHash;
            [HideInInspector]
            public int hash;
            public Vector3 localPosition;
            public Quaternion localRotation;
            public float localScale;
            [HideInInspector]
            public GameObject instance;
        }
    }
}
