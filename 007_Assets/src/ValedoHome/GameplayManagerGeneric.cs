/*
 * Runs one gameplay session of an exercise game. Start reads difficulty, movement count and the
 * current session record. LateUpdate then initialises the timer, score and combo HUD, and Update
 * waits a number of frames before starting the intro cutscene or gameplay. UpdateGameplay ticks
 * the session clock until GameComplete. Score, combo, pickups and difficulty change through public
 * methods that update the HUD, copy values into the SaveSessionGame and run action lists. Sensors
 * hear StartGame, then gameplay active, then EndGame and inactive, and an optional challenge is
 * checked every frame and judged again at completion.
 */
using UnityEngine;
using System;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Gameplay/NewGameCommon/GameplayManagerGeneric")]
	public class GameplayManagerGeneric : MonoBehaviour
	{
		public GameObject m_actionListGameInitialised;
		public GameObject m_actionListGameIntroCutscene;
		public GameObject m_actionListGameStarted;
		public GameObject m_actionListGameCompleted;
		public GameObject m_actionListShowHUD;
		public GameObject m_actionListHideHUD;
		public GameObject m_actionListIncreaseScore;
		public GameObject m_actionListDecreaseScore;
		public GameObject m_actionListIncreaseCombo;
		public GameObject m_actionListDecreaseCombo;
		public GameObject m_actionListAwardPowerup;
		public GameObject m_actionListClearPickups;
		public GameObject m_actionListChangeDifficulty;
		/// <summary>
		/// AddPickup cycles through these one per pickup, and their count sets how many pickups
		/// earn a powerup.
		/// </summary>
		public GameObject[] m_actionListsAddPickup = new GameObject[0];
		
		public UILabel	m_labelGameTimer;
		public UISprite	m_fillGameTimer;
		public UILabel	m_labelGameScore;
		public UILabel	m_labelGameCombo;
		public UISprite m_spriteComboBack;
		public UISprite m_spriteComboGuageFill;
		public UISprite m_spriteComboGuageBack;
		/// <summary>
		/// AdjustComboGuage indexes these modulo their length by combo level; an empty array leaves
		/// the gauge colours unchanged.
		/// </summary>
		public Color[]  m_comboGuageColors;
		
		public MusicManager m_musicManager;
		public string m_musicGame = string.Empty;
		public string m_musicIntro = string.Empty;
		public string m_musicOutro = string.Empty;
		
		/// <summary>
		/// Counts LateUpdate calls up to the one that runs Initialise, then is set to -1 so it
		/// never fires again.
		/// </summary>
		private int			m_initialiseFrameCount = 0;
		/// <summary>
		/// Counts unpaused Update calls from 0; the intro step fires when it reaches 60.
		/// </summary>
		private int			m_introFrameWait = 0;
		private SaveSessionGame m_currentSaveSessionGame;
		
		private bool			m_gamePlayStarted = false;
		private bool			m_gamePlayFinished = false;
		private bool			m_introCutscenePlaying = false;
		
		private float			m_gameTimeRemaining = 0.0f;
		private int 			m_gameTimeLastDisplayed = -1;
		private uint 			m_lastScoreDisplayed = 0;
		private int				m_gameDifficulty = -1;
		/// <summary>
		/// The whole part plus one is the multiplier and the fractional part is the gauge fill; it
		/// is floored at m_gameComboMinValue.
		/// </summary>
		private float			m_gameComboGuage = 0;
		private float			m_gameComboMinValue = 0;
		private int				m_lastDisplayedCombo = -1;
		private uint 			m_gameScore = 0;
		private int 			m_pickupCount = 0;
		private int				m_selectedMovementCount = 0;
		
		
		//challenge stuff
		public GameObject m_challengeIntroductionActionList = null;
		public GameObject m_challengeCompletedActionList = null;
		public GameObject m_challengeFailedActionList = null;
		
		public UILabel m_challengeConditionLabel;
		public UILabel m_challengeProgressBarDescriptionLabel;
		public UISprite m_challengeProgressSprite;
		
		private Challenge m_currentChallenge;
		
		
		
		
		/// <summary>
		/// Awake of the latest instance sets this, and only that same instance's OnDestroy clears
		/// it.
		/// </summary>
		private static GameplayManagerGeneric ms_instance = null;
		public static GameplayManagerGeneric Instance { get { return ms_instance; } }
		
		
		protected virtual void Awake()
		{
			ms_instance = this;
		}

		protected void OnDestroy()
		{
			if (ms_instance == this)
			{
				ms_instance = null;
			}
		}
		
		protected virtual void Start()
		{
			// Every difficulty field of the session record starts from this profile value for the
			// current exercise mode.
			m_gameDifficulty = SaveGameManager.Instance.ActiveSaveProfile.m_exercises.GetExerciseDifficulty(ExerciseManager.Instance.CurrentExerciseMode);
			m_selectedMovementCount = ExerciseManager.Instance.CurrentExerciseMovementCount;
			
			m_currentSaveSessionGame = SaveGameManager.Instance.CurrentSessionGame;
			if (m_currentSaveSessionGame != null)
			{
				m_currentSaveSessionGame.m_startingDifficulty = m_gameDifficulty;
				m_currentSaveSessionGame.m_endingDifficulty = m_gameDifficulty;
				m_currentSaveSessionGame.m_minDifficulty = m_gameDifficulty;
				m_currentSaveSessionGame.m_maxDifficulty = m_gameDifficulty;
				m_currentSaveSessionGame.m_noofPickupsDropped = -1;
				// A positive movement count selects a game with no countdown, whose length is
				// measured in m_selectedLengthSeconds, reset here and advanced in UpdateGameplay.
				if (m_selectedMovementCount > 0)
				{
					m_currentSaveSessionGame.m_selectedLengthSeconds = 0.0f;
				}
			}

			
			// Notification to sensors, game has started
			if (SensorManager.Instance != null)
			{
				// Sensors learn the game exists but is not yet gameplay active; GameStarted
				// switches this to true.
				SensorManager.Instance.SetGameGameplayActive(false);
				SensorManager.Instance.StartGame(ExerciseManager.Instance.CurrentExerciseMode, m_gameDifficulty);
			}


			m_currentChallenge = m_currentSaveSessionGame != null ? m_currentSaveSessionGame.m_challenge : null;
			
			if (m_currentChallenge != null)
			{
				FormatChallengeConditionLabel();
			}


			// The introduction list also runs with no real challenge when the FakeChallenge cheat
			// is set.
			if (m_currentChallenge != null || CheatVariables.FakeChallenge)
			{
				ActionListManager.Execute(m_challengeIntroductionActionList);
			}
		}
		
		
		/// <summary>
		/// True when the challenge condition is one of four sensor-quality variables. The only call
		/// in this class comes after a null check on m_currentChallenge.
		/// </summary>
		public bool IsMPIChallenge()
		{
			bool returnValue = false;
			string conditionVariable = m_currentChallenge.GetConditionVariable();
	        if (conditionVariable != null)
	        {
	            switch (conditionVariable)
	            {
	                case "m_sensorAccuracy":
	                case "m_sensorSmoothness":
	                case "m_sensorIsolation":
	                case "m_sensorMPI":
	                    returnValue = true;

	                    break;

	            }

			}
			return returnValue;
			
		}
		
		/// <summary>
		/// Same switch as IsMPIChallenge plus m_noofObstaclesHit. With no real challenge and
		/// FakeChallenge on, the bar is shown unless FakeChallengeMpi is also on.
		/// </summary>
		public bool ChallengeNeedsBar()
		{
			if (m_currentChallenge == null && CheatVariables.FakeChallenge)
			{
				return !CheatVariables.FakeChallengeMpi;
			}
			
			bool returnValue = false;
			
			string conditionVariable = m_currentChallenge.GetConditionVariable();
	        if (conditionVariable != null)
	        {
	            switch (conditionVariable)
	            {
	                case "m_sensorAccuracy":
	                case "m_sensorSmoothness":
	                case "m_sensorIsolation":
	                case "m_noofObstaclesHit":
	                case "m_sensorMPI":
	                    returnValue = true;

	                    break;

	            }

	        }

			return returnValue;
		}
		
		
		private void FormatChallengeConditionLabel()
		{
			if (m_currentChallenge != null)
			{
				if (!IsMPIChallenge())
				{
					// Description is used as the localisation key and filled with the condition
					// value at 1.0f. The progress bar label receives that value rounded to a whole
					// number, so 7.6 becomes 8.
					m_challengeConditionLabel.text = Localization.Localize(m_currentChallenge.Description, m_currentChallenge.GetConditionValue(1.0f));
					m_challengeProgressBarDescriptionLabel.text = Localization.Localize(m_currentChallenge.Description, Mathf.RoundToInt(m_currentChallenge.GetConditionValue(1.0f)));
				}
				else
				{
					// Sensor-quality challenges show one text per exercise mode in both labels.
					string description = ValedoUnityExtensions.GetMPIChallengeDescription(ExerciseManager.Instance.CurrentExerciseMode);
					m_challengeConditionLabel.text = description;
					m_challengeProgressBarDescriptionLabel.text = description;
				}
			}
		}
		
		
		
		/// <summary>
		/// This runs every unpaused frame until the game finishes, the intro included. The
		/// completed list runs on each frame in which the check reports completion.
		/// </summary>
		private void UpdateChallenge()
		{
			if (m_currentChallenge != null  && SaveGameManager.Instance.CurrentSessionGame != null)
			{
				float progess = m_currentChallenge.Progress(1);
				m_challengeProgressSprite.fillAmount = progess;
				
				//check whether it has completed
				bool completed = ExerciseManager.Instance.CheckChallengeForCompletion(m_currentChallenge,
				                                                                      m_gameDifficulty, 
				                                                                      ExerciseManager.Instance.CurrentExerciseMode,
				                                                                      ExerciseManager.Instance.CurrentExerciseGroup,
				                                                                      ExerciseManager.Instance.CurrentExerciseGroupData());
				
				if (completed)
				{
					ActionListManager.Execute(m_challengeCompletedActionList);
				}
			}
		}
		
		
		
		private void Initialise()
		{
			if (m_selectedMovementCount > 0)
			{
				// -1 marks no countdown; UpdateGameplay leaves the timer alone while the movement
				// count is positive.
				m_gameTimeRemaining = -1.0f;
			}
			else
			{
				m_gameTimeRemaining = ExerciseManager.Instance.CurrentExerciseLengthMinutes*60.0f;
				if (m_labelGameTimer != null)
				{
					int currentTime = Mathf.FloorToInt(m_gameTimeRemaining);
					// Minutes and zero-padded seconds: a 2.5 minute exercise gives 150 s and the
					// label 2:30.
					m_labelGameTimer.text = (currentTime/60)+":"+(currentTime%60).ToString("00");
					m_gameTimeLastDisplayed = currentTime;
				}
			}
			
			// Seeding both values with 1 makes SetScore(0) differ from the current score, so it
			// passes its early return and writes 0 to the label.
			m_gameScore = 1;
			m_lastScoreDisplayed = m_gameScore;
			SetScore(0, false);
			
			// The profile's house height for SpecialSnitchGame, at least 1, sets the starting
			// combo: height 3 gives gauge 2, multiplier 3 and an empty fill.
			int exerciseHeight = Mathf.Max(1, SaveGameManager.Instance.ActiveSaveProfile.m_exercises.GetHouseHeight(ExerciseManager.ExerciseGroup.SpecialSnitchGame));
			m_gameComboMinValue = 0;
			m_gameComboGuage = exerciseHeight-1;
			// -1 makes the next AdjustComboGuage(0.0f) refresh the label and colours without
			// running the increase or decrease list.
			m_lastDisplayedCombo = -1;
			AdjustComboGuage(0.0f);
			
			ActionListManager.Execute(m_actionListGameInitialised, false, true);
			
		}
		
		private void GameStarted()
		{
			if (!string.IsNullOrEmpty(m_musicIntro) && m_musicManager != null)
			{
				m_musicManager.FadeToMusic(m_musicIntro, 0.0f);
			}
			
			if (!string.IsNullOrEmpty(m_musicGame) && m_musicManager != null)
			{
				m_musicManager.FadeToMusic(m_musicGame, 6.0f);
			}
			
			
			// Sensor manager start capture
			if (SensorManager.Instance != null)
			{
				SensorManager.Instance.SetGameGameplayActive(true);
			}
			
			ActionListManager.Execute(m_actionListGameStarted, false, true);
	        // Once this is set, Update reaches UpdateGameplay. When GameStarted is called from
	        // Update, that happens in the same frame.
	        m_gamePlayStarted = true;
			
			if (m_currentChallenge!=null)
			{
				m_currentChallenge.IsJustCompleted = false;
			}
			
		}
		
		
		
		/// <summary>
		/// Frame time always adds to play time, and it adds to the selected length only in
		/// movement-count games.
		/// </summary>
		private void UpdateGameplay()
		{
			if (m_currentSaveSessionGame != null)
			{
				m_currentSaveSessionGame.m_playTimeSeconds += Time.deltaTime;
				if (m_selectedMovementCount > 0)
					m_currentSaveSessionGame.m_selectedLengthSeconds += Time.deltaTime;
			}
			
			if (m_selectedMovementCount <= 0)
			{
				// The timer is clamped at 0, so the completion check below fires on the frame time
				// runs out.
				m_gameTimeRemaining = Mathf.Max(m_gameTimeRemaining - Time.deltaTime, 0.0f);
				if (m_labelGameTimer != null)
				{
					int currentTime = Mathf.FloorToInt(m_gameTimeRemaining);
					if (currentTime != m_gameTimeLastDisplayed)
					{
						m_labelGameTimer.text = (currentTime/60)+":"+(currentTime%60).ToString("00");
						// Fill is remaining over total seconds, e.g. 90 s left of 120 gives 0.75.
						m_fillGameTimer.fillAmount = m_gameTimeRemaining/(ExerciseManager.Instance.CurrentExerciseLengthMinutes*60.0f);
						m_gameTimeLastDisplayed = currentTime;
					}
				}
				if (m_gameTimeRemaining <= 0.0f)
				{
					GameComplete();
				}
			}
		}
		
		
		/// <summary>
		/// Each frame: stop while paused or finished, update the challenge, advance the intro wait,
		/// then run gameplay only after GameStarted.
		/// </summary>
		protected virtual void Update()
		{
	        if (Global.IsPaused()) 
	        { return; }

			if (m_gamePlayFinished)
			{
				return;
			}

			UpdateChallenge();
			
			if (m_introFrameWait >= 0)
			{
				// On the 61st unpaused Update the cutscene list runs if assigned; otherwise
				// gameplay starts at once. With a cutscene, gameplay waits for a call to
				// IntroCutsceneFinished, which this class makes nowhere else.
				if (m_introFrameWait == 60)
				{
					if (m_actionListGameIntroCutscene != null)
					{
						m_introCutscenePlaying = true;
						ActionListManager.Execute(m_actionListGameIntroCutscene);
					}
					else
					{
						IntroCutsceneFinished();
					}
				}
				// The counter keeps going past 60, so the check above matches only once.
				m_introFrameWait++;
			}
			
			if (!m_gamePlayStarted)
			{
				return;
			}
			
			UpdateGameplay();
		}
			
		protected virtual void LateUpdate()
		{
			if (m_initialiseFrameCount >= 0)
	        {
	        	// Initialise runs on the fifth LateUpdate, which always comes before the intro
	        	// step in Update.
	        	if (m_initialiseFrameCount == 4)
	            {
					Initialise();
					m_initialiseFrameCount = -1;
					return;
				}
				m_initialiseFrameCount++;
			}
		}
		
		
		
		private void OnDisplayInGameHUD(bool display, bool immediate)
		{
			// display false runs the hide list and true runs the show list; immediate is passed
			// through.
			ActionListManager.Execute(!display ? m_actionListHideHUD : m_actionListShowHUD, immediate, true);
		}
		
		private void StopCapturingSensorData()
		{
			if (SensorManager.Instance == null)
	            return;

			Vector2[] resultMPI = new Vector2[1];
			for(int dataInx = 0; dataInx < 1; ++dataInx)
			{
				resultMPI[dataInx].x = 0;
				resultMPI[dataInx].y = 0;
			}
			Vector2[] resultDetails = new Vector2[1]; 
			for(int dataInx = 0; dataInx < 1; ++dataInx)
			{
				resultDetails[dataInx].x = 0;
				resultDetails[dataInx].y = 0;
			}
			SensorManager.MPIData mpiData = SensorManager.Instance.EndGame(ref resultMPI, ref resultDetails);
			 
			// Only accuracy, smoothness and isolation are copied into the session record.
			if (m_currentSaveSessionGame != null && mpiData != null)
			{
				m_currentSaveSessionGame.m_sensorAccuracy = mpiData.m_accuracy;
				m_currentSaveSessionGame.m_sensorSmoothness = mpiData.m_smoothness;
				m_currentSaveSessionGame.m_sensorIsolation = mpiData.m_isolation;
			}
		}
		
		public void IntroCutsceneFinished()
		{
			m_introCutscenePlaying = false;
			GameStarted();
		}
		
		public bool IsIntroPlaying()
		{
			return m_introCutscenePlaying;
		}
		
		public bool HasGameStarted()
		{
			return m_gamePlayStarted;
		}
		
		public bool HasGameFinished()
		{
			return m_gamePlayFinished;
		}
		
		public int CurrentDifficulty()
		{
			return m_gameDifficulty;
		}
		
		/// <summary>
		/// The value is clamped to 0..5, and an unchanged value does nothing. Otherwise the
		/// session's ending, lowest and highest difficulty are updated, e.g. from 2, setting 7
		/// stores 5 with min 2 and max 5.
		/// </summary>
		public void SetDifficulty(int difficulty)
		{
			difficulty = Mathf.Clamp(difficulty, 0, 5);
			if (difficulty == m_gameDifficulty)
			{
				return;
			}
			m_gameDifficulty = difficulty;
			if (m_currentSaveSessionGame != null)
			{
				m_currentSaveSessionGame.m_endingDifficulty = difficulty;
				m_currentSaveSessionGame.m_minDifficulty = Mathf.Min(difficulty, m_currentSaveSessionGame.m_minDifficulty);
				m_currentSaveSessionGame.m_maxDifficulty = Mathf.Max(difficulty, m_currentSaveSessionGame.m_maxDifficulty);
			}

			if (SensorManager.Instance != null)
			{
				SensorManager.Instance.SetGameDifficulty(difficulty);
			}

			ActionListManager.Execute(m_actionListChangeDifficulty);
		}
		
		
		public void SetScore(uint score, bool animate)
		{
			if (m_gameScore == score)
			{
				return;
			}
			// Direction is taken before m_gameScore is overwritten and picks the increase or
			// decrease list when animate is set.
			bool increase = score > m_gameScore;
			m_gameScore = score;
			if (m_currentSaveSessionGame != null)
			{
				m_currentSaveSessionGame.m_score = m_gameScore;
				m_currentSaveSessionGame.m_gameScore = (int)m_gameScore;
			}
			if (m_labelGameScore != null && m_gameScore != m_lastScoreDisplayed)
			{
				m_labelGameScore.text = m_gameScore.ToString();
				m_lastScoreDisplayed = m_gameScore;
			}
			if (animate)
			{
				ActionListManager.Execute(increase ? m_actionListIncreaseScore : m_actionListDecreaseScore, false, true);
			}
		}
		public void AddScore(uint score)
		{
			if (score == 0)
			{
				return;
			}
			SetScore(m_gameScore+score, true);
		}
		
		public int GetCurrentComboMultiplier()
		{
			// Gauge 2.7 gives multiplier 3.
			int currentValue = Mathf.FloorToInt(m_gameComboGuage)+1;
			return currentValue;
		}
		public void AdjustComboGuage(float change)
		{
			m_gameComboGuage = Mathf.Max(m_gameComboGuage+change, m_gameComboMinValue);
			
			int currentValue = Mathf.FloorToInt(m_gameComboGuage)+1;
			// Fractional part of the gauge: 2.7 gives level 3 and fill 0.7.
			float guageAmount = m_gameComboGuage-(currentValue-1);
			if (currentValue != m_lastDisplayedCombo)
			{
				if (m_lastDisplayedCombo >= 0)
				{
					// This is skipped while m_lastDisplayedCombo is -1. Equal values cannot reach
					// here, so <= picks decrease for any drop.
					ActionListManager.Execute(currentValue <= m_lastDisplayedCombo ? m_actionListDecreaseCombo : m_actionListIncreaseCombo, false, true);
				}
				m_labelGameCombo.text = currentValue.ToString();
				if (m_comboGuageColors.Length > 0)
				{
					// Fill colour cycles by level: with 4 colours, level 6 uses index 5 % 4 = 1.
					int comboColour = Mathf.Max(currentValue - 1 ,0) % m_comboGuageColors.Length;
					m_spriteComboGuageFill.color = m_comboGuageColors[comboColour];
					// Handle switching back.
					if (currentValue <= 1)
					{
						// we have reseted to 1 with no un-bouncy backgrounds
						m_spriteComboGuageBack.fillAmount = 0.0f;
						m_spriteComboBack.color = new Color(0, 0, 0, 0.2f);
					}
					else
					{
						// Have supply an un-bouncy background.
						int oldComboBackColour = Mathf.Max(currentValue - 2, 0) % m_comboGuageColors.Length;
						m_spriteComboBack.color = m_comboGuageColors[oldComboBackColour];
						m_spriteComboGuageBack.color = m_comboGuageColors[oldComboBackColour];
						m_spriteComboGuageBack.fillAmount = 1.0f;
					}
				}
				m_lastDisplayedCombo = currentValue;
			}
			if (m_spriteComboGuageFill.fillAmount != guageAmount)
			{
				m_spriteComboGuageFill.fillAmount = guageAmount;
			}
		}
		
		public void AddPickup()
		{
			// With n lists, pickup k runs list k % n, and every n-th pickup clears them and awards
			// a powerup: for n = 3, the third pickup runs list 2 and awards. With no lists, every
			// pickup awards.
			int listCount = m_actionListsAddPickup.Length;
			int listIndex;
			if (listCount > 0)
			{
				listIndex = m_pickupCount%listCount;
				ActionListManager.Execute(m_actionListsAddPickup[listIndex], false, true);
			}
			m_pickupCount++;
			if (m_currentSaveSessionGame != null)
			{
				m_currentSaveSessionGame.m_noofPickups = m_currentSaveSessionGame.m_noofPickups + 1;
			}
			bool awardPickup = (listCount == 0) || (m_pickupCount%listCount == 0);
			if (awardPickup)
			{
				if (listCount > 0)
				{
					ActionListManager.Execute(m_actionListClearPickups, false, true);
				}
				ActionListManager.Execute(m_actionListAwardPowerup, false, true);
			}
		}
		
		/// <summary>
		/// Finishes the game only once. It stops sensors, stamps the session, routes it to the
		/// planner, playlist or results, and judges the challenge. It commits the save before the
		/// outro music and the completed list.
		/// </summary>
		public void GameComplete()
		{
			if (m_gamePlayFinished) 
				return;
			

			
			ExerciseManager exerciseManager = ExerciseManager.Instance;
			// This flag is set first, so a repeated call returns early and Update stops.
			m_gamePlayFinished = true;
			StopCapturingSensorData();

			// Some kind of notificaiton to sensors that game has gone so we are no longer gameplay
			// active.
			if (SensorManager.Instance != null)
			{
				SensorManager.Instance.SetGameGameplayActive(false);
			}
			
			if (m_currentSaveSessionGame != null)
			{
				m_currentSaveSessionGame.m_whenCompleted = DateTime.Now;
				m_currentSaveSessionGame.m_endReason = SaveSessionGame.EndReason.Complete;
				SaveGameManager.Instance.ActiveSaveProfile.m_exercises.NewGamePlayed(exerciseManager.CurrentExerciseGroup);
							
				//if we are using the personal planner
				//if thes exercises are the same as what the person planner expects
				//complete it
				PlannerExerciseData nextExercise = SaveGameManager.Instance.ActiveSaveProfile.GetCurrentPlannerState().GetNextExercise();
				
				// Village group, group, mode, starting difficulty, length and movement count must
				// all match the planner's next exercise. The reported time is truncated to whole
				// seconds, e.g. 95.8 gives 95.
				if (Global.m_playingFromPersonalPlanner && nextExercise.CompareData(exerciseManager.CurrentVillageGroup,
				                                                                    exerciseManager.CurrentExerciseGroup,
				                                                                    exerciseManager.CurrentExerciseMode,
				                                                                    m_currentSaveSessionGame.m_startingDifficulty, 
				                                                                    exerciseManager.CurrentExerciseLengthMinutes,
				                                                                    exerciseManager.CurrentExerciseMovementCount))
				{
					TimeSpan timeSpan = TimeSpan.FromSeconds(m_currentSaveSessionGame.m_selectedLengthSeconds);
					
					nextExercise.Complete((int)timeSpan.TotalSeconds);
					
					Global.ms_showPersonalPlannerResultsScreen = true;
				}
				//if the playlist doesn't exist, continue as normal
				else if (Global.ms_doingPlayList && ExerciseManager.Instance.PlayListExists())
				{
					Global.ms_doingPlayList = true;
				}
				else
				{
					Global.ms_showResultsScreen = true;
				}
			}
			
			// The completed or failed list runs for a first clear of a non-replay challenge at
			// this tier. It also runs for a replay challenge whose index differs from the one last
			// played at this difficulty.
			if (m_currentChallenge != null)
			{
				//check that it has not been completed already
				if ((!SaveGameManager.Instance.CurrentSessionGame.DifficultyTierCompleted(ExerciseManager.Instance.CurrentExerciseMode, m_gameDifficulty) && !m_currentChallenge.IsReplayChallenge)
						|| (SaveGameManager.Instance.CurrentSessionGame.ReplayChallengeLastPlayed(ExerciseManager.Instance.CurrentExerciseGroup, m_gameDifficulty) != ExerciseManager.Instance.CurrentExerciseGroupData().m_replayChallenges.GetIndexOfCurrentChallenge(m_gameDifficulty-1, m_currentChallenge)
						&& m_currentChallenge.IsReplayChallenge))
				{
					bool completed = ExerciseManager.Instance.CheckChallengeForCompletion(m_currentChallenge,
					                                                                      m_gameDifficulty, 
					                                                                      ExerciseManager.Instance.CurrentExerciseMode,
					                                                                      ExerciseManager.Instance.CurrentExerciseGroup,
					                                                                      ExerciseManager.Instance.CurrentExerciseGroupData());

					ActionListManager.Execute(completed ? m_challengeCompletedActionList : m_challengeFailedActionList);
				}
			}
			
			
			//now save the game
			if (SaveGameManager.Instance.CurrentSessionGame != null && SaveGameManager.Instance.CurrentSessionGame.m_noofObstaclesHit == -1)
			{
				// An obstacle count of -1 is saved as 0.
				SaveGameManager.Instance.CurrentSessionGame.m_noofObstaclesHit = 0;
			}

			SaveGameManager.Instance.CommitSaveGame();
			
			if (!string.IsNullOrEmpty(m_musicOutro) && m_musicManager != null)
			{
				m_musicManager.FadeToMusic(m_musicOutro, 0.0f);
			}
			
			ActionListManager.Execute(m_actionListGameCompleted, false, true);
		}
		
		public bool IsPlaying()
		{
			return ((Application.loadedLevelName=="In-Game") ||
						 (Application.loadedLevelName=="In-Game-Match") ||
						 (Application.loadedLevelName=="In-Game-Snitch") ||
						 (Application.loadedLevelName=="In-Game-Tadasana"));
		}

		/// <summary>
		/// Same flag as HasGameStarted; it stays true after GameComplete.
		/// </summary>
		public bool IsGameplayActive()
		{ 
			return m_gamePlayStarted; 
		} 
	}
}
