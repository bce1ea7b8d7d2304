using UnityEngine;
using System;
using System.Collections.Generic;

namespace ValedoHome
{
/// <summary>
/// Scene singleton: Instance is only set in Start, so callers reaching it earlier (such as OnEnable
/// in the same frame) can get null.
/// </summary>
public class PersonalPlanManager : MonoBehaviour
{

	public VoidDelegate PlanChanged;


	// Defines in which state the personal plan is
	private PlannerState m_PlannerState;

	// Singleton instance.
	private static PersonalPlanManager ms_instance = null;

	// Properties
	#region
	public ExerciseManager.ExerciseGroup exerciseInformationPopupExerciseGroup;

	// Access to the active PersonalPlanManager singleton instance.
	public static PersonalPlanManager Instance
	{
		get { return ms_instance; }
	}
	#endregion


	// store the reference to the singleton instance.
	void Start( )
	{
		// A second instance returns before loading a planner state, so only the registered
		// instance has m_PlannerState.
		if( ms_instance != null )
		{
			DebugHelpers.LogError( "AchievementManager class is a singleton, and only one can exist in a scene" );
        	return;
		}
		else
		{
            ms_instance = this;
		}
		// Get the planner state
		m_PlannerState = SaveGameManager.Instance.ActiveSaveProfile.GetCurrentPlannerState();

		// To be sure set the plan done state.
		SetPlanDoneIfRequired();
	}

	// Destroy the singleton instance if we are destroyed.
	void OnDestroy( )
	{
		// After this runs, Instance returns null until another manager's Start registers itself.
		if( ms_instance != null )
		{
			ms_instance = null;
		}
	}

	// Start the exercise thats planned for next
	public void StartNextExercise( )
	{
		// First get the next exercise
		PlannerExerciseData exercise = m_PlannerState.GetNextExercise(GetCurrentWeekID());

		// If no exercise was returned, abort
		if( exercise == null )
		{
			return;
		}

		//ExerciseManager
		ExerciseManager.Instance.CurrentVillageGroup 	= exercise.VillageExerciseGroup;
		// With the village group above, these must be set before LoadLevel, which reads the scene
		// name from CurrentExerciseGroupData().
		ExerciseManager.Instance.CurrentExerciseGroup 	= exercise.ExerciseGroup;
		ExerciseManager.Instance.CurrentExerciseMode 	= exercise.ExerciseMode;
		
		// profile specific variables
		SaveGameManager.Instance.ActiveSaveProfile.m_exercises.SetExerciseDifficulty(ExerciseManager.Instance.CurrentExerciseMode, exercise.Difficulty);
    	// The planned difficulty overwrites both the current and the preferred difficulty of this
    	// mode in the active profile.
    	SaveGameManager.Instance.ActiveSaveProfile.m_exercises.SetExercisePreferredDifficulty(ExerciseManager.Instance.CurrentExerciseMode, exercise.Difficulty);

        ExerciseManager.Instance.CurrentExerciseLengthMinutes 		= exercise.LengthInMinutes;
        ExerciseManager.Instance.CurrentExerciseMovementCount 		= exercise.MovementCount;
        // Clears any challenge so a planned session does not carry over challenge settings.
        ExerciseManager.Instance.SetCurrentExerciseChallenge(null);

        // Also start the playtimer.
        if(SaveGameManager.Instance != null)
        	SaveGameManager.Instance.StartNewSessionGame();

        // Load the game with the selected exercise paramters
    	Global.LoadLevel( ExerciseManager.Instance.CurrentExerciseGroupData().m_sceneName, 0.5f, 0.1f, 0.5f );
    	// needs to be called after loadlevel, thats why we set it here
    	Global.m_playingFromPersonalPlanner = true;
	}

