/*
 * Builds and sends server-to-client messages. Each sender logs through RpcDebug and gets a
 * BinaryWriter from NetworkServer.Instance.SerializeRpcHeader, called with a fixed integer; no two
 * methods here pass the same integer. It then appends each argument in parameter order with
 * Factory<T>.Instance.SerializeComplete and passes the writer to SendToAllClients or, for
 * player-targeted methods, SendToClient. Overloads taking an Entity or IComponent reduce it to the
 * entity's Id and forward to a private int overload, which writes that id ahead of the other
 * arguments. Overloads taking an OwnerEn resolve it to a Player with GetPlayer and forward.
 * Because every value goes into one stream back to back, reordering parameters changes the bytes
 * sent.
 */
using Seltalia.Shared;
#pragma warning disable
#pragma warning disable 0618
namespace Seltalia.Server {
	
	/// <summary>
	/// Declares no methods, so nothing can be sent through it; the attribute is its only content
	/// and ties it to the name given as a string.
	/// </summary>
	[Seltalia.Shared.RemoteStubFor("BuffManagerClient")]
public class RBuffManagerClient {
	}

}
#pragma warning restore 0618
#pragma warning restore
namespace Seltalia.Server {
	
	/// <summary>
	/// Also has no members beyond the RemoteStubFor attribute, so no message can be built from it.
	/// </summary>
	[Seltalia.Shared.RemoteStubFor("BuildRoomItemClient")]
public class RBuildRoomItemClient {
	}

}
#pragma warning restore 0618
#pragma warning restore
namespace Seltalia.Server {
	
	/// <summary>
	/// Two broadcasters for tile data, one for a single Tile and one for an array; neither targets
	/// a player or an entity id.
	/// </summary>
	[Seltalia.Shared.RemoteStubFor("BuildRoomMode")]
public class RBuildRoomMode {
	
	public static void RPlayRoomBuildEffectOneTile(SeltaliaAsync.Evil.Tile tile)
	{
		// The tile goes to RpcDebug as a single format argument for the {0} placeholder, with
		// entity id 0 because this call is not tied to an entity.
		global::LoggingBase<IComponent>.RpcDebug(0, "Send BuildRoomMode.RPlayRoomBuildEffectOneTile({0})", tile);
		// The header must be written first; the same writer then receives the payload, so the tile
		// bytes follow the header directly.
		global::System.IO.BinaryWriter rpcWriter_ = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(5300);
		Factory<SeltaliaAsync.Evil.Tile>.Instance.SerializeComplete(tile, rpcWriter_, null);
		// Broadcast with no filtering: every connected client receives the same bytes.
		Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(rpcWriter_);
	}
	
	public static void RPlayRoomBuildEffect(SeltaliaAsync.Evil.Tile[] tiles)
	{
		// The array is wrapped in a new object[] so it fills {0} as one value; a bare Tile[]
		// converts to object[] by array covariance and would be taken as the argument list itself.
		global::LoggingBase<IComponent>.RpcDebug(0, "Send BuildRoomMode.RPlayRoomBuildEffect({0})", new object[] { tiles });
		global::System.IO.BinaryWriter rpcWriter_ = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(6496);
		// The whole array is serialized as one Tile[] value rather than element by element, so an
		// empty array still produces a message carrying only the header and whatever the array
		// serializer writes for zero elements.
		Factory<SeltaliaAsync.Evil.Tile[]>.Instance.SerializeComplete(tiles, rpcWriter_, null);
		Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(rpcWriter_);
	}
	}

}
#pragma warning restore 0618
#pragma warning restore
namespace Seltalia.Server {
	
	[Seltalia.Shared.RemoteStubFor("ChatManager")]
public class RChatManager {
	
	public static void RecvIngameChat(Seltalia.Shared.OwnerEn player, Seltalia.Shared.ChatLine line)
	{
		// Checked before the lookup: the target must be a human player for this per-player
		// message.
		global::LoggingBase<IComponent>.Assert(player.IsHuman(), "Non-human player calling receiver required RPC: ChatManager.RecvIngameChat");
		var realPlayer_ = Seltalia.Internal.Server.NetworkServer.Instance.GetPlayer(player);
		// If the OwnerEn cannot be resolved to a Player, the message is dropped without sending or
		// reporting anything further.
		if (realPlayer_ == null) return;
		RecvIngameChat(realPlayer_, line);
	}
	
