/*
 * Fills a report page with play-time and score summaries for the active profile, counting games
 * completed on or after a start date. OnEnable finds a ReportExporter, first the active one and
 * then one in the parents, and passes its start date to PerformUpdate. PerformUpdate only stores
 * the date and sets a flag, and the next Update does all the work once. That work sums time per
 * village group into stacked pie segments, marks the most and least played groups, and shows
 * totals, the median session length, counts, a completion percentage and scores.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/UI/Frontend/Report/ReportTimeCharts")]
	public class ReportTimeCharts : ReportPDFPage
	{
		/// <summary>
		/// UI parts for one village group: a pie segment, its labels and markers, and a legend
		/// entry that is positioned at runtime.
		/// </summary>
		[System.Serializable]
		public class PerGroupData
		{
			public UISprite m_pie;

			public GameObject m_root;
			public UILabel m_percentage;
			public GameObject m_mostPlayed;
			public GameObject m_leastPlayed;

			public Transform m_legendRoot;
		}
		
		/// <summary>
		/// One entry per VillageExerciseGroup value, indexed by casting the enum to int.
		/// </summary>
		[AutoSizeArrayByEnum(typeof(ExerciseManager.VillageExerciseGroup))]
		[SerializeField]
		public PerGroupData[] m_groupData = new PerGroupData[Enum.GetValues(typeof(ExerciseManager.VillageExerciseGroup)).Length];

		/// <summary>
		/// First visible legend entry goes here. Each further visible entry is moved down by
		/// m_legendSeparator along y.
		/// </summary>
		public Vector3 m_legendStartPosition = Vector3.zero;
		public float m_legendSeparator = 0f;

		ReportExporter m_reportExporter;

		public UILabel m_timeTotalHours;
		public UILabel m_timeTotalMinutes;

		public UILabel m_timeAverageHours;
		public UILabel m_timeAverageMinutes;

		public UILabel m_countGames;
		public UILabel m_countSessions;

		public UILabel m_percentComplete;
		public UIWidget m_percentCompleteBack;
		public UIWidget m_percentCompleteFill;

		[SerializeField]
		private ReportOverallGraph overallGraph;
		private bool m_performUpdate = false;
		/// <summary>
		/// Games completed before this date are left out of every figure except the cumulative
		/// score.
		/// </summary>
		private DateTime m_exportStartDate = DateTime.Now;

		public UILabel m_highScore;
		public UILabel m_accumulatedScore;
		public UILabel m_totalScore;

		public UILabel m_totalPickups;
		public UILabel m_totalObstacles;

		protected virtual void OnEnable()
		{
			if(m_reportExporter == null)
			{
				m_reportExporter = ReportExporter.GetActiveExporter();
			}
			if(m_reportExporter == null)
			{
				m_reportExporter = this.transform.GetComponentInParent<ReportExporter>();
			}
			if(m_reportExporter != null)
			{
				PerformUpdate(m_reportExporter.ExportStartDate);
			}
		}

		/// <summary>
		/// Defers the rebuild to the next Update, so several calls in one frame cause only one
		/// rebuild.
		/// </summary>
		public void PerformUpdate(DateTime startDate)
		{
			m_performUpdate = true;
			m_exportStartDate = startDate;
		}

		protected virtual void Update()
		{
			if(!m_performUpdate)
			{
				return;
			}
			// The flag is cleared first, so each request rebuilds only once.
			m_performUpdate = false;

			if(overallGraph != null)
			{
				// The graph reads the exporter's own start date rather than m_exportStartDate.
				// This needs m_reportExporter to be set whenever the graph is assigned.
				overallGraph.ShowGraph(m_reportExporter.ExportStartDate);
			}

			int[] groupTotalTimes = new int[Enum.GetValues(typeof(ExerciseManager.VillageExerciseGroup)).Length];
			int totalTime = 0;
			int totalGames = 0;

			uint highScore = 0;
			uint accumulatedScore = 0;
			uint cumulativeScore = 0;

			int numPickups = 0;
			int numObstacles = 0;

			List<int> sessionLengths = new List<int>();

			SaveProfile profile = SaveGameManager.Instance.ActiveSaveProfile;
			if(profile != null)
			{
				foreach(SaveSession session in profile.m_sessions)
				{
					int sessionLength = 0;

					foreach(SaveSessionGame sessionGame in session.m_sessionGames)
					{
						if(sessionGame.IsCountedAsCompleted() == false)
						{
							continue;
						}

						// Added before the date check, so the cumulative score covers completed
						// games from every date.
						cumulativeScore += sessionGame.m_score;

						if(sessionGame.m_whenCompleted < m_exportStartDate)
						{
							continue;
						}

						ExerciseManager.ExerciseGroup exerciseGroup;
						ExerciseManager.Instance.GetExerciseGroupFromName(sessionGame.m_exerciseGroupName, out exerciseGroup);
							
						ExerciseManager.VillageExerciseGroup villageGroup = ExerciseManager.Instance.GetVillageGroupFromExerciseGroup(exerciseGroup);

						++totalGames;

						// Times are whole seconds, each game rounded on its own before being
						// summed.
						sessionLength += Mathf.RoundToInt(sessionGame.m_selectedLengthSeconds);

						totalTime += Mathf.RoundToInt(sessionGame.m_selectedLengthSeconds);
						groupTotalTimes[(int)villageGroup] += Mathf.RoundToInt(sessionGame.m_selectedLengthSeconds);

						accumulatedScore += sessionGame.m_score;
						if(sessionGame.m_score > highScore)
						{
							highScore = sessionGame.m_score;
						}

						numPickups += sessionGame.m_noofPickups;
						numObstacles += sessionGame.m_noofObstaclesHit;
					}
					if(sessionLength > 0)
					{
						// Only count as a session if some of the games
						// were within the time-span specified for the
						// report.
						sessionLengths.Add(sessionLength);
					}
				}
			}

			// -1 means "not found yet". Groups with no time are skipped, so the max and min cover
			// only groups that were played.
			int maxValue = -1;
			int minValue = -1;
			foreach(ExerciseManager.VillageExerciseGroup group in Enum.GetValues(typeof(ExerciseManager.VillageExerciseGroup)))
			{
				if(groupTotalTimes[(int)group] <= 0)
				{
					continue;
				}
				if(maxValue < 0 || groupTotalTimes[(int)group] > maxValue)
				{
					maxValue = groupTotalTimes[ (int)group ];
				}
				if(minValue < 0 || groupTotalTimes[(int)group] < minValue)
				{
					minValue = groupTotalTimes[ (int)group ];
				}
			}

			// The loop below indexes this array up to the enum's value count, so the array must
			// have at least as many entries as VillageExerciseGroup has values.
			ExerciseManager.VillageExerciseGroup[] displayOrder =
			{
				ExerciseManager.VillageExerciseGroup.Flexion,
				ExerciseManager.VillageExerciseGroup.Twist,
				ExerciseManager.VillageExerciseGroup.Pelvis,
				ExerciseManager.VillageExerciseGroup.Special,
				ExerciseManager.VillageExerciseGroup.Kneeling,
				ExerciseManager.VillageExerciseGroup.Sitting
			};

			Vector3 legendPosition = m_legendStartPosition;
			sessionLengths.Sort();
			int numSessionLengths = sessionLengths.Count;
			int sessionsMedianIndex = numSessionLengths / 2;
			// Median session length. For example, sorted [300, 600, 900, 1200] gives index 2 and
			// (900 + 600) / 2 = 750, while [300, 600, 900] gives 600. The result is 0 when no
			// session falls in range.
			int sessionsMedianValue = (numSessionLengths > 0 ? (
				(sessionLengths.Count % 2 == 1) ?
					sessionLengths[sessionsMedianIndex] :
					(sessionLengths[sessionsMedianIndex] + sessionLengths[sessionsMedianIndex - 1]) / 2
			) : 0);
			float complete = 0f;
			for(int i = 0; i < Enum.GetValues(typeof(ExerciseManager.VillageExerciseGroup)).Length; ++i)
			{
				ExerciseManager.VillageExerciseGroup group = displayOrder[i];

				float percentage = (totalTime <= 0 ? 0f :
					(float)(groupTotalTimes[ (int)group ]) / (float)totalTime);
				// Each pie fill is the running total of shares. For example, shares 0.25 and 0.5
				// give fills of 0.25 and 0.75 in display order.
				complete += percentage;

				m_groupData[ (int)group ].m_pie.fillAmount = complete;

				if(percentage > 0f)
				{
					m_groupData[ (int)group ].m_root.SetActive(true);
					m_groupData[ (int)group ].m_legendRoot.gameObject.SetActive(true);
					
					// Ties with the max or min are marked on every tied group. When all played
					// groups have equal time, or only one group was played, max equals min and
					// neither marker shows.
					bool mostPlayed = (maxValue >= 0 && Mathf.Abs(groupTotalTimes[ (int)group ] - maxValue) < 1 && maxValue != minValue);
					bool leastPlayed = (minValue >= 0 && Mathf.Abs(groupTotalTimes[ (int)group ] - minValue) < 1 && maxValue != minValue);
			
					m_groupData[ (int)group ].m_mostPlayed.SetActive(mostPlayed);
					m_groupData[ (int)group ].m_leastPlayed.SetActive(leastPlayed);
			
					m_groupData[ (int)group ].m_percentage.text = Localization.Localize("REPORTEXPORT_PIE_PERCENT", percentage * 100f);
			
					m_groupData[ (int)group ].m_legendRoot.localPosition = legendPosition;
					legendPosition.y += m_legendSeparator;
				}
				else
				{
					m_groupData[ (int)group ].m_root.SetActive(false);
					m_groupData[ (int)group ].m_legendRoot.gameObject.SetActive(false);
				}
			}

			if(m_timeTotalHours != null || m_timeTotalMinutes != null)
			{
				int totalTimeToDisplay = totalTime;

				// Seconds are split into hours and minutes, and any leftover seconds round the
				// minutes up. For example, 3725 s gives 1 h and 2 min with 5 s left over, shown as
				// 1 h 3 min.
				int timeHours = totalTimeToDisplay / (60 * 60);
				totalTimeToDisplay -= (timeHours * 60 * 60);
				
				int timeMinutes = totalTimeToDisplay / 60;
				totalTimeToDisplay -= (timeMinutes * 60);
				
				if(totalTimeToDisplay > 0)
				{
					timeMinutes += 1;
				}
	
				if(m_timeTotalHours != null)
				{
					m_timeTotalHours.text = Localization.Localize("REPORTEXPORT_TIMEHOURS", timeHours);
				}
				if(m_timeTotalMinutes != null)
				{
					m_timeTotalMinutes.text = Localization.Localize("REPORTEXPORT_TIMEMINUTES", timeMinutes);
				}
			}
			if(m_timeAverageHours != null || m_timeAverageMinutes != null)
			{
				// The "average" labels show the median session length, not the mean.
				int averageTimeToDisplay = sessionsMedianValue;

				int averageHours = averageTimeToDisplay / (60 * 60);
				averageTimeToDisplay -= (averageHours * 60 * 60);
				
				int averageMinutes = averageTimeToDisplay / 60;
				averageTimeToDisplay -= (averageMinutes * 60);
				
				if(averageTimeToDisplay > 0)
				{
					averageMinutes += 1;
				}
	
				if(m_timeAverageHours != null)
				{
					m_timeAverageHours.text = Localization.Localize("REPORTEXPORT_TIMEHOURS", averageHours);
				}
				if(m_timeAverageMinutes != null)
				{
					m_timeAverageMinutes.text = Localization.Localize("REPORTEXPORT_TIMEMINUTES", averageMinutes);
				}
			}
			if(m_countGames != null)
			{
				m_countGames.text = totalGames.ToString();
			}
			if(m_countSessions != null)
			{
				m_countSessions.text = sessionLengths.Count.ToString();
			}

			if(( m_percentCompleteBack != null && m_percentCompleteFill != null ) || m_percentComplete != null)
			{
				float fillPercentage = 0f;
				
				if(profile != null)
				{
					// Each mode adds its max difficulty minus 1 to the unlock count and adds 4 to
					// the total. For example, 2 unlocks and difficulties 1, 3 and 2 over three
					// modes give 5 / 12, shown as 42%.
					int achievedCount = profile.m_achievementInfo.m_unlocks.Keys.Count;
					int maxPossibleAchievements = 0;
					foreach(ExerciseManager.ExerciseMode mode in Enum.GetValues(typeof(ExerciseManager.ExerciseMode)))
					{
						achievedCount += profile.m_exercises.GetExerciseMaxDifficulty(mode) - 1;
						maxPossibleAchievements += 4;
					}
					fillPercentage = (maxPossibleAchievements > 0 ?
						((float)(achievedCount)) / ((float)maxPossibleAchievements) :
						0f);
				}
				
				if(m_percentCompleteFill != null && m_percentCompleteBack != null)
				{
					// The fill width is the back width scaled by the completion fraction.
					m_percentCompleteFill.width = Mathf.RoundToInt(m_percentCompleteBack.width * fillPercentage);
				}
				
				if(m_percentComplete != null)
				{
					m_percentComplete.text = Localization.Localize(
						"REPORTEXPORT_COMPLETE_PERCENT",
						Mathf.RoundToInt(fillPercentage * 100f)
					);
				}
			}
			if(m_highScore != null)
			{
				m_highScore.text = highScore.ToString();
			}
			if(m_accumulatedScore != null)
			{
				m_accumulatedScore.text = accumulatedScore.ToString();
			}
			if(m_totalScore != null)
			{
				// Shows the cumulative score, which ignores the date filter.
				m_totalScore.text = Localization.Localize("REPORTEXPORT_CUMULATIVESCORE", cumulativeScore);
			}
			if(m_totalPickups != null)
			{
				m_totalPickups.text = numPickups.ToString();
			}
			if(m_totalObstacles != null)
			{
				m_totalObstacles.text = numObstacles.ToString();
			}
		}
	}
}
