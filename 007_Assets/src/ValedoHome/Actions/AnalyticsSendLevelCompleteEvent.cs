/*
 * Sends one level-completion analytics event built from the current village group, exercise group
 * and exercise mode table entries plus the current save session. It returns zero so the action
 * list continues at once.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome.Actions
{
	/// <summary>
	/// This is an action which sends level completion analytics
	/// </summary>
	[AddComponentMenu("ValedoHome/Actions/Analytics/AnalyticsSendLevelCompleteEvent")]
	public class AnalyticsSendLevelCompleteEvent : BaseAction
	{
		#region BaseAction
		protected override float PerformAction(bool immediate, bool realTime, ref List<ulong> dependantActionHandles)
		{
			// All three lookups read the current selection. The village entry supplies the
			// movement name, the group entry the sub-movement name and the mode entry the movement
			// mode.
			ExerciseManager.VillageExerciseGroupTableEntry level = ExerciseManager.Instance.CurrentVillageGroupData();
			ExerciseManager.ExerciseGroupTableEntry group = ExerciseManager.Instance.CurrentExerciseGroupData();
			ExerciseManager.ExerciseModeTableEntry mode = ExerciseManager.Instance.CurrentExerciseModeData();

			SaveSessionGame currentSession = SaveGameManager.Instance.CurrentSessionGame;

			AnalyticsManager.Instance.LogSessionGameCompleteEvent(ExerciseManager.Instance.CurrentExerciseGroup, level.m_sensorMovementName, group.GetSensorSubMovementName(), mode.m_sensorMovementMode,
			                                                      currentSession);

			return 0.0f;
		}
		#endregion BaseAction
	}

}
