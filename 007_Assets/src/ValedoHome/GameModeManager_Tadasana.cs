/*
 * Runs the Tadasana exercise mode and disables itself in any other mode. It sizes the height bar
 * from the expected obstacle count and seeds the dropper and bar with the best saved tower for
 * this exercise group and length. StartCountDown runs a countdown, reveals the bar and starts
 * spawning, and only after that turns on live height updates. Each frame, it ends the game once
 * play time reaches the exercise length and sorts the stack's uprightness into three danger
 * levels, changing effects, shaking and spawn rate only when the level changes.
 */
using UnityEngine;
using System.Collections;
using ValedoHome;

namespace ValedoHome {
    [AddComponentMenu("ValedoHome/Gameplay/MatchGame/GameModeManager_Tadasana")]
    public class GameModeManager_Tadasana : ManagerBehaviour<GameModeManager_Tadasana> {

        public enum DANGER_LEVELS {
            PERFECT,
            NORMAL,
            DANGER
        }

        #region Variables - Private Fields

        [SerializeField]
        private int m_countDownTime = 5;
        private bool m_isCountingDown = true;
        private bool m_isCountDownCompleted = false;

        [SerializeField]
        private GameObject m_actionListBeginCountDown;

        [SerializeField]
        private GameObject m_actionListEndCountDown;

        [SerializeField]
        private int m_batteryCount = 3;

        [SerializeField]
        private HeightBar m_heightBar;

        [SerializeField]
        private GameObject m_spriteTimer;

        [SerializeField]
        private UILabel m_labelJumpCount;

        private int m_completedJumpCount = 0;
        private int m_currentBatteryCount = 0;

        [SerializeField]
        private ItemDropper_Tadasana itemDropper;
        [SerializeField]
        private Player_Tadasana tadasanaPlayer;

        [SerializeField]
        private Animator startAnimation;

        [SerializeField]
        private MoveToPoint cameraPivot;

        #endregion

        #region Properties - Public Fields

        public bool IsCountingDown {
            get {
                return m_isCountingDown;
            }
        }

        public bool IsCountDownCompleted {
            get {
                return m_isCountDownCompleted;
            }
        }

        #endregion

        #region Methods - MonoBehaviour

        private float m_playTime = 0.0f;

        [SerializeField]
        private float[] angleAmplifierDifficulty;

        void Awake()
        {
            m_currentBatteryCount = m_batteryCount;
        }

        void Start()
        {
            if (ExerciseManager.Instance.CurrentExerciseMode != ExerciseManager.ExerciseMode.SpecialTadasana) {
                gameObject.SetActive(false);

                return;
            }

            var snd = AudioController.Play("desrt_amb_loop", 1.0f, 0.0f, 0.0f);
            snd.GetComponent<AudioSource>().loop = true;

            // Expected obstacles for the session: 60 per minute over 5 minutes gives 300, and the
            // bar is then full at 300 meters.
            float totalObstacles = itemDropper.GetObsPerMinute() * ExerciseManager.Instance.CurrentExerciseLengthMinutes;

            // Negative infinity when no record exists; SetHighestY skips that value.
            var oldBest = GetHighestTower();
            itemDropper.SetHighestY(oldBest);

            m_heightBar.UpdateScale(totalObstacles);
            m_heightBar.SetMaxMeters(oldBest);

            if (m_spriteTimer != null) {
                m_spriteTimer.SetActive(false);
            }
        }