	/// <summary>
	/// The player is used only to route the message through SendToClient; it is not written into
	/// the payload, and the log line shows only the chat line.
	/// </summary>
	public static void RecvIngameChat(Seltalia.Shared.Player player, Seltalia.Shared.ChatLine line)
	{
		global::LoggingBase<IComponent>.RpcDebug(0, "Send ChatManager.RecvIngameChat({0})", line);
		global::System.IO.BinaryWriter rpcWriter_ = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(182);
		Factory<Seltalia.Shared.ChatLine>.Instance.SerializeComplete(line, rpcWriter_, null);
		Seltalia.Internal.Server.NetworkServer.Instance.SendToClient(player, rpcWriter_);
	}
	}

}
#pragma warning restore 0618
#pragma warning restore
namespace Seltalia.Server {
	
	/// <summary>
	/// Cinematic commands, all broadcast to every client; none carries an entity id or targets a
	/// player.
	/// </summary>
	[Seltalia.Shared.RemoteStubFor("CinematicManagerClient")]
public class RCinematicManagerClient {
	
	public static void ScreenFadeIn(float duration)
	{
		global::LoggingBase<IComponent>.RpcDebug(0, "Send CinematicManagerClient.ScreenFadeIn({0})", duration);
		global::System.IO.BinaryWriter rpcWriter_ = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(7808);
		// The float is written unchanged; nothing checks its range, so zero, negative or NaN
		// durations are sent as given.
		Factory<float>.Instance.SerializeComplete(duration, rpcWriter_, null);
		Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(rpcWriter_);
	}
	
	public static void ScreenFadeOut(float duration)
	{
		global::LoggingBase<IComponent>.RpcDebug(0, "Send CinematicManagerClient.ScreenFadeOut({0})", duration);
		global::System.IO.BinaryWriter rpcWriter_ = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(6483);
		Factory<float>.Instance.SerializeComplete(duration, rpcWriter_, null);
		Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(rpcWriter_);
	}
	
	public static void FlashBang()
	{
		// Casting null to object[] passes null as the argument array itself rather than as a
		// single null argument for a placeholder.
		global::LoggingBase<IComponent>.RpcDebug(0, "Send CinematicManagerClient.FlashBang()", (object[])null);
		// This message has no arguments, so the header alone is sent.
		global::System.IO.BinaryWriter rpcWriter_ = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(5365);
		Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(rpcWriter_);
	}
	
	public static void EnableCinematicMode()
	{
		global::LoggingBase<IComponent>.RpcDebug(0, "Send CinematicManagerClient.EnableCinematicMode()", (object[])null);
		// Like DisableCinematicMode below, this sends only a header; the two differ only in the
		// integer given to SerializeRpcHeader.
		global::System.IO.BinaryWriter rpcWriter_ = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(6378);
		Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(rpcWriter_);
	}
	
	public static void DisableCinematicMode()
	{
		global::LoggingBase<IComponent>.RpcDebug(0, "Send CinematicManagerClient.DisableCinematicMode()", (object[])null);
		global::System.IO.BinaryWriter rpcWriter_ = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(6251);
		Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(rpcWriter_);
	}
	}

}
#pragma warning restore 0618
#pragma warning restore
namespace Seltalia.Server {
	
	[Seltalia.Shared.RemoteStubFor("ClientNavAgent")]
public class RClientNavAgent {
	
	/// <summary>
	/// entity.Id is read without a null check, so a null entity throws NullReferenceException here
	/// before anything is logged or sent.
	/// </summary>
	public static void SetArrivalHeading(Entity entity, global::Heading heading)
	{
		SetArrivalHeading(entity.Id, heading);
	}
	
	/// <summary>
	/// Reads comp.Entity.Id directly; a null comp or a comp whose Entity is null throws at this
	/// line.
	/// </summary>
	public static void SetArrivalHeading(IComponent comp, global::Heading heading)
	{
		SetArrivalHeading(comp.Entity.Id, heading);
	}
	
