using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// Creates a scrolling effect for labels
	/// </summary>
	[AddComponentMenu("ValedoHome/UI/Frontend/Misc/VerticalScrollingText")]
	public class VerticalScrollingText : MonoBehaviour
	{
		public float m_scrollTime = 5.0f;
		public float m_scrollDelay = 0.0f;
		public bool m_scrollOn = true;
		public bool m_realTime = true;

		public UILabel m_uiLabel = null;
	
		UIPanel m_uiPanel = null;

		float m_scrollFraction = 0f;
		float m_scrollDelayRemaining = 0f;
		float m_lastLabelHeight = -1.0f;

		protected virtual void OnEnable()
		{
			m_uiPanel = UIPanel.Find( this.transform );

			Reset(true);
		}

		float GetLabelHeight()
		{
			if( m_uiLabel == null )
			{
				return 0.0f;
			}

			var printedSize = m_uiLabel.printedSize.y;
			printedSize *= m_uiLabel.transform.localScale.y; 

			return printedSize;
		}

		void Reset( bool initial )
		{
			m_lastLabelHeight = GetLabelHeight();

			// Delay is right after the initial push
			m_scrollDelayRemaining = !initial ? 0.0f : m_scrollDelay;

			//Reset zero the fraction, scroll off the top
			m_scrollFraction = 0f;

			// A restart begins one clip height below the view, so the text enters from the bottom.
			// With label 200 and clip 100, the fraction starts at -0.5 and takes 1.5 x
			// m_scrollTime to pass 1.
			if( m_scrollOn && !initial )
			{
				var clipRangeHeight = m_uiPanel.clipRange.w;

				m_scrollFraction = -clipRangeHeight / m_lastLabelHeight;
			}

			var localPosition = transform.localPosition;
			localPosition.y = m_scrollFraction * m_lastLabelHeight;
			transform.localPosition = localPosition;
		}

		// Update is called once per frame
		protected virtual void Update()
		{
			if( m_uiLabel == null || m_uiPanel == null || m_uiPanel.clipping == UIDrawCall.Clipping.None || m_scrollTime <= 0.0f )
			{
				return;
			}

			// A changed printed height, for example from new text, restarts scrolling with the
			// delay.
			if( m_lastLabelHeight != GetLabelHeight() )
			{
				Reset(true);
			}

			var clipRangeHeight = m_uiPanel.clipRange.w;

			// Don't scroll if the clip size is larger than the label i.e. just display the text
			if( m_lastLabelHeight < clipRangeHeight )
			{
				return;
			}
			
			float deltaTime = m_realTime ? RealTime.deltaTime : Time.deltaTime;

			if( m_scrollDelayRemaining > 0.0f )
			{
				m_scrollDelayRemaining -= deltaTime;
				return;
			}

			// A fraction of 1 moves the label up by its full height, off the top of the clip area.
			m_scrollFraction += deltaTime / m_scrollTime;

			if( m_scrollFraction > 1.0f )
			{
				Reset(false);
			}

			var localPosition = transform.localPosition;
			localPosition.y = m_scrollFraction * m_lastLabelHeight;
			transform.localPosition = localPosition;
		}
	}
}
