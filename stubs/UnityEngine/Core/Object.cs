// Stand-in for the Unity engine (UnityEngine.Object): the engine is the host and is not rebuilt.
// A destroyed object compares equal to null, as in the engine.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	/// <summary>
	/// Numbers every object and every clone from one static counter, so IDs are positive and rise
	/// in creation order, while Unity gives objects made at runtime negative IDs.
	/// </summary>
	public class Object
	{
		static int s_NextInstanceID = 1;
		int m_InstanceID;
		string m_Name = "";
		internal bool m_Destroyed;
		internal bool m_DestroyPending;

		public Object()
		{
			m_InstanceID = s_NextInstanceID++;
		}

		internal Object CloneRaw()
		{
			Object copy = (Object)MemberwiseClone();
			copy.m_InstanceID = s_NextInstanceID++;
			copy.m_DestroyPending = false;
			return copy;
		}

		public virtual string name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID()
		{
			return m_InstanceID;
		}

		public override int GetHashCode()
		{
			return m_InstanceID;
		}

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object))
				return false;
			return CompareBaseObjects(this, other as Object);
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		static bool IsAlive(Object o)
		{
			return (object)o != null && !o.m_Destroyed;
		}

		static bool CompareBaseObjects(Object lhs, Object rhs)
		{
			bool lnull = !IsAlive(lhs);
			bool rnull = !IsAlive(rhs);
			if (lnull && rnull)
				return true;
			if (lnull || rnull)
				return false;
			return ReferenceEquals(lhs, rhs);
		}

		public static bool operator ==(Object x, Object y)
		{
			return CompareBaseObjects(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !CompareBaseObjects(x, y);
		}

		public static implicit operator bool(Object exists)
		{
			return IsAlive(exists);
		}

		public static Object Instantiate(Object original)
		{
			return Engine.Instantiate(original, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Engine.Instantiate(original, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Engine.Instantiate(original, null, null);
		}

		public static void Destroy(Object obj)
		{
			Engine.Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			Engine.Destroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			Engine.DestroyNow(obj);
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			// allowDestroyingAssets is ignored here, so an asset is destroyed like any other
			// object; Unity refuses to destroy an asset unless this flag is true.
			Engine.DestroyNow(obj);
		}

		public static void DestroyObject(Object obj)
		{
			Engine.Destroy(obj, 0f);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			Engine.DontDestroyOnLoad(target);
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in Engine.FindObjects(type, false))
				return o;
			return null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			return Engine.FindObjects(type, false).ToArray();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<Object> found = Engine.FindObjects(typeof(T), false);
			T[] result = new T[found.Count];
			for (int i = 0; i < result.Length; i++)
				result[i] = (T)found[i];
			return result;
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			return Engine.FindObjects(type, true).ToArray();
		}
	}
}
