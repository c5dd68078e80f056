/*
 * Server-side sender for VisualRepresentationController.SetRepresentation that broadcasts an
 * entity's representation version to every client.
 */
using System.IO;
using kv=Seltalia.Internal.Server;
using Seltalia.Shared;

namespace Seltalia.Server
{
    [RemoteStubForAttribute("VisualRepresentationController")]
    public class RVisualRepresentationController
    {
        public RVisualRepresentationController()
        {
        }
        public static void SetRepresentation(Entity entity, int version)
        {
            SetRepresentation(entity.Id, version);
        }
        public static void SetRepresentation(IComponent comp, int version)
        {
            SetRepresentation(comp.Entity.Id, version);
        }
        /// <summary>
        /// Both public overloads end here. The payload is RPC header 4810, then entity id, then
        /// version, in that order, sent to all clients rather than one player.
        /// </summary>
        private static void SetRepresentation(int entityID, int version)
        {
            LoggingBase<IComponent>.RpcDebug(entityID, "Send VisualRepresentationController.SetRepresentation({0})", version);
            BinaryWriter writer = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(4810);
            Factory<int>.Instance.SerializeComplete(entityID, writer);
            Factory<int>.Instance.SerializeComplete(version, writer);
            Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(writer);
        }
    }
}
