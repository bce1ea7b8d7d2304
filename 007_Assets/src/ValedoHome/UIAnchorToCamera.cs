using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// Keeps this object at a point of a camera's view, at a distance in front of it, e.g. the report pages before the
	/// camera that renders them into the PDF.
	/// </summary>
	[AddComponentMenu("ValedoHome/UI/UIAnchorToCamera")]
	public class UIAnchorToCamera : MonoBehaviour
	{
		public Camera m_camera = null;

		/// <summary>
		/// Viewport point (0..1) the object is kept at.
		/// </summary>
		public Vector2 m_viewportPoint = new Vector2(0.5f, 0.5f);

		public float m_distance = 1.0f;

		/// <summary>
		/// LateUpdate follows camera moves made in Update this frame.
		/// </summary>
		private void LateUpdate()
		{
			if (m_camera == null)
			{
				return;
			}
			// m_distance is the z of the viewport point: world units in front of the camera.
			transform.position = m_camera.ViewportToWorldPoint(new Vector3(m_viewportPoint.x, m_viewportPoint.y, m_distance));
		}
	}
}
