/*
 * Runs a single chat connection to the master server and keeps a static chat history shared by
 * lobby and in-game chat. Init creates the one instance, DoUpdate must be called regularly to
 * drive it, and DeInit disposes it. Incoming master-server packets and in-game RPCs are both
 * turned into ChatLine objects and passed through AddChatLine, which appends them to History and
 * notifies OnNewChatMessage. Outgoing text goes through ParseAndSendMessage, which routes slash
 * commands to global, team or private sends and everything else to the in-game chat.
 */
using System.Collections.Generic;
using Seltalia.Internal.Client;
using System;
using static Seltalia.Shared.Loca;
using Seltalia.Shared;
using Seltalia.Shared.MasterServer;
using UnityEngine;

namespace Seltalia.Client
{
	[RPCClientClass]
	public class ChatManager: RakNetNetwork
	{
		/// <summary>
		/// The single live connection. It is null until Init and after DeInit, and the static
		/// members that use it do nothing while it is null.
		/// </summary>
		private static ChatManager instance;

		private string playerName;
		public static List<ChatLine> History = new List<ChatLine>();
		public static Action<ChatLine> OnNewChatMessage;
		
		/// <summary>
		/// Game time at which to retry the master connection; 0 means no retry is pending.
		/// </summary>
		private float reconnectAtGameTime;

		#region init/deinit

		private ChatManager()
			: base(true, false, false, 1, 0, 0)
		{
			AddSystemMessage(LocaManager.Get(Loca.ui_menu_master_connecting), true);

			// Uses the platform persona name and falls back to a localised default, so
			// DoSendGlobalMessage, which drops messages when the name is empty, can still send.
			playerName = GlobalPlatformManager.GetPersonaName();
			if (string.IsNullOrEmpty(playerName))
				playerName = LocaManager.Get(Loca.ui_menu_default_playername);
		}

		public override void Dispose()
		{
			Assert(instance == this, "LobbyChat.Dispose called but we're not registered as instance?");

			instance = null;
			base.Dispose();
		}

		#endregion

		/// <summary>
		/// Left empty, so timeout requests made through the base class have no effect on this
		/// connection.
		/// </summary>
		public override void SetTimeout(uint timeoutMs)
		{
		}

		#region network events
		protected override void OnMasterServerConnectionAccepted(RakNet.SystemAddress systemAddress, ulong guid)
		{
			base.OnMasterServerConnectionAccepted(systemAddress, guid);

			AddSystemMessage(LocaManager.Get(Loca.ui_menu_master_connecting_success), false);
			// Registers for quickgame notifications as soon as the master server accepts the
			// connection.
			SendNotifyMe();
		}

		protected override void OnMasterServerConnectionFailed(RakNet.SystemAddress systemAddress, ulong guid, RakNetNetwork.ConnectionFailedReason reason)
		{
			base.OnMasterServerConnectionFailed(systemAddress, guid, reason);

			AddSystemMessage(LocaManager.Get(Loca.ui_menu_master_connecting_failed), true);
			// Schedules a retry five seconds later, which Update performs.
			reconnectAtGameTime = Time.time + 5;
		}

		protected override void OnMasterServerDisconnected(RakNet.SystemAddress systemAddress, ulong guid)
		{
			base.OnMasterServerDisconnected(systemAddress, guid);
			AddSystemMessage(LocaManager.Get(Loca.ui_menu_master_disconnected), false);
			reconnectAtGameTime = Time.time + 5;
		}
		protected override void OnVersionMismatch(ushort requiredMasterServerVersion, ushort requiredGameVersion)
		{
			base.OnVersionMismatch(requiredMasterServerVersion, requiredGameVersion);

			AddSystemMessage(LocaManager.Get(Loca.ui_menu_version_mismatch), false);
		}
		
		#endregion

		protected override void OnSomeoneWaitsForQuickgamePlayers()
		{
			base.OnSomeoneWaitsForQuickgamePlayers();
			AddMessage(LocaManager.Get(Loca.ui_menu_multiplayer_someone_pressed_quickgame), ChatLineType.Quickgame, false);
		}
		
		protected override void OnChatRecvMessage(RakNet.Packet packet)
		{
			base.OnChatRecvMessage(packet);
			LogInfo("RakNetNetwork.OnChatRecvMessage()");
			
			// Packet layout: byte 0 is the message id, bytes 1-8 the receiver GUID, 9-16 the
			// sender GUID, 17 the line type and 18 the name length n. Then come n name bytes, a
			// 2-byte message length m and m message bytes. Each length check drops the packet
			// before a read could run past the end.
			byte[] data = packet.data;
			if (data == null || data.Length < 19)
				return;
			
			ulong receiver = BitConverter.ToUInt64(data, 1);
			ulong sender = BitConverter.ToUInt64(data, 9);
			ChatLineType type = (ChatLineType) data[17];
			byte nameLength = data[18];
			// Example: n = 5 puts the message length at bytes 24-25 and the message from byte 26,
			// so at least 26 bytes are needed before m is known.
			if (data.Length < 19 + nameLength + 2)
				return;
			string name = System.Text.Encoding.UTF8.GetString(data, 19, nameLength);
			ushort messageLength = BitConverter.ToUInt16(data, 19 + nameLength);
			if (data.Length < 19 + nameLength + 2 + messageLength)
				return;
			
			string message = System.Text.Encoding.UTF8.GetString(data, 19 + nameLength + 2, messageLength);
			
			ChatLine line = new ChatLine(name, sender, message, type);
			AddChatLine(line);
		}

