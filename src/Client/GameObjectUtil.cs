using System;
using System.Collections.Generic;
using System.Linq;
using SeltaliaAsync;
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// Static helpers for scene containers, temporary objects and prefab instancing. Containers are
	/// cached per enum value, so the enum's integer values index the cache.
	/// </summary>
	public static class GameObjectUtil
	{
		static List<Transform> containers = new List<Transform>();

		static void CreateContainer(
			GameObjectContainers value
		)
		{
			// Pad the cache with nulls so the enum value can be used directly as an index, even
			// when values are created out of order.
			while ((int)value > containers.Count - 1)
				containers.Add(null);
			
			string name = GetContainerName(value);
			// An object with this name may already exist in the scene, so reuse it before creating
			// a duplicate root.
			GameObject go = UnityEngine.GameObject.Find(name);
			if (!go)
				go = new GameObject(name);
			// this containers we don't want in the way when debugging
			if (value == GameObjectContainers.TempGameObjects)
				go.SetHideFlags(EvilSettings.HideTempGameObjects ? GoodHideFlags.HideAndDontSave : GoodHideFlags.DontSave);
			
			containers[(int)value] = go.transform;
		}

		public static Transform GetContainer(
			GameObjectContainers container
		)
		{
			int index = (int)container;
			// A cached entry can be null because of padding, or because the destroyed object
			// compares equal to null. Either case rebuilds the container.
			if (containers.Count <= index || containers[index] == null)
				CreateContainer(container);
			return containers[index];
		}

		public static string GetContainerName(
			GameObjectContainers container
		)
		{
			switch (container)
			{
			case GameObjectContainers.RuntimeObjects:
				return "Runtime Objects";
			case GameObjectContainers.TempGameObjects:
				return "Temp Game Objects";
			default:
				return container.ToString();
			}
		}
			
		public static GameObject FindTemp(
			string name
		)
		{
			Transform container = GetContainer(GameObjectContainers.TempGameObjects);
			// Only direct children of the temp container are matched by name.
			Transform result = container.transform.FindChild(name);
			if (result == null)
				return null;
			return result.gameObject;
		}

		/// <summary>
		/// Returns null for a missing prefab. Otherwise the instance's component of type T, which
		/// may itself be null.
		/// </summary>
		public static T ClaimRuntimePooled<T>(
			T prefab
		)
			where T : Component
		{
			if (!prefab)
				return null;
			return ClaimRuntimePooled(prefab.gameObject).GetComponent<T>();
		}
		
		public static GameObject ClaimRuntimePooled(
			GameObject prefab
		)
		{
			if (!prefab)
				return null;
			GameObject result;
			// Nothing is pooled here. Every claim instantiates a fresh copy, and FreeRuntimePooled
			// destroys it.
			result = (GameObject)GameObject.Instantiate(prefab);
			result.PutIntoContainer(GameObjectContainers.RuntimeObjects);
			return result;
		}

		public static void FreeRuntimePooled(
			GameObject obj
		)
		{
			GameObject.Destroy(obj);
		}
		
		public static GameObject CreateInContainer(
			string name,
			GameObjectContainers container
		)
		{
			GameObject result = new GameObject(name);
			result.PutIntoContainer(container);
			return result;
		}
		
		public static GameObject CreateTemp(
			string name
		)
		{
			var result = new GameObject(name);
			result.MakeTemp();
			return result;
		}
		
		public static GameObject GetOrCreateTemp(
			string name
		)
		{
			// Returns an existing temp child with this name, and creates one only when none is
			// found.
			GameObject go = FindTemp(name);
			if (go)
				return go;
			return GameObjectUtil.CreateTemp(name);
		}
			
		public static T CreatePrefabIfPossible<T>(
			T prefab
		)
			where T : UnityEngine.Object
		{
			if (!prefab)
				return null;
			
			// if we're in the editor but not playing, we can instantiate the prefab directly, to keep any connections and overrides shown in the UI.
#if UNITY_EDITOR
			if (!Application.isPlaying)
				return (T)UnityEditor.PrefabUtility.InstantiatePrefab(prefab);
#endif
			
			// Instantiate appends a clone suffix to the name, so the prefab's name is restored.
			var instance = UnityEngine.Object.Instantiate<T>(prefab);
			instance.name = prefab.name;
			return instance;
		}

		/// <summary>
		/// Unlike ClaimRuntimePooled, there is no null check on the prefab.
		/// </summary>
		public static GameObject CreateRuntimeObject(
			GameObject prefab
		)
		{
			GameObject result;
			result = (GameObject)GameObject.Instantiate(prefab);
			result.PutIntoContainer(GameObjectContainers.RuntimeObjects);
			return result;
		}

		public static GameObject CreateRuntimeObject(
			string name
		)
		{
			// A null or empty name gets a fallback, so the object can still be found in the
			// hierarchy.
			if (string.IsNullOrEmpty(name))
				name = "GameObjectUtil.CreateRuntimeObject";
			
			GameObject result = new GameObject(name);
			result.PutIntoContainer(GameObjectContainers.RuntimeObjects);
			return result;
		}
		
		static void RemoveMeshDataComponents(
			GameObject go
		)
		{
			RemoveComponent<MeshRenderer>(go);
			RemoveComponent<SkinnedMeshRenderer>(go);
			RemoveComponent<MeshFilter>(go);
			RemoveComponent<Animator>(go);
			
			// Recurses into every child, so mesh, renderer and animator components are removed
			// from the whole subtree.
			for (int i = 0; i < go.transform.childCount; ++i)
				RemoveMeshDataComponents(go.transform.GetChild(i).gameObject);
		}
				
		static void RemoveComponent<T>(
			GameObject go
		)
			where T : Component
		{
			T comp = go.GetComponent<T>();
			if (!comp)
				return;
			// DestroyImmediate removes the component at once, rather than at the end of the frame.
			UnityEngine.Object.DestroyImmediate(comp);
		}
		
		/// <summary>
		/// Fills two parallel lists, depth first. The display list gets one '-' per depth level
		/// before '&gt;'. The absolute list gets slash-joined paths, e.g. "Root/Arm/Hand".
		/// </summary>
		public static void PopulateTransformList(Transform transform,  List<string> displayTransformList, List<string> absoluteTransformList, string displayPadding="", string absolutePath="")
		{
			/*
			 * adds the name of this GameObject and all its childrens GameObject names to a list 
			 */
		 
			displayTransformList.Add(displayPadding+">"+transform.name);

		    // absolute path
		    absoluteTransformList.Add(absolutePath + ( (absolutePath.Length>0) ? "/" : String.Empty ) + transform.name);
		
			for(int i=0;i<transform.childCount;i++)
				PopulateTransformList(transform.GetChild(i),displayTransformList, absoluteTransformList, displayPadding+"-", absolutePath + ( (absolutePath.Length>0) ? "/" : String.Empty ) + transform.name);
		}
		
		public static GameObject GetChild(
			GameObject root,
			string path
		)
		{
			Transform result = TransformUtilsShared.GetChild(root == null ? null : root.transform, path);
			return result == null ? null : result.gameObject;
		}

		public static GameObject GetOrAddChild(
			GameObject root,
			string path
		)
		{
			return TransformUtilsShared.GetOrAddChild(root == null ? null : root.transform, path).gameObject;
		}

		public static string GetPath(
			GameObject root,
			GameObject child
		)
		{
			return TransformUtilsShared.GetPath(root == null ? null : root.transform, child.transform);
		}
		
		public static GameObject FindChildIncludingInactive(
			this GameObject go,
			string childName
		)
		{
			if (!go)
				return null;
			Transform foundTransform = null;
			// CmpAll(true) also yields inactive transforms, which transform.Find would skip. The
			// parent check limits matches to direct children.
			foreach (var t in go.CmpAll<Transform>(true))
			{
				if (t.parent == go.transform && t.name == childName)
				{
					foundTransform = t;
					break;
				}
			}
			return foundTransform == null ? null : foundTransform.gameObject;
		}
		
		/// <summary>
		/// When worldPositionStays is false, the local position, rotation and scale are reapplied
		/// after reparenting, so the object keeps its local values under the new parent.
		/// </summary>
		public static void SetParent(
			this Transform transform,
			Transform parent,
			bool worldPositionStays
		)
		{
			if (worldPositionStays)
			{
				transform.parent = parent;
			}
			else
			{
				Vector3 localPos = transform.localPosition;
				Quaternion localOrientation = transform.localRotation;
				Vector3 localScale = transform.localScale;
				
				transform.parent = parent;

				transform.localPosition = localPos;
				transform.localRotation = localOrientation;
				transform.localScale = localScale;
			}
		}
		
		/// <summary>
		/// Returns an instance of the visual representaion of the given gameObject, search order is:
		/// 
		/// 1) AssetLink.TargetToAttach
		/// 2) AssetLink.GetAssetInstance
		/// 3) self gameObject
		/// </summary>
		public static UnityEngine.GameObject CreateVisualOnlyRepresentation(
			this UnityEngine.GameObject self
		)
		{
			if (self == null) return null;

			AssetLink link = self.GetComponent<AssetLink>();
			UnityEngine.GameObject assetObj = link != null ? (link.GetTargetToAttach() != null ? link.GetTargetToAttach() : link.GetAssetInstance()) : null;
			if (assetObj == null && self != null)
				assetObj = self;

			if (assetObj == null) return null;

			var assetTransform = assetObj.transform;
			// When the source has an identity local transform, a plain clone needs no extra root
			// or reset.
			if (assetTransform.localPosition == Vector3.zero && assetTransform.localRotation == Quaternion.identity && assetTransform.localScale == Vector3.one)
				return UnityEngine.GameObject.Instantiate(assetObj) as UnityEngine.GameObject;


			var assetObjClone = GameObject.Instantiate<GameObject>(assetObj).transform;

			// Cloning self resets the clone to identity, so it sits at the origin of whatever it
			// is parented to.
			if (assetObj == self)
			{
				assetObjClone.localPosition = Vector3.zero;
				assetObjClone.localRotation = Quaternion.identity;
				assetObjClone.localScale = Vector3.one;
				return assetObjClone.gameObject;
			}
			else
			{
				// A linked asset is wrapped in a new root named after the asset. Its local offset,
				// rotation and scale are kept on the child when a link exists.
				var newRoot = new GameObject(assetObj.name);
				assetObjClone.parent = newRoot.transform;

				if (link != null)
				{
					assetObjClone.localPosition = assetTransform.localPosition;
					assetObjClone.localRotation = assetTransform.localRotation;
					assetObjClone.localScale = assetTransform.localScale;
				}

				return newRoot;
			}
		}
	}
}
