/*
 * Tracks one personal exercise plan: an ordered list of weeks holding planned exercises, a start
 * date, an end date and a changelog. DateTime.MaxValue in the start date means the plan is
 * unscheduled, and in the end date that it is still running; most queries branch on these two
 * values. The current week comes from the days elapsed since the start date, clamped to the last
 * week. Recording an exercise can close the plan through SetPlanDoneIfRequired. Edits to the week
 * list are logged only once the plan has started.
 */
namespace ValedoHome
{

using System;
using System.Collections.Generic;

[SerializeAll()]
public class PlannerState
{
    #region members
    /// <summary>
    /// Stays DateTime.MaxValue until the plan is scheduled; HasPlanBeenScheduled and HasPlanStarted
    /// compare against it.
    /// </summary>
    private DateTime m_StartDate;
    /// <summary>
    /// DateTime.MaxValue while the plan runs; SetPlanDone overwrites it with the moment of closing,
    /// and IsPlanDone tests that.
    /// </summary>
    private DateTime m_EndDate;
    private List<PlannerExerciseWeekData> m_ExerciseWeekData;
    /// <summary>
    /// Gets an entry for each week or exercise change made after the start, and one when the plan
    /// is stopped.
    /// </summary>
    private PlannerChangelogData m_ChangelogData;
    /// <summary>
    /// Only StopPlan sets this, so it separates a plan ended by hand from one closed by
    /// SetPlanDoneIfRequired; ClearAll does not reset it.
    /// </summary>
    private bool m_WasStopped = false;
    #endregion


    /// <summary>
    /// A new plan is unscheduled and open and starts with one empty week. That week is not logged,
    /// because HasPlanStarted is false while the start date is DateTime.MaxValue.
    /// </summary>
    public PlannerState()
    {
        m_StartDate = DateTime.MaxValue;
        m_EndDate = DateTime.MaxValue;
        m_ExerciseWeekData = new List<PlannerExerciseWeekData>();
        m_ChangelogData = new PlannerChangelogData();
        AddExerciseWeek();
    }

    // This function makes a new plannerstate which is a copy of the given one
    public PlannerState(PlannerState other)
    {
        // Only make a copy of the exercise information
        m_StartDate = DateTime.MaxValue;
        m_EndDate = DateTime.MaxValue;
        m_ExerciseWeekData = new List<PlannerExerciseWeekData>();
        m_ChangelogData = new PlannerChangelogData();
        // Each week is rebuilt through the PlannerExerciseWeekData copy constructor. No extra
        // empty week is added here, so the copy has exactly as many weeks as the source, while
        // dates, changelog and stopped flag start fresh.
        List<PlannerExerciseWeekData> list = other.GetData();
        for (int i = 0; i < list.Count; ++i)
        {
            PlannerExerciseWeekData week = new PlannerExerciseWeekData(list[i]);
            m_ExerciseWeekData.Add(week);
        }
    }
    #region accessors
    public DateTime StartDate
    {
        get { return m_StartDate; }
        // Assigning a real date here schedules the plan; until then week and day calculations
        // treat it as not started.
        set { m_StartDate = value;  }
    }
    public DateTime EndDate
    {
        get { return m_EndDate; }
        set { m_EndDate = value; }
    }
    #endregion

