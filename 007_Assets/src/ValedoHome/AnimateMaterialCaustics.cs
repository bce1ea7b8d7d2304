using UnityEngine;

namespace ValedoHome {

	/// Animates a set of caustics on all objects using a specific shader.
	[AddComponentMenu("ValedoHome/Rendering/AnimateMaterialCaustics")]
	public class AnimateMaterialCaustics : MonoBehaviour {

        /// The textures to animate.
		public Texture2D[] m_frames;
		private int m_frameIndex = 0; 

        /// The rotation of the caustic animated textures.
		public Vector3 m_rotationAngles = Vector3.zero;

        /// The rate at which to animate.
		public float m_fps = 30.0f;
	
        /// Animate the caustics.
		protected virtual void OnEnable () {
			// The matrix is set only on enable, so changing m_rotationAngles takes effect on the
			// next enable.
			Matrix4x4 matrix = Matrix4x4.TRS( Vector3.zero, Quaternion.Euler( m_rotationAngles ), Vector3.one );
			Shader.SetGlobalMatrix( "_CausticMatrix", matrix );

			m_frameIndex = 0;
			// Shows the first frame at once, rather than after the first interval.
			NextFrame();
			// The interval is one over the rate. For example, 30 fps gives about 0.033 seconds.
			float time = (1.0f / m_fps);
			InvokeRepeating("NextFrame", time, time);
		}

        /// Stop animating the caustics.
		protected virtual void OnDisable () {
			CancelInvoke("NextFrame");
		}
		
        /// Iterate through the textures.
		private void NextFrame () {
			if ( m_frames.Length > 0 ) {
				Shader.SetGlobalTexture( "_CausticTex", m_frames[m_frameIndex] );
				// Wraps back to the first frame after the last one.
				m_frameIndex = (m_frameIndex + 1) % m_frames.Length;
			}
		}
	}
}
