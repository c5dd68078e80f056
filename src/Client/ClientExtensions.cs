using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Client;
using Seltalia.Shared;
using SeltaliaAsync.Evil.MeshBaking;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Component lookups on a game object and its hierarchy. Cmp is GetComponent; CmpAll walks the
/// object and its children depth first without allocating arrays (the walk state comes from
/// ListPool and goes back there on Dispose, so use it in a foreach or a using block).
/// </summary>
public static class ComponentExtensions
{
	public static T Cmp<T>(this GameObject go) where T : class
	{
		return go == null ? null : go.GetComponent<T>();
	}

	public static T Cmp<T>(this Component c) where T : class
	{
		return c == null ? null : c.GetComponent<T>();
	}

	/// <summary>The first T on the object or one of its parents, active or not.</summary>
	public static T CmpParent<T>(this GameObject go) where T : class
	{
		for (var t = go == null ? null : go.transform; t != null; t = t.parent)
		{
			var result = t.GetComponent<T>();
			if (result != null && !(result is Object && (Object)(object)result == null))
				return result;
		}
		return null;
	}

	public static T CmpParent<T>(this Component c) where T : class
	{
		return c == null ? null : c.gameObject.CmpParent<T>();
	}

	/// <summary>Every T on the object (if includeSelf) and below it; inactive children only with includeInactive.</summary>
	public static ChildComponentEnum<T> CmpAll<T>(this GameObject go, bool includeInactive = false, bool includeSelf = true) where T : class
	{
		return new ChildComponentEnum<T>(go == null ? null : go.transform, includeInactive, includeSelf);
	}

	public static ChildComponentEnum<T> CmpAll<T>(this Component c, bool includeInactive = false, bool includeSelf = true) where T : class
	{
		return new ChildComponentEnum<T>(c == null ? null : c.transform, includeInactive, includeSelf);
	}

	/// <summary>Depth-first enumeration of the components of type T in a hierarchy.</summary>
	public sealed class ChildComponentEnum<T> : IEnumerable<T>, IEnumerator<T> where T : class
	{
		/// <summary>One level of the walk: a transform, its components of type T still to yield and the next child to enter.</summary>
		public struct LevelData
		{
			public Transform transform;
			public int nextComponent;
			public int nextChild;
		}

		readonly Transform root;
		readonly bool includeInactive;
		readonly bool includeSelf;
		List<LevelData> stack;
		List<T> components;
		/// <summary>The component the last MoveNext reached (the same as Current).</summary>
		public T current;
		bool started;

		public ChildComponentEnum(Transform root, bool includeInactive, bool includeSelf)
		{
			this.root = root;
			this.includeInactive = includeInactive;
			this.includeSelf = includeSelf;
		}

		public T Current { get { return current; } }
		object IEnumerator.Current { get { return current; } }

		public ChildComponentEnum<T> GetEnumerator() { return this; }
		IEnumerator<T> IEnumerable<T>.GetEnumerator() { return this; }
		IEnumerator IEnumerable.GetEnumerator() { return this; }

		bool Enter(Transform t)
		{
			if (!includeInactive && !t.gameObject.activeSelf)
				return false;
			stack.Add(new LevelData { transform = t });
			components.Clear();
			return true;
		}

		public bool MoveNext()
		{
			if (!started)
			{
				started = true;
				if (root == null)
					return false;
				stack = ListPool<LevelData>.Get();
				components = ListPool<T>.Get();
				if (!Enter(root))
					return false;
				if (!includeSelf)
				{
					var top = stack[0];
					top.nextComponent = int.MaxValue;
					stack[0] = top;
				}
			}
			if (stack == null)
				return false;
			while (stack.Count > 0)
			{
				int last = stack.Count - 1;
				var level = stack[last];
				if (level.nextComponent != int.MaxValue)
				{
					if (level.nextComponent == 0)
					{
						components.Clear();
						level.transform.GetComponents(components);
					}
					if (level.nextComponent < components.Count)
					{
						current = components[level.nextComponent];
						level.nextComponent++;
						stack[last] = level;
						return true;
					}
					level.nextComponent = int.MaxValue;
					stack[last] = level;
				}
				if (level.transform != null && level.nextChild < level.transform.childCount)
				{
					var child = level.transform.GetChild(level.nextChild);
					level.nextChild++;
					stack[last] = level;
					Enter(child);
					continue;
				}
				stack.RemoveAt(last);
				// The components list belongs to the level on top; the parent's were used up already.
			}
			current = null;
			return false;
		}

