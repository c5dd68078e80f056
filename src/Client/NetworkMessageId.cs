namespace Seltalia.Shared.MasterServer
{
	/// <summary>Packets a client sends to the master server's chat and quick match service.</summary>
	public enum NetworkMessageId : byte
	{
		/// <summary>Asks to be told when someone waits for quick match players.</summary>
		SendQuickgameNotify = RakNetNetwork.UserPackets.QuickgameNotifyMeForPlayers,
		SendChatMessage = RakNetNetwork.UserPackets.GlobalChatSendMessage,
	}
}
