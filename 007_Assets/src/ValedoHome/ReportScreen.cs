/*
 * Drives the report screen, where a mode toggle chooses the exporter and a period toggle chooses
 * how far back the report starts. SetupScreen runs on enable and on SetMode. It counts completed
 * games, finds the earliest completion date, selects the toggles, recomputes the start date and
 * checks whether any completed game falls in the period. That check runs the valid or invalid
 * action list and gates Export. Export configures the chosen mode's exporter, records profile
 * settings, logs analytics and runs the mode's export action list.
 */
using System;
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/UI/Frontend/Report/ReportScreen")]
    public class ReportScreen : MonoBehaviour
    {
        /// <summary>
        /// One entry per report mode, indexed by m_mode: the toggle for the mode, the exporter it
        /// configures and the action list run on export.
        /// </summary>
        [Serializable]
        public class ModeInfo
        {
            public UIToggle             m_toggle;
            public GameObject           m_exportActionList;
            public ReportExporter       m_exporter;
        }

        [SerializeField]
        public ModeInfo[]       m_modes;
        public UIToggle[]       m_periodToggles;

        public GameObject       m_actionListDataInvalid;
        public GameObject       m_actionListDataValid;
        public GameObject       m_actionListCannotEmail;
        public ReportTimeCharts m_timeCharts;

        private int             m_mode;
        private int             m_period;
        private DateTime        m_exportStartDate;
        private DateTime        m_firstGameDate;
        private int             m_noofGamesPlayed = 0;
        /// <summary>
        /// Set by UpdateTimeCharts; Export returns immediately while it is false.
        /// </summary>
        private bool            m_validData = false;

        private void OnEnable()
        {
            SetupScreen();
        }

        private void SetupScreen()
        {
            SaveProfile saveProfile;
            // In mode 2 only the toggle is selected. The game count, first game date and
            // valid-data flag keep the values from the last setup in another mode, and Export then
            // uses that first game date with period 5.
            if (m_mode != 2)
            {
                saveProfile = SaveGameManager.Instance.ActiveSaveProfile;
                m_noofGamesPlayed = 0;
                // Starts at today so any earlier completion replaces it; with no completed games
                // the first game date stays today.
                m_firstGameDate = DateTime.Today;
                if (saveProfile != null)
                {
                    foreach (SaveSession session in saveProfile.m_sessions)
                    {
                        foreach (SaveSessionGame game in session.m_sessionGames)
                        {
                            if (!game.IsCountedAsCompleted())
                                continue;
                            if (game.m_whenCompleted < m_firstGameDate)
                                m_firstGameDate = game.m_whenCompleted;
                            m_noofGamesPlayed++;
                        }
                    }
                }
                m_modes[m_mode].m_toggle.value = true;
                m_periodToggles[m_period].value = true;
                RefreshStartDate();
                UpdateTimeCharts();
            }
            else
            {
                m_modes[m_mode].m_toggle.value = true;
                return;
            }
        }

        /// <summary>
        /// Periods 0 and 1 go back 7 and 14 days, periods 2, 3 and 4 go back 1, 3 and 6 months, and
        /// period 5 starts at the first completed game. Any other index leaves the start at now.
        /// </summary>
        private void RefreshStartDate()
        {
            m_exportStartDate = DateTime.Now;
            switch (m_period)
            {
            case 0:
                m_exportStartDate = m_exportStartDate.AddDays(-7);
                break;
            case 1:
                m_exportStartDate = m_exportStartDate.AddDays(-14);
                break;
            case 2:
                m_exportStartDate = m_exportStartDate.AddMonths(-1);
                break;
            case 3:
                m_exportStartDate = m_exportStartDate.AddMonths(-3);
                break;
            case 4:
                m_exportStartDate = m_exportStartDate.AddMonths(-6);
                break;
            case 5:
                m_exportStartDate = m_firstGameDate;
                break;
            }
        }

        private void UpdateTimeCharts()
        {
            // One completed game on or after the start date is enough to mark the data valid, so
            // the scan stops at the first one found.
            m_validData = false;
            SaveProfile saveProfile = SaveGameManager.Instance.ActiveSaveProfile;
            if (saveProfile != null)
            {
                foreach (SaveSession session in saveProfile.m_sessions)
                {
                    foreach (SaveSessionGame game in session.m_sessionGames)
                    {
                        if (!game.IsCountedAsCompleted())
                            continue;
                        if (game.m_whenCompleted < m_exportStartDate)
                            continue;
                        m_validData = true;
                        break;
                    }
                    // The inner break only leaves the game loop, so the flag is checked again to
                    // leave the session loop.
                    if(m_validData)
                        break;
                }
            }

            if (m_validData)
            {
                ActionListManager.Execute(m_actionListDataValid, true, true);
                if (m_timeCharts != null)
                {
                    m_timeCharts.PerformUpdate(m_exportStartDate);
                }
            }
            else
            {
                ActionListManager.Execute(m_actionListDataInvalid, true, true);
            }
        }

        /// <summary>
        /// Method to set mode
        /// </summary>
        /// <param name="mode">The mode</param>
        public void SetMode(int mode)
        {
            // Out-of-range indices are ignored and the current mode is kept.
            if (mode < 0 || mode >= m_modes.Length)
                return;
            m_mode = mode;

            SetupScreen();
        }

        /// <summary>
        /// Method to set period
        /// </summary>
        /// <param name="period">The period</param>
        public void SetPeriod(int period)
        {
            if (period < 0 || period >= m_periodToggles.Length)
                return;
            m_period = period;
            RefreshStartDate();
            UpdateTimeCharts();
        }

		/// <summary>
		/// Export report data, and possibly email it too
		/// </summary>
        /// <param name="withEmail">Whether to email the report</param>
        public void Export(Boolean withEmail)
        {
            if (m_validData == false)
                return;

            // An email export is refused before any exporter state changes, and the cannot-email
            // action list runs instead.
            if (withEmail && !Email.EmailManager.Instance.CanSendEmail())
            {
                ActionListManager.Execute(m_actionListCannotEmail, false, true);
                return;
            }

            ModeInfo info = m_modes[m_mode];
            // The exporter is made active first, so report components that look up the active
            // exporter in OnEnable pick up this one.
            info.m_exporter.SetAsActiveExporter();
            if (m_mode == 2)
            {
                info.m_exporter.ExportPeriod = 5;
                info.m_exporter.ExportStartDate = m_firstGameDate;
            }
            else
            {
                info.m_exporter.ExportPeriod = m_period;
                info.m_exporter.ExportStartDate = m_exportStartDate;
            }
            info.m_exporter.EmailWhenFinished = withEmail;

            // With five or more completed games, emailing or viewing is recorded in the profile
            // settings and the save is committed.
            if (m_noofGamesPlayed >= 5)
            {
                if (withEmail)
                {
                    SaveGameManager.Instance.ActiveSaveProfile.m_settings.m_hasEmailedReportAfterTraining = true;
                } else
                {
                    SaveGameManager.Instance.ActiveSaveProfile.m_settings.m_hasViewedReportAfterTraining = true;
                }
                SaveGameManager.Instance.CommitSaveGame();
            }

            if(withEmail)
            {
                AnalyticsManager.Instance.LogReportEmailedEvent(m_period);
            }
            else
            {
                AnalyticsManager.Instance.LogReportViewedEvent(m_period);
            }

            ActionListManager.Execute(info.m_exportActionList, false, true);
        }
    }
}
