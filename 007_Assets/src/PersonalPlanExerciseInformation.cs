/*
 * Shows and edits the settings of one planned exercise in the personal plan panel.
 * ShowExerciseInformation stores the week index and exercise data, fills the mode choice,
 * difficulty and duration widgets from that data, and then activates the panel. The Update methods
 * are driven by those widgets. Each returns early once the exercise is done or skipped, writes the
 * widget value back into the stored exercise data, and logs a changelog entry if the plan has
 * started and the value differs. Each then signals that the plan changed and saves.
 * ShowExerciseInformation must run first, because every other member reads the state it stores.
 */
using UnityEngine;
using System.Collections.Generic;
using ValedoHome;

public class PersonalPlanExerciseInformation : MonoBehaviour {
	[SerializeField] private UILabel descriptionLabel;
	[SerializeField] private ValedoHome.NGUIChoice choiceLabel;
	[SerializeField] private UIProgressGrid difficultyGrid;
	[SerializeField] private ValedoHome.NGUIChoice timeChoiceGrid;
	[SerializeField] private UILabel timeLabel;
	/// <summary>
	/// Hidden as a group when the exercise is done or skipped. The first two entries are also
	/// hidden when the group has at most one mode, so the array needs at least two elements.
	/// </summary>
	[SerializeField] private GameObject[] editButtons;
	[SerializeField] private GameObject[] debugButtons;

	[SerializeField] private OffscreenHumanAvatar movementTutor;

	/// <summary>
	/// Changelog calls pass this value plus one as the week.
	/// </summary>
	private int currentWeekID;
	/// <summary>
	/// Set only by ShowExerciseInformation; all Update and Debug methods read and change it, so
	/// they depend on that call having run.
	/// </summary>
	private PlannerExerciseData currentExerciseData;

	/// <summary>
	/// Used as the time label for every group except SpecialMatch, which uses the repetition key
	/// below.
	/// </summary>
	private string timeLocalizationKey = "PERSONALPLAN_SETTINGSTIME";
	private string repetitionLocalizationKey = "PERSONALPLAN_SETTINGSREPETITION";

    void Start()
    {
    }


