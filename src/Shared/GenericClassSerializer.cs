namespace Seltalia.Shared
{
    using System;
    using System.IO;
    using System.Reflection;

    using Seltalia.Evil;
    using Seltalia.Evil.Serializers;

    /// <summary>
    /// Serializes a class by serializing all the elements separately. Your object must either
    /// provide a default constructor or be in the factory.
    /// </summary>
    /// <typeparam name="T">Type parameter.</typeparam>
    public class GenericClassSerializer<T> : BaseSerializer<T> where T : class
    {
        /// <summary>
        /// The method for creating new instances of this type
        /// </summary>
        private Func<T> instanceCreator;

        /// <summary>
        /// The field information and serializers
        /// </summary>
        private ClassFieldData fieldData;

        /// <summary>
        /// Used to serialize a base class, if T has one and it's not <see cref="object"/>
        /// </summary>
        private ISerializer<object> baseSerializer;

        /// <summary>
        /// Each level of the class hierarchy gets its own serializer; this one covers only fields
        /// declared on T.
        /// </summary>
        public GenericClassSerializer()
        {
            // Object has no fields to serialize, and BaseType is null for interfaces, so both end
            // the chain.
            if (typeof(T).BaseType != typeof(object) && typeof(T).BaseType != null)
            {
                this.baseSerializer = new UnknownSerializer(false, typeof(T).BaseType);
            }

            this.CreateFieldData(typeof(T));

            this.instanceCreator = ClassTools.GetCreateFunction<T>();
        }

        /// <summary>
        /// Field order set here is the wire order, so it has to match between writer and reader.
        /// </summary>
        private void CreateFieldData(Type type)
        {
            this.fieldData = new ClassFieldData();
            // Interfaces have no instance fields; an empty ClassFieldData leaves every loop below
            // with nothing to do.
            if (type.IsInterface)
            {
                return;
            }

            // DeclaredOnly keeps inherited fields out, since the base serializer writes them;
            // without it they would be written twice.
            this.fieldData.fields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            this.fieldData.fields = ReflectionHelpers.GetSafeFields(type, this.fieldData.fields);

            // Now must sort it so it's the same every time!
            Array.Sort(
                this.fieldData.fields, (one, two) => string.Compare(one.Name, two.Name, StringComparison.InvariantCulture));

            // Serializers are looked up once per field type here rather than on every call.
            this.fieldData.serializers = new ISerializerFactory<object>[this.fieldData.fields.Length];
            for (int i = 0; i < this.fieldData.fields.Length; i++)
            {
                this.fieldData.serializers[i] = Factory.Instance(this.fieldData.fields[i].FieldType);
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
            // Fields of T are written before the base class fields; Deserialize reads in the same
            // order.
            for (int i = 0; i < this.fieldData.fields.Length; i++)
            {
                object value = this.fieldData.fields[i].GetValue(obj);
                this.fieldData.serializers[i].SerializeComplete(value, outStream, context);
            }

            if (this.baseSerializer != null)
            {
                // The same obj goes to the base serializer, which reads and writes only the base
                // type's fields.
                this.baseSerializer.SerializeComplete(obj, outStream, context);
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
            if (inoutValue == null)
            {
                inoutValue = this.instanceCreator();
            }

            // A class is a reference, so boxing here just aliases inoutValue; every SetValue
            // changes that same instance.
            object value = inoutValue;
            for (int i = 0; i < this.fieldData.fields.Length; i++)
            {
                // The current field value is handed to the field serializer so it can reuse the
                // existing instance.
                object fieldRes = this.fieldData.fields[i].GetValue(inoutValue);
                this.fieldData.serializers[i].Deserialize(ref fieldRes, inStream, context);
                this.fieldData.fields[i].SetValue(value, fieldRes);
            }

            inoutValue = (T)value;

            if (this.baseSerializer != null)
            {
                // We assume any base objects will generate the complete instance
                object val = inoutValue;
                // The base reads into the same instance; any replacement it makes in val is not
                // copied back.
                this.baseSerializer.Deserialize(ref val, inStream, context);
            }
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
            for (int i = 0; i < this.fieldData.fields.Length; i++)
            {
                object fieldObj = this.fieldData.fields[i].GetValue(obj);
                // Stays null unless useOriginal is set, so field serializers always write every
                // value in that mode.
                object fieldOriginal = null;
                if (useOriginal)
                {
                    if (original != null)
                    {
                        fieldOriginal = this.fieldData.fields[i].GetValue(original);
                    }
                    else
                    {

                        // The original was null, but we want the default block, so create a new default instance
                        // to compare against
                        fieldOriginal = this.fieldData.fields[i].GetValue(ClassTools.GetDefaultInstance(obj.GetType()));
                    }
                }

                // Children are keyed by property name, and DeserializeBlock looks them up by the
                // same name.
                res = res.Add(this.fieldData.fields[i].GetPropertyName(), this.fieldData.serializers[i].SerializeBlock(fieldObj, fieldOriginal, useOriginal, context));
            }

            if (this.baseSerializer != null)
            {
                Block baseRes = this.baseSerializer.SerializeBlock(obj, original, useOriginal, context);

                // A simple base result holds one value, so it is wrapped under "Base";
                // DeserializeBlock checks that name first.
                if (baseRes.IsSimple)
                {
                    baseRes = Block.Empty.Add("Base", (Block)baseRes.Value);
                }

                foreach (Block b in baseRes.Children)
                {
                    // Base children share one block with derived fields, so a repeated name would
                    // be ambiguous on read and is warned about.
                    if (res.FindChild(b.Name).IsValid)
                    {
                        DebugUtils.Warn("Field with same name in derrived {0} and base {1} class", typeof(T).Name, typeof(T).BaseType.Name);
                    }

                    res = res.Add(b);
                }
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
            // Fields are filled later in DeserializeBlock; this only makes sure there is an
            // instance to fill.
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
        public override void DeserializeBlock(ref T obj, Block block, SerializationContext context)
        {
            object value = obj;
            for (int i = 0; i < this.fieldData.fields.Length; i++)
            {
                FieldInfo field = this.fieldData.fields[i];
                // A missing child comes back as a block that is not valid; what happens then is up
                // to the field serializer.
                Block fieldResBlock = block.FindChild(field.GetPropertyName());

                object existingReferenceValue = field.GetValue(obj);

                // The existing field value goes in so reference fields can be updated in place
                // instead of replaced.
                object fieldRes = this.fieldData.serializers[i].DeserializeBlock(fieldResBlock, existingReferenceValue, context);
                field.SetValue(value, fieldRes);
            }

            obj = (T)value;


            if (this.baseSerializer != null)
            {
                // Looks for the "Base" wrapper made by SerializeBlock and falls back to the whole
                // block when the base children were merged in.
                Block baseBlock = block.FindChild("Base");
                if (!baseBlock.IsValid)
                {
                    baseBlock = block;
                }

                object val = obj;
                this.baseSerializer.DeserializeBlock(ref val, baseBlock, context);
                obj = (T)val;
            }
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
            // The clone is created before it is registered so the reference map holds the real
            // target.
            if (clone == null)
            {
                clone = this.instanceCreator();
            }

            if (context != null)
            {
                // Registered before fields are cloned so self and cyclic references map to this
                // clone.
                context.RefAwareness.AddCloneReference(original, clone);
            }

            object value = clone;
            for (int i = 0; i < this.fieldData.fields.Length; i++)
            {
                object fieldRes = null;
                FieldInfo fi = this.fieldData.fields[i];

                // Fields marked NoAliasing copy the original value as is; the clone then shares
                // that reference.
                if (TypeUtils.GetCustomAttribute<NoAliasingAttribute>(fi) != null)
                {
                    fi.SetValue(value, fi.GetValue(original));
                }
                else
                {
                    // A fresh null target is passed each time, so existing field values on the
                    // clone are never reused.
                    this.fieldData.serializers[i].CloneTo(fi.GetValue(original), ref fieldRes, context);
                    fi.SetValue(value, fieldRes);
                }
            }

            clone = (T)value;

            if (this.baseSerializer != null)
            {
                object val = clone;
                // The base copies its own declared fields onto the same clone instance.
                this.baseSerializer.CloneTo(original, ref val, context);
                clone = (T)val;
            }
        }

        /// <summary>
        /// A struct holding two parallel arrays: serializers[i] always handles fields[i].
        /// </summary>
        private struct ClassFieldData
        {
            // We must hold the fields here and not in the attribute so that we can sort the array and force
            // the same order on every platform
            public FieldInfo[] fields;
            public ISerializerFactory<object>[] serializers;
        }
    }
}
