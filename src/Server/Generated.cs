/*
 * Server-side send methods for remote calls: each class carries a RemoteStubFor attribute naming a
 * remote type, and each of its static methods turns one call into one network message.
 * Entity-bound calls enter through public overloads taking an Entity or an IComponent, which
 * reduce the target to its int Id and forward to a private overload. That overload logs through
 * RpcDebug, opens a writer with SerializeRpcHeader using a number that differs for every send
 * method in this file, writes the Id and then each argument with
 * Factory<T>.Instance.SerializeComplete, and passes the writer to SendToAllClients.
 * Player-targeted calls take an OwnerEn, resolved with GetPlayer and dropped when no Player comes
 * back, or a Player directly, and end in SendToClient. The classes keep no state of their own; the
 * #define, which must precede all other code and applies to this file only, keeps calls to methods
 * marked [Conditional("DEBUG")] compiled in here whatever the build configuration.
 */
#define DEBUG

namespace Seltalia.Server {
    /// <summary>
    /// Broadcasts an ownership change for one entity; the message body is the entity Id followed by
    /// the new OwnerEn value.
    /// </summary>
    [Seltalia.Shared.RemoteStubForAttribute("EntityReference")]
    public class REntityReference {
        /// <summary>
        /// The constructor does nothing; every member is static, so an instance carries no data.
        /// </summary>
        public REntityReference() {
        }

        /// <summary>
        /// Both public overloads only pick the Id: from the entity itself here, from the entity the
        /// component belongs to in the next overload. A null entity, or a component whose Entity is
        /// null, throws NullReferenceException before anything is logged or sent.
        /// </summary>
        public static void SetNewOwner(Entity entity, Seltalia.Shared.OwnerEn owner) {
            SetNewOwner(entity.Id, owner);
        }

        public static void SetNewOwner(IComponent comp, Seltalia.Shared.OwnerEn owner) {
            SetNewOwner(comp.Entity.Id, owner);
        }

        /// <summary>
        /// Values go one after another into the same writer, so the order of the SerializeComplete
        /// calls is the layout of the message: header, entity Id, owner. Any reader has to consume
        /// them in that sequence, and reordering or adding a call here changes what it sees.
        /// </summary>
        private static void SetNewOwner(int entityID, Seltalia.Shared.OwnerEn owner) {
            // The entity Id is boxed as the first RpcDebug argument so the log line is tied to
            // that entity; sends with no entity pass 0 in that slot instead.
            global::LoggingBase<IComponent>.RpcDebug((object)entityID, "Send EntityReference.SetNewOwner({0})", owner);
            // The number given to SerializeRpcHeader is different for every send method in this
            // file, so it is what tells this message kind apart from the others that share the
            // same field layout.
            System.IO.BinaryWriter writer = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(262);
            // Entity-bound messages start with the Id, ahead of the declared parameters.
            global::Factory<int>.Instance.SerializeComplete(entityID, writer, null);
            global::Factory<Seltalia.Shared.OwnerEn>.Instance.SerializeComplete(owner, writer, null);
            // Broadcast: no per-player filtering happens at this point.
            Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(writer);
        }
    }

    /// <summary>
    /// Entity-bound stub with two broadcasts, a named event and an integer state, each preceded by
    /// the entity Id.
    /// </summary>
    [Seltalia.Shared.RemoteStubForAttribute("EnvAnimation")]
    public class REnvAnimation {
        public REnvAnimation() {
        }

        public static void RaiseEvent(Entity entity, string eventName) {
            RaiseEvent(entity.Id, eventName);
        }

        public static void RaiseEvent(IComponent comp, string eventName) {
            RaiseEvent(comp.Entity.Id, eventName);
        }

