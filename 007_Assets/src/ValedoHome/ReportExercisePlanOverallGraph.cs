/*
 * Draws a bar-style overall graph for a plan with one column per plan week. Each played week, up
 * to the current one, is plotted as its play time rounded up to whole minutes and stored in
 * seconds. The graph's X range is padded out to the full plan length, and the Y range is adjusted
 * so the axis halves come out in whole minutes. The value labels, header date range and vertical
 * axis are then set from the same maximum.
 */
using UnityEngine;
using System;

namespace ValedoHome
{

    public class ReportExercisePlanOverallGraph : ReportOverallGraph
    {
        public void ShowOverallGraph(PlannerState plannerstate)
        {
            gameObject.SetActive(true);

            // Old week columns and graphics are removed first, so the graph can be shown again for
            // another plan.
            ClearGraphWeeks();
            graphNGUI.RemoveOldGraphics();

            graphBackground = graphNGUI.M_targetArea;
            graph = new Graph();

            int numberOfWeeks = plannerstate.GetNumberOfWeeks();

            int weekWidth = Mathf.RoundToInt(graphBackground.width / numberOfWeeks);
            int minuteMax = 0;

            //initial setup
            for (int week = 0; week < numberOfWeeks; week++)
            {
                ReportOverallGraphItem weekItem = graphItem.NewGraphItem(graphWeeksGrid.transform);
                // Week labels start at 1, and the final flag is set on every second week.
                weekItem.Setup((week + 1).ToString(), weekWidth, week % 2 == 1);
                graphWeeks.Add(weekItem);
            }

            int seconds;
            int secondsToMinutes;

            for (int week = 0; week < plannerstate.GetCurrentWeekID() + 1; week++)
            {
                TimeSpan ts = plannerstate.GetWeeklyPlayTime(week);

                //round up to minute
                secondsToMinutes = (Mathf.CeilToInt((float)ts.TotalMinutes));

                //convert to seconds
                seconds = secondsToMinutes * 60;

                //store the max time for later
                if (seconds > minuteMax)
                    minuteMax = seconds;

                //Add datapoint in seconds to graph.
                graph.AddDataPoint(seconds);
            }

            graph.MinY = 0;

            // The range is extended by the weeks not yet reached, plus one, so points keep their
            // positions across the whole plan length instead of stretching across the played
            // weeks.
            graph.MaxX = graph.MaxX + (1.0f * numberOfWeeks - (plannerstate.GetCurrentWeekID() + 1)) + 1;

            minuteMax = Mathf.RoundToInt((minuteMax) / 60.0f);

            // When the top value in minutes is odd, the Y range grows by one minute, so half of
            // the axis is a whole minute.
            if (minuteMax % 2 != 0)
                graph.MaxY += 60;

            graphNGUI.Initialize(graph);
            // Shifting by half a column centres each point over its week column.
            graphNGUI.OffsetGraphics(new Vector3(weekWidth * 0.5f, 0, 0));
            graphWeeksGrid.cellWidth = weekWidth;
            graphWeeksGrid.Reposition();

            topValueLabel.text = minuteMax.ToString() + " " + Localization.Localize(valueKey);

            centerValueLabel.text = Mathf.RoundToInt(minuteMax * 0.5f).ToString() + " " + Localization.Localize(valueKey);

            weeksAxisLabel.text = Localization.Localize(weeksAxisKey);

            if (headerLabel != null)
            {
                // The last day of the plan is the start date plus 7 × weeks − 1. For example, 4
                // weeks end 27 days after the start.
                DateTime lastDate = plannerstate.StartDate.AddDays(7 * (numberOfWeeks) - 1);
                headerLabel.text = Localization.Localize(headerKey, 
                    plannerstate.StartDate.GetDateRangeLocalized(lastDate));
            }

            if (minuteMax % 2 != 0) { 
                verticalAxis.Setup(graphBackground, 3, minuteMax + 1, 0);
            }
            else
            {
                verticalAxis.Setup(graphBackground, 3, minuteMax, 0);
            }
        }
    }
}
