// Stand-in for the RakNet C# wrapper's value types (addresses, GUIDs, packets, bit streams, message ids, statistics): a small working replacement written from the game's callers.
namespace RakNet
{
	using System;
	using System.Collections.Generic;
	using System.Net;
	using System.Text;

	/// <summary>
	/// Message ids. Ids below ID_USER_PACKET_ENUM belong to the transport; the game numbers its own from there on.
	/// </summary>
	public enum DefaultMessageIDTypes
	{
		ID_CONNECTION_REQUEST_ACCEPTED = 16,
		ID_CONNECTION_ATTEMPT_FAILED,
		ID_ALREADY_CONNECTED,
		ID_NEW_INCOMING_CONNECTION,
		ID_NO_FREE_INCOMING_CONNECTIONS,
		ID_DISCONNECTION_NOTIFICATION,
		ID_CONNECTION_LOST,
		ID_CONNECTION_BANNED,
		ID_INVALID_PASSWORD,
		ID_INCOMPATIBLE_PROTOCOL_VERSION,
		ID_UNCONNECTED_PING,
		ID_UNCONNECTED_PONG,
		ID_REMOTE_DISCONNECTION_NOTIFICATION,
		ID_REMOTE_CONNECTION_LOST,
		ID_REMOTE_NEW_INCOMING_CONNECTION,
		ID_NAT_TARGET_NOT_CONNECTED,
		ID_NAT_TARGET_UNRESPONSIVE,
		ID_NAT_CONNECTION_TO_TARGET_LOST,
		ID_NAT_PUNCHTHROUGH_FAILED,
		ID_NAT_PUNCHTHROUGH_SUCCEEDED,
		ID_NAT_ALREADY_IN_PROGRESS,
		ID_USER_PACKET_ENUM = 134
	}

	public enum StartupResult
	{
		RAKNET_STARTED,
		RAKNET_ALREADY_STARTED,
		SOCKET_PORT_ALREADY_IN_USE
	}

	public enum ConnectionAttemptResult
	{
		CONNECTION_ATTEMPT_STARTED,
		INVALID_PARAMETER,
		CONNECTION_ATTEMPT_ALREADY_IN_PROGRESS,
		ALREADY_CONNECTED_TO_ENDPOINT
	}

	public enum PacketPriority
	{
		HIGH_PRIORITY,
		MEDIUM_PRIORITY,
		LOW_PRIORITY
	}

	/// <summary>
	/// Every message goes over one ordered stream per connection, so each send is reliable and ordered.
	/// </summary>
	public enum PacketReliability
	{
		RELIABLE_ORDERED
	}

	public enum RNS_PER_SECOND_METRICS
	{
		ACTUAL_BYTES_SENT,
		ACTUAL_BYTES_RECEIVED,
		RNS_PER_SECOND_METRICS_COUNT
	}

	/// <summary>
	/// Host and port of a remote system. Host names are kept as given (never looked up), except that
	/// "localhost" and IP literals are written in their numeric form, so equal endpoints compare equal.
	/// </summary>
	public class SystemAddress
	{
		string host = string.Empty;
		ushort port;

		public SystemAddress()
		{
		}

		public SystemAddress(string host, ushort port)
		{
			this.host = Normalize(host);
			this.port = port;
		}

		internal static string Normalize(string host)
		{
			IPAddress ip;
			if (host == "localhost")
				return IPAddress.Loopback.ToString();
			return host != null && IPAddress.TryParse(host, out ip) ? ip.ToString() : host ?? string.Empty;
		}

		internal string Host { get { return host; } }

		public void CopyData(SystemAddress input)
		{
			host = input.host;
			port = input.port;
		}

		public ushort GetPort()
		{
			return port;
		}

		public string ToString(bool writePort)
		{
			return writePort ? host + "|" + port : host;
		}

		public override string ToString()
		{
			return ToString(true);
		}

		public override bool Equals(object obj)
		{
			SystemAddress other = obj as SystemAddress;
			return other != null && other.host == host && other.port == port;
		}

		public override int GetHashCode()
		{
			return host.GetHashCode() ^ port;
		}

		public static bool operator ==(SystemAddress a, SystemAddress b)
		{
			return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
		}

		public static bool operator !=(SystemAddress a, SystemAddress b)
		{
			return !(a == b);
		}
	}

