namespace Seltalia.Evil.Serializers
{
    using System;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Generic struct serializer that serializes the binary data about every field in sequence
    /// </summary>
    public static class GenericStructSerializer
    {
        /// <summary>
        /// Any non-primitive value type, including enums and user structs, lands here; primitives
        /// need their own serializers.
        /// </summary>
        public static Type GetSerializerType(Type toSerialize)
        {
            if (toSerialize.IsValueType && !toSerialize.IsPrimitive)
            {
                // One closed generic per struct type, so field reflection runs once per type.
                return typeof(GenericStructSerializer<>).MakeGenericType(new[] { toSerialize });
            }

            return null;
        }
    }

    /// <summary>
    /// Serializes a struct by serializing all the elements separately
    /// </summary>
    /// <typeparam name="T">Type parameter</typeparam>
    public class GenericStructSerializer<T> : BaseSerializer<T> where T : struct
    {
        // We must hold the fields here and not in the attribute so that we can sort the array and force
        // the same order on every platform
        private FieldInfo[] fields;

        /// <summary>
        /// Parallel to fields: serializers[i] handles fields[i], in the sorted order.
        /// </summary>
        private ISerializerFactory<object>[] serializers;

        public GenericStructSerializer()
        {
            // FlattenHierarchy only affects static members; structs cannot inherit, so these are
            // just the struct's own instance fields.
            this.fields = typeof(T).GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
            // Field order set here is the wire order, so writer and reader must produce the same
            // sorted list.
            this.fields = ReflectionHelpers.GetSafeFields(typeof(T), this.fields);

            // Now must sort it so it's the same every time!
            Array.Sort(
                this.fields, (one, two) => string.Compare(one.Name, two.Name, StringComparison.InvariantCulture));

            this.serializers = new ISerializerFactory<object>[this.fields.Length];
            for (int i = 0; i < this.fields.Length; i++)
            {
                Type com = this.fields[i].FieldType;
                this.serializers[i] = Factory.Instance(com);
            }
        }

        /// <summary>
        /// Serializes a complete object into a stream.
        /// </summary>
        /// <param name="obj">
        /// The object.
        /// </param>
        /// <param name="outStream">
        /// The out stream.
        /// </param>
        /// <param name="context">The context for serialization, may be null</param>
        public override void SerializeComplete(T obj, BinaryWriter outStream, SerializationContext context)
        {
            // Each field is written through its own serializer in the sorted order, with nothing
            // between them.
            for (int i = 0; i < this.fields.Length; i++)
            {
                object value = this.fields[i].GetValue(obj);
                this.serializers[i].SerializeComplete(value, outStream, context);
            }
        }

        /// <summary>
        /// Deserializes data from a stream into an object.
        /// </summary>
        /// <param name="inoutValue">value must be an <see cref="T"/>>. This
        /// will be transition and may be null
        /// </param>
        /// <param name="inStream">
        /// The in stream.
        /// </param>
        /// <param name="context">The context for deserialization, may be null</param>
        public override void Deserialize(ref T inoutValue, BinaryReader inStream, SerializationContext context)
        {
            // The struct is boxed once so SetValue changes the box; writing to inoutValue directly
            // would only change a copy.
            object value = inoutValue;
            for (int i = 0; i < this.fields.Length; i++)
            {
                // Each field is read as a new value; the existing field value is not passed in.
                object fieldRes = this.serializers[i].Deserialize(inStream, context);

                // A null result leaves the field as it was; SetValue with null would fail for
                // value-type fields.
                if (fieldRes != null)
                {
                    this.fields[i].SetValue(value, fieldRes);
                }
            }

            // The updated box is copied back, which is the only way the caller sees the changes.
            inoutValue = (T)value;
        }

        /// <summary>
        /// Serializes an object to a block
        /// </summary>
        /// <param name="obj">
        /// </param>
        /// <param name="original">
        /// The original. This will be null if useOriginal is false or if the element has no default
        /// </param>
        /// <param name="useOriginal">
        /// True if we will only serialize elements unique from the original. if false then you must always return
        /// something - you should also expect original to be null
        /// </param>
        /// <param name="context">The context for serialization, may be null</param>
        /// <returns>
        /// The new block
        /// </returns>
        public override Block SerializeBlock(T obj, T original, bool useOriginal, SerializationContext context)
        {
            Block res = Block.Empty;
            for (int i = 0; i < this.fields.Length; i++)
            {
                object fieldObj = this.fields[i].GetValue(obj);

                // A struct original is never null, so the field is always read; with useOriginal
                // off it is the default struct's value.
                object fieldOriginal = this.fields[i].GetValue(original);

                // Child names match the lookup in DeserializeBlock.
                res = res.Add(this.fields[i].GetPropertyName(), this.serializers[i].SerializeBlock(fieldObj, fieldOriginal, useOriginal, context));
            }

            return res;
        }
       
        /// <summary>
        /// This is where you fill in the blocks for the elements on obj
        /// </summary>
        /// <param name="obj">
        /// </param>
        /// <param name="block">
        /// </param>
        /// <param name="context">The context for deserialization, may be null</param>
        public override void CreateInstanceFromBlock(ref T obj, Block block, SerializationContext context)
        {
            // Do nothing as we can re-use memory on structs. We assign them like class pointers so
            // all positions in the src data that point to a struct (eg fields), should be replaced at this point
            // with a new struct, just like a clas when we run DeserializeInstance
        }

        /// <summary>
        /// This is where you fill in the blocks for the elements on obj
        /// </summary>
        /// <param name="obj">
        /// </param>
        /// <param name="block">
        /// </param>
        /// <param name="context">The context for deserialization, may be null</param>
        public override void DeserializeBlock(ref T obj, Block block, SerializationContext context)
        {
            // Boxed so field updates survive; the final unbox copies them back to obj.
            object value = obj;
            for (int i = 0; i < this.fields.Length; i++)
            {
                object fieldRes = this.serializers[i].DeserializeBlock(
                    block.FindChild(this.fields[i].GetPropertyName()),
                    this.fields[i].GetValue(obj),
                    context);

                this.fields[i].SetValue(value, fieldRes);
            }

            obj = (T)value;
        }

        /// <summary>
        /// Clones an object
        /// </summary>
        /// <param name="original">
        /// The original.
        /// </param>
        /// <param name="clone">
        /// The clone.
        /// </param>
        /// <param name="context">
        /// using the same context when you have the same pointer to multiple elements.
        /// </param>
        public override void CloneTo(T original, ref T clone, SerializationContext context)
        {
            // A struct has no identity, so no clone reference is registered; every field is cloned
            // into the box.
            object value = clone;
            for (int i = 0; i < this.fields.Length; i++)
            {
                object fieldRes = null;
                // A fresh null target is used each time, so each field serializer creates its own
                // clone.
                this.serializers[i].CloneTo(this.fields[i].GetValue(original), ref fieldRes, context);
                this.fields[i].SetValue(value, fieldRes);
            }

            clone = (T)value;
        }
    }
}
