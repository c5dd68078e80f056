using System;
using System.Reflection;
using System.Diagnostics;


using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;


namespace Seltalia.Evil {
	/// <summary>
	/// Keys and values are stored as parallel arrays because the engine cannot save a Dictionary
	/// directly.
	/// </summary>
	[Serializable]
	public class SerializableDictionaryBase<Key, Value>
	{
		public Key[] keys;
		public Value[] values;

		public SerializableDictionaryBase()
		{
		}

		public Dictionary<Key, Value> ToDictionary()
		{
			Dictionary<Key, Value> renderProperties = new Dictionary<Key, Value>();

			if (keys != null && values != null)
			{
				// Extra entries in the longer array are ignored, so mismatched lengths never
				// throw.
				int n = Math.Min(keys.Length, values.Length);
				for (int i = 0; i < n; i++)
				{
					// Indexer assignment means a duplicate key keeps the later value instead of
					// throwing.
					renderProperties[keys[i]] = values[i];
				}
			}

			return renderProperties;
		}
	}

	[Serializable]
	public class SerializableDictionaryStringString : SerializableDictionaryBase<string, string> { }

	[Serializable]
	public class SerializableDictionaryIntInt : SerializableDictionaryBase<int, int> { }

	[Serializable]
	public class SerializableDictionaryMemberInfoString : SerializableDictionaryBase<SerializableFieldOrPropertyInfo, string> { }

	[Serializable]
	public class SerializableFieldOrPropertyInfo
	{
		/// <summary>
		/// Non-public fields are included so backing fields can be found as well as public members.
		/// </summary>
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

		[SerializeField]
		string member;

		[SerializeField]
		string type;

		public SerializableFieldOrPropertyInfo()
		{
		}

		public FieldInfo ToFieldInfo()
		{
			if (string.IsNullOrEmpty(member))
			{
				return null;
			}

			var t = TypeUtils.Get(type);
			if (t == null)
			{
				return null;
			}

			// Tries the lower-camel name first, e.g. "Speed" finds field "speed".
			var fieldInfo = t.GetField(char.ToLower(member[0]) + member.Substring(1), Flags);
			if (fieldInfo != null)
			{
				return fieldInfo;
			}

			// Then the underscore form, e.g. "_speed" for member "speed".
			fieldInfo = t.GetField("_" + member, Flags);
			if (fieldInfo != null)
			{
				return fieldInfo;
			}

			fieldInfo = t.GetField(member, Flags);
			if (fieldInfo != null)
			{
				return fieldInfo;
			}

			return null;
		}

		public PropertyInfo ToPropertyInfo()
		{
			if (string.IsNullOrEmpty(member))
			{
				return null;
			}

			var t = TypeUtils.Get(type);
			if (t == null)
			{
				return null;
			}

			var propertyInfo = t.GetProperty(member, Flags);
			if (propertyInfo != null)
			{
				return propertyInfo;
			}

			// Falls back to a capitalised name, e.g. "speed" finds property "Speed".
			propertyInfo = t.GetProperty(char.ToUpper(member[0]) + member.Substring(1), Flags);
			if (propertyInfo != null)
			{
				return propertyInfo;
			}

			return null;
		}

		/// <summary>
		/// Fields win over properties when both match.
		/// </summary>
		public MemberInfo ToFieldOrPropertyInfo()
		{
			FieldInfo fieldInfo = ToFieldInfo();
			if (fieldInfo != null)
			{
				return fieldInfo;
			}

			PropertyInfo propertyInfo = ToPropertyInfo();
			if (propertyInfo != null)
			{
				return propertyInfo;
			}

			return null;
		}
	}
}
