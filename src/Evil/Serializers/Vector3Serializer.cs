/*
 * Encodes Vector3 values for the binary stream as a bit-flag byte followed only by the components
 * that are not zero, and for text blocks as three space-separated numbers. Deserialize starts from
 * zero and reads back exactly the components whose bits are set, so both sides must agree on x, y,
 * z order. Static counters tally how many components each written vector needed.
 */
using System;
using UnityEngine;
using System.IO;

using Seltalia.Evil;

namespace Seltalia.Evil.Serializers
{
    public class Vector3Serializer : SimpleSerializerBase<Vector3>
    {
        /// <summary>
        /// There is one flag bit per component, so the combined byte ranges from 0 (all zero) to 7
        /// (all sent).
        /// </summary>
        private enum SendMode : byte
        {
            XnotZero = 1,
            YnotZero = 2,
            ZnotZero = 4,
        }
        
        /// <summary>
        /// It is compared with float components, so it means 0f. -0f also equals 0, is sent as no
        /// data and arrives as +0.
        /// </summary>
        const byte ZeroVector = 0;
        
        static long allZero, twoZero, oneZero, noneZero;
        static long oldAll;
        
        public static Type GetSerializerType(Type toSerialize)
        {
            if (toSerialize == typeof(Vector3))
                return typeof(Vector3Serializer);
            else
                return null;
        }

        public override void SerializeComplete(Vector3 obj, BinaryWriter outStream, SerializationContext context)
        {
            byte sendMode = 0;
            // Example: (0, 5, -2) sets bits 2 and 4, writes byte 6, then writes the floats 5 and
            // -2.
            if (obj.x != ZeroVector) sendMode |= (byte)SendMode.XnotZero;
            if (obj.y != ZeroVector) sendMode |= (byte)SendMode.YnotZero;
            if (obj.z != ZeroVector) sendMode |= (byte)SendMode.ZnotZero;

            outStream.Write(sendMode);
            if ((sendMode & (byte)SendMode.XnotZero) != 0)
                Factory<float>.Instance.SerializeComplete(obj.x, outStream, context);
            if ((sendMode & (byte)SendMode.YnotZero) != 0)
                Factory<float>.Instance.SerializeComplete(obj.y, outStream, context);
            if ((sendMode & (byte)SendMode.ZnotZero) != 0)
                Factory<float>.Instance.SerializeComplete(obj.z, outStream, context);

            int numSent = 0;
            if ((sendMode & (byte)SendMode.XnotZero) != 0) ++numSent;
            if ((sendMode & (byte)SendMode.YnotZero) != 0) ++numSent;
            if ((sendMode & (byte)SendMode.ZnotZero) != 0) ++numSent;

            // Buckets each vector by how many components were zero, so twoZero counts vectors with
            // exactly one component sent.
            if (numSent == 0) allZero++;
            else if (numSent == 1) twoZero++;
            else if (numSent == 2) oneZero++;
            else if (numSent == 3) noneZero++;

            if (++oldAll % 1000 == 0)
            {
                var allMask = (long)oldAll * 12 / 1024;
                if (allMask == 0)
                    return;

                var newMask = (allZero * 1 + twoZero * (1+4) + oneZero * (1+4+4) + noneZero * (1+4+4+4) ) / 1024;
            }
        }

        public override void Deserialize(ref Vector3 inoutValue, BinaryReader inStream, SerializationContext context)
        {
            // Reset first, because skipped components carry no data and must come back as zero.
            inoutValue = Vector3.zero;
            var sendMode = inStream.ReadByte();
            if ((sendMode & (byte)SendMode.XnotZero) != 0)
                inoutValue.x = Factory<float>.Instance.Deserialize(inStream, context);
            if ((sendMode & (byte)SendMode.YnotZero) != 0)
                inoutValue.y = Factory<float>.Instance.Deserialize(inStream, context);
            if ((sendMode & (byte)SendMode.ZnotZero) != 0)
                inoutValue.z = Factory<float>.Instance.Deserialize(inStream, context);
        }

        public override Block SerializeBlock(Vector3 obj)
        {
            return (Block) (obj.x + " " + obj.y + " " + obj.z);
        }

        public override void SerializeBlockToStream(StreamWriter sw, string name, int refId, Vector3 obj, int indentation)
        {

            // Writes the name header, then x y z on one line, the shape DeserializeBlock splits on
            // spaces.
            Block.WriteNameSimple(sw, name, refId, indentation);
            sw.Write(obj.x);
            sw.Write(' ');
            sw.Write(obj.y);
            sw.Write(' ');
            sw.WriteLine(obj.z);
        }

        public override Vector3 DeserializeBlock(Block block)
        {
            // Empty text or fewer than three space-separated parts yields the zero vector, and any
            // extra parts are ignored.
            if (string.IsNullOrEmpty(block.Value))
                return Vector3.zero;
            
            var strs = block.Value.Split(' ');
            if (strs.Length < 3)
                return Vector3.zero;
            
            return new Vector3(float.Parse(strs[0].Trim()), float.Parse(strs[1].Trim()), float.Parse(strs[2].Trim()));
        }
    }
}
