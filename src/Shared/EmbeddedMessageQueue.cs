using System;
using System.Collections.Concurrent;

namespace Seltalia.Shared
{
	/// <summary>
	/// The two message queues of the embedded single player (SyncServer=embedded), one each way,
	/// that the client's SendToServer/RecvFromServer and the server's SendToClient/RecvFromClient
	/// use in place of a native plugin. Recv copies the oldest whole message and returns its
	/// length; it returns 0 when the queue is empty, and minus the needed size (keeping the
	/// message) when the buffer is too small.
	/// </summary>
	internal class EmbeddedMessageQueue
	{
		public static readonly EmbeddedMessageQueue ToServer = new EmbeddedMessageQueue();
		public static readonly EmbeddedMessageQueue ToClient = new EmbeddedMessageQueue();

		private readonly ConcurrentQueue<byte[]> messages = new ConcurrentQueue<byte[]>();

		public void Send(byte[] data, int len)
		{
			byte[] msg = new byte[len];
			Array.Copy(data, msg, len);
			messages.Enqueue(msg);
		}

		public int Recv(byte[] buffer, int len)
		{
			byte[] msg;
			if (!messages.TryPeek(out msg))
				return 0;
			if (msg.Length > len)
				return -msg.Length;
			messages.TryDequeue(out msg);
			Array.Copy(msg, buffer, msg.Length);
			return msg.Length;
		}
	}
}