    #region exercise
    public PlannerExerciseData GetNextExercise()
    {
        // The week comes from today's date; see GetCurrentWeekID.
        return GetNextExercise(GetCurrentWeekID());
    }
    public PlannerExerciseData GetNextExercise(int week)
    {
        // An index outside the list yields null instead of throwing.
        if (week < 0 || week >= m_ExerciseWeekData.Count) { return null; }
        return m_ExerciseWeekData[week].GetNextExercise();
    }
    public bool IsNextExercise(ExerciseManager.VillageExerciseGroup villageExerciseGroup, ExerciseManager.ExerciseGroup exerciseGroup, ExerciseManager.ExerciseMode exerciseMode, int difficulty, int lengthInMinutes, int movementCount)
    {
        UnityEngine.Debug.Log("Current week: " + GetCurrentWeekID());
        // Unlike GetNextExercise, this indexes the week without a range check, so at least one
        // week must exist.
        return m_ExerciseWeekData[GetCurrentWeekID()].IsNextExercise(villageExerciseGroup, exerciseGroup, exerciseMode, difficulty, lengthInMinutes, movementCount);
    }
    public bool SetExerciseDone(ExerciseManager.VillageExerciseGroup villageExerciseGroup, ExerciseManager.ExerciseGroup exerciseGroup, ExerciseManager.ExerciseMode exerciseMode, int difficulty, int lengthInMinutes, int movementCount, int playTimeSeconds)
    {
        // The plan is only checked for closing when the week actually recorded the exercise.
        bool didSetExercise = m_ExerciseWeekData[GetCurrentWeekID()].SetExerciseDone(villageExerciseGroup, exerciseGroup, exerciseMode, difficulty, lengthInMinutes, movementCount, playTimeSeconds);
        if (didSetExercise)
        {
            SetPlanDoneIfRequired();
        }
        return didSetExercise;
    }

    public int GetNextExerciseID()
    {
        return GetNextExerciseID(GetCurrentWeekID());
    }
    public int GetNextExerciseID(int week)
    {
        // Out-of-range weeks give 0, as GetNextExercise gives null for the same case.
        if (week < 0 || week >= m_ExerciseWeekData.Count) { return 0; }
        return m_ExerciseWeekData[week].GetNextExerciseID();
    }

    public PlannerExerciseWeekData GetCurrentWeekData()
    {
        return GetWeekData(GetCurrentWeekID());
    }

    public PlannerExerciseWeekData GetWeekData(int week)
    {
        // An out-of-range week yields a fresh empty week that is not in the list, so changes made
        // to it are not kept.
        if (week < 0 || week >= m_ExerciseWeekData.Count) { return new PlannerExerciseWeekData(); }
        return m_ExerciseWeekData[week];
    }

    public int GetTotalWeeks()
    {
        return m_ExerciseWeekData.Count;
    }

    public List<PlannerExerciseWeekData> GetData()
    {
        // Returns the stored list itself, so adding or removing weeks through it changes this plan
        // directly.
        return m_ExerciseWeekData;
    }

    public PlannerChangelogData GetChangeLogData()
    {
        return m_ChangelogData;
    }

    /// <summary>
    /// With countSkipped true, skipped exercises count as completed, as progress treats them; false
    /// counts only exercises actually done.
    /// </summary>
    public int GetTotalCompletedExercises(bool countSkipped)
    {
        int completedCount = 0;
        foreach (PlannerExerciseWeekData week in m_ExerciseWeekData)
        {
            foreach (PlannerExerciseData exercise in week.GetPlannedExercises())
            {
                // Count skip as well
                if (countSkipped)
                {
                    if (exercise.IsDone || exercise.IsSkipped)
                    {
                        completedCount++;
                    }
                }
                else
                {
                    if (exercise.IsDone)
                    {
                        completedCount++;
                    }
                }
            }
        }

        return completedCount;
    }

    public int GetTotalCompletedExercises(int week, bool countSkipped)
    {
        int completedCount = 0;
        // Same counting as the plan-wide overload but for one week; the index is not
        // range-checked.
        foreach (PlannerExerciseData exercise in m_ExerciseWeekData[week].GetPlannedExercises())
        {
            // Count skip as well
            if (countSkipped)
            {
                if (exercise.IsDone || exercise.IsSkipped)
                {
                    completedCount++;
                }
            }
            else
            {
                if (exercise.IsDone)
                {
                    completedCount++;
                }
            }
        }

        return completedCount;
    }

