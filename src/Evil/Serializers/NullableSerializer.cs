/*
 * Serializes Nullable<T> by passing the value to the serializer for T. In binary form a bool flag
 * comes first, and the value is written only when the flag is true. In block form an empty block
 * stands for null and any other block is the value's own block. Cloning reuses the clone's current
 * value, if it has one, as the target.
 */
using System;
using System.IO;

namespace Seltalia.Evil.Serializers
{
	public static class NullableSerializer
	{
		public static Type GetSerializerType(Type toSerialize)
		{
			if (toSerialize.IsGenericType && toSerialize.GetGenericTypeDefinition() == typeof(Nullable<>))
				return typeof(NullableSerializer<>);
			return null;
		}
	}

	public class NullableSerializer<T> : BaseSerializer<Nullable<T>> where T : struct
	{
		public NullableSerializer()
		{
		}

		public override void SerializeComplete(Nullable<T> obj, BinaryWriter outStream, SerializationContext context)
		{
			if (obj.HasValue) {
				Factory<bool>.Instance.SerializeComplete(true, outStream, context);
				Factory<T>.Instance.SerializeComplete(obj.Value, outStream, context);
			} else {
				Factory<bool>.Instance.SerializeComplete(false, outStream, context);
			}
		}

		public override void Deserialize(ref Nullable<T> inoutValue, BinaryReader inStream, SerializationContext context)
		{
			if (Factory<bool>.Instance.Deserialize(inStream, context))
				inoutValue = Factory<T>.Instance.Deserialize(inStream, context);
			else
				inoutValue = null;
		}

		public override Block SerializeBlock(Nullable<T> obj, Nullable<T> original, bool useOriginal, SerializationContext context)
		{
			// When original has no value, default(T) is passed as the original for T's serializer.
			if (!obj.HasValue)
				return Block.Empty;
			return Factory<T>.Instance.SerializeBlock(obj.Value, original.HasValue ? original.Value : default(T), useOriginal, context);
		}

		public override void CreateInstanceFromBlock(ref Nullable<T> obj, Block block, SerializationContext context)
		{
			// This is the reverse of SerializeBlock: an empty block means null, and otherwise the
			// existing value, or default(T), is the starting point for T's serializer.
			if (block.IsEmpty)
				obj = null;
			else
				obj = Factory<T>.Instance.DeserializeBlock(block, obj == null ? default(T) : obj.Value, context);
		}

		public override void DeserializeBlock(ref Nullable<T> obj, Block block, SerializationContext context)
		{
		}

		public override void CloneTo(Nullable<T> original, ref Nullable<T> clone, SerializationContext context)
		{
			if (!original.HasValue)
				clone = null;
			else {
				// T is a struct, so the value is copied out into a local, cloned through the ref
				// parameter, and then wrapped back into the nullable.
				T toC = clone == null ? default(T) : clone.Value;
				Factory<T>.Instance.CloneTo(original.Value, ref toC, context);
				clone = toC;
			}
		}
	}
}