        /// <summary>
        /// Starts at -1 so that the first frame applies whichever level the stack is in.
        /// </summary>
        int lastDangerLevel = -1;
        public float GetHighestTower() {
            float res = float.NegativeInfinity;

            // Searches every session of the active profile for games of the current exercise group
            // whose length, in seconds divided by 60 and rounded, matches the current minutes (290
            // s counts as 5). Zero records are skipped and the largest is kept.
            foreach (SaveSession ses in SaveGameManager.Instance.ActiveSaveProfile.m_sessions) {
                foreach (SaveSessionGame game in ses.m_sessionGames) {
                    ExerciseManager.ExerciseGroup grp;
                    ExerciseManager.Instance.GetExerciseGroupFromName(game.m_exerciseGroupName, out grp);
                    if (
                        grp == ExerciseManager.Instance.CurrentExerciseGroup
                        && Mathf.RoundToInt(game.m_selectedLengthSeconds / 60.0f) == ExerciseManager.Instance.CurrentExerciseLengthMinutes
                        && game.m_highestTower != 0.0f
                        && game.m_highestTower > res
                    ) {
                        res = game.m_highestTower;
                    }
                }
            }
            return res;
        }
        void Update() {
            if (GameplayManagerGeneric.Instance.HasGameStarted()) {
                // Play time accumulates scaled frame time, and only after the game has started.
                m_playTime += Time.deltaTime;
                // Once the length is reached, spawning stops, the camera pivot targets the top of
                // the tower, the bar is deactivated and the game is completed.
                if ((m_playTime / 60.0f >= ExerciseManager.Instance.CurrentExerciseLengthMinutes)) {
                    itemDropper.StopSpawning();
                    cameraPivot.m_targetPos = itemDropper.GetHighestPoint();
                    m_heightBar.Remove();

                    GameplayManagerGeneric.Instance.GameComplete();
                }
            }

            float currentDot = itemDropper.CalculateEndDot();

            // The thresholds must descend. With 0.95, 0.8 and 0.5, a dot of 0.9 is NORMAL and
            // slows spawning to 0.6, while a dot at or below 0.5 leaves the previous level in
            // place.
            if (currentDot > thresholds[0]) {
                // Effects, shaking and spawn rate change only on entering a level, not on every
                // frame spent in it.
                if (lastDangerLevel != (int)DANGER_LEVELS.PERFECT) {
                    tadasanaPlayer.StartPerfectEffects();
                    itemDropper.StopShaking();
                    itemDropper.SetSpawnRate(1.0f);
                }
                lastDangerLevel = (int)DANGER_LEVELS.PERFECT;
            }
            else if (currentDot > thresholds[1]) {
                if (lastDangerLevel != (int)DANGER_LEVELS.NORMAL) {
                    tadasanaPlayer.StopPerfectEffects();
                    itemDropper.StopShaking();
                    itemDropper.SetSpawnRate(0.6f);
                }
                lastDangerLevel = (int)DANGER_LEVELS.NORMAL;
            }
            else if (currentDot > thresholds[2]) {
                if (lastDangerLevel != (int)DANGER_LEVELS.DANGER) {
                    tadasanaPlayer.StopPerfectEffects();
                    itemDropper.StartShaking();
                    itemDropper.SetSpawnRate(0.33f);
                }
                lastDangerLevel = (int)DANGER_LEVELS.DANGER;
            }

            UpdateUI();
        }

        private void UpdateUI() {
            // Height updates reach the bar only after the countdown coroutine has set completion.
            if (m_isCountDownCompleted && m_heightBar != null) {
                m_heightBar.SetCurrentMeters(itemDropper.GetHeight());
            }
        }

        #endregion

        #region Methods - Public API, Messages and Events

        public void PlayerFailedCountdown() {
            // Stops the countdown coroutine, spends one battery and resets the displayed count to
            // its start value.
            StopAllCoroutines();
            m_currentBatteryCount -= 1;

            m_isCountingDown = false;
            GUIPanel_Tadasana.Instance.SetCountDown(m_countDownTime);
            GUIPanel_Tadasana.Instance.SetBatteryAmount(m_currentBatteryCount);
        }

        public void StartCountDown() {
            StopAllCoroutines();
            StartCoroutine(CountDownRoutine());
        }

        #endregion

        #region Methods - Implementation

        private IEnumerator CountDownRoutine() {
            m_isCountingDown = true;

            if (m_actionListBeginCountDown != null) {
                ActionListManager.Execute(m_actionListBeginCountDown);
            }
            GUIPanel_Tadasana.Instance.SetBatteryAmount(m_currentBatteryCount);

            // Shows m_countDownTime down to 1, one number per second.
            for (int i = 0; i < m_countDownTime; ++i) {
                GUIPanel_Tadasana.Instance.SetCountDown(m_countDownTime - i);
                yield return new WaitForSeconds(1.0f);
            }


            if (m_actionListEndCountDown != null) {
                ActionListManager.Execute(m_actionListEndCountDown);
            }

            // The start animation runs for a second before the bar is shown and spawning begins.
            startAnimation.enabled = true;
            yield return new WaitForSeconds(1.0f);


            // Activating the bar lets its Start build the dashes and slide it in, well before
            // SetMaxMeters below marks the best.
            m_heightBar.gameObject.SetActive(true);


            itemDropper.StartSpawning();


            yield return new WaitForSeconds(4.0f);


            // The dropper's best includes the saved record passed in Start and any drop height
            // recorded since spawning began.
            m_heightBar.SetMaxMeters(itemDropper.GetMaxY());



            m_isCountingDown = false;
            m_isCountDownCompleted = true;
        }
        #endregion
        #region Variables - To be set via Unity GUI
        [SerializeField]
        private float[] thresholds;
        #endregion

    }
}
