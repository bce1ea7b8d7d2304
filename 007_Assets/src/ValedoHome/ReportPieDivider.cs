using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// Report pie divider script.
	/// </summary>
	[ExecuteInEditMode]
	[AddComponentMenu("ValedoHome/UI/Frontend/Report/ReportPieDivider")]
	[RequireComponent(typeof(Transform))]
	public class ReportPieDivider : MonoBehaviour
	{
		public		UISprite	m_currentPie;

		/// <summary>
		/// Update the pie bar slice indicator.
		/// </summary>
        protected virtual void Update()
        {
			if (m_currentPie == null)
				return;

			Vector3 euler = transform.localEulerAngles;
			// A full pie (fillAmount 1) gives -180 degrees, an empty one 180, and half full gives
			// 0.
			float	newZ = 180.0f - m_currentPie.fillAmount * 360.0f;
			// Writes only on change, avoiding a transform update every frame.
			if (euler.z != newZ)
			{
				euler.z = newZ;
				transform.localEulerAngles = euler;
			}
        }
	}
}
