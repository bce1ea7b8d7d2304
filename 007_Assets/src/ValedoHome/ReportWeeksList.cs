/*
 * Fills a grid with week entries from the current personal plan each time the object is enabled,
 * and destroys them when it is disabled. The entries are one "all weeks" entry with index -1, then
 * one entry per plan week from index 0. SelectWeek highlights the entry whose WeekIndex matches
 * and deselects the rest.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome
{
	public class ReportWeeksList : MonoBehaviour
	{
		[SerializeField]
		private ReportGUIWeek reportGUIWeekTemplate;
		
		[SerializeField]
		private ReportStatsExercisePlan panelStatsExercisePlan;
		
		[SerializeField]
		private UIGrid grid;

		private List<ReportGUIWeek> weeks = new List<ReportGUIWeek>();

		private void OnEnable()
		{
			CreateWeeks();
		}
		
		private void OnDisable()
		{
			ClearWeeks();
		}

		private void ClearWeeks()
		{
			foreach (ReportGUIWeek week in weeks)
			{
				// Destroy is deferred to the end of the frame, so the entry is unparented first to
				// take it out of the grid's children right away.
				week.transform.parent = null;
				GameObject.Destroy(week.gameObject);
			}
			weeks.Clear();
		}

		public void SelectWeek(int index)
		{
			for (int i = 0; i < weeks.Count; i++)
			{
				weeks[i].Select(weeks[i].WeekIndex == index);
			}
		}

		private void CreateWeeks()
		{
			ClearWeeks();
			
			if(panelStatsExercisePlan.CurrentPersonalPlan == null)
			{
				// With no plan, the grid is repositioned right away so that it closes the space
				// left by the cleared entries.
				grid.Reposition();
				return;
			}
			
			int numberOfWeeks = panelStatsExercisePlan.CurrentPersonalPlan.GetNumberOfWeeks();

			ReportGUIWeek newWeekAll = reportGUIWeekTemplate.NewReportGUIWeek(grid.transform);
			// Index -1 lets SelectWeek(-1) pick this entry.
			newWeekAll.Setup(-1, true, ReportGUIWeekType.Allweeks, panelStatsExercisePlan, this);
			weeks.Add(newWeekAll);

			for(int weekIndex = 0; weekIndex < numberOfWeeks; ++weekIndex)
			{
				ReportGUIWeek newWeek = reportGUIWeekTemplate.NewReportGUIWeek(grid.transform);
				newWeek.Setup(weekIndex, false, ReportGUIWeekType.IndividualWeek, panelStatsExercisePlan, this);
				weeks.Add(newWeek);
			}
			// Asks the grid to lay out the new children on its next update.
			grid.repositionNow = true;
		}
	}
}
