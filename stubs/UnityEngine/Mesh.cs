// Part of the stand-in for the Unity engine: Mesh and MeshFilter, data holders for geometry that is never drawn.
namespace UnityEngine
{
	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Color32[] colors32 { get; set; } = new Color32[0];
		public int[] triangles { get; set; } = new int[0];
		public Bounds bounds { get; set; }

		public void Clear()
		{
			vertices = new Vector3[0];
			normals = new Vector3[0];
			uv = new Vector2[0];
			colors32 = new Color32[0];
			triangles = new int[0];
			bounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			Bounds b = new Bounds(vertices[0], Vector3.zero);
			foreach (Vector3 v in vertices) b.Encapsulate(v);
			bounds = b;
		}
	}

	public class MeshFilter : Component
	{
		Mesh m_mesh;
		bool m_instanced;

		public Mesh sharedMesh { get { return m_mesh; } set { m_mesh = value; m_instanced = false; } }
		// Like Unity, reading mesh gives this filter its own copy of the shared mesh (or a new mesh if there is none).
		public Mesh mesh
		{
			get
			{
				if (m_mesh == null) m_mesh = new Mesh();
				else if (!m_instanced)
				{
					m_mesh = new Mesh { name = m_mesh.name + " Instance", vertices = (Vector3[])m_mesh.vertices.Clone(), normals = (Vector3[])m_mesh.normals.Clone(),
						uv = (Vector2[])m_mesh.uv.Clone(), colors32 = (Color32[])m_mesh.colors32.Clone(), triangles = (int[])m_mesh.triangles.Clone(), bounds = m_mesh.bounds };
				}
				m_instanced = true;
				return m_mesh;
			}
			set { m_mesh = value; m_instanced = true; }
		}
	}
}
