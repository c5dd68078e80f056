/*
 * Stands in for a networked player inside one process. Server messages get a one-byte prefix and
 * go to EmbeddedMessageQueue.ToClient, while incoming data is queued by AddDataToQueue and polled
 * through serverRecv.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Seltalia.Shared
{
	class SinglePlayer : Player
	{
		#region external

		static void SendToClient(byte[] data, int len) { EmbeddedMessageQueue.ToClient.Send(data, len); }

		#endregion

		Queue<byte[]> receiveQueue = new Queue<byte[]>();

		internal SinglePlayer(RakNetNetwork network)
			: base(network)
		{
			// Every instance gets the fixed ID 1.
			uniqueID = 1;
		}

		public void AddDataToQueue(byte[] data)
		{
			receiveQueue.Enqueue(data);
		}

		public override void serverSend(byte[] msg, RakNet.PacketPriority priority, RakNet.PacketReliability reliability, byte channel)
		{
			//convert msg into "string" that contains only startCharacter-code
			byte[] convertedMessage = new byte[msg.Length + 1];
			convertedMessage[0] = (byte)'\x86';
			// The payload is shifted by one byte so the prefix stays at index 0; a 10-byte message
			// is sent as 11.
			Array.Copy(msg, 0, convertedMessage, 1, msg.Length);
			SendToClient(convertedMessage, convertedMessage.Length);
		}

		public override byte[] serverRecv()
		{
			// Messages come out in arrival order; null means nothing is waiting.
			if (receiveQueue.Count > 0)
				return receiveQueue.Dequeue();
			return null;
		}
	}
}
