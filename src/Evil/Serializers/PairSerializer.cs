/*
 * Serializes a two-element Pair by passing each element to the serializer for its type. In binary
 * form First is written before Second and read back in the same order. In block form a pair of two
 * plain text values without spaces becomes "first second", and anything else becomes two "Item"
 * children. CreateInstanceFromBlock only makes an empty pair, and DeserializeBlock then fills both
 * elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Seltalia.Shared;

namespace Seltalia.Evil.Serializers
{
	///<summary> This serializer class can only serialize Pairs </summary>
	public static class PairSerializer
	{
		public static Type GetSerializerType(Type toSerialize)
		{
			if (toSerialize.IsGenericType && toSerialize.GetGenericTypeDefinition() == typeof(Pair<,>))
				return typeof(PairSerializer<,>);
			return null;
		}
	}

	///<summary> This serializer class can only serialize Pairs </summary>
	public class PairSerializer<U, V> : BaseSerializer<Pair<U, V>>
	{
		public PairSerializer()
		{
		}

		public override void SerializeComplete(Pair<U, V> obj, BinaryWriter outStream, SerializationContext context)
		{
			Factory<U>.Instance.SerializeComplete(obj.First, outStream, context);
			Factory<V>.Instance.SerializeComplete(obj.Second, outStream, context);
		}

		public override void Deserialize(ref Pair<U, V> inoutValue, BinaryReader inStream, SerializationContext context)
		{
			// C# evaluates arguments left to right, so First is read before Second. This matches
			// the order in which they were written.
			inoutValue = Pair.Create (Factory<U>.Instance.Deserialize(inStream, context), Factory<V>.Instance.Deserialize(inStream, context));
		}
		
		public override Block SerializeBlock(Pair<U, V> obj, Pair<U, V> original, bool useOriginal, SerializationContext context)
		{
			Block first = Factory<U>.Instance.SerializeBlock(obj.First, original.First, useOriginal, context);
			Block second = Factory<V>.Instance.SerializeBlock(obj.Second, original.Second, useOriginal, context);
			// The one-line form is used only when it can be split back unambiguously at the single
			// space. For example, "3" and "7" give "3 7", while a value containing a space forces
			// the Item children.
			if (first.IsSimple && second.IsSimple == true && first.IsEmpty == false && second.IsEmpty == false && first.Value != null && second.Value != null && first.Value.Contains(" ") == false && second.Value.Contains(" ") == false)
				return (Block) (first.Value + " " + second.Value);
			return Block.Empty.Add("Item", first).Add("Item", second);
		}

		public override void CreateInstanceFromBlock(ref Pair<U, V> obj, Block block, SerializationContext context)
		{
			obj = new Pair<U, V> ();
		}
		
		public override void DeserializeBlock(ref Pair<U, V> obj, Block block, SerializationContext context)
		{
			// An empty block gives a default pair.
			if (block.IsEmpty)
				obj = new Pair<U, V> ();
			else {
				Block u, v;
				if (block.IsSimple == true) {
					// The text form is expected to split into exactly two parts. A value
					// containing a space is never written this way.
					string[] splt = block.Value.Split(' ');
					DebugUtils.Assert(splt.Length == 2);
					u = (Block)splt[0];
					v = (Block)splt[1];
				} else {
					DebugUtils.Assert(block.Children.Count() == 2);
					// The first two children are taken in order as First and Second. The assert
					// checks that there are exactly two.
					System.Collections.Generic.IEnumerator<Block> enu = block.Children.GetEnumerator();
					enu.MoveNext();
					u = enu.Current;
					enu.MoveNext();
					v = enu.Current;
				}
				// The existing elements of obj serve as the starting values for each element's
				// deserializer.
				U first = Factory<U>.Instance.DeserializeBlock (u, obj.First, context);
				V second = Factory<V>.Instance.DeserializeBlock(v, obj.Second, context);
				obj = Pair.Create (first, second);
			}
		}
		
		public override void CloneTo(Pair<U, V> original, ref Pair<U, V> clone, SerializationContext context)
		{
			// Each element is cloned into a fresh default target, not into the elements of the
			// existing clone.
			U first = default(U);
			V second = default(V);
            
			Factory<U>.Instance.CloneTo(original.First, ref first, context);
			Factory<V>.Instance.CloneTo(original.Second, ref second, context);
            
			clone = Pair.Create(first, second);
		}
	}
}
