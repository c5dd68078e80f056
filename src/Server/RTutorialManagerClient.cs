/*
 * Server-side sender for the client's TutorialManagerClient.SetPanelActive call. Each public
 * overload reduces its target to an entity id and a Player, and the last private overload writes
 * and sends the message.
 */
using System.IO;
using kv=Seltalia.Internal.Server;
using Seltalia.Shared;

namespace Seltalia.Server
{
    [RemoteStubForAttribute("TutorialManagerClient")]
    public class RTutorialManagerClient
    {
        public RTutorialManagerClient()
        {
        }
        /// <summary>
        /// The entity and component overloads differ only in how the id is read; the component
        /// overloads read comp.Entity.Id.
        /// </summary>
        public static void SetPanelActive(Entity entity, Seltalia.Shared.OwnerEn player, Seltalia.Shared.GUIPanelType type, bool active)
        {
            SetPanelActive(entity.Id, player, type, active);
        }
        public static void SetPanelActive(IComponent comp, Seltalia.Shared.OwnerEn player, Seltalia.Shared.GUIPanelType type, bool active)
        {
            SetPanelActive(comp.Entity.Id, player, type, active);
        }
        /// <summary>
        /// Owner-based path: the owner is resolved to a Player through NetworkServer, and an
        /// unresolved owner drops the message without logging.
        /// </summary>
        private static void SetPanelActive(int entityID, Seltalia.Shared.OwnerEn player, Seltalia.Shared.GUIPanelType type, bool active)
        {
            Seltalia.Shared.Player plr = Seltalia.Internal.Server.NetworkServer.Instance.GetPlayer(player);
            if (plr == null)
            {
                return;
            }
            SetPanelActive(entityID, plr, type, active);
        }
        public static void SetPanelActive(Entity entity, Seltalia.Shared.Player player, Seltalia.Shared.GUIPanelType type, bool active)
        {
            SetPanelActive(entity.Id, player, type, active);
        }
        public static void SetPanelActive(IComponent comp, Seltalia.Shared.Player player, Seltalia.Shared.GUIPanelType type, bool active)
        {
            SetPanelActive(comp.Entity.Id, player, type, active);
        }
        /// <summary>
        /// The payload order is RPC header 5628, entity id, panel type, then the active flag, and
        /// the receiver must read them in that order. Only the given player's client receives it.
        /// </summary>
        private static void SetPanelActive(int entityID, Seltalia.Shared.Player player, Seltalia.Shared.GUIPanelType type, bool active)
        {
            LoggingBase<IComponent>.RpcDebug(entityID, "Send TutorialManagerClient.SetPanelActive({0}, {1})", type, active);
            BinaryWriter writer = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(5628);
            Factory<int>.Instance.SerializeComplete(entityID, writer);
            Factory<Seltalia.Shared.GUIPanelType>.Instance.SerializeComplete(type, writer);
            Factory<bool>.Instance.SerializeComplete(active, writer);
            Seltalia.Internal.Server.NetworkServer.Instance.SendToClient(player, writer);
        }
    }
}
