// Part of the stand-in for the Unity engine: UnityEngine.UI.Text, a data holder that draws nothing.
namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		public string text { get; set; } = "";
	}
}
