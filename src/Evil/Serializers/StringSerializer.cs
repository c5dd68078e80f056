using Seltalia.Evil.Serializers;

namespace Seltalia.Evil.Serializers
{
  using System;
  using System.IO;

  /// <summary>
  /// Serializer for strings.
  /// </summary>
  public class StringSerializer : SimpleSerializerBase<string>
  {
    /// <summary>
    /// Returns the matching serializer type for a type if possible (null otherwise).
    /// Used by the <see cref="TypeAwareFactory{T,TBase}"/>.
    /// </summary>
    /// <param name="toSerialize">The type the serializer should be created for.</param>
    /// <returns>The type of the serializer.</returns>
    public static Type GetSerializerType(Type toSerialize)
    {
      if (toSerialize == typeof (String))
      {
        return typeof (StringSerializer);
      }

      return null;
    }

    #region Nested type: SendMode

    /// <summary>
    /// The mode is written as one leading byte, so member order is wire format: Null is 0 and
    /// String is 1. This serializer only ever writes Null and String.
    /// </summary>
    private enum SendMode : byte
    {
      Null,
      String,
      Byte,
      UShort,
      UInt
    }

    #endregion

    #region ISerializer Members

    public override void SerializeComplete(string obj, BinaryWriter outStream, SerializationContext context)
    {
      if (obj == null)
      {
        // The tag keeps null apart from an empty string, because BinaryWriter.Write(string) has no
        // encoding for null.
        outStream.Write((byte) SendMode.Null);
      }
      else
      {
        outStream.Write((byte) SendMode.String);
        outStream.Write(obj);
      }
    }

    public override void Deserialize(ref string inoutValue, BinaryReader inStream, SerializationContext context)
    {
      // Every tag other than Null is read as a length-prefixed string.
      SendMode mode = (SendMode) inStream.ReadByte();

      if (mode == SendMode.Null)
      {
        inoutValue = null;
      }
      else
      {
        inoutValue = inStream.ReadString();
      }
    }

    #endregion

    #region Public

    public override Block SerializeBlock(string obj)
    {
      return Block.Simple(obj); // strings can be serialized as simple blocks
    }

    public override void SerializeBlockToStream(StreamWriter sw, string name, int refId, string obj, int indentation)
    {
      Block.WriteSimple(sw, name, refId, obj, indentation);
    }

    /// <summary>
    /// Deserializes the block data and returns the arisen object of type T.
    /// </summary>
    /// <param name="block">The deserialized block.</param>
    public override string DeserializeBlock(Block block)
    {
      // just return the simple value
      return block.Value;
    }

    #endregion
  }
}
