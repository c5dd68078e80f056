/*
 * Sends client requests to the server as remote procedure calls, with one static class per
 * server-side type named in its RemoteStubFor attribute. Every stub runs the same sequence: log
 * the call through Log.RpcInfo, get a BinaryWriter that already holds the call header from
 * NetworkClient.Instance.SerializeRpcHeader, write each argument in parameter order through
 * Factory<T>.Instance.SerializeComplete, and pass the writer to SendToServer. Stubs that act on
 * one entity come as a GameObject overload and a Component overload, which both resolve a server
 * entity id through UtilsClient.GetServerEntityId and forward to a private int overload that
 * writes that id before the other arguments. Every stub returns void and reads no reply, and the
 * classes keep no state of their own beyond the shared NetworkClient.Instance.
 */
using System.IO;
using Seltalia.Shared;
using Seltalia.Internal.Client;

namespace Seltalia.Client {

	/// <summary>
	/// The attribute names the server-side type whose method calls this class mirrors; the class
	/// name is that name with an R prefix.
	/// </summary>
	[RemoteStubFor("EvilnessManager")]
	public class REvilnessManager {
		/// <summary>
		/// Not tied to any entity, so the log call gets 0 as its entity argument and the payload
		/// after the header is only the float.
		/// </summary>
		public static void GiveEvilnessCheat(float amount) {
			Log.RpcInfo(0, "Send EvilnessManager.GiveEvilnessCheat({0})", amount);
			// The writer comes back with the header already written, so anything written to it
			// afterwards lands after that header; the constant is the only thing that differs in
			// this step from one stub to the next.
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(8747);
			// Arguments go out in the order the receiving side reads them back from the binary
			// stream, so reordering or inserting a write here shifts every value after it.
			Factory<float>.Instance.SerializeComplete(amount, impl_writer, null);
			// Once the writer is handed over, this method does nothing more with it.
			NetworkClient.Instance.SendToServer(impl_writer);
		}
	}

	/// <summary>
	/// Entity-targeted stubs have two public entry points and a private worker, so callers can pass
	/// either the GameObject or any Component on it.
	/// </summary>
	[RemoteStubFor("FillManager")]
	public class RFillManager {
		/// <summary>
		/// Resolves the object to its server entity id and forwards to the private int overload;
		/// the list is passed through untouched.
		/// </summary>
		public static void ToggleMarkFilled(UnityEngine.GameObject gameObject, System.Collections.Generic.List<SeltaliaAsync.Evil.Tile> tiles) {
			ToggleMarkFilled(UtilsClient.GetServerEntityId(gameObject), tiles);
		}

		/// <summary>
		/// Same as the GameObject overload, but takes a Component and resolves it through the
		/// Component overload of GetServerEntityId.
		/// </summary>
		public static void ToggleMarkFilled(UnityEngine.Component comp, System.Collections.Generic.List<SeltaliaAsync.Evil.Tile> tiles) {
			ToggleMarkFilled(UtilsClient.GetServerEntityId(comp), tiles);
		}

		/// <summary>
		/// Private so that callers cannot pass a raw int; they must go through one of the two
		/// public overloads, which fill in the entity id.
		/// </summary>
		private static void ToggleMarkFilled(int entityID, System.Collections.Generic.List<SeltaliaAsync.Evil.Tile> tiles) {
			// The entity id goes into the log call's first argument, not into the format string,
			// so the message shows only the tile list.
			Log.RpcInfo(entityID, "Send FillManager.ToggleMarkFilled({0})", tiles);
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(11783);
			// The entity id is always written first, right after the header, in every
			// entity-targeted stub in this file.
			Factory<int>.Instance.SerializeComplete(entityID, impl_writer, null);
			// For a call with tiles A and B, the payload is the header, then the entity id, then
			// the list serialized as one value by the List<Tile> factory.
			Factory<System.Collections.Generic.List<SeltaliaAsync.Evil.Tile>>.Instance.SerializeComplete(tiles, impl_writer, null);
			NetworkClient.Instance.SendToServer(impl_writer);
		}
	}

