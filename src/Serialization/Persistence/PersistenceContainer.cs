using System.IO;
using Logging = Seltalia.Shared.LogSystem.Logging;

namespace Seltalia.Serialization.Persistence
{
    /// <summary>
    /// Used to store arbitrary objects in a block with a name
    /// </summary>
    public class PersistenceContainer<C>
    {
        private PersistenceContainer() { }

        /// <summary>
        /// The context of the current file (load or save) to allow references to be restored
        /// </summary>
        public SerializationContext Context { get; private set; }

        public bool Loading { get; private set; }
        public bool Binary { get; private set; }
        
        // block
        public bool UseOriginal { get; private set; }
        public C Original { get; private set; }
        public Block Block { get; set; }

        // binary
        public BinaryReader BinaryReader { get; set; }
        public BinaryWriter BinaryWriter { get; set; }

        /// <summary>
        /// Serializes and deserializes a value using the given name, and original value if available (else null)
        /// </summary>
        /// <param name="name">The unique name which is used to store the value in the block</param>
        /// <param name="field">The value which will contain the result while loading and is stored while saving</param>
        /// <typeparam name="T">The type of the value</typeparam>
        public void Handle<T>(string name, ref T field)
        {
            Handle(name, ref field, default(T));
        }

        /// <summary>
        /// Serializes and deserializes a value using the given name, and the passed original value
        /// </summary>
        /// <param name="name">The unique name which is used to store the value in the block</param>
        /// <param name="field">The value which will contain the result while loading and is stored while saving</param>
        /// <param name="original">The original value which may be used as a base until all such units are refactored and properly use <see cref="UseOriginal"/></param>
        /// <typeparam name="T">The type of the value</typeparam>
        public void Handle<T>(string name, ref T field, T original)
        {
            // One Handle call serves both directions, so save and load code stays symmetric when
            // written once.
            if (Loading)
                field = Load(name, original);
            else
                Save(name, field, original);
        }

        /// <summary>
        /// Deserializes a value using the given name, and null as the original value if available
        /// </summary>
        /// <param name="name">The unique name which is used to store the value in the block</param>
        /// <typeparam name="T">The type of the value</typeparam>
        public T Load<T>(string name)
        {
            return Load(name, default(T));
        }

        /// <summary>
        /// Deserializes a value using the given name, and the passed original value
        /// </summary>
        /// <param name="name">The unique name which is used to store the value in the block</param>
        /// <param name="original">The original value which may be used as a base until all such units are refactored and properly use <see cref="UseOriginal"/></param>
        /// <typeparam name="T">The type of the value</typeparam>
        public T Load<T>(string name, T original)
        {
            Logging.Assert(Loading);
            // Binary mode ignores names and reads values in call order, so loads must follow
            // exactly the same sequence as the saves.
            if (Binary)
                return Factory<T>.Instance.Deserialize(BinaryReader, Context);
            // Block mode finds values by name, so order does not matter there but names must be
            // unique within the block.
            return Factory<T>.Instance.DeserializeBlock(Block.FindChild(name), original, Context);
        }

        /// <summary>
        /// Serializes a value using the given name, and null as the original value if available
        /// </summary>
        /// <param name="name">The unique name which is used to store the value in the block</param>
        /// <param name="value">The value which will be stored while saving</param>
        /// <typeparam name="T">The type of the value</typeparam>
        public void Save<T>(string name, T value)
        {
            Save(name, value, default(T));
        }

        /// <summary>
        /// Serializes a value using the given name
        /// </summary>
        /// <param name="name">The unique name which is used to store the value in the block</param>
        /// <param name="value">The value which will be stored while saving</param>
        /// <param name="original">The original value which may be used as a base until all such units are refactored and properly use <see cref="UseOriginal"/></param>
        /// <typeparam name="T">The type of the value</typeparam>
        public void Save<T>(string name, T value, T original)
        {
            Logging.Assert(!Loading);

            if (Binary)
                Factory<T>.Instance.SerializeComplete(value, BinaryWriter, Context);
            else
                Block = Block.Add(name, Factory<T>.Instance.SerializeBlock(value, original, UseOriginal, Context));
        }

        #region Factory Methods

        public static PersistenceContainer<C> CreateForBlockLoading(Block block, C original, SerializationContext context)
        {
            var pc = new PersistenceContainer<C>();
            pc.Loading = true;
            pc.Binary = false;
            pc.Block = block;
            pc.Original = original;
            // Block loading always uses the original value as its base.
            pc.UseOriginal = true;
            pc.Context = context;
            return pc;
        }

        public static PersistenceContainer<C> CreateForBlockSaving(C original, bool useOriginal, SerializationContext context)
        {
            var pc = new PersistenceContainer<C>();
            pc.Loading = false;
            pc.Binary = false;
            // Block saving starts from an empty block that each Save extends.
            pc.Block = Block.Empty;
            pc.Original = original;
            pc.UseOriginal = useOriginal;
            pc.Context = context;
            return pc;
        }

        public static PersistenceContainer<C> CreateForBinaryLoading(BinaryReader reader, SerializationContext context)
        {
            // Binary containers set no Block, Original or UseOriginal, so they only work through
            // the binary reader or writer.
            var pc = new PersistenceContainer<C>();
            pc.Loading = true;
            pc.Binary = true;
            pc.BinaryReader = reader;
            pc.Context = context;
            return pc;
        }

        public static PersistenceContainer<C> CreateForBinarySaving(BinaryWriter writer, SerializationContext context)
        {
            var pc = new PersistenceContainer<C>();
            pc.Loading = false;
            pc.Binary = true;
            pc.BinaryWriter = writer;
            pc.Context = context;
            return pc;
        }

        #endregion
    }

    /// <summary>
    /// Used to store arbitrary objects in a block with a name. The generic parameter can be left out.
    /// 
    /// This class just forwards the calls to <see cref="PersistenceContainer{C}"/>.
    /// </summary>
    public static class PersistenceContainer
    {
        public static PersistenceContainer<C> CreateForBlockLoading<C>(Block block, C original, SerializationContext context)
        {
            return PersistenceContainer<C>.CreateForBlockLoading(block, original, context);
        }

        public static PersistenceContainer<C> CreateForBlockSaving<C>(C original, bool useOriginal, SerializationContext context)
        {
            return PersistenceContainer<C>.CreateForBlockSaving(original, useOriginal, context);
        }

        public static PersistenceContainer<C> CreateForBinaryLoading<C>(BinaryReader reader, SerializationContext context)
        {
            return PersistenceContainer<C>.CreateForBinaryLoading(reader, context);
        }

        public static PersistenceContainer<C> CreateForBinarySaving<C>(BinaryWriter writer, SerializationContext context)
        {
            return PersistenceContainer<C>.CreateForBinarySaving(writer, context);
        }
    }
}
