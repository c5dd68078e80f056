namespace Seltalia.Evil.Serializers
{
  using System;
  using System.Collections.Generic;
  using System.IO;

  /// <summary>
  /// Used to serialize <see cref="Stack{T}"/>s.
  /// </summary>
  public static class StackSerializer
  {
    /// <summary>
    /// Returns the matching serializer type for a type if possible (null otherwise).
    /// Used by the <see cref="TypeAwareFactory{T,TBase}"/>.
    /// </summary>
    /// <param name="toSerialize">The type the serializer should be created for.</param>
    /// <returns>The type of the serializer.</returns>
    public static Type GetSerializerType(Type toSerialize)
    {
      if (toSerialize.IsGenericType && toSerialize.GetGenericTypeDefinition() == typeof (Stack<>))
      {
        return typeof (StackSerializer<>);
      }

      return null;
    }
  }

  /// <summary>
  /// Used to serialize generic <see cref="Stack{T}"/>s.
  /// </summary>
  public class StackSerializer<T> :
    CollectionSerializerBase<Stack<T>, T>
  {
    #region ISerializer Members

    public override void SerializeComplete(Stack<T> obj, BinaryWriter outStream, SerializationContext context)
    {
      if (SerializeRef(obj, outStream, context))
      {
        return;
      }

      Factory<int>.Instance.SerializeComplete(obj.Count, outStream, context);
      // ToArray returns items from top to bottom. Writing from the end puts the bottom first, so
      // pushing in read order restores the same top. For example, pushing 1, 2, 3 gives [3, 2, 1];
      // 1, 2, 3 are written, and pushing them back leaves 3 on top.
      T[] array = obj.ToArray();
      for (int i = array.Length - 1; i >= 0; i--)
      {
        T entry = array[i];
        Factory<T>.Instance.SerializeComplete(entry, outStream, context);
      }
    }

    public override void Deserialize(ref Stack<T> inoutValue, BinaryReader inStream, SerializationContext context)
    {
      if (DeserializeRef(ref inoutValue, inStream, context))
      {
        return;
      }

      int count = Factory<int>.Instance.Deserialize(inStream, context);
      // Any stack passed in is discarded; a new stack is always built.
      inoutValue = new Stack<T>();
      for (int i = 0; i < count; i++)
      {
        inoutValue.Push(Factory<T>.Instance.Deserialize(inStream, context));
      }
    }

    protected override Stack<T> CreateInstance(Stack<T> list, int approxNoOfItems)
    {
      if (list != null)
      {
        list.Clear();
      }

      // A passed-in stack is reused after clearing; otherwise a new one is presized to the item
      // count.
      return list ?? new Stack<T>(approxNoOfItems);
    }

    protected override void SetItems(ref Stack<T> value, List<T> items)
    {
      // Pushing from the end leaves items[0] on top, so items are expected in top-first order.
      for (int i = items.Count - 1; i >= 0; i--)
      {
        value.Push(items[i]);
      }
    }

    #endregion
  }
}