	/// <summary>
	/// Both stubs here carry no arguments, so the header alone makes up the message.
	/// </summary>
	[RemoteStubFor("GameOverManager")]
	public class RGameOverManager {
		/// <summary>
		/// Nothing is written after the header; the constant given to SerializeRpcHeader is all
		/// that separates this call from CheatLoseGame.
		/// </summary>
		public static void CheatWinGame() {
			Log.RpcInfo(0, "Send GameOverManager.CheatWinGame()");
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(11138);
			NetworkClient.Instance.SendToServer(impl_writer);
		}

		public static void CheatLoseGame() {
			Log.RpcInfo(0, "Send GameOverManager.CheatLoseGame()");
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(10643);
			NetworkClient.Instance.SendToServer(impl_writer);
		}
	}

	/// <summary>
	/// A single global stub; the owner is sent as an argument instead of being taken from an entity
	/// id.
	/// </summary>
	[RemoteStubFor("Gimmick")]
	public class RGimmick {
		/// <summary>
		/// Sends the owner, template and location as three values in that order, with no entity id
		/// in front.
		/// </summary>
		public static void BuildGimmick(OwnerEn owner, Template template, PosHead location) {
			Log.RpcInfo(0, "Send Gimmick.BuildGimmick({0}, {1}, {2})", owner, template, location);
			// Payload order after this header: OwnerEn, then Template, then PosHead.
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(9600);
			Factory<OwnerEn>.Instance.SerializeComplete(owner, impl_writer, null);
			Factory<Template>.Instance.SerializeComplete(template, impl_writer, null);
			Factory<PosHead>.Instance.SerializeComplete(location, impl_writer, null);
			NetworkClient.Instance.SendToServer(impl_writer);
		}
	}

	/// <summary>
	/// Declares no stub methods, so no call is ever sent through this class; the same holds for
	/// RHeroicPerk, RHiringInfo, RMenuHotkey and RRtsSkillItem.
	/// </summary>
	[RemoteStubFor("GimmickDimensionRequirement")]
	public class RGimmickDimensionRequirement {
	}

	[RemoteStubFor("HeroicPerk")]
	public class RHeroicPerk {
	}

	[RemoteStubFor("HiringInfo")]
	public class RHiringInfo {
	}

	/// <summary>
	/// Carries one global stub that reports the client's idle state.
	/// </summary>
	[RemoteStubFor("IdleManager")]
	public class RIdleManager {
		/// <summary>
		/// Writes the float first and the bool second, so for 12.5 seconds with no activity the
		/// payload is 12.5 followed by false.
		/// </summary>
		public static void Idled(float secondsIdle, bool hasDoneAnything) {
			Log.RpcInfo(0, "Send IdleManager.Idled({0}, {1})", secondsIdle, hasDoneAnything);
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(10715);
			Factory<float>.Instance.SerializeComplete(secondsIdle, impl_writer, null);
			Factory<bool>.Instance.SerializeComplete(hasDoneAnything, impl_writer, null);
			NetworkClient.Instance.SendToServer(impl_writer);
		}
	}

	[RemoteStubFor("MenuHotkey")]
	public class RMenuHotkey {
	}

	/// <summary>
	/// Lobby, session and server-control calls; none of them target an entity, so each one logs
	/// with 0 and sends only its listed arguments.
	/// </summary>
	[RemoteStubFor("NetworkServer")]
	public class RNetworkServer {
		/// <summary>
		/// Identifies the player by a 64-bit unique id rather than by an index.
		/// </summary>
		public static void KickPlayer(System.UInt64 uniqueId) {
			Log.RpcInfo(0, "Send NetworkServer.KickPlayer({0})", uniqueId);
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(70);
			Factory<System.UInt64>.Instance.SerializeComplete(uniqueId, impl_writer, null);
			NetworkClient.Instance.SendToServer(impl_writer);
		}

