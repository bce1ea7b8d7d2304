using UnityEngine;

namespace ValedoHome {

	/// Swaps materials on the snitch depending on the current house height of the
    /// Simon Says room.
	[AddComponentMenu("ValedoHome/Rendering/SnitchMaterialChanger")]
	
	public class SnitchMaterialChanger : MonoBehaviour {

        /// Define the materials to cycle through.
		[FixedSizeArray(5)]
		public Material[] m_skins = new Material[5]; // 4 skins, plus a Level 0 default texture.

		public Renderer[] m_renderers = new Renderer[0]; // Renderers to modify.
	
		[Range(-1, 4)]
		public int m_testSkinIndex = -1; // Test a single skin (-1 to ignore).
	
        /// Depending on the current house height, or test field setting, swap materials.
		protected virtual void Start() {
			// House heights 0 and 1 both pick skin 0, and height h picks h - 1; height 3 gives
			// index 2. Needs an active save profile unless a test index is set.
			int skinIndex = (m_testSkinIndex < 0) ? Mathf.Max(1, SaveGameManager.Instance.ActiveSaveProfile.m_exercises.GetHouseHeight( ExerciseManager.ExerciseGroup.SpecialSnitchGame )) - 1 : m_testSkinIndex;
			// Heights past the last skin leave the renderers' materials unchanged.
			if(skinIndex < m_skins.Length) {
				for(int i = 0; i < m_renderers.Length; ++i) {
					if(m_renderers[i] != null) {
						m_renderers[i].material = m_skins[skinIndex];
					}	
				}
			}
		}
	}
}
