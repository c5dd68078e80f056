/*
 * Keeps static methods whose calls name every listed serializer with null or dummy arguments,
 * including generic instances over PropertyAccessType and Loca.Entry. The point is that those
 * concrete types and members get referenced at all; what the calls return is beside the point.
 */
using Seltalia.Shared;

public class CompilerHintsShared
{
	private static void TempStuff()
	{
	}

	private static void SerializerTypes()
	{
		// Force serializers to be compiled, so with Use_AOTSerializers, all of them are available.
		// Note: It doesn't matter if the call makes sense, just call the Serializers with valid/type-matching-dummy-data
		new Seltalia.Evil.Serializers.BoolSerializer().Deserialize(null, null);
		new Seltalia.Evil.Serializers.ByteSerializer().Deserialize(null, null);
		new Seltalia.Evil.Serializers.SByteSerializer().Deserialize(null, null);
		new Seltalia.Evil.Serializers.ShortSerializer().Deserialize(null, null);
		new Seltalia.Evil.Serializers.UShortSerializer().Deserialize(null, null);
		new Seltalia.Evil.Serializers.IntSerializer().Deserialize(null, null);
		new Seltalia.Evil.Serializers.UIntSerializer().Deserialize(null, null);
		new Seltalia.Evil.Serializers.LongSerializer().Deserialize(null, null);
		new Seltalia.Evil.Serializers.ULongSerializer().Deserialize(null, null);
		new Seltalia.Evil.Serializers.FloatSerializer().Deserialize(null, null);
		new Seltalia.Evil.Serializers.DoubleSerializer().Deserialize(null, null);
		new Seltalia.Evil.Serializers.CharSerializer().Deserialize(null, null);
		new Seltalia.Evil.Serializers.StringSerializer().Deserialize(null, null);
		new Seltalia.Evil.Serializers.TypeSerializer().Deserialize(null, null);
		// A generic serializer is referenced only for the type arguments written out, so each enum
		// or entry type that must exist needs its own line like this.
		new Seltalia.Evil.Serializers.EnumSerializer<PropertyAccessType>().Deserialize(null, null);
		PropertyAccessType a = PropertyAccessType.Simple;
		// CreateInstanceFromBlock takes its first argument by ref, so it needs a real local of the
		// enum type; Block.Empty stands in for input.
		new Seltalia.Evil.Serializers.EnumSerializer<PropertyAccessType>().CreateInstanceFromBlock(ref a, Block.Empty, null);
		// The cast on null picks the constructor overload that takes a Func<string, Loca.Entry>.
		new Seltalia.Shared.ParseToStringSerializer<Seltalia.Shared.Loca.Entry>((System.Func<string, Seltalia.Shared.Loca.Entry>)null);
		new Seltalia.Shared.ParseToStringSerializerToObj<Seltalia.Shared.Loca.Entry>((System.Func<string, Seltalia.Shared.Loca.Entry>)null);
	}

}
