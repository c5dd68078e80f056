/*
 * A chat entry whose message and type are fixed at construction, while the player name and sender
 * stay writable.
 */
namespace Seltalia.Shared {
	public struct ChatLine {
		public string PlayerName;
		public readonly string Message;
		public ulong Sender;
		public readonly ChatLineType Type;
		
		/// <summary>
		/// Marks the line as a System message with no player and a sender of 0.
		/// </summary>
		public ChatLine(string systemMessage) {
			PlayerName = null;
			Sender = 0;
			Message = systemMessage;
			Type = ChatLineType.System;
		}
		
		public ChatLine(string message, ChatLineType type) {
			PlayerName = null;
			Sender = 0;
			Message = message;
			Type = type;
		}
		
		public ChatLine(string playerName, ulong sender, string message, ChatLineType type) {
			PlayerName = playerName;
			Sender = sender;
			Message = message;
			Type = type;
		}

		public override string ToString() {
			return string.Format("{0} ({1}): {2} [{3}]", PlayerName, Type, Message, Sender);
		}
	}
}
