using System;
using UnityEngine;

namespace ValedoHome
{
    /// <summary>
    /// Changes the content of this label to the number of movement the user performed during the session this Overview contains.
    /// </summary>
    [AddComponentMenu( "ValedoHome/UI/Frontend/Report/ReportMovementCount" )]
    [RequireComponent( typeof( UILabel ) )]
    public class ReportMovementCount : MonoBehaviour
    {
        /// <summary>
        /// The ReportExporter that this object is a part of. If it is null, we try to use the active object
        /// and if it is null after that, we try to find it in the object's parents. If all of it fails, the
        /// number won't be updated. The movements are automatically refreshed when the exporter generates its PDF,
        /// otherwise an external call to .Update() must be issued.
        /// </summary>
        ReportExporter m_reportExporter;

        /// <summary>
        /// Filters movement count in reports per muscle group.
        /// </summary>
        public ExerciseManager.ExerciseGroup m_exerciseGroup;

        /// <summary>
        /// If true, lazily refreshes all movements initiated on export start date forward.
        /// </summary>
        bool m_performUpdate = false;

        /// <summary>
        /// First night when movements will start being counted.
        /// </summary>
        DateTime m_exportStartDate = DateTime.Now;

        /// <summary>
        /// The UILabel we will be updating.
        /// </summary>
        UILabel m_uiLabel;

        /// <summary>
        /// Called the first time that the effect is active. Retrieves the UILabel and initiates the 
        /// update procedure.
        /// </summary>
        protected virtual void OnEnable()
        {
            m_uiLabel = GetComponent<UILabel>();

            // The active exporter takes precedence over one found among the parents.
            if ( m_reportExporter == null )
            {
                m_reportExporter = ReportExporter.GetActiveExporter();
            }

            if ( m_reportExporter == null )
            {
                m_reportExporter = transform.GetComponentInParent<ReportExporter>();
            }

            if ( m_reportExporter != null )
            {
                // With no exporter the flag stays false and the label keeps its current text.
                m_performUpdate = true;
                // The start date is read only here; later changes on the exporter apply after the
                // next enable.
                m_exportStartDate = m_reportExporter.ExportStartDate;
            }
        }

        /// <summary>
        /// Updates the UILabel if it is set to the active state.
        /// </summary>
        protected virtual void Update()
        {
            if ( !m_performUpdate )
            {
                return;
            }
            // Cleared before the checks, so the count runs at most once per enable, even when the
            // label is missing.
            m_performUpdate = false;

            if ( m_uiLabel == null )
            {
                return;
            }
            int repetitions = 0;
            // With no active profile the label shows "0".
            SaveProfile activeProfile = SaveGameManager.Instance.ActiveSaveProfile;
            if ( activeProfile != null )
            {
                foreach ( SaveSession session in activeProfile.m_sessions )
                {
                    foreach ( SaveSessionGame sessionGame in session.m_sessionGames )
                    {
                        if ( !sessionGame.IsCountedAsCompleted() )
                        {
                            continue;
                        }

                        // Games completed exactly at the start date are still counted; only
                        // earlier ones are skipped.
                        if ( sessionGame.m_whenCompleted < m_exportStartDate )
                        {
                            continue;
                        }

                        ExerciseManager.ExerciseGroup exerciseMuscle;
                        ExerciseManager.Instance.GetExerciseGroupFromName( sessionGame.m_exerciseGroupName , out exerciseMuscle );

                        if ( exerciseMuscle != m_exerciseGroup )
                        {
                            continue;
                        }

                        // Sums selected movements across all sessions, so matching games of 10 and
                        // 15 display "25".
                        repetitions += sessionGame.m_selectedMovementCount;
                    }
                }
            }
            m_uiLabel.text = repetitions.ToString();
        }
    } //class ReportMovementCount
} //namespace ValedoHome
