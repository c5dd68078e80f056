namespace Seltalia.Shared.Serialization
{
  using System;
  using System.IO;
  using Evil;

  /// <summary>
  /// Serializer for all types for which a <see cref="SimpleSerializer"/> has been registered.
  /// </summary>
  public class SimpleSerializerSerializer
  {
    #region Static

    /// <summary>
    /// Returns the matching serializer type for a version if possible (null otherwise).
    /// Used by the <see cref="TypeAwareFactory{T,TBase}"/>.
    /// </summary>
    /// <param name="toSerialize">The type the serializer should be created for.</param>
    /// <returns>The type of the serializer.</returns>
    public static Type GetSerializerType(Type toSerialize)
    {
      // Types qualify only if SimpleSerializer reports a serializer when this lookup runs.
      if (SimpleSerializer.HasSerializer(toSerialize))
      {
        // Closed over the requested type, so there is one serializer instance per type.
        return typeof (SimpleSerializerSerializer<>).MakeGenericType(toSerialize);
      }

      return null;
    }

    #endregion
  }

  /// <summary>
  /// Serializer for all types for which a <see cref="SimpleSerializer"/> has been registered.
  /// </summary>
  internal class SimpleSerializerSerializer<T> : SimpleSerializerBase<T>
  {
    #region ISerializer Members

    public override Block SerializeBlock(T obj)
    {
      string str = SimpleSerializer.ToString(obj);
      // Relies on Block's conversion from string to build a simple block.
      return (Block) str;
    }

    public override void SerializeBlockToStream(StreamWriter sw, string name, int refId, T obj, int indentation)
    {
      string value = SimpleSerializer.ToString(obj);
      Block.WriteSimple(sw, name, refId, value, indentation);
    }

    public override T DeserializeBlock(Block block)
    {
      // The block value is passed on unchanged, including null.
      return SimpleSerializer.FromString<T>(block.Value);
    }

    public override void SerializeComplete(T obj, BinaryWriter outStream, SerializationContext context)
    {
      // The binary form is the same text as the block form, sent through the string serializer, so
      // a null string keeps its null tag.
      Factory<string>.Instance.SerializeComplete(SimpleSerializer.ToString(obj), outStream, context);
    }

    public override void Deserialize(ref T inoutValue, BinaryReader inStream, SerializationContext context)
    {
      inoutValue = SimpleSerializer.FromString<T>(Factory<string>.Instance.Deserialize(inStream, context));
    }

    #endregion
  }
}