        /// <summary>
        /// The event name is passed to SerializeComplete as given; nothing here checks it for null
        /// or empty.
        /// </summary>
        private static void RaiseEvent(int entityID, string eventName) {
            global::LoggingBase<IComponent>.RpcDebug((object)entityID, "Send EnvAnimation.RaiseEvent({0})", eventName);
            System.IO.BinaryWriter writer = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(8005);
            global::Factory<int>.Instance.SerializeComplete(entityID, writer, null);
            global::Factory<string>.Instance.SerializeComplete(eventName, writer, null);
            Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(writer);
        }

        public static void SetServerState(Entity entity, int state) {
            SetServerState(entity.Id, state);
        }

        public static void SetServerState(IComponent comp, int state) {
            SetServerState(comp.Entity.Id, state);
        }

        /// <summary>
        /// Same layout as RaiseEvent with an int in place of the string; only the header number
        /// distinguishes the two, since both begin with an entity Id.
        /// </summary>
        private static void SetServerState(int entityID, int state) {
            global::LoggingBase<IComponent>.RpcDebug((object)entityID, "Send EnvAnimation.SetServerState({0})", state);
            System.IO.BinaryWriter writer = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(7939);
            global::Factory<int>.Instance.SerializeComplete(entityID, writer, null);
            global::Factory<int>.Instance.SerializeComplete(state, writer, null);
            Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(writer);
        }
    }

    /// <summary>
    /// Sends a localized notice to a single player instead of broadcasting.
    /// </summary>
    [Seltalia.Shared.RemoteStubForAttribute("ErrorLog")]
    public class RErrorLog {
        public RErrorLog() {
        }

        /// <summary>
        /// OwnerEn entry point: runs the IsHuman assertion, looks up the connected Player and
        /// returns when the lookup gives null. Example: an owner with no connected Player resolves
        /// to null, so nothing is logged, written or sent.
        /// </summary>
        public static void Notify(Seltalia.Shared.OwnerEn player, LocaContext text) {
            global::LoggingBase<IComponent>.Assert(Seltalia.Shared.OwnerExtensions.IsHuman(player), "Non-human player calling receiver required RPC: ErrorLog.Notify");
            Seltalia.Shared.Player resolvedPlayer = Seltalia.Internal.Server.NetworkServer.Instance.GetPlayer(player);
            if (resolvedPlayer == null) {
                return;
            }
            // The Player overload is chosen here by the static type of resolvedPlayer, so this is
            // not a recursive call.
            Notify(resolvedPlayer, text);
        }

        /// <summary>
        /// No entity Id goes on the wire; the message carries only the LocaContext and is addressed
        /// by the Player handed to SendToClient.
        /// </summary>
        public static void Notify(Seltalia.Shared.Player player, LocaContext text) {
            // 0 stands in the log context slot because this message is not tied to an entity.
            global::LoggingBase<IComponent>.RpcDebug((object)0, "Send ErrorLog.Notify({0})", text);
            System.IO.BinaryWriter writer = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(7515);
            global::Factory<LocaContext>.Instance.SerializeComplete(text, writer, null);
            Seltalia.Internal.Server.NetworkServer.Instance.SendToClient(player, writer);
        }
    }

    /// <summary>
    /// Mixes per-player sends (ReportEvilInterest) with broadcasts (FireUnit and the entity-bound
    /// DoDrop and AllowPickupObject).
    /// </summary>
    [Seltalia.Shared.RemoteStubForAttribute("EvilHand")]
    public class REvilHand {
        public REvilHand() {
        }

        /// <summary>
        /// Same assert, resolve and return-on-null path as ErrorLog.Notify.
        /// </summary>
        public static void ReportEvilInterest(Seltalia.Shared.OwnerEn player, Entity target) {
            global::LoggingBase<IComponent>.Assert(Seltalia.Shared.OwnerExtensions.IsHuman(player), "Non-human player calling receiver required RPC: EvilHand.ReportEvilInterest");
            Seltalia.Shared.Player resolvedPlayer = Seltalia.Internal.Server.NetworkServer.Instance.GetPlayer(player);
            if (resolvedPlayer == null) {
                return;
            }
            ReportEvilInterest(resolvedPlayer, target);
        }

