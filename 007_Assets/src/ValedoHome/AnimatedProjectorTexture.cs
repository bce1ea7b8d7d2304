using UnityEngine;

namespace ValedoHome{

	/// Provides simple animation of texture images through script. Sets the Projector
    /// material "_ShadowTex" value.
	[AddComponentMenu("ValedoHome/Rendering/AnimatedProjectorTexture")]
	[RequireComponent( typeof( Projector ) )]
	public class AnimatedProjectorTexture : MonoBehaviour {

        /// A set of textures to be applied to the animated material in sequence.
		public Texture2D[] m_frames;
        /// The globally set frame index.
		private int m_frameIndex = 0; 
		private Material m_material;
        /// The original texture used in the animated material.
		private Texture m_originalTexture = null;
        /// The frames per second, which is equal to the number of animation
        /// textures per second.
		public float m_fps = 30.0f;
	
        /// Begin the animation.
		protected virtual void Start () {
			// The projector's material is read once here; later material changes on the projector
			// are not followed.
			m_material = GetComponent<Projector>().material;
			
			if ( m_material != null ) {
				// Cache the original.
				m_originalTexture = m_material.GetTexture( "_ShadowTex" );

				// Shows the first frame at once; InvokeRepeating then advances every 1/fps
				// seconds.
				NextFrame();
				float time = (1.0f / m_fps);
				InvokeRepeating("NextFrame", time, time);
			}
		}
		
        /// Restore the original texture on the animated material.
		protected virtual void OnDestroy () {
			// Restores the cached shadow texture so the material ends as it started.
			if ( m_material != null ) {
				m_material.SetTexture( "_ShadowTex", m_originalTexture  );
			}
		}
		
        /// Set the next texture to the specified material.
		private void NextFrame () {
			m_material.SetTexture( "_ShadowTex" , m_frames[m_frameIndex]);
			// Wraps back to frame 0 after the last texture, looping the sequence.
			m_frameIndex = (m_frameIndex + 1) % m_frames.Length;
		}
	}
}