		/// <summary>
		/// Both indices are written as ints, source first and destination second; swapping the two
		/// writes would reverse the move.
		/// </summary>
		public static void MovePlayer(int fromIdx, int toIdx) {
			Log.RpcInfo(0, "Send NetworkServer.MovePlayer({0}, {1})", fromIdx, toIdx);
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(64);
			Factory<int>.Instance.SerializeComplete(fromIdx, impl_writer, null);
			Factory<int>.Instance.SerializeComplete(toIdx, impl_writer, null);
			NetworkClient.Instance.SendToServer(impl_writer);
		}

		/// <summary>
		/// Sends three values: the UInt64 id, one faction, and the whole faction array as a single
		/// value through the array factory.
		/// </summary>
		public static void SetFaction(System.UInt64 uniqueId, Seltalia.Shared.PlayerFaction faction, Seltalia.Shared.PlayerFaction[] availableFactions) {
			Log.RpcInfo(0, "Send NetworkServer.SetFaction({0}, {1}, {2})", uniqueId, faction, availableFactions);
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(65);
			Factory<System.UInt64>.Instance.SerializeComplete(uniqueId, impl_writer, null);
			Factory<Seltalia.Shared.PlayerFaction>.Instance.SerializeComplete(faction, impl_writer, null);
			// The array goes out in one SerializeComplete call, so its length and layout depend on
			// that factory rather than on this method.
			Factory<Seltalia.Shared.PlayerFaction[]>.Instance.SerializeComplete(availableFactions, impl_writer, null);
			NetworkClient.Instance.SendToServer(impl_writer);
		}

		public static void SetColorIndex(System.UInt64 uniqueId, int index) {
			Log.RpcInfo(0, "Send NetworkServer.SetColorIndex({0}, {1})", uniqueId, index);
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(72);
			Factory<System.UInt64>.Instance.SerializeComplete(uniqueId, impl_writer, null);
			Factory<int>.Instance.SerializeComplete(index, impl_writer, null);
			NetworkClient.Instance.SendToServer(impl_writer);
		}

		public static void SetReadyInLobby(System.UInt64 uniqueId, bool ready) {
			Log.RpcInfo(0, "Send NetworkServer.SetReadyInLobby({0}, {1})", uniqueId, ready);
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(71);
			Factory<System.UInt64>.Instance.SerializeComplete(uniqueId, impl_writer, null);
			Factory<bool>.Instance.SerializeComplete(ready, impl_writer, null);
			NetworkClient.Instance.SendToServer(impl_writer);
		}

		/// <summary>
		/// Scene and mode are written in parameter order, with SceneInfo first and GameMode second.
		/// </summary>
		public static void SetScene(Seltalia.Shared.SceneInfo sceneInfo, Seltalia.Shared.GameMode mode) {
			Log.RpcInfo(0, "Send NetworkServer.SetScene({0}, {1})", sceneInfo, mode);
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(67);
			Factory<Seltalia.Shared.SceneInfo>.Instance.SerializeComplete(sceneInfo, impl_writer, null);
			Factory<Seltalia.Shared.GameMode>.Instance.SerializeComplete(mode, impl_writer, null);
			NetworkClient.Instance.SendToServer(impl_writer);
		}

		/// <summary>
		/// The whole settings object is passed to its factory as one value.
		/// </summary>
		public static void SetGameSettings(Seltalia.Shared.GameSettings settings) {
			Log.RpcInfo(0, "Send NetworkServer.SetGameSettings({0})", settings);
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(68);
			Factory<Seltalia.Shared.GameSettings>.Instance.SerializeComplete(settings, impl_writer, null);
			NetworkClient.Instance.SendToServer(impl_writer);
		}

		/// <summary>
		/// Both arguments are strings written one after the other, map name first, so the reader
		/// has to take them in the same order.
		/// </summary>
		public static void BootServerMap(string mapname, string audioLanguage) {
			Log.RpcInfo(0, "Send NetworkServer.BootServerMap({0}, {1})", mapname, audioLanguage);
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(81);
			Factory<string>.Instance.SerializeComplete(mapname, impl_writer, null);
			Factory<string>.Instance.SerializeComplete(audioLanguage, impl_writer, null);
			NetworkClient.Instance.SendToServer(impl_writer);
		}

