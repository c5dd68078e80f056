/*
 * Keeps the server frame and the server-to-local time offset; e.g. server 100 at local 40 stores
 * 60.
 */
using UnityEngine;

namespace Seltalia.Client {
	public class ServerTime : EvilBehaviour {
		public static int ServerFrameNumber { get; private set; }
		static float deltaToServerTime;
		
		public static void SetServerTime(int serverFrameNumber, float time) {
			ServerFrameNumber = serverFrameNumber;
			deltaToServerTime = time - Time.time;
		}

		public static float time { get { return Time.time + deltaToServerTime; } }
	}
}
