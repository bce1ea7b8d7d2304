/*
 * Uses m_twistKey for the TwistTorso and SittingTwist exercise groups and the inherited m_key for
 * every other group, while keeping its parent's distance rules.
 */
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/UI/InGame/Tutorial/InGameTutorialPopupTriggerBranch")]
	public class InGameTutorialPopupTriggerBranch : InGameTutorialPopupTrigger
	{
		[SerializeField]
		[LocalizationKeyAttribute]
		private string m_twistKey = string.Empty;

		public override string GetLocalisationKey()
		{
			ExerciseManager.ExerciseGroup exerciseType = ExerciseManager.Instance.CurrentExerciseModeData().m_exerciseGroup;

			if (exerciseType == ExerciseManager.ExerciseGroup.TwistTorso ||
				exerciseType == ExerciseManager.ExerciseGroup.SittingTwist)
				return m_twistKey;

			return base.GetLocalisationKey();
		}
	}
}
