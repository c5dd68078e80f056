using Seltalia.Evil.Serializers;

namespace Seltalia.Evil.Serializers
{
  using System;
  using System.IO;

  /// <summary>
  /// Simple serializer for short (Int16).
  /// </summary>
  public class ShortSerializer : SimpleToStringSerializer<short>
  {
    /// <summary>
    /// Returns the matching serializer type for a type if possible (null otherwise).
    /// Used by the <see cref="TypeAwareFactory{T,TBase}"/>.
    /// </summary>
    /// <param name="toSerialize">The type the serializer should be created for.</param>
    /// <returns>The type of the serializer.</returns>
    public static Type GetSerializerType(Type toSerialize)
    {
      if (toSerialize == typeof(short))
      {
        return typeof(ShortSerializer);
      }

      return null;
    }

    /// <summary>
    /// The binary form is the raw two-byte value, not the string form of the base class; only block
    /// serialization still goes through ToString and Parse.
    /// </summary>
    public override void SerializeComplete(short obj, BinaryWriter outStream, SerializationContext context)
    {
      outStream.Write(obj);
    }

    public override void Deserialize(ref short inoutValue, BinaryReader inStream, SerializationContext context)
    {
      // This must read exactly the two bytes written by SerializeComplete, or every value after it
      // in the stream is misread.
      inoutValue = inStream.ReadInt16();
    }
  }
}