	/// <summary>
	/// Builds two weeks of three exercises each. Every AddExerciseWeek call raises PlanChanged, and
	/// nothing is saved here.
	/// </summary>
	public void CreateDummyData( )
	{
		PlannerExerciseWeekData week = AddExerciseWeek();
		PlannerExerciseData exercise = week.AddExercise(false);
		exercise.VillageExerciseGroup	= ExerciseManager.VillageExerciseGroup.Flexion;
		exercise.ExerciseGroup			= ExerciseManager.ExerciseGroup.FlexionLateral;
		exercise.ExerciseMode			= ExerciseManager.ExerciseMode.FlexionLateralPrecision2;
		exercise.Difficulty				= 4;
		exercise.LengthInMinutes		= 2;
		exercise.IsSkipped				= false;
		// The first exercise is marked finished; the other five stay open, one of them skipped.
		exercise.Complete(120);

		exercise = week.AddExercise(false);
		exercise.VillageExerciseGroup	= ExerciseManager.VillageExerciseGroup.Pelvis;
		exercise.ExerciseGroup			= ExerciseManager.ExerciseGroup.PelvisCombined;
		exercise.ExerciseMode			= ExerciseManager.ExerciseMode.PelvisCombinedPrecision1;
		exercise.Difficulty				= 2;
		exercise.LengthInMinutes		= 4;
		exercise.IsSkipped				= true;
		exercise.IsDone					= false;

		exercise = week.AddExercise(false);
		exercise.VillageExerciseGroup	= ExerciseManager.VillageExerciseGroup.Twist;
		exercise.ExerciseGroup			= ExerciseManager.ExerciseGroup.TwistBow;
		exercise.ExerciseMode			= ExerciseManager.ExerciseMode.TwistBowStable1;
		exercise.Difficulty				= 3;
		exercise.LengthInMinutes		= 3;
		exercise.IsSkipped				= false;
		exercise.IsDone					= false;

		week = AddExerciseWeek();
		exercise = week.AddExercise(false);
		exercise.VillageExerciseGroup	= ExerciseManager.VillageExerciseGroup.Twist;
		exercise.ExerciseGroup			= ExerciseManager.ExerciseGroup.TwistTorso;
		exercise.ExerciseMode			= ExerciseManager.ExerciseMode.TwistTorsoStable1;
		exercise.Difficulty				= 4;
		exercise.LengthInMinutes		= 2;
		exercise.IsSkipped				= false;
		exercise.IsDone					= false;

		exercise = week.AddExercise(false);
		exercise.VillageExerciseGroup	= ExerciseManager.VillageExerciseGroup.Kneeling;
		exercise.ExerciseGroup			= ExerciseManager.ExerciseGroup.KneelingCatCow;
		exercise.ExerciseMode			= ExerciseManager.ExerciseMode.KneelingCatCowRelax1;
		exercise.Difficulty				= 3;
		exercise.LengthInMinutes		= 4;
		exercise.IsSkipped				= false;
		exercise.IsDone					= false;

		exercise = week.AddExercise(false);
		exercise.VillageExerciseGroup	= ExerciseManager.VillageExerciseGroup.Special;
		exercise.ExerciseGroup			= ExerciseManager.ExerciseGroup.SpecialMiniSquat;
		exercise.ExerciseMode			= ExerciseManager.ExerciseMode.SpecialMiniSquatLong1;
		exercise.Difficulty				= 3;
		// This exercise sets a movement count instead of a length, so LengthInMinutes keeps
		// whatever AddExercise left.
		exercise.MovementCount			= 25;
		exercise.IsSkipped				= false;
		exercise.IsDone					= false;
	}

	public void AddExercisePlan( )
	{
		// The new plan replaces the one this manager edits; its other methods then act on it.
		m_PlannerState = SaveGameManager.Instance.ActiveSaveProfile.AddPlannerState();

		if( PlanChanged != null )
			PlanChanged();
	}

	public void DuplicateExercisePlan( )
	{
		m_PlannerState = SaveGameManager.Instance.ActiveSaveProfile.AddPlannerStateCopy();

		if( PlanChanged != null )
			PlanChanged();
	}

	public void StopPlan( )
	{
		m_PlannerState.StopPlan();
	}

	public PlannerExerciseWeekData AddExerciseWeek( )
	{
		PlannerExerciseWeekData newWeek = m_PlannerState.AddExerciseWeek();

		if( PlanChanged != null )
			PlanChanged();

		return newWeek;
	}

