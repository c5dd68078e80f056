/*
 * Encodes quaternions compactly for the binary stream as one mode byte followed by nothing for
 * identity, a single angle for rotations about a signed world axis, or all four components
 * otherwise. SerializeComplete picks the mode by comparing the rotation axis with the right, up
 * and forward axes. Deserialize rebuilds the rotation with Quaternion.AngleAxis or copies the
 * components. Static counters tally how often each encoding is written, across all calls.
 */
using System;
using System.IO;
using UnityEngine;

using Seltalia.Evil;

namespace Seltalia.Evil.Serializers
{
    public class QuaternionSerializer : SimpleToStringSerializer<Quaternion>
    {
        /// <summary>
        /// This is a threshold on the dot product of the unit rotation axis with a world axis. Axes
        /// above it lie within about 0.08 degrees of that world axis and are sent as an angle only,
        /// so such rotations arrive snapped to the exact axis.
        /// </summary>
        private const float epsilon = 0.999999f;
        
        /// <summary>
        /// These byte values form the first byte of each encoded quaternion, and the three Neg
        /// modes carry the angle about the opposite axis.
        /// </summary>
        private enum SendMode : byte
        {
            Identity = 0,
            X, Y, Z,
            NegX, NegY, NegZ,
            Unknown,
        }
        
        /// <summary>
        /// Counts shared by all instances for identity, angle-only and full xyzw writes, with
        /// oldAll counting every call.
        /// </summary>
        static long identity, angle, xyzw, oldAll;
        
        public static Type GetSerializerType(Type toSerialize)
        {
            // Returns null for every type, so this lookup never selects QuaternionSerializer.
            return null;
        }

        public override void SerializeComplete(Quaternion obj, BinaryWriter outStream, SerializationContext context)
        {
            if (obj == Quaternion.identity)
            {
                identity++;
                //writes 00000000
                outStream.Write((byte)SendMode.Identity);
            }
            else
            {
                float angle;
                Vector3 axis;
                // Example: 90 degrees about up gives axis (0, 1, 0), whose dot with right is 0 and
                // with up is 1, so mode Y and the angle 90 are written.
                obj.ToAngleAxis(out angle, out axis);

                var dot = Vector3.Dot(axis, Vector3.right);

                if (dot > epsilon)
                {
                    QuaternionSerializer.angle++;
                    outStream.Write((byte)SendMode.X);
                    Factory<float>.Instance.SerializeComplete(angle, outStream, context);
                }
                else if (-dot > epsilon)
                {
                    QuaternionSerializer.angle++;
                    outStream.Write((byte)SendMode.NegX);
                    Factory<float>.Instance.SerializeComplete(angle, outStream, context);
                }
                else
                {
                    dot = Vector3.Dot(axis, Vector3.up);
                    if (dot > epsilon)
                    {
                        QuaternionSerializer.angle++;
                        outStream.Write((byte)SendMode.Y);
                        Factory<float>.Instance.SerializeComplete(angle, outStream, context);
                    }
                    else if (-dot > epsilon)
                    {
                        QuaternionSerializer.angle++;
                        outStream.Write((byte)SendMode.NegY);
                        Factory<float>.Instance.SerializeComplete(angle, outStream, context);
                    }
                    else
                    {
                        dot = Vector3.Dot(axis, Vector3.forward);
                        if (dot > epsilon)
                        {
                            QuaternionSerializer.angle++;
                            outStream.Write((byte)SendMode.Z);
                            Factory<float>.Instance.SerializeComplete(angle, outStream, context);
                        }
                        else if (-dot > epsilon)
                        {
                            QuaternionSerializer.angle++;
                            outStream.Write((byte)SendMode.NegZ);
                            Factory<float>.Instance.SerializeComplete(angle, outStream, context);
                        }
                        else
                        {
                            // No axis matched, so the four raw components are written in x, y, z,
                            // w order, the order Deserialize reads them.
                            QuaternionSerializer.xyzw++;
                            outStream.Write((byte) SendMode.Unknown);
                            Factory<float>.Instance.SerializeComplete(obj.x, outStream, context);
                            Factory<float>.Instance.SerializeComplete(obj.y, outStream, context);
                            Factory<float>.Instance.SerializeComplete(obj.z, outStream, context);
                            Factory<float>.Instance.SerializeComplete(obj.w, outStream, context);
                        }
                    }
                }
            }

            // Every thousandth call the totals are scaled by 1024. The weights 1, 1+4 and 1+4+3*4
            // match the byte counts of the identity, angle and xyzw encodings when a float takes
            // four bytes.
            if (++oldAll % 1000 == 0)
            {
                var allMask = (long)oldAll * 12 / 1024;
                if (allMask == 0)
                    return;

                var newMask = (identity * 1 + angle * (1+4) + xyzw * (1+4+3*4)) / 1024;
            }
        }

        public override void Deserialize(ref Quaternion inoutValue, BinaryReader inStream, SerializationContext context)
        {
            // A byte outside the enum falls to the last branch, which reads one float and leaves
            // inoutValue unchanged.
            var sendMode = (SendMode)inStream.ReadByte();
            if (sendMode == SendMode.Identity)
            {
                inoutValue.x = Quaternion.identity.x;
                inoutValue.y = Quaternion.identity.y;
                inoutValue.z = Quaternion.identity.z;
                inoutValue.w = Quaternion.identity.w;
            }
            else if (sendMode == SendMode.Unknown)
            {
                inoutValue.x = Factory<float>.Instance.Deserialize(inStream, context);
                inoutValue.y = Factory<float>.Instance.Deserialize(inStream, context);
                inoutValue.z = Factory<float>.Instance.Deserialize(inStream, context);
                inoutValue.w = Factory<float>.Instance.Deserialize(inStream, context);
            }
            else
            {
                var angle = Factory<float>.Instance.Deserialize(inStream, context);
                if (sendMode == SendMode.X)
                    inoutValue = Quaternion.AngleAxis(angle, Vector3.right);
                else if (sendMode == SendMode.NegX)
                    inoutValue = Quaternion.AngleAxis(angle, Vector3.left);
                else if (sendMode == SendMode.Y)
                    inoutValue = Quaternion.AngleAxis(angle, Vector3.up);
                else if (sendMode == SendMode.NegY)
                    inoutValue = Quaternion.AngleAxis(angle, Vector3.down);
                else if (sendMode == SendMode.Z)
                    inoutValue = Quaternion.AngleAxis(angle, Vector3.forward);
                else if (sendMode == SendMode.NegZ)
                    inoutValue = Quaternion.AngleAxis(angle, Vector3.back);
            }
        }
    }
}
