/*
 * Drives the player in the exercise game: each frame Update reads sensor or keyboard input through
 * InputManager, moves the player along a chain of Path segments with one of three movement models
 * (jump, positional or velocity), and turns how closely the player follows the ideal line into
 * score and into a fuel value whose whole multiples of m_fuelMax form the combo multiplier.
 * Cutscenes gate almost everything: until the intro animation ends, and for the whole outro,
 * Update runs only UpdateEvenDuringCutscene. Start builds the model, power-up set and path-sample
 * buffers, and InitializeAfterRegionLoad later supplies effects and cameras. GameComplete_Internal
 * writes the session results to SaveGameManager's current session game and starts the outro, whose
 * finishing action list either loads the next playlist game or runs the completion actions.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

using ValedoHome.Actions;

namespace ValedoHome
{
	/// <summary>
	/// Player component of the exercise game.
	/// </summary>
	[AddComponentMenu ("ValedoHome/Gameplay/MainGame/Player")]
	public class Player : MonoBehaviour
	{
		/// <summary>
		/// Signature of the callback that Update invokes with the fuel bar's new colour each time
		/// the displayed combo changes.
		/// </summary>
		public delegate void MultiplierColorChanged(Color color);
		
		public MultiplierColorChanged OnMultiplierColorChanged;
				
		/// <summary>
		/// None means free gameplay. Intro and Outro both make Update stop after the cutscene-safe
		/// work; UpdateAnimation returns only Intro to None, so once the outro starts gameplay
		/// stays stopped.
		/// </summary>
		private enum CutsceneMode
		{
			None,
			Intro,
			Outro
		}
		
		/// <summary>
		/// Player whose Awake ran last; OnDestroy clears it only if it still points at the object
		/// being destroyed.
		/// </summary>
		static Player ms_instance;
		
		public static Player Instance
		{
			get { return ms_instance; }
		}
		
		/// <summary>
		/// Also true before the intro has started, because m_waitingForIntro stays set until
		/// PlayIntroCutscene runs or Start finds a RecordManager.
		/// </summary>
		public bool IsInCutscene
		{
			get { return m_cutsceneMode != CutsceneMode.None || m_waitingForIntro; }
		}
		
		public bool IsOutroCutscene
		{
			get { return m_cutsceneMode == CutsceneMode.Outro; }
		}
		
		public float JumpingGameTimeElapsed
		{
			get { return m_jumpingGameTimeElapsed; }
		}
	
		/// <summary>
		/// Path parameter at which FindNextPath places the player on the landscape's first path in
		/// non-jumping games, so that part of the first path is skipped; jumping games start at 0.
		/// </summary>
		public float m_introSkipFraction = 0.4f;
	
		public float m_blockFirstFuelHoolTill = 0.7f;
		public float m_blockFirstPickupTill = 0.7f;
	
		public GameObject m_showHUDActionList;
		public GameObject m_hideHUDActionList;
	
		public GameObject m_gameStartedActionListObject;
		public GameObject m_introCutsceneFinishedActions;
		public GameObject m_startOutroCutsceneActions;
		public GameObject m_gameCompleteActionListObject;
	
		[SerializeField]
		GameObject m_modelPrefab;
		[SerializeField]
		GameObject m_underwaterModelPrefab;
		/// <summary>
		/// Uniform scale given to all three axes of the instantiated model in Start.
		/// </summary>
		[SerializeField]
		float m_modelScale = 1.05f;
		/// <summary>
		/// Vertical offset of the model under this transform in non-jumping games; jumping games
		/// keep the model at the local origin, both in Start and in SetCamera.
		/// </summary>
		public float m_modelYOffset = -0.75f;
	
		public GuideRobot m_animatedSnitch;
		public RuntimeAnimatorController m_animatorController;
	
		public RecordManager m_recordManager;
	
		/// <summary>
		/// Path the player was on before m_path, set by MoveToPath; while it is still null Update
		/// treats the player as being on the first path.
		/// </summary>
		[HideInInspector]
		public Path m_lastPath;
		public Path m_path;
		/// <summary>
		/// Position along m_path as a path parameter; the movement methods treat a value past 1 as
		/// having left the path and look for the next one.
		/// </summary>
		public float m_pathT;
		/// <summary>
		/// Used two ways: its inverse is the minimum rate at which m_pathT grows per second (1/20,
		/// so a path is crossed in at most 20 seconds), and in jump mode it scales the sinusoidal
		/// forward bias given to Path.GetPoint.
		/// </summary>
		float m_pathPushForward = 20f;
		public GameObject m_pathFollower;
		bool m_firstPath = true;
		/// <summary>
		/// Set by FindNextPath when more than one next path was offered; while set,
		/// MovePositionalBased snaps z to the path instead of easing toward it.
		/// </summary>
		private bool m_IsOnBranch = false;
	
		public BranchMarkerManager m_branchMarkerManager;
	
		public float m_speed = 2f;
		public float m_jumpSpeed = 20f;
		public float m_inputSmoothingFactor = 0.2f;
		/// <summary>
		/// Seconds during which on-line and star status are forced off; Update counts it down each
		/// frame and raises it back to at least 5 whenever the current path has two or more next
		/// paths.
		/// </summary>
		float m_forceOffPathTimer = 5.5f;
		float m_fuelMinValue = 0;
		/// <summary>
		/// Fuel sets the combo: GetCombo takes floor(m_fuel / m_fuelMax) + 1, so with m_fuelMax 100
		/// a fuel of 250 is combo 3 with its bar half full. Start overwrites this inspector value.
		/// </summary>
		public float m_fuel = 50;
		public float m_fuelMax = 100;
		public UISprite m_fuelComboSprite;
		public UISprite m_fuelFillSprite;
		public UISprite m_lastFuelFillSprite;
		public UILabel m_comboLabel;
		public Color[] m_comboColor;
		public GameObject m_comboIncreaseAction;
		public GameObject m_comboDecreaseAction;
		public float m_fuelPerPickup = 2f;
		public float m_fuelPerObstacle = -10f;
		public float m_fuelPerHoop = 10f;
		public float m_fuelPerSecondOnPathGameplay = 1;
		public float m_fuelPerSecondOffPathGampaly = -1;
		public float m_fuelPerSecondOnPathNonGP = 0.2f;
		public float m_fuelPerSecondOffPathNonGP = -0.2f;
		public float m_fuelPerSecondJumpGame = -4f;
		public float m_fuelPerMissedJump = -5f;
		/// <summary>
		/// Fuel still to be applied from pickups, obstacles, hoops and missed jumps; Update
		/// releases it into m_fuel at no more than m_fuelChangeSpeedIncrease per second upwards or
		/// m_fuelChangeSpeedDecrease per second downwards.
		/// </summary>
		float m_fuelChange;
		public float m_fuelChangeSpeedIncrease = 50;
		public float m_fuelChangeSpeedDecrease = 100;
		
		/// <summary>
		/// Points for one perfectly centred score step in line-following games, before the combo
		/// factor.
		/// </summary>
		public int m_scoreMultiplier = 10;
		/// <summary>
		/// Seconds of on-star time per score step; Update awards one step for each time
		/// m_scoreTimer passes this value.
		/// </summary>
		public float m_scoreStep = 0.5f;
		public int m_score;
		public GameObject m_incScoreActionsSmall;
		public GameObject m_incScoreActionsMid;
		public GameObject m_incScoreActionsBig;
		public GameObject m_scoreOnTrailAction;
		public GameObject m_scoreOffTrailAction;
		public GameObject m_oneOffScoreAction;
		public GameObject m_perfectScoreAction;
		float m_smoothedSensorX;
		float m_smoothedSensorY;
	
		public UILabel m_scoreLabel;
		public UILabel m_scoreCountUpLabel;
		public UILabel m_scoreLastScoreLabel;
		public UILabel m_scoreTickLabel;
		public UILabel m_scoreTickLabelPos;
		public UILabel m_scoreOneOff;
		/// <summary>
		/// Scales how fast m_scoreTimer and the tick label timer advance; set from outside through
		/// SetScoreSpeedMult.
		/// </summary>
		float m_scoreSpeedMult = 1.0f;
		float m_lineWidthMult = 1.0f;
		int m_currentTick = 0;
		float m_tickTimer = 0.0f;
		float m_scoreTimer = 0.0f;
		/// <summary>
		/// Points gained in the current unbroken on-star run; shown on the "+N" label and kept out
		/// of the main score label until the run ends.
		/// </summary>
		int m_scoreCountUp = 0;
		/// <summary>
		/// Points of the run that just ended, held back from the main score label while they
		/// animate across to it.
		/// </summary>
		int m_scoreLastCountUp = 0;
		int m_countUpScoreDisplay = -1;
		/// <summary>
		/// Clock of that animation; a value of 0.5 or more means no transfer is running, which is
		/// why it starts at 0.5.
		/// </summary>
		float m_lastScoreCountUpTime = 0.5f;
		bool m_slowLastScoreCountUp = false;
	
		public UILabel m_pickupLabel;
		public int m_numOfPickupForAPowerUp = 10;
		public int m_pickupCount = 0;
		public GameObject m_clearPickups;
		/// <summary>
		/// Action lists run per collected pickup, indexed by the count before it is incremented;
		/// counts beyond the array length run nothing.
		/// </summary>
		public GameObject[] m_showPickup = new GameObject[10];
	
		public UILabel m_powerUpTimer;
		public GameObject m_powerUpSetDefault;
		public GameObject m_powerUpSetSpecial;
		/// <summary>
		/// Power-ups available this game, gathered in Start from the default or special set; their
		/// index order drives both the cycling icon and PickPowerUpToUse.
		/// </summary>
		private PowerUpBase[] m_powerUps = new PowerUpBase[0];
		private UISprite m_powerUpDisplay;
		/// <summary>
		/// Countdown in seconds of the random icon sequence started by ShowRandomPowerUpIcon.
		/// </summary>
		private float m_randPowerUpDisplayTime = 0.0f;
		/// <summary>
		/// Icons still to be cycled before the real power-up is picked.
		/// </summary>
		private int m_numOfRandPowerUpImages = 0;
		/// <summary>
		/// Countdown value at which the next icon switch happens.
		/// </summary>
		private float m_nextPowerUpDisplayTime = 0.0f;
		int m_lastPowerUpIconShowen = -1;
	
		public GameObject m_hitObstacle;
		[SerializeField]
		GameObject m_startPowerUpSequence;
		[SerializeField]
		GameObject m_startShieldActions;
		[SerializeField]
		GameObject m_endShieldActions;
		[SerializeField]
		GameObject m_victoryParticles;
		
		bool m_shield = false;
	
		/// <summary>
		/// -1 means no obstacle hit yet; the first hit jumps it to 1 through Mathf.Max(1, ...), and
		/// GameComplete_Internal turns a remaining -1 into 0.
		/// </summary>
		int m_obstaclesHit = -1;
	
		public GameObject m_powerUpTimerParent;
		public UISprite m_speedScoreTimer;
		public UILocalize m_powerNameLabel;

		public UISprite m_movementYBackGround1;
		public UISprite m_movementYDisplay1;
	
		public UISprite m_movementYBackGround2;
		public UISprite m_movementYDisplay2;
	
		public UISprite m_movementXBackGround;
		public UISprite m_movementXDisplay;
	
		[HideInInspector]
		public ExerciseCameraGroup m_cameraGroup;
		[HideInInspector]
		public Material[] m_playerMaterials;
		[SerializeField]
		ParticleSystem m_speedParticles;
		[SerializeField]
		SetMecanimParameter[] m_setMecanimParameter;
				
		Transform m_cutsceneCameraTransform;
		Vector3 m_cameraLocalPos;
		Quaternion m_cameraLocalOrient;
		float m_timeOutroCutscene;
		/// <summary>
		/// 1 selects the long outro through the long_outro animator float and 0 the short one; it
		/// is 1 when Random.Range(0, 1000) falls below 100, a 10% chance.
		/// </summary>
		float m_longOutroCutscene;
		CutsceneMode m_cutsceneMode = CutsceneMode.None;
		/// <summary>
		/// Animator bool that starts the current cutscene; empty means no cutscene animation is
		/// playing. The state name below is the same text prefixed with "base.".
		/// </summary>
		string m_playingCutsceneAnimName = string.Empty;
		string m_playingCutsceneStateName = string.Empty;
		GameObject m_cutsceneFinishedActions = null;
		public float m_blendTime = 1.0f;
		/// <summary>
		/// Frames the animator has spent in the cutscene state; UpdateAnimation judges the
		/// cutscene's end only once this is above 0.
		/// </summary>
		int m_cutsceneFrameCount;
		bool m_waitingForIntro = true;
		/// <summary>
		/// Reset by MoveToPath and advanced by Update while a path is set.
		/// </summary>
		float m_timeOnCurrentPathSeconds;
		/// <summary>
		/// Seconds spent in the current on-star or off-star state on gameplay paths; reset whenever
		/// that state flips.
		/// </summary>
		float m_timeInCurrentGameplayPathStateSeconds;
		/// <summary>
		/// While set, released fuel losses and negative per-second fuel rates are dropped, so the
		/// combo cannot fall.
		/// </summary>
		bool m_multiplierIsProtected = false;
		bool m_onGameplayPath = false;
		ExerciseManager.ExerciseModeTableEntry m_exerciseModeData;
		ExerciseManager.ExerciseGroupTableEntry m_exerciseGroupData;
		ExerciseManager.VillageExerciseGroupTableEntry m_villageExerciseGroupData;
		SaveSessionGame m_currentSaveSessionGame = null;
		GameplayManager m_gameplayManager = null;
		Transform m_transform;
		GameObject m_model;
		PlayerEffects m_effects;
		Animator m_animator;
		Animator m_animatedSnitchAnimator;
		bool m_usingPelvis;
		/// <summary>
		/// The last shown values, kept so labels are rewritten only when the number changes.
		/// </summary>
		int m_lastDisplayedScore = -1;
		int m_lastDisplayedCombo = -1;
		int m_lastDisplayedPickups = -1;

		/// <summary>
		/// Frame numbers of a simulated keyboard jump press and release; CheckStartJump counts them
		/// as input only on the frame right after the one they were recorded in.
		/// </summary>
		int m_fakeJumpFrameDown = -1;
		int m_fakeJumpFrameUp = -1;
		float m_lastSquatDown;
		int m_noofConsecutiveGreatJumps;
		GameplayManager.JumpType m_jumpType = GameplayManager.JumpType.Missed;
		/// <summary>
		/// Path parameter where the current jump lands, returned by GameplayManager.CheckStartJump;
		/// MoveJumpBased stops the player there.
		/// </summary>
		float m_jumpFinishedT = 0;
		/// <summary>
		/// -1 means no accuracy value; otherwise it is sent to the animator as jumpstyle and lowers
		/// the jump game's score speed.
		/// </summary>
		float m_jumpAccuracy;
		/// <summary>
		/// Per-frame ideal and actual 2D positions, both on the -1..1 input scale, gathered while
		/// on gameplay paths and handed to SensorManager.EndGame.
		/// </summary>
		Vector2[] m_idealPathPoints = new Vector2[0];
		Vector2[] m_userPathPoints = new Vector2[0];
		InfiniteLandscapeManager m_infiniteLandscapeManager = null;

		float m_jumpingGameTimeElapsed;
	
		int m_currentPathDataIndex;
		int m_maxPathDataIndex;
	
		Quaternion m_lookRotation = Quaternion.identity;
		Quaternion m_identityRotation = Quaternion.identity;
		Vector3 m_upVector = Vector3.up;
		Vector3 m_zeroVector = Vector3.zero;
		Vector3 m_oneVector = Vector3.one;
	
		/// <summary>
		/// All values of the two enums, built once in Awake so UpdateSpeed can loop over them every
		/// frame without allocating.
		/// </summary>
		ExerciseManager.SensorType[] m_sensorTypeValues;
		SensorManager.MovementViolationType[] m_violationTypeValues;
		
		/// <summary>
		/// trigger_hit is held true for one frame: TriggerHitAnim sets it and LateUpdateAnimation
		/// clears it.
		/// </summary>
		bool m_hitAnimTriggered;
		
		/// <summary>
		/// -1 when idle; OnBeginScene sets it to 0 and LateUpdateAnimation counts it up, starting
		/// the intro at 2 and going back to -1 after 4.
		/// </summary>
		int m_gameStartFrame = -1;
		
		/// <summary>
		/// Set in Start: a side camera, or hole-in-the-wall with the combined camera, uses vertical
		/// join markers for branches.
		/// </summary>
		bool m_useVerticalBranch;
		/// <summary>
		/// Hole-in-the-wall games without vertical branches choose branches by twisting, through
		/// m_twist in FindNextPath.
		/// </summary>
		bool m_useTwistToTurn;
	
		protected virtual void Awake()
		{
			// Set here rather than in Start so the instance exists before any Start method runs.
			ms_instance = this;
			
			m_sensorTypeValues = HelperFunctions.CreateEnumValueArray<ExerciseManager.SensorType>();
			m_violationTypeValues = HelperFunctions.CreateEnumValueArray<SensorManager.MovementViolationType>();
		}
		
		/// <summary>
		/// Unsubscribes the mode-change handler added in Start and clears Instance only if no newer
		/// Player has replaced it.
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
        /// Parents the camera group to the path follower, activates the camera for the group's
        /// camera mode and, when no cutscene animation is named, records the active camera's local
        /// pose so the end of the intro can tween back to it. It also resets the model offset and
        /// broadcasts InGameCameraChanged with the active camera, or null without a group.
        /// </summary>
        public void SetCamera()
        {
        	if (m_cameraGroup != null)
        	{
	        	if (m_pathFollower != null)
	        	{
					m_cameraGroup.transform.parent = m_pathFollower.transform;
					m_cameraGroup.transform.localPosition = m_zeroVector;
					m_cameraGroup.transform.localRotation = m_identityRotation;
	        	}
	        	
				m_cameraGroup.ActivateCameraForMode (ExerciseManager.Instance.CurrentExerciseGroupData().m_cameraMode);
			}
			
			// During a cutscene the camera follows the rig, so its pose then is not the gameplay
			// pose and is not stored.
			if (string.IsNullOrEmpty(m_playingCutsceneAnimName))
			{
				Camera cam = m_cameraGroup != null ? m_cameraGroup.GetActiveCamera() : Camera.main;
				m_cameraLocalPos = cam.transform.localPosition;
				m_cameraLocalOrient = cam.transform.localRotation;
			}
			
			if (m_model != null)
			{
				if (m_exerciseModeData.m_gameType == ExerciseManager.GameType.Jumping)
				{
					m_model.transform.localPosition = m_zeroVector;
				}
				else
				{
					m_model.transform.localPosition = m_upVector * m_modelYOffset;
				}
			}
			
			Global.BroadcastMessage("InGameCameraChanged", m_cameraGroup != null ? m_cameraGroup.GetActiveCamera() : null);
		}
		
		/// <summary>
		/// Great jumps per dropped pickup, as a percentage: 3 great jumps with 12 dropped pickups
		/// give 25. With no dropped pickups the float division gives infinity or NaN.
		/// </summary>
		public float GetGreatJumpPercentage()
		{
			return ((float)SaveGameManager.Instance.CurrentSessionGame.m_noofGreatJumps /
				(float)SaveGameManager.Instance.CurrentSessionGame.m_noofPickupsDropped) * 100;
		}
		
		/// <summary>
		/// Good jumps, which include great ones since CheckStartJump counts a great jump as good
		/// too, as a percentage of counted jumps: 6 of 8 give 75.
		/// </summary>
		public float GetJumpPercentage()
		{
			return ((float)SaveGameManager.Instance.CurrentSessionGame.m_noofGoodJumps /
				(float)SaveGameManager.Instance.CurrentSessionGame.m_noofJumps) * 100;
		}
		
		/// <summary>
		/// Called from LateUpdateAnimation two frames after OnBeginScene. Clearing
		/// m_waitingForIntro comes first, so with a RecordManager present gameplay simply starts
		/// with no intro.
		/// </summary>
		private void PlayIntroCutscene()
		{
			m_waitingForIntro = false;
			
			if (m_recordManager != null)
			{
				return;
			}
			
			// Layer 7 gets full weight only for non-jumping pelvis exercises and zero otherwise.
			const int c_introBodyPartsLayerIndex = 7;
			float introBodyPartsLayerWeight = 0.0f;
			
			if (m_exerciseModeData.m_gameType != ExerciseManager.GameType.Jumping && m_usingPelvis)
			{
				introBodyPartsLayerWeight = 1.0f;
			}
			
			m_animator.SetLayerWeight(c_introBodyPartsLayerIndex, introBodyPartsLayerWeight);
			
			// fly_style receives the numeric value of the mode's fly style.
			float playerTypeOfFly = (float)m_exerciseModeData.m_playerFlyStyle;
			m_animator.SetFloat("fly_style", playerTypeOfFly);
	
			// Sensor gameplay stays off for the cutscene; Update switches it back on once
			// m_cutsceneMode is None.
			SensorManager.Instance.SetGameGameplayActive(false);
			
			if (m_animatedSnitch != null)
			{
				m_animatedSnitch.SetVisible(true);
			}
			
			m_cutsceneMode = CutsceneMode.Intro;
			// Falls back to intro_generic without a landscape manager; an empty name from the
			// manager makes PlayCutsceneAnim finish the cutscene at once.
			m_playingCutsceneAnimName = m_infiniteLandscapeManager != null ? m_infiniteLandscapeManager.GetIntroAnimName() : "intro_generic";
			m_playingCutsceneStateName = !string.IsNullOrEmpty(m_playingCutsceneAnimName) ? ("base." + m_playingCutsceneAnimName) : string.Empty;
			PlayCutsceneAnim(null);
		}
		
		/// <summary>
		/// Drops the shield immediately, runs the outro actions, shows victory particles when the
		/// session counts as completed and stops sensor gameplay. Jumping games start the outro
		/// animation here; flying games only enter Outro and let UpdateEvenDuringCutscene blend the
		/// player onto the path for m_blendTime seconds before the animation starts.
		/// </summary>
		private void PlayOutroCutscene()
		{
			SetShield(false, true, false);
			ActionListManager.Execute(m_startOutroCutsceneActions, false, false);
			
			if (SaveGameManager.Instance.CurrentSessionGame.IsCountedAsCompleted(true))
	        {
	            m_victoryParticles.SetActive(true);
	        }
			
			SensorManager.Instance.SetGameGameplayActive(false);
			
			m_cutsceneMode = CutsceneMode.Outro;
			m_timeOutroCutscene = 0;
			
			if (m_exerciseModeData.m_gameType == ExerciseManager.GameType.Jumping)
			{
				DebugHelpers.Log("Playing Outro Anim for Jumping game");
				
				m_longOutroCutscene = Random.Range(0, 1000) < 100 ? 1.0f : 0.0f;
				m_playingCutsceneAnimName = m_infiniteLandscapeManager != null ? m_infiniteLandscapeManager.GetOutroAnimName() : null;
				m_playingCutsceneStateName = !string.IsNullOrEmpty(m_playingCutsceneAnimName) ? ("base." + m_playingCutsceneAnimName) : string.Empty;
				PlayCutsceneAnim(m_gameCompleteActionListObject);
			}
		}
		
		/// <summary>
		/// With no animation name the cutscene counts as finished at once: the finish actions run,
		/// the guide robot is detached and enabled, and the effects end. Otherwise the pose
		/// parameters are zeroed so the clip starts from a neutral blend, the start bool is raised
		/// on both animators, and the finish actions are kept for UpdateAnimation.
		/// </summary>
		private void PlayCutsceneAnim(GameObject cutsceneFinishedActions)
		{
			if (m_effects != null)
			{
				m_effects.CutsceneStart();
			}
			
			// Reset so UpdateAnimation waits until the animator has actually entered the new
			// cutscene state.
			m_cutsceneFrameCount = 0;
			
			if (string.IsNullOrEmpty(m_playingCutsceneAnimName))
			{
				ActionListManager.Execute(cutsceneFinishedActions, false, true);
				
				if (m_animatedSnitch != null)
				{
					m_animatedSnitch.transform.parent = null;
					m_animatedSnitch.enabled = true;
				}
				
				if (m_effects != null)
				{
					m_effects.CutsceneEnd();
				}
			}
			else
			{
				if (m_animator != null)
				{
					m_animator.SetFloat("pelvis_x", 0);
					m_animator.SetFloat("pelvis_y", 0);
					m_animator.SetFloat("pelvis_z", 0);
					m_animator.SetFloat("torso_x", 0);
					m_animator.SetFloat("torso_y", 0);
					m_animator.SetFloat("torso_z", 0);
					m_animator.SetBool(m_playingCutsceneAnimName, true);
					m_animator.SetFloat("long_outro", m_longOutroCutscene);
				}
				
				if (m_animatedSnitchAnimator != null)
				{
					m_animatedSnitchAnimator.SetBool(m_playingCutsceneAnimName, true);
					m_animatedSnitchAnimator.SetFloat("long_outro", m_longOutroCutscene);
				}
				
				m_cutsceneFinishedActions = cutsceneFinishedActions;
			}
		}
		
		// Global broadcasts this once the scene's begin-scene blockers are gone: the intro starts a few frames later
		private void OnBeginScene()
		{
			m_gameStartFrame = 0;
		}
		
		/// <summary>
		/// Message handler that runs the show or hide HUD action list, immediately when asked.
		/// </summary>
		private void OnDisplayInGameHUD(bool display, bool immediate)
		{
			ActionListManager.Execute(display == true ? m_showHUDActionList : m_hideHUDActionList, immediate, true);
		}
		
		private bool IsSwimming()
		{
			return m_exerciseModeData.m_playerFlyStyle == ExerciseManager.ExerciseModeTableEntry.PlayerFlyStyle.Swim;
		}
		
		/// <summary>
		/// Caches the current exercise data and singletons, starts the sensor game at the profile's
		/// difficulty for this mode, picks the power-up set, builds the model, sizes the
		/// path-sample buffers and sets the starting fuel. It ends by subscribing to mode changes
		/// and running the game-started actions.
		/// </summary>
		protected virtual void Start()
		{
			m_exerciseModeData = ExerciseManager.Instance.CurrentExerciseModeData();
			m_exerciseGroupData = ExerciseManager.Instance.CurrentExerciseGroupData();
			m_villageExerciseGroupData = ExerciseManager.Instance.CurrentVillageGroupData();
			m_currentSaveSessionGame = SaveGameManager.Instance.CurrentSessionGame;
			m_gameplayManager = GameplayManager.Instance;
			m_infiniteLandscapeManager = InfiniteLandscapeManager.Instance;
			m_transform = transform;
			
			if (SensorManager.Instance != null)
			{
				SensorManager.Instance.SetGameGameplayActive(false);
				int difficulty = SaveGameManager.Instance.ActiveSaveProfile.m_exercises.GetExerciseDifficulty(ExerciseManager.Instance.CurrentExerciseMode);
				SensorManager.Instance.StartGame(ExerciseManager.Instance.CurrentExerciseMode, difficulty);
			}
			
			// Vertical branching for the side camera, and also for hole-in-the-wall games with the
			// combined camera.
			m_useVerticalBranch = (m_exerciseGroupData.m_cameraMode == ExerciseManager.CameraModeType.Side);
			
			if (m_exerciseGroupData.m_holeInTheWall && m_exerciseGroupData.m_cameraMode == ExerciseManager.CameraModeType.Combined)
			{
				m_useVerticalBranch = true;
			}
			
			m_useTwistToTurn = (m_exerciseGroupData.m_holeInTheWall && !m_useVerticalBranch);
			
			// A RecordManager skips the intro wait, so gameplay can begin without OnBeginScene.
			if (m_recordManager)
			{
				m_waitingForIntro = false;
			}
			
			if (m_exerciseModeData.m_gameType == ExerciseManager.GameType.Jumping)
			{
				// Jumping games start stationary; MoveJumpBased gives the player speed only when a
				// jump reaches its loop animation.
				m_speed = 0f;
			}
			
			// These exercise groups and every jumping game use the special power-up set; all
			// others use the default set.
			if (m_exerciseModeData.m_exerciseGroup == ExerciseManager.ExerciseGroup.SpecialSnitchGame ||
				m_exerciseModeData.m_exerciseGroup == ExerciseManager.ExerciseGroup.TwistBow ||
				m_exerciseModeData.m_exerciseGroup == ExerciseManager.ExerciseGroup.TwistCombined ||
				m_exerciseModeData.m_exerciseGroup == ExerciseManager.ExerciseGroup.SittingTwist ||
				m_exerciseModeData.m_exerciseGroup == ExerciseManager.ExerciseGroup.SittingBow ||
				m_exerciseModeData.m_exerciseGroup == ExerciseManager.ExerciseGroup.SittingCombined ||
				m_exerciseModeData.m_gameType == ExerciseManager.GameType.Jumping)
			{
				m_powerUps = m_powerUpSetSpecial.GetComponentsInChildren<PowerUpBase>(true);
			}
			else
			{
				m_powerUps = m_powerUpSetDefault.GetComponentsInChildren<PowerUpBase>(true);
			}
			
			GameObject prefab = IsSwimming() ? (m_underwaterModelPrefab) : m_modelPrefab;
	
			if (prefab != null)
			{
				m_model = Instantiate(prefab) as GameObject;
				
				if (m_model != null)
				{
					SkinnedMeshRenderer meshRender = m_model.GetComponentInChildren<SkinnedMeshRenderer>();
					
					if (meshRender != null)
					{
						meshRender.updateWhenOffscreen = true;
						m_playerMaterials = meshRender.materials;
						
						// Materials are cached for later use, and the shield is forced off so its
						// end actions run once even though m_shield is already false.
						SetShield(false, true, true);
					}
					
					m_model.transform.parent = m_transform;
					m_model.transform.localPosition = m_exerciseModeData.m_gameType != ExerciseManager.GameType.Jumping ? m_upVector * m_modelYOffset : m_zeroVector;
					m_model.transform.localRotation = m_identityRotation;
					
					m_animator = m_model.GetComponent<Animator>();
					
					if (m_animator != null)
					{
						// AlwaysAnimate keeps the animator updating when the model is not
						// rendered, since UpdateAnimation polls its state every frame.
						m_animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
						m_animator.runtimeAnimatorController = m_animatorController;
						
						// Rig bone whose pose LateUpdateAnimation copies onto the game camera
						// while a cutscene animation plays.
						m_cutsceneCameraTransform = m_animator.transform.FindChildRecursive("Player_Rig:camera");
					}
					
					if (m_animatedSnitch != null)
					{
						// The guide robot rides on the model during the intro and stays disabled
						// until the cutscene ends, when it is detached again.
						m_animatedSnitch.transform.parent = m_model.transform;
						m_animatedSnitch.transform.localPosition = m_zeroVector;
						m_animatedSnitch.transform.localRotation = m_identityRotation;
						m_animatedSnitchAnimator  = m_animatedSnitch.GetComponentInChildren<Animator>(true);
						m_animatedSnitch.enabled = false;
					}
					
					m_model.transform.localScale = new Vector3(m_modelScale, m_modelScale, m_modelScale);
				}
			}
			
			// Hands the model's animator to each SetMecanimParameter component, skipping empty
			// slots.
			if (m_setMecanimParameter != null && m_animator != null)
			{
				for (int i = 0; i < m_setMecanimParameter.Length; ++i)
				{
					if (m_setMecanimParameter[i] == null)
					{
						continue;
					}
					
					m_setMecanimParameter[i].m_animator = m_animator;					
				}
			}
			
			CheckPelvisUsage();
	
			// Runs the speed and violation update once with zero speed; effects are only supplied
			// later by InitializeAfterRegionLoad.
			UpdateSpeed(0);
	
			// A target frame rate of 0 or less means none is set, so 60 is assumed for sizing.
			int frameRate = Application.targetFrameRate <= 0 ? 60 : Application.targetFrameRate;
			
			// Room for 21 seconds per zone section at that frame rate: 10 sections at 60 fps give
			// 12600 samples. Recording stops silently once full.
			m_maxPathDataIndex = Mathf.RoundToInt((ZoneManager.Instance.GetTotalSectionCount()*
				21f)*frameRate);
						
			m_idealPathPoints = new Vector2[m_maxPathDataIndex];
			m_userPathPoints = new Vector2[m_maxPathDataIndex];
			m_currentPathDataIndex = 0;
			
			// The house height of the special snitch game sets the starting fuel at (height - 1)
			// whole bars: height 3 with m_fuelMax 100 starts at 200 fuel, combo 3. Max(1, ...)
			// keeps the start from going negative.
			int emptyHouseHeight = Mathf.Max(1, SaveGameManager.Instance.ActiveSaveProfile.m_exercises.GetHouseHeight(ExerciseManager.ExerciseGroup.SpecialSnitchGame));
			
			m_fuelMinValue = 0.0f;
			m_fuel = m_fuelMax*(emptyHouseHeight-1);
			
			if (ExerciseManager.Instance != null)
			{
				ExerciseManager.Instance.OnExerciseModeChanged += OnExerciseModeChanged;
			}
			
			ActionListManager.Execute(m_gameStartedActionListObject, false, true);
		}
		
		/// <summary>
		/// An axis counts as used unless the camera hides it: the side camera ignores x and
		/// top-down ignores y. Any used pelvis axis selects pelvis; used axes that are all
		/// non-pelvis clear it; with no used axis the previous value stays.
		/// </summary>
		private void CheckPelvisUsage()
		{
			if (ExerciseManager.Instance != null)
			{
				ExerciseManager.SensorInputAxis sensorInputX = m_exerciseGroupData.m_sensorInputX;
				ExerciseManager.SensorInputAxis sensorInputY = m_exerciseGroupData.m_sensorInputY;
				
				bool xAxisInUse = (m_exerciseGroupData.m_cameraMode != ExerciseManager.CameraModeType.Side);
				bool yAxisInUse = (m_exerciseGroupData.m_cameraMode != ExerciseManager.CameraModeType.TopDown);
				
				if ((xAxisInUse == true && sensorInputX.m_sensorType == ExerciseManager.SensorType.Pelvis) ||
					(yAxisInUse == true && sensorInputY.m_sensorType == ExerciseManager.SensorType.Pelvis))
				{
					m_usingPelvis = true;
				}
				else if ((xAxisInUse == true && sensorInputX.m_sensorType != ExerciseManager.SensorType.Pelvis) ||
					(yAxisInUse == true && sensorInputY.m_sensorType != ExerciseManager.SensorType.Pelvis))
				{
					m_usingPelvis = false;
				}
				
				// Swimming models skip the body-part layer switching.
				if (!IsSwimming())
				{
					EnablePelvisBodyParts(m_usingPelvis);
					EnableTorsoBodyParts(!m_usingPelvis);
				}
			}
		}
		
		private void EnablePelvisBodyParts(bool enable)
		{
			EnableBodyParts(m_pelvisBodyPartsAnimationLayer, enable);
		}
		
		private void EnableTorsoBodyParts(bool enable)
		{
			EnableBodyParts(m_torsoBodyPartsAnimationLayer, enable);
		}
		
		/// <summary>
		/// The layer weight is the inverse of the flag: enabling sets weight 0 and disabling sets
		/// weight 1.
		/// </summary>
		private void EnableBodyParts(int bodyPartsAnimationLayer, bool enable)
		{
			m_animator.SetLayerWeight(bodyPartsAnimationLayer, enable ? 0.0f : 1.0f);			
		}
		
		/// <summary>
		/// Refreshes the cached group and mode data so movement and animation use the new mode's
		/// settings from the next frame.
		/// </summary>
		private void OnExerciseModeChanged(ExerciseManager.ExerciseMode exerciseMode)
		{
			m_exerciseGroupData = ExerciseManager.Instance.CurrentExerciseGroupData();
			m_exerciseModeData = ExerciseManager.Instance.CurrentExerciseModeData();
		}

		[SerializeField]
		[Tooltip("Animation layer that contains the body parts that should be enabled for pelvis exercises.")]
		int m_pelvisBodyPartsAnimationLayer = -1;

		[SerializeField]
		[Tooltip("Animation layer that contains the body parts that should be enabled for torso exercises.")]
		int m_torsoBodyPartsAnimationLayer = -1;

		/// <summary>
		/// Parents obj to the named bone found anywhere under the animator and zeroes its local
		/// pose, optionally activating it first. A null object, empty name or missing bone leaves
		/// everything as it was; m_animator must already exist, so this needs Start to have run.
		/// </summary>
		public void AttachGameObject(GameObject obj, string boneName, bool activate)
		{
			if (obj != null && (string.IsNullOrEmpty(boneName) == false))
			{
				Transform bone = m_animator.transform.FindChildRecursive(boneName);
				
				if (bone != null)
				{
					if (activate)
				    {
						obj.SetActive(true);
					}

					obj.transform.parent = bone;
					obj.transform.localPosition = m_zeroVector;
					obj.transform.localRotation = m_identityRotation;
				}
			}
		}
		
		/// <summary>
		/// Shows power-up powerUpIcon in m_powerUpDisplay, sets its localized name and remembers
		/// the index for the next cycling step. Out-of-range indices are ignored.
		/// </summary>
		private void SetPowerupIcon(int powerUpIcon)
		{
			if (powerUpIcon >= m_powerUps.Length)
			{
				return;
			}
			
			m_powerUpDisplay.spriteName = m_powerUps[powerUpIcon].m_image;
			
			UISpriteData atlasSprite = m_powerUpDisplay.GetAtlasSprite();
				
			if (atlasSprite != null)
			{
				float width = atlasSprite.width + atlasSprite.paddingLeft + atlasSprite.paddingRight;
				float height = atlasSprite.height + atlasSprite.paddingTop + atlasSprite.paddingBottom;
				
				// Keeps the sprite's height and sets the width from the padded atlas aspect: a 64
				// by 32 padded sprite shown 50 high gets width 100.
				m_powerUpDisplay.width = Mathf.RoundToInt(m_powerUpDisplay.height * (width / height)); //don't skew image
			}
			
			if (m_powerNameLabel != null)
			{
				m_powerNameLabel.key = m_powerUps[powerUpIcon].m_name;
				m_powerNameLabel.Localize();
			}
			
			m_lastPowerUpIconShowen = powerUpIcon;
		}
		
		private void SetRandomPowerupIcon()
		{
			if (m_powerUps == null || m_powerUps.Length == 0)
			{
				return;
			}
					
			// Steps to the following power-up with wrap-around; from the initial -1 it shows index
			// 0.
			SetPowerupIcon((m_lastPowerUpIconShowen+1)%m_powerUps.Length);
		}
		
		/// <summary>
		/// Starts the slot-machine display of time seconds: numOfImages - 1 cycling icons at equal
		/// spacing, then the real pick at 0. With time 2 and 4 images the threshold starts at 1.5,
		/// so icons change at 1.5, 1.0 and 0.5 seconds left.
		/// </summary>
		public void ShowRandomPowerUpIcon(UISprite image, float time, int numOfImages)
		{
			m_powerUpDisplay = image;
			m_randPowerUpDisplayTime = time;
			m_numOfRandPowerUpImages = numOfImages;
			m_nextPowerUpDisplayTime = ((numOfImages-1)*m_randPowerUpDisplayTime/numOfImages);
			m_numOfRandPowerUpImages--;
		}
		
		/// <summary>
		/// Weighted random choice with each power-up's Priority as its weight. With weights 1, 3
		/// and 0 and a draw of 2.5, index 0 fails (1 is not above 2.5), 1.5 remains, and 3 &gt; 1.5
		/// picks index 1. A draw that passes every entry, as when all weights are 0, returns the
		/// last index.
		/// </summary>
		private int PickPowerUpToUse()
		{
			int numOfPowerUps = m_powerUps.Length;
			float totalPriority = 0;
			float[] powerUpsNormalized = new float[numOfPowerUps];
			//Calculate the total priority, normalize the priorities
			for (int i = 0; i < numOfPowerUps; ++i)
			{
				powerUpsNormalized[i] = m_powerUps[i].Priority();
				totalPriority+=powerUpsNormalized[i];
			}
			float randVal = Random.Range(0, totalPriority);
			//Find the powerup.
			for (int i = 0; i < numOfPowerUps; ++i)
			{
				if (powerUpsNormalized[i] > randVal)
				{
					return i;
				}
				randVal = randVal - powerUpsNormalized[i];
			}
			//If you reach here, return the last powerup.
			return numOfPowerUps-1;
		}
		
		/// <summary>
		/// Advances the display started by ShowRandomPowerUpIcon. Each switch shrinks the threshold
		/// by (n - 1)/n, which keeps the spacing equal: from 1.5 with 3 left it moves to 1.0, then
		/// 0.5, then 0.
		/// </summary>
		private void UpdatePowerUpDisplay()
		{
			if (m_powerUpDisplay != null)
			{
				m_randPowerUpDisplayTime -= Time.deltaTime;
				// Once the remaining time reaches the threshold the next step runs; the sound
				// plays whenever the remaining icon count becomes a multiple of 3.
				if (m_nextPowerUpDisplayTime >= m_randPowerUpDisplayTime)
				{
					if (m_numOfRandPowerUpImages >= 1)
					{
						SetRandomPowerupIcon();
						m_nextPowerUpDisplayTime = ((m_numOfRandPowerUpImages-1)*m_nextPowerUpDisplayTime/m_numOfRandPowerUpImages);
						m_numOfRandPowerUpImages--;

						if (m_numOfRandPowerUpImages%3 == 0)
						{
							AudioController.Play("Multiplier_Up");
						}
					}
					else
					{
						//Pick the right powerup and show.
						if (m_powerUps != null && m_powerUps.Length > 0)
						{
							int powerUpIndex = PickPowerUpToUse();
							// Runs the chosen power-up's own action list, then shows its icon;
							// clearing m_powerUpDisplay afterwards stops the sequence.
							ActionListManager.Execute(m_powerUps[powerUpIndex].gameObject, false, false);
							SetPowerupIcon(powerUpIndex);
						}
						
						//Make sure the power up display is null;
						m_powerUpDisplay = null;
					}
				}
			}
		}
		
		public void SetLineWidthMult(float lineWidthMult)
		{
			m_lineWidthMult = lineWidthMult;
		}
		
		public float GetLineWidthMult()
		{
			return m_lineWidthMult;
		}
		
		public void SetScoreSpeedMult(float scoreSpeedMult)
		{
			m_scoreSpeedMult = scoreSpeedMult;
		}
		
		public bool HasShield()
		{
			return m_shield;
		}
		
		/// <summary>
		/// Runs the start or end shield actions only when the state changes, unless force is set.
		/// </summary>
		public void SetShield(bool active, bool immediate, bool force)
		{
			if (m_shield == active && !force)
		    {
		    	return;
			}
			
			if (active == true)
			{
				ActionListManager.Execute(m_startShieldActions, immediate, true);
			}
			else
			{
				ActionListManager.Execute(m_endShieldActions, immediate, true);
			}
			
			m_shield = active;
		}
		
		public void SetMultiplierProtected(bool isProtected)
		{
			m_multiplierIsProtected = isProtected;
		}
		
		/// <summary>
		/// Records keyboard jump press and release frames, only while real sensors are not in use.
		/// </summary>
		public void FakeJumpButtonPressed(bool down)
		{
			bool sensorsBeingUsed = SensorManager.Instance.AreSensorsTrulyBeingUsed();

			if (sensorsBeingUsed == false)
			{
				// If sensors are not being used then we are causing a Jump via the keyboard, so let's simulate the button press & release:
				if (down)
				{
					m_fakeJumpFrameDown = Time.frameCount;
				}
				else
				{
					m_fakeJumpFrameUp = Time.frameCount;
				}
			}
		}
		
		/// <summary>
		/// Jump input comes from the simulated keyboard frames or the input manager. Normal modes
		/// jump on press; long-squat modes jump on release and pass how long the squat was held, or
		/// -1 otherwise. GameplayManager decides whether a jump starts and returns its type,
		/// landing point and accuracy.
		/// </summary>
		private void CheckStartJump()
		{
			bool jumpDown = (Time.frameCount == (m_fakeJumpFrameDown + 1)) || InputManager.Instance.GetJumpDetected(false);
			bool jumpUp = (Time.frameCount == (m_fakeJumpFrameUp + 1)) || InputManager.Instance.GetJumpDetected(true);
			
			if (m_exerciseModeData.m_longSquats)
			{
				if (jumpDown)
				{
					m_lastSquatDown = Time.time;
				}
			}
			
			m_jumpAccuracy = -1f;
			
			bool jump = m_gameplayManager.CheckStartJump(m_jumpingGameTimeElapsed,
				!m_exerciseModeData.m_longSquats ? jumpDown : jumpUp,
				!m_exerciseModeData.m_longSquats ? -1f : Time.time - m_lastSquatDown,
				out m_jumpType, out m_jumpFinishedT, ref m_jumpAccuracy);
			
			if (jump == true)
			{
				m_jumping = true;
				
				m_animator.SetBool("jump", true);
				m_animator.SetBool("jumpland", false);			
				
				// jumpstyle is left unchanged when GameplayManager returned no accuracy.
				if (m_jumpAccuracy != -1.0f)
				{
					m_animator.SetFloat("jumpstyle", m_jumpAccuracy);
				}
				
				// A started jump counts toward the session total only when it is not of the Missed
				// type.
				if (m_currentSaveSessionGame != null)
				{
					if (m_jumpType != GameplayManager.JumpType.Missed)
					{
						m_currentSaveSessionGame.m_noofJumps++;
					}
				}
							
				// A great jump raises the streak and counts as both great and good, so the good
				// count includes great jumps.
				if (m_jumpType == GameplayManager.JumpType.Great)
				{
					m_noofConsecutiveGreatJumps++;
					
					if (m_currentSaveSessionGame != null)
					{
						m_currentSaveSessionGame.m_noofGreatJumps++;
						m_currentSaveSessionGame.m_noofGoodJumps++;
					}
				}
				else if (m_jumpType == GameplayManager.JumpType.Good)
				{
					if (m_currentSaveSessionGame != null)
					{
						m_currentSaveSessionGame.m_noofGoodJumps++;
					}
				}
				else
				{
					// Any other started jump type breaks the great-jump streak.
					m_noofConsecutiveGreatJumps = 0;
				}
			}
			else if (m_jumpType == GameplayManager.JumpType.Missed)
			{
				// A missed jump that did not start costs fuel, breaks the streak and still counts
				// toward the session's jump total.
				AddFuelChange(m_fuelPerMissedJump);
				m_noofConsecutiveGreatJumps = 0;
				
				m_currentSaveSessionGame.m_noofJumps++;
			}
			
			// Session jump statistics are refreshed after every check, whether or not a jump
			// started.
			m_currentSaveSessionGame.m_maxConsecutiveGreatJumps = Mathf.Max(m_currentSaveSessionGame.m_maxConsecutiveGreatJumps, m_noofConsecutiveGreatJumps);
			m_currentSaveSessionGame.m_greatJumpPercentage = GetGreatJumpPercentage();
			m_currentSaveSessionGame.m_jumpPercentage = GetJumpPercentage();
		}
		
		/// <summary>
		/// Jump mode. While m_speed is 0 the player waits, checking for a jump; once a jump has
		/// started and the animator reaches JumpLoop, m_speed becomes m_jumpSpeed. The player then
		/// advances along the path, lifted by the jump height curve, until m_pathT reaches the
		/// landing point, where speed returns to 0 and the landing animation plays.
		/// </summary>
		private void MoveJumpBased()
		{
			// Offset for Path.GetPoint: sin(2π·m_pathT)·m_pathPushForward on x, 20 a quarter of
			// the way along a path and 0 at its ends; it uses the previous frame's m_pathT.
			Vector2 forwardBiasScore = new Vector2(Mathf.Sin(m_pathT * Mathf.PI*2) * m_pathPushForward, 0f);
			
			if (m_path != null)
			{
				Vector3 userPos = m_transform.position;
				
				if (m_speed > 0)
				{
					m_pathT = m_path.GetClosestPoint(userPos);
					
					bool hasLanded = false;
					
					// Landing clamps m_pathT to the jump's end point and ends the jump this frame.
					if (m_pathT >= m_jumpFinishedT)
					{
						m_pathT = m_jumpFinishedT;
						hasLanded = true;
					}
					
					Vector3 idealPos = m_path.GetPoint(m_pathT, forwardBiasScore);
					Vector3 pathForward = m_path.GetForward(m_pathT);
					
					// Past the end of the path, the next path is taken; when m_path is then
					// nextPath, the last ideal point is projected onto it, otherwise the player's
					// position.
					if (m_pathT >= 1f)
					{
						Path nextPath = FindNextPath();
						
						if (nextPath)
						{
							MoveToPath(nextPath, true);
							userPos = m_transform.position;
							m_pathT = m_path.GetClosestPoint(m_path == nextPath ? idealPos : userPos);
							idealPos = m_path.GetPoint(m_pathT, forwardBiasScore);
							pathForward = m_path.GetForward(m_pathT);
						}
					}
					
					Vector3 newPos = idealPos;
					
					if (hasLanded)
					{
						m_jumping = false;
						m_speed = 0;
						
						m_animator.SetBool("jump", false);
						m_animator.SetBool("jumpland", true);
					}
					else
					{
						// While airborne the player moves forward at m_speed and is lifted by the
						// jump height for the current point, type and accuracy.
						newPos += pathForward * Time.deltaTime * m_speed;
						newPos.y += m_gameplayManager.GetJumpHeight(m_pathT, m_jumpType, m_jumpAccuracy);
					}
					
					m_transform.rotation = Quaternion.LookRotation(pathForward, m_upVector);
					m_transform.position = newPos;
				}
				else
				{
					if (m_jumping == true)
					{
						// Skyjump has the anim sequence during the start, so wait till the 'animation' to start the jump
						if (m_animator.GetCurrentAnimatorStateInfo(0).IsName ("base.JumpLoop"))
						{
							// The jump animation has a lead-in, so forward motion waits for the
							// loop state.
							m_speed = m_jumpSpeed;
						}
					}
					else
					{
						CheckStartJump();
					}
				}
			}
			
			UpdateSpeed(m_speed);
		}
		
		bool m_jumping = false;
		float m_twist = 0;
		
		public float GetTwist()
		{
			return m_twist;
		}
		
		/// <summary>
		/// Direct control: smoothed input clamped to -1..1 places the player at that fraction of
		/// the path's half-widths m_pathXsize and m_pathYsize away from the ideal point. The speed
		/// passed to UpdateSpeed is the offset's length divided by the frame time.
		/// </summary>
		private void MovePositionalBased()
		{
			float inputX = InputManager.Instance.GetX(m_exerciseGroupData.m_sensorInputX);
			float inputY = InputManager.Instance.GetY(m_exerciseGroupData.m_sensorInputY, true);
			
			// Players in the pelvis village group can invert either axis in their settings, which
			// applies only while real sensors are in use.
			if (SensorManager.Instance.AreSensorsTrulyBeingUsed() == true && ExerciseManager.Instance.CurrentVillageGroup == ExerciseManager.VillageExerciseGroup.Pelvis)
			{
				if (SaveGameManager.Instance.ActiveSaveProfile.m_settings.m_invertPelvisX == true)
				{
					inputX = -inputX;
				}
					
				if (SaveGameManager.Instance.ActiveSaveProfile.m_settings.m_invertPelvisY == true)
				{
					inputY = -inputY;
				}
			}
			
			// Exponential smoothing: with factor 0.2, a step from 0 to 1 gives 0.2, 0.36 and 0.488
			// over three frames. Smoothing runs before clamping, so the stored value is unclamped.
			inputX = m_smoothedSensorX = Mathf.Lerp(m_smoothedSensorX, inputX, m_inputSmoothingFactor);
			inputY = m_smoothedSensorY = Mathf.Lerp(m_smoothedSensorY, inputY, m_inputSmoothingFactor);
			
			inputX = Mathf.Clamp(inputX, -1f, 1f);
			inputY = Mathf.Clamp(inputY, -1f, 1f);
	
			// Each HUD marker moves up to half its background's width either side of the
			// background's centre.
			if (m_movementXBackGround != null && m_movementXDisplay != null)
			{
				Vector3 xBarPos = m_movementXDisplay.transform.localPosition;
				Vector3 xBarBGPos = m_movementXBackGround.transform.localPosition;
	
				xBarPos.x = xBarBGPos.x + ((m_movementXBackGround.width/2)*inputX);
				m_movementXDisplay.transform.localPosition = xBarPos;
			}
	
			if (m_movementYBackGround1 != null && m_movementYDisplay1 != null)
			{
				Vector3 yBarPos = m_movementYDisplay1.transform.localPosition;
				Vector3 yBarBGPos = m_movementYBackGround1.transform.localPosition;
	
				yBarPos.x = yBarBGPos.x + ((m_movementYBackGround1.width/2)*inputY);
				m_movementYDisplay1.transform.localPosition = yBarPos;
			}
	
			if (m_movementYBackGround2 != null && m_movementYDisplay2 != null)
			{
				Vector3 yBarPos = m_movementYDisplay2.transform.localPosition;
				Vector3 yBarBGPos = m_movementYBackGround2.transform.localPosition;
	
				yBarPos.x = yBarBGPos.x + ((m_movementYBackGround2.width/2)*inputY);
				m_movementYDisplay2.transform.localPosition = yBarPos;
			}
	
			ExerciseManager.CameraModeType cameraMode = m_exerciseGroupData.m_cameraMode;
			
			// The side camera ignores strafe and the top-down camera ignores vertical input.
			float inputStrafeScore = (cameraMode != ExerciseManager.CameraModeType.Side) ? inputX : 0f;
			float inputVerticalScore = (cameraMode != ExerciseManager.CameraModeType.TopDown) ? inputY : 0f;
	
			Vector3 userPos = m_transform.position;
	
			if (m_path != null)
			{
				// m_pathT never goes backwards and advances at least 1/m_pathPushForward per
				// second, so the player keeps moving along even if the closest point lags.
				m_pathT = Mathf.Max(m_path.GetClosestPoint(userPos), m_pathT + Time.deltaTime * (1f / m_pathPushForward));
				Vector3 idealPos = m_path.GetPoint(m_pathT);
				Vector3 pathForward = m_path.GetForward(m_pathT);
				
				if (m_pathT > 1f)
				{
					Path nextPath = FindNextPath();
					
					if (nextPath != null)
					{
						MoveToPath(nextPath, true);
						userPos = m_transform.position;
						m_pathT = m_path.GetClosestPoint(m_path == nextPath ? idealPos : userPos);
						idealPos = m_path.GetPoint(m_pathT);
						pathForward = m_path.GetForward(m_pathT);
					}
				}
				
				Vector3 pathStrafe = Vector3.Cross(m_upVector, pathForward);
	
				float newZ = idealPos.z;
				if(!m_IsOnBranch)
				{
					// Off a branch, z closes deltaTime of its gap to the path each frame; on a
					// branch it snaps to the path.
					newZ = Mathf.Lerp(m_transform.position.z, idealPos.z, Time.deltaTime);
				}
				
				
				Vector3 newPos = new Vector3(idealPos.x, idealPos.y , newZ);
	
				// Hole-in-the-wall games get no sideways offset; their x input becomes twist
				// instead.
				if (m_exerciseGroupData.m_holeInTheWall == false)
				{
					newPos += pathStrafe * (inputStrafeScore * m_gameplayManager.m_pathXsize);
				}
				
				newPos += m_upVector * (inputVerticalScore * m_gameplayManager.m_pathYsize);
	
				// Frames with zero delta skip the speed update to avoid dividing by zero.
				if (Time.deltaTime > 0)
				{
					float speed = (newPos - idealPos).magnitude / Time.deltaTime;
					UpdateSpeed(speed);
				}
	
				newPos += pathForward * Time.deltaTime * m_speed;
	
				m_transform.position = newPos;
				
				if (m_exerciseGroupData.m_holeInTheWall == false)
				{
					m_lookRotation.SetLookRotation(pathForward, m_upVector);
				}
				else
				{
					// x input becomes a roll of up to 60 degrees about the path direction; m_twist
					// also steers FindNextPath and the branch markers.
					m_twist = inputX * 60.0f;
					
					Vector3 twisted = m_upVector.GetRotatedAroundAxis(m_twist, pathForward);
					
					m_lookRotation.SetLookRotation(pathForward, twisted);
				}
				
				m_transform.rotation = m_lookRotation;
				
				// Samples are stored only on gameplay paths and while the buffer has room; ideal
				// points are divided by the path size so both sets share the -1..1 input scale.
				if (m_currentPathDataIndex < m_maxPathDataIndex &&
					m_path.HasGameplayPath() == true)
				{
					Vector2 path2D = m_path.Get2DPoint(m_pathT);
					
					m_idealPathPoints[m_currentPathDataIndex].Set(path2D.x/m_gameplayManager.m_pathXsize, path2D.y/m_gameplayManager.m_pathYsize);
					m_userPathPoints[m_currentPathDataIndex].Set(inputX, inputY);
					
					++m_currentPathDataIndex;
				}
			}
		}
		
		/// <summary>
		/// Velocity control: input moves the player sideways and vertically at a rate scaled by
		/// m_speed, while the player also advances along its own forward at m_speed. The result is
		/// clamped to the path's half-widths around the ideal point.
		/// </summary>
		private void MoveVelocityBased()
		{
			ExerciseManager.CameraModeType cameraMode = m_exerciseGroupData.m_cameraMode;
			
			float inputX = InputManager.Instance.GetX(m_exerciseGroupData.m_sensorInputX);
			float inputY = InputManager.Instance.GetY(m_exerciseGroupData.m_sensorInputY, true);
			
			if (SensorManager.Instance.AreSensorsTrulyBeingUsed() == true && ExerciseManager.Instance.CurrentVillageGroup == ExerciseManager.VillageExerciseGroup.Pelvis)
			{
				if (SaveGameManager.Instance.ActiveSaveProfile.m_settings.m_invertPelvisX == true)
				{
					inputX = -inputX;
				}
					
				if (SaveGameManager.Instance.ActiveSaveProfile.m_settings.m_invertPelvisY == true)
				{
					inputY = -inputY;
				}
			}

			// Full input therefore moves at 0.75 of m_speed sideways.
			float inputGain = 0.75f;

			float inputStrafeScore = inputX * inputGain;
			float inputVerticalScore = inputY * inputGain;
			
			if (m_movementXBackGround != null)
			{
				Vector3 xBarPos = m_movementXDisplay.transform.localPosition;
				Vector3 xBarBGPos = m_movementXBackGround.transform.localPosition;
	
				xBarPos.x = xBarBGPos.x + ((m_movementXBackGround.width / 2) * inputStrafeScore);
				m_movementXDisplay.transform.localPosition = xBarPos;
			}
	
			if (m_movementYBackGround1 != null && m_movementYDisplay1 != null)
			{
				Vector3 yBarPos = m_movementYDisplay1.transform.localPosition;
				Vector3 yBarBGPos = m_movementYBackGround1.transform.localPosition;
	
				yBarPos.x = yBarBGPos.x + ((m_movementYBackGround1.width / 2) * inputVerticalScore);
				m_movementYDisplay1.transform.localPosition = yBarPos;
			}
	
			if (m_movementYBackGround2 != null && m_movementYDisplay2 != null)
			{
				Vector3 yBarPos = m_movementYDisplay2.transform.localPosition;
				Vector3 yBarBGPos = m_movementYBackGround2.transform.localPosition;
	
				yBarPos.x = yBarBGPos.x + ((m_movementYBackGround2.width / 2) * inputVerticalScore);
				m_movementYDisplay2.transform.localPosition = yBarPos;
			}
			
			// Forward motion is applied before projecting onto the path, so the closest point
			// reflects this frame's advance.
			m_transform.position += m_transform.forward * Time.deltaTime * m_speed;
	
			if (m_path != null)
			{
				Vector3 userPos = m_transform.position;

				float closestPoint = m_path.GetClosestPoint(userPos);
				m_pathT = Mathf.Max(closestPoint, m_pathT + Time.deltaTime * (1f / m_pathPushForward));
				Vector3 idealPos = m_path.GetPoint(m_pathT);
				Vector3 pathForward = m_path.GetForward(m_pathT);

				if (m_pathT > 1f)
				{
					Path nextPath = FindNextPath();
					
					if (nextPath != null)
					{
						MoveToPath(nextPath, true);
						userPos = m_transform.position;
						m_pathT = m_path.GetClosestPoint(m_path == nextPath ? idealPos : userPos);
						idealPos = m_path.GetPoint(m_pathT);
						pathForward = m_path.GetForward(m_pathT);
					}
				}
				
				if (m_pathFollower != null)
				{
					// The path follower sits midway between the ideal point and the player here;
					// LateUpdate later moves it again.
					m_pathFollower.transform.position = (idealPos + userPos) * 0.5f;
				}

				m_lookRotation.SetLookRotation(pathForward, m_upVector);

				m_transform.rotation = m_lookRotation;

				Vector3 newPos = userPos;

				newPos += m_transform.right * (inputStrafeScore * Time.deltaTime * m_speed);
				// Vertical motion is scaled by m_pathYsize / m_pathXsize, so crossing the full
				// height takes as long as crossing the full width.
				newPos += m_transform.up * (inputVerticalScore * Time.deltaTime * m_speed * m_gameplayManager.m_pathYsize / m_gameplayManager.m_pathXsize);
				
				// Top-down locks height to the path and side view locks the horizontal position,
				// removing the axis that camera cannot show.
				if (cameraMode == ExerciseManager.CameraModeType.TopDown)
				{
					newPos.y = idealPos.y;
				}
				
				if (cameraMode == ExerciseManager.CameraModeType.Side)
				{
					newPos.x = idealPos.x;
					newPos.z = idealPos.z;
				}

				// Offsets are measured along the player's right and up axes and clamped to
				// ±m_pathXsize and ±m_pathYsize, which keeps the player inside the path's box.
				float dotSideX = Vector3.Dot((newPos - idealPos), m_transform.right);
				float dotSideY = Vector3.Dot((newPos - idealPos), m_transform.up);

				newPos = idealPos + m_transform.right * Mathf.Clamp(dotSideX, -m_gameplayManager.m_pathXsize, m_gameplayManager.m_pathXsize) +
					m_transform.up * Mathf.Clamp(dotSideY, -m_gameplayManager.m_pathYsize, m_gameplayManager.m_pathYsize);

				if (Time.deltaTime > 0)
				{
					float speed = (newPos - userPos).magnitude / Time.deltaTime;
					UpdateSpeed(speed);
				}

				m_transform.position = newPos;
				
				if (m_currentPathDataIndex < m_maxPathDataIndex &&
					m_path.HasGameplayPath() == true)
				{
					Vector2 path2D = m_path.Get2DPoint(m_pathT);
					
					m_idealPathPoints[m_currentPathDataIndex].Set(path2D.x/m_gameplayManager.m_pathXsize, path2D.y/m_gameplayManager.m_pathYsize);
					m_userPathPoints[m_currentPathDataIndex].Set(inputX, inputY);
					
					++m_currentPathDataIndex;
				}
			}
		}
		
		void TriggerHitAnim()
		{
			m_animator.SetBool("trigger_hit", true);
			m_hitAnimTriggered = true;
		}
		
		/// <summary>
		/// Forwards speed to the effects, then pushes the current violation level for every sensor
		/// type and violation type, forced to None during cutscenes and the intro wait.
		/// </summary>
		void UpdateSpeed(float speed)
		{
			if (m_effects != null)
			{
				m_effects.UpdateSpeed(speed);
			}
			
			bool inCutscene = m_cutsceneMode != CutsceneMode.None || m_waitingForIntro;

			int lengthSensorType = m_sensorTypeValues.Length;
			int lengthViolationType = m_violationTypeValues.Length;

			for (int sensorIndex = 0; sensorIndex < lengthSensorType; sensorIndex++)
			{
				ExerciseManager.SensorType sensorType = m_sensorTypeValues[sensorIndex];

				for (int violationIndex = 0; violationIndex < lengthViolationType; violationIndex++)
				{
					SensorManager.MovementViolationType violationType = m_violationTypeValues[violationIndex];
					SensorManager.MovementViolationLevel violationLevel = inCutscene == false ? SensorManager.Instance.GetMovementViolationLevel(sensorType, violationType) : SensorManager.MovementViolationLevel.None;

					if (m_effects != null)
					{
						m_effects.SetMovementViolationLevel(sensorType, violationType, violationLevel);
					}
				}
			}
		}
		
		/// <summary>
		/// While a cutscene animation is named, counts frames in its state and finishes it near the
		/// end: intros at 97.5% of normalized time, other cutscenes 0.3 seconds before the clip
		/// ends. Otherwise, in the fly state, drives the pelvis and torso blend parameters from the
		/// sensor axes.
		/// </summary>
		void UpdateAnimation()
		{
			if (string.IsNullOrEmpty(m_playingCutsceneAnimName) == false)
			{				
				AnimatorStateInfo stateInfo = m_animator.GetCurrentAnimatorStateInfo(0);
				
				// Frames before the animator enters the state are not counted, so a just-started
				// cutscene is not judged by the previous state's time.
				if (stateInfo.IsName(m_playingCutsceneStateName))
				{
					m_cutsceneFrameCount++;
				}
	
				if (m_cutsceneFrameCount > 0)
				{
					// For a 3 second outro clip the end is at normalized time (3 - 0.3) / 3 = 0.9.
					bool cutsceneFinished = m_cutsceneMode == CutsceneMode.Intro ? stateInfo.normalizedTime >= 0.975f : stateInfo.normalizedTime >= (stateInfo.length - 0.3f)/stateInfo.length;
					
					if (cutsceneFinished)
					{
						if (m_cutsceneMode == CutsceneMode.Intro)
						{
							// SetCamera runs while the animation name is still set, so it keeps
							// the pose recorded at load; the camera, which followed the rig during
							// the intro, then tweens back to that pose over 2 seconds.
							SetCamera();
							
							Camera cam = m_cameraGroup != null ? m_cameraGroup.GetActiveCamera() : Camera.main;
							
							TweenPosition tweenPos = TweenPosition.Begin(cam.gameObject, 2f, m_cameraLocalPos);
							tweenPos.method = UITweener.Method.EaseInOut;
							
							TweenRotation tweenRot = TweenRotation.Begin(cam.gameObject, 2f, m_cameraLocalOrient);
							tweenRot.method = UITweener.Method.EaseInOut;
							
							if (m_animatedSnitch != null)
							{
								m_animatedSnitch.m_introCutsceneFinished = true;
								m_animatedSnitch.transform.parent = null;
								m_animatedSnitch.enabled = true;
								m_animatedSnitch.transform.localScale = m_oneVector;
							}
							
							if (m_exerciseModeData.m_gameType == ExerciseManager.GameType.Jumping)
							{
								m_animator.SetBool("jumpgame", true);
							}
							
							ActionListManager.Execute(m_introCutsceneFinishedActions, false, false);
							
							if (m_infiniteLandscapeManager != null)
							{
								m_infiniteLandscapeManager.PlayStartMusic();
							}
							
							// Only the intro returns to None; after the outro the mode stays
							// Outro.
							m_cutsceneMode = CutsceneMode.None;
						}
						
						m_playingCutsceneAnimName = string.Empty;
						m_playingCutsceneStateName = string.Empty;
						m_longOutroCutscene = 0.0f;
						
						// After the game-complete list, a playlist with games left moves to the
						// next game and loads its scene; otherwise the playlist is cleared and the
						// completion actions run.
						if (m_cutsceneFinishedActions == m_gameCompleteActionListObject)
						{
							if (Global.ms_doingPlayList == true && ExerciseManager.Instance.PlayListHasRemainingGames())
							{
								ExerciseManager.Instance.PlayListIncrementGame();
								ExerciseManager.Instance.PlayListSetCurrentGame();
								Global.LoadLevel(ExerciseManager.Instance.CurrentExerciseGroupData().m_sceneName, 0.5f, 0.1f, 0.5f);
							}
							else
							{
								ExerciseManager.Instance.PlayListClear();
								ActionListManager.Execute(m_cutsceneFinishedActions, false, true);
							}
						}
						else
						{
							ActionListManager.Execute(m_cutsceneFinishedActions, false, true);
						}
						
						if (m_effects != null)
						{
							m_effects.CutsceneEnd();
						}
					}
				}
			}
			else if (m_animator.GetCurrentAnimatorStateInfo(0).IsName ("base.fly"))
			{
				if (m_animator != null)
				{
					bool inCutscene = m_cutsceneMode != CutsceneMode.None || m_waitingForIntro;
					
					// All six values are zero in a cutscene; pelvis_x and torso_x come from GetY,
					// the others from GetX, and torso_x is negated.
					float pelvisX = (!inCutscene) ? InputManager.Instance.GetY(SensorManager.Instance.m_pelvisXAxis, false) : 0.0f;
					float pelvisY = (!inCutscene) ? InputManager.Instance.GetX(SensorManager.Instance.m_pelvisYAxis) : 0.0f;
					float pelvisZ = (!inCutscene) ? InputManager.Instance.GetX(SensorManager.Instance.m_pelvisZAxis) : 0.0f;
					float torsoX = (!inCutscene) ? -InputManager.Instance.GetY(SensorManager.Instance.m_torsoXAxis, false) : 0.0f;
					float torsoY = (!inCutscene) ? InputManager.Instance.GetX(SensorManager.Instance.m_torsoYAxis) : 0.0f;
					float torsoZ = (!inCutscene) ? InputManager.Instance.GetX(SensorManager.Instance.m_torsoZAxis) : 0.0f;

					if (SensorManager.Instance.AreSensorsTrulyBeingUsed() == true && ExerciseManager.Instance.CurrentVillageGroup == ExerciseManager.VillageExerciseGroup.Pelvis)
					{
						// Inversion follows the anatomical plane of the configured input axis,
						// flipping the pelvis parameter for that plane; if both settings name the
						// same plane the two flips cancel.
						if (SaveGameManager.Instance.ActiveSaveProfile.m_settings.m_invertPelvisX == true)
						{
							switch (m_exerciseGroupData.m_sensorInputX.m_sensorAxis)
							{
								case ExerciseManager.SensorAxisType.Sagittal:
									pelvisX = -pelvisX;
									break;

								case ExerciseManager.SensorAxisType.Coronal:
									pelvisY = -pelvisY;
									break;

								case ExerciseManager.SensorAxisType.Transverse:
									pelvisZ = -pelvisZ;
									break;

								default:
									break;
							}
						}

						if (SaveGameManager.Instance.ActiveSaveProfile.m_settings.m_invertPelvisY == true)
						{
							switch (m_exerciseGroupData.m_sensorInputY.m_sensorAxis)
							{
								case ExerciseManager.SensorAxisType.Sagittal:
									pelvisX = -pelvisX;
									break;

								case ExerciseManager.SensorAxisType.Coronal:
									pelvisY = -pelvisY;
									break;

								case ExerciseManager.SensorAxisType.Transverse:
									pelvisZ = -pelvisZ;
									break;

								default:
									break;
							}
						}
					}

					// Each parameter is damped toward its target with a 0.02 second time,
					// smoothing the pose.
					float animationSmooth = 0.02f;

					m_animator.SetFloat("pelvis_x", pelvisX, animationSmooth, Time.deltaTime);
					m_animator.SetFloat("pelvis_y", pelvisY, animationSmooth, Time.deltaTime);
					m_animator.SetFloat("pelvis_z", pelvisZ, animationSmooth, Time.deltaTime);
					m_animator.SetFloat("torso_x", torsoX, animationSmooth, Time.deltaTime);
					// torso_y stays at 0 in hole-in-the-wall games.
					m_animator.SetFloat("torso_y", !m_exerciseGroupData.m_holeInTheWall ? torsoY : 0.0f, animationSmooth, Time.deltaTime);
					m_animator.SetFloat("torso_z", torsoZ, animationSmooth, Time.deltaTime);
				}
			}
		}
		
		/// <summary>
		/// Clears the cutscene start bools once the animator has entered the cutscene state, so
		/// they act as one-shot triggers; then advances the intro frame counter and places the
		/// camera.
		/// </summary>
		void LateUpdateAnimation()
		{
			if (string.IsNullOrEmpty(m_playingCutsceneAnimName) == false)
			{
				if (m_animator.GetCurrentAnimatorStateInfo (0).IsName (m_playingCutsceneStateName))
				{
					m_animator.SetBool(m_playingCutsceneAnimName, false);
					
					if (m_animatedSnitchAnimator != null)
					{
						m_animatedSnitchAnimator.SetBool(m_playingCutsceneAnimName, false);
					}
				}
			}
			
			// Intro countdown: 0, 1, then the intro plays at 2, and the counter returns to -1
			// after 4.
			if (m_gameStartFrame >= 0)
			{
				if (m_gameStartFrame == 2)
				{
					PlayIntroCutscene();
				}
				
				if (m_gameStartFrame == 4)
				{
					m_gameStartFrame = -1;
				}
				else
				{
					m_gameStartFrame++;
				}
			}
			
			if (string.IsNullOrEmpty(m_playingCutsceneAnimName) == false &&
				m_cutsceneCameraTransform != null)
			{
				// The camera copies the rig camera after animation has been evaluated; in a flying
				// outro this waits until the blend has run m_blendTime plus 0.15 seconds.
				if (m_timeOutroCutscene >= (m_blendTime+0.15f) || m_cutsceneMode != CutsceneMode.Outro || m_exerciseModeData.m_gameType == ExerciseManager.GameType.Jumping)
				{
					Camera cam = m_cameraGroup != null ? m_cameraGroup.GetActiveCamera() : Camera.main;
					cam.transform.position = m_cutsceneCameraTransform.position;
					cam.transform.rotation = m_cutsceneCameraTransform.rotation;
				}
			}
			
			if (m_hitAnimTriggered == true)
			{
				m_animator.SetBool("trigger_hit", false);
				m_hitAnimTriggered = false;
			}
		}
		
		/// <summary>
		/// combo is 1 plus the whole bars of fuel and percent is the fill of the current bar: fuel
		/// 130 with m_fuelMax 100 gives combo 2 and 0.3. Every call also raises the session's
		/// maximum multiplier.
		/// </summary>
		public void GetCombo(out int combo, out float percent)
		{
			float fuelPercent = m_fuel / m_fuelMax;
			combo = Mathf.FloorToInt(fuelPercent) + 1;
			
			if (m_currentSaveSessionGame != null)
			{
				m_currentSaveSessionGame.m_maximumScoreMultiplier = Mathf.Max(m_currentSaveSessionGame.m_maximumScoreMultiplier, combo);
			}
			
			percent = fuelPercent - (combo - 1);
		}
		
		/// <summary>
		/// Queued rather than applied; Update releases it at a capped rate.
		/// </summary>
		public void AddFuelChange(float fuelChange)
		{
			m_fuelChange += fuelChange;
		}
		
		/// <summary>
		/// Work that runs every unpaused frame, cutscene or not: the flying outro blend, animation,
		/// effects height, score display, collisions reported by GameplayManager, pickups,
		/// power-ups, shield and hoop scoring.
		/// </summary>
		void UpdateEvenDuringCutscene()
		{
			if (m_cutsceneMode == CutsceneMode.Outro && m_exerciseModeData.m_gameType != ExerciseManager.GameType.Jumping)
			{
				float delta = Time.deltaTime;
				
				if (m_timeOutroCutscene < m_blendTime)
				{
					// Target is the path point at m_pathT moved forward at m_speed for the outro
					// time elapsed so far.
					Vector3 finalPos = m_path.GetPoint(m_pathT) + m_path.GetForward(m_pathT) * (m_speed*m_timeOutroCutscene);
					m_transform.position += m_path.GetForward(m_pathT) * (m_speed * delta);
					
					float timeLeft = m_blendTime - m_timeOutroCutscene;
					m_transform.forward = m_path.GetForward(m_pathT);
						
					if (timeLeft - delta > 0f)
					{
						// Spreads the remaining correction over the remaining time: with 0.5
						// seconds left and a 0.1 second frame, a fifth of the gap closes now.
						float blendPower = delta/timeLeft;
						m_transform.position = Vector3.Lerp(m_transform.position, finalPos, blendPower);
						m_transform.up = Vector3.Lerp(m_transform.up, m_upVector, blendPower);
					}
					else
					{
						m_transform.position = finalPos;
						m_transform.up = m_upVector;
					}
					
					m_timeOutroCutscene += delta;
					
					if (m_timeOutroCutscene >= m_blendTime)
					{
						DebugHelpers.Log("Playing Outro Anim for Flying game");
						
						m_longOutroCutscene = Random.Range(0, 1000) < 100 ? 1.0f : 0.0f;
						m_playingCutsceneAnimName = m_infiniteLandscapeManager != null ? m_infiniteLandscapeManager.GetOutroAnimName() : null;
						m_playingCutsceneStateName = !string.IsNullOrEmpty(m_playingCutsceneAnimName) ? ("base." + m_playingCutsceneAnimName) : string.Empty;
						PlayCutsceneAnim(m_gameCompleteActionListObject);
						
						// m_path is cleared once the outro animation starts, which stops the path
						// follower and makes heightT 0.
						m_path = null;
					}
				}
				else
				{
					m_timeOutroCutscene += delta;
				}
			}
			
			UpdateAnimation();
			
			UpdateSpeed(0);			
			
			if (m_effects != null)
			{
				// Height above the path's origin in units of the path's vertical half-size.
				float heightT = (m_path != null) ? (m_transform.position.y-m_path.transform.position.y)/m_gameplayManager.m_pathYsize : 0.0f;
				m_effects.SetHeightT(heightT);
			}			
			
			UpdateScoreDisplay();
			
			if (m_gameplayManager != null)
			{
				bool gotPickup;
				bool powerUpAvailable;
				bool gotObstacle;
				bool pickupMissed;
				float hoopFuel;
				
				m_gameplayManager.UpdateGameStateForNewPosition(this, out gotPickup, out powerUpAvailable,
					out gotObstacle, out hoopFuel, out pickupMissed);
				
				if (m_currentSaveSessionGame != null)
				{
					if (gotPickup == true)
					{
						m_currentSaveSessionGame.m_noofPickups++;
					}
					
					if (gotObstacle == true)
					{
						// The first hit jumps the counter from -1 to 1, later hits add 1.
						m_currentSaveSessionGame.m_noofObstaclesHit = m_obstaclesHit = Mathf.Max(1, m_obstaclesHit+1);
					}
				}
				
				UpdatePowerUpDisplay();
				
				if (gotPickup == true)
				{
					if (m_pickupCount < m_showPickup.Length)
					{
						ActionListManager.Execute(m_showPickup[m_pickupCount], false, true);
					}
					
					++m_pickupCount;
					
					// Reaching the pickup target resets the count and starts the power-up sequence
					// only when GameplayManager reports one available.
					if (m_pickupCount >= m_numOfPickupForAPowerUp)
					{
						m_pickupCount = 0;
						
						if (powerUpAvailable == true)
						{
							ActionListManager.Execute(m_startPowerUpSequence, false, true);
						}
					}
				}
				else if (pickupMissed == true && ((m_pickupCount + 1) >= m_numOfPickupForAPowerUp))
				{
					// A missed pickup clears the row only when the player was one short of the
					// target.
					ActionListManager.Execute(m_clearPickups, false, true);
					
					m_pickupCount = 0;
				}
				
				// An active shield absorbs one obstacle: it is dropped and the hit is ignored for
				// animation and fuel.
				if (m_shield == true)
				{
					if (gotObstacle == true)
					{
						SetShield(false, false, false);
						gotObstacle = false;
					}
				}
				
				if (gotObstacle == true)
				{
					TriggerHitAnim();
					ActionListManager.Execute(m_hitObstacle, false, true);
				}
	
				// Fuel rewards are queued in m_fuelChange; any positive hoop value gives the fixed
				// m_fuelPerHoop.
				m_fuelChange += (!gotPickup ? 0 : m_fuelPerPickup) + (!gotObstacle ? 0 : m_fuelPerObstacle) + (!(hoopFuel > 0) ? 0 : m_fuelPerHoop);
			
				if (hoopFuel > 0)
				{
					// hoopFuel is a 0..1 quality: 0.95 or more is perfect, and the hoop scores
					// 100·hoopFuel before the combo, so 0.8 gives 80. The SpecialMiniSquatFree
					// mode always scores 100.
					bool perfect = hoopFuel >= 0.95f;
					
					int score = (int)(100 * hoopFuel);
						
					if (ExerciseManager.Instance.CurrentExerciseMode == ExerciseManager.ExerciseMode.SpecialMiniSquatFree)
					{
						score = 100;
					}
					
					GiveOneOffScore( score, true, true, perfect );
				}
				else if (hoopFuel < 0)
				{
					// A negative hoop value takes m_fuelPerHoop away.
					m_fuelChange-=m_fuelPerHoop;
				}
			}
		}
		
		void UpdateScoreDisplay()
		{
			// The main label leaves out points still counting up or animating back, so they join
			// it when the transfer releases them.
			int totalScore = m_score-m_scoreCountUp-m_scoreLastCountUp;
			if ((m_scoreLabel != null) && (totalScore != m_lastDisplayedScore))
			{
				m_scoreLabel.text = totalScore.ToString();
				m_lastDisplayedScore = totalScore;
			}
			
			if (m_scoreCountUpLabel != null)
			{
				int scoreDisplay = m_scoreCountUp;
				if (m_countUpScoreDisplay != scoreDisplay)
				{
					m_scoreCountUpLabel.text = "+" + scoreDisplay.ToString();
				}
				m_scoreCountUpLabel.alpha = m_scoreCountUp == 0 ? 0.0f : 1.0f;
				m_countUpScoreDisplay = scoreDisplay;
			}
			
			if (m_scoreLastScoreLabel != null)
			{
				// The transfer lasts 0.5 seconds, or 1 second when slowed; once past 0.4 the
				// pending points are released and a small (under 5), mid (under 25) or big action
				// plays.
				if (m_lastScoreCountUpTime < 0.5f)
				{
					if (m_slowLastScoreCountUp)
					{
						m_lastScoreCountUpTime += Time.deltaTime * 0.5f;
					}
					else
					{
						m_lastScoreCountUpTime += Time.deltaTime;
					}
					
					if (m_lastScoreCountUpTime < 0.5f )
					{
						if (m_scoreLastCountUp > 0 && m_lastScoreCountUpTime > 0.4f)
						{
							if (m_scoreLastCountUp < 5)
							{
								ActionListManager.Execute(m_incScoreActionsSmall, false, true);
							}
							else if (m_scoreLastCountUp < 25)
							{
								ActionListManager.Execute(m_incScoreActionsMid, false, true);
							}
							else
							{
								ActionListManager.Execute(m_incScoreActionsBig, false, true);
							}
								
							m_scoreLastCountUp = 0;
						}
						
						float lerpAmount;
						
						if (m_slowLastScoreCountUp)
						{
							// The slowed path starts with a larger factor, so the label stays at
							// the count-up label's position for longer before moving.
							lerpAmount = Mathf.Min(1.0f, 1.5f - (m_lastScoreCountUpTime/0.5f)*1.5f);
						}
						else
						{
							lerpAmount = Mathf.Min(1.0f, 1.0f - (m_lastScoreCountUpTime/0.5f)*1.0f);
						}
						
						m_scoreLastScoreLabel.transform.position = Vector3.Lerp(m_scoreLabel.transform.position,
						m_scoreCountUpLabel.transform.position, lerpAmount);
						
						m_scoreLastScoreLabel.alpha = Mathf.Min(1.0f, 1.3f - (m_lastScoreCountUpTime/0.5f)*1.3f);
					}
					else
					{
						m_scoreLastScoreLabel.alpha = 0.0f;
					}
				}
			}
			
			if (m_scoreTickLabelPos != null && m_scoreTickLabel != null)
			{
				// The tick label slides from the count-up label toward its rest position and fades
				// over 0.5 seconds of scaled time.
				if (m_tickTimer >= 0.0f)
				{
					m_tickTimer -= Time.deltaTime * m_scoreSpeedMult;
					
					if (m_tickTimer >= 0.0f)
					{
						if (m_scoreLastCountUp > 0 && m_lastScoreCountUpTime < 0.1f)
						{
							m_currentTick = 0;
						}
						
						m_scoreTickLabel.transform.position = Vector3.Lerp(m_scoreCountUpLabel.transform.position,
						                                                   m_scoreTickLabelPos.transform.position,
						                                                   m_tickTimer/0.5f);
						m_scoreTickLabel.alpha = Mathf.Sqrt(m_tickTimer / 0.5f);
					}
					else
					{
						m_scoreTickLabel.alpha = 0.0f;
						m_currentTick = 0;
					}
				}
			}
		}
		
		/// <summary>
		/// Adds score times the current combo when useCombo is set: a 80-point hoop at combo 3 adds
		/// 240. When display is set, the one-off label shows that amount, with a localized PERFECT
		/// line for perfect hits, and the perfect or normal action plays.
		/// </summary>
		public void GiveOneOffScore(int score, bool useCombo, bool display, bool perfect)
		{
			int trueScore = score;
			
			if (useCombo == true)
			{
				int combo;
				float percent;
				GetCombo(out combo, out percent);
				
				trueScore *= combo;
			}
			
			score *= m_scoreMultiplier;
			
			if (display)
			{
				string scoreString = string.Empty;
				scoreString += "+" + trueScore.ToString();
				if( perfect )
				{
					scoreString += "\n " + Localization.Localize("PERFECT");
				}
				m_scoreOneOff.text = scoreString;
				m_slowLastScoreCountUp = false;
				// Restarts the last-score animation, with no points pending, so the label movement
				// plays for the one-off score.
				m_lastScoreCountUpTime = 0.0f;
				m_scoreLastCountUp = 0;
				
				if (perfect == true && m_perfectScoreAction != null)
				{
					ActionListManager.Execute(m_perfectScoreAction, false, false);
				}
				else
				{
					ActionListManager.Execute(m_oneOffScoreAction, false, false);
				}
			}
						
			m_score += trueScore;
		}
		
		/// <summary>
		/// Order matters: cutscene-safe work runs first, then the method stops during any cutscene
		/// or the intro wait. After that it finds a path if needed, moves with the mode's model,
		/// updates session stats, applies the line-following fuel and score rules, releases queued
		/// fuel and redraws the fuel bar and combo.
		/// </summary>
		private void Update()
		{
			if (m_speedParticles != null)
			{
				// Speed particles are switched off each frame and back on only in active gameplay,
				// so pauses and cutscenes hide them.
				m_speedParticles.enableEmission = false;
			}
			
			if (Global.IsPaused())
			{
				return;
			}
			
			UpdateEvenDuringCutscene();

			bool waitingOnIntro = m_cutsceneMode != CutsceneMode.None || m_waitingForIntro == true;

			if (waitingOnIntro)
			{
				return;
			}
			
			if (m_speedParticles != null && m_exerciseModeData.m_exerciseGroup != ExerciseManager.ExerciseGroup.SpecialMiniSquat)
			{
				m_speedParticles.enableEmission = true;
			}

			if (m_path == null)
			{
				Path path = FindNextPath();
				
				if (path != null)
				{
					MoveToPath(path, false);
				}
			}
			
			if (m_path != null)
			{
				m_timeOnCurrentPathSeconds += Time.deltaTime;
				m_jumpingGameTimeElapsed += Time.deltaTime;
			}
	
			if (m_exerciseModeData.m_gameType == ExerciseManager.GameType.Jumping)
			{
				MoveJumpBased();
			}
			else
			{
				// Without a GameplayManager direct control is used; trial users outside
				// hole-in-the-wall games always get velocity control.
				bool positionBased = (m_gameplayManager != null) ? m_gameplayManager.DirectControls : true;
				
				if (!m_exerciseGroupData.m_holeInTheWall && SaveGameManager.Instance.ActiveSaveProfileIsTrialUser)
				{
					positionBased = false;
				}
		
				if (positionBased == true)
				{
					MovePositionalBased();
				}
				else
				{
					MoveVelocityBased();
				}
			}
	
			if (m_currentSaveSessionGame != null)
			{
				m_currentSaveSessionGame.m_playTimeSeconds += Time.deltaTime;
				m_currentSaveSessionGame.m_gameScore = m_score;
				// The score as a fraction of the session's high score.
				m_currentSaveSessionGame.m_highscorePercentage = m_score/(float)m_currentSaveSessionGame.m_highscore;
			}
			
			if (m_exerciseModeData.m_gameType == ExerciseManager.GameType.Jumping)
			{
				// Jumping games drain fuel continuously; fuel only comes back through queued
				// changes.
				m_fuel += m_fuelPerSecondJumpGame * Time.deltaTime;
				
				float scoreSpeed;
				
				// Score speed is 1 without an accuracy value and (1 - accuracy)² clamped to 0..1
				// otherwise: accuracy 0.3 gives 0.49.
				if (m_jumpAccuracy == -1)
				{
					scoreSpeed = 1.0f;
				}
				else
				{
					scoreSpeed = Mathf.Pow(1f - m_jumpAccuracy, 2f);
					scoreSpeed = Mathf.Clamp01(scoreSpeed);
				}
				
				m_effects.SetOnPath(false, scoreSpeed, true, scoreSpeed);
			}
			else if (!m_exerciseModeData.m_useFuelHoops)
			{
				// Line following applies only while moving on a path in games without fuel hoops.
				bool onPath = false;
				
				if (m_path != null && m_speed > 0)
				{
					float lineWidthX = (m_gameplayManager != null) ? m_gameplayManager.GetPathWidthCollisionX() : 3f;
			        float lineWidthY = (m_gameplayManager != null) ? m_gameplayManager.GetPathWidthCollisionY() : 3f;
					
					lineWidthX *= GetLineWidthMult();
					lineWidthY *= GetLineWidthMult();

					float fuelOnPath = m_fuelPerSecondOnPathGameplay;
					float fuelOffPath = m_fuelPerSecondOffPathGampaly;
					
					onPath = m_path.HasGameplayPath();
					
					if (!onPath)
					{
						fuelOnPath = m_fuelPerSecondOnPathNonGP;
						fuelOffPath = m_fuelPerSecondOffPathNonGP;
					}
					
					Vector3 userPos = m_transform.position;
					float pathT = m_path.GetClosestPoint(userPos);
					// Only x and y of the gap to the ideal point are kept, each divided by its
					// collision width, so 1 is the edge of the line.
					Vector2 posError = m_path.GetIdealPoint(pathT) - userPos;
					
					float scoreSpeed = 0;
					
					posError.x /= lineWidthX;
					posError.y /= lineWidthY;
	
					// Under 1 is on the line; stars use 0.6 of the error, so they count up to
					// 1/0.6, about 1.67 widths out.
					float absErrorLen = Vector3.Magnitude(posError);
					float absErrorLenForStars = absErrorLen*0.6f;
					bool isOnLine = absErrorLen < 1;
					bool isOnStar = absErrorLenForStars < 1;
					
					if (m_exerciseModeData.m_useFuelHoops)
					{
						isOnLine = false;
						isOnStar = false;
					}
					
					if (m_path != null)
					{
						// Approaching a fork keeps the timer at 5 seconds or more, so no line
						// status counts near junctions.
						if (m_path.m_nextPath.Length >= 2)
						{
							m_forceOffPathTimer = Mathf.Max(5f, m_forceOffPathTimer);
						}
					}

					m_forceOffPathTimer -= Time.deltaTime;
					
					bool isScaleColor = true;
					
					if (m_forceOffPathTimer > 0)
					{
						isOnLine = false;
						isOnStar = false;
						isScaleColor = false;
					}

					if (m_effects)
					{
						if (isOnLine)
						{
							m_effects.SetOnPath(true, absErrorLen, isScaleColor, absErrorLen);
						}
						else
						{
							m_effects.SetOnPath(false, 1f, isScaleColor, absErrorLen);
						}
					}
                	
                	if (IsOutroCutscene)
                	{
                		isOnLine = false;
                		isOnStar = false;
                	}

					// On the first path, with no earlier path, neither line nor star counts; once
					// a previous path exists m_firstPath is cleared for good.
					if (m_lastPath == null && m_firstPath == true)
					{
						isOnLine = false;
						isOnStar = false;
					}
					else
					{
						m_firstPath = false;
					}

					// On-star frames extend the continuous time, and the maximum is taken from the
					// value before this frame's addition.
					if (isOnStar == true)
					{
						if (onPath == true)
						{
							if (m_onGameplayPath == false)
							{
								m_timeInCurrentGameplayPathStateSeconds = 0.0f;
							}
							
							m_timeInCurrentGameplayPathStateSeconds += Time.deltaTime;
						}
						
						m_onGameplayPath = true;
							
						if (m_currentSaveSessionGame != null)
						{
							m_currentSaveSessionGame.m_timeOnLineSeconds += Time.deltaTime;
							m_currentSaveSessionGame.m_maximumTimeOnLineSeconds = Mathf.Max(
								m_currentSaveSessionGame.m_continiousTimeOnLineSeconds,
								m_currentSaveSessionGame.m_maximumTimeOnLineSeconds);
							m_currentSaveSessionGame.m_continiousTimeOnLineSeconds += Time.deltaTime;
						}
					}
					else
					{
						// Off-star frames on gameplay paths add to off-line time and end the
						// continuous on-line run.
						if (onPath == true)
						{
							if (m_onGameplayPath == true)
							{
								m_timeInCurrentGameplayPathStateSeconds = 0.0f;
							}
							
							m_timeInCurrentGameplayPathStateSeconds += Time.deltaTime;
						}
						
						m_onGameplayPath = false;
						
						if (m_currentSaveSessionGame != null)
						{
							if (onPath == true)
							{
								m_currentSaveSessionGame.m_timeOffLineSeconds += Time.deltaTime;
								m_currentSaveSessionGame.m_maximumTimeOffLineSeconds = Mathf.Max(
									m_timeInCurrentGameplayPathStateSeconds,
									m_currentSaveSessionGame.m_maximumTimeOffLineSeconds);
								m_currentSaveSessionGame.m_continiousTimeOnLineSeconds = 0.0f;
							}
						}
					}
					
					// Both are percentages of the session's best times.
					m_currentSaveSessionGame.m_timeOnLinePercentage = m_currentSaveSessionGame.m_timeOnLineSeconds/ 
						m_currentSaveSessionGame.m_bestTimeOnLine*100;
					m_currentSaveSessionGame.m_continiousLinePercentage = m_currentSaveSessionGame.m_continiousTimeOnLineSeconds/
						m_currentSaveSessionGame.m_bestContTimeOnLine*100;
	
					if (isOnStar == true)
					{
						m_scoreTimer += Time.deltaTime * m_scoreSpeedMult;
						scoreSpeed = fuelOnPath;
					}
					else
					{
						scoreSpeed = fuelOffPath;
						
						// Leaving the star area ends the count-up run: its points move to the
						// last-score label, which animates them into the main score, and the next
						// run starts at zero.
						if (m_scoreCountUp != 0)
						{
							//do the last count up
							m_slowLastScoreCountUp = false;
							if (m_scoreLastScoreLabel != null)
							{
								m_scoreLastScoreLabel.text = "+" + m_scoreCountUp.ToString();
								m_scoreLastScoreLabel.transform.position = m_scoreCountUpLabel.transform.position;
							}
							if (m_scoreTickLabel != null)
							{
								m_scoreTickLabel.alpha = 0.0f;
							}
							m_currentTick = 0;
							m_tickTimer = 0.0f;
							m_lastScoreCountUpTime = 0.0f;
							m_scoreLastCountUp = m_scoreCountUp;
							//do the new count up
							m_scoreCountUp = 0;
						}
					}
	
					// One step per m_scoreStep seconds of on-star time, worth ceil((1 -
					// 0.6·error)·m_scoreMultiplier) times the combo: error 0.5 with multiplier 10
					// gives ceil(7) = 7, at combo 2 that is 14.
					while (m_scoreTimer > m_scoreStep)
					{
						// The on-trail action starts within half a line width and the off-trail
						// action plays when leaving that band while it runs.
						if ((absErrorLen < 0.5f) && (ActionListManager.IsExecuting(m_scoreOnTrailAction) == false))
						{
							ActionListManager.Execute(m_scoreOnTrailAction, false, false);
						}
	
						if ((absErrorLen > 0.5f) && (ActionListManager.IsExecuting(m_scoreOnTrailAction) == true))
						{
							ActionListManager.Execute(m_scoreOffTrailAction, false, false);
						}
	
						m_scoreTimer -= m_scoreStep;
						int combo;
						float percent;
						GetCombo(out combo, out percent);

						float absErrorLenPoints = 1 - absErrorLenForStars;
						
						if(absErrorLenPoints<0) absErrorLenPoints = 0;
						
						float combinedScore = absErrorLenPoints*m_scoreMultiplier;
						
						combinedScore = Mathf.Ceil(combinedScore);
						
						m_score += (int)(combo * combinedScore);
						
						m_scoreCountUp += (int)(combo * combinedScore);
						m_currentTick = (int)(combo * combinedScore);
						if (m_scoreTickLabel != null)
						{
							m_scoreTickLabel.text = "+" + m_currentTick.ToString();
						}
						m_tickTimer = 0.5f;
					}
					
					// On the first path fuel only goes up; a protected multiplier blocks losses;
					// and nothing changes while the off-path timer runs.
					if (!m_firstPath || scoreSpeed > 0)
					{
						if(scoreSpeed < 0 && m_multiplierIsProtected)
						{
							scoreSpeed = 0;
						}
						
						if (m_forceOffPathTimer <= 0 || m_exerciseModeData.m_useFuelHoops)
						{
							m_fuel += (scoreSpeed * Time.deltaTime);
						}
					}
				}
			}
			
			// Releases queued fuel at a capped rate: with deltaTime 0.02, increase speed 50 and
			// decrease speed 100, at most +1 or -2 per frame, the rest waiting in m_fuelChange.
			float fuelChangeClamped = Mathf.Clamp(m_fuelChange, -m_fuelChangeSpeedDecrease*Time.deltaTime, m_fuelChangeSpeedIncrease*Time.deltaTime);
				
			m_fuelChange -= fuelChangeClamped;
			
			// A protected multiplier discards the released loss rather than delaying it.
			if (fuelChangeClamped < 0 && m_multiplierIsProtected) 
			{
				fuelChangeClamped = 0;
			}
				
			m_fuel += fuelChangeClamped;
			// Fuel never drops below m_fuelMinValue, so the combo never falls below 1.
			m_fuel = Mathf.Max(m_fuel, m_fuelMinValue);
			
			if (m_pickupLabel != null && m_pickupCount != m_lastDisplayedPickups)
			{
			    m_pickupLabel.text = string.Format("{0}/{1}", m_pickupCount, m_numOfPickupForAPowerUp);
				m_lastDisplayedPickups = m_pickupCount;
			}
			
			if (m_fuelFillSprite != null)
			{
				int combo;
				float percent;
				GetCombo(out combo, out percent);
				
				if (combo != m_lastDisplayedCombo)
				{
					// The change actions skip the first display; an unchanged-or-lower combo
					// counts as a decrease.
					if (m_lastDisplayedCombo >= 0)
					{
						ActionListManager.Execute(combo <= m_lastDisplayedCombo ? m_comboDecreaseAction : m_comboIncreaseAction, false, true);
					}
					
					if (m_comboLabel != null)
					{
						m_comboLabel.text = combo.ToString();
					}
					
					if (m_comboColor.Length > 0)
					{
						// Colours cycle by combo, and the bar behind shows the previous combo's
						// colour at full fill: combo 3 with 4 colours shows colour index 2 over
						// index 1. At combo 1 the back bar is empty.
						int comboColorIndex = Mathf.Max(combo-1,0) % m_comboColor.Length;
						m_fuelFillSprite.color = m_comboColor[comboColorIndex];
						
						if (m_lastFuelFillSprite != null)
						{
							if (combo <= 1)
							{
								m_lastFuelFillSprite.fillAmount = 0.0f;
								m_fuelComboSprite.color = new Color(0f, 0f, 0f, 0.2f);
							}
							else
							{
								int lastComboColorIndex = Mathf.Max(combo-2,0) % m_comboColor.Length;
								m_lastFuelFillSprite.color = m_comboColor[lastComboColorIndex];
								m_fuelComboSprite.color = m_comboColor[lastComboColorIndex];
								m_lastFuelFillSprite.fillAmount = 1.0f;
							}
						}
					}
					
					m_lastDisplayedCombo = combo;
					
					if (OnMultiplierColorChanged != null)
					{
						OnMultiplierColorChanged(m_fuelFillSprite.color);
					}
				}
				
				m_fuelFillSprite.fillAmount = percent;
			}
			
			// Sensor gameplay is active whenever no cutscene is running.
			SensorManager.Instance.SetGameGameplayActive(m_cutsceneMode == CutsceneMode.None);
			
			HighlightNextPath();
		}
		
		/// <summary>
		/// Trims the recorded samples to the filled length, ends the sensor game with them and
		/// stores the returned accuracy, smoothness and isolation. The overall MPI is the mean of
		/// those that are nonzero and available for this movement: 0.8 and 0.6 available with
		/// isolation 0 give 0.7; none gives 0.
		/// </summary>
		public void StopCapturingSensorData()
		{
			if (SensorManager.Instance == null)
			{
				return;
			}
			
			Vector2[] idealPathPointsClamped = new Vector2[m_currentPathDataIndex];
			Array.Copy(m_idealPathPoints, idealPathPointsClamped, m_currentPathDataIndex);
			
			Vector2[] userPathPointsClamped = new Vector2[m_currentPathDataIndex];
			Array.Copy(m_userPathPoints, userPathPointsClamped, m_currentPathDataIndex);
			
			SensorManager.MPIData mpiData = SensorManager.Instance.EndGame(ref idealPathPointsClamped, ref userPathPointsClamped);
			
			if (m_currentSaveSessionGame != null && mpiData != null)
			{
				m_currentSaveSessionGame.m_sensorAccuracy = mpiData.m_accuracy;
				m_currentSaveSessionGame.m_sensorSmoothness = mpiData.m_smoothness;
				m_currentSaveSessionGame.m_sensorIsolation = mpiData.m_isolation;
				
				// Compute average of returned values
				int numMPIs = 0;
				float totalMPIs = 0.0f;
				bool accuracyAvailable;
				bool smoothnessAvailable;
				bool isolationAvailable;

				SensorManager.Instance.GetInterface().QueryMPIAvailability(m_villageExerciseGroupData.m_sensorMovementName, m_exerciseGroupData.GetSensorSubMovementName(), m_exerciseModeData.m_sensorMovementMode, out accuracyAvailable, out smoothnessAvailable, out isolationAvailable);
				
				if (mpiData.m_accuracy != 0)
				{
					if (accuracyAvailable == true)
					{
						numMPIs++;
						totalMPIs += mpiData.m_accuracy;
					}
				}
				
				if (mpiData.m_smoothness != 0)
				{
					if (smoothnessAvailable == true)
					{
						numMPIs++;
						totalMPIs += mpiData.m_smoothness;
					}
				}
				
				if (mpiData.m_isolation != 0)
				{
					if (isolationAvailable == true)
					{
						numMPIs++;
						totalMPIs += mpiData.m_isolation;
					}
				}
				
				m_currentSaveSessionGame.m_sensorMPI = numMPIs > 0 ? totalMPIs/numMPIs : 0.0f;
			}
		}
		
		/// <summary>
		/// Finalises the session record, chooses the next screen, commits the save and then starts
		/// the outro. The planner results screen wins when the planner marks the exercise done,
		/// then a running playlist, otherwise the normal results screen is flagged.
		/// </summary>
		public void GameComplete_Internal()
		{
			ExerciseManager exerciseManager = ExerciseManager.Instance;
			
			if (m_currentSaveSessionGame != null)
			{
				m_currentSaveSessionGame.m_greatJumpPercentage = GetGreatJumpPercentage();
				
				if (m_obstaclesHit == -1)
				{
					m_obstaclesHit = 0;
				}
				
				m_currentSaveSessionGame.m_noofObstaclesHit = m_obstaclesHit;
				m_currentSaveSessionGame.m_whenCompleted = DateTime.Now;
				m_currentSaveSessionGame.m_endReason = SaveSessionGame.EndReason.Complete;
				
				if (GameplayManager.Instance.HasCurrentExerciseGroupCompletedChallengeBefore())
				{
					SaveGameManager.Instance.ActiveSaveProfile.m_exercises.NewGamePlayed (exerciseManager.CurrentExerciseGroup);
				}
				
				// Play length from start to completion, passed to the planner in whole seconds.
				TimeSpan exerciseTime = m_currentSaveSessionGame.m_whenCompleted.Subtract(m_currentSaveSessionGame.m_whenPlayed);
				
				if (Global.m_playingFromPersonalPlanner && SaveGameManager.Instance.ActiveSaveProfile.GetCurrentPlannerState().SetExerciseDone(exerciseManager.CurrentVillageGroup, exerciseManager.CurrentExerciseGroup, exerciseManager.CurrentExerciseMode, m_currentSaveSessionGame.m_startingDifficulty, exerciseManager.CurrentExerciseLengthMinutes, exerciseManager.CurrentExerciseMovementCount, (int)exerciseTime.TotalSeconds) == true)
				{
					Global.ms_showPersonalPlannerResultsScreen = true;
				}
				else if (Global.ms_doingPlayList == true && ExerciseManager.Instance.PlayListExists())
				{
					Global.ms_doingPlayList = true;
				}
				else
				{
					Global.ms_showResultsScreen = true;
				}
				
				int combo;
				float percent;
				GetCombo(out combo, out percent);
				
				m_currentSaveSessionGame.m_score = (uint)m_score;
				m_currentSaveSessionGame.m_maxCombo = Mathf.Max(m_currentSaveSessionGame.m_maxCombo, combo);
				m_currentSaveSessionGame.m_highscorePercentage = m_score/(float)m_currentSaveSessionGame.m_highscore;
				SaveGameManager.Instance.CommitSaveGame();
			}
			
			PlayOutroCutscene();
		}
	
		/// <summary>
		/// Puts the path follower 30% of the way from the player to the closest path point, facing
		/// along the path, then runs the late animation work after movement is final.
		/// </summary>
		private void LateUpdate()
		{
			if (m_path != null && m_pathFollower != null)
			{
				Vector3 userPos = m_transform.position;
				Vector3 idealPos;
				Vector3 pathForward;
				m_path.GetClosestPoint(userPos, out idealPos, out pathForward);
				m_pathFollower.transform.position = idealPos * 0.3f + userPos * 0.7f;
				m_pathFollower.transform.rotation = Quaternion.LookRotation(pathForward, m_upVector);
			}
			
			LateUpdateAnimation();
		}
		
		/// <summary>
		/// Called with the loaded region's effects and cameras: parents the effects to the player,
		/// ensures a current path, deactivates any earlier camera group and activates the new one
		/// through SetCamera.
		/// </summary>
		public void InitializeAfterRegionLoad(PlayerEffects effects, ExerciseCameraGroup cameraGroup)
		{
			m_effects = effects;
			
			if (m_effects != null)
			{
				m_effects.transform.parent = m_transform;
				m_effects.transform.localPosition = m_zeroVector;
				m_effects.transform.localRotation = m_identityRotation;
				m_effects.Init(this, m_usingPelvis);
			}
			if (m_path == null)
			{
				Path path = FindNextPath();
				if (path != null)
				{
					MoveToPath(path, false);
				}
			}
			
			if (m_cameraGroup != null)
			{
				m_cameraGroup.DeactivateCameras();
			}
			
			m_cameraGroup = cameraGroup;
			
			SetCamera();
		}
		
		/// <summary>
		/// The branch markers highlight the choice from the player's position and, for twist
		/// steering, the twist angle.
		/// </summary>
		void HighlightNextPath()
		{
			if (m_branchMarkerManager != null)
			{
				m_branchMarkerManager.HighlightNextPath(m_transform.position, m_twist);
			}
		}
		
		public void SetBranchMarkersScale(float scale)
		{
			m_branchMarkerManager.SetBranchMarkerScale(scale);
		}
		
		/// <summary>
		/// Walks forward from m_path through single next paths until a fork, a dead end or a loop
		/// back to m_path. Only a two-way fork outside the last zone activates the markers, running
		/// from the end of the path before the fork to each branch's join marker.
		/// </summary>
		public void PathFixupOccurred()
		{
			// After path movement or branching stuff has happened, some fixup may have happened.
			// If we are at a junction of 2 paths, show them in the branch manager.
			Path[] nextPaths = null;
			int numPathsAtJunction = 0;
			Path path = m_path;
			
			while ((path != null) && (numPathsAtJunction < 2))
			{
				nextPaths = path.m_nextPath;
				
				if ((nextPaths == null) || (nextPaths.Length == 0))
				{
					path = null;
					numPathsAtJunction = 0;
				}
				else
				{
					numPathsAtJunction = nextPaths.Length;
					
					if (numPathsAtJunction == 1)
					{
						path = nextPaths[0];
						
						if (path == m_path)
						{
							break; // It's cycled too many times, get out.
						}
					}
				}
			}
			
			if (numPathsAtJunction == 2 && ZoneManager.Instance.LastZone() == false)
			{
				Vector3 nextPath1JoinMarker = nextPaths[0].GetJoinMarker(m_useVerticalBranch);
				Vector3 nextPath2JoinMarker = nextPaths[1].GetJoinMarker(m_useVerticalBranch);

				if (m_useVerticalBranch)
				{
					// With vertical branching the first branch's marker is raised by 1.5 units.
					nextPath1JoinMarker.y += 1.5f;
				}
				
				m_branchMarkerManager.Activate(path.GetRestIdealPoint(1f), nextPath1JoinMarker, nextPath2JoinMarker, m_useTwistToTurn, m_gameplayManager.CurrentDifficulty);
			}
			else
			{
				m_branchMarkerManager.Deactivate();
			}
		}
		
		public void BranchChosen(int chosenBranchIndex)
		{
			m_branchMarkerManager.BranchChosen(chosenBranchIndex);
		}
		
		/// <summary>
		/// Candidates are the current path's fixed-up next paths. With none, the landscape's first
		/// path is returned and the player placed on it, or without a landscape every path in the
		/// scene is searched. Otherwise the candidate with the nearest join marker wins.
		/// </summary>
		private Path FindNextPath()
		{
			Path[] paths = null;
			
			if (m_path != null)
			{
				m_path.FixupNextPaths(false);
				paths = m_path.m_nextPath;
			}
				
			if (paths == null || paths.Length == 0)
			{
				if (m_infiniteLandscapeManager != null)
				{
					Path path = m_infiniteLandscapeManager.GetFirstPath();
					
					if (path != null)
					{
						float t = m_introSkipFraction;
						
						if (m_exerciseModeData.m_gameType == ExerciseManager.GameType.Jumping)
						{
							t = 0;
						}
						
						Vector3 pos = path.GetPoint(t);
						m_transform.position = pos;
					}
					
					return path;
				}
				else
				{
					paths = Path.GetAllPaths();
				}
			}

			Path closestPath = m_path;
			float closestPathPos = Mathf.Infinity;
			Vector3 userPos = m_transform.position;

			int numOfPaths = paths.Length;

			// More than one candidate means the player is entering a branch.
			if (numOfPaths > 1)
			{
				m_IsOnBranch = true;
			}
			else
			{
				m_IsOnBranch = false;
			}
			for (int i = 0; i < numOfPaths; ++i)
			{
				Path pathInList = paths[i];

				// Distances are squared; with twist steering the twist is subtracted from the
				// first candidate's and added to the others', so a positive twist favours the
				// first.
				float dist = Vector3.SqrMagnitude(pathInList.GetJoinMarker(m_useVerticalBranch) - userPos);
				
				if (m_useTwistToTurn == true)
				{
					if (i == 0)
					{
						dist -= m_twist;
					}
					else
					{
						dist += m_twist;
					}
				}
				
				if (dist < closestPathPos)
				{
					closestPath = pathInList;
					closestPathPos = dist;
				}
			}

			return closestPath;
		}
		
		/// <summary>
		/// Places and orients the player at pathT and switches to the path without finishing the
		/// old one.
		/// </summary>
		public void TeleportToPath(Path path, float pathT)
		{
			m_transform.position = path.GetPoint(pathT);
			m_transform.forward = path.GetForward(pathT);
			MoveToPath(path, false);
		}
		
		/// <summary>
		/// Same as the overload above, starting at the beginning of the path.
		/// </summary>
		public void TeleportToPath(Path path)
		{
			m_transform.position = path.GetPoint(0f);
			m_transform.forward = path.GetForward(0f);
			MoveToPath(path, false);
		}
		
		/// <summary>
		/// Reports reaching the end of the old path when it was completed; the record manager may
		/// answer that the game is complete, which blocks the switch. A switch remembers the
		/// previous path, resets path time and, without a landscape or record manager, repopulates
		/// gameplay objects for the new path only.
		/// </summary>
		private void MoveToPath(Path newPath, bool finishedPreviousPath)
		{
			bool startedGameComplete = false;
			
			if (m_path != null)
			{
				if (finishedPreviousPath)
				{
					m_path.PlayerReachedEnd(m_exerciseModeData.m_gameType == ExerciseManager.GameType.Jumping);
					
					if (m_recordManager != null)
					{
						startedGameComplete = m_recordManager.PlayerReachedEnd(m_path);
					}
				}
			}
			
			if (newPath != null && newPath != m_path && startedGameComplete == false)
			{
				m_lastPath = m_path;
				m_path = newPath;
				m_path.PlayerReachedStart();
				
				if (m_recordManager != null)
				{
					m_recordManager.PlayerReachedStart(m_path);
				}
				
				m_timeOnCurrentPathSeconds = 0.0f;

				if (m_infiniteLandscapeManager == null && m_recordManager == null && m_gameplayManager != null)
				{
					m_gameplayManager.ClearAllPaths();
					m_gameplayManager.PopulatePath(m_path, 0);
				}
			}
		}
		
		/// <summary>
		/// Any positive distance counts as on the path; colour scaling is off.
		/// </summary>
		public void SetTwistEffects(float distance)
		{
			if (m_effects != null)
			{
				bool onPath = distance > 0.0f;
				m_effects.SetOnPath(onPath, distance, false, distance);
			}
		}

		/// <summary>
		/// The inverse of IsInCutscene: false during any cutscene or while waiting for the intro.
		/// </summary>
		public bool IsGameplayActive()
		{
			bool waitingOnIntro = m_cutsceneMode != CutsceneMode.None || m_waitingForIntro == true;

			if (waitingOnIntro)
			{
				return false;
			}

			return true;
		}
	}
}
