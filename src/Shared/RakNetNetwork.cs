/*
 * Wraps one native RakNet peer for the game's client and server sides: it starts the peer, can
 * attach NAT punchthrough and connect to a master server, and turns received packets into virtual
 * hooks that subclasses override. Update drains the peer's receive queue, switches on each
 * packet's first byte to a private or protected handler, and deallocates the packet afterwards.
 * Handlers tell master traffic from game traffic by comparing the sender's address or guid with
 * the master's. They track the master link through IsConnectingToMaster and IsConnectedToMaster.
 * The custom message ids continue RakNet's numbering from ID_USER_PACKET_ENUM, and master replies
 * carry fixed layouts read with BitConverter at fixed offsets. Dispose, or the finalizer, shuts
 * down and destroys the native peer.
 */
using RakNet;

namespace Seltalia.Shared
{
    using System;
    using System.Collections.Generic;

    using UnityEngine;

    public abstract class RakNetNetwork : NetworkShared , IDisposable
    {
        /// <summary>
        /// The three constants are written in this order by AddVersionHeader into the version check
        /// sent to the master. OnVersionMismatchPacket reads a reply with the same three-ushort
        /// layout.
        /// </summary>
        public const ushort MASTER_SERVER_VERSION = 4;
        public const ushort GAME_ID = 2;
        public const ushort GAME_VERSION = 3;

        /// <summary>
        /// Three ushorts make 6 bytes, the size AddVersionHeader writes after the message id byte.
        /// </summary>
        protected const int VersionHeaderLength = sizeof (ushort) * 3;
        public bool VERY_VERY_VERY_VERBOSE = false;

        /// <summary>
        /// Created in the constructor and set to null by DestroyAndNullPeer. After that, Update and
        /// the two tuning methods at the end do nothing.
        /// </summary>
        protected RakPeerInterface peer;
        private NatDebugInterface natDebugInterface;
        /// <summary>
        /// Stays null unless the constructor runs with useMasterServer true and the peer started
        /// successfully.
        /// </summary>
        private NatPunchthroughClient natPunchClient = null;
        private PacketFileLogger packetFileLogger = null;
        
        
        public readonly bool IsQuickgame;
        public readonly bool UseMasterServer;
        public readonly string MasterServerHostname;
        public readonly ushort MasterServerPort;
        /// <summary>
        /// In the constructor this restricts the socket to the loopback address.
        /// </summary>
        public readonly bool IsSingleplayer;
        /// <summary>
        /// True only when peer.Startup succeeded. A failed startup leaves it false and also skips
        /// the punchthrough plugin, the master connection and the bandwidth limit.
        /// </summary>
        public readonly bool Initialized;
        private string defaultPlayerName = "???";
        protected byte[] EmbeddedBuffer = new byte[2048];

        /// <summary>
        /// A subclass of the printf debug interface with no members of its own; the constructor
        /// hands an instance to natPunchClient.
        /// </summary>
        private class NatDebugInterface : NatPunchthroughDebugInterface_Printf
        {
            public NatDebugInterface()
            {
            }
        }

        /// <summary>
        /// Passed to the failure hooks. The first six values come from RakNet connection replies
        /// routed through OnMasterOrGameConnectionFailed. The NAT_ values come from punchthrough
        /// failure messages, which always report as game connection failures.
        /// </summary>
        public enum ConnectionFailedReason
        {
            CouldNotConnect,
            Banned,
            WrongPassword,
            NoFreeSlots,

            IncompatibleProtocolVersion,
            AlreadyConnected,
            NAT_TargetNotConnected,
            NAT_TargetUnresponsive,
            NAT_ConnectionToTargetLost,
            NAT_AlreadyInProgress,
            NAT_PunchThroughFailed
        }

        /// <summary>
        /// The first member takes the value ID_USER_PACKET_ENUM and each later one counts up by
        /// one. Inserting or removing any entry, Reserved ones included, therefore shifts the byte
        /// of every id after it. That byte is what Update switches on as packet.data[0].
        /// </summary>
        internal enum UserPackets : byte
        {
            // Server sends this message to clients if something's wrong. User always knows servers IP thanks to Raknet
            INetworkMessage = (byte)DefaultMessageIDTypes.ID_USER_PACKET_ENUM + 0,
            ChangeName,
            LauncherId,
            CheckVersion,
            VersionMismatch,
            
            Reserved4,
            Reserved5,
            Reserved6,
            Reserved7,
            Reserved8,
            Reserved9,
            Reserved10,
            // Server and client user packets

            CreateSessionId,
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
            GlobalChatRecvMessage,

            // Other names the senders use for the ids above.
            UserPacket = INetworkMessage,
            SERVER_SEND_TO_ONE = INetworkMessage,
            CLIENT_RECV_FROM_ONE = INetworkMessage,
            SetLauncherId = LauncherId,
            MASTER_START_QUICKGAME = StartLookingForQuickgame,
            MASTER_STOP_QUICKGAME = StopLookingForQuickgame,
            GAMESERVER_READY = QuickgameServerIsReady,
            MASTER_GET_HOST_OF_SESSIONID = GetHostOfSessionId
        }

        /// <summary>
        /// Requests of a game server to the master server.
        /// </summary>
        internal enum MasterServerPackets : byte
        {
            /// <summary>
            /// Each member is the same byte as its UserPackets counterpart, so both enums describe
            /// one id space.
            /// </summary>
            RequestCreateSessionId = UserPackets.CreateSessionId,
            QuickgameServerReady = UserPackets.QuickgameServerIsReady
        }

