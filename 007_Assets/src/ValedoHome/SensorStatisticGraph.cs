using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace ValedoHome
{
	/// <summary>
	/// Update the sprite bars to match the history of this stat.
	/// </summary>
	public class SensorStatisticGraph : MonoBehaviour 
	{
		public enum Statistic
		{
			Accuracy,
			Smoothness,
			Isolation,
		}
		/// <summary>
		/// Which statistic to use.
		/// </summary>
		public Statistic m_statistic;

		/// <summary>
		/// Whether the graph shows the current (post-game) state (accuracy bar is bigger than the moved to all).
		/// </summary>
		public bool m_showCurrent = true;

		/// <summary>
		/// Label to show the text for the highest value (its a percentage).
		/// </summary>
		public UILabel m_label;

		/// <summary>
		/// Gameobject to enable/disable to indicate the growth of the statistic (optional).
		/// </summary>
		public GameObject m_arrowUp;
		
		/// <summary>
		/// Gameobject to enable/disable to indicate the shrinking of the statistic (optional).
		/// </summary>
		public GameObject m_arrowDown;

		/// <summary>
		/// Sprites to use to display the bar chart sorted from last to newest.
		/// </summary>
		public UISprite[] m_stars = new UISprite[0];

		List<float> m_data = new List<float>();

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

		void OnExerciseModeChanged(ExerciseManager.ExerciseMode exerciseMode)
		{
			UpdateDisplay();
		}

		void UpdateDisplay()
		{
			int entries = m_stars.Length;

			m_data.Clear();
			// One zeroed slot per bar. Slots without a matching game keep height zero.
			for(int i=0; i<entries; ++i)
			{
				m_data.Add(0.0f);
			}

			ExerciseManager.ExerciseMode curMode = ExerciseManager.Instance.CurrentExerciseMode;

			// Slots are filled from the newest game backwards, starting at the last slot. Example:
			// 5 bars and 3 matching games fill slots 4, 3 and 2, while slots 0 and 1 stay at zero.
			int mapIndex = entries  - 1;

			SaveProfile curProfile = SaveGameManager.Instance.ActiveSaveProfile;
			if(curProfile != null)
			{
				for(int i= curProfile.m_sessions.Count - 1; i >= 0; --i)
				{
					List<SaveSessionGame> i_sessionGames = curProfile.m_sessions[i].m_sessionGames;
					for(int j = curProfile.m_sessions[i].m_sessionGames.Count - 1; j >= 0; --j)
					{
						SaveSessionGame sessionGame = i_sessionGames[j];

						if(!sessionGame.IsCountedAsCompleted())
							continue;

						ExerciseManager.ExerciseMode gameMode;
						ExerciseManager.Instance.GetExerciseModeFromName(sessionGame.m_gameName, out gameMode);
						if(gameMode != curMode)
							continue;

						switch (m_statistic)
						{
						case Statistic.Accuracy:
							m_data[mapIndex] = sessionGame.m_sensorAccuracy;
							break;
						case Statistic.Smoothness:
							m_data[mapIndex] = sessionGame.m_sensorSmoothness;
							break;
						case Statistic.Isolation:
							m_data[mapIndex] = sessionGame.m_sensorIsolation;
							break;
						}

						mapIndex--;
						// Once every bar has a value, older games are ignored.
						if(mapIndex < 0)
							break;
					}

					if(mapIndex < 0)
						break;
				}

				{
					int maxI = 0;
					for(int i=0; i<m_data.Count; ++i)
					{
						// Bars start flat and BarGrowRoutine raises them.
						m_stars[i].transform.localScale = new Vector3(0.2f, 0.0f, 1.0f);
						if(i == m_data.Count - 1 && m_showCurrent)
						{
							m_stars[i].color = new Color(1.0f, 1.0f, 1.0f);
						}
						else
						{
							m_stars[i].color = new Color(0.75f, 0.75f, 0.75f);
						}

						// Because of >=, a tie marks the newer bar as the maximum.
						if(m_data[i] >= m_data[maxI])
						{
							maxI = i;
						}
					}

					StartCoroutine(BarGrowRoutine());

					// This is set after the loop so the highlight replaces the white or grey
					// chosen above.
					m_stars[maxI].color = new Color(0.9f, 0.5f, 0.12f);

					int maxValue = 0;

					if(m_showCurrent)
					{
						// Stored values are fractions, truncated to a whole percent. Example:
						// 0.876 shows as 87.
						maxValue = (int)(m_data[m_data.Count-1] * 100.0f);
					}
					else
					{
						maxValue = (int)(m_data[maxI] * 100.0f);
					}

					m_label.text = maxValue.ToString();

					if(m_arrowUp != null) m_arrowUp.SetActive(false);
					if(m_arrowDown != null) m_arrowDown.SetActive(false);

					if(m_showCurrent)
					{
						bool arrowUp = true;
						// With a single bar the arrow points up. A percent equal to the previous
						// bar's counts as down.
						if(m_data.Count > 1)
						{
							int prevValue = (int)(m_data[m_data.Count-2] * 100.0f);
							if(maxValue <= prevValue)
							{
								arrowUp = false;
							}
						}

						if(m_arrowUp != null) m_arrowUp.SetActive(arrowUp);
						if(m_arrowDown != null) m_arrowDown.SetActive(!arrowUp);
					}
				}
			}
		}

		IEnumerator BarGrowRoutine()
		{
			float growTimePerBar = 0.08f;
			for(int i=0; i<m_data.Count; ++i)
			{
				float timer = 0.0f;
				// The 0.05 offset keeps a zero bar visible. Example: 0.5 gives a height of 1.05.
				float targetHeight = m_data[i] * 2.0f + 0.05f;
				// Bars grow one after another, 0.08 s each.
				while(timer < growTimePerBar)
				{
					timer += RealTime.deltaTime;
					float fraction = timer / growTimePerBar;
					float height = Mathf.Lerp(0.0f, targetHeight, fraction);
					m_stars[i].transform.localScale = new Vector3(0.2f, height, 1.0f);
					yield return new WaitForEndOfFrame();
				}
			}

			yield return null;
		}
	}
}