    public int GetTotalExercises()
    {
        int count = 0;
        for (int i = 0; i < m_ExerciseWeekData.Count; ++i)
        {
            count += m_ExerciseWeekData[i].GetPlannedExercises().Count;
        }
        return count;
    }

    public int GetTotalExercises(int week)
    {
        return m_ExerciseWeekData[week].GetPlannedExercises().Count;
    }

    /// <summary>
    /// Progress is weighted by effort: each exercise weighs its length in minutes plus one minute
    /// per whole five movements, and done or skipped exercises add their weight to the done total.
    /// For example 10 minutes with 12 movements weighs 10 + (int)2.4 = 12. The result lies in 0..1
    /// and is exactly 1.0 when every exercise is done or skipped, since both totals are then equal
    /// integers.
    /// </summary>
    public float GetOverallProgress()
    {
        int totalMinutesCount = 0;
        int totalMinutesDone = 0;
        foreach (PlannerExerciseWeekData week in m_ExerciseWeekData)
        {
            foreach (PlannerExerciseData exercise in week.GetPlannedExercises())
            {
                if (exercise.IsDone || exercise.IsSkipped)
                {
                    totalMinutesDone += exercise.LengthInMinutes;
                    totalMinutesDone += (int)(exercise.MovementCount / 5.0f); // Each 5 movements is a minute extra
                }

                totalMinutesCount += exercise.LengthInMinutes;
                totalMinutesCount += (int)(exercise.MovementCount / 5.0f); // Each 5 movements is a minute extra
            }
        }

        // A plan with no exercises, or only zero-weight ones, reports 0 instead of dividing by
        // zero.
        if (totalMinutesCount == 0)
        {
            return 0.0f;
        }


        return (float)totalMinutesDone / (float)totalMinutesCount;
    }
    #endregion

    #region time
    /// <summary>
    /// Only done exercises count; skipped ones add nothing. Match exercises add the seconds
    /// recorded when played, all other groups their planned length in seconds.
    /// </summary>
    public TimeSpan GetTotalPlayTime()
    {
        int totalPlaySeconds = 0;
        foreach (PlannerExerciseWeekData week in m_ExerciseWeekData)
        {
            foreach (PlannerExerciseData exercise in week.GetPlannedExercises())
            {
                if (exercise.IsDone)
                {
                    // Adjust for match exercises
                    if (exercise.ExerciseGroup == ExerciseManager.ExerciseGroup.SpecialMatch)
                    {
                        totalPlaySeconds += exercise.PlayTimeSeconds;
                    }
                    else
                    {
                        // Normal exercises predicted calculated length in minutes => seconds
                        totalPlaySeconds += exercise.LengthInMinutes * 60;
                    }
                }
            }
        }

        return TimeSpan.FromSeconds(totalPlaySeconds);
    }
    public TimeSpan GetAverageTotalPlayTime()
    {
        var totalPlayTimeSpan = GetTotalPlayTime();
        int totalPlaySeconds = (int)totalPlayTimeSpan.TotalSeconds;

        // Days are counted inclusively, so on the start day the divisor is 1. For an unscheduled
        // plan the start is DateTime.MaxValue, the elapsed days are hugely negative and the zero
        // branch is taken.
        var timeSinceStart = DateTime.Now.Subtract(m_StartDate);
        int totalDays = timeSinceStart.Days + 1;
        if (totalDays <= 0)
        {
            return TimeSpan.FromSeconds(0.0);
        }

        // The integer division happens before the float conversion, so the average is in whole
        // seconds: 3700 seconds over 3 days gives 1233.
        float averagePlaySeconds = totalPlaySeconds / totalDays;
        return TimeSpan.FromSeconds(averagePlaySeconds);
    }
    public TimeSpan GetAverageExerciseTime()
    {
        int totalPlaySeconds = (int)GetTotalPlayTime().TotalSeconds;
        // Only exercises actually done are counted, to match GetTotalPlayTime, which ignores
        // skipped ones.
        int totalExerciseCount = GetTotalCompletedExercises(false);

        if (totalExerciseCount <= 0)
        {
            return TimeSpan.FromSeconds(0.0);
        }


        float averageExerciseSeconds = totalPlaySeconds / totalExerciseCount;
        return TimeSpan.FromSeconds(averageExerciseSeconds);
    }

