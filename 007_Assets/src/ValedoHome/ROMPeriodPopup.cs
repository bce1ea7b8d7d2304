/*
 * Toggles a popup by running show or hide action lists, cancelling the previous list's handle
 * before each new one so only one runs at a time. A direct click on this object flips the state.
 * While the popup is shown, this object is registered as a generic NGUI event handler, so presses
 * it receives as generic events set a flag that LateUpdate turns into a hide.
 */
using UnityEngine;

namespace ValedoHome
{
	// ----------------------------------------------------------------------------
	/// <summary>
	/// This component controls the range of motion weeks popup.
	/// In particular, makes sure that touching outside the popup hides it.
	/// </summary>
	[AddComponentMenu("ValedoHome/UI/StartupChoices/ROMPeriodPopup")]
public class ROMPeriodPopup : MonoBehaviour
{
	public GameObject m_showActions = null;
	public GameObject m_hideActions = null;
	
	private bool m_displaying = false;
	private bool m_closePopup = false;
	
	/// <summary>
	/// Handle of the last show or hide list started here, reset to zero on enable.
	/// </summary>
	private ulong m_executingActions = 0;
	
	// ==========================================================================

	protected virtual void OnEnable()
	{
		ActionListManager.Cancel(m_executingActions);
		m_executingActions = 0;
		
		// Runs the hide list immediately on enable so the popup starts closed; its handle is not
		// kept.
		ActionListManager.Execute(m_hideActions, true, true);
	}
	
	// ==========================================================================

	private void ShowPopup()
	{
		if(m_displaying)
			return;
		
		m_displaying = true;
		UICamera.AddGenericEventHandler(this);
		
		ActionListManager.Cancel(m_executingActions);
		m_executingActions = ActionListManager.Execute(m_showActions, false, true);
	}
	
	private void HidePopup()
	{
		if(!m_displaying)
			return;
		
		m_displaying = false;
		UICamera.RemoveGenericEventHandler(this);
		
		ActionListManager.Cancel(m_executingActions);
		m_executingActions = ActionListManager.Execute(m_hideActions, false, true);		
	}
	
	// ==========================================================================
	// NGUI Callbacks.
	
	private void OnClick()
	{
		// Generic copies of clicks are ignored, so only clicks aimed at this object toggle the
		// popup.
		if(UICamera.isGenericEvent)
			return;
		
		if(m_displaying)
			HidePopup();
		else
			ShowPopup();
	}
	
	private void OnPress(bool isPressed)
	{
		if(!UICamera.isGenericEvent)
			return;
		
		m_closePopup = true;
	}
	
	// ==========================================================================

	protected virtual void LateUpdate()
	{
		if(m_closePopup)
		{
			// Hide this.
			HidePopup();
			
			// NOTE: Needed to prevent opening it from OnClick.
			m_closePopup = false;
		}
	}
}
}