        /// <summary>
        /// Abstract: each concrete network type applies a timeout given in milliseconds in its own
        /// way.
        /// </summary>
        public abstract void SetTimeout(uint timeoutMs);

        /// <summary>
        /// Startup runs in a fixed order: read settings, get a peer, enable listening, bind and
        /// start, then attach NAT punchthrough and connect to the master. A maxIncomingConnections
        /// of 0 gives a peer that only connects outward. A nonzero bandwidth limit is applied last,
        /// and only when startup succeeded.
        /// </summary>
        protected RakNetNetwork(bool useMasterServer, bool isQuickgame, bool isSingleplayer, ushort startupConnections, ushort maxIncomingConnections, uint maxPerConnectionOutgoingLimitInbitsPerSecond)
        {


            IsQuickgame = isQuickgame;
            IsSingleplayer = isSingleplayer;
            UseMasterServer = useMasterServer;
            // Hostname and port come from Config, not from parameters, so every instance targets
            // the same master.
            MasterServerHostname = Config.MasterServerHostname;
            MasterServerPort = Config.MasterServerPort;

            // GetInstance creates a native peer that has to be released through
            // RakPeerInterface.DestroyInstance, which DestroyAndNullPeer does.
            peer = RakPeerInterface.GetInstance();

            // Listening is enabled only for a positive count; with 0 the peer accepts no incoming
            // connections.
            if (maxIncomingConnections > 0)
            {
                peer.SetMaximumIncomingConnections(maxIncomingConnections); //this enables listening!
            }
            // A listening peer binds Config.GameServerPort so others can reach it on a known port;
            // otherwise port 0 lets the OS pick a free one. Singleplayer binds to loopback only,
            // while null leaves the choice of local address to RakNet.
            SocketDescriptor socketDescriptor = new SocketDescriptor(maxIncomingConnections <= 0 ? (ushort) 0 : Config.GameServerPort,
                                                                     isSingleplayer ? "127.0.0.1" : null);
            // The last argument is the number of socket descriptors passed, here the single one
            // above.
            StartupResult result = peer.Startup(startupConnections, socketDescriptor, 1);
            // On failure the constructor returns early. peer is still assigned, so Dispose still
            // destroys it.
            if (result != StartupResult.RAKNET_STARTED)
            {
                Error("RakNet: peer.Startup returned: {0}", result);
                return;
            }

            if (UseMasterServer)
            {
                // Attaching the plugin makes its ID_NAT_* result messages arrive through
                // peer.Receive, where Update dispatches them to the NAT handlers.
                natPunchClient = new NatPunchthroughClient();
                natDebugInterface = new NatDebugInterface();
                natPunchClient.SetDebugInterface(natDebugInterface);
                peer.AttachPlugin(natPunchClient);

                // This only starts the attempt. The outcome arrives later as a packet handled in
                // Update, and IsConnectedToMaster becomes true only then.
                ConnectToMaster();
            }
            // Set even when ConnectToMaster could not start an attempt; it reflects peer startup
            // alone.
            Initialized = true;
            if (maxPerConnectionOutgoingLimitInbitsPerSecond > 0)
            {
                // With 0 no limit is set here; SetPerConnectionOutgoingBandwidthLimit can change
                // it later.
                peer.SetPerConnectionOutgoingBandwidthLimit(maxPerConnectionOutgoingLimitInbitsPerSecond);
            }
        }

        /// <summary>
        /// Only for debugging purposes
        /// </summary>
        internal RakPeerInterface Peer
        {
            get { return peer; }
        }

        public string DefaultPlayerName
        {
            get { return defaultPlayerName; }
            set
            {
                defaultPlayerName = value;
            }
        }

        protected NatPunchthroughClient NatPunchClient
        {
            get {return natPunchClient;}
        }

        /// <summary>
        /// ConnectToMaster sets connecting. Acceptance moves the state to connected. Failure,
        /// disconnection or loss clears both flags, so the handlers here never leave both true.
        /// </summary>
        public bool IsConnectingToMaster { get; private set; }
        public bool IsConnectedToMaster { get; private set; }

        protected SystemAddress MasterServerSystemAddress
        {
            get { return masterServerSystemAddress; }
        }

        protected RakNetGUID MasterServerGuid
        {
            get { return masterServerGuid; }
        }

        /// <summary>
        /// Unassigned until the master accepts the connection, and reset to unassigned after a
        /// failed master attempt. Disconnection, connection loss and all master replies are
        /// recognised by comparing against masterServerGuid.
        /// </summary>
        private SystemAddress masterServerSystemAddress = RakNet.RakNet.UNASSIGNED_SYSTEM_ADDRESS;
        private RakNetGUID masterServerGuid = RakNet.RakNet.UNASSIGNED_RAKNET_GUID;

        //fields for the Network layer
        protected List<Player> allPlayers = new List<Player>();

        protected Player localPlayer;

        public Player LocalPlayer {get {return localPlayer;}}

        public List<Player> AllPlayers { get { return allPlayers; } }

        /// <summary>
        /// A linear search that returns the first player whose UniqueID matches. It returns null
        /// when the list is empty or nothing matches.
        /// </summary>
        public Player GetPlayer(UInt64 uniqueId)
        {
            foreach (Player p in allPlayers)
            {
                if (p.UniqueID == uniqueId)
                {
                    return p;
                }
            }

            return null;
        }

