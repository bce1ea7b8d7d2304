/*
 * Enables a renderer after a delay, counted in frames when the frame delay is positive, otherwise
 * in seconds.
 */
using UnityEngine;
using System.Collections;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Rendering/EnableRenderer")]
	public class EnableRenderer : MonoBehaviour
	{
		public Renderer m_Renderer;
        public int m_FrameDelay;
		public int m_SecondsDelay;
        private int m_CurrentFrame;

		protected virtual void Start ()
		{
			StartCoroutine(StartPlaying());
		}
		
		public IEnumerator StartPlaying()
		{
			if (m_FrameDelay > 0 && m_CurrentFrame < m_FrameDelay)
			{
				// The counter starts at zero, so a frame delay of 3 waits three end-of-frame
				// yields before enabling.
				while (m_CurrentFrame < m_FrameDelay)
				{
					yield return new WaitForEndOfFrame();	
	                m_CurrentFrame++;
				}
			}
			else
			{
				yield return new WaitForSeconds(m_SecondsDelay);
			}
			
			m_Renderer.enabled = true;
		}
	}
}
