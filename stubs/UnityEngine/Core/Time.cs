// Stand-in for the Unity engine: Time, advanced by StandIn.Engine.RunFrame.
namespace UnityEngine
{
	public class Time
	{
		static float s_LevelLoadTime;

		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static int frameCount { get; private set; }
		public static int renderedFrameCount { get { return frameCount; } }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		const float maximumDeltaTime = 0.3333333f;
		public static float fixedTime { get { return time; } }
		public static float realtimeSinceStartup { get { return StandIn.Engine.RealTime; } }
		public static float timeSinceLevelLoad { get { return time - s_LevelLoadTime; } }

		internal static void Advance(float unscaled)
		{
			if (unscaled > maximumDeltaTime)
				unscaled = maximumDeltaTime;
			frameCount++;
			unscaledDeltaTime = unscaled;
			unscaledTime += unscaled;
			deltaTime = unscaled * timeScale;
			time += deltaTime;
		}

		internal static void LevelLoaded()
		{
			s_LevelLoadTime = time;
		}
	}
}
