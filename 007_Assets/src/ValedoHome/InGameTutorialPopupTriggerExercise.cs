using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/UI/InGame/Tutorial/InGameTutorialPopupTriggerExercise")]
	public class InGameTutorialPopupTriggerExercise : InGameTutorialPopupTriggerBase
	{
		[SerializeField]
		float m_displayTimeSeconds = 20f;
		[SerializeField]
		int m_delayFrames = 5;

		private bool m_paused = false; // if the game is paused, pause the timer as well

		public override string GetLocalisationKey()
		{
			if (SaveGameManager.Instance.ActiveSaveProfileIsTrialUser)
				return "TUTORIAL_INSTRUCTIONS_TILT"; // so trial users don't see "warm up" text in the tutorial

			return ExerciseManager.Instance.CurrentExerciseModeData().GetTutorialInGameKey(ExerciseManager.Instance.CurrentExerciseDifficultyTier);
		}

		public override bool ShouldBeActive()
		{
			// Counts frames, not seconds, before the popup may first show.
			if (m_delayFrames > 0)
			{
				m_delayFrames--;
				return false;
			}

			// Stays shown for m_displayTimeSeconds of unpaused time (20 by default). At 0 it
			// returns false, and the base hides it and disables the trigger.
			if (m_displayTimeSeconds > 0f)
			{
				if (!m_paused)
					m_displayTimeSeconds = Mathf.Max(m_displayTimeSeconds - Time.deltaTime, 0f);
				return true;
			}

			return false;
		}

		private void OnDisplayInGameHUD(bool display, bool immediate)
		{
			m_paused = !display;
		}
	}
}
