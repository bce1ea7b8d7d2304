using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome.Actions
{
	/// <summary>
	/// Challenge needs bar if else action.
	/// This uses an if-else structure to determine which actions to perform depending on
	/// whether the current challenge needs a bar.
	/// </summary>
	[AddComponentMenu("ValedoHome/Actions/Gameplay/ChallengeNeedsBarIfElseAction")]
	public class ChallengeNeedsBarIfElseAction : BaseAction
	{
		//Fields
		public GameObject m_actionListBar = null;
		public GameObject m_actionListNoBar = null;
		
		public bool m_forceRealTime = false;
		public bool m_immediate = false;
		public bool m_realTime = true;
		
		#region BaseAction
		protected override float PerformAction(bool immediate, bool realTime, ref List<ulong> dependantActionHandles)
		{
			bool challengeRequiresBar = false;
			// GameplayManager is used before GameplayManagerGeneric when both exist. With neither,
			// the action throws instead of picking a branch.
			if(GameplayManager.Instance != null)
			{
				challengeRequiresBar = GameplayManager.Instance.ChallengeNeedsBar();
			}
			else if(GameplayManagerGeneric.Instance != null)
			{
				challengeRequiresBar = GameplayManagerGeneric.Instance.ChallengeNeedsBar();
			}
			else
			{
				throw new System.Exception("No gameplaymanager found");
			}

			GameObject actionlist = challengeRequiresBar ? m_actionListBar : m_actionListNoBar;
			// Runs immediately if either the caller or this action asks. Real time comes from
			// m_realTime only when m_forceRealTime is set; otherwise the caller's value is used.
			ulong handle = ActionListManager.Execute(actionlist, immediate || m_immediate, m_forceRealTime ? m_realTime : realTime);
			dependantActionHandles.Add(handle);
			
			return 0.0f;
		}
		#endregion BaseAction
	}
}
