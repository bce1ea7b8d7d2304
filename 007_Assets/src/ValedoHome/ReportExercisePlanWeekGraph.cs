/*
 * Draws one plan week as seven day bars that share a vertical scale, with a header giving that
 * week's dates. The PDF subclass adds a week title and a line comparing the minutes shown against
 * the planned total, with a completed or failed marker. Each class has a factory that clones the
 * prefab under a parent.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace ValedoHome
{
    public class ReportExercisePlanWeekGraph : MonoBehaviour
    {
        [SerializeField]
        private UIWidget Background;
        [SerializeField]
        private UILabel headerLabel;
        [SerializeField]
        private List<ReportExercisePlanDisplayDay> days;
        [SerializeField]
        private GraphAxis verticalAxis;
        [SerializeField]
        private UILabel weeksAxisLabel;

        private DateTime startDate;
        private DayOfWeek startDay;

        [LocalizationKey]
        public string headerKey = "PERSONALPLAN_REPORT_WEEKVIEW_Y_AXIS";

        [LocalizationKey]
        public string weeksAxisKey = "REPORT_DAYSAXISDESCRIPTION";

        protected DateTime startDateTime;

        protected DateTime endDateTime;

        public virtual void ShowExercisePlanWeekGraph(PlannerState plannerstate, int weekIndex)
        {

            gameObject.SetActive(true);

            startDate = plannerstate.StartDate;
            startDay = startDate.DayOfWeek;

            int maxSeconds = 0;

            // Days are indexed 0 to 6 from the plan's start weekday. Each day is rounded up to
            // whole minutes before the maximum is taken.
            for (int i = 0; i < 7; i++)
            {
                TimeSpan ts = plannerstate.GetDailyPlayTime(weekIndex,i);

                int seconds = Mathf.CeilToInt((float)ts.TotalMinutes) * 60;

                if (seconds > maxSeconds)
                    maxSeconds = seconds;
            }

            int intervals = maxSeconds / 60;

            // An odd maximum in minutes is raised by one minute, so the axis midpoint stays a
            // whole minute. For example, 7 min becomes 8.
            if(intervals % 2 != 0)
            {
                maxSeconds += 60;
            }

            int count = 0;
            foreach (ReportExercisePlanDisplayDay day in days)
            {
                // Bar names follow the plan start weekday. For example, a plan starting on a
                // Wednesday labels the first bar Wednesday and the seventh bar Tuesday.
                day.Setup((DayOfWeek)( ((int)startDay + count) % 7 ), Mathf.CeilToInt((float) plannerstate.GetDailyPlayTime(weekIndex, count).TotalMinutes)*60, maxSeconds);
                count++;
            }

            // A week spans 7 days from its offset from the plan start, so week index 2 covers days
            // 14 to 20.
            startDateTime = plannerstate.StartDate.AddDays(7 * weekIndex);
            endDateTime = startDateTime.AddDays(6);

            weeksAxisLabel.text = Localization.Localize(weeksAxisKey); 


            if (headerLabel != null)
            {
                headerLabel.text = Localization.Localize(headerKey, 
                    startDateTime.GetDateRangeLocalized(endDateTime));
            }

            // The axis maximum is given in minutes.
            verticalAxis.Setup(Background, 3, maxSeconds/60.0, 0);
        }

        /// <summary>
        /// Clones this prefab under the parent and gives the clone the source's name.
        /// </summary>
        public ReportExercisePlanWeekGraph NewWeekGraph(Transform parent)
        {
            ReportExercisePlanWeekGraph child = Instantiate(this) as ReportExercisePlanWeekGraph;
            child.name = name;
            child.transform.parent = parent;
            // Unity's parent assignment keeps the world transform, so scale and position are reset
            // to sit at the parent's origin.
            child.transform.localScale = Vector3.one;
            child.transform.localPosition = Vector3.zero;
            return child;
        }
    }

    public class ReportExercisePlanWeekGraphPDF : ReportExercisePlanWeekGraph
    {
        [SerializeField]
        private UILabel weekLabel;
        [SerializeField]
        private UILabel minutesExercisedLabel;
        [SerializeField]
        private GameObject minutesCompleted;
        [SerializeField]
        private GameObject minutesFailed;
        
        [LocalizationKey]
        string m_WeekKey = "PERSONALPLAN_WEEKPROGRESS";
        [LocalizationKey]
        public string minutesExercisedKey = "REPORT_MINUTESEXERCISED";

        public override void ShowExercisePlanWeekGraph(PlannerState plannerstate, int weekIndex)
        {
            base.ShowExercisePlanWeekGraph(plannerstate, weekIndex);
            // The minutes shown come from play time that includes the prediction, truncated to
            // whole minutes.
            int expectedMinutes = (int)plannerstate.GetWeeklyPlayTimeWithMoveMatchPrediction(weekIndex).TotalMinutes;
            int expectedMinutesPerWeek = 0;

            PlannerExerciseWeekData weekdata = plannerstate.GetWeekData(weekIndex);

            // The planned target is the sum of the lengths of every exercise planned that week.
            foreach (PlannerExerciseData plexercise in weekdata.GetPlannedExercises())
            {
                expectedMinutesPerWeek += plexercise.LengthInMinutes;
            }
			
			weekLabel.text = Localization.Localize(m_WeekKey) + " " + (weekIndex + 1).ToString() + ",  " + startDateTime.GetDateRangeLocalized(endDateTime);
            minutesExercisedLabel.text = Localization.Localize(minutesExercisedKey, expectedMinutes, expectedMinutesPerWeek);
            // Exactly one of the two markers is active. Meeting the target, including equal
            // minutes, counts as completed.
            minutesCompleted.SetActive(expectedMinutes >= expectedMinutesPerWeek);
            minutesFailed.SetActive(expectedMinutes < expectedMinutesPerWeek);
        }

        public ReportExercisePlanWeekGraphPDF NewWeekGraphPDF(Transform parent)
        {
            ReportExercisePlanWeekGraphPDF child = Instantiate(this) as ReportExercisePlanWeekGraphPDF;
            child.name = name;
            child.transform.parent = parent;
            child.transform.localScale = Vector3.one;
            child.transform.localPosition = Vector3.zero;
            return child;
        }
    }
}
