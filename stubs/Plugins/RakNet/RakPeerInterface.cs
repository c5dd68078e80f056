// Stand-in for the RakNet C# wrapper's peer: a small working transport on this machine only. Connections are TCP
// streams on loopback carrying length-prefixed frames; the offline ping and pong are UDP datagrams on loopback.
namespace RakNet
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Net.Sockets;
	using System.Runtime.InteropServices;
	using System.Threading;

	/// <summary>
	/// A peer. Startup binds a TCP listener and a UDP socket to 127.0.0.1 on the given port (0: any free port),
	/// whatever host the socket descriptor names. Each connection has a background thread that reads its frames
	/// into one queue, which Receive empties. Nothing is ever sent to an address other than loopback.
	/// </summary>
	public class RakPeerInterface : IDisposable
	{
		// Frame kinds on a connection: [int32 length of kind + body][kind][body]
		const byte FrameHello = 1;		// connecting side: its guid and the port it listens on
		const byte FrameAccept = 2;		// accepting side: its guid
		const byte FrameRefuse = 3;		// accepting side: the message id the connecting side reports
		const byte FrameReady = 4;		// connecting side, after the accept
		const byte FrameData = 5;		// a message, id byte first
		const byte FrameBye = 6;		// the sender closes the connection
		const byte FrameNatRequest = 7;	// to a facilitator: the guid of the system to reach
		const byte FrameNatAnswer = 8;	// from the facilitator: message id, the system's guid and listening port

		const uint DefaultConnectionAttempts = 12;
		const uint DefaultTimeBetweenConnectionAttemptsMS = 500;

		/// <summary>
		/// Not zero while the peer exists; zero once it is destroyed.
		/// </summary>
		public HandleRef swigCPtr;

		readonly RakNetGUID myGuid;
		readonly ConcurrentQueue<Packet> incoming = new ConcurrentQueue<Packet>();
		readonly List<Connection> connections = new List<Connection>();
		TcpListener listener;
		ushort listenPort;
		UdpClient udp;
		volatile bool active;
		ushort maxIncomingConnections;
		ushort maxConnections;
		byte[] offlinePingResponse = new byte[0];
		uint outgoingBandwidthLimit;
		readonly List<PluginInterface2> plugins = new List<PluginInterface2>();
		float simulatedPacketLoss;
		ushort simulatedMinExtraPing;
		ushort simulatedExtraPingVariance;
		int messageNumber;

		class Meter
		{
			long second;
			ulong current;
			ulong last;
			public ulong Total;

			void Roll()
			{
				long now = DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond;
				if (now != second)
				{
					last = now == second + 1 ? current : 0;
					current = 0;
					second = now;
				}
			}

			public void Add(int count)
			{
				lock (this)
				{
					Roll();
					current += (ulong)count;
					Total += (ulong)count;
				}
			}

			public ulong LastSecond
			{
				get { lock (this) { Roll(); return last; } }
			}
		}

		class Connection
		{
			public TcpClient client;
			public NetworkStream stream;
			public readonly SystemAddress address;
			public readonly bool outgoing;
			public RakNetGUID guid = RakNet.UNASSIGNED_RAKNET_GUID;
			public volatile bool established;
			public volatile bool closing;
			public uint timeoutMS;
			public int ping = -1;
			public ushort listenPort;
			public readonly object sendLock = new object();
			public readonly Meter bytesSent = new Meter();
			public readonly Meter bytesReceived = new Meter();
			public readonly Meter messagesSent = new Meter();
			public readonly Meter messagesReceived = new Meter();

			public Connection(SystemAddress address, bool outgoing)
			{
				this.address = address;
				this.outgoing = outgoing;
			}

			public void Attach(TcpClient client)
			{
				this.client = client;
				client.NoDelay = true;
				stream = client.GetStream();
			}

			public void Close()
			{
				if (client != null)
					client.Close();
			}
		}

		RakPeerInterface()
		{
			byte[] bytes = Guid.NewGuid().ToByteArray();
			myGuid = new RakNetGUID(BitConverter.ToUInt64(bytes, 0) % ulong.MaxValue);
			swigCPtr = new HandleRef(this, new IntPtr(1));
		}

		public static RakPeerInterface GetInstance()
		{
			return new RakPeerInterface();
		}

		public static void DestroyInstance(RakPeerInterface i)
		{
			i.Dispose();
		}

		public void Dispose()
		{
			Shutdown(0);
			swigCPtr = new HandleRef(null, IntPtr.Zero);
		}

		public StartupResult Startup(ushort maxConnections, SocketDescriptor socketDescriptors, uint socketDescriptorCount)
		{
			if (active)
				return StartupResult.RAKNET_ALREADY_STARTED;
			try
			{
				listener = new TcpListener(IPAddress.Loopback, socketDescriptors.port);
				listener.Start();
				ushort port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
				listenPort = port;
				try
				{
					udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
				}
				catch (SocketException)
				{
					if (socketDescriptors.port != 0)
						throw;
					udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
				}
			}
			catch (SocketException)
			{
				if (listener != null)
					listener.Stop();
				listener = null;
				return StartupResult.SOCKET_PORT_ALREADY_IN_USE;
			}
			this.maxConnections = maxConnections;
			active = true;
			StartThread(AcceptLoop);
			StartThread(UdpLoop);
			return StartupResult.RAKNET_STARTED;
		}

		static void StartThread(ThreadStart start)
		{
			Thread thread = new Thread(start);
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// Tells the connected systems goodbye, closes every socket and drops the messages not yet received.
		/// </summary>
		public void Shutdown(uint blockDuration)
		{
			if (!active)
				return;
			active = false;
			List<Connection> all;
			lock (connections)
			{
				all = new List<Connection>(connections);
				connections.Clear();
			}
			foreach (Connection c in all)
			{
				c.closing = true;
				if (c.established)
					WriteFrame(c, FrameBye, null);
				c.Close();
			}
			listener.Stop();
			udp.Close();
			Packet p;
			while (incoming.TryDequeue(out p))
			{
			}
		}

		public void SetMaximumIncomingConnections(ushort numberAllowed)
		{
			maxIncomingConnections = numberAllowed;
		}

		public void SetOfflinePingResponse(byte[] data, uint length)
		{
			byte[] response = new byte[length];
			Array.Copy(data, response, length);
			offlinePingResponse = response;
		}

		public void SetPerConnectionOutgoingBandwidthLimit(uint maxBitsPerSecond)
		{
			outgoingBandwidthLimit = maxBitsPerSecond;
		}

		public void ApplyNetworkSimulator(float packetloss, ushort minExtraPing, ushort extraPingVariance)
		{
			simulatedPacketLoss = packetloss;
			simulatedMinExtraPing = minExtraPing;
			simulatedExtraPingVariance = extraPingVariance;
		}

		public void AttachPlugin(PluginInterface2 messageHandler)
		{
			messageHandler.peer = this;
			plugins.Add(messageHandler);
		}

		public ConnectionAttemptResult Connect(string host, ushort remotePort, string passwordData, int passwordDataLength)
		{
			return Connect(host, remotePort, passwordData, passwordDataLength, null, 0, DefaultConnectionAttempts, DefaultTimeBetweenConnectionAttemptsMS);
		}

		/// <summary>
		/// Starts connecting in the background; the outcome arrives as ID_CONNECTION_REQUEST_ACCEPTED, ID_CONNECTION_ATTEMPT_FAILED,
		/// ID_NO_FREE_INCOMING_CONNECTIONS or ID_ALREADY_CONNECTED. A host other than this machine counts as unreachable: the
		/// attempt fails without anything being sent.
		/// </summary>
		public ConnectionAttemptResult Connect(string host, ushort remotePort, string passwordData, int passwordDataLength, PublicKey publicKey, uint connectionSocketIndex, uint sendConnectionAttemptCount, uint timeBetweenSendConnectionAttemptsMS)
		{
			if (!active || string.IsNullOrEmpty(host) || remotePort == 0)
				return ConnectionAttemptResult.INVALID_PARAMETER;
			SystemAddress address = new SystemAddress(host, remotePort);
			Connection conn = new Connection(address, true);
			lock (connections)
			{
				foreach (Connection c in connections)
				{
					if (c.outgoing && c.address == address)
						return c.established ? ConnectionAttemptResult.ALREADY_CONNECTED_TO_ENDPOINT : ConnectionAttemptResult.CONNECTION_ATTEMPT_ALREADY_IN_PROGRESS;
				}
				if (IsLoopback(address.Host))
					connections.Add(conn);
			}
			if (!IsLoopback(address.Host))
			{
				Enqueue((byte)DefaultMessageIDTypes.ID_CONNECTION_ATTEMPT_FAILED, address, RakNet.UNASSIGNED_RAKNET_GUID);
				return ConnectionAttemptResult.CONNECTION_ATTEMPT_STARTED;
			}
			StartThread(() => ConnectLoop(conn, Math.Max(1, sendConnectionAttemptCount), timeBetweenSendConnectionAttemptsMS));
			return ConnectionAttemptResult.CONNECTION_ATTEMPT_STARTED;
		}

		static bool IsLoopback(string host)
		{
			IPAddress ip;
			return IPAddress.TryParse(host, out ip) && IPAddress.IsLoopback(ip);
		}

		void ConnectLoop(Connection conn, uint attempts, uint timeBetweenMS)
		{
			for (uint i = 0; i < attempts && active && conn.client == null; i++)
			{
				TcpClient client = new TcpClient(AddressFamily.InterNetwork);
				try
				{
					client.Connect(IPAddress.Parse(conn.address.Host), conn.address.GetPort());
					conn.Attach(client);
				}
				catch (SocketException)
				{
					client.Close();
					Thread.Sleep((int)timeBetweenMS);
				}
			}
			if (conn.client == null)
			{
				lock (connections)
					connections.Remove(conn);
				if (active)
					Enqueue((byte)DefaultMessageIDTypes.ID_CONNECTION_ATTEMPT_FAILED, conn.address, RakNet.UNASSIGNED_RAKNET_GUID);
				return;
			}
			Run(conn);
		}

		void AcceptLoop()
		{
			while (active)
			{
				TcpClient client;
				try
				{
					client = listener.AcceptTcpClient();
				}
				catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
				{
					return;
				}
				IPEndPoint remote = (IPEndPoint)client.Client.RemoteEndPoint;
				Connection conn = new Connection(new SystemAddress(remote.Address.ToString(), (ushort)remote.Port), false);
				conn.Attach(client);
				StartThread(() => Run(conn));
			}
		}

		/// <summary>
		/// The handshake, then the frames of one connection until it ends; then the end is reported.
		/// </summary>
		void Run(Connection conn)
		{
			bool byeReceived = false;
			byte refusedWith = 0;
			try
			{
				refusedWith = conn.outgoing ? HandshakeOutgoing(conn) : HandshakeIncoming(conn);
				while (conn.established)
				{
					byte kind;
					byte[] body = ReadFrame(conn, out kind);
					if (kind == FrameBye)
					{
						byeReceived = true;
						break;
					}
					if (kind == FrameData && body.Length > 0)
					{
						conn.messagesReceived.Add(1);
						incoming.Enqueue(new Packet(body, conn.address, conn.guid));
					}
					else if (kind == FrameNatRequest)
					{
						AnswerNatRequest(conn, new RakNetGUID(BitConverter.ToUInt64(body, 0)));
					}
					else if (kind == FrameNatAnswer)
					{
						// Succeeded: the target's address, data[1] = 1 as this side asked; otherwise the target's guid follows the id.
						RakNetGUID target = new RakNetGUID(BitConverter.ToUInt64(body, 1));
						if (body[0] == (byte)DefaultMessageIDTypes.ID_NAT_PUNCHTHROUGH_SUCCEEDED)
							incoming.Enqueue(new Packet(new byte[] { body[0], 1 }, new SystemAddress(IPAddress.Loopback.ToString(), BitConverter.ToUInt16(body, 9)), target));
						else
							incoming.Enqueue(new Packet(new byte[] { body[0] }.Concat(BitConverter.GetBytes(target.g)).ToArray(), conn.address, target));
					}
				}
			}
			catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
			{
			}
			lock (connections)
				connections.Remove(conn);
			conn.Close();
			if (!active)
				return;
			if (conn.established)
				Enqueue((byte)(byeReceived || conn.closing ? DefaultMessageIDTypes.ID_DISCONNECTION_NOTIFICATION : DefaultMessageIDTypes.ID_CONNECTION_LOST), conn.address, conn.guid);
			else if (conn.outgoing)
				Enqueue(refusedWith != 0 ? refusedWith : (byte)DefaultMessageIDTypes.ID_CONNECTION_ATTEMPT_FAILED, conn.address, conn.guid);
		}

		byte HandshakeOutgoing(Connection conn)
		{
			Stopwatch watch = Stopwatch.StartNew();
			WriteFrame(conn, FrameHello, BitConverter.GetBytes(myGuid.g).Concat(BitConverter.GetBytes(listenPort)).ToArray());
			byte kind;
			byte[] body = ReadFrame(conn, out kind);
			if (kind == FrameRefuse)
				return body[0];
			if (kind != FrameAccept)
				return 0;
			conn.ping = (int)watch.ElapsedMilliseconds;
			conn.guid = new RakNetGUID(BitConverter.ToUInt64(body, 0));
			WriteFrame(conn, FrameReady, null);
			conn.established = true;
			Enqueue((byte)DefaultMessageIDTypes.ID_CONNECTION_REQUEST_ACCEPTED, conn.address, conn.guid);
			return 0;
		}

		byte HandshakeIncoming(Connection conn)
		{
			byte kind;
			byte[] body = ReadFrame(conn, out kind);
			if (kind != FrameHello)
				return 0;
			RakNetGUID guid = new RakNetGUID(BitConverter.ToUInt64(body, 0));
			conn.listenPort = BitConverter.ToUInt16(body, 8);
			DefaultMessageIDTypes refusal = 0;
			lock (connections)
			{
				int count = 0;
				foreach (Connection c in connections)
				{
					if (c.guid == guid)
						refusal = DefaultMessageIDTypes.ID_ALREADY_CONNECTED;
					if (!c.outgoing)
						count++;
				}
				if (refusal == 0 && (count >= maxIncomingConnections || connections.Count >= maxConnections))
					refusal = DefaultMessageIDTypes.ID_NO_FREE_INCOMING_CONNECTIONS;
				if (refusal == 0)
				{
					conn.guid = guid;
					connections.Add(conn);
				}
			}
			if (refusal != 0)
			{
				WriteFrame(conn, FrameRefuse, new byte[] { (byte)refusal });
				return 0;
			}
			Stopwatch watch = Stopwatch.StartNew();
			WriteFrame(conn, FrameAccept, BitConverter.GetBytes(myGuid.g));
			ReadFrame(conn, out kind);
			if (kind != FrameReady)
				return 0;
			conn.ping = (int)watch.ElapsedMilliseconds;
			conn.established = true;
			Enqueue((byte)DefaultMessageIDTypes.ID_NEW_INCOMING_CONNECTION, conn.address, conn.guid);
			return 0;
		}

		static void ReadExactly(NetworkStream stream, byte[] buffer, int count)
		{
			for (int read = 0; read < count; )
			{
				int n = stream.Read(buffer, read, count - read);
				if (n <= 0)
					throw new IOException("connection closed");
				read += n;
			}
		}

		byte[] ReadFrame(Connection conn, out byte kind)
		{
			byte[] header = new byte[5];
			ReadExactly(conn.stream, header, 5);
			int length = BitConverter.ToInt32(header, 0);
			kind = header[4];
			byte[] body = new byte[length - 1];
			ReadExactly(conn.stream, body, body.Length);
			conn.bytesReceived.Add(4 + length);
			return body;
		}

		/// <summary>
		/// False when the connection could not be written to.
		/// </summary>
		bool WriteFrame(Connection conn, byte kind, byte[] body)
		{
			int bodyLength = body == null ? 0 : body.Length;
			byte[] frame = new byte[5 + bodyLength];
			Array.Copy(BitConverter.GetBytes(1 + bodyLength), frame, 4);
			frame[4] = kind;
			if (body != null)
				Array.Copy(body, 0, frame, 5, bodyLength);
			try
			{
				lock (conn.sendLock)
					conn.stream.Write(frame, 0, frame.Length);
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
			{
				return false;
			}
			conn.bytesSent.Add(frame.Length);
			return true;
		}

		/// <summary>
		/// Asks the facilitator, a connected system, to open the way to the target. False when the facilitator is not connected.
		/// </summary>
		internal bool RequestNatPunchthrough(RakNetGUID target, SystemAddress facilitator)
		{
			Connection c = Find(facilitator);
			return c != null && WriteFrame(c, FrameNatRequest, BitConverter.GetBytes(target.g));
		}

		/// <summary>
		/// As facilitator (with a NatPunchthroughServer attached): every system is on this machine, so the way to a target
		/// connected here is open at once; the requester gets its listening port. Otherwise the target is not connected.
		/// </summary>
		void AnswerNatRequest(Connection requester, RakNetGUID target)
		{
			if (!plugins.Exists(p => p is NatPunchthroughServer))
				return;
			Connection c = Find(target);
			byte id = (byte)(c != null ? DefaultMessageIDTypes.ID_NAT_PUNCHTHROUGH_SUCCEEDED : DefaultMessageIDTypes.ID_NAT_TARGET_NOT_CONNECTED);
			byte[] answer = new byte[] { id }.Concat(BitConverter.GetBytes(target.g)).Concat(BitConverter.GetBytes(c != null ? c.listenPort : (ushort)0)).ToArray();
			WriteFrame(requester, FrameNatAnswer, answer);
		}

		void Enqueue(byte messageId, SystemAddress address, RakNetGUID guid)
		{
			incoming.Enqueue(new Packet(new byte[] { messageId }, address, guid));
		}

		Connection Find(AddressOrGUID target)
		{
			lock (connections)
			{
				foreach (Connection c in connections)
				{
					if (c.established && (target.rakNetGuid != RakNet.UNASSIGNED_RAKNET_GUID ? c.guid == target.rakNetGuid : c.address == target.systemAddress))
						return c;
				}
			}
			return null;
		}

		/// <summary>
		/// Sends the stream's bytes as one message to the target, or with broadcast to every connection but the target.
		/// Returns the message number, 0 when it went nowhere.
		/// </summary>
		public uint Send(BitStream bitStream, PacketPriority priority, PacketReliability reliability, char orderingChannel, AddressOrGUID systemIdentifier, bool broadcast)
		{
			List<Connection> targets = new List<Connection>();
			if (broadcast)
			{
				Connection excluded = Find(systemIdentifier);
				lock (connections)
				{
					foreach (Connection c in connections)
					{
						if (c.established && c != excluded)
							targets.Add(c);
					}
				}
			}
			else
			{
				Connection c = Find(systemIdentifier);
				if (c != null)
					targets.Add(c);
			}
			byte[] message = bitStream.GetData();
			bool sent = false;
			foreach (Connection c in targets)
			{
				if (WriteFrame(c, FrameData, message))
				{
					c.messagesSent.Add(1);
					sent = true;
				}
			}
			return sent ? (uint)Interlocked.Increment(ref messageNumber) : 0;
		}

		/// <summary>
		/// The oldest message not yet received, or null.
		/// </summary>
		public Packet Receive()
		{
			Packet packet;
			return incoming.TryDequeue(out packet) ? packet : null;
		}

		public void DeallocatePacket(Packet packet)
		{
		}

		/// <summary>
		/// Closes the connection. With the notification the other side gets ID_DISCONNECTION_NOTIFICATION; this side gets
		/// it too once the connection has ended.
		/// </summary>
		public void CloseConnection(AddressOrGUID target, bool sendDisconnectionNotification)
		{
			Connection c = Find(target);
			if (c == null)
				return;
			c.closing = true;
			// After the notification the other side closes, which ends this side's reading.
			if (!sendDisconnectionNotification || !WriteFrame(c, FrameBye, null))
				c.Close();
		}

		/// <summary>
		/// Sends an offline ping to the port on this machine; the broadcast address also means this machine. Peers there
		/// answer with ID_UNCONNECTED_PONG carrying their offline ping response.
		/// </summary>
		public bool Ping(string host, ushort remotePort, bool onlyReplyOnAcceptingConnections)
		{
			if (!active || (host != "255.255.255.255" && !IsLoopback(SystemAddress.Normalize(host))))
				return false;
			byte[] ping = new byte[6];
			ping[0] = (byte)DefaultMessageIDTypes.ID_UNCONNECTED_PING;
			Array.Copy(BitConverter.GetBytes((uint)Environment.TickCount), 0, ping, 1, 4);
			ping[5] = (byte)(onlyReplyOnAcceptingConnections ? 1 : 0);
			try
			{
				udp.Send(ping, ping.Length, new IPEndPoint(IPAddress.Loopback, remotePort));
			}
			catch (SocketException)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Answers pings with [ID_UNCONNECTED_PONG][the ping's 4 byte time][offline ping response] and passes pings and
		/// pongs on to Receive.
		/// </summary>
		void UdpLoop()
		{
			while (active)
			{
				IPEndPoint sender = null;
				byte[] datagram;
				try
				{
					datagram = udp.Receive(ref sender);
				}
				catch (SocketException)
				{
					if (!active)
						return;
					continue;
				}
				catch (ObjectDisposedException)
				{
					return;
				}
				SystemAddress address = new SystemAddress(sender.Address.ToString(), (ushort)sender.Port);
				if (datagram.Length == 6 && datagram[0] == (byte)DefaultMessageIDTypes.ID_UNCONNECTED_PING)
				{
					if (datagram[5] == 0 || AcceptsConnections())
					{
						byte[] response = offlinePingResponse;
						byte[] pong = new byte[5 + response.Length];
						pong[0] = (byte)DefaultMessageIDTypes.ID_UNCONNECTED_PONG;
						Array.Copy(datagram, 1, pong, 1, 4);
						Array.Copy(response, 0, pong, 5, response.Length);
						try
						{
							udp.Send(pong, pong.Length, sender);
						}
						catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
						{
						}
					}
					incoming.Enqueue(new Packet(datagram, address, RakNet.UNASSIGNED_RAKNET_GUID));
				}
				else if (datagram.Length >= 5 && datagram[0] == (byte)DefaultMessageIDTypes.ID_UNCONNECTED_PONG)
				{
					incoming.Enqueue(new Packet(datagram, address, RakNet.UNASSIGNED_RAKNET_GUID));
				}
			}
		}

		bool AcceptsConnections()
		{
			lock (connections)
			{
				int count = 0;
				foreach (Connection c in connections)
				{
					if (!c.outgoing)
						count++;
				}
				return count < maxIncomingConnections;
			}
		}

		public void SetTimeoutTime(uint timeMS, SystemAddress target)
		{
			Connection c = Find(target);
			if (c != null)
				c.timeoutMS = timeMS;
		}

		public RakNetGUID GetMyGUID()
		{
			return myGuid;
		}

		public string GetLocalIP(uint index)
		{
			return IPAddress.Loopback.ToString();
		}

		public SystemAddress GetSystemAddressFromGuid(RakNetGUID input)
		{
			Connection c = Find(input);
			return c != null ? c.address : RakNet.UNASSIGNED_SYSTEM_ADDRESS;
		}

		/// <summary>
		/// The unassigned address stands for this peer itself.
		/// </summary>
		public RakNetGUID GetGuidFromSystemAddress(SystemAddress input)
		{
			if (input == RakNet.UNASSIGNED_SYSTEM_ADDRESS)
				return myGuid;
			Connection c = Find(input);
			return c != null ? c.guid : RakNet.UNASSIGNED_RAKNET_GUID;
		}

		/// <summary>
		/// The round trip of the connection's handshake, in milliseconds; -1 for an unknown system.
		/// </summary>
		public int GetAveragePing(AddressOrGUID systemIdentifier)
		{
			Connection c = Find(systemIdentifier);
			return c != null ? c.ping : -1;
		}

		public int GetLastPing(AddressOrGUID systemIdentifier)
		{
			return GetAveragePing(systemIdentifier);
		}

		public int GetLowestPing(AddressOrGUID systemIdentifier)
		{
			return GetAveragePing(systemIdentifier);
		}

		/// <summary>
		/// The traffic of the connection to the address, or null when there is none.
		/// </summary>
		public RakNetStatistics GetStatistics(SystemAddress systemAddress)
		{
			Connection c = Find(systemAddress);
			if (c == null)
				return null;
			RakNetStatistics s = new RakNetStatistics();
			s.runningTotal[(int)RNS_PER_SECOND_METRICS.ACTUAL_BYTES_SENT] = c.bytesSent.Total;
			s.runningTotal[(int)RNS_PER_SECOND_METRICS.ACTUAL_BYTES_RECEIVED] = c.bytesReceived.Total;
			s.valueOverLastSecond[(int)RNS_PER_SECOND_METRICS.ACTUAL_BYTES_SENT] = c.bytesSent.LastSecond;
			s.valueOverLastSecond[(int)RNS_PER_SECOND_METRICS.ACTUAL_BYTES_RECEIVED] = c.bytesReceived.LastSecond;
			s.messagesSent = c.messagesSent.Total;
			s.messagesReceived = c.messagesReceived.Total;
			s.BPSLimitByOutgoingBandwidthLimit = outgoingBandwidthLimit / 8;
			return s;
		}
	}
}