	public PlannerExerciseWeekData DuplicateExerciseWeek( )
	{
		// Example: current week 3 duplicates week 2, while week 0 and the unstarted -1 are passed
		// through unchanged.
		int currentWeek = GetCurrentWeekID( );
		// The default value for current week is set to -1 (can't cast this to uint)
		// it starts counting at -1 for a unstarted plan
		if( currentWeek > 0)
			currentWeek--;

		PlannerExerciseWeekData duplicateWeek = m_PlannerState.DuplicateExerciseWeek(currentWeek);

		if( PlanChanged != null )
			PlanChanged();

		return duplicateWeek;
	}

	public void MoveUnfinishedExercises( )
	{
		// Same week mapping as DuplicateExerciseWeek: unfinished exercises of the previous week
		// are moved.
		int currentWeek = GetCurrentWeekID( );
		// The default value for current week is set to -1 (can't cast this to uint)
		// it starts counting at -1 for a unstarted plan
		if( currentWeek > 0)
			currentWeek--;

		m_PlannerState.MoveUnfinishedExercises( currentWeek );

		if( PlanChanged != null )
			PlanChanged();

	}

	public void RemoveExerciseWeek( int week )
	{
		// we want to have at least one week always, so return if we want to remove the last one
		if( GetNumberOfWeeks( ) == 1 )
			return;

		m_PlannerState.RemoveExerciseWeek(week);

		if( PlanChanged != null )
			PlanChanged();
	}

	public void ClearAll( )
	{
		m_PlannerState.ClearAll();
		// Re-adds one week so the plan keeps at least one, as RemoveExerciseWeek expects, and
		// saves before listeners are notified.
		AddExerciseWeek();
		CommitSave();
		
		
		if( PlanChanged != null )
			PlanChanged();
	}

	public void CommitSave( )
	{
		SaveGameManager.Instance.CommitSaveGame();
	}

	public PlannerExerciseData GetNextExercise( )
	{
		return m_PlannerState.GetNextExercise(GetCurrentWeekID());
	}
	public int GetNextExerciseID( )
	{
		return m_PlannerState.GetNextExerciseID(GetCurrentWeekID());
	}

	public int GetNextExerciseID( int week )
	{
		return m_PlannerState.GetNextExerciseID(week);
	}


	// Get the overall progress as a fraction (1 = 100%)
	public float GetProgress( )
	{
		return m_PlannerState.GetOverallProgress();
	}

	// Get the days left in the plan
	public int GetDaysLeft( )
	{
		return m_PlannerState.GetDaysLeft();
	}

	// get the minutes left in the current week
	public int GetMinutesLeftInCurrentWeek()
	{
		return m_PlannerState.GetMinutesLeftInCurrentWeek();
	}

	// get the minutes of the current week
	public int GetTotalMinutesInCurrentWeek()
	{
		return m_PlannerState.GetTotalMinutesInCurrentWeek();
	}

	// Amount of days until the plan starts
	public int GetDaysUntilStart()
	{
		// Example: now is 14:37:22.500 and the start is 09:30 three days ahead. The copy becomes
		// today 08:59:59.999 and the difference is 3 days 30 min 0.001 s, so the result is 3. Only
		// the start hour is used, and a past start gives zero or a negative count.
		DateTime copy = DateTime.Now;
		// set to the hour of the start
		copy = copy.AddHours(m_PlannerState.StartDate.Hour - copy.Hour);
		copy = copy.AddMinutes(-1 * copy.Minute);
		copy = copy.AddSeconds(-1 * copy.Second);
		// ignore the millisecond because the timer might be off by 1ms
		copy = copy.AddMilliseconds(-1 * copy.Millisecond - 1);

		// get the difference
		TimeSpan diff = m_PlannerState.StartDate.Subtract(copy);
		return diff.Days;
	}

	public void StartPlan( DateTime dateTime )
	{
		// Listeners are notified before the save is committed.
		m_PlannerState.StartDate = dateTime;

		if( PlanChanged != null )
			PlanChanged();

		CommitSave();
	}

	public void CallPlanChanged( )
	{
		if( PlanChanged != null )
			PlanChanged();
	}