    public void ShowExerciseInformation(int weekID, PlannerExerciseData exerciseData)
    {
		currentWeekID = weekID;
		currentExerciseData = exerciseData;
	    
		// Same condition as the early return in each Update method, so hidden buttons match edits
		// that would be ignored anyway.
		bool disabled = currentExerciseData.IsDone || currentExerciseData.IsSkipped;
	    for (int i = 0; i < editButtons.Length; i++)
	    {
		    editButtons[i].SetActive(!disabled);
	    }
	    
	    descriptionLabel.text = ExerciseManager.Instance.GetExerciseDescription(currentExerciseData.ExerciseGroup);

		// Titles are added in the group's index order, so position i in choiceLabel maps back to a
		// mode through GetExerciseFromIndexInExerciseGroup(group, i), as UpdateGameMode does.
		List<string> choices = new List<string>();
		int noofGameModes = ExerciseManager.Instance.GetNoofExerciseModesInExerciseGroup(currentExerciseData.ExerciseGroup);
		for (int i = 0; i < noofGameModes; i++)
		{
			ExerciseManager.ExerciseMode gameMode = ExerciseManager.Instance.GetExerciseFromIndexInExerciseGroup(currentExerciseData.ExerciseGroup, i);
			string title = ExerciseManager.Instance.ExerciseModeData(gameMode).m_title;
			choices.Add(title);
		}

		// With one mode or none there is nothing else to choose, so the first two edit buttons are
		// hidden even when the exercise is still editable.
		if (noofGameModes <= 1)
		{
			editButtons[0].SetActive(false);
			editButtons[1].SetActive(false);
		}

		choiceLabel.choices = choices;
		// Selects the stored mode's position within its group, so the widget opens on the saved
		// choice.
		choiceLabel.value = ExerciseManager.Instance.GetIndexOfExerciseModeInExerciseGroup(currentExerciseData.ExerciseMode);
		choiceLabel.localised = true;
		
		// Writes the just-selected mode back. Because it maps to the stored mode, no changelog
		// entry is made, but the plan is still flagged as changed and saved each time an editable
		// exercise is shown.
		UpdateGameMode();

		// Update Movement Tutor
		if (ExerciseManager.Instance.CurrentVillageGroup != exerciseData.VillageExerciseGroup || 
            ExerciseManager.Instance.CurrentExerciseGroup != exerciseData.ExerciseGroup || 
            ExerciseManager.Instance.CurrentExerciseMode != exerciseData.ExerciseMode)
		{
			// ExerciseManager's current village group, group and mode are overwritten, and the
			// tutor avatar is reloaded, only when one of them differs from this exercise.
			// Reopening the same exercise therefore skips the avatar setup.
			ExerciseManager.Instance.CurrentVillageGroup = exerciseData.VillageExerciseGroup;
			ExerciseManager.Instance.CurrentExerciseGroup = exerciseData.ExerciseGroup;
			ExerciseManager.Instance.CurrentExerciseMode = exerciseData.ExerciseMode;

			movementTutor.SetExerciseGroupData(ExerciseManager.Instance.ExerciseGroupData(exerciseData.ExerciseGroup));
		}


		difficultyGrid.Value = currentExerciseData.Difficulty;
        
		// SpecialMatch counts repetitions in steps of five, with index = count / 5 - 1. For
		// example, 15 moves gives 2 and 12 moves truncates to 1 (10 moves). A count of 0 or less
		// is first set to 5, giving index 0.
		if (currentExerciseData.ExerciseGroup == ExerciseManager.ExerciseGroup.SpecialMatch)
        {
	        if (currentExerciseData.MovementCount <= 0)
	        {
				currentExerciseData.MovementCount = 5;
	        }
	        if (timeLabel != null)
	        {
				timeLabel.text = Localization.Localize(repetitionLocalizationKey);
		    }

			// The list is cleared and refilled on every call, because the three branches offer
			// different ranges.
			timeChoiceGrid.choices.Clear();
			timeChoiceGrid.choices.Add("5 moves");
			timeChoiceGrid.choices.Add("10 moves");
			timeChoiceGrid.choices.Add("15 moves");
			timeChoiceGrid.choices.Add("20 moves");
			timeChoiceGrid.choices.Add("25 moves");
			timeChoiceGrid.value = (currentExerciseData.MovementCount / 5) - 1;
        }
        else if (currentExerciseData.ExerciseGroup == ExerciseManager.ExerciseGroup.SpecialTadasana)
        {
	        // Tadasana offers 1 to 5 minutes with index = minutes - 1, so 3 min gives 2. A length
	        // of 0 or less is first set to 1.
	        if (currentExerciseData.LengthInMinutes <= 0)
	        {
		        currentExerciseData.LengthInMinutes = 1;
	        }
	        if (timeLabel != null)
	        {
				timeLabel.text = Localization.Localize(timeLocalizationKey);
		    }

			timeChoiceGrid.choices.Clear();
			timeChoiceGrid.choices.Add("1 min");
			timeChoiceGrid.choices.Add("2 min");
			timeChoiceGrid.choices.Add("3 min");
			timeChoiceGrid.choices.Add("4 min");
			timeChoiceGrid.choices.Add("5 min");
			timeChoiceGrid.value = currentExerciseData.LengthInMinutes - 1;
        }
		else
		{
	        // Other groups offer 2 to 6 minutes with index = minutes - 2, so 4 min gives 2. A
	        // length of 1 or less is first raised to 2.
	        if (currentExerciseData.LengthInMinutes <= 1)
	        {
		        currentExerciseData.LengthInMinutes = 2;
	        }
	        if (timeLabel != null)
	        {
				timeLabel.text = Localization.Localize(timeLocalizationKey);
		    }

			timeChoiceGrid.choices.Clear();
			timeChoiceGrid.choices.Add("2 min");
			timeChoiceGrid.choices.Add("3 min");
			timeChoiceGrid.choices.Add("4 min");
			timeChoiceGrid.choices.Add("5 min");
			timeChoiceGrid.choices.Add("6 min");
			timeChoiceGrid.value = currentExerciseData.LengthInMinutes - 2;
		}
		// Turning the component off and on again makes Unity rerun its disable and enable handling
		// (while the object is active) after its choices and value were replaced.
		timeChoiceGrid.enabled = false;
		timeChoiceGrid.enabled = true;

		// Activated only after all widgets hold this exercise's values.
		gameObject.SetActive(true);
    }

	public void MoveUnfinishedExercises()
	{
		PersonalPlanManager.Instance.MoveUnfinishedExercises();
		PersonalPlanManager.Instance.CommitSave();
	}

