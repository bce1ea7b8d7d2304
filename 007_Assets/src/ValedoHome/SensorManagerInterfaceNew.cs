/*
 * Drives the real sensors through the library facade that Init creates. Init must run before any
 * other member, because every call goes through that facade. Library callbacks only enqueue work.
 * Each frame, Update drains that work, expires old movement violations and sets the status from
 * the number of connected sensors. It then refreshes battery, signal and blinking, scales body
 * angles to the user's range of motion, connects preferred sensors and starts scans. The sensor
 * list, keyed by Bluetooth UUID, and the status are shared by Update, the queued callbacks and the
 * getters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Belletro.IMUSensorAPI.Android.SensorControl.CSharpWrapper;
using Belletro.IMUSensorAPI.Calibration;
using Belletro.IMUSensorAPI.GestureRecognition;
using Belletro.IMUSensorAPI.Identification;
using Belletro.IMUSensorAPI.iOS.SensorControl.CSharpWrapper;
using Belletro.IMUSensorAPI.MovementMonitoring;
using Belletro.IMUSensorAPI.MPI;
using Belletro.IMUSensorAPI.RoM;
using Belletro.IMUSensorAPI.SensorControl.Controller;
using Belletro.IMUSensorAPI.SensorControl.Controller.Sensor;
using Belletro.IMUSensorAPI.ValedoHome.Facade;
using Belletro.IMUSensorAPI.ValedoHome.Facade.GameStates;
using Belletro.IMUSensorAPI.ValedoHome.Facade.SensorContext;
using ILogger = Belletro.IMUSensorAPI.Infrastructure.Logging.ILogger;
using Point = Belletro.Common.KinematicMath.Point;
using TiltTwist = Belletro.Common.KinematicMath.TiltTwist;

namespace ValedoHome
{
// Implementation of the SensorManager API for the unity runtime on Android and iPhone: the real sensors, reached through
// the Belletro sensor library's Valedo Home facade. The library reports from its own threads; those reports are queued
// and applied in Update, on the main thread.
public class SensorManagerInterfaceNew : SensorManagerInterface, IControllerDelegate, ICalibratorDelegate, IIdentifierDelegate, IMovementMonitorDelegate, IGestureRecognizerDelegate, ILogger
{
	// Seconds to wait for the result of a scan before scanning may start again.
	private const float SCAN_TIMEOUT_SECONDS = 3.0f;

	// Seconds between two scans while sensors are looked for.
	private const float SCAN_INTERVAL_SECONDS = 1.0f;

	// Array of threshholds (dBm) to turn a discovered sensor's signal strength into a signal frame.
	private float[] m_signalThreshholds = new float[] { -50, -60, -70, -100, -10000000 };

	/// <summary>
	/// Init picks the controller by platform and builds the facade on it. Both stay null until Init
	/// runs.
	/// </summary>
	private IController m_controller = null;
	private SensorManagementValedoHomeFacade m_facade = null;

	// Current status.
	private SensorManager.Status m_status = SensorManager.Status.Disabled;

	// Library reports waiting for the main thread.
	private Queue<Action> m_pendingCallbacks = new Queue<Action>();

	// Every sensor seen, discovered or connected.
	private List<SensorManager.SensorInfo> m_sensorInfo = new List<SensorManager.SensorInfo>();

	// Frame number when Sensors last appeared, disappeared or changed state.
	private int m_sensorsAvailableLastChangeFrame = -1;

	/// <summary>
	/// Read once in Init and returned unchanged by the version getters.
	/// </summary>
	private string m_versionString = string.Empty;
	private Dictionary<string, string> m_versionDictionary = new Dictionary<string, string>();

	/// <summary>
	/// Set by the screen and pause hooks. Together with the number of connected sensors, they
	/// decide in Update whether auto-connect and scanning run at all.
	/// </summary>
	private bool m_managementScreenOpen = false;
	private bool m_applicationPaused = false;

	// Is a sensor scan in progress, and when did the last one start?
	private bool m_scanInProgress = false;
	/// <summary>
	/// float.MinValue makes the first one-second interval check pass at once.
	/// </summary>
	private float m_lastScanTime = float.MinValue;

	// Scanning waits while a sensor blinks.
	private float m_timeBeforeNextScanIsPossible = 0f;

	/// <summary>
	/// The library keeps running a cancelled calibration, and this flag makes
	/// OnCalibrationCompleted drop its result. PerformSensorCalibration clears both this flag and
	/// the failure text.
	/// </summary>
	private bool m_calibrationCancelled = false;
	private string m_calibrationFailureDescription = string.Empty;

	// The exercise of the running game level.
	private bool m_levelRunning = false;
	/// <summary>
	/// Kept so that SetGameDifficulty and QueryMPIAvailability can send the running level's
	/// exercise to the facade again.
	/// </summary>
	private string m_movementName = null;
	private string m_subMovementName = null;
	private string m_movementMode = null;
	private int m_difficulty = 1;

	// Latest violation levels reported, by [sensor type, violation type], and when each type was last reported.
	private SensorManager.MovementViolationLevel[,] m_violationLevels = new SensorManager.MovementViolationLevel[3, 2];
	/// <summary>
	/// Indexed by MovementViolationType. Both start at zero, so levels count as expired after the
	/// first half second.
	/// </summary>
	private float[] m_violationReportTimes = new float[2];

	// The library reports a violation every 0.25 s while a rule is broken, and nothing once none is: a level holds this long.
	private const float VIOLATION_HOLD_SECONDS = 0.5f;

	// Squats detected this frame.
	private bool m_jumpUp = false;
	private bool m_jumpDown = false;

	// Range of motion scaled body angles of this frame (0..1, 0.5 = neutral), by sensor type.
	private TiltTwist[] m_romScaled = new TiltTwist[2];

	// Implementations of SensorManagerInterface members.
	public override void Init()
	{
		// Any platform other than Android, the editor included, gets the iOS controller.
		if (Application.platform == RuntimePlatform.Android)
		{
			m_controller = new AndroidController(this, this);
		}
		else
		{
			m_controller = new IOSController(this, this);
		}

		// This object fills every callback argument of the facade, so library reports arrive at
		// the explicit interface methods below and go through Post.
		m_facade = new SensorManagementValedoHomeFacade(m_controller, this, this, this, this, this);
		m_facade.Initialize();

		m_versionString = m_facade.GetVersion();
		m_versionDictionary = m_facade.GetVersionAllDependingLibraries();

		// Init starts from no sensors counted, and the first Update corrects the status from the
		// facade's connected sensors.
		m_status = SensorManager.Status.NotEnoughSensors;
		m_sensorsAvailableLastChangeFrame = Time.frameCount;
	}

	public override void Shutdown()
	{
		// The facade is returned to Idle before the controller is cleaned up.
		m_facade.SetGameState(GameState.Idle);
		m_controller.CleanUp();
		m_status = SensorManager.Status.Disabled;

		// Track change in number of sensors.
		m_sensorsAvailableLastChangeFrame = Time.frameCount;
	}

	public override void Update()
	{
		// Cleared before the queue drains, so a gesture posted since the last frame reads as
		// detected for exactly this frame.
		m_jumpUp = false;
		m_jumpDown = false;

		// Apply what the library reported since the last frame.
		while (true)
		{
			Action callback;
			// Only the dequeue is locked. The callback runs outside the lock, so library threads
			// can post meanwhile, and anything posted before the queue empties is still applied in
			// this loop.
			lock (m_pendingCallbacks)
			{
				if (m_pendingCallbacks.Count == 0)
				{
					break;
				}
				callback = m_pendingCallbacks.Dequeue();
			}
			callback();
		}

		// Violations not reported again are over.
		for (int type = 0; type < m_violationReportTimes.Length; ++type)
		{
			// Example: a smoothness report at 10.0 s keeps its level through 10.5 s. With no newer
			// report, the level is cleared on the first frame after that.
			if (Time.realtimeSinceStartup - m_violationReportTimes[type] > VIOLATION_HOLD_SECONDS)
			{
				ClearViolations((SensorManager.MovementViolationType)type);
			}
		}

		bool twoSensorsConnected = AreTwoSensorsConnected();
		// Fewer than two connected sensors always drops the status to NotEnoughSensors, even from
		// CalibratedAndReading. When two are connected again, NotEnoughSensors only becomes
		// NotCalibrated, so a new calibration is needed.
		if (!twoSensorsConnected)
		{
			m_status = SensorManager.Status.NotEnoughSensors;
		}
		else if (m_status == SensorManager.Status.NotEnoughSensors)
		{
			m_status = SensorManager.Status.NotCalibrated;
		}

		// Read the connected sensors' battery and signal, and count down quick blink times.
		foreach (ISensor sensor in m_facade.ConnectedSensors)
		{
			SensorManager.SensorInfo info = FindSensorInfo(sensor.Identifier);
			if (info == null)
			{
				continue;
			}
			info.m_batteryLevel = sensor.BatteryLevel;
			// The frame is four minus the sensor's Rssi, kept in 0..4: Rssi 1 gives frame 3, and
			// Rssi 4 or more gives 0. Discovered sensors get their frame from
			// GetSignalStrengthFrame instead.
			info.m_signalStrengthFrame = Mathf.Clamp(4 - sensor.Rssi, 0, 4);
			if (info.m_blinkTimeRemaining > 0.0f)
			{
				// Counts down the seconds set by MakeSensorBlinkFast. At zero, the blinking is
				// switched off and the countdown stops.
				info.m_blinkTimeRemaining = Mathf.Max(0f, info.m_blinkTimeRemaining - RealTime.deltaTime);
				if (info.m_blinkTimeRemaining <= 0.0f)
				{
					sensor.BlinkingPattern = BlinkingPatternEnum.Off;
				}
			}
		}

		// Scale the body angles to the user's range of motion once a frame (the library filters them call by call).
		for (int i = 0; i < m_romScaled.Length; ++i)
		{
			ISensor sensor = GetSensor((ExerciseManager.SensorType)i);
			// The entry is null unless the status is CalibratedAndReading and the sensor exists,
			// and GetROMAngle then answers 0. GetROMAngle reads this array by (int)sensorType, so
			// entries line up with the sensor types numbered 0 and 1.
			m_romScaled[i] = (m_status == SensorManager.Status.CalibratedAndReading && sensor != null) ? m_facade.GetRomProcessor(GetPlacement((ExerciseManager.SensorType)i)).ScaleToExerciseRoM(sensor.OrientationSet.OrientationBody) : null;
		}

		// Look for sensors: connect preferred ones as they are discovered, and rescan now and then.
		if (m_scanInProgress && Time.realtimeSinceStartup - m_lastScanTime >= SCAN_TIMEOUT_SECONDS)
		{
			// A scan with no discovery report within three seconds is given up, so one lost report
			// cannot stop scanning.
			m_scanInProgress = false;
		}
		// Nothing more happens while a scan runs, while paused, or once two sensors are connected
		// with the management screen closed. An open screen keeps scanning even with two
		// connected.
		if (m_scanInProgress || m_applicationPaused || (!m_managementScreenOpen && twoSensorsConnected))
		{
			return;
		}

		// Sensors still connecting count with the connected ones. Example: one connected plus one
		// connecting gives 2, so no preferred sensor is connected this frame.
		int connections = GetConnectingSensors().Count + m_facade.ConnectedSensors.Length;
		foreach (SensorManager.SensorInfo info in m_sensorInfo)
		{
			if (connections >= 2)
			{
				break;
			}
			// The count only rises when ConnectSensor accepts, and ConnectSensor itself refuses
			// once two are connected.
			if (info.m_state == SensorManager.SensorState.Disconnected && SaveGameManager.Instance.SensorData.IsPreferredSensor(info.m_serialNumber, info.m_bluetoothUUID) && ConnectSensor(info.m_bluetoothUUID))
			{
				++connections;
			}
		}

		// A scan needs three things: the blink wait from MakeSensorBlinkFast has passed, a second
		// has gone by since the last scan started, and the radio is ready. Results come back
		// through OnSensorsDiscovered.
		if (Time.realtimeSinceStartup >= m_timeBeforeNextScanIsPossible && Time.realtimeSinceStartup - m_lastScanTime >= SCAN_INTERVAL_SECONDS && m_facade.IsRadioReady())
		{
			m_scanInProgress = true;
			m_lastScanTime = Time.realtimeSinceStartup;
			m_facade.ScanForSensors();
		}
	}

	public override string GetVersionString()
	{
		return m_versionString;
	}

	public override Dictionary<string, string> GetVersionDictionary()
	{
		return m_versionDictionary;
	}

	public override bool GetFakeSensorMode()
	{
		return false;
	}

	public override void SetFakeSensorMode(bool enabled)
	{
		DebugHelpers.LogWarning("Fake sensor mode ({0}) is not available with real sensors.", enabled);
	}

	public override void SetApplicationPaused(bool paused)
	{
		m_applicationPaused = paused;
	}

	public override void SetSensorManagementScreenOpen(bool open)
	{
		m_managementScreenOpen = open;
	}

	public override void PrepareForCalibration(bool preparing, bool isInGame)
	{
		// Movement monitoring stops while the player stands for calibration; a game in progress only pauses.
		if (preparing)
		{
			m_facade.SetGameState(isInGame ? GameState.OnPause : GameState.Idle);
		}
	}

	public override void PerformSensorCalibration(int countdownDuration, bool rangeOfMotionCalibration)
	{
		// With fewer than two sensors, no calibration starts and the status stays as it is.
		if (m_status == SensorManager.Status.NotEnoughSensors)
		{
			return;
		}

		m_status = SensorManager.Status.Calibrating;
		// Reset for each new calibration, so an earlier cancel or failure text does not carry
		// over.
		m_calibrationCancelled = false;
		m_calibrationFailureDescription = string.Empty;
		m_facade.CalibrateSensors(countdownDuration);
	}

	public override void CancelCalibration()
	{
		// The library cannot stop a calibration: its result is ignored.
		if (m_status == SensorManager.Status.Calibrating)
		{
			m_calibrationCancelled = true;
			m_status = SensorManager.Status.NotCalibrated;
		}
	}

	public override void LogSensorActivation()
	{
		DebugHelpers.Log("SENSORS: activation with {0} sensors connected", m_facade.ConnectedSensors.Length);
	}

	// Hands the range of motion to the library and keeps what it uses as the in-game range of motion.
	private void UploadROM(ExerciseManager.SensorType sensorType, RangeOfMotion rom)
	{
		SensorPlacement placement = GetPlacement(sensorType);
		m_facade.SetRoMForPlacement(placement, ToRoM(rom));
		// The in-game copy is read back from the library after setting it, not taken from the
		// argument.
		SaveGameManager.Instance.ActiveSaveProfile.m_romInfo.SetROMInGame(sensorType, ToRangeOfMotion(m_facade.GetRoMForPlacement(placement)));
	}

	// Saves the user's range of motion data
	public override void SaveROM(RangeOfMotion pelvisROM, RangeOfMotion torsoROM)
	{
		// The user's ranges are saved to the profile first, then uploaded, pelvis before torso.
		SaveGameManager.Instance.ActiveSaveProfile.m_romInfo.SetROM(pelvisROM, torsoROM);

		UploadROM(ExerciseManager.SensorType.Pelvis, pelvisROM);
		UploadROM(ExerciseManager.SensorType.Torso, torsoROM);
	}

	protected override void RestoreROM(ExerciseManager.SensorType sensorType, RangeOfMotion rom)
	{
		UploadROM(sensorType, rom);
	}

	public override void CaptureROM(ExerciseManager.SensorInputAxis sensorInputAxis, bool positive)
	{
		// The differential has no placement of its own to capture on.
		if (sensorInputAxis.m_sensorType == ExerciseManager.SensorType.Differential)
		{
			return;
		}

		RoMPlane plane;
		switch (sensorInputAxis.m_sensorAxis)
		{
			case ExerciseManager.SensorAxisType.Sagittal:
				plane = positive ? RoMPlane.SagittalPos : RoMPlane.SagittalNeg;
				break;
			case ExerciseManager.SensorAxisType.Coronal:
				plane = positive ? RoMPlane.LateralPos : RoMPlane.LateralNeg;
				break;
			default:
				plane = positive ? RoMPlane.AxialPos : RoMPlane.AxialNeg;
				break;
		}
		m_facade.CaptureRoM(GetPlacement(sensorInputAxis.m_sensorType), plane);
	}

	// Sagittal = flexion (+) / extension (-), Coronal = side bend right (+) / left (-), Transverse = twist left (+) / right (-), in degrees.
	public override float GetRawAngle(ExerciseManager.SensorAxisType sensorAxis, ExerciseManager.SensorType sensorType)
	{
		if (sensorType == ExerciseManager.SensorType.Differential)
		{
			// Example: a pelvis sagittal angle of 20 and a torso angle of 5 give 15.
			return GetRawAngle(sensorAxis, ExerciseManager.SensorType.Pelvis) - GetRawAngle(sensorAxis, ExerciseManager.SensorType.Torso);
		}

		ISensor sensor = GetSensor(sensorType);
		if (sensor == null)
		{
			return 0.0f;
		}
		return GetAxis(new TiltTwist(sensor.OrientationSet.OrientationBody), sensorAxis);
	}

	// The angle scaled to the user's range of motion, in degrees of the library's clipping range of motion.
	public override float GetROMAngle(ExerciseManager.SensorAxisType sensorAxis, ExerciseManager.SensorType sensorType)
	{
		if (m_status != SensorManager.Status.CalibratedAndReading)
		{
			return 0.0f;
		}

		if (sensorType == ExerciseManager.SensorType.Differential)
		{
			return GetROMAngle(sensorAxis, ExerciseManager.SensorType.Pelvis) - GetROMAngle(sensorAxis, ExerciseManager.SensorType.Torso);
		}

		// Filled once per frame in Update, so every call within a frame sees the same scaled
		// value.
		TiltTwist scaled = m_romScaled[(int)sensorType];
		if (scaled == null)
		{
			return 0.0f;
		}

		RangeOfMotion clipping = ToRangeOfMotion(m_facade.GetRomProcessor(GetPlacement(sensorType)).ClippingRoM);
		// Maps 0..1 onto -1..1. Positive values scale by the max angle and negative ones by the
		// size of the min angle. Example: 0.75 with a max of 40 gives 0.5 × 40 = 20°, and 0.25
		// with a min of -30 gives -0.5 × 30 = -15°.
		float value = (GetAxis(scaled, sensorAxis) - 0.5f) * 2.0f;
		return value * ((value >= 0f) ? clipping.m_maxAngles[(int)sensorAxis] : -clipping.m_minAngles[(int)sensorAxis]);
	}

	// The body orientation, turned from the library's right-handed frame (x forward, y left, z up) into Unity's (x right, y up, z forward).
	public override Quaternion GetSensorOrientation(ExerciseManager.SensorType sensorType)
	{
		ISensor sensor = GetSensor(sensorType);
		if (sensor == null)
		{
			return Quaternion.identity;
		}

		Belletro.Common.KinematicMath.Quaternion q = sensor.OrientationSet.OrientationBody;
		return new Quaternion(q.Y, -q.Z, -q.X, q.W);
	}

	public override bool IsScanningForSensors()
	{
		return m_scanInProgress;
	}

	public override SensorManager.Status GetStatus(bool allowCheat)
	{
		return m_status;
	}

	public override string GetCalibrationFailureDescription()
	{
		return m_calibrationFailureDescription;
	}

	public override int GetNumAvailableSensors()
	{
		// Counts every sensor seen since Init, in any state, because entries are only ever added.
		return m_sensorInfo.Count;
	}

	public override bool GetJumpDetected(bool up)
	{
		return up ? m_jumpUp : m_jumpDown;
	}

	public override SensorManager.SensorInfo[] GetAllSensorInfo()
	{
		// A new array holding the same entry objects, so later state changes show through on them.
		return m_sensorInfo.ToArray();
	}

	public override int GetSensorsAvailableLastChangeFrame()
	{
		// Stamped whenever an entry is added or changes state, and by Init and Shutdown.
		return m_sensorsAvailableLastChangeFrame;
	}

	public override SensorManager.SensorInfo GetSensorInfo(ExerciseManager.SensorType sensorType)
	{
		// Any type other than Torso, Differential included, answers with the pelvis sensor.
		ISensor sensor = GetSensor(sensorType == ExerciseManager.SensorType.Torso ? sensorType : ExerciseManager.SensorType.Pelvis);
		return sensor != null ? FindSensorInfo(sensor.Identifier) : null;
	}

	public override bool AreTwoSensorsConnected()
	{
		return m_facade.ConnectedSensors.Length >= 2;
	}

	public override void MakeSensorBlinkFast(string bluetoothUUID, int seconds)
	{
		SensorManager.SensorInfo info = FindSensorInfo(bluetoothUUID);
		ISensor sensor = FindConnectedSensor(bluetoothUUID);
		if (info == null || sensor == null)
		{
			return;
		}

		sensor.BlinkingPattern = BlinkingPatternEnum.FastFlash;
		info.m_blinkTimeRemaining = seconds;
		// Scans also wait for the blink. Example: 5 seconds pushes the next possible scan 5 s
		// ahead, and Update turns the blinking off once those 5 s have counted down.
		m_timeBeforeNextScanIsPossible = Time.realtimeSinceStartup + seconds;
	}

	public override bool SetSensorDisplayName(string bluetoothUUID, string name)
	{
		SensorManager.SensorInfo info = FindSensorInfo(bluetoothUUID);
		// Only connected sensors can be renamed, and the new name is kept only in the entry.
		if (info == null || FindConnectedSensor(bluetoothUUID) == null)
		{
			return false;
		}

		DebugHelpers.Log("Sensor name changed from '{0}' to '{1}'", info.m_name, name);
		info.m_name = name;
		return true;
	}

	public override bool ConnectSensor(string bluetoothUUID)
	{
		SensorManager.SensorInfo info = FindSensorInfo(bluetoothUUID);
		// Refused for unknown sensors, for sensors that are not Disconnected, and once two are
		// connected.
		if (info == null || info.m_state != SensorManager.SensorState.Disconnected || m_facade.ConnectedSensors.Length >= 2)
		{
			return false;
		}

		// Marked Connecting before the library call, so Update counts it until OnSensorConnected
		// or OnSensorFailedToConnect settles it.
		SetSensorState(info, SensorManager.SensorState.Connecting);
		m_facade.ConnectSensor(bluetoothUUID);
		return true;
	}

	public override void DisconnectSensor(string bluetoothUUID)
	{
		SensorManager.SensorInfo info = FindSensorInfo(bluetoothUUID);
		if (info != null)
		{
			// The entry stays Disconnecting until OnSensorDisconnected reports. The sensor is also
			// forgotten in the save data, which is committed at once.
			SetSensorState(info, SensorManager.SensorState.Disconnecting);
			SaveGameManager.Instance.SensorData.ForgetSensor(info.m_serialNumber, info.m_bluetoothUUID);
			SaveGameManager.Instance.CommitSaveGame();
			DispatchRegisteredSensorsChangedEvent();
		}
		// The library is asked to disconnect even when no entry exists.
		m_facade.DisconnectSensor(bluetoothUUID);
	}

	public override void StartGameLevel(string movementName, string subMovementName, string movementMode, int initialDifficulty, bool startPaused)
	{
		m_levelRunning = true;
		m_movementName = movementName;
		m_subMovementName = subMovementName;
		m_movementMode = movementMode;
		m_difficulty = initialDifficulty;

		m_facade.SetExerciseCharacteristics(movementName, subMovementName, movementMode, initialDifficulty);
		// Each level start passes through StartingGame before the facade settles on playing or
		// paused.
		m_facade.SetGameState(GameState.StartingGame);
		m_facade.SetGameState(startPaused ? GameState.OnPause : GameState.PlayingGame);
	}

	public override void SetGameDifficulty(int difficulty)
	{
		m_difficulty = difficulty;
		if (m_levelRunning)
		{
			// Outside a level only the stored difficulty changes, and the next
			// QueryMPIAvailability uses it.
			m_facade.SetExerciseCharacteristics(m_movementName, m_subMovementName, m_movementMode, difficulty);
		}
	}

	public override void SetGamePaused(bool paused)
	{
		if (m_levelRunning)
		{
			// Ignored outside a level, so the state left by SetIdle or PrepareForCalibration
			// stays.
			m_facade.SetGameState(paused ? GameState.OnPause : GameState.PlayingGame);
		}
	}

	public override SensorManager.MovementViolationLevel GetMovementViolationLevel(ExerciseManager.SensorType sensorType, SensorManager.MovementViolationType type)
	{
		// Rows are written by SetViolation and cleared by Update once the hold time has passed.
		return m_violationLevels[(int)sensorType, (int)type];
	}

	// The facade takes the user's path first; its 0-5 stars become the game's 0-1 scale (-1 = no score).
	public override SensorManager.MPIData EndGameLevel(ref Vector2[] idealPathPoints, ref Vector2[] userPathPoints)
	{
		SensorManager.MPIData mpiData = null;
		// Scores only when both paths are non-empty and of equal length, otherwise the result is
		// null. Either way, the level ends and the facade goes idle.
		if (idealPathPoints != null && idealPathPoints.Length > 0 && userPathPoints != null && userPathPoints.Length == idealPathPoints.Length)
		{
			Scores scores = m_facade.GetMovementPerformanceIndices(ToPoints(userPathPoints), ToPoints(idealPathPoints));
			mpiData = new SensorManager.MPIData();
			// Example: 3 stars gives 0.6, and a score the facade leaves empty gives -1.
			mpiData.m_accuracy = ToMPIValue(scores.AccuracyScore);
			mpiData.m_smoothness = ToMPIValue(scores.SmoothnessScore);
			mpiData.m_isolation = ToMPIValue(scores.IsolationScore);
		}

		SetIdle();
		return mpiData;
	}

	// The facade answers for the exercise it is set to: set the one asked about, then the running level's again.
	public override void QueryMPIAvailability(string movementName, string subMovementName, string movementMode, out bool accuracy, out bool smoothness, out bool isolation)
	{
		// Uses the stored difficulty. With no level running, the facade keeps the queried exercise
		// afterwards.
		m_facade.SetExerciseCharacteristics(movementName, subMovementName, movementMode, m_difficulty);
		m_facade.GetAvailableMpi(out accuracy, out smoothness, out isolation);
		if (m_levelRunning)
		{
			m_facade.SetExerciseCharacteristics(m_movementName, m_subMovementName, m_movementMode, m_difficulty);
		}
	}

	public override bool IsEnvironmentUnreliable()
	{
		// One unreliable connected sensor is enough. With none connected, the answer is false.
		foreach (ISensor sensor in m_facade.ConnectedSensors)
		{
			if (!sensor.OrientationSet.IsDataReliable)
			{
				return true;
			}
		}
		return false;
	}

	public override string[] GetDebugStrings(SensorManager.DebugListType debugType, int arrayLength)
	{
		List<string> names = new List<string>();
		switch (debugType)
		{
			case SensorManager.DebugListType.Discovered:
				names = GetListOfDiscoveredSensors();
				break;
			case SensorManager.DebugListType.Connecting:
				names = GetConnectingSensors();
				break;
			case SensorManager.DebugListType.Connected:
				names = GetListOfConnectedSensors();
				break;
		}

		// Always exactly arrayLength entries: extra names are dropped and missing ones filled.
		// Example: length 3 with one connected sensor gives its name and two "No Sensor".
		string[] array = new string[arrayLength];
		for (int i = 0; i < arrayLength; ++i)
		{
			array[i] = i < names.Count ? names[i] : "No Sensor";
		}
		return array;
	}

	public override void SetIdle()
	{
		m_levelRunning = false;
		// Ends the level, so later difficulty and pause changes no longer reach the facade.
		m_facade.SetGameState(GameState.Idle);
	}

	public override void StartCaptureROM()
	{
		m_facade.SetGameState(GameState.RoMCapture);
	}

	public override List<string> GetListOfDiscoveredSensors()
	{
		// Every Disconnected entry counts, sensors that were connected before included.
		return GetSensorNames(SensorManager.SensorState.Disconnected);
	}

	public override List<string> GetConnectingSensors()
	{
		return GetSensorNames(SensorManager.SensorState.Connecting);
	}

	public override List<string> GetListOfConnectedSensors()
	{
		return GetSensorNames(SensorManager.SensorState.Connected);
	}

	// Reads the connected sensors from the library again.
	public ISensor[] RefreshConnectedSensors()
	{
		// Nothing is cached; each call reads the facade's current array.
		return m_facade.ConnectedSensors;
	}

	// Helpers.
	private ISensor GetSensor(ExerciseManager.SensorType sensorType)
	{
		// Every type other than Torso maps to the pelvis sensor.
		return sensorType == ExerciseManager.SensorType.Torso ? m_facade.TrunkSensor : m_facade.PelvisSensor;
	}

	private static SensorPlacement GetPlacement(ExerciseManager.SensorType sensorType)
	{
		return sensorType == ExerciseManager.SensorType.Torso ? SensorPlacement.Trunk : SensorPlacement.Pelvis;
	}

	private static float GetAxis(TiltTwist tiltTwist, ExerciseManager.SensorAxisType sensorAxis)
	{
		switch (sensorAxis)
		{
			case ExerciseManager.SensorAxisType.Sagittal:
				return tiltTwist.Sagittal;
			case ExerciseManager.SensorAxisType.Coronal:
				return tiltTwist.Lateral;
			default:
				return tiltTwist.Axial;
		}
	}

	private ISensor FindConnectedSensor(string bluetoothUUID)
	{
		foreach (ISensor sensor in m_facade.ConnectedSensors)
		{
			if (sensor.Identifier == bluetoothUUID)
			{
				return sensor;
			}
		}
		return null;
	}

	private SensorManager.SensorInfo FindSensorInfo(string bluetoothUUID)
	{
		// Entries are matched by Bluetooth UUID, and the first match wins.
		return m_sensorInfo.Find(info => info.m_bluetoothUUID == bluetoothUUID);
	}

	// The sensor's entry, made as a disconnected sensor on first sight.
	private SensorManager.SensorInfo GetOrAddSensorInfo(string bluetoothUUID)
	{
		SensorManager.SensorInfo info = FindSensorInfo(bluetoothUUID);
		if (info == null)
		{
			// Serial number and name start from the UUID. OnSensorConnected replaces the serial
			// number once the library reports one.
			info = new SensorManager.SensorInfo();
			info.m_bluetoothUUID = bluetoothUUID;
			info.m_serialNumber = bluetoothUUID;
			info.m_name = SensorManager.FormatSensorName(bluetoothUUID);
			info.m_state = SensorManager.SensorState.Disconnected;
			m_sensorInfo.Add(info);
			m_sensorsAvailableLastChangeFrame = Time.frameCount;
		}
		return info;
	}

	private void SetSensorState(SensorManager.SensorInfo info, SensorManager.SensorState state)
	{
		info.m_state = state;
		// Every state change also stamps the frame returned by GetSensorsAvailableLastChangeFrame.
		m_sensorsAvailableLastChangeFrame = Time.frameCount;
	}

	private List<string> GetSensorNames(SensorManager.SensorState state)
	{
		List<string> names = new List<string>();
		foreach (SensorManager.SensorInfo info in m_sensorInfo)
		{
			if (info.m_state == state)
			{
				names.Add(info.m_name);
			}
		}
		return names;
	}

	private SavedSensorData.SensorData[] GetConnectedSensorData()
	{
		List<SavedSensorData.SensorData> connectedSensorData = new List<SavedSensorData.SensorData>();
		foreach (SensorManager.SensorInfo info in m_sensorInfo)
		{
			if (info.m_state == SensorManager.SensorState.Connected)
			{
				// Only entries that are Connected at call time are included. OnSensorConnected
				// marks its sensor first, so that sensor is in the list.
				connectedSensorData.Add(ToSensorData(info));
			}
		}
		return connectedSensorData.ToArray();
	}

	private static SavedSensorData.SensorData ToSensorData(SensorManager.SensorInfo info)
	{
		SavedSensorData.SensorData data = new SavedSensorData.SensorData();
		data.m_blueToothID = info.m_bluetoothUUID;
		data.m_sensorID = info.m_serialNumber;
		return data;
	}

	private int GetSignalStrengthFrame(float strength)
	{
		// The result is the index of the first threshold the strength reaches. Example: -65 dBm
		// misses -50 and -60 and meets -70, giving 2, while -40 gives 0. Values below the last
		// threshold stay 0.
		int signalFrame = 0;
		for (int i = 0; i < m_signalThreshholds.Length; ++i)
		{
			if (strength >= m_signalThreshholds[i])
			{
				signalFrame = i;
				break;
			}
		}
		return signalFrame;
	}

	// The game's range of motion holds min/max angles per axis (x sagittal, y coronal, z transverse); the library's holds magnitudes per direction.
	private static RoM ToRoM(RangeOfMotion rom)
	{
		// Example: sagittal min -30 and max 45 give Extension 30 and Flexion 45, and
		// ToRangeOfMotion maps them back to -30 and 45.
		RoM result = new RoM();
		result.Flexion = rom.m_maxAngles.x;
		result.Extension = -rom.m_minAngles.x;
		result.LateralRight = rom.m_maxAngles.y;
		result.LateralLeft = -rom.m_minAngles.y;
		result.AxialLeft = rom.m_maxAngles.z;
		result.AxialRight = -rom.m_minAngles.z;
		return result;
	}

	private static RangeOfMotion ToRangeOfMotion(RoM rom)
	{
		RangeOfMotion result = new RangeOfMotion();
		result.m_maxAngles = new SerializableVector3(rom.Flexion, rom.LateralRight, rom.AxialLeft);
		result.m_minAngles = new SerializableVector3(-rom.Extension, -rom.LateralLeft, -rom.AxialRight);
		return result;
	}

	private static Point[] ToPoints(Vector2[] points)
	{
		return Array.ConvertAll(points, point => new Point(point.x, point.y));
	}

	private static float ToMPIValue(int? stars)
	{
		return stars.HasValue ? stars.Value / 5.0f : -1.0f;
	}

	// Library reports, from its threads, queued for Update.
	private void Post(Action callback)
	{
		lock (m_pendingCallbacks)
		{
			// The delegate methods below touch nothing but this queue; the work inside each lambda
			// runs later in Update.
			m_pendingCallbacks.Enqueue(callback);
		}
	}

	void IControllerDelegate.OnSensorsDiscovered(Dictionary<string, int> sensorsDiscovered)
	{
		Post(() =>
		{
			// A discovery report ends the scan before the three-second timeout.
			m_scanInProgress = false;
			foreach (KeyValuePair<string, int> sensor in sensorsDiscovered)
			{
				// New sensors are added as Disconnected, where Update's auto-connect can consider
				// them. Known ones keep their state and only get fresh signal values.
				SensorManager.SensorInfo info = GetOrAddSensorInfo(sensor.Key);
				info.m_signalStrength = sensor.Value;
				info.m_signalStrengthFrame = GetSignalStrengthFrame(sensor.Value);
			}
		});
	}

	void IControllerDelegate.OnSensorConnected(ISensor sensor)
	{
		Post(() =>
		{
			SensorManager.SensorInfo info = GetOrAddSensorInfo(sensor.Identifier);
			if (!string.IsNullOrEmpty(sensor.SerialNumber))
			{
				// An empty serial number keeps the earlier one, which is the UUID for a sensor
				// first seen here.
				info.m_serialNumber = sensor.SerialNumber;
			}
			// Marked Connected before GetConnectedSensorData runs, so the remembered list includes
			// this sensor.
			SetSensorState(info, SensorManager.SensorState.Connected);

			SaveGameManager.Instance.SensorData.RememberSensor(ToSensorData(info), GetConnectedSensorData());
			SaveGameManager.Instance.CommitSaveGame();
			DispatchRegisteredSensorsChangedEvent();
		});
	}

	void IControllerDelegate.OnSensorFailedToConnect(string identifier)
	{
		Post(() =>
		{
			DebugHelpers.LogWarning("SENSORS: sensor {0} failed to connect", identifier);
			// Back to Disconnected, so auto-connect may try this sensor again on a later frame.
			SetSensorState(GetOrAddSensorInfo(identifier), SensorManager.SensorState.Disconnected);
		});
	}

	void IControllerDelegate.OnSensorDisconnected(string identifier, int reasonCode, string reason)
	{
		Post(() =>
		{
			DebugHelpers.Log("SENSORS: sensor {0} disconnected ({1} {2})", identifier, reasonCode, reason);
			SetSensorState(GetOrAddSensorInfo(identifier), SensorManager.SensorState.Disconnected);
		});
	}

	void IControllerDelegate.OnBatteryLowWarning(ISensor sensor)
	{
		Post(() => DebugHelpers.LogWarning("SENSORS: battery low on sensor {0} ({1}%)", sensor.Identifier, sensor.BatteryLevel));
	}

	void IControllerDelegate.OnRadioSignalLowWarning(ISensor sensor)
	{
		Post(() => DebugHelpers.LogWarning("SENSORS: radio signal low on sensor {0}", sensor.Identifier));
	}

	void IControllerDelegate.OnSensorInactive(ISensor sensor)
	{
		Post(() => DebugHelpers.Log("SENSORS: sensor {0} is inactive", sensor.Identifier));
	}

	// The library does not say which part failed its self-test: the message is shown without naming one.
	void IControllerDelegate.OnSelfTestFault(ISensor sensor)
	{
		Post(() => SensorManager.Instance.TriggerSelfTestFault(sensor.SerialNumber, true, true, true));
	}

	void IControllerDelegate.OnDonglePlugStateChanged(bool pluggedUnplugged)
	{
		Post(() => DebugHelpers.Log("SENSORS: radio {0}", pluggedUnplugged ? "on" : "off"));
	}

	void ICalibratorDelegate.OnCalibrationCompleted(CalibrationResult result)
	{
		Post(() =>
		{
			DebugHelpers.Log("SENSORS: calibration completed: {0}", result);
			// A cancelled calibration, or one whose status changed meanwhile, has its result
			// dropped and the status left as it is.
			if (m_calibrationCancelled || m_status != SensorManager.Status.Calibrating)
			{
				return;
			}

			// A magnetic disturbance warning still counts as success.
			if (result == CalibrationResult.Success || result == CalibrationResult.SuccessWithMagneticDisturbanceWarning)
			{
				m_status = SensorManager.Status.CalibratedAndReading;

				// The library starts from its default range of motion: give it the user's.
				SaveProfileROMInfo romInfo = SaveGameManager.Instance.ActiveSaveProfile.m_romInfo;
				// With no saved history, the library keeps its default range of motion.
				if (romInfo.m_romHistory.Count > 0)
				{
					RestoreROM(ExerciseManager.SensorType.Pelvis, romInfo.GetSensorROM(ExerciseManager.SensorType.Pelvis, true));
					RestoreROM(ExerciseManager.SensorType.Torso, romInfo.GetSensorROM(ExerciseManager.SensorType.Torso, true));
				}
			}
			else
			{
				m_status = SensorManager.Status.CalibrationFailed;
				// The result's enum name serves as the failure text.
				m_calibrationFailureDescription = result.ToString();
			}
		});
	}

	void IIdentifierDelegate.OnIMUSensorIdentification(ISensor sensor)
	{
		Post(() => DebugHelpers.Log("SENSORS: trunk sensor is {0}", sensor.Identifier));
	}

	void IIdentifierDelegate.OnIMUSensorIdentificationFailed(string reason)
	{
		Post(() => DebugHelpers.LogWarning("SENSORS: trunk sensor not identified: {0}", reason));
	}

	void IMovementMonitorDelegate.OnSmoothnessViolation(Dictionary<string, SmoothnessViolation> violatingRulesSensors)
	{
		Post(() =>
		{
			// Each report replaces the earlier levels of its type rather than adding to them, and
			// restarts the hold time checked in Update.
			ClearViolations(SensorManager.MovementViolationType.Smoothness);
			m_violationReportTimes[(int)SensorManager.MovementViolationType.Smoothness] = Time.realtimeSinceStartup;
			foreach (KeyValuePair<string, SmoothnessViolation> violation in violatingRulesSensors)
			{
				SetViolation(violation.Key, SensorManager.MovementViolationType.Smoothness, violation.Value.ViolationDegree);
			}
		});
	}

	void IMovementMonitorDelegate.OnIsolationViolation(Dictionary<string[], IsolationViolation> violatingRulesSensors)
	{
		Post(() =>
		{
			ClearViolations(SensorManager.MovementViolationType.Isolation);
			m_violationReportTimes[(int)SensorManager.MovementViolationType.Isolation] = Time.realtimeSinceStartup;
			foreach (KeyValuePair<string[], IsolationViolation> violation in violatingRulesSensors)
			{
				// The worst of the three axis degrees, by numeric value, counts for every sensor
				// the rule names.
				ViolationDegree degree = (ViolationDegree)Math.Max((int)violation.Value.SagittalViolationDegree, Math.Max((int)violation.Value.LateralViolationDegree, (int)violation.Value.AxialViolationDegree));
				foreach (string sensorId in violation.Key)
				{
					SetViolation(sensorId, SensorManager.MovementViolationType.Isolation, degree);
				}
			}
		});
	}

	private void ClearViolations(SensorManager.MovementViolationType type)
	{
		for (int i = 0; i < m_violationLevels.GetLength(0); ++i)
		{
			m_violationLevels[i, (int)type] = SensorManager.MovementViolationLevel.None;
		}
	}

	// A violation counts for the sensor's body part, at the highest degree reported for it.
	private void SetViolation(string sensorId, SensorManager.MovementViolationType type, ViolationDegree degree)
	{
		for (int i = 0; i < 2; ++i)
		{
			ISensor sensor = GetSensor((ExerciseManager.SensorType)i);
			// A level only rises, so a lower degree for the same sensor leaves the higher one. The
			// degree becomes a level by its number, so both enums need matching values. Only the
			// pelvis and trunk sensors are matched.
			if (sensor != null && sensor.Identifier == sensorId && (int)degree > (int)m_violationLevels[i, (int)type])
			{
				m_violationLevels[i, (int)type] = (SensorManager.MovementViolationLevel)(int)degree;
			}
		}
	}

	void IGestureRecognizerDelegate.OnGestureDetected(GestureDirection direction)
	{
		Post(() =>
		{
			// Any direction other than Up counts as down.
			if (direction == GestureDirection.Up)
			{
				m_jumpUp = true;
			}
			else
			{
				m_jumpDown = true;
			}
		});
	}

	// Library logging onto the game's.
	void ILogger.Info(string messageFormat, params object[] parameters)
	{
		DebugHelpers.Log(messageFormat, parameters);
	}

	void ILogger.Warn(string messageFormat, params object[] parameters)
	{
		DebugHelpers.LogWarning(messageFormat, parameters);
	}

	void ILogger.Error(string messageFormat, Exception exc, params object[] parameters)
	{
		// The message is logged first, then the exception separately.
		DebugHelpers.LogError(messageFormat, parameters);
		DebugHelpers.LogException(exc);
	}

	void ILogger.Info(string caption, string messageFormat, params object[] parameters)
	{
		// The caption goes in front of the message, joined by ": ".
		DebugHelpers.Log(caption + ": " + messageFormat, parameters);
	}

	void ILogger.Warn(string caption, string messageFormat, params object[] parameters)
	{
		DebugHelpers.LogWarning(caption + ": " + messageFormat, parameters);
	}

	void ILogger.Error(string caption, string messageFormat, Exception exc, params object[] parameters)
	{
		DebugHelpers.LogError(caption + ": " + messageFormat, parameters);
		DebugHelpers.LogException(exc);
	}

	void ILogger.TraceStart(string messageFormat, params object[] parameters)
	{
		DebugHelpers.Log("Start: " + messageFormat, parameters);
	}

	void ILogger.TraceStop(string messageFormat, params object[] parameters)
	{
		DebugHelpers.Log("Stop: " + messageFormat, parameters);
	}
}
}