	public void SetPlanDoneIfRequired()
	{
		m_PlannerState.SetPlanDoneIfRequired();
	}

	public int GetCurrentWeekID( )
	{
		return m_PlannerState.GetCurrentWeekID();
	}

	public int GetNumberOfWeeks( )
	{
		return m_PlannerState.GetData().Count;
	}

	public bool HasPlanBeenScheduled( )
	{
		return m_PlannerState.HasPlanBeenScheduled( );
	}
	public bool HasPlanStarted( )
	{
		return m_PlannerState.HasPlanStarted( );
	}

	public bool IsPlanDone( )
	{
		return m_PlannerState.IsPlanDone( );
	}

	public DateTime GetStartDate( )
	{
		return m_PlannerState.StartDate;
	}

	public PlannerExerciseData AddExercise(int week, ExerciseManager.ExerciseGroup group )
	{
		// Zeros fall through to the clamping below. A regular group then gets difficulty 1, length
		// 2 and 0 moves.
		return AddExercise(week, group, 0, 0, 0);
	}

	public PlannerExerciseData AddExercise(int week, ExerciseManager.ExerciseGroup group, int difficulty, int length, int moves)
	{
		PlannerExerciseData exerciseData = m_PlannerState.GetWeekData(week).AddExercise(false);
		// ExerciseSelected
		exerciseData.VillageExerciseGroup 	= ExerciseManager.Instance.GetVillageGroupFromExerciseGroup(group);
		exerciseData.ExerciseGroup 			= group;
		// New entries always start with the first mode of the group.
		exerciseData.ExerciseMode 			= ExerciseManager.Instance.GetExerciseFromIndexInExerciseGroup(group, 0);

		// update new exercise
		if(difficulty <= 0)
			difficulty = 1;
		// fix for match
		if(group == ExerciseManager.ExerciseGroup.SpecialMatch && moves < 5)
			moves = 5;
		// fix for tadasana
		if(group == ExerciseManager.ExerciseGroup.SpecialTadasana)
		{
			// Tadasana keeps a length of 0 or 1; every other group gets at least 2 minutes.
			if(length < 0)
				length = 1;
		}
		else if(length <= 1)
			length = 2;

		exerciseData.Difficulty 	= difficulty;
		exerciseData.LengthInMinutes = length;
		exerciseData.MovementCount 	= moves;

		if( PlanChanged != null )
			PlanChanged();

		// The changelog week is 1-based. This method does not save; callers commit.
		if( HasPlanStarted( ) )
			ReportChange( DateTime.Now, PlannerChangeData.ChangelogTopic.PERSONALPLAN_REPORT_CHANGELOG_ADD, PlannerChangeData.ChangelogWording.PERSONALPLAN_REPORT_CHANGELOG_ADD_EXERCISE, group, week + 1, null );
			
			
		return exerciseData;
	}

	public void RemoveExercise(int week, int exerciseID )
	{
		if( HasPlanStarted( ) )
		{
			// Logged before removal, because the group is read from the entry about to be deleted.
			PlannerExerciseData exercise = m_PlannerState.GetWeekData(week).GetExercise(exerciseID);
			ReportChange( DateTime.Now, PlannerChangeData.ChangelogTopic.PERSONALPLAN_REPORT_CHANGELOG_DELETE, PlannerChangeData.ChangelogWording.PERSONALPLAN_REPORT_CHANGELOG_DELETE_EXERCISE, exercise.ExerciseGroup, week + 1, null );
		}
		m_PlannerState.GetWeekData(week).RemoveExercise(exerciseID);
		CommitSave();

		if( PlanChanged != null )
			PlanChanged();
	}

	// Returns the total number of exercises completed, includes skipped exercises
	public int GetTotalNumberOfCompletedExercises(bool countSkipped )
	{
		return m_PlannerState.GetTotalCompletedExercises( countSkipped );
	}

	// Returns the total number of exercises completed in the currentWeek, includes skipped exercises
	public int GetNumberOfCompletedExercises(bool countSkipped)
	{
		// countSkipped decides whether skipped exercises count as completed.
		return m_PlannerState.GetTotalCompletedExercises(GetCurrentWeekID( ), countSkipped);;
	}

