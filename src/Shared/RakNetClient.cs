namespace Seltalia.Shared
{
	using System;
	using System.Runtime.InteropServices;
	using System.Collections.Generic;
	using RakNet;
	using Seltalia;
	
	
	/// <summary>
	/// This is the client-side RakNet implementation. This class will initialize RakNet on
	/// startup, the constructor has some flags which influence the behaviour.
	/// </summary>
    public abstract class RakNetClient : RakNetNetwork
    {
        #region Constants

		/// <summary>
		/// Number of connections passed to the base class at startup.
		/// </summary>
		private const UInt16 STARTUP_CONNECTIONS = 32;

        #endregion

        #region Members

		public Boolean HandleGameLogicRPCs;
		public Boolean IsConnectingToGameServer { get; private set; }
		public Boolean IsConnectedToGameServer { get; private set; }
		public Int32 IsConnectingToSessionId { get; private set; }
		public Boolean IsWaitingForQuickgamePlayers { get; private set; }
		public SystemAddress GameServerSystemAddress { get; private set; }
		private RakNetGUID gameServerGUID;
		private Boolean clientStartedDisconnectGame;
		
		public UInt64 GameServerGUID {
			get {
				return gameServerGUID.g;
			}
		}

		private static void SendToServer(Byte[] data, Int32 len) { EmbeddedMessageQueue.ToServer.Send(data, len); }

		private static Int32 RecvFromServer(Byte[] buffer, Int32 len) { return EmbeddedMessageQueue.ToClient.Recv(buffer, len); }

		public Int64 recvCounter;
		public Int64 recvBytes;

		private readonly Queue<SharedArray<Byte>.Slice> receiveQueue = new Queue<SharedArray<Byte>.Slice>();

        #endregion

		#region Constructor

        /// <summary>
        /// Standard ctor for the client instance
        /// </summary>
        /// <param name="useMasterServer">If true, the network will start communication with the master server</param>
        /// <param name="isQuickgame">
        /// If true, the network will join the quickgame queue after it successfully connectedd to the master server
        /// </param>
        /// <param name="isSingleplayer">If true, the network will only be initialized with 1 connection</param>
		/// <param name="maxPerConnectionOutgoingLimitInbitsPerSecond">
		/// This limits the DATA going out for each single connection. If this limit is exceeded, the data is split up into multiple packets
		/// If you don't install the PacketLogger, pass 0 here (zero) so it doesn't use bandwith for this feature.
		/// </param>
		public RakNetClient(Boolean useMasterServer, Boolean isQuickgame, Boolean isSingleplayer, UInt32 maxPerConnectionOutgoingLimitInbitsPerSecond)
            : base(useMasterServer, isQuickgame, isSingleplayer, STARTUP_CONNECTIONS, 0, maxPerConnectionOutgoingLimitInbitsPerSecond)
		{
		}

		public override void Dispose()
        {
			// The local player is disposed only while connected to a game server.
			if (IsConnectedToGameServer && localPlayer != null)
            {
		        localPlayer.Dispose();
				localPlayer = null;		        
		    }
		    
      		base.Dispose();
		}
		
		#endregion

        #region Public Methods

		public override void SetTimeout(UInt32 timeoutMs) {
			LoggingBase<Int32>.Assert(IsConnectedToGameServer);
			// The embedded single-player server has no RakNet connection, so there is no peer
			// timeout to set.
			if (IsConnectedToGameServer && !(IsSingleplayer && Config.ConfigEmbeddedServer)) {
				peer.SetTimeoutTime(timeoutMs, GameServerSystemAddress);
			}
		}

        /// <summary>
        /// This method joins the quickgame queue on the master server. If the master server can find
        /// the required amount of players, it will notify all clients that are waiting that the session
        /// is ready. Clients can now call ConnectToGame() to join the game session.
        /// </summary>
        private void StartQuickgame()
        {
			LoggingBase<Int32>.Assert(IsConnectedToGameServer == false, "We're already connected to a game server.");
			LoggingBase<Int32>.Assert(IsConnectedToMaster, "We have to be connected to the MasterServer for StartQuickgame to work...");

			if (IsConnectedToGameServer || !IsConnectedToMaster) {
				return;
			}

            BitStream stream = new BitStream();
            
            // Write Header to stream
            stream.Write((Byte)Seltalia.Shared.RakNetNetwork.UserPackets.MASTER_START_QUICKGAME);

            // Write client version to stream
            this.AddVersionHeader(stream);
            
            SystemAddress destination = this.MasterServerSystemAddress;
            
            // And send the packet
            this.peer.Send(stream, PacketPriority.HIGH_PRIORITY, PacketReliability.RELIABLE_ORDERED, '\0', destination, false);
            
            // That should be all you have to do. The Server will broadcast UnconnectedPings until we're 
            // connected to the game server.
        }

        /// <summary>
        /// This is the counterpart of StartQuickgame.
        /// </summary>
        public void StopQuickgame() {
            LoggingBase<Int32>.Assert(IsConnectedToGameServer == false, "We're already connected to a game server.");
            LoggingBase<Int32>.Assert(IsConnectedToMaster, "We have to be connected to the MasterServer for StopQuickgame to work...");

			if (IsConnectedToGameServer || !IsConnectedToMaster) {
				return;
			}

            BitStream stream = new BitStream();
            
            // Write Header to stream
            stream.Write((Byte)Seltalia.Shared.RakNetNetwork.UserPackets.MASTER_STOP_QUICKGAME);

            // Write client version to stream
            this.AddVersionHeader(stream);
            
            SystemAddress destination = this.MasterServerSystemAddress;
            
            // And send the packet
            this.peer.Send(stream, PacketPriority.HIGH_PRIORITY, PacketReliability.RELIABLE_ORDERED, '\0', destination, false);
        }

        /// <summary>
        /// This method should be called by connected server instances, the master server
        /// will inform all clients about the game server session to connect to. This is the same
        /// as ConnectToGame(sessionId) without the hostname / port, which are unknown to the server
        /// because it's located inside a LAN.
        /// </summary>
        /// <param name="sessionId">The session-ID passed down by the master servet to the client</param>
        public void QuickgameServerIsReady(Int32 sessionId) {
            LoggingBase<Int32>.Assert(IsConnectedToGameServer, "We cannot know that the game server is ready if we're not connected to it!");
            LoggingBase<Int32>.Assert(IsConnectedToMaster, "We have to be connected to the MasterServer for StopQuickgame to work.");
            LoggingBase<Int32>.Assert(IsWaitingForQuickgamePlayers, "You may only call QuickGameServerIsReady() when you're in quickgame state.");

			if (!IsConnectedToGameServer || !IsConnectedToMaster || !IsWaitingForQuickgamePlayers) {
				return;
			}

            BitStream stream = new BitStream();	

            // Write header to stream
            stream.Write((Byte)Seltalia.Shared.RakNetNetwork.UserPackets.GAMESERVER_READY);
            
            // Write client version to stream
            this.AddVersionHeader(stream);

            Byte[] sessionIdBuffer = BitConverter.GetBytes(sessionId);
            stream.Write(sessionIdBuffer, (UInt32) sessionIdBuffer.Length);
                        
            SystemAddress destination = this.MasterServerSystemAddress;
            
            // And send the packet
            this.peer.Send(stream, PacketPriority.HIGH_PRIORITY, PacketReliability.RELIABLE_ORDERED, '\0', destination, false);
        }

        /// <summary>
        /// This method can be called by a client instance if the connection to the master server succeded.
        /// The master server does a lookup of all session IDs it knows and answers with the
        /// address of the game server. The network instance will then connect to that game server.
        /// </summary>
        /// <param name="sessionId">
        /// The ID of the session the connect to. Session information is
        /// sent by a game-server after it started by calling GameServerIsReady(sessionId).
        /// </param>
        public void ConnectToSessionId(Int32 sessionId) {
			LoggingBase<Int32>.Assert(IsConnectedToGameServer == false, "We're already connected to a game server.");

			if (IsConnectedToGameServer) {
				return;
			}

            // A non-zero value marks a pending session lookup; it is reset to 0 once a pong or a
            // host answer for this id arrives.
            IsConnectingToSessionId = sessionId;

            // If we're here, we have announced to be a client and successfully asked the
            // master server (or are asking it right right now by OnMasterServerConnectionAccepted() )
            // to give us the host of the session-ID
            
			// This will already produce the packet for purposes like NAT punchthrough support, but the packet won't ever reach a recipient
            this.peer.Ping("255.255.255.255", Config.GameServerPort, false);
            
            // Without a master connection the session id stays stored, and
            // OnMasterServerConnectionAccepted requests the host once the master accepts us.
            if (IsConnectedToMaster == false) {
                return;
            }
            
            // Now ask the master server...
            this.GetHostOfSessionId(sessionId);
            
            // OnGetHostOfSessionIdAnswer will now start the connection to the game server. We're ready.
        }

        /// <summary>
        /// This method will initialize the client/server connection to the game server.
        /// It does not consider Hostname/Port, instances that use this method will use NAT punchthrough
        /// if needed.
        /// </summary>
        public void ConnectToGame() {
			this.ConnectToGame(Config.Localhost, Config.GameServerPort);
		}
		
		/// <summary>
		/// This method will initialize the connection from this client instance to a server instance
		/// running at the parameterized hostname/port combination.
		/// </summary>
		/// <param name="hostname">Hostname of the server instance to connect to as an IP address</param>
		/// <param name="port">Port of the server instance to connect to.</param>
		public void ConnectToGame(String hostname, UInt16 port) {
			LoggingBase<Int32>.Assert(IsConnectingToGameServer == false, "We already try to connect to a game server.");
			LoggingBase<Int32>.Assert(IsConnectedToGameServer == false, "We're already connected to a game server.");

			if (IsConnectingToGameServer || IsConnectedToGameServer) {
				return;
			}

            // In embedded single-player mode no RakNet connection is made and the hostname and
            // port are only logged.
            if (Config.ConfigEmbeddedServer && IsSingleplayer) {
				this.LogInfo("RakNetClient.ConnectToGame({0}, {1}): use EmbeddedServer...", new Object[] { hostname, port });
				this.IsConnectingToGameServer = true;
				
				return;
			}
			
            // The last two arguments are RakNet's connection attempt count (40) and the delay
            // between attempts in milliseconds (500).
            ConnectionAttemptResult connectionAttemptResult = this.peer.Connect(hostname, port, null, 0, null, 0, 40, 500);
            LogInfo("RakNetClient.ConnectToGame({0}, {1}): peer.Connect returned: {2}", new Object[] {
                hostname, 
                port,
                connectionAttemptResult.ToString()
            });
            
            // This means that we will (asynchronously) connect to a server instance at 
            // (hostname:port). The result will arrive as Packet with packet.msgType set to 
            // DefaultMessageIDTypes.ID_CONNECTION_REQUEST_ACCEPTED or ID_CONNECTION_ATTEMPT_FAILED
            if (connectionAttemptResult == ConnectionAttemptResult.CONNECTION_ATTEMPT_STARTED) {
                LogInfo("RakNetClient.ConnectToGame({0}, {1}): My IP / GUID: {2} / {3}", new Object[]{ 
                    hostname,
                    port,
                    this.peer.GetLocalIP(0),
                    this.peer.GetGuidFromSystemAddress(global::RakNet.RakNet.UNASSIGNED_SYSTEM_ADDRESS) 
                });
                this.IsConnectingToGameServer = true;
            }
        }
        
        /// <summary>
        /// This method tries to connect to a game server instance running on a machine
        /// behind a NAT using plugin_nat_punchthrough from RakNet.
        /// </summary>
        /// <param name="guid">The guid of the machine running the game server instance</param>
        private void ConnectToGameWithNatPunching(UInt64 guid) {
			LoggingBase<Int32>.Assert(IsConnectingToGameServer == false, "We already try to connect to a game server.");
			LoggingBase<Int32>.Assert(IsConnectedToGameServer == false, "We're already connected to a game server.");
			LoggingBase<Int32>.Assert(IsConnectedToMaster, "We need to be connected to the master server.");
			LoggingBase<Int32>.Assert(NatPunchClient != null, "We need the NatPunchClient plugin initialized.");

			if (IsConnectingToGameServer || IsConnectedToGameServer || !IsConnectedToMaster || NatPunchClient == null) {
				return;
			}			

			// The connecting flag follows OpenNAT's result, so a refused punch-through leaves the
			// client free to try again.
			this.IsConnectingToGameServer = NatPunchClient.OpenNAT(new RakNetGUID(guid), this.MasterServerSystemAddress);
            LogInfo("RakNetClient.ConnectToGameWithNatPunching({0}): OpenNAT returned: {1}", new Object[]{
                guid,
                this.IsConnectingToGameServer
            });
            
            // This will started the punchthrough on the master server, connecting us to the
            // game server...
        }

		public void DisconnectFromGame() {
		    // The flag is reported to OnGameServerDisconnected and then reset, letting subclasses
		    // tell a client-started disconnect from a server-side one.
		    this.clientStartedDisconnectGame = true;
		
			if (this.peer != null && (!Config.ConfigEmbeddedServer || !IsSingleplayer)) {
				this.peer.CloseConnection(this.gameServerGUID, true);
			}
		}

        protected SharedArray<Byte>.Slice Receive()
        {
            LoggingBase<Int32>.Assert(IsConnectedToGameServer, "We should receive data but we're not connectod :-(");

            if (!IsConnectedToGameServer) {
                return SharedArray<Byte>.Slice.Null;
            }

            SharedArray<Byte>.Slice result = SharedArray<Byte>.Slice.Null;

            lock (this.receiveQueue) {
                // An empty queue yields Slice.Null rather than blocking.
                if (this.receiveQueue.Count > 0) {
                    result = this.receiveQueue.Dequeue();
                }
            }

            return result;
        }

		protected void Send(Byte[] msg) {
            UInt16 packagePayloadSize = (UInt16)(msg[0] | (msg[1] << 8));
            this.Send(RakNetNetwork.UserPackets.SERVER_SEND_TO_ONE, msg);
        }
		
		internal void Send(RakNetNetwork.UserPackets packetId, Byte[] msg) {    
            if (!IsConnectedToGameServer) {
                return; 
            }
            
            // Embedded messages carry the packet id as a prepended first byte, so the array is one
            // byte longer than msg.
            if (Config.ConfigEmbeddedServer && IsSingleplayer) {
                Byte[] ms = new Byte[msg.Length + 1];
                ms[0] = (Byte)packetId;
                Array.Copy(msg, 0, ms, 1, msg.Length);
                SendToServer(ms, ms.Length);
                return;
            }
            
			BitStream bitStream = new BitStream();

			// Packet Identifier
			bitStream.Write((Byte)packetId);
    	    bitStream.Write(msg, (UInt32)msg.Length);
	        	        
	        // Game data is addressed by the server GUID recorded in OnGameConnectionAccepted, not
	        // by its system address.
	        AddressOrGUID destinationGameServer = this.gameServerGUID;
			UInt32 result = this.peer.Send(bitStream, PacketPriority.HIGH_PRIORITY, PacketReliability.RELIABLE_ORDERED, '\0', destinationGameServer, false);
			
			LoggingBase<Int32>.Assert(result != 0, "peer.Send() returned: {0}", new Object[]{result});
        }

        public UInt64 LocalPlayerUniqueID
        {
            get
            {
                return this.peer.GetMyGUID().g;
            }
        }

        #endregion

        #region RakNetNetwork Overrides

        protected override void OnMasterServerConnectionAccepted(SystemAddress systemAddress, UInt64 guid)
        {
            base.OnMasterServerConnectionAccepted(systemAddress, guid);
			
            // Quickgame takes priority; a pending session id is only looked up when not in
            // quickgame mode.
            if (IsQuickgame) {
                this.StartQuickgame();    
            } else if (IsConnectingToSessionId != 0) {
                this.GetHostOfSessionId(IsConnectingToSessionId);
            }
        }

		protected sealed override void OnUserPacket(Packet packet) {
			LoggingBase<Int32>.Assert(IsConnectedToGameServer, "RakNetClient: We received a user packet but we're not connected.");
			LoggingBase<Int32>.Assert(gameServerGUID == packet.guid, "RakNetClient: We received a user packet but the guid doesn't match the servers guid.");

            SharedArray<Byte>.Slice msg = GetUserDataFromUserPacket(packet);
            recvCounter++;
            recvBytes += msg.Length;

            // Receive dequeues under the same lock, so the queue is always accessed while holding
            // it.
            lock (this.receiveQueue) {
                this.receiveQueue.Enqueue(msg);
            }
		}
		
        protected override void OnUnconnectedPong(Packet packet) {
			base.OnUnconnectedPong(packet);

			// Check if the packet has the needed length...
			Int32 targetLength = 5 + 2 + 2 + 2 + 4;
			if (packet.data.Length != targetLength) {
				return;
			}
			
			UInt16 revision = BitConverter.ToUInt16(packet.data, 5);
			UInt16 packetType = BitConverter.ToUInt16(packet.data, 7);
			UInt16 clientType = BitConverter.ToUInt16(packet.data, 9);
			Int32 sessionId = BitConverter.ToInt32(packet.data, 11);
			
			LoggingBase<Int32>.Assert(sessionId != 0, "Received UnconnectedPong but its SessionId is set to zero.");
			
			// Only a pong whose session id matches the pending session and whose types are 2 and 3
			// starts a connection; clearing IsConnectingToSessionId first keeps a repeated pong
			// from starting a second connect.
			if (sessionId != 0 && sessionId == this.IsConnectingToSessionId && 
				packetType == 2 && clientType == 3) {
				// Yup, that is quickgame...
				
				this.IsConnectingToSessionId = 0;
				
				// The game server is reached at the address the pong came from, not at an address
				// sent inside the packet.
				this.ConnectToGame(packet.systemAddress.ToString(false), packet.systemAddress.GetPort());
			}
		}
		
		protected override void OnNatPunchthroughSucceeded(Packet packet) {
			base.OnNatPunchthroughSucceeded(packet);

			// The punch-through attempt set the connecting flag; it must be cleared here or
			// ConnectToGame would return early on its own guard.
			this.IsConnectingToGameServer = false;
			this.ConnectToGame(packet.systemAddress.ToString(false), packet.systemAddress.GetPort());
		}
		
		protected sealed override void OnGameConnectionAccepted(SystemAddress systemAddress, UInt64 guid) {
			base.OnGameConnectionAccepted(systemAddress, guid);
			
			LoggingBase<Int32>.Assert(this.IsConnectingToGameServer && ! this.IsConnectedToGameServer);
			
			this.IsConnectingToGameServer = false;
			this.IsConnectedToGameServer = true;
			this.GameServerSystemAddress = systemAddress;
			this.gameServerGUID = new RakNetGUID(guid);			

			// Data left from an earlier connection is disposed so the new session starts with an
			// empty queue.
			this.ClearReceiveQueue();

			this.localPlayer = new RakNetPlayer(this, this.peer.GetGuidFromSystemAddress(global::RakNet.RakNet.UNASSIGNED_SYSTEM_ADDRESS).g);

			this.LogInfo("RakNetClient: serverGUID: {0}", new Object[]{this.gameServerGUID});
			
			this.OnGameServerConnectionAccepted(guid);
		}

	    private void ClearReceiveQueue()
	    {
	        lock (this.receiveQueue)
	        {
	            while (this.receiveQueue.Count > 0)
	            {
	                // Each dequeued slice is disposed to hand its storage back.
	                this.receiveQueue.Dequeue().Dispose();
	            }
	        }
	    }

	    protected sealed override void OnGameConnectionFailed(SystemAddress systemAddress, UInt64 guid, ConnectionFailedReason reason) {
			base.OnGameConnectionFailed(systemAddress, guid, reason);
			
			LoggingBase<Int32>.Assert(this.IsConnectingToGameServer && ! this.IsConnectedToGameServer);
			
			this.IsConnectingToGameServer = false;
			this.IsConnectedToGameServer = false;
			
			this.OnGameServerConnectionFailed(reason);
		}
		
		protected sealed override void OnGameDisconnected(SystemAddress systemAddress, UInt64 guid) {
			base.OnGameDisconnected(systemAddress, guid);
			
			LoggingBase<Int32>.Assert(!this.IsConnectingToGameServer && this.IsConnectedToGameServer);
			
			this.IsConnectingToGameServer = false;
			this.IsConnectedToGameServer = false;
			this.GameServerSystemAddress = null;
			// Address and GUID are cleared before the queue is emptied and subclasses are
			// notified.
			this.gameServerGUID = null;

	        this.ClearReceiveQueue();
			
			// The flag is passed on before being reset so the next disconnect starts as
			// server-initiated.
			this.OnGameServerDisconnected(this.clientStartedDisconnectGame);
			this.clientStartedDisconnectGame = false;
		}

		protected virtual void OnGameServerConnectionAccepted(UInt64 serverGuid) {
			this.LogInfo("RakNetClient.OnGameServerConnectionAccepted(serverGuid: {0})", new Object[]{serverGuid});
		}
		protected virtual void OnGameServerConnectionFailed(ConnectionFailedReason reason) {
			LoggingBase<Int32>.Error("RakNetClient.OnGameServerConnectionFailed(reason: {0})", new Object[]{reason.ToString()});
		}
		protected virtual void OnGameServerDisconnected(Boolean clientStartedDisconnectGame) {
			this.LogInfo("RakNetClient.OnGameServerDisconnected(clientStartedDisconnectGame: {0}", new Object[]{clientStartedDisconnectGame});
		}

		protected override void OnWaitForQuickgamePlayers() {
			base.OnWaitForQuickgamePlayers();
			
			this.IsWaitingForQuickgamePlayers = true;
		}
		
		protected override void OnQuickgameStartAsServer() {
			base.OnQuickgameStartAsServer();
		}
		
		protected override void OnQuickgameStartAsClient(UInt64 guid) {
			base.OnQuickgameStartAsClient(guid);
			
			this.ConnectToGameWithNatPunching(guid);
		}
		
		public void GetHostOfSessionId(Int32 sessionId) {
			LoggingBase<Int32>.Assert(IsConnectedToMaster, "We have to be connected to the MasterServer for GetHostOfSessionId to work...");

			if (!IsConnectedToMaster) {
				return;
			}

			BitStream stream = new BitStream();
			
			// Write Header to stream
			stream.Write((Byte)Seltalia.Shared.RakNetNetwork.UserPackets.MASTER_GET_HOST_OF_SESSIONID);
			
			// Write client version to stream
			this.AddVersionHeader(stream);
			
			Byte[] sessionIdBuffer = BitConverter.GetBytes(sessionId);
			stream.Write(sessionIdBuffer, (UInt32) sessionIdBuffer.Length);
			
			SystemAddress destination = this.MasterServerSystemAddress;
			
			// And send the packet
			this.peer.Send(stream, PacketPriority.HIGH_PRIORITY, PacketReliability.RELIABLE_ORDERED, '\0', destination, false);
			
			// The master server will return with a OnGetHostOfSessionIdAnswer call.
		}

		protected override void OnGetHostOfSessionIdAnswer(Int32 sessionId, UInt64 gameServerGuid) {
			base.OnGetHostOfSessionIdAnswer(sessionId, gameServerGuid);
			
			// A zero guid means the master knows no host for the session, and answers for other
			// session ids are ignored, so the pending id stays set in both cases.
			if (gameServerGuid != 0 && this.IsConnectingToSessionId == sessionId) {
				this.IsConnectingToSessionId = 0; 
				
				this.ConnectToGameWithNatPunching(gameServerGuid);
			}
		}

	    private Int32 FetchSinglePlayerData()
	    {
	         // A negative return is read as the required buffer size: the buffer is regrown to
	         // -len bytes and the read retried once, so a later call sees the larger buffer.
	         Int32 len = RecvFromServer(EmbeddedBuffer, EmbeddedBuffer.Length);
	         if (len < 0) {
	            EmbeddedBuffer = new Byte[-len];
	            len = RecvFromServer(EmbeddedBuffer, EmbeddedBuffer.Length);
	         }
	         return len;
	    }

	    public override void Update()
	    {
	        base.Update();

	        if (Config.ConfigEmbeddedServer && IsSingleplayer)
	        {
	            // In embedded single-player mode ConnectToGame only sets the connecting flag, and
	            // the connection is completed here on the next Update instead of through a RakNet
	            // callback.
	            if (IsConnectingToGameServer)
	            {
	                this.IsConnectingToGameServer = false;
	                this.IsConnectedToGameServer = true;

	                lock (this.receiveQueue)
	                {
	                    // Queued slices are cleared here without Dispose, unlike ClearReceiveQueue
	                    // which disposes each one.
	                    this.receiveQueue.Clear();
	                }

	                this.localPlayer = new SinglePlayer(this);

	                // The embedded server has no RakNet GUID, so a fixed value of 2 is passed as
	                // the server guid.
	                this.OnGameServerConnectionAccepted(2);
	            }

                Int32 len = 0;
                // Drains every message the embedded server has ready in one Update; a return of
                // zero or less ends the loop for this frame.
                while ((len = this.FetchSinglePlayerData()) > 0)
                {
                    // The first byte carries the packet id, mirroring how Send prefixes outgoing
                    // embedded messages; the payload starts at index 1.
                    DefaultMessageIDTypes packageType = (DefaultMessageIDTypes)EmbeddedBuffer[0];
                    // Only CLIENT_RECV_FROM_ONE is queued; any other id is dropped without being
                    // read further.
                    switch ((RakNetNetwork.UserPackets)packageType)
                    {
                        case RakNetNetwork.UserPackets.CLIENT_RECV_FROM_ONE:
                            {
                                // The slice holds only the payload, so its length is len - 1; for
                                // a 9-byte message this copies 8 bytes starting at
                                // EmbeddedBuffer[1].
                                SharedArray<byte>.Slice data = this.storage.Get(len - 1);
                                byte[] buffer;
                                Int32 offset;
                                data.GetBackingArray(out buffer, out offset);
                                Array.Copy(EmbeddedBuffer, 1, buffer, offset, len - 1);
                                lock (this.receiveQueue)
                                {
                                    this.receiveQueue.Enqueue(data);
                                }
                                break;
                            }
                    }
                }
	        }
	    }

    	#endregion
    }
}