	/// <summary>
	/// Private so callers must go through an Entity or IComponent. For example, a component whose
	/// entity Id is 42 writes the header, then 42, then the heading, and broadcasts.
	/// </summary>
	private static void SetArrivalHeading(int entityID, global::Heading heading)
	{
		global::LoggingBase<IComponent>.RpcDebug(entityID, "Send ClientNavAgent.SetArrivalHeading({0})", heading);
		global::System.IO.BinaryWriter rpcWriter_ = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(7594);
		Factory<int>.Instance.SerializeComplete(entityID, rpcWriter_, null);
		Factory<global::Heading>.Instance.SerializeComplete(heading, rpcWriter_, null);
		Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(rpcWriter_);
	}
	}

}
#pragma warning restore 0618
#pragma warning restore
namespace Seltalia.Server {
	
	/// <summary>
	/// Same entity-scoped pattern: both public overloads reduce to an entity id and forward to the
	/// private int overload.
	/// </summary>
	[Seltalia.Shared.RemoteStubFor("CollectiblePileClient")]
public class RCollectiblePileClient {
	
	public static void SetUpcomingVisualization(Entity entity, Seltalia.Shared.UpcomingCurrencyVariationInfo info)
	{
		SetUpcomingVisualization(entity.Id, info);
	}
	
	public static void SetUpcomingVisualization(IComponent comp, Seltalia.Shared.UpcomingCurrencyVariationInfo info)
	{
		SetUpcomingVisualization(comp.Entity.Id, info);
	}
	
	private static void SetUpcomingVisualization(int entityID, Seltalia.Shared.UpcomingCurrencyVariationInfo info)
	{
		global::LoggingBase<IComponent>.RpcDebug(entityID, "Send CollectiblePileClient.SetUpcomingVisualization({0})", info);
		global::System.IO.BinaryWriter rpcWriter_ = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(7547);
		// The entity id always precedes the info value in the stream.
		Factory<int>.Instance.SerializeComplete(entityID, rpcWriter_, null);
		Factory<Seltalia.Shared.UpcomingCurrencyVariationInfo>.Instance.SerializeComplete(info, rpcWriter_, null);
		Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(rpcWriter_);
	}
	}

}
#pragma warning restore 0618
#pragma warning restore
namespace Seltalia.Server { 
	
	/// <summary>
	/// Has no members beyond the attribute.
	/// </summary>
	[Seltalia.Shared.RemoteStubFor("CombatClient")]
public class RCombatClient {
	}

}
#pragma warning restore 0618
#pragma warning restore
namespace Seltalia.Server { 
	
	/// <summary>
	/// Has no members beyond the attribute.
	/// </summary>
	[Seltalia.Shared.RemoteStubFor("CommonBrainDataClient")]
public class RCommonBrainDataClient {
	}

}
#pragma warning restore 0618
#pragma warning restore
namespace Seltalia.Server {
	
	[Seltalia.Shared.RemoteStubFor("D2Console")]
public class RD2Console {
	
	/// <summary>
	/// Broadcasts a text message together with an integer type; the integer is written as given,
	/// with no validation.
	/// </summary>
	public static void MessageFromServer(string message, int type)
	{
		global::LoggingBase<IComponent>.RpcDebug(0, "Send D2Console.MessageFromServer({0}, {1})", message, type);
		global::System.IO.BinaryWriter rpcWriter_ = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(224);
		Factory<string>.Instance.SerializeComplete(message, rpcWriter_, null);
		Factory<int>.Instance.SerializeComplete(type, rpcWriter_, null);
		Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(rpcWriter_);
	}
	
	/// <summary>
	/// Resolves the OwnerEn to a Player and forwards. When GetPlayer returns null, the completions
	/// are not sent at all.
	/// </summary>
	public static void ReportCompletions(Seltalia.Shared.OwnerEn player, string[] completions)
	{
		global::LoggingBase<IComponent>.Assert(player.IsHuman(), "Non-human player calling receiver required RPC: D2Console.ReportCompletions");
		var realPlayer_ = Seltalia.Internal.Server.NetworkServer.Instance.GetPlayer(player);
		if (realPlayer_ == null) return;
		ReportCompletions(realPlayer_, completions);
	}
	