        public static void ReportEvilInterest(Seltalia.Shared.Player player, Entity target) {
            global::LoggingBase<IComponent>.RpcDebug((object)0, "Send EvilHand.ReportEvilInterest({0})", target);
            System.IO.BinaryWriter writer = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(240);
            // The target is passed whole to Factory<Entity>, unlike the addressing entity of the
            // entity-bound methods, which is written only as its int Id.
            global::Factory<Entity>.Instance.SerializeComplete(target, writer, null);
            Seltalia.Internal.Server.NetworkServer.Instance.SendToClient(player, writer);
        }

        /// <summary>
        /// Takes the component directly and broadcasts it with no entity Id prefix; the component
        /// itself is the payload.
        /// </summary>
        public static void FireUnit(IComponent unit) {
            global::LoggingBase<IComponent>.RpcDebug((object)0, "Send EvilHand.FireUnit({0})", unit);
            System.IO.BinaryWriter writer = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(6725);
            global::Factory<IComponent>.Instance.SerializeComplete(unit, writer, null);
            Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(writer);
        }

        public static void DoDrop(Entity entity, IComponent ehpc, global::Pos realPosition, bool fireUnit) {
            DoDrop(entity.Id, ehpc, realPosition, fireUnit);
        }

        public static void DoDrop(IComponent comp, IComponent ehpc, global::Pos realPosition, bool fireUnit) {
            DoDrop(comp.Entity.Id, ehpc, realPosition, fireUnit);
        }

        /// <summary>
        /// Payload order is entity Id, ehpc, realPosition, fireUnit. The log format has three
        /// placeholders because the Id travels as the log context, not as a format argument.
        /// </summary>
        private static void DoDrop(int entityID, IComponent ehpc, global::Pos realPosition, bool fireUnit) {
            global::LoggingBase<IComponent>.RpcDebug((object)entityID, "Send EvilHand.DoDrop({0}, {1}, {2})", ehpc, realPosition, fireUnit);
            System.IO.BinaryWriter writer = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(4677);
            global::Factory<int>.Instance.SerializeComplete(entityID, writer, null);
            global::Factory<IComponent>.Instance.SerializeComplete(ehpc, writer, null);
            global::Factory<global::Pos>.Instance.SerializeComplete(realPosition, writer, null);
            global::Factory<bool>.Instance.SerializeComplete(fireUnit, writer, null);
            Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(writer);
        }

        public static void AllowPickupObject(Entity entity, Entity askedFor, Entity go) {
            AllowPickupObject(entity.Id, askedFor, go);
        }

        public static void AllowPickupObject(IComponent comp, Entity askedFor, Entity go) {
            AllowPickupObject(comp.Entity.Id, askedFor, go);
        }

        /// <summary>
        /// Two Entity values follow the Id, askedFor first and then go; swapping the arguments
        /// swaps their positions in the message.
        /// </summary>
        private static void AllowPickupObject(int entityID, Entity askedFor, Entity go) {
            global::LoggingBase<IComponent>.RpcDebug((object)entityID, "Send EvilHand.AllowPickupObject({0}, {1})", askedFor, go);
            System.IO.BinaryWriter writer = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(5561);
            global::Factory<int>.Instance.SerializeComplete(entityID, writer, null);
            global::Factory<Entity>.Instance.SerializeComplete(askedFor, writer, null);
            global::Factory<Entity>.Instance.SerializeComplete(go, writer, null);
            Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(writer);
        }
    }

    /// <summary>
    /// Has no send methods: only the attribute naming the remote type and an empty constructor.
    /// </summary>
    [Seltalia.Shared.RemoteStubForAttribute("EvilHandInteractableClient")]
    public class REvilHandInteractableClient {
        public REvilHandInteractableClient() {
        }
    }

