/*
 * Draws a daily play-time line graph from a start date up to today. ShowGraph sums the play time
 * of every session game in the active profile into one bucket per day, rebuilds one grid cell item
 * per day, and feeds each day's whole minutes to a new Graph. The largest day sets the vertical
 * axis and the value labels. Items and graphics from the previous call are removed first, so
 * ShowGraph can be called again with another date.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

namespace ValedoHome
{
	public class ReportOverallGraph : MonoBehaviour 
	{		
		[SerializeField] protected GraphNGUI graphNGUI;
		protected UIWidget graphBackground;		
		[SerializeField] protected UIGrid graphWeeksGrid;

		[SerializeField] protected UILabel headerLabel;

		[SerializeField] protected UILabel topValueLabel;
		[SerializeField] protected UILabel centerValueLabel;		

		[SerializeField] protected GraphAxis verticalAxis;
		[SerializeField] protected UILabel weeksAxisLabel;

		[LocalizationKey]
		public string headerKey = "PERSONALPLAN_REPORT_OVERVIEW_Y_AXIS";
		[LocalizationKey]
		public string valueKey = "MIN";
		[LocalizationKey]
		public string weeksAxisKey = "REPORT_WEEKAXISDESCRIPTION";

		protected Graph graph;
		
		[SerializeField] protected ReportOverallGraphItem graphItem;
		protected List<ReportOverallGraphItem> graphWeeks = new List<ReportOverallGraphItem>();

		/// <summary>
		/// Show a graph.
	    /// </summary>
		/// <param name="from">From which date to show a graph.</param>
		public void ShowGraph(System.DateTime from)
		{
			Dictionary<int, GraphDayData> days = new Dictionary<int, GraphDayData>();
			// Both operands are whole dates, so the difference is an exact day count; a start date
			// 10 days ago gives 10, and a future date gives a negative count with no buckets.
			int totalDays = (int)(DateTime.Today - from.Date).TotalDays;
			int weeks = totalDays / 7;
			// The bound is inclusive, so today is included: 10 days back gives 11 buckets, keyed 0
			// to 10.
			for (int day = 0; day <= totalDays; day++)
			{
				DateTime date = from.AddDays(day);
				days.Add(day, new GraphDayData(date, 0));
			}
				
			SaveProfile profile = SaveGameManager.Instance.ActiveSaveProfile;
			if (profile != null)
			{
				foreach (SaveSession session in profile.m_sessions)
				{
					foreach (SaveSessionGame game in session.m_sessionGames)
					{
						// Games played outside the covered range produce keys that are missing
						// from the dictionary and are skipped.
						int dayKey = (int)(game.m_whenPlayed.Date - from.Date).TotalDays;
						if (days.ContainsKey(dayKey) && days[dayKey].Date.Date == game.m_whenPlayed.Date)
							days[dayKey].PlayTime += game.m_playTimeSeconds;					 			
					}
				}
			}	
		
			gameObject.SetActive(true);
			
			ClearGraphWeeks();
			graphNGUI.RemoveOldGraphics();
						
			//Background graphic object and graph component
			graphBackground = graphNGUI.M_targetArea;
			graph = new Graph();
			
			int maxY = 0;
			int cellWidth = 0;
			foreach (int day in days.Keys)
			{
				// Seconds are floored to whole minutes, so 150 seconds counts as 2.
				int dayValue = Mathf.FloorToInt(days[day].PlayTime / 60f);
				
				if (dayValue > maxY)
					maxY = dayValue;
				
				// Integer division, so a 700-wide background with 11 days gives 63-wide cells.
				cellWidth = Mathf.RoundToInt((graphBackground.width / days.Keys.Count));
				ReportOverallGraphItem item = graphItem.NewGraphItem(graphWeeksGrid.transform);
				string weekday = Localization.Localize("REPORT_" + days[day].Date.DayOfWeek.ToString().ToUpper());
				//Only show weekday if there is space
				if (weeks > 2)
					weekday = string.Empty;
				
				//Only show visible data points if there is space
				if (weeks < 4)
					graph.AddDataPoint(dayValue);
				else
					graph.AddInvisibleDataPoint(dayValue);
				item.Setup(weekday, cellWidth, true);
				graphWeeks.Add(item);
			}
			Debug.Log("Add data points");
			
			graph.MinY = 0f;
			// The X range grows by one, and the half-cell shift below offsets the line by 31.5 for
			// 63-wide cells.
			graph.MaxX = graph.MaxX + 1;
			
			// An odd maximum is raised to the next even value for the graph and the axis, so 7
			// becomes 8.
			if (maxY % 2 != 0)
			{
				graph.MaxY += 1f;
			}
				
			graphNGUI.Initialize(graph);
			graphNGUI.OffsetGraphics(new Vector3(cellWidth * 0.5f, 0, 0));
						
			graphWeeksGrid.cellWidth = cellWidth;
			graphWeeksGrid.Reposition();
			
			topValueLabel.text = maxY.ToString() + " " + Localization.Localize(valueKey);
			// With maxY 7 the center label is RoundToInt(3.5), which is 4, while the top label
			// shows 7.
			centerValueLabel.text = Mathf.RoundToInt((maxY * 0.5f)).ToString() + " " + Localization.Localize(valueKey);
			weeksAxisLabel.text = Localization.Localize(weeksAxisKey);
			
			if (headerLabel != null)
				headerLabel.text = Localization.Localize(headerKey) + " " + ValedoUnityExtensions.GetDateRangeLocalized(from, DateTime.Today);
			
			if (maxY % 2 != 0)
				verticalAxis.Setup(graphBackground, 3, maxY + 1, 0);
			else
				verticalAxis.Setup(graphBackground, 3, maxY, 0);
		}

		protected void ClearGraphWeeks()
		{
			foreach (var week in graphWeeks)
			{
				// Destroy only takes effect at the end of the frame, so detaching first keeps the
				// old items out of the grid when Reposition runs later in ShowGraph.
				week.transform.parent = null;
				Destroy(week.gameObject);
			}
			
			graphWeeks.Clear();
		}
	}

	/// <summary>
	/// This is a class, not a struct, so PlayTime += on a dictionary value updates the stored
	/// bucket in place.
	/// </summary>
	public class GraphDayData
	{
		private DateTime date;
	    private float playTime;

	    public GraphDayData(DateTime date, float playTime)
	    {
	        this.date = date;
	        this.playTime = playTime;
	    }

	    public DateTime Date
	    {
	        get { return date; }
	    }

	    public float PlayTime
	    {
	        get { return playTime; }
	        set { playTime = value; }
	    }
	}
}
