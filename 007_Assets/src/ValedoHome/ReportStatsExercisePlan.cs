/*
 * Shows statistics and graphs for the personal exercise plan: total and average exercise time,
 * completed versus total exercises, and either one week's graph or the overall graph. OnEnable
 * fetches the plan from PersonalPlanManager. If a plan exists it fills in the overall figures and
 * shows the change log entry when there are changes; otherwise it switches to the no-data state.
 * ShowWeekGraph and ShowOverallGraph check the cached plan, show one graph, hide the other and
 * refresh the figures for that scope.
 */
using UnityEngine;

namespace ValedoHome
{
    public class ReportStatsExercisePlan : MonoBehaviour
    {
        [SerializeField]
        private GameObject header;
        [SerializeField]
        private UILabel totalTimeHours;
        [SerializeField]
        private UILabel totalTimeMinutes;
        [SerializeField]
        private UILabel averageTimeHours;
        [SerializeField]
        private UILabel averageTimeMinutes;
        [SerializeField]
        private UILabel completedSessionsEntry;
        [SerializeField]
        private UILabel noDataToBeGenerated;
        [LocalizationKey]
        private string subtitleKey;
        [SerializeField]
        private ReportExercisePlanWeekGraph weekGraph;
        [SerializeField]
        private ReportExercisePlanOverallGraph overallGraph;
        [SerializeField]
        private ReportChangelogPopup changelogPopup;
        [SerializeField]
        private GameObject changelogRoot;

        /// <summary>
        /// Refetched on every enable. The property also fetches lazily while the field is null, but
        /// the private methods read the field directly.
        /// </summary>
        private PlannerState currentPersonalPlan;
        public PlannerState CurrentPersonalPlan
        {
            get
            {
                if (currentPersonalPlan == null)
                    currentPersonalPlan = PersonalPlanManager.Instance.GetAvailablePlanData();

                return currentPersonalPlan;
            }
        }

        private void OnEnable()
        {
            currentPersonalPlan = PersonalPlanManager.Instance.GetAvailablePlanData();
            if (currentPersonalPlan != null)
            {
                header.SetActive(true);
                noDataToBeGenerated.gameObject.SetActive(false);
                ShowOverallPlayTime();
                // The change log root is shown only when the plan has change log data with at
                // least one change.
                if (currentPersonalPlan.GetChangeLogData() != null && currentPersonalPlan.GetChangeLogData().GetChanges().Count > 0)
                    changelogRoot.SetActive(true);
                else
                    changelogRoot.SetActive(false);
            }
            else
            {
                ShowNoDataAvailable();
            }
        }

        private void ShowOverallPlayTime()
        {
            // Minutes are rounded up when there are leftover seconds, and hours are TotalHours
            // truncated. For 2:05:30 this shows 2 hours and 6 minutes.
            int minutes;

            minutes = currentPersonalPlan.GetTotalPlayTime().Minutes;
            if (currentPersonalPlan.GetTotalPlayTime().Seconds > 0)
            {
                minutes++;
            }

            totalTimeHours.text = ((int) currentPersonalPlan.GetTotalPlayTime().TotalHours).ToString();
            totalTimeMinutes.text = minutes.ToString();

            minutes = currentPersonalPlan.GetAverageExerciseTime().Minutes;
            if (currentPersonalPlan.GetAverageExerciseTime().Seconds > 0)
            {
                minutes++;
            }

            averageTimeHours.text = ((int) currentPersonalPlan.GetAverageExerciseTime().TotalHours).ToString();
            averageTimeMinutes.text = minutes.ToString();
            // Shown as completed over total, for example "12/20".
            completedSessionsEntry.text = currentPersonalPlan.GetTotalCompletedExercises(false).ToString() + "/" + currentPersonalPlan.GetTotalExercises();
        }

        private void ShowWeekPlayTime(int weekIndex)
        {
            int minutes;

            // Same rounding as the overall figures, applied to the given week's play time and its
            // average exercise time.
            minutes = currentPersonalPlan.GetWeeklyPlayTime(weekIndex).Minutes;
            if (currentPersonalPlan.GetWeeklyPlayTime(weekIndex).Seconds > 0)
            {
                minutes++;
            }

            totalTimeHours.text = ((int)currentPersonalPlan.GetWeeklyPlayTime(weekIndex).TotalHours).ToString();
            totalTimeMinutes.text = minutes.ToString();

            minutes = currentPersonalPlan.GetWeeklyAverageExerciseTime(weekIndex).Minutes;
            if (currentPersonalPlan.GetWeeklyAverageExerciseTime(weekIndex).Seconds > 0)
            {
                minutes++;
            }

            averageTimeHours.text = ((int)currentPersonalPlan.GetWeeklyAverageExerciseTime(weekIndex).TotalHours).ToString();
            averageTimeMinutes.text = minutes.ToString();
            completedSessionsEntry.text = currentPersonalPlan.GetWeekData(weekIndex).GetFinishedExercisesCount(false).ToString() + "/" + currentPersonalPlan.GetTotalExercises(weekIndex);
        }

        public void ShowWeekGraph(int weekIndex)
        {
            // Returns early, in the no-data state, when OnEnable found no plan.
            if (!IsDataAvailable())
                return;

            noDataToBeGenerated.gameObject.SetActive(false);
            weekGraph.ShowExercisePlanWeekGraph(currentPersonalPlan, weekIndex);
            overallGraph.gameObject.SetActive(false);
            ShowWeekPlayTime(weekIndex);
        }

        public void ShowOverallGraph()
        {
            if (!IsDataAvailable())
                return;

            noDataToBeGenerated.gameObject.SetActive(false);
            overallGraph.ShowOverallGraph(currentPersonalPlan);
            weekGraph.gameObject.SetActive(false);
            ShowOverallPlayTime();
        }

        /// <summary>
        /// Shows the no-data state as a side effect when there is no plan, so callers only need to
        /// return.
        /// </summary>
        private bool IsDataAvailable()
        {
            if (currentPersonalPlan == null)
            {
                ShowNoDataAvailable();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Hides both graphs, the header and the change log root together, leaving only the no-data
        /// label active among these objects.
        /// </summary>
        private void ShowNoDataAvailable()
        {
            noDataToBeGenerated.gameObject.SetActive(true);
            weekGraph.gameObject.SetActive(false);
            overallGraph.gameObject.SetActive(false);
            header.SetActive(false);
            changelogRoot.SetActive(false);
        }

        public void ShowChangelog()
        {
            // Passes the cached plan, which is null when OnEnable found none.
            changelogPopup.OpenChangelogPopup(currentPersonalPlan);
        }
    }
}
