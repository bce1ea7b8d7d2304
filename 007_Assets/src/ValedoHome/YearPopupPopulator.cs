using UnityEngine;
using System;

namespace ValedoHome
{
	// ----------------------------------------------------------------------------
	/// <summary>
	/// This attached to the NGUIScrollListPopup that populates the "year of 
	/// birth" popup.
	/// </summary>
	[RequireComponent(typeof(NGUIScrollListPopup))]
	[AddComponentMenu("ValedoHome/UI/StartupChoices/YearPopupPopulator")]
public class YearPopupPopulator : MonoBehaviour
{
	[Range(1, 500)]
	public int m_yearRange = 120;
	
	public bool m_requireSelection = true;
	
	private bool m_preserveSelectionWhenEnabling = false;
	
	// ==========================================================================
	
	protected virtual void OnEnable()
	{
		NGUIScrollListPopup popup = GetComponent<NGUIScrollListPopup>();
		
		// Populate from m_yearRange years ago to "now".
		int yearNow = DateTime.Today.Year;
		
		// Rebuilt on every enable, so the newest year follows the current date.
		popup.items.Clear();
		
		// No default?
		if(m_requireSelection)
			popup.items.Add("--");
		
		// Inclusive at both ends, newest first: m_yearRange 120 gives 121 years.
		for(int i=yearNow; i >= (yearNow - m_yearRange); --i)
			popup.items.Add(i.ToString());
		
		// Presets.
		if(!m_preserveSelectionWhenEnabling)
			popup.selectedIndex = m_requireSelection ? 0 : 1;
		
		// One-shot: only the next enable keeps the selection.
		m_preserveSelectionWhenEnabling = false;
	}
	
	/// <summary>
	/// Call this to preserve the current selection when enabling. This can
	/// happen if we're moving back from a later step and the OnEnable is 
	/// re-called. NOTE: It is only good for ONE OnEnable call.
	/// </summary>
	public void PreserveSelectionWhenEnabling()
	{
		m_preserveSelectionWhenEnabling = true;
	}
}
}
