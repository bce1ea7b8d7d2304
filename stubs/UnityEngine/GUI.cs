// Part of the stand-in for the Unity engine: immediate-mode GUI, GUIContent and Gizmos; they draw nothing.
namespace UnityEngine
{
	public static class GUI
	{
		public static void Label(Rect position, string text) { }
	}

	public class GUIContent
	{
		public GUIContent() { }
		public GUIContent(string text) { this.text = text; }
		public string text { get; set; } = "";
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}
}