		private void SendNotifyMe()
		{
			RakNet.BitStream bitStream = new RakNet.BitStream();
			bitStream.Write((byte)NetworkMessageId.SendQuickgameNotify);
			AddVersionHeader(bitStream);
			peer.Send(bitStream, RakNet.PacketPriority.HIGH_PRIORITY, RakNet.PacketReliability.RELIABLE_ORDERED, Char.MinValue, MasterServerSystemAddress, false);
		}

		private static void AddChatLine(ChatLine line)
		{
			History.Add(line);
			if (OnNewChatMessage != null)
				OnNewChatMessage(line);
		}

		private void DoSendGlobalMessage(string message, ChatLineType type, ulong receiverGuid)
		{
			// Silently drops empty messages and anything sent while not connected to the master
			// server.
			if (string.IsNullOrEmpty(playerName) || string.IsNullOrEmpty(message))
				return;
			if (!IsConnectedToMaster)
				return;
			
			var nameBytes = System.Text.Encoding.UTF8.GetBytes(playerName);
			var messageBytes = System.Text.Encoding.UTF8.GetBytes(message);
			var receiverGuidBytes = System.BitConverter.GetBytes(receiverGuid);
			var senderGuidBytes = System.BitConverter.GetBytes(peer.GetMyGUID().g);
			var messageLengthBytes = System.BitConverter.GetBytes((ushort) messageBytes.Length);

			// The name length goes out as a single byte and the message length as a ushort, so
			// longer encodings cannot be framed.
			if (nameBytes.Length > 255 || messageBytes.Length > UInt16.MaxValue)
			{
				Error("message or name to long: {0}/{1}: [{2}] {3}", nameBytes.Length, messageBytes.Length, playerName, message);
				return;
			}

			RakNet.BitStream bitStream = new RakNet.BitStream();
			bitStream.Write((byte)NetworkMessageId.SendChatMessage);
			bitStream.Write(receiverGuidBytes, (uint) receiverGuidBytes.Length);
			bitStream.Write(senderGuidBytes, (uint)senderGuidBytes.Length);
			bitStream.Write((byte)type);
			bitStream.Write((byte)nameBytes.Length);
			bitStream.Write(nameBytes, (uint)nameBytes.Length);
			bitStream.Write(messageLengthBytes, (uint) messageLengthBytes.Length);
			bitStream.Write(messageBytes, (uint)messageBytes.Length);
			uint ret = peer.Send(bitStream, RakNet.PacketPriority.LOW_PRIORITY, RakNet.PacketReliability.RELIABLE_ORDERED, Char.MinValue, MasterServerGuid, false);
		}

		public static void Init()
		{
			if (instance != null) return;

			instance = new ChatManager();
		}

		public static void DeInit()
		{
			if (instance == null) return;

			instance.Dispose();
			instance = null;
		}

		public static bool IsConnecting
		{
			get { return instance != null && instance.IsConnectingToMaster; }
		}

		public static bool IsConnected
		{
			get { return instance != null && instance.IsConnectedToMaster; }
		}

		
		public override void Update()
		{
			base.Update();
			// Retries once per scheduled time. The timestamp is cleared after ConnectToMaster, so
			// a further failure must schedule a new retry.
			if (reconnectAtGameTime > 0 && Time.time > reconnectAtGameTime)
			{
				AddSystemMessage(LocaManager.Get(Loca.ui_menu_master_connecting), true);
				ConnectToMaster();
				reconnectAtGameTime = 0;
			}
		}

		public static void DoUpdate()
		{
			if (instance == null) return;

			instance.Update();
		}

		#region rpc receive
		
		[RPCTarget(SpecialRPC.LobbyIngameChatClient, true)]
		public static void RecvIngameChat(ChatLine line)
		{
			AddChatLine(line);
		}

		#endregion


		private static void AddMessage(string message, ChatLineType type, bool debugOnly = false)
		{
			ChatLine line = new ChatLine(message, type);
			AddChatLine(line);
		}

		public static void AddSystemMessage(string message, bool debugOnly = false)
		{
			AddMessage(message, ChatLineType.System, debugOnly);
		}
		public static void AddNotificationMessage(string message)
		{
			AddMessage(message, ChatLineType.Notification);
		}

