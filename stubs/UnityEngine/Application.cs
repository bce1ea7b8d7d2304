// Part of the stand-in for the Unity engine: UnityEngine.Application.
namespace UnityEngine
{
	public static class Application
	{
		internal static void NotifyLog(string condition, string stackTrace, LogType type) { }
	}
}