    /// <summary>
    /// Same rules as GetTotalPlayTime, limited to one week; weekID is not range-checked.
    /// </summary>
    public TimeSpan GetWeeklyPlayTime(int weekID)
    {
        int totalPlaySeconds = 0;
        foreach (PlannerExerciseData exercise in m_ExerciseWeekData[weekID].GetPlannedExercises())
        {
            if (exercise.IsDone)
            {
                // Adjust for match exercises
                if (exercise.ExerciseGroup == ExerciseManager.ExerciseGroup.SpecialMatch)
                {
                    totalPlaySeconds += exercise.PlayTimeSeconds;
                }
                else
                {
                    // Normal exercises predicted calculated length in minutes => seconds
                    totalPlaySeconds += exercise.LengthInMinutes * 60;
                }
            }
        }

        return TimeSpan.FromSeconds(totalPlaySeconds);
    }
    /// <summary>
    /// Unlike GetWeeklyPlayTime, match exercises here count at their planned length, not their
    /// recorded play time.
    /// </summary>
    public TimeSpan GetWeeklyPlayTimeWithMoveMatchPrediction(int weekID)
    {
        int totalPlaySeconds = 0;
        foreach (PlannerExerciseData exercise in m_ExerciseWeekData[weekID].GetPlannedExercises())
        {
            if (exercise.IsDone)
            {
                // Normal exercises predicted calculated length in minutes => seconds
                totalPlaySeconds += exercise.LengthInMinutes * 60;
            }
        }

        return TimeSpan.FromSeconds(totalPlaySeconds);
    }
    public TimeSpan GetWeeklyAverageTotalPlayTime(int weekID)
    {
        var totalPlayTimeSpan = GetWeeklyPlayTime(weekID);
        int totalPlaySeconds = (int)totalPlayTimeSpan.TotalSeconds;

        var timeSinceStart = DateTime.Now.Subtract(m_StartDate);
        // Days run from the start of the requested week up to today and are not capped at seven.
        // For example 10 elapsed days and weekID 1 give 10 + 1 - 7 = 4 days; a week not yet
        // reached gives zero or less and returns zero.
        int totalDays = timeSinceStart.Days + 1;
        totalDays -= weekID * 7;
        if (totalDays <= 0)
        {
            return TimeSpan.FromSeconds(0.0);
        }

        float averagePlaySeconds = totalPlaySeconds / totalDays;
        return TimeSpan.FromSeconds(averagePlaySeconds);
    }
    public TimeSpan GetWeeklyAverageExerciseTime(int weekID)
    {
        int totalPlaySeconds = (int)GetWeeklyPlayTime(weekID).TotalSeconds;
        int totalExerciseCount = GetTotalCompletedExercises(weekID, false);

        if (totalExerciseCount <= 0)
        {
            return TimeSpan.FromSeconds(0.0);
        }


        float averageExerciseSeconds = totalPlaySeconds / totalExerciseCount;
        return TimeSpan.FromSeconds(averageExerciseSeconds);
    }

