/*
 * Serializes Byte values as a single raw byte in binary form, with text handling inherited from
 * SimpleToStringSerializer. GetSerializerType matches only Byte and returns null for every other
 * type.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Seltalia.Shared;

namespace Seltalia.Evil.Serializers
{
  [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "Reviewed. Suppression is OK here.")]
  [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1305:FieldNamesMustNotUseHungarianNotation", Justification = "Reviewed. Suppression is OK here.")]
  public class ByteSerializer : SimpleToStringSerializer<Byte>
  {
    public ByteSerializer()
    {
    }

    public static Type GetSerializerType(Type toSerialize)
    {
      if (toSerialize == typeof(Byte))
      {
        return typeof(ByteSerializer);
      }
      
      return null;
    }

    /// <summary>
    /// A byte needs no null marker or length prefix, so exactly one byte is written.
    /// </summary>
    public override void SerializeComplete(Byte obj, System.IO.BinaryWriter outStream, SerializationContext context)
    {
      outStream.Write(obj);
    }

    public override void Deserialize(ref Byte inoutValue, System.IO.BinaryReader inStream, SerializationContext context)
    {
      inoutValue = inStream.ReadByte();
    }
  }
}
