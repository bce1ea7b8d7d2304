/*
 * Tints the attached widget with its village group's colour when the active profile has at least
 * one completed game for this exercise group since the exporter's start date. Otherwise it uses a
 * grey disable colour. OnEnable finds the exporter and arms a one-shot flag, and the next Update
 * does the scan and applies the colour once.
 */
using UnityEngine;
using System;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/UI/Frontend/Report/ReportExerciseColourer")]
    [RequireComponent(typeof(UIWidget))]
    public class ReportExerciseColourer : MonoBehaviour
    {
        /// <summary>
        /// Looked up in OnEnable, first as the active exporter and then among the parents. While it
        /// is null, no colour is ever applied.
        /// </summary>
        private ReportExporter m_reportExporter;
        public ExerciseManager.ExerciseGroup m_exerciseGroup;
        
        private bool m_performUpdate;
        
        private DateTime m_exportStartDate = DateTime.Now;
        
        /// <summary>
        /// A light grey of 229/255 on each channel, used when the group has no qualifying game.
        /// </summary>
        public Color m_disableColour = new Color(229 / 255f, 229 / 255f, 229 / 255f);

        private UIWidget m_uiWidget;

        protected virtual void OnEnable()
        {
            m_uiWidget = GetComponent<UIWidget>();
            
            // The lookup runs only while the field is null, so the exporter found first is kept
            // across later enables.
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
                m_exportStartDate = m_reportExporter.ExportStartDate;
            }
        }
        
        protected virtual void Update()
        {
            // Running the work only on the first Update after an enable limits the profile scan to
            // once per enable.
            if (!m_performUpdate) return;
            m_performUpdate = false;
            
            bool played = false;
            SaveProfile profile = SaveGameManager.Instance.ActiveSaveProfile;
            if (profile != null)
            {
                foreach (SaveSession session in profile.m_sessions)
                {
                    foreach (SaveSessionGame sessionGame in session.m_sessionGames)
                    {
                        // The filters match the ones used for the report statistics: completed,
                        // not older than the export start, and the same exercise group.
                        if (!sessionGame.IsCountedAsCompleted())
                            continue;
                        
                        if (sessionGame.m_whenCompleted < m_exportStartDate)
                            continue;

                        ExerciseManager.ExerciseGroup groupForSession;
                        ExerciseManager.Instance.GetExerciseGroupFromName(sessionGame.m_exerciseGroupName, out groupForSession);
                        if (groupForSession != m_exerciseGroup)
                            continue;
                        
                        // One matching game is enough, so both loops stop at the first match.
                        played = true;
                        break;
                    }
                    if (played)
                        break;
                }
            }
            
            Color applyColour;
            if (played)
            {
                // The colour belongs to the village group that contains this exercise group, so
                // groups sharing a village share a colour.
                ExerciseManager.VillageExerciseGroup villageGroup = ExerciseManager.Instance.GetVillageGroupFromExerciseGroup(m_exerciseGroup);
                applyColour = ExerciseManager.Instance.VillageGroupData(villageGroup).m_colour;
            }
            else
            {
                applyColour = m_disableColour;
            }
            HelperFunctions.ApplyColour(m_uiWidget, applyColour);
        }
    }
}
