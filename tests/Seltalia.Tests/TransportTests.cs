/*
 * Runs a real RakNet server and client against each other on loopback. The nested subclasses give
 * each network an in-memory writer so that Frame can build RPC frames, and they record or expose
 * what the base classes keep protected. Each test stores a free port in Config.GameServerPort
 * before constructing either network. Pump then drives both networks until the expected connect,
 * receive or disconnect is observed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RakNet;
using Seltalia.Shared;
using Xunit;

namespace Seltalia.Tests
{
	public class TransportTests
	{
		class TestServer : RakNetServer
		{
			public readonly List<Player> Connected = new List<Player>();

			public TestServer() : base(false, false, false, 0)
			{
				// Frame casts the header writer's base stream to MemoryStream, so each network is
				// given a memory-backed writer here.
				memoryStream = new MemoryStream();
				outStream = new BinaryWriter(memoryStream);
			}

			protected override void OnClientConnected(Player player)
			{
				base.OnClientConnected(player);
				// The base handler runs first, then the player is recorded so tests can reach the
				// server-side Player object.
				Connected.Add(player);
			}

			public byte[] Rpc(ushort rpcId, int argument)
			{
				return Frame(this, rpcId, argument);
			}
		}

		class TestClient : RakNetClient
		{
			public TestClient() : base(false, false, false, 0)
			{
				memoryStream = new MemoryStream();
				outStream = new BinaryWriter(memoryStream);
			}

			public byte[] Rpc(ushort rpcId, int argument)
			{
				return Frame(this, rpcId, argument);
			}

			public void SendToServer(byte[] data)
			{
				Send(data);
			}

			public SharedArray<byte>.Slice Next()
			{
				return Receive();
			}
		}

		/// <summary>
		/// One RPC frame with the code's own header (id, stack trace) and one int argument.
		/// </summary>
		static byte[] Frame(NetworkShared network, ushort rpcId, int argument)
		{
			BinaryWriter writer = network.SerializeRpcHeader(rpcId);
			writer.Write(argument);
			writer.Flush();
			// ToArray copies the header and argument bytes.
			MemoryStream stream = (MemoryStream)writer.BaseStream;
			byte[] data = stream.ToArray();
			// SetLength(0) empties the shared stream afterwards, so the next frame from this
			// network does not carry these bytes.
			stream.SetLength(0);
			return data;
		}

		/// <summary>
		/// Updates every network, then checks done, so a predicate that pulls data sees what that
		/// round delivered. It returns false after 10 seconds, so a stalled exchange fails the
		/// Assert.True instead of hanging the test.
		/// </summary>
		static bool Pump(Func<bool> done, params RakNetNetwork[] networks)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (watch.ElapsedMilliseconds < 10000)
			{
				foreach (RakNetNetwork network in networks)
					network.Update();
				if (done())
					return true;
				Thread.Sleep(5);
			}
			return false;
		}

		static ushort FreePort()
		{
			// Port 0 lets the OS pick a free loopback port. The listener is stopped before
			// returning, so the game server can bind that port.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			ushort port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		[Fact]
		public void ServerAndClientExchangeRpcFramesOverLoopback()
		{
			Config.GameServerPort = FreePort();
			using (TestServer server = new TestServer())
			using (TestClient client = new TestClient())
			{
				Assert.True(server.Initialized);
				Assert.True(client.Initialized);

				client.ConnectToGame("127.0.0.1", Config.GameServerPort);
				Assert.True(Pump(() => client.IsConnectedToGameServer && server.Connected.Count == 1, server, client));
				Player player = server.Connected[0];
				Assert.Equal(client.LocalPlayerUniqueID, player.UniqueID);

				byte[] toServer = client.Rpc(300, 42);
				client.SendToServer(toServer);
				byte[] received = null;
				// The server receives exactly the bytes the client framed, and parsing them
				// recovers RPC id 300.
				Assert.True(Pump(() => (received = player.serverRecv()) != null, server, client));
				Assert.Equal(toServer, received);
				Assert.Equal(300, new NetworkShared.RpcPacket(new SharedArray<byte>(received).Get(received.Length), player).RPC_ID);

				byte[] toClient = server.Rpc(301, 7);
				player.serverSend(toClient, PacketPriority.MEDIUM_PRIORITY, PacketReliability.RELIABLE_ORDERED, 0);
				SharedArray<byte>.Slice slice = SharedArray<byte>.Slice.Null;
				Assert.True(Pump(() => (slice = client.Next()).NotNull, server, client));
				byte[] array;
				int offset;
				// The slice may start partway into a larger backing array, so only Length bytes
				// from offset are copied out before comparing.
				slice.GetBackingArray(out array, out offset);
				byte[] payload = new byte[slice.Length];
				Array.Copy(array, offset, payload, 0, slice.Length);
				Assert.Equal(toClient, payload);
				slice.Dispose();

				// Closing from the client is reported on both sides: the server drops the player.
				client.DisconnectFromGame();
				Assert.True(Pump(() => !client.IsConnectedToGameServer && server.AllPlayers.Count == 0, server, client));
			}
		}

		[Fact]
		public void ClientFindsServerOfSessionIdByOfflinePingAndConnects()
		{
			Config.GameServerPort = FreePort();
			using (TestServer server = new TestServer())
			using (TestClient client = new TestClient())
			{
				client.ConnectToSessionId(server.SessionId);
				Assert.True(Pump(() => client.IsConnectedToGameServer && server.Connected.Count == 1, server, client));
				// Once the connection completes, IsConnectingToSessionId reads 0.
				Assert.Equal(0, client.IsConnectingToSessionId);
			}
		}
	}
}
