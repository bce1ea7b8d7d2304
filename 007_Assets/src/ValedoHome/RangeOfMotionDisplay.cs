using System;
using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// Widget that can show visually the range of motion data from a user (used in the RangeOfMotion stage display).
	/// </summary>
	[AddComponentMenu("ValedoHome/UI/Global/RangeOfMotion/RangeOfMotionDisplay")]
	public class RangeOfMotionDisplay : MonoBehaviour
	{
		// Refs to the action lists that affect the bar indicators - fade it in/out or gently activate it.
		public GameObject m_enableActionList;
		public GameObject m_disableActionList;
		public GameObject m_activateActionList;
		public GameObject m_activateViaStageButtonActionList;
		
		// Used to cancel any previous fade action lists we called.
		private UInt64 m_activateActionListHandle;
		/// <summary>
		/// Handles are 0 until the first Execute, so the first Cancel receives 0.
		/// </summary>
		private UInt64 m_activateActionListViaStageButtonHandle;
		private UInt64 m_additionalInfoActionListHandle;
	
		/// <summary>
		/// Called by the script that's in charge of the RoM display to kick off an animation.
		/// </summary>
		/// <param name="viaStageButton">If true, then the user visited this via the stage button (i.e. is redoing this stage), else through the stage itself via TapGesture.</param>
		public void ActivateDisplay(bool viaStageButton)
		{
			// Without a stage-button list assigned, the stage-button path falls back to the normal
			// activate list.
			if(viaStageButton && m_activateViaStageButtonActionList != null)
			{
				// The previous run of the same list is cancelled so repeated activations don't
				// overlap.
				ActionListManager.Cancel(m_activateActionListViaStageButtonHandle);
				m_activateActionListViaStageButtonHandle = ActionListManager.Execute(m_activateViaStageButtonActionList, false, true);
			}
			else
			{	
				ActionListManager.Cancel(m_activateActionListHandle);
				m_activateActionListHandle = ActionListManager.Execute(m_activateActionList, false, true);
			}			
		}
		
		/// <summary>
		/// Called by the script that's in charge of the RoM display to enable/disable progression.
		/// </summary>
		/// <param name="show">If true, then the user has completed the stage and the progression layout becomes active.</param>
		public void ShowAdditionalInfo(bool show)
		{
			// Enable and disable share one handle. A quick show followed by a hide cancels the
			// fade-in instead of letting it finish after the fade-out.
			ActionListManager.Cancel(m_additionalInfoActionListHandle);
			
			// Trivial fade actions, can be removed if a special codepath is needed.
			m_additionalInfoActionListHandle = ActionListManager.Execute(show ? m_enableActionList : m_disableActionList, false, true);
		}
	}
}
