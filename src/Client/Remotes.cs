/*
 * Client-side send stubs, one class per server-side target named in RemoteStubFor. Each call logs
 * through MyLogger.RpcInfo and gets a writer from NetworkClient.SerializeRpcHeader with a fixed
 * number per method. It then writes the arguments with Factory<T>.Instance.SerializeComplete in
 * parameter order and sends the writer with SendToServer. Per-entity calls have public overloads
 * that take a GameObject or a Component, turn it into a server entity id with
 * UtilsClient.GetServerEntityId, and write that id first. Calls without an entity log with id 0
 * and write no id. Nothing is returned to the caller.
 */
using Seltalia.Shared;
namespace Seltalia.Client
{
    [RemoteStubFor("ServerEvilHand")]
    public class RServerEvilHand
    {
        /// <summary>
        /// The GameObject and Component overloads differ only in how the entity id is resolved;
        /// both go on to the private int overload.
        /// </summary>
        public static void SetPosition(UnityEngine.GameObject gameObject, Pos position, float height)
        {
            SetPosition(UtilsClient.GetServerEntityId(gameObject), position, height);
        }
        public static void SetPosition(UnityEngine.Component comp, Pos position, float height)
        {
            SetPosition(UtilsClient.GetServerEntityId(comp), position, height);
        }
        /// <summary>
        /// Payload order is entity id, position, then height, the same order as the log message
        /// arguments.
        /// </summary>
        private static void SetPosition(int entityID, Pos position, float height)
        {
            MyLogger.RpcInfo(entityID, "Send ServerEvilHand.SetPosition({0}, {1})", position, height);
            // The header number picks the remote method; each stub uses its own constant.
            var bw = Seltalia.Internal.Client.NetworkClient.Instance.SerializeRpcHeader(9795);
            Factory<int>.Instance.SerializeComplete(entityID, bw);
            Factory<Pos>.Instance.SerializeComplete(position, bw);
            Factory<float>.Instance.SerializeComplete(height, bw);
            // The writer is sent as filled, so any argument written after this point would not
            // reach the server.
            Seltalia.Internal.Client.NetworkClient.Instance.SendToServer(bw);
        }
        public static void TryPickup(UnityEngine.GameObject gameObject, UnityEngine.Component unit)
        {
            TryPickup(UtilsClient.GetServerEntityId(gameObject), unit);
        }
        public static void TryPickup(UnityEngine.Component comp, UnityEngine.Component unit)
        {
            TryPickup(UtilsClient.GetServerEntityId(comp), unit);
        }
        /// <summary>
        /// Payload is entity id followed by the unit component; the component goes through the
        /// Component factory rather than as an id.
        /// </summary>
        private static void TryPickup(int entityID, UnityEngine.Component unit)
        {
            MyLogger.RpcInfo(entityID, "Send ServerEvilHand.TryPickup({0})", unit);
            var bw = Seltalia.Internal.Client.NetworkClient.Instance.SerializeRpcHeader(9391);
            Factory<int>.Instance.SerializeComplete(entityID, bw);
            Factory<UnityEngine.Component>.Instance.SerializeComplete(unit, bw);
            Seltalia.Internal.Client.NetworkClient.Instance.SendToServer(bw);
        }
        public static void TryDrop(UnityEngine.GameObject gameObject, UnityEngine.Component unit, Pos place)
        {
            TryDrop(UtilsClient.GetServerEntityId(gameObject), unit, place);
        }
        public static void TryDrop(UnityEngine.Component comp, UnityEngine.Component unit, Pos place)
        {
            TryDrop(UtilsClient.GetServerEntityId(comp), unit, place);
        }
        /// <summary>
        /// Payload is entity id, unit component, then drop position.
        /// </summary>
        private static void TryDrop(int entityID, UnityEngine.Component unit, Pos place)
        {
            MyLogger.RpcInfo(entityID, "Send ServerEvilHand.TryDrop({0}, {1})", unit, place);
            var bw = Seltalia.Internal.Client.NetworkClient.Instance.SerializeRpcHeader(10722);
            Factory<int>.Instance.SerializeComplete(entityID, bw);
            Factory<UnityEngine.Component>.Instance.SerializeComplete(unit, bw);
            Factory<Pos>.Instance.SerializeComplete(place, bw);
            Seltalia.Internal.Client.NetworkClient.Instance.SendToServer(bw);
        }
        public static void FireUnit(UnityEngine.GameObject gameObject, UnityEngine.Component unit)
        {
            FireUnit(UtilsClient.GetServerEntityId(gameObject), unit);
        }
        public static void FireUnit(UnityEngine.Component comp, UnityEngine.Component unit)
        {
            FireUnit(UtilsClient.GetServerEntityId(comp), unit);
        }
        /// <summary>
        /// Entity id, then the unit the hand dropped into the dismiss hole.
        /// </summary>
        private static void FireUnit(int entityID, UnityEngine.Component unit)
        {
            MyLogger.RpcInfo(entityID, "Send ServerEvilHand.FireUnit({0})", unit);
            var bw = Seltalia.Internal.Client.NetworkClient.Instance.SerializeRpcHeader(8514);
            // Written in the same order as TryPickup, but under its own header number.
            Factory<int>.Instance.SerializeComplete(entityID, bw);
            Factory<UnityEngine.Component>.Instance.SerializeComplete(unit, bw);
            Seltalia.Internal.Client.NetworkClient.Instance.SendToServer(bw);
        }
    }
    [RemoteStubFor("Skill")]
    public class RSkill
    {
        /// <summary>
        /// Sends no entity id; the skill components go as one array, followed by the target game
        /// object. The log uses 0 in place of an id.
        /// </summary>
        public static void QueryCouldPerform(UnityEngine.Component[] skills, UnityEngine.GameObject target)
        {
            MyLogger.RpcInfo(0, "Send Skill.QueryCouldPerform({0}, {1})", skills, target);
            var bw = Seltalia.Internal.Client.NetworkClient.Instance.SerializeRpcHeader(9643);
            Factory<UnityEngine.Component[]>.Instance.SerializeComplete(skills, bw);
            Factory<UnityEngine.GameObject>.Instance.SerializeComplete(target, bw);
            Seltalia.Internal.Client.NetworkClient.Instance.SendToServer(bw);
        }
        public static void Cancel(UnityEngine.GameObject gameObject)
        {
            Cancel(UtilsClient.GetServerEntityId(gameObject));
        }
        public static void Cancel(UnityEngine.Component comp)
        {
            Cancel(UtilsClient.GetServerEntityId(comp));
        }
        /// <summary>
        /// Payload is only the entity id; the header number alone says what to do.
        /// </summary>
        private static void Cancel(int entityID)
        {
            MyLogger.RpcInfo(entityID, "Send Skill.Cancel()");
            var bw = Seltalia.Internal.Client.NetworkClient.Instance.SerializeRpcHeader(11511);
            Factory<int>.Instance.SerializeComplete(entityID, bw);
            Seltalia.Internal.Client.NetworkClient.Instance.SendToServer(bw);
        }
        public static void ToggleAutoCast(UnityEngine.GameObject gameObject)
        {
            ToggleAutoCast(UtilsClient.GetServerEntityId(gameObject));
        }
        public static void ToggleAutoCast(UnityEngine.Component comp)
        {
            ToggleAutoCast(UtilsClient.GetServerEntityId(comp));
        }
        /// <summary>
        /// Toggling leaves the new state to the receiver, while SetAutoCast below writes an
        /// explicit bool after the id.
        /// </summary>
        private static void ToggleAutoCast(int entityID)
        {
            MyLogger.RpcInfo(entityID, "Send Skill.ToggleAutoCast()");
            var bw = Seltalia.Internal.Client.NetworkClient.Instance.SerializeRpcHeader(10879);
            Factory<int>.Instance.SerializeComplete(entityID, bw);
            Seltalia.Internal.Client.NetworkClient.Instance.SendToServer(bw);
        }
        public static void SetAutoCast(UnityEngine.GameObject gameObject, bool isSet)
        {
            SetAutoCast(UtilsClient.GetServerEntityId(gameObject), isSet);
        }
        public static void SetAutoCast(UnityEngine.Component comp, bool isSet)
        {
            SetAutoCast(UtilsClient.GetServerEntityId(comp), isSet);
        }
        private static void SetAutoCast(int entityID, bool isSet)
        {
            MyLogger.RpcInfo(entityID, "Send Skill.SetAutoCast({0})", isSet);
            var bw = Seltalia.Internal.Client.NetworkClient.Instance.SerializeRpcHeader(9139);
            Factory<int>.Instance.SerializeComplete(entityID, bw);
            Factory<bool>.Instance.SerializeComplete(isSet, bw);
            Seltalia.Internal.Client.NetworkClient.Instance.SendToServer(bw);
        }
        /// <summary>
        /// Batch call with no entity id: the skill array, then the SkillData, then the queue flag.
        /// </summary>
        public static void ExecuteAll(UnityEngine.Component[] skills, SkillClient.SkillData data, bool queue)
        {
            MyLogger.RpcInfo(0, "Send Skill.ExecuteAll({0}, {1}, {2})", skills, data, queue);
            var bw = Seltalia.Internal.Client.NetworkClient.Instance.SerializeRpcHeader(8681);
            Factory<UnityEngine.Component[]>.Instance.SerializeComplete(skills, bw);
            Factory<SkillClient.SkillData>.Instance.SerializeComplete(data, bw);
            Factory<bool>.Instance.SerializeComplete(queue, bw);
            Seltalia.Internal.Client.NetworkClient.Instance.SendToServer(bw);
        }
    }
    [RemoteStubFor("SpellManager")]
    public class RSpellManager
    {
        /// <summary>
        /// Header only, with no payload.
        /// </summary>
        public static void FillManaCheat()
        {
            MyLogger.RpcInfo(0, "Send SpellManager.FillManaCheat()");
            var bw = Seltalia.Internal.Client.NetworkClient.Instance.SerializeRpcHeader(11200);
            Seltalia.Internal.Client.NetworkClient.Instance.SendToServer(bw);
        }
    }
    [RemoteStubFor("ThroneRoomSpawner")]
    public class RThroneRoomSpawner
    {
        public static void CancelOneToBeSpawned(UnityEngine.GameObject gameObject, int type)
        {
            CancelOneToBeSpawned(UtilsClient.GetServerEntityId(gameObject), type);
        }
        public static void CancelOneToBeSpawned(UnityEngine.Component comp, int type)
        {
            CancelOneToBeSpawned(UtilsClient.GetServerEntityId(comp), type);
        }
        private static void CancelOneToBeSpawned(int entityID, int type)
        {
            MyLogger.RpcInfo(entityID, "Send ThroneRoomSpawner.CancelOneToBeSpawned({0})", type);
            var bw = Seltalia.Internal.Client.NetworkClient.Instance.SerializeRpcHeader(9977);
            Factory<int>.Instance.SerializeComplete(entityID, bw);
            Factory<int>.Instance.SerializeComplete(type, bw);
            Seltalia.Internal.Client.NetworkClient.Instance.SendToServer(bw);
        }
    }
    /// <summary>
    /// Has no send methods.
    /// </summary>
    [RemoteStubFor("TileArea")]
    public class RTileArea
    {
    }
    [RemoteStubFor("TreasureManager")]
    public class RTreasureManager
    {
        /// <summary>
        /// Like FillManaCheat, the header is sent with no arguments.
        /// </summary>
        public static void FillGoldCheat()
        {
            MyLogger.RpcInfo(0, "Send TreasureManager.FillGoldCheat()");
            var bw = Seltalia.Internal.Client.NetworkClient.Instance.SerializeRpcHeader(9696);
            Seltalia.Internal.Client.NetworkClient.Instance.SendToServer(bw);
        }
    }
    [RemoteStubFor("WorkshopManager")]
    public class RWorkshopManager
    {
        /// <summary>
        /// Like FillManaCheat, the header is sent with no arguments.
        /// </summary>
        public static void FillWorkshopsCheat()
        {
            MyLogger.RpcInfo(0, "Send WorkshopManager.FillWorkshopsCheat()");
            var bw = Seltalia.Internal.Client.NetworkClient.Instance.SerializeRpcHeader(12242);
            Seltalia.Internal.Client.NetworkClient.Instance.SendToServer(bw);
        }
    }
    [RemoteStubFor("WorldImpl")]
    public class RWorldImpl
    {
        /// <summary>
        /// Payload is the template, then the spawn position; no entity id is written.
        /// </summary>
        public static void SpawnCheat(Template template, Pos location)
        {
            MyLogger.RpcInfo(0, "Send WorldImpl.SpawnCheat({0}, {1})", template, location);
            var bw = Seltalia.Internal.Client.NetworkClient.Instance.SerializeRpcHeader(9460);
            Factory<Template>.Instance.SerializeComplete(template, bw);
            Factory<Pos>.Instance.SerializeComplete(location, bw);
            Seltalia.Internal.Client.NetworkClient.Instance.SendToServer(bw);
        }
    }
}
