/*
 * Keeps one editor-created instance of a prefab asset under this object and records a hash of the
 * source asset. InitAssetLinkInThis destroys any previous instance, remembering its local
 * placement. It then instantiates the asset under targetToAttach, or this transform when that is
 * unset. Next it notifies the IAssetLinkCallbacks and then the IAssetLinkCallbackLate components
 * on this GameObject, and finally adds or refreshes a DefaultEventHandler on the instance.
 * DestroyAssetInstance and DetachInstance clear the instance reference, hash and version together.
 */
using UnityEngine;
using System.Linq;
using Seltalia.Client;
using Seltalia.Shared;
using System;
using System.IO;
using UnityEditor;


namespace Seltalia.Client
{
    public class AssetLink : EvilBehaviour
    {
        public const string CHILD_NAME_BASE = "_AssetLink";

		[SerializeField] private GameObject asset;
		[SerializeField] private Transform targetToAttach;
		[SerializeField] private GameObject instance;
		[SerializeField][HideInInspector] private int instanceVersion = 0;
		
		[HideInInspector][SerializeField]
		private int hash = 0;
		
		/// <summary>
		/// DestroyAssetInstance fills these from the old instance and the next InitAssetLinkInThis
		/// applies them, so re-linking keeps the placement. They are not serialized, so after a
		/// reload the defaults below apply.
		/// </summary>
		[NonSerialized][HideInInspector]
		private Vector3 attachLocalPosition = Vector3.zero;
		[NonSerialized][HideInInspector]
		private Quaternion attachLocalRotation = Quaternion.identity;
		[NonSerialized][HideInInspector]
		private Vector3 attachLocalScale = Vector3.one;
		
		
		/// <summary>
		/// Animation event function names that cause a DefaultEventHandler to be added when any
		/// clip of the instance calls one of them.
		/// </summary>
		public static string[] DefaultEventNames = new[]
        {
            "Spawn",
            "SetProp",
            "Hide",
            "OnEffect",
            "Attach",
            "Detach",
            "CameraShake",
            "AttackTrailEnable",
            "AttackTrailDisable",
            "PlaySoundFX",
            "FlashBang",
            "SkillEvent_Custom1",
            "SkillEvent_Custom2",
            "SkillEvent_Custom3",
            "SkillEvent_Custom4"
        };

        public GameObject Asset
        {
            get { return asset; }
            set { this.asset = value; }
        }

		public int InstanceVersion {
			get { return instanceVersion; }
			set { instanceVersion = value; }
		}

		public int Hash {
			get { return hash; }
			set { hash = value; }
		}

		/// <summary>
		/// The optional writer is passed through to AssetHashCalculator, so LogAssetLink can
		/// capture the calculation in a file.
		/// </summary>
		public static int GetHash(GameObject asset, StreamWriter sw = null)
		{
			return AssetHashCalculator.VersionHash(AssetHashCalculator.GetHash(asset, sw), 3);
		}
		
		public GameObject GetAssetInstance()
		{
			return instance;
		}

		public GameObject GetTargetToAttach(){
			return targetToAttach == null ? null : targetToAttach.gameObject;
		}
		
		public void InitAssetLinkInThis()
		{
			// EditorUtility.IsPersistent is true for objects stored on disk, such as prefab
			// assets, so only scene objects get an instance.
			if (UnityEditor.EditorUtility.IsPersistent(this))
				throw new InvalidOperationException("AssetLink.InitAssetLinkInThis may only be called on scene instances");
			
			DestroyAssetInstance();
			
			if (Asset == null)
				return;
			
			GameObject instance = (GameObject)GameObject.Instantiate(Asset, transform.position, transform.rotation);

			instance.Hack_AddParticleCulling();
			
			instance.name = GetUniqueChildName(transform, Asset.name + CHILD_NAME_BASE);
			// The parent is set with worldPositionStays false and the local transform is then
			// overwritten, so the position and rotation passed to Instantiate do not survive.
			instance.transform.SetParent(targetToAttach != null ? targetToAttach : transform , false);
			instance.transform.localPosition = attachLocalPosition;
			instance.transform.localRotation = attachLocalRotation;
			instance.transform.localScale = attachLocalScale;
			this.instance = instance;


			hash = GetHash(asset);
			instanceVersion = 0;

			
			// Every regular callback on this GameObject runs before any late callback. Each call
			// is wrapped, so a throwing handler is logged and does not stop the rest.
			foreach (IAssetLinkCallbacks callback in gameObject.GetComponents(typeof(IAssetLinkCallbacks)))
			{
				try
				{
					callback.OnAssetLinkCreated(this, instance);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			
			foreach (IAssetLinkCallbackLate callback in gameObject.GetComponents(typeof(IAssetLinkCallbackLate)))
			{
				try
				{
					callback.OnAssetLinkCreatedLate(this, instance);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			
			ScanForDefaultEventHandler(instance);
		}

		[ContextMenu("LogAssetLink")]
		public void LogAssetLink()
		{

			// Overwrites assetlink.txt in the process working directory on each call.
			using (StreamWriter logFileStream = new StreamWriter("assetlink.txt", false))
			{
				GetHash(asset, logFileStream);
			}
		}
		

		public void DestroyAssetInstance()
		{
			if (UnityEditor.EditorUtility.IsPersistent(this))
				throw new InvalidOperationException("AssetLink.InitAssetLinkInThis may only be called on scene instances");
			
			GameObject instance = GetAssetInstance();
			if (instance == null)
				return;

			attachLocalPosition = instance.transform.localPosition;
			attachLocalRotation = instance.transform.localRotation;
			attachLocalScale = instance.transform.localScale;
			
			instance.transform.SetParent(null, false);
			instance.DestroyCorrectly();
			
			DetachInstance();
		}
		
		/// <summary>
		/// Clears the reference, version and hash without destroying anything, so whatever the
		/// instance was is left to the caller.
		/// </summary>
		public void DetachInstance()
		{
			this.instance = null;
			this.instanceVersion = 0;
			this.hash = 0;
		}

		/// <summary>
		/// Returns baseName if no child has that name, otherwise appends a counter. With children
		/// Tree_AssetLink and Tree_AssetLink_0 present, the result is Tree_AssetLink_1.
		/// </summary>
		private string GetUniqueChildName(Transform parent, string baseName)
		{
			string result = baseName;
			int counter = 0;
			while (parent.FindChild(result) != null)
				result = baseName + "_" + (counter++);
			return result;
		}

		
		/// <summary>
		/// Adds at most one DefaultEventHandler. An existing handler only gets its bones refreshed.
		/// Otherwise a handler is added if any child has a CommonBone, or failing that, if any
		/// animation clip event calls a name in DefaultEventNames.
		/// </summary>
		private static void ScanForDefaultEventHandler(GameObject go)
		{
			var handler = go.GetComponent<DefaultEventHandler>();
			if (handler != null)
			{
				handler._Editor_FindCommonBones();
				return;
			}
			
			if (go.GetComponentInChildren<CommonBone>() != null)
			{
				go.AddComponent<DefaultEventHandler>()._Editor_FindCommonBones();
				return;
			}
			
			var clips = AnimationUtility.GetAnimationClips(go);
			foreach (var clip in clips)
			{
				var events = AnimationUtility.GetAnimationEvents(clip);
				for (int i = 0; i < events.Length; ++i)
				{
					if (DefaultEventNames.Contains(events[i].functionName))
					{
						go.AddComponent<DefaultEventHandler>()._Editor_FindCommonBones();
						return;
					}
				}
			}
		}
    }
}
