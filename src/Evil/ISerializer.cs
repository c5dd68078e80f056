/*
 * Contract for serializing a T either to binary streams or to Block objects and indented text,
 * plus deserializing and cloning; every method takes a SerializationContext. GetSerializerType
 * maps a type to be serialized to a serializer type.
 */
using System.IO;

namespace Seltalia.Evil
{
    public delegate System.Type GetSerializerType(System.Type toSerialize);

    public interface ISerializer<T>
    {
        void SerializeComplete(T obj, BinaryWriter outStream, global::SerializationContext context);

        /// <summary>
        /// Writes into the caller's obj through ref, while the overload below returns the result
        /// instead.
        /// </summary>
        void Deserialize(ref T obj, BinaryReader inStream, global::SerializationContext context);

        T Deserialize(BinaryReader inStream, global::SerializationContext context);

        global::Block SerializeBlock(T obj, T original, bool useOriginal, global::SerializationContext context);

        void SerializeBlockToStream(StreamWriter sw, string name, int refId, T obj, T original, bool useOriginal, global::SerializationContext context, int indentation);

        void CreateInstanceFromBlock(ref T obj, global::Block block, global::SerializationContext context);

        void DeserializeBlock(ref T obj, global::Block block, global::SerializationContext context);

        void CloneTo(T original, ref T clone, global::SerializationContext context);
    }
}
