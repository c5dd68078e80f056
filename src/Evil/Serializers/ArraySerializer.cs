/*
 * Serializes one-dimensional arrays. The binary form is a null marker, the length, then each
 * element in turn. Block handling and cloning come from CollectionSerializerBase, and this class
 * supplies array creation and item copying.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Evil.Serializers
{
  public static class ArraySerializer
  {
    /// <summary>
    /// Returns ArraySerializer&lt;E&gt; for a rank-1 array of E, and null otherwise.
    /// </summary>
    public static Type GetSerializerType(Type toSerialize)
    {
      if (toSerialize.IsArray && toSerialize.GetArrayRank() == 1)
      {
        Type base2 = typeof(ArraySerializer<>);
        
        return base2.MakeGenericType(toSerialize.GetElementType());
      }
      
      return null;
    }
  }

  [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "Reviewed. Suppression is OK here.")]
  [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1305:FieldNamesMustNotUseHungarianNotation", Justification = "Reviewed. Suppression is OK here.")]
  public class ArraySerializer<T> : CollectionSerializerBase<T[], T>
  {
    public ArraySerializer()
    {
    }

    public override void SerializeComplete(T[] obj, BinaryWriter outStream, SerializationContext context)
    {
      if (this.SerializeRef(obj, outStream, context))
      {
        return;
      }

      int length = obj.Length;
      Factory<int>.Instance.SerializeComplete(length, outStream, context);
      for (int i = 0; i < length; ++i)
      {
        Factory<T>.Instance.SerializeComplete(obj[i], outStream, context);
      }
    }

    public override void Deserialize(ref T[] inoutValue, BinaryReader inStream, SerializationContext context)
    {
      if (this.DeserializeRef(ref inoutValue, inStream, context))
      {
        return;
      }

      int length = Factory<int>.Instance.Deserialize(inStream, context);
      inoutValue = new T[length];
      
      for (int i = 0; i < length; ++i)
      {
        inoutValue[i] = Factory<T>.Instance.Deserialize(inStream, context);
      }
    }

    /// <summary>
    /// Reuses the given array when its length already matches, so references to it stay valid;
    /// otherwise a new array is allocated.
    /// </summary>
    protected override T[] CreateInstance(T[] list, int approxNoOfItems)
    {
      return (list != null) && (approxNoOfItems == list.Length) ? list : new T[approxNoOfItems];
    }

    /// <summary>
    /// Copies in place when the counts match; otherwise value is replaced by a new array, which
    /// breaks aliasing, as the assert warns.
    /// </summary>
    protected override void SetItems(ref T[] value, List<T> items)
    {
      DebugUtils.Assert(value.Length == items.Count, "Number of elements changed, but should not. This will break aliasing on arrays.");
      if (value.Length == items.Count )
      {
        for (int i = 0; i < value.Length; ++i)
        {
          value[i] = items[i];
        }
      }
      else 
      {
        value = items.ToArray();
      }
    }
  }
}
