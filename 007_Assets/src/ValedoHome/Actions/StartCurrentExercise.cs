using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome.Actions
{
	[AddComponentMenu("ValedoHome/Actions/Gameplay/StartCurrentExercise")]
	/// <summary>
	/// Starts the current exercise, as the set-up screen's and the play list's start buttons do: records a new session game
	/// and loads the scene of the exercise's group
	/// </summary>
	public class StartCurrentExercise : BaseAction
	{
		#region BaseAction
		protected override float PerformAction(bool immediate, bool realTime, ref List<ulong> dependantActionHandles)
		{
			// The session game is recorded before the scene load starts.
			SaveGameManager.Instance.StartNewSessionGame();
			Global.LoadLevel(ExerciseManager.Instance.CurrentExerciseGroupData().m_sceneName, 0.5f, 0.1f, 0.5f);

			// Returns 0, so the list goes on without waiting for the level to load.
			return 0.0f;
		}
		#endregion BaseAction
	}
}
