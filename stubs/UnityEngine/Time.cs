// Stand-in for UnityEngine: simulated time, a fixed 60 frames per simulated second.
namespace UnityEngine
{
	public static class Time
	{
		const double Frame = 1.0 / 60.0;
		internal static double timeAsDouble, unscaledTimeAsDouble, fixedTimeAsDouble, levelLoadTime;
		internal static bool inFixedStep;
		static float delta;

		public static float timeScale { get; set; } = 1f;
		static float fixedDelta = 0.02f;
		// Unity keeps the fixed step at 0.0001 s or more (a hit pause sets it to 0 with the time scale).
		public static float fixedDeltaTime { get => fixedDelta; set => fixedDelta = Mathf.Max(value, 0.0001f); }
		public static int frameCount { get; private set; }
		public static float deltaTime => inFixedStep ? fixedDeltaTime : delta;
		public static float unscaledDeltaTime => (float)Frame;
		public static float time => (float)(inFixedStep ? fixedTimeAsDouble : timeAsDouble);
		public static float realtimeSinceStartup => (float)unscaledTimeAsDouble;
		public static float timeSinceLevelLoad => (float)(timeAsDouble - levelLoadTime);

		internal static void BeginFrame()
		{
			frameCount++;
			unscaledTimeAsDouble += Frame;
			delta = (float)(Frame * timeScale);
			timeAsDouble += Frame * timeScale;
		}

		internal static void Reset()
		{
			timeAsDouble = unscaledTimeAsDouble = fixedTimeAsDouble = levelLoadTime = 0;
			frameCount = 0;
			delta = 0;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
			inFixedStep = false;
		}
	}
}
