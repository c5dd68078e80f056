/*
 * Writes a ulong as one mode byte followed by the smallest integer width that holds it, so zero
 * and MaxValue take one byte in total. Reading switches on the mode byte to pick the width. Static
 * counters tally how often each mode is used across all instances.
 */
using System.IO;
using Seltalia.Evil;

namespace Seltalia.Evil.Serializers
{
	public class ULongSerializer : SimpleToStringSerializer<ulong>
	{
		private enum SendMode : byte {
			Zero = 0,
			MaxValue = 1,
			Byte = 2,
			UShort = 3,
			UInt = 4,
			ULong = 5, };
		private static long wasSpecial = 0, wasByte = 0, wasUShort = 0, wasUInt = 0, wasULong = 0, oldAll = 0;
		public ULongSerializer()
		{
		}
		
		public static System.Type GetSerializerType(System.Type toSerialize)
		{
			if (toSerialize == typeof(ulong))
				return typeof(ULongSerializer);
			return null;
		}

		public override void SerializeComplete(ulong obj, System.IO.BinaryWriter outStream, SerializationContext context)
		{
			if (obj == 0)
			{
				wasSpecial++;
				outStream.Write((byte)SendMode.Zero);
			}
			else if (obj == ulong.MaxValue)
			{
				wasSpecial++;
				outStream.Write((byte)SendMode.MaxValue);
			}
			else if (((byte)obj) == obj)
			{
				wasByte++;
				outStream.Write((byte)SendMode.Byte);
				outStream.Write((byte)obj);
			}
			else if (((ushort)obj) == obj)
			{
				wasUShort++;
				outStream.Write((byte)SendMode.UShort);
				outStream.Write((ushort)obj);
			}
			else if (((uint)obj) == obj)
			{
				wasUInt++;
				outStream.Write((byte)SendMode.UInt);
				outStream.Write((uint)obj);
			}
			else
			{
				wasULong++;
				outStream.Write((byte)SendMode.ULong);
				outStream.Write(obj);
			}

			// Every 1000 values, the old size is estimated as 8 bytes per value in KiB. If that
			// comes to 0 KiB, nothing else is done.
			if (((oldAll = oldAll+1) % 1000) == 0)
			{
				long oldBits = oldAll * 8 / 1024;
				if (oldBits == 0)
					return;
				// The weights 1, 2, 3, 5 and 9 are the bytes each mode writes, counting the mode
				// byte.
				long newBits = (wasSpecial + wasByte*2 + wasUShort*3 + wasUInt*5 + wasULong*9)/1024;
			}
		}

		public override void Deserialize(ref ulong inoutValue, System.IO.BinaryReader inStream, SerializationContext context)
		{
			// A mode byte outside the six known values matches no case, and inoutValue is left
			// unchanged.
			SendMode mode = (SendMode)inStream.ReadByte();
			switch (mode) {
			case SendMode.Zero:
				inoutValue = 0;
				break;
			case SendMode.MaxValue:
				inoutValue = ulong.MaxValue;
				break;
			case SendMode.Byte:
				inoutValue = (ulong)inStream.ReadByte();
				break;
			case SendMode.UShort:
				inoutValue = (ulong)inStream.ReadUInt16();
				break;
			case SendMode.UInt:
				inoutValue = (ulong)inStream.ReadUInt32();
				break;
			case SendMode.ULong:
				inoutValue = inStream.ReadUInt64();
				break;
			}
		}
	}
}