    /// <summary>
    /// Retrieves the amount of time played for a given day for a given week
    /// </summary>
    /// <param name="week">index for week list</param>
    /// <param name="day">index for day starting from monday trough sunday (0 - 6)</param>
    /// <returns>the timespan that was played that day, zero timespan if nothing was played</returns>
    public TimeSpan GetDailyPlayTime(int week, int day)
    {
        int totalPlaySeconds = 0;
        // Without a start date there is no week start to measure completion dates from.
        if (!HasPlanBeenScheduled())
        {
            return TimeSpan.FromSeconds(0.0);
        }
        // Day 0 is the start date shifted by whole weeks, so it falls on the start date's weekday.
        DateTime startOfWeek = m_StartDate.AddDays(7 * week);
        foreach (PlannerExerciseData exercise in m_ExerciseWeekData[week].GetPlannedExercises())
        {
            // TimeSpan.Days drops partial days, so a completion 0 to 24 hours after the week
            // start, measured from the start date's time of day, counts as day 0, one 24 to 48
            // hours after as day 1.
            if (exercise.IsDone && exercise.CompleteDate.Subtract(startOfWeek).Days == day)
            {
                // Adjust for match exercises
                if (exercise.ExerciseGroup == ExerciseManager.ExerciseGroup.SpecialMatch)
                {
                    totalPlaySeconds += exercise.PlayTimeSeconds;
                }
                else
                {
                    // Normal exercises predicted calculated length in minutes => seconds
                    totalPlaySeconds += exercise.LengthInMinutes * 60;
                }
            }
        }

        return TimeSpan.FromSeconds(totalPlaySeconds);
    }

    #endregion

    /// <summary>
    /// Returns 0 before the start day and for an unscheduled plan. Otherwise the week is whole
    /// elapsed days divided by 7, clamped to the last week: 15 days give week 2, or week 1 if the
    /// plan has two weeks. With no weeks the clamp yields -1.
    /// </summary>
    public int GetCurrentWeekID()
    {
        if (!HasPlanStarted())
        {
            return 0;
        }

        var timeSinceStart = DateTime.Now.Subtract(m_StartDate);
        int weekID = timeSinceStart.Days / 7;
        // To avoid out of bounds
        if (weekID >= GetTotalWeeks())
        {
            weekID = GetTotalWeeks() - 1;
        }

        return weekID;
    }

    public int GetNumberOfWeeks()
    {
        return m_ExerciseWeekData.Count;
    }

    public int GetDaysLeft()
    {
        int weeksInPlan = GetData().Count;
        DateTime endDate = m_StartDate;
        // The last plan day is start + 7 × weeks − 1 days, so a two-week plan starting on a Monday
        // ends on the second Sunday.
        endDate = endDate.AddDays(weeksInPlan * 7 - 1);

        var now = DateTime.Now;
        // now is moved to the end date's hour with minutes, seconds and milliseconds cleared, then
        // 1 ms earlier, so the difference is whole days plus the end time's minutes and 1 ms. On
        // the last plan day the result is 0, on the day before it 1.
        now = now.AddHours(endDate.Hour - now.Hour);
        now = now.AddMinutes(-now.Minute);
        now = now.AddSeconds(-now.Second);
        now = now.AddMilliseconds(-now.Millisecond - 1);

        var daysLeft = endDate.Subtract(now);
        return daysLeft.Days;
    }

    public int GetMinutesLeftInCurrentWeek()
    {
        // A finished or unscheduled plan has nothing left to do this week.
        if (IsPlanDone() || !HasPlanBeenScheduled())
        {
            return 0;
        }

        PlannerExerciseWeekData week = GetCurrentWeekData();
        List<PlannerExerciseData> exercises = week.GetUnfinishedExercises();
        int minutesLeft = 0;
        for (int i = 0; i < exercises.Count; ++i)
        {
            // Only planned lengths are summed; the movement bonus used by GetOverallProgress is
            // not added.
            minutesLeft += exercises[i].LengthInMinutes;
        }
        return minutesLeft;
    }
    public int GetTotalMinutesInCurrentWeek()
    {
        if (IsPlanDone() || !HasPlanBeenScheduled())
        {
            return 0;
        }

        PlannerExerciseWeekData week = GetCurrentWeekData();
        List<PlannerExerciseData> exercises = week.GetPlannedExercises();
        int minutes = 0;
        for (int i = 0; i < exercises.Count; ++i)
        {
            minutes += exercises[i].LengthInMinutes;
        }
        return minutes;
    }

