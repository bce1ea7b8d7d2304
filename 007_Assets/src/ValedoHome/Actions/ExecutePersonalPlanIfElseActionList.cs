/*
 * Reads Global.m_playingFromPersonalPlanner to choose between the personal-plan and regular action
 * lists. It starts the chosen list and records its handle as a dependant of this action.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome.Actions
{
	/// <summary>
	/// Executes a different actionlist depending on whether the game is played from the personal plan.
	/// </summary>
	[AddComponentMenu("ValedoHome/Actions/Gameplay/ExecutePersonalPlanIfElseActionList")]
	public class ExecutePersonalPlanIfElseActionList : BaseAction
	{
		//Fields
		public GameObject m_actionListRegular = null;
		public GameObject m_actionListPersonalPlan = null;
		
		public bool m_forceRealTime = false;
		public bool m_immediate = false;
		public bool m_realTime = true;
		
		#region BaseAction

		protected override float PerformAction(bool immediate, bool realTime, ref List<ulong> dependantActionHandles)
		{
			bool isPersonalPlan = Global.m_playingFromPersonalPlanner;

			GameObject actionlist = isPersonalPlan ? m_actionListPersonalPlan : m_actionListRegular;
			// Immediate when either flag is set. m_realTime replaces the caller's real-time flag
			// only under m_forceRealTime.
			ulong handle = ActionListManager.Execute(actionlist, immediate || m_immediate, m_forceRealTime ? m_realTime : realTime);
			dependantActionHandles.Add(handle);
			
			return 0.0f;
		}
		#endregion BaseAction
	}
}
