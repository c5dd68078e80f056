using System.IO;
using Seltalia.Internal.Client;
using Seltalia.Internal.Server;
using Seltalia.Shared;
using Xunit;

namespace Seltalia.Tests
{
	/// <summary>
	/// The RPC wire format and the client's registry of the ids the server sends.
	/// </summary>
	[Collection("Core")]
	public class CoreNetworkTests
	{
		private class WireNetwork : NetworkShared
		{
			public WireNetwork()
			{
				memoryStream = new MemoryStream();
				outStream = new BinaryWriter(memoryStream);
			}

			public byte[] Sent { get { return memoryStream.ToArray(); } }
		}

		[Fact]
		public void RpcHeaderAndParametersRoundTrip()
		{
			var network = new WireNetwork();
			var writer = network.SerializeRpcHeader((ushort)SpecialRPC.LobbyKickPlayer);
			Factory<ulong>.Instance.SerializeComplete(123456789UL, writer);

			byte[] sent = network.Sent;
			var packet = new NetworkShared.RpcPacket(new SharedArray<byte>(sent).Get(sent.Length), null);
			Assert.Equal((ushort)SpecialRPC.LobbyKickPlayer, packet.RPC_ID);

			packet.Deserialize(new RPCTargetInfoServer((ushort)SpecialRPC.LobbyKickPlayer, "NetworkServer.KickPlayer", "NetworkServer", "KickPlayer"));

			Assert.False(string.IsNullOrEmpty(packet.StackTrace));
			Assert.Equal(new object[] { 123456789UL, null }, packet.Parameters);
		}

		[Fact]
		public void ClientRegistryResolvesTheIdsTheServerSends()
		{
			RemotesClient.InitClient();

			// RNetworkClient.ApplyClientData sends under 7054, the id made from its client method's name.
			Assert.Equal("NetworkClient.ApplyClientData", RemotesClient.GetRpcTargetInfo(7054).Name);
			// Loot.current (22579) is a float; LootClient binds it with [SynchFrom].
			Assert.IsType<SynchItemClient<float>>(RemotesClient.GetSynchInfoClient(22579));
		}
	}
}
