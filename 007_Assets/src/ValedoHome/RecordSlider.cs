/*
 * When m_isBlendLength is set, binds a slider to the record manager's blend length scaled from
 * 0–20 into the slider's 0–1 range. OnEnable loads it, Update labels it, and OnDisable writes it
 * back, so edits reach the manager only on disable.
 */
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/UI/Recording/RecordSlider")]
	
	
	
	public class RecordSlider : MonoBehaviour
	{
		public RecordManager m_recordManager;
		
		public UISlider m_slider;
		
		public UILabel m_label;
		
		public bool m_isDifficulty;
		
		public bool m_isBlendLength = true;
		
		protected virtual void OnEnable ()
		{
			if (m_isBlendLength)
			{
				m_slider.value = m_recordManager.GetBlendLength()/20f;
			}
		}
		
		protected virtual void OnDisable ()
		{
			if (m_isBlendLength)
			{
				m_recordManager.SetBlendLength(m_slider.value*20f);
			}
		}
		
		protected virtual void Update ()
		{
			if (m_isBlendLength)
			{
				// Example: slider 0.37 gives 7.4, and the "0" format turns it into "7m".
				m_label.text = (m_slider.value*20).ToString("0")+"m";
			}
		}
	}
}
