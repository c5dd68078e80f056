/*
 * Serializes two-dimensional arrays of any element type. The binary form is a null marker, both
 * lengths, then every cell row by row through Factory<T>. In block form each cell is a child named
 * "row_column", e.g. cell [1,2] becomes "1_2". Loading first sizes the array from the largest
 * indices found in the child names, then fills every cell by looking up its name.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Evil.Serializers
{
  public static class Array2DSerializer
  {
    /// <summary>
    /// Returns the closed serializer type for a rank-2 array, e.g. int[,] gives
    /// Array2DSerializer&lt;int&gt;, and returns null for every other type.
    /// </summary>
    public static Type GetSerializerType(Type toSerialize)
    {
      if (toSerialize.IsArray && toSerialize.GetArrayRank() == 2)
      {
        Type base2 = typeof(Array2DSerializer<>);
        
        return base2.MakeGenericType(toSerialize.GetElementType());
      }
      
      return null;
    }
  }
  
  [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "Reviewed. Suppression is OK here.")]
  [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1305:FieldNamesMustNotUseHungarianNotation", Justification = "Reviewed. Suppression is OK here.")]
  public class Array2DSerializer<T> : BaseSerializer<T[,]>
  {
    public Array2DSerializer()
    {
    }

    public override void SerializeComplete(T[,] obj, BinaryWriter outStream, SerializationContext context)
    {
      if (this.SerializeRef(obj, outStream, context))
      {
        return;
      }

      int length0 = obj.GetLength(0);
      int length1 = obj.GetLength(1);
      Factory<int>.Instance.SerializeComplete(length0, outStream, context);
      Factory<int>.Instance.SerializeComplete(length1, outStream, context);
      for (int i = 0; i < length0; ++i)
      {
        for (int cnt1 = 0; cnt1 < length1; cnt1++)
        {
          Factory<T>.Instance.SerializeComplete(obj[i, cnt1], outStream, context);
        }
      }
    }

    public override void Deserialize(ref T[,] inoutValue, BinaryReader inStream, SerializationContext context)
    {
      if (this.DeserializeRef(ref inoutValue, inStream, context))
      {
        return;
      }

      int length0 = Factory<int>.Instance.Deserialize(inStream, context);
      int length1 = Factory<int>.Instance.Deserialize(inStream, context);
      inoutValue = new T[length0, length1];
      for (int i = 0; i < length0; ++i)
      {
        for (int j = 0; j < length1; j++)
        {
          inoutValue[i, j] = Factory<T>.Instance.Deserialize(inStream, context);
        }
      }
    }

    /// <summary>
    /// Each cell is compared with the same cell of original, which is indexed directly and so must
    /// be at least as large as obj in both dimensions.
    /// </summary>
    public override Block SerializeBlock(T[,] obj, T[,] original, bool useOriginal, SerializationContext context)
    {
      Block block = Block.Empty;
      for (int i = 0; i < obj.GetLength(0); ++i)
      {
        for (int j = 0; j < obj.GetLength(1); ++j)
        {
          string blockName = i + "_" + j;
          block = block.Add(blockName, Factory<T>.Instance.SerializeBlock(obj[i, j], original != null ? original[i, j] : default(T), useOriginal, context));
        }
      }

      return block;
    }

    /// <summary>
    /// Each dimension is one more than the largest index found in that position: children "0_0" and
    /// "2_1" give a 3 by 2 array. An existing array of matching size is kept, so objects aliased to
    /// it stay valid. With no children both maxima stay -1, and the array becomes 0 by 0.
    /// </summary>
    public override void CreateInstanceFromBlock(ref T[,] obj, Block block, SerializationContext context)
    {
      int maxDim0 = -1;
      int maxDim1 = -1;
      foreach (Block child in block.Children )
      {
        int split = child.Name.IndexOf('_');
        maxDim0 = Math.Max(maxDim0, Int32.Parse(child.Name.Substring(0, split)));
        maxDim1 = Math.Max(maxDim1, Int32.Parse(child.Name.Substring(split + 1)));
      }

      if ( obj == null 
        || maxDim0 + 1 != obj.GetLength(0)
        || maxDim1 + 1 != obj.GetLength(1) )
      {
        obj = new T[maxDim0 + 1, maxDim1 + 1];
      }
    }

    public override void DeserializeBlock(ref T[,] obj, Block block, SerializationContext context)
    {
      for (int i = 0; i < obj.GetLength(0); ++i)
      {
        for (int j = 0; j < obj.GetLength(1); ++j)
        {
          // Cells are loaded with the context, so references inside a grid can resolve to
          // objects elsewhere.
          obj[i, j] = Factory<T>.Instance.DeserializeBlock(block.FindChild(i + "_" + j), obj != null ? obj[i,j] : default(T), context);
        }        
      }
    }

    public override void CloneTo(T[,] original, ref T[,] clone, SerializationContext context)
    {
      // The clone is registered before its cells are cloned, so cells that refer back to the array
      // get the clone.
      clone = new T[original.GetLength(0), original.GetLength(1)];

      if (context != null)
      {
        context.RefAwareness.AddCloneReference(original, clone);
      }

      for (int i = 0; i < original.GetLength(0); ++i)
      {
        for (int cnt1 = 0; cnt1 < original.GetLength(1); cnt1++)
        {
          Factory<T>.Instance.CloneTo(original[i, cnt1], ref clone[i, cnt1], context);
        }
      }
    }
  }
}
