/*
 * Base for per-type serializers: derived classes supply the binary, block and clone operations,
 * and this class adds a pair of null-marker helpers and a default text writer. SerializeRef writes
 * one byte, 0 for null and 1 otherwise, and DeserializeRef reads that byte back and sets the value
 * to default on 0, so the two must be called at matching positions in the stream. The
 * parameterless-ref Deserialize starts from default(T) and hands off to the ref overload.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Seltalia.Shared;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace Seltalia.Evil
{
  [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "Reviewed. Suppression is OK here.")]
  [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1305:FieldNamesMustNotUseHungarianNotation", Justification = "Reviewed. Suppression is OK here.")]
  public abstract class BaseSerializer<T> : LoggingBase<int>, ISerializer<T>
  {
    protected const byte BIN_REFID_ISNULL = 0;

    protected const byte BIN_REFID_NOTNULL = 1;

    public abstract void SerializeComplete(T obj, BinaryWriter outStream, SerializationContext context);

    public abstract void Deserialize(ref T inoutValue, BinaryReader inStream, SerializationContext context);

    public T Deserialize(BinaryReader inStream, SerializationContext context)
    {
      T value = default(T);
      this.Deserialize(ref value, inStream, context);
      return value;
    }

    public abstract Block SerializeBlock(T obj, T original, bool useOriginal, SerializationContext context);
    public abstract void CreateInstanceFromBlock(ref T obj, Block block, SerializationContext context);
    public abstract void DeserializeBlock(ref T obj, Block block, SerializationContext context);
    public abstract void CloneTo(T original, ref T clone, SerializationContext context);

    /// <summary>
    /// Returns true when obj is null, telling the caller that nothing more about this value follows
    /// in the stream.
    /// </summary>
    protected bool SerializeRef(T obj, BinaryWriter outStream, SerializationContext context)
    {
      if (obj == null)
      {
        Factory<byte>.Instance.SerializeComplete(BIN_REFID_ISNULL, outStream, context);
        return true;
      }
      else
      {
        Factory<byte>.Instance.SerializeComplete(BIN_REFID_NOTNULL, outStream, context);
        return false;
      }
    }

    protected bool DeserializeRef(ref T inoutValue, BinaryReader inStream, SerializationContext context)
    {
      return this.DeserializeRef(ref inoutValue, inStream, typeof(T), context);
    }

    /// <summary>
    /// Reads the marker byte written by SerializeRef; any value other than 0 returns false and
    /// leaves inoutValue as it was, so the caller goes on to read the body.
    /// </summary>
    protected bool DeserializeRef(ref T inoutValue, BinaryReader inStream, Type actualType, SerializationContext context)
    {
      byte refid = Factory<byte>.Instance.Deserialize(inStream, context);
      if (refid == BIN_REFID_ISNULL)
      {
        inoutValue = default(T);
        return true;
      }

      return false;
    }
    /// <summary>
    /// The block is always built through SerializeBlock, even when sw is null; it is written out
    /// only when a writer is given.
    /// </summary>
    public virtual void SerializeBlockToStream(StreamWriter sw, string name, int refId, T obj, T original, bool useOriginal, SerializationContext context, int indentation)
    {
      Block block = this.SerializeBlock(obj, original, useOriginal, context);
      if (sw != null)
      {
        block.WriteThisBlock(sw, name, refId, indentation);
      }
    }
  }
}
