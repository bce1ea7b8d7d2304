/*
 * Shows the highest score of any completed game of the current exercise mode in the active
 * profile. It refreshes on enable and, when m_dynamicChange is set, on each mode change reported
 * by ExerciseManager.
 */
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/UI/Frontend/Results/ModeHighScore")]
	[RequireComponent(typeof(UILabel))]
	public class ModeHighScore : MonoBehaviour
	{
		/// <summary>
		/// Fetched in OnEnable. RequireComponent makes sure a UILabel exists on the same object.
		/// </summary>
		UILabel m_label;
		/// <summary>
		/// When false, the label keeps the score from the last enable even after the mode changes.
		/// </summary>
		public bool m_dynamicChange = true;

		protected virtual void OnEnable()
		{
			m_label = GetComponent<UILabel>();
			
			UpdateDisplay();
			
			if(ExerciseManager.Instance != null)
			{
				ExerciseManager.Instance.OnExerciseModeChanged += OnExerciseModeChanged;
			}
		}

		protected virtual void OnDisable()
		{
			if(ExerciseManager.Instance != null)
			{
				ExerciseManager.Instance.OnExerciseModeChanged -= OnExerciseModeChanged;
			}
		}

		void OnExerciseModeChanged(ExerciseManager.ExerciseMode exerciseMode)
		{
			if(m_dynamicChange)
			{
				UpdateDisplay();
			}
		}

		void UpdateDisplay()
		{
			if(m_label == null)
			{
				return;
			}
			
			ExerciseManager.ExerciseMode currentMode = ExerciseManager.Instance.CurrentExerciseMode;

			// The score is unsigned and stays 0 when there is no profile or no completed game of
			// this mode.
			uint highScore = 0;
			
			SaveProfile profile = SaveGameManager.Instance.ActiveSaveProfile;
			if(profile != null)
			{
				foreach(SaveSession session in profile.m_sessions)
				{
					foreach(SaveSessionGame sessionGame in session.m_sessionGames)
					{
						if(sessionGame.IsCountedAsCompleted() == false)
						{
							continue;
						}
						ExerciseManager.ExerciseMode gameMode;
						ExerciseManager.Instance.GetExerciseModeFromName(sessionGame.m_gameName, out gameMode);

						if(gameMode != currentMode)
						{
							continue;
						}
						
						if(sessionGame.m_score > highScore)
						{
							highScore = sessionGame.m_score;
						}
					}
				}
			}

			m_label.text = highScore.ToString();
		}
	}
}