		public void Reset()
		{
			Dispose();
			started = false;
		}

		public void Dispose()
		{
			if (stack != null)
				ListPool<LevelData>.Free(ref stack);
			if (components != null)
				ListPool<T>.Free(ref components);
			current = null;
		}
	}
}

/// <summary>Hierarchy, renderer and collection helpers of the client.</summary>
public static class ClientExtensions
{
	// ---------------------------------------------------------------- components

	public static T GetOrAddComponent<T>(this GameObject go) where T : Component
	{
		return UtilsClient.GetOrAddComponent<T>(go);
	}

	public static T GetOrAddComponent<T>(this Component c) where T : Component
	{
		return UtilsClient.GetOrAddComponent<T>(c);
	}

	/// <summary>Fills result with the enabled T of the active objects in the hierarchy (for non-Behaviours: every one).</summary>
	public static void GetEnabledComponentsInChildren<T>(this GameObject go, List<T> result) where T : Component
	{
		result.Clear();
		foreach (var c in go.CmpAll<T>())
		{
			var b = c as Behaviour;
			if (b == null || b.enabled)
				result.Add(c);
		}
	}

	// ---------------------------------------------------------------- hierarchy

	/// <summary>The first transform below t (depth first, t excluded) with the name, or null.</summary>
	public static Transform FindChildRecursive(this Transform t, string name)
	{
		if (t == null)
			return null;
		for (int i = 0; i < t.childCount; i++)
		{
			var child = t.GetChild(i);
			if (child.name == name)
				return child;
			var found = child.FindChildRecursive(name);
			if (found != null)
				return found;
		}
		return null;
	}

	/// <summary>The nearest parent of t with the name, or null.</summary>
	public static Transform FindParentRecursive(this Transform t, string name)
	{
		for (var p = t == null ? null : t.parent; p != null; p = p.parent)
			if (p.name == name)
				return p;
		return null;
	}

	public static GameObject GetChild(this GameObject go, string path)
	{
		return GameObjectUtil.GetChild(go, path);
	}

	public static GameObject GetOrAddChild(this GameObject go, string path)
	{
		return GameObjectUtil.GetOrAddChild(go, path);
	}

	public static Transform GetOrAddChild(this Transform t, string path)
	{
		return TransformUtilsShared.GetOrAddChild(t, path);
	}

	/// <summary>The direct children.</summary>
	public static IEnumerable<GameObject> GetChildren(this GameObject go)
	{
		var t = go.transform;
		for (int i = 0; i < t.childCount; i++)
			yield return t.GetChild(i).gameObject;
	}

	/// <summary>All objects below go, depth first; inactive ones (and what is below them) only with includeInactive.</summary>
	public static IEnumerable<GameObject> GetChildrenRecursive(this GameObject go, bool includeInactive = true)
	{
		var t = go.transform;
		for (int i = 0; i < t.childCount; i++)
		{
			var child = t.GetChild(i).gameObject;
			if (!includeInactive && !child.activeSelf)
				continue;
			yield return child;
			foreach (var below in child.GetChildrenRecursive(includeInactive))
				yield return below;
		}
	}

	public static IEnumerable<GameObject> GetSelfAndChildrenRecursive(this GameObject go)
	{
		yield return go;
		foreach (var child in go.GetChildrenRecursive())
			yield return child;
	}

	public static void PutIntoContainer(this GameObject go, GameObjectContainers container)
	{
		go.transform.parent = GameObjectUtil.GetContainer(container);
	}

	public static void PutIntoContainer(this GameObject go, Transform container)
	{
		go.transform.parent = container;
	}

	/// <summary>Parents the object under the scene path made of the names (created as needed).</summary>
	public static void PutIntoHierarchy(this GameObject go, params string[] path)
	{
		go.transform.parent = TransformUtilsShared.GetOrAddChild(null, string.Join("/", path));
	}

	/// <summary>Moves the object to the temp container, where it is not saved with the scene; optionally renames it.</summary>
	public static void MakeTemp(this GameObject go, string name = null)
	{
		if (name != null)
			go.name = name;
		go.PutIntoContainer(GameObjectContainers.TempGameObjects);
		go.SetHideFlags(EvilSettings.HideTempGameObjects ? GoodHideFlags.HideAndDontSave : GoodHideFlags.DontSave);
	}

