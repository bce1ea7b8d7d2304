/*
 * Shows a localized bubble that is hidden or revealed by scaling a child between zero and one.
 * SetText either swaps the key and snaps the scale, or animates with iTween. When animating, an
 * already shrunk bubble takes the new key and grows over half of m_changeTime. Otherwise the
 * bubble shrinks over half, takes the new key in the completion callback, then grows, so a full
 * change lasts m_changeTime. An empty key leaves the bubble hidden, and OnDisable zeroes the scale
 * so the next enable animates in.
 */
using UnityEngine;

namespace ValedoHome
{
	// ----------------------------------------------------------------------------
	/// <summary>
	/// This component controls the word bubble that appears near the start of
	/// the program.
	/// </summary>
	[AddComponentMenu("ValedoHome/UI/StartupChoices/SpeechBubble")]
public class SpeechBubble : MonoBehaviour
{
	public UILocalize m_localizer = null;
	public GameObject m_scaleChild = null;
	
	public float m_changeTime = 0.3f;
	
	// ==========================================================================
	
	protected virtual void Awake()
	{
		if(m_localizer.key == string.Empty)
			SetText(string.Empty, true);
		else
			SetText(m_localizer.key, false);
	}

	// ==========================================================================
	// Events.
	
	private void OnEnable()
	{
		// Update to match the localized text.
		string startText = m_localizer.key;
		
		// The key is cleared first because SetText returns early when the new key equals the
		// current one, and the authored text would then never animate in.
		m_localizer.key = string.Empty;
		SetText(startText, false);
	}

	protected virtual void OnDisable()
	{
		// Hide for the next enable.
		if(m_scaleChild.transform.localScale.sqrMagnitude > 0)
			m_scaleChild.transform.localScale = Vector3.zero;
	}

	// ==========================================================================

	public void SetText(string key, bool immediate)
	{
		if(m_scaleChild == null || m_localizer == null)
			return;
		
		if(key == m_localizer.key)
			return;
		
		if(immediate)
		{
			m_localizer.key = key;
			m_localizer.Localize();
			
			m_scaleChild.transform.localScale = string.IsNullOrEmpty(key) ? 
				Vector3.zero : Vector3.one;
		}
		else
		{
			// A squared magnitude below 0.01, about 0.058 per axis for a uniform scale, counts as
			// hidden, so the shrink step is skipped.
			if(m_scaleChild.transform.localScale.sqrMagnitude < 0.01f)
			{
				// Already hidden.
				m_localizer.key = key;
				m_localizer.Localize();
				
				if(!string.IsNullOrEmpty(key))
				{
					iTween.ScaleTo(m_scaleChild, new iTween.ArgumentData(new object[] {
						"scale", Vector3.one,
						"islocal", true,
						"duration", m_changeTime * 0.5f,
						"easetype", iTween.EaseType.easeOutSine,
						"ignoretimescale", true,
					}));
				}
				
			} else {
				
				iTween.ScaleTo(m_scaleChild, new iTween.ArgumentData(new object[] {
					"scale", Vector3.zero,
					"islocal", true,
					"duration", m_changeTime * 0.5f,
					"easetype", iTween.EaseType.easeOutSine,
					"ignoretimescale", true,
					"oncomplete",  new System.Action(()=>
					{
						// Runs only once the shrink has finished, so the text changes while the
						// bubble is invisible.
						m_localizer.key = key;
						m_localizer.Localize();
						
						if(!string.IsNullOrEmpty(key))
						{
							iTween.ScaleTo(m_scaleChild, new iTween.ArgumentData(new object[] {
								"scale", Vector3.one,
								"islocal", true,
								"duration", m_changeTime * 0.5f,
								"easetype", iTween.EaseType.easeOutSine,
								"ignoretimescale", true,
							}));
						}
					}),
				}));
					
			}
		}
	}
}
}
