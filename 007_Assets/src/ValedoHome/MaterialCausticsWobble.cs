using UnityEngine;

namespace ValedoHome {

	/// Transforms material caustics uvs. Will look fluid when implemented with the "caustics"
    /// shader on a material affected by the "AnimatedMaterialCaustics" script and the
    /// caustics shader, in that script's custom shader function.
	[AddComponentMenu("ValedoHome/Rendering/MaterialCausticsWobble")]
	public class MaterialCausticsWobble : MonoBehaviour {

        /// X axis displacement amount.
		public float m_wobbleAmplitudeX = 0.2f;
        /// Y axis displacement amount.
		public float m_wobbleAmplitudeY = 0.2f;
        ///X axis wobble speed.
		public float m_wobbleFrequencyX = 2.0f;
        ///Y axis wobble speed.
		public float m_wobbleFrequencyY = 2.0f;

        /// Wobble animation speed multiplier.
		public float m_wobbleTimeMult = 0.1f;

        // Cache global shader values.
		Vector4 m_wobbleAmplitudeFrequency = Vector4.zero;
	
        /// \exclude
		protected virtual void OnEnable () {
			// Pushes the values as soon as the component is enabled, so shaders have them before
			// the first Update.
			Update();
		}

        /// Set caustic wobble parameters for the game.
		protected virtual void Update () {
			// Packing order (x, y amplitude, then z, w frequency) must match how the shader reads
			// the vector.
			m_wobbleAmplitudeFrequency.x = m_wobbleAmplitudeX;
			m_wobbleAmplitudeFrequency.y = m_wobbleAmplitudeY;
			m_wobbleAmplitudeFrequency.z = m_wobbleFrequencyX;
			m_wobbleAmplitudeFrequency.w = m_wobbleFrequencyY;
			// These are shader globals, so with several instances the last one to update wins.
			Shader.SetGlobalVector( "_CausticWobbleAmplitudeFrequency", m_wobbleAmplitudeFrequency );
			Shader.SetGlobalFloat( "_CausticWobbleTimeMult", m_wobbleTimeMult );
		}
	}
}