    public bool HasPlanBeenScheduled()
    {
        return m_StartDate != DateTime.MaxValue;
    }

    public bool HasPlanStarted()
    {
        var now = DateTime.Now;
        // Same adjustment as in GetDaysLeft but against the start date's hour, so the result turns
        // true on the start's calendar day whatever its time. A start tomorrow at 09:00 leaves a
        // difference of one day and 1 ms, so false until midnight; a start of DateTime.MaxValue is
        // always false.
        now = now.AddHours(m_StartDate.Hour - now.Hour);
        now = now.AddMinutes(-now.Minute);
        now = now.AddSeconds(-now.Second);
        now = now.AddMilliseconds(-now.Millisecond - 1);

        var diff = StartDate.Subtract(now);
        return diff.Days <= 0;
    }

    public bool IsPlanDone()
    {
        return m_EndDate != DateTime.MaxValue;
    }

    public bool WasPlanStopped()
    {
        return m_WasStopped;
    }

    public void SetPlanDoneIfRequired()
    {
        // Plans without exercises or without a start date are never closed automatically.
        if (GetTotalExercises() == 0) { return; }
        if (m_StartDate == DateTime.MaxValue) { return; }
        // The plan closes once GetDaysLeft turns negative, or once progress is exactly 1.0, which
        // needs every exercise done or skipped.
        if (GetDaysLeft() < 0) { SetPlanDone(); }
        if (GetOverallProgress() == 1.0f) { SetPlanDone(); }

    }

    public void StopPlan()
    {
        // The stop is logged before closing, and the flag lets callers tell a manual stop from a
        // completed plan.
        m_ChangelogData.AddChange(DateTime.Now, PlannerChangeData.ChangelogTopic.PERSONALPLAN_REPORT_CHANGELOG_STOP, PlannerChangeData.ChangelogWording.PERSONALPLAN_REPORT_CHANGELOG_STOP_PLAN, ExerciseManager.ExerciseGroup.FlexionCombined, 0, null);
        m_WasStopped = true;
        SetPlanDone();
    }

    private void SetPlanDone()
    {
        // Stamping the end date is what makes IsPlanDone true.
        m_EndDate = DateTime.Now;
        foreach (PlannerExerciseWeekData week in m_ExerciseWeekData)
        {
            week.SkipUnfinishedExercises();
        }
    }

    // Data modifications
    public PlannerExerciseWeekData AddExerciseWeek()
    {
        // The new week goes to the end of the list; the logged value is the new week count, which
        // is the 1-based number of the added week.
        m_ExerciseWeekData.Add(new PlannerExerciseWeekData());
        
        // Only log if plan has already started
        if (HasPlanStarted())
        {
            m_ChangelogData.AddChange(DateTime.Now, PlannerChangeData.ChangelogTopic.PERSONALPLAN_REPORT_CHANGELOG_ADD, PlannerChangeData.ChangelogWording.PERSONALPLAN_REPORT_CHANGELOG_ADD_WEEK, ExerciseManager.ExerciseGroup.FlexionCombined, GetNumberOfWeeks(), null);
        }
        return m_ExerciseWeekData[m_ExerciseWeekData.Count - 1];
    }