		public static void BootServerSaveGame(string savename, string audioLanguage) {
			Log.RpcInfo(0, "Send NetworkServer.BootServerSaveGame({0}, {1})", savename, audioLanguage);
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(82);
			Factory<string>.Instance.SerializeComplete(savename, impl_writer, null);
			Factory<string>.Instance.SerializeComplete(audioLanguage, impl_writer, null);
			NetworkClient.Instance.SendToServer(impl_writer);
		}

		/// <summary>
		/// Same layout as the boot stubs, but the first value is a SceneInfo rather than a string.
		/// </summary>
		public static void StartGame(Seltalia.Shared.SceneInfo info, string audioLanguage) {
			Log.RpcInfo(0, "Send NetworkServer.StartGame({0}, {1})", info, audioLanguage);
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(88);
			Factory<Seltalia.Shared.SceneInfo>.Instance.SerializeComplete(info, impl_writer, null);
			Factory<string>.Instance.SerializeComplete(audioLanguage, impl_writer, null);
			NetworkClient.Instance.SendToServer(impl_writer);
		}

		/// <summary>
		/// Sends a BootServerParameter followed by the audio language string.
		/// </summary>
		public static void StartGameWithBootParam(Seltalia.Shared.BootServerParameter param, string audioLanguage) {
			Log.RpcInfo(0, "Send NetworkServer.StartGameWithBootParam({0}, {1})", param, audioLanguage);
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(80);
			Factory<Seltalia.Shared.BootServerParameter>.Instance.SerializeComplete(param, impl_writer, null);
			Factory<string>.Instance.SerializeComplete(audioLanguage, impl_writer, null);
			NetworkClient.Instance.SendToServer(impl_writer);
		}

		/// <summary>
		/// Takes no arguments; the header is the whole message.
		/// </summary>
		public static void PlayerHasLoadedMap() {
			Log.RpcInfo(0, "Send NetworkServer.PlayerHasLoadedMap()");
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(83);
			NetworkClient.Instance.SendToServer(impl_writer);
		}

		/// <summary>
		/// Another header-only message.
		/// </summary>
		public static void ForceStartGame() {
			Log.RpcInfo(0, "Send NetworkServer.ForceStartGame()");
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(84);
			NetworkClient.Instance.SendToServer(impl_writer);
		}

		public static void ShutdownServer() {
			Log.RpcInfo(0, "Send NetworkServer.ShutdownServer()");
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(96);
			NetworkClient.Instance.SendToServer(impl_writer);
		}

		/// <summary>
		/// The float is written without any range check, so whatever value the caller passes is
		/// what gets sent.
		/// </summary>
		public static void SetServerSpeed(float speed) {
			Log.RpcInfo(0, "Send NetworkServer.SetServerSpeed({0})", speed);
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(112);
			Factory<float>.Instance.SerializeComplete(speed, impl_writer, null);
			NetworkClient.Instance.SendToServer(impl_writer);
		}

		/// <summary>
		/// Header-only; calling it twice produces two separate messages.
		/// </summary>
		public static void DoOneServerStep() {
			Log.RpcInfo(0, "Send NetworkServer.DoOneServerStep()");
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(113);
			NetworkClient.Instance.SendToServer(impl_writer);
		}

		/// <summary>
		/// The file name is written before the client data object, so the payload holds a string
		/// followed by a SavedClientData.
		/// </summary>
		public static void DoSaveGame(string filename, Seltalia.Shared.SavedClientData clientData) {
			Log.RpcInfo(0, "Send NetworkServer.DoSaveGame({0}, {1})", filename, clientData);
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(85);
			Factory<string>.Instance.SerializeComplete(filename, impl_writer, null);
			Factory<Seltalia.Shared.SavedClientData>.Instance.SerializeComplete(clientData, impl_writer, null);
			NetworkClient.Instance.SendToServer(impl_writer);
		}

