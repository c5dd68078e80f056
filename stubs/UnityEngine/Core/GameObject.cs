// Stand-in for the Unity engine (GameObject): keeps name, active state, layer, tag and components; draws nothing.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal bool m_DontDestroyOnLoad;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			Engine.Register(this);
			m_Transform = (Transform)Engine.AddComponentRaw(this, typeof(Transform));
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components)
				AddComponent(t);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return m_Transform; } }
		/// <summary>
		/// Any integer is stored here, whereas Unity accepts only layers 0 to 31 and reports an
		/// error for others.
		/// </summary>
		public int layer { get; set; }

		/// <summary>
		/// Any string can be assigned here, whereas Unity throws when the tag is not defined in the
		/// project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public bool activeSelf { get { return m_ActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				if (m_Destroyed || !m_ActiveSelf)
					return false;
				Transform p = m_Transform != null ? m_Transform.m_Parent : null;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			Engine.SetActive(this, value);
		}

		public bool CompareTag(string tag)
		{
			return this.tag == tag;
		}

		public Component AddComponent(Type componentType)
		{
			return Engine.AddComponent(this, componentType);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)Engine.AddComponent(this, typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && Engine.TypeHasName(c.GetType(), type))
					return c;
			return null;
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> list = new List<Component>();
			Engine.CollectComponents(this, type, list);
			return list.ToArray();
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			Engine.CollectComponents(this, list);
			return list.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			Engine.CollectComponents(this, results);
		}

		public void GetComponents(Type type, List<Component> results)
		{
			results.Clear();
			Engine.CollectComponents(this, type, results);
		}

		public Component GetComponentInChildren(Type type)
		{
			return m_Transform.GetComponentInChildren(type);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			return m_Transform.GetComponentInChildren(type, includeInactive);
		}

		public T GetComponentInChildren<T>()
		{
			return m_Transform.GetComponentInChildren<T>();
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return m_Transform.GetComponentInChildren<T>(includeInactive);
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return m_Transform.GetComponentsInChildren(type);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			return m_Transform.GetComponentsInChildren(type, includeInactive);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return m_Transform.GetComponentsInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return m_Transform.GetComponentsInChildren<T>(includeInactive);
		}

		public void GetComponentsInChildren<T>(List<T> results)
		{
			m_Transform.GetComponentsInChildren(results);
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			m_Transform.GetComponentsInChildren(includeInactive, results);
		}

		public Component GetComponentInParent(Type type)
		{
			return m_Transform.GetComponentInParent(type);
		}

		public T GetComponentInParent<T>()
		{
			return m_Transform.GetComponentInParent<T>();
		}

		public void SendMessage(string methodName)
		{
			Engine.SendMessage(this, methodName, null, false, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			Engine.SendMessage(this, methodName, value, true, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			Engine.SendMessage(this, methodName, null, false, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			Engine.SendMessage(this, methodName, value, true, options);
		}

		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			Engine.SendMessageUpwards(this, methodName, value, options);
		}

		public void BroadcastMessage(string methodName)
		{
			Engine.BroadcastMessage(this, methodName, null, false, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			Engine.BroadcastMessage(this, methodName, parameter, true, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			Engine.BroadcastMessage(this, methodName, null, false, options);
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			Engine.BroadcastMessage(this, methodName, parameter, true, options);
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			// The mesh is empty and named after the primitive, unlike Unity, which assigns its
			// built-in mesh with real vertices for each primitive type.
			Mesh mesh = new Mesh();
			mesh.name = type.ToString();
			go.AddComponent<MeshFilter>().sharedMesh = mesh;
			// As in the engine, the renderer gets the default material.
			go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
			switch (type)
			{
				case PrimitiveType.Sphere:
					go.AddComponent<SphereCollider>();
					break;
				case PrimitiveType.Capsule:
				case PrimitiveType.Cylinder:
					go.AddComponent<CapsuleCollider>();
					break;
				case PrimitiveType.Cube:
					go.AddComponent<BoxCollider>();
					break;
				default:
					go.AddComponent<MeshCollider>();
					break;
			}
			return go;
		}

		public static GameObject Find(string name)
		{
			return Engine.FindGameObject(name);
		}
	}
}
