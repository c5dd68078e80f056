// Stand-in for the Unity engine: Time, advanced by StandIn.Engine.RunFrame. Inside FixedUpdate, time and deltaTime
// give the fixed step's values, as in the engine.
namespace UnityEngine
{
	public class Time
	{
		const float maximumDeltaTime = 0.3333333f;
		static float s_Time;
		static float s_DeltaTime;
		static float s_FixedTime;
		static bool s_InFixedStep;
		static float s_LevelLoadTime;

		public static float time { get { return s_InFixedStep ? s_FixedTime : s_Time; } }
		public static float deltaTime { get { return s_InFixedStep ? fixedDeltaTime : s_DeltaTime; } }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static int frameCount { get; private set; }
		public static int renderedFrameCount { get { return frameCount; } }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float fixedTime { get { return s_FixedTime; } }
		public static float realtimeSinceStartup { get { return StandIn.Engine.RealTime; } }
		public static float timeSinceLevelLoad { get { return s_Time - s_LevelLoadTime; } }

		internal static void Advance(float unscaled)
		{
			if (unscaled > maximumDeltaTime)
				unscaled = maximumDeltaTime;
			frameCount++;
			unscaledDeltaTime = unscaled;
			unscaledTime += unscaled;
			s_DeltaTime = unscaled * timeScale;
			s_Time += s_DeltaTime;
		}

		// Moves the fixed clock one step when it lags behind the frame's time; true while steps are due.
		internal static bool NextFixedStep()
		{
			if (fixedDeltaTime <= 0f || s_FixedTime + fixedDeltaTime > s_Time)
				return false;
			s_FixedTime += fixedDeltaTime;
			s_InFixedStep = true;
			return true;
		}

		internal static void EndFixedSteps()
		{
			s_InFixedStep = false;
		}

		internal static void LevelLoaded()
		{
			s_LevelLoadTime = s_Time;
		}
	}
}
