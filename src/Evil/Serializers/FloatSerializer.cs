/*
 * Serializes float values: the binary form writes the four-byte single with BinaryWriter and reads
 * it back with ReadSingle, while the text form is inherited from SimpleToStringSerializer.
 * GetSerializerType selects this class only for float.
 */
using System;
using System.IO;

namespace Seltalia.Evil.Serializers
{
    public class FloatSerializer : SimpleToStringSerializer<float>
    {
        public static Type GetSerializerType(Type toSerialize)
        {
            if(toSerialize == typeof(float))
            {
                return typeof(FloatSerializer);
            }
            else
            {
                return null;
            }
        }

        public override void SerializeComplete(float obj, BinaryWriter outStream, SerializationContext context)
        {
            outStream.Write(obj);
        }

        public override void Deserialize(ref float inoutValue, BinaryReader inStream, SerializationContext context)
        {
            inoutValue = inStream.ReadSingle();
        }
    }
}
