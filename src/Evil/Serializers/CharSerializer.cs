/*
 * Serializes Char values through BinaryWriter and BinaryReader, with text handling inherited from
 * SimpleToStringSerializer. GetSerializerType matches only Char and returns null for every other
 * type.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Seltalia.Shared;

namespace Seltalia.Evil.Serializers
{
  [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "Reviewed. Suppression is OK here.")]
  [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1305:FieldNamesMustNotUseHungarianNotation", Justification = "Reviewed. Suppression is OK here.")]
  public class CharSerializer : SimpleToStringSerializer<Char>
  {
    public CharSerializer()
    {
    }

    public static Type GetSerializerType(Type toSerialize)
    {
      if (toSerialize == typeof(Char))
      {
        return typeof(CharSerializer);
      }
      
      return null;
    }

    public override void SerializeComplete(Char obj, System.IO.BinaryWriter outStream, SerializationContext context)
    {
      // The byte count depends on the writer's encoding, so the reader must use the same encoding
      // or later fields are misaligned.
      outStream.Write(obj);
    }

    public override void Deserialize(ref Char inoutValue, System.IO.BinaryReader inStream, SerializationContext context)
    {
      inoutValue = inStream.ReadChar();
    }
  }
}
