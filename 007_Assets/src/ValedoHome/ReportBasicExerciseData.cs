/*
 * Fills one exercise group's summary panel in an exported report with total play time, game count,
 * per-skill percentages and a tinted house graphic. The panel hides itself in Start when the group
 * is disabled. OnEnable finds the report exporter and arms a flag, so the next Update does exactly
 * one pass over the active save profile. That pass keeps only completed games, finished on or
 * after the exporter's start date, that belong to this group. It then writes the labels, skipping
 * any label that is not assigned.
 */
using UnityEngine;
using System;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/UI/Frontend/Report/ReportBasicExerciseData")]
    public class ReportBasicExerciseData : MonoBehaviour
    {
        /// <summary>
        /// Found in OnEnable, first through ReportExporter.GetActiveExporter and then among the
        /// parents. While it stays null, Update never fills the panel.
        /// </summary>
        private ReportExporter m_reportExporter;
        public ExerciseManager.ExerciseGroup m_exerciseGroup;
        
        /// <summary>
        /// Segments are ordered from the bottom up. The first GetHouseHeight segments are tinted
        /// with the active grey, and the rest with the inactive grey.
        /// </summary>
        public UIWidget[] m_houseSegments;
        
        /// <summary>
        /// A value from 0 to 255 used for all three colour channels, so 146 becomes the grey
        /// (0.573, 0.573, 0.573).
        /// </summary>
        [Range(0, 255)]
        public int m_houseActiveIntensity = 146;
        [Range(0, 255)]
        public int m_houseInactiveIntensity = 212;
		
		public UILabel m_timeTotalHours;
		public UILabel m_timeTotalMinutes;
		public UILabel m_countGames;

		public UILabel m_percentPrecision;
		public UILabel m_percentStable;
		public UILabel m_percentFree;
        
        /// <summary>
        /// Set by each OnEnable and cleared by the first Update after it, so the statistics are
        /// recomputed once per enable and not every frame.
        /// </summary>
        private bool m_performUpdate;
        
        /// <summary>
        /// Replaced by the exporter's ExportStartDate in OnEnable. Games completed before this date
        /// are left out of every total.
        /// </summary>
        private DateTime m_exportStartDate = DateTime.Now;
		
        protected virtual void Start()
        {
            if (ExerciseManager.Instance.ExerciseGroupData(m_exerciseGroup).m_disabled)
            {
                gameObject.SetActive(false);
            }
        }

        protected virtual void OnEnable()
        {
            if (m_reportExporter == null)
            {
                m_reportExporter = ReportExporter.GetActiveExporter();
            }
            if (m_reportExporter == null)
            {
                m_reportExporter = transform.GetComponentInParent<ReportExporter>();
            }
            if (m_reportExporter != null)
            {
                m_performUpdate = true;
                // The start date is copied here, so a later change on the exporter only takes
                // effect on the next enable.
                m_exportStartDate = m_reportExporter.ExportStartDate;
            }
        }
		
		protected virtual void Update()
        {
            if (!m_performUpdate) return;
            // The flag is cleared first, so the pass is not repeated on the next frame.
            m_performUpdate = false;
			// Index 0 holds precision, 1 holds stable and 2 holds free, matching the three
			// percentage labels below.
			int[] playtimePerSkill = new int[3];
			int playtimeTotal = 0;
			int countGames = 0;
			
			SaveProfile profile = SaveGameManager.Instance.ActiveSaveProfile;
            if (profile != null)
            {
                foreach (SaveSession session in profile.m_sessions)
                {
                    foreach (SaveSessionGame sessionGame in session.m_sessionGames)
                    {
                        if (!sessionGame.IsCountedAsCompleted())
                            continue;
                        
                        if (sessionGame.m_whenCompleted < m_exportStartDate)
                            continue;

                        ExerciseManager.ExerciseGroup groupForSession;
                        // The out value is compared directly, and the return value of the lookup
                        // is not checked.
                        ExerciseManager.Instance.GetExerciseGroupFromName(sessionGame.m_exerciseGroupName, out groupForSession);
                        if (groupForSession != m_exerciseGroup)
                            continue;

                        // The category is taken from the lower-cased game name. Any name
                        // containing "free" counts as free. Otherwise, names containing
                        // "minisquat" count as stable only when they also contain "long", and
                        // other names count as stable when they contain "stable". Everything else
                        // counts as precision. For example, "MiniSquatLong" gives 1 and
                        // "MiniSquatShort" gives 0.
                        int skillIndex = 0; //Precision
                        string gameName = sessionGame.m_gameName.ToLower();
                        if (gameName.Contains("free"))
                        {
                            skillIndex = 2;
                        }
                        else if (!gameName.Contains("minisquat") ? gameName.Contains("stable") : gameName.Contains("long"))
                        {
                            skillIndex = 1;
                        }
                            
                        // The time added is the length selected for the game, rounded to whole
                        // seconds, not a measured duration.
                        int seconds = Mathf.RoundToInt(sessionGame.m_selectedLengthSeconds);
                        playtimePerSkill[skillIndex] += seconds;
                        playtimeTotal += seconds;
                        countGames++;
                    }
                }
            }
			
			if (m_timeTotalHours != null || m_timeTotalMinutes != null) {
				// The total is split into hours and remaining minutes, and leftover seconds are
				// dropped. For example, 7385 s gives 2 h, then 185 s left gives 3 min.
				int time = playtimeTotal;
				int displayHours = time / 3600;
				time -= displayHours * 3600;
				int displayMinutes = time / 60;
				time -= displayMinutes * 60;
				
				if(m_timeTotalHours != null) {
					m_timeTotalHours.text = Localization.Localize("REPORTEXPORT_TIMEHOURS", displayHours);
				}
				if(m_timeTotalMinutes != null) {
					m_timeTotalMinutes.text = Localization.Localize("REPORTEXPORT_TIMEMINUTES", displayMinutes);
				}
			}
            if (m_countGames != null)
            {
                m_countGames.text = countGames.ToString();
            }

            
            // The house uses the profile's stored height, not the filtered games, so it ignores
            // the export start date.
            if (m_houseSegments.Length > 0 && profile != null)
            {
                int sectionsFilled = profile.m_exercises.GetHouseHeight(m_exerciseGroup);
                for (int s = 0; s < m_houseSegments.Length; s++)
                {
                    if (s >= sectionsFilled)
                    {
                        HelperFunctions.RecursiveApplyColour(m_houseSegments[s].transform, new Color(m_houseInactiveIntensity/255.0f,m_houseInactiveIntensity/255.0f,m_houseInactiveIntensity/255.0f,1));
                    }
                    else
                    {
                        HelperFunctions.RecursiveApplyColour(m_houseSegments[s].transform, new Color(m_houseActiveIntensity / 255.0f, m_houseActiveIntensity / 255.0f, m_houseActiveIntensity / 255.0f, 1));
                    }
                }
            }
            if (m_percentPrecision != null)
            {
                // A float percentage of total play time, forced to 0 when nothing was played,
                // which avoids dividing by zero. For example, 600 of 1800 s gives 33.33.
                m_percentPrecision.text = Localization.Localize("REPORTEXPORT_PIE_PERCENT", playtimeTotal <= 0 ? 0 : (100f * playtimePerSkill[0] / playtimeTotal));
            }
            if (m_percentStable != null)
            {
                m_percentStable.text = Localization.Localize("REPORTEXPORT_PIE_PERCENT", playtimeTotal <= 0 ? 0 : (100f * playtimePerSkill[1] / playtimeTotal));
            }
            if (m_percentFree != null)
            {
                m_percentFree.text = Localization.Localize("REPORTEXPORT_PIE_PERCENT", playtimeTotal <= 0 ? 0 : (100f * playtimePerSkill[2] / playtimeTotal));
            }

        }
    }
}
