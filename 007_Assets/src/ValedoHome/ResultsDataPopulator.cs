/*
 * Fills the results screen when it is enabled. It shows the difficulty, the exercise title and the
 * exercise length, read from ExerciseManager and the active save profile, and toggles the
 * challenge-outcome objects and the confetti. OnEnable also caches the current challenge and
 * whether it was just completed. OnVillageButton depends on those cached values, so it only raises
 * the difficulty after OnEnable has run with a challenge present.
 */
using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// Automatically updates the realtime played values.
	/// </summary>
	public class ResultsDataPopulator : MonoBehaviour
	{
		/// <summary>
		/// Format for the value key. "{0}" will be replaced with the actual difficulty value.
		/// </summary>
		[LocalizationKey] public string playedDifficultyLevelKey = "LEVEL_X";
		/// <summary>
		/// Format for the time length key. "{0}" will be replaced with the actual time left/missing value.
		/// Should be around 5-10 chars max.
		/// </summary>
		[LocalizationKey] public string playedLengthMinutesKey = "MIN_X";
		/// <summary>
		/// Format for the moves length key. "{0}" will be replaced with the actual moves left/missing value.
		/// Should be around 7-12 chars max.
		/// </summary>
		[LocalizationKey] public string playedLengthMovesKey = "MOVES_X";
		
		[SerializeField]
		UILabel		labelPlayedDifficultyLevel;
		[SerializeField]
		UILabel		labelPlayedExerciseMode;
		[SerializeField]
		UILabel		labelPlayedExerciseLength;
		
		[SerializeField]
		GameObject 			challengeCompleted;
		[SerializeField]
		GameObject 			challengeFailed;
		[SerializeField]
		GameObject 			noChallenge;
		
		[SerializeField]
		GameObject 			confetti;
		
		/// <summary>
		/// Set in OnEnable from the challenge's IsJustCompleted. It stays false when no challenge
		/// was present, so OnVillageButton then changes nothing.
		/// </summary>
		bool currentChallengeCompleted;
		
		/// <summary>
		/// Challenge of the current session game, fetched on enable. Null selects the no-challenge
		/// display and disables the difficulty raise.
		/// </summary>
		Challenge m_currentChallenge;
		
		void OnEnable()
		{
			SaveProfile curActiveProfile = SaveGameManager.Instance.ActiveSaveProfile;
			if(curActiveProfile != null && ExerciseManager.Instance != null)
			{
				ExerciseManager.ExerciseMode exerciseMode = ExerciseManager.Instance.CurrentExerciseMode;
				ExerciseManager.ExerciseModeTableEntry exerciseModeData = ExerciseManager.Instance.CurrentExerciseModeData();
				ExerciseManager.ExerciseGroup exerciseGroup = ExerciseManager.Instance.CurrentExerciseGroup;
				ExerciseManager.ExerciseGroupTableEntry exerciseGroupData = ExerciseManager.Instance.CurrentExerciseGroupData();
				
				m_currentChallenge = SaveGameManager.Instance.CurrentSessionGame.m_challenge;
				
				int difficulty = curActiveProfile.m_exercises.GetExerciseDifficulty(ExerciseManager.Instance.CurrentExerciseMode);
				// The localized LEVEL_X text receives the stored difficulty for the current mode
				// in place of "{0}".
				labelPlayedDifficultyLevel.text = Localization.Localize(playedDifficultyLevelKey, difficulty);
				
				labelPlayedExerciseMode.text = Localization.Localize(ExerciseManager.Instance.CurrentExerciseModeData().m_title);
				
				// SpecialMatch exercises are measured in moves; every other group is measured in
				// minutes.
				if(ExerciseManager.Instance.CurrentExerciseGroup == ExerciseManager.ExerciseGroup.SpecialMatch)
				{
					labelPlayedExerciseLength.text = Localization.Localize(playedLengthMovesKey, ExerciseManager.Instance.CurrentExerciseMovementCount);
				}
				else
				{
					labelPlayedExerciseLength.text = Localization.Localize(playedLengthMinutesKey, ExerciseManager.Instance.CurrentExerciseLengthMinutes);
				}
				
				if(m_currentChallenge != null)
				{
					// The chained assignment also stores the result for OnVillageButton.
					bool completed = currentChallengeCompleted = m_currentChallenge.IsJustCompleted;
					challengeCompleted.SetActive(completed);
					challengeFailed.SetActive(!completed);
					noChallenge.SetActive(false);

					confetti.SetActive(completed);
				}
				else
				{
					challengeCompleted.SetActive(false);
					challengeFailed.SetActive(false);
					if(noChallenge != null) noChallenge.SetActive(true);
					
					// Without a challenge, confetti shows only if the session game counts as
					// completed.
					confetti.SetActive(SaveGameManager.Instance.CurrentSessionGame.IsCountedAsCompleted());
				}
				
			}
			else
			{
				Debug.LogWarning("ResultsScreen - No exercise manager or active save profile found!");
			}
		}
		
		public void OnVillageButton()
		{
			Debug.Log("ResultsScreen - OnVillageButton");
			
			// Replayed challenges never raise the difficulty.
			if(m_currentChallenge != null && !m_currentChallenge.IsReplayChallenge && currentChallengeCompleted)
			{
				// The new value is based on the session game's starting difficulty, not the
				// currently stored one. For example, a game started at 4 stores 5.
				SaveGameManager.Instance.ActiveSaveProfile.m_exercises.SetExerciseDifficulty(ExerciseManager.Instance.CurrentExerciseMode, SaveGameManager.Instance.CurrentSessionGame.m_startingDifficulty + 1);
			}
		}
	}
}
