namespace Seltalia.Evil.Serializers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Seltalia.Shared;

    /// <summary>
    /// Gives the factory a non-generic entry point to pick the HashSet serializer by type.
    /// </summary>
    public static class HashSetSerializer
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
            // Only HashSet<> itself matches; derived set types are not handled here.
            if (toSerialize.IsGenericType && toSerialize.GetGenericTypeDefinition() == typeof(HashSet<>))
            {
                return typeof(HashSetSerializer<>).MakeGenericType(toSerialize.GetGenericArguments());
            }

            return null;
        }
    }

    /// <summary>
    /// The hash set serializer.
    /// </summary>
    /// <typeparam name="T">The item type</typeparam>
    public class HashSetSerializer<T> : Serializers.CollectionSerializerBase<HashSet<T>, T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HashSetSerializer{T}"/> class.
        /// </summary>
        public HashSetSerializer()
        {
            // Tells the base class the items have no fixed order.
            this.Unsorted = true;
        }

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
        public override void SerializeComplete(HashSet<T> obj, BinaryWriter outStream, SerializationContext context)
        {
            // When SerializeRef reports the set was handled as a reference, no count or items
            // follow.
            if (this.SerializeRef(obj, outStream, context))
            {
                return;
            }

            // The count goes first so the reader knows how many items follow.
            Factory<int>.Instance.SerializeComplete(obj.Count, outStream, context);

            // Items are written in the set's enumeration order, which depends on its hashing and
            // is not stable across processes.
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
        public override void Deserialize(ref HashSet<T> inoutValue, BinaryReader inStream, SerializationContext context)
        {
            if (this.DeserializeRef(ref inoutValue, inStream, context))
            {
                return;
            }

            // The count is read before a set is made, the same order as the writer.
            int count = Factory<int>.Instance.Deserialize(inStream, context);
            if (inoutValue == null)
            {
                // Value-type items get the library's own comparer; reference items use the default
                // equality.
                if (typeof(T).IsValueType)
                {
                    inoutValue = new HashSet<T>(EvilGenericComparer<T>.Default);
                }
                else
                {
                    inoutValue = new HashSet<T>();
                }
            }
            else
            {
                // An existing set is emptied and reused, so only the items read here remain.
                inoutValue.Clear();
            }

            for (int i = 0; i < count; i++)
            {
                // Duplicate items collapse into one.
                inoutValue.Add(Factory<T>.Instance.Deserialize(inStream, context));
            }
        }

        protected override HashSet<T> CreateInstance(HashSet<T> list, int approxNoOfItems)
        {
            // An existing set is emptied and reused, which keeps its comparer.
            if (list != null)
            {
                list.Clear();
            }

            // approxNoOfItems is not used; HashSet has no capacity constructor on this framework.
            if (typeof(T).IsValueType)
            {
                return list ?? new HashSet<T>(EvilGenericComparer<T>.Default);
            }
            else
            {
                return list ?? new HashSet<T>();
            }
        }

        protected override void SetItems(ref HashSet<T> value, List<T> items)
        {
            // Add ignores duplicates, so the set can end up with fewer items than the list.
            foreach (T item in items)
            {
                value.Add(item);
            }
        }
    }
}