		public static void DeleteSaveGame(string filename) {
			Log.RpcInfo(0, "Send NetworkServer.DeleteSaveGame({0})", filename);
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(86);
			Factory<string>.Instance.SerializeComplete(filename, impl_writer, null);
			NetworkClient.Instance.SendToServer(impl_writer);
		}

		public static void ScanAvailableScenes() {
			Log.RpcInfo(0, "Send NetworkServer.ScanAvailableScenes()");
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(66);
			NetworkClient.Instance.SendToServer(impl_writer);
		}

		public static void ReloadConfig() {
			Log.RpcInfo(0, "Send NetworkServer.ReloadConfig()");
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(87);
			NetworkClient.Instance.SendToServer(impl_writer);
		}

		/// <summary>
		/// Sends the chat line and then the recipient, both as single values.
		/// </summary>
		public static void IngameChatMessage(Seltalia.Shared.ChatLine line, Seltalia.Shared.OwnerEn recipient) {
			Log.RpcInfo(0, "Send NetworkServer.IngameChatMessage({0}, {1})", line, recipient);
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(73);
			Factory<Seltalia.Shared.ChatLine>.Instance.SerializeComplete(line, impl_writer, null);
			Factory<Seltalia.Shared.OwnerEn>.Instance.SerializeComplete(recipient, impl_writer, null);
			NetworkClient.Instance.SendToServer(impl_writer);
		}
	}

	/// <summary>
	/// Notification deletion is entity-targeted, so it follows the GameObject and Component
	/// overload pattern.
	/// </summary>
	[RemoteStubFor("NotificationManager")]
	public class RNotificationManager {
		/// <summary>
		/// Forwards the resolved entity id together with the notification id.
		/// </summary>
		public static void DeleteNotification(UnityEngine.GameObject gameObject, int id) {
			DeleteNotification(UtilsClient.GetServerEntityId(gameObject), id);
		}

		public static void DeleteNotification(UnityEngine.Component comp, int id) {
			DeleteNotification(UtilsClient.GetServerEntityId(comp), id);
		}

		/// <summary>
		/// Two ints follow the header, entity id first and notification id second; for entity 7 and
		/// notification 3 the payload is 7 then 3.
		/// </summary>
		private static void DeleteNotification(int entityID, int id) {
			Log.RpcInfo(entityID, "Send NotificationManager.DeleteNotification({0})", id);
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(10146);
			Factory<int>.Instance.SerializeComplete(entityID, impl_writer, null);
			Factory<int>.Instance.SerializeComplete(id, impl_writer, null);
			NetworkClient.Instance.SendToServer(impl_writer);
		}
	}

	/// <summary>
	/// Unlike the entity-targeted stubs, this one has a single overload and sends the target
	/// GameObject itself.
	/// </summary>
	[RemoteStubFor("PlayerStats")]
	public class RPlayerStats {
		/// <summary>
		/// Not resolved to an entity id, so the log call gets 0 and the target goes into the format
		/// arguments.
		/// </summary>
		public static void DoUpgradeFromMenu(UnityEngine.GameObject target, string upgradeId) {
			Log.RpcInfo(0, "Send PlayerStats.DoUpgradeFromMenu({0}, {1})", target, upgradeId);
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(11882);
			// The GameObject is handed to the GameObject factory as a value instead of being
			// converted through UtilsClient.GetServerEntityId.
			Factory<UnityEngine.GameObject>.Instance.SerializeComplete(target, impl_writer, null);
			Factory<string>.Instance.SerializeComplete(upgradeId, impl_writer, null);
			NetworkClient.Instance.SendToServer(impl_writer);
		}
	}

	/// <summary>
	/// A click on a ring menu item is sent for a resolved entity, with a second Component passed
	/// through as an argument.
	/// </summary>
	[RemoteStubFor("RingMenuItem")]
	public class RRingMenuItem {
		/// <summary>
		/// Only the first argument is resolved to an entity id; the provider Component is forwarded
		/// as it is.
		/// </summary>
		public static void OnClick(UnityEngine.GameObject gameObject, UnityEngine.Component provider) {
			OnClick(UtilsClient.GetServerEntityId(gameObject), provider);
		}

