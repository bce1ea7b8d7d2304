using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// Checks whether the new sessiongame is a new highscore or not and switches displays accordingly.
	/// </summary>
	[AddComponentMenu("ValedoHome/UI/Frontend/Results/ScoreResultLabel")]
	public class ScoreResultLabel : MonoBehaviour 
	{
		/// <summary>
		/// Actions to execute when there is a new highscore.
		/// </summary>
		public GameObject m_highScoreActions;
		
		/// <summary>
		/// Display to enable when there is a new highscore and disable when there isn't.
		/// </summary>
		public GameObject m_newHighscoreDisplay;
		
		/// <summary>
		/// Gameobject that will be displayed when there was no highscore achieved in this game.
		/// </summary>
		public GameObject m_noHighscoreDisplay;
		
		/// <summary>
		/// Label that will display the current highscore.
		/// </summary>
		public UILabel m_highscoreLabel;
		
		/// <summary>
		/// Highest score among the other completed games in the current exercise mode. The current
		/// game is compared against this value.
		/// </summary>
		uint m_highScore;

		protected virtual void OnEnable()
		{
			ExerciseManager.ExerciseMode curMode = ExerciseManager.Instance.CurrentExerciseMode;
			SaveSessionGame curGame = (SaveGameManager.Instance != null) ? SaveGameManager.Instance.CurrentSessionGame : null;

			SaveProfile curProfile = SaveGameManager.Instance.ActiveSaveProfile;
			foreach(SaveSession session in curProfile.m_sessions)
			{
				foreach(SaveSessionGame game in session.m_sessionGames)
				{
					// The current game is skipped because its own score would otherwise set the
					// bar, and it could never strictly beat itself.
					if(game == curGame)
						continue;

					if(!game.IsCountedAsCompleted())
						continue;

					ExerciseManager.ExerciseMode gameMode;
					ExerciseManager.Instance.GetExerciseModeFromName(game.m_gameName, out gameMode);
					if(gameMode != curMode)
						continue;

					if(game.m_score > m_highScore)
						m_highScore = game.m_score;
				}
			}

			// On enable this only switches the displays. The highscore actions run only through
			// CheckScoreResult.
			CheckScoreResult_Internal(false);
		}

		private void CheckScoreResult_Internal(bool runActions)
		{
			SaveSessionGame curGame = (SaveGameManager.Instance != null) ? SaveGameManager.Instance.CurrentSessionGame : null;
			// A score equal to the earlier best, or no current game at all, takes the no-highscore
			// branch.
			if(curGame != null && curGame.IsCountedAsCompleted() && curGame.m_score > m_highScore)
			{
				if(m_newHighscoreDisplay != null)
				{
					m_newHighscoreDisplay.SetActive(true);
				}
				
				if(m_noHighscoreDisplay != null)
				{
					m_noHighscoreDisplay.SetActive(false);
				}
				
				if(runActions)
				{
					ActionListManager.Execute(m_highScoreActions, false, true);
				}
			}
			else
			{
				if(m_newHighscoreDisplay != null)
				{
					m_newHighscoreDisplay.SetActive(false);
				}
				
				if(m_noHighscoreDisplay != null)
				{
					m_noHighscoreDisplay.SetActive(true);
				}
				
				// The label is written only when no new highscore was reached.
				if(m_highscoreLabel != null)
				{
					m_highscoreLabel.text = m_highScore.ToString();
				}
			}
		}
		
		public void CheckScoreResult()
		{
			CheckScoreResult_Internal(true);
		}
	}
}
