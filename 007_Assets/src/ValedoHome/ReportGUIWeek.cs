/*
 * Provides a selectable button in the report's week list. Setup stores the week index, the week
 * type and the two panels it drives, then labels and highlights the button. A release that follows
 * a press with almost no movement shows either that week's graph or the overall graph, and marks
 * this index as selected in the list.
 */
using UnityEngine;

namespace ValedoHome
{
public class ReportGUIWeek : MonoBehaviour 
{
	[SerializeField] UILabel label;
	[SerializeField] UISprite spriteSelected;
	
	[SerializeField] Color selectedColor;
	[SerializeField] Color normalColor;
	
	int weekIndex;
	
	public int WeekIndex
	{
		get {return weekIndex;}
	}
	
	public void Select(bool isSelected)
	{
		spriteSelected.gameObject.SetActive(isSelected);
		
		if(isSelected)
			label.color = selectedColor;
		else
			label.color = normalColor;		
	}
	
	protected Vector3 pressedPosition;
	ReportStatsExercisePlan panelStatsExercisePlan;
	ReportWeeksList reportWeekList;
	ReportGUIWeekType weekType;
	
	public void Setup(int weekIndex, bool isSelected, ReportGUIWeekType weekType, ReportStatsExercisePlan panelStatsExercisePlan, ReportWeeksList reportWeekList)
	{		
		this.weekIndex = weekIndex;
		this.panelStatsExercisePlan = panelStatsExercisePlan;		
		this.reportWeekList = reportWeekList;
		this.weekType = weekType;
		
		// The key comes from the type name, so WEEK gives "REPORT_WEEKBUTTON", and index 0 is
		// shown as 1.
		label.text = Localization.Localize("REPORT_" + weekType.ToString().ToUpper() + "BUTTON", (weekIndex + 1).ToString());
		
		Select(isSelected);		
	}
	
	public void OnPress(bool pressed)
	{		
		if (!pressed) //Mouse button up
		{
			// A release counts as a tap only if the button moved less than 0.025 world units since
			// the press, so dragging the list does not select a week.
			if (Vector3.Distance(pressedPosition, transform.position)<0.025f)
			{
				if (weekType == ReportGUIWeekType.WEEK)
				{
					panelStatsExercisePlan.ShowWeekGraph(weekIndex);
					reportWeekList.SelectWeek(weekIndex);					
				}
				else
				{
					panelStatsExercisePlan.ShowOverallGraph();
					reportWeekList.SelectWeek(weekIndex);					
				}
			}
		}
		//mouse button down
		else
		{
			// Records where the button was at press time, for the movement check on release.
			pressedPosition = transform.position;
		}
	}
	
	public ReportGUIWeek NewReportGUIWeek(Transform parent)
	{
		ReportGUIWeek instance = Instantiate(this) as ReportGUIWeek;
		instance.name = base.name;
		instance.transform.parent = parent;
		instance.transform.localScale = Vector3.one;
		instance.transform.localPosition = Vector3.zero;		
		return instance;
	}
}
}
