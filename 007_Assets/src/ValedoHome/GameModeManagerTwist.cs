/*
 * Runs rounds of a rune memory game on the snitch as a state machine in Update. The snitch spins,
 * a random sequence of distinct runes lights up one at a time, and then the player moves the
 * snitch until each rune of the sequence, in order, stays within reach of the cursor for the hold
 * time. Each match changes score and combo, and a finished sequence starts the next spin. The
 * first round also plays remember and move instructions and waits for them to end. Per-difficulty
 * tables are read at CurrentDifficulty minus one, so difficulty must be 1..5 for their five
 * entries.
 */
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/Gameplay/SnitchGame/GameModeManagerTwist")]
    public class GameModeManagerTwist : MonoBehaviour
    {
        /// <summary>
        /// Pattern entries index this array, and also m_runeColors, m_runeColorsHighlight and
        /// m_runeNames.
        /// </summary>
        public SnitchRune[] m_runes = new SnitchRune[6];
        public Renderer m_snitchGlow;
        private float m_glowTime;
        private float m_glowAmount;
        public Color m_glowColor;
        public Color m_nonGlowColor;
        public Color[] m_runeColors = new Color[6];
        public Color[] m_runeColorsHighlight = new Color[6];
        public float runeBaseScale = 0.666666666f;
        public SnitchCursor m_cursor;
        public RuneDisplay m_runeDisplay;
        public string[] m_runeNames;
        public SnitchControls m_snitch;
        private bool m_gameStarted = false;

        public GameplayManagerGeneric m_gameplayManager;
        private int m_difficulty;


        /// <summary>
        /// Per-difficulty tables. Example: difficulty 3 matches 4 runes, needs 4 s on target per
        /// rune and allows a cursor distance under 0.3 units.
        /// </summary>
        public int[] m_noofRunesToMatch = new int[] { 2, 3, 4, 5, 6 };
        public float[] m_holdTime = new float[] { 2.0f, 3.0f, 4.0f, 5.0f, 6.0f };
        public float[] m_accuracy = new float[] { 0.4f, 0.35f, 0.3f, 0.25f, 0.2f };

        public GameObject m_rememberInstructions;
        public GameObject m_moveInstructions;
        private ulong m_instructionsActionHandle;

        private bool m_firstRound = true;

        /// <summary>
        /// Start replaces this with an array sized to the difficulty's rune count, and
        /// SetUpNextExercise refills it each round.
        /// </summary>
        private int[] m_runePattern = new int[] { 1, 2, 3, 4 };
        private float m_showRunesTime = 0;
        /// <summary>
        /// Count of runes matched this round, which is also the pattern index of the rune the
        /// cursor must reach next.
        /// </summary>
        private int m_matched = 0;
        /// <summary>
        /// Hold progress toward the current rune, kept in 0..1. A match fires on the frame it
        /// passes 1.
        /// </summary>
        private float m_matchingTime = 0;
        /// <summary>
        /// Pattern step last lit during ShowRunes, so the ping plays once per step rather than
        /// every frame.
        /// </summary>
        private int m_lastShowRune = -1;

        /// <summary>
        /// Score and combo tables are indexed by difficulty like the tables above. The round values
        /// are added only for the last rune of a round.
        /// </summary>
        public int[] m_scoreFromRune = new int[] { 10, 20, 30, 40, 50 };
        public int[] m_scoreFromRound = new int[] { 0, 20, 50, 100, 200 };
        public float[] m_comboFromRune = new float[] { 0, 0.0f, 0, 0, 0 };
        public float[] m_comboFromRound = new float[] { 0, 0.25f, -0.5f, -0.9f, -1.25f };
        public float[] m_comboFromSecond = new float[] { -0.04f, -0.04f, -0.04f, -0.04f, -0.04f };

        public AudioEmitter m_soundOverRune;

        public GameObject m_actionListShowHUD;
        public GameObject m_actionListHideHUD;

        // Use this for initialization
        protected virtual void Start()
        {
            // Outside SpecialSnitchGame4 the component switches itself off, so none of the setup
            // below runs and Update never ticks.
            if (ExerciseManager.Instance.CurrentExerciseMode != ExerciseManager.ExerciseMode.SpecialSnitchGame4)
            {
                gameObject.SetActive(false);
                return;
            }

            m_difficulty = GameplayManagerGeneric.Instance.CurrentDifficulty();
            m_runeDisplay.SetMatchSize(m_noofRunesToMatch[m_difficulty-1]);
            m_runePattern = new int[m_noofRunesToMatch[m_difficulty-1]];

            // Highlight colours with alpha 0, used as each rune's unlit glow.
            m_noGlowColours = new Color[m_runeColorsHighlight.Length];
            for (int i = 0; i < m_runeColorsHighlight.Length;++i)
            {
                m_noGlowColours[i] = m_runeColorsHighlight[i];
                m_noGlowColours[i].a = 0;
            }

            // Detaching the cursor keeps it from following its parent, so the localRotation set in
            // SetUpNextExercise acts as its world rotation.
            m_cursor.transform.parent = null;
        }

        public enum State
        {
            Intro,
            ReadyForNextRound,
            SpinStart,
            SpinEnd,
            RememberInstructions,
            ShowRunes,
            MoveInstructions,
            Playing
        }

        /// <summary>
        /// Update has no case for Intro. The state leaves Intro only through GameStarted.
        /// </summary>
        private State m_state = State.Intro;

        private void GameStarted()
        {
            m_gameStarted = true;
            m_state = State.ReadyForNextRound;
        }

        private bool HasGameStarted()
        {
            return m_gameplayManager.HasGameStarted();
        }

        Color[] m_noGlowColours;

        /// <summary>
        /// Maps a glow level to a colour. Below 0.01 it returns the transparent copy. From 0.01 up
        /// to 1 it returns the highlight scaled by twice the level, so 0.25 gives half and 0.5 or
        /// more gives full. From 1 up it returns the full highlight. Scaling a Color also scales
        /// its alpha.
        /// </summary>
        private Color GetRuneGlowColour(int rune, float state)
        {
            if (state < -1.0f)
            {
                return m_noGlowColours[rune];
            }
            else if (state < 0.01f)
            {
                return m_noGlowColours[rune];
            }
            else if (state<1.0f)
            {
                return m_runeColorsHighlight[rune] * Mathf.Clamp01(state * 2);
            }
            else
            {
                return m_runeColorsHighlight[rune];
            }
        }

        private void ShowAllRunes()
        {
            for (int i = 0; i < m_runes.Length; ++i)
            {
                m_runes[i].gameObject.SetActive(true);
                // Runes sit at sector centres offset by half a sector. With six runes, rune 0 is
                // at 30 degrees and each next rune is 60 degrees further on.
                float angle = (i * 2 + 1) / (float)(m_runes.Length*2) *Mathf.PI * 2.0f;
                float x = Mathf.Cos(angle);
                float y = Mathf.Sin(angle);

                float hy, vy;

                // Runes with a negative cosine ride on the snitch's top and the rest on its
                // bottom, each tilted by (x * 30, y * 30, 0) degrees. Example: rune 0 has x 0.866
                // and y 0.5, so it goes on the bottom with about (26, 15, 0).
                if (x < 0)
                {
                    vy= 30;
                    if (y < 0)
                    {
                        hy = 30;
                    }
                    else
                    {
                        hy = 30;
                    }
                    m_runes[i].transform.parent = m_snitch.m_top.transform;
                    m_runes[i].transform.localEulerAngles = new Vector3(x * vy, y * hy, 0);
                }
                else
                {
                    float vy2 = 30;
                    float hy2;
                    if (y < 0)
                    {
                        hy2 = 30;
                    }
                    else
                    {
                        hy2 = 30;
                    }
                    m_runes[i].transform.parent = m_snitch.m_bottom.transform;
                    m_runes[i].transform.localEulerAngles = new Vector3(x * vy2, y * hy2, 0);
                }

                float localScale = runeBaseScale;
                m_runes[i].m_render.transform.localScale = new Vector3(localScale, localScale, runeBaseScale);
                m_runes[i].m_glowRender.transform.localScale = new Vector3(localScale, localScale, runeBaseScale);
                
            }
        }

        private void HighlightOneRune(int runeIndex)
        {
            for (int i = 0; i < m_runes.Length; ++i)
            {
                // Only runeIndex gets full glow and every other rune gets its transparent colour,
                // so -1 unlights them all.
                m_runes[i].m_glowRender.material.SetColor("_Color", GetRuneGlowColour(i, (i == runeIndex) ? 1.0f : 0.0f));
            }
        }

        private void OnDisplayInGameHUD(bool display, bool immediate)
        {
            ActionListManager.Execute(display ? m_actionListShowHUD : m_actionListHideHUD, immediate, true);
        }

        // Update is called once per frame
        protected virtual void Update()
        {
            
            // Nothing advances while paused or before the gameplay manager reports a start. The
            // first frame after that moves the state out of Intro.
            if (Global.IsPaused() || !HasGameStarted())
            {
                return;
            }
            
            if (!m_gameStarted)
            {
                GameStarted();
            }

            if (GameplayManagerGeneric.Instance.HasGameFinished())
            {
                return;
            }


            // m_glowTime counts down at 2 per second. While it is positive m_glowAmount climbs at
            // 2 per second, and otherwise it falls, held in 0..1. Matches set m_glowTime to 1.5 or
            // 4.
            m_glowTime -= Time.deltaTime * 2.0f;

            if (m_glowTime < 0)
            {
                m_glowAmount -= Time.deltaTime*2.0f;
            }
            else
            {
                m_glowAmount += Time.deltaTime*2.0f;
            }
            m_glowAmount = Mathf.Clamp01(m_glowAmount);

            switch(m_state)
            {
                case State.ReadyForNextRound:

                    m_runeDisplay.SetRuneUIVisible(false);

                    // StartSpin restarts the snitch's spin counter, which SnitchControls then
                    // raises by one per second.
                    m_snitch.StartSpin();
                    m_state = State.SpinStart;
                break;

                case State.SpinStart:
                    // Halfway through the spin the match count and display are reset and a new
                    // pattern is drawn, so the round is set up before the spin ends.
                    if (m_snitch.GetSpin() > 0.5f)
                    {
                        m_matched = 0;
                        ShowAllRunes();
                        HighlightOneRune(-1);
                        m_runeDisplay.ClearAll();
                        SetUpNextExercise();
                        m_state = State.SpinEnd;
                    }
                    break;

                case State.SpinEnd:
                    // Once the spin counter passes 1, the first round shows the remember
                    // instructions and later rounds go straight to ShowRunes.
                    if (m_snitch.GetSpin() > 1.0f)
                    {
                        m_lastShowRune = -1;
                        if (m_firstRound)
                        {
                            m_instructionsActionHandle = ActionListManager.Execute(m_rememberInstructions, false, false);
                            m_state = State.RememberInstructions;
                        }
                        else
                        {
                            m_state = State.ShowRunes;
                        }
                    }
                    break;

                case State.RememberInstructions:

                    // Waits until the instruction action list has finished executing.
                    if (!ActionListManager.IsExecuting(m_instructionsActionHandle))
                    {
                        m_state = State.ShowRunes;
                    }
                break;

                case State.ShowRunes:
                
                    // Reset in SetUpNextExercise and raised only here, so it counts just the time
                    // spent in ShowRunes.
                    m_showRunesTime += Time.deltaTime;

                    float stageTime = m_runePattern.Length  ;
                    if (m_showRunesTime < stageTime+1)
                    {
                        // The phase lasts the pattern length plus one second, split evenly across
                        // the pattern. Example: 4 runes give 5 s, or 1.25 s each. At 1.3 s,
                        // floor(1.3 * 0.8) = 1 lights the second rune, and at 4.9 s the index is
                        // 3.
                        int progressionIndex = Mathf.Clamp(Mathf.FloorToInt(m_showRunesTime * (float)(stageTime/(stageTime+1))), 0, m_runePattern.Length - 1);
                        if (m_lastShowRune != progressionIndex)
                        {
                            AudioController.Play("lightup_ping");
                            m_lastShowRune = progressionIndex;
                        }
                        HighlightOneRune(m_runePattern[progressionIndex]);
                    }
                    else
                    {
                        // After the sequence, the first round waits for the move instructions,
                        // while later rounds go straight to Playing with the rune UI shown.
                        ShowAllRunes();

                        if (m_firstRound)
                        {
                            m_instructionsActionHandle = ActionListManager.Execute(m_moveInstructions, false, false);
                            m_state = State.MoveInstructions;
                        }
                        else
                        {
                            m_state = State.Playing;

                            m_runeDisplay.SetRuneUIVisible(true);
                        }
                        m_snitch.SetMood(SnitchControls.Mood.Neutral);
                        m_runeDisplay.ClearAll();
                    }
                break;

                case State.MoveInstructions:

                    if (!ActionListManager.IsExecuting(m_instructionsActionHandle))
                    {
                        m_state = State.Playing;
                        m_runeDisplay.SetRuneUIVisible(true);
                    }
                break;

                case State.Playing:
                    {
                        // The combo gauge drains continuously while playing, at the difficulty's
                        // per-second rate.
                        m_gameplayManager.AdjustComboGuage(m_comboFromSecond[m_difficulty-1] * Time.deltaTime);

                        // Releases the snitch, so SnitchControls ramps its sensor-driven movement
                        // back in.
                        m_snitch.m_blockMovement = false;

                        ShowAllRunes();
                        if (CursorOnTarget(m_accuracy[m_difficulty-1]))
                        {

                            // On target, progress fills in the hold time. Off target it drains
                            // twice as fast. Example: difficulty 2 holds 3 s, so progress rises
                            // 1/3 per second on target and falls 2/3 per second off it.
                            m_matchingTime += 1.0f / m_holdTime[m_difficulty-1] * Time.deltaTime;
                            m_cursor.SetOnTarget(true);

                            m_soundOverRune.SetVolume(1.0f);
                        }
                        else
                        {
                            m_matchingTime -= 2.0f / m_holdTime[m_difficulty-1] * Time.deltaTime;
                            m_cursor.SetOnTarget(false);
                            m_soundOverRune.SetVolume(0.0f);
                        }

                        if (m_matchingTime > 1)
                        {
                            AudioController.Play("lightup_ping");
                            // A match fills the next display slot with that rune's name and
                            // colour, then counts the rune and restarts hold progress.
                            m_runeDisplay.SetSprite(m_matched, m_runeNames[m_runePattern[m_matched]], m_runeColors[m_runePattern[m_matched]]);
                            Debug.Log("Match Rune " + m_matched);
                            m_matched++;
                            m_matchingTime = 0.0f;

                            // The last rune adds the round's combo and score on top of the rune's
                            // own. Score is multiplied by the current combo multiplier and cast to
                            // uint. Example: at difficulty 3 the last rune scores (30 + 50) times
                            // the multiplier.
                            if (m_matched == m_runePattern.Length)
                            {
                                m_gameplayManager.AdjustComboGuage(m_comboFromRune[m_difficulty - 1] + m_comboFromRound[m_difficulty - 1]);
                                m_gameplayManager.AddScore((uint)((m_scoreFromRune[m_difficulty - 1] + m_scoreFromRound[m_difficulty - 1])* m_gameplayManager.GetCurrentComboMultiplier()));
                            }
                        else
                            {
                                m_gameplayManager.AdjustComboGuage(m_comboFromRune[m_difficulty - 1]);
                                m_gameplayManager.AddScore((uint)(m_scoreFromRune[m_difficulty - 1] * m_gameplayManager.GetCurrentComboMultiplier()));

                            }

                            m_snitch.SetTempMood( SnitchControls.Mood.Happy, 1.0f);

                            if (m_matched != m_runePattern.Length)
                            {
                                m_glowTime = 1.5f;
                                m_snitch.SetTempMood(SnitchControls.Mood.Happy, 1.0f);
                            }
                        }
                        // Clamping happens after the match check, so draining never takes progress
                        // below 0.
                        m_matchingTime = Mathf.Clamp01(m_matchingTime);

                        // Round complete: the snitch shows a happy mood, movement is blocked
                        // again, the over-rune sound is muted, and the state returns to
                        // ReadyForNextRound. Later rounds skip the instructions.
                        if (m_matched == m_runePattern.Length)
                        {
                            m_glowTime = 4.0f;
                            m_snitch.SetMood(SnitchControls.Mood.Happy); 
                            m_state = State.ReadyForNextRound;
                            m_firstRound = false;

                            m_snitch.m_blockMovement = true;

                            m_soundOverRune.SetVolume(0);

                            AudioController.Play("rotate_robot");
                        }
                    }
                break;
            }
        }

        private bool CursorOnTarget(float range)
        {
            // Once every rune is matched there is no rune left to reach, so the cursor counts as
            // off target.
            if (m_matched < 0 || m_matched >= m_runePattern.Length)
            {
                return false;
            }
            // Compares the squared distance between the cursor's target and the current pattern
            // rune's target with range squared, which avoids a square root.
            return (m_cursor.m_target.transform.position - m_runes[m_runePattern[m_matched]].m_target.transform.position).sqrMagnitude < (range * range);
        }

        private void SetUpNextExercise()
        {
            m_matched = 0;
            m_matchingTime = 0;
            m_showRunesTime = 0;
            Quaternion rotation = Quaternion.Euler(90, 0, 0);
            Quaternion rotation2 = Quaternion.Euler(180, 0, 0);
            
            m_cursor.gameObject.SetActive(true);
            m_cursor.transform.localRotation = rotation * rotation2;

            // Draws each slot at random and redraws until it differs from every earlier slot, so a
            // pattern holds distinct runes. This needs the pattern to be no longer than m_runes.
            for (int i = 0; i < m_runePattern.Length; ++i)
            {
                bool matched = false;
                do
                {                
                    m_runePattern[i] = Random.Range(0, m_runes.Length);
                    
                    matched = false;
                    for (int n = 0; n < i;++n)
                    {
                        matched |= m_runePattern[i] == m_runePattern[n];
                    }
                }
                while (matched);
            }
        }
    }
}