		public static void OnClick(UnityEngine.Component comp, UnityEngine.Component provider) {
			OnClick(UtilsClient.GetServerEntityId(comp), provider);
		}

		/// <summary>
		/// The provider is logged and serialized, while the entity id only goes into the log call's
		/// first argument.
		/// </summary>
		private static void OnClick(int entityID, UnityEngine.Component provider) {
			Log.RpcInfo(entityID, "Send RingMenuItem.OnClick({0})", provider);
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(8285);
			Factory<int>.Instance.SerializeComplete(entityID, impl_writer, null);
			// The provider goes through the Component factory rather than GetServerEntityId, so
			// the two Components in this call take different paths onto the wire.
			Factory<UnityEngine.Component>.Instance.SerializeComplete(provider, impl_writer, null);
			NetworkClient.Instance.SendToServer(impl_writer);
		}
	}

	/// <summary>
	/// Room edits are global calls that name the affected tiles instead of taking an entity.
	/// </summary>
	[RemoteStubFor("Room")]
	public class RRoom {
		/// <summary>
		/// The list is serialized as one value, with no entity id in front of it.
		/// </summary>
		public static void RemoveRoom(System.Collections.Generic.List<SeltaliaAsync.Evil.Tile> tiles) {
			Log.RpcInfo(0, "Send Room.RemoveRoom({0})", tiles);
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(9842);
			Factory<System.Collections.Generic.List<SeltaliaAsync.Evil.Tile>>.Instance.SerializeComplete(tiles, impl_writer, null);
			NetworkClient.Instance.SendToServer(impl_writer);
		}

		/// <summary>
		/// Sends one Tile instead of a list, using the single-tile factory.
		/// </summary>
		public static void RemoveGimmick(SeltaliaAsync.Evil.Tile tile) {
			Log.RpcInfo(0, "Send Room.RemoveGimmick({0})", tile);
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(9304);
			Factory<SeltaliaAsync.Evil.Tile>.Instance.SerializeComplete(tile, impl_writer, null);
			NetworkClient.Instance.SendToServer(impl_writer);
		}

		/// <summary>
		/// The template name is written before the tile list.
		/// </summary>
		public static void CreateOrAdd(string templateName, System.Collections.Generic.List<SeltaliaAsync.Evil.Tile> tiles) {
			Log.RpcInfo(0, "Send Room.CreateOrAdd({0}, {1})", templateName, tiles);
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(9103);
			Factory<string>.Instance.SerializeComplete(templateName, impl_writer, null);
			Factory<System.Collections.Generic.List<SeltaliaAsync.Evil.Tile>>.Instance.SerializeComplete(tiles, impl_writer, null);
			NetworkClient.Instance.SendToServer(impl_writer);
		}
	}

	/// <summary>
	/// Workstation selection is entity-targeted, with three operations that each have GameObject
	/// and Component entry points.
	/// </summary>
	[RemoteStubFor("RoomCollection")]
	public class RRoomCollection {
		/// <summary>
		/// Resolves the collection's entity and forwards the station Component unchanged.
		/// </summary>
		public static void SetSelectedWorkstation(UnityEngine.GameObject gameObject, UnityEngine.Component station) {
			SetSelectedWorkstation(UtilsClient.GetServerEntityId(gameObject), station);
		}

		public static void SetSelectedWorkstation(UnityEngine.Component comp, UnityEngine.Component station) {
			SetSelectedWorkstation(UtilsClient.GetServerEntityId(comp), station);
		}

		private static void SetSelectedWorkstation(int entityID, UnityEngine.Component station) {
			Log.RpcInfo(entityID, "Send RoomCollection.SetSelectedWorkstation({0})", station);
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(9051);
			Factory<int>.Instance.SerializeComplete(entityID, impl_writer, null);
			Factory<UnityEngine.Component>.Instance.SerializeComplete(station, impl_writer, null);
			NetworkClient.Instance.SendToServer(impl_writer);
		}

