/*
 * Serializes T as its ToString text and rebuilds it with T's public Parse(string), which is bound
 * once into a delegate. Binary data goes through the string serializer, and the Block form holds
 * the text as a simple value. A null value is written as a null string or an empty entry and comes
 * back as default(T).
 */
using Seltalia.Evil.Serializers;

namespace Seltalia.Evil
{
  using System;
  using System.IO;
  using System.Reflection;

  /// <summary>
  /// Serializer for simple types (no references to other objects) that have a constructor
  /// or static factory method taking a string as their only argument, and for which
  /// <see cref="object.ToString()"/> has been overridden.
  /// </summary>
  public class SimpleToStringSerializer<T> : SimpleSerializerBase<T>
  {
    protected Func<string, T> parser;

    public SimpleToStringSerializer()
    {
      // GetMethod with a name and parameter types finds public methods only. CreateDelegate then
      // needs a static method whose return type fits T.
      MethodInfo parseMethod = typeof (T).GetMethod("Parse", new[] {typeof (string)});
      DebugUtils.Assert(parseMethod != null,
                        "Type {0} does not support deserialization via a static Parse method and can not be used as SimpleToStringSerializer",
                        typeof (T).Name);

      parser = (Func<string, T>) Delegate.CreateDelegate(typeof (Func<string, T>), parseMethod);
    }

    #region ISerializer Members

    public override void SerializeComplete(T obj, BinaryWriter outStream, SerializationContext context)
    {
      // A null object is passed on as a null string, which the string serializer records with its
      // own null marker.
      string str = obj == null ? null : obj.ToString();
      Factory<string>.Instance.SerializeComplete(str, outStream, context);
    }

    public override void Deserialize(ref T inoutValue, BinaryReader inStream, SerializationContext context)
    {
      string str = Factory<string>.Instance.Deserialize(inStream, context);

      if (str == null)
      {
        inoutValue = default(T);
      }
      else
      {
        inoutValue = parser(str);
      }
    }

    #endregion

    public override Block SerializeBlock(T obj)
    {
      string str = obj == null ? null : obj.ToString();
      return Block.Simple(str);
    }

    public override void SerializeBlockToStream(StreamWriter sw, string name, int refId, T obj, int indentation)
    {
      if (sw != null)
      {
        if (obj == null)
        {
          Block.WriteSpaces(sw, indentation);
          // A null value writes an empty "{}" entry without a reference id.
          sw.WriteLine("{0} = {1}", name, "{}");
        }
        else
        {
          string str = obj.ToString();
          Block.WriteSimple(sw, name, refId, str, indentation);
        }
      }
    }

    public override T DeserializeBlock(Block block)
    {
      if (block.Value == null)
      {
        return default(T);
      }

      T result;
      try
      {
        result = parser(block.Value);
      }
      catch
      {
        throw new SerializationError("Wrong format for {0}: '{1}'", typeof (T).Name, block.Value);
      }
      return result;
    }
  }
}
