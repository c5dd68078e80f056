// Stand-in for the Unity engine (ScriptableObject): a data object; CreateInstance calls Awake and OnEnable.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public ScriptableObject()
		{
			Engine.Register(this);
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			return Engine.CreateScriptableObject(type);
		}

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)Engine.CreateScriptableObject(typeof(T));
		}
	}
}