        /// <summary>
        /// The same search keyed on Owner; if several players share an owner, the first in list
        /// order is returned.
        /// </summary>
        public Player GetPlayer(OwnerEn owner)
        {
            for (int i = 0; i < allPlayers.Count; ++i)
            {
                if (allPlayers[i].Owner == owner)
                {
                    return allPlayers[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Runs only when Dispose was not called first, since Dispose suppresses finalization.
        /// </summary>
        ~RakNetNetwork()
        {
            Dispose();
        }

        /// <summary>
        /// Finalization is suppressed before teardown so the native peer is released only once. An
        /// override that skips base.Dispose must call DestroyAndNullPeer itself, or the peer stays
        /// alive.
        /// </summary>
        public virtual void Dispose()
        {
            GC.SuppressFinalize(this);

            DestroyAndNullPeer();
        }

        /// <summary>
        /// The null check makes a second call a no-op. The pointer check skips Shutdown when the
        /// native object is already gone. Otherwise Shutdown blocks up to 1000 ms to notify
        /// connected systems before the instance is destroyed and its wrapper disposed.
        /// </summary>
        protected void DestroyAndNullPeer()
        {
            if (peer == null)
            {
                return;
            }

            if (peer.swigCPtr.Handle != IntPtr.Zero)
            {
                peer.Shutdown(1000);
            }
            RakPeerInterface.DestroyInstance(peer);
            peer.Dispose();
            // Setting peer to null is what ends Update's receive loop and makes later calls here
            // return at once.
            peer = null;
        }

        /// <summary>
        /// A call while an attempt is pending or a connection is open fails the asserts and returns
        /// without a second Connect. The master is contacted without a password (null with length
        /// 0).
        /// </summary>
        public void ConnectToMaster()
        {
            Assert(!IsConnectingToMaster, "We already try to connect to the master server");
            Assert(!IsConnectedToMaster, "We're already connected to the master server");

            if (IsConnectingToMaster || IsConnectedToMaster)
                return;

            ConnectionAttemptResult result = peer.Connect(MasterServerHostname, MasterServerPort, null, 0);
            LogInfo("RakNetNetwork.ConnectToMaster({0}, {1}): peer.Connect returned: {2}", MasterServerHostname, MasterServerPort, result.ToString());
            Assert(result == ConnectionAttemptResult.CONNECTION_ATTEMPT_STARTED, "peer.Connect returned {0}", result);
            // When the attempt did not start, IsConnectingToMaster stays false, so a later call
            // can try again.
            if (result != ConnectionAttemptResult.CONNECTION_ATTEMPT_STARTED)
                return;

            // Looking up UNASSIGNED_SYSTEM_ADDRESS returns this peer's own GUID.
            LogInfo("RakNetNetwork.ConnectToMaster({0}, {1}): My IP / GUID: {2} / {3}", MasterServerHostname, MasterServerPort, peer.GetLocalIP(0), peer.GetGuidFromSystemAddress(RakNet.RakNet.UNASSIGNED_SYSTEM_ADDRESS));
            IsConnectingToMaster = true;
        }

        /// <summary>
        /// Appends 6 bytes: master server version, game id and game version. Each is a ushort in
        /// host byte order from BitConverter, so a little-endian host writes 04 00 02 00 03 00.
        /// </summary>
        protected void AddVersionHeader(BitStream bitStream)
        {
            {
                var bytes = BitConverter.GetBytes(MASTER_SERVER_VERSION);
                bitStream.Write(bytes, (uint)bytes.Length);
            }

            {
                var bytes = BitConverter.GetBytes(GAME_ID);
                bitStream.Write(bytes, (uint)bytes.Length);
            }

            {
                var bytes = BitConverter.GetBytes(GAME_VERSION);
                bitStream.Write(bytes, (uint)bytes.Length);
            }
        }

        //
        //  RakNet events
        //

        protected virtual void LogPacketData(Packet packet)
        {
            // Ids below ID_USER_PACKET_ENUM are named through RakNet's DefaultMessageIDTypes and
            // the rest through UserPackets. A byte that matches no member of either enum yields
            // its number as the name.
            string info;
            if (packet.data[0] < (byte)DefaultMessageIDTypes.ID_USER_PACKET_ENUM)
            {
                info = string.Empty + (DefaultMessageIDTypes) packet.data[0];
            }
            else
            {
                info = string.Empty + (UserPackets)packet.data[0];
            }
        }

        /// <summary>
        /// This and the other RakNet refusal handlers below pass a ConnectionFailedReason to
        /// OnMasterOrGameConnectionFailed. That method picks the master or game failure hook by
        /// sender address.
        /// </summary>
        private void OnAlreadyConnected(Packet packet)
        {
            LogPacketData(packet);
            OnMasterOrGameConnectionFailed(packet, ConnectionFailedReason.AlreadyConnected);
        }

        private void OnIncompatibleProtocolVersios(Packet packet)
        {
            LogPacketData(packet);
            OnMasterOrGameConnectionFailed(packet, ConnectionFailedReason.IncompatibleProtocolVersion);
        }

        /// <summary>
        /// The base handlers for notices about remote systems only log; subclasses override them to
        /// react.
        /// </summary>
        protected virtual void OnRemoteDisconnectionNotification(Packet packet)
        {
            LogPacketData(packet);

        }

        protected virtual void OnRemoteConnectionLost(Packet packet)
        {
            LogPacketData(packet);
        }

        protected virtual void OnRemoteNewIncommingConnection(Packet packet)
        {
            LogPacketData(packet);
        }

        private void OnConnectionBanned(Packet packet)
        {
            LogPacketData(packet);
            OnMasterOrGameConnectionFailed(packet, ConnectionFailedReason.Banned);
        }

        private void OnNoFreeIncomingConnections(Packet packet)
        {
            LogPacketData(packet);
            OnMasterOrGameConnectionFailed(packet, ConnectionFailedReason.NoFreeSlots);
        }

        private void OnInvalidPassword(Packet packet)
        {
            LogPacketData(packet);
            OnMasterOrGameConnectionFailed(packet, ConnectionFailedReason.WrongPassword);
        }

        

        /// <summary>
        /// Master acceptance is recognised by address, because masterServerGuid is still unassigned
        /// at this point and is learned here.
        /// </summary>
        private void OnConnectionRequestAccepted(Packet packet)
        {
            LogPacketData(packet);
            if (UseMasterServer && packet.systemAddress == new SystemAddress(MasterServerHostname, MasterServerPort))
            {   // We received a OnConnectionRequestAccepted from master server

                Assert(IsConnectingToMaster, "Received a OnConnectionRequestAccepted message from master server but we're not trying to connect to the master? {0} [{1}]", packet.systemAddress, packet.guid);
                Assert(!IsConnectedToMaster, "Received a OnConnectionRequestAccepted message from master server but we're already connected to the master? {0} [{1}]", packet.systemAddress, packet.guid);

                IsConnectingToMaster = false;
                IsConnectedToMaster = true;

                // New address and guid objects are built from the packet's values, because Update
                // deallocates the packet as soon as this handler returns.
                masterServerSystemAddress = new SystemAddress();
                masterServerSystemAddress.CopyData(packet.systemAddress);
                masterServerGuid = new RakNetGUID(packet.guid.g);

                OnMasterServerConnectionAccepted(packet.systemAddress, packet.guid.g);
            }
            else
            {
                // Other event receivers (e.g. RakNetServer) may handle this message
                AssertClientOnlyMessage(packet);

                // Each accepted game connection gets Config.NetworkTimeoutNormal as its timeout.
                peer.SetTimeoutTime(Config.NetworkTimeoutNormal, packet.systemAddress);

                OnGameConnectionAccepted(packet.systemAddress, packet.guid.g);
            }
        }

        private void OnConnectionAttemptFailed(Packet packet)
        {
            LogPacketData(packet);
            OnMasterOrGameConnectionFailed(packet, ConnectionFailedReason.CouldNotConnect);
        }

        /// <summary>
        /// Master traffic is matched by guid, which is assigned only after acceptance. Before that,
        /// every disconnection goes to OnGameDisconnected.
        /// </summary>
        private void OnDisconnectionNotification(Packet packet)
        {
            LogPacketData(packet);
            if (UseMasterServer && packet.guid.g == MasterServerGuid.g)
            {   // We received a OnDisconnectionNotification from master server

                Assert(!IsConnectingToMaster, "Received a DisconnectionNotification message from master server but we're currently trying to connect to the master? {0} [{1}]", packet.systemAddress, packet.guid);
                Assert(IsConnectedToMaster, "Received a DisconnectionNotification message from master server but we're not connected to the master? {0} [{1}]", packet.systemAddress, packet.guid);

                IsConnectingToMaster = false;
                IsConnectedToMaster = false;
                
                OnMasterServerDisconnected(packet.systemAddress, packet.guid.g);
            }
            else
            {
                OnGameDisconnected(packet.systemAddress, packet.guid.g);
            }
        }

        /// <summary>
        /// Routed the same way as OnDisconnectionNotification, but for a connection that dropped
        /// instead of being closed.
        /// </summary>
        private void OnConnectionLost(Packet packet)
        {
            LogPacketData(packet);
            if (UseMasterServer && packet.guid.g == MasterServerGuid.g)
            {   // We lost connection from master server

                Assert(!IsConnectingToMaster, "Received a ConnectionLost message from master server but we're currently trying to connect to the master? {0} [{1}]", packet.systemAddress, packet.guid);
                Assert(IsConnectedToMaster, "Received a ConnectionLost message from master server but we're not connected to the master? {0} [{1}]", packet.systemAddress, packet.guid);
                
                IsConnectingToMaster = false;
                IsConnectedToMaster = false;
                
                OnMasterServerDisconnected(packet.systemAddress, packet.guid.g);
            }
            else
            {
                OnGameDisconnected(packet.systemAddress, packet.guid.g);
            }
        }

        /// <summary>
        /// Only a listening peer should see new incoming connections, so on any other peer this
        /// fails the server-only check.
        /// </summary>
        protected virtual void OnNewIncomingConnection(Packet packet)
        {
            LogPacketData(packet);

            AssertServerOnlyMessage(packet);
        }

        private void OnUnknownPacketReceived(Packet packet)
        {
            LogPacketData(packet);
        }

        /// <summary>
        /// Logged and checked as server-only; nothing else is done with the ping here.
        /// </summary>
        private void OnUnconnectedPing(Packet packet)
        {
            LogPacketData(packet);

            AssertServerOnlyMessage(packet);
        }

        protected virtual void OnUnconnectedPong(Packet packet)
        {
            LogPacketData(packet);
            AssertClientOnlyMessage(packet);
        }

        protected virtual void OnNatPunchthroughSucceeded(Packet packet)
        {
            LogPacketData(packet);
        }

        private void OnNatTargetNotConnected(Packet packet)
        {
            LogPacketData(packet);
            // The data is copied into the BitStream, so it stays valid after the packet is
            // deallocated. The message ID byte is skipped, then the target GUID is read.
            BitStream bitStream = new BitStream(packet.data, packet.length, true);
            RakNetGUID guid = new RakNetGUID();
            bitStream.IgnoreBytes(1);
            bitStream.Read(guid);
            Warn("\tNat target not connected guid: " + guid.g);
            // The GUID passed on is the punch target read from the payload, while the address is
            // the packet's sender.
            OnGameConnectionFailed(packet.systemAddress, guid.g, ConnectionFailedReason.NAT_TargetNotConnected);
        }

        /// <summary>
        /// Same layout as OnNatTargetNotConnected: one id byte, then the target GUID. Only the
        /// reason passed on differs.
        /// </summary>
        private void OnNatTargetUnresponsive(Packet packet)
        {
            LogPacketData(packet);
            BitStream bitStream = new BitStream(packet.data, packet.length, true);
            RakNetGUID guid = new RakNetGUID();
            bitStream.IgnoreBytes(1);
            bitStream.Read(guid);
            Warn("\tNat target unresponsive guid: " + guid.g);
            OnGameConnectionFailed(packet.systemAddress, guid.g, ConnectionFailedReason.NAT_TargetUnresponsive);
        }

        private void OnNatConnectionToTargetLost(Packet packet)
        {
            LogPacketData(packet);
            BitStream bitStream = new BitStream(packet.data, packet.length, true);
            RakNetGUID guid = new RakNetGUID();
            bitStream.IgnoreBytes(1);
            bitStream.Read(guid);
            Warn("\tNat connection to target lost guid: " + guid.g);
            OnGameConnectionFailed(packet.systemAddress, guid.g, ConnectionFailedReason.NAT_ConnectionToTargetLost);
        }

        private void OnNatAlreadyInProgress(Packet packet)
        {
            LogPacketData(packet);
            BitStream bitStream = new BitStream(packet.data, packet.length, true);
            RakNetGUID guid = new RakNetGUID();
            bitStream.IgnoreBytes(1);
            bitStream.Read(guid);
            Warn("\tNat already in progress guid: " + guid.g);
            OnGameConnectionFailed(packet.systemAddress, guid.g, ConnectionFailedReason.NAT_AlreadyInProgress);
        }

        /// <summary>
        /// None of the five NAT handlers changes the master connection flags.
        /// </summary>
        private void OnNatPunchthroughFailed(Packet packet)
        {
            LogPacketData(packet);
            BitStream bitStream = new BitStream(packet.data, packet.length, true);
            RakNetGUID guid = new RakNetGUID();
            bitStream.IgnoreBytes(1);
            bitStream.Read(guid);
            Warn("\tNat punchthrough failed guid: " + guid.g);
            OnGameConnectionFailed(packet.systemAddress, guid.g, ConnectionFailedReason.NAT_PunchThroughFailed);
        }

        /// <summary>
        /// Reached for id ID_USER_PACKET_ENUM, which is the same byte as
        /// UserPackets.INetworkMessage.
        /// </summary>
        protected virtual void OnUserPacket(Packet packet)
        {
            LogPacketData(packet);
        }

        protected virtual void OnChangeName(Packet packet)
        {
            LogPacketData(packet);
        }

        protected virtual void OnLauncherId(Packet packet)
        {
            LogPacketData(packet);
        }
        
        /// <summary>
        /// The expected layout is 7 bytes: an id byte, then the master version, game id and game
        /// version as ushorts. For a payload of 05 00 02 00 07 00 on a little-endian host, the hook
        /// receives (5, 7); the game id at offset 3 is skipped.
        /// </summary>
        private void OnVersionMismatchPacket(Packet packet)
        {
            LogPacketData(packet);
            Assert(packet.data.Length == 1 + sizeof(UInt16) * 3, "VersionMismatch packet should be {0} bytes long!", 1 + sizeof(UInt16) * 3);

            // Any other length calls the hook with UInt16.MaxValue (65535) for both versions,
            // without reading the payload.
            if (packet.data.Length != 1 + sizeof(UInt16) * 3)
            {
                OnVersionMismatch(UInt16.MaxValue, UInt16.MaxValue);
                return;
            }

            UInt16 requiredMasterServerVersion = BitConverter.ToUInt16(packet.data, 1);
            UInt16 requiredGameVersion = BitConverter.ToUInt16(packet.data, 1 + sizeof(UInt16) * 2);
            
            OnVersionMismatch(requiredMasterServerVersion, requiredGameVersion);
        }

        protected virtual void OnVersionMismatch(UInt16 requiredMasterServerVersion, UInt16 requiredGameVersion)
        {
            LogInfo("RakNetNetwork.OnVersionMismatch({0}, {1})", requiredMasterServerVersion, requiredGameVersion);
        }
        
        /// <summary>
        /// Replies not from the master's guid are only logged. The session id is a 4-byte Int32
        /// right after the id byte. Here, as in GetHostOfSessionIdAnswer, logging happens after the
        /// hook runs.
        /// </summary>
        private void CreateSessionIdAnswer(Packet packet)
        {
            if (UseMasterServer && packet.guid.g == MasterServerGuid.g)
            {
                int id = BitConverter.ToInt32(packet.data, 1);
                OnCreateSessionIdAnswer(id);
            }
            LogPacketData(packet);
        }

        /// <summary>
        /// Layout: an id byte, an Int32 session id at offset 1 and a UInt64 game server GUID at
        /// offset 5, 13 bytes in all.
        /// </summary>
        private void GetHostOfSessionIdAnswer(Packet packet)
        {
            if (UseMasterServer && packet.guid.g == MasterServerGuid.g)
            {
                int sessionId = BitConverter.ToInt32(packet.data, 1);
                ulong gameServerGuid = BitConverter.ToUInt64(packet.data, 1 + sizeof(Int32));

                OnGetHostOfSessionIdAnswer(sessionId, gameServerGuid);
            }
            LogPacketData(packet);
        }
        
        protected virtual void OnCreateSessionIdAnswer(int id)
        {
            LogInfo("RakNetNetwork.OnCreateSessionIdAnswer({0})", id);
        }

        protected virtual void OnGetHostOfSessionIdAnswer(int sessionId, UInt64 gameServerGuid)
        {
            LogInfo("RakNetNetwork.OnGetHostOfSessionId({0}, {1})", sessionId, gameServerGuid);
        }

        /// <summary>
        /// The quickgame answers are acted on only when they come from the master's guid, and
        /// unlike most handlers they do not log the packet.
        /// </summary>
        private void QuickgameAnswerWaitingForPlayers(Packet packet)
        {
            if (UseMasterServer && packet.guid.g == MasterServerGuid.g)
            {
                OnWaitForQuickgamePlayers();
            }
        }

        private void QuickgameAnswerStartAsServer(Packet packet)
        {
            if (UseMasterServer && packet.guid.g == MasterServerGuid.g)
            {
                OnQuickgameStartAsServer();
            }
        }

        private void QuickgameAnswerWaitForServerReady(Packet packet)
        {
            if (UseMasterServer && packet.guid.g == MasterServerGuid.g)
            {
                OnWaitForServerReady();
            }
        }

        private void QuickgameAnswerStartAsClient(Packet packet)
        {
            if (UseMasterServer && packet.guid.g == MasterServerGuid.g)
            {
                // The GUID of the game server to join is a UInt64 at offset 1, so the packet must
                // hold at least 9 bytes.
                UInt64 gameServerGuid = BitConverter.ToUInt64(packet.data, 1);
                OnQuickgameStartAsClient(gameServerGuid);
            }
        }

        protected virtual void OnSomeoneWaitsForQuickgamePlayers()
        {
            LogInfo("RakNetNetwork.OnSomeoneWaitsForQuickgamePlayers()");
        }

        protected virtual void OnChatRecvMessage(Packet packet)
        {
            LogInfo("RakNetNetwork.OnChatRecvMessage()");
        }

        protected virtual void OnWaitForQuickgamePlayers()
        {
            LogInfo("RakNetNetwork.OnWaitForQuickgameStart()");
        }

        protected virtual void OnQuickgameStartAsServer()
        {
            LogInfo("RakNetNetwork.OnStartQuickgameAsServer()");
        }

        protected virtual void OnWaitForServerReady()
        {
            LogInfo("RakNetNetwork.OnWaitForServerReady()");
        }

        protected virtual void OnQuickgameStartAsClient(UInt64 guid)
        {
            LogInfo("RakNetNetwork.OnStartQuickgameAsClient({0})", guid);
        }

        /// <summary>
        /// Allocates a new array sized by PacketAccess.ReadDataSize and fills it, so the result
        /// belongs to the caller and outlives the packet.
        /// </summary>
        protected byte[] GetUserDataFromUserPacket_NonShared(Packet packet)
        {
            byte[] res = new byte[PacketAccess.ReadDataSize(packet)];
            PacketAccess.ReadData(packet, res, 0);
            return res;
        }

        /// <summary>
        /// Takes a slice from shared storage instead of allocating. The bytes start at the returned
        /// offset in the backing array, not at 0. The slice is disposable, and the two helpers
        /// below release it with using once the value is read.
        /// </summary>
        protected SharedArray<byte>.Slice GetUserDataFromUserPacket(Packet packet)
        {
            SharedArray<byte>.Slice res = storage.Get(PacketAccess.ReadDataSize(packet));
            byte[] resArray;
            int offset;
            res.GetBackingArray(out resArray, out offset);
            PacketAccess.ReadData(packet, resArray, offset);
            return res;
        }

        /// <summary>
        /// Decodes exactly data.Length bytes as UTF-8 from the slice offset; the string is built
        /// before the slice is released.
        /// </summary>
        protected string GetStringFromUserPacket(Packet packet)
        {
            using (SharedArray<byte>.Slice data = GetUserDataFromUserPacket(packet))
            {
                byte[] dataArray;
                int offset;
                data.GetBackingArray(out dataArray, out offset);

                return System.Text.Encoding.UTF8.GetString(dataArray, offset, data.Length);
            }
        }

        /// <summary>
        /// Reads the first 8 bytes of the user data as a UInt64 in host byte order.
        /// </summary>
        protected UInt64 GetUInt64FromUserPacket(Packet packet)
        {
            using (SharedArray<byte>.Slice data = GetUserDataFromUserPacket(packet))
            {
                byte[] dataArray;
                int offset;
                data.GetBackingArray(out dataArray, out offset);

                return BitConverter.ToUInt64(dataArray, offset);
            }
        }

        
        // Service our own RakNetNetwork instance and our potentually owned RakNetServer instance
        public virtual void Update()
        {
            // Each call drains every packet queued on the peer, not just one.
            Packet packet = null;
            // peer is checked again on each pass because an overridden handler may tear it down
            // through DestroyAndNullPeer, which ends the loop.
            while (peer != null && (packet = peer.Receive()) != null)
            {
                Assert(packet.data.Length == packet.length);

                // UserPackets ids share this byte space, so they are cast to DefaultMessageIDTypes
                // to fit in one switch. Ids with no case, such as CheckVersion,
                // QuickgameAnswerFailed or the Reserved entries, go to OnUnknownPacketReceived.
                DefaultMessageIDTypes messageType = (DefaultMessageIDTypes) packet.data[0];
                switch (messageType)
                {
                    case DefaultMessageIDTypes.ID_DISCONNECTION_NOTIFICATION:
                        OnDisconnectionNotification(packet);
                        break;
                    case DefaultMessageIDTypes.ID_ALREADY_CONNECTED:
                        OnAlreadyConnected(packet);
                        break;
                    case DefaultMessageIDTypes.ID_INCOMPATIBLE_PROTOCOL_VERSION:
                        OnIncompatibleProtocolVersios(packet);
                        break;
                    case DefaultMessageIDTypes.ID_REMOTE_DISCONNECTION_NOTIFICATION:
                        OnRemoteDisconnectionNotification(packet);
                        break;
                    case DefaultMessageIDTypes.ID_REMOTE_CONNECTION_LOST:
                        OnRemoteConnectionLost(packet);
                        break;
                    case DefaultMessageIDTypes.ID_REMOTE_NEW_INCOMING_CONNECTION:
                        OnRemoteNewIncommingConnection(packet);
                        break;
                    case DefaultMessageIDTypes.ID_CONNECTION_BANNED:
                        OnConnectionBanned(packet);
                        break;
                    case DefaultMessageIDTypes.ID_CONNECTION_ATTEMPT_FAILED:
                        OnConnectionAttemptFailed(packet);
                        break;
                    case DefaultMessageIDTypes.ID_NO_FREE_INCOMING_CONNECTIONS:
                        OnNoFreeIncomingConnections(packet);
                        break;
                    case DefaultMessageIDTypes.ID_INVALID_PASSWORD:
                        OnInvalidPassword(packet);
                        break;
                    case DefaultMessageIDTypes.ID_CONNECTION_LOST:
                        OnConnectionLost(packet);
                        break;
                    case DefaultMessageIDTypes.ID_CONNECTION_REQUEST_ACCEPTED:
                        OnConnectionRequestAccepted(packet);
                        break;
                    case DefaultMessageIDTypes.ID_NEW_INCOMING_CONNECTION:
                        OnNewIncomingConnection(packet);
                        break;
                    case DefaultMessageIDTypes.ID_UNCONNECTED_PONG:
                        OnUnconnectedPong(packet);
                        break;
                    case DefaultMessageIDTypes.ID_NAT_PUNCHTHROUGH_SUCCEEDED:
                        OnNatPunchthroughSucceeded(packet);
                        break;
                    case DefaultMessageIDTypes.ID_NAT_TARGET_NOT_CONNECTED:
                        OnNatTargetNotConnected(packet);
                        break;
                    case DefaultMessageIDTypes.ID_NAT_TARGET_UNRESPONSIVE:
                        OnNatTargetUnresponsive(packet);
                        break;
                    case DefaultMessageIDTypes.ID_NAT_CONNECTION_TO_TARGET_LOST:
                        OnNatConnectionToTargetLost(packet);
                        break;
                    case DefaultMessageIDTypes.ID_NAT_ALREADY_IN_PROGRESS:
                        OnNatAlreadyInProgress(packet);
                        break;
                    case DefaultMessageIDTypes.ID_NAT_PUNCHTHROUGH_FAILED:
                        OnNatPunchthroughFailed(packet);
                        break;
                    case DefaultMessageIDTypes.ID_USER_PACKET_ENUM: // own content, see UserPackets
                        OnUserPacket(packet);
                        break;
                    case (DefaultMessageIDTypes)UserPackets.ChangeName:
                        OnChangeName(packet);
                        break;
                    case (DefaultMessageIDTypes) UserPackets.LauncherId:
                        OnLauncherId(packet);
                        break;

                    case (DefaultMessageIDTypes)UserPackets.VersionMismatch:
                        OnVersionMismatchPacket(packet);
                        break;

                    case DefaultMessageIDTypes.ID_UNCONNECTED_PING:
                        OnUnconnectedPing(packet);
                        break;

                    case (DefaultMessageIDTypes) UserPackets.CreateSessionIdAnswer:
                        CreateSessionIdAnswer(packet);
                        break;
                    case (DefaultMessageIDTypes) UserPackets.GetHostOfSessionIdAnswer:
                        GetHostOfSessionIdAnswer(packet);
                        break;

                    case (DefaultMessageIDTypes) UserPackets.QuickgameAnswerWaitingForPlayers:
                        QuickgameAnswerWaitingForPlayers(packet);
                        break;
                    case (DefaultMessageIDTypes)UserPackets.QuickgameAnswerStartAsServer:
                        QuickgameAnswerStartAsServer(packet);
                        break;
                    case (DefaultMessageIDTypes) UserPackets.QuickgameAnswerWaitForServerReady:
                        QuickgameAnswerWaitForServerReady(packet);
                        break;
                    case (DefaultMessageIDTypes) UserPackets.QuickgameAnswerStartAsClient:
                        QuickgameAnswerStartAsClient(packet);
                        break;

                    // Unlike the other quickgame answers, this one is not checked against the
                    // master's guid, and the packet is not passed on.
                    case (DefaultMessageIDTypes)UserPackets.QuickgameSomeoneWaitsForPlayers:
                        OnSomeoneWaitsForQuickgamePlayers();
                        break;

                    case (DefaultMessageIDTypes) UserPackets.GlobalChatRecvMessage:
                        OnChatRecvMessage(packet);
                        break;

                    default:
                        OnUnknownPacketReceived(packet);
                        break;
                }

                // We're done with the packet
                if (peer != null)
                {
                    // Deallocation frees the packet's native memory, so no handler may keep the
                    // Packet or its data after returning. If a handler destroyed the peer, the
                    // packet is not deallocated here.
                    peer.DeallocatePacket(packet);
                }
            }
        }

        protected virtual void OnGoToHellYouFilthyPirate(bool kickToMainMenu)
        {
        }
        

        /// <summary>
        /// Routing is by address because a failed attempt leaves masterServerGuid unassigned. A
        /// master failure clears both flags and the stored address and guid, so ConnectToMaster can
        /// be called again.
        /// </summary>
        private void OnMasterOrGameConnectionFailed(Packet packet, ConnectionFailedReason reason)
        {
            if (UseMasterServer && packet.systemAddress == new SystemAddress(MasterServerHostname, MasterServerPort))
            {   // We failed to connect to the master server

                Assert(IsConnectingToMaster, "Received a ConnectionFailed message (reason: {0}) from master server but we're not trying to connect to the master? {1} [{2}]", reason.ToString(), packet.systemAddress, packet.guid);
                Assert(!IsConnectedToMaster, "Received a ConnectionFailed message (reason: {0}) from master server but we're already connected to the master? {1} [{2}]", reason.ToString(), packet.systemAddress, packet.guid);

                IsConnectingToMaster = false;
                IsConnectedToMaster = false;
                masterServerSystemAddress = RakNet.RakNet.UNASSIGNED_SYSTEM_ADDRESS;
                masterServerGuid = RakNet.RakNet.UNASSIGNED_RAKNET_GUID;
                OnMasterServerConnectionFailed(packet.systemAddress, packet.guid.g, reason);
            }
            else
            {
                AssertClientOnlyMessage(packet);

                OnGameConnectionFailed(packet.systemAddress, packet.guid.g, reason);
            }
        }

        /// <summary>
        /// Sends CheckVersion followed by the 6-byte header, 7 bytes in all. The message goes
        /// reliable, ordered and at high priority on channel 0 to the stored master address.
        /// </summary>
        protected virtual void OnMasterServerConnectionAccepted(SystemAddress systemAddress, UInt64 guid)
        {
            LogInfo("RakNetNetwork.OnMasterServerConnectionAccepted({0}, {1})", systemAddress, guid);

            BitStream bitStream = new BitStream();
            bitStream.Write((byte)UserPackets.CheckVersion);
            AddVersionHeader(bitStream);
            // The final false sends to that one address instead of broadcasting to every other
            // connection.
            peer.Send(bitStream, PacketPriority.HIGH_PRIORITY, PacketReliability.RELIABLE_ORDERED, (char)0, (AddressOrGUID)MasterServerSystemAddress, false);
        }

        /// <summary>
        /// The routing handlers above call these master and game hooks. The base versions only log,
        /// using Error for the two failure hooks.
        /// </summary>
        protected virtual void OnMasterServerConnectionFailed(SystemAddress systemAddress, UInt64 guid, ConnectionFailedReason reason)
        {
            Error("RakNetNetwork.OnMasterServerConnectionFailed({0}, {1}, reason: {2})", systemAddress, guid, reason);
        }

        protected virtual void OnMasterServerDisconnected(SystemAddress systemAddress, UInt64 guid)
        {
            LogInfo("RakNetNetwork.OnMasterServerDisconnected({0}, {1})", systemAddress, guid);
        }

        protected virtual void OnGameConnectionAccepted(SystemAddress systemAddress, UInt64 guid)
        {
            LogInfo("RakNetNetwork.OnGameConnectionAccepted({0}, {1})", systemAddress, guid);
        }

        protected virtual void OnGameConnectionFailed(SystemAddress systemAddress, UInt64 guid, ConnectionFailedReason reason)
        {
            Error("RakNetNetwork.OnGameConnectionFailed({0}, {1}, reason: {2})", systemAddress, guid, reason);
        }

        protected virtual void OnGameDisconnected(SystemAddress systemAddress, UInt64 guid)
        {
            LogInfo("RakNetNetwork.OnGameDisconnected({0}, {1})", systemAddress, guid);
        }

        /// <summary>
        /// Forwards to the peer; after Dispose it fails the assert and returns.
        /// </summary>
        public void SetPerConnectionOutgoingBandwidthLimit(uint maxBitsPerSecond)
        {
            Assert(peer != null);
            if (peer == null)
                return;

            peer.SetPerConnectionOutgoingBandwidthLimit(maxBitsPerSecond);
        }

        /// <summary>
        /// Forwards to RakNet's network simulator, which adds packet loss and extra latency to this
        /// peer's traffic; it has the same null guard as above.
        /// </summary>
        public void ApplyNetworkSimulator(float packetLoss, ushort minExtraPing, ushort extraPingVariance)
        {
            Assert(peer != null);
            if (peer == null)
                return;

            peer.ApplyNetworkSimulator(packetLoss, minExtraPing, extraPingVariance);
        }

        

        /// <summary>
        /// Forwards the format string and arguments to NetworkInfo with null as its first argument.
        /// </summary>
        protected void LogInfo(string message, params object[] parameters)
        {
            NetworkInfo(null, message, parameters);
        }

        /// <summary>
        /// Checks the runtime type: only a RakNetServer instance, or an instance of a subclass of
        /// it, passes.
        /// </summary>
        protected void AssertServerOnlyMessage(Packet packet)
        {
            Assert(this is RakNetServer, "Client received a server only message of type [{0}] {1}; length: {2}; sender address / guid: {3} / {4}", packet.data[0], (DefaultMessageIDTypes)packet.data[0], packet.length, packet.systemAddress, packet.guid);
        }

        /// <summary>
        /// The mirror of AssertServerOnlyMessage for RakNetClient; a peer that is neither type
        /// fails both checks.
        /// </summary>
        protected void AssertClientOnlyMessage(Packet packet)
        {
            Assert(this is RakNetClient, "server received a client only message of type [{0}] {1}; length: {2}; sender address / guid: {3} / {4}", packet.data[0], (DefaultMessageIDTypes)packet.data[0], packet.length, packet.systemAddress, packet.guid);
        }
    }
}
