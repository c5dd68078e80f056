/*
 * Runs the server side of the RakNet network. When a client connects, it gets a message queue in
 * connectedClients, keyed by its GUID, and a RakNetPlayer in allPlayers. Incoming user packets are
 * queued per client until the player's serverRecv drains them through Receive. Outgoing messages
 * go through Send, which adds a UserPacket type byte in front. A session id is advertised in the
 * offline ping reply; with a master server, that id or a quickgame ready notice follows the
 * master's acceptance. In singleplayer with an embedded server, Update pulls messages from an
 * in-process queue into a SinglePlayer instead of the network. allPlayers is never changed in
 * place here: a copy is edited and swapped in after a memory barrier.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;

namespace Seltalia.Shared
{
    public abstract class RakNetServer : RakNetNetwork
    {
        /// <summary>
        /// Startup slots and the incoming-connection limit are passed to the base;
        /// SetIncomingConnectionLimit can change the incoming limit later.
        /// </summary>
        private const ushort STARTUP_CONNECTIONS = 32;
        private const ushort MAX_INCOMING_CONNECTIONS = 32;

        private SinglePlayer singlePlayer;

        /// <summary>
        /// Maps a client's raw GUID value to the payloads that OnUserPacket has received and
        /// Receive has not yet handed out. Receive, AddClient, RemoveClient, OnUserPacket and
        /// SetTimeout lock on the dictionary itself.
        /// </summary>
        private Dictionary<ulong, Queue<byte[]>> connectedClients = new Dictionary<ulong, Queue<byte[]>>();

        public RakNetServer(bool useMasterServer, bool isQuickgame, bool singleplayer, uint maxPerConnectionOutgoingLimitInbitsPerSecond)
            : base(useMasterServer, isQuickgame, singleplayer, STARTUP_CONNECTIONS, MAX_INCOMING_CONNECTIONS, maxPerConnectionOutgoingLimitInbitsPerSecond)
        {
            // Without a master server, nothing else will supply an id, so one is set right away.
            if (!UseMasterServer)
            { // Few more steps to get our sessionId from the master server, so don't set here
                // Passing 0 makes SetSessionId pick a random id.
                SetSessionId(0);
            }
        }

        /// <summary>
        /// Disposes every player, then empties the list and publishes it again before the base
        /// tears down the network.
        /// </summary>
        public override void Dispose()
        {
            var tempAllPlayers = allPlayers;
            foreach (var player in tempAllPlayers)
            {
                player.Dispose();
            }
            tempAllPlayers.Clear();
            // Keeps the clear ordered before allPlayers is reassigned, matching the copy-and-swap
            // pattern used elsewhere.
            Thread.MemoryBarrier();
            allPlayers = tempAllPlayers;

            base.Dispose();
        }

        #region sessionId
        public int SessionId { get; private set; }
        #endregion

        #region client management
        public int ConnectedClientsCount
        {
            get { lock (connectedClients) { return connectedClients.Count; } }
        }

        /// <summary>
        /// Hands out at most one queued message per call, oldest first, so callers loop until null.
        /// Null also means the GUID is unknown.
        /// </summary>
        public byte[] Receive(RakNet.RakNetGUID client)
        {
            byte[] ret = null;

            lock (connectedClients)
            {
                if (connectedClients.ContainsKey(client.g))
                {
                    Queue<byte[]> q = connectedClients[client.g];

                    if (q.Count > 0)
                        ret = q.Dequeue();
                }
            }

            return ret;
        }

        public void Send(RakNet.RakNetGUID client, byte[] msg, RakNet.PacketPriority priority, RakNet.PacketReliability reliability, byte channel) // Call when the user sets dirty vars in the SyncVarClass
        {
            // RakNet offers 32 ordering channels, 0 to 31.
            LoggingBase<int>.Assert((channel < 32), "Sorry, we only have 32 channels available :-(");

            RakNet.BitStream bitStream = new RakNet.BitStream();

            // The leading type byte lets the receiver route this as a user packet; a 10-byte msg
            // goes out as 11 bytes.
            bitStream.Write((byte)UserPackets.UserPacket);
            bitStream.Write(msg, (uint)msg.Length);

            // Broadcast is false, so only the given client receives it. RakNet returns 0 when the
            // send could not be queued.
            uint ret = peer.Send(bitStream, priority, reliability, (char)channel, client, false);
            LoggingBase<int>.Assert(ret != 0, "peer.Send() returned: {0}", ret);
        }

        /// <summary>
        /// Loops over the list reference read once at the start, so a concurrent swap of allPlayers
        /// does not affect this loop. Every message uses medium priority, reliable ordered, channel
        /// 0.
        /// </summary>
        protected void SendBroadcast(byte[] msg)
        {
            var tempAllPlayer = allPlayers;
            foreach (var player in tempAllPlayer)
            {
                player.serverSend(msg, RakNet.PacketPriority.MEDIUM_PRIORITY, RakNet.PacketReliability.RELIABLE_ORDERED, 0);
            }
        }

        /// <summary>
        /// A GUID that is already known is ignored. The lock covers only the dictionary; the player
        /// list is rebuilt outside it.
        /// </summary>
        private void AddClient(ulong guid)
        {
            lock (connectedClients)
            {
                LoggingBase<int>.Assert(!connectedClients.ContainsKey(guid), "We should add a client we're already connected to!?");

                if (connectedClients.ContainsKey(guid))
                {
                    return;
                }

                connectedClients.Add(guid, new Queue<byte[]>());
            }

            var player = new RakNetPlayer(this, guid);
            var tempAllPlayers = new List<Player>(allPlayers);
            // Only the first player in an empty list becomes host; later players do not take over
            // hosting here.
            if(tempAllPlayers.Count == 0)   // First user will host the game
                player.IsHostingPlayer = true;
            // The index equals the player count before adding: with two players present, the
            // newcomer gets 2.
            player.ColorIndex = tempAllPlayers.Count; // no -1 because color index 0 is for teamless player
            tempAllPlayers.Add(player);
            // Makes sure the fully built copy is written before other threads can see the new
            // reference.
            Thread.MemoryBarrier();
            allPlayers = tempAllPlayers;

            OnClientConnected(player);
        }

        /// <summary>
        /// An unknown GUID is ignored. Messages still queued for the client are dropped along with
        /// its queue.
        /// </summary>
        private void RemoveClient(ulong guid)
        {
            lock (connectedClients)
            {
                LoggingBase<int>.Assert(connectedClients.ContainsKey(guid), "We should remove a client we're not connected to!?");

                if (!connectedClients.ContainsKey(guid))
                {
                    return;
                }

                connectedClients[guid].Clear();
                connectedClients.Remove(guid);
            }

            var player = GetPlayer(guid);
            var tempAllPlayers = new List<Player>(allPlayers);
            tempAllPlayers.Remove(player);
            Thread.MemoryBarrier();
            allPlayers = tempAllPlayers;

            OnClientDisconnected(player);
        }

        /// <summary>
        /// Shortens this client's timeout to 2000 ms, then closes the link with a disconnection
        /// notice. No lists are touched here; RemoveClient runs later from OnGameDisconnected.
        /// </summary>
        public void DisconnectClient(RakNetPlayer player) // Server only
        {
            var serverAddrSysGuid = peer.GetSystemAddressFromGuid(player.guid);
            peer.SetTimeoutTime(2000, serverAddrSysGuid);
            peer.CloseConnection(player.guid, true);
        }
        #endregion

        // Public methods for register this server to the MasterServer
        public void SetIncomingConnectionLimit(ushort numberOfClients)
        {
            peer.SetMaximumIncomingConnections(numberOfClients);
        }

        /// <summary>
        /// Only clients connected at the time of the call get the new timeout.
        /// </summary>
        public override void SetTimeout(uint timeoutMs)
        {
            lock (connectedClients)
            {
                foreach (ulong client in connectedClients.Keys)
                {
                    peer.SetTimeoutTime(timeoutMs, peer.GetSystemAddressFromGuid(new RakNet.RakNetGUID(client)));
                }
            }
        }

        #region Override RakNetNetwork
        /// <summary>
        /// Once the master accepts us, a quickgame server reports it is ready; other servers ask
        /// for a session id, which arrives in OnCreateSessionIdAnswer.
        /// </summary>
        protected override void OnMasterServerConnectionAccepted(RakNet.SystemAddress systemAddress, ulong guid)
        {
            base.OnMasterServerConnectionAccepted(systemAddress, guid);

            if (this.IsQuickgame)
            {
                QuickgameServerReady();
            }
            else
            {
                CreateSessionId();
            }
        }

        /// <summary>
        /// The payload is taken out of the packet before the lock. Packets from a GUID with no
        /// queue are dropped.
        /// </summary>
        protected override sealed void OnUserPacket(RakNet.Packet packet)
        {
            base.OnUserPacket(packet);
            byte[] msg = GetUserDataFromUserPacket_NonShared(packet);
            lock (connectedClients)
            {
                LoggingBase<int>.Assert(connectedClients.ContainsKey(packet.guid.g), "We got an user packet from a client that isn't in our connectedClients list!?");

                if (!connectedClients.ContainsKey(packet.guid.g))
                {
                    return;
                }

                Queue<byte[]> q = connectedClients[packet.guid.g];
                q.Enqueue(msg);
            }
        }

        /// <summary>
        /// On the server, the RakNetPlayer.Name setter sends nothing because it only does so for a
        /// RakNetClient, so the name is not echoed back.
        /// </summary>
        protected override sealed void OnChangeName(RakNet.Packet packet)
        {
            base.OnChangeName(packet);

            LoggingBase<int>.Assert(connectedClients.ContainsKey(packet.guid.g), "We got a change name packet from a client who isn't connected to us!?");

            if (!connectedClients.ContainsKey(packet.guid.g))
            {
                return;
            }

            Player player = GetPlayer(packet.guid.g);
            LoggingBase<int>.Assert(player != null, "OnChangeName message for an unknown player [{0}]", packet.guid.g);

            if (player != null)
            {
                player.Name = GetStringFromUserPacket(packet);
                OnClientChangedName(player);
            }
        }

        /// <summary>
        /// Reads a 64-bit launcher id from the packet. As with names, the server-side setter sends
        /// nothing back.
        /// </summary>
        protected override sealed void OnLauncherId(RakNet.Packet packet)
        {
            base.OnLauncherId(packet);

            LoggingBase<int>.Assert(connectedClients.ContainsKey(packet.guid.g), "We got a launcher id packet from a client who isn't connected to us!?");

            if (!connectedClients.ContainsKey(packet.guid.g))
            {
                return;
            }

            Player player = GetPlayer(packet.guid.g);
            LoggingBase<int>.Assert(player != null, "OnLauncherId message for an unknown player [{0}]", packet.guid.g);

            if (player != null)
            {
                player.LauncherId = GetUInt64FromUserPacket(packet);
                OnClientLauncherIdChanged(player);
            }
        }

        protected override sealed void OnNewIncomingConnection(RakNet.Packet packet)
        {
            base.OnNewIncomingConnection(packet);

            this.AddClient(packet.guid.g);
        }

        protected override void OnGameDisconnected(RakNet.SystemAddress systemAddress, ulong guid)
        {
            base.OnGameDisconnected(systemAddress, guid);

            this.RemoveClient(guid);
        }
        #endregion

        #region Abstract methods

        /// <summary>
        /// These virtual hooks only log by default; subclasses override them to react to client
        /// events.
        /// </summary>
        protected virtual void OnClientConnected(Player player)
        {
            LoggingBase<int>.NetworkInfo(0, "Client connected: {0} [{1}]", player.Name, player.UniqueID);
        }

        protected virtual void OnClientDisconnected(Player player)
        {
            LoggingBase<int>.NetworkInfo(0, "Client disconnected: {0} [{1}]", player.Name, player.UniqueID);
        }

        protected virtual void OnClientChangedName(Player player)
        {
            LoggingBase<int>.NetworkInfo(0, "Client changed name: {0} [{1}] (launcherId: {2})", player.Name, player.UniqueID, player.LauncherId);
        }

        protected virtual void OnClientLauncherIdChanged(Player player)
        {
            LoggingBase<int>.NetworkInfo(0, "Client changed launcherId: {0} (name: {1} [{2}])", player.LauncherId, player.Name, player.UniqueID);
        }
        #endregion

        #region sessionId
        /// <summary>
        /// A 0 id is replaced by RandomUtil.Next(10000, 99999). The offline ping reply then holds
        /// the version header and the id's 4 BitConverter bytes, so pinging clients can read both
        /// without connecting.
        /// </summary>
        public void SetSessionId(int id)
        {
            if (id == 0)
            {
                id = RandomUtil.Next(10000, 99999);
            }
            LogInfo("Setting SessionId to: {0}", id);

            SessionId = id;

            byte[] b = BitConverter.GetBytes(id);

            RakNet.BitStream bitStream = new RakNet.BitStream();
            AddVersionHeader(bitStream);
            bitStream.Write(b, (uint)b.Length);

            byte[] data = bitStream.GetData();
            // Passes the byte count actually written, so only the header and id are sent, not the
            // whole buffer.
            peer.SetOfflinePingResponse(data, bitStream.GetNumberOfBytesUsed());
        }

        protected override void OnCreateSessionIdAnswer(int id)
        {
            base.OnCreateSessionIdAnswer(id);

            SetSessionId(id);
        }

        /// <summary>
        /// Returns quietly when no master connection exists. The request puts the message id before
        /// the version header; the answer comes through OnCreateSessionIdAnswer.
        /// </summary>
        public void CreateSessionId()
        {
            LoggingBase<int>.Assert(IsConnectedToMaster);

            if (!IsConnectedToMaster)
            {
                return;
            }

            RakNet.BitStream bitStream = new RakNet.BitStream();
            bitStream.Write((byte)RakNetNetwork.MasterServerPackets.RequestCreateSessionId);
            AddVersionHeader(bitStream);
            peer.Send(bitStream, RakNet.PacketPriority.HIGH_PRIORITY, RakNet.PacketReliability.RELIABLE_ORDERED, '\0', MasterServerSystemAddress, false);
        }
        #endregion

        #region quickgame
        /// <summary>
        /// Same layout as CreateSessionId: message id, then version header, sent to the master
        /// reliably on channel 0.
        /// </summary>
        public void QuickgameServerReady()
        {
            LoggingBase<int>.Assert(IsConnectedToMaster, "We have to be connected to the MasterServer for QuickgameServerReady to work...");

            if (!IsConnectedToMaster)
            {
                return;
            }

            RakNet.BitStream bitStream = new RakNet.BitStream();
            bitStream.Write((byte)RakNetNetwork.MasterServerPackets.QuickgameServerReady);
            AddVersionHeader(bitStream);
            peer.Send(bitStream, RakNet.PacketPriority.HIGH_PRIORITY, RakNet.PacketReliability.RELIABLE_ORDERED, '\0', MasterServerSystemAddress, false);
        }
        #endregion

        #region singleplayer trigger
        private static int RecvFromClient(Byte[] buffer, int len) { return EmbeddedMessageQueue.ToServer.Recv(buffer, len); }

        /// <summary>
        /// A negative result means the buffer was too small, and its size is the length needed. For
        /// example, -300 grows the buffer to 300 bytes, and the message is fetched once more.
        /// </summary>
        private int FetchSinglePlayerData()
        {
            int fetchedBytes = RecvFromClient(EmbeddedBuffer, EmbeddedBuffer.Length);
            if (fetchedBytes < 0)
            {
                EmbeddedBuffer = new Byte[-fetchedBytes];
                fetchedBytes = RecvFromClient(EmbeddedBuffer, EmbeddedBuffer.Length);
            }
            return fetchedBytes;
        }

        /// <summary>
        /// The SinglePlayer is created once, on the first Update with embedded singleplayer active,
        /// and marked as host.
        /// </summary>
        public override void Update()
        {
            base.Update();

            if (singlePlayer == null && Config.ConfigEmbeddedServer && IsSingleplayer)
            {
                singlePlayer = new SinglePlayer(this);
                singlePlayer.IsHostingPlayer = true;
                var newAllPlayers = new List<Player>(allPlayers);
                newAllPlayers.Add(singlePlayer);
                allPlayers.Add(singlePlayer);
                Thread.MemoryBarrier();
                allPlayers = newAllPlayers;

                OnClientConnected(singlePlayer);
            }

            // --- Fetch data muhahaha!
            if (Config.ConfigEmbeddedServer && IsSingleplayer)
            {
                int fetchedBytes = 0;
                // Drains every waiting message in one Update and stops when a fetch returns 0 or
                // less.
                while ((fetchedBytes = FetchSinglePlayerData()) > 0)
                {
                    // The first byte is the packet type, matching the layout that Send writes.
                    RakNetNetwork.UserPackets userPacket = (RakNetNetwork.UserPackets)EmbeddedBuffer[0];
                    switch (userPacket)
                    {
                        case RakNetNetwork.UserPackets.UserPacket:
                            {
                                // Drops the type byte; a 1-byte message yields an empty payload.
                                byte[] userData = new byte[fetchedBytes - 1]; // -1 so that we strip the userpacket id at the beginning of msg
                                Array.Copy(EmbeddedBuffer, 1, userData, 0, userData.Length);
                                singlePlayer.AddDataToQueue(userData);
                            }
                            break;
                        case RakNetNetwork.UserPackets.ChangeName:
                            {
                                // The rest of the message is the UTF-8 name. Other packet types,
                                // such as SetLauncherId, are ignored on this path.
                                singlePlayer.Name = System.Text.Encoding.UTF8.GetString(EmbeddedBuffer, 1, fetchedBytes - 1);
                                OnClientChangedName(singlePlayer);
                            }
                            break;
                    }
                }
            }
        }
        #endregion
    }
}