	public int PreviousWeekUnfinishedExercises( )
	{
		// Week 0 and an unstarted plan (-1) have no previous week.
		if(GetCurrentWeekID( ) <= 0)
			return 0;

		PlannerExerciseWeekData prevWeek = m_PlannerState.GetWeekData( GetCurrentWeekID() - 1 );
		return prevWeek.GetUnfinishedExercisesCount( );
	}

	// get the total amount of exercises in this plan
	public int GetTotalExercises( )
	{
		return m_PlannerState.GetTotalExercises();
	}

	// get the amount of exercises in the current week
	public int GetCurrentWeekExercises( )
	{
		return m_PlannerState.GetTotalExercises(GetCurrentWeekID());
	}


	public List<PlannerExerciseData> GetExercises( int week )
	{
		return m_PlannerState.GetWeekData(week).GetPlannedExercises();
	}

	public PlannerExerciseData GetExercise( int week, int exerciseID )
	{
		return m_PlannerState.GetWeekData(week).GetExercise(exerciseID);
	}

	public bool IsWeekCompleted( int week )
	{
		bool isCompleted = m_PlannerState.GetWeekData(week).IsCompleted();
		if( !isCompleted )
		{
			// MaxValue marks an unscheduled plan; AddDays on it would also throw.
			if(m_PlannerState.StartDate != DateTime.MaxValue)
			{
				// Example: week 1 ends 14 days after the start. Once less than a full day remains,
				// diff.Days is 0, so the week already counts as completed during its last day.
				DateTime weekEnd = m_PlannerState.StartDate.AddDays(7 * (week + 1));
				TimeSpan diff = weekEnd.Subtract(DateTime.Now);
				if(diff.Days <= 0)
					return true;
			}

		}
		return isCompleted;
	}

	public int GetDailyPlayTime( int week, int day )
	{
		// Fractions of a second are truncated.
		return (int)m_PlannerState.GetDailyPlayTime( week, day ).TotalSeconds;
	}

	// Returns the latest started plan that has at least one completed exercise
	public PlannerState GetAvailablePlanData()
	{
		// Scans from the end, so the last matching entry in the profile's list wins. Skipped
		// exercises count toward "completed".
		List<PlannerState> plannerStates = SaveGameManager.Instance.ActiveSaveProfile.GetPlannerStates();
		// go through plans
		for(int i=plannerStates.Count-1; i>=0; i--)
		{
			// only when plan has started and an exercise has been completed
			if(plannerStates[i].HasPlanStarted() && plannerStates[i].GetTotalCompletedExercises(true) > 0)
				return plannerStates[i];
		}
		return null;
	}

	public TimeSpan GetTotalExerciseTime()
	{
		return m_PlannerState.GetTotalPlayTime();
	}
	
	public TimeSpan GetAverageExerciseTimePerDay()
	{
		return m_PlannerState.GetAverageTotalPlayTime();
	}
	
	public TimeSpan GetWeeklyExerciseTime( int weekID )
	{
		return m_PlannerState.GetWeeklyPlayTime(weekID);
	}
	
	public TimeSpan GetWeeklyAverageExerciseTimePerDay( int weekID )
	{
		return m_PlannerState.GetWeeklyAverageTotalPlayTime(weekID);
	}
	
	public TimeSpan GetWeeklyAverageExerciseTime( int weekID )
	{
		return m_PlannerState.GetWeeklyAverageExerciseTime( weekID );
	}

	public void ReportChange( DateTime date, PlannerChangeData.ChangelogTopic topic, PlannerChangeData.ChangelogWording wording, ExerciseManager.ExerciseGroup exercise, int week, List<int> additionalData )
	{
		// Negative weeks are ignored, and PlanChanged is still raised when nothing is logged
		// because the plan has not started.
		if( week < 0 )
			return;
		
		PlannerChangelogData log = m_PlannerState.GetChangeLogData();		
		if( HasPlanStarted( ) )
			log.AddChange( date, topic, wording, exercise, week, additionalData );

		if( PlanChanged != null )
			PlanChanged();
	}
}
}
