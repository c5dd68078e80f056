/*
 * Sends GameObjects over the binary stream as their server entity id and resolves them back
 * through NOMClient. GetSerializerType picks the serializer for Unity types: this class for
 * GameObject and UnityComponentSerializer for any Component type. Text block serialization is
 * refused with NotImplementedException.
 */
using System;
using System.IO;
using UnityEngine;

using Seltalia.Evil;
using Seltalia.Evil.Serializers;
using Seltalia.Shared;

namespace Seltalia.Client
{
    public class GameObjectSerializer : SimpleSerializerBase<GameObject>
    {
        public static Type GetSerializerType(Type toSerialize)
        {
            // Any Component subclass, such as Transform, gets its own closed
            // UnityComponentSerializer type, and every other type returns null.
            if (toSerialize == typeof(GameObject))
                return typeof (GameObjectSerializer);
            else if (typeof (Component).IsAssignableFrom (toSerialize))
                return typeof (UnityComponentSerializer<>).MakeGenericType(toSerialize);
            else
                return null;
        }
        
        public override Block SerializeBlock(GameObject obj)
        {
            throw new NotImplementedException("You cannot serialize Unity objects to block");
        }
        
        public override void SerializeBlockToStream(StreamWriter sw, string name, int refId, GameObject obj, int indentation)
        {
            throw new NotImplementedException("You cannot serialize Unity objects to block");
        }
        
        public override GameObject DeserializeBlock(Block block)
        {
            throw new NotImplementedException("You cannot serialize Unity objects from block");
        }

        public override void SerializeComplete(GameObject obj, BinaryWriter outStream, SerializationContext context)
        {
            // Only the int id travels; Deserialize turns it back into an object by looking it up.
            var entityId = obj.GetServerEntityId();
            Factory<int>.Instance.SerializeComplete(entityId, outStream, context);
        }

        public override void Deserialize(ref GameObject inoutValue, BinaryReader inStream, SerializationContext context)
        {
            int entityId = 0;
            Factory<int>.Instance.Deserialize(ref entityId, inStream, context);

            // Id 0 stands for no object and yields null without a lookup.
            inoutValue = entityId == 0 ? null : NOMClient.Instance.GetClientGameObject(entityId);
        }
    }
}
