// Stand-in for the match-making server (the "master server") that the game's network code connects to
// (RakNetNetwork.ConnectToMaster, Config Network.MasterServerHostname / Network.MasterServerPort). That server is the game's
// and is not rebuilt: this plain one answers only the requests the game sends, in the formats RakNetNetwork, RakNetClient,
// RakNetServer and ChatManager write and read: the version check, a session number for a game server, the game server of a
// session number (the RakNet replacement's NAT punchthrough facilitator then gives its address), quick match and the global
// chat. It runs on the RakNet replacement, so it serves this machine only.
using System;
using System.Collections.Generic;
using System.Threading;
using RakNet;

public sealed class MasterServer : IDisposable
{
	public const ushort DefaultPort = 60485;	// Config's default of Network.MasterServerPort

	// The version header this build of the game writes (RakNetNetwork.MASTER_SERVER_VERSION, GAME_ID, GAME_VERSION).
	const ushort MasterServerVersion = 4;
	const ushort GameId = 2;
	const ushort GameVersion = 3;
	const int VersionHeaderLength = sizeof(ushort) * 3;
	const ushort MaxConnections = 1024;

	/// <summary>
	/// The ids of RakNetNetwork.UserPackets that this server reads or writes, numbered as there.
	/// </summary>
	enum Message : byte
	{
		CheckVersion = (byte)DefaultMessageIDTypes.ID_USER_PACKET_ENUM + 3,
		VersionMismatch,
		CreateSessionId = (byte)DefaultMessageIDTypes.ID_USER_PACKET_ENUM + 12,
		CreateSessionIdAnswer,
		GetHostOfSessionId,
		GetHostOfSessionIdAnswer,
		StartLookingForQuickgame,
		StopLookingForQuickgame,
		QuickgameServerIsReady,
		QuickgameAnswerWaitingForPlayers,
		QuickgameAnswerStartAsServer,
		QuickgameAnswerWaitForServerReady,
		QuickgameAnswerStartAsClient,
		QuickgameAnswerFailed,
		QuickgameNotifyMeForPlayers,
		QuickgameSomeoneWaitsForPlayers,
		GlobalChatSendMessage,
		GlobalChatRecvMessage
	}

	readonly RakPeerInterface peer = RakPeerInterface.GetInstance();
	readonly Random random = new Random();
	/// <summary>Session number to the guid of the game server that asked for it.</summary>
	readonly Dictionary<int, ulong> sessions = new Dictionary<int, ulong>();
	/// <summary>The clients that asked to be told when someone waits for quick match players.</summary>
	readonly HashSet<ulong> notified = new HashSet<ulong>();
	/// <summary>The client waiting for a quick match partner; 0 for none.</summary>
	ulong waitingForPlayers;
	/// <summary>Quick match clients told to join, oldest first, waiting for their host's game server.</summary>
	readonly List<ulong> waitingForServer = new List<ulong>();

	/// <summary>
	/// Listens on 127.0.0.1 at the port and brokers NAT punchthrough for the connected systems.
	/// </summary>
	public MasterServer(ushort port)
	{
		peer.SetMaximumIncomingConnections(MaxConnections);
		StartupResult result = peer.Startup(MaxConnections, new SocketDescriptor(port, null), 1);
		if (result != StartupResult.RAKNET_STARTED)
			throw new InvalidOperationException("MasterServer: port " + port + ": " + result);
		peer.AttachPlugin(new NatPunchthroughServer());
	}

	/// <summary>
	/// MasterServer.exe [port]: serves until killed.
	/// </summary>
	static void Main(string[] args)
	{
		ushort port = args.Length > 0 ? ushort.Parse(args[0]) : DefaultPort;
		using (MasterServer server = new MasterServer(port))
		{
			Console.WriteLine("MasterServer: listening on 127.0.0.1:{0}", port);
			while (true)
			{
				server.Update();
				Thread.Sleep(5);
			}
		}
	}

	public void Dispose()
	{
		RakPeerInterface.DestroyInstance(peer);
	}

	/// <summary>
	/// Answers the requests received since the last call.
	/// </summary>
	public void Update()
	{
		for (Packet packet = peer.Receive(); packet != null; packet = peer.Receive())
		{
			ulong sender = packet.guid.g;
			switch ((Message)packet.data[0])
			{
				case (Message)DefaultMessageIDTypes.ID_DISCONNECTION_NOTIFICATION:
				case (Message)DefaultMessageIDTypes.ID_CONNECTION_LOST:
					Forget(sender);
					break;
				case Message.CheckVersion:
					VersionMatches(packet);
					break;
				case Message.CreateSessionId:
					if (VersionMatches(packet))
						CreateSession(sender);
					break;
				case Message.GetHostOfSessionId:
					if (VersionMatches(packet))
						AnswerHostOfSession(sender, BitConverter.ToInt32(packet.data, 1 + VersionHeaderLength));
					break;
				case Message.StartLookingForQuickgame:
					if (VersionMatches(packet))
						StartQuickgame(sender);
					break;
				case Message.StopLookingForQuickgame:
					if (VersionMatches(packet) && waitingForPlayers == sender)
						waitingForPlayers = 0;
					break;
				case Message.QuickgameServerIsReady:
					if (VersionMatches(packet))
						QuickgameServerReady(sender);
					break;
				case Message.QuickgameNotifyMeForPlayers:
					if (VersionMatches(packet))
						notified.Add(sender);
					break;
				case Message.GlobalChatSendMessage:
					Chat(packet);
					break;
			}
		}
	}

