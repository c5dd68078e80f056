/*
 * Serializes SByte values as a single signed byte in binary form, with text handling inherited
 * from SimpleToStringSerializer. GetSerializerType matches only SByte and returns null for every
 * other type.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Seltalia.Shared;

namespace Seltalia.Evil.Serializers
{
  [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "Reviewed. Suppression is OK here.")]
  [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1305:FieldNamesMustNotUseHungarianNotation", Justification = "Reviewed. Suppression is OK here.")]
  public class SByteSerializer : SimpleToStringSerializer<SByte>
  {
    public SByteSerializer()
    {
    }

    public static Type GetSerializerType(Type toSerialize)
    {
      if (toSerialize == typeof(SByte))
      {
        return typeof(SByteSerializer);
      }
      
      return null;
    }

    /// <summary>
    /// Exactly one byte is written, with no null marker, since the value can never be null.
    /// </summary>
    public override void SerializeComplete(SByte obj, System.IO.BinaryWriter outStream, SerializationContext context)
    {
      outStream.Write(obj);
    }

    public override void Deserialize(ref SByte inoutValue, System.IO.BinaryReader inStream, SerializationContext context)
    {
      inoutValue = inStream.ReadSByte();
    }
  }
}