    /// <summary>
    /// Likewise only the attribute and an empty constructor, with no calls to send.
    /// </summary>
    [Seltalia.Shared.RemoteStubForAttribute("EvilHandPickupClient")]
    public class REvilHandPickupClient {
        public REvilHandPickupClient() {
        }
    }

    /// <summary>
    /// Broadcast text control with three methods, each under its own header number.
    /// </summary>
    [Seltalia.Shared.RemoteStubForAttribute("EvilHandText")]
    public class REvilHandText {
        public REvilHandText() {
        }

        /// <summary>
        /// The LocaContext is the whole payload; there is no entity or player addressing.
        /// </summary>
        public static void SetText(LocaContext loca) {
            global::LoggingBase<IComponent>.RpcDebug((object)0, "Send EvilHandText.SetText({0})", loca);
            System.IO.BinaryWriter writer = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(7345);
            global::Factory<LocaContext>.Instance.SerializeComplete(loca, writer, null);
            Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(writer);
        }

        public static void Clear() {
            // The (object[])null cast makes the params array itself null, not an array holding one
            // null element, matching a format string with no placeholders.
            global::LoggingBase<IComponent>.RpcDebug((object)0, "Send EvilHandText.Clear()", (object[])null);
            System.IO.BinaryWriter writer = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(5839);
            // Only the header is sent; nothing is written between SerializeRpcHeader and
            // SendToAllClients.
            Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(writer);
        }

        /// <summary>
        /// Takes a plain string instead of a LocaContext and has its own header number, so it
        /// reaches clients as a message distinct from SetText.
        /// </summary>
        public static void SetText_deprecated(string text) {
            global::LoggingBase<IComponent>.RpcDebug((object)0, "Send EvilHandText.SetText_deprecated({0})", text);
            System.IO.BinaryWriter writer = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(5633);
            global::Factory<string>.Instance.SerializeComplete(text, writer, null);
            Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(writer);
        }
    }

    /// <summary>
    /// Per-player toggle whose only payload is the bool.
    /// </summary>
    [Seltalia.Shared.RemoteStubForAttribute("EvilInputManager")]
    public class REvilInputManager {
        public REvilInputManager() {
        }

        /// <summary>
        /// Same assert, resolve and return-on-null path as ErrorLog.Notify.
        /// </summary>
        public static void BlockDigging(Seltalia.Shared.OwnerEn player, bool blocked) {
            global::LoggingBase<IComponent>.Assert(Seltalia.Shared.OwnerExtensions.IsHuman(player), "Non-human player calling receiver required RPC: EvilInputManager.BlockDigging");
            Seltalia.Shared.Player resolvedPlayer = Seltalia.Internal.Server.NetworkServer.Instance.GetPlayer(player);
            if (resolvedPlayer == null) {
                return;
            }
            BlockDigging(resolvedPlayer, blocked);
        }

        public static void BlockDigging(Seltalia.Shared.Player player, bool blocked) {
            global::LoggingBase<IComponent>.RpcDebug((object)0, "Send EvilInputManager.BlockDigging({0})", blocked);
            System.IO.BinaryWriter writer = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(6311);
            global::Factory<bool>.Instance.SerializeComplete(blocked, writer, null);
            Seltalia.Internal.Server.NetworkServer.Instance.SendToClient(player, writer);
        }
    }

    /// <summary>
    /// Broadcasts one laugh as the region component followed by the int index.
    /// </summary>
    [Seltalia.Shared.RemoteStubForAttribute("EvilLaughterManager")]
    public class REvilLaughterManager {
        public REvilLaughterManager() {
        }

        /// <summary>
        /// laughterIndex is sent as given; no range check is made here.
        /// </summary>
        public static void Laugh(IComponent region, int laughterIndex) {
            global::LoggingBase<IComponent>.RpcDebug((object)0, "Send EvilLaughterManager.Laugh({0}, {1})", region, laughterIndex);
            System.IO.BinaryWriter writer = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(4460);
            global::Factory<IComponent>.Instance.SerializeComplete(region, writer, null);
            global::Factory<int>.Instance.SerializeComplete(laughterIndex, writer, null);
            Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(writer);
        }
    }

