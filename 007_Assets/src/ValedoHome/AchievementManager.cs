/*
 * Tracks player achievements for the active save profile. It rebuilds aggregate statistics from
 * the profile's saved sessions and games, checks each configured achievement's tests against
 * statistic lookups, and writes availability and unlock times into the profile's achievement data.
 * OnProfileChanged resets the per-achievement caches and calls TestAchievements. If testing is not
 * yet allowed, that call returns true and Update retries it on idle frames. A test pass harvests
 * statistics, walks categories, chains and achievements in order, and queues each new unlock. Then
 * it broadcasts once, opens further achievements through TestCategories and commits the save.
 * Update takes queued achievements one at a time and runs them through a four-state popup
 * sequence.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Belletro.IMUSensorAPI;
using ValedoHome;
using Global = ValedoHome.Global;

namespace ValedoHome
{
    /// <summary>
    /// <para>
    ///   This singleton component records achievements based on player progress.
    ///   Games (usually) have a series of achievements and a status display
    ///   to show which ones you've earnt.
    /// </para>
    /// <para>
    ///   The Unity Editor inspector lets you define what your achievements are.
    /// </para>
    /// </summary>
    [ExecuteInEditMode]
    [AddComponentMenu("ValedoHome/Singletons/AchievementManager")]
    public partial class AchievementManager : MonoBehaviour
    {
        /// <summary>
        /// Comparison type if there are multiple Test objects in this achievement
        /// </summary>
        public enum TestComparisonType
        {
            /// <summary>
            /// Every test must pass. TestAchievements starts with testPassed set to true and stops
            /// at the first failing test. An And achievement with an empty test list therefore
            /// unlocks on its first test pass.
            /// </summary>
            And,
            /// <summary>
            /// One passing test is enough. testPassed starts false and the loop stops at the first
            /// passing test. An Or achievement with no tests never unlocks unless m_debugUnlock is
            /// set.
            /// </summary>
            Or,
        }

        /// <summary>
        /// Yields the current value of a statistic used by the unlock test code.
        /// </summary>
        [Serializable]
        public delegate float StatisticValueLookup();

        #region fields

        /// <summary>
        /// Set by the first instance to run Awake. It is cleared in OnDestroy only when that same
        /// instance is destroyed.
        /// </summary>
        private static AchievementManager ms_instance = null;

        /// <summary>
        /// Filled by PopulateStatistics, either in Awake or lazily through the Statistics getter.
        /// Test.m_statistic is a position in this list, so the order in which entries are added
        /// decides which statistic each test reads.
        /// </summary>
        private List<Statistic> m_statistics = null;

        #region UI display fields
        /// <summary>
        /// Shows the earned achievement popup
        /// <para>
        ///   assumes :
        ///   + contains a label called 'UnlockLabel' 
        /// </para>
        /// <para>
        ///   optionally :  
        ///   + contains a UITexture background called 'UnlockBackground')
        /// </para>
        /// </summary>
        public GameObject m_unlockShowActionList = null;

        /// <summary>
        /// Hides the earned achievement popup
        /// </summary>
        public GameObject m_unlockHideActionList = null;

        /// <summary>
        /// Shows the earned achievement popup again after it was temporarily hidden
        /// </summary>
        public GameObject m_unlockTempShowActionList = null;

        /// <summary>
        /// Temporarily hides the earned achievement popup
        /// </summary>
        public GameObject m_unlockTempHideActionList = null;

        /// <summary>
        /// The amount of time to show unlocked achievements for.
        /// </summary>
        public float m_unlockDisplayTime = 2.0f;
        /// <summary>
        /// The unlock achievement label.
        /// </summary>
        public UILabel m_unlockLabel = null;
        /// <summary>
        /// The unlock achievement icon.
        /// </summary>
        public UISprite m_unlockIcon = null;

        /// <summary>
        /// The background icon on the unlocked achievement.
        /// </summary>
        public UISprite m_unlockIconBack = null;
        /// <summary>
        /// One of the three widgets that the Hiding state polls. While any assigned one is active
        /// in the hierarchy, the popup is treated as still animating out.
        /// </summary>
        public UIWidget m_unlockBackground = null;

        /// <summary>
        /// The queue head taken in the Idle state. The Showing state reads its icon and name.
        /// </summary>
        private Achievement m_displayingAchievement;
        /// <summary>
        /// Defaults to Idle, the first enum value, so a fresh component starts ready to show
        /// popups.
        /// </summary>
        private UnlockDisplayState m_displayingUnlockState;
        /// <summary>
        /// Seconds left before the hide action list runs. It is reset to m_unlockDisplayTime on
        /// each show and counts down by RealTime.deltaTime only while popups are not temporarily
        /// hidden.
        /// </summary>
        private float m_timeRemainingUntilUnlockHide;
        /// <summary>
        /// First-in-first-out queue of achievements unlocked but not yet shown. TestAchievements
        /// appends to it and Update takes from the front. Its Count is also sent with the analytics
        /// event and the unlock broadcast. A profile switch empties it.
        /// </summary>
        private List<Achievement> m_unlockedAchievements = new List<Achievement>();
        #endregion
        #region public serialized fields

        /// <summary>
        /// The achievement categories, edited in the inspector.
        /// </summary>
        [SerializeField]
        public List<AchievementCategory> m_achievementCategories = new List<AchievementCategory>();

        #endregion

        #region private serialized fields


        /// <summary>
        /// Gate for all testing. While false, TestAchievements asks to be retried, TestCategories
        /// does nothing, and Update returns on idle frames without testing or showing anything.
        /// </summary>
        private bool m_allowUnlockTesting = false;
        /// <summary>
        /// While true, the Visible popup's countdown is frozen, so a popup cannot time out while
        /// hidden.
        /// </summary>
        private bool m_temporarilyHidePopups = false;
        /// <summary>
        /// True when a test pass was deferred. Update retries it on each idle frame and stores the
        /// new result, so it clears once a full pass runs.
        /// </summary>
        private bool m_requireAchievementTest = false;
        /// <summary>
        /// Recounted from zero on every full test pass. It counts achievements already unlocked
        /// plus those unlocked during that pass.
        /// </summary>
        private int m_NoofUnlockedAchievements = 0;

        #endregion

        #region statistics fields

        /// <summary>
        /// Arrays of enum values filled by PopulateStatistics. HarvestStatistics loops over them to
        /// reset and normalise the per-group arrays, so they must exist before it runs.
        /// </summary>
        private ExerciseManager.VillageExerciseGroup[] m_villageGroupValues;
        private ExerciseManager.ExerciseGroup[] m_exerciseGroupValues;
        private ExerciseManager.ExerciseMode[] m_exerciseModeValues;

        /// <summary>
        /// The scalar statistics below are rebuilt from zero by each HarvestStatistics call, from
        /// the active profile's saved sessions. Totals and counts use every completed game, while
        /// the max and min values use only games played after the precision date.
        /// </summary>
        private int m_playCountSessions;
        private int m_playCountGames;
        private int m_playCountCompletedGames;
        /// <summary>
        /// Scores are summed as uint, so totals across many games are unsigned.
        /// </summary>
        private uint m_scoreAllGames;
        private uint m_maxScore;
        private int m_pickupsAllGames;
        private int m_maxPickupsAnyGame;
        private int m_maxComboAnyGame;
        private int m_maxConsecutiveGreatJumpsAnyGame;
        private int m_maxConsecutiveFuelHoopsAnyGame;
        private int m_maxGreatJumpsAnyGame;
        private int m_totalGreatJumps;
        private int m_maxPickupsWithoutObstaclesAnyGame;
        /// <summary>
        /// Play times are whole seconds. Each game's selected length is rounded with
        /// Mathf.RoundToInt before it is added or compared.
        /// </summary>
        private int m_maxPlayTimeAllGames;
        private int m_maxTotalPlayTimeSession;
        private int m_totalPlayTimeAllGames;
        /// <summary>
        /// Line times stay fractional seconds. They only include games whose mode does not use fuel
        /// hoops and whose group is not hole in the wall.
        /// </summary>
        private float m_maxLineTimeAllGames;
        private float m_totalLineTimeAllGames;
        private int m_minHouseHeight;
        private int m_maxHouseHeight;
        private int m_noofRangeOfMotionsPerformed;
        private int m_stretchViewCountTotal;
        private int m_stretchUniqueTypesViewed;
        private bool m_hasViewedReportAfterTraining;
        private bool m_hasEmailedReportAfterTraining;
        private int m_noofExerciseGroupsPlayed;

        /// <summary>
        /// Each per-group array is sized by its enum's value count and indexed by casting the enum
        /// to int. Indexing therefore needs the enum values to run from 0 to count minus one.
        /// </summary>
        private int[] m_playCountVillageGroup = new int[Enum.GetValues(typeof(ExerciseManager.VillageExerciseGroup)).Length];
        private int[] m_playCountExerciseGroup = new int[Enum.GetValues(typeof(ExerciseManager.ExerciseGroup)).Length];
        private int[] m_playCountExerciseMode = new int[Enum.GetValues(typeof(ExerciseManager.ExerciseMode)).Length];
        private uint[] m_scoreVillageGroup = new uint[Enum.GetValues(typeof(ExerciseManager.VillageExerciseGroup)).Length];
        private uint[] m_scoreExerciseGroup = new uint[Enum.GetValues(typeof(ExerciseManager.ExerciseGroup)).Length];
        private uint[] m_scoreExerciseMode = new uint[Enum.GetValues(typeof(ExerciseManager.ExerciseMode)).Length];
        private uint[] m_maxScoreVillageGroup = new uint[Enum.GetValues(typeof(ExerciseManager.VillageExerciseGroup)).Length];
        private uint[] m_maxScoreExerciseGroup = new uint[Enum.GetValues(typeof(ExerciseManager.ExerciseGroup)).Length];
        private uint[] m_maxScoreExerciseMode = new uint[Enum.GetValues(typeof(ExerciseManager.ExerciseMode)).Length];
        private int[] m_pickupsVillageGroup = new int[Enum.GetValues(typeof(ExerciseManager.VillageExerciseGroup)).Length];
        private int[] m_pickupsExerciseGroup = new int[Enum.GetValues(typeof(ExerciseManager.ExerciseGroup)).Length];
        private int[] m_pickupsExerciseMode = new int[Enum.GetValues(typeof(ExerciseManager.ExerciseMode)).Length];
        private int[] m_obstaclesVillageGroup = new int[Enum.GetValues(typeof(ExerciseManager.VillageExerciseGroup)).Length];
        private int[] m_obstaclesExerciseGroup = new int[Enum.GetValues(typeof(ExerciseManager.ExerciseGroup)).Length];
        private int[] m_obstaclesExerciseMode = new int[Enum.GetValues(typeof(ExerciseManager.ExerciseMode)).Length];
        /// <summary>
        /// -1 means no completed game has been counted. The first completed game raises it to 0
        /// before its obstacle hits are added, so 0 means played with no hits.
        /// </summary>
        private int m_obstaclesAllGames = -1;
        /// <summary>
        /// Reset to Int32.MaxValue on each harvest, so any game's hit count replaces it. When no
        /// completed game falls after the precision date, it stays at Int32.MaxValue.
        /// </summary>
        private int m_minObstaclesAnyGame = -1;
        private int[] m_maxPlayTimeVillageGroup = new int[Enum.GetValues(typeof(ExerciseManager.VillageExerciseGroup)).Length];
        private int[] m_maxPlayTimeExerciseGroup = new int[Enum.GetValues(typeof(ExerciseManager.ExerciseGroup)).Length];
        private int[] m_maxPlayTimeExerciseMode = new int[Enum.GetValues(typeof(ExerciseManager.ExerciseMode)).Length];
        private int[] m_totalPlayTimeVillageGroup = new int[Enum.GetValues(typeof(ExerciseManager.VillageExerciseGroup)).Length];
        private int[] m_totalPlayTimeExerciseGroup = new int[Enum.GetValues(typeof(ExerciseManager.ExerciseGroup)).Length];
        private int[] m_totalPlayTimeExerciseMode = new int[Enum.GetValues(typeof(ExerciseManager.ExerciseMode)).Length];
        private int[] m_maxDifficultyVillageGroup = new int[Enum.GetValues(typeof(ExerciseManager.VillageExerciseGroup)).Length];
        private int[] m_maxDifficultyExerciseGroup = new int[Enum.GetValues(typeof(ExerciseManager.ExerciseGroup)).Length];
        private int[] m_maxDifficultyExerciseMode = new int[Enum.GetValues(typeof(ExerciseManager.ExerciseMode)).Length];
        /// <summary>
        /// Difficulty maxima start at 1, so with no qualifying games they report 1 rather than 0.
        /// </summary>
        private int m_maxDifficultyAllGames = 1;
        private int m_maxDifficultyWithoutObstaclesAnyGame = 1;
        /// <summary>
        /// Per-group minimum difficulties start at Int32.MaxValue during a harvest, so the first
        /// game's value wins. The normalise step turns any untouched entry into 1.
        /// </summary>
        private int[] m_minDifficultyVillageGroup = new int[Enum.GetValues(typeof(ExerciseManager.VillageExerciseGroup)).Length];
        private int[] m_minDifficultyExerciseGroup = new int[Enum.GetValues(typeof(ExerciseManager.ExerciseGroup)).Length];
        private int[] m_minDifficultyExerciseMode = new int[Enum.GetValues(typeof(ExerciseManager.ExerciseMode)).Length];
        /// <summary>
        /// With a profile present, the harvest sets this to Int32.MaxValue before the games are
        /// scanned. It is not part of the normalise pass, so a profile without qualifying games
        /// leaves it at Int32.MaxValue.
        /// </summary>
        private int m_minDifficultyAllGames = 1;
        private float[] m_maxLineTimeVillageGroup = new float[Enum.GetValues(typeof(ExerciseManager.VillageExerciseGroup)).Length];
        private float[] m_maxLineTimeExerciseGroup = new float[Enum.GetValues(typeof(ExerciseManager.ExerciseGroup)).Length];
        private float[] m_maxLineTimeExerciseMode = new float[Enum.GetValues(typeof(ExerciseManager.ExerciseMode)).Length];
        private float[] m_totalLineTimeVillageGroup = new float[Enum.GetValues(typeof(ExerciseManager.VillageExerciseGroup)).Length];
        private float[] m_totalLineTimeExerciseGroup = new float[Enum.GetValues(typeof(ExerciseManager.ExerciseGroup)).Length];
        private float[] m_totalLineTimeExerciseMode = new float[Enum.GetValues(typeof(ExerciseManager.ExerciseMode)).Length];
        /// <summary>
        /// House height per exercise group, read from the profile's exercise data. The village
        /// group arrays below hold the min and max over the enabled exercise groups that map to
        /// each village group.
        /// </summary>
        private int[] m_houseHeightExerciseGroup = new int[Enum.GetValues(typeof(ExerciseManager.ExerciseGroup)).Length];
        private int[] m_minHouseHeightVillageGroup = new int[Enum.GetValues(typeof(ExerciseManager.VillageExerciseGroup)).Length];
        private int[] m_maxHouseHeightVillageGroup = new int[Enum.GetValues(typeof(ExerciseManager.VillageExerciseGroup)).Length];
        /// <summary>
        /// View count per stretch type, copied from the profile's stretch info on each harvest.
        /// </summary>
        private int[] m_stretchViewCounts = new int[Enum.GetValues(typeof(StretchManager.StretchType)).Length];

        #endregion

        #endregion
        /// <summary>
        /// Singleton class.
        /// </summary>
        public static AchievementManager Instance
        {
            // Null until the first instance's Awake runs, and null again after that instance is
            // destroyed.
            get { return ms_instance; }
        }
        /// <summary>
        /// List of game statistics that may be referenced by achievement Test
        /// objects.
        /// </summary>
        public List<Statistic> Statistics
        {
            get
            {
                // Builds the list on first access, so it is available even when read before Awake
                // has populated it.
                if (m_statistics == null)
                {
                    PopulateStatistics();
                }

                return m_statistics;
            }
        }
        /// <summary>
        /// Setting this to true lets the next idle Update run a deferred test pass.
        /// </summary>
        public bool AllowTesting
        {
            get { return m_allowUnlockTesting; }
            set { m_allowUnlockTesting = value; }
        }
        public bool TemporarilyHidePopups
        {
            get { return m_temporarilyHidePopups; }
            set
            {
                // An unchanged value returns early, so the temporary hide or show action list is
                // not run twice in a row.
                if (m_temporarilyHidePopups == value)
                {
                    return;
                }

                m_temporarilyHidePopups = value;
                // True runs the temporary hide list and false runs the temporary show list. Both
                // run without syncing, with UI tweens auto-reversing.
                ActionListManager.Execute(value ? m_unlockTempHideActionList : m_unlockTempShowActionList, syncActions: false, uiTweensAutoReverse:true);
            }
        }

        /// <summary>
        /// The value from the last full test pass. Early returns from TestAchievements leave it
        /// unchanged.
        /// </summary>
        public int NoofUnlockedAchievements
        {
            get { return m_NoofUnlockedAchievements; }
        }

        #region engine methods
        /// <summary>
        /// Called by the Unity engine.
        /// </summary>
        protected virtual void Awake()
        {
            // A second instance logs an error and returns before registering itself. It stays in
            // the scene but is not the singleton, and it skips PopulateStatistics.
            if (ms_instance != null)
            {
                // aborting on a singleton failure is safer that trying to
                // continue with incorrect behaviour.
                DebugHelpers.LogError("AchievementManager class is a singleton, and only one can exist in a scene");
                return;
            }

            ms_instance = this;

            // Statistics are created eagerly here, so later test passes find the list and the enum
            // value arrays ready.
            PopulateStatistics();
        }
        /// <summary>
        /// Called by the Unity engine.
        /// </summary>
        protected void OnDestroy()
        {
            // Only the registered instance clears the reference. Destroying a rejected duplicate
            // therefore leaves the real singleton in place.
            if (ms_instance == this)
            {
                ms_instance = null;
            }
        }
        /// <summary>
        /// Called by the Unity engine.
        /// </summary>
        protected virtual void OnEnable()
        {
            // nothing to do
        }
        /// <summary>
        /// Reacts to a save game profile change (or removal), clearing previous
        /// save game achievements that are cached in memory here.
        /// </summary>
        /// <param name="activeProfileSwitched"></param>
        protected void OnProfileChanged(bool activeProfileSwitched)
        {
            // A true flag means a different profile is now active. The pending popup queue and
            // every achievement's cached flags and progress are wiped, so nothing from the
            // previous profile is shown or counted. A false flag only retests.
            if (activeProfileSwitched)
            {
                m_unlockedAchievements.Clear();

                for (var i = 0; i < m_achievementCategories.Count; ++i)
                {
                    for (var j = 0; j < m_achievementCategories[i].Chains.Count; ++j)
                    {
                        for (var k = 0; k < m_achievementCategories[i].Chains[j].Achievements.Count; ++k)
                        {
                            var achievement = m_achievementCategories[i].Chains[j].Achievements[k];
                            achievement.m_debugUnlock = false;
                            achievement.IsUnlockedCached = false;
                            achievement.IsAvailableCached = false;
                            achievement.ProgressCached = 0;
                        }
                    }
                }

                // Runs after the caches are reset, so old-format unlock data is cleared before the
                // new profile is tested.
                ConvertInvalidSaveData();
            }

            // If testing is not yet allowed, TestAchievements returns true and the pass is
            // deferred to Update.
            m_requireAchievementTest = TestAchievements();
        }
        #endregion

        /// <summary>
        /// Marks each exercise group that had at least one completed game in the current harvest.
        /// It feeds m_noofExerciseGroupsPlayed, which counts enabled groups only.
        /// </summary>
        private bool[] m_exerciseGroupPlayed = new bool[Enum.GetValues(typeof(ExerciseManager.ExerciseGroup)).Length];

        /// <summary>
        /// Works in three phases: it zeroes every statistic, fills them from the active profile,
        /// then normalises untouched minimums. precisionDate splits the work. Counts and totals use
        /// all completed games, but the max/min statistics use only games played strictly after it.
        /// For example, with games at times t1 &lt; t2 and a precision date between them, only the
        /// t2 game can set m_maxScore. With DateTime.MinValue every game qualifies. It needs the
        /// enum value arrays from PopulateStatistics.
        /// </summary>
        private void HarvestStatistics(DateTime precisionDate)
        {
            // zero
            foreach (var key in m_villageGroupValues)
            {
                var villageGroup = (int)key;
                m_playCountVillageGroup[villageGroup] = 0;
                m_scoreVillageGroup[villageGroup] = 0;
                m_maxScoreVillageGroup[villageGroup] = 0;
                m_pickupsVillageGroup[villageGroup] = 0;
                // -1 marks a group with no completed games yet. It is lifted to 0 when its first
                // game is counted.
                m_obstaclesVillageGroup[villageGroup] = -1;
                m_maxPlayTimeVillageGroup[villageGroup] = 0;
                m_totalPlayTimeVillageGroup[villageGroup] = 0;
                m_maxDifficultyVillageGroup[villageGroup] = 1;
                // Int32.MaxValue lets Mathf.Min take the first real value. Untouched entries are
                // turned into 1 in the normalise phase.
                m_minDifficultyVillageGroup[villageGroup] = Int32.MaxValue;
                m_maxLineTimeVillageGroup[villageGroup] = 0;
                m_totalLineTimeVillageGroup[villageGroup] = 0;
                m_maxHouseHeightVillageGroup[villageGroup] = 0;
                m_minHouseHeightVillageGroup[villageGroup] = Int32.MaxValue;
            }
            foreach (var key in m_exerciseGroupValues)
            {
                var exerciseGroup = (int)key;
                m_playCountExerciseGroup[exerciseGroup] = 0;
                m_scoreExerciseGroup[exerciseGroup] = 0;
                m_maxScoreExerciseGroup[exerciseGroup] = 0;
                m_pickupsExerciseGroup[exerciseGroup] = 0;
                m_obstaclesExerciseGroup[exerciseGroup] = -1;
                m_maxPlayTimeExerciseGroup[exerciseGroup] = 0;
                m_totalPlayTimeExerciseGroup[exerciseGroup] = 0;
                m_maxDifficultyExerciseGroup[exerciseGroup] = 1;
                m_minDifficultyExerciseGroup[exerciseGroup] = Int32.MaxValue;
                m_maxLineTimeExerciseGroup[exerciseGroup] = 0;
                m_totalLineTimeExerciseGroup[exerciseGroup] = 0;
                m_houseHeightExerciseGroup[exerciseGroup] = 0;
                m_exerciseGroupPlayed[exerciseGroup] = false;
            }
            foreach (var key in m_exerciseModeValues)
            {
                var exerciseMode = (int)key;
                m_playCountExerciseMode[exerciseMode] = 0;
                m_scoreExerciseMode[exerciseMode] = 0;
                m_maxScoreExerciseMode[exerciseMode] = 0;
                m_pickupsExerciseMode[exerciseMode] = 0;
                m_obstaclesExerciseMode[exerciseMode] = -1;
                m_maxPlayTimeExerciseMode[exerciseMode] = 0;
                m_totalPlayTimeExerciseMode[exerciseMode] = 0;
                m_maxDifficultyExerciseMode[exerciseMode] = 1;
                m_minDifficultyExerciseMode[exerciseMode] = Int32.MaxValue;
                m_maxLineTimeExerciseMode[exerciseMode] = 0;
                m_totalLineTimeExerciseMode[exerciseMode] = 0;
            }
            m_playCountSessions = 0;
            m_playCountGames = 0;
            m_playCountCompletedGames = 0;
            m_scoreAllGames = 0;
            m_maxScore = 0;
            m_pickupsAllGames = 0;
            m_maxPickupsAnyGame = 0;
            m_maxComboAnyGame = 0;
            m_maxConsecutiveGreatJumpsAnyGame = 0;
            m_maxConsecutiveFuelHoopsAnyGame = 0;
            m_maxGreatJumpsAnyGame = 0;
            m_totalGreatJumps = 0;
            m_maxPickupsWithoutObstaclesAnyGame = 0;
            m_obstaclesAllGames = -1;
            // Starts at Int32.MaxValue so the first qualifying game's hit count replaces it.
            m_minObstaclesAnyGame = Int32.MaxValue;
            m_maxPlayTimeAllGames = 0;
            m_maxTotalPlayTimeSession = 0;
            m_totalPlayTimeAllGames = 0;
            m_maxDifficultyAllGames = 1;
            m_maxDifficultyWithoutObstaclesAnyGame = 1;
            // Without a profile this stays 1. With a profile it is overwritten with Int32.MaxValue
            // below.
            m_minDifficultyAllGames = 1;
            m_maxLineTimeAllGames = 0;
            m_totalLineTimeAllGames = 0;
            // With no active profile, both house heights stay 0.
            m_minHouseHeight = 0;
            m_maxHouseHeight = 0;
            m_noofRangeOfMotionsPerformed = 0;

            foreach (StretchManager.StretchType stretchType in Enum.GetValues(typeof(StretchManager.StretchType)))
            {
                m_stretchViewCounts[(int)stretchType] = 0;
            }
            m_stretchViewCountTotal = 0;
            m_stretchUniqueTypesViewed = 0;

            m_hasViewedReportAfterTraining = false;
            m_hasEmailedReportAfterTraining = false;
            m_noofExerciseGroupsPlayed = 0;

            // populate
            if (SaveGameManager.Instance.ActiveSaveProfile != null)
            {
                // Counts every saved session, including sessions whose games were not completed.
                m_playCountSessions += SaveGameManager.Instance.ActiveSaveProfile.m_sessions.Count;
                m_minObstaclesAnyGame = Int32.MaxValue;
                m_minDifficultyAllGames = Int32.MaxValue;
                foreach (var session in SaveGameManager.Instance.ActiveSaveProfile.m_sessions)
                {
                    // Counts every stored game, while the counters below only count games that
                    // pass IsCountedAsCompleted.
                    m_playCountGames += session.m_sessionGames.Count;
                    // Running sum of this session's completed game lengths, used for the longest
                    // session statistic.
                    int totalTime = 0;
                    foreach (var game in session.m_sessionGames)
                    {
                        // Games not counted as completed add nothing beyond m_playCountGames.
                        if (!game.IsCountedAsCompleted())
                        {
                            continue;
                        }
                        m_playCountCompletedGames++;

                        var whenPlayed = game.m_whenPlayed;
                        ExerciseManager.ExerciseMode mode;
                        // Maps the stored game name to its exercise mode. The exercise group and
                        // village group are then derived from that mode, so one game updates all
                        // three index sets.
                        ExerciseManager.Instance.GetExerciseModeFromName(game.m_gameName, out mode);
                        var exerciseGroup = ExerciseManager.Instance.GetExerciseGroupFromMode(mode);
                        var villageGroup = ExerciseManager.Instance.GetVillageGroupFromMode(mode);
                        int modeInt = (int)mode;
                        int exerciseGroupInt = (int)exerciseGroup;
                        int villageGroupInt = (int)villageGroup;
                        m_playCountVillageGroup[villageGroupInt]++;
                        m_playCountExerciseGroup[exerciseGroupInt]++;
                        m_playCountExerciseMode[modeInt]++;
                        m_scoreVillageGroup[villageGroupInt] += game.m_score;
                        m_scoreExerciseGroup[exerciseGroupInt] += game.m_score;
                        m_scoreExerciseMode[modeInt] += game.m_score;
                        m_scoreAllGames += game.m_score;
                        m_exerciseGroupPlayed[exerciseGroupInt] = true;
                        m_pickupsVillageGroup[villageGroupInt] += game.m_noofPickups;
                        m_pickupsExerciseGroup[exerciseGroupInt] += game.m_noofPickups;
                        m_pickupsExerciseMode[modeInt] += game.m_noofPickups;
                        m_pickupsAllGames += game.m_noofPickups;
                        m_totalGreatJumps += game.m_noofGreatJumps;

                        // The first completed game in a group turns the -1 sentinel into 0 so hits
                        // start adding from zero. Groups never played keep -1, which separates
                        // "never played" from "played with no hits".
                        if (m_obstaclesVillageGroup[villageGroupInt] < 0)
                        {
                            m_obstaclesVillageGroup[villageGroupInt] = 0;
                        }
                        if (m_obstaclesExerciseGroup[exerciseGroupInt] < 0)
                        {
                            m_obstaclesExerciseGroup[exerciseGroupInt] = 0;
                        }
                        if (m_obstaclesExerciseMode[modeInt] < 0)
                        {
                            m_obstaclesExerciseMode[modeInt] = 0;
                        }
                        if (m_obstaclesAllGames < 0)
                        {
                            m_obstaclesAllGames = 0;
                        }
                        m_obstaclesVillageGroup[villageGroupInt] += game.m_noofObstaclesHit;
                        m_obstaclesExerciseGroup[exerciseGroupInt] += game.m_noofObstaclesHit;
                        m_obstaclesExerciseMode[modeInt] += game.m_noofObstaclesHit;
                        m_obstaclesAllGames += game.m_noofObstaclesHit;
                        // Each game's length is rounded before summing. For example, 59.6 s and
                        // 60.4 s add up to 60 + 60 = 120.
                        m_totalPlayTimeVillageGroup[villageGroupInt] += Mathf.RoundToInt(game.m_selectedLengthSeconds);
                        m_totalPlayTimeExerciseGroup[exerciseGroupInt] += Mathf.RoundToInt(game.m_selectedLengthSeconds);
                        m_totalPlayTimeExerciseMode[modeInt] += Mathf.RoundToInt(game.m_selectedLengthSeconds);
                        m_totalPlayTimeAllGames += Mathf.RoundToInt(game.m_selectedLengthSeconds);
                        totalTime += Mathf.RoundToInt(game.m_selectedLengthSeconds);

                        var modeData = ExerciseManager.Instance.ExerciseModeData(mode);
                        var exerciseData = ExerciseManager.Instance.ExerciseGroupData(exerciseGroup);
                        // Time on the line only counts for modes without fuel hoops in groups that
                        // are not hole in the wall. Other games add no line time.
                        if (!modeData.m_useFuelHoops && !exerciseData.m_holeInTheWall)
                        {
                            m_totalLineTimeVillageGroup[villageGroupInt] += game.m_timeOnLineSeconds;
                            m_totalLineTimeExerciseGroup[exerciseGroupInt] += game.m_timeOnLineSeconds;
                            m_totalLineTimeExerciseMode[modeInt] += game.m_timeOnLineSeconds;
                            m_totalLineTimeAllGames += game.m_timeOnLineSeconds;
                        }

                        // Only games played strictly after precisionDate update the best-game
                        // statistics. A game at exactly that time is excluded.
                        if (DateTime.Compare(whenPlayed, precisionDate) > 0)
                        {
                            m_maxScoreVillageGroup[villageGroupInt] = Math.Max(m_maxScoreVillageGroup[villageGroupInt], game.m_score);
                            m_maxScoreExerciseGroup[exerciseGroupInt] = Math.Max(m_maxScoreExerciseGroup[exerciseGroupInt], game.m_score);
                            m_maxScoreExerciseMode[modeInt] = Math.Max(m_maxScoreExerciseMode[modeInt], game.m_score);
                            m_maxScore = Math.Max(m_maxScore, game.m_score);
                            m_maxPickupsAnyGame = Mathf.Max(m_maxPickupsAnyGame, game.m_noofPickups);
                            m_maxComboAnyGame = Mathf.Max(m_maxComboAnyGame, game.m_maxCombo);
                            m_maxConsecutiveGreatJumpsAnyGame = Mathf.Max(m_maxConsecutiveGreatJumpsAnyGame, game.m_maxConsecutiveGreatJumps);
                            m_maxConsecutiveFuelHoopsAnyGame = Mathf.Max(m_maxConsecutiveFuelHoopsAnyGame, game.m_maxConsecutiveFuelHoops);
                            m_maxGreatJumpsAnyGame = Mathf.Max(m_maxGreatJumpsAnyGame, game.m_noofGreatJumps);
                            // Only games with zero obstacle hits can set the best pickup count
                            // without obstacles.
                            if (game.m_noofObstaclesHit == 0)
                            {
                                m_maxPickupsWithoutObstaclesAnyGame = Mathf.Max(m_maxPickupsWithoutObstaclesAnyGame, game.m_noofPickups);
                            }
                            m_minObstaclesAnyGame = Mathf.Min(m_minObstaclesAnyGame, game.m_noofObstaclesHit);
                            m_maxPlayTimeVillageGroup[villageGroupInt] = Mathf.Max(m_maxPlayTimeVillageGroup[villageGroupInt], Mathf.RoundToInt(game.m_selectedLengthSeconds));
                            m_maxPlayTimeExerciseGroup[exerciseGroupInt] = Mathf.Max(m_maxPlayTimeExerciseGroup[exerciseGroupInt], Mathf.RoundToInt(game.m_selectedLengthSeconds));
                            m_maxPlayTimeExerciseMode[modeInt] = Mathf.Max(m_maxPlayTimeExerciseMode[modeInt], Mathf.RoundToInt(game.m_selectedLengthSeconds));
                            m_maxPlayTimeAllGames = Mathf.Max(m_maxPlayTimeAllGames, Mathf.RoundToInt(game.m_selectedLengthSeconds));
                            m_maxDifficultyVillageGroup[villageGroupInt] = Mathf.Max(m_maxDifficultyVillageGroup[villageGroupInt], game.m_maxDifficulty);
                            m_maxDifficultyExerciseGroup[exerciseGroupInt] = Mathf.Max(m_maxDifficultyExerciseGroup[exerciseGroupInt], game.m_maxDifficulty);
                            m_maxDifficultyExerciseMode[modeInt] = Mathf.Max(m_maxDifficultyExerciseMode[modeInt], game.m_maxDifficulty);
                            m_maxDifficultyAllGames = Mathf.Max(m_maxDifficultyAllGames, game.m_maxDifficulty);
                            if (game.m_noofObstaclesHit == 0)
                            {
                                m_maxDifficultyWithoutObstaclesAnyGame = Mathf.Max(m_maxDifficultyWithoutObstaclesAnyGame, game.m_maxDifficulty);
                            }
                            m_minDifficultyVillageGroup[villageGroupInt] = Mathf.Min(m_minDifficultyVillageGroup[villageGroupInt], game.m_minDifficulty);
                            m_minDifficultyExerciseGroup[exerciseGroupInt] = Mathf.Min(m_minDifficultyExerciseGroup[exerciseGroupInt], game.m_minDifficulty);
                            m_minDifficultyExerciseMode[modeInt] = Mathf.Min(m_minDifficultyExerciseMode[modeInt], game.m_minDifficulty);
                            m_minDifficultyAllGames = Mathf.Min(m_minDifficultyAllGames, game.m_minDifficulty);
                            if (!modeData.m_useFuelHoops && !exerciseData.m_holeInTheWall)
                            {
                                m_maxLineTimeVillageGroup[villageGroupInt] = Mathf.Max(m_maxLineTimeVillageGroup[villageGroupInt], game.m_maximumTimeOnLineSeconds);
                                m_maxLineTimeExerciseGroup[exerciseGroupInt] = Mathf.Max(m_maxLineTimeExerciseGroup[exerciseGroupInt], game.m_maximumTimeOnLineSeconds);
                                m_maxLineTimeExerciseMode[modeInt] = Mathf.Max(m_maxLineTimeExerciseMode[modeInt], game.m_maximumTimeOnLineSeconds);
                                m_maxLineTimeAllGames = Mathf.Max(m_maxLineTimeAllGames, game.m_maximumTimeOnLineSeconds);
                            }
                            // Compares the session's running total as each qualifying game is
                            // added. With games of 60 s then 120 s where only the second
                            // qualifies, the total at that point is 180, so the max becomes 180.
                            m_maxTotalPlayTimeSession = Mathf.Max(m_maxTotalPlayTimeSession, totalTime);
                        }
                    }
                }

                // House heights are recomputed only when a profile exists. Int32.MaxValue lets the
                // first enabled group's height become the minimum.
                m_minHouseHeight = Int32.MaxValue;
                m_maxHouseHeight = 0;

                for (int i = 0, j = m_exerciseGroupValues.Length; i < j; ++i)
                {
                    var exerciseGroup = m_exerciseGroupValues[i];
                    // Disabled exercise groups are left out of house heights and out of the played
                    // group count.
                    if (ExerciseManager.Instance.ExerciseGroupData(exerciseGroup).m_disabled)
                    {
                        continue;
                    }

                    ExerciseManager.VillageExerciseGroup villageGroup;
                    villageGroup = ExerciseManager.Instance.GetVillageGroupFromExerciseGroup(exerciseGroup);
                    int exerciseGroupInt = (int)exerciseGroup;
                    int villageGroupInt = (int)villageGroup;
                    m_houseHeightExerciseGroup[exerciseGroupInt] = SaveGameManager.Instance.ActiveSaveProfile.m_exercises.GetHouseHeight(exerciseGroup);
                    // The village group min and max started at Int32.MaxValue and 0 in the zero
                    // phase, so the first enabled group mapping to a village group sets both.
                    m_maxHouseHeightVillageGroup[villageGroupInt] = Mathf.Max(m_houseHeightExerciseGroup[exerciseGroupInt], m_maxHouseHeightVillageGroup[villageGroupInt]);
                    m_minHouseHeightVillageGroup[villageGroupInt] = Mathf.Min(m_houseHeightExerciseGroup[exerciseGroupInt], m_minHouseHeightVillageGroup[villageGroupInt]);
                    m_maxHouseHeight = Mathf.Max(m_houseHeightExerciseGroup[exerciseGroupInt], m_maxHouseHeight);
                    m_minHouseHeight = Mathf.Min(m_houseHeightExerciseGroup[exerciseGroupInt], m_minHouseHeight);
                    if (m_exerciseGroupPlayed[exerciseGroupInt])
                    {
                        m_noofExerciseGroupsPlayed++;
                    }
                }

                // The range of motion count is the number of entries in the profile's ROM history.
                m_noofRangeOfMotionsPerformed = SaveGameManager.Instance.ActiveSaveProfile.m_romInfo.m_romHistory.Count;

                foreach (StretchManager.StretchType stretchType in Enum.GetValues(typeof(StretchManager.StretchType)))
                {
                    // Copies the profile's count per stretch type, indexed by the enum's int
                    // value.
                    m_stretchViewCounts[(int)stretchType] = SaveGameManager.Instance.ActiveSaveProfile.m_stretchInfo.m_viewCountPerStretch[(int)stretchType];
                    if(m_stretchViewCounts[(int)stretchType] >0)
                    {
                        // A type counts as viewed once its view count is above zero. This gives
                        // the number of distinct stretch types viewed.
                        m_stretchUniqueTypesViewed++;
                    }
                }

                m_stretchViewCountTotal = SaveGameManager.Instance.ActiveSaveProfile.m_stretchInfo.m_viewCountTotal;

                m_hasViewedReportAfterTraining = SaveGameManager.Instance.ActiveSaveProfile.m_settings.m_hasViewedReportAfterTraining;
                m_hasEmailedReportAfterTraining = SaveGameManager.Instance.ActiveSaveProfile.m_settings.m_hasEmailedReportAfterTraining;
            }

            // normalise
            for (int i = 0, j = m_villageGroupValues.Length; i < j; ++i)
            {
                var villageGroup = m_villageGroupValues[i];
                // A village group that had no qualifying game still holds Int32.MaxValue here, so
                // its minimum difficulty reports 1.
                if (m_minDifficultyVillageGroup[(int)villageGroup] == Int32.MaxValue)
                {
                    m_minDifficultyVillageGroup[(int)villageGroup] = 1;
                }
                // A village group with no enabled exercise group mapping to it reports a minimum
                // house height of 0.
                if (m_minHouseHeightVillageGroup[(int)villageGroup] == Int32.MaxValue)
                {
                    m_minHouseHeightVillageGroup[(int)villageGroup] = 0;
                }
            }
            for (int i = 0, j = m_exerciseGroupValues.Length; i < j; ++i)
            {
                var exerciseGroup = m_exerciseGroupValues[i];
                // Exercise groups without qualifying games report a minimum difficulty of 1.
                if (m_minDifficultyExerciseGroup[(int)exerciseGroup] == Int32.MaxValue)
                {
                    m_minDifficultyExerciseGroup[(int)exerciseGroup] = 1;
                }
            }
            for (int i = 0, j = m_exerciseModeValues.Length; i < j; ++i)
            {
                var exerciseMode = m_exerciseModeValues[i];
                // Exercise modes without qualifying games report a minimum difficulty of 1.
                if (m_minDifficultyExerciseMode[(int)exerciseMode] == Int32.MaxValue)
                {
                    m_minDifficultyExerciseMode[(int)exerciseMode] = 1;
                }
            }
        }

        /// <summary>
        /// Create runtime statistics by which achievements may be tested.
        /// </summary>
        private void PopulateStatistics()
        {
            // Builds the enum value arrays that HarvestStatistics iterates over.
            m_villageGroupValues = HelperFunctions.CreateEnumValueArray<ExerciseManager.VillageExerciseGroup>();
            m_exerciseGroupValues = HelperFunctions.CreateEnumValueArray<ExerciseManager.ExerciseGroup>();
            m_exerciseModeValues = HelperFunctions.CreateEnumValueArray<ExerciseManager.ExerciseMode>();

            // Calling this again replaces the list. AddStatistics then adds the entries whose
            // positions Test.m_statistic refers to.
            m_statistics = new List<Statistic>();
            AddStatistics();
        }

        /// <summary>
        /// Tests the achievements of the active save profile.
        /// </summary>
        /// <returns>True if the test has to be repeated later.</returns>
        private bool TestAchievements()
        {
            // With no profile or a trial user, there is nothing to test. Returning false means no
            // retry is scheduled.
            if (SaveGameManager.Instance.ActiveSaveProfile == null || SaveGameManager.Instance.ActiveSaveProfileIsTrialUser)
            {
                return false;
            }

            // Testing not yet allowed: true tells the caller to retry later.
            if (!m_allowUnlockTesting)
            {
                return true;
            }

            // Becomes the available time of the last achievement, in list order, in the first
            // chain of category index 1 that has one. For example, if A and B have available times
            // t1 and t2 and C has none, the result is t2. It stays DateTime.MinValue if none is
            // set. This needs at least two categories and a chain in the second one.
            DateTime achievementDate = DateTime.MinValue;

            foreach (Achievement achievement in m_achievementCategories[1].Chains[0].Achievements)
            {
                // Looking up a missing save id creates its entry, so this scan also adds empty
                // records to the profile.
                AchievementData achievementData = GetAchievementData(achievement.m_saveID);

                if (achievementData.m_availableTime != DateTime.MinValue)
                {
                    achievementDate = achievementData.m_availableTime;
                }
            }

            // Best-game statistics therefore only count games played after that chain's latest
            // opened achievement.
            HarvestStatistics(achievementDate);

            // Uses the getter so the list is built if it does not exist yet.
            List<Statistic> statistics = Statistics;

            bool unlockedNew = false;
            int totalAchievements = 0;

            // Reset so the count below covers only this pass.
            m_NoofUnlockedAchievements = 0;

            for (int i = 0; i < m_achievementCategories.Count; i++)
            {
                for (int j = 0; j < m_achievementCategories[i].Chains.Count; j++)
                {
                    for (int k = 0; k < m_achievementCategories[i].Chains[j].Achievements.Count; k++)
                    {
                        Achievement achievement = m_achievementCategories[i].Chains[j].Achievements[k];
                        AchievementData achievementData = GetAchievementData(achievement.m_saveID);

                        // An achievement not yet available becomes available now if it is first in
                        // its chain or debug-unlocked. Any other such achievement is skipped
                        // without testing until TestCategories opens it.
                        if (achievementData.m_availableTime <= DateTime.MinValue)
                        {
                            if (k == 0 || achievement.m_debugUnlock)
                            {
                                achievementData.m_availableTime = DateTime.Now;
                            }
                            else
                            {
                                ++totalAchievements;
                                continue;
                            }
                        }

                        achievement.IsAvailableCached = true;

                        // Already unlocked: refresh the cache, count it, and skip its tests.
                        if (achievementData.m_unlockTime > DateTime.MinValue)
                        {
                            achievement.IsUnlockedCached = true;
                            ++totalAchievements;
                            m_NoofUnlockedAchievements++;
                            continue;
                        }

                        // Progress is rebuilt from the test results on every pass.
                        achievement.ProgressCached = 0;

                        // test results
                        bool testPassed = achievement.m_comparison == TestComparisonType.And;

                        // Each test reads its statistic's current value and compares it with
                        // m_value. The loop stops early once the And/Or outcome is decided.
                        for (int test = 0; test < achievement.m_tests.Count; ++test)
                        {
                            Test achievementTest = achievement.m_tests[test];
                            // m_statistic is a list position. A value outside the list throws.
                            Statistic stats = statistics[achievementTest.m_statistic];
                            float value = stats.m_lookupCallback();
                            bool result = false;

                            switch (achievementTest.m_operator)
                            {
                                case Test.OperatorType.LessThan:
                                    result = value < achievementTest.m_value;
                                    // Progress is (target + 0.01) / value. For target 5 and value
                                    // 10 that is 5.01 / 10 = 0.501.
                                    achievement.ProgressCached += (achievementTest.m_value + 0.01f) / value;
                                    break;
                                case Test.OperatorType.LessEqual:
                                    result = value <= achievementTest.m_value;
                                    // Progress is target / value. For target 5 and value 10 that
                                    // is 0.5.
                                    achievement.ProgressCached += (achievementTest.m_value) / value;
                                    break;
                                case Test.OperatorType.Equal:
                                    // Equal gives all-or-nothing progress: 1 when matched,
                                    // otherwise this test adds nothing.
                                    result = value == achievementTest.m_value;
                                    if (result)
                                    {
                                        achievement.ProgressCached = 1;
                                    }
                                    break;
                                case Test.OperatorType.GreaterEqual:
                                    result = value >= achievementTest.m_value;
                                    // Progress is value / target. For value 3 and target 10 that
                                    // is 0.3.
                                    achievement.ProgressCached += (value) / achievementTest.m_value;
                                    break;
                                case Test.OperatorType.GreaterThan:
                                    result = value > achievementTest.m_value;
                                    // Progress is value / (target + 0.01). At value 10 and target
                                    // 10 it is about 0.999, just below 1, while the test still
                                    // fails.
                                    achievement.ProgressCached += (value) / (achievementTest.m_value + 0.01f);
                                    break;
                                case Test.OperatorType.Not:
                                    // Not passes when the value differs from m_value, and then
                                    // sets progress to 1.
                                    result = value != achievementTest.m_value;
                                    if (result)
                                    {
                                        achievement.ProgressCached = 1;
                                    }
                                    break;
                            }
                            // And: the first failing test decides the result.
                            if (achievement.m_comparison == TestComparisonType.And)
                            {
                                if (result == false)
                                {
                                    testPassed = false;
                                    break;
                                }
                            }
                            else
                            {
                                // Or: the first passing test decides the result.
                                if (result == true)
                                {
                                    testPassed = true;
                                    break;
                                }
                            }

                            achievement.ProgressCached /= achievement.m_tests.Count;
                        }

                        // Debug unlock wins over any test result.
                        if (achievement.m_debugUnlock)
                        {
                            testPassed = true;
                        }

                        // Failed achievements stay locked but still count toward
                        // totalAchievements.
                        if (!testPassed)
                        {
                            ++totalAchievements;
                            continue;
                        }

                        // The unlock time goes into the profile's achievement data. The commit
                        // below writes it to the save.
                        achievementData.m_unlockTime = DateTime.Now;
                        achievement.IsUnlockedCached = true;
                        achievement.ProgressCached = 1.0f;
                        unlockedNew = true;
                        m_NoofUnlockedAchievements++;
                        // Queued for the popup that Update shows.
                        m_unlockedAchievements.Add(achievement);
                        // Rewards are updated with the category index of the unlocked achievement.
                        RewardsManager.Instance.UpdateRewards(i);
                        // The analytics event carries the number of achievements currently waiting
                        // to be shown.
                        AnalyticsManager.Instance.LogAchievementEvent(achievement.m_name, m_unlockedAchievements.Count);
                        ++totalAchievements;
                    }
                }
            }

            // The broadcast, the category check and the save happen once after the whole pass, and
            // only if something new unlocked.
            if (unlockedNew)
            {
                Global.BroadcastMessage("OnAchievementUnlocked", m_unlockedAchievements.Count);
                // Runs after all unlocks of this pass, so the new unlocks count toward opening
                // further achievements.
                TestCategories();
                SaveGameManager.Instance.CommitSaveGame();
            }

            // A completed pass never needs a retry.
            return false;
        }

        /// <summary>
        /// For each category, collects the next achievement after each unlocked one that is not yet
        /// available, plus the last achievement of a chain once it is unlocked. If three or more
        /// are collected, every collected one without an available time becomes available now.
        /// Example: A1 unlocked with A2 closed, B1 unlocked with B2 closed, and C3 (last in its
        /// chain) unlocked gives three entries. A2 and B2 then open, and C3 keeps its existing
        /// time. Nothing is saved here; the caller commits.
        /// </summary>
        private void TestCategories()
        {
            if (SaveGameManager.Instance.ActiveSaveProfile == null || SaveGameManager.Instance.ActiveSaveProfileIsTrialUser)
            {
                return;
            }

            if (!m_allowUnlockTesting)
            {
                return;
            }

            // 3 achievements must be unlocked in order to make the next category available
            for (int i = 0; i < m_achievementCategories.Count; i++)
            {
                AchievementCategory currentAchievementCategory = m_achievementCategories[i];
                List<Achievement> unlockedAchievement = new List<Achievement>();

                for (int j = 0; j < currentAchievementCategory.Chains.Count; j++)
                {

                    AchievementChain currentachievementChain = currentAchievementCategory.Chains[j];
                    for (int k = 0; k < currentachievementChain.Achievements.Count; k++)
                    {

                        Achievement achievement = currentachievementChain.Achievements[k];
                        AchievementData achievementData = GetAchievementData(achievement.m_saveID);

                        // For achievements that are not last in their chain, the candidate is the
                        // following achievement.
                        if (k < currentachievementChain.Achievements.Count - 1)
                        {
                            Achievement nextAchievement = m_achievementCategories[i].Chains[j].Achievements[k + 1];
                            AchievementData nextAchievementData = GetAchievementData(nextAchievement.m_saveID);
                            if (achievementData.m_unlockTime > DateTime.MinValue && nextAchievementData.m_availableTime == DateTime.MinValue)
                            {
                                unlockedAchievement.Add(nextAchievement);
                            }


                        }
                        else
                        {
                            // The last achievement in a chain counts itself once unlocked.
                            if (achievementData.m_unlockTime > DateTime.MinValue)
                            {
                                unlockedAchievement.Add(achievement);
                            }
                        }

                    }

                }

                // Fewer than three collected leaves the category's closed achievements closed.
                if (unlockedAchievement.Count >= 3)
                {

                    foreach (var achievement in unlockedAchievement)
                    {
                        AchievementData lockedData = GetAchievementData(achievement.m_saveID);
                        // Already available achievements keep their original available time.
                        if (lockedData.m_availableTime > DateTime.MinValue)
                        {
                            continue;
                        }

                        lockedData.m_availableTime = DateTime.Now;
                    }


                }
            }
        }
        /// <summary>
        /// Clear previous game's achievements that are cached in memory, and in save
        /// data.
        /// </summary>
        public void ClearAchievements()
        {
            // Trial users and a missing profile leave both the save data and the caches untouched.
            if (SaveGameManager.Instance.ActiveSaveProfile == null || SaveGameManager.Instance.ActiveSaveProfileIsTrialUser)
            {
                return;
            }

            // Removes every stored available and unlock time, so the next lookups recreate empty
            // records.
            SaveGameManager.Instance.ActiveSaveProfile.m_achievementInfo.m_achievements.Clear();

            foreach (AchievementCategory category in m_achievementCategories)
            {
                foreach (AchievementChain chain in category.Chains)
                {
                    foreach (Achievement achievement in chain.Achievements)
                    {
                        // Resets the debug and cached flags. ProgressCached is not reset here,
                        // unlike on a profile switch.
                        achievement.m_debugUnlock = false;
                        achievement.IsUnlockedCached = false;
                        achievement.IsAvailableCached = false;
                    }
                }
            }

            // Listeners are told before the cleared state is committed to the save.
            Global.BroadcastMessage("OnAchievementsCleared");
            SaveGameManager.Instance.CommitSaveGame();
        }
        /// <summary>
        /// Clears achievement save data recorded before a change to the
        /// achievement structure, together with the rewards.
        /// </summary>
        private void ConvertInvalidSaveData()
        {
            // Does nothing for trial users or without a profile.
            if (SaveGameManager.Instance.ActiveSaveProfile == null || SaveGameManager.Instance.ActiveSaveProfileIsTrialUser)
            {
                return;
            }

            var achievementUnlockData = SaveGameManager.Instance.ActiveSaveProfile.m_achievementInfo.m_unlocks;

            // Only a non-empty unlock list triggers the reset. It also clears rewards and sets
            // m_showUnlockDetails to false, so the next popup shows a generic "updated" message
            // instead of an achievement name. Then it commits.
            if (achievementUnlockData.Count > 0)
            {
                achievementUnlockData.Clear();
                RewardsManager.Instance.ClearRewards();
                m_showUnlockDetails = false;
                SaveGameManager.Instance.CommitSaveGame();
            }
        }

        /// <summary>
        /// Get-or-create by save id. A miss inserts a new record with both times at
        /// DateTime.MinValue, which callers treat as "not available" and "not unlocked". Callers
        /// then write times into the returned record. It needs an active profile, which its callers
        /// check first.
        /// </summary>
        private AchievementData GetAchievementData(string id)
        {
            if (SaveGameManager.Instance.ActiveSaveProfile.m_achievementInfo.m_achievements.ContainsKey(id))
            {
                return SaveGameManager.Instance.ActiveSaveProfile.m_achievementInfo.m_achievements[id];
            }
            else
            {
                AchievementData ad = new AchievementData();
                ad.m_availableTime = DateTime.MinValue;
                ad.m_unlockTime = DateTime.MinValue;
                SaveGameManager.Instance.ActiveSaveProfile.m_achievementInfo.m_achievements.Add(id, ad);
                return ad;
            }
        }

        /// <summary>
        /// Counts every configured achievement across all categories and chains, whatever its
        /// state.
        /// </summary>
        public int GetNumAchievements()
        {
            int numAchievements = 0;

            foreach (AchievementCategory category in m_achievementCategories)
            {
                foreach (AchievementChain chain in category.Chains)
                {
                    numAchievements += chain.Achievements.Count;
                }

            }

            return numAchievements;
        }

        /// <summary>
        /// Kicked when going to the title screen.
        /// </summary>
        protected void OnKickToTitleScreen()
        {
            // A popup in progress is hidden with synced actions and the state returns to Idle. The
            // queue is kept, so remaining achievements still show later.
            if (m_displayingUnlockState != UnlockDisplayState.Idle)
            {
                ActionListManager.Execute(m_unlockHideActionList, syncActions: true, uiTweensAutoReverse: true);
                m_displayingUnlockState = UnlockDisplayState.Idle;
            }
        }

        /// <summary>
        /// When false, the next popup shows "ACHIEVEMENT_UPDATED" and the whole queue is dropped
        /// rather than shown one by one. The Showing state sets it back to true.
        /// </summary>
        private bool m_showUnlockDetails = true;

        /// <summary>
        /// Manages the animation used to communicate earned achievements.
        /// </summary>
        protected virtual void Update()
        {
            // Only idle frames start tests or take from the queue, so popups play strictly one
            // after another.
            if (m_displayingUnlockState == UnlockDisplayState.Idle)
            {
                // Before testing is allowed, nothing else in Update runs, including the reward
                // display below.
                if (!m_allowUnlockTesting)
                {
                    return;
                }

                if (m_requireAchievementTest)
                {
                    m_requireAchievementTest = TestAchievements();
                }

                // With details on, only the head is removed. With details off, the rest of the
                // queue is discarded and one generic popup stands for all of them.
                if (m_unlockedAchievements.Count > 0)
                {
                    m_displayingAchievement = m_unlockedAchievements[0];
                    m_displayingUnlockState = UnlockDisplayState.Showing;
                    if (m_showUnlockDetails)
                    { 
                        m_unlockedAchievements.RemoveAt(0);
                    }
                    else
                    {
                        m_unlockedAchievements.Clear();
                    }
                }

                // Runs on every idle frame once testing is allowed.
                RewardsManager.Instance.ShowAvailableReward();
            }

            switch (m_displayingUnlockState)
            {
                case UnlockDisplayState.Idle:
                    {
                        // nothing to do
                        break;
                    }
                case UnlockDisplayState.Showing:
                    {
                        // The icon is optional. Without it, only the label is set.
                        if (m_unlockIcon != null)
                        {
                            m_unlockIcon.atlas = m_displayingAchievement.m_spriteAtlas;
                            m_unlockIcon.spriteName = m_displayingAchievement.m_spriteName;
                        }

                        string AchievementCompleted =  m_displayingAchievement.m_name;
                        if(!m_showUnlockDetails)
                        {
                            // The generic key replaces the achievement name, and details are
                            // turned back on for later popups.
                            AchievementCompleted = "ACHIEVEMENT_UPDATED";
                            m_showUnlockDetails = true;
                        }

                        Localization.LocalizeAndSetOnLabel(
                            m_unlockLabel,
                            AchievementCompleted);

                        // Showing lasts one frame: it sets up the label and icon, starts the show
                        // list without syncing and starts the countdown.
                        ActionListManager.Execute(m_unlockShowActionList, syncActions: false, uiTweensAutoReverse: true);
                        m_timeRemainingUntilUnlockHide = m_unlockDisplayTime;
                        m_displayingUnlockState = UnlockDisplayState.Visible;
                        break;
                    }
                case UnlockDisplayState.Visible:
                    {
                        // The countdown pauses while popups are temporarily hidden.
                        if (!m_temporarilyHidePopups)
                        {
                            m_timeRemainingUntilUnlockHide -= RealTime.deltaTime;
                        }

                        // When time runs out, the hide list starts and the state waits in Hiding.
                        if (m_timeRemainingUntilUnlockHide <= 0.0f)
                        {
                            ActionListManager.Execute(m_unlockHideActionList, syncActions: false, uiTweensAutoReverse: true);
                            m_displayingUnlockState = UnlockDisplayState.Hiding;
                        }
                        break;
                    }
                case UnlockDisplayState.Hiding:
                    {
                        // waiting for the animation to complete...
                        bool waitingOnAnimation = false;

                        // Hiding lasts until none of the assigned icon, icon back or background
                        // widgets is active in the hierarchy. Unassigned ones are ignored, and
                        // with none assigned it returns to Idle at once.
                        if (m_unlockIcon != null && m_unlockIcon.gameObject.activeInHierarchy)
                        {
                            waitingOnAnimation = true;
                        }
                        else if (m_unlockIconBack != null && m_unlockIconBack.gameObject.activeInHierarchy)
                        {
                            waitingOnAnimation = true;
                        }
                        else if (m_unlockBackground != null && m_unlockBackground.gameObject.activeInHierarchy)
                        {
                            waitingOnAnimation = true;
                        }

                        if (!waitingOnAnimation)
                        {
                            m_displayingUnlockState = UnlockDisplayState.Idle;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Gets the list of achievements for use by a user interface.
        /// </summary>
        /// <returns>The list, which may be empty.</returns>
        public List<AchievementCategory> GetAchievements()
        {
            // Returns the same list the manager tests, so changes made by callers affect later
            // test passes.
            return m_achievementCategories;
        }

        public AchievementCategory GetAchievementCategory(int id)
        {
            // Ids at or past the count return null. A negative id is not checked, so the list
            // indexer throws.
            if (id < m_achievementCategories.Count)
            {
                return m_achievementCategories[id];
            }

            return null;
        }
        /// <summary>
        /// Popup sequence: Idle takes a queued achievement, Showing sets it up for one frame,
        /// Visible counts down, and Hiding waits for the widgets before returning to Idle.
        /// </summary>
        private enum UnlockDisplayState
        {
            Idle,
            Showing,
            Visible,
            Hiding,
        }
        
        /// <summary>
        /// One condition comparing the current value of the statistic at position m_statistic with
        /// m_value, using m_operator.
        /// </summary>
        [Serializable]
        public class Test
        {
            public enum OperatorType
            {
                LessThan,
                LessEqual,
                Equal,
                GreaterEqual,
                GreaterThan,
                Not,
            }


            public int m_statistic;
            /// <summary>
            /// Defaults to "at least 1" when created.
            /// </summary>
            public OperatorType m_operator = OperatorType.GreaterEqual;
            public float m_value = 1;
        }
        /// <summary>
        /// One inspector-defined achievement. m_saveID keys its record in the profile, so two
        /// achievements with the same id share one record. The cached flags and progress mirror
        /// that record only after a test pass.
        /// </summary>
        [Serializable]
        public class Achievement
        {
            [LocalizationKeyAttribute]
            [SerializeField]
            public string m_name;

            [LocalizationKeyAttribute]
            [SerializeField]
            public string m_description;

            [LocalizationKeyAttribute]
            [SerializeField]
            public string m_howToGet;

            /// <summary>
            /// Key into the profile's achievement dictionary, used through GetAchievementData.
            /// </summary>
            [SerializeField]
            public string m_saveID;
            [SerializeField]
            public TestComparisonType m_comparison;
            [SerializeField]
            public UIAtlas m_spriteAtlas;
            [SerializeField]
            public string m_spriteName;
            /// <summary>
            /// When set, the next test pass makes this achievement available and unlocks it
            /// regardless of its tests. Profile switches and ClearAchievements reset it.
            /// </summary>
            [SerializeField]
            public bool m_debugUnlock = false;
            [SerializeField]
            public List<Test> m_tests = new List<Test>();

            /// <summary>
            /// Serialized cache fields, written by TestAchievements and reset on a profile switch.
            /// </summary>
            [SerializeField]
            private bool m_isUnlocked = false;
            [SerializeField]
            private bool m_isAvailableCached = false;
            [SerializeField]
            private float m_progressCached = 0;

            [SerializeField]
            public bool m_IsCummulative = true;

            public bool IsUnlockedCached
            {
                get { return m_isUnlocked; }
                set { m_isUnlocked = value; }
            }

            public bool IsAvailableCached
            {
                get { return m_isAvailableCached; }
                set { m_isAvailableCached = value; }
            }

            public float ProgressCached
            {
                get { return m_progressCached; }
                set { m_progressCached = value; }
            }

        }
        /// <summary>
        /// Order matters within a chain. The first achievement becomes available on the first test
        /// pass, and later ones only through TestCategories after their predecessor unlocks.
        /// </summary>
        [Serializable]
        public class AchievementChain
        {
            [SerializeField]
            private List<Achievement> m_achievements = new List<Achievement>();

            public List<Achievement> Achievements
            {
                get { return m_achievements; }
            }
        }

        /// <summary>
        /// A category's position in the list matters. It is passed to RewardsManager on unlock, and
        /// the first chain of index 1 sets the precision date for best-game statistics.
        /// </summary>
        [Serializable]
        public class AchievementCategory
        {
            [LocalizationKeyAttribute]
            [SerializeField]
            private string m_name;

            [SerializeField]
            private List<AchievementChain> m_achievementChains = new List<AchievementChain>();

            public string Name
            {
                get { return m_name; }
            }
            public List<AchievementChain> Chains
            {
                get { return m_achievementChains; }
            }
        }

        /// <summary>
        /// A named value source. Tests refer to it by its position in the Statistics list, not by
        /// m_name.
        /// </summary>
        public class Statistic
        {
            public string m_name;
            public StatisticValueLookup m_lookupCallback;

            public Statistic(string name, StatisticValueLookup callback)
            {
                m_name = name;
                m_lookupCallback = callback;
            }
        }
    }
}
