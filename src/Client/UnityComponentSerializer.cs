/*
 * Sends a Unity component over the binary stream by writing its GameObject through the GameObject
 * factory. On reading, it fetches the component of type T from the decoded GameObject. Text block
 * serialization reports failure through Fail instead of throwing.
 */
using System;
using System.IO;
using UnityEngine;


using Seltalia.Evil;
using Seltalia.Evil.Serializers;
using Seltalia.Shared;

namespace Seltalia.Client
{
    public class UnityComponentSerializer<T> : SimpleSerializerBase<T> where T : Component
    {
        public override Block SerializeBlock(T obj)
        {
            Fail("You cannot serialize Unity objects to block (Type {0}, Value {1})", typeof(T), obj);

            return Block.Invalid;
        }
        
        public override void SerializeBlockToStream(StreamWriter sw, string name, int refId, T obj, int indentation)
        {
            Fail("You cannot serialize Unity objects to block (Type {0}, Value {1})", typeof(T), obj);
        }
        
        public override T DeserializeBlock(Block block)
        {
            Fail("You cannot serialize Unity objects to block (Type {0}, Block {1})", typeof(T), block);
            return null;
        }

        public override void SerializeComplete(T obj, BinaryWriter outStream, SerializationContext context)
        {
            // A null component is written as a null GameObject.
            Factory<GameObject>.Instance.SerializeComplete(obj != null ? obj.gameObject : null, outStream, context);
        }

        public override void Deserialize(ref T inoutValue, BinaryReader inStream, SerializationContext context)
        {
            GameObject go = null;
            Factory<GameObject>.Instance.Deserialize(ref go, inStream, context);
            // A GameObject without a component of type T gives null plus a NetworkError, while a
            // null GameObject gives null without any report.
            inoutValue = go != null ? go.GetComponent<T>() : null;
            if (go != null && inoutValue == null)
                NetworkError(go, "Cannot find ClientComponent {0} in GameObject: {1} (talk to sam if we want to allow that)", typeof (T).Name, go);
        }
    }
}