	public static void SetHideFlagsRecursive(this GameObject go, GoodHideFlags flags)
	{
		foreach (var o in go.GetSelfAndChildrenRecursive())
			o.SetHideFlags(flags);
	}

	public static T CreatePrefabIfPossible<T>(this T prefab) where T : Object
	{
		return GameObjectUtil.CreatePrefabIfPossible(prefab);
	}

	/// <summary>SendMessage to the object and to every object below it.</summary>
	public static void SendMessageDownwards(this GameObject go, string method, SendMessageOptions options = SendMessageOptions.RequireReceiver)
	{
		go.BroadcastMessage(method, options);
	}

	// ---------------------------------------------------------------- renderers and colliders

	public static void SetRenderersVisible(this GameObject go, bool visible)
	{
		if (go == null)
			return;
		foreach (var r in go.CmpAll<Renderer>(true))
			r.enabled = visible;
	}

	/// <summary>Sets the main colour of every material of every renderer in the hierarchy (instancing the materials).</summary>
	public static void SetRenderersColorAllMaterials(this GameObject go, Color color)
	{
		if (go == null)
			return;
		foreach (var r in go.CmpAll<Renderer>(true))
			foreach (var m in r.materials)
				if (m != null && m.HasProperty("_Color"))
					m.color = color;
	}

	public static void SetCollidersActive(this GameObject go, bool active)
	{
		if (go == null)
			return;
		foreach (var c in go.CmpAll<Collider>(true))
			c.enabled = active;
	}

	/// <summary>Gives a hierarchy with particle systems a culling component, unless it has one.</summary>
	public static void Hack_AddParticleCulling(this GameObject go)
	{
		if (go == null || go.GetComponent<ParticleSystem>() == null && go.GetComponentsInChildren<ParticleSystem>(true).Length == 0)
			return;
		if (go.GetComponent<CullParticleSystem>() != null || go.GetComponent<CullParticleSystemHierarchy>() != null)
			return;
		go.AddComponent<CullParticleSystemHierarchy>();
	}