	/// <summary>
	/// The 64 bit id each peer picks for itself at start.
	/// </summary>
	public class RakNetGUID
	{
		public ulong g;

		public RakNetGUID()
		{
		}

		public RakNetGUID(ulong g)
		{
			this.g = g;
		}

		public override string ToString()
		{
			return g.ToString();
		}

		public override bool Equals(object obj)
		{
			RakNetGUID other = obj as RakNetGUID;
			return other != null && other.g == g;
		}

		public override int GetHashCode()
		{
			return g.GetHashCode();
		}

		public static bool operator ==(RakNetGUID a, RakNetGUID b)
		{
			return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
		}

		public static bool operator !=(RakNetGUID a, RakNetGUID b)
		{
			return !(a == b);
		}
	}

	/// <summary>
	/// Names a connection by its GUID or, when no GUID is given, by its address.
	/// </summary>
	public class AddressOrGUID
	{
		public SystemAddress systemAddress = RakNet.UNASSIGNED_SYSTEM_ADDRESS;
		public RakNetGUID rakNetGuid = RakNet.UNASSIGNED_RAKNET_GUID;

		public AddressOrGUID(SystemAddress input)
		{
			systemAddress = input;
		}

		public AddressOrGUID(RakNetGUID input)
		{
			rakNetGuid = input;
		}

		public static implicit operator AddressOrGUID(SystemAddress input)
		{
			return new AddressOrGUID(input);
		}

		public static implicit operator AddressOrGUID(RakNetGUID input)
		{
			return new AddressOrGUID(input);
		}
	}

	/// <summary>
	/// One received message: data starts with the message id byte.
	/// </summary>
	public class Packet
	{
		public byte[] data;
		public uint length;
		public SystemAddress systemAddress;
		public RakNetGUID guid;

		internal Packet(byte[] data, SystemAddress systemAddress, RakNetGUID guid)
		{
			this.data = data;
			this.length = (uint)data.Length;
			this.systemAddress = systemAddress;
			this.guid = guid;
		}
	}

	/// <summary>
	/// Gives the payload of a packet without its message id byte.
	/// </summary>
	public static class PacketAccess
	{
		public static int ReadDataSize(Packet packet)
		{
			return (int)packet.length - 1;
		}

		public static void ReadData(Packet packet, byte[] destination, int offset)
		{
			Array.Copy(packet.data, 1, destination, offset, (int)packet.length - 1);
		}
	}

	/// <summary>
	/// A growing byte buffer written at its end and read from its front. Multi-byte values are little endian.
	/// </summary>
	public class BitStream
	{
		byte[] data;
		int used;
		int readOffset;

		public BitStream()
		{
			data = new byte[32];
		}

		public BitStream(byte[] _data, uint lengthInBytes, bool _copyData)
		{
			if (_copyData)
			{
				data = new byte[lengthInBytes];
				Array.Copy(_data, data, lengthInBytes);
			}
			else
			{
				data = _data;
			}
			used = (int)lengthInBytes;
		}

		void Reserve(int count)
		{
			if (used + count > data.Length)
				Array.Resize(ref data, Math.Max(data.Length * 2, used + count));
		}

		public void Write(byte inByte)
		{
			Reserve(1);
			data[used++] = inByte;
		}

		public void Write(byte[] inputByteArray, uint numberOfBytes)
		{
			Reserve((int)numberOfBytes);
			Array.Copy(inputByteArray, 0, data, used, numberOfBytes);
			used += (int)numberOfBytes;
		}

		public void IgnoreBytes(uint numberOfBytes)
		{
			readOffset += (int)numberOfBytes;
		}

		public bool Read(RakNetGUID outTemplateVar)
		{
			if (readOffset + sizeof(ulong) > used)
				return false;
			outTemplateVar.g = BitConverter.ToUInt64(data, readOffset);
			readOffset += sizeof(ulong);
			return true;
		}

		public byte[] GetData()
		{
			byte[] result = new byte[used];
			Array.Copy(data, result, used);
			return result;
		}

		public uint GetNumberOfBytesUsed()
		{
			return (uint)used;
		}
	}

