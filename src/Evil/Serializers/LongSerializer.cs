namespace Seltalia.Evil.Serializers
{
    using System;
    using System.IO;

    /// <summary>
    /// Serialises long but uses a smaller data size where possible
    /// </summary>
    public class LongSerializer : SimpleToStringSerializer<long>
    {
        /// <summary>
        /// How we will actually send the data
        /// </summary>
        private enum SendMode : byte
        {
            /// <summary>'
            /// The data will be the special value '0', so don't send extra data
            /// </summary>
            Zero = 0,

            /// <summary>'
            /// The data will be the special value long.Minvalue so don't send extra data
            /// </summary>
            MinValue,

            /// <summary>
            /// The data will be the special value long.MaxValue so don't send extra data
            /// </summary>
            MaxValue,

            /// <summary>
            /// The data will send a single byte follow. byte will be signed
            /// </summary>
            SByte,

            /// <summary>
            /// The data will send a short follow
            /// </summary>
            Short,

            /// <summary>
            /// The data will send a 32 bit int follows
            /// </summary>
            Int,

            /// <summary>
            /// The data will send a full 64 bit long follows
            /// </summary>
            Long,
        }

        /// <summary>
        /// Running totals of how each value was encoded, shared by every instance.
        /// </summary>
        private static long wasSpecial;

        private static long wasSByte;

        private static long wasShort;

        private static long wasInt;

        private static long wasLong;

        private static long oldAll;

        /// <summary>
        /// Static method to return the serilizer required to further serialize toSerialize
        /// </summary>
        /// <param name="toSerialize">
        /// The object to be given serialisation artifacts.
        /// </param>
        /// <returns>
        /// The <see cref="Type"/>.
        /// </returns>
        public static Type GetSerializerType(Type toSerialize)
        {
            if (toSerialize == typeof(long))
            {
                return typeof(LongSerializer);
            }

            return null;
        }
        /// <summary>
        /// Serialise a value.
        /// </summary>
        /// <param name="obj">
        /// The obj to serialize.
        /// </param>
        /// <param name="outStream">
        /// The out stream to write into.
        /// </param>
        /// <param name="context">
        /// The context for serialization, may be null
        /// </param>
        public override void SerializeComplete(long obj, BinaryWriter outStream, SerializationContext context)
        {
            // Zero, MinValue and MaxValue cost one byte with nothing after it.
            if (obj == 0)
            {
                wasSpecial++;
                outStream.Write((byte)SendMode.Zero);
            }
            else if (obj == long.MinValue)
            {
                wasSpecial++;
                outStream.Write((byte)SendMode.MinValue);
            }
            else if (obj == long.MaxValue)
            {
                wasSpecial++;
                outStream.Write((byte)SendMode.MaxValue);
            }
            else if ((sbyte)obj == obj)
            {
                wasSByte++;
                outStream.Write((byte)SendMode.SByte);
                outStream.Write((sbyte)obj);
            }
            else if ((short)obj == obj)
            {
                wasShort++;
                outStream.Write((byte)SendMode.Short);
                outStream.Write((short)obj);
            }
            else if ((int)obj == obj)
            {
                wasInt++;
                outStream.Write((byte)SendMode.Int);
                outStream.Write((int)obj);
            }
            else
            {
                wasLong++;
                outStream.Write((byte)SendMode.Long);
                outStream.Write(obj);
            }
            // Every thousandth call computes sizes that are not used.
            if ((++oldAll) % 1000 == 0)
            {
                // Old cost in KB at 8 bytes per value, e.g. 2000 calls gives 15.
                long oldSize = (oldAll * 8) / 1024;
                if (oldSize == 0)
                {
                    return;
                }
                // Payload sizes plus the mode byte: 1, 2, 3, 5 or 9 bytes.
                long newSize = ((wasSpecial * 1) + (wasSByte * 2) + (wasShort * 3) + (wasInt * 5) + (wasLong * 9)) / 1024;
            }
        }

        /// <summary>
        /// Deserialize a value.
        /// </summary>
        /// <param name="inoutValue">
        /// The inout value to deserialize.
        /// </param>
        /// <param name="inStream">
        /// The in stream to read from.
        /// </param>
        /// <param name="context">
        /// The context for deserialization, may be null
        /// </param>
        public override void Deserialize(ref long inoutValue, BinaryReader inStream, SerializationContext context)
        {
            // The mode byte decides how many bytes follow and must match the writer.
            SendMode mode = (SendMode)inStream.ReadByte();
            switch (mode)
            {
                case SendMode.Zero:
                    inoutValue = 0;
                    break;
                case SendMode.MinValue:
                    inoutValue = long.MinValue;
                    break;
                case SendMode.MaxValue:
                    inoutValue = long.MaxValue;
                    break;
                case SendMode.SByte:
                    // Read as signed and widened, so negative values come back correctly.
                    inoutValue = (long)inStream.ReadSByte();
                    break;
                case SendMode.Short:
                    inoutValue = (long)inStream.ReadInt16();
                    break;
                case SendMode.Int:
                    inoutValue = (long)inStream.ReadInt32();
                    break;
                case SendMode.Long:
                    inoutValue = inStream.ReadInt64();
                    break;
                // An unknown mode reads nothing and leaves inoutValue as it was.
                default:
                    break;
            }
        }
    }
}
