/*
 * Adapts the static AI clock and updater to ITimer, reading AI's values on every access.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class AITimer : ITimer
	{
		public float time { get { return AI.Time; } }
		public float deltaTime { get { return AI.DeltaTime; } }
		public int frameCount { get { return AI.FrameCount; } }
		public Updater Updater { get { return AI.Updater; } }
	}
}
