/*
 * Runs a pose-matching minigame in which the player holds one or more torso or pelvis angles, read
 * from sensors, inside a tolerance for a set time. SetActivePose builds six-slot arrays of target
 * angles, tolerances and animator weights. It uses the pose's sensor tests, the saved range of
 * motion and the difficulty. On every unpaused frame, Update reads the live angles into the same
 * slots, drives the player animators and fills the angle bars. It also lowers the earnable score
 * while the player drifts away and counts how long all six slots stay in tolerance. Once the hold
 * is long enough, it pays the score and may play a match effect that stalls matching.
 * MatchEffectFinished then either ends the game at the movement count or picks another pose.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/Gameplay/MatchGame/GameModeManager_Game1")]
    public class GameModeManager_Game1 : MonoBehaviour
    {
        /// <summary>
        /// Widens the built-in sensor range by a quarter when clipping live angles and when sizing
        /// the bars; e.g. a -10..60 range clips to -12.5..75.
        /// </summary>
        private const float MAX_ROM_ANGLE_CLIPPED_MULTIPLIER = 1.25f;

        #region Inspector

        /// <summary>
        /// One axis to check and its angle bar. The three arrays are indexed by difficulty, so
        /// CurrentDifficulty must stay in 0..5. m_matchAngleThresholds is the tolerance when the
        /// pose tests this axis, m_offAngleThresholds applies when it does not, and
        /// m_minPoseFraction is the least share of the saved range a target may use.
        /// </summary>
        [System.Serializable]
        public class SensorTest
        {
            public ExerciseManager.SensorInputAxis m_sensorInput;
            public MatchAngleBar m_angleBar;
            [FixedSizeArray(6)]
            public float[] m_matchAngleThresholds = new float[6];
            [FixedSizeArray(6)]
            public float[] m_offAngleThresholds = new float[6];
            [FixedSizeArray(6)]
            public float[] m_minPoseFraction = new float[6];
            /// <summary>
            /// Scales only the angles handed to the bar in Show and UpdateCurrent; matching ignores
            /// it.
            /// </summary>
            public float m_angleMultiplier = 1.0f;
        }
        /// <summary>
        /// A pose becomes eligible once the difficulty reaches m_requiredDifficulty; m_sensorTests
        /// holds indices into the outer m_sensorTests array, and out-of-range indices are skipped
        /// wherever they are read.
        /// </summary>
        [System.Serializable]
        public class Pose
        {
            public int m_requiredDifficulty;
            public int[] m_sensorTests = new int[1];
        }

        [SerializeField]
        private UILabel m_scoreLabel;
        [SerializeField]
        private UILabel m_scoreFloaterLabel;
        /// <summary>
        /// Floor on the earnable score as a fraction of m_scorePerPose, applied in
        /// SetScoreToBeEarned; e.g. 0.25 with 100 per pose never pays less than 25 before the combo
        /// multiplier.
        /// </summary>
        [SerializeField]
        private float m_minScoreFactor;
        public UILabel m_debugDisplay;
        public UILabel m_movementCount;
        public UISprite m_movementFill;
        public GameObject m_movementIcon;
        public GameObject m_actionListShowHUD;
        public GameObject m_actionListHideHUD;
        public GameObject m_actionListInitialise;
        public GameObject m_actionListPlayIntro;
        [SerializeField]
        private GameObject m_actionListShowCurrentScore;
        [SerializeField]
        private GameObject m_actionListHideCurrentScore;
        [SerializeField]
        private GameObject m_actionListScoreFloater;

        /// <summary>
        /// Player animators follow the live sensors, pose animators show the target and effect
        /// animators replay the target during the match effect. All three use layer pairs 1/2
        /// through 11/12, set through SetAnimatorLayerWeights.
        /// </summary>
        public Animator[] m_playerAnimators = new Animator[0];
        public Animator[] m_poseAnimators = new Animator[0];
        public Animator[] m_effectAnimators = new Animator[0];

        /// <summary>
        /// Seconds that all six slots must stay in tolerance to complete a pose, per difficulty;
        /// negative values count as zero.
        /// </summary>
        [FixedSizeArray(6)]
        public float[] m_matchAngleTimeSeconds = new float[6];
        public float m_comboPerPose = 0.4f;
        public int m_scorePerPose = 100;
        public string m_matchSound = string.Empty;
        public float m_matchEffectTime = 1.0f;
        public float m_matchEffectExpansion = 0.24f;
        public Color m_matchEffectColour = Color.white;
        /// <summary>
        /// m_goodColour shows as soon as a bar is in tolerance and blends toward m_heldColour as
        /// the hold fills; m_badColour is used outside tolerance.
        /// </summary>
        public Color m_heldColour = new Color(7.0f / 255.0f, 223.0f / 255.0f, 44.0f / 255.0f);
        public Color m_goodColour = new Color(7.0f / 255.0f, 223.0f / 255.0f, 44.0f / 255.0f);
        public Color m_badColour = new Color(241.0f / 255.0f, 115.0f / 255.0f, 34.0f / 255.0f);

        [SerializeField]
        public SensorTest[] m_sensorTests = new SensorTest[9];
        [SerializeField]
        public Pose[] m_poses = new Pose[9];
        /// <summary>
        /// Points lost per unit of angle moved away from the target per second, before the floor is
        /// applied.
        /// </summary>
        [SerializeField]
        private float m_scorePenaltyScale = 100.0f;
        #endregion

        #region Non-serialized variables
        /// <summary>
        /// Angles that map to full animator weight in GetNormalisedSensorAnimationWeight, indexed
        /// by the sensor type's integer value and filled in Awake.
        /// </summary>
        private RangeOfMotion[] m_playerAvatarArtificialRangeOfMotion = new RangeOfMotion[2];
        /// <summary>
        /// Built-in movement range per sensor type, used to clip live angles and as the denominator
        /// when thresholds are scaled by the saved profile range.
        /// </summary>
        private RangeOfMotion[] m_sensorRangeOfMotion = new RangeOfMotion[2]; // [Pelvis, Torso]
        private int m_completedPoseCount;
        /// <summary>
        /// Seconds of unbroken match; any miss resets it to zero, and so does the end of each match
        /// effect.
        /// </summary>
        private float m_matchedAngleTimer;
        /// <summary>
        /// -1 means no pose yet, so SetActivePose hides no bars and PickNextPose excludes no pose.
        /// </summary>
        private int m_currentPoseIndex = -1;

        private float[] m_desiredAngles = new float[6]; // [torso x, torso y, torso z, pelvis x, pelvis y, pelvis z]
        /// <summary>
        /// Target animator weights per slot: the desired angles normalised by the avatar range.
        /// </summary>
        private float[] m_desiredWeights = new float[6];
        private float[] m_currentAngles = new float[6];
        /// <summary>
        /// Last frame's angles, kept so the per-test pass can tell whether the player moved toward
        /// or away from the target.
        /// </summary>
        private float[] m_previousAngles = new float[6];
        /// <summary>
        /// Live angles clamped to 1.25 times the built-in range; only the angle bars use them.
        /// </summary>
        private float[] m_currentAnglesClipped = new float[6];
        /// <summary>
        /// Per-slot tolerance. Slots the pose does not test still get the off-threshold while their
        /// target stays zero, so the player must stay near neutral there.
        /// </summary>
        private float[] m_angleThresholds = new float[6];
        /// <summary>
        /// Score for the current pose: reset to m_scorePerPose for each pose, lowered by drift
        /// penalties, and paid out times the combo multiplier.
        /// </summary>
        private float m_scoreToBeEarned;

        private bool m_introPlayed;
        /// <summary>
        /// Guards the show and hide action lists so each runs only when the shown state actually
        /// changes.
        /// </summary>
        private bool m_currentScoreShown;

        private float m_matchEffectTimeRemaining;
        /// <summary>
        /// Per-renderer material copies from the effect animators, which MatchEffectUpdate tints
        /// and expands.
        /// </summary>
        private List<Material> m_effectMaterials = new List<Material>();
        #endregion

        #region Mono
        /// <summary>
        /// Fills both range tables before Start, because the first PickNextPose in Start already
        /// reads them through SetActivePose.
        /// </summary>
        protected virtual void Awake()
        {
            for (int i = 0; i < m_playerAvatarArtificialRangeOfMotion.Length; ++i)
            {
                m_playerAvatarArtificialRangeOfMotion[i] = new RangeOfMotion();
            }
            m_playerAvatarArtificialRangeOfMotion[0].m_maxAngles.x = 45.0f;
            m_playerAvatarArtificialRangeOfMotion[0].m_minAngles.x = -45.0f;
            m_playerAvatarArtificialRangeOfMotion[0].m_maxAngles.y = 80.0f;
            m_playerAvatarArtificialRangeOfMotion[0].m_minAngles.y = -80.0f;
            m_playerAvatarArtificialRangeOfMotion[0].m_maxAngles.z = 35.0f;
            m_playerAvatarArtificialRangeOfMotion[0].m_minAngles.z = -35.0f;

            m_playerAvatarArtificialRangeOfMotion[1].m_maxAngles.x = 120.0f;
            m_playerAvatarArtificialRangeOfMotion[1].m_minAngles.x = -40.0f;
            m_playerAvatarArtificialRangeOfMotion[1].m_maxAngles.y = 125.0f;
            m_playerAvatarArtificialRangeOfMotion[1].m_minAngles.y = -125.0f;
            m_playerAvatarArtificialRangeOfMotion[1].m_maxAngles.z = 45.0f;
            m_playerAvatarArtificialRangeOfMotion[1].m_minAngles.z = -45.0f;

            for (int i = 0; i < m_sensorRangeOfMotion.Length; ++i)
            {
                m_sensorRangeOfMotion[i] = new RangeOfMotion();
            }
            m_sensorRangeOfMotion[0].m_maxAngles.x = 20.0f;
            m_sensorRangeOfMotion[0].m_minAngles.x = -20.0f;
            m_sensorRangeOfMotion[0].m_maxAngles.y = 20.0f;
            m_sensorRangeOfMotion[0].m_minAngles.y = -20.0f;
            m_sensorRangeOfMotion[0].m_maxAngles.z = 20.0f;
            m_sensorRangeOfMotion[0].m_minAngles.z = -20.0f;
            m_sensorRangeOfMotion[1].m_maxAngles.x = 60.0f;
            m_sensorRangeOfMotion[1].m_minAngles.x = -10.0f;
            m_sensorRangeOfMotion[1].m_maxAngles.y = 50.0f;
            m_sensorRangeOfMotion[1].m_minAngles.y = -50.0f;
            m_sensorRangeOfMotion[1].m_maxAngles.z = 30.0f;
            m_sensorRangeOfMotion[1].m_minAngles.z = -30.0f;
        }

        protected virtual void Start()
        {
            m_currentPoseIndex = -1;

            // Only the SpecialMatchGame1 exercise mode uses this component; in any other mode the
            // object is disabled before any pose is set.
            if (ExerciseManager.Instance.CurrentExerciseMode != ExerciseManager.ExerciseMode.SpecialMatchGame1)
            {
                gameObject.SetActive(false);
                return;
            }

            if (Global.ms_allowDebugFeatures && m_debugDisplay != null)
            {
                m_debugDisplay.gameObject.SetActive(true);
            }

            m_completedPoseCount = 0;

            if (m_movementCount != null)
            {
                m_movementCount.text = m_completedPoseCount + "/" + ExerciseManager.Instance.CurrentExerciseMovementCount;
            }

            if (m_movementFill != null)
            {
                m_movementFill.fillAmount = (m_completedPoseCount / ExerciseManager.Instance.CurrentExerciseMovementCount);
            }

            if (m_movementIcon != null)
            {
                m_movementIcon.SetActive(false);
            }

            for (int i = 0; i < m_effectAnimators.Length; ++i)
            {
                Animator animator = m_effectAnimators[i];
                if (animator == null)
                {
                    continue;
                }

                // Reading .material gives each renderer its own material instance, so the fade in
                // MatchEffectUpdate leaves the shared asset untouched.
                Renderer r = animator.GetComponentInChildren<Renderer>();
                if (r.sharedMaterial != null)
                {
                     m_effectMaterials.Add(r.material);
                }
            }

            ActionListManager.Execute(m_actionListInitialise, true, true);

            // Needs the ranges from Awake and the active save profile, because SetActivePose
            // scales the targets by both.
            PickNextPose();
        }

        protected virtual void Update()
        {
            // Checked before the started/finished gate, so the intro action list runs once even
            // while the game has not yet started.
            if (!m_introPlayed && GameplayManagerGeneric.Instance.IsIntroPlaying())
            {
                m_introPlayed = true;
                ActionListManager.Execute(m_actionListPlayIntro, false, false);
            }

            if (!GameplayManagerGeneric.Instance.HasGameStarted() || GameplayManagerGeneric.Instance.HasGameFinished())
            {
                return;
            }

            // Paused frames skip everything below, including the score label and the effect
            // countdown.
            if (Global.IsPaused())
            {
                return;
            }

            UpdateScoreLabel();

            // While a match effect runs, Update stops here, so there are no sensor reads, matching
            // or penalties. On the frame the time drops below zero, MatchEffectFinished picks the
            // next pose and the same frame goes on to test it.
            if (m_matchEffectTimeRemaining > 0.0f)
            {
                m_matchEffectTimeRemaining -= Time.deltaTime;
                if (m_matchEffectTimeRemaining < 0.0f)
                {
                    MatchEffectFinished();
                }
                else
                {
                    MatchEffectUpdate();
                    return;
                }
            }

            // Saves last frame's angles before the new ones are read; the penalty compares the old
            // and new distances to the target.
            for (int i = 0; i < m_currentAngles.Length; ++i)
            {
                m_previousAngles[i] = m_currentAngles[i];
            }
            m_currentAngles[0] = SensorManager.Instance.GetRawAngle(ExerciseManager.SensorAxisType.Sagittal, ExerciseManager.SensorType.Torso);
            m_currentAngles[1] = SensorManager.Instance.GetRawAngle(ExerciseManager.SensorAxisType.Coronal, ExerciseManager.SensorType.Torso);
            m_currentAngles[2] = SensorManager.Instance.GetRawAngle(ExerciseManager.SensorAxisType.Transverse, ExerciseManager.SensorType.Torso);
            m_currentAngles[3] = SensorManager.Instance.GetRawAngle(ExerciseManager.SensorAxisType.Sagittal, ExerciseManager.SensorType.Pelvis);
            // Slot 4 is held at zero rather than read, so it is in tolerance whenever its target
            // lies within its threshold of zero.
            m_currentAngles[4] = 0.0f;
            m_currentAngles[5] = SensorManager.Instance.GetRawAngle(ExerciseManager.SensorAxisType.Transverse, ExerciseManager.SensorType.Pelvis);

            RangeOfMotion rom = m_sensorRangeOfMotion[(int)ExerciseManager.SensorType.Torso];
            // The clipped copies feed only the bar display; matching below uses the unclipped
            // angles.
            m_currentAnglesClipped[0] = Mathf.Clamp(m_currentAngles[0], rom.m_minAngles[0] * MAX_ROM_ANGLE_CLIPPED_MULTIPLIER, rom.m_maxAngles[0] * MAX_ROM_ANGLE_CLIPPED_MULTIPLIER);
            m_currentAnglesClipped[1] = Mathf.Clamp(m_currentAngles[1], rom.m_minAngles[1] * MAX_ROM_ANGLE_CLIPPED_MULTIPLIER, rom.m_maxAngles[1] * MAX_ROM_ANGLE_CLIPPED_MULTIPLIER);
            m_currentAnglesClipped[2] = Mathf.Clamp(m_currentAngles[2], rom.m_minAngles[2] * MAX_ROM_ANGLE_CLIPPED_MULTIPLIER, rom.m_maxAngles[2] * MAX_ROM_ANGLE_CLIPPED_MULTIPLIER);

            rom = m_sensorRangeOfMotion[(int)ExerciseManager.SensorType.Pelvis];
            m_currentAnglesClipped[3] = Mathf.Clamp(m_currentAngles[3], rom.m_minAngles[0] * MAX_ROM_ANGLE_CLIPPED_MULTIPLIER, rom.m_maxAngles[0] * MAX_ROM_ANGLE_CLIPPED_MULTIPLIER);
            m_currentAnglesClipped[4] = Mathf.Clamp(m_currentAngles[4], rom.m_minAngles[1] * MAX_ROM_ANGLE_CLIPPED_MULTIPLIER, rom.m_maxAngles[1] * MAX_ROM_ANGLE_CLIPPED_MULTIPLIER);
            m_currentAnglesClipped[5] = Mathf.Clamp(m_currentAngles[5], rom.m_minAngles[2] * MAX_ROM_ANGLE_CLIPPED_MULTIPLIER, rom.m_maxAngles[2] * MAX_ROM_ANGLE_CLIPPED_MULTIPLIER);

            // The player avatar follows the sensors only while they are active and calibrated;
            // otherwise its layer weights keep their last values.
            if (SensorManager.Instance != null && SensorManager.Instance.AreSensorsActiveAndCalibrated(false))
            {
                SetAnimatorLayerWeights(m_playerAnimators, 1, GetNormalisedSensorAnimationWeight(SensorManager.Instance.GetRawAngle(SensorManager.Instance.m_torsoXAxis), SensorManager.Instance.m_torsoXAxis));
                SetAnimatorLayerWeights(m_playerAnimators, 3, GetNormalisedSensorAnimationWeight(SensorManager.Instance.GetRawAngle(SensorManager.Instance.m_torsoYAxis), SensorManager.Instance.m_torsoYAxis));
                // Layers 5 and 7 get negated weights, the same sign flip the pose and effect
                // animators apply to slots 2 and 3; the player's pair 9/10 is always zeroed.
                SetAnimatorLayerWeights(m_playerAnimators, 5, -GetNormalisedSensorAnimationWeight(SensorManager.Instance.GetRawAngle(SensorManager.Instance.m_torsoZAxis), SensorManager.Instance.m_torsoZAxis));
                SetAnimatorLayerWeights(m_playerAnimators, 7, -GetNormalisedSensorAnimationWeight(SensorManager.Instance.GetRawAngle(SensorManager.Instance.m_pelvisXAxis), SensorManager.Instance.m_pelvisXAxis));
                SetAnimatorLayerWeights(m_playerAnimators, 9, 0);
                SetAnimatorLayerWeights(m_playerAnimators, 11, GetNormalisedSensorAnimationWeight(SensorManager.Instance.GetRawAngle(SensorManager.Instance.m_pelvisZAxis), SensorManager.Instance.m_pelvisZAxis));
            }

            if (Global.ms_allowDebugFeatures && m_debugDisplay != null)
            {
                // Debug rows: T is the thresholds, D the targets and C the live angles, each in
                // slot order.
                StringBuilder sb = new StringBuilder();
                sb.Append("T: ");
                for (int i = 0; i < 6; ++i)
                {
                    if (i > 0)
                    {
                        sb.Append(", ");
                    }

                    sb.Append(m_angleThresholds[i].ToString("0.00"));
                }
                sb.AppendLine(string.Empty);
                sb.Append("D: ");
                for (int i = 0; i < 6; ++i)
                {
                    if (i > 0)
                    {
                        sb.Append(", ");
                    }

                    sb.Append(m_desiredAngles[i].ToString("0.00"));
                }
                sb.AppendLine(string.Empty);
                sb.Append("C: ");
                for (int i = 0; i < 6; ++i)
                {
                    if (i > 0)
                    {
                        sb.Append(", ");
                    }

                    sb.Append(m_currentAngles[i].ToString("0.00"));
                }

                m_debugDisplay.text = sb.ToString();
            }

            Pose activePose = m_poses[m_currentPoseIndex];

            // A pose matches only when all six slots are in tolerance, including untested slots
            // whose target is zero.
            bool currentPoseMatched = true;
            for (int i = 0; i < 6; ++i)
            {
                bool withinThreshold = (Mathf.Abs(m_currentAngles[i] - m_desiredAngles[i]) <= m_angleThresholds[i]);
                if (!withinThreshold)
                {
                    currentPoseMatched = false;
                    break;
                }
            }

            // Any frame out of tolerance resets the hold to zero, so the hold must be continuous.
            m_matchedAngleTimer = (currentPoseMatched ? (m_matchedAngleTimer + Time.deltaTime) : 0.0f);

            int difficulty = GameplayManagerGeneric.Instance.CurrentDifficulty();
            // Indexes a six-entry per-difficulty array, so the difficulty must be 0..5.
            float matchTimeSeconds = Mathf.Max(0.0f, m_matchAngleTimeSeconds[difficulty]);

            // Runs only over this pose's tests: penalises drift, shows the score once an axis is
            // in tolerance and refreshes each bar.
            for (int i = 0; i < activePose.m_sensorTests.Length; ++i)
            {
                int desiredSensorTestIndex = activePose.m_sensorTests[i];
                if (desiredSensorTestIndex < 0 || desiredSensorTestIndex >= m_sensorTests.Length)
                {
                    continue;
                }

                SensorTest test = m_sensorTests[desiredSensorTestIndex];
                if (test.m_angleBar == null)
                {
                    continue;
                }

                ExerciseManager.SensorInputAxis sensorInput = test.m_sensorInput;
                int axis = (int)sensorInput.m_sensorAxis;
                // Torso axes use the axis number as their slot and pelvis axes add 3; invert flips
                // the sign so the target direction reads positive for both the distance math and
                // the bar.
                int testAxis = (sensorInput.m_sensorType == ExerciseManager.SensorType.Torso) ? axis : (axis + 3);
                float invert = (sensorInput.m_invert) ? -1.0f : 1.0f;

                float previousAngle = m_previousAngles[testAxis] * invert;
                float currentAngle = m_currentAngles[testAxis] * invert;
                float currentAngleClipped = m_currentAnglesClipped[testAxis] * invert;
                float desiredAngle = m_desiredAngles[testAxis] * invert;
                float currentDeltaAngleAbs = Mathf.Abs(currentAngle - desiredAngle);
                float previousDeltaAngleAbs = Mathf.Abs(previousAngle - desiredAngle);
                // Positive when the distance to the target grew since last frame; e.g. 10 away
                // last frame and 12 now gives 2.
                float angleChange = currentDeltaAngleAbs - previousDeltaAngleAbs;

                bool withinThreshold = Mathf.Abs(currentAngle - desiredAngle) <= m_angleThresholds[testAxis];
                if (withinThreshold)
                {
                    ShowCurrentScore();
                }
                else if (angleChange > 0.0f)
                {
                    // Scaled by frame time so the loss is per second; e.g. 2 × 100 × 0.016 costs
                    // 3.2 points. Moving toward the target or holding still costs nothing.
                    float penalty = angleChange * m_scorePenaltyScale * Time.deltaTime;
                    SetScoreToBeEarned(m_scoreToBeEarned - penalty);
                }

                // Hold progress from 0 to 1 for the colour blend; when no hold time is required it
                // is full at once.
                float heldFraction = matchTimeSeconds <= 0.0f ? 1.0f : Mathf.Clamp01(m_matchedAngleTimer / matchTimeSeconds);
                Color barColour = (withinThreshold ? Color.Lerp(m_goodColour, m_heldColour, heldFraction) : m_badColour);
                test.m_angleBar.UpdateCurrent(currentAngleClipped * test.m_angleMultiplier, barColour);
            }

            // A pose completes once the hold reaches the difficulty's required time; with zero
            // required it completes on the first matched frame.
            if (currentPoseMatched && m_matchedAngleTimer >= matchTimeSeconds)
            {
                ++m_completedPoseCount;

                if (m_movementCount != null)
                {
                    m_movementCount.text = m_completedPoseCount + "/" + ExerciseManager.Instance.CurrentExerciseMovementCount;
                }

                if (m_movementFill != null)
                {
                    m_movementFill.fillAmount = 1.0f - (m_completedPoseCount / (float)ExerciseManager.Instance.CurrentExerciseMovementCount);
                }

                // The floater takes the label text that UpdateScoreLabel set earlier this frame
                // from the same score and combo that AddScore receives next. The combo gauge is
                // adjusted only afterwards.
                m_scoreFloaterLabel.text = m_scoreLabel.text;
                GameplayManagerGeneric.Instance.AddScore(GetFinalScoreToBeEarned());
                ActionListManager.Execute(m_actionListScoreFloater, false, false);
                GameplayManagerGeneric.Instance.AdjustComboGuage(m_comboPerPose);

                if (!string.IsNullOrEmpty(m_matchSound))
                {
                    AudioController.Play(m_matchSound);
                }

                // With a positive effect time, the effect animators take the target pose and the
                // fade begins, and the next pose waits for the effect to end. Otherwise the next
                // step happens at once.
                if (m_matchEffectTime > 0.0f)
                {
                    m_matchEffectTimeRemaining = m_matchEffectTime;
                    SetAnimatorLayerWeights(m_effectAnimators, 1, m_desiredWeights[0]);
                    SetAnimatorLayerWeights(m_effectAnimators, 3, m_desiredWeights[1]);
                    SetAnimatorLayerWeights(m_effectAnimators, 5, -m_desiredWeights[2]);
                    SetAnimatorLayerWeights(m_effectAnimators, 7, -m_desiredWeights[3]);
                    SetAnimatorLayerWeights(m_effectAnimators, 9, m_desiredWeights[4]);
                    SetAnimatorLayerWeights(m_effectAnimators, 11, m_desiredWeights[5]);
                    MatchEffectUpdate();
                }
                else
                {
                    MatchEffectFinished();
                }
            }
        }
        #endregion

        #region Private
        /// <summary>
        /// Runs the show list once per pose, when a tested axis first comes into tolerance;
        /// SetActivePose hides it again for the next pose.
        /// </summary>
        private void ShowCurrentScore()
        {
            if (!m_currentScoreShown)
            {
                ActionListManager.Execute(m_actionListShowCurrentScore, false, false);
                m_currentScoreShown = true;
            }
        }

        private void HideCurrentScore()
        {
            if (m_currentScoreShown)
            {
                ActionListManager.Execute(m_actionListHideCurrentScore, false, false);
                m_currentScoreShown = false;
            }
        }

        private void ShowScoreSubtraction(int subtraction)
        {
        }

        /// <summary>
        /// Maps the remaining time to progress from 0 to 1, fading the colour from full to zero
        /// (alpha included) while the normal expansion grows. E.g. with an effect time of 1 and
        /// 0.25 remaining, the progress is 0.75, the colour is multiplied by 0.25 and the expansion
        /// is 0.18 at the default 0.24.
        /// </summary>
        private void MatchEffectUpdate()
        {
            float unit = 1.0f - (m_matchEffectTimeRemaining / m_matchEffectTime);
            Color colour = m_matchEffectColour * Mathf.Lerp(1.0f, 0.0f, unit);
            float normalExpansion = Mathf.Lerp(0.0f, m_matchEffectExpansion, unit);
            for (int i = 0; i < m_effectMaterials.Count; ++i)
            {
                m_effectMaterials[i].SetColor("_Color", colour);
                m_effectMaterials[i].SetFloat("_NormalExpansion", normalExpansion);
            }
        }

        /// <summary>
        /// Zeroing the remaining time and updating once leaves the materials fully faded at full
        /// expansion, and clearing the hold timer lets the next pose start from zero. The game ends
        /// when the completed count equals the movement count; otherwise a new pose is picked.
        /// </summary>
        private void MatchEffectFinished()
        {
            m_matchEffectTimeRemaining = 0.0f;
            MatchEffectUpdate();
            m_matchedAngleTimer = 0.0f;

            if (m_completedPoseCount == ExerciseManager.Instance.CurrentExerciseMovementCount)
            {
                GameplayManagerGeneric.Instance.GameComplete();
            }
            else
            {
                PickNextPose();
            }
        }

        /// <summary>
        /// Divides the angle by the avatar limit on its own side and clamps the result; e.g. 40
        /// against a maximum of 80 gives 0.5, and -90 against a minimum of -45 gives -2, clamped to
        /// -1.
        /// </summary>
        private float GetNormalisedSensorAnimationWeight(float rawAngle, ExerciseManager.SensorInputAxis axis)
        {
            RangeOfMotion rom = m_playerAvatarArtificialRangeOfMotion[(int)axis.m_sensorType];
            int axisIndex = (int)axis.m_sensorAxis;
            float range = (rawAngle >= 0.0f ? rom.m_maxAngles[axisIndex] : -rom.m_minAngles[axisIndex]);
            float weight = (rawAngle / range);
            return Mathf.Clamp(weight, -1.0f, 1.0f);
        }

        /// <summary>
        /// Splits a signed weight across a layer pair. A positive weight goes to firstLayer with
        /// firstLayer+1 at zero, and a negative weight goes as its magnitude to firstLayer+1; e.g.
        /// -0.4 gives 0 and 0.4. Null animators are skipped.
        /// </summary>
        private void SetAnimatorLayerWeights(Animator[] animators, int firstLayer, float weight)
        {
            bool positive = weight >= 0.0f;
            for (int i = 0; i < animators.Length; ++i)
            {
                Animator animator = animators[i];
                if (animator == null)
                {
                    continue;
                }

                animator.SetLayerWeight(firstLayer, positive ? weight : 0.0f);
                animator.SetLayerWeight(firstLayer + 1, positive ? 0.0f : -weight);
            }
        }
        #endregion

        #region Private Event Handlers
        private void OnDisplayInGameHUD(bool display, bool immediate)
        {
            // Picks the show or hide HUD list by display and passes immediate through.
            ActionListManager.Execute(display ? m_actionListShowHUD : m_actionListHideHUD, immediate, true);
        }
        #endregion

        #region Pose Methods
        /// <summary>
        /// Rebuilds every per-slot target for poseIndex: it hides the old pose's bars and zeroes
        /// all slots, then gives every configured axis its off-tolerance. Tested axes then get
        /// their match tolerance, a random target, a weight and a shown bar. m_currentPoseIndex
        /// changes last, so the old pose is still the one found at the top.
        /// </summary>
        private void SetActivePose(int poseIndex)
        {
            if (m_currentPoseIndex >= 0)
            {
                Pose currentPose = m_poses[m_currentPoseIndex];
                for (int i = 0; i < currentPose.m_sensorTests.Length; ++i)
                {
                    int desiredSensorTestIndex = currentPose.m_sensorTests[i];
                    if (desiredSensorTestIndex < 0 || desiredSensorTestIndex >= m_sensorTests.Length)
                    {
                        continue;
                    }

                    SensorTest test = m_sensorTests[desiredSensorTestIndex];
                    if (test.m_angleBar == null)
                    {
                        continue;
                    }

                    test.m_angleBar.Hide();
                }
            }

            Pose desiredPose = m_poses[poseIndex];
            for (int i = 0; i < 6; ++i)
            {
                m_desiredAngles[i] = 0.0f;
                m_desiredWeights[i] = 0.0f;
                m_angleThresholds[i] = 0.0f;
            }

            int difficulty = GameplayManagerGeneric.Instance.CurrentDifficulty();

            // This first pass covers every sensor test, not just this pose's, and each slot keeps
            // the largest scaled off-threshold among the tests that map to it.
            for (int i = 0; i < m_sensorTests.Length; ++i)
            {
                SensorTest test = m_sensorTests[i];
                ExerciseManager.SensorInputAxis sensorInput = test.m_sensorInput;
                int axis = (int)sensorInput.m_sensorAxis;
                int testAxis = (sensorInput.m_sensorType == ExerciseManager.SensorType.Torso) ? axis : (axis + 3);

                RangeOfMotion saveROM = SaveGameManager.Instance.ActiveSaveProfile.m_romInfo.GetSensorROM(sensorInput.m_sensorType, true);
                RangeOfMotion movementROM = m_sensorRangeOfMotion[(int)sensorInput.m_sensorType];
                float saveROMAngle = (sensorInput.m_invert ? saveROM.m_minAngles[axis] : saveROM.m_maxAngles[axis]);
                float saveROMAbsAngle = Mathf.Abs(saveROMAngle);
                float movementROMAngle = (sensorInput.m_invert ? -movementROM.m_minAngles[axis] : movementROM.m_maxAngles[axis]);
                // Ratio of the player's saved range to the built-in range; e.g. a saved 30 against
                // a built-in 60 gives 0.5, turning a threshold of 10 into 5. A non-positive
                // built-in angle gives 0.
                float ratio = (movementROMAngle > 0.0f ? (saveROMAbsAngle / movementROMAngle) : 0.0f);

                m_angleThresholds[testAxis] = Mathf.Max(m_angleThresholds[testAxis], test.m_offAngleThresholds[difficulty] * ratio);
            }

            for (int i = 0; i < desiredPose.m_sensorTests.Length; ++i)
            {
                int desiredSensorTestIndex = desiredPose.m_sensorTests[i];
                if (desiredSensorTestIndex < 0 || desiredSensorTestIndex >= m_sensorTests.Length)
                {
                    continue;
                }

                SensorTest test = m_sensorTests[desiredSensorTestIndex];
                ExerciseManager.SensorInputAxis sensorInput = test.m_sensorInput;
                int axis = (int)sensorInput.m_sensorAxis;
                int testAxis = (sensorInput.m_sensorType == ExerciseManager.SensorType.Torso) ? axis : (axis + 3);
             
                RangeOfMotion saveROM = SaveGameManager.Instance.ActiveSaveProfile.m_romInfo.GetSensorROM(sensorInput.m_sensorType, true);
                RangeOfMotion movementROM = m_sensorRangeOfMotion[(int)sensorInput.m_sensorType];
                float saveROMAngle = (sensorInput.m_invert ? saveROM.m_minAngles[axis] : saveROM.m_maxAngles[axis]);
                float saveROMAbsAngle = Mathf.Abs(saveROMAngle);
                float movementROMAngle = (sensorInput.m_invert ? -movementROM.m_minAngles[axis] : movementROM.m_maxAngles[axis]);
                float ratio = (movementROMAngle > 0.0f ? (saveROMAbsAngle / movementROMAngle) : 0.0f);

                // Tested slots take the scaled match threshold outright, replacing the
                // off-threshold from the first pass.
                m_angleThresholds[testAxis] = test.m_matchAngleThresholds[difficulty] * ratio;

                // The first bound keeps every target at least one unit beyond its own tolerance,
                // so neutral never counts as a match. E.g. a threshold of 5 with a saved 30 gives
                // 0.2, and a configured minimum of 0.3 wins.
                float minPoseFraction = Mathf.Max(((m_angleThresholds[testAxis] +1) / saveROMAbsAngle), test.m_minPoseFraction[difficulty]);
                // The random extra grows with difficulty: at 0 the target is exactly the minimum,
                // and at 5 it can reach the whole saved range. E.g. a minimum of 0.3 at difficulty
                // 5 gives fractions from 0.3 to 1.0, so targets of 9 to 30 on a range of 30.
                float angularFraction = minPoseFraction + Random.Range(0.0f, (1.0f - minPoseFraction) * ((float)difficulty / 5.0f));
                // Multiplying by the signed saved angle places the target on the minimum side when
                // invert selected the minimum.
                m_desiredAngles[testAxis] = angularFraction * saveROMAngle;
                m_desiredWeights[testAxis] = GetNormalisedSensorAnimationWeight(m_desiredAngles[testAxis], sensorInput);

                if (test.m_angleBar != null)
                {
                    // Flipped back to positive for the bar, matching the sign that Update applies
                    // to the live angles.
                    float currentAngle = m_desiredAngles[testAxis] * (sensorInput.m_invert ? -1.0f : 1.0f);
                    float maxAngle = movementROMAngle * test.m_angleMultiplier * MAX_ROM_ANGLE_CLIPPED_MULTIPLIER; // Scale to allow display over the very maximum ROM angle
                    test.m_angleBar.Show(currentAngle * test.m_angleMultiplier, maxAngle);
                }
            }

            // Same layer pairs and sign flips as the player and effect animators, so all three
            // show a pose the same way.
            SetAnimatorLayerWeights(m_poseAnimators, 1, m_desiredWeights[0]);
            SetAnimatorLayerWeights(m_poseAnimators, 3, m_desiredWeights[1]);
            SetAnimatorLayerWeights(m_poseAnimators, 5, -m_desiredWeights[2]);
            SetAnimatorLayerWeights(m_poseAnimators, 7, -m_desiredWeights[3]);
            SetAnimatorLayerWeights(m_poseAnimators, 9, m_desiredWeights[4]);
            SetAnimatorLayerWeights(m_poseAnimators, 11, m_desiredWeights[5]);

            // Every pose starts from the full m_scorePerPose, and the score stays hidden until a
            // tested axis comes into tolerance.
            SetScoreToBeEarned(m_scorePerPose);
            HideCurrentScore();

            m_currentPoseIndex = poseIndex;
        }

        private uint GetFinalScoreToBeEarned() 
        { 
            return GetFinalScore(m_scoreToBeEarned); 
        }

        private uint GetFinalScore(float rawScore)
        {
            // Rounds, multiplies by the current combo multiplier and casts to uint; e.g. 87.6 with
            // a multiplier of 2 gives 176.
            return ((uint)(Mathf.RoundToInt(rawScore) * GameplayManagerGeneric.Instance.GetCurrentComboMultiplier()));
        }

        private void UpdateScoreLabel()
        {
            // Refreshed every unpaused frame so the label tracks both the penalties and combo
            // changes.
            m_scoreLabel.text = "+" + GetFinalScoreToBeEarned().ToString();
        }

        /// <summary>
        /// Stores the score floored at m_scorePerPose × m_minScoreFactor. A drop while the score is
        /// shown is passed to ShowScoreSubtraction as the difference between the final scores.
        /// </summary>
        private void SetScoreToBeEarned(float scoreToBeEarned)
        {
            if (scoreToBeEarned < (m_scorePerPose * m_minScoreFactor))
            {
                scoreToBeEarned = (m_scorePerPose * m_minScoreFactor);
            }

            if ((m_scoreToBeEarned > scoreToBeEarned) && m_currentScoreShown)
            {
                ShowScoreSubtraction((int)(GetFinalScore(scoreToBeEarned) - GetFinalScore(m_scoreToBeEarned)));
            }

            m_scoreToBeEarned = scoreToBeEarned;
        }

        // Select an available pose for the current difficulty, pick randomly if multiple
        private void PickNextPose()
        {
            int difficulty = GameplayManagerGeneric.Instance.CurrentDifficulty();

            List<int> availablePoses = new List<int>();
            // A pose is eligible when its required difficulty is at most the current one and it is
            // not the current pose, so the same pose never comes twice in a row.
            for (int i = 0; i < m_poses.Length; ++i)
            {
                if (difficulty < m_poses[i].m_requiredDifficulty)
                {
                    continue;
                }

                if (i == m_currentPoseIndex)
                {
                    continue;
                }

                availablePoses.Add(i);
            }

            // The integer Random.Range excludes its upper bound, so any index in the list can be
            // picked.
            int poseIndex = Random.Range(0, availablePoses.Count);
            SetActivePose(availablePoses[poseIndex]);
        }
        #endregion
    }
}
