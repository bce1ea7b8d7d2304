using UnityEngine;

namespace ValedoHome{

	/// Creates an infinte sky-like illusion, by always having an object—possibly a dome—
    /// stationed with respect to the current camera position. Has some functionality to
    /// tint the skybox.
	[AddComponentMenu("ValedoHome/Rendering/SkyDome")]
	public class SkyDome : MonoBehaviour {

		private Renderer m_meshRenderer;
		private Quaternion m_originalOrientation;
		
		private Transform m_cachedTransform;

        /// Allows the skybox to be offset from the function of the transform of the
        /// assigned camera.
		public Vector3 m_offsetFromCamera;

        /// Allow tint to be updated based on a certain shader being assigned to the
        /// dome mesh renderer.
		public bool m_hasTint = false;

        // Cache the tint applied to the skybox.
        private Color m_tint = Color.white;
	
        /// Find the dome mesh renderer.
		protected virtual void Awake () {
            // Takes the first Renderer found on this object or its children.
            m_meshRenderer = gameObject.GetComponentInChildren<Renderer>();
			// A renderer with no material is treated as absent, which also switches tinting off.
			if( m_meshRenderer != null && m_meshRenderer.material == null ) {
				m_meshRenderer = null;
			}
		}

        /// Cache the original orientation for re-appliance at the end of each
        /// LateUpdate call.
		protected virtual void Start () {
			// Cached in Start so the authored rotation is restored after every LateUpdate.
			m_cachedTransform = transform;
			m_originalOrientation = m_cachedTransform.rotation;
            if ( m_meshRenderer != null && m_hasTint )
            {
                m_meshRenderer.material.SetColor( "_Color", m_tint );
            }
		}
		
        /// Based on the active camera and a series of offset parameters, ensure the skybox
        /// is always constant.
		protected virtual void LateUpdate () {
            Player player = Player.Instance;

            // The player's active camera is preferred; Camera.main is used only when there is no
            // player.
            Camera mainCamera = ( player != null )
                ? player.m_cameraGroup.GetActiveCamera()
                : Camera.main;

			if ( mainCamera != null ) {
                // Follows the camera position plus the offset, so the dome never gets nearer and
                // reads as infinitely far.
                m_cachedTransform.position = mainCamera.transform.position + m_offsetFromCamera;
                if ( m_meshRenderer != null && m_hasTint )
                {
                    // Base tint on camera clear colour.
                    m_tint = mainCamera.backgroundColor;
                    // Rewritten every frame, so later camera background colour changes show up in
                    // the tint.
                    m_meshRenderer.material.SetColor( "_Color", m_tint );
                }
			}

            // Prevent rotation.
			m_cachedTransform.rotation = m_originalOrientation;
		}
	}
}
