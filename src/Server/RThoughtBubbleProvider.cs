/*
 * Broadcasts a one-time thought bubble over a target entity, chosen by an icon string. It writes
 * the entity and then the icon after the header, and logs with id 0 because no separate entity id
 * is written.
 */
using Seltalia;
using Seltalia.Shared;
using Seltalia.Internal.Server;


/// DO NOT MODIFY! Auto-generated file.

namespace Seltalia.Server
{
	[RemoteStubFor("ThoughtBubbleProvider")]
	public class RThoughtBubbleProvider
	{
		public RThoughtBubbleProvider()
		{
		}
		public static void ShowBubbleOnce(Entity target, string bubbleIcon)
		{
			LoggingBase<IComponent>.RpcDebug(0, "Send ThoughtBubbleProvider.ShowBubbleOnce({0}, {1})", target, bubbleIcon);
			
			var writer = NetworkServer.Instance.SerializeRpcHeader(4130);
			Factory<Entity>.Instance.SerializeComplete(target, writer, null);
			Factory<string>.Instance.SerializeComplete(bubbleIcon, writer, null);
			
			NetworkServer.Instance.SendToAllClients(writer);
		}
	}
}
