using System.IO;

/// <summary>
/// Contract each type-specific serializer meets: binary read and write, named text blocks written
/// against an original, and deep copies.
/// </summary>
public interface ISerializerFactory<T>
{
    void SerializeComplete(T obj, BinaryWriter outStream, SerializationContext context);

    void Deserialize(ref T obj, BinaryReader inStream, SerializationContext context);

    T Deserialize(BinaryReader inStream, SerializationContext context);

    Block SerializeBlock(T obj, T original, bool useOriginal, SerializationContext context);

    void SerializeBlockToStream(StreamWriter sw, string name, T obj, T original, bool useOriginal, SerializationContext context, int indentation);

    void DeserializeBlock(ref T obj, Block block, SerializationContext context);

    T DeserializeBlock(Block block, T obj, SerializationContext context);

    void CloneTo(T original, ref T clone, SerializationContext context);
}
