// Part of the stand-in for the Unity engine: Renderer, MeshRenderer and SkinnedMeshRenderer, data holders that draw nothing.
namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_shared = new Material[0];
		bool[] m_instanced = new bool[0];

		public bool enabled { get; set; } = true;

		public Material sharedMaterial
		{
			get { return m_shared.Length > 0 ? m_shared[0] : null; }
			set { if (m_shared.Length == 0) sharedMaterials = new Material[] { value }; else { m_shared[0] = value; m_instanced[0] = false; } }
		}
		public Material[] sharedMaterials
		{
			get { return (Material[])m_shared.Clone(); }
			set { m_shared = (Material[])value.Clone(); m_instanced = new bool[m_shared.Length]; }
		}
		// Like Unity, reading material(s) gives this renderer its own copies of the shared materials, once.
		public Material material
		{
			get { return m_shared.Length > 0 ? Instance(0) : null; }
			set { sharedMaterial = value; if (m_instanced.Length > 0) m_instanced[0] = true; }
		}
		public Material[] materials
		{
			get { for (int i = 0; i < m_shared.Length; i++) Instance(i); return sharedMaterials; }
			set { sharedMaterials = value; for (int i = 0; i < m_instanced.Length; i++) m_instanced[i] = true; }
		}
		Material Instance(int i)
		{
			if (!m_instanced[i] && m_shared[i] != null)
			{
				m_shared[i] = new Material(m_shared[i]) { name = m_shared[i].name + " (Instance)" };
			}
			m_instanced[i] = true;
			return m_shared[i];
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public bool updateWhenOffscreen { get; set; }
	}
}
