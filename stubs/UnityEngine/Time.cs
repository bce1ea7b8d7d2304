// Part of the stand-in for the Unity engine: UnityEngine.Time, advanced by EngineHost's frame stepper.
namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
	}
}
