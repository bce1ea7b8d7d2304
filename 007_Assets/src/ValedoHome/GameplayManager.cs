/*
 * Runs one gameplay session from a scene component reached through the static Instance set in
 * Awake. Start copies exercise, challenge and past-best data into the current save session. Path
 * population fills each path with barriers, obstacles and a finish line when flying, or with a
 * timed jump schedule and platforms when jumping. The difficulty tier from SetDifficulty indexes
 * every per-tier array during population, so the tier in effect when a path is filled decides its
 * content. The jump schedule, platform list and counters built there are read by CheckStartJump,
 * GetJumpHeight and the time-left queries, and GameComplete ends the session once and commits the
 * save.
 */
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/Gameplay/MainGame/GameplayManager")]
    public class GameplayManager : MonoBehaviour
    {
        /// <summary>
        /// Holds the timing window for one jump result. CheckStartJump adds the windows up in
        /// JumpType order, so each result's reach is the running total of the windows before it
        /// plus its own.
        /// </summary>
        [System.Serializable]
        public class JumpData
        {
            /// <summary>
            /// Seconds added to the running window that the absolute offset from the scheduled jump
            /// time is tested against. For example, Great 0.2 and Good 0.3 make an offset of 0.35 s
            /// a Good, because 0.35 exceeds 0.2 but not 0.5.
            /// </summary>
            public float m_timeWindow;
        }
        /// <summary>
        /// Settings for one batch of scheduled jumps, returned by
        /// JumpingDifficultyZone.GetNextZone. Each timing entry keeps a reference to the batch it
        /// came from, so judging and speed adaptation use that batch's values rather than the
        /// latest one.
        /// </summary>
        [System.Serializable]
        public class JumpPopulationData
        {
            /// <summary>
            /// When above zero, this is used directly as the gap between later jumps of a batch.
            /// Otherwise the gap is derived from the jump count, the jump speed and the waiting
            /// time in PopulatePathJumping.
            /// </summary>
            public float m_totalTimeBetweenJumps;
            /// <summary>
            /// Hidden in the inspector and never assigned in this class. It is read twice: added
            /// twice to the derived gap when speed adaptation is off, and subtracted from the
            /// remaining time when adapting speed.
            /// </summary>
            [HideInInspector]
            public float m_totalTimeWindow;
            /// <summary>
            /// Number of timing entries added per batch. The first batch's value also sizes both
            /// jump arrays at 1000 times this count.
            /// </summary>
            public int m_numJumpsPerSection = 3;
            public float m_waitingTimeBetweenJumps = 1.0f;
            /// <summary>
            /// Assigned to the player at every judged jump, except in long-squat mode. It also
            /// divides the fixed distance of 200 when the gap between jumps is derived.
            /// </summary>
            public float m_playerJumpSpeed = 20.0f;
            /// <summary>
            /// When set, CheckStartJump overrides the player's jump speed so the next platform is
            /// reached within the time left before the following scheduled jump.
            /// </summary>
            public bool m_adaptPlayerJumpSpeed;

            /// <summary>
            /// Entries are read in JumpType order, because CheckStartJump casts the loop index
            /// straight to JumpType; the Missed and NotJumping entries still widen the running
            /// window.
            /// </summary>
            [AutoSizeArrayByEnum(typeof(JumpType))]
            public JumpData[] m_jumpData;
        };
        /// <summary>
        /// A landing target on a path. PopulatePathJumping adds ten per path, at indices 10k to
        /// 10k+9 for the k-th jumping path.
        /// </summary>
        public struct JumpPoint
        {
            public GameObject m_platform;
            /// <summary>
            /// Path parameter where the jump lands, (i+1)/10 for the i-th platform of its path, so
            /// the values run from 0.1 to 1.0.
            /// </summary>
            public float m_jumpEndPathT;
        };
        /// <summary>
        /// One scheduled jump in game time, created in order by PopulatePathJumping() and judged in
        /// order by CheckStartJump.
        /// </summary>
        public struct JumpPointTiming
        {
            /// <summary>
            /// Seconds from game start at which the jump is due. Offsets only grow from one entry
            /// to the next, because each entry adds a positive gap to the previous one.
            /// </summary>
            public float m_timeOffset;
            /// <summary>
            /// Display indicator created for this jump. It is null when there is no jumping
            /// display, and its length is read when judging held inputs.
            /// </summary>
            public JumpingAvatarSpriteAnimator m_indicator;
            public JumpPopulationData m_populationData;
        };
        /// <summary>
        /// Order matters: results are produced by casting an index into m_jumpData, so reordering
        /// the values changes which window maps to which result.
        /// </summary>
        public enum JumpType
        {
            Great,
            Good,
            Missed,
            NotJumping
        };

        /// <summary>
        /// Used by SpawnFuelHoop for games that are neither hole-in-the-wall nor Jumping. The next
        /// field is used for Jumping games, while hole-in-the-wall hoops come from the current
        /// region instead.
        /// </summary>
        public PickupManager.PickupInfo m_fuelhoopsInfo;        // information about how to draw pickups    
        public PickupManager.PickupInfo m_fuelhoopsJumpInfo;        // information about how to draw pickups    
        public PickupManager m_fuelHoopManager;                 // this manages the drawing of FuelHoops
        public PickupManager m_pickupManager;                   // this manages the drawing and updating of pickups, using the pool we create above
        public PickupManager m_pathMarkerManager;               // this manages the drawing of path markers as dust trail
        public PickupManager m_obstacleManager;                 // this manages the drawing of obstacles
        public PickupManager m_barrierManager;                  // this manages the drawing of barriers
        public PickupManager m_thrownObstacleManager;           // this manages the drawing of thrown obstacles
        /// <summary>
        /// A single shared Section that every PopulatePath call reconfigures with SetExercise.
        /// PopulatePathFlying reads its offsets, so it only describes the section populated most
        /// recently.
        /// </summary>
        public Section m_section;

        /// <summary>
        /// All six-entry tables here are indexed directly by m_currentDifficultyTier, which starts
        /// at 1. Tiers 0 to 5 are in range; any tier of 6 or more throws on lookup.
        /// </summary>
        [FixedSizeArray(6)]
        public int[] m_numOfFuelHoops = new int[6];             // number of FuelHoops per section for each difficulty level
        [FixedSizeArray(6)]
        public int[] m_obstaclePerSection = new int[6];         // number of Obstacles per section for each difficulty level
        [FixedSizeArray(6)]
        public int[] m_pickupsPerSection = new int[6];          // number of Pickups per section for each difficulty level
        [FixedSizeArray(6)]
        public float[] m_pathWidth = new float[6];                // width (in tiles) of the projected path for each difficulty level; larger number = easier
        [FixedSizeArray(6)]
        public float[] m_pathWidthColisionX = new float[6];       // the notional width of player collision with obstacles; smaller number = easier
        [FixedSizeArray(6)]
        public float[] m_pathWidthColisionY = new float[6];       // the notional height of player collision with obstacles; smaller number = easier

        /// <summary>
        /// Every non-null label gets the tier number each time SetDifficulty runs.
        /// </summary>
        public UILabel[] m_diffBannerLabels = new UILabel[0];
        public UILabel m_debugDiffHUD;                          // debug display the current difficulty
        public float m_addedYOffset = 5;                        // Path height adjustment
        public float m_pathXsize = 7;                           // x size (in tiles) of the projected path
        public float m_pathYsize = 5;                           // y size (in tiles) of the projected path
        /// <summary>
        /// Run by the second SetDifficulty call when a playlist exists; otherwise that call runs
        /// m_changeDiffActionList instead.
        /// </summary>
        public GameObject m_initialDiffActionList;
        public GameObject m_changeDiffActionList;
        /// <summary>
        /// Filled with the fraction of the exercise length still remaining, written on each
        /// position update.
        /// </summary>
        public UISprite m_completePie;
        public UILabel m_completeLabel;

        /// <summary>
        /// One prefab is picked at random for each platform. With an empty array, jump points are
        /// still created but have no platform object.
        /// </summary>
        public GameObject[] m_jumpingPlatforms = new GameObject[0];
        public float m_jumpingPlatformYOffset = -1.0f;
        [FixedSizeArray(6)]
        public JumpingDifficultyZone[] m_jumpingDifficultyZone = new JumpingDifficultyZone[6];

        /// <summary>
        /// Optional: each use is null-checked, and without it indicators are null and no jump
        /// feedback is shown.
        /// </summary>
        public JumpingGameDisplay m_jumpingGameDisplay;

        /// <summary>
        /// Spawned near the player when a jumping game finishes; flying games use the region's
        /// finish line object instead.
        /// </summary>
        public Transform m_dropDownFinishLineObject;

        private int m_currentDifficultyTier = 1;                // the number of the current difficulty setting, starting at 1
        public int CurrentDifficulty { get { return m_currentDifficultyTier; } }

        /// <summary>
        /// Last whole-second value written to m_completeLabel. The -1 start forces the first write,
        /// since the rounded time left is never negative.
        /// </summary>
        private int m_timeleft = -1;

        private Challenge m_currentChallenge;
        /// <summary>
        /// Position of the saved exercise difficulty between the profile's minimum and maximum, as
        /// computed by GetChallengeDifficulty. Challenge conditions and progress are evaluated at
        /// this value.
        /// </summary>
        private float m_currentChallengeDifficulty;

        private static GameplayManager ms_instance;
        public static GameplayManager Instance { get { return ms_instance; } }

        private bool m_directControls;
        /// <summary>
        /// False until the first flying section is populated. The first section skips its first
        /// obstacle slot, so the game does not open on an obstacle.
        /// </summary>
        private bool m_populatedFirstGamePlaySection;
        private JumpPopulationData m_currentJumpPopulationData;
        /// <summary>
        /// Index of the last successfully started jump; -1 means none yet. The next scheduled jump
        /// to judge is m_currentJump + m_missedJumps + 1, because misses advance the schedule
        /// without a jump.
        /// </summary>
        private int m_currentJump = -1;
        /// <summary>
        /// Both arrays start empty and are allocated on first use by the jumping population
        /// methods; a zero length is how the code tells that nothing has been built yet.
        /// </summary>
        private JumpPoint[] m_jumpPoints = new JumpPoint[0];
        private JumpPointTiming[] m_jumpPointsTiming = new JumpPointTiming[0];
        /// <summary>
        /// Starts from the exercise group data in Start and again on each mode change; anything
        /// that sets it between those points keeps its value until then.
        /// </summary>
        public bool DirectControls
        {
            get { return m_directControls; }
            set { m_directControls = value; }
        }
        /// <summary>
        /// Guard that makes GameComplete run its end-of-game work only once, even if it is called
        /// again when a jumping game's time runs out.
        /// </summary>
        private bool m_runEndGameActions = false;
        private ExerciseManager.ExerciseModeTableEntry m_exerciseModeData=null;
        private ExerciseManager.ExerciseGroupTableEntry m_exerciseGroupData;
        private uint m_highscore;
        /// <summary>
        /// Passed by reference into the fuel hoop manager's pickup test, which can advance it
        /// between calls.
        /// </summary>
        private int m_expectedFuelHoopPickupIndex;
        /// <summary>
        /// Despite the name, this holds the current run of hoops passed in a row. It is reset on a
        /// miss, and only the session field keeps the maximum.
        /// </summary>
        private int m_maxConsecutiveFuelHoops;
        private int m_fuelHoopsHit;
        /// <summary>
        /// Hoop total from GetFuelHoopAmount at Start, used as the divisor in
        /// GetFuelHoopPercentage.
        /// </summary>
        private int m_fuelHoopsSpawned;
        private int m_missedJumps;
        /// <summary>
        /// Count of SetDifficulty calls, which decides which action list the call runs.
        /// </summary>
        private int m_numDifficultySets;
        /// <summary>
        /// Pickups chosen by SpawnPickup outside twist groups. Once it passes the session's dropped
        /// count, further pickups are not added.
        /// </summary>
        int m_actualPickupsDropped;
        /// <summary>
        /// Next write position in m_jumpPoints. It advances by ten per jumping path and is never
        /// reset.
        /// </summary>
        int m_currentPopulationJumpIndex;
        /// <summary>
        /// Number of timing entries that count toward the game. It covers those due before the
        /// exercise length ends, plus the first one after it; the end time is that last entry's
        /// offset.
        /// </summary>
        int m_currentPopulationJumpIndexTiming;
        Transform m_finishLine;
        bool m_leadInTimerVisible;
        /// <summary>
        /// Handle of the running show or hide action list, kept so a change of visibility can
        /// cancel it first.
        /// </summary>
        ulong m_leadInTimerActionHandle;
        /// <summary>
        /// Pickup count seen at the last non-twist spawn, so a power-up pickup is offered at most
        /// once for each count value.
        /// </summary>
        private int m_lastPlayerNumPickups;
        /// <summary>
        /// Number last shown on the lead-in timer. It is reset to -1 each time the timer is shown,
        /// so the first countdown value is written.
        /// </summary>
        private int m_lastLeadInTime = -1;
        public UISprite m_challengeProgressSprite;      // progress bar for the active progression challenge

        public GameObject m_leadInTimerShowActions;
        public GameObject m_leadInTimerHideActions;
        public UILabel m_leadInTimer;
        public GameObject m_challengeIntroductionActionList;
        public GameObject m_challengeIntroductionMiniSquatActionList;
        public GameObject m_challengeCompletedActionList;
        public GameObject m_challengeFailedActionList;
        public UILabel m_challengeConditionLabel;
        public UILabel m_challengeProgressBarDescriptionLabel;
        /// <summary>
        /// Registers this component as the shared instance. A later Awake on another manager
        /// replaces it, and OnDestroy only clears the reference while it still points here.
        /// </summary>
        protected virtual void Awake()
        {
            ms_instance = this;
        }
        /// <summary>
        /// Removes the mode-change handler added at the end of Start, so ExerciseManager stops
        /// calling into a destroyed component. It then clears the static reference only if it
        /// belongs to this object.
        /// </summary>
        protected void OnDestroy()
        {
            if (ExerciseManager.Instance != null)
            {
                ExerciseManager.Instance.OnExerciseModeChanged -= OnExerciseModeChanged;
            }

            if (ms_instance == this)
            {
                ms_instance = null;
            }
        }
        /// <summary>
        /// Order matters here. The exercise data must be read before any of the Get helpers below,
        /// which read m_exerciseModeData and m_exerciseGroupData. The challenge difficulty must be
        /// computed before the label is formatted, because the label rounds the condition value at
        /// that difficulty.
        /// </summary>
        protected virtual void Start()
        {
            m_exerciseGroupData = ExerciseManager.Instance.CurrentExerciseGroupData();//sets the settings from the group
            m_exerciseModeData = ExerciseManager.Instance.CurrentExerciseModeData();//sets the settings from the exercise itself

            m_currentChallenge = SaveGameManager.Instance.CurrentSessionGame.m_challenge;
            m_directControls = m_exerciseGroupData.m_directControls;

            // The jumping display is activated only for Jumping games outside the free mini-squat
            // mode; in every other case it stays inactive.
            if (m_jumpingGameDisplay != null && m_exerciseModeData.m_gameType == ExerciseManager.GameType.Jumping && ExerciseManager.Instance.CurrentExerciseMode != ExerciseManager.ExerciseMode.SpecialMiniSquatFree)
            {
                m_jumpingGameDisplay.Activate();
            }

            // prepare lead-in timer
            m_leadInTimerActionHandle = ActionListManager.Execute(m_leadInTimerHideActions, true, false);
            // The timer starts hidden. The handle of the hide list is kept so
            // UpdateGameStateForNewPosition can cancel it when the countdown is first shown.
            m_leadInTimerVisible = false;

            // A non-replay challenge already completed at this tier in an earlier game is dropped.
            // No intro, progress or completion lists then run for it; replay challenges stay
            // active.
            bool completedBefore = HasCurrentExerciseGroupCompletedChallengeBefore();
            if(completedBefore && m_currentChallenge != null)
            {
                if(m_currentChallenge.IsReplayChallenge == false)
                {
                    m_currentChallenge = null;//when this challenge has been completed let it be null
                }
            }

            //set the scores at the end of the game
            GetChallengeHighscore();
            // Like the highscore scan above, these run for their side effect. Each writes the best
            // value from the player's earlier games of this exercise group into the current
            // session game, and the return values are ignored.
            GetChallengeLinescore();
            GetChallengeContiniousLinescore();
            GetChallengeHoopScore();

            // The spawn total is stored both here, as the divisor for the hit percentage, and in
            // the session for saving.
            m_fuelHoopsSpawned = GetFuelHoopAmount();
            SaveGameManager.Instance.CurrentSessionGame.m_noofHoopPickupsDropped = m_fuelHoopsSpawned;
            // This session value caps how many pickups SpawnPickup actually adds. A jumping game
            // overwrites it once its schedule is built.
            SaveGameManager.Instance.CurrentSessionGame.m_noofPickupsDropped = GetPickupAmount();
            // GetJumpAmount returns 0 unless m_currentJumpPopulationData already exists, which it
            // does only after the jump schedule has been built.
            SaveGameManager.Instance.CurrentSessionGame.m_noofJumps = GetJumpAmount();
            m_currentChallengeDifficulty = GetChallengeDifficulty();
            Debug.Log("Have we completed a challenge in difficulty tier " + m_currentDifficultyTier + "  before? " + completedBefore + " chose challenge " + (m_currentChallenge != null) + " of exercise group " + m_exerciseGroupData.m_title);
            if (m_currentChallenge != null)
            {
                FormatChallengeConditionLabel();
                
                // Clears the just-completed flag on the challenge object before this game's intro
                // runs.
                m_currentChallenge.IsJustCompleted = false;

                // The Special village group gets its own intro list; every other group uses the
                // standard one.
                if(m_exerciseGroupData.m_villageGroup == ExerciseManager.VillageExerciseGroup.Special)
                {
                    ActionListManager.Execute(m_challengeIntroductionMiniSquatActionList);
                }
                else
                {
                    ActionListManager.Execute(m_challengeIntroductionActionList);
                }
            }

            // Subscribed last, after all the settings above are read; OnDestroy removes the
            // handler.
            if (ExerciseManager.Instance != null)
            {
                ExerciseManager.Instance.OnExerciseModeChanged += OnExerciseModeChanged;
            }
        }
        
        /// <summary>
        /// Classifies the challenge by the name of the save variable its condition tests. The four
        /// sensor-quality names return true and anything else returns false. It needs a current
        /// challenge, so callers check m_currentChallenge first.
        /// </summary>
        public bool IsMPIChallenge()
        {
            bool isMPI = false;
            string requirement = m_currentChallenge.GetConditionVariable();
            switch (requirement)
            {
                case "m_sensorAccuracy":
                    @isMPI = true;
                    break;
                case "m_sensorSmoothness":
                    @isMPI = true;
                    break;
                case "m_sensorIsolation":
                    @isMPI = true;
                    break;
                case "m_sensorMPI":
                    @isMPI = true;
                    break;
                default:
                    break;
            }

            return isMPI;
        }

        /// <summary>
        /// Same lookup as IsMPIChallenge with one extra name, m_noofObstaclesHit. Every MPI
        /// challenge therefore needs a bar, and an obstacle-count challenge needs one without being
        /// MPI.
        /// </summary>
        public bool ChallengeNeedsBar()
        {
            bool shouldHaveBar = false;
            string requirement = m_currentChallenge.GetConditionVariable();
            switch (requirement)
            {
                case "m_sensorAccuracy":
                    @shouldHaveBar = true;
                    break;
                case "m_sensorSmoothness":
                    @shouldHaveBar = true;
                    break;
                case "m_sensorIsolation":
                    @shouldHaveBar = true;
                    break;
                case "m_noofObstaclesHit":
                    @shouldHaveBar = true;
                    break;
                case "m_sensorMPI":
                    @shouldHaveBar = true;
                    break;
                default:
                    break;
            }

            return shouldHaveBar;
        }

        /// <summary>
        /// Fills both challenge labels: the top label gets the localized CHALLENGE prefix and the
        /// progress-bar label gets the bare text. A non-MPI description takes the condition value
        /// at the current challenge difficulty, rounded to a whole number, so 12.6 shows as 13. MPI
        /// challenges use the description from the current exercise mode instead.
        /// </summary>
        private void FormatChallengeConditionLabel()
        {
            if(m_currentChallenge != null)
            {
                if(IsMPIChallenge() == false)
                {
                    m_challengeConditionLabel.text = Localization.Localize("CHALLENGE") + " " + Localization.Localize(m_currentChallenge.Description, Mathf.RoundToInt(m_currentChallenge.GetConditionValue(m_currentChallengeDifficulty)));
                    m_challengeProgressBarDescriptionLabel.text = Localization.Localize(m_currentChallenge.Description, Mathf.RoundToInt(m_currentChallenge.GetConditionValue(m_currentChallengeDifficulty)));
                }
                else
                {
                    string descriptionText = ExerciseManager.Instance.CurrentExerciseMode.GetMPIChallengeDescription();
                    m_challengeConditionLabel.text = descriptionText;
                    m_challengeProgressBarDescriptionLabel.text = descriptionText;
                }
            }
        }

        /// <summary>
        /// Reloads the group and mode settings and the control style when ExerciseManager reports a
        /// new mode. Paths that are already populated keep the content built from the old settings.
        /// </summary>
        private void OnExerciseModeChanged(ExerciseManager.ExerciseMode exerciseMode)
        {
            m_exerciseGroupData = ExerciseManager.Instance.CurrentExerciseGroupData();//sets the settings from the group
            m_exerciseModeData = ExerciseManager.Instance.CurrentExerciseModeData();//sets the settings from the exercise itself
            m_directControls = m_exerciseGroupData.m_directControls;
            Debug.LogError("The exercise mode changed. What what?");
        }

        //clears all paths in all managers
        public void ClearAllPaths()
        {
            // Each manager reference is optional and unassigned ones are skipped, so scenes
            // without barriers or markers can still clear their paths.
            if (m_pickupManager != null)
                m_pickupManager.ClearAllPaths();

            if ( m_pathMarkerManager != null )
                m_pathMarkerManager.ClearAllPaths();

            if (m_obstacleManager != null)
                m_obstacleManager.ClearAllPaths();

            if (m_fuelHoopManager != null)
                m_fuelHoopManager.ClearAllPaths();

            if (m_barrierManager != null)
                m_barrierManager.ClearAllPaths();
        }

        //clears all pickups on a given path in all managers
        public void ClearPath(Path path)
        {
            // Same null-guarded fan-out as ClearAllPaths, limited to the items each manager holds
            // for the given path.
            if (m_pickupManager != null)
                m_pickupManager.ClearPath(path);

            if ( m_pathMarkerManager != null )
                m_pathMarkerManager.ClearPath(path);

            if (m_obstacleManager != null)
                m_obstacleManager.ClearPath(path);

            if (m_fuelHoopManager != null)
                m_fuelHoopManager.ClearPath(path);

            if (m_barrierManager != null)
                m_barrierManager.ClearPath(path);
        }
        //set the diificulty and update hud
        public void SetDifficulty(int newdiff)
        {
            // Stores the tier, updates the labels, and picks an action list from the call count.
            // The first call runs no list, the second runs the initial list when a playlist exists
            // (otherwise the change list), and later calls run the change list only on a real
            // change. For example, calls with 1, 1, 3 run nothing, then the initial or change
            // list, then the change list.
            bool diffChanged = false;
            if ( newdiff != m_currentDifficultyTier )
            {
                m_currentDifficultyTier = newdiff;
                diffChanged = true;
            }

            if (m_debugDiffHUD != null)
            {
                // Labels show the requested tier even when it matches the current one, so every
                // call refreshes the display.
                m_debugDiffHUD.text = newdiff.ToString("0");
            }

            for ( int i = 0; i < m_diffBannerLabels.Length; i++ )
            {
                if (m_diffBannerLabels[i] != null)
                {
                    m_diffBannerLabels[i].text = newdiff.ToString("0");
                }
            }

            if ( m_numDifficultySets > 0 )
            {
                if ( m_numDifficultySets == 1 )
                {
                    // this is the difficulty we set the game to start at
                    ActionListManager.Execute((ExerciseManager.Instance.PlayListExists()) ? m_initialDiffActionList : m_changeDiffActionList);
                }
                else
                if ( diffChanged )
                {
                    // this is not the first difficulty we have been set to, and we have changed, so run the change sequence
                    ActionListManager.Execute(m_changeDiffActionList);
                }
            }

            // Counted after the checks, so the first call sees zero and the second sees one.
            m_numDifficultySets++;

            //Let the sensormanager know the difficulty level in this session
            if(SensorManager.Instance != null)
            {
                // Only changes reach the sensor manager, so a first call with the default tier 1
                // does not send a tier at all.
                if(diffChanged)
                {
                    SensorManager.Instance.SetGameDifficulty(newdiff);
                }
            }
        }
        //Gets the path width of the current difficulty
        public float GetPathWidth()
        {
            // Reads the per-tier table at the current tier. The two collision getters below follow
            // the same pattern, and each throws for a tier outside the six configured entries.
            return m_pathWidth[m_currentDifficultyTier];
        }
        //Gets the hit width X of the obstacle collider
        public float GetPathWidthCollisionX()
        {
            return m_pathWidthColisionX[m_currentDifficultyTier];
        }
        //Gets the hit width Y of the obstacle collider
        public float GetPathWidthCollisionY()
        {
            return m_pathWidthColisionY[m_currentDifficultyTier];
        }

        /// <summary>
        /// Loads the section file for an explicit index from ZoneManager and fills the path with
        /// it. Without a ZoneManager nothing happens and the path stays empty.
        /// </summary>
        public void PopulatePath(Path path, int sectionIndex)
        {
            if (ZoneManager.Instance != null)
            {
                bool lastSection;
                ExerciseSectionFile sectionFile = ZoneManager.Instance.GetSection(sectionIndex, out lastSection);

                PopulatePath(path, sectionFile, lastSection);
            }
        }

        /// <summary>
        /// Fills the path with the next zone section and returns true, or returns false once the
        /// zone's sections are used up. In Jumping games the length check is skipped and section 0
        /// is loaded every time, so every call succeeds.
        /// </summary>
        public bool PopulateNextPath(Path path)
        {
            ZoneManager manager = ZoneManager.Instance;
            if ((manager != null &&
                manager.NextSectionToPopulate < manager.GetZoneLength()) ||
                m_exerciseModeData.m_gameType == ExerciseManager.GameType.Jumping)
            {
                bool lastSection;
                int index = m_exerciseModeData.m_gameType == ExerciseManager.GameType.Jumping ? 0 : manager.NextSectionToPopulate;
                ExerciseSectionFile sectionFile = manager.GetSection(index, out lastSection);

                PopulatePath(path, sectionFile, lastSection);

                // The path records the running counter rather than the loaded index. In Jumping
                // games successive paths therefore get 0, 1, 2 and so on, while every one of them
                // loads section 0.
                path.m_sectionIndex = manager.NextSectionToPopulate;
                manager.NextSectionToPopulate++;

                return true;
            }

            return false;
        }

        public void PopulatePath(Path path, ExerciseSectionFile sectionFile, bool lastSection)
        {
            ExerciseManager.CameraModeType cameraType = m_exerciseGroupData.m_cameraMode;
            // SetExercise must run before the game-type fill below, because PopulatePathFlying
            // reads m_section's offsets for barrier and obstacle positions.
            m_section.SetExercise(sectionFile);
            path.LogIdealPath(m_section, cameraType, 0);

            
            // Game types other than Flying and Jumping only get the section set and the ideal path
            // logged.
            switch(m_exerciseModeData.m_gameType)
            {
            case ExerciseManager.GameType.Flying:
                PopulatePathFlying(path, lastSection, cameraType);
                    break;
            case ExerciseManager.GameType.Jumping:
                PopulatePathJumping(path, lastSection, cameraType);
                break;
            }
        }

        /// <summary>
        /// Maps a raw accuracy to a graded one. Inputs up to 0.05 give 0.35, inputs from 0.9 upward
        /// give 1.0, and values in between are linear. For example, 0.475 gives (0.425 / 0.85) =
        /// 0.5, and 0.35 + 0.5 × 0.65 = 0.675.
        /// </summary>
        private float GetAccuracyCurve(float normal)
        {
            const float max = 0.05f;
            const float min = 0.35f;
            const float limit = 0.9f;

            return min + (Mathf.Clamp01((normal - max) / (limit - max)) * (1.0f - min));
        }

        /// <summary>
        /// Judges jump input and returns true when a jump starts, with its result, landing path
        /// parameter and accuracy. Without jump points any input is a Great landing at 1. In free
        /// mini-squat mode any input is a Great. Otherwise the current time is compared with the
        /// next scheduled jump. When the schedule, or the free mode's time, is used up, the game is
        /// completed and a finish line spawned. Accuracy is left unchanged when no jump starts.
        /// </summary>
        public bool CheckStartJump(float time, bool jumpInput, float timeSinceDown, out JumpType jumpType, out float jumpFinishedT, ref float accuracy)
        {
            // For example, after three started jumps (m_currentJump 2) and one miss, the next
            // schedule entry to judge is 2 + 1 + 1 = 4.
            int nextJumpIndex = m_currentJump + m_missedJumps + 1;

            // With no jump points, any input is accepted at once. Without input, the code falls
            // through to the mode checks below.
            if (m_jumpPoints.Length == 0)
            {
                if (jumpInput)
                {
                    jumpType = JumpType.Great;
                    jumpFinishedT = 1.0f;

                    // The display is given the timing entry at the current index before it is
                    // incremented, and only when that index lies inside the schedule.
                    if (m_jumpingGameDisplay != null && m_currentJump >= 0 && m_currentJump < m_jumpPointsTiming.Length)
                    {
                        m_jumpingGameDisplay.JumpStarted(m_jumpPointsTiming[m_currentJump], jumpType, 0);
                    }

                    m_currentJump++;

                    return true;
                }
            }

            bool gameFinished = false;

            // Free mini-squat mode: every input is a Great jump, and the schedule is used only to
            // tell when the time is up.
            if (ExerciseManager.Instance.CurrentExerciseMode == ExerciseManager.ExerciseMode.SpecialMiniSquatFree)
            {
                Player player = Player.Instance;

                if (jumpInput)
                {
                    jumpType = JumpType.Great;
                    accuracy = 0.9f;
                    m_currentJump++;
                    // Landing cycles through the ten jump points of a path. After the increment, 0
                    // lands at 0.1, 9 at 1.0, and 10 at 0.1 again.
                    jumpFinishedT = (float)(m_currentJump % 10 + 1) / 10.0f;

                    if(player != null)
                    {
                        // Jump speed comes from the tier alone in this mode; tiers outside 1 to 5
                        // get the default case.
                        switch(m_currentDifficultyTier)
                        {
                            case 1:
                                player.m_jumpSpeed = 10f;
                                break;
                            case 2:
                                player.m_jumpSpeed = 14f;
                                break;
                            case 3:
                                player.m_jumpSpeed = 17f;
                                break;
                            case 4:
                                player.m_jumpSpeed = 20f;
                                break;
                            case 5:
                                player.m_jumpSpeed = 25f;
                                break;
                            default:
                                player.m_jumpSpeed = 15f;
                                break;
                        }
                    }

                    return true;
                }

                if(player != null)
                {
                    // The end time is the offset of the last counted schedule entry. With no
                    // entries it is 0, so the game finishes on the first call without input.
                    float endtime = m_currentPopulationJumpIndexTiming <= 0 ? 0f : m_jumpPointsTiming[m_currentPopulationJumpIndexTiming - 1].m_timeOffset;
                    float timeleft = endtime - player.JumpingGameTimeElapsed;
                    
                    if(timeleft <= 0f)
                    {
                        gameFinished = true;
                    }
                }
            }
            else
            if (nextJumpIndex < m_currentPopulationJumpIndexTiming)
            {
                // Scheduled mode applies while the next jump index is below the counted schedule
                // length. Once every counted entry has been judged, the else branch below finishes
                // the game.
                JumpPointTiming jumpPoint = m_jumpPointsTiming[nextJumpIndex];
                JumpPopulationData jumpPopulationData = jumpPoint.m_populationData;

                // A signed offset: negative when the check comes before the scheduled time,
                // positive after it.
                float t = time - jumpPoint.m_timeOffset;

                float timeWindow = 0;
                float totalTimeWindow = 0;

                // The sum of every entry's window, Missed and NotJumping included; it is the scale
                // used for accuracy below.
                for (int j = 0; j < jumpPopulationData.m_jumpData.Length; j++)
                {
                    totalTimeWindow += jumpPopulationData.m_jumpData[j].m_timeWindow;
                }


                // The first result whose running window contains the input wins. For example, with
                // windows 0.2, 0.3 and 0.5, an input at t = 0.6 fails the first two checks (0.2
                // and 0.5) and is judged Missed at 1.0.
                for (int i = 0; i < jumpPopulationData.m_jumpData.Length; i++)
                {
                    bool validJump = false;
                    bool holdingJump = false;
                    timeWindow += jumpPopulationData.m_jumpData[i].m_timeWindow;

                    if (jumpInput)
                    {
                        // A negative timeSinceDown skips the held-time test, so only the offset
                        // from the scheduled time decides.
                        if (timeSinceDown < 0)
                        {
                            if (Mathf.Abs(t) <= (timeWindow))
                            {
                                validJump = true;
                            }
                        }
                        else
                        {
                            // jumpTime is how long the indicator takes to pass at the display's
                            // speed. The held time, corrected by t, must fall within timeWindow of
                            // it; with jumpTime 2 and window 0.5, timeSinceDown - t must lie
                            // between 1.5 and 2.5.
                            float jumpTime = jumpPoint.m_indicator.GetLength() / m_jumpingGameDisplay.GetUnitsPerSecond();
                            // depending on starting speed of the indicator, the player may need to wait for it to cross the barrier first

                            if (timeSinceDown - t > jumpTime - timeWindow &&
                                timeSinceDown - t < jumpTime + timeWindow)
                            {
                                if (Mathf.Abs(t) <= (timeWindow))
                                {
                                    validJump = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without input, only the last entry is checked. Once t passes the full
                        // running window, the jump is forced to count as missed through
                        // holdingJump.
                        if (i == jumpPopulationData.m_jumpData.Length - 1)
                        {
                            if (t > timeWindow)
                            {
                                holdingJump = true;
                            }

                            // In long-squat mode a jump can also be forced to a miss before the
                            // window has passed. This happens when the held time does not match
                            // jumpTime and t is later than -(jumpTime - timeWindow).
                            if (m_exerciseModeData.m_longSquats)
                            {
                                float jumpTime = jumpPoint.m_indicator.GetLength() / m_jumpingGameDisplay.GetUnitsPerSecond();

                                if (!(timeSinceDown - t > jumpTime - timeWindow &&
                                      timeSinceDown - t < jumpTime + timeWindow))
                                {
                                    // did not hit perfect down time
                                    if (!(-t > jumpTime - timeWindow))
                                    {
                                        // limit the amount of time the player can let go for
                                        holdingJump = true;
                                    }
                                }
                            }
                        }
                    }

                    // The loop index becomes the result. A forced result (holdingJump) is then
                    // rewritten to Missed below, whatever index it stopped at.
                    if (validJump || holdingJump)
                    {
                        jumpType = (JumpType)i;
                        if (jumpType == JumpType.Missed)
                        {
                            accuracy = 0.0f;
                        }
                        else
                        {
                            // Raw accuracy falls off linearly with the offset across the total
                            // window and is then graded. For example, t = 0.5 over a total of 1.0
                            // gives 0.5 raw and about 0.69 after the curve.
                            accuracy = 1 - (Mathf.Abs(t) / totalTimeWindow);
                            accuracy = GetAccuracyCurve(accuracy);
                        }
                        // Landing comes from the jump point after the current one, which is where
                        // the player is heading if the jump is valid.
                        jumpFinishedT = m_jumpPoints[m_currentJump+1].m_jumpEndPathT;

                        // A valid jump advances m_currentJump. A miss advances m_missedJumps
                        // instead, so the next schedule entry is judged while the landing target
                        // stays the same.
                        if (validJump)
                        {
                            m_currentJump++;
                        }
                        else
                        {
                            jumpType = JumpType.Missed;
                            jumpFinishedT = 0;
                            m_missedJumps++;
                        }

                        if (m_jumpingGameDisplay != null)
                        {
                            // The display is told about both started and missed jumps, with the
                            // accuracy set above.
                            m_jumpingGameDisplay.JumpStarted(jumpPoint, jumpType, accuracy);
                        }

                        Player player = Player.Instance;

                        if (player != null)
                        {
                            // Long-squat mode uses a fixed jump speed in place of the batch's
                            // configured one.
                            if (m_exerciseModeData.m_longSquats)
                            {
                                player.m_jumpSpeed = 15f;
                            }
                            else
                            {
                                player.m_jumpSpeed = jumpPopulationData.m_playerJumpSpeed;
                            }

                            if (jumpPopulationData.m_adaptPlayerJumpSpeed)
                            {
                                // adapt the player speed to fit the next jump within the window period
                                if (nextJumpIndex < m_currentPopulationJumpIndex - 1)
                                {
                                    if (m_jumpPoints[m_currentJump + 1].m_platform != null)
                                    {
                                        float timeTillNextJump = 0.0f;

                                        // In long-squat mode after the first jump, the time is
                                        // measured from the current entry instead of the following
                                        // one.
                                        if (m_exerciseModeData.m_longSquats && m_currentJump != -1)
                                        {
                                            // this is removing the hold requirement time in longsquat
                                            timeTillNextJump = m_jumpPointsTiming[m_currentJump].m_timeOffset - m_jumpPointsTiming[nextJumpIndex].m_timeOffset;
                                        }
                                        else
                                        {
                                            timeTillNextJump = m_jumpPointsTiming[m_currentJump + 1].m_timeOffset - m_jumpPointsTiming[nextJumpIndex].m_timeOffset;
                                        }

                                        // The window, the waiting time and the current lateness
                                        // are removed from the gap to the next scheduled jump. For
                                        // example, a gap of 4, t 0.5, total window 1 and waiting
                                        // 0.5 leave 2 seconds, so platforms 30 apart need speed
                                        // 15. If nothing is left, the base speed is kept.
                                        timeTillNextJump -= (t + jumpPopulationData.m_totalTimeWindow + jumpPopulationData.m_waitingTimeBetweenJumps);
                                        if(timeTillNextJump > 0)
                                        {
                                            Vector3 platformDist = m_jumpPoints[m_currentJump + 1].m_platform.transform.position - m_jumpPoints[m_currentJump + 2].m_platform.transform.position;
                                            float distance = platformDist.magnitude;

                                            player.m_jumpSpeed = distance / timeTillNextJump;
                                        }
                                    }
                                }
                            }
                        }

                        // A miss returns false even though its outputs and the display were
                        // updated.
                        return validJump;
                    }
                }
            }
            else
            {
                gameFinished = true;
            }

            // GameComplete returns early after its first run, but the finish line is created on
            // every call that reaches this point.
            if (gameFinished)
            {
                GameComplete();

                Player player2 = Player.Instance;

                if (player2 != null)
                {
                    m_finishLine = Instantiate(m_dropDownFinishLineObject, player2.transform.position, player2.transform.rotation) as Transform;
                    m_finishLine.parent = transform;

                    // The Instantiate position is replaced here: the line sits 2 above and 2 ahead
                    // on world z of the player, with the player's rotation.
                    Vector3 pos = player2.transform.position;
                    pos.y += 2.0f;
                    pos.z += 2.0f;

                    m_finishLine.position = pos;
                    m_finishLine.rotation = player2.transform.rotation;
                }
            }
            
            // No jump started: the result is NotJumping, landing is 0, and the accuracy passed in
            // stays unchanged.
            jumpType = JumpType.NotJumping;
            jumpFinishedT = 0;

            return false;
        }

        /// <summary>
        /// Gives the height of the current jump's arc at a path position. The arc runs from the
        /// previous landing to the current one as a half sine scaled by accuracy. For example,
        /// jumping from 0.2 to 0.3 at pathT 0.25 gives t 0.5, sin(π/2) = 1, and full height: 9.5 at
        /// accuracy 1, or 7.125 for a Good.
        /// </summary>
        public float GetJumpHeight(float pathT, JumpType jumpType, float accuracy)
        {
            float startT = 0.0f;
            if (m_currentJump > 0)
            {
                startT = m_jumpPoints[m_currentJump-1].m_jumpEndPathT;
            }

            float endT = m_jumpPoints[m_currentJump].m_jumpEndPathT;

            // On a new path the previous landing can be 1.0 while the current one is 0.1.
            // Subtracting one turns the start into 0, so the arc spans 0 to 0.1.
            if (startT > endT)
            {
                // Hacky fix, just grab next jump.
                startT--;
            }
            
            
            float t = (pathT-startT) / (endT-startT);
            

            // Peak height runs from 4.5 at accuracy 0 to 9.5 at accuracy 1, and a Good jump is cut
            // to three quarters of that.
            float height = Mathf.Lerp(4.5f, 9.5f, accuracy);
            if(jumpType == JumpType.Good)
                height *= 0.75f;

            float jumpHeight = Mathf.Sin(t * Mathf.PI) * height;

            return jumpHeight;
        }

        /// <summary>
        /// Places numPickups pickups along a jump arc between two path parameters. They are spread
        /// evenly from gap to 1 - gap of the jump, raised on a half-sine arc, and shifted sideways
        /// by the same sine weave the platforms use. Outside Jumping games each added pickup also
        /// raises the session's dropped count.
        /// </summary>
        private void PopulateJump(Path path, float pathStartT, float pathEndT, float gap, PickupManager pickups, PickupManager.PickupInfo pickupInfo, int numPickups )
        {
            if (pickups != null)
            {
                float basePathStartT = pathStartT;
                float basePathEndT = pathEndT;

                for (int i = 0; i < numPickups; i++)
                {
                    float pickupStartT;
                    // With three pickups and a gap of 0.1, the local positions are 0.1, 0.5 and
                    // 0.9. A single pickup is placed at the apex, 0.5.
                    if (numPickups > 1)
                    {
                        pickupStartT = i / (float)(numPickups-1);
                        pickupStartT = Mathf.Lerp(gap, 1.0f-gap, pickupStartT);
                    }
                    else
                    {
                        pickupStartT = 0.5f;
                    }

                    float jumpHeight = 9.5f; // sin(90) * 9.5 = 9.5
                    float height = Mathf.Sin(pickupStartT * Mathf.PI) * jumpHeight;
                    // The height must be computed before this line, because it uses the fraction
                    // within the jump, while the lines after it work in whole-path terms.
                    pickupStartT = Mathf.Lerp(basePathStartT, basePathEndT, pickupStartT);

                    // The sideways weave uses the whole-path parameter, matching the platform
                    // offsets in PopulatePathJumping so pickups line up with platforms.
                    Vector2 offset = new Vector2(Mathf.Sin(pickupStartT * Mathf.PI * 2) * 20.0f, height);

                    Vector3 pos = path.GetPoint(pickupStartT, offset);
                    Vector3 forward = path.GetForward(pickupStartT);

                    if (!pickups.AddPickup(path, pos, 0f, forward, pickupInfo))
                    {
                        DebugHelpers.LogError("Add Pickup failed!");
                    }
                    else
                    {
                        if (m_exerciseModeData.m_gameType != ExerciseManager.GameType.Jumping)
                        {
                            if (SaveGameManager.Instance.CurrentSessionGame != null)
                            {
                                SaveGameManager.Instance.CurrentSessionGame.m_noofPickupsDropped++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the whole jump schedule in batches from the current tier's zone until the time
        /// offsets pass the exercise length plus 60 seconds. It then records how many entries count
        /// toward the game. The array is sized once, from the first batch's jump count.
        /// </summary>
        public void PopulatePathJumping()
        {
            float nextJumpTime = 2.0f;

            float baseTimeOffset = 2.0f;
            
            int length = ExerciseManager.Instance.CurrentExerciseLengthMinutes;
            float seconds = (float)length * 60f;
            int index = 0;
            float timer = 6f;
            float squatWaiter = 2;
            
            float reset = 0;
            // For example, a one-minute exercise keeps adding entries until the offset reaches 120
            // seconds, although only entries up to the first one past 60 count.
            while (seconds + 60f > baseTimeOffset)
            {
                // A new batch is fetched each pass, so each batch can bring its own jump count,
                // speed and windows.
                m_currentJumpPopulationData = m_jumpingDifficultyZone[m_currentDifficultyTier].GetNextZone();
                if (m_jumpPointsTiming.Length == 0)
                {
                    m_jumpPointsTiming = new JumpPointTiming[m_currentJumpPopulationData.m_numJumpsPerSection * 1000];
                }

                for (int i = 0; i < m_currentJumpPopulationData.m_numJumpsPerSection; i++)
                {
                    // In long-squat mode the gap is timer + squatWaiter. Tiers 1 to 3 set fixed
                    // values for each entry. Tier 4 keeps one random pair for 3 to 5 entries,
                    // since the integer range excludes 6. Tier 5 picks new random values for each
                    // entry.
                    if(m_exerciseModeData.m_longSquats)
                    {
                        if(reset <= 0)
                        {
                            reset = 1;
                            switch(m_currentDifficultyTier)
                            {
                                case 1:
                                    timer = 4;
                                    squatWaiter = 2;
                                    break;
                                case 2:
                                    timer = 3;
                                    squatWaiter = 3;
                                    break;
                                case 3:
                                    timer = 2;
                                    squatWaiter = 4;
                                    break;
                                case 4:
                                    reset = UnityEngine.Random.Range(3,6);
                                    timer = 3;
                                    squatWaiter = UnityEngine.Random.Range(2f,5f);
                                    break;
                                case 5:
                                    timer = UnityEngine.Random.Range(2f,3f);
                                    squatWaiter = UnityEngine.Random.Range(2f,5f);
                                    break;
                                default:
                                    timer = 2;
                                    squatWaiter = 2;
                                    break;
                            }
                        }
                        reset--;
                    }

                    if (m_exerciseModeData.m_longSquats)
                    {
                        baseTimeOffset += timer + squatWaiter;
                    }
                    else
                    {
                        // At i == 0 the gap from the previous batch is used, because the new
                        // batch's gap is only computed afterwards. With the initial 2, the first
                        // jump falls at 4 seconds.
                        baseTimeOffset += nextJumpTime;
                    }

                    JumpPointTiming timing = new JumpPointTiming();

                    timing.m_timeOffset = baseTimeOffset;
                    // squatWaiter is passed to the indicator even outside long-squat mode, where
                    // it keeps its starting value of 2.
                    timing.m_indicator = m_jumpingGameDisplay == null ? null : m_jumpingGameDisplay.CreateIndicator(m_exerciseModeData.m_longSquats, squatWaiter);
                    timing.m_populationData = m_currentJumpPopulationData;

                    m_jumpPointsTiming[index] = timing;
                    index++;

                    // The gap is set once per batch. It is the configured total if above zero, or
                    // 200 / (jumps × speed) plus waiting time, plus twice the window when speed is
                    // not adapted. For example, 3 jumps at speed 20 with waiting 1 and window 0.5
                    // give 3.33 + 1 + 1 = 5.33 seconds.
                    if (i == 0)
                    {
                        if (m_currentJumpPopulationData.m_totalTimeBetweenJumps > 0)
                        {
                            nextJumpTime = m_currentJumpPopulationData.m_totalTimeBetweenJumps;
                        }
                        else
                        {
                            float dist = 200;
                            nextJumpTime = dist / (m_currentJumpPopulationData.m_numJumpsPerSection * m_currentJumpPopulationData.m_playerJumpSpeed);
                            
                            float fudge = m_currentJumpPopulationData.m_waitingTimeBetweenJumps;
                            if (!m_currentJumpPopulationData.m_adaptPlayerJumpSpeed)
                            {
                                fudge += m_currentJumpPopulationData.m_totalTimeWindow * 2;
                            }
                            nextJumpTime += fudge;
                        }
                    }

                    // Tracks the count of entries due before the exercise length ends. The count
                    // stops growing once offsets pass it.
                    if(seconds > baseTimeOffset)
                    {
                        m_currentPopulationJumpIndexTiming = index;
                    }
                }
            }
            // One more entry past the length is included. With entries at 4, 7, …, 58, 61 for 60
            // seconds, 19 entries are due before the end and the count becomes 20, so the game
            // ends at 61.
            m_currentPopulationJumpIndexTiming = Mathf.Min(index, m_currentPopulationJumpIndexTiming + 1);
            if (SaveGameManager.Instance.CurrentSessionGame != null)
            {
                // Free mini-squat mode stores -1 as the dropped count; other modes store the
                // number of counted jumps.
                if(ExerciseManager.Instance.CurrentExerciseMode == ExerciseManager.ExerciseMode.SpecialMiniSquatFree)
                {
                    SaveGameManager.Instance.CurrentSessionGame.m_noofPickupsDropped = -1;
                }else{
                    SaveGameManager.Instance.CurrentSessionGame.m_noofPickupsDropped = m_currentPopulationJumpIndexTiming;
                }
            }
        }

        /// <summary>
        /// Makes sure the schedule exists, then appends ten jump points for this path. A platform
        /// is placed at each tenth of the path, weaved sideways and randomly turned, and each point
        /// records the landing at the next tenth.
        /// </summary>
        public void PopulatePathJumping(Path path, bool lastSection, ExerciseManager.CameraModeType gameCameraType)
        {
            if (m_jumpPointsTiming.Length == 0)
            {
                PopulatePathJumping();
            }

            // Sized from the batch left over from schedule building, so later batches do not
            // change the capacity.
            if (m_jumpPoints.Length == 0)
            {
                m_jumpPoints = new JumpPoint[m_currentJumpPopulationData.m_numJumpsPerSection * 1000];
            }

            int numJumps = 10;
            for (int i = 0; i < numJumps; i++)
            {
                float startPathT = (float)i / (float)numJumps;
                float endPathT = (float)(i+1) / (float)numJumps;
                // The sideways weave is one full sine period per path with amplitude 20, the same
                // curve PopulateJump uses for pickups.
                Vector2 pathOffset = new Vector2(Mathf.Sin(startPathT * Mathf.PI * 2) * 20.0f, 0.0f);

                GameObject obj = null;
                GameObject prefab = m_jumpingPlatforms.Length <= 0 ? null : m_jumpingPlatforms[Random.Range(0,m_jumpingPlatforms.Length)]; 

                if (prefab != null)
                {
                    obj = Instantiate(prefab) as GameObject;

                    Vector3 pos = path.GetPoint(startPathT, pathOffset);
                    pos.y += m_jumpingPlatformYOffset;
                    obj.transform.Rotate(0, Random.Range(0f, 360f), 0);
                    obj.transform.position = pos;
                    obj.transform.parent = path.transform;

                    // The counter is never reset, so only the first four platforms of the game are
                    // moved into place at once.
                    if(m_currentPopulationJumpIndex < 4)
                    {
                        MoveWhenPlayerNear mwpn = obj.GetComponent<MoveWhenPlayerNear>();
                        if(mwpn != null) mwpn.InstantMove();
                    }
                }

                JumpPoint tempJumpPoint = new JumpPoint();

                tempJumpPoint.m_platform = obj;
                tempJumpPoint.m_jumpEndPathT = endPathT;

                // Written at the running index, so the k-th jumping path fills indices 10k to
                // 10k+9.
                m_jumpPoints[m_currentPopulationJumpIndex] = tempJumpPoint;

                m_currentPopulationJumpIndex++;
            }
        }

        /// <summary>
        /// Gives the midpoint of a jump segment as a path parameter, e.g. index 3 returns 0.35.
        /// Indices of 10 or more return float.MaxValue.
        /// </summary>
        public float GetJumpFuelHoopTime(int jumpIndex)
        {
            int pickups = 10;
            if (jumpIndex >= pickups)
                return float.MaxValue;

            float delta = (float)jumpIndex / (float)pickups;
            float deltaEnd = (float)(jumpIndex + 1) / (float)pickups;
            float t = Mathf.Lerp(delta, deltaEnd, 0.5f);
            return t;
        }

        /// <summary>
        /// Spaces hoops evenly inside a section, leaving both ends free. For example, 4 hoops at a
        /// multiplier of 1 give a divisor of 5 and times 0.2, 0.4, 0.6 and 0.8. A multiplier at or
        /// below zero is treated as 1.
        /// </summary>
        public float GetFuelHoopTime(int fuelHoopIndex)
        {
            float mult = m_exerciseModeData.m_numOfFuelHoopsMult;
            if (mult <= 0)
            {
                mult = 1;
            }

            return (float)(fuelHoopIndex+1) / (float)(m_numOfFuelHoops[m_currentDifficultyTier] * mult + 1);
        }
        //returns the amount of hoops that will spawn when flying
        public int GetFuelHoopAmount()
        {
            // Totals the hoops expected over the run: the per-section count times the multiplier,
            // rounded, times the section count, plus extra terms. For example, tier 2 with 4
            // hoops, multiplier 1, 5 sections and 3 zone lengths gives 20, +1 for the tier above
            // 1, +(2 × 2 + 2) = 27.
            int pathAmount = ZoneManager.Instance.GetTotalSectionCount();
            float numOfFuelHoopsMult = m_exerciseModeData.m_numOfFuelHoopsMult;
            if (numOfFuelHoopsMult <= 0)
            {
                numOfFuelHoopsMult = 1;
            }
            
            int smallfudge = ZoneManager.Instance.ZoneLengths.Length - 1;
            int biggerfudge = 0;
            if (m_currentDifficultyTier < 3)
            {
                biggerfudge = smallfudge * m_currentDifficultyTier + 2;
            }
            else
            {
                biggerfudge = smallfudge * m_currentDifficultyTier + 1;
            }

            int total = Mathf.RoundToInt(m_numOfFuelHoops[m_currentDifficultyTier] * numOfFuelHoopsMult) * pathAmount;
            if (m_currentDifficultyTier > 1)
            {
                total = total + 1;
            }
            return total + biggerfudge;
        }
        //returns the amount of jumps when jumping
        public int GetJumpAmount()
        {
            // The schedule's jump count per section times the section count, or 0 before any jump
            // batch exists.
            int pathAmount = ZoneManager.Instance.GetTotalSectionCount();
            if (m_currentJumpPopulationData != null)
            {
                return Mathf.RoundToInt(m_currentJumpPopulationData.m_numJumpsPerSection) * pathAmount;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Hole-in-the-wall games count their hoops as pickups; other games use the per-tier pickup
        /// count times the section count.
        /// </summary>
        public int GetPickupAmount()
        {
            if (m_exerciseGroupData.m_holeInTheWall)
            {
                return this.GetFuelHoopAmount();
            }
            else
            {
                int pathAmount = ZoneManager.Instance.GetTotalSectionCount();
                return Mathf.RoundToInt(m_pickupsPerSection[m_currentDifficultyTier]) * pathAmount;
            }
        }
        /// <summary>
        /// Hits as a share of the spawn total, e.g. 9 of 12 gives 75.
        /// </summary>
        public float GetFuelHoopPercentage()
        {
            return (float)m_fuelHoopsHit / (float)m_fuelHoopsSpawned * 100;
        }
        /// <summary>
        /// Compares this game's hits with the best earlier game, so it exceeds 100 when the best is
        /// beaten: 12 hits against a best of 10 gives 120. With no earlier hits it returns 0.
        /// </summary>
        public float GetFuelHoopBestPercentage()
        {
            int best = SaveGameManager.Instance.CurrentSessionGame.m_fuelHoopsBest;
            if (best == 0)
            {
                return 0;
            }
            return (float)m_fuelHoopsHit / (float)best * 100;
        }
        /// <summary>
        /// Collected pickups over the session's dropped count, times 100.
        /// </summary>
        public float GetPickupPercentage()
        {
            return (float)SaveGameManager.Instance.CurrentSessionGame.m_noofPickups / (float)SaveGameManager.Instance.CurrentSessionGame.m_noofPickupsDropped * 100;
        }
        
        
        /// <summary>
        /// Adds a hoop with info chosen by game kind. Hole-in-the-wall uses the region's twist hoop
        /// info for the tier, Jumping uses the jump info, and everything else uses the default. It
        /// logs and returns false when the manager rejects the hoop.
        /// </summary>
        public bool SpawnFuelHoop(Path path, Vector3 pos, float twist, Vector3 forward )
        {
            if (m_exerciseGroupData.m_holeInTheWall)
            {
                if (!m_fuelHoopManager.AddPickup(path, pos, twist, forward, InfiniteLandscapeManager.Instance.GetRegion().GetTwistFuelHoopInfo(m_currentDifficultyTier)))
                {
                        DebugHelpers.LogError("Add Fuel Hoop failed!");
                    return false;
                }
            }
            else if (m_exerciseModeData.m_gameType == ExerciseManager.GameType.Jumping)
            {
                if (!m_fuelHoopManager.AddPickup(path, pos, twist, forward, m_fuelhoopsJumpInfo))
                {
                    DebugHelpers.LogError("Add Fuel Hoop failed!");
                    return false;
                }
            }
            else
            {
                if (!m_fuelHoopManager.AddPickup(path, pos, twist, forward, m_fuelhoopsInfo))
                {
                    DebugHelpers.LogError("Add Fuel Hoop failed!");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same end-free spacing as GetFuelHoopTime without a multiplier: 3 pickups give 0.25, 0.5
        /// and 0.75.
        /// </summary>
        public float GetPickupTime(int pickupIndex)
        {
            int numPickups = m_pickupsPerSection[m_currentDifficultyTier];
            return (float)(pickupIndex + 1) / (float)(numPickups + 1);
        }

        /// <summary>
        /// Convenience overload with no twist.
        /// </summary>
        public bool SpawnPickup(Path path, Vector3 pos, Vector3 forward)
        {
            return SpawnPickup(path, pos, 0f, forward);
        }

        /// <summary>
        /// Chooses and adds one pickup. Twist and sitting-twist groups get the region's twist
        /// pickup and do not advance m_actualPickupsDropped. Other groups get a power-up pickup
        /// when the player is one short of a power-up and the count has changed since the last
        /// spawn, and a normal tier pickup otherwise.
        /// </summary>
        public bool SpawnPickup(Path path, Vector3 pos, float twist, Vector3 forward)
        {
            PickupManager.PickupInfo pickupInfo;
            //this is an experimental hook to change the pickup type when you do twist exercises
            if (m_exerciseModeData.m_exerciseGroup == ExerciseManager.ExerciseGroup.TwistTorso ||
                m_exerciseModeData.m_exerciseGroup == ExerciseManager.ExerciseGroup.TwistCombined ||
                m_exerciseModeData.m_exerciseGroup == ExerciseManager.ExerciseGroup.SittingTwist ||
                m_exerciseModeData.m_exerciseGroup == ExerciseManager.ExerciseGroup.SittingCombined)
            {
                pickupInfo = InfiniteLandscapeManager.Instance.GetRegion().GetTwistPickupInfo(m_currentDifficultyTier);
            }
            else
            {
                // For example, needing 5 for a power-up, the player at 4 pickups gets one power-up
                // pickup. The next spawn at the same count gets a normal one, because
                // m_lastPlayerNumPickups is then 4.
                if (Player.Instance.m_pickupCount == Player.Instance.m_numOfPickupForAPowerUp - 1 && 
                    m_lastPlayerNumPickups != Player.Instance.m_pickupCount &&
                    m_exerciseModeData.m_exerciseGroup != ExerciseManager.ExerciseGroup.SpecialMiniSquat)
                {
                    pickupInfo = InfiniteLandscapeManager.Instance.GetRegion().GetPowerupPickupInfo();
                }
                else
                {
                    pickupInfo = InfiniteLandscapeManager.Instance.GetRegion().GetPickupInfo(m_currentDifficultyTier);
                }

                m_actualPickupsDropped++;
                m_lastPlayerNumPickups = Player.Instance.m_pickupCount;
            }

            // Past the session's dropped count, the pickup is not added but the call still returns
            // true.
            if (m_actualPickupsDropped <= SaveGameManager.Instance.CurrentSessionGame.m_noofPickupsDropped)
            {
                if (!m_pickupManager.AddPickup(path, pos, twist, forward, pickupInfo))
                {
                    DebugHelpers.Log("Add Pickup failed!");
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Fills a flying path: barriers along the ideal curve when enabled and the camera is not
        /// top-down, obstacles sorted into plain, shifted and loop groups when enabled, and a
        /// finish line on the last section. It then marks the first section as done.
        /// </summary>
        public void PopulatePathFlying(Path path, bool lastSection, ExerciseManager.CameraModeType cameraType)
        {
            bool holeInTheWall = m_exerciseGroupData.m_holeInTheWall;
            
            if (m_barrierManager != null && m_exerciseModeData.m_useBarriers && cameraType != ExerciseManager.CameraModeType.TopDown)
            {
                // Seven more barriers than obstacles, spaced evenly with both ends free. For
                // example, 3 obstacles give 10 barriers at 1/11 to 10/11.
                int numBarriers = m_obstaclePerSection[m_currentDifficultyTier] + 1 + 6;
                for (int b = 0; b < numBarriers; b++)
                {
                    float barrierT = (float)(b + 1) / (float)(numBarriers + 1);
                    // One offset axis is dropped to suit the camera: the vertical axis for
                    // top-down, the horizontal axis for side view and for SittingCombined.
                    Vector2 barrierOffset = m_section.GetOffset(barrierT, 0);

                    if (cameraType == ExerciseManager.CameraModeType.TopDown)
                    {
                        barrierOffset.y = 0;
                    }
                    else
                    if (cameraType == ExerciseManager.CameraModeType.Side)
                    {
                        barrierOffset.x = 0;
                    }
                    else
                    if (m_exerciseModeData.m_exerciseGroup == ExerciseManager.ExerciseGroup.SittingCombined)
                    {
                        barrierOffset.x = 0;
                    }

                    // The barrier sits 6 units from the curve back toward the centre; an offset of
                    // (0, 10) places it at (0, 4).
                    Vector3 obstPos = path.GetPoint(barrierT, barrierOffset - barrierOffset.normalized * 6);
                    // When the curve is at the centre (squared length below 0.01), normalizing
                    // gives no direction, so a barrier at a fixed position is placed instead.
                    if (barrierOffset.sqrMagnitude < 0.01f)
                    {
                        if (cameraType == ExerciseManager.CameraModeType.TopDown && !holeInTheWall)
                        {
                            // add a right barrier
                            obstPos = path.GetPoint(barrierT, Vector3.right * 6);

                            if (!m_barrierManager.AddPickup(path, obstPos, 0, path.GetForward(barrierT), InfiniteLandscapeManager.Instance.GetRegion().m_rightBarrierInfo, PickupManager.BarrierCollisionType.Right))
                            {
                                DebugHelpers.LogError("Add Barrier failed!");
                            }
                        }
                        else
                        {
                            // add a high barrier
                            obstPos = path.GetPoint(barrierT, Vector3.up * 6);

                            if (!m_barrierManager.AddPickup(path, obstPos, 0, path.GetForward(barrierT), InfiniteLandscapeManager.Instance.GetRegion().m_highBarrierInfo, PickupManager.BarrierCollisionType.High))
                            {
                                DebugHelpers.LogError("Add Barrier failed!");
                            }
                        }
                    }
                    else if (Mathf.Abs(barrierOffset.y) > Mathf.Abs(barrierOffset.x) || holeInTheWall)
                    {
                        if (barrierOffset.y < 0)
                        {
                            // add a high barrier
                            if (!m_barrierManager.AddPickup(path, obstPos, 0, path.GetForward(barrierT), InfiniteLandscapeManager.Instance.GetRegion().m_highBarrierInfo, PickupManager.BarrierCollisionType.High))
                            {
                                DebugHelpers.LogError("Add Barrier failed!");
                            }
                        }
                        else
                        {
                            if (!m_barrierManager.AddPickup(path, obstPos, 0, path.GetForward(barrierT), InfiniteLandscapeManager.Instance.GetRegion().m_lowBarrierInfo, PickupManager.BarrierCollisionType.Low))
                            {
                                DebugHelpers.LogError("Add Barrier failed!");
                            }
                        }
                    }
                    else
                    {
                        if (barrierOffset.x < 0)
                        {
                            if (!m_barrierManager.AddPickup(path, obstPos, 0, path.GetForward(barrierT), InfiniteLandscapeManager.Instance.GetRegion().m_leftBarrierInfo, PickupManager.BarrierCollisionType.Left))
                            {
                                DebugHelpers.LogError("Add Barrier failed!");
                            }
                        }
                        else
                        {
                            if (!m_barrierManager.AddPickup(path, obstPos, 0, path.GetForward(barrierT), InfiniteLandscapeManager.Instance.GetRegion().m_rightBarrierInfo, PickupManager.BarrierCollisionType.Right))
                            {
                                DebugHelpers.LogError("Add Barrier failed!");
                            }
                        }
                    }
                }
            }

            if (m_obstacleManager != null && m_exerciseModeData.m_useBombs)
            {
                //experiment: spawn obstacles in loops
                int numBombs = m_obstaclePerSection[m_currentDifficultyTier];

                // Splits the obstacles into buckets whose parents exist in the region, each taking
                // a share of what remains. For 9 obstacles with all parents: loop 2, index 2 gets
                // 7/3 = 2, index 1 gets 5/2 = 2, plain 3. In hole-in-the-wall, index 2 is zeroed,
                // so index 1 gets 3 and plain 4.
                int[] combos = new int[4];
                if (InfiniteLandscapeManager.Instance.GetRegion().m_parentLoop != null)
                {
                    combos[3] = numBombs / 4;
                }
                if (InfiniteLandscapeManager.Instance.GetRegion().m_parentUpDown != null)
                {
                    combos[2] = (numBombs - combos[3]) / 3;
                }
                if (holeInTheWall)
                {
                    combos[2] = 0;
                }
                if (InfiniteLandscapeManager.Instance.GetRegion().m_parentLeftRight != null)
                {
                    combos[1] = (numBombs - (combos[2] + combos[3])) / 2;
                }
                combos[0] = numBombs - (combos[1] + combos[2] + combos[3]);



                // The first populated section starts at index 1, so it places one obstacle fewer,
                // and one bucket unit is left undrawn.
                int start = 0;
                if (!m_populatedFirstGamePlaySection)
                    start = 1;//we dont want it to start on a hoop

                for (int i = start; i < numBombs; i++)
                {
                    // A weighted draw without replacement: the number is walked through the bucket
                    // sizes and that bucket then shrinks. With sizes {3,2,2,2}, a draw of 4 passes
                    // bucket 0 and lands in bucket 1.
                    int random = UnityEngine.Random.Range(0, combos[0] + combos[1] + combos[2] + combos[3]);
                    int Randomizedcombo = 0;
                    while (random >= combos[Randomizedcombo])
                    {
                        random = random - combos[Randomizedcombo];
                        Randomizedcombo++;
                    }
                    combos[Randomizedcombo]--;
                    Transform parent = null;

                    switch (Randomizedcombo)
                    {
                        case 1:
                            parent = InfiniteLandscapeManager.Instance.GetRegion().m_parentLeftRight;
                            break;

                        case 2:
                            parent = InfiniteLandscapeManager.Instance.GetRegion().m_parentUpDown;
                            break;

                        case 3:
                            parent = InfiniteLandscapeManager.Instance.GetRegion().m_parentLoop;
                            break;

                        default:
                            //the normal down the middle obstacles are spawned
                            break;
                    }


                    // Same end-free spacing as the barriers, using the full obstacle count even
                    // when index 0 is skipped.
                    float obstacleT = (float)(i + 1) / (float)(numBombs + 1);//get the Percent of the way down the track
                    Vector2 obstOffset = m_section.GetOffset(obstacleT, 0);//get the curve position in x,y
                    if (cameraType == ExerciseManager.CameraModeType.Side)
                    {
                        obstOffset.x = 0;
                    }
                    if (holeInTheWall)
                    {
                        obstOffset.x = 0;
                    }
                    if (cameraType == ExerciseManager.CameraModeType.TopDown)
                    {
                        obstOffset.y = 0;
                    }

                    bool magneticBomb = false;
                    Vector3 bombPos = Vector3.zero;

                    switch (Randomizedcombo)
                    {
                        // From tier 3 up, plain obstacles become magnetic and sit 7 rather than 6
                        // units back from the curve.
                        case 0:
                            // normal bomb spawn

                            magneticBomb = m_currentDifficultyTier > 2;
                            float extraBombDist = 6;
                            if (magneticBomb)
                            {
                                extraBombDist++;
                            }

                            // A centred curve has no direction to step back along, so the obstacle
                            // is placed up in side view, or right otherwise, by the same distance.
                            if (obstOffset.sqrMagnitude < 0.01f)
                            {
                                // choose a random lane
                                if (cameraType == ExerciseManager.CameraModeType.Side)
                                {
                                    bombPos = path.GetPoint(obstacleT, Vector3.up * extraBombDist);
                                }
                                else
                                {
                                    bombPos = path.GetPoint(obstacleT, Vector3.right * extraBombDist);
                                }
                            }
                            else
                            {
                                if (!magneticBomb)
                                {
                                    bombPos = path.GetPoint(obstacleT, obstOffset - obstOffset.normalized * extraBombDist);
                                }
                                else
                                {
                                    bombPos = path.GetPoint(obstacleT, obstOffset - obstOffset.normalized * (extraBombDist));
                                }
                            }
                            break;
                        // Bucket 1 shifts 6 units vertically toward the other side of the curve's
                        // y sign; bucket 2 does the same horizontally for x.
                        case 1://Down and Up
                            if (obstOffset.y > 0)
                            {
                                bombPos = path.GetPoint(obstacleT, obstOffset + Vector2.up * -6);
                            }
                            else
                            {
                                bombPos = path.GetPoint(obstacleT, obstOffset + Vector2.up * 6);
                            }
                            break;
                        case 2://left and right
                            if (obstOffset.x > 0)
                            {
                                bombPos = path.GetPoint(obstacleT, obstOffset + Vector2.right * -6);
                            }
                            else
                            {
                                bombPos = path.GetPoint(obstacleT, obstOffset + Vector2.right * 6);
                            }
                            break;
                        // Loop obstacles sit on the curve itself, under the loop parent.
                        case 3://the loop spawns
                            bombPos = path.GetPoint(obstacleT, obstOffset);
                            break;
                    }

                    Vector3 bombForward = path.GetForward(obstacleT);
                    
                    // A null parent override is passed for magnetic obstacles, while the others go
                    // under the bucket's parent, which is null for plain ones.
                    if (magneticBomb)
                    {
                        // magnetic bombs are bombs that start at the very outside and bounce towards the center
                        // they must be spawned outside the section containers because they have awkward motion
                        // so need to make sure they have the container behaviours applied to them

                        if (!m_obstacleManager.AddPickupWithParentOverride(path, bombPos, 0, bombForward, InfiniteLandscapeManager.Instance.GetRegion().m_magneticObstacleInfo, null ))
                        {
                            DebugHelpers.LogError("Add obstacle failed!");
                        }
                    }
                    else if (!m_obstacleManager.AddPickupWithParentOverride( path, bombPos, 0, bombForward, InfiniteLandscapeManager.Instance.GetRegion().GetObstacleInfo(m_currentDifficultyTier), parent ))
                    {
                        DebugHelpers.LogError("Add obstacle failed!");
                    }
                }
            }

            // The finish line is pushed past the path end by the distance the player covers during
            // its blend time, then raised by 3. For example, speed 20 and blend 0.5 give 10 units.
            if (lastSection)
            {
                Vector3 pos = path.GetPoint(1.0f);
                Vector3 forward = path.GetForward(1.0f);

                pos += forward * Player.Instance.m_speed * Player.Instance.m_blendTime;
                pos += Vector3.up * 3;

                Quaternion rot = Quaternion.LookRotation(new Vector3(forward.x,forward.y,forward.z), Vector3.up);
                                
                m_finishLine = Instantiate(InfiniteLandscapeManager.Instance.GetRegion().GetFinishLineObject(), pos, rot) as Transform;
                m_finishLine.parent = transform;
            }

            // Set after the first flying section, so only that section skips its first obstacle.
            m_populatedFirstGamePlaySection = true;
        }

        /// <summary>
        /// Returns the obstacle manager's count of obstacles still ahead of the player.
        /// </summary>
        public int NumberOfBombs()
        {
            return m_obstacleManager.NumberOfPickupsAhead();
        }

        /// <summary>
        /// Places the saved difficulty of the current mode between the profile's minimum and
        /// maximum. For example, 3 between 1 and 5 gives 0.5.
        /// </summary>
        float GetChallengeDifficulty()
        {
            SaveProfileExercises exercises = SaveGameManager.Instance.ActiveSaveProfile.m_exercises;
            ExerciseManager.ExerciseMode emode = ExerciseManager.Instance.CurrentExerciseMode;
            int diff = exercises.GetExerciseDifficulty(emode);
            int min = exercises.GetMinDifficulty();
            int max = exercises.GetMaxDifficulty();

            float curValue = ((float)diff - min) / ((float)max - min);
            return curValue;
        }

        /// <summary>
        /// Ends the session once. The landscape and the player are told the game is over and sensor
        /// capture stops. The challenge is checked and its completed or failed list run. Obstacles
        /// hit still at -1 are stored as 0, and the save game is committed last so all these writes
        /// are kept.
        /// </summary>
        public void GameComplete()
        {
            if (m_runEndGameActions == true)
                return;

            m_runEndGameActions = true;

            if (InfiniteLandscapeManager.Instance != null)
            {
                InfiniteLandscapeManager.Instance.GameComplete_Internal();
            }

            Player player = Player.Instance;
            if (player != null)
            {
                player.StopCapturingSensorData();

                player.GameComplete_Internal();
            }

            if( m_currentChallenge != null)
            {
                // The challenge is checked when this tier has not yet been completed in the
                // session game, or when it is a replay challenge.
                if (!SaveGameManager.Instance.CurrentSessionGame.DifficultyTierCompleted(ExerciseManager.Instance.CurrentExerciseMode, m_currentDifficultyTier)
                    || m_currentChallenge.IsReplayChallenge)
                {
                    // A replay challenge is skipped when the replay recorded last at this tier has
                    // the same index. The lookup uses the tier minus one, so tier 3 reads slot 2.
                    if (SaveGameManager.Instance.CurrentSessionGame.ReplayChallengeLastPlayed(ExerciseManager.Instance.CurrentExerciseGroup, m_currentDifficultyTier) !=
                        ExerciseManager.Instance.CurrentExerciseGroupData().m_replayChallenges.GetIndexOfCurrentChallenge(m_currentDifficultyTier-1,m_currentChallenge) || 
                        m_currentChallenge.IsReplayChallenge == false)
                    {
                        bool challengeCompleted = ExerciseManager.Instance.CheckChallengeForCompletion(
                            m_currentChallenge, 
                            m_currentDifficultyTier,
                            ExerciseManager.Instance.CurrentExerciseMode, 
                            ExerciseManager.Instance.CurrentExerciseGroup,
                            ExerciseManager.Instance.CurrentExerciseGroupData());
                        
                        ActionListManager.Execute(!challengeCompleted ? m_challengeFailedActionList : m_challengeCompletedActionList);
                    }
                }
            }

            if(SaveGameManager.Instance.CurrentSessionGame.m_noofObstaclesHit == -1)
                SaveGameManager.Instance.CurrentSessionGame.m_noofObstaclesHit = 0;

            SaveGameManager.Instance.CommitSaveGame();
        }

        /// <summary>
        /// Removes obstacles within range of the position, if an obstacle manager is assigned.
        /// </summary>
        public void ExplodeBombsInRange(Vector3 pos, float range)
        {
            if (m_obstacleManager != null)
            {
                m_obstacleManager.RemovePickups(pos, range);
            }
        }

        /// <summary>
        /// Returns the gameplay seconds left, never below 0, and reports lead-in seconds through
        /// leadInTime. Jumping games use the end of the counted schedule minus the jumping time
        /// elapsed. Flying games ask ZoneManager using the player's section and path parameter,
        /// remapped while the player is still on lead-in paths, which have negative section
        /// indices.
        /// </summary>
        public float GetTimeLeftWithLeadIn(out float leadInTime)
        {
            leadInTime = 0;

            Player player = Player.Instance;
            if (player == null)
            {
                return 0;
            }

            if(m_exerciseModeData.m_gameType == ExerciseManager.GameType.Jumping)
            {

                float endtime = m_currentPopulationJumpIndexTiming <= 0 ? 0f : m_jumpPointsTiming[m_currentPopulationJumpIndexTiming - 1].m_timeOffset;
                float timeleft = endtime - player.JumpingGameTimeElapsed;
                return Mathf.Max(timeleft, 0);
            }

            if (player.m_path == null)
            {
                return 0;
            }

            float pathT = player.m_pathT;

            // Negative section indices mark countdown paths. The path parameter is remapped here
            // before the remaining time is read.
            if (player.m_path.m_sectionIndex < 0)
            {
                // countdown time still happening
                if (player.m_lastPath == null)
                {
                    // On the first countdown path, the lead-in is the negated remaining time for
                    // that section, and pathT is forced to 1 for the remapping below.
                    leadInTime = -ZoneManager.Instance.GetTimeRemainingInGameplay(player.m_path.m_sectionIndex, pathT);
                    pathT = 1.0f;
                }

                // Refreshes the path's next-path links before they are read.
                player.m_path.FixupNextPaths(false);

                Path[] nextPaths = player.m_path.m_nextPath;
                // If the next path is also a countdown path, progress is squeezed into the first
                // tenth; if the previous one was, it fills the rest. For example, pathT 0.5
                // becomes 0.05 or 0.55.
                if(nextPaths.Length > 0 && nextPaths[0] != null && nextPaths[0].m_sectionIndex == -1)
                {
                    pathT = pathT * 0.1f;
                }else
                if (player.m_lastPath != null && player.m_lastPath.m_sectionIndex == -1)
                {
                    pathT = 0.1f + pathT * 0.9f;
                }
            }

            float timeleftAfter = ZoneManager.Instance.GetTimeRemainingInGameplay(player.m_path.m_sectionIndex, pathT);
            return Mathf.Max(timeleftAfter,0);
        }

        /// <summary>
        /// Same value as GetTimeLeftWithLeadIn with the lead-in dropped.
        /// </summary>
        public float GetTimeLeft()
        {
            float leadInTime;
            float timeleft = GetTimeLeftWithLeadIn(out leadInTime);
            return timeleft;
        }

        /// <summary>
        /// Records a completed challenge in the session game and returns true when it does. A
        /// progression challenge marks its tier completed if it was not already. A replay challenge
        /// stores its index as the last replay at this tier, if that index differs from the stored
        /// one.
        /// </summary>
        private bool CheckCurrentChallengeForCompletion()
        {
            if (m_currentChallenge != null)
            {
                if(SaveGameManager.Instance.CurrentSessionGame == null)
                {
                    return false;
                }

                if (!SaveGameManager.Instance.CurrentSessionGame.DifficultyTierCompleted(ExerciseManager.Instance.CurrentExerciseMode, m_currentDifficultyTier) && 
                    m_currentChallenge.Evaluate(m_currentChallengeDifficulty) &&
                    m_currentChallenge.IsReplayChallenge == false)
                {
                    Debug.LogError("The current progression challenge was considered completed! Saving to the current session game!");
                    SaveGameManager.Instance.CurrentSessionGame.SetDifficultyTierCompleted(ExerciseManager.Instance.CurrentExerciseMode, m_currentDifficultyTier);

                    return true;
                }
                else
                if (SaveGameManager.Instance.CurrentSessionGame.ReplayChallengeLastPlayed(ExerciseManager.Instance.CurrentExerciseGroup, m_currentDifficultyTier) !=
                        ExerciseManager.Instance.CurrentExerciseGroupData().m_replayChallenges.GetIndexOfCurrentChallenge(m_currentDifficultyTier-1,m_currentChallenge)   && 
                    m_currentChallenge.Evaluate(m_currentChallengeDifficulty)&&
                    m_currentChallenge.IsReplayChallenge == true)
                {
                    SaveGameManager.Instance.CurrentSessionGame.SetLastReplayChallenge(ExerciseManager.Instance.CurrentExerciseGroup, m_currentDifficultyTier, ExerciseManager.Instance.CurrentExerciseGroupData().m_replayChallenges.GetIndexOfCurrentChallenge(m_currentDifficultyTier-1,m_currentChallenge));
                    Debug.LogError("The current replay challenge was considered completed! Saving to the current session game!");

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs the challenge progress update on each frame.
        /// </summary>
        void Update()
        {
            UpdateChallenge();
        }
        //Get the progress for one challenge requirement
        void UpdateChallenge()
        {
            // Each frame, the progress bar shows the challenge's progress at the current challenge
            // difficulty, and ExerciseManager is asked whether it is complete. The completed list
            // runs whenever that check reports completion.
            if (m_currentChallenge != null)
            {
                if(SaveGameManager.Instance.CurrentSessionGame == null)
                {
                    return;
                }

                float progress = m_currentChallenge.Progress(m_currentChallengeDifficulty);
                m_challengeProgressSprite.fillAmount = progress;
                bool challengeCompleted = ExerciseManager.Instance.CheckChallengeForCompletion(
                    m_currentChallenge, 
                    m_currentDifficultyTier,
                    ExerciseManager.Instance.CurrentExerciseMode, 
                    ExerciseManager.Instance.CurrentExerciseGroup,
                    ExerciseManager.Instance.CurrentExerciseGroupData());

                if(challengeCompleted)
                {
                    ActionListManager.Execute(m_challengeCompletedActionList);
                }
            }
        }

        /// <summary>
        /// Searches every saved game in the active profile for one that completed a challenge at
        /// the current tier and mode and whose group name resolves to this mode's group. It stops
        /// at the first match.
        /// </summary>
        public bool HasCurrentExerciseGroupCompletedChallengeBefore()
        {
            bool completed = false;

            foreach (SaveSession session in SaveGameManager.Instance.ActiveSaveProfile.m_sessions)
            {
                foreach(SaveSessionGame game in session.m_sessionGames)
                {
                    if(game.HasCompletedChallenge(m_currentDifficultyTier, ExerciseManager.Instance.CurrentExerciseMode) == false)
                    {
                        continue;
                    }

                    ExerciseManager.ExerciseGroup exerciseGroup;
                    // Only the group named in each saved game is compared, so games of other
                    // groups that share the mode are ignored.
                    ExerciseManager.Instance.GetExerciseGroupFromName(game.m_exerciseGroupName, out exerciseGroup);
                    if (exerciseGroup == m_exerciseModeData.m_exerciseGroup)
                    {
                        completed = true;
                        break;
                    }
                }

                if (completed)
                {
                    break;
                }
            }

            return completed;
        }
        /// <summary>
        /// Gives the condition value at the current challenge difficulty, lowered by 0.1 before
        /// completion: 5 becomes 4.9.
        /// </summary>
        public float GetChallengeRequirement(bool beforeCompletion)
        {
            float curValue = m_currentChallenge.GetConditionValue(m_currentChallengeDifficulty);
            curValue -= beforeCompletion ? 0.1f : 0.0f;

            return curValue;
        }
        /// <summary>
        /// Takes the highest score over every saved game of this exercise group, in any mode, and
        /// stores it in the current session game. The three scans below follow the same pattern for
        /// other fields.
        /// </summary>
        public uint GetChallengeHighscore()
        {
            uint highscore = 0;
            foreach (SaveSession session in SaveGameManager.Instance.ActiveSaveProfile.m_sessions)
            {
                foreach (SaveSessionGame game in session.m_sessionGames)
                {
                    ExerciseManager.ExerciseGroup exerciseGroup;
                    ExerciseManager.Instance.GetExerciseGroupFromName(game.m_exerciseGroupName, out exerciseGroup);
                    if (exerciseGroup != m_exerciseModeData.m_exerciseGroup)
                    {
                        continue;
                    }
                    //is the score of the last game higher then our highscore..then that becomes our new highscore
                    if (game.m_score > highscore)
                    {
                        highscore = game.m_score;
                    }
                }

            }
            SaveGameManager.Instance.CurrentSessionGame.m_highscore = highscore;//our current player potentialy has a new highscore
            return highscore;
        }
        /// <summary>
        /// Best total time on the line across earlier games of the group, stored as the session's
        /// best.
        /// </summary>
        public float GetChallengeLinescore()
        {
            float linescore = 0;
            foreach (SaveSession session in SaveGameManager.Instance.ActiveSaveProfile.m_sessions)
            {
                foreach (SaveSessionGame game in session.m_sessionGames)
                {
                    ExerciseManager.ExerciseGroup exerciseGroup;
                    ExerciseManager.Instance.GetExerciseGroupFromName(game.m_exerciseGroupName, out exerciseGroup);
                    if (exerciseGroup != m_exerciseModeData.m_exerciseGroup)
                    {
                        continue;
                    }
                    //is the score of the last game higher then our highscore..then that becomes our new highscore
                    if (game.m_timeOnLineSeconds > linescore)
                    {
                        linescore = game.m_timeOnLineSeconds;
                    }
                }

            }
            SaveGameManager.Instance.CurrentSessionGame.m_bestTimeOnLine = linescore;//our current player potentialy has a new highscore
            return linescore;
        }
        /// <summary>
        /// Longest single continuous stretch on the line across earlier games, stored as the
        /// session's best.
        /// </summary>
        public float GetChallengeContiniousLinescore()
        {
            float linescorecontinious = 0;
            foreach (SaveSession session in SaveGameManager.Instance.ActiveSaveProfile.m_sessions)
            {
                foreach (SaveSessionGame game in session.m_sessionGames)
                {
                    ExerciseManager.ExerciseGroup exerciseGroup;
                    ExerciseManager.Instance.GetExerciseGroupFromName(game.m_exerciseGroupName, out exerciseGroup);
                    if (exerciseGroup != m_exerciseModeData.m_exerciseGroup)
                    {
                        continue;
                    }
                    //is the score of the last game higher then our highscore..then that becomes our new highscore
                    if (game.m_maximumTimeOnLineSeconds > linescorecontinious)
                    {
                        linescorecontinious = game.m_maximumTimeOnLineSeconds;
                    }
                }

            }
            
            SaveGameManager.Instance.CurrentSessionGame.m_bestContTimeOnLine = linescorecontinious;//our current player potentialy has a new highscore
            return linescorecontinious;
        }
        /// <summary>
        /// Most hoops hit in an earlier game of the group. This value is the divisor in
        /// GetFuelHoopBestPercentage.
        /// </summary>
        public int GetChallengeHoopScore()
        {
            int bestHoopsHit = 0;
            foreach (SaveSession session in SaveGameManager.Instance.ActiveSaveProfile.m_sessions)
            {
                foreach (SaveSessionGame game in session.m_sessionGames)
                {
                    ExerciseManager.ExerciseGroup exerciseGroup;
                    ExerciseManager.Instance.GetExerciseGroupFromName(game.m_exerciseGroupName, out exerciseGroup);
                    if (exerciseGroup != m_exerciseModeData.m_exerciseGroup)
                    {
                        continue;
                    }
                    //is the score of the last game higher then our highscore..then that becomes our new highscore
                    if (game.m_fuelHoopsHit > bestHoopsHit)
                    {
                        bestHoopsHit = game.m_fuelHoopsHit;
                    }
                }

            }
            
            SaveGameManager.Instance.CurrentSessionGame.m_fuelHoopsBest = bestHoopsHit;//our current player potentialy has a new highscore
            return bestHoopsHit;
        }

        //updates the timers and tests the player against hoops, pickups and obstacles
        public void UpdateGameStateForNewPosition(Player player, out bool gotPickup, out bool gotPowerup, out bool gotObstacle, out float fluelHoopHitPercent, out bool pickupMissed)
        {
            // Called for each new player position. It updates the lead-in timer, the time pie and
            // the clock, scores hoops, pickups, obstacles and barriers, sets the power-up flag,
            // and passes the elapsed time to the jumping display. Each output flag is cleared
            // before the tests that can set it.
            if (ZoneManager.Instance != null)
            {
                float leadInTime;
                float timeleft = GetTimeLeftWithLeadIn(out leadInTime);

                if (m_exerciseModeData.m_gameType != ExerciseManager.GameType.Jumping)
                {
                    // The timer is hidden when there is no lead-in or during a cutscene. Each
                    // change of visibility cancels the running list first, so show and hide never
                    // run together.
                    if (leadInTime <= 0 || (Player.Instance != null && Player.Instance.IsInCutscene))
                    {
                        if (m_leadInTimerVisible)
                        {
                            ActionListManager.Cancel(m_leadInTimerActionHandle);
                            m_leadInTimerActionHandle = ActionListManager.Execute(m_leadInTimerHideActions);
                            m_leadInTimerVisible = false;
                        }
                    }
                    else
                    {
                        if (!m_leadInTimerVisible)
                        {
                            ActionListManager.Cancel(m_leadInTimerActionHandle);
                            m_leadInTimerActionHandle = ActionListManager.Execute(m_leadInTimerShowActions);
                            m_leadInTimerVisible = true;
                            m_lastLeadInTime = -1;
                        }

                        if (m_leadInTimer != null && m_lastLeadInTime != leadInTime)
                        {
                            // The countdown shows the next whole number above the lead-in, so 2.3
                            // seconds shows 3.
                            m_lastLeadInTime = (int)leadInTime + 1;
                            m_leadInTimer.text = m_lastLeadInTime.ToString();
                        }
                    }
                }

                if (m_completePie != null)
                {
                    // Fraction of the exercise length left, from 1 at the start down to 0.
                    float fill = timeleft / (ExerciseManager.Instance.CurrentExerciseLengthMinutes * 60f);
                    if (m_completePie.fillAmount != fill)
                    {
                        m_completePie.fillAmount = fill;
                    }
                }

                if (m_completeLabel != null)
                {
                    // The label is rewritten only when the rounded second changes, in m:ss form;
                    // 125 seconds shows 2:05.
                    int seconds = Mathf.RoundToInt(timeleft);
                    if (seconds != m_timeleft)
                    {
                        m_timeleft = seconds;
                        int minutes = seconds / 60;
                        m_completeLabel.text = string.Format("{0:D1}:{1:D2}", minutes, seconds - minutes * 60);
                    }
                }
            }

            gotPickup = false;
            gotPowerup = false;
            gotObstacle = false;
            pickupMissed = false;
            fluelHoopHitPercent = 0;

            if (m_exerciseModeData.m_useFuelHoops)
            {
                bool passedHoop = false;
                // A positive result means the player went through a hoop. Passing one extends the
                // streak, and only a full 1.0 counts as a hit. A hit without passing resets the
                // streak.
                fluelHoopHitPercent = m_fuelHoopManager.PlayerPickupTest(player, ref m_expectedFuelHoopPickupIndex, out passedHoop, out gotPowerup);
                if (fluelHoopHitPercent > 0)
                {
                    if (SaveGameManager.Instance.CurrentSessionGame != null)
                    {
                        if (passedHoop)
                        {
                            m_maxConsecutiveFuelHoops++;
                            if (fluelHoopHitPercent == 1.0f)
                            {
                                m_fuelHoopsHit++;
                            }
                            SaveGameManager.Instance.CurrentSessionGame.m_maxConsecutiveFuelHoops = Mathf.Max(m_maxConsecutiveFuelHoops, SaveGameManager.Instance.CurrentSessionGame.m_maxConsecutiveFuelHoops);
                            SaveGameManager.Instance.CurrentSessionGame.m_fuelHoopsHit = m_fuelHoopsHit;
                            Debug.Log("[GamePlayManager] hoops: " + m_fuelHoopsHit + " hoops: " + m_fuelHoopsSpawned);
                        }
                        else
                        {
                            m_maxConsecutiveFuelHoops = 0;
                        }
                    }
                }
                else if (passedHoop)
                {
                    // Passing a hoop with no hit reports -1 to the caller and ends the streak.
                    fluelHoopHitPercent = -1;
                    m_maxConsecutiveFuelHoops = 0;
                }
            }

            SaveGameManager.Instance.CurrentSessionGame.m_hoopPercentage = GetFuelHoopPercentage();
            SaveGameManager.Instance.CurrentSessionGame.m_hoopBestPercentage = GetFuelHoopBestPercentage();

            if (player.m_path != null && player.m_path.Chunk != null)
            {
                // This test writes gotPowerup again, so when it runs its result replaces the one
                // from the hoop test.
                if (m_pickupManager != null && m_pickupManager.PlayerPickupTest(player, out gotPowerup) > 0)
                {
                    gotPickup = true;
                    Debug.Log("pickups: " + SaveGameManager.Instance.CurrentSessionGame.m_noofPickups + " dropped: " + SaveGameManager.Instance.CurrentSessionGame.m_noofPickupsDropped);
                }

                if (m_pickupManager.PlayerPickupMissedTest(player))
                {
                    pickupMissed = true;
                }

                SaveGameManager.Instance.CurrentSessionGame.m_gemPercentage = GetPickupPercentage();

                bool obstaclePowerup = false;
                // Barriers are tested only when no obstacle was hit, so one position reports at
                // most one of the two.
                if (m_obstacleManager != null && m_obstacleManager.PlayerPickupTest(player, out obstaclePowerup) > 0)
                {
                    gotObstacle = true;
                }
                else if (m_barrierManager != null && m_barrierManager.PlayerPickupTest(player, out obstaclePowerup) > 0)
                {
                    gotObstacle = true;
                }

                if (m_exerciseModeData.m_exerciseGroup == ExerciseManager.ExerciseGroup.TwistTorso ||
                    m_exerciseModeData.m_exerciseGroup == ExerciseManager.ExerciseGroup.TwistCombined ||
                    m_exerciseModeData.m_exerciseGroup == ExerciseManager.ExerciseGroup.SittingTwist ||
                    m_exerciseModeData.m_exerciseGroup == ExerciseManager.ExerciseGroup.SittingCombined ||
                    m_exerciseModeData.m_exerciseGroup == ExerciseManager.ExerciseGroup.SpecialMiniSquat)
                {
                    // For these groups the power-up flag is raised on every call while the player
                    // is one pickup short of a power-up.
                    if (Player.Instance.m_pickupCount == Player.Instance.m_numOfPickupForAPowerUp - 1)
                    {
                        gotPowerup = true;
                    }
                }
            }

            if (m_jumpingGameDisplay != null)
            {
                // The display gets the elapsed time, the schedule, and the number of judged jumps
                // minus one, from which it draws the upcoming indicators.
                m_jumpingGameDisplay.SetTimeElapsed(player.JumpingGameTimeElapsed, m_jumpPointsTiming, m_currentJump + m_missedJumps, 10, m_exerciseModeData.m_longSquats);
            }
        }

        /// <summary>
        /// Returns the village group of the exercise group data loaded at Start or at the last mode
        /// change.
        /// </summary>
        public ExerciseManager.VillageExerciseGroup GetExerciseGroup()
        {
            return m_exerciseGroupData.m_villageGroup;
        }

        /// <summary>
        /// Reports whether the active scene is one of the three in-game scenes, checked by name
        /// through the scene-name property.
        /// </summary>
        public bool IsPlaying()
        {
            return Application.loadedLevelName == "In-Game" || Application.loadedLevelName == "In-Game-Match" || Application.loadedLevelName == "In-Game-Snitch";
        }
    }
}