    /// <summary>
    /// Entity-bound broadcast of a float points value.
    /// </summary>
    [Seltalia.Shared.RemoteStubForAttribute("EvilnessRewardOnceClient")]
    public class REvilnessRewardOnceClient {
        public REvilnessRewardOnceClient() {
        }

        public static void PopupText(Entity entity, float evilnessPoints) {
            PopupText(entity.Id, evilnessPoints);
        }

        public static void PopupText(IComponent comp, float evilnessPoints) {
            PopupText(comp.Entity.Id, evilnessPoints);
        }

        private static void PopupText(int entityID, float evilnessPoints) {
            // Only the points appear in the format arguments; the Id is already passed as the log
            // context.
            global::LoggingBase<IComponent>.RpcDebug((object)entityID, "Send EvilnessRewardOnceClient.PopupText({0})", evilnessPoints);
            System.IO.BinaryWriter writer = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(6737);
            global::Factory<int>.Instance.SerializeComplete(entityID, writer, null);
            global::Factory<float>.Instance.SerializeComplete(evilnessPoints, writer, null);
            Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(writer);
        }
    }

    /// <summary>
    /// A single bool broadcast, tied to neither an entity nor a player.
    /// </summary>
    [Seltalia.Shared.RemoteStubForAttribute("FogOfWarUncoverClient")]
    public class RFogOfWarUncoverClient {
        public RFogOfWarUncoverClient() {
        }

        public static void Allies(bool uncover) {
            global::LoggingBase<IComponent>.RpcDebug((object)0, "Send FogOfWarUncoverClient.Allies({0})", uncover);
            System.IO.BinaryWriter writer = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(5454);
            global::Factory<bool>.Instance.SerializeComplete(uncover, writer, null);
            Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(writer);
        }
    }

    /// <summary>
    /// Win and loss notices sent to one player while still carrying an entity Id; this is the only
    /// class here that combines entity addressing with SendToClient.
    /// </summary>
    [Seltalia.Shared.RemoteStubForAttribute("GameOverManagerUI")]
    public class RGameOverManagerUI {
        public RGameOverManagerUI() {
        }

        /// <summary>
        /// Six Won overloads: Entity or IComponent crossed with OwnerEn or Player. Every path
        /// reduces the first argument to an Id and, for OwnerEn, resolves the Player before
        /// reaching the private Won(int, Player).
        /// </summary>
        public static void Won(Entity entity, Seltalia.Shared.OwnerEn player) {
            Won(entity.Id, player);
        }

        public static void Won(IComponent comp, Seltalia.Shared.OwnerEn player) {
            Won(comp.Entity.Id, player);
        }

        /// <summary>
        /// No IsHuman assertion runs on this path; an owner that resolves to no Player still ends
        /// the call without sending.
        /// </summary>
        private static void Won(int entityID, Seltalia.Shared.OwnerEn player) {
            Seltalia.Shared.Player resolvedPlayer = Seltalia.Internal.Server.NetworkServer.Instance.GetPlayer(player);
            if (resolvedPlayer == null) {
                return;
            }
            Won(entityID, resolvedPlayer);
        }

        public static void Won(Entity entity, Seltalia.Shared.Player player) {
            Won(entity.Id, player);
        }

        public static void Won(IComponent comp, Seltalia.Shared.Player player) {
            Won(comp.Entity.Id, player);
        }