	void Send(AddressOrGUID target, bool broadcast, Message message, params byte[][] parts)
	{
		BitStream stream = new BitStream();
		stream.Write((byte)message);
		foreach (byte[] part in parts)
			stream.Write(part, (uint)part.Length);
		peer.Send(stream, PacketPriority.HIGH_PRIORITY, PacketReliability.RELIABLE_ORDERED, '\0', target, broadcast);
	}

	void Send(ulong guid, Message message, params byte[][] parts)
	{
		Send(new RakNetGUID(guid), false, message, parts);
	}

	/// <summary>
	/// True when the request's version header is this build's; otherwise the sender gets VersionMismatch with the
	/// versions served here, in the header's layout, and the request is not served.
	/// </summary>
	bool VersionMatches(Packet packet)
	{
		if (packet.length >= 1 + VersionHeaderLength && BitConverter.ToUInt16(packet.data, 1) == MasterServerVersion
			&& BitConverter.ToUInt16(packet.data, 3) == GameId && BitConverter.ToUInt16(packet.data, 5) == GameVersion)
			return true;
		Console.WriteLine("MasterServer: version mismatch of {0}", packet.guid);
		Send(packet.guid.g, Message.VersionMismatch, BitConverter.GetBytes(MasterServerVersion), BitConverter.GetBytes(GameId), BitConverter.GetBytes(GameVersion));
		return false;
	}

	void CreateSession(ulong server)
	{
		int id;
		do
			id = random.Next(10000, 100000);
		while (sessions.ContainsKey(id));
		sessions[id] = server;
		Console.WriteLine("MasterServer: session {0} for game server {1}", id, server);
		Send(server, Message.CreateSessionIdAnswer, BitConverter.GetBytes(id));
	}

	/// <summary>
	/// The answer names the game server by its guid, 0 when no game server has the number.
	/// </summary>
	void AnswerHostOfSession(ulong client, int id)
	{
		ulong server;
		sessions.TryGetValue(id, out server);
		Console.WriteLine("MasterServer: host of session {0} for {1}: {2}", id, client, server);
		Send(client, Message.GetHostOfSessionIdAnswer, BitConverter.GetBytes(id), BitConverter.GetBytes(server));
	}

	/// <summary>
	/// With nobody waiting the client waits for players, and the clients that asked are told; otherwise the waiting
	/// client hosts and this one waits for its host's game server.
	/// </summary>
	void StartQuickgame(ulong client)
	{
		if (waitingForPlayers == 0 || waitingForPlayers == client)
		{
			waitingForPlayers = client;
			Console.WriteLine("MasterServer: quick match: {0} waits for players", client);
			Send(client, Message.QuickgameAnswerWaitingForPlayers);
			foreach (ulong other in notified)
				Send(other, Message.QuickgameSomeoneWaitsForPlayers);
			return;
		}
		Console.WriteLine("MasterServer: quick match: {0} hosts, {1} joins", waitingForPlayers, client);
		Send(waitingForPlayers, Message.QuickgameAnswerStartAsServer);
		Send(client, Message.QuickgameAnswerWaitForServerReady);
		waitingForServer.Add(client);
		waitingForPlayers = 0;
	}

	/// <summary>
	/// A quick match host's game server is up: the oldest client waiting for a server joins it.
	/// </summary>
	void QuickgameServerReady(ulong server)
	{
		if (waitingForServer.Count == 0)
			return;
		Console.WriteLine("MasterServer: quick match: {0} joins game server {1}", waitingForServer[0], server);
		Send(waitingForServer[0], Message.QuickgameAnswerStartAsClient, BitConverter.GetBytes(server));
		waitingForServer.RemoveAt(0);
	}

	/// <summary>
	/// The message goes on unchanged as GlobalChatRecvMessage: a global one (receiver guid 0) to every connected
	/// system, the sender too, which shows its own line only when it comes back; a private one to the receiver and
	/// the sender.
	/// </summary>
	void Chat(Packet packet)
	{
		byte[] message = new byte[packet.length - 1];
		Array.Copy(packet.data, 1, message, 0, message.Length);
		ulong receiver = BitConverter.ToUInt64(message, 0);
		Console.WriteLine("MasterServer: chat from {0} to {1}", packet.guid, receiver);
		if (receiver == 0)
		{
			Send(RakNet.RakNet.UNASSIGNED_SYSTEM_ADDRESS, true, Message.GlobalChatRecvMessage, message);
			return;
		}
		Send(receiver, Message.GlobalChatRecvMessage, message);
		Send(packet.guid.g, Message.GlobalChatRecvMessage, message);
	}

	void Forget(ulong guid)
	{
		foreach (KeyValuePair<int, ulong> session in new List<KeyValuePair<int, ulong>>(sessions))
		{
			if (session.Value == guid)
				sessions.Remove(session.Key);
		}
		notified.Remove(guid);
		waitingForServer.Remove(guid);
		if (waitingForPlayers == guid)
			waitingForPlayers = 0;
	}
}
