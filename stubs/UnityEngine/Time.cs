// Part of the stand-in for the Unity engine: UnityEngine.Time, advanced by EngineHost's frame stepper.
namespace UnityEngine
{
	public static class Time
	{
		static float s_timeScale = 1f;

		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static float fixedTime { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		public static float smoothDeltaTime { get; internal set; }
		public static float timeSinceLevelLoad { get { return time - LevelLoadTime; } }
		public static int frameCount { get; internal set; }
		public static float timeScale { get { return s_timeScale; } set { s_timeScale = value < 0f ? 0f : value; } }
		internal static float LevelLoadTime;

		/// <summary>
		/// Unlike Unity, fixedTime is never advanced here. deltaTime is capped before scaling, so
		/// 0.5 s at timeScale 2 gives min(0.5, 0.3333) * 2 = 0.6667.
		/// </summary>
		internal static void Advance(float seconds)
		{
			frameCount++;
			realtimeSinceStartup += seconds;
			unscaledDeltaTime = seconds;
			unscaledTime += seconds;
			deltaTime = Mathf.Min(seconds, maximumDeltaTime) * s_timeScale;
			smoothDeltaTime = smoothDeltaTime == 0f ? deltaTime : smoothDeltaTime * 0.8f + deltaTime * 0.2f;
			time += deltaTime;
		}

		internal static void Reset()
		{
			time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = fixedTime = smoothDeltaTime = LevelLoadTime = 0f;
			frameCount = 0;
			s_timeScale = 1f;
			fixedDeltaTime = 0.02f;
			maximumDeltaTime = 0.3333333f;
		}
	}
}
