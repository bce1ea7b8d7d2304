// Part of the stand-in for the Unity engine: UnityEngine.RaycastHit, the result record of a ray cast.
namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
	}
}
