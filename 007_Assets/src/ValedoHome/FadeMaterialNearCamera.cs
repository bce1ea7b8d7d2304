using UnityEngine;

namespace ValedoHome{

    /// Rudimentary but effective script that will change the alpha component of an object's
    /// colour property when objects get close enough to each other. Fade material out based
    /// on the distance to the camera for the current frame.
    [AddComponentMenu("ValedoHome/Rendering/FadeMaterialNearCamera")]
    [RequireComponent( typeof( MeshRenderer ) )]
    public class FadeMaterialNearCamera : MonoBehaviour {
        /// The shader to be applied when an object is near the camera.
        public Shader m_fadeShader;
        /// The minimum distance to fade out the object, completely transparent ad this point
        /// and below.
		public float m_minFadeDistance = 1.0f;
        /// The maximum distance to start fading out the object, completely opaque past
        /// this point by distance from the camera. Distance calculations performed with
        /// squared values to avoid square roots where possible.
		public float m_maxFadeDistance = 3.0f;
	
        private Material m_material;

        private Transform m_transform;
        /// The previous shader used by the mesh renderer.
        private Shader m_defaultShader;
        /// The previous colour used by the mesh renderer. Has a default value of white.
		private Color m_defaultColour = Color.white;
        /// Used to store the last valid alpha value, to avoid reapplication when possible.
		private float m_lastAlpha = -1.0f;

        protected virtual void Awake () {
			MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
			if(meshRenderer != null) {
                // Reading .material gives this renderer its own instance, so the shader swaps
                // below never touch the shared material.
                m_material = meshRenderer.material;
				if(m_material != null) {
                    m_defaultShader = m_material.shader;
					// The original colour is kept so it can be restored, and so the fade scales
					// its alpha.
					m_defaultColour = m_material.GetColor( "_Color" );
					m_transform = transform;
				}
			}
		}
		
		protected virtual void OnDestroy() {
			// Puts the instance back as it was when destroyed mid-fade.
			if ( m_material != null ) {
                // Restore the default shader.
				m_material.shader = m_defaultShader;
				m_material.SetColor( "_Color", m_defaultColour );
			}
		}
		
		protected virtual void OnWillRenderObject() {
			// Null when Awake found no material, which makes every frame a no-op.
			if ( m_transform == null ) {
				return;
			}
			
            // Get the squared distance from the camera to this object's transform.
			Vector3 diff = Camera.current.transform.position - m_transform.position;
			float distanceToCameraSqr = diff.sqrMagnitude;
			
            // If we're close to the camera then put the fade-out shader on, and update the
            // alpha value.
            // Or if not, put the default shader and buffered colour back.
			if ( distanceToCameraSqr > ( m_maxFadeDistance * m_maxFadeDistance ) ) {
                if ( m_material.shader != m_defaultShader ) {
					m_material.shader = m_defaultShader;
					m_material.SetColor( "_Color", m_defaultColour );
                }
            } else {
                if ( m_material.shader != m_fadeShader ) {
                    // Reset alpha value.
                    m_lastAlpha = -1.0f;
					m_material.shader = m_fadeShader;
				}

				// With min 1, max 3 and distance 2: (2 - 1) / (3 - 1) = 0.5. Within min the alpha
				// is 0. Max must exceed min, or this divides by zero or goes negative.
				float scaledAlpha = distanceToCameraSqr > ( m_minFadeDistance * m_minFadeDistance ) ?
                    ( Mathf.Sqrt( distanceToCameraSqr ) - m_minFadeDistance ) / ( m_maxFadeDistance - m_minFadeDistance ) : 0.0f;
				
				// Only update the parameter if we need to.
				if ( scaledAlpha != m_lastAlpha ) {
					m_lastAlpha = scaledAlpha;
					Color colour = m_defaultColour;
					// Scales the original alpha rather than replacing it, so a default alpha of
					// 0.5 at half fade gives 0.25.
					colour.a *= scaledAlpha;
					m_material.SetColor( "_Color", colour );
				}
			}
		}
	}
}
