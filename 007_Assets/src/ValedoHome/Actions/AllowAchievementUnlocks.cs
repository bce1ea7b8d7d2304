using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome.Actions
{
	[AddComponentMenu("ValedoHome/Actions/Gameplay/AllowAchievementUnlocks")]
	/// <summary>
	/// This action gives you the ability to turn on and off achievement unlocking through ActionLists
	/// </summary>
	public class AllowAchievementUnlocks : BaseAction
	{
		public bool m_allow;

		#region BaseAction
		protected override float PerformAction(bool immediate, bool realTime, ref List<ulong> dependantActionHandles)
		{
			// With no AchievementManager this does nothing; the action still completes at once,
			// since it returns zero.
			if(AchievementManager.Instance != null)
			{
				AchievementManager.Instance.AllowTesting = m_allow;
			}

			return 0.0f;
		}
		#endregion BaseAction
	}
}
