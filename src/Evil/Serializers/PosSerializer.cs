/*
 * Binary serialization for Pos that writes the X and Z components and reads them back in the same
 * order with ReadSingle. The block form comes from the base class.
 */
using System;
using System.IO;

namespace Seltalia.Evil.Serializers
{
	public class PosSerializer : SimpleToStringSerializer<Pos>
	{
		public PosSerializer()
		{
		}

		public static Type GetSerializerType(Type toSerialize)
		{
			if (toSerialize == typeof(Pos))
				return typeof(PosSerializer);
			return null;
		}

		public override void SerializeComplete(Pos obj, BinaryWriter outStream, SerializationContext context)
		{
			outStream.Write(obj.X);
			outStream.Write(obj.Z);
		}

		public override void Deserialize(ref Pos inoutValue, BinaryReader inStream, SerializationContext context)
		{
			inoutValue.X = inStream.ReadSingle();
			inoutValue.Z = inStream.ReadSingle();
		}
	}
}