	public static void ReportCompletions(Seltalia.Shared.Player player, string[] completions)
	{
		global::LoggingBase<IComponent>.RpcDebug(0, "Send D2Console.ReportCompletions({0})", completions);
		global::System.IO.BinaryWriter rpcWriter_ = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(225);
		// The string array is serialized as one value, then sent only to the given player.
		Factory<string[]>.Instance.SerializeComplete(completions, rpcWriter_, null);
		Seltalia.Internal.Server.NetworkServer.Instance.SendToClient(player, rpcWriter_);
	}
	}

}
#pragma warning restore 0618
#pragma warning restore
namespace Seltalia.Server {
	
	[Seltalia.Shared.RemoteStubFor("Dialogs")]
public class RDialogs {
	
	/// <summary>
	/// The per-player route for dialog playback: it asserts a human target, resolves it, and
	/// returns silently if no Player is found.
	/// </summary>
	public static void Play(Seltalia.Shared.OwnerEn player, Seltalia.Shared.Loca.Entry loca, bool cancelAlreadyPlaying)
	{
		global::LoggingBase<IComponent>.Assert(player.IsHuman(), "Non-human player calling receiver required RPC: Dialogs.Play");
		var realPlayer_ = Seltalia.Internal.Server.NetworkServer.Instance.GetPlayer(player);
		if (realPlayer_ == null) return;
		Play(realPlayer_, loca, cancelAlreadyPlaying);
	}
	
	public static void Play(Seltalia.Shared.Player player, Seltalia.Shared.Loca.Entry loca, bool cancelAlreadyPlaying)
	{
		// The player is omitted from the log because it only chooses the recipient.
		global::LoggingBase<IComponent>.RpcDebug(0, "Send Dialogs.Play({0}, {1})", loca, cancelAlreadyPlaying);
		global::System.IO.BinaryWriter rpcWriter_ = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(4951);
		// The Loca.Entry is written before the bool, so the payload order is entry then flag.
		Factory<Seltalia.Shared.Loca.Entry>.Instance.SerializeComplete(loca, rpcWriter_, null);
		Factory<bool>.Instance.SerializeComplete(cancelAlreadyPlaying, rpcWriter_, null);
		Seltalia.Internal.Server.NetworkServer.Instance.SendToClient(player, rpcWriter_);
	}
	
	/// <summary>
	/// Unlike the entity-scoped helpers, this writes the Entity object itself through
	/// Factory&lt;Entity&gt; rather than an int id, and logs with id 0.
	/// </summary>
	public static void Play3D(Entity go, Seltalia.Shared.Loca.Entry loca)
	{
		global::LoggingBase<IComponent>.RpcDebug(0, "Send Dialogs.Play3D({0}, {1})", go, loca);
		global::System.IO.BinaryWriter rpcWriter_ = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(4104);
		Factory<Entity>.Instance.SerializeComplete(go, rpcWriter_, null);
		Factory<Seltalia.Shared.Loca.Entry>.Instance.SerializeComplete(loca, rpcWriter_, null);
		Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(rpcWriter_);
	}
	
	/// <summary>
	/// Serializes the Entity after the header and broadcasts; there is no player targeting.
	/// </summary>
	public static void Stop3D(Entity go)
	{
		global::LoggingBase<IComponent>.RpcDebug(0, "Send Dialogs.Stop3D({0})", go);
		global::System.IO.BinaryWriter rpcWriter_ = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(4438);
		Factory<Entity>.Instance.SerializeComplete(go, rpcWriter_, null);
		Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(rpcWriter_);
	}
	}

}
#pragma warning restore 0618
#pragma warning restore
namespace Seltalia.Server { 
	
	[Seltalia.Shared.RemoteStubFor("DoorClient")]
public class RDoorClient {
	}

}
#pragma warning restore 0618
#pragma warning restore
namespace Seltalia.Server { 
	
	[Seltalia.Shared.RemoteStubFor("DraggableClient")]
public class RDraggableClient {
	}

}
#pragma warning restore 0618
#pragma warning restore
namespace Seltalia.Server {
	
