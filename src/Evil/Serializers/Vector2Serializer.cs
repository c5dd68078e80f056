/*
 * Maps Vector2 to this serializer and writes its x and y through the float factory, reading them
 * back in the same order.
 */
using System;
using UnityEngine;
using System.IO;

using Seltalia.Evil;

namespace Seltalia.Evil.Serializers
{
    public class Vector2Serializer : SimpleToStringSerializer<Vector2>
    {
        public static Type GetSerializerType(Type toSerialize)
        {
            // Any type other than Vector2 gets null.
            if (toSerialize == typeof(Vector2))
                return typeof(Vector2Serializer);
            else
                return null;
        }

        public override void SerializeComplete(Vector2 obj, BinaryWriter outStream, SerializationContext context)
        {
            Factory<float>.Instance.SerializeComplete(obj.x, outStream, context);
            Factory<float>.Instance.SerializeComplete(obj.y, outStream, context);
        }

        public override void Deserialize(ref Vector2 inoutValue, BinaryReader inStream, SerializationContext context)
        {
            // Reads in the order SerializeComplete wrote, x before y, and swapping either side
            // alone would transpose the components.
            inoutValue.x = Factory<float>.Instance.Deserialize(inStream, context);
            inoutValue.y = Factory<float>.Instance.Deserialize(inStream, context);
        }
    }
}
