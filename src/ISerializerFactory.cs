/*
 * Declares what a serializer for T offers: binary writing and reading through BinaryWriter and
 * BinaryReader, conversion to and from Block, named block text output to a StreamWriter, and
 * copying one instance into another.
 */
using System.IO;

public interface ISerializerFactory<T>
{
    void SerializeComplete(T obj, BinaryWriter outStream, SerializationContext context = null);

    void Deserialize(ref T obj, BinaryReader inStream, SerializationContext context = null);

    T Deserialize(BinaryReader inStream, SerializationContext context = null);

    /// <summary>
    /// The separate useOriginal flag is needed because a default(T) original cannot be told apart
    /// from a real value equal to the default.
    /// </summary>
    Block SerializeBlock(T obj, T original = default(T), bool useOriginal = false, SerializationContext context = null);

    void SerializeBlockToStream(StreamWriter sw, string name, T obj, T original, bool useOriginal, SerializationContext context, int indentation);

    void DeserializeBlock(ref T obj, Block block, SerializationContext context = null);

    T DeserializeBlock(Block block, T obj = default(T), SerializationContext context = null);

    void CloneTo(T original, ref T clone, SerializationContext context);
}
