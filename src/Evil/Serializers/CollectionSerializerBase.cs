using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Evil.Serializers
{
  [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1649:FileHeaderFileNameDocumentationMustMatchTypeName", Justification = "Reviewed. Suppression is OK here.")]
  [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "Reviewed. Suppression is OK here.")]
  [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1305:FieldNamesMustNotUseHungarianNotation", Justification = "Reviewed. Suppression is OK here.")]
  public abstract class CollectionSerializerBase<ListType, ItemType> : BaseSerializer<ListType> where ListType : IEnumerable<ItemType>
  {
    /// <summary>
    /// Shared logic for lists and arrays; items are saved either collapsed into one space-separated
    /// value or as children named "Item".
    /// </summary>
    protected bool Unsorted = false;

    protected bool CanCollapse = true;

    protected abstract ListType CreateInstance(ListType list, int approxNoOfItems);

    protected abstract void SetItems(ref ListType value, List<ItemType> items);

    /// <summary>
    /// Equal only when both have the same count and items pairwise in order.
    /// </summary>
    private bool IsSameContent(ListType obj, ListType original)
    {
      IEnumerator<ItemType> e1 = obj.GetEnumerator();
      IEnumerator<ItemType> e2 = original.GetEnumerator();

      while (true)
      {
        bool next1 = e1.MoveNext();
        bool next2 = e2.MoveNext();

        if (next1 != next2)
        {
          return false;
        }

        if (!next1)
        {
          return true;
        }

        if (!EvilGenericComparer<ItemType>.Default.Equals(e1.Current, e2.Current))
        {
          return false;
        }
      }
    }

    public override void CreateInstanceFromBlock(ref ListType obj, Block block, SerializationContext context)
    {
      if (this.CanCollapse && block.Value != null)
      {
        // Item count is spaces plus one, e.g. "1 2 3" gives 3; an empty value gives 0. Items
        // containing spaces would be miscounted.
        int count = block.Value == string.Empty ? 0 : (block.Value.Count(c => c == ' ') + 1);
        obj = this.CreateInstance(obj, count);
      }
      else
      {
        obj = this.CreateInstance(obj, block.FindChildren("Item").Count());
      }
    }

    public override void DeserializeBlock(ref ListType obj, Block block, SerializationContext context)
    {
      if (block.IsEmpty)
      {
        return;
      }

      List<ItemType> itemList;
      if (this.CanCollapse && block.Value != null)
      {
        string[] values = block.Value.Split(' ');
        // Splitting an empty string yields one empty item, so it is turned into an empty list.
        if (values.Length == 1 && values[0] == string.Empty)
        {
          values = new string[0];
        }

        itemList = new List<ItemType>(values.Length);
        foreach (string value in values)
        {
          // Collapsed items are parsed with no original value; reference ids are not possible in
          // this form.
          itemList.Add(Factory<ItemType>.Instance.DeserializeBlock(Block.Simple(value), default(ItemType), context));
        }
      }
      else
      {
        Block[] items = block.FindChildren("Item").ToArray();
        itemList = new List<ItemType>(items.Length);
        foreach (Block subBlock in items)
        {
          itemList.Add(Factory<ItemType>.Instance.DeserializeBlock(subBlock, default(ItemType), context));
        }
      }

      this.SetItems(ref obj, itemList);
    }

    private class BlockComparer : IComparer<Block>
    {
      public int Compare(Block x, Block y)
      {
        int result = string.Compare(x.Name, y.Name);
        if (result != 0)
        {
          return result;
        }

        result = string.Compare(x.Value, y.Value);
        if (result != 0)
        {
          return result;
        }

        return string.Compare(x.ToString(), y.ToString());
      }
    }
  }
}
