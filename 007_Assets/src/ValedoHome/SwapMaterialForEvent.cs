using UnityEngine;

namespace ValedoHome{

	/// Swaps out the material of specified renderers when an event is triggered.
	[AddComponentMenu("ValedoHome/Misc/SwapMaterialForEvent")]
	public class SwapMaterialForEvent : EventBasedEffect {

		[SerializeField]
		private Renderer[] m_renderers;
		[SerializeField]
		private Material m_eventMaterial;
	
		/// \exclude
		protected override void PerformEffect () {
			// Null slots are skipped; each remaining renderer gets the same event material.
			int rendererCount = m_renderers.Length;
			for ( int i = 0; i < rendererCount; ++i ) {
				if ( m_renderers[i] != null ) {
					m_renderers[i].material = m_eventMaterial;
				}
			}
		}
	}
}
