// Part of the stand-in for the Unity engine: Projector and RenderSettings, data holders that draw nothing.
namespace UnityEngine
{
	public class Projector : Behaviour
	{
		public Material material { get; set; }
	}

	public static class RenderSettings
	{
		public static bool fog { get; set; }
	}
}