	public void UpdateGameMode()
	{
		if (currentExerciseData.IsDone || currentExerciseData.IsSkipped)
		{
			return;
		}
		
		// The old mode is captured as an int before it is overwritten, so the changelog arguments
		// are [old, new].
		int oldGameMode = (int) currentExerciseData.ExerciseMode;
		currentExerciseData.ExerciseMode = ExerciseManager.Instance.GetExerciseFromIndexInExerciseGroup(currentExerciseData.ExerciseGroup, choiceLabel.value);

		// Changes are logged only after the plan has started and only when the mode really
		// differs. Before that, edits are saved silently.
		if (PersonalPlanManager.Instance.HasPlanStarted() && oldGameMode != (int)currentExerciseData.ExerciseMode)
		{
			List<int> args = new List<int>
			{
				oldGameMode,
				(int) currentExerciseData.ExerciseMode
			};

			PersonalPlanManager.Instance.ReportChange(System.DateTime.Now, PlannerChangeData.ChangelogTopic.PERSONALPLAN_REPORT_CHANGELOG_EDIT, PlannerChangeData.ChangelogWording.PERSONALPLAN_REPORT_CHANGELOG_EDIT_MODE, currentExerciseData.ExerciseGroup, (currentWeekID + 1), args);
		}
		
		// Runs even when the mode is unchanged, so every call signals and saves.
		PersonalPlanManager.Instance.CallPlanChanged();
		PersonalPlanManager.Instance.CommitSave();
	}
	
	
	
	public void UpdateDifficulty()
	{
		if (currentExerciseData.IsDone || currentExerciseData.IsSkipped)
		{
			return;
		}
		
		// Difficulty has a floor of 1. A grid value of 0 is first written back to the widget as 1,
		// so clearing it records difficulty 1.
		if (difficultyGrid.Value <= 0)
		{
			difficultyGrid.Value = 1;
		}
		if (PersonalPlanManager.Instance.HasPlanStarted() && currentExerciseData.Difficulty != difficultyGrid.Value)
		{
			List<int> args = new List<int>
			{
				currentExerciseData.Difficulty,
				difficultyGrid.Value
			};

			PersonalPlanManager.Instance.ReportChange(System.DateTime.Now, PlannerChangeData.ChangelogTopic.PERSONALPLAN_REPORT_CHANGELOG_EDIT, PlannerChangeData.ChangelogWording.PERSONALPLAN_REPORT_CHANGELOG_EDIT_DIFFICULTY, currentExerciseData.ExerciseGroup, (currentWeekID + 1), args);
		}

		// Assigned after the report, so the changelog arguments carry the previous difficulty
		// first.
		currentExerciseData.Difficulty = difficultyGrid.Value;

		PersonalPlanManager.Instance.CallPlanChanged();
		PersonalPlanManager.Instance.CommitSave();
	}
	
	
	public void UpdateLength()
	{
		if (currentExerciseData.IsDone || currentExerciseData.IsSkipped)
		{
			return;
		}

		// Index i maps to (i + 1) * 5 moves and also (i + 1) * 2 minutes; for example, index 2
		// gives 15 moves and 6 minutes. Only the move count change is written to the changelog.
		if (currentExerciseData.ExerciseGroup == ExerciseManager.ExerciseGroup.SpecialMatch)
		{
			// movementcount
			int newMovementCount = (timeChoiceGrid.value + 1) * 5;
			if (PersonalPlanManager.Instance.HasPlanStarted() && currentExerciseData.MovementCount != newMovementCount)
			{
				List<int> args = new List<int>
				{
					currentExerciseData.MovementCount,
					newMovementCount
				};
				
				PersonalPlanManager.Instance.ReportChange(System.DateTime.Now, PlannerChangeData.ChangelogTopic.PERSONALPLAN_REPORT_CHANGELOG_EDIT, PlannerChangeData.ChangelogWording.PERSONALPLAN_REPORT_CHANGELOG_EDIT_REPETITION, currentExerciseData.ExerciseGroup, (currentWeekID + 1), args);
			}

			currentExerciseData.MovementCount = newMovementCount;

			// length
			int newLengthInMinutes = (timeChoiceGrid.value + 1) * 2;
			currentExerciseData.LengthInMinutes = newLengthInMinutes;
		}
		else if (currentExerciseData.ExerciseGroup == ExerciseManager.ExerciseGroup.SpecialTadasana)
		{
			// Index i maps to i + 1 minutes, so index 0 gives 1 min, matching the list built in
			// ShowExerciseInformation.
			int newLengthInMinutes = timeChoiceGrid.value + 1;
			if (PersonalPlanManager.Instance.HasPlanStarted() && currentExerciseData.LengthInMinutes != newLengthInMinutes)
			{
				List<int> args = new List<int>
				{
					currentExerciseData.LengthInMinutes,
					newLengthInMinutes
				};

				PersonalPlanManager.Instance.ReportChange(System.DateTime.Now, PlannerChangeData.ChangelogTopic.PERSONALPLAN_REPORT_CHANGELOG_EDIT, PlannerChangeData.ChangelogWording.PERSONALPLAN_REPORT_CHANGELOG_EDIT_TIME, currentExerciseData.ExerciseGroup, (currentWeekID + 1), args);
			}

			currentExerciseData.LengthInMinutes = newLengthInMinutes;
		}
		else
		{
			// Index i maps to i + 2 minutes, so index 3 gives 5 min.
			int newLengthInMinutes = timeChoiceGrid.value + 2;
			if (PersonalPlanManager.Instance.HasPlanStarted() && currentExerciseData.LengthInMinutes != newLengthInMinutes)
			{
				List<int> args = new List<int>
				{
					currentExerciseData.LengthInMinutes,
					newLengthInMinutes
				};

				PersonalPlanManager.Instance.ReportChange(System.DateTime.Now, PlannerChangeData.ChangelogTopic.PERSONALPLAN_REPORT_CHANGELOG_EDIT, PlannerChangeData.ChangelogWording.PERSONALPLAN_REPORT_CHANGELOG_EDIT_TIME, currentExerciseData.ExerciseGroup, (currentWeekID + 1), args);
			}

			currentExerciseData.LengthInMinutes = newLengthInMinutes;
		}
		
		PersonalPlanManager.Instance.CallPlanChanged();
		PersonalPlanManager.Instance.CommitSave();
	}


