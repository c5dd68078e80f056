/*
 * Shared block and clone logic for collections, built on two hooks that derived classes supply:
 * CreateInstance returns a collection sized for an item count, and SetItems puts a list of items
 * into it. Saving turns each item into a block, then either joins simple values into one
 * space-separated value or adds each block as an "Item" child. Loading counts the items the same
 * way to size the instance, then parses them and passes them to SetItems. The Unsorted and
 * CanCollapse flags let derived classes change this format.
 */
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
    /// When true, item blocks are sorted before writing, so equal contents give the same output
    /// whatever order enumeration produced.
    /// </summary>
    protected bool Unsorted = false;

    /// <summary>
    /// When false, items are always written as children and block values are never split.
    /// </summary>
    protected bool CanCollapse = true;

    protected abstract ListType CreateInstance(ListType list, int approxNoOfItems);

    protected abstract void SetItems(ref ListType value, List<ItemType> items);

    /// <summary>
    /// Compares items pairwise in enumeration order; different lengths give false, e.g. [1,2]
    /// against [1,2,3] fails when only the second enumerator can still advance.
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

    /// <summary>
    /// Nothing (Invalid) when useOriginal and the content equals the original's. Items that are
    /// all simple values without spaces are collapsed into one space-separated value, otherwise
    /// each is a child named "Item"; unsorted collections write their items in a fixed order.
    /// </summary>
    public override Block SerializeBlock(ListType obj, ListType original, bool useOriginal, SerializationContext context)
    {
      if (useOriginal && original != null && this.IsSameContent(obj, original))
      {
        return Block.Invalid;
      }

      var items = new List<Block>();
      bool collapse = this.CanCollapse;
      foreach (ItemType item in obj)
      {
        // Items are serialized without an original, so each one is written in full.
        Block itemBlock = Factory<ItemType>.Instance.SerializeBlock(item, default(ItemType), false, context);
        // Collapsing needs every item to be a simple, non-empty value without spaces, because
        // loading splits on spaces; e.g. items 1, 2 and 3 become "1 2 3".
        collapse &= itemBlock.IsSimple && !string.IsNullOrEmpty(itemBlock.Value) && !itemBlock.Value.Contains(" ");
        items.Add(itemBlock);
      }

      if (this.Unsorted)
      {
        items.Sort(new BlockComparer());
      }

      // An empty collection gives Empty rather than a collapsed empty string.
      if (items.Count == 0)
      {
        return Block.Empty;
      }

      if (collapse)
      {
        return Block.Simple(string.Join(" ", items.Select(b => b.Value).ToArray()));
      }

      Block result = Block.Empty;
      foreach (Block itemBlock in items)
      {
        result = result.Add("Item", itemBlock);
      }
      return result;
    }

    /// <summary>
    /// The clone is registered before its items are cloned, so items that refer back to the
    /// collection get the clone.
    /// </summary>
    public override void CloneTo(ListType original, ref ListType clone, SerializationContext context)
    {
      // Items are copied into a list first so the count is known before the clone is created.
      var items = new List<ItemType>();
      foreach (ItemType item in original)
      {
        items.Add(item);
      }

      clone = this.CreateInstance(clone, items.Count);
      if (context != null)
      {
        context.RefAwareness.AddCloneReference(original, clone);
      }

      for (int i = 0; i < items.Count; i++)
      {
        ItemType itemClone = default(ItemType);
        Factory<ItemType>.Instance.CloneTo(items[i], ref itemClone, context);
        items[i] = itemClone;
      }
      this.SetItems(ref clone, items);
    }

    public override void CreateInstanceFromBlock(ref ListType obj, Block block, SerializationContext context)
    {
      if (this.CanCollapse && block.Value != null)
      {
        // The count is the number of spaces plus one, so "1 2 3" gives 3, and an empty value gives
        // 0.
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
      // An empty block means there are no items, so SetItems is skipped.
      if (block.IsEmpty)
      {
        return;
      }

      List<ItemType> itemList;
      if (this.CanCollapse && block.Value != null)
      {
        string[] values = block.Value.Split(' ');
        // Splitting "" yields one empty string, which must not become an item.
        if (values.Length == 1 && values[0] == string.Empty)
        {
          values = new string[0];
        }

        itemList = new List<ItemType>(values.Length);
        foreach (string value in values)
        {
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

    /// <summary>
    /// Orders blocks by name, then by value, then by full text, so that equal collections sort to
    /// the same item order.
    /// </summary>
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
