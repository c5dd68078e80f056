/*
 * Serializes reference-typed values whose runtime type may be T itself or a type derived from it.
 * Exact instances of T go through a GenericClassSerializer for T. Any other runtime type goes
 * through an UnknownSerializer for that type, and the type is recorded next to the value. In
 * binary form a Type entry precedes the body, with null meaning exactly T. In block form the type
 * is stored in a "Class" child beside "__Value", or is left out when it can be recovered from the
 * trailing segment of dotted text. RetrieveType and RetrieveValueBlock undo that layout for
 * CreateInstanceFromBlock and DeserializeBlock.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using Seltalia.Evil;
using Seltalia.Evil.Serializers;
using Seltalia.Shared;

namespace Seltalia.Shared
{
	public class ObjectSerializer<T> : Seltalia.Evil.BaseSerializer<T> where T : class
	{
		private GenericClassSerializer<T> directSerializer;
		/// <summary>
		/// UnknownSerializer instances for runtime types are reused here, keyed by type, but only
		/// by SerializeBlock; the other paths create a new one on each call.
		/// </summary>
		private Dictionary<Type, UnknownSerializer> unknownCache = new Dictionary<Type, UnknownSerializer>();
		public ObjectSerializer()
		{
			directSerializer = new GenericClassSerializer<T>();
		}

		public override void SerializeComplete(T obj, System.IO.BinaryWriter outStream, SerializationContext context)
		{
			// When SerializeRef reports that it handled obj, nothing more is written for it.
			if (SerializeRef(obj, outStream, context))
				return;
			Type actualType = obj.GetType();
			if (actualType == typeof(T)) {
				// A null type entry marks an exact T, and Deserialize reads the same null as "use
				// the direct serializer".
				Factory<Type>.Instance.SerializeComplete(null, outStream, context);
				directSerializer.SerializeComplete(obj, outStream, context);
			} else {
				Factory<Type>.Instance.SerializeComplete(actualType, outStream, context);
				((ISerializer<object>) new UnknownSerializer(false, actualType)).SerializeComplete(obj, outStream, context);
			}
		}

		public override void Deserialize(ref T inoutValue, System.IO.BinaryReader inStream, SerializationContext context)
		{
			if (DeserializeRef(ref inoutValue, inStream, context))
				return;
			Type actualType = Factory<Type>.Instance.Deserialize(inStream, context);
			Type deserializerType = actualType ?? typeof(T);
			// An instance is created up front only when the caller did not supply one. It is of
			// the recorded type, or of T if no type was recorded.
			if (inoutValue == null)
				CreateDeserializationInstance(ref inoutValue, deserializerType);
			if (actualType == null)
				directSerializer.Deserialize(ref inoutValue, inStream, context);
			else {
				object obj = inoutValue;
				((ISerializer<object>) new UnknownSerializer(false, deserializerType)).Deserialize(ref obj, inStream, context);
				inoutValue = (T)obj;
			}
		}

		private void CreateDeserializationInstance(ref T inoutValue, Type actualType)
		{
			// Types whose name contains "KeyFrameList" are built with their parameterless
			// constructor, not left uninitialized.
			if (actualType != null && actualType.Name.Contains("KeyFrameList")) {
				inoutValue = (T)Activator.CreateInstance(actualType);
				return;
			}
			if (!UninitializedObjectPossible(actualType))
				return;
			// GetUninitializedObject allocates the object without running any constructor. The
			// body deserializer that follows is expected to fill every field.
			if (inoutValue == null && actualType != null)
				inoutValue = (T)FormatterServices.GetUninitializedObject(actualType);
		}

		/// <summary>
		/// Decides whether an object of the type can be allocated without a constructor. Abstract
		/// types and interfaces cannot be instantiated, and strings, arrays and the listed
		/// collection types need a constructor to set up their internal state, so for these the
		/// instance is left null here.
		/// </summary>
		private bool UninitializedObjectPossible(Type actualType)
		{
			if (actualType == null)
				return false;
			if (actualType.IsInterface || actualType.IsAbstract)
				return false;
			if (typeof(string).IsAssignableFrom(actualType))
				return false;
			if (actualType.IsArray)
				return false;
			if (actualType.HasGenericParent(typeof(List<>)))
				return false;
			if (actualType.HasGenericParent(typeof(HashSet<>)))
				return false;
			if (actualType.HasGenericParent(typeof(Dictionary<,>)))
				return false;
			if (actualType.HasGenericParent(typeof(SortedList<,>)))
				return false;
			if (actualType.HasGenericParent(typeof(LinkedList<>)))
				return false;
			if (actualType == typeof(Hashtable))
				return false;
			return true;
		}

		public override Block SerializeBlock(T obj, T original, bool useOriginal, SerializationContext context)
		{
			Block objectBlock;
			if (obj.GetType() == typeof(T))
			{
				// An exact T uses the direct serializer's block unwrapped whenever RetrieveType
				// would still infer T from it. Otherwise the code falls through to wrap it with a
				// Class child.
				objectBlock = directSerializer.SerializeBlock(obj, original, useOriginal, context);
				if (CanUseBlockDirectly(objectBlock, typeof(T)))
					return objectBlock;
			}
			else
			{
				UnknownSerializer serializer;
				if (!unknownCache.TryGetValue(obj.GetType(), out serializer))
				{
					serializer = new UnknownSerializer(false, obj.GetType());
					unknownCache.Add(obj.GetType(), serializer);
				}
				objectBlock = ((ISerializer<object>)serializer).SerializeBlock(obj, original, useOriginal, context);
			}
			// If the value's text already ends in ".ClassName", the class is implied. For example,
			// value "Units.Archer" with class block "Archer" is returned alone, and RetrieveType
			// recovers "Archer" from the text after the last dot.
			Block classBlock = Factory<Type>.Instance.SerializeBlock(obj.GetType(), null, false, context);
			if (classBlock.IsSimple && classBlock.Value != null && objectBlock.IsSimple && objectBlock.Value != null && objectBlock.Value.EndsWith("." + classBlock.Value))
				return objectBlock;
			return Block.Empty.Add("__Value", objectBlock).Add("Class", classBlock);
		}
		
		/// <summary>
		/// A bare block must not be misread when read back. A block that already has a "Class"
		/// child would look like the wrapper. Dotted text is safe only if its last segment equals
		/// T's own type text; for example, "Foo.Bar" when T's type block is "Baz" has to be
		/// wrapped.
		/// </summary>
		private bool CanUseBlockDirectly(Block objectBlock, Type defClass)
		{
			if (objectBlock.FindChild("Class").IsValid)
				return false;
			if (!objectBlock.IsSimple)
				return true;
			if (objectBlock.Value == null)
				return true;
			if (!objectBlock.Value.Contains("."))
				return true;
			string lastBlock = objectBlock.Value.Substring(objectBlock.Value.LastIndexOf('.') + 1);
			Block typeBlock = Factory<Type>.Instance.SerializeBlock(defClass, null, false, null);
			if (!typeBlock.IsSimple || typeBlock.Value == null)
				return false;
			if (typeBlock.Value == lastBlock)
				return true;
			return false;
		}

		/// <summary>
		/// The type is found by checking, in order: an explicit Class child, then the text after
		/// the last dot of a plain text block, then the runtime type of original, and finally T.
		/// </summary>
		private Type RetrieveType(Block block, T original, SerializationContext context)
		{
			Block classBlock = block.FindChild("Class");
			if (classBlock.IsValid)
				return Factory<Type>.Instance.DeserializeBlock(classBlock, original == null ? null : original.GetType(), context);
			// Fallback to Default Factory
			if (block.IsSimple && block.Value != null && block.Value.Contains(".")) {
				string trim = block.Value.Substring(block.Value.LastIndexOf('.') + 1);
				return Factory<Type>.Instance.DeserializeBlock(trim, original == null ? null : original.GetType(), context);
			}
			// --- Fallback ends here
			return original == null ? typeof(T) : original.GetType();
		}

		private Block RetrieveValueBlock(Block block, T original, SerializationContext context)
		{
			// Only a block with a Class child can be a wrapper, and __Value is then the payload.
			// Otherwise the whole block is the value.
			if (!block.FindChild("Class").IsValid)
				return block;
			Block valueBlock = block.FindChild("__Value");
			if (valueBlock.IsValid)
				return valueBlock;
			return block;
		}

		public override void CreateInstanceFromBlock(ref T obj, Block block, SerializationContext context)
		{
			Type foundType = RetrieveType(block, obj, context);
			Block valueBlock = RetrieveValueBlock(block, obj, context);
			
			// A new instance is created only when there is none or its runtime type differs from
			// the stored one. A matching existing object is kept, and DeserializeBlock fills it.
			if (obj == null || obj.GetType() != foundType)
			{
				object objectToUse = null;
				DebugUtils.Assert(foundType != null, "Need a type when deserializing into an dynamic type. Block: '{0}'", block.ToNamedString());

				((ISerializer<object>)(new UnknownSerializer(false, foundType))).CreateInstanceFromBlock(ref objectToUse, valueBlock, context);
				obj = (T)objectToUse;
			}
		}

		public override void DeserializeBlock(ref T obj, Block block, SerializationContext context)
		{
			Type actualType = RetrieveType(block, obj, context);
			Block valueBlock = RetrieveValueBlock(block, obj, context);

			// An exact T goes back through the direct serializer, as in SerializeBlock. Any other
			// type is deserialized by an UnknownSerializer working on the object boxed as object.
			if (actualType == typeof(T))
			{
				directSerializer.DeserializeBlock(ref obj, valueBlock, context);
				return;
			}

			object objectToUse = obj;
			((ISerializer<object>)(new UnknownSerializer(false, actualType))).DeserializeBlock(ref objectToUse, valueBlock, context);
			obj = (T)objectToUse;
		}

		public override void CloneTo(T original, ref T clone, SerializationContext context)
		{
			// An exact T is cloned by the direct serializer into the existing clone. A derived
			// type is cloned into a new null target, so any existing clone is replaced.
			if (original.GetType() == typeof(T)) {
				directSerializer.CloneTo(original, ref clone, context);
				return;
			}

			object clone2 = null;
			(new UnknownSerializer(false, original.GetType())).CloneTo(original, ref clone2, context);
			clone = (T) clone2;
		}
	}
}
