/*
 * Builds the exercise-plan report by adding PDF pages at runtime to the pages the base exporter
 * already has. InitializeReport adds one overall page for each started plan that has completed
 * exercises. Only the first such plan found, scanning from the end of the list, also gets
 * week-graph pages and changelog pages. Every added page is tracked separately, so OnDisable can
 * remove it from the page list and destroy it. This makes the next initialization start from the
 * base pages again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValedoHome
{
    [RequireComponent(typeof(Camera))]
    [AddComponentMenu("ValedoHome/UI/Frontend/Report/ReportExercisePlanExporter")]
    public class ReportExercisePlanExporter : ReportExporter
    {
        public const int CHANGELOGS_PER_PAGE = 20;
        public const int WEEKGRAPHS_PER_PAGE = 8;
        
        [SerializeField]
        private ReportPDFExercisePlannerPage exercisePlanPageTemplate;

        /// <summary>
        /// Only the pages created here are kept, so teardown leaves the base exporter's own pages
        /// in place.
        /// </summary>
        private List<ReportPDFExercisePlannerPage> m_dynamicPages = new List<ReportPDFExercisePlannerPage>();

        protected override void InitializeReport()
        {
            base.InitializeReport();

            List<PlannerState> plannerStates = SaveGameManager.Instance.ActiveSaveProfile.GetPlannerStates();
            
            bool doneFirstActive = false;

            // Scanning runs backwards, so the qualifying plan with the highest index is the one
            // given the detailed pages.
            for (int i = plannerStates.Count - 1; i >= 0; i--)
            {
                if(plannerStates[i].HasPlanStarted() && plannerStates[i].GetTotalCompletedExercises(true) > 0)
                {
                    AddExercisePlannerPage(ExercisePlannerPDFPageType.Overall, plannerStates[i],i, 0,0);

                    if(!doneFirstActive)
                    {
                        doneFirstActive = true;
                        // Weeks 0 through the current week are split into pages of 8. For example,
                        // current week ID 9 covers 10 weeks, with pages starting at weeks 0 and 8.
                        for (int week = 0; week < plannerStates[i].GetCurrentWeekID() + 1; week+= WEEKGRAPHS_PER_PAGE)
                        {
                            AddExercisePlannerPage(ExercisePlannerPDFPageType.Weeks, plannerStates[i], i,week, 0);
                        }                        

                        // The changelog is split into pages of 20. For example, 45 changes give
                        // pages starting at 0, 20 and 40.
                        for (int changelog = 0; changelog < plannerStates[i].GetChangeLogData().GetChanges().Count; changelog += CHANGELOGS_PER_PAGE)
                        {
                            AddExercisePlannerPage(ExercisePlannerPDFPageType.Changelog, plannerStates[i], i,0,changelog);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// startWeek and startLog are only meaningful for the Weeks and Changelog page types, and
        /// the other calls pass 0.
        /// </summary>
        private void AddExercisePlannerPage(ExercisePlannerPDFPageType pageType, PlannerState plannerState, int planNumber, int startWeek, int startLog)
        {
            ReportPDFExercisePlannerPage exercisePage = exercisePlanPageTemplate.NewPDFExercisePlannerPage(m_anchor);
            exercisePage.Setup(pageType, plannerState, planNumber, startWeek, startLog);
            m_PDFPages.Add(exercisePage);
            m_dynamicPages.Add(exercisePage);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            for (int i = 0; i < m_dynamicPages.Count; i++)
            {
                // The page is detached from the anchor before its delayed Destroy, so it drops out
                // of the hierarchy at once.
                m_dynamicPages[i].transform.parent = null;
                m_PDFPages.Remove(m_dynamicPages[i]);
                Destroy(m_dynamicPages[i].gameObject);
            }
            m_dynamicPages.Clear();
        }
    }
}
