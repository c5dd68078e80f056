namespace Seltalia.Evil.Serializers
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// The linked list serializer.
    /// </summary>
    public static class LinkedListSerializer
    {
        /// <summary>
        /// Static method to return the serilizer required to further serialize toSerialize
        /// </summary>
        /// <param name="toSerialize">
        /// The object to be given serialisation artifacts.
        /// </param>
        /// <returns>
        /// The <see cref="Type"/>.
        /// </returns>
        public static Type GetSerializerType(Type toSerialize)
        {
            // Only LinkedList<> itself matches; the item type becomes the serializer's T.
            if (toSerialize.IsGenericType && toSerialize.GetGenericTypeDefinition() == typeof(LinkedList<>))
            {
                return typeof(LinkedListSerializer<>).MakeGenericType(toSerialize.GetGenericArguments());
            }

            return null;
        }
    }

    /// <summary>
    /// The LinkedList serializer.
    /// </summary>
    /// <typeparam name="T">The item type</typeparam>
    public class LinkedListSerializer<T> : Serializers.CollectionSerializerBase<LinkedList<T>, T>
    {
        /// <summary>
        /// Serialise a value.
        /// </summary>
        /// <param name="obj">
        /// The obj to serialize.
        /// </param>
        /// <param name="outStream">
        /// The out stream to write into.
        /// </param>
        /// <param name="context">
        /// The context for serialization, may be null
        /// </param>
        public override void SerializeComplete(LinkedList<T> obj, BinaryWriter outStream, SerializationContext context)
        {
            // When SerializeRef reports the list was handled as a reference, no count or items
            // follow.
            if (this.SerializeRef(obj, outStream, context))
            {
                return;
            }

            // The count goes first so the reader knows how many items follow.
            Factory<int>.Instance.SerializeComplete(obj.Count, outStream, context);

            foreach (T val in obj)
            {
                Factory<T>.Instance.SerializeComplete(val, outStream, context);
            }
        }

        /// <summary>
        /// Deserialize a value.
        /// </summary>
        /// <param name="inoutValue">
        /// The inout value to deserialize.
        /// </param>
        /// <param name="inStream">
        /// The in stream to read from.
        /// </param>
        /// <param name="context">The context for deserialization, may be null</param>
        public override void Deserialize(ref LinkedList<T> inoutValue, BinaryReader inStream, SerializationContext context)
        {
            if (this.DeserializeRef(ref inoutValue, inStream, context))
            {
                return;
            }

            // An existing list is emptied and reused, so only the items read here remain.
            if (inoutValue == null)
            {
                inoutValue = new LinkedList<T>();
            }
            else
            {
                inoutValue.Clear();
            }

            int count = Factory<int>.Instance.Deserialize(inStream, context);
            for (int i = 0; i < count; i++)
            {
                // Each item is appended in stream order, so list order round-trips.
                T val = Factory<T>.Instance.Deserialize(inStream, context);
                inoutValue.AddLast(val);
            }
        }

        /// <summary>
        /// approxNoOfItems is not used, since a linked list has no capacity to reserve.
        /// </summary>
        protected override LinkedList<T> CreateInstance(LinkedList<T> list, int approxNoOfItems)
        {
            // Linked list just needs to grab memory on demand (constant time)
            if (list != null)
            {
                list.Clear();
            }

            return list ?? new LinkedList<T>();
        }

        protected override void SetItems(ref LinkedList<T> value, List<T> items)
        {
            foreach (T item in items)
            {
                // AddLast keeps the source order.
                value.AddLast(item);
            }
        }
    }
}
