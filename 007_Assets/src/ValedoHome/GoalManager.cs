/*
 * Tracks one exercise goal stored in the active save profile: a minimum session length, a number
 * of sessions of that length, and a period in weeks in which to reach them. RefreshGoalStatus does
 * most of the work. It reads the stored goal keys and, while the goal is open, recounts qualifying
 * sessions from the profile's session history. It then decides success or failure, writes progress
 * back, and pushes fills, labels and a state icon to the UI. It runs on Start, on re-enable, on
 * resume and once a minute from Update unless menus are open. OpenGoalScreen fills the setting
 * menus from saved indices, the menu handlers change only in-memory indices,
 * StartGoalWithCurrentSettings saves them as a new goal, and a goal resolved during a refresh
 * starts a short countdown before Update runs a feedback action list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/UI/Frontend/Exercises/GoalManager")]
    public class GoalManager : MonoBehaviour
    {
        private const int SessionsUntilGoalShouldBeIntroduced = 2;   // how many sessions a user must complete before we introduce the goals
        /// <summary>
        /// Compared against whole elapsed days with &gt;, so at least 8 full days must pass since
        /// the last reminder.
        /// </summary>
        private const int DaysUntilGoalReminder = 7;                 // how many days between goal reminders

        /// <summary>
        /// Session-length choices run 5, 10, ... 55 minutes, 11 entries; a stored index maps back
        /// as MIN + index * STEP, so the default of 20 is index (20 - 5) / 5 = 3.
        /// </summary>
        private const int     OPTION_SESSIONTIME_MIN     = 5;    const int     OPTION_SESSIONTIME_DEFAULT     = 20;    const int     OPTION_SESSIONTIME_STEP   = 5;   const int     OPTION_SESSIONTIME_MAX     = 55;
        /// <summary>
        /// Session-count choices are 1 to 21, 21 entries; the default 3 is index (3 - 1) / 1 = 2.
        /// </summary>
        private const int     OPTION_SESSIONCOUNT_MIN    = 1;    const int     OPTION_SESSIONCOUNT_DEFAULT    = 3;     const int     OPTION_SESSIONCOUNT_STEP  = 1;   const int     OPTION_SESSIONCOUNT_MAX    = 21;
        /// <summary>
        /// With a step of 3 the duration range yields only 1 and 4 weeks, so indices 0 and 1 are
        /// the only ones the menu offers; the default 1 is index 0.
        /// </summary>
        private const int     OPTION_DURATION_MIN        = 1;    const int     OPTION_DURATION_DEFAULT        = 1;     const int     OPTION_DURATION_STEP      = 3;   const int     OPTION_DURATION_MAX        = 4;
        /// <summary>
        /// Seconds between a goal resolving during a refresh and Update running the complete or
        /// failed feedback actions.
        /// </summary>
        private const float   FEEDBACK_DELAY_SECONDS     = 2;
        
        /// <summary>
        /// Action lists run by OpenGoalScreen, one per goal state; the two feedback lists are run
        /// by Update once the delay ends.
        /// </summary>
        public GameObject          m_actionsNoGoal;
        public GameObject          m_actionsActive;
        public GameObject          m_actionsFailed;
        public GameObject          m_actionsSuccess;
        public GameObject          m_actionsFeedbackComplete;
        public GameObject          m_actionsFeedbackFailed;

        /// <summary>
        /// Sprite names and tints for the state icon, picked per GoalState in RefreshGoalStatus and
        /// drawn from m_feedbackAtlas.
        /// </summary>
        public string              m_feedbackSpriteNoGoal           = string.Empty;
        public string              m_feedbackSpriteActive           = string.Empty;
        public string              m_feedbackSpriteFailed           = string.Empty;
        public string              m_feedbackSpriteComplete         = string.Empty;
        public UISprite            m_feedbackIcon;
        public Color               m_feedbackColourNoGoal           = Color.black;
        public Color               m_feedbackColourActive           = Color.blue;
        public Color               m_feedbackColourFailed           = Color.red;
        public Color               m_feedbackColourComplete         = Color.green;
        public UIAtlas             m_feedbackAtlas;

        /// <summary>
        /// Choice menus for the three settings; their value is an index into the choices
        /// OpenGoalScreen builds, not the minutes, count or weeks themselves.
        /// </summary>
        public NGUIChoice[]        m_settingsTime                   = new NGUIChoice[0];
        public NGUIChoice[]        m_settingsSessions               = new NGUIChoice[0];
        public NGUIChoice[]        m_settingsDuration               = new NGUIChoice[0];
        public UILabel[]           m_settingsDurationNice           = new UILabel[0];
        
        /// <summary>
        /// Status widgets written at the end of each refresh: fill sprites get fractions of the
        /// goal, value labels get localized progress text, and null entries are skipped.
        /// </summary>
        public UILabel[]           m_targetNice                     = new UILabel[0];
        public UISprite[]          m_statusSessionTimeFill          = new UISprite[0];
        public UISprite[]          m_statusSessionCountFill         = new UISprite[0];
        public UISprite[]          m_statusDurationFill             = new UISprite[0];
        public UILabel[]           m_statusTimeValue                = new UILabel[0];
        public UILabel[]           m_statusCountValue               = new UILabel[0];
        public UILabel[]           m_statusDurationValue            = new UILabel[0];

        /// <summary>
        /// Set in Start so that OnEnable and OnApplicationPause do not refresh before the first
        /// Start has run; OnEnable runs before Start on first activation.
        /// </summary>
        private bool               m_started                        = false;
        /// <summary>
        /// Result of the last refresh, read by OpenGoalScreen and by the delayed feedback in
        /// Update.
        /// </summary>
        private GoalState          m_state                          = GoalState.None; 
        /// <summary>
        /// Setting indices, reloaded from the profile on every refresh and screen open and changed
        /// by the menu handlers until a goal is started.
        /// </summary>
        private int                m_currentSettingIndex_SessionLength;
        private int                m_currentSettingIndex_SessionCount;
        private int                m_currentSettingIndex_Duration;
        /// <summary>
        /// Time.realtimeSinceStartup of the last refresh, used by Update to refresh again after 60
        /// seconds.
        /// </summary>
        private float              m_lastUpdateTimeRunning;
        private bool               m_menusOpen                      = false;
        /// <summary>
        /// Countdown to the feedback action list; zero means none is pending.
        /// </summary>
        private float              m_secondsRemainingTillFeedbackDisplay;

        protected virtual void Start()
        {
            m_started = true;
            RefreshGoalStatus();
        }

        protected virtual void OnEnable()
        {
            // Refreshes each time the object is re-enabled after its first Start.
            if (m_started)
                RefreshGoalStatus();
        }

        protected virtual void OnApplicationPause(bool pause)
        {
            // pause is false when the application resumes, so goal time that passed while
            // suspended is picked up at once.
            if (!pause && m_started)
                RefreshGoalStatus();
        }

        protected virtual void Update()
        {
            // While menus are open the whole update is skipped, so both the minute refresh and the
            // feedback countdown stop.
            if (m_menusOpen)
                return;

            // refresh (when not in a menu), if a minute has passed
            if (Time.realtimeSinceStartup >= m_lastUpdateTimeRunning + 60f)
                RefreshGoalStatus();

            // Counts down in frame time; on crossing zero it is clamped to 0 so the feedback fires
            // once, using the complete list for Success and the failed list for any other state.
            if (m_secondsRemainingTillFeedbackDisplay > 0)
            {
                m_secondsRemainingTillFeedbackDisplay -= Time.deltaTime;
                if (m_secondsRemainingTillFeedbackDisplay <= 0)
                {
                    m_secondsRemainingTillFeedbackDisplay = 0;
                    ActionListManager.Execute(m_state == GoalState.Success ? m_actionsFeedbackComplete : m_actionsFeedbackFailed, false, true);

                }
            }
        }

        /// <summary>
        /// Recomputes goal progress and state from the active profile and updates every status
        /// widget. Locals start at zero so that with no goal set all fills are empty and labels
        /// show zero values.
        /// </summary>
        private void RefreshGoalStatus()
        {
            SaveProfile saveProfile = SaveGameManager.Instance.ActiveSaveProfile;
            // Each key falls back to the index of its default option when the profile has no
            // stored value; loading here also overwrites any menu change not yet used to start a
            // goal.
            m_currentSettingIndex_SessionLength = saveProfile.m_data.GetValue("GoalManager_SettingIndex_Length", (OPTION_SESSIONTIME_DEFAULT - OPTION_SESSIONTIME_MIN) / OPTION_SESSIONTIME_STEP);
            m_currentSettingIndex_SessionCount  = saveProfile.m_data.GetValue("GoalManager_SettingIndex_Sessions", (OPTION_SESSIONCOUNT_DEFAULT - OPTION_SESSIONCOUNT_MIN) / OPTION_SESSIONCOUNT_STEP);
            m_currentSettingIndex_Duration      = saveProfile.m_data.GetValue("GoalManager_SettingIndex_Duration", (OPTION_DURATION_DEFAULT - OPTION_DURATION_MIN) / OPTION_DURATION_STEP);

            float   sessionTimeFill             = 0;
            float   sessionCountFill            = 0;
            float   durationFill                = 0;
            int     currentSessionLengthMinutes = 0;
            int     currentSessionCount         = 0;
            int     currentDurationDays         = 0;
            m_state = GoalState.None;
            // With no goal set the state stays None and every progress value stays zero.
            if (saveProfile.m_data.GetValue("GoalManager_IsSet", false))
            {
                m_state = GoalState.Active;

                // get variables
                DateTime    currentTime             = DateTime.Now;
                // Falls back to now when no start time is stored, so only games completed from
                // this moment would count.
                DateTime    startTime               = saveProfile.m_data.GetValue("GoalManager_StartTime", currentTime);
                bool        hasCompleted            = saveProfile.m_data.GetValue("GoalManager_HasCompleted", false);
                bool        hasFailed               = saveProfile.m_data.GetValue("GoalManager_HasFailed", false);
                // Goal values decoded from the indices, e.g. indices 3, 2 and 0 give 20 * 60 =
                // 1200 seconds, 3 sessions and 1 week.
                int         goalSessionSeconds      = GetSessionMinutesFromSettingIndex() * 60;
                int         goalSessionCount        = GetSessionCountFromSettingIndex();
                int         goalDurationWeeks       = GetDurationWeeksFromSettingIndex();

                // Stored progress is read first; it is what a completed goal displays, and it is
                // replaced below while the goal is still open.
                currentSessionCount         = saveProfile.m_data.GetValue("GoalManager_CompletedSessionCount", 0);
                sessionCountFill            = ((float)currentSessionCount / (float)goalSessionCount);
                currentSessionLengthMinutes = saveProfile.m_data.GetValue("GoalManager_CompletedSessionTime", 0);
                // Stored time is in minutes, so it is scaled to seconds before dividing by the
                // goal.
                sessionTimeFill             = Mathf.Clamp01(currentSessionLengthMinutes*60f / goalSessionSeconds);  
                durationFill                = saveProfile.m_data.GetValue("GoalManager_PercentageDuration", 0f);
                // Rebuilds elapsed days from the stored fraction, e.g. a saved fill of 1.5 with a
                // 1-week goal gives (int)(1.5 * 1 * 7) = 10 days.
                currentDurationDays         = (int)(durationFill * goalDurationWeeks * 7);

                // has goal been completed?
                if (hasCompleted)
                {
                    // A finished goal keeps its stored result and progress; nothing is recounted.
                    m_state = (hasFailed == false) ? GoalState.Success : GoalState.Failed;
                }
                else
                {
                    // count current sessionlength, completed sessions, and look at key times
                    int sessionTimeSeconds      = 0;
                    // Counts sessions in the profile history whose qualifying play reaches the
                    // goal length.
                    int sessionCountCompleted   = 0;
                    foreach (SaveSession session in saveProfile.m_sessions)
                    {
                        int sessionLengthSeconds = 0;
                        // Only games counted as completed and finished at or after the goal's
                        // start time add their selected length.
                        foreach (SaveSessionGame game in session.m_sessionGames)
                        {
                            if (!game.IsCountedAsCompleted())
                                continue;

                            // ignore games completed before the goal was started
                            if (game.m_whenCompleted < startTime)
                                continue;

                            // Each game's selected length is rounded to whole seconds before
                            // summing.
                            sessionLengthSeconds += Mathf.RoundToInt(game.m_selectedLengthSeconds);
                        }
                        // sessionTimeSeconds is replaced, not added to, on each pass, so after the
                        // loop it holds the total of the last session in m_sessions.
                        sessionTimeSeconds = sessionLengthSeconds;
                        // A session counts when its summed seconds reach the goal, e.g. with 1200
                        // seconds games of 720 and 540 (1260) count, while 600 and 480 (1080) do
                        // not.
                        if (sessionLengthSeconds >= goalSessionSeconds)
                            sessionCountCompleted++;
                    }

                    // update settings string
                    currentSessionLengthMinutes = (int)(sessionTimeSeconds / 60f);
                    // Clamped so a session longer than the goal shows a full bar; minutes are
                    // truncated, so 1259 seconds are stored as 20.
                    sessionTimeFill             = Mathf.Clamp01((float)sessionTimeSeconds / goalSessionSeconds);
                    saveProfile.m_data.SetValue("GoalManager_CompletedSessionTime", currentSessionLengthMinutes);
            
                    // update sessions string
                    currentSessionCount = sessionCountCompleted;
                    // Not clamped; with a goal of 3, three qualifying sessions give exactly 1.
                    sessionCountFill    = ((float)currentSessionCount / (float)goalSessionCount);
                    saveProfile.m_data.SetValue("GoalManager_CompletedSessionCount", currentSessionCount);

                    // work out days remaining
                    float currentDurationDaysPrecise    = ((float)(currentTime - startTime).TotalDays);
                    // Elapsed time is measured in fractional days from the start, e.g. 10.5 days
                    // is 1.5 weeks, a fill of 1.5 against a 1-week goal, and 10 whole days for the
                    // label.
                    float currentDurationWeeks          = currentDurationDaysPrecise / 7f;
                    durationFill        = currentDurationWeeks / goalDurationWeeks;
                    currentDurationDays = (int)currentDurationDaysPrecise; 
                    // This method calls CommitSaveGame only in the success and failure branches
                    // below, so these progress writes are not committed by it otherwise.
                    saveProfile.m_data.SetValue("GoalManager_PercentageDuration", durationFill);

                    // if sessioncount has been reached, user has completed goal
                    if (currentSessionCount >= goalSessionCount)
                    {
                        // Success is checked before the time limit, so reaching the session count
                        // wins even when the period has also run out. The counter, flags and
                        // commit happen once, since a completed goal takes the earlier branch on
                        // later refreshes.
                        saveProfile.m_goalHistory.m_noofSuccessful++;
                        hasCompleted = true;
						hasFailed = false;
                        saveProfile.m_data.SetValue("GoalManager_HasCompleted", true);
						saveProfile.m_data.SetValue("GoalManager_HasFailed", false);
                        SaveGameManager.Instance.CommitSaveGame();
                        m_state = GoalState.Success;
                        // Starts the countdown that Update turns into the complete feedback
                        // actions.
                        m_secondsRemainingTillFeedbackDisplay = FEEDBACK_DELAY_SECONDS;
                    }
                    // if duration has been reached (with no luck), then user has failed goal
                    else if (currentDurationWeeks > goalDurationWeeks)
                    {
                        // Strictly greater, so with a 1-week goal the user fails only once more
                        // than 7 days have passed without reaching the session count.
                        saveProfile.m_goalHistory.m_noofFailed++;
                        hasCompleted = true;
						hasFailed = true;
                        saveProfile.m_data.SetValue("GoalManager_HasCompleted", true);
						saveProfile.m_data.SetValue("GoalManager_HasFailed", true);
                        SaveGameManager.Instance.CommitSaveGame();
                        m_state = GoalState.Failed;
                        m_secondsRemainingTillFeedbackDisplay = FEEDBACK_DELAY_SECONDS;
                    }
                }    
            }

            // update icon
            if (m_feedbackIcon != null)
            {
                m_feedbackIcon.atlas = m_feedbackAtlas;
                // Each state takes its own sprite and tint from the inspector fields.
                switch (m_state)
                {
                    case GoalState.None:
                        m_feedbackIcon.spriteName = m_feedbackSpriteNoGoal;
                        m_feedbackIcon.color = m_feedbackColourNoGoal;
                        break;
                    case GoalState.Active:
                        m_feedbackIcon.spriteName = m_feedbackSpriteActive;
                        m_feedbackIcon.color = m_feedbackColourActive;
                        break;
                    case GoalState.Failed:
                        m_feedbackIcon.spriteName = m_feedbackSpriteFailed;
                        m_feedbackIcon.color = m_feedbackColourFailed;
                        break;
                    case GoalState.Success:
                        m_feedbackIcon.spriteName = m_feedbackSpriteComplete;
                        m_feedbackIcon.color = m_feedbackColourComplete;
                        break;
                }

                // ensure the icon is not stretched
                UISpriteData sprite = m_feedbackIcon.GetAtlasSprite();
                // The width follows the sprite's padded aspect ratio at the current height, e.g. a
                // 40 x 20 sprite with no padding at height 30 becomes 60 wide.
                float width  = sprite.width + sprite.paddingLeft + sprite.paddingRight;
                float height = sprite.height + sprite.paddingTop + sprite.paddingBottom;
                m_feedbackIcon.width = Mathf.RoundToInt(m_feedbackIcon.height * (width/height)); 
            }

            // update stats            
            int currentDurationWeeks_int    = currentDurationDays/7;
            int currentDurationDays_int     = currentDurationDays - currentDurationWeeks_int*7;
            string durationWeeksString = Localization.Localize(currentDurationWeeks_int == 1 ? "GOAL_STATUS_DURATION_WEEK" : "GOAL_STATUS_DURATION_WEEKS", currentDurationWeeks_int);
            string durationDaysString = Localization.Localize(currentDurationDays_int == 1 ? "GOAL_STATUS_DURATION_DAY" : "GOAL_STATUS_DURATION_DAYS", currentDurationDays_int);
            string currentSessionDurationString;
            // Under 7 days only the day text is shown, an exact number of weeks shows only weeks,
            // e.g. 14 days as 2 weeks, and otherwise both are combined.
            if (currentDurationDays < 7)
                currentSessionDurationString = durationDaysString;
            else if (currentDurationDays_int == 0)
                currentSessionDurationString = durationWeeksString;
            else
                currentSessionDurationString = Localization.Localize("GOAL_STATUS_DURATION_WEEKSDAYS", durationWeeksString, durationDaysString);

            string sessionLengthString;
            // Progress of 60 minutes or more is shown as hours, or as hours and minutes, e.g. 95
            // becomes 1 and 35 through GOAL_PERIOD_HOURMIN.
            if (currentSessionLengthMinutes >= 60)
            {
                if (currentSessionLengthMinutes % 60 == 0)
                    sessionLengthString = Localization.Localize("GOAL_PERIOD_HOUR", currentSessionLengthMinutes / 60);
                else
                {
                    int hours = currentSessionLengthMinutes / 60;
                    int mins = currentSessionLengthMinutes - hours * 60;
                    sessionLengthString = Localization.Localize("GOAL_PERIOD_HOURMIN", hours, mins);
                }
            }
            else sessionLengthString = Localization.Localize("GOAL_PERIOD_MIN", currentSessionLengthMinutes);

            string sessionCountString           = Localization.Localize("GOAL_STATUS_SESSIONS", currentSessionCount);

            for (int i = 0; i < m_statusSessionTimeFill.Length;     i++) { if (m_statusSessionTimeFill[i]     != null) m_statusSessionTimeFill[i].fillAmount  = sessionTimeFill; }
            for (int i = 0; i < m_statusSessionCountFill.Length;    i++) { if (m_statusSessionCountFill[i]    != null) m_statusSessionCountFill[i].fillAmount = sessionCountFill; }
            for (int i = 0; i < m_statusDurationFill.Length;        i++) { if (m_statusDurationFill[i]        != null) m_statusDurationFill[i].fillAmount     = durationFill; }
            for (int i = 0; i < m_statusTimeValue.Length;           i++) { if (m_statusTimeValue[i]           != null) m_statusTimeValue[i].text              = sessionLengthString; }
            for (int i = 0; i < m_statusCountValue.Length;          i++) { if (m_statusCountValue[i]          != null) m_statusCountValue[i].text             = sessionCountString; }
            for (int i = 0; i < m_statusDurationValue.Length;       i++) { if (m_statusDurationValue[i]       != null) m_statusDurationValue[i].text          = currentSessionDurationString; }

            // Stamped last so the minute timer in Update restarts from every refresh, whatever
            // triggered it.
            m_lastUpdateTimeRunning = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Each getter maps a stored index back to its value as MIN + index * STEP, e.g. duration
        /// index 1 gives 1 + 1 * 3 = 4 weeks and session-count index 2 gives 3.
        /// </summary>
        private int GetSessionMinutesFromSettingIndex()
        {    
            return OPTION_SESSIONTIME_MIN + m_currentSettingIndex_SessionLength * OPTION_SESSIONTIME_STEP; 
        }

        private int GetSessionCountFromSettingIndex()
        {
            return OPTION_SESSIONCOUNT_MIN + m_currentSettingIndex_SessionCount * OPTION_SESSIONCOUNT_STEP;
        }

        private int GetDurationWeeksFromSettingIndex()
        {
            return OPTION_DURATION_MIN + m_currentSettingIndex_Duration * OPTION_DURATION_STEP;
        }


        // screen flow
        //
        public void OpenGoalScreen()
        {
            // only show feedback once per new game
            m_secondsRemainingTillFeedbackDisplay = 0;

            // refresh current settings
            SaveProfile saveProfile = SaveGameManager.Instance.ActiveSaveProfile;
            // Reloads the saved indices, discarding any menu changes that were not used to start a
            // goal.
            m_currentSettingIndex_SessionLength = saveProfile.m_data.GetValue("GoalManager_SettingIndex_Length", (OPTION_SESSIONTIME_DEFAULT - OPTION_SESSIONTIME_MIN) / OPTION_SESSIONTIME_STEP);
            m_currentSettingIndex_SessionCount  = saveProfile.m_data.GetValue("GoalManager_SettingIndex_Sessions", (OPTION_SESSIONCOUNT_DEFAULT - OPTION_SESSIONCOUNT_MIN) / OPTION_SESSIONCOUNT_STEP);
            m_currentSettingIndex_Duration      = saveProfile.m_data.GetValue("GoalManager_SettingIndex_Duration", (OPTION_DURATION_DEFAULT - OPTION_DURATION_MIN) / OPTION_DURATION_STEP);
            // Durations of 1 week or less use the singular key.
            int durationSetting = GetDurationWeeksFromSettingIndex();
            string durationString = Localization.Localize(durationSetting <= 1 ? "GOAL_DURATION_WEEK" : "GOAL_DURATION_WEEKS", durationSetting);
           
            // setup menus
            for (int i = 0; i < m_settingsTime.Length; i++)
            {
                NGUIChoice menu = m_settingsTime[i];
                if (menu == null)
                    continue;

                List<string> sessionTimeStrings = new List<string>();
                // One entry per option from MIN to MAX in STEP increments, so entry i matches
                // setting index i and the stored index can be used directly as the menu value.
                for (int i2 = OPTION_SESSIONTIME_MIN; i2 <= OPTION_SESSIONTIME_MAX; i2 += OPTION_SESSIONTIME_STEP)
                {
                    if (i2 >= 60)
                    {
                        if (i2 % 60 == 0)
                        {
                            sessionTimeStrings.Add(Localization.Localize("GOAL_PERIOD_HOUR", i2 / 60));
                        }
                        else
                        {
                            int hours = i2 / 60;
                            int mins = i2 - hours * 60;
                            sessionTimeStrings.Add(Localization.Localize("GOAL_PERIOD_HOURMIN", hours, mins));
                        }
                    }
                    else sessionTimeStrings.Add(Localization.Localize("GOAL_PERIOD_MIN", i2));
                }
                int optionIndex = m_currentSettingIndex_SessionLength;
                menu.choices = sessionTimeStrings;
                menu.value = optionIndex;
            }
            for (int i = 0; i < m_settingsSessions.Length; i++)
            {
                NGUIChoice menu = m_settingsSessions[i];
                if (menu == null)
                    continue;

                List<string> sessionTimeStrings = new List<string>();
                // One entry per count, 1 to 21.
                for (int i2 = OPTION_SESSIONCOUNT_MIN; i2 <= OPTION_SESSIONCOUNT_MAX;i2 += OPTION_SESSIONCOUNT_STEP )
                    sessionTimeStrings.Add(i2.ToString());
                int optionIndex = m_currentSettingIndex_SessionCount;
                menu.choices = sessionTimeStrings;
                menu.value = optionIndex;
            }
            for (int i = 0; i < m_settingsDuration.Length; i++)
            {
                NGUIChoice menu = m_settingsDuration[i];
                if (menu == null)
                    continue;

                List<string> sessionTimeStrings = new List<string>();
                // Yields the entries for 1 and 4 weeks.
                for (int i2 = OPTION_DURATION_MIN; i2 <= OPTION_DURATION_MAX; i2 += OPTION_DURATION_STEP)
                    sessionTimeStrings.Add(Localization.Localize(i2 <= 1 ? "GOAL_DURATION_WEEK" : "GOAL_DURATION_WEEKS", i2));
                int optionIndex = m_currentSettingIndex_Duration;
                menu.choices = sessionTimeStrings;
                menu.value = optionIndex;
            }
            for (int i = 0; i < m_settingsDurationNice.Length; i++)
            {
                UILabel menu = m_settingsDurationNice[i];
                if (menu == null)
                    continue;

                menu.text = Localization.Localize("GOAL_TARGET_DURATION", durationString);
            }
            // The target summary combines session count, per-session time and duration into
            // GOAL_LABEL_STATUS on each target label.
            int sessionCount = GetSessionCountFromSettingIndex();
            string sessionCountString = Localization.Localize(sessionCount <= 1 ? "GOAL_TARGET_SESSION" : "GOAL_TARGET_SESSIONS", sessionCount);
            string sessionTimeString;
            int sessionTimeMinutes = GetSessionMinutesFromSettingIndex();
            if (sessionTimeMinutes >= 60)
            {
                if (sessionTimeMinutes % 60 == 0)
                {
                    sessionTimeString = Localization.Localize("GOAL_PERIOD_HOUR", sessionTimeMinutes / 60);
                }
                else
                {
                    int hours = sessionTimeMinutes / 60;
                    int mins = sessionTimeMinutes - hours * 60;
                    sessionTimeString = Localization.Localize("GOAL_PERIOD_HOURMIN", hours, mins);
                }
            }
            else sessionTimeString = Localization.Localize("GOAL_PERIOD_MIN", sessionTimeMinutes);
            for (int i = 0; i < m_targetNice.Length; i++)
                Localization.LocalizeAndSetOnLabel(m_targetNice[i], "GOAL_LABEL_STATUS", sessionCountString, sessionTimeString, durationString);

            // trigger screen flow for our state
            GameObject actionList = null;
            // Uses m_state from the most recent refresh rather than recomputing it.
            switch (m_state)
            {
                case GoalState.None:    actionList = m_actionsNoGoal;   break;
                case GoalState.Active:  actionList = m_actionsActive;   break;
                case GoalState.Failed:  actionList = m_actionsFailed;   break;
                case GoalState.Success: actionList = m_actionsSuccess;  break;
            }
            ActionListManager.Execute(actionList, false, true);
        }

        /// <summary>
        /// Records a cancellation, resets every progress key, clears the start time to
        /// DateTime.MinValue and the set flag, then commits and refreshes so the state returns to
        /// None. The setting indices are kept for the next goal.
        /// </summary>
        public void CancelGoal()
        {
            SaveProfile saveProfile = SaveGameManager.Instance.ActiveSaveProfile;
            saveProfile.m_goalHistory.m_noofCancelled++;
            saveProfile.m_data.SetValue("GoalManager_StartTime", DateTime.MinValue);
            saveProfile.m_data.SetValue("GoalManager_HasCompleted", false);
            saveProfile.m_data.SetValue("GoalManager_HasFailed", false);
            saveProfile.m_data.SetValue("GoalManager_CompletedSessionCount", 0);
            saveProfile.m_data.SetValue("GoalManager_CompletedSessionTime", 0);
            saveProfile.m_data.SetValue("GoalManager_PercentageDuration", 0f);
            saveProfile.m_data.SetValue("GoalManager_IsSet", false);
            SaveGameManager.Instance.CommitSaveGame();
            RefreshGoalStatus();
        }

        public void OnSettingChanged_Time() 
        {
            // Menu callbacks store the index of the choice that fired, NGUIChoice.current; nothing
            // is saved until StartGoalWithCurrentSettings.
            m_currentSettingIndex_SessionLength = NGUIChoice.current.value;
        }

        public void OnSettingChanged_Session()
        {
            m_currentSettingIndex_SessionCount = NGUIChoice.current.value;
        }

        public void OnSettingChanged_Duration() 
        {
            // Also rewrites the duration labels at once, since they show the chosen period while
            // the menus are still open.
            m_currentSettingIndex_Duration = NGUIChoice.current.value;
            int durationSetting = GetDurationWeeksFromSettingIndex();
            string durationString = Localization.Localize(durationSetting <= 1 ? "GOAL_DURATION_WEEK" : "GOAL_DURATION_WEEKS", durationSetting);
            for (int i = 0; i < m_settingsDurationNice.Length; i++)
            {
                UILabel menu = m_settingsDurationNice[i];
                if (menu == null)
                    continue;

                menu.text = Localization.Localize("GOAL_TARGET_DURATION", durationString);
            }
        }

        /// <summary>
        /// Lets the UI pause the periodic refresh and feedback countdown in Update while menus are
        /// shown.
        /// </summary>
        public void OnSetMenusOpen(bool open)
        {
            m_menusOpen = open;
        }

        /// <summary>
        /// Saves the current menu indices as the goal and stamps the start as now, so only games
        /// completed from this moment count. It clears earlier progress, commits, and refreshes so
        /// the state becomes Active.
        /// </summary>
        public void StartGoalWithCurrentSettings()
        {
            SaveProfile saveProfile = SaveGameManager.Instance.ActiveSaveProfile;
            saveProfile.m_goalHistory.m_noofSet++;
            saveProfile.m_data.SetValue("GoalManager_SettingIndex_Length", m_currentSettingIndex_SessionLength);
            saveProfile.m_data.SetValue("GoalManager_SettingIndex_Sessions", m_currentSettingIndex_SessionCount);
            saveProfile.m_data.SetValue("GoalManager_SettingIndex_Duration", m_currentSettingIndex_Duration);
            saveProfile.m_data.SetValue("GoalManager_StartTime", DateTime.Now);
            saveProfile.m_data.SetValue("GoalManager_HasCompleted", false);
            saveProfile.m_data.SetValue("GoalManager_HasFailed", false);
            saveProfile.m_data.SetValue("GoalManager_CompletedSessionCount", 0);
            saveProfile.m_data.SetValue("GoalManager_CompletedSessionTime", 0);
            saveProfile.m_data.SetValue("GoalManager_PercentageDuration", 0f);
            saveProfile.m_data.SetValue("GoalManager_IsSet", true);
            SaveGameManager.Instance.CommitSaveGame();
            RefreshGoalStatus();
        }

        /// <summary>
        /// True only for a loaded non-trial profile with at least 3 recorded sessions whose last
        /// goal reminder is more than 7 whole days ago; this method does not update
        /// m_lastRemindedOfGoals.
        /// </summary>
        public bool ShouldRemindUserOfGoals()
        {
            // only for non-trial users who have completed enough sessions, and not reminded within the reminder period
            bool isFullUser = SaveGameManager.Instance != null && SaveGameManager.Instance.ActiveSaveProfile != null && !SaveGameManager.Instance.ActiveSaveProfileIsTrialUser;
            if (!isFullUser)
                return false;

            int noSessions = SaveGameManager.Instance.ActiveSaveProfile.m_sessions.Count;
            if (noSessions <= SessionsUntilGoalShouldBeIntroduced)
                return false;

            DateTime lastReminder = SaveGameManager.Instance.ActiveSaveProfile.m_settings.m_lastRemindedOfGoals;
            // TimeSpan.Days truncates, so 7 days and 23 hours still counts as 7 and does not pass.
            return (DateTime.Now - lastReminder).Days > DaysUntilGoalReminder;
        }

        // states
        //
        private enum GoalState
        {
            None,       // a goal has not yet been set
            Active,     // goal has been set
            Failed,     // completed and failed
            Success,    // completed and successful
        }
    }
}
