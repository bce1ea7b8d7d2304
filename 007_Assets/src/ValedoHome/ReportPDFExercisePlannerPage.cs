/*
 * Fills one cloned page of the plan report with one of three views: the overall graph, a run of
 * week graphs, or part of the plan's changelog. NewPDFExercisePlannerPage makes the copy from the
 * template, and Setup then fills it from the page where its weeks or changelog entries start. How
 * many items fit on a page comes from ReportExercisePlanExporter.
 */
using UnityEngine;

namespace ValedoHome
{
    /// <summary>
    /// A PDF page of the personal-plan report, cloned from a template for each page the plans need.
    /// </summary>
    [AddComponentMenu("ValedoHome/UI/Frontend/Report/ReportPDFExercisePlannerPage")]
    public class ReportPDFExercisePlannerPage : ReportPDFPage
    {
        [SerializeField]
        private UILabel planLabel;
        [SerializeField]
        private ReportExercisePlanOverallGraph overallGraph;
        [SerializeField]
        private ReportExercisePlanWeekGraphPDF weekGraphTemplate;
        [SerializeField]
        private UIGrid weekGraphGrid;
        [SerializeField]
        private ReportChangelogPopup changelog;

        [LocalizationKey]
        public string planKey = "REPORT_PLANNUMBER";

        public void Setup(ExercisePlannerPDFPageType type, PlannerState plannerState, int planNumber, int startWeek, int startLog)
        {
            if (planLabel != null)
            {
                // Plan numbers are zero-based, so plan 0 is shown as 1.
                planLabel.text = Localization.Localize(planKey, planNumber + 1);
            }
            overallGraph.gameObject.SetActive(false);
            // The week grid is shown only on Weeks pages.
            weekGraphGrid.gameObject.SetActive(type == ExercisePlannerPDFPageType.Weeks);
            changelog.gameObject.SetActive(false);

            switch (type)
            {
                case ExercisePlannerPDFPageType.Overall:
                    overallGraph.ShowOverallGraph(plannerState);
                    break;
                case ExercisePlannerPDFPageType.Weeks:
                    // The end week is exclusive and never goes past the current week. Example:
                    // with current week ID 5 and startWeek 4, the page gets weeks 4 and 5 when it
                    // holds two or more.
                    int endWeek = Mathf.Min(startWeek + ReportExercisePlanExporter.WEEKGRAPHS_PER_PAGE, plannerState.GetCurrentWeekID() + 1);
                    for (int week = startWeek; week < endWeek; week++)
                    {
                        // Each week gets a new clone of the template under the grid, and
                        // Reposition then lays them out.
                        weekGraphTemplate.NewWeekGraphPDF(weekGraphGrid.transform).ShowExercisePlanWeekGraph(plannerState, week);
                    }
                    weekGraphGrid.Reposition();
                    break;
                case ExercisePlannerPDFPageType.Changelog:
                    // The end is exclusive and stops at the number of recorded changes.
                    int endLog = Mathf.Min(startLog + ReportExercisePlanExporter.CHANGELOGS_PER_PAGE, plannerState.GetChangeLogData().GetChanges().Count);
                    changelog.OpenChangelogPopup(plannerState, startLog, endLog);
                    break;
            }
        }

        public ReportPDFExercisePlannerPage NewPDFExercisePlannerPage(Transform parent)
        {
            ReportPDFExercisePlannerPage page = Instantiate(this) as ReportPDFExercisePlannerPage;
            // The copy keeps the template's name. Local scale and position are reset because
            // setting the parent keeps the world transform.
            page.name = name;
            page.transform.parent = parent;
            page.transform.localScale = Vector3.one;
            page.transform.localPosition = Vector3.zero;
            return page;
        }
    }
}