		/// <summary>
		/// The next and previous variants take no argument beyond the entity.
		/// </summary>
		public static void SelectNextWorkstation(UnityEngine.GameObject gameObject) {
			SelectNextWorkstation(UtilsClient.GetServerEntityId(gameObject));
		}

		public static void SelectNextWorkstation(UnityEngine.Component comp) {
			SelectNextWorkstation(UtilsClient.GetServerEntityId(comp));
		}

		/// <summary>
		/// The payload is the entity id and nothing else.
		/// </summary>
		private static void SelectNextWorkstation(int entityID) {
			Log.RpcInfo(entityID, "Send RoomCollection.SelectNextWorkstation()");
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(8479);
			Factory<int>.Instance.SerializeComplete(entityID, impl_writer, null);
			NetworkClient.Instance.SendToServer(impl_writer);
		}

		/// <summary>
		/// Mirrors SelectNextWorkstation; only the header constant differs.
		/// </summary>
		public static void SelectPreviousWorkstation(UnityEngine.GameObject gameObject) {
			SelectPreviousWorkstation(UtilsClient.GetServerEntityId(gameObject));
		}

		public static void SelectPreviousWorkstation(UnityEngine.Component comp) {
			SelectPreviousWorkstation(UtilsClient.GetServerEntityId(comp));
		}

		/// <summary>
		/// Writes just the entity id, like SelectNextWorkstation.
		/// </summary>
		private static void SelectPreviousWorkstation(int entityID) {
			Log.RpcInfo(entityID, "Send RoomCollection.SelectPreviousWorkstation()");
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(10011);
			Factory<int>.Instance.SerializeComplete(entityID, impl_writer, null);
			NetworkClient.Instance.SendToServer(impl_writer);
		}
	}

	/// <summary>
	/// Unit orders; each stub targets the entity that receives the order.
	/// </summary>
	[RemoteStubFor("RtsControlledActivity")]
	public class RRtsControlledActivity {
		/// <summary>
		/// Forwards all five order arguments unchanged after resolving the entity.
		/// </summary>
		public static void MoveOrder(UnityEngine.GameObject gameObject, Pos targetPosition, Pos formationOffset, float formationSpeedFactor, bool attack, bool queue) {
			MoveOrder(UtilsClient.GetServerEntityId(gameObject), targetPosition, formationOffset, formationSpeedFactor, attack, queue);
		}

		public static void MoveOrder(UnityEngine.Component comp, Pos targetPosition, Pos formationOffset, float formationSpeedFactor, bool attack, bool queue) {
			MoveOrder(UtilsClient.GetServerEntityId(comp), targetPosition, formationOffset, formationSpeedFactor, attack, queue);
		}

		/// <summary>
		/// Six values follow the header: entity id, target position, formation offset, speed
		/// factor, attack flag and queue flag.
		/// </summary>
		private static void MoveOrder(int entityID, Pos targetPosition, Pos formationOffset, float formationSpeedFactor, bool attack, bool queue) {
			Log.RpcInfo(entityID, "Send RtsControlledActivity.MoveOrder({0}, {1}, {2}, {3}, {4})", targetPosition, formationOffset, formationSpeedFactor, attack, queue);
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(8413);
			// For a queued, non-attacking move of entity 12 at speed factor 0.5, the writes are
			// 12, the target, the offset, 0.5, false and true.
			Factory<int>.Instance.SerializeComplete(entityID, impl_writer, null);
			Factory<Pos>.Instance.SerializeComplete(targetPosition, impl_writer, null);
			Factory<Pos>.Instance.SerializeComplete(formationOffset, impl_writer, null);
			Factory<float>.Instance.SerializeComplete(formationSpeedFactor, impl_writer, null);
			Factory<bool>.Instance.SerializeComplete(attack, impl_writer, null);
			Factory<bool>.Instance.SerializeComplete(queue, impl_writer, null);
			NetworkClient.Instance.SendToServer(impl_writer);
		}