		public static void SendIngameMessage(string message)
		{
			if (NetworkClient.Instance != null)
			{
				ChatLine line = new ChatLine(message, ChatLineType.Ingame);
				RNetworkServer.IngameChatMessage(line, OwnerEn.Invalid);
			}
		}
		public static void SendIngamePrivateMessage(string message, OwnerEn receiver)
		{
			if (NetworkClient.Instance != null)
			{
				ChatLine line = new ChatLine(message, ChatLineType.IngamePrivate);
				RNetworkServer.IngameChatMessage(line, receiver);
			}
		}
		public static void SendIngameTeamMessage(string message)
		{
			if (NetworkClient.Instance != null)
			{
				ChatLine line = new ChatLine(message, ChatLineType.IngameTeam);
				RNetworkServer.IngameChatMessage(line, OwnerEn.Invalid);
			}
		}

		/// <summary>
		/// A nonzero receiver GUID marks the message as private; 0 sends it to everyone.
		/// </summary>
		public static void SendGlobalMessage(string message, ulong receiverGuid = 0)
		{
			if (instance == null)
				return;
			ChatLineType type = receiverGuid != 0 ? ChatLineType.GlobalPrivate : ChatLineType.Global;
			instance.DoSendGlobalMessage(message, type, receiverGuid);
		}

		public static void ParseAndSendMessage(string text)
		{
			if (string.IsNullOrEmpty(text))
				return;
			
			if (text[0] == '/')
			{
				if (text.StartsWith("/help", StringComparison.InvariantCultureIgnoreCase))
				{
					AddSystemMessage(LocaManager.Get(Loca.ui_menu_chat_help), false);
					return;
				}
				
				// '/global ' is case-sensitive and needs at least one character after it; a bare
				// '/global ' falls through.
				if (text.StartsWith("/global ") && text.Length > 8)
				{
					SendGlobalMessage(text.Substring(8), 0);
					return;
				}

				// Without a game session, the remaining slash text falls through to
				// SendIngameMessage, which then sends nothing.
				if (NetworkClient.Instance != null)
				{
					if (text.StartsWith("/team ", StringComparison.InvariantCultureIgnoreCase) && text.Length > 6)
					{
						SendIngameTeamMessage(text.Substring(6));
						return;
					}

					int nr;
					// '/#N text' addresses player slot N (1-4) directly: the digit sits at index 2
					// and the message starts at index 4, after one separator character. Example:
					// '/#2 hi' sends 'hi' to owner 2, the second slot, if that slot has a nonzero
					// UniqueID.
					if (text.Length > 4 && text[1] == '#')
					{
						if (int.TryParse(text.Substring(2, 1), out nr) && nr >= 1 && nr <= 4 && NetworkClient.Instance.PlayerSlots[nr-1].UniqueID != 0)
						{
							SendIngamePrivateMessage(text.Substring(4), (OwnerEn) (byte)nr);
							return;
						}
						AddSystemMessage(LocaManager.Get(Loca.ui_menu_chat_player_id_not_found));
						
						return;
					}

					// Otherwise '/Name text' picks the occupied slot whose name is the longest
					// case-insensitive prefix match, preferring a case-exact match when lengths
					// are equal. Example: with players 'Al' and 'Alex', '/alex hello' matches
					// both; 'Alex' wins with length 4, and the message is the text from index 6,
					// 'hello'.
					int bestName = 0;
					OwnerEn receiver = OwnerEn.Invalid;
					bool exactName = true;
					
					for (int i = 0; i < NetworkClient.Instance.PlayerSlots.Length; i ++)
					{
						if (NetworkClient.Instance.PlayerSlots[i].UniqueID == 0)
							continue;

						if (text.StartsWith("/" + NetworkClient.Instance.PlayerSlots[i].PlayerName, StringComparison.InvariantCultureIgnoreCase))
						{
							int nameLength = NetworkClient.Instance.PlayerSlots[i].PlayerName.Length;

							//if our matching name is longer than the previously matched name
							//(or if it's the same name, but this one matches with case)
							//=> use this receiver
							if (nameLength > bestName || (!exactName && nameLength == bestName && text.StartsWith("/" + NetworkClient.Instance.PlayerSlots[i].PlayerName)))
							{
								bestName = NetworkClient.Instance.PlayerSlots[i].PlayerName.Length;
								// Owner values are slot index plus one, the same as in the '/#N'
								// form.
								receiver = (OwnerEn)((byte)i+1);
								exactName = text.StartsWith("/" + NetworkClient.Instance.PlayerSlots[i].PlayerName);
							}
						}
					}
					if ((byte)receiver == 0)
					{
						AddSystemMessage(LocaManager.Get(Loca.ui_menu_chat_player_or_command_not_found));
					}
					else if (text.Length > bestName + 2)
					{
						SendIngamePrivateMessage(text.Substring(bestName + 2), receiver);
					}
					return;
				}
			}
			// Text without a leading slash goes to all players in the current game.
			SendIngameMessage(text);
		}
	}
}
