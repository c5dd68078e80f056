/*
 * Serializes a component either into a Block or straight into a StreamWriter, with an original
 * template for reference, and deserializes a Block back into a component; the bool says whether a
 * default is fetched when no original is given.
 */
using System.IO;
using Seltalia.Shared;

namespace Seltalia.Server.Serialization {
    internal interface IComponentCompleteSerializer {
        Block SerializeBlockComplete(IComponent obj, IComponentTemplate original, SerializationContext context, bool fetchDefaultIfNoOriginal);
        void SerializeBlockToStreamComplete(StreamWriter sw, IComponent obj, IComponentTemplate original, SerializationContext context, bool fetchDefaultIfNoOriginal );
        
        void DeserializeBlockComplete(IComponent component, Block block, SerializationContext context);
    }
}