		/// <summary>
		/// Sets an order of a given type; the target unit is passed as a GameObject and is not
		/// resolved here.
		/// </summary>
		public static void SetOrder(UnityEngine.GameObject gameObject, Seltalia.Shared.OrderType type, Pos targetPosition, UnityEngine.GameObject targetUnit, bool queue) {
			SetOrder(UtilsClient.GetServerEntityId(gameObject), type, targetPosition, targetUnit, queue);
		}

		public static void SetOrder(UnityEngine.Component comp, Seltalia.Shared.OrderType type, Pos targetPosition, UnityEngine.GameObject targetUnit, bool queue) {
			SetOrder(UtilsClient.GetServerEntityId(comp), type, targetPosition, targetUnit, queue);
		}

		/// <summary>
		/// Writes the entity id, then the order type, target position, target unit and queue flag,
		/// in that order.
		/// </summary>
		private static void SetOrder(int entityID, Seltalia.Shared.OrderType type, Pos targetPosition, UnityEngine.GameObject targetUnit, bool queue) {
			Log.RpcInfo(entityID, "Send RtsControlledActivity.SetOrder({0}, {1}, {2}, {3})", type, targetPosition, targetUnit, queue);
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(8492);
			Factory<int>.Instance.SerializeComplete(entityID, impl_writer, null);
			Factory<Seltalia.Shared.OrderType>.Instance.SerializeComplete(type, impl_writer, null);
			Factory<Pos>.Instance.SerializeComplete(targetPosition, impl_writer, null);
			// The target unit goes through the GameObject factory, while the ordered entity itself
			// went through GetServerEntityId.
			Factory<UnityEngine.GameObject>.Instance.SerializeComplete(targetUnit, impl_writer, null);
			Factory<bool>.Instance.SerializeComplete(queue, impl_writer, null);
			NetworkClient.Instance.SendToServer(impl_writer);
		}
	}

	/// <summary>
	/// Stores a selection for one entity in a numbered slot.
	/// </summary>
	[RemoteStubFor("RTSSelectionManager")]
	public class RRTSSelectionManager {
		/// <summary>
		/// Resolves only the first argument; the selected entities stay as GameObjects.
		/// </summary>
		public static void SetRtsSelection(UnityEngine.GameObject gameObject, int slot, System.Collections.Generic.List<UnityEngine.GameObject> entities, string subselection) {
			SetRtsSelection(UtilsClient.GetServerEntityId(gameObject), slot, entities, subselection);
		}

		public static void SetRtsSelection(UnityEngine.Component comp, int slot, System.Collections.Generic.List<UnityEngine.GameObject> entities, string subselection) {
			SetRtsSelection(UtilsClient.GetServerEntityId(comp), slot, entities, subselection);
		}

		/// <summary>
		/// Writes the entity id and the slot as two ints, then the entity list, then the
		/// subselection string.
		/// </summary>
		private static void SetRtsSelection(int entityID, int slot, System.Collections.Generic.List<UnityEngine.GameObject> entities, string subselection) {
			Log.RpcInfo(entityID, "Send RTSSelectionManager.SetRtsSelection({0}, {1}, {2})", slot, entities, subselection);
			BinaryWriter impl_writer = NetworkClient.Instance.SerializeRpcHeader(9857);
			Factory<int>.Instance.SerializeComplete(entityID, impl_writer, null);
			Factory<int>.Instance.SerializeComplete(slot, impl_writer, null);
			// The whole list is serialized as one value by the List<GameObject> factory, so an
			// empty list is still written as a value.
			Factory<System.Collections.Generic.List<UnityEngine.GameObject>>.Instance.SerializeComplete(entities, impl_writer, null);
			Factory<string>.Instance.SerializeComplete(subselection, impl_writer, null);
			NetworkClient.Instance.SendToServer(impl_writer);
		}
	}

	/// <summary>
	/// Like the other empty stub classes, it declares no methods and sends nothing.
	/// </summary>
	[RemoteStubFor("RtsSkillItem")]
	public class RRtsSkillItem {
	}
}
