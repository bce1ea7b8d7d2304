/*
 * Writes m_unlock into the active save profile's CheatUnlockAll setting and commits the save. It
 * does nothing when there is no save manager or no active profile.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome.Actions
{
	/// <summary>
	/// Sets whether all exercises are unlocked in the active save profile
	/// </summary>
	[AddComponentMenu("ValedoHome/Actions/Gameplay/CheatUnlockAllExercises")]
	public class CheatUnlockAllExercises : BaseAction
	{
		public bool m_unlock = true;

		#region BaseAction
		protected override float PerformAction(bool immediate, bool realTime, ref List<ulong> dependantActionHandles)
		{
			if (SaveGameManager.Instance != null && SaveGameManager.Instance.ActiveSaveProfile != null)
			{
				SaveGameManager.Instance.ActiveSaveProfile.m_settings.CheatUnlockAll = m_unlock;
				// The save is committed only after the setting was written, so nothing is
				// committed without an active profile.
				SaveGameManager.Instance.CommitSaveGame();
			}

			return 0.0f;
		}
		#endregion BaseAction
	}
}
