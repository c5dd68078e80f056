/*
 * Routes complete serialization and deserialization of a component to a serializer chosen by its
 * concrete runtime type. Each public call goes through GetSerializer, which registers a
 * reflection-built ComponentSerializer<T> for an unseen type before using it. The
 * type-to-serializer map is shared through the Instance singleton and replaced whole on each
 * registration.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using System.IO;

namespace Seltalia.Server.Serialization
{
	public class ComponentCompleteSerializeManager
	{
		
		#region data fields

		private static ComponentCompleteSerializeManager _instance;
		/// <summary>
		/// Replaced with a new dictionary on every registration rather than changed in place, so
		/// lookups read it without taking the lock.
		/// </summary>
		private Dictionary<Type, IComponentCompleteSerializer> serializer = new Dictionary<Type, IComponentCompleteSerializer> ();
		private readonly object registerLock = new object ();
		
		#endregion
		
		#region constructors

		public ComponentCompleteSerializeManager ()
		{
		}

		#endregion

		#region methods

		public static ComponentCompleteSerializeManager Instance {
			get {
				return _instance ?? (_instance = new ComponentCompleteSerializeManager ());
			}
		}

		public virtual Block SerializeBlockComplete (IComponent component, IComponentTemplate original, SerializationContext context, bool fetchDefaultIfNoOriginal = false)
		{
			return GetSerializer (component).SerializeBlockComplete (component, original, context, fetchDefaultIfNoOriginal);
		}

		public virtual void SerializeBlockToStreamComplete (StreamWriter sw, IComponent component, IComponentTemplate original, SerializationContext context, bool fetchDefaultIfNoOriginal = false)
		{
			GetSerializer (component).SerializeBlockToStreamComplete (sw, component, original, context, fetchDefaultIfNoOriginal);
		}

		private IComponentCompleteSerializer GetSerializer (IComponent component)
		{
			IComponentCompleteSerializer s;
			if (!serializer.TryGetValue (component.GetType (), out s)) {
				RegisterCompleteSerializer (component.GetType ());
				s = serializer [component.GetType ()];
			}
			return s;
		}

		public virtual void DeserializeBlockComplete (IComponent component, Block block, SerializationContext context)
		{
			GetSerializer (component).DeserializeBlockComplete (component, block, context);
		}

		public void RegisterCompleteSerializer (Type type)
		{
			lock (registerLock) {
				// Registering a type already present overwrites its entry in the copy with a fresh
				// serializer.
				Dictionary<Type, IComponentCompleteSerializer> clone = new Dictionary<Type, IComponentCompleteSerializer> (serializer);
				
				clone [type] = (IComponentCompleteSerializer)Activator.CreateInstance (typeof(ComponentSerializer<>).MakeGenericType (type));
				
				// Makes the copy's writes complete before the field points at it, so a reader
				// never sees a partly built dictionary.
				Thread.MemoryBarrier ();
				serializer = clone;
			}
		}

		#endregion
	}
}
