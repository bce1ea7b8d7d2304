using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome.Actions
{
	/// <summary>
	/// This is an action which sends analytics when the in-game pause menu is left
	/// </summary>
	[AddComponentMenu("ValedoHome/Actions/Analytics/AnalyticsSendPauseQuitEvent")]
	public class AnalyticsSendPauseQuitEvent : BaseAction
	{
		//Public 
		public bool m_continued;

		#region BaseAction
		protected override float PerformAction(bool immediate, bool realTime, ref List<ulong> dependantActionHandles)
		{
			// Logging is skipped when no AnalyticsManager exists; SaveGameManager itself is not
			// checked.
			if(AnalyticsManager.Instance != null)
			{
				// With no current session, the target length is reported as zero seconds.
				float targetTime = SaveGameManager.Instance.CurrentSessionGame == null ? 0.0f : SaveGameManager.Instance.CurrentSessionGame.m_selectedLengthSeconds;
				AnalyticsManager.Instance.LogLeftInGamePauseMenuEvent(m_continued, targetTime);
			}

			return 0.0f;
		}
		
		#endregion BaseAction
	}
}