	[Seltalia.Shared.RemoteStubFor("DungeonInitializer")]
public class RDungeonInitializer {
	
	/// <summary>
	/// The list of string and int pairs is serialized as a single value and sent to every client.
	/// </summary>
	public static void SetClientPrefabIndicies(global::System.Collections.Generic.List<Seltalia.Shared.Pair<string, int>> clientPrefabIndicies)
	{
		global::LoggingBase<IComponent>.RpcDebug(0, "Send DungeonInitializer.SetClientPrefabIndicies({0})", clientPrefabIndicies);
		global::System.IO.BinaryWriter rpcWriter_ = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(6313);
		Factory<global::System.Collections.Generic.List<Seltalia.Shared.Pair<string, int>>>.Instance.SerializeComplete(clientPrefabIndicies, rpcWriter_, null);
		Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(rpcWriter_);
	}
	
	public static void _EditorCopyToClipboard(string s)
	{
		// Broadcasts the string to every client, not only one player.
		global::LoggingBase<IComponent>.RpcDebug(0, "Send DungeonInitializer._EditorCopyToClipboard({0})", s);
		global::System.IO.BinaryWriter rpcWriter_ = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(4896);
		Factory<string>.Instance.SerializeComplete(s, rpcWriter_, null);
		Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(rpcWriter_);
	}
	}

}
#pragma warning restore 0618
#pragma warning restore
namespace Seltalia.Server {
	
	/// <summary>
	/// Every sender here is entity-scoped. Each public pair of overloads forwards the entity id to
	/// a private overload that writes the id first and broadcasts.
	/// </summary>
	[Seltalia.Shared.RemoteStubFor("EffectStageReceiver")]
public class REffectStageReceiver {
	
	public static void Init(Entity entity, Skill.SkillData data, int executionId, bool loadGame)
	{
		Init(entity.Id, data, executionId, loadGame);
	}
	
	public static void Init(IComponent comp, Skill.SkillData data, int executionId, bool loadGame)
	{
		Init(comp.Entity.Id, data, executionId, loadGame);
	}
	
	/// <summary>
	/// Stream order is entity id, SkillData, executionId, then loadGame. For example, id 7, some
	/// data, execution 3 and false are written in that order after the header.
	/// </summary>
	private static void Init(int entityID, Skill.SkillData data, int executionId, bool loadGame)
	{
		global::LoggingBase<IComponent>.RpcDebug(entityID, "Send EffectStageReceiver.Init({0}, {1}, {2})", data, executionId, loadGame);
		global::System.IO.BinaryWriter rpcWriter_ = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(5890);
		Factory<int>.Instance.SerializeComplete(entityID, rpcWriter_, null);
		Factory<Skill.SkillData>.Instance.SerializeComplete(data, rpcWriter_, null);
		Factory<int>.Instance.SerializeComplete(executionId, rpcWriter_, null);
		Factory<bool>.Instance.SerializeComplete(loadGame, rpcWriter_, null);
		Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(rpcWriter_);
	}
	
	public static void TriggerEvent(Entity entity, Seltalia.Shared.SkillEvent ev)
	{
		TriggerEvent(entity.Id, ev);
	}
	
	public static void TriggerEvent(IComponent comp, Seltalia.Shared.SkillEvent ev)
	{
		TriggerEvent(comp.Entity.Id, ev);
	}
	
	/// <summary>
	/// Writes the entity id and then the SkillEvent value.
	/// </summary>
	private static void TriggerEvent(int entityID, Seltalia.Shared.SkillEvent ev)
	{
		global::LoggingBase<IComponent>.RpcDebug(entityID, "Send EffectStageReceiver.TriggerEvent({0})", ev);
		global::System.IO.BinaryWriter rpcWriter_ = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(8116);
		Factory<int>.Instance.SerializeComplete(entityID, rpcWriter_, null);
		Factory<Seltalia.Shared.SkillEvent>.Instance.SerializeComplete(ev, rpcWriter_, null);
		Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(rpcWriter_);
	}
	
	public static void TriggerOnHit(Entity entity, Skill.SkillData data, int executionId)
	{
		TriggerOnHit(entity.Id, data, executionId);
	}
	
