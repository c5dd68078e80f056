/*
 * Broadcasts profiler data to every client: batches of debug counter items tagged with a sample
 * number and a ProfilerType, and a single flow field count. Each method opens a writer with its
 * own header number, serializes its arguments in parameter order and sends the message to all
 * clients.
 */
using System.Collections.Generic;
using Seltalia;
using Seltalia.Shared;
using Seltalia.Internal.Server;


/// DO NOT MODIFY! Auto-generated file.

namespace Seltalia.Server
{
	[RemoteStubFor("ProfilerClient")]
	public class RProfilerClient
	{
		public RProfilerClient()
		{
		}
		/// <summary>
		/// Unlike SetFlowFieldCount, this method writes no debug log line before sending.
		/// </summary>
		public static void AddCounterItem(int sampleNr, ProfilerType type, List<Seltalia.Internal.Shared.DebugCounter.CounterSendInfoItem> items)
		{
			
			var writer = NetworkServer.Instance.SerializeRpcHeader(128);
			Factory<int>.Instance.SerializeComplete(sampleNr, writer, null);
			Factory<ProfilerType>.Instance.SerializeComplete(type, writer, null);
			Factory<List<Seltalia.Internal.Shared.DebugCounter.CounterSendInfoItem>>.Instance.SerializeComplete(items, writer, null);
			
			NetworkServer.Instance.SendToAllClients(writer);
		}
		public static void SetFlowFieldCount(int counter)
		{
			LoggingBase<IComponent>.RpcDebug(0, "Send ProfilerClient.SetFlowFieldCount({0})", counter);
			
			var writer = NetworkServer.Instance.SerializeRpcHeader(7851);
			Factory<int>.Instance.SerializeComplete(counter, writer, null);
			
			NetworkServer.Instance.SendToAllClients(writer);
		}
	}
}