	/// <summary>The two end points of the capsule's axis and its radius, in world space.</summary>
	public static void GetWorldSpaceParameters(this CapsuleCollider capsule, out Vector3 point0, out Vector3 point1, out float radius)
	{
		var t = capsule.transform;
		var scale = t.lossyScale;
		Vector3 axis;
		float axisScale, radiusScale;
		switch (capsule.direction)
		{
		case 0:
			axis = Vector3.right; axisScale = Mathf.Abs(scale.x); radiusScale = Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)); break;
		case 2:
			axis = Vector3.forward; axisScale = Mathf.Abs(scale.z); radiusScale = Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y)); break;
		default:
			axis = Vector3.up; axisScale = Mathf.Abs(scale.y); radiusScale = Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.z)); break;
		}
		radius = capsule.radius * radiusScale;
		float half = Mathf.Max(capsule.height * axisScale * 0.5f - radius, 0f);
		var center = t.TransformPoint(capsule.center);
		var worldAxis = t.TransformDirection(axis).normalized;
		point0 = center + worldAxis * half;
		point1 = center - worldAxis * half;
	}

	// ---------------------------------------------------------------- positions

	public static PosHead GetPosHead(this Transform t)
	{
		return new PosHead(t.position.ToPos(), t.rotation.ToHeading());
	}

	public static Vector3 GetGroundPosition(this Vector3 position)
	{
		return Picking.GetGroundPosition(position);
	}

	public static Vector3 WorldToGUIPoint(this Vector3 world, out bool isOnScreen)
	{
		return EvilUI.WorldToGUIPoint(world, out isOnScreen);
	}

	/// <summary>Squared distance of the point from the ray's line.</summary>
	public static float DistanceSq(this Vector3 point, Ray ray)
	{
		var toPoint = point - ray.origin;
		return Vector3.Cross(ray.direction.normalized, toPoint).sqrMagnitude;
	}

	/// <summary>Reads the vector in the coordinate type TFrom and gives it as TTo (Pos, Heading, Vector3 or Quaternion).</summary>
	public static TTo ConvertCoordTypes<TFrom, TTo>(this Vector3 v)
	{
		object from;
		if (typeof(TFrom) == typeof(Pos)) from = v.ToPos();
		else from = v;
		object to;
		if (typeof(TTo) == typeof(Heading))
			to = from is Pos ? ((Pos)from).ToHeading() : Quaternion.LookRotation((Vector3)from).ToHeading();
		else if (typeof(TTo) == typeof(Pos))
			to = from is Pos ? from : ((Vector3)from).ToPos();
		else if (typeof(TTo) == typeof(Quaternion))
			to = Quaternion.LookRotation(from is Pos ? ((Pos)from).ToVector3Zero() : (Vector3)from);
		else
			to = from is Pos ? ((Pos)from).ToVector3Zero() : from;
		return (TTo)to;
	}

	public static EvilTerrain GetTerrainContaining(this Pos pos)
	{
		return EvilTerrain.GetTerrainContaining(pos);
	}

	public static int PosToRegionIndex(this Pos pos)
	{
		return RegionShared.PosToRegionIndex(pos);
	}

	/// <summary>The tiles the entity (template) needs free when placed at loc.</summary>
	public static EvilBounds GetDimReq(this IEntityAccess entity, PosHead loc)
	{
		return GimmickClient.GetDimReq(entity, loc);
	}

	public static bool IsMine(this Component c)
	{
		return OwnerClient.IsMine(c);
	}

	// ---------------------------------------------------------------- collections

	/// <summary>Adds all items of the sequence (List.AddRange under the project's name).</summary>
	public static void Append<T>(this List<T> list, IEnumerable<T> items)
	{
		if (ReferenceEquals(list, items))
			items = items.ToArray();
		list.AddRange(items);
	}

	public static bool AppendUnique<T>(this List<T> list, T item)
	{
		if (list.Contains(item))
			return false;
		list.Add(item);
		return true;
	}

	public static void AppendUnique<T>(this List<T> list, IEnumerable<T> items)
	{
		foreach (var item in items)
			list.AppendUnique(item);
	}

	public static ROList<T> ReadOnly<T>(this List<T> list)
	{
		return new ROList<T>(list);
	}

	/// <summary>Runs the visitor on every item and returns (in a new list) those it answered true for.</summary>
	public static List<T> Peek<T>(this IEnumerable<T> items, Func<T, bool> visit)
	{
		var result = new List<T>();
		foreach (var item in items)
			if (visit(item))
				result.Add(item);
		return result;
	}

	/// <summary>True when at least one entry has a mesh.</summary>
	public static bool AnyContent(this AsyncMeshAndMaterialValueType[] meshes)
	{
		if (meshes == null)
			return false;
		for (int i = 0; i < meshes.Length; i++)
			if (meshes[i].mesh != null)
				return true;
		return false;
	}

	public static bool AnyContent(this AsyncMeshAndMaterial[] meshes)
	{
		if (meshes == null)
			return false;
		for (int i = 0; i < meshes.Length; i++)
			if (meshes[i] != null && meshes[i].mesh != null)
				return true;
		return false;
	}

	// ---------------------------------------------------------------- types

	static readonly Dictionary<Type, object> defaultInstances = new Dictionary<Type, object>();

	/// <summary>A shared instance made with the parameterless constructor (ScriptableObjects through CreateInstance); null if there is none. Don't change it.</summary>
	public static object GetDefaultInstance(this Type type)
	{
		object result;
		lock (defaultInstances)
			if (defaultInstances.TryGetValue(type, out result))
				return result;
		try
		{
			if (typeof(ScriptableObject).IsAssignableFrom(type))
				result = ScriptableObject.CreateInstance(type);
			else if (type.IsValueType || type.GetConstructor(Type.EmptyTypes) != null)
				result = Activator.CreateInstance(type);
		}
		catch (Exception)
		{
			result = null;
		}
		lock (defaultInstances)
			defaultInstances[type] = result;
		return result;
	}

	/// <summary>The rich-text colour tag for the colour (see UtilsClient.ToUIColor).</summary>
	public static string ToUIColor(this Color color)
	{
		return UtilsClient.ToUIColor(color);
	}

	public static UpgradeToTMPro FromGameObject(this GameObject go)
	{
		return UpgradeToTMPro.FromGameObject(go);
	}
}

namespace Seltalia.Client
{
	public static class GameObjectExtensions
	{
		/// <summary>Sets the object and every object below it active or inactive.</summary>
		public static void SetActiveRecursive(GameObject go, bool active)
		{
			if (go == null)
				return;
			go.SetActive(active);
			var t = go.transform;
			for (int i = 0; i < t.childCount; i++)
				SetActiveRecursive(t.GetChild(i).gameObject, active);
		}
	}
}
