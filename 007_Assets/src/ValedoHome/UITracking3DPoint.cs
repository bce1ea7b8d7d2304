using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/UI/Generic/UITracking3DPoint")]
	public class UITracking3DPoint : MonoBehaviour
	{
		// Resolutions of the UI root panel
		private const float	PANEL_XRES				= 1024.0f;
		private const float PANEL_YRES				= 768.0f;
		
		[SerializeField] protected Transform		m_3DObject;		// 3D object for the UI component to track
		[SerializeField] protected Vector3			m_offset3D		= Vector3.zero;// Offset if the 3DObject transform pos is not relevant 				
		[SerializeField] protected Vector2			m_offset2D		= Vector2.zero;// Offset on the UI panel itself (i.e. if tracking an object in the hands)
		
		/// <summary>
		/// Convert the 3D target point into screen coordinates and position the UI Hole object to this position
		/// </summary>
		protected virtual void Update()
		{
			// Without a target or a main camera, the UI element stays where it last was.
			if (m_3DObject != null && Camera.main != null)
			{
				// Determine the new screen position of the object,
				Vector2 screenposition		= Camera.main.WorldToScreenPoint(m_3DObject.position + m_offset3D);
				
				// Convert into local space of the UI root panel (top left = [0,0], bottom right = [XRes,YRes])
				screenposition.x			*= PANEL_XRES * 2.0f / Screen.width;
				// Scales pixels to a span of twice the panel resolution: 0..2048 across and
				// 0..1536 down.
				screenposition.y			*= PANEL_YRES * 2.0f / Screen.height;
				// Subtracting the resolution centres the origin. On a 2048-wide screen, pixel 1024
				// scales to 1024 and ends at 0 plus the 2D offset.
				screenposition.x			-= PANEL_XRES - m_offset2D.x;
				screenposition.y			-= PANEL_YRES - m_offset2D.y;
				
				transform.localPosition		= screenposition;
			}
		}
		
		/// <summary>
		/// Changes the item that is tracked by the component
		/// </summary>
		/// <param name="trans">
		/// A <see cref="Transform"/>
		/// </param>
		public void SetObject(Transform trans)
		{
			m_3DObject					= trans;
		}
	}
}