    public PlannerExerciseWeekData DuplicateExerciseWeek(int weekID)
    {
        // The copy is built from the week before its unfinished exercises are skipped. That week
        // and every earlier one then have their unfinished exercises skipped.
        var week = new PlannerExerciseWeekData(m_ExerciseWeekData[weekID]);
        for (int i = 0; i <= weekID; ++i)
        {
            m_ExerciseWeekData[i].SkipUnfinishedExercises();
        }

        // Only log if plan has already started
        if (HasPlanStarted())
        {
            // The changelog records the 1-based number of the duplicated week.
            m_ChangelogData.AddChange(DateTime.Now, PlannerChangeData.ChangelogTopic.PERSONALPLAN_REPORT_CHANGELOG_RESCHEDULE, PlannerChangeData.ChangelogWording.PERSONALPLAN_REPORT_CHANGELOG_RESCHEDULE_WEEK, ExerciseManager.ExerciseGroup.FlexionCombined, weekID + 1, null);
        }

        // If the last week is duplicated the copy is appended and returned. Otherwise it is
        // inserted right after its source, so weekID 1 of three weeks puts it at index 2, and the
        // method returns the source week at weekID, not the copy.
        if (weekID >= m_ExerciseWeekData.Count - 1)
        {
            
            m_ExerciseWeekData.Add(week);
            return m_ExerciseWeekData[m_ExerciseWeekData.Count - 1];
        }

        m_ExerciseWeekData.Insert(weekID + 1, week);
        return m_ExerciseWeekData[weekID];
    }

    // Moves unfinished exercises into next week
    public void MoveUnfinishedExercises(int weekID)
    {
        int totalWeeks = GetNumberOfWeeks();
        // The last week has no following week to take its exercises, so nothing is moved or
        // skipped.
        if (weekID + 1 >= totalWeeks)
        {
            return;
        }

        PlannerExerciseWeekData currentWeek = m_ExerciseWeekData[weekID];
        PlannerExerciseWeekData nextWeek = m_ExerciseWeekData[weekID + 1];
        // The unfinished list is taken before RemoveUnfinishedExercises runs, so it still holds
        // the exercises to carry over.
        var unfinishedExercises = currentWeek.GetUnfinishedExercises();
        foreach (PlannerExerciseData exercise in unfinishedExercises)
        {
            nextWeek.AddExercise(exercise, true);
            // Only log if plan has already started
            if (HasPlanStarted()) 
            {
                // weekID + 2 is the 1-based number of the receiving week.
                m_ChangelogData.AddChange(DateTime.Now, PlannerChangeData.ChangelogTopic.PERSONALPLAN_REPORT_CHANGELOG_RESCHEDULE, PlannerChangeData.ChangelogWording.PERSONALPLAN_REPORT_CHANGELOG_RESCHEDULE_EXRECISE, exercise.ExerciseGroup, weekID + 2, null);
            }
        }

        currentWeek.RemoveUnfinishedExercises();

        // After the removal, this skips whatever unfinished exercises remain in this week and all
        // earlier ones.
        for (int i = 0; i <= weekID; ++i)
        {
            m_ExerciseWeekData[i].SkipUnfinishedExercises();
        }
    }

    public void RemoveExerciseWeek(int week)
    {
        if (week < 0 || week >= m_ExerciseWeekData.Count) { return; }

        // Later weeks move down one index, so the week GetCurrentWeekID points at for today may
        // now be a different one.
        m_ExerciseWeekData.RemoveAt(week);

        // Only log if plan has already started
        if (HasPlanStarted())
        {
            // Logs the 1-based number of the removed week.
            m_ChangelogData.AddChange(DateTime.Now, PlannerChangeData.ChangelogTopic.PERSONALPLAN_REPORT_CHANGELOG_DELETE, PlannerChangeData.ChangelogWording.PERSONALPLAN_REPORT_CHANGELOG_DELETE_WEEK, ExerciseManager.ExerciseGroup.FlexionCombined, week + 1, null);
        }
    }

    public void ClearAll()
    {
        // Both dates go back to their sentinels, then every week is cleared and the list emptied,
        // leaving zero weeks. Methods that index the current week need AddExerciseWeek first.
        m_StartDate = DateTime.MaxValue;
        m_EndDate = DateTime.MaxValue;
        foreach (PlannerExerciseWeekData exerciseWeek in m_ExerciseWeekData)
        {
            exerciseWeek.ClearAll();
        }
        m_ExerciseWeekData.Clear();
        m_ChangelogData.Reset();
    }
}
}
