using UnityEngine;

namespace ValedoHome{

	/// Offsets the sort order of the materials of a mesh renderer.
	[AddComponentMenu("ValedoHome/Rendering/MaterialRenderQueueOffset")]
	[RequireComponent(typeof(MeshRenderer))]
	public class MaterialRenderQueueOffset : MonoBehaviour {

        /// Offset amount to affect sort orders, defaults to zero.
		public int m_queueOffset = 0;
	
        /// Offset all sortorders for all materials on the mesh renderer.
		protected virtual void Start () {
			MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
			
			int materialQuantity = meshRenderer.sharedMaterials.Length;
			for(int i = 0; i < materialQuantity; ++i) {
				// Starts from the shared material's queue each time, so the offset is added once
				// rather than compounding; writing through materials gives this renderer its own
				// copies.
				meshRenderer.materials[i].renderQueue = meshRenderer.sharedMaterials[i].renderQueue + m_queueOffset;
			}
		}
	}
}
