/*
 * Drives a rotating village menu in Unity. Horizontal drags spin a pivot transform about Y, and on
 * release the pivot snaps to the centre of the village group whose house lies nearest the view. A
 * reference count of deactivations gates everything. While it is above zero, Update does nothing,
 * the simulation is paused, music may stop and camera effects fade in. Start must run before
 * Update, because it caches the houses, the per-group transform table and the camera's reference
 * angle. Update then steps the tutorial and range-of-motion reminder timers, drains queued house
 * unlocks one per frame, rotates and snaps the wheel, retargets the camera for house heights and
 * plays idle robot animations.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/UI/Frontend/Exercises/VillageRotationSystem")]
	public class VillageRotationSystem : MonoBehaviour
	{
		/// <summary>
		/// Converts a drag delta in pixels to degrees of yaw per frame. For example, a 10-pixel
		/// drag at 0.15 turns the wheel 1.5 degrees.
		/// </summary>
		public float m_dragScale = 0.15f;
		/// <summary>
		/// Fraction of the current drag speed removed each frame while a finger stays down. At 0.2,
		/// 80% of the speed is left after each frame.
		/// </summary>
		public float m_dragSpeedLerp = 0.2f;
		public Transform m_dragRotateTransform;
		/// <summary>
		/// In degrees per second. The minimum is the average speed a flick must exceed to keep
		/// spinning forward instead of snapping back. The maximum caps snap speed and is the
		/// threshold above which the average speed decays.
		/// </summary>
		public float m_dragMinSpeed = 20.0f, m_dragMaxSpeed = 120.0f;
		public AudioEmitter m_dragSound;
		/// <summary>
		/// Seconds the wheel must spend snapping, untouched, before the stop-rotating actions run
		/// and the idle state returns.
		/// </summary>
		public float m_disablePanelDelay = 0.3f;
		
		public GameObject m_startRotatingActionList, m_stopRotatingActionList, m_startActionList;
		public GameObject m_deactivateUIActionList, m_activateUIActionList;
		public Camera m_displayCamera;
		public GameObject m_showPlayListCompletedActionList, m_showResultsActionList, m_showPersonalPlannerActionList, m_showPersonalPlannerResultsActionList;
		public GameObject m_showStoryActionList;
		public GameObject[] m_showTutorialActionLists, m_hideTutorialActionLists;
		public GameObject m_onClickHouseActionList, m_onClickHouseTutorialActionList;
		public GameObject m_onClickLockedHouseActionList, m_onClickLockedAsGuestHouseActionList;
		public GameObject m_unlockHouseActionList;
		/// <summary>
		/// Seconds for the camera effect intensity fade. It is forced to zero before Start has
		/// finished.
		/// </summary>
		public float m_displayEffectEnableDuration = 0.3f;
		public iTween.EaseType m_displayEffectEnableEaseType = iTween.EaseType.linear;
		public MusicManager m_musicManager;
		public GameObject m_romReminderActionList;

		public string m_ambientLoopSoundName = string.Empty;

		/// <summary>
		/// Ignored while deactivated or while rotation is forcibly disabled. The sign flip makes a
		/// drag to the right turn the wheel with negative yaw. Only the first drag of a rotation
		/// runs the start-rotating list.
		/// </summary>
		protected void OnDrag(Vector2 delta)
		{
			if (m_deactivateRefCount > 0 || m_forceDisableRotation)
				return;
	
			m_currentDragSpeed = -delta.x * m_dragScale;
			if (!m_rotating)
			{
				RunRotationActions(true);
				m_rotating = true;
				// Seeds the average in degrees per second. For example, -1.5 degrees over a 1/60 s
				// frame gives -90 deg/s, which the release logic in Update later reads.
				m_averageDragSpeed = m_currentDragSpeed / Time.deltaTime;
			}
			m_timeSinceRotation = 0.0f;
		}

		public Animator m_robotAnimator;
		/// <summary>
		/// Chance in percent, compared against Random.Range(0, 100), which yields 0 to 99. A value
		/// of 30 therefore plays on 30 of 100 rolls.
		/// </summary>
		public int m_robotAnimationProbability = 30;
		public float m_robotAnimationDelayMin = 1.0f, m_robotAnimationDelayMax = 5.0f;
		[FixedSizeArray(5)]
		public int[] m_robotAnimationCount = { 1, 1, 1, 2, 3};

		/// <summary>
		/// Leaves activation state alone and only blocks dragging. Update also treats touches as
		/// absent while this is set, so the wheel keeps snapping to the nearest group.
		/// </summary>
		public void ForceDisableRotationOnly(bool disable)
		{
			m_forceDisableRotation = disable;
		}
	
		/// <summary>
		/// Activation decrements the count, and only reaching exactly zero restores UI, music,
		/// testing and the simulation. Deactivation resets the count to 1, so nested deactivations
		/// are not counted. A second activation drives the count below zero, which IsActive and
		/// Update still treat as active.
		/// </summary>
		public void SetActivationState(bool active, bool keepHouseMusic)
		{
			if (active)
			{
				--m_deactivateRefCount;
				if (m_deactivateRefCount == 0)
				{
					RunActivateActions(true);
					Global.Pause(false, true);	// Fully unpause simulation
					
					if (AchievementManager.Instance != null)
					{
						AchievementManager.Instance.AllowTesting = true;
					}
					
					if (StretchManager.Instance != null)
					{
						StretchManager.Instance.AllowTesting = true;
					}
					
					StartMusic();
				}
			}
			else
			{
				// Because the count is set rather than incremented, the following block runs on
				// every deactivation call.
				m_deactivateRefCount = 1;
				if (m_deactivateRefCount == 1)
				{
					RunActivateActions(false);
					// Pauses only when not already paused, so an existing pause keeps its own
					// settings.
					if (!Global.IsPaused())
						Global.Pause(true, false);
					
					if (AchievementManager.Instance != null)
					{
						AchievementManager.Instance.AllowTesting = false;
					}
					
					if (StretchManager.Instance != null)
					{
						StretchManager.Instance.AllowTesting = false;
					}
					
				    // Stored so that Start, if it runs while deactivated, still starts music when
				    // the caller asked to keep it.
				    m_keepHouseMusic = keepHouseMusic;
                    if (!keepHouseMusic)
					   StopMusic();
				}
			}
		}
		
		protected virtual void Awake()
		{
			m_instance = this;
			Global.ms_enteredFrontend = true;

			// Registers this component with UICamera's generic handlers so it receives UI input
			// such as the drags handled in OnDrag. OnDestroy removes it again.
			UICamera.AddGenericEventHandler(this);
		}

		bool m_shuttingDown = false;

		protected virtual void OnApplicationQuit()
		{
			m_shuttingDown = true;
		}
		
		protected virtual void OnDestroy()
		{
			// Being destroyed while deactivated would leave the simulation paused. The unpause is
			// skipped during application quit, which is flagged by OnApplicationQuit.
			if (m_deactivateRefCount > 0 && !m_shuttingDown)
				Global.Pause(false, true);

			if (AchievementManager.Instance != null)
			{
				AchievementManager.Instance.AllowTesting = false;
			}
			
			if (StretchManager.Instance != null)
			{
				StretchManager.Instance.AllowTesting = false;
			}

			// Remove UICamera event handling
			UICamera.RemoveGenericEventHandler(this);
		}

		private bool m_started = false;
		private bool m_keepHouseMusic;
		/// <summary>
		/// Remains null when no ambient loop is playing. StartMusic tests this to avoid starting a
		/// second loop.
		/// </summary>
		private PoolableReference<AudioObject> m_loopingAmbientAudioObject = null;

		float m_tutorialDelaySeconds = 0.0f;

		float m_currentHouseHeightCameraLerp = 0.0f;
		bool m_houseHadUpdatedTrueState = false;

		/// <summary>
		/// Handles returned by ActionListManager.Execute, kept so each list can be cancelled before
		/// it is rerun. Zero stands for no running list.
		/// </summary>
		ulong m_executingRotationActions = 0;
		ulong m_executingActivateActions = 0;
		ulong m_executingOnClickActionList = 0;
		ulong m_executingUnlockActionList = 0;
		ulong m_executingTutorialActions = 0;

		bool m_robotAnimationPlaying = false;
		float m_robotAnimationDelaySeconds = 0.0f;
		
		/// <summary>
		/// Runs after SetActivationState may already have deactivated the menu, so testing and
		/// music are enabled only when the count is at or below zero.
		/// </summary>
		protected virtual void Start()
		{
			// Search all houses
			m_houses = HelperFunctions.FindAllComponentsOfType<VillageHouse>(true);
			m_houseTransforms = new Transform[m_houses.Length];
			for (int i = 0, n = m_houses.Length; i < n; ++i)
			{
				m_houseTransforms[i] = m_houses[i].transform;
				// The table is indexed by the integer value of the exercise group. If two houses
				// share a group, the later one found overwrites the earlier.
				m_groupToTransformLUT[(int) m_houses[i].m_exerciseGroup] = m_houseTransforms[i];
			}

			if (AchievementManager.Instance != null && m_deactivateRefCount <= 0)
			{
				AchievementManager.Instance.AllowTesting = true;
			}
		
			if (StretchManager.Instance != null && m_deactivateRefCount <= 0)
			{
				StretchManager.Instance.AllowTesting = true;
			}
			
			CheckRangeOfMotionReminder();
			
			// Start the music.
			if (m_deactivateRefCount <= 0 || m_keepHouseMusic)
			{
				// Music also starts while deactivated when the deactivating caller asked to keep
				// house music.
				StartMusic();
			}

			// Start main panels
			ActionListManager.Execute(m_startActionList);

			// Handle story
			SaveProfile savegame = SaveGameManager.Instance.ActiveSaveProfile;
			// The story is shown once per profile and saved immediately. Later visits instead arm
			// a 0.5 s tutorial delay, which Update counts down only while active.
			if (!savegame.m_settings.m_shownStory)
			{
				savegame.m_settings.m_shownStory = true;
				SaveGameManager.Instance.CommitSaveGame();
				ActionListManager.Execute(m_showStoryActionList);
			}
			else
			{
				// Show tutorial after a short delay
				m_tutorialDelaySeconds = 0.5f;
			}

			// Show playlist completion
			if (Global.ms_showResultsScreen)
			{
				// At most one post-session screen is shown. The order is results, then
				// personal-planner results, then playlist completion. Each flag is cleared so the
				// screen is not shown again.
				Global.ms_showResultsScreen = false;
				ActionListManager.Execute(m_showResultsActionList);
			}
			else if (Global.ms_showPersonalPlannerResultsScreen)
			{
				Global.ms_showPersonalPlannerResultsScreen = false;
				ActionListManager.Execute(m_showPersonalPlannerResultsActionList);
			}
			else if (Global.ms_doingPlayList)
			{
				Global.ms_doingPlayList = false;
				ActionListManager.Execute(m_showPlayListCompletedActionList);
			}
			else
			{
				ExerciseManager.Instance.PlayListClear();

				if(Global.m_playingFromPersonalPlanner)
				{
					ActionListManager.Execute(m_showPersonalPlannerActionList);
					Global.m_playingFromPersonalPlanner = false;
				}
			}

			// Get default angle (angle between camera and dragRotate)
			Camera centerCamera = m_dragRotateTransform.GetComponentInChildren<Camera>();
			Vector3 diffVect = m_dragRotateTransform.position - centerCamera.transform.position;			
			// Bearing in radians, in the XZ plane, from the camera to the pivot. House bearings
			// are compared against it to turn positions into pivot yaw.
			m_defaultAngleATan = Mathf.Atan2(diffVect.z, diffVect.x);

			// Pan the house to the last selected group
			// We need to change the selected Exercise Group on the designer side to show the correct group on first start
			if(savegame.m_settings.m_nextVillageTutorialIndex < m_showTutorialActionLists.Length - 1)
			{
				// Until the player is on the last tutorial, the wheel always opens on the Flexion
				// group.
				ExerciseManager.Instance.CurrentVillageGroup	= ExerciseManager.VillageExerciseGroup.Flexion;
				ExerciseManager.Instance.CurrentExerciseGroup 	= ExerciseManager.ExerciseGroup.FlexionLateral;
				ExerciseManager.Instance.CurrentExerciseMode 	= ExerciseManager.ExerciseMode.FlexionLateralPrecision1;
			}
			
			// Sets the pivot's yaw directly, without easing, and snaps the camera to the current
			// house heights before the first frame.
			float angleToPointCameraToCentreOfGroup = GetAngleToCentreOfCurrentVillageGroup();
			m_dragRotateTransform.rotation = Quaternion.Euler(new Vector3 (m_dragRotateTransform.eulerAngles.x, angleToPointCameraToCentreOfGroup, m_dragRotateTransform.eulerAngles.z));
			UpdateCameraForHouseHeights(true);
            
			// Remember that we've completed start
			m_started = true;
		}

		/// <summary>
		/// Schedules a reminder 3 s after entry, counted in Update, when no range-of-motion
		/// measurement or reminder exists within the last month. It also schedules one after two
		/// hours of completed training since the later of those two. Trial users are never
		/// reminded.
		/// </summary>
		private void CheckRangeOfMotionReminder()
		{
			if (SaveGameManager.Instance.ActiveSaveProfileIsTrialUser) return;
			
			// With an empty history this stays at MinValue, which is older than a month, so the
			// reminder fires.
			System.DateTime mostRecentRomMeasurement = System.DateTime.MinValue;
			SaveProfile profile = SaveGameManager.Instance.ActiveSaveProfile;
			foreach(SaveProfileROMHistoryInfo rom in profile.m_romInfo.m_romHistory)
			{
				if(rom.m_timeStamp > mostRecentRomMeasurement)
				{
					mostRecentRomMeasurement = rom.m_timeStamp;
				} 
			}
			
			// If we've reminded them since the last measurement then update mostRecentRomMeasurement
			if(!profile.m_romInfo.m_lastRemindDate.Equals(System.DateTime.MinValue) && profile.m_romInfo.m_lastRemindDate > mostRecentRomMeasurement)
			{
				// A reminder counts like a measurement, so the next reminder waits another month
				// or another two hours of training.
				mostRecentRomMeasurement = profile.m_romInfo.m_lastRemindDate;
			} 
			
			// Have we done a measurement recently (within last 1 month)
			DateTime lastMeasurementRequired = System.DateTime.Now.AddMonths(-1);
			// For example, with a last measurement 40 days ago, the check fails and the reminder
			// is scheduled without summing training.
			if(mostRecentRomMeasurement < lastMeasurementRequired)
			{
				// No - show reminder
				m_timeTillROMReminderSeconds = 3.0f;
				return;
			}
			
			int totalTrainingTimeInSeconds = 0;
			foreach(SaveSession session in profile.m_sessions)
			{
				foreach(SaveSessionGame game in session.m_sessionGames)
				{
					// Only completed games played after the reference time count, summed by their
					// selected length. For example, four 1800 s games reach the 7200 s threshold.
					if(!game.IsCountedAsCompleted())
						continue;
					
					if(game.m_whenCompleted < mostRecentRomMeasurement)
						continue;
					
					totalTrainingTimeInSeconds += Mathf.RoundToInt(game.m_selectedLengthSeconds);
				}
			}
			
			
			// Remind after two hours of training since then
			if(totalTrainingTimeInSeconds >= (2*60*60))
			{
				// Set only when accumulated training reaches two hours.
				m_timeTillROMReminderSeconds = 3.0f;
				return;
			}
		}
		
		/// <summary>
		/// Fades to the current village group's music each call. The ambient loop starts only if a
		/// name is configured and none is already held.
		/// </summary>
		private void StartMusic()
		{
			if (m_musicManager != null)
			{
				m_musicManager.FadeToMusic(ExerciseManager.Instance.CurrentVillageGroupData().m_music, 0.5f);
			}
			
			if (!string.IsNullOrEmpty(m_ambientLoopSoundName) && m_loopingAmbientAudioObject == null)
			{
				m_loopingAmbientAudioObject = new PoolableReference<AudioObject>(AudioController.Play(m_ambientLoopSoundName));
				
				// If Play yields no object, the reference is dropped so a later call can retry.
				if (m_loopingAmbientAudioObject.Get() == null)
				{
					m_loopingAmbientAudioObject = null;
				}
			}
		}
		
		private void StopMusic()
		{
			if (m_musicManager != null)
			{
				m_musicManager.StopMusic(0.5f);
			}
			
			// Clears the reference even when the pooled object is gone, so StartMusic can start a
			// fresh loop.
			if (m_loopingAmbientAudioObject != null && m_loopingAmbientAudioObject.Get() != null)
				m_loopingAmbientAudioObject.Get().Stop();
			m_loopingAmbientAudioObject = null;
		}

		/// <summary>
		/// Signed difference from angle2 to angle1, in degrees, wrapped once into [-180, 180]. For
		/// example, 350 and 10 give -20. Inputs must differ by less than 540 degrees for a single
		/// wrap to suffice.
		/// </summary>
		private float ShortestAngle(float angle1, float angle2)
		{
			float diff = angle1 - angle2;
			if (diff < -180.0f) {
				return diff + 360.0f;
			} else if (diff > 180.0f) {
				return diff - 360.0f;
			} else {
				return diff;
			}
		}
		
		/// <summary>
		/// Returns the pivot yaw, in degrees, that centres the current village group. It averages
		/// the positions of that group's houses, skipping groups without a house. With no houses
		/// found, the average stays at the origin. The result can lie anywhere in [-360, 360], so
		/// callers compare it with ShortestAngle.
		/// </summary>
		private float GetAngleToCentreOfCurrentVillageGroup()
		{
			int noofGroups = ExerciseManager.Instance.GetNoofExerciseGroupsInCurrentVillageGroup();
			Vector3 avgHousePos = new Vector3(0, 0, 0);
			int c = 0;
			for (int i = 0; i < noofGroups; ++i) {
				ExerciseManager.ExerciseGroup group = ExerciseManager.Instance.GetExerciseGroupFromIndexInCurrentVillageGroup(i);
				Transform groupTransform = m_groupToTransformLUT[(int) group];
				if (groupTransform != null) {
					avgHousePos += groupTransform.position;
					c++;
				}
			}
			// A single house needs no division, since its sum is already its position.
			if (c > 1)
			{
				avgHousePos /= (float)c;	
			}
			
			Vector3 diffVect = avgHousePos - m_dragRotateTransform.position;		
			float groupAngle = Mathf.Atan2(diffVect.z, diffVect.x);		

			// The bearings are subtracted in this order because Atan2(z, x) grows from +X toward
			// +Z, while a positive Unity yaw turns +Z toward +X.
			float theAngle = (m_defaultAngleATan-groupAngle)*Mathf.Rad2Deg;
			return theAngle;
		}

		/// <summary>
		/// Picks the house whose yaw is closest to the pivot's current yaw and makes its village
		/// group current, as a side effect on ExerciseManager. Update calls this on every untouched
		/// frame. It returns that group's centre yaw as the snap target.
		/// </summary>
		private float SetCurrentVillageGroupFromViewAngle()
		{
			// Get current angle
			float dragRotateAngle = m_dragRotateTransform.eulerAngles.y;
			ExerciseManager.ExerciseGroup curExerciseGroup = ExerciseManager.ExerciseGroup.FlexionCombined;
			float smallestDiffAngle = float.MaxValue;	// degs
			
			// Find the closest Exercise group
			for (int i = 0, n = m_houses.Length; i < n; ++i)
			{
				Vector3 diffVect = m_houseTransforms[i].position - m_dragRotateTransform.position;		
				float houseAngle = Mathf.Atan2(diffVect.z, diffVect.x);		
				float theAngle = (m_defaultAngleATan-houseAngle)*Mathf.Rad2Deg;
				// Absolute wrapped difference, so houses on either side of the view compete
				// fairly.
				float diffAngle = Mathf.Abs(ShortestAngle(theAngle, dragRotateAngle));
				if (diffAngle < smallestDiffAngle)
				{
					smallestDiffAngle = diffAngle;
					curExerciseGroup = m_houses[i].m_exerciseGroup;
				}
			}
			ExerciseManager.Instance.CurrentVillageGroup = ExerciseManager.Instance.GetVillageGroupFromExerciseGroup(curExerciseGroup);
			return GetAngleToCentreOfCurrentVillageGroup();
		}

		/// <summary>
		/// Cancels any running start or stop list first, so start and stop lists never overlap.
		/// </summary>
		private void RunRotationActions(bool startRotating)
		{
			ActionListManager.Cancel(m_executingRotationActions);
			m_executingRotationActions = ActionListManager.Execute(startRotating ? m_startRotatingActionList : m_stopRotatingActionList);
		}

		/// <summary>
		/// Also clears the rotation handle, so a pending stop list cannot run after activation
		/// changes.
		/// </summary>
		private void RunActivateActions(bool activate)
		{
			// Cancel previous actions that are pausing
			ActionListManager.Cancel(m_executingRotationActions);
			m_executingRotationActions = 0;
			
			// Cancel previous actions that are executing
			ActionListManager.Cancel(m_executingActivateActions);
			// Before Start completes, the list runs in instant mode so the first frame already
			// shows the final UI.
			m_executingActivateActions = ActionListManager.Execute(activate ? m_activateUIActionList : m_deactivateUIActionList, instantMode: !m_started);

			// Achievement popups stay hidden for as long as the menu is deactivated.
			if (AchievementManager.Instance != null)
				AchievementManager.Instance.TemporarilyHidePopups = !activate;
			
	        if (m_displayCamera != null)
	        {	// Enable/Disable effects
	
	            if (!activate)
	            {
	                EffectBase[] effects = m_displayCamera.GetComponents<EffectBase>();
	                foreach (var effect in effects)
	                {
	                    // Make sure the effect always activates as this function get called from Start in the same frame
	                    // Setting to 0 will cause the effect to not be visible in this frame
	                    effect.EnableEffect(true);
	                    effect.SetEffectIntensity(0);
	                    
	                    // Kill other active iTweens
	                    iTween.StopByTag(effect.gameObject, "effect_intensity", includeChildren: false, includeRecursive: false);
	                    
	                    // Ramps intensity 0 to 1 on unscaled time, so Time.timeScale cannot slow
	                    // or stop it. The shared tag lets the next call's StopByTag kill this ramp
	                    // before starting the reverse one.
	                    iTween.ValueTo(
	                        effect.gameObject,
	                        new iTween.ArgumentData {
	                            { "from", 0f },
	                            { "to", 1f },
	                            { "duration", !m_started ? 0f : m_displayEffectEnableDuration },
	                            { "easetype", m_displayEffectEnableEaseType },
	                            { "ignoretimescale", true },
	                            { "tags", new List<string> { "effect_intensity" } },
	                            { "onupdate", (System.Action<float>)((float newVal) => {
	                                effect.SetEffectIntensity(newVal);
	                            })}
	                        });
	                }
	            }
	            else
	            {
	                EffectBase[] effects = m_displayCamera.GetComponents<EffectBase>();
	                foreach (var effect in effects)
	                {
	                    // Kill other active iTweens
	                    iTween.StopByTag(effect.gameObject, "effect_intensity", includeChildren: false, includeRecursive: false);
	
	                    // The reverse ramp sets intensity recursively and disables the effect only
	                    // on completion, so the effect stays visible while it fades out.
	                    iTween.ValueTo(
	                        effect.gameObject,
	                        new iTween.ArgumentData {
	                            { "from", 1f },
	                            { "to", 0f },
	                            { "duration", !m_started ? 0f : m_displayEffectEnableDuration },
	                            { "easetype", m_displayEffectEnableEaseType },
	                            { "ignoretimescale", true },
	                            { "tags", new List<string> { "effect_intensity" } },
	                            { "onupdate", (System.Action<float>)((float newVal) => {
	                                effect.SetEffectIntensityRecursive(newVal);
	                            })},
	                            { "oncomplete", (System.Action)(() => {
	                                effect.EnableEffect(false);
	                            })}
	                        });
	                }
	            }
	        }
		}

		/// <summary>
		/// Exercise groups waiting to unlock. Update performs one per frame, in order.
		/// </summary>
		private List<ExerciseManager.ExerciseGroup> m_queuedUnlocks = new List<ExerciseManager.ExerciseGroup>();
		/// <summary>
		/// Cleared after an instant unlock. Update sets it again only on a frame that finds the
		/// queue empty, so a second unlock in the same frame is queued.
		/// </summary>
		private bool m_instantUnlockAllowed = true;

		public bool IsActive()
		{
			return (m_deactivateRefCount <= 0);
		}

		/// <summary>
		/// Sets the current exercise group before running the unlock list. Any unlock list still
		/// running is cancelled first.
		/// </summary>
		private void PerformHouseUnlock(ExerciseManager.ExerciseGroup exerciseGroup)
		{
			ExerciseManager.Instance.CurrentExerciseGroup = exerciseGroup;

			// Unlock house animation and notification UI
			ActionListManager.Cancel(m_executingUnlockActionList);
			m_executingUnlockActionList = ActionListManager.Execute(m_unlockHouseActionList);
		}

		float m_timeSinceRotation;
		private float m_averageDragSpeed, m_currentDragSpeed;
		bool m_rotating;

		private float m_timeTillROMReminderSeconds;

		/// <summary>
		/// Widens the camera as the tallest house grows. The lerp factor is (maxHeight - 1) / 4, so
		/// height 1 gives 0 and height 5 gives 1. Height 3 gives 0.5, which instantly sets a 30
		/// degree FOV and a 2.5 degree pitch.
		/// </summary>
		private void UpdateCameraForHouseHeights(bool instant)
		{
			// Can be null if Update is called before Start
			if (m_displayCamera == null) 
				return;
			
			// Find max house height
			SaveProfile profile = SaveGameManager.Instance.ActiveSaveProfile;
			// Starts at 1, so with no houses or all heights below 1 the factor stays at 0.
			int maxHouseHeight = 1;
			for (int i = 0, n = m_houses.Length; i < n; ++i)
			{
				int houseHeight = profile.m_exercises.GetHouseHeight(m_houses[i].m_exerciseGroup);
				maxHouseHeight = Mathf.Max(maxHouseHeight, houseHeight);
			}

			// Change camera fov
			if (maxHouseHeight != m_lastMaximumHouseHeight)
			{
				// Heights above 5 push the factor past 1, and Mathf.Lerp clamps the result at its
				// upper value.
				float cameraLerp = (maxHouseHeight - 1) / 4.0f;
				if (instant)
				{
					m_currentHouseHeightCameraLerp = cameraLerp;
					float fov = Mathf.Lerp(26.0f, 34.0f, m_currentHouseHeightCameraLerp);
					float camGraceAngleX = Mathf.Lerp(4.0f, 1.0f, m_currentHouseHeightCameraLerp);
					m_displayCamera.fieldOfView = fov;
					Vector3 camGraceAngles = m_displayCamera.transform.localEulerAngles;
					camGraceAngles.x = camGraceAngleX;
					m_displayCamera.transform.localEulerAngles = camGraceAngles;
				}
				else
				{
					// The animated path uses wider ranges than the instant one: FOV 26 to 36,
					// pitch 4 to 0. Its duration is 0.5 s per height step, so going from height 2
					// to 4 takes 1 s.
					iTween.ValueTo(gameObject, new iTween.ArgumentData {
						{ "from", m_currentHouseHeightCameraLerp },
						{ "to", cameraLerp },
						{ "duration", Mathf.Abs(maxHouseHeight - m_lastMaximumHouseHeight) * 0.5f },
						{ "easetype", iTween.EaseType.linear },
						{ "ignoretimescale", false },
						{ "tags", new List<string> { "househeight_camera_lerp" } },
						{ "onupdate", (System.Action<float>)((float newVal) => {
							m_currentHouseHeightCameraLerp = newVal;
							float fov = Mathf.Lerp(26.0f, 36.0f, m_currentHouseHeightCameraLerp);
							float camGraceAngleX = Mathf.Lerp(4.0f, 0.0f, m_currentHouseHeightCameraLerp);
							m_displayCamera.fieldOfView = fov;
							Vector3 camGraceAngles = m_displayCamera.transform.localEulerAngles;
							camGraceAngles.x = camGraceAngleX;
							m_displayCamera.transform.localEulerAngles = camGraceAngles;
						})}
					});
				}

				m_lastMaximumHouseHeight = maxHouseHeight;
			}
		}
		
		/// <summary>
		/// Nothing here runs while deactivated, including the tutorial and reminder timers.
		/// </summary>
		protected virtual void Update()
		{
			if (m_deactivateRefCount > 0)
				return;
		
			// The timer is armed in Start when the story was already seen. ShowTutorial only
			// raises a flag, which is handled further down.
			if (m_tutorialDelaySeconds > 0.0f)
			{
				m_tutorialDelaySeconds -= Time.deltaTime;
				if (m_tutorialDelaySeconds <= 0.0f)
				{
					ShowTutorial();
				}
			}
			
			if(m_timeTillROMReminderSeconds > 0.0f)
			{
				m_timeTillROMReminderSeconds -= Time.deltaTime;
				if(m_timeTillROMReminderSeconds <= 0.0f)
				{
					// The reminder date is saved before the list runs, so a restart during the
					// reminder does not repeat it.
					SaveGameManager.Instance.ActiveSaveProfile.m_romInfo.m_lastRemindDate = System.DateTime.Now;
					SaveGameManager.Instance.CommitSaveGame();
					ActionListManager.Execute(m_romReminderActionList);
				}
			}
			
			// Any drag or touch anywhere on the UI counts and resets the rotation idle timer.
			bool hasTouch = (UICamera.dragCount != 0 || UICamera.touchCount != 0) && !m_forceDisableRotation;
			if (hasTouch)
			{
				m_timeSinceRotation = 0.0f;
			}

			// Unlock queued up 'unlocks'
			if (m_queuedUnlocks.Count > 0)
			{
				// Returns early, so the wheel neither rotates nor snaps on a frame that performs a
				// queued unlock.
				PerformHouseUnlock(m_queuedUnlocks[0]);
				m_queuedUnlocks.RemoveAt(0);
				return;
			}
			// Reached only with an empty queue, which re-enables an instant unlock for the next
			// UnlockHouse call.
			m_instantUnlockAllowed = true;

			// Rotate based on mouse swipe
			m_dragRotateTransform.Rotate(new Vector3(0, m_currentDragSpeed, 0));
			if (m_dragSound != null)
			{
				// The same value drives both pitch and volume. For example, a speed of 2 degrees
				// per frame gives 0.2.
				float pitch = Mathf.Abs(m_currentDragSpeed) * 0.1f;
				AudioCurveBasedPitch acbp = m_dragSound.GetComponent<AudioCurveBasedPitch>();
				if (acbp != null)
				{
					acbp.SetPitchParameter(pitch);
				}
				AudioCurveBasedVolume acbv = m_dragSound.GetComponent<AudioCurveBasedVolume>();
				if (acbv != null)
				{
					acbv.SetVolumeParameter(pitch);
				}
			}

			// Spin the wheel - but snap to the nearest group once released.
			float deltaTime = Time.deltaTime;
			bool snapToGroup = false;
			if (!hasTouch)
			{
				// Per-frame limits. For example, 120 deg/s at 1/60 s allows 2 degrees per frame.
				float maxAllowedDragSpeed = m_dragMaxSpeed * deltaTime;
				float averageAllowedDragSpeed = m_averageDragSpeed * deltaTime;
				float angleToNearestGroup = SetCurrentVillageGroupFromViewAngle();
				float angleToSnap = ShortestAngle(angleToNearestGroup, m_dragRotateTransform.eulerAngles.y);
				// The step toward the snap target is clamped to the maximum speed. A faster
				// average flick in one direction widens that side of the range, so a strong flick
				// keeps its momentum.
				m_currentDragSpeed = Mathf.Clamp(angleToSnap, Mathf.Min(-maxAllowedDragSpeed, averageAllowedDragSpeed), Mathf.Max(maxAllowedDragSpeed, averageAllowedDragSpeed));
				if (Mathf.Abs(m_averageDragSpeed) > m_dragMaxSpeed)
				{
					// A fast average halves per second until it falls back to the maximum drag
					// speed.
					m_averageDragSpeed *= Mathf.Pow(0.5f, deltaTime);
				}
				snapToGroup = true;
				// If the average still runs forward but the snap would go backward, the wheel
				// keeps turning forward at full speed. Because the nearest group is recomputed
				// each frame, the target eventually moves ahead and normal snapping resumes. The
				// idle timer also pauses meanwhile.
				if (m_averageDragSpeed > m_dragMinSpeed && m_currentDragSpeed < -deltaTime)
				{
					// The user went one way, then released, snapping BACK in the opposite direction to the new village - use max drag speed.
					snapToGroup = false;
					m_currentDragSpeed = maxAllowedDragSpeed;
				}
				else if (m_averageDragSpeed < -m_dragMinSpeed && m_currentDragSpeed > deltaTime)
				{
					// The user went one way, then released, snapping BACK in the opposite direction to the new village - use max drag speed.
					snapToGroup = false;
					m_currentDragSpeed = -maxAllowedDragSpeed;
				}
			}
			else
			{
				// Smooths the average per-second speed toward this frame's speed, which lets the
				// release logic read the flick direction.
				m_averageDragSpeed = Mathf.Lerp(m_averageDragSpeed, m_currentDragSpeed / deltaTime, 0.1f);
				// Decays the speed every frame, so holding a finger still stops the wheel even
				// without new drag events.
				m_currentDragSpeed = Mathf.Lerp(m_currentDragSpeed, 0, m_dragSpeedLerp);
			}

			if (m_rotating)
			{
				if (snapToGroup)
				{
					m_timeSinceRotation += deltaTime;
					// Idle timer runs only while snapping, so the stop list waits for the wheel to
					// settle.
					if (m_timeSinceRotation >= m_disablePanelDelay)
					{
						// Go back to idle state
						if (m_deactivateRefCount <= 0)
						{
							RunRotationActions(false);
						}
						m_rotating = false;
						
						// Arms one robot animation roll per stop, after a random delay.
						m_robotAnimationDelaySeconds = UnityEngine.Random.Range(m_robotAnimationDelayMin, m_robotAnimationDelayMax);
						
						StartMusic();
					}
				}
			}

			if (m_enableTutorial)
			{
				SaveProfile profile = SaveGameManager.Instance.ActiveSaveProfile;
				// Indexes past the configured lists mean all tutorials are done, and the request
				// is dropped.
				if (profile.m_settings.m_nextVillageTutorialIndex < m_showTutorialActionLists.Length)
				{
					m_enabledTutorialIndex = profile.m_settings.m_nextVillageTutorialIndex;
					DebugHelpers.Log("Showing village tutorial {0}", m_enabledTutorialIndex);
					GameObject tutorialActionList = m_showTutorialActionLists[m_enabledTutorialIndex];
					m_executingTutorialActions = ActionListManager.Execute(tutorialActionList);
				}
				m_enableTutorial = false;
			}

			// Stays set once a house reports its true state. UpdateCameraForHouseHeights itself
			// does nothing unless the maximum height changed.
			if (m_houseHadUpdatedTrueState)
			{
				UpdateCameraForHouseHeights(false);
			}

			UpdateRobotAnimations();
		}

		bool m_enableTutorial;
		int m_enabledTutorialIndex = -1;
		/// <summary>
		/// Ignored while a tutorial is shown. Otherwise Update shows the next saved tutorial on its
		/// next active frame.
		/// </summary>
		public void ShowTutorial()
		{
			if (m_enabledTutorialIndex >= 0)
				return;
			m_enableTutorial = true;
		}
		/// <summary>
		/// Only hides the tutorial that is currently shown. It is ignored while a show request is
		/// still pending.
		/// </summary>
		public void HideTutorial(int tutorialIndex)
		{
			if (m_enableTutorial) return;
			if (m_enabledTutorialIndex != tutorialIndex || m_enabledTutorialIndex < 0) return;

			// Advance next tutorial
			DebugHelpers.Log("Hiding village tutorial {0}", m_enabledTutorialIndex);
			// The progress is saved before the hide list runs, and ShowTutorial then queues the
			// following tutorial.
			SaveGameManager.Instance.ActiveSaveProfile.m_settings.m_nextVillageTutorialIndex++;
			SaveGameManager.Instance.CommitSaveGame();

			ActionListManager.Cancel(m_executingTutorialActions);
			m_executingTutorialActions = 0;
			ActionListManager.Execute(m_hideTutorialActionLists[m_enabledTutorialIndex]);

			m_enabledTutorialIndex = -1;
			ShowTutorial();
		}
		public void HouseUpdatedTrueState()
		{
			m_houseHadUpdatedTrueState = true;
		}
		/// <summary>
		/// Disabled groups ignore clicks. The first visit to a house, or any visit while it is at
		/// height 1, forces the tutorial list and records the house as viewed.
		/// </summary>
		public void SelectHouse(VillageHouse house, bool needTutorial)
		{
			if (ExerciseManager.Instance.ExerciseGroupData(house.m_exerciseGroup).m_disabled)
				return;
			// Play audio
			string soundAudioEvent = NGUIAudioEvent.GetSoundOfType(NGUIAudioEvent.AudioType.Select);
			if (!string.IsNullOrEmpty(soundAudioEvent))
			{
				AudioController.Play(soundAudioEvent);
			}

			// Set exercise group
			ExerciseManager.Instance.CurrentExerciseGroup = house.m_exerciseGroup;

			// Cancel previous actions that are executing
			ActionListManager.Cancel(m_executingOnClickActionList);
			
			SaveProfile profile = SaveGameManager.Instance.ActiveSaveProfile;
			if (!profile.m_exercises.GetHouseTutorialViewed(house.m_exerciseGroup) || house.HouseHeight == 1)
			{
				needTutorial = true;
				profile.m_exercises.SetHouseTutorialViewed(house.m_exerciseGroup);
				SaveGameManager.Instance.CommitSaveGame();
			}

			GameObject actionList = needTutorial ? m_onClickHouseTutorialActionList : m_onClickHouseActionList;
			if (house.IsLocked)
			{
				ExerciseManager.ExerciseGroupTableEntry exerciseGroupTableEntry = ExerciseManager.Instance.ExerciseGroupData(house.m_exerciseGroup);
				// Locked houses always use a locked list, whatever the tutorial flag says. The
				// guest variant applies only to trial users on groups marked always locked for
				// guests.
				actionList = (exerciseGroupTableEntry.m_alwaysLockedAsGuest && SaveGameManager.Instance.ActiveSaveProfileIsTrialUser) ?  m_onClickLockedAsGuestHouseActionList : m_onClickLockedHouseActionList;
			}

			m_executingOnClickActionList = ActionListManager.Execute(actionList);
		}

		/// <summary>
		/// Maps an index within the current village group to its exercise group and selects the
		/// first house with that group. Out-of-range indices are ignored.
		/// </summary>
		public void SelectHouse(int indexInGroup, bool needTutorial)
		{
			int noOfAvailableGroupsInCurrentVillageGroup = ExerciseManager.Instance.GetNoofExerciseGroupsInCurrentVillageGroup();
			if (indexInGroup < 0 || indexInGroup >= noOfAvailableGroupsInCurrentVillageGroup)
				return;
			
			ExerciseManager.ExerciseGroup actualGroup = ExerciseManager.Instance.GetExerciseGroupFromIndexInCurrentVillageGroup(indexInGroup);
			for (int i = 0, n = m_houses.Length; i < n; ++i)
			{
				VillageHouse house = m_houses[i];
				if (house.m_exerciseGroup == actualGroup)
				{
					SelectHouse(house, needTutorial);
					break;
				}
			}
		}
	
		/// <summary>
		/// When an unlock is queued, it runs in a later Update, one per frame, behind those already
		/// waiting.
		/// </summary>
		public void UnlockHouse(VillageHouse house)
		{
			// We can instantly unlock the house, if no other animation is playing/queued
			if (m_queuedUnlocks.Count == 0 && m_instantUnlockAllowed)
			{
				PerformHouseUnlock(house.m_exerciseGroup);
				m_instantUnlockAllowed = false;
			}
			else
			{
				m_queuedUnlocks.Add(house.m_exerciseGroup);
			}
		}

		/// <summary>
		/// Plays an occasional robot animation once rotation has stopped. Playback is driven
		/// through the play_frontend_animation animator flag and is tracked until the animator
		/// returns to base.idle with the flag cleared.
		/// </summary>
		private void UpdateRobotAnimations()
		{
			// So many conditions when to disable robot animations...
			if (m_robotAnimator == null)
				return;
			
			if (m_robotAnimationPlaying)
			{
				// Staying in idle with the flag still set means the transition has not happened
				// yet, so playback is not marked finished.
				if (m_robotAnimator.GetCurrentAnimatorStateInfo(0).IsName("base.idle"))
				{
					// A bit hacky, but if we did not enter the animation state within the last frame,
					// there is a chance that we're inside "base.idle": In this case we don't want to
					// stop the animation yet.
					if (!m_robotAnimator.GetBool("play_frontend_animation"))
					{
						m_robotAnimationPlaying = false;
						return;
					}
				}
				else
				{
					// When someone returns back to the "idle" state
					m_robotAnimator.SetBool("play_frontend_animation", false);
				}
			}
			else
			{
				// The countdown runs only when idle, once house heights have been applied to the
				// camera, and only when a delay was armed at the last rotation stop.
				if (!m_rotating && m_displayCamera != null && m_lastMaximumHouseHeight > 0 && m_robotAnimationDelaySeconds > 0.0f)
				{
					m_robotAnimationDelaySeconds -= Time.deltaTime;
					if (m_robotAnimationDelaySeconds <= 0.0f)
					{
						// A failed roll leaves the delay at or below zero, so no further roll
						// happens until the next rotation stops.
						if (UnityEngine.Random.Range(0, 100) < m_robotAnimationProbability)
						{
							// Make the robot face the camera, and pick the "right" animation
							m_robotAnimator.transform.eulerAngles = new Vector3(0, m_displayCamera.transform.eulerAngles.y, 0);
							m_robotAnimator.SetFloat("frontend_animation", 1);
							m_robotAnimator.SetBool("play_frontend_animation", true);
							m_robotAnimationPlaying = true;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Returns whichever instance ran Awake last.
		/// </summary>
		public static VillageRotationSystem GetInstance()
		{
			return m_instance;
		}


		#region Private data

		/// <summary>
		/// Sized by the number of defined enum values. Entries stay null for groups that have no
		/// house.
		/// </summary>
		private Transform[] m_groupToTransformLUT = new Transform[System.Enum.GetValues(typeof(ExerciseManager.ExerciseGroup)).Length];

		/// <summary>
		/// Above zero means deactivated. At or below zero means active.
		/// </summary>
		private int m_deactivateRefCount = 0;
		private static VillageRotationSystem m_instance = null;

		// Cache the houses
		private VillageHouse[] m_houses = null;
		private Transform[] m_houseTransforms = null;
		
		/// <summary>
		/// Radians, set in Start from the camera-to-pivot direction.
		/// </summary>
		private float m_defaultAngleATan = 0f;

		/// <summary>
		/// A value of -1 until the first camera update. This forces that update to apply, and robot
		/// animations stay off until it has run.
		/// </summary>
		private int m_lastMaximumHouseHeight = -1;

		bool m_forceDisableRotation = false;

		#endregion
	}
		
}
