/*
 * Switches a village rotation system on or off. It prefers the assigned m_rotationSystem and
 * otherwise uses the global instance, logging a warning when neither exists. If the action is
 * cancelled before its list finishes, the assigned system is set to the opposite state.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome.Actions
{
	/// <summary>
	/// Enables or disables the village rotation system.
	/// </summary>
	[AddComponentMenu("ValedoHome/Actions/Gameplay/EnableVillageRotationSystem")]
	public class EnableVillageRotationSystem : BaseAction
	{
		//public
		public VillageRotationSystem m_rotationSystem;
		/// <summary>
		/// Passed alongside the activation flag both when applying and when reverting the state.
		/// </summary>
		public bool m_keepHouseMusic;
		public bool m_enable = true;

		#region BaseAction
		protected override float PerformAction(bool immediate, bool realTime, ref List<ulong> dependantActionHandles)
		{
			// perform action immediately
			if (m_rotationSystem != null)
			{
				m_rotationSystem.SetActivationState(m_enable, m_keepHouseMusic);
			}
			else if (VillageRotationSystem.GetInstance() == null)
			{
				DebugHelpers.LogWarningContext("EnableVillageRotationSystem action on \"{0}\" has no VillageRotationSystem specified and no instance was found.", this, gameObject.GetNameWithPath());
			}	
			else
			{
				VillageRotationSystem.GetInstance().SetActivationState(m_enable, m_keepHouseMusic);
			}
			
			return 0.0f;
		}
		
		protected override void CancelAction(bool actionStillRunning, bool actionHasActiveDependants, bool actionListFinished)
		{
			if (!actionListFinished && m_rotationSystem != null)
			{
				// Only an explicitly assigned system is reverted; a state set through the
				// GetInstance fallback stays as it is after a cancel.
				m_rotationSystem.SetActivationState(!m_enable, m_keepHouseMusic);
			}
		}
        #endregion BaseAction
	}
}