    #region DEBUG
    public void DebugCompleteCurrentExercise()
	{
		// Toggles completion. Undoing it clears the flag and resets CompleteDate to
		// DateTime.MaxValue, while completing goes through Complete(120).
		if (currentExerciseData.IsDone)
		{
			currentExerciseData.IsDone = false;
			currentExerciseData.CompleteDate = System.DateTime.MaxValue;
		}
		else
		{
			currentExerciseData.Complete(120);
		}

		// Both debug toggles run the same sequence: update the plan's done state, signal the
		// change, then save.
		PersonalPlanManager.Instance.SetPlanDoneIfRequired ();
		PersonalPlanManager.Instance.CallPlanChanged();
		PersonalPlanManager.Instance.CommitSave();
	}

	public void DebugSkipCurrentExercise()
	{
		// Toggles the skip flag. Only a change into the skipped state is logged, with no
		// arguments; un-skipping is not logged.
		currentExerciseData.IsSkipped = !currentExerciseData.IsSkipped;

		if (currentExerciseData.IsSkipped && PersonalPlanManager.Instance.HasPlanStarted())
		{
			PersonalPlanManager.Instance.ReportChange(System.DateTime.Now, PlannerChangeData.ChangelogTopic.PERSONALPLAN_REPORT_CHANGELOG_SKIP, PlannerChangeData.ChangelogWording.PERSONALPLAN_REPORT_CHANGELOG_SKIP_EXERCISE, currentExerciseData.ExerciseGroup, (currentWeekID + 1), null);
		}

		PersonalPlanManager.Instance.SetPlanDoneIfRequired ();
		PersonalPlanManager.Instance.CallPlanChanged();
		PersonalPlanManager.Instance.CommitSave();
	}

	public void DebugLogTime()
	{
		// Day indices 0 to 6 are logged as Monday through Sunday for the current week.
		int time = PersonalPlanManager.Instance.GetDailyPlayTime(PersonalPlanManager.Instance.GetCurrentWeekID(), 0);
		Debug.Log("Monday: "+ time);

		time = PersonalPlanManager.Instance.GetDailyPlayTime(PersonalPlanManager.Instance.GetCurrentWeekID(), 1);
		Debug.Log("Tuesday: " + time);

		time = PersonalPlanManager.Instance.GetDailyPlayTime(PersonalPlanManager.Instance.GetCurrentWeekID(), 2);
		Debug.Log("Wednesday: " + time);

		time = PersonalPlanManager.Instance.GetDailyPlayTime(PersonalPlanManager.Instance.GetCurrentWeekID(), 3);
		Debug.Log("Thursday: " + time);

		time = PersonalPlanManager.Instance.GetDailyPlayTime(PersonalPlanManager.Instance.GetCurrentWeekID(), 4);
		Debug.Log("Friday: " + time);

		time = PersonalPlanManager.Instance.GetDailyPlayTime(PersonalPlanManager.Instance.GetCurrentWeekID(), 5);
		Debug.Log("Saturday: " + time);

		time = PersonalPlanManager.Instance.GetDailyPlayTime(PersonalPlanManager.Instance.GetCurrentWeekID(), 6);
		Debug.Log("Sunday: " + time);
	}

	public void DebugDuplicateWeek()
	{
		// Saves right after duplicating, so the new week is stored.
		PersonalPlanManager.Instance.DuplicateExerciseWeek();
		PersonalPlanManager.Instance.CommitSave();
	}
    #endregion DEBUG
}
