/*
 * Stores a field or property as a reference to its declaring type plus a member name, and finds it
 * again by name when read back. The binary path is not supported. On the block path,
 * CreateInstanceFromBlock does all the work and DeserializeBlock adds nothing. Cloning shares the
 * same reflection object.
 */
using System;
using System.IO;
using System.Reflection;
using Seltalia.Shared;

namespace Seltalia.Evil.Serializers
{
	class MemberInfoSerializer<T> : BaseSerializer<T> where T : MemberInfo
	{
		public MemberInfoSerializer()
		{
		}

		public override void SerializeComplete(T obj, System.IO.BinaryWriter outStream, SerializationContext context)
		{
			throw new InvalidOperationException();
		}

		public override void Deserialize(ref T inoutValue, System.IO.BinaryReader inStream, SerializationContext context)
		{
			throw new InvalidOperationException();
		}

		/// <summary>
		/// The declaring type is written through the Type serializer. If that yields plain text,
		/// the result is one dotted string, for example "Unit" and "Health" give "Unit.Health".
		/// Otherwise the member name goes in a "Property" child of the type block.
		/// </summary>
		public override Block SerializeBlock(T obj, T original, bool useOriginal, SerializationContext context)
		{
			Block declPart = Factory<Type>.Instance.SerializeBlock(obj.DeclaringType, original == null ? null : original.DeclaringType, useOriginal, context);
			if (declPart.IsSimple && declPart.Value != null)
				return Block.Simple(declPart.Value + "." + ClassTools.GetPropertyName(obj));
			return declPart.Add("Property", ClassTools.GetPropertyName(obj));
		}

		public override void CreateInstanceFromBlock(ref T obj, Block block, SerializationContext context)
		{
			Type declType = null;
			String name = null;
			if (block.IsSimple && block.Value != null) {
				// The split is at the last dot, so "Game.Unit.Health" gives the type text
				// "Game.Unit" and the member "Health".
				int lindex = block.Value.LastIndexOf('.');
				if (lindex != -1) {
					declType = Factory<Type>.Instance.DeserializeBlock(Block.Simple(block.Value.Substring(0, lindex)), obj == null ? null : obj.DeclaringType, context);
					name = block.Value.Substring(lindex + 1);
				} else {
					// Text with no dot is only a member name, so the declaring type must come from
					// the existing obj. Without one, obj stays null.
					if (obj == null)
						return;
					declType = obj.DeclaringType;
					name = block.Value;
				}
			} else {
				// In the structured form the whole block is also the type block, with the name in
				// its "Property" child.
				name = block.FindChild("Property").Value;
				if (name == null) {
					obj = null;
					return;
				}
				declType = Factory<Type>.Instance.DeserializeBlock(block, obj == null ? null : obj.DeclaringType, context);
			}
			if (typeof(T) == typeof(FieldInfo)) {
				// GetFields and GetProperties with no binding flags see only public members. The
				// first member whose name matches is the result, and no match leaves obj null.
				foreach (var curField in declType.GetFields())
					if (curField.Name == name) {
						obj = curField as T;
						return;
					}
				obj = null;
				return;
			} else if (typeof(T) == typeof(PropertyInfo)) {
				foreach (var curField in declType.GetProperties())
					if (curField.Name == name) {
						obj = curField as T;
						return;
					}
				obj = null;
				return;
			} else if (typeof(T) == typeof(MethodInfo)) {
				foreach (var curField in declType.GetMethods())
					if (curField.Name == name) {
						obj = curField as T;
						return;
					}
				obj = null;
				return;
			}
			// When T is MemberInfo itself, the lookup is left to GetPropertyOrField.
			obj = declType.GetPropertyOrField(name) as T;
		}

		public override void DeserializeBlock(ref T obj, Block block, SerializationContext context)
		{
		}

		public override void CloneTo(T original, ref T clone, SerializationContext context)
		{
			clone = original;
		}
	}
}
