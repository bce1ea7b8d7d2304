using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/UI/InGame/Tutorial/InGameTutorialPopupTriggerObstacle")]
	public class InGameTutorialPopupTriggerObstacle : InGameTutorialPopupTrigger
	{
		[SerializeField]
		private UIPanel m_holeInTheWallUIPanel;
		[SerializeField]
		private GameObject m_holeInTheWallEnableActions;
		[SerializeField]
		private GameObject m_holeInTheWallDisableActions;

		/// <summary>
		/// Runs before the base Update first reads these fields, so the hole-in-the-wall panel and
		/// actions replace the obstacle ones. The localisation key stays the same.
		/// </summary>
		protected virtual void Start()
		{
			ExerciseManager.ExerciseGroupTableEntry exerciseData = ExerciseManager.Instance.CurrentExerciseGroupData();

			if (exerciseData.m_holeInTheWall)
			{
				// use the 'hole in the wall' tutorial (which has the same naming convention as the obstacle tutorial)
				m_uiPanel = m_holeInTheWallUIPanel;
				m_enableActions = m_holeInTheWallEnableActions;
				m_disableActions = m_holeInTheWallDisableActions;
			}
		}
	}
}
