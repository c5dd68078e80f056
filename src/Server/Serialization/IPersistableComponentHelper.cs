/*
 * Helper that moves one component between Block form and a stream; unlike the complete serializer,
 * deserializing also takes the original template, and the fetch-default flag covers a missing
 * original.
 */
using System.IO;
using Seltalia.Shared;

namespace Seltalia.Server.Serialization{
    internal interface IPersistableComponentHelper
    {
        void DeserializeBlock(IComponent component, IComponentTemplate original, Block block, SerializationContext context);
        Block SerializeBlock(IComponent component, IComponentTemplate original, SerializationContext context, bool fetchDefaultIfNoOriginal);
        void SerializeBlockToStreamComplete(StreamWriter sw, IComponent obj, IComponentTemplate original, SerializationContext context, bool fetchDefaultIfNoOriginal );
    }
}
