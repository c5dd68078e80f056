/*
 * Maps enum types to a closed EnumSerializer<T> and moves enum values in two forms. The binary
 * form writes the value as its underlying integral type through that type's Factory serializer and
 * reads it back with Enum.ToObject; any other underlying type falls back to a decimal string. The
 * text form is the enum's name list with separators turned into spaces. It is read back by OR-ing
 * each token into one 64-bit value.
 */
using System;
using System.Globalization;
using System.IO;

using Seltalia.Evil;
using Seltalia.Shared;

namespace Seltalia.Evil.Serializers
{
    public static class EnumSerializer
    {
        public static Type GetSerializerType(Type toSerialize)
        {
            if (toSerialize.IsEnum)
            {
                return typeof(EnumSerializer<>).MakeGenericType(toSerialize);
            }
            return null;
        }
    }

    public class EnumSerializer<T> : SimpleSerializerBase<T>
        where T : struct, IConvertible
    {
        #region methods
        public override void SerializeComplete(T obj, BinaryWriter outStream, SerializationContext context)
        {
            // The underlying type decides the width written, and Deserialize tests the same types
            // in the same order, so both sides agree.
            Type enumUnderlyingType = Enum.GetUnderlyingType(typeof(T));
            if (enumUnderlyingType == typeof(byte))
            {
                Factory<byte>.Instance.SerializeComplete(Convert.ToByte(obj), outStream, context);
            }
            else if (enumUnderlyingType == typeof(short))
            {
                Factory<short>.Instance.SerializeComplete(Convert.ToInt16(obj), outStream, context);
            }
            else if (enumUnderlyingType == typeof(int))
            {
                Factory<int>.Instance.SerializeComplete(Convert.ToInt32(obj), outStream, context);
            }
            else if (enumUnderlyingType == typeof(long))
            {
                Factory<long>.Instance.SerializeComplete(Convert.ToInt64(obj), outStream, context);
            }
            else if (enumUnderlyingType == typeof(uint))
            {
                Factory<uint>.Instance.SerializeComplete(Convert.ToUInt32(obj), outStream, context);
            }
            else if (enumUnderlyingType == typeof(ushort))
            {
                Factory<ushort>.Instance.SerializeComplete(Convert.ToUInt16(obj), outStream, context);
            }
            else if (enumUnderlyingType == typeof(ulong))
            {
                Factory<ulong>.Instance.SerializeComplete(Convert.ToUInt64(obj), outStream, context);
            }
            else
            {
                // An sbyte-backed enum also reaches this branch; the "d" format writes the value
                // as a decimal number, signed when negative.
                DebugUtils.Fail("Unknown underlying type of enum? -- well it will work anyway but we could save some traffic...");
                string str = Enum.Format(typeof(T), obj, "d");
                Factory<string>.Instance.SerializeComplete(str, outStream, context);
            }
        }

        public override void Deserialize(ref T inoutValue, BinaryReader inStream, SerializationContext context)
        {
            Type enumUnderlyingType = Enum.GetUnderlyingType(typeof(T));
            if (enumUnderlyingType == typeof(byte))
            {
                inoutValue = (T)Enum.ToObject(typeof(T), Factory<byte>.Instance.Deserialize(inStream, context));
            }
            else if (enumUnderlyingType == typeof(short))
            {
                inoutValue = (T)Enum.ToObject(typeof(T), Factory<short>.Instance.Deserialize(inStream, context));
            }
            else if (enumUnderlyingType == typeof(int))
            {
                inoutValue = (T)Enum.ToObject(typeof(T), Factory<int>.Instance.Deserialize(inStream, context));
            }
            else if (enumUnderlyingType == typeof(long))
            {
                inoutValue = (T)Enum.ToObject(typeof(T), Factory<long>.Instance.Deserialize(inStream, context));
            }
            else if (enumUnderlyingType == typeof(uint))
            {
                inoutValue = (T)Enum.ToObject(typeof(T), Factory<uint>.Instance.Deserialize(inStream, context));
            }
            else if (enumUnderlyingType == typeof(ushort))
            {
                inoutValue = (T)Enum.ToObject(typeof(T), Factory<ushort>.Instance.Deserialize(inStream, context));
            }
            else if (enumUnderlyingType == typeof(ulong))
            {
                inoutValue = (T)Enum.ToObject(typeof(T), Factory<ulong>.Instance.Deserialize(inStream, context));
            }
            else
            {
                DebugUtils.Fail("Unknown underlying type of enum? -- well it will work anyway but we could save some traffic...");
                string str = Factory<string>.Instance.Deserialize(inStream, context);
                // A leading minus marks a value only long can hold; other text is parsed as ulong,
                // so values above long.MaxValue also fit.
                if (str.StartsWith("-"))
                {
                    var l = long.Parse(str);
                    inoutValue = (T)Enum.ToObject(typeof(T), l);
                }
                else
                {
                    var ul = ulong.Parse(str);
                    inoutValue = (T)Enum.ToObject(typeof(T), ul);
                }
            }
        }

        /// <summary>
        /// Flag combinations print as "A, B" through ToString; replacing ", " with a space gives "A
        /// B".
        /// </summary>
        public override Block SerializeBlock(T obj)
        {
            return obj.ToString().Replace(", ", " ");
        }

        public override void SerializeBlockToStream(StreamWriter sw, string name, int refId, T obj, int indentation)
        {
            // Dropping commas from ToString produces the same text as SerializeBlock, so "A, B"
            // becomes "A B".
            Block.WriteNameSimple(sw, name, refId, indentation);

            string str = obj.ToString();
            foreach (var c in str)
            {
                if (c == ',')
                {
                    continue;
                }
                sw.Write(c);
            }
            sw.WriteLine();
        }

        public override T DeserializeBlock(Block block)
        {
            // Anything other than a non-null simple value yields default(T) after the failure
            // report.
            if (!block.IsSimple || block.Value == null)
            {
                DebugUtils.Fail("Simple enum value expected, got: " + block);
                return default(T);
            }

            // Tokens are OR-ed into a 64-bit value, so every underlying type is restored;
            // unknown non-numeric tokens are skipped.
            long value = 0;
            bool isUnsigned64 = Enum.GetUnderlyingType(typeof(T)) == typeof(ulong);
            // Splitting on space, '|' and ',' accepts the space form this class writes as well as
            // comma or pipe lists.
            foreach (string tk in block.Value.Split(' ', '|', ','))
            {
                T et;
                if (Enum<T>.TryParse(tk, out et))
                {
                    value |= isUnsigned64
                        ? unchecked((long)et.ToUInt64(CultureInfo.InvariantCulture.NumberFormat))
                        : et.ToInt64(CultureInfo.InvariantCulture.NumberFormat);
                }
                else
                {
                    int i;
                    // A token that Enum<T>.TryParse rejects but that parses as an int is OR-ed in
                    // as a raw number, so "A 8" gives A's value OR 8.
                    if (int.TryParse(tk, out i))
                    {
                        value |= i;
                    }
                }
            }
            // Enum.ToObject converts the accumulated long into T.
            return (T)Enum.ToObject(typeof(T), value);
        }

        #endregion
    }
}
