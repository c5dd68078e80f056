namespace Seltalia.Evil.Serializers
{
    using System;
    using System.IO;

    /// <summary>
    /// Serialises uint but uses a smaller data size where possible
    /// </summary>
    public class UIntSerializer : SimpleToStringSerializer<uint>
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

            /// <summary>
            /// The data will be the special value uint.MaxValue so don't send extra data
            /// </summary>
            MaxValue,

            /// <summary>
            /// The data will send a single byte follow
            /// </summary>
            Byte,

            /// <summary>
            /// The data will send a ushort follow
            /// </summary>
            UShort,

            /// <summary>
            /// The data will send a full 32 bit uint follows
            /// </summary>
            UInt,
        }

        /// <summary>
        /// Running totals of how each value was encoded, shared by every instance.
        /// </summary>
        private static long wasSpecial;

        private static long wasByte;

        private static long wasUShort;

        private static long wasUInt;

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
            if (toSerialize == typeof(uint))
            {
                return typeof(UIntSerializer);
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
        public override void SerializeComplete(uint obj, BinaryWriter outStream, SerializationContext context)
        {
            // Zero and MaxValue cost one byte with nothing after it.
            if (obj == 0)
            {
                wasSpecial++;
                outStream.Write((byte)SendMode.Zero);
            }
            else if (obj == uint.MaxValue)
            {
                wasSpecial++;
                outStream.Write((byte)SendMode.MaxValue);
            }
            else if ((byte)obj == obj)
            {
                wasByte++;
                outStream.Write((byte)SendMode.Byte);
                outStream.Write((byte)obj);
            }
            else if ((ushort)obj == obj)
            {
                wasUShort++;
                outStream.Write((byte)SendMode.UShort);
                outStream.Write((ushort)obj);
            }
            else
            {
                wasUInt++;
                outStream.Write((byte)SendMode.UInt);
                outStream.Write(obj);
            }
            // Every thousandth call computes sizes that are not used.
            if ((++oldAll) % 1000 == 0)
            {
                // Old cost in KB at 8 bytes per value, e.g. 3000 calls gives 23.
                long oldSize = (oldAll * 8) / 1024;
                if (oldSize == 0)
                {
                    return;
                }
                // Payload sizes plus the mode byte: 1, 2, 3 or 5 bytes.
                long newSize = ((wasSpecial * 1) + (wasByte * 2) + (wasUShort * 3) + (wasUInt * 5)) / 1024;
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
        public override void Deserialize(ref uint inoutValue, BinaryReader inStream, SerializationContext context)
        {
            // The mode byte decides how many bytes follow and must match the writer.
            SendMode mode = (SendMode)inStream.ReadByte();
            switch (mode)
            {
                case SendMode.Zero:
                    inoutValue = 0;
                    break;
                case SendMode.MaxValue:
                    inoutValue = uint.MaxValue;
                    break;
                case SendMode.Byte:
                    inoutValue = (uint)inStream.ReadByte();
                    break;
                case SendMode.UShort:
                    inoutValue = (uint)inStream.ReadUInt16();
                    break;
                case SendMode.UInt:
                    inoutValue = inStream.ReadUInt32();
                    break;
                // An unknown mode reads nothing and leaves inoutValue as it was.
                default:
                    break;
            }
        }
    }
}