	/// <summary>
	/// Traffic of one connection. Nothing is ever buffered, resent or lost: every message is written
	/// to the connection's stream when it is sent.
	/// </summary>
	public class RakNetStatistics
	{
		public ulong[] valueOverLastSecond = new ulong[(int)RNS_PER_SECOND_METRICS.RNS_PER_SECOND_METRICS_COUNT];
		public ulong[] runningTotal = new ulong[(int)RNS_PER_SECOND_METRICS.RNS_PER_SECOND_METRICS_COUNT];
		public float packetlossLastSecond;
		public float packetlossTotal;
		public bool isLimitedByCongestionControl;
		public ulong BPSLimitByCongestionControl;
		public bool isLimitedByOutgoingBandwidthLimit;
		public ulong BPSLimitByOutgoingBandwidthLimit;
		public ulong bytesInResendBuffer;
		public uint messagesInResendBuffer;
		public uint[] messageInSendBuffer = new uint[4];
		public double[] bytesInSendBuffer = new double[4];
		internal ulong messagesSent;
		internal ulong messagesReceived;
	}

	public static class RakNet
	{
		public static readonly SystemAddress UNASSIGNED_SYSTEM_ADDRESS = new SystemAddress();
		public static readonly RakNetGUID UNASSIGNED_RAKNET_GUID = new RakNetGUID(ulong.MaxValue);

		/// <summary>
		/// Level 0 gives the byte totals, higher levels add the last second and the message counts.
		/// </summary>
		public static void StatisticsToString(RakNetStatistics s, out string buffer, int verbosityLevel)
		{
			if (s == null)
			{
				buffer = "stats is a NULL pointer in statsToString\n";
				return;
			}
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("Bytes sent total:          {0}\n", s.runningTotal[(int)RNS_PER_SECOND_METRICS.ACTUAL_BYTES_SENT]);
			sb.AppendFormat("Bytes received total:      {0}\n", s.runningTotal[(int)RNS_PER_SECOND_METRICS.ACTUAL_BYTES_RECEIVED]);
			if (verbosityLevel > 0)
			{
				sb.AppendFormat("Bytes sent last second:    {0}\n", s.valueOverLastSecond[(int)RNS_PER_SECOND_METRICS.ACTUAL_BYTES_SENT]);
				sb.AppendFormat("Bytes received last second:{0}\n", s.valueOverLastSecond[(int)RNS_PER_SECOND_METRICS.ACTUAL_BYTES_RECEIVED]);
				sb.AppendFormat("Messages sent total:       {0}\n", s.messagesSent);
				sb.AppendFormat("Messages received total:   {0}\n", s.messagesReceived);
			}
			buffer = sb.ToString();
		}
	}

	/// <summary>
	/// Base of the plugins a peer takes through AttachPlugin.
	/// </summary>
	public abstract class PluginInterface2
	{
		internal RakPeerInterface peer;
	}

	public class NatPunchthroughDebugInterface_Printf
	{
	}

	/// <summary>
	/// NAT punchthrough brokered by a facilitator, a connected system with a NatPunchthroughServer. Every system is on
	/// this machine, so nothing needs punching: the facilitator answers at once with ID_NAT_PUNCHTHROUGH_SUCCEEDED, whose
	/// address is the destination's listening address on loopback, or with ID_NAT_TARGET_NOT_CONNECTED when the
	/// destination is not connected to it.
	/// </summary>
	public class NatPunchthroughClient : PluginInterface2
	{
		NatPunchthroughDebugInterface_Printf debugInterface;

		public void SetDebugInterface(NatPunchthroughDebugInterface_Printf i)
		{
			debugInterface = i;
		}

		/// <summary>
		/// False when the plugin is not attached or the facilitator is not connected.
		/// </summary>
		public bool OpenNAT(RakNetGUID destination, SystemAddress facilitator)
		{
			return peer != null && peer.RequestNatPunchthrough(destination, facilitator);
		}
	}

	/// <summary>
	/// Attached to a peer, makes it the facilitator of the NatPunchthroughClients connected to it.
	/// </summary>
	public class NatPunchthroughServer : PluginInterface2
	{
	}

	public class PacketFileLogger : PluginInterface2
	{
	}

	/// <summary>
	/// The public key of a secure connection; connections here are never secured.
	/// </summary>
	public class PublicKey
	{
	}

	public class SocketDescriptor
	{
		public ushort port;
		public string hostAddress;

		public SocketDescriptor(ushort _port, string _hostAddress)
		{
			port = _port;
			hostAddress = _hostAddress;
		}
	}
}
