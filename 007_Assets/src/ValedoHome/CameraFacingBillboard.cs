using UnityEngine;

namespace ValedoHome {
	
	/// Orientates an object based on the camera, to give the illusion that it is flat and
    /// constantly aligned to the camera.
	[ AddComponentMenu( "ValedoHome/Rendering/CameraFacingBillboard" ) ]
	public class CameraFacingBillboard : MonoBehaviour {

        ///
        /// The camera to correspond to. Defaults to the main camera.
        ///
        public Camera m_camera;

		private Transform m_cameraTransform;
		private Transform m_transform;
	
		private Vector3 m_cachedPosition = Vector3.zero;
		private Quaternion m_cachedCameraRotation = Quaternion.identity;
		
		private bool m_forceUpdate = true;
	
		protected virtual void Awake () {
			if ( m_camera == null ) {
				m_camera = Camera.main;
			}
			// Needs a camera by now; when m_camera is unset, Camera.main is looked up only once,
			// so a later main camera change is not followed.
			m_cameraTransform = m_camera.transform;
			m_transform = transform;
		}
	
		protected virtual void Update () {
			Vector3 currentPosition = m_transform.position;
			Quaternion currentCameraRotation = m_cameraTransform.rotation;
			// Re-orients only when the position or camera rotation changed; m_forceUpdate makes
			// sure the first frame is always aligned.
			if ( !currentPosition.Equals( m_cachedPosition ) ||
				 !currentCameraRotation.Equals( m_cachedCameraRotation ) ||
				m_forceUpdate )
			{
				// Points the forward axis opposite the camera's facing, and takes the camera's up
				// vector, so the object lies parallel to the view plane.
				m_transform.LookAt( currentPosition + ( currentCameraRotation * Vector3.back ), currentCameraRotation * Vector3.up );
				m_forceUpdate = false;
				// Unsure, but umodified struct types may be quicker to copy than to
				// allocate memory new.
				m_cachedPosition.x = currentPosition.x;
				m_cachedPosition.y = currentPosition.y;
				m_cachedPosition.z = currentPosition.z;
				m_cachedCameraRotation.x = currentCameraRotation.x;
				m_cachedCameraRotation.y = currentCameraRotation.y;
				m_cachedCameraRotation.z = currentCameraRotation.z;
				m_cachedCameraRotation.w = currentCameraRotation.w;
			}
		}
	}	
}
