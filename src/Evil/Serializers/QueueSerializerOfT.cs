/*
 * Writes a Queue<T> to a binary stream as a count followed by its items, and rebuilds it in the
 * same dequeue order. CreateInstance and SetItems let the collection base class refill a reused or
 * new queue from a list.
 */
using Seltalia.Evil.Serializers;

namespace Seltalia.Evil.Serializers
{
  using System.Collections.Generic;
  using System.IO;

  /// <summary>
  /// Serializes a Queue
  /// CAUTION: The serializer may not be equal to Queue&lt;T&gt; when reconstructing same from the save games. It should be equal if T is a class.
  /// </summary>
  public class QueueSerializer<T> : CollectionSerializerBase<Queue<T>, T>
  {
    public override void SerializeComplete(Queue<T> obj, BinaryWriter outStream, SerializationContext context)
    {
      if (SerializeRef(obj, outStream, context))
      {
        return;
      }

      // The count goes first so Deserialize knows how many items to read. Items are then written
      // tail first: queue a,b,c with a at the head gives ToArray a,b,c and the stream c,b,a.
      Factory<int>.Instance.SerializeComplete(obj.Count, outStream, context);
      T[] array = obj.ToArray();
      for (int i = array.Length - 1; i >= 0; i--)
      {
        T entry = array[i];
        Factory<T>.Instance.SerializeComplete(entry, outStream, context);
      }
    }

    public override void Deserialize(ref Queue<T> inoutValue, BinaryReader inStream, SerializationContext context)
    {
      if (DeserializeRef(ref inoutValue, inStream, context))
      {
        return;
      }

      int count = Factory<int>.Instance.Deserialize(inStream, context);
      // Any queue passed in is replaced, not refilled.
      inoutValue = new Queue<T>();
      T[] items = new T[count];
      for (int i = 0; i < count; i++)
      {
        items[i] = Factory<T>.Instance.Deserialize(inStream, context);
      }
      // Items were read tail first, so enqueueing from the last one read backwards restores the
      // head. The stream c,b,a fills items as c,b,a and enqueues a,b,c.
      for (int i = count - 1; i >= 0; i--)
      {
        inoutValue.Enqueue(items[i]);
      }
    }

    /// <summary>
    /// Empties and reuses a queue that is passed in; otherwise allocates one with the expected item
    /// count as its capacity.
    /// </summary>
    protected override Queue<T> CreateInstance(Queue<T> list, int approxNoOfItems)
    {
      if (list != null)
      {
        list.Clear();
      }

      return list ?? new Queue<T>(approxNoOfItems);
    }

    protected override void SetItems(ref Queue<T> value, List<T> items)
    {
      foreach (T item in items)
      {
        value.Enqueue(item);
      }
    }
  }
}
