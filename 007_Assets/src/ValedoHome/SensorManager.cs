/*
 * Central manager that exposes sensor status, calibration, range-of-motion capture and gameplay
 * metrics to the rest of the game, forwarding almost every call to a SensorManagerInterface. The
 * Awake method picks a real backend on Android and iOS and a fake one elsewhere. Screens are
 * opened and closed by broadcasting request messages, and those screens report back through
 * handler methods that update boolean flags. Each frame, Update polls the backend status and uses
 * those flags to close calibration screens, recover from lost sensors in game, and release the
 * delayed permission for the device to sleep. Game start, pause and end calls are merged into one
 * paused state sent to the backend.
 */
using System.Collections.Generic;
using System;
using Belletro.Common.KinematicMath;
using Belletro.IMUSensorAPI;
using Belletro.IMUSensorAPI.Android.SensorControl;
using Belletro.IMUSensorAPI.Infrastructure;
using Belletro.IMUSensorAPI.ValedoHome.Facade;
using UnityEngine;
using Quaternion = UnityEngine.Quaternion;


namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Singletons/SensorManager")]
	public class SensorManager : MonoBehaviour
	{
		/// <summary>
		/// States reported by the backend's GetStatus; CalibratedAndReading is the only state
		/// treated as usable sensor input by the query methods below.
		/// </summary>
		public enum Status
		{
			Disabled,
			Init,
			NotEnoughSensors,
            NotCalibrated,
            Calibrating,
            CalibrationFailed,
			CalibratedAndReading,
		};

		/// <summary>
		/// Selects which list FillDebugLabels writes into its labels.
		/// </summary>
		public enum DebugListType
		{
			Discovered,
			Connecting,
			Connected,
			Preferred,
			LastConnected,
		};

        public delegate void OnRegisteredSensorsChanged();
        public event OnRegisteredSensorsChanged RegisteredSensorsChangedEvent;
        /// <summary>
        /// Relays the backend's sensor-registration change to listeners of this component; the null
        /// check skips the call when nobody has subscribed.
        /// </summary>
        protected void DispatchRegisteredSensorsChangedEvent()
        {
            if(RegisteredSensorsChangedEvent != null)
            {
                RegisteredSensorsChangedEvent();
            }
        }

		///////////////////////////////////////////////////////////////////////////////////////
		// Public stuff
		///////////////////////////////////////////////////////////////////////////////////////
		[HideInInspector] public ExerciseManager.SensorInputAxis m_pelvisXAxis = null;
		/// <summary>
		/// The six axes built in Awake, one per body segment and anatomical plane, handed to
		/// exercise code that reads angles through GetRawAngle or GetROMAngle.
		/// </summary>
		[HideInInspector] public ExerciseManager.SensorInputAxis m_pelvisYAxis = null;
		[HideInInspector] public ExerciseManager.SensorInputAxis m_pelvisZAxis = null;
		[HideInInspector] public ExerciseManager.SensorInputAxis m_torsoXAxis = null;
        [HideInInspector] public ExerciseManager.SensorInputAxis m_torsoYAxis = null;
        [HideInInspector] public ExerciseManager.SensorInputAxis m_torsoZAxis = null;
		public bool m_fakeSensorViolations = false;
		/// <summary>
		/// When true, ROM calibration is requested with the attach-sensor pages, and the
		/// calibration screen only counts as open once AttachedSensors is called.
		/// </summary>
		private bool m_romCalibrateShowAttachSensorsPages = true;

		///////////////////////////////////////////////////////////////////////////////////////
		// Public interface
		///////////////////////////////////////////////////////////////////////////////////////

		public static SensorManager Instance
		{
			get
			{
				return ms_instance;
			}
		}
		
		/// <summary>
		/// Assigns the static instance, so if more than one component wakes, the last one to do so
		/// is the one Instance returns.
		/// </summary>
		protected virtual void Awake()
		{
			ms_instance = this;

			// Create our axes
			m_pelvisXAxis = new ExerciseManager.SensorInputAxis();
			// Pelvis sagittal and all three torso axes are inverted; pelvis coronal and transverse
			// keep the backend's sign.
			m_pelvisXAxis.m_sensorType = ExerciseManager.SensorType.Pelvis;
			m_pelvisXAxis.m_sensorAxis = ExerciseManager.SensorAxisType.Sagittal;
			m_pelvisXAxis.m_invert = true;
			
			m_pelvisYAxis = new ExerciseManager.SensorInputAxis();
			m_pelvisYAxis.m_sensorType = ExerciseManager.SensorType.Pelvis;
			m_pelvisYAxis.m_sensorAxis = ExerciseManager.SensorAxisType.Coronal;
			
			m_pelvisZAxis = new ExerciseManager.SensorInputAxis();
			m_pelvisZAxis.m_sensorType = ExerciseManager.SensorType.Pelvis;
			m_pelvisZAxis.m_sensorAxis = ExerciseManager.SensorAxisType.Transverse;
			
			m_torsoXAxis = new ExerciseManager.SensorInputAxis();
			m_torsoXAxis.m_sensorType = ExerciseManager.SensorType.Torso;
			m_torsoXAxis.m_sensorAxis = ExerciseManager.SensorAxisType.Sagittal;
			m_torsoXAxis.m_invert = true;
			
			m_torsoYAxis = new ExerciseManager.SensorInputAxis();
			m_torsoYAxis.m_sensorType = ExerciseManager.SensorType.Torso;
			m_torsoYAxis.m_sensorAxis = ExerciseManager.SensorAxisType.Coronal;
            m_torsoYAxis.m_invert = true;
			
			m_torsoZAxis = new ExerciseManager.SensorInputAxis();
			m_torsoZAxis.m_sensorType = ExerciseManager.SensorType.Torso;
			m_torsoZAxis.m_sensorAxis = ExerciseManager.SensorAxisType.Transverse;
            m_torsoZAxis.m_invert = true;

			// Create our interface
			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
			{
				m_interface = new SensorManagerInterfaceNew();
			}
			else
			{
				m_interface = new SensorManagerInterfaceFake();
			}

            // Removing the handler before adding it keeps a single subscription on the backend
            // event.
            m_interface.RegisteredSensorsChangedEvent -= RegisteredSensorsChangedHandler;
            m_interface.RegisteredSensorsChangedEvent += RegisteredSensorsChangedHandler;

            // Init runs only after the event is hooked, so a registration change raised during
            // Init still reaches this component.
            m_interface.Init();
		}

        private void RegisteredSensorsChangedHandler()
        {
            DispatchRegisteredSensorsChangedEvent();
        }

		protected virtual void OnDestroy()
		{
			// Unhook before Shutdown so anything the backend raises while shutting down does not
			// call back into a destroyed component.
			m_interface.RegisteredSensorsChangedEvent -= RegisteredSensorsChangedHandler;
			m_interface.Shutdown();
		}
		
		/// <summary>
		/// m_applicationWasPaused keeps repeated pause or resume callbacks from being forwarded
		/// twice. The backend is told the game paused only when a started game was running; if the
		/// game was already paused or gameplay was inactive, the backend already holds the paused
		/// state.
		/// </summary>
		protected virtual void OnApplicationPause(bool pause)
		{
			// Pause
			if(pause && m_applicationWasPaused == false)
			{
				// Also read by StartGame, SetGamePaused and SetGameGameplayActive as one part of
				// the merged paused state.
				m_applicationWasPaused = true;
				if(m_gameStarted && !(m_gamePaused || (m_gameplayActive == false)))
				{
					m_interface.SetGamePaused(true);
				}
				m_interface.SetApplicationPaused(true);
			}
			// Unpause
			else if(!pause && m_applicationWasPaused)
			{
				m_applicationWasPaused = false;
				m_interface.SetApplicationPaused(false);
				
				// User focus a non-valedo game
				if(m_wasInGameAndCalibrated)
				{
					m_wasInGameAndCalibrated = false;
					// Leaving the app mid-game after calibration forces a new in-game calibration,
					// which Update opens once nothing blocks it.
					m_requireInGameCalibrateOnUnpause = true;
				}
				
				if(m_gameStarted && !(m_gamePaused || (m_gameplayActive == false)))
				{
					m_interface.SetGamePaused(false);
				}
			}
		}

		/// <summary>
		/// Runs three phases each frame: count down the delayed sleep permission, poll the backend,
		/// then react to the status for in-game recovery and open calibration screens.
		/// </summary>
		protected virtual void Update()
		{
            if(m_sleepEnableTimeRemaining > 0f)
            {
                // When the countdown reaches zero or less, sleep is allowed once; the timer then
                // stays non-positive until SetAllowSleep sets a new delay.
                m_sleepEnableTimeRemaining -= RealTime.deltaTime;
                if(m_sleepEnableTimeRemaining <= 0f)
                {
                    MobileSleep.SetAllowSleep(true);
                }
            }
			
			// Query status
			m_interface.Update();
			// Passing true asks for the status with the cheat allowed, the same argument
			// AreSensorsActiveAndCalibrated forwards; GetTrueStatus passes false.
			Status status = m_interface.GetStatus(true);
			
			// We were interacting with sensors but now have removed them!
			if((GameplayManager.Instance != null)  || (GameplayManagerGeneric.Instance != null))
			{
				// A game is running if either gameplay manager exists. Losing sensors after a
				// calibrated reading, or a pending recalibration from resume, raises the
				// recalibration flag, which stays set until the screen can actually be opened.
				if( (m_wasInGameAndCalibrated && (status == Status.NotEnoughSensors)) ||
					(m_requireInGameCalibrateOnUnpause) )
				{
					m_wasInGameAndCalibrated = false;
					m_requireInGameCalibrateOnUnpause = true;

					// Opening is deferred while the game is paused, a calibration or management
					// screen is open, or a management request is pending; the flag keeps the
					// request alive for a later frame.
					if( (Global.IsPaused() == false) && 
						(m_calibrateScreenOpen == false) &&
						(m_managementScreenOpen == false) &&
						(m_waitingForSensorManagement == false) )
					{
						m_requireInGameCalibrateOnUnpause = false;
						OpenCalibrateScreen(true, false);
					}
				}
				else if(status == Status.CalibratedAndReading)
				{
					m_wasInGameAndCalibrated = true;
				}
			}
			else
			{
				// Outside gameplay both recovery flags are cleared, so a recovery started in one
				// game cannot fire in a later menu.
				m_wasInGameAndCalibrated = false;
				m_requireInGameCalibrateOnUnpause = false;
			}
			
			// Update calibration
			switch(status)
			{
				case Status.NotEnoughSensors:
				{
					// Sensors dropped while calibrating count as a failure; the previous-failure
					// check closes the screen only on the first such frame, not every frame the
					// status stays NotEnoughSensors.
					if(m_calibrateScreenOpen)
					{
						m_calibrateRequested = false;
						bool previousCalibrateFailed = m_calibrateFailed;
						m_calibrateFailed = true;
						if(previousCalibrateFailed == false)
						{
							CloseCalibrateScreen(false, m_calibrateFailed);
						}
					}
					
					if(m_rangeOfMotionScreenOpen)
					{
						// Losing sensors on the range-of-motion screen sends the user back through
						// calibration, then on to range of motion again.
						RecalibrateFromRangeOfMotion();
					}
				} break;

				case Status.Calibrating:
				{
					// Do nothing...
				} break;

				case Status.CalibrationFailed:
				{
					// A failure is handled only while PerformSensorCalibration's request is
					// pending, so a stale failure status does not close a screen opened later.
					if(m_calibrateRequested)
					{
						m_calibrateRequested = false;
						bool previousCalibrateFailed = m_calibrateFailed;
						m_calibrateFailed = true;
						if(m_calibrateScreenOpen && (previousCalibrateFailed == false))
						{
							CloseCalibrateScreen(false, m_calibrateFailed);
						}
					}
				} break;

				case Status.CalibratedAndReading:
				{
					// Success closes the screen only once per request; CloseCalibrateScreen
					// receives failed = false.
					if(m_calibrateRequested)
					{
						m_calibrateRequested = false;
						if(m_calibrateScreenOpen)
						{
							m_calibrateFailed = false;
							CloseCalibrateScreen(false, m_calibrateFailed);
						}
					}				
				} break;
			}
		}

		/// <summary>
		/// Allowing sleep is delayed, disallowing is immediate. The delay resolves to
		/// m_fallbackTimeOut (15 s) because the local value is negative; Mathf.Max keeps a longer
		/// pending delay, so with 20 s remaining it stays 20, and with 4 s remaining it becomes 15.
		/// </summary>
		public void SetAllowSleep(bool allow)
		{
			if(allow)
			{
				// Wait a bit
				int delaySeconds = -2;
				if(delaySeconds < 0)
				{
					delaySeconds = m_fallbackTimeOut;
				}
				
                m_sleepEnableTimeRemaining = Mathf.Max(m_sleepEnableTimeRemaining, (float)delaySeconds);
				// Only a delay of zero or less releases sleep right here; otherwise Update
				// releases it when the countdown ends.
				if(m_sleepEnableTimeRemaining <= 0f)
				{
					MobileSleep.SetAllowSleep(true);
				}
			}
			else
			{
				MobileSleep.SetAllowSleep(false);
                // Clearing the timer cancels any pending delayed release, so Update cannot
                // re-enable sleep behind this call.
                m_sleepEnableTimeRemaining = 0f;
			}
		}
		
		/// <summary>
		/// Handler for the OnKickToTitleScreen broadcast: closes calibration, range of motion and
		/// the self-test message at once and drops in-game recovery state. The self-test message is
		/// closed with performKick false so it does not trigger a second kick.
		/// </summary>
		private void OnKickToTitleScreen()
		{
			if(m_calibrateScreenOpen)
			{
				m_calibrateFailed = false;
				CloseCalibrateScreen(true, m_calibrateFailed);
			}
			CloseRangeOfMotionScreen_Internal(true);
            m_wasInGameAndCalibrated = false;
            m_requireInGameCalibrateOnUnpause = false;
			if(m_selfTestFailureMessageOpen)
			{
				Internal_SelfTest_Close(false);
			}
		}
		
		/// <summary>
		/// Called when the sensor management screen changes state. A successful close while a
		/// calibration request was waiting continues into calibration; a cancel abandons the whole
		/// chain, including a pending continuation to range of motion.
		/// </summary>
		private void OnSensorManagementScreenChangeState(SensorManagementScreen.ScreenState screenState)
		{
			m_managementScreenOpen = screenState == SensorManagementScreen.ScreenState.Open;
			m_interface.SetSensorManagementScreenOpen(m_managementScreenOpen);
			
			if(m_waitingForSensorManagement && (m_calibrateScreenOpen == false) && (screenState == SensorManagementScreen.ScreenState.CloseSuccess))
			{
				m_waitingForSensorManagement = false;
				OpenCalibrateScreen_Internal();
			}
			else if(screenState == SensorManagementScreen.ScreenState.CloseCancel)
			{
				m_waitingForSensorManagement = false;
				m_calibrateRequested = false;
				m_calibrateFailed = false;
                m_continueToRangeOfMotion = false;
			}
		}

		/// <summary>
		/// Called once the attach-sensor pages are done: the calibration screen now counts as open,
		/// and later requests skip those pages.
		/// </summary>
		public void AttachedSensors()
		{
			m_calibrateScreenOpen = true;
			m_romCalibrateShowAttachSensorsPages = false;
		}
		
		/// <summary>
		/// Opens the screen chosen by m_usingInGameCalibrateScreen. Trial profiles skip in-game
		/// calibration by finishing straight away as a success.
		/// </summary>
		private void OpenCalibrateScreen_Internal()
		{
			if(m_usingInGameCalibrateScreen)
			{
				if(SaveGameManager.Instance.ActiveSaveProfileIsTrialUser)
				{
					m_calibrateFailed = false;
					CalibrateScreenFinished();
				}
				else
				{
					Global.BroadcastMessage("RequestInGameCalibration", true, false, false);
					m_calibrateScreenOpen = true;
					m_calibrateRequested = false;
				}
			}
			else
			{
				// With attach pages shown, m_calibrateScreenOpen stays false here and is set later
				// by AttachedSensors.
				Global.BroadcastMessage("RequestROMCalibration", true, m_romCalibrateShowAttachSensorsPages, false, false);
				if(!m_romCalibrateShowAttachSensorsPages)
				{
					m_calibrateScreenOpen = true;
				}
				m_calibrateRequested = false;
			}
		}
		
		/// <summary>
		/// Does nothing when the screen is not open, so callers may call it unconditionally.
		/// </summary>
		private void CloseRangeOfMotionScreen_Internal(bool immediate)
		{
			if(!m_rangeOfMotionScreenOpen)
			{
				return;
			}
			
			Global.BroadcastMessage("RequestRangeOfMotion", false, immediate);
			m_rangeOfMotionScreenOpen = false;
		}
		
		private void OnRangeOfMotionScreenChangeState(bool open)
		{
			m_rangeOfMotionScreenOpen = open;
		}
		
		/// <summary>
		/// Clears calibration preparation before cancelling, then marks the screen closed so
		/// OpenCalibrateScreen accepts a new request.
		/// </summary>
		private void CalibrateScreenCancelled()
		{
            // Make sure we unprepare for calibration
            m_interface.PrepareForCalibration(false, false);
            m_interface.CancelCalibration();

			// No longer doing calibrating!
            m_calibrateScreenOpen = false;
		}
		
		/// <summary>
		/// Finishes a calibration run. On success with m_continueToRangeOfMotion set, the
		/// range-of-motion screen is requested and capture starts. On failure the continuation flag
		/// is kept, so a retry that later succeeds still continues to range of motion.
		/// </summary>
		private void CalibrateScreenFinished()
		{
            // Make sure we unprepare for calibration
            m_interface.PrepareForCalibration(false, false);

            // No longer doing calibrating!
			m_calibrateScreenOpen = false;

			// Success
			if( !m_calibrateFailed )
			{
				if(m_continueToRangeOfMotion)
				{
					Global.BroadcastMessage("RequestRangeOfMotion", true, false);
					m_interface.StartCaptureROM();
				}
				
				m_continueToRangeOfMotion = false;
			}
			// Failure
			else
			{
				if(m_calibrateFailedReason != null)
				{
					// The failure text key comes from the backend and is localized before the
					// failure actions show it.
					m_calibrateFailedReason.key = m_interface.GetCalibrationFailureDescription();
					m_calibrateFailedReason.Localize();
				}
				
                ActionListManager.Execute(m_calibrateFailedActions, true, false);
			}
		}

		/// <summary>
		/// Retries calibration through the sensor management step, as OpenCalibrateScreen does, but
		/// keeps the current screen kind.
		/// </summary>
		public void CalibrationScreenRetry()
		{
			// Since we are back in calib, that means no switching
			// of attach sensors to romm, or vice versa
			m_romCalibrateShowAttachSensorsPages = false;

			m_waitingForSensorManagement = true;
			Global.BroadcastMessage("RequestSensorManagement", false);
			// If the management screen is open after the broadcast, calibration waits for its
			// successful close in OnSensorManagementScreenChangeState; otherwise the waiting flag
			// is cleared and calibration opens directly.
			if(m_managementScreenOpen)
			{
				return;
			}
			m_waitingForSensorManagement = false;
			
			OpenCalibrateScreen_Internal();
		}
		
		
		/// <summary>
		/// Only acts while the range-of-motion screen is open; it closes that screen at once and
		/// reopens calibration as the non-in-game screen without attach pages.
		/// </summary>
		public void RecalibrateFromRangeOfMotion()
		{
			if(!m_rangeOfMotionScreenOpen)
			{
				return;
			}

    		CloseRangeOfMotionScreen_Internal(true);
    		m_continueToRangeOfMotion = true;
    		OpenCalibrateScreen(false, false);
		}

		public string Version
		{
			get
			{
				return m_interface.GetVersionString();
			}
		}

		/// <summary>
		/// Joins entries as "key v.value, "; for one entry A mapped to 1 the result is "A v.1, "
		/// with the trailing separator, and an empty dictionary gives an empty string.
		/// </summary>
		public string VersionDictionaryAsString
		{
			get
			{
				Dictionary<string, string> versionDictionary = this.VersionDictionary;

				string versionAsString = string.Empty;
				foreach (string key in versionDictionary.Keys)
				{
					versionAsString += key + " v." + versionDictionary[key] + ", ";
				}
				return versionAsString;
			}
		}

		public Dictionary<string, string> VersionDictionary
		{
			get
			{
				return m_interface.GetVersionDictionary();
			}
		}
				
		public bool FakeSensorMode
		{
			get
			{
				return m_interface.GetFakeSensorMode();
			}
			set
			{
				m_interface.SetFakeSensorMode(value);
			}
		}

		/// <summary>
		/// Status with the cheat not allowed.
		/// </summary>
		public Status GetTrueStatus()
		{
			return m_interface.GetStatus(false);
		}

		/// <summary>
		/// Range of motion always goes through calibration first, here with the attach-sensor pages
		/// shown.
		/// </summary>
		public void OpenRangeOfMotionScreen()
		{
			m_continueToRangeOfMotion = true;
			OpenCalibrateScreen(false, true);
		}
		
		/// <summary>
		/// Ignored while a calibration screen is open. Otherwise it records the screen kind and the
		/// attach-page choice, then requests sensor management; calibration opens now or after that
		/// screen closes successfully.
		/// </summary>
		public void OpenCalibrateScreen(bool inGameScreen, bool hasAttachSensors)
		{
			if(m_calibrateScreenOpen)
			{
				return;
			}
			m_usingInGameCalibrateScreen = inGameScreen;

			m_romCalibrateShowAttachSensorsPages = hasAttachSensors;
			m_waitingForSensorManagement = true;
			
			Global.BroadcastMessage("RequestSensorManagement", false);
			if(m_managementScreenOpen)
			{
				return;
			}
			m_waitingForSensorManagement = false;

			OpenCalibrateScreen_Internal();
		}
		
		/// <summary>
		/// The two screens take different message arguments: the in-game one takes open, immediate
		/// and failed, the ROM one takes open, attach-pages, immediate and failed.
		/// </summary>
		public void CloseCalibrateScreen(bool immediate, bool failed)
		{
			if(m_usingInGameCalibrateScreen)
			{
				Global.BroadcastMessage("RequestInGameCalibration", false, immediate, failed);
			}
			else
			{
				Global.BroadcastMessage("RequestROMCalibration", false, false, immediate, failed);
			}
		}
		
		/// <summary>
		/// Each case writes list entries into labels by index and pads the rest with a placeholder,
		/// assigning only when the text differs. Every listed case returns early until the save
		/// data's sensor data exists, including cases that read only the backend.
		/// </summary>
		public void FillDebugLabels(DebugListType debugType, UILabel[] labels)
		{
			switch(debugType)
			{
			case DebugListType.Discovered:
                {
                    // Avoid NullReferenceEsceptions due to later initialization
                    if ((SaveGameManager.Instance == null) || (SaveGameManager.Instance.SensorData == null))
                    {
                        return;
                    }

                    List<string> discoveredList = m_interface.GetListOfDiscoveredSensors();
    				string none = "No Sensor";
    				for(int i=0; i<labels.Length; ++i)
    				{
    					UILabel label = labels[i];
    					if(i < discoveredList.Count)
    					{
    						label.text = discoveredList[i];
    					}
    					else
    					{
    						if(label.text != none)
    						{
    							label.text = none;
    						}
    					}
    				}
				}
				
				break;

			case DebugListType.Connecting:
                {
                    // Avoid NullReferenceEsceptions due to later initialization
                    if ((SaveGameManager.Instance == null) || (SaveGameManager.Instance.SensorData == null))
                    {
                        return;
                    }

                    List<string> connectingList = m_interface.GetConnectingSensors();
					string none = "No Sensor";
					for(int i=0; i<labels.Length; ++i)
					{
						UILabel label = labels[i];
						if(i < connectingList.Count)
						{
							label.text = connectingList[i];
						}
						else
						{
							if(label.text != none)
							{
								label.text = none;
							}
						}
					}
				}
				break;
			
			case DebugListType.Connected:
                {
                    // Avoid NullReferenceEsceptions due to later initialization
                    if ((SaveGameManager.Instance == null) || (SaveGameManager.Instance.SensorData == null))
                    {
                        return;
                    }

                    List<string> connectedList = m_interface.GetListOfConnectedSensors();
					string none = "No Sensor";
					// A null list leaves all labels unchanged rather than padding them.
					if(connectedList != null)
					{
						for(int i=0; i<labels.Length; ++i)
						{
							UILabel label = labels[i];
							if(i < connectedList.Count)
							{
								label.text = connectedList[i];
							}
							else
							{
								if(label.text != none)
								{
									label.text = none;
								}
							}
						}
					}
				}
				break;
			
			case DebugListType.Preferred:
                {
                    // Avoid NullReferenceEsceptions due to later initialization
                    if ((SaveGameManager.Instance == null) || (SaveGameManager.Instance.SensorData == null))
                    {
                        return;
                    }

                    SavedSensorData.SensorData[] preferredSensors = SaveGameManager.Instance.SensorData.GetPreferredSensors();
                    // Preferred pads with an empty string, unlike the other lists, which pad with
                    // "No Sensor".
                    string none = string.Empty;
                    for(int i=0; i<labels.Length; ++i)
                    {
                        UILabel label = labels[i];
                        if(i < preferredSensors.Length)
                        {
                            label.text = preferredSensors[i].m_sensorID;
                        }
                        else
                        {
                            if(label.text != none)
                            {
                                label.text = none;
                            }
                        }
                    }
                }
				break;

			case DebugListType.LastConnected:
                {
                    // Avoid NullReferenceEsceptions due to later initialization
                    if ((SaveGameManager.Instance == null) || (SaveGameManager.Instance.SensorData == null))
                    {
                        return;
                    }

                    SavedSensorData.SensorData[] lastConnectedSensors = SaveGameManager.Instance.SensorData.GetLastConnectedSensors();
					string none = "No Sensor";
					for(int i=0; i<labels.Length; ++i)
					{
						UILabel label = labels[i];
						if(i < lastConnectedSensors.Length)
						{
                            label.text = lastConnectedSensors[i].m_sensorID;
						}
						else
						{
							if(label.text != none)
							{
								label.text = none;
							}
						}
					}	
				}
				break;

			default:
				// The backend is asked for exactly labels.Length strings, and text is indexed as
				// if it had at least that many.
				string[] text = m_interface.GetDebugStrings(debugType, labels.Length);
				for(int i=0; i<labels.Length; ++i)
				{
					UILabel label = labels[i];
					if(label.text != text[i])
					{
						label.text = text[i];
					}
				}
				break;
			}
		}
		
		/// <summary>
		/// Only takes effect while a calibration screen is open; the second argument tells the
		/// backend which screen kind is in use.
		/// </summary>
		public void PrepareForCalibration()
		{
			if(m_calibrateScreenOpen)
			{
				m_interface.PrepareForCalibration(true, m_usingInGameCalibrateScreen);
			}
		}

		/// <summary>
		/// Clears any previous failure and marks a request pending, so Update's status switch
		/// closes the screen on the next success or failure. The second argument is true for the
		/// ROM screen.
		/// </summary>
		public void PerformSensorCalibration(int countdownDuration)
		{
			if(m_calibrateScreenOpen)
			{
				m_calibrateFailed = false;
				m_calibrateRequested = true;

				m_interface.PerformSensorCalibration(countdownDuration, !m_usingInGameCalibrateScreen);

				// IMPORTANT: for graph to pick up the above filtering, you must then disable here!
				m_interface.PrepareForCalibration(false, false);
			}
		}

		public void LogSensorActivation()
		{
			m_interface.LogSensorActivation();
		}
		
		public void SaveROM(RangeOfMotion pelvisROM, RangeOfMotion torsoROM)
		{
			m_interface.SaveROM(pelvisROM, torsoROM);
		}
		
		public void CaptureROM(ExerciseManager.SensorInputAxis sensorInputAxis, bool positive)
		{
			m_interface.CaptureROM(sensorInputAxis, positive);
		}
		
		/// <summary>
		/// Raw and ROM angles are both read from the backend by axis and segment; these overloads
		/// take the pair from a SensorInputAxis.
		/// </summary>
		public float GetRawAngle(ExerciseManager.SensorInputAxis axis)
		{
			return m_interface.GetRawAngle(axis.m_sensorAxis, axis.m_sensorType);
		}

		public float GetRawAngle(ExerciseManager.SensorAxisType axisIndex, ExerciseManager.SensorType sensorType)
		{
			return m_interface.GetRawAngle(axisIndex, sensorType);
		}

		public float GetROMAngle(ExerciseManager.SensorInputAxis axis)
		{
			return GetROMAngle(axis.m_sensorAxis, axis.m_sensorType);
		}

		public float GetROMAngle(ExerciseManager.SensorAxisType axisIndex, ExerciseManager.SensorType sensorType)
		{
			return m_interface.GetROMAngle(axisIndex, sensorType);
		}

		public Quaternion GetSensorOrientation(ExerciseManager.SensorType sensorType)
		{
			return m_interface.GetSensorOrientation(sensorType);
		}

		/// <summary>
		/// True only when the backend reports CalibratedAndReading; allowCheat is forwarded to
		/// GetStatus.
		/// </summary>
		public bool AreSensorsActiveAndCalibrated(bool allowCheat)
		{
			return m_interface.GetStatus(allowCheat) == Status.CalibratedAndReading;
		}

		public bool AreSensorsTrulyBeingUsed()
		{
			return m_interface.GetStatus(false) == Status.CalibratedAndReading;
		}

		public bool IsScanningForSensors()
		{
			return m_interface.IsScanningForSensors();
		}
		
		public int GetNumAvailableSensors()
		{
			return m_interface.GetNumAvailableSensors();
		}

		public bool GetJumpDetected(bool up)
		{
			return m_interface.GetJumpDetected(up);
		}
		
		/// <summary>
		/// Per-sensor record from the backend. ShallowCopy uses MemberwiseClone, so the copy shares
		/// the same string instances and copies the numeric and enum fields.
		/// </summary>
		public class SensorInfo
		{
			public string m_bluetoothUUID = null;
			public string m_serialNumber = null;
			public string m_name = null;
			public SensorState m_state = SensorState.Connecting;
			public int m_batteryLevel = 0;
            public float m_signalStrength = 0f;
            public int m_signalStrengthFrame = 0;
			public string m_sensorFlagState = null;
            public float m_timeoutRemaining = 0f;
			public float m_blinkTimeRemaining = 0f;
			
			public SensorInfo ShallowCopy()
			{
				return (SensorInfo)MemberwiseClone();
			}
		}
		
        public SensorInfo[] GetAllSensorInfo()
		{
			return m_interface.GetAllSensorInfo();
		}
		
		public enum SensorState
		{
	        Connecting,
	        Connected,
	        Disconnecting,
	        Disconnected
	    }
	    
	    public SensorManagerInterface GetInterface()
	    {
	    	return m_interface;
	    }
        
        public int GetSensorsAvailableLastChangeFrame()
        {
        	return m_interface.GetSensorsAvailableLastChangeFrame();
        }

		public SensorInfo GetSensorInfo(ExerciseManager.SensorType sensorType)
		{
			return m_interface.GetSensorInfo(sensorType);
		}

		public bool AreTwoSensorsConnected()
		{
			return m_interface.AreTwoSensorsConnected();
		}
		
		/// <summary>
		/// Non-positive durations are dropped before reaching the backend.
		/// </summary>
		public void MakeSensorBlinkFast(string bluetoothUUID, int seconds)
		{
            if(seconds<=0)
            {
                return;
            }

			m_interface.MakeSensorBlinkFast(bluetoothUUID, seconds);
		}
		
		public bool SetSensorDisplayName(string bluetoothUUID, string name)
		{
			return m_interface.SetSensorDisplayName(bluetoothUUID, name);
		}

		public bool ConnectSensor(string bluetoothUUID)
		{
			return m_interface.ConnectSensor(bluetoothUUID);
		}
		
		public void DisconnectSensor(string bluetoothUUID)
		{
			m_interface.DisconnectSensor(bluetoothUUID);
		}
		
		/// <summary>
		/// Ignored if a game is already started. Resets in-game recovery and screen flags, then
		/// starts the backend level for the current exercise with the merged paused state: paused
		/// if the game is paused, gameplay is inactive or the app is paused.
		/// </summary>
		public void StartGame(ExerciseManager.ExerciseMode exerciseMode, int difficulty)
		{
			if(m_gameStarted)
			{
				return;
			}
			m_gameStarted = true;
			m_gameDifficulty = difficulty;

			// We need to reset these state machines
			m_wasInGameAndCalibrated = false;
			m_requireInGameCalibrateOnUnpause = false;

			m_calibrateScreenOpen = false;
			m_managementScreenOpen = false;

			ExerciseManager.VillageExerciseGroupTableEntry villageGroup = ExerciseManager.Instance.CurrentVillageGroupData();
			ExerciseManager.ExerciseGroupTableEntry exerciseGroup = ExerciseManager.Instance.CurrentExerciseGroupData();
			ExerciseManager.ExerciseModeTableEntry exerciseModeData = ExerciseManager.Instance.CurrentExerciseModeData();

			bool gamePaused = m_gamePaused || (m_gameplayActive == false) || m_applicationWasPaused;
			m_interface.StartGameLevel(villageGroup.m_sensorMovementName, exerciseGroup.GetSensorSubMovementName(), exerciseModeData.m_sensorMovementMode, m_gameDifficulty, gamePaused);

			// Disable sleep during gameplay
			SetAllowSleep(m_gamePaused || m_applicationWasPaused);
		}
		
		/// <summary>
		/// Sends difficulty only during a started game and only when it changes.
		/// </summary>
		public void SetGameDifficulty(int difficulty)
		{
			if(!m_gameStarted)
			{
				return;
			}
			
			if(difficulty == m_gameDifficulty)
			{
				return;
			}
			
			m_gameDifficulty = difficulty;
			m_interface.SetGameDifficulty(m_gameDifficulty);
		}

		/// <summary>
		/// Before a game starts the value is only stored, and StartGame picks it up. During a game
		/// the backend is told only when the merged state flips; for example, pausing while
		/// gameplay is already inactive leaves the merged state paused, so no call is made.
		/// </summary>
		public void SetGamePaused(bool paused)
		{
			if(!m_gameStarted)
			{
				m_gamePaused = paused;
				return;
			}

			if(paused == m_gamePaused)
			{
				return;
			}
			
			// Pause calculations...
			// Check what we are merging together, only notify if it changes for them
			bool wasPaused = m_gamePaused || (m_gameplayActive == false) || m_applicationWasPaused;
			m_gamePaused = paused;
			bool nowPaused = m_gamePaused || (m_gameplayActive == false) || m_applicationWasPaused;
			if(nowPaused != wasPaused)
			{
				m_interface.SetGamePaused(nowPaused);
			}
			
			// Disable sleep during gameplay
			SetAllowSleep(m_gamePaused || m_applicationWasPaused);
		}
		
		/// <summary>
		/// Same merging as SetGamePaused, but the sleep setting is left as it is.
		/// </summary>
		public void SetGameGameplayActive(bool active)
		{
			if(!m_gameStarted)
			{
				m_gameplayActive = active;
				return;
			}

			if(active == m_gameplayActive)
			{
				return;
			}
			
			// Pause calculations...
			// Check what we are merging together, only notify if it changes for them
			bool wasPaused = m_gamePaused || (m_gameplayActive == false) || m_applicationWasPaused;
			m_gameplayActive = active;
			bool nowPaused = m_gamePaused || (m_gameplayActive == false) || m_applicationWasPaused;
			if(nowPaused != wasPaused)
			{
				Debug.Log("We paused the game in SetGamePaused: " + nowPaused);
				m_interface.SetGamePaused(nowPaused);
			}
		}
		
		public enum MovementViolationLevel
		{
			None,
			Mild,
			Medium,
			Severe
		}

		public enum MovementViolationType
		{
			Isolation,
			Smoothness,
		}
		
		/// <summary>
		/// No game means no violation; any other level is logged before it is returned.
		/// </summary>
		public MovementViolationLevel GetMovementViolationLevel(ExerciseManager.SensorType sensorType, MovementViolationType type)
		{
			if(!m_gameStarted)
			{
				return MovementViolationLevel.None;
			}
			
			MovementViolationLevel result = m_interface.GetMovementViolationLevel(sensorType, type);
			if(result != MovementViolationLevel.None)
			{
				Debug.Log ("A movement violation of level " + result + " occurred for " + sensorType + " / " + type);
			}
			return result;
		}

		public class MPIData
		{
			/// <summary>
			/// Every field starts at -1, outside its stated range, so a metric the backend leaves
			/// unset can be told apart from a measured zero.
			/// </summary>
			public float m_accuracy = -1f;    // 0 - 100%+, where 100% = perfect
			public float m_smoothness = -1f;  // 0 - 1   , where 1 = smoothest
			public float m_isolation = -1f;   // 0 - 100%+, where 100% = perfect
		}

		/// <summary>
		/// Returns null when no game was started. Game flags are reset before the backend fills the
		/// two path arrays through ref, and gameplay is left inactive, so the next StartGame begins
		/// paused unless SetGameGameplayActive(true) is called first.
		/// </summary>
		public MPIData EndGame(ref Vector2[] idealPathPoints, ref Vector2[] userPathPoints)
		{
			if(!m_gameStarted)
			{
				return null;
			}
			m_gameStarted = false;
			m_gamePaused = false;
			m_gameplayActive = false;
			
			MPIData result = m_interface.EndGameLevel(ref idealPathPoints, ref userPathPoints);
			if(result != null)
			{
				DebugHelpers.Log(@"{0} SENSORS: MPI - Accuracy[{1}], Smoothness[{2}], Isolation[{3}]", DateTime.Now, result.m_accuracy, result.m_smoothness, result.m_isolation);
			}
			
			return result;
		}

		/// <summary>
		/// Looks up the table entries for the given mode rather than the current one, then lets the
		/// backend set the three availability flags.
		/// </summary>
		public void QueryMPIAvailability(ExerciseManager.ExerciseMode exerciseMode, out bool accuracy, out bool smoothness, out bool isolation)
		{
			ExerciseManager.VillageExerciseGroupTableEntry villageGroup = ExerciseManager.Instance.VillageGroupData(exerciseMode);
			ExerciseManager.ExerciseGroupTableEntry exerciseGroup = ExerciseManager.Instance.ExerciseGroupData(exerciseMode);
			ExerciseManager.ExerciseModeTableEntry entry = ExerciseManager.Instance.ExerciseModeData(exerciseMode);
			
			m_interface.QueryMPIAvailability(villageGroup.m_sensorMovementName, exerciseGroup.GetSensorSubMovementName(), entry.m_sensorMovementMode, out accuracy, out smoothness, out isolation);
		}

		public bool IsEnvironmentUnreliable()
		{
			return m_interface.IsEnvironmentUnreliable();
		}

		public bool IsApplicationPaused()
		{
			return m_applicationWasPaused;
		}
		
		/// <summary>
		/// The serial number is inserted into the localized default sensor name template.
		/// </summary>
		public static string FormatSensorName(string serialNumber)
		{
			return Localization.Localize("SENSOR_DEFAULT_NAME", serialNumber);
		}
		
		/// <summary>
		/// Forgets the sensor, kicks to the title screen, then shows the failure message. The kick
		/// is broadcast before m_selfTestFailureMessageOpen is set, so OnKickToTitleScreen does not
		/// close the new message; each failed component runs its own action list, so more than one
		/// can run.
		/// </summary>
		public void TriggerSelfTestFault(string serialNumber, bool accelerometerOk, bool gyrosOk, bool magnetometerOk)
		{
			Debug.Log("--------------------------- FORGETTING sensor with serial '" + serialNumber + "' because its self-test failed?");
			SaveGameManager.Instance.SensorData.ForgetSensor(serialNumber, string.Empty);
			Global.BroadcastMessage("OnKickToTitleScreen");
			
			if(m_selfTestFailSensorName != null)
			{
				Localization.LocalizeAndSetOnLabel(m_selfTestFailSensorName, "SENSOR_FAILURE_MESSAGE", serialNumber);
			}

			if(!accelerometerOk)
			{
				ActionListManager.Execute(m_selfTestFailActions_BadAccel, true, true);
			}
			
			if(!gyrosOk)
			{
				ActionListManager.Execute(m_selfTestFailActions_BadGyro, true, true);
			}

			if(!magnetometerOk)
			{
				ActionListManager.Execute(m_selfTestFailActions_BadMagno, true, true);
			}
			
			m_selfTestFailureMessageOpen = true;
			ActionListManager.Execute(m_selfTestFailActions_Show, false, true);
		}
		
		/// <summary>
		/// The open flag is cleared before any kick, so the OnKickToTitleScreen broadcast the kick
		/// may cause finds the message already closed.
		/// </summary>
		public void Internal_SelfTest_Close(bool performKick)
		{
			ActionListManager.Execute(m_selfTestFailActions_Hide, false, true);
			m_selfTestFailureMessageOpen = false;
			if(performKick)
			{
				Global.KickToTitleScreen();
			}
		}
		
		///////////////////////////////////////////////////////////////////////////////////////
		// Private stuff
		///////////////////////////////////////////////////////////////////////////////////////
		private SensorManagerInterface m_interface = null;
		/// <summary>
		/// Set when calibration waits for the sensor management screen to close.
		/// </summary>
		private bool m_waitingForSensorManagement = false;

		private bool m_calibrateScreenOpen = false;
		private bool m_calibrateRequested = false;
		private bool m_calibrateFailed = false;
		private bool m_usingInGameCalibrateScreen = false;
		[SerializeField] private GameObject m_calibrateFailedActions = null;
		[SerializeField] private UILocalize m_calibrateFailedReason = null;
		
        private bool m_continueToRangeOfMotion = false;
		private bool m_rangeOfMotionScreenOpen = false;

		[SerializeField] private UILabel m_selfTestFailSensorName = null;
		[SerializeField] private GameObject m_selfTestFailActions_BadGyro = null;
		[SerializeField] private GameObject m_selfTestFailActions_BadAccel = null;
		[SerializeField] private GameObject m_selfTestFailActions_BadMagno = null;
		[SerializeField] private GameObject m_selfTestFailActions_Show = null;
		[SerializeField] private GameObject m_selfTestFailActions_Hide = null;
		private bool m_selfTestFailureMessageOpen = false;

		private bool m_managementScreenOpen = false;
		private bool m_wasInGameAndCalibrated = false;
		private bool m_requireInGameCalibrateOnUnpause = false;
		
		private bool m_gameStarted = false;
		private bool m_gamePaused = false;
		private bool m_gameplayActive = false;
		/// <summary>
		/// Stays at -1 until the first StartGame.
		/// </summary>
		private int m_gameDifficulty = -1;
		
		private bool m_applicationWasPaused = false;
		
		/// <summary>
		/// Delay in seconds before sleep is allowed again.
		/// </summary>
		private int m_fallbackTimeOut = 15;
		private float m_sleepEnableTimeRemaining = 0f;

		private static SensorManager ms_instance = null;
	}
}
