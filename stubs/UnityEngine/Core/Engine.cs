// Stand-in for the Unity engine: the runtime behind the object model. It keeps the live objects, calls the
// MonoBehaviour messages by reflection as the engine does, steps coroutines and invokes, and runs the frame loop.
// A console player calls RunFrame; SceneLoading lets the program create a loaded scene's root objects, ResourceLoading
// the assets Resources.Load finds by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine.StandIn
{
	public static class Engine
	{
		// Called with the scene name when Application.LoadLevel takes effect at the end of a frame.
		public static Action<string> SceneLoading;
		// Set by Application.Quit.
		public static bool QuitRequested;
		// Seconds each frame lasts; 0 takes the real time passed since the last frame.
		public static float FixedFrameTime;
		// Called once at the end of every frame, as the editor calls its update while the game plays; the editor
		// stand-in hands in EditorApplication.update.
		public static Action EditorUpdate;
		// Called with the path when Resources.Load finds no file there: the program gives the asset it builds for that
		// path (a placeholder of an asset that is not written), or null.
		public static Func<string, Object> ResourceLoading;
		// Scene names by build index, for the index OnLevelWasLoaded is given.
		public static readonly List<string> SceneNames = new List<string>();

		static readonly List<GameObject> s_GameObjects = new List<GameObject>();
		static readonly List<ScriptableObject> s_ScriptableObjects = new List<ScriptableObject>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, float>> s_PendingDestroys = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();
		static readonly Stopwatch s_Clock = Stopwatch.StartNew();
		static float s_LastRealTime;
		static bool s_QuitSent;
		static string s_PendingLevel;

		sealed class InvokeEntry
		{
			public MonoBehaviour Target;
			public string Method;
			public float Time;
			public float Repeat;
		}

		internal static float RealTime { get { return (float)s_Clock.Elapsed.TotalSeconds; } }

		internal static void Register(GameObject go)
		{
			s_GameObjects.Add(go);
		}

		internal static void Register(ScriptableObject so)
		{
			s_ScriptableObjects.Add(so);
		}

		// ---- messages ----

		static MethodInfo FindMethod(Type type, string name, bool withArg)
		{
			string key = type.AssemblyQualifiedName + ":" + name + ":" + withArg;
			MethodInfo found;
			if (s_Methods.TryGetValue(key, out found))
				return found;
			MethodInfo other = null;
			for (Type t = type; t != null && found == null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition)
						continue;
					int n = m.GetParameters().Length;
					if (n == (withArg ? 1 : 0))
					{
						found = m;
						break;
					}
					if (n <= 1 && other == null)
						other = m;
				}
			}
			if (found == null)
				found = other;
			s_Methods[key] = found;
			return found;
		}

		// Calls a message on one object; returns whether it had the method. Exceptions are logged, as the engine does.
		internal static bool Call(Object target, string name, object arg, bool hasArg, out object result)
		{
			result = null;
			MethodInfo m = FindMethod(target.GetType(), name, hasArg);
			if (m == null)
				return false;
			ParameterInfo[] ps = m.GetParameters();
			object[] args;
			if (ps.Length == 0)
				args = null;
			else if (hasArg)
				args = new object[] { arg };
			else
				args = new object[] { ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null };
			try
			{
				result = m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e, target);
			}
			catch (ArgumentException e)
			{
				Debug.LogException(e, target);
			}
			return true;
		}

		static void Message(MonoBehaviour mb, string name)
		{
			object result;
			Call(mb, name, null, false, out result);
		}

		static void Message(MonoBehaviour mb, string name, object arg)
		{
			object result;
			Call(mb, name, arg, true, out result);
		}

		internal static void SendMessage(GameObject go, string methodName, object value, bool hasValue, SendMessageOptions options)
		{
			bool received = false;
			if (go.activeInHierarchy)
			{
				foreach (Component c in go.m_Components.ToArray())
				{
					object result;
					if (c is MonoBehaviour && !c.m_Destroyed && Call(c, methodName, value, hasValue, out result))
						received = true;
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!", go);
		}

		internal static void SendMessageUpwards(GameObject go, string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			for (Transform t = go.m_Transform; t != null; t = t.m_Parent)
			{
				if (!t.gameObject.activeInHierarchy)
					continue;
				foreach (Component c in t.gameObject.m_Components.ToArray())
				{
					object result;
					if (c is MonoBehaviour && !c.m_Destroyed && Call(c, methodName, value, true, out result))
						received = true;
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!", go);
		}

		internal static void BroadcastMessage(GameObject go, string methodName, object value, bool hasValue, SendMessageOptions options)
		{
			bool received = false;
			foreach (Transform t in go.m_Transform.GetComponentsInChildren<Transform>(false))
			{
				foreach (Component c in t.gameObject.m_Components.ToArray())
				{
					object result;
					if (c is MonoBehaviour && !c.m_Destroyed && Call(c, methodName, value, hasValue, out result))
						received = true;
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!", go);
		}

		// ---- components ----

		internal static bool TypeHasName(Type t, string name)
		{
			for (; t != null; t = t.BaseType)
				if (t.Name == name || t.FullName == name)
					return true;
			return false;
		}

		internal static void CollectComponents(GameObject go, Type type, List<Component> list)
		{
			foreach (Component c in go.m_Components)
				if (!c.m_Destroyed && type.IsInstanceOfType(c))
					list.Add(c);
		}

		internal static void CollectComponents<T>(GameObject go, List<T> list)
		{
			foreach (Component c in go.m_Components)
				if (!c.m_Destroyed && c is T)
					list.Add((T)(object)c);
		}

		internal static void CollectInChildren(Transform t, Type type, bool includeInactive, List<Component> list)
		{
			if (t == null || (!includeInactive && !t.gameObject.activeInHierarchy))
				return;
			CollectComponents(t.gameObject, type, list);
			foreach (Transform c in t.m_Children.ToArray())
				CollectInChildren(c, type, includeInactive, list);
		}

		internal static Component FirstInChildren(Transform t, Type type, bool includeInactive)
		{
			if (t == null || (!includeInactive && !t.gameObject.activeInHierarchy))
				return null;
			Component found = t.gameObject.GetComponent(type);
			if (found != null)
				return found;
			foreach (Transform c in t.m_Children)
			{
				found = FirstInChildren(c, type, includeInactive);
				if (found != null)
					return found;
			}
			return null;
		}

		// As the engine's serializer does, a new object's serialized event fields hold an event (with no listeners).
		static object Create(Type type)
		{
			object created = Activator.CreateInstance(type, true);
			for (Type t = type; t != null; t = t.BaseType)
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (typeof(Events.UnityEventBase).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract && field.GetValue(created) == null
						&& (field.IsPublic || field.IsDefined(typeof(SerializeField), false)))
						field.SetValue(created, Activator.CreateInstance(field.FieldType));
			return created;
		}

		internal static Component AddComponentRaw(GameObject go, Type type)
		{
			Component c = (Component)Create(type);
			c.m_GameObject = go;
			go.m_Components.Add(c);
			return c;
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("AddComponent asking for invalid type " + type, go);
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(type))
			{
				// A Transform subtype (RectTransform) takes the place of the plain Transform, keeping the hierarchy.
				Transform old = go.m_Transform;
				if (old.GetType() == type)
					return old;
				Transform t = (Transform)Create(type);
				t.m_GameObject = go;
				go.m_Components[go.m_Components.IndexOf(old)] = t;
				t.localPosition = old.localPosition;
				t.localRotation = old.localRotation;
				t.localScale = old.localScale;
				Transform parent = old.m_Parent;
				int index = parent != null ? parent.m_Children.IndexOf(old) : -1;
				foreach (Transform child in old.m_Children.ToArray())
					child.SetParentRaw(t);
				old.SetParentRaw(null);
				if (parent != null)
				{
					t.m_Parent = parent;
					parent.m_Children.Insert(index, t);
				}
				go.m_Transform = t;
				old.m_Destroyed = true;
				return t;
			}
			// Only the first required type is added here. Unity's RequireComponent can name up to
			// three types and adds each one that is missing.
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (rc.m_Type0 != null && go.GetComponent(rc.m_Type0) == null)
					AddComponent(go, rc.m_Type0);
			Component c = AddComponentRaw(go, type);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && go.activeInHierarchy)
				AwakeAndEnable(mb);
			return c;
		}

		static void AwakeAndEnable(MonoBehaviour mb)
		{
			if (!mb.m_Awoken)
			{
				mb.m_Awoken = true;
				Message(mb, "Awake");
			}
			if (mb.m_Enabled && !mb.m_OnEnableCalled && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
			{
				mb.m_OnEnableCalled = true;
				Message(mb, "OnEnable");
			}
		}

		static void Disable(MonoBehaviour mb)
		{
			if (mb.m_OnEnableCalled)
			{
				mb.m_OnEnableCalled = false;
				Message(mb, "OnDisable");
			}
		}

		internal static void SetEnabled(Behaviour b, bool value)
		{
			if (b.m_Enabled == value)
				return;
			b.m_Enabled = value;
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || mb.m_GameObject == null || !mb.m_Awoken || !mb.m_GameObject.activeInHierarchy)
				return;
			if (value)
				AwakeAndEnable(mb);
			else
				Disable(mb);
		}

		static void Subtree(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform c in go.m_Transform.m_Children)
				Subtree(c.gameObject, list);
		}

		internal static void SetActive(GameObject go, bool value)
		{
			if (go.m_ActiveSelf == value)
				return;
			bool was = go.activeInHierarchy;
			go.m_ActiveSelf = value;
			if (was != go.activeInHierarchy)
				ActivationChanged(go, !was);
		}

		static void ActivationChanged(GameObject root, bool nowActive)
		{
			List<GameObject> list = new List<GameObject>();
			Subtree(root, list);
			foreach (GameObject go in list)
			{
				if (go.m_Destroyed || go.activeInHierarchy != nowActive)
					continue;
				foreach (Component c in go.m_Components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb == null || mb.m_Destroyed)
						continue;
					if (nowActive)
						AwakeAndEnable(mb);
					else
					{
						Disable(mb);
						StopCoroutines(mb, co => true);
					}
				}
			}
		}

		internal static void SetParent(Transform t, Transform parent, bool worldPositionStays)
		{
			if (parent == t.m_Parent)
				return;
			if (parent != null && parent.IsChildOf(t))
			{
				Debug.LogError("Can't set a transform as a child of itself or of its children.");
				return;
			}
			bool was = t.gameObject.activeInHierarchy;
			Vector3 pos = t.position;
			Quaternion rot = t.rotation;
			Vector3 scale = t.lossyScale;
			t.SetParentRaw(parent);
			if (worldPositionStays)
			{
				t.position = pos;
				t.rotation = rot;
				if (parent != null)
				{
					Vector3 ps = parent.lossyScale;
					t.localScale = new Vector3(ps.x != 0f ? scale.x / ps.x : 0f, ps.y != 0f ? scale.y / ps.y : 0f, ps.z != 0f ? scale.z / ps.z : 0f);
				}
				else
					t.localScale = scale;
			}
			if (was != t.gameObject.activeInHierarchy)
				ActivationChanged(t.gameObject, !was);
		}

		internal static int RootSiblingIndex(Transform t)
		{
			int i = 0;
			foreach (GameObject go in s_GameObjects)
			{
				if (go.m_Transform.m_Parent != null)
					continue;
				if (go.m_Transform == t)
					return i;
				i++;
			}
			return -1;
		}

		// ---- finding ----

		internal static GameObject FindGameObject(string name)
		{
			if (name.Contains("/"))
			{
				string path = name.StartsWith("/") ? name.Substring(1) : name;
				int slash = path.IndexOf('/');
				string first = slash < 0 ? path : path.Substring(0, slash);
				foreach (GameObject go in s_GameObjects)
				{
					if (go.m_Transform.m_Parent != null || go.name != first || !go.activeInHierarchy)
						continue;
					Transform found = slash < 0 ? go.m_Transform : go.m_Transform.Find(path.Substring(slash + 1));
					if (found != null && found.gameObject.activeInHierarchy)
						return found.gameObject;
				}
				return null;
			}
			foreach (GameObject go in s_GameObjects)
				if (go.name == name && go.activeInHierarchy)
					return go;
			return null;
		}

		internal static List<Object> FindObjects(Type type, bool includeInactive)
		{
			List<Object> list = new List<Object>();
			if (type.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(type) || type.IsInterface || type == typeof(object))
			{
				foreach (GameObject go in s_GameObjects)
				{
					if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy))
						continue;
					if (type.IsInstanceOfType(go))
						list.Add(go);
					foreach (Component c in go.m_Components)
						if (!c.m_Destroyed && type.IsInstanceOfType(c))
							list.Add(c);
				}
			}
			foreach (ScriptableObject so in s_ScriptableObjects)
				if (!so.m_Destroyed && type.IsInstanceOfType(so))
					list.Add(so);
			return list;
		}

		// ---- scriptable objects ----

		internal static ScriptableObject CreateScriptableObject(Type type)
		{
			if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("Instance of " + type + " couldn't be created.");
				return null;
			}
			ScriptableObject so = (ScriptableObject)Create(type);
			AwakeScriptableObject(so);
			return so;
		}

		static void AwakeScriptableObject(ScriptableObject so)
		{
			object result;
			Call(so, "Awake", null, false, out result);
			Call(so, "OnEnable", null, false, out result);
		}

		// ---- instantiate ----

		internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject srcRoot = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			if (srcRoot == null)
			{
				Object copy;
				if (original is ScriptableObject)
				{
					copy = (Object)Create(original.GetType());
					map[original] = copy;
					CopyFields(original, copy, map);
				}
				else
				{
					copy = original.CloneRaw();
					map[original] = copy;
					CopyFields(original, copy, map);
				}
				copy.name = original.name + "(Clone)";
				copy.hideFlags = original.hideFlags;
				if (copy is ScriptableObject)
					AwakeScriptableObject((ScriptableObject)copy);
				return copy;
			}
			GameObject root = CloneTree(srcRoot, map);
			root.name = srcRoot.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component)
					CopyFields(pair.Key, pair.Value, map);
			if (position.HasValue)
			{
				root.m_Transform.position = position.Value;
				root.m_Transform.rotation = rotation.Value;
			}
			if (root.activeInHierarchy)
				ActivationChanged(root, true);
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject dst = new GameObject(src.name);
			map[src] = dst;
			dst.m_ActiveSelf = src.m_ActiveSelf;
			dst.layer = src.layer;
			dst.tag = src.tag;
			dst.hideFlags = src.hideFlags;
			foreach (Component c in src.m_Components)
			{
				if (c.m_Destroyed)
					continue;
				Component copy;
				if (c is Transform)
				{
					copy = c.GetType() == typeof(Transform) ? dst.m_Transform : AddComponent(dst, c.GetType());
					Transform t = (Transform)c;
					Transform ct = (Transform)copy;
					ct.localPosition = t.localPosition;
					ct.localRotation = t.localRotation;
					ct.localScale = t.localScale;
				}
				else
				{
					copy = AddComponentRaw(dst, c.GetType());
					if (c is Behaviour)
						((Behaviour)copy).m_Enabled = ((Behaviour)c).m_Enabled;
				}
				copy.hideFlags = c.hideFlags;
				map[c] = copy;
			}
			foreach (Transform child in src.m_Transform.m_Children)
			{
				if (child.m_Destroyed)
					continue;
				GameObject cc = CloneTree(child.gameObject, map);
				cc.m_Transform.SetParentRaw(dst.m_Transform);
			}
			return dst;
		}

		static bool IsBaseType(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
				|| t == typeof(Transform) || t == typeof(ScriptableObject) || t == typeof(object);
		}

		// Copies what the engine would serialize: engine types' own fields as they are; in the game's types the
		// public or [SerializeField] fields, deep for arrays, lists and [Serializable] classes. References into the
		// copied tree point at the copies.
		static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			CopyFields(src, dst, src.GetType(), map, 0);
		}

		static void BeforeSerialize(object o)
		{
			ISerializationCallbackReceiver r = o as ISerializationCallbackReceiver;
			if (r == null)
				return;
			try
			{
				r.OnBeforeSerialize();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		static void AfterDeserialize(object o)
		{
			ISerializationCallbackReceiver r = o as ISerializationCallbackReceiver;
			if (r == null)
				return;
			try
			{
				r.OnAfterDeserialize();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map, int depth)
		{
			BeforeSerialize(src);
			for (Type t = type; t != null && !IsBaseType(t); t = t.BaseType)
			{
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (engine)
						f.SetValue(dst, CloneEngineValue(f.GetValue(src), map, depth));
					else if (IsSerializedField(f))
						f.SetValue(dst, CloneValue(f.GetValue(src), f.FieldType, map, depth));
				}
			}
			AfterDeserialize(dst);
		}

		// An engine stand-in's own field: references into the copied tree point at the copies, collections and the
		// engine's classes are copied, listeners (delegates) are not, as the engine keeps only serialized state.
		static object CloneEngineValue(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value == null || value is Delegate)
				return null;
			Object o = value as Object;
			if ((object)o != null)
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Type t = value.GetType();
			if (t.IsValueType || value is string || depth > 7)
				return value;
			Array a = value as Array;
			if (a != null)
			{
				Array copy = (Array)a.Clone();
				if (a.Rank == 1 && !t.GetElementType().IsValueType)
					for (int i = 0; i < copy.Length; i++)
						copy.SetValue(CloneEngineValue(a.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (t.IsGenericType && t.Namespace == "System.Collections.Generic" && (value is IList || value is IDictionary))
			{
				object copy = Activator.CreateInstance(t);
				if (value is IList)
				{
					foreach (object e in (IList)value)
						if (!(e is Delegate))
							((IList)copy).Add(CloneEngineValue(e, map, depth + 1));
				}
				else
				{
					foreach (DictionaryEntry e in (IDictionary)value)
						((IDictionary)copy)[e.Key] = CloneEngineValue(e.Value, map, depth + 1);
				}
				return copy;
			}
			if (t.Assembly != typeof(Object).Assembly)
				return value;
			object result = FormatterServices.GetUninitializedObject(t);
			CopyFields(value, result, t, map, depth + 1);
			return result;
		}

		static bool IsSerializedField(FieldInfo f)
		{
			if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
				return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
				return false;
			return IsSerializableType(f.FieldType, true);
		}

		static bool IsSerializableType(Type t, bool allowCollection)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			if (allowCollection && t.IsArray && t.GetArrayRank() == 1)
				return IsSerializableType(t.GetElementType(), false);
			if (allowCollection && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return IsSerializableType(t.GetGenericArguments()[0], false);
			if (t.IsGenericType || t.IsAbstract || t.IsInterface || t.IsArray || typeof(Delegate).IsAssignableFrom(t))
				return false;
			if (t.Assembly == typeof(Object).Assembly)
				return t.IsValueType || t.IsSerializable;
			return t.IsSerializable && t.Assembly != typeof(object).Assembly;
		}

		static object CloneValue(object value, Type fieldType, Dictionary<Object, Object> map, int depth)
		{
			if (value is Object)
			{
				Object mapped;
				if (map.TryGetValue((Object)value, out mapped))
					return mapped;
				return value;
			}
			if (fieldType.IsPrimitive || fieldType.IsEnum || fieldType == typeof(string) || typeof(Object).IsAssignableFrom(fieldType))
				return value;
			// Past this depth the copy holds null, or the default of a value type. Unity's
			// serializer goes ten levels deep before it stops and warns.
			if (depth > 7)
				return fieldType.IsValueType ? Activator.CreateInstance(fieldType) : null;
			if (fieldType.IsArray)
			{
				Type et = fieldType.GetElementType();
				Array a = value as Array;
				Array copy = Array.CreateInstance(et, a == null ? 0 : a.Length);
				for (int i = 0; i < copy.Length; i++)
					copy.SetValue(CloneValue(a.GetValue(i), et, map, depth + 1), i);
				return copy;
			}
			if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type et = fieldType.GetGenericArguments()[0];
				IList copy = (IList)Activator.CreateInstance(fieldType);
				if (value != null)
					foreach (object e in (IList)value)
						copy.Add(CloneValue(e, et, map, depth + 1));
				return copy;
			}
			if (fieldType.Assembly == typeof(Object).Assembly && fieldType.IsValueType)
				return value;
			Type type = value != null ? value.GetType() : fieldType;
			object result;
			if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				result = Activator.CreateInstance(type, true);
			else
				result = FormatterServices.GetUninitializedObject(type);
			if (value != null)
				CopyFields(value, result, type, map, depth + 1);
			return result;
		}

		// ---- destroy ----

		internal static void Destroy(Object obj, float t)
		{
			if ((object)obj == null || obj.m_Destroyed)
				return;
			if (t <= 0f)
				obj.m_DestroyPending = true;
			s_PendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj.m_Destroyed)
				return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				DestroyGameObject(go);
				return;
			}
			Component c = obj as Component;
			if (c != null)
			{
				if (c is Transform && c.m_GameObject != null && c.m_GameObject.m_Transform == c)
				{
					Debug.LogError("Can't destroy Transform component of '" + c.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead. Destroying the transform component is not allowed.");
					return;
				}
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null)
				{
					Disable(mb);
					if (mb.m_Awoken)
						Message(mb, "OnDestroy");
					Forget(mb);
				}
				c.m_Destroyed = true;
				if (c.m_GameObject != null)
					c.m_GameObject.m_Components.Remove(c);
				return;
			}
			ScriptableObject so = obj as ScriptableObject;
			if (so != null)
			{
				object result;
				Call(so, "OnDisable", null, false, out result);
				Call(so, "OnDestroy", null, false, out result);
				s_ScriptableObjects.Remove(so);
			}
			obj.m_Destroyed = true;
		}

		static void DestroyGameObject(GameObject root)
		{
			List<GameObject> list = new List<GameObject>();
			Subtree(root, list);
			foreach (GameObject go in list)
				foreach (Component c in go.m_Components.ToArray())
					if (c is MonoBehaviour && !c.m_Destroyed)
						Disable((MonoBehaviour)c);
			foreach (GameObject go in list)
			{
				foreach (Component c in go.m_Components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && !mb.m_Destroyed)
					{
						if (mb.m_Awoken)
							Message(mb, "OnDestroy");
						Forget(mb);
					}
				}
			}
			root.m_Transform.SetParentRaw(null);
			foreach (GameObject go in list)
			{
				foreach (Component c in go.m_Components)
					c.m_Destroyed = true;
				go.m_Destroyed = true;
				s_GameObjects.Remove(go);
			}
		}

		static void Forget(MonoBehaviour mb)
		{
			StopCoroutines(mb, co => true);
			s_Invokes.RemoveAll(i => i.Target == (object)mb);
		}

		internal static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
			if (go == null)
				return;
			while (go.m_Transform.m_Parent != null)
				go = go.m_Transform.m_Parent.gameObject;
			go.m_DontDestroyOnLoad = true;
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null)
				throw new NullReferenceException("routine is null");
			return StartCoroutine(owner, routine, null);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, string methodName, object value, bool hasValue)
		{
			object result;
			if (!Call(owner, methodName, value, hasValue, out result))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!", owner);
				return null;
			}
			IEnumerator routine = result as IEnumerator;
			if (routine == null)
				return null;
			return StartCoroutine(owner, routine, methodName);
		}

		static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (owner.m_GameObject != null && !owner.m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!", owner);
				return null;
			}
			Coroutine co = new Coroutine();
			co.m_Owner = owner;
			co.m_Routine = routine;
			co.m_MethodName = methodName;
			co.m_Stack.Push(routine);
			s_Coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine co in s_Coroutines.ToArray())
			{
				if (co.m_Owner == (object)owner && match(co))
				{
					co.m_Done = true;
					s_Coroutines.Remove(co);
				}
			}
		}

		static void Step(Coroutine co)
		{
			co.m_Waiting = null;
			while (!co.m_Done)
			{
				if (co.m_Stack.Count == 0)
				{
					Finish(co);
					return;
				}
				IEnumerator top = co.m_Stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e, co.m_Owner);
					Finish(co);
					return;
				}
				if (!moved)
				{
					co.m_Stack.Pop();
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator)
				{
					co.m_Stack.Push((IEnumerator)current);
					continue;
				}
				if (current is Coroutine && ((Coroutine)current).m_Done)
					continue;
				co.m_Waiting = current;
				if (current is WaitForSeconds)
					co.m_WaitUntil = Time.time + ((WaitForSeconds)current).m_Seconds;
				return;
			}
		}

		static void Finish(Coroutine co)
		{
			co.m_Done = true;
			s_Coroutines.Remove(co);
		}

		enum Phase
		{
			Fixed,
			Update,
			EndOfFrame
		}

		static bool Ready(Coroutine co, Phase phase)
		{
			object w = co.m_Waiting;
			if (w is WaitForEndOfFrame)
				return phase == Phase.EndOfFrame;
			if (w is WaitForFixedUpdate)
				return phase == Phase.Fixed;
			if (phase != Phase.Update)
				return false;
			if (w is WaitForSeconds)
				return Time.time >= co.m_WaitUntil;
			if (w is Coroutine)
				return ((Coroutine)w).m_Done;
			return true;
		}

		static void StepCoroutines(Phase phase)
		{
			foreach (Coroutine co in s_Coroutines.ToArray())
			{
				if (co.m_Done)
					continue;
				MonoBehaviour owner = co.m_Owner;
				if (owner.m_Destroyed || (owner.m_GameObject != null && !owner.m_GameObject.activeInHierarchy))
					continue;
				if (Ready(co, phase))
					Step(co);
			}
		}

		// ---- invoke ----

		internal static void AddInvoke(MonoBehaviour target, string methodName, float time, float repeatRate)
		{
			s_Invokes.Add(new InvokeEntry { Target = target, Method = methodName, Time = Time.time + time, Repeat = repeatRate });
		}

		internal static void CancelInvoke(MonoBehaviour target, string methodName)
		{
			s_Invokes.RemoveAll(i => i.Target == (object)target && (methodName == null || i.Method == methodName));
		}

		internal static bool IsInvoking(MonoBehaviour target, string methodName)
		{
			return s_Invokes.Exists(i => i.Target == (object)target && (methodName == null || i.Method == methodName));
		}

		static void RunInvokes()
		{
			foreach (InvokeEntry i in s_Invokes.ToArray())
			{
				if (i.Target.m_Destroyed)
				{
					s_Invokes.Remove(i);
					continue;
				}
				if (Time.time < i.Time || !s_Invokes.Contains(i))
					continue;
				if (i.Repeat > 0f)
					i.Time += i.Repeat;
				else
					s_Invokes.Remove(i);
				object result;
				if (!Call(i.Target, i.Method, null, false, out result))
					Debug.LogError("Trying to Invoke method: " + i.Target.GetType().Name + "." + i.Method + " couldn't be called.", i.Target);
			}
		}

		// ---- frame loop ----

		static List<MonoBehaviour> LiveBehaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in s_GameObjects.ToArray())
			{
				if (go.m_Destroyed || !go.activeInHierarchy)
					continue;
				foreach (Component c in go.m_Components)
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && !mb.m_Destroyed && mb.m_Enabled)
						list.Add(mb);
				}
			}
			return list;
		}

		static bool Runs(MonoBehaviour mb)
		{
			return !mb.m_Destroyed && mb.m_Enabled && mb.m_GameObject.activeInHierarchy;
		}

		// Runs one frame: advances Time, calls Start, FixedUpdate for each fixed step due, Update, invokes,
		// coroutines and LateUpdate, destroys what is due at the end of the frame, then loads a pending level.
		public static void RunFrame()
		{
			float real = RealTime;
			float unscaled = FixedFrameTime > 0f ? FixedFrameTime : Time.frameCount == 0 ? Time.fixedDeltaTime : real - s_LastRealTime;
			s_LastRealTime = real;
			Time.Advance(unscaled);

			if (Time.frameCount == 1)
				foreach (MonoBehaviour mb in LiveBehaviours())
					Message(mb, "OnApplicationFocus", true);
			foreach (MonoBehaviour mb in LiveBehaviours())
			{
				if (!mb.m_Started && Runs(mb))
				{
					mb.m_Started = true;
					object result;
					Call(mb, "Start", null, false, out result);
					if (result is IEnumerator && Runs(mb))
						StartCoroutine(mb, (IEnumerator)result, "Start");
				}
			}
			while (Time.NextFixedStep())
			{
				foreach (MonoBehaviour mb in LiveBehaviours())
					if (mb.m_Started && Runs(mb))
						Message(mb, "FixedUpdate");
				StepCoroutines(Phase.Fixed);
			}
			Time.EndFixedSteps();
			foreach (MonoBehaviour mb in LiveBehaviours())
				if (mb.m_Started && Runs(mb))
					Message(mb, "Update");
			RunInvokes();
			StepCoroutines(Phase.Update);
			foreach (MonoBehaviour mb in LiveBehaviours())
				if (mb.m_Started && Runs(mb))
					Message(mb, "LateUpdate");
			StepCoroutines(Phase.EndOfFrame);
			if (EditorUpdate != null)
				EditorUpdate();

			List<KeyValuePair<Object, float>> due = s_PendingDestroys.FindAll(d => d.Value <= Time.time);
			s_PendingDestroys.RemoveAll(d => d.Value <= Time.time);
			foreach (KeyValuePair<Object, float> d in due)
				DestroyNow(d.Key);
			if (s_PendingLevel != null)
				LoadPendingLevel();
			if (QuitRequested)
				Shutdown();
		}

		internal static void RequestLevel(string name)
		{
			s_PendingLevel = name;
		}

		static void LoadPendingLevel()
		{
			string name = s_PendingLevel;
			s_PendingLevel = null;
			Unload(s_GameObjects.FindAll(go => !go.m_Destroyed && go.m_Transform.m_Parent == null && !go.m_DontDestroyOnLoad && (go.hideFlags & HideFlags.DontSaveInEditor) == 0));
			s_PendingDestroys.RemoveAll(d => d.Key.m_Destroyed);
			Application.loadedLevelName = name;
			Time.LevelLoaded();
			if (SceneLoading != null)
				SceneLoading(name);
			int level = SceneNames.IndexOf(name);
			foreach (MonoBehaviour mb in LiveBehaviours())
				if (Runs(mb))
					Message(mb, "OnLevelWasLoaded", level);
		}

		// Sends OnApplicationQuit and destroys every object, as the engine does when the player stops.
		public static void Shutdown()
		{
			if (s_QuitSent)
				return;
			s_QuitSent = true;
			foreach (MonoBehaviour mb in LiveBehaviours())
				Message(mb, "OnApplicationQuit");
			Unload(s_GameObjects.FindAll(go => !go.m_Destroyed && go.m_Transform.m_Parent == null));
		}

		// The objects are all deactivated before the first is destroyed: while a scene unloads, none is active.
		static void Unload(List<GameObject> roots)
		{
			foreach (GameObject go in roots)
				SetActive(go, false);
			foreach (GameObject go in roots)
				DestroyNow(go);
		}
	}
}
