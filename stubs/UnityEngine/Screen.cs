// Part of the stand-in for the Unity engine: UnityEngine.Screen, whose values the host sets.
namespace UnityEngine
{
	public static class Screen
	{
		/// <summary>
		/// Unity reads these from the device, with read-only width and height; here the host sets
		/// them.
		/// </summary>
		public static int width { get; set; } = 2048;
		public static int height { get; set; } = 1536;
		public static float dpi { get; set; } = 264f;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static bool fullScreen { get; set; } = true;
		public static bool autorotateToPortrait { get; set; } = true;
		public static bool autorotateToPortraitUpsideDown { get; set; } = true;
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }
}
