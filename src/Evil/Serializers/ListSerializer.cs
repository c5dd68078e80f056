namespace Seltalia.Evil.Serializers
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// The list serializer.
    /// </summary>
    public static class ListSerializer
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
            // Only List<> itself matches; the item type becomes the serializer's T.
            if (toSerialize.IsGenericType && toSerialize.GetGenericTypeDefinition() == typeof(List<>))
            {
                return typeof(ListSerializer<>).MakeGenericType(toSerialize.GetGenericArguments());
            }

            return null;
        }
    }

    /// <summary>
    /// The list serializer.
    /// </summary>
    /// <typeparam name="T">The item type</typeparam>
    public class ListSerializer<T> : Serializers.CollectionSerializerBase<List<T>, T>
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
        public override void SerializeComplete(List<T> obj, BinaryWriter outStream, SerializationContext context)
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
        public override void Deserialize(ref List<T> inoutValue, BinaryReader inStream, SerializationContext context)
        {
            if (this.DeserializeRef(ref inoutValue, inStream, context))
            {
                return;
            }

            // The count is read before the list is made, the same order as the writer.
            int count = Factory<int>.Instance.Deserialize(inStream, context);
            // An existing list is emptied and reused, so only the items read here remain.
            if (inoutValue == null)
            {
                inoutValue = new List<T>();
            }
            else
            {
                inoutValue.Clear();
            }

            for (int i = 0; i < count; i++)
            {
                inoutValue.Add(Factory<T>.Instance.Deserialize(inStream, context));
            }
        }

        /// <summary>
        /// An existing list is emptied and reused; a new one is sized to approxNoOfItems to avoid
        /// regrowing.
        /// </summary>
        protected override List<T> CreateInstance(List<T> list, int approxNoOfItems)
        {
            if (list != null)
            {
                list.Clear();
            }

            return list ?? new List<T>(approxNoOfItems);
        }

        protected override void SetItems(ref List<T> value, List<T> items)
        {
            // AddRange keeps the order of items.
            value.AddRange(items);
        }
    }
}