	public static void TriggerOnHit(IComponent comp, Skill.SkillData data, int executionId)
	{
		TriggerOnHit(comp.Entity.Id, data, executionId);
	}
	
	/// <summary>
	/// Same layout as EffectNeverHits below: id, SkillData, executionId. Only the header integer
	/// tells the two messages apart.
	/// </summary>
	private static void TriggerOnHit(int entityID, Skill.SkillData data, int executionId)
	{
		global::LoggingBase<IComponent>.RpcDebug(entityID, "Send EffectStageReceiver.TriggerOnHit({0}, {1})", data, executionId);
		global::System.IO.BinaryWriter rpcWriter_ = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(6734);
		Factory<int>.Instance.SerializeComplete(entityID, rpcWriter_, null);
		Factory<Skill.SkillData>.Instance.SerializeComplete(data, rpcWriter_, null);
		Factory<int>.Instance.SerializeComplete(executionId, rpcWriter_, null);
		Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(rpcWriter_);
	}
	
	public static void EffectNeverHits(Entity entity, Skill.SkillData data, int executionId)
	{
		EffectNeverHits(entity.Id, data, executionId);
	}
	
	public static void EffectNeverHits(IComponent comp, Skill.SkillData data, int executionId)
	{
		EffectNeverHits(comp.Entity.Id, data, executionId);
	}
	
	/// <summary>
	/// executionId is passed through unchanged, the same as in Init and TriggerOnHit.
	/// </summary>
	private static void EffectNeverHits(int entityID, Skill.SkillData data, int executionId)
	{
		global::LoggingBase<IComponent>.RpcDebug(entityID, "Send EffectStageReceiver.EffectNeverHits({0}, {1})", data, executionId);
		global::System.IO.BinaryWriter rpcWriter_ = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(5161);
		Factory<int>.Instance.SerializeComplete(entityID, rpcWriter_, null);
		Factory<Skill.SkillData>.Instance.SerializeComplete(data, rpcWriter_, null);
		Factory<int>.Instance.SerializeComplete(executionId, rpcWriter_, null);
		Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(rpcWriter_);
	}
	
	public static void AddBuffTarget(Entity entity, Entity target)
	{
		AddBuffTarget(entity.Id, target);
	}
	
	public static void AddBuffTarget(IComponent comp, Entity target)
	{
		AddBuffTarget(comp.Entity.Id, target);
	}
	
	/// <summary>
	/// The source entity goes in as an int id, but the target goes in as a whole Entity through
	/// Factory&lt;Entity&gt;. The two are serialized differently within the same message.
	/// </summary>
	private static void AddBuffTarget(int entityID, Entity target)
	{
		global::LoggingBase<IComponent>.RpcDebug(entityID, "Send EffectStageReceiver.AddBuffTarget({0})", target);
		global::System.IO.BinaryWriter rpcWriter_ = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(4499);
		Factory<int>.Instance.SerializeComplete(entityID, rpcWriter_, null);
		Factory<Entity>.Instance.SerializeComplete(target, rpcWriter_, null);
		Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(rpcWriter_);
	}
	
	public static void RemoveBuffTarget(Entity entity, Entity target)
	{
		RemoveBuffTarget(entity.Id, target);
	}
	
	public static void RemoveBuffTarget(IComponent comp, Entity target)
	{
		RemoveBuffTarget(comp.Entity.Id, target);
	}
	
	/// <summary>
	/// Mirrors AddBuffTarget: id then target Entity, differing only in the header integer.
	/// </summary>
	private static void RemoveBuffTarget(int entityID, Entity target)
	{
		global::LoggingBase<IComponent>.RpcDebug(entityID, "Send EffectStageReceiver.RemoveBuffTarget({0})", target);
		global::System.IO.BinaryWriter rpcWriter_ = Seltalia.Internal.Server.NetworkServer.Instance.SerializeRpcHeader(6746);
		Factory<int>.Instance.SerializeComplete(entityID, rpcWriter_, null);
		Factory<Entity>.Instance.SerializeComplete(target, rpcWriter_, null);
		Seltalia.Internal.Server.NetworkServer.Instance.SendToAllClients(rpcWriter_);
	}
	}

}
#pragma warning restore 0618
#pragma warning restore
