/*
 * Bridges untyped serialization calls onto typed serializers, and supplies a do-nothing serializer
 * for any type. UnknownSerializerValueType<T> takes object arguments, turns a null into default(T)
 * and casts anything else to T. It forwards to the ISerializer<T> fetched from
 * Factory<T>.RawSerializer and boxes any ref result back into the object. InitSerializer must run
 * before any other member, since every forwarding method dereferences realSerializer.
 * VoidSerializer builds the closed VoidSerializer<T> type for a runtime Type, and that serializer
 * writes, reads and clones nothing.
 */
using System;
using System.IO;
using Seltalia.Internal.Shared;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Evil.Serializers
{
    class UnknownSerializerValueType<T> : UnknownSerializerProxy
    {
        private ISerializer<T> realSerializer;

        public UnknownSerializerValueType()
        {
        }

        /// <summary>
        /// Fetches the typed serializer; until this runs, realSerializer is null and each
        /// forwarding call throws NullReferenceException.
        /// </summary>
        public override void InitSerializer()
        {
            realSerializer = Factory<T>.RawSerializer;
        }

        public override bool IsObjectSerializer()
        {
            return false;
        }

        public override void SerializeComplete(object obj, BinaryWriter outStream, SerializationContext context)
        {
            realSerializer.SerializeComplete((T) obj, outStream, context);
        }

        public override void Deserialize(ref object inoutValue, BinaryReader inStream, SerializationContext context)
        {
            // A null box becomes default(T), so the typed serializer always gets a T; a non-null
            // value of another type makes the cast throw InvalidCastException.
            T realInOutValue = default(T);
            if(inoutValue!=null)
            {
                realInOutValue=(T) inoutValue;
            }
            realSerializer.Deserialize(ref realInOutValue, inStream, context);
            // The typed serializer may replace the value through its ref parameter, so the result
            // is boxed back into the caller's object.
            inoutValue = realInOutValue;
        }

        public override Block SerializeBlock(object obj, object original, bool useOriginal, SerializationContext context)
        {
            // Only original is null-checked; obj is cast directly and must already be a T.
            return realSerializer.SerializeBlock((T) obj, original == null ? default(T) : (T) original, useOriginal, context);
        }

        public override void CreateInstanceFromBlock(ref object obj, Block block, SerializationContext context)
        {
            T realObj = obj == null ? default(T) : (T) obj;
            realSerializer.CreateInstanceFromBlock(ref realObj, block, context);
            obj = realObj;
        }

        public override void DeserializeBlock(ref object obj, Block block, SerializationContext context)
        {
            T realObj = obj == null ? default(T) : (T) obj;
            realSerializer.DeserializeBlock(ref realObj, block, context);
            obj = realObj;
        }

        public override void CloneTo(object original, ref object clone, SerializationContext context)
        {
            T realclone = clone == null ? default(T) : (T) clone;
            realSerializer.CloneTo((T) original, ref realclone, context);
            clone = realclone;
        }
    }

    static class VoidSerializer
    {
        public static Type GetSerializerType(Type toSerialize)
        {
            // Closes the open generic over a type known only at run time, e.g. typeof(int) gives
            // VoidSerializer<int>.
            return typeof (VoidSerializer<>).MakeGenericType(toSerialize);
        }
    }

    class VoidSerializer<T> : BaseSerializer<T>
    {
        public VoidSerializer()
        {
        }

        public override void SerializeComplete(T obj, BinaryWriter outStream, SerializationContext context)
        {
        }

        public override void Deserialize(ref T inoutValue, BinaryReader inStream, SerializationContext context)
        {
        }

        public override Block SerializeBlock(T obj, T original, bool useOriginal, SerializationContext context)
        {
            // Returns Block.Invalid instead of a block, while the other members leave their ref
            // arguments unchanged and touch no stream.
            return Block.Invalid;
        }

        public override void CreateInstanceFromBlock(ref T obj, Block block, SerializationContext context)
        {
        }

        public override void DeserializeBlock(ref T obj, Block block, SerializationContext context)
        {
        }

        public override void CloneTo(T original, ref T clone, SerializationContext context)
        {
        }
    }
}
