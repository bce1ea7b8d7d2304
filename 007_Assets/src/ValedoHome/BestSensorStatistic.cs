/*
 * Shows one sensor statistic (accuracy, smoothness or isolation) for the current exercise mode as
 * a fill in steps of 0.2. The value comes either from the current completed game or from the best
 * completed game of that mode in the active profile. UpdateDisplay runs on enable and whenever
 * ExerciseManager reports a mode change. It dims the label and hides the fill when the mode does
 * not use the statistic. It also stores a star count that CheckNewBest later reads, so
 * CheckNewBest only acts after a display update has run.
 */
using UnityEngine;
using System;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/UI/Frontend/Results/BestSensorStatistic")]
	public class BestSensorStatistic : MonoBehaviour
	{
		public enum Statistic {  Accuracy, Smoothness, Isolation };
		
		/// <summary>
		/// Chooses which of the three per-game sensor fields every switch in this class reads.
		/// </summary>
		public Statistic m_statistic;
		/// <summary>
		/// True shows the current session's game; false shows the best completed game of the
		/// current mode across all sessions.
		/// </summary>
		public bool m_showCurrentResult;
		public UILabel m_label;
		/// <summary>
		/// Action list run by CheckNewBest when the current game beats every earlier game of the
		/// same mode.
		/// </summary>
		public GameObject m_newBestActions;
		
		public UISprite filledSprite;
		public UISprite[] m_stars = new UISprite[0];
		public Color m_enableColour = new Color(1f, 1f, 1f, 1f);
		public Color m_disableColour = new Color(0f, 0f, 0f, 0.2f);
		public Color m_ignoreColour = new Color(0f, 0f, 0f, 0f);
		
		/// <summary>
		/// Element i runs on a new best only when i is below the stored star count, one action per
		/// earned star.
		/// </summary>
		public GameObject[] m_newBestStarActions = new GameObject[0];
		/// <summary>
		/// Star count from 0 to 5, set by UpdateDisplay. It stays -1 until a display update has
		/// computed it.
		/// </summary>
		private int m_noofStars = -1;
		
		protected virtual void OnEnable()
		{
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

		/// <summary>
		/// Also unsubscribes here. Removing a handler that is no longer attached is a no-op for C#
		/// events, so running after OnDisable is harmless.
		/// </summary>
		protected virtual void OnDestroy()
		{
			if(ExerciseManager.Instance != null)
			{
				ExerciseManager.Instance.OnExerciseModeChanged -= OnExerciseModeChanged;
			}
		}
		
		void OnExerciseModeChanged(ExerciseManager.ExerciseMode exerciseMode)
		{
			UpdateDisplay(exerciseMode);
		}

		void UpdateDisplay()
		{
			// Without an ExerciseManager, the label, the fill and the star count keep their
			// previous state.
			if (ExerciseManager.Instance == null) return;
			UpdateDisplay(ExerciseManager.Instance.CurrentExerciseMode);
		}

		void UpdateDisplay(ExerciseManager.ExerciseMode currentMode)
		{
			ExerciseManager.ExerciseGroupTableEntry currentData = ExerciseManager.Instance.ExerciseGroupData(currentMode);

			// Stays true if m_statistic matches none of the cases, so the widget then shows as in
			// use.
			bool used = true;
			switch (m_statistic)
			{
			case Statistic.Accuracy:
				used = currentData.m_usesMpiAccuracy;
				break;
				
			case Statistic.Smoothness:
				used = currentData.m_usesMpiSmoothness;
				break;
				
			case Statistic.Isolation:
				used = currentData.m_usesMpiIsolationCapacity;
				break;
			}

			if (!used)
			{
				// Only alpha changes, so the label keeps its colour and is shown at half opacity.
				m_label.color = new Color(m_label.color.r, m_label.color.g, m_label.color.b, 0.5f);
				filledSprite.gameObject.SetActive(false);
			}
			else
			{
				m_label.color = new Color(m_label.color.r, m_label.color.g, m_label.color.b, 1.0f);
				filledSprite.gameObject.SetActive(true);
			}
			
			m_noofStars = -1;
			
			// -1 marks "no data". Both -1 and 0 clamp to zero stars below.
			float gameStat = -1f;
			
			if (m_showCurrentResult)
			{
				SaveSessionGame currentSession = (SaveGameManager.Instance != null ? SaveGameManager.Instance.CurrentSessionGame : null);
				
				// Games not counted as completed leave gameStat at -1.
				if(currentSession != null && currentSession.IsCountedAsCompleted())
				{
					switch (m_statistic)
					{
					case Statistic.Accuracy:
						DebugHelpers.Log("{0} Current Game MPI - Accuracy[{1}]", DateTime.Now, currentSession.m_sensorAccuracy);
						gameStat = currentSession.m_sensorAccuracy;
						break;
						
					case Statistic.Smoothness:
						DebugHelpers.Log("{0} Current Game MPI - Smoothness[{1}]", DateTime.Now, currentSession.m_sensorSmoothness);
						gameStat = currentSession.m_sensorSmoothness;
						break;
						
					case Statistic.Isolation:
						DebugHelpers.Log("{0} Current Game MPI - Isolation[{1}]", DateTime.Now, currentSession.m_sensorIsolation);
						gameStat = currentSession.m_sensorIsolation;
						break;
					}
				}
			}
			else
			{
				bool mpiAccuracyAvailable = false;
				bool mpiSmoothnessAvailable = false;
				bool mpiIsolationAvailable = false;
				
				// An available statistic starts at 0 rather than -1. After Clamp01 both give zero
				// stars, so this only changes the baseline that Mathf.Max compares against.
				SensorManager.Instance.QueryMPIAvailability(currentMode, out mpiAccuracyAvailable, out mpiSmoothnessAvailable, out mpiIsolationAvailable);
				switch (m_statistic)
				{
				case Statistic.Accuracy:
					if (mpiAccuracyAvailable)
					{
						gameStat = 0f;
					}

					break;
					
				case Statistic.Smoothness:
					if (mpiSmoothnessAvailable)
					{
						gameStat = 0f;
					}
					break;
					
				case Statistic.Isolation:
					if (mpiIsolationAvailable)
					{
						gameStat = 0f;
					}
					break;
				}
				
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
							
							switch (m_statistic)
							{
							case Statistic.Accuracy:
								gameStat = Mathf.Max(gameStat, sessionGame.m_sensorAccuracy);
								break;
								
							case Statistic.Smoothness:
								gameStat = Mathf.Max(gameStat, sessionGame.m_sensorSmoothness);
								break;
								
							case Statistic.Isolation:
								gameStat = Mathf.Max(gameStat, sessionGame.m_sensorIsolation);
								break;
							}
						}
					}
				}
			}
	
			// Example: 0.53 / 0.2 = 2.65, which rounds to 3 stars, and the fill becomes 3 * 0.2 =
			// 0.6. Values below 0 or above 1 are clamped first, so the result is at most 5 stars.
			m_noofStars = Mathf.RoundToInt(Mathf.Clamp01(gameStat) / 0.2f);

			if (filledSprite != null)
			{
				filledSprite.fillAmount = Mathf.Round(Mathf.Clamp01(gameStat) / 0.2f) * 0.2f;
			}
		}
		
		/// <summary>
		/// Compares the current completed game against all other completed games of the current
		/// mode. The stored star count comes from the last UpdateDisplay, which may be the profile
		/// best rather than the current game when m_showCurrentResult is false.
		/// </summary>
		public void CheckNewBest()
		{
			if(m_noofStars <= 0)
			{
				return;
			}
			
			SaveSessionGame currentSession = (SaveGameManager.Instance != null ? SaveGameManager.Instance.CurrentSessionGame : null);
			if(currentSession == null || !currentSession.IsCountedAsCompleted())
			{
				return;
			}

			ExerciseManager.ExerciseMode currentMode = ExerciseManager.Instance.CurrentExerciseMode;
	
			// Starts at -1, so with no earlier game of this mode any current value counts as a new
			// best.
			float bestValue = -1f;
	
			SaveProfile profile = SaveGameManager.Instance.ActiveSaveProfile;
			if(profile != null)
			{
				foreach(SaveSession session in profile.m_sessions)
				{
					foreach(SaveSessionGame sessionGame in session.m_sessionGames)
					{
						// The current game is skipped by reference, so its own value never counts
						// as a previous best.
						if(sessionGame == currentSession)
						{
							continue;
						}
						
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

						switch (m_statistic)
						{
						case Statistic.Accuracy:
							bestValue = Mathf.Max(bestValue, sessionGame.m_sensorAccuracy);
							break;

						case Statistic.Smoothness:
							bestValue = Mathf.Max(bestValue, sessionGame.m_sensorSmoothness);
							break;
							
						case Statistic.Isolation:
							bestValue = Mathf.Max(bestValue, sessionGame.m_sensorIsolation);
							break;
						}
					}
				}
			}

			float valueToCompare = -1f;
			switch (m_statistic)
			{
			case Statistic.Accuracy:
				valueToCompare = currentSession.m_sensorAccuracy;
				break;

			case Statistic.Smoothness:
				valueToCompare = currentSession.m_sensorSmoothness;
				break;
				
			case Statistic.Isolation:
				valueToCompare = currentSession.m_sensorIsolation;
				break;
			}
			
			// The comparison is strict, so equalling the previous best does not trigger the
			// actions.
			if (valueToCompare > bestValue)
			{
				ActionListManager.Execute(m_newBestActions);
	
				// Example: with 3 stars and 5 star actions, only actions 0, 1 and 2 run.
				for (int i=0; i<m_newBestStarActions.Length; i++)
				{
					if(i < m_noofStars)
					{
						ActionListManager.Execute(m_newBestStarActions[i]);
					}
				}
			}
		}
	}
}