        private static void Won(int entityID, Seltalia.Shared.Player player) {
            global::LoggingBase<IComponent>.RpcDebug((object)entityID, "Send GameOverManagerUI.Won()", (object[])null);
            System.IO.BinaryWriter writer = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(198);
            // The message holds only the entity Id. Lost writes the same single field, so the
            // header number alone tells a win from a loss.
            global::Factory<int>.Instance.SerializeComplete(entityID, writer, null);
            Seltalia.Internal.Server.NetworkServer.Instance.SendToClient(player, writer);
        }

        /// <summary>
        /// Mirrors Won overload for overload; only the log text and header number differ.
        /// </summary>
        public static void Lost(Entity entity, Seltalia.Shared.OwnerEn player) {
            Lost(entity.Id, player);
        }

        public static void Lost(IComponent comp, Seltalia.Shared.OwnerEn player) {
            Lost(comp.Entity.Id, player);
        }

        private static void Lost(int entityID, Seltalia.Shared.OwnerEn player) {
            Seltalia.Shared.Player resolvedPlayer = Seltalia.Internal.Server.NetworkServer.Instance.GetPlayer(player);
            if (resolvedPlayer == null) {
                return;
            }
            Lost(entityID, resolvedPlayer);
        }

        public static void Lost(Entity entity, Seltalia.Shared.Player player) {
            Lost(entity.Id, player);
        }

        public static void Lost(IComponent comp, Seltalia.Shared.Player player) {
            Lost(comp.Entity.Id, player);
        }

        private static void Lost(int entityID, Seltalia.Shared.Player player) {
            global::LoggingBase<IComponent>.RpcDebug((object)entityID, "Send GameOverManagerUI.Lost()", (object[])null);
            System.IO.BinaryWriter writer = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(199);
            global::Factory<int>.Instance.SerializeComplete(entityID, writer, null);
            Seltalia.Internal.Server.NetworkServer.Instance.SendToClient(player, writer);
        }
    }

    /// <summary>
    /// Broadcast whose only payload is the entity Id.
    /// </summary>
    [Seltalia.Shared.RemoteStubForAttribute("GimmickClient")]
    public class RGimmickClient {
        public RGimmickClient() {
        }

        public static void Build(Entity entity) {
            Build(entity.Id);
        }

        public static void Build(IComponent comp) {
            Build(comp.Entity.Id);
        }

        private static void Build(int entityID) {
            global::LoggingBase<IComponent>.RpcDebug((object)entityID, "Send GimmickClient.Build()", (object[])null);
            System.IO.BinaryWriter writer = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(5434);
            global::Factory<int>.Instance.SerializeComplete(entityID, writer, null);
            Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(writer);
        }
    }

    /// <summary>
    /// Per-player stat and achievement updates, both sent only to the resolved Player.
    /// </summary>
    [Seltalia.Shared.RemoteStubForAttribute("GlobalPlatformManager")]
    public class RGlobalPlatformManager {
        public RGlobalPlatformManager() {
        }

        /// <summary>
        /// Same assert, resolve and return-on-null path as ErrorLog.Notify.
        /// </summary>
        public static void AddStat(Seltalia.Shared.OwnerEn player, Seltalia.Shared.SteamStat stat, float amount) {
            global::LoggingBase<IComponent>.Assert(Seltalia.Shared.OwnerExtensions.IsHuman(player), "Non-human player calling receiver required RPC: GlobalPlatformManager.AddStat");
            Seltalia.Shared.Player resolvedPlayer = Seltalia.Internal.Server.NetworkServer.Instance.GetPlayer(player);
            if (resolvedPlayer == null) {
                return;
            }
            AddStat(resolvedPlayer, stat, amount);
        }

        /// <summary>
        /// The stat value is written before the float amount; no check on the sign or size of
        /// amount happens here.
        /// </summary>
        public static void AddStat(Seltalia.Shared.Player player, Seltalia.Shared.SteamStat stat, float amount) {
            global::LoggingBase<IComponent>.RpcDebug((object)0, "Send GlobalPlatformManager.AddStat({0}, {1})", stat, amount);
            System.IO.BinaryWriter writer = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(7422);
            global::Factory<Seltalia.Shared.SteamStat>.Instance.SerializeComplete(stat, writer, null);
            global::Factory<float>.Instance.SerializeComplete(amount, writer, null);
            Seltalia.Internal.Server.NetworkServer.Instance.SendToClient(player, writer);
        }

