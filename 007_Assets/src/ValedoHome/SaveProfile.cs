/*
 * Gathers every part of one player's saved state in one object and keeps a history of personal
 * plans. The last entry in the planner list is the current plan: GetCurrentPlannerState returns it
 * and creates one if the list is empty, and both add methods append, so the new plan becomes
 * current.
 */
namespace ValedoHome
{
using UnityEngine;
using System.Collections.Generic;

[SerializeAll()]
public class SaveProfile
{
    public SaveProfileBasicInfo m_basicInfo = new SaveProfileBasicInfo();
    public SaveProfileSettings m_settings = new SaveProfileSettings();
    public SaveProfileROMInfo m_romInfo = new SaveProfileROMInfo();
    public SaveProfileExercises m_exercises = new SaveProfileExercises();
    public List<SaveSession> m_sessions = new List<SaveSession>();
    public AchievementState m_achievementInfo = new AchievementState();
    public PersistentStretchState m_stretchInfo = new PersistentStretchState();
    public ArbitraryData m_data = new ArbitraryData();
    public GoalHistory m_goalHistory = new GoalHistory();
    public MessageHistory m_messageHistory = new MessageHistory();
    public RewardState m_unlockedRewards = new RewardState();

    private List<PlannerState> m_plannerState = new List<PlannerState>();

    public SaveProfile()
    {
        InitialiseOrUpgrade();
        if (m_plannerState.Count == 0)
        {
            AddPlannerState();
        }
    }

    /// <summary>
    /// Unlike the default constructor this creates no plan; GetCurrentPlannerState adds one on
    /// first use.
    /// </summary>
    public SaveProfile(SaveProfileBasicInfo basicInfo)
    {
        InitialiseOrUpgrade();
        m_basicInfo = basicInfo;
    }

    public void InitialiseOrUpgrade()
    {
        m_stretchInfo.InitialiseOrUpgrade();
    }

    public PlannerState GetCurrentPlannerState()
    {
        if (m_plannerState.Count == 0) { AddPlannerState(); }
        return m_plannerState[m_plannerState.Count-1];
    }

    public List<PlannerState> GetPlannerStates()
    {
        return m_plannerState;

    }

    public PlannerState AddPlannerState()
    {
        PlannerState newPlannerState = new PlannerState();
        m_plannerState.Add(newPlannerState);
        return newPlannerState;
    }

    public PlannerState AddPlannerStateCopy()
    {
        // The copy keeps the current plan's weeks but is unscheduled with an empty changelog, and
        // it becomes the new current plan.
        PlannerState newPlannerState = new PlannerState(GetCurrentPlannerState());
        m_plannerState.Add(newPlannerState);
        return newPlannerState;
    }
}
}
