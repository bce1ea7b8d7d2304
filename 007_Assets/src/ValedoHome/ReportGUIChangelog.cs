/*
 * Fills one changelog row from a PlannerChangeData entry: the date label, the localized topic and
 * a sentence whose localization key is the Wording enum's name. The switch on Wording decides
 * which format arguments follow that key: none, the week, the exercise name, or the exercise name
 * with two before and after values. NewGUIChangelog clones a template row under a parent before
 * Setup is called on the clone.
 */
using UnityEngine;

namespace ValedoHome
{
public class ReportGUIChangelog : MonoBehaviour {
	[SerializeField] UILabel dateLabel;	
    [SerializeField] UILabel topicLabel;
	[SerializeField] UILabel exerciseLabel;
	
	public void Setup(PlannerChangeData changelogChange)
	{		
		// The date has no zero padding, so day 5 of month 3 is written as "5-3-" followed by the
		// year.
		dateLabel.text = changelogChange.Date.Day.ToString() + "-" + changelogChange.Date.Month.ToString() + "-" + changelogChange.Date.Year.ToString();
		// The Topic enum's name is used directly as the localization key.
		topicLabel.text = Localization.Localize (changelogChange.Topic.ToString());
		
		switch (changelogChange.Wording)
		{
			case PlannerChangeData.ChangelogWording.PERSONALPLAN_REPORT_CHANGELOG_STOP_PLAN:
			{
				exerciseLabel.text = Localization.Localize(changelogChange.Wording.ToString());
				break;
			}
			// These week-level changes pass only the week number as a format argument.
			case PlannerChangeData.ChangelogWording.PERSONALPLAN_REPORT_CHANGELOG_DELETE_WEEK: 
			case PlannerChangeData.ChangelogWording.PERSONALPLAN_REPORT_CHANGELOG_ADD_WEEK:
			case PlannerChangeData.ChangelogWording.PERSONALPLAN_REPORT_CHANGELOG_RESCHEDULE_WEEK:
			{
				exerciseLabel.text = Localization.Localize(changelogChange.Wording.ToString(), (changelogChange.Week).ToString());
				break;
			}
			// These exercise-level changes pass the exercise name, then the week number.
			case PlannerChangeData.ChangelogWording.PERSONALPLAN_REPORT_CHANGELOG_DELETE_EXERCISE:
			case PlannerChangeData.ChangelogWording.PERSONALPLAN_REPORT_CHANGELOG_SKIP_EXERCISE:
			case PlannerChangeData.ChangelogWording.PERSONALPLAN_REPORT_CHANGELOG_ADD_EXERCISE:
			case PlannerChangeData.ChangelogWording.PERSONALPLAN_REPORT_CHANGELOG_RESCHEDULE_EXRECISE:
			{
				exerciseLabel.text = Localization.Localize(changelogChange.Wording.ToString(),
					ExerciseManager.Instance.GetExerciseName(changelogChange.Exercise),
					(changelogChange.Week).ToString());
				break;
			}            
			// The first two AdditionalData entries are passed unchanged between the exercise name
			// and the week, so at least two entries must be present.
			case PlannerChangeData.ChangelogWording.PERSONALPLAN_REPORT_CHANGELOG_EDIT_DIFFICULTY:
			case PlannerChangeData.ChangelogWording.PERSONALPLAN_REPORT_CHANGELOG_EDIT_REPETITION:
            {
				exerciseLabel.text = Localization.Localize(changelogChange.Wording.ToString(),
					ExerciseManager.Instance.GetExerciseName(changelogChange.Exercise),
					changelogChange.AdditionalData[0],
					changelogChange.AdditionalData[1],
					(changelogChange.Week).ToString());
				break;
			}
			// Same argument order as the difficulty case, but each value is followed by the
			// localized "MIN" unit.
			case PlannerChangeData.ChangelogWording.PERSONALPLAN_REPORT_CHANGELOG_EDIT_TIME:
            {
				exerciseLabel.text = Localization.Localize(changelogChange.Wording.ToString(),
					ExerciseManager.Instance.GetExerciseName(changelogChange.Exercise),
					(changelogChange.AdditionalData[0]).ToString() + " " + Localization.Localize("MIN"),
					(changelogChange.AdditionalData[1]).ToString() + " " + Localization.Localize("MIN"),
					(changelogChange.Week).ToString());
				break;
			}
			// Each of the two entries is cast to ExerciseMode, and that mode's title is localized,
			// so the sentence shows mode names instead of numbers.
			case PlannerChangeData.ChangelogWording.PERSONALPLAN_REPORT_CHANGELOG_EDIT_MODE:
            {
				exerciseLabel.text = Localization.Localize(changelogChange.Wording.ToString(),
					ExerciseManager.Instance.GetExerciseName(changelogChange.Exercise),
					Localization.Localize(ExerciseManager.Instance.ExerciseModeData((ExerciseManager.ExerciseMode)changelogChange.AdditionalData[0]).m_title),
					Localization.Localize(ExerciseManager.Instance.ExerciseModeData((ExerciseManager.ExerciseMode)changelogChange.AdditionalData[1]).m_title),
					(changelogChange.Week).ToString());
				break;
			}
			// Any other wording, like the stop-plan case, is localized with no arguments.
			default:
			{
				exerciseLabel.text = Localization.Localize(changelogChange.Wording.ToString());
				break;
			}
			
		}
		
	}
	
	public ReportGUIChangelog NewGUIChangelog(Transform parent)
	{
		ReportGUIChangelog instance = Instantiate(this) as ReportGUIChangelog;
		// Copying the template's name drops the "(Clone)" suffix Unity adds to instantiated
		// objects.
		instance.name = base.name;
		instance.transform.parent = parent;
		instance.transform.localScale = Vector3.one;
		instance.transform.localPosition = Vector3.zero;		
		return instance;
	}
}
}