        public static void SetAchievement(Seltalia.Shared.OwnerEn player, Seltalia.Shared.SteamAchievement achievement) {
            global::LoggingBase<IComponent>.Assert(Seltalia.Shared.OwnerExtensions.IsHuman(player), "Non-human player calling receiver required RPC: GlobalPlatformManager.SetAchievement");
            Seltalia.Shared.Player resolvedPlayer = Seltalia.Internal.Server.NetworkServer.Instance.GetPlayer(player);
            if (resolvedPlayer == null) {
                return;
            }
            SetAchievement(resolvedPlayer, achievement);
        }

        public static void SetAchievement(Seltalia.Shared.Player player, Seltalia.Shared.SteamAchievement achievement) {
            global::LoggingBase<IComponent>.RpcDebug((object)0, "Send GlobalPlatformManager.SetAchievement({0})", achievement);
            System.IO.BinaryWriter writer = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(7908);
            global::Factory<Seltalia.Shared.SteamAchievement>.Instance.SerializeComplete(achievement, writer, null);
            Seltalia.Internal.Server.NetworkServer.Instance.SendToClient(player, writer);
        }
    }

    /// <summary>
    /// ConsiderMoveCameraFromTeleportToTarget and StartCameraShake go to one player; the follow,
    /// move and stop commands go to all clients.
    /// </summary>
    [Seltalia.Shared.RemoteStubForAttribute("GodsCamera")]
    public class RGodsCamera {
        public RGodsCamera() {
        }

        public static void ConsiderMoveCameraFromTeleportToTarget(Seltalia.Shared.OwnerEn player, Entity obj, global::Pos teleporterPosition, global::Pos targetPosition) {
            global::LoggingBase<IComponent>.Assert(Seltalia.Shared.OwnerExtensions.IsHuman(player), "Non-human player calling receiver required RPC: GodsCamera.ConsiderMoveCameraFromTeleportToTarget");
            Seltalia.Shared.Player resolvedPlayer = Seltalia.Internal.Server.NetworkServer.Instance.GetPlayer(player);
            if (resolvedPlayer == null) {
                return;
            }
            ConsiderMoveCameraFromTeleportToTarget(resolvedPlayer, obj, teleporterPosition, targetPosition);
        }

        /// <summary>
        /// After the entity, the teleporter position is written first and the target position
        /// second, matching the parameter order.
        /// </summary>
        public static void ConsiderMoveCameraFromTeleportToTarget(Seltalia.Shared.Player player, Entity obj, global::Pos teleporterPosition, global::Pos targetPosition) {
            global::LoggingBase<IComponent>.RpcDebug((object)0, "Send GodsCamera.ConsiderMoveCameraFromTeleportToTarget({0}, {1}, {2})", obj, teleporterPosition, targetPosition);
            System.IO.BinaryWriter writer = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(4162);
            global::Factory<Entity>.Instance.SerializeComplete(obj, writer, null);
            global::Factory<global::Pos>.Instance.SerializeComplete(teleporterPosition, writer, null);
            global::Factory<global::Pos>.Instance.SerializeComplete(targetPosition, writer, null);
            Seltalia.Internal.Server.NetworkServer.Instance.SendToClient(player, writer);
        }

        /// <summary>
        /// duration and offset are passed through unchanged; nothing here checks for zero or
        /// negative values.
        /// </summary>
        public static void MoveCameraFollowEntity(IComponent target, float duration, global::Pos offset) {
            global::LoggingBase<IComponent>.RpcDebug((object)0, "Send GodsCamera.MoveCameraFollowEntity({0}, {1}, {2})", target, duration, offset);
            System.IO.BinaryWriter writer = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(4380);
            global::Factory<IComponent>.Instance.SerializeComplete(target, writer, null);
            global::Factory<float>.Instance.SerializeComplete(duration, writer, null);
            global::Factory<global::Pos>.Instance.SerializeComplete(offset, writer, null);
            Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(writer);
        }

