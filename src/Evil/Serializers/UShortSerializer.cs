using Seltalia.Evil.Serializers;

namespace Seltalia.Evil.Serializers
{
  using System;
  using System.IO;

  /// <summary>
  /// Simple serializer for ushort (unsigned Int16).
  /// </summary>
  public class UShortSerializer : SimpleToStringSerializer<ushort>
  {
    /// <summary>
    /// Returns the matching serializer type for a type if possible (null otherwise).
    /// Used by the <see cref="TypeAwareFactory{T,TBase}"/>.
    /// </summary>
    /// <param name="toSerialize">The type the serializer should be created for.</param>
    /// <returns>The type of the serializer.</returns>
    public static Type GetSerializerType(Type toSerialize)
    {
      if (toSerialize == typeof(ushort))
      {
        return typeof(UShortSerializer);
      }

      return null;
    }

    /// <summary>
    /// Peeks the value from serialized ushort data.
    /// </summary>
    /// <param name="data">The serialized data.</param>
    /// <returns>The ushort value.</returns>
    public static ushort Peek(byte[] data)
    {
      // Reads the first two bytes as little-endian, matching BinaryWriter: {0x34, 0x12} gives
      // 0x1234. The data must hold at least two bytes.
      return (ushort)(data[0] | (data[1] << 8));
    }

    public override void SerializeComplete(ushort obj, BinaryWriter outStream, SerializationContext context)
    {
      // This writes two raw little-endian bytes, which is the layout Peek expects.
      outStream.Write(obj);
    }

    public override void Deserialize(ref ushort inoutValue, BinaryReader inStream, SerializationContext context)
    {
      inoutValue = inStream.ReadUInt16();
    }
  }
}
