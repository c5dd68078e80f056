namespace Seltalia.Evil.Serializers
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    using Seltalia.Shared;

    /// <summary>
    /// Non-factory based version
    /// </summary>
    internal static class ForwardToSerializer
    {
        public static Type GetSerializerType(Type toSerialize)
        {
            // Attributes are collected into an array so the count can be checked; zero or several
            // attributes both mean this serializer does not apply.
            var forwardAttribute = TypeUtils.GetCustomAttributes<ForwardSerializeToAttribute>(toSerialize).ToArray();
            if (forwardAttribute.Length != 1)
            {
                return null;
            }
            
            // One closed generic serializer is built per forwarded type, so the member lookup in
            // its constructor runs once per type.
            return typeof(ForwardToSerializer<>).MakeGenericType(new [] { toSerialize });
        }
    }

    /// <summary>
    /// Serializes an object by converting it into a different proxy object type and serializing that instead.
    /// </summary>
    /// <typeparam name="T">
    /// The type being serialized. Must be marked with the <see cref="ForwardSerializeToAttribute"/> attribute.
    /// </typeparam>
    internal class ForwardToSerializer<T> : ISerializer<T>
    {
        /// <summary>
        /// The property or var to forward serialization to.
        /// </summary>
        private MemberInfo forward;

        /// <summary>
        /// The serializer for the foreward object/var/prop
        /// </summary>
        private ISerializer<object> serializer;

        /// <summary>
        /// Reference to the method for creating new instances of type T.
        /// </summary>
        private Func<T> instanceCreator;

        /// <summary>
        /// Initializes a new instance of the <see cref="ForwardToSerializer{T}"/> class.
        /// </summary>
        /// <exception cref="Exception">
        /// Thrown when there is a mismatch between the field/property specified in the ForwardSerializeTo attribute
        /// and the actual fields/properties
        /// </exception>
        public ForwardToSerializer()
        {
            // GetAllFields returns members matched by their property name, so the attribute names
            // the property, not necessarily the backing field.
            ForwardSerializeToAttribute attr = TypeUtils.GetCustomAttribute<ForwardSerializeToAttribute>(typeof(T));
            foreach (MemberInfo fi in typeof(T).GetAllFields())
            {
                if (fi.GetPropertyName() == attr.PropertyName)
                {
                    this.forward = fi;
                    break;
                }
            }

            // If no member matches, the assert reports the attribute text and class so the
            // mismatch can be traced; the next line needs forward to be set.
            DebugUtils.Assert(this.forward != null, "Could not find property referenced in ForwardSerializeTo(\"{0}\") for class {1}", attr.PropertyName, typeof(T).Name);

            // The inner serializer is chosen from the member's declared type, not from the runtime
            // type of its value.
            this.serializer = new UnknownSerializer(this.forward.GetMemberType());

            this.instanceCreator = ClassTools.GetCreateFunction<T>();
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
        /// <param name="context">
        /// The context.
        /// </param>
        public void SerializeComplete(T obj, BinaryWriter outStream, SerializationContext context)
        {
            // Only the forwarded member is written; every other field of obj is left out of the
            // stream.
            object inner = this.forward.GetValue(obj);
            this.serializer.SerializeComplete(inner, outStream, context);
        }

        /// <summary>
        /// Deserializes data from a stream into a complete object.
        /// </summary>
        /// <param name="obj">
        /// inoutValue will be transition
        /// </param>
        /// <param name="inStream">
        /// The in stream.
        /// </param>
        /// <param name="context">
        /// The context for deserialization, may be null
        /// </param>
        public void Deserialize(ref T obj, BinaryReader inStream, SerializationContext context)
        {
            object inner = null;
            // The inner value is read first so the stream position is the same whether or not obj
            // already exists.
            this.serializer.Deserialize(ref inner, inStream, context);

            // Boxing here lets SetValue change a struct T; writing into obj directly would only
            // change a copy.
            object target = obj;
            if (target == null)
            {
                // The object was null so create one before assignment
                target = this.instanceCreator();
            }

            this.forward.SetValue(target, inner);
            // Unboxing copies the updated value back out, so struct T sees the new member value.
            obj = (T)target;
        }

        /// <summary>
        /// Deserializes data from a stream into an object.
        /// </summary>
        /// <param name="inStream">
        /// The in stream.
        /// </param>
        /// <param name="context">The context for deserialization, may be null</param>
        /// <returns>
        /// The new object.
        /// </returns>
        public T Deserialize(BinaryReader inStream, SerializationContext context)
        {
            // A fresh instance is always made here, unlike the ref overload, which reuses obj when
            // it is set.
            object outValue = this.instanceCreator();
            object inner = null;
            this.serializer.Deserialize(ref inner, inStream, context);

            this.forward.SetValue(outValue, inner);

            // The boxed instance is unboxed after SetValue so struct T keeps the assigned member.
            return (T)outValue;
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
        public Block SerializeBlock(T obj, T original, bool useOriginal, SerializationContext context)
        {
            // When original is null the inner serializer gets a null original too, rather than a
            // member read from null.
            return this.serializer.SerializeBlock(this.forward.GetValue(obj), original == null ? null : this.forward.GetValue(original), useOriginal, context);
        }

        /// <summary>
        /// Serializes directly to a stream. Can be used to output the serialized data into a text file format directly
        /// </summary>
        /// <param name="sw">
        /// The sw.
        /// </param>
        /// <param name="name">
        /// The name of the block to create
        /// </param>
        /// <param name="refId">
        /// The ref Id
        /// </param>
        /// <param name="obj">
        /// The object to serialise
        /// </param>
        /// <param name="original">
        /// The original. This will be null if useOriginal is false or if the element has no default
        /// </param>
        /// <param name="useOriginal">
        /// True if we will only serialize elements unique from the original. if false then
        /// you must always output to the stream - you should also expect original to be null
        /// </param>
        /// <param name="context">The context for serialization, may be null</param>
        /// <param name="indentation">
        /// The indentation.
        /// </param>
        public void SerializeBlockToStream(StreamWriter sw, string name, int refId, T obj, T original, bool useOriginal, SerializationContext context, int indentation)
        {
            // Same null handling for original as in SerializeBlock, so text output and block
            // output stay in step.
            this.serializer.SerializeBlockToStream(sw, name, refId, this.forward.GetValue(obj), original == null ? null : this.forward.GetValue(original), useOriginal, context, indentation);
        }

        /// <summary>
        /// This is where you fill in the blocks for the elements on obj
        /// </summary>
        /// <param name="obj">
        /// </param>
        /// <param name="block">
        /// </param>
        /// <param name="context">The context for deserialization, may be null</param>
        public void CreateInstanceFromBlock(ref T obj, Block block, SerializationContext context)
        {
            // Only the outer instance is made here; the forwarded member is filled later in
            // DeserializeBlock.
            if (obj == null)
            {
                obj = this.instanceCreator();
            }
        }

        /// <summary>
        /// This is where you fill in the blocks for the elements on obj
        /// </summary>
        /// <param name="obj">
        /// </param>
        /// <param name="block">
        /// </param>
        /// <param name="context">The context for deserialization, may be null</param>
        public void DeserializeBlock(ref T obj, Block block, SerializationContext context)
        {
            // An existing inner value is passed in so the inner serializer can reuse it rather
            // than allocate.
            object inner = obj == null ? null : this.forward.GetValue(obj);
            // Create then fill matches the two-step order that the block path of every serializer
            // expects.
            this.serializer.CreateInstanceFromBlock(ref inner, block, context);
            this.serializer.DeserializeBlock(ref inner, block, context);

            object target = obj;
            // Boxed write-back, as in Deserialize, so struct T keeps the new inner value.
            this.forward.SetValue(target, inner);
            obj = (T)target;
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
        /// The context for cloning. May be null. You should almost ways call the base.CloneTo(original, ref clone, context) method before calling
        /// this function as the serialization context, to handle cloning of references
        /// </param>
        public void CloneTo(T original, ref T clone, SerializationContext context)
        {
            // The clone is created before it is registered, so the reference map never holds a
            // null clone.
            if (clone == null)
            {
                clone = this.instanceCreator();
            }

            if (context != null)
            {
                // Registering before the inner clone means shared references met inside the member
                // resolve to this clone.
                context.RefAwareness.AddCloneReference(original, clone);
            }

            // The clone's current member is passed in so the inner serializer can fill it in place
            // where it supports that.
            object cloneInner = this.forward.GetValue(clone);
            this.serializer.CloneTo(this.forward.GetValue(original), ref cloneInner, context);
            
            object target = clone;
            // Boxed write-back so a struct T clone also receives the cloned member.
            this.forward.SetValue(target, cloneInner);
            clone = (T)target;
        }
    }
}