        /// <summary>
        /// Same three-field layout as MoveCameraFollowEntity with a Pos in place of the component,
        /// told apart by its header number.
        /// </summary>
        public static void MoveCameraToPos(global::Pos pos, float duration, global::Pos offset) {
            global::LoggingBase<IComponent>.RpcDebug((object)0, "Send GodsCamera.MoveCameraToPos({0}, {1}, {2})", pos, duration, offset);
            System.IO.BinaryWriter writer = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(5297);
            global::Factory<global::Pos>.Instance.SerializeComplete(pos, writer, null);
            global::Factory<float>.Instance.SerializeComplete(duration, writer, null);
            global::Factory<global::Pos>.Instance.SerializeComplete(offset, writer, null);
            Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(writer);
        }

        /// <summary>
        /// Header only, like EvilHandText.Clear.
        /// </summary>
        public static void StopCameraFollow() {
            global::LoggingBase<IComponent>.RpcDebug((object)0, "Send GodsCamera.StopCameraFollow()", (object[])null);
            System.IO.BinaryWriter writer = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(4746);
            Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(writer);
        }

        public static void StartCameraShake(Seltalia.Shared.OwnerEn player, float force, float duration) {
            global::LoggingBase<IComponent>.Assert(Seltalia.Shared.OwnerExtensions.IsHuman(player), "Non-human player calling receiver required RPC: GodsCamera.StartCameraShake");
            Seltalia.Shared.Player resolvedPlayer = Seltalia.Internal.Server.NetworkServer.Instance.GetPlayer(player);
            if (resolvedPlayer == null) {
                return;
            }
            StartCameraShake(resolvedPlayer, force, duration);
        }

        /// <summary>
        /// force is written before duration; swapping the arguments at a call site swaps them in
        /// the message.
        /// </summary>
        public static void StartCameraShake(Seltalia.Shared.Player player, float force, float duration) {
            global::LoggingBase<IComponent>.RpcDebug((object)0, "Send GodsCamera.StartCameraShake({0}, {1})", force, duration);
            System.IO.BinaryWriter writer = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(6993);
            global::Factory<float>.Instance.SerializeComplete(force, writer, null);
            global::Factory<float>.Instance.SerializeComplete(duration, writer, null);
            Seltalia.Internal.Server.NetworkServer.Instance.SendToClient(player, writer);
        }
    }

    /// <summary>
    /// Broadcasts one combat damage event to all clients.
    /// </summary>
    [Seltalia.Shared.RemoteStubForAttribute("HealthBasedAttachments")]
    public class RHealthBasedAttachments {
        public RHealthBasedAttachments() {
        }

        /// <summary>
        /// Both entities are written whole, not as Ids, in the order target then attacker, followed
        /// by damage and isCrit; this method has no entity-addressed overloads.
        /// </summary>
        public static void ReceiveCombatDamage(Entity target, Entity attacker, float damage, bool isCrit) {
            global::LoggingBase<IComponent>.RpcDebug((object)0, "Send HealthBasedAttachments.ReceiveCombatDamage({0}, {1}, {2}, {3})", target, attacker, damage, isCrit);
            System.IO.BinaryWriter writer = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(7441);
            global::Factory<Entity>.Instance.SerializeComplete(target, writer, null);
            global::Factory<Entity>.Instance.SerializeComplete(attacker, writer, null);
            global::Factory<float>.Instance.SerializeComplete(damage, writer, null);
            global::Factory<bool>.Instance.SerializeComplete(isCrit, writer, null);
            Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(writer);
        }
    }
}
