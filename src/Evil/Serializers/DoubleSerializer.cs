namespace Seltalia.Evil.Serializers
{
    using System;
    using System.IO;

    /// <summary>
    /// Serializes a double.
    /// </summary>
    public class DoubleSerializer : SimpleToStringSerializer<double>
    {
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
            // The factory asks each serializer type in turn; returning null means this one does
            // not handle the type, so only an exact double match is claimed.
            if (toSerialize == typeof(double))
            {
                return typeof(DoubleSerializer);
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
        /// This parameter is currently unused.
        /// </param>
        public override void SerializeComplete(double obj, BinaryWriter outStream, SerializationContext context)
        {
            // BinaryWriter writes the full 8 bytes, so the value round-trips bit for bit,
            // including NaN and infinities.
            outStream.Write(obj);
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
        /// This parameter is currently unused.
        /// </param>
        public override void Deserialize(ref double inoutValue, BinaryReader inStream, SerializationContext context)
        {
            // Reads exactly the 8 bytes written above; the incoming value is ignored and replaced.
            inoutValue = inStream.ReadDouble();
        }
    }
}
