/*
 * Base for serializers of values that fit in a single block: derived classes supply a value-only
 * block writer, a text writer and a parser, and this class seals the context-aware overloads onto
 * them. The whole value is parsed in CreateInstanceFromBlock, so DeserializeBlock has nothing left
 * to do. Cloning copies the value by assignment.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Seltalia.Shared;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace Seltalia.Evil
{
  [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1305:FieldNamesMustNotUseHungarianNotation", Justification = "Reviewed. Suppression is OK here.")]
  public abstract class SimpleSerializerBase<T> : BaseSerializer<T>
  {
    public abstract Block SerializeBlock(T obj);
    /// <summary>
    /// Original and context are ignored here, so a simple value is always written in full; skipping
    /// unchanged values is left to the factory.
    /// </summary>
    public sealed override Block SerializeBlock(T obj, T original, bool useOriginal, SerializationContext context)
    {
      return this.SerializeBlock(obj);
    }

    public abstract void SerializeBlockToStream(StreamWriter sw, string name, int refId, T obj, int indentation);
    public sealed override void SerializeBlockToStream(StreamWriter sw, string name, int refId, T obj, T original, bool useOriginal, SerializationContext context, int indentation)
    {
      if (sw != null)
      {
        this.SerializeBlockToStream(sw, name, refId, obj, indentation);
      }
    }

    public abstract T DeserializeBlock(Block block);
    public sealed override void CreateInstanceFromBlock(ref T obj, Block block, SerializationContext context)
    {
      obj = this.DeserializeBlock(block);
    }

    public sealed override void DeserializeBlock(ref T obj, Block block, SerializationContext context)
    {
    }

    public override void CloneTo(T original, ref T clone, SerializationContext context)
    {
      clone = original;
    }
  }
}
