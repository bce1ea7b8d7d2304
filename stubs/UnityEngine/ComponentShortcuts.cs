// Part of the stand-in for the Unity engine: the Unity 4 shortcut properties on Component and GameObject that the game uses.
namespace UnityEngine
{
	public partial class Component
	{
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
	}

	public sealed partial class GameObject
	{
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
	}
}
