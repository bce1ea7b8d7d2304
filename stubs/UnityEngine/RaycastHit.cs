// Part of the stand-in for the Unity engine: RaycastHit, the hit that NGUI's UICamera keeps as lastHit.
namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point { get; set; }
	}
}
