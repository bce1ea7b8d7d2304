/*
 * Stands in for the real sensor system, so that the game runs with no hardware and with angles,
 * jumps and calibration driven by Unity input axes, buttons and the mouse. Init builds a fixed
 * pool of four fake sensors, all Disconnected, plus a fake raw range of motion per sensor type and
 * a table of assembly versions. Update then moves everything on each frame: the calibration
 * countdown, connect and disconnect timeouts, random signal and battery changes, scan periods, and
 * automatic connection of preferred sensors. The first two sensors to finish connecting become
 * torso, then pelvis, and any disconnect drops status back to NotEnoughSensors. Init must run
 * before Update and the list queries, because it creates the lists they reuse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using UnityEngine;

namespace ValedoHome
{
// Implementation of the SensorManager API for the unity runtime, pretending that Sensors are present but
// using keyboard and mouse input to drive the responses.
public class SensorManagerInterfaceFake : SensorManagerInterface
{
	// Maximum number of sensors that will appear connected.
	private const int MAX_SENSORS = 4;

	// The length of time to pretend connecting to a sensor before it shows as connected (and can be considered pelvis/torso).
	private const float SENSOR_CONNECT_TIMEOUT_SECONDS = 0.0001f;

	// The length of time to pretend one stays connected once squaring up to two sensors as pelvis/torso.
	private const float SENSOR_DISCONNECT_TIMEOUT_SECONDS = 1.5f;
	
	// Array of threshholds to pretend signal strength frame based on each signal strength.
	private float[] m_signalThreshholds = new float[] { -50, -60, -70, -100, -10000000 };
	
	// Current fake status.
	private SensorManager.Status m_status = SensorManager.Status.NotEnoughSensors;
	
	// Whether the management screen is being viewed.
	private bool m_managementScreenOpen = false;

	// Pretend sensor information.
	private SensorManager.SensorInfo[] m_testSensorInfo = new SensorManager.SensorInfo[0];
	
	// Sensor we're using for the torso
	private int m_torsoIndex = -1;
	
	// Sensor we're using for the pelvis
	private int m_pelvisIndex = -1;

	// Frame number when Sensors last appeared or disappeared.
	private int m_sensorsAvailableLastChangeFrame = -1;

	// Used to tell when calibration is done.
	private float m_performingCalibrationTimer = 0f;
	
	/// <summary>
	/// Returned as is by GetVersionString; nothing in this class assigns it after construction.
	/// </summary>
	private string m_versionString = string.Empty;
	/// <summary>
	/// Maps each assembly file name (no directory) to its version string. Init fills it with Add,
	/// which throws on a key already present, so Init is expected to run once per instance.
	/// </summary>
	private Dictionary<string, string> versionDictionary = new Dictionary<string, string>();
	
	// Is a sensor scan in progress?
	private bool m_scanInProgress = false;
	
	// Tracks whether we need to rescan for more sensors or not.
	private float m_timeSinceLastScan = 0f;
	
	// Arbitrary time before scanning will discover more sensors.
	private float m_timeBeforeNextScanIsPossible = 0f;
	
	// List of sensors needing disconnection.
	private List<string> m_pendingBluetoothUUIDDisconnects = new List<string>(); 
	
	// The next unique serial number to use when discovering sensors.
	private int m_nextSerialNumber = 0;

	/// <summary>
	/// Buffers reused by the GetListOf and GetConnecting methods: each call clears and refills its
	/// list and returns the same instance, so a caller's earlier result changes on the next call.
	/// They stay null until Init.
	/// </summary>
	List<string> listOfDiscoveredSensors;
	List<string> listOfConnectedSensors;
	List<string> listOfConnectingSensors;

	// Implementations of SensorManagerInterface members.
	public SensorManagerInterfaceFake() {
	}

	/// <summary>
	/// Indexed by (int)SensorType, so only two sensor types can index it. Differential is handled
	/// before indexing in GetRawAngle and GetROMAngle.
	/// </summary>
	private RangeOfMotion[] m_fakeRawRangeOfMotion = new RangeOfMotion[2];

	public override void Init()
	{
		// Initialize fake raw rom...


		for (int i = 0; i < m_fakeRawRangeOfMotion.Length; ++i)
		{
			// Each slot gets its own instance before Init writes its limits.
			m_fakeRawRangeOfMotion[i] = new RangeOfMotion();
		}

		// Slot 0 gets a symmetric range of -20 to 20 on every axis. Slot 1 is asymmetric, for
		// example x spans -10 to 60, so positive and negative input on that axis scale
		// differently.
		m_fakeRawRangeOfMotion[0].m_maxAngles.x = 20;
		m_fakeRawRangeOfMotion[0].m_minAngles.x = -20;
		m_fakeRawRangeOfMotion[0].m_maxAngles.y = 20;
		m_fakeRawRangeOfMotion[0].m_minAngles.y = -20;
		m_fakeRawRangeOfMotion[0].m_maxAngles.z = 20;
		m_fakeRawRangeOfMotion[0].m_minAngles.z = -20;

		m_fakeRawRangeOfMotion[1].m_maxAngles.x = 60;
		m_fakeRawRangeOfMotion[1].m_minAngles.x = -10;
		m_fakeRawRangeOfMotion[1].m_maxAngles.y = 50;
		m_fakeRawRangeOfMotion[1].m_minAngles.y = -50;
		m_fakeRawRangeOfMotion[1].m_maxAngles.z = 30;
		m_fakeRawRangeOfMotion[1].m_minAngles.z = -30;






		// Become active.
		m_status = SensorManager.Status.NotEnoughSensors;

		// Create sensors, but don't pretend they've been discovered yet.
		
		m_testSensorInfo = new SensorManager.SensorInfo[ MAX_SENSORS ];
		
		// Every sensor starts Disconnected, which the list and debug queries report as discovered.
		// The "x24" format writes the serial as lowercase hex padded to 24 digits, so serial 10
		// becomes 22 zeros followed by "0a".
		for (int i = 0; i < m_testSensorInfo.Length; ++i)
		{
			SensorManager.SensorInfo testSensorInfo = new SensorManager.SensorInfo();
			
			testSensorInfo.m_bluetoothUUID	= System.Guid.NewGuid().ToString("D");
			testSensorInfo.m_serialNumber	= (m_nextSerialNumber++).ToString("x24");
			testSensorInfo.m_name			= SensorManager.FormatSensorName(testSensorInfo.m_serialNumber); 
			testSensorInfo.m_state			= SensorManager.SensorState.Disconnected;
			// The integer Random.Range excludes its upper bound, so battery is 60 to 100 and
			// signal strength is -100 to -40.
			testSensorInfo.m_batteryLevel	= UnityEngine.Random.Range(60, 101);
			testSensorInfo.m_signalStrength = UnityEngine.Random.Range(-100, -39);
			testSensorInfo.m_signalStrengthFrame = GetSignalStrengthFrame(testSensorInfo.m_signalStrength);
			testSensorInfo.m_sensorFlagState = "-1";

			m_testSensorInfo[ i ] = testSensorInfo;
		}

		// Track change in number of sensors.
		m_sensorsAvailableLastChangeFrame = Time.frameCount;

		string path;

		// The plugin folder differs between the editor and a built player.
		if (Application.isEditor)
		{
			path = Application.dataPath + "/SensorAPI/Plugins";
		}
		else
		{
			path = Application.dataPath + "/Managed";
		}

		// GetFiles lists only files directly in that folder, not in subfolders.
		string[] files = System.IO.Directory.GetFiles(path);

		foreach (string file in files)
		{
			// Files ending in DS_Store or meta are skipped. Every other file goes to
			// Assembly.LoadFrom, which throws if the file is not a .NET assembly.
			if (file.EndsWith("DS_Store") || file.EndsWith("meta"))
			{
				continue;
			}

			Assembly assembly = Assembly.LoadFrom(file);
			// Gets an AssemblyName instance from the above assembly variable
			AssemblyName assemblyName = assembly.GetName();
			// Gets the Version object from AssemblyName instance
			string asmVersionString = assemblyName.Version.ToString();

			versionDictionary.Add(System.IO.Path.GetFileName(file), asmVersionString);

			Debug.Log ("File name: " + System.IO.Path.GetFileName(file));
			Debug.Log ("Version String: " + asmVersionString);
		}

		listOfDiscoveredSensors = new List<string>();
		listOfConnectedSensors = new List<string>();
		listOfConnectingSensors = new List<string>();
	}

	/// <summary>
	/// Only the status and the change frame are updated; sensor states and the torso and pelvis
	/// roles stay as they were.
	/// </summary>
	public override void Shutdown()
	{
		m_status = SensorManager.Status.Disabled;

		// Track change in number of sensors.
		m_sensorsAvailableLastChangeFrame = Time.frameCount;
	}

	public override void Update()
	{
		float deltaTime = RealTime.deltaTime;
		// Scans are timed by this accumulator, and it is reset whenever a new scan starts.
		m_timeSinceLastScan += deltaTime;
		
		// Check if we're performing the calibration and our timer has run out
		if (m_performingCalibrationTimer > 0.0f)
		{
			// The timer is set by PerformSensorCalibration. With a countdown of 10 it holds 3
			// seconds, and the outcome is decided on the frame it reaches zero.
			m_performingCalibrationTimer -= deltaTime;
			if (m_performingCalibrationTimer <= 0.0f)
			{
				m_performingCalibrationTimer = 0.0f;

				// If something changed the status during the countdown, for example a disconnect
				// setting NotEnoughSensors, calibration fails instead of succeeding.
				if (m_status == SensorManager.Status.Calibrating)
				{
					m_status = SensorManager.Status.CalibratedAndReading;
                    AudioController.Play("go_beep", 1.0f);
				}
				else
				{
					m_status = SensorManager.Status.CalibrationFailed;
				}

				// Register that a button press has occurred when leaving the state.
				if (Input.GetMouseButton(0))
				{
					m_status = SensorManager.Status.CalibrationFailed;
				}
			}
		}	
		
		// Update sensors.
		for (int i = 0; i < m_testSensorInfo.Length; ++i)
		{
			// SensorInfo is a reference type (GetSensorInfo can return null for it), so changes
			// made through this local land in the array element.
			SensorManager.SensorInfo testSensorInfo = m_testSensorInfo[ i ];
			
			// Count down quick blink times.
			if (testSensorInfo.m_blinkTimeRemaining > 0.0f)
			{
				testSensorInfo.m_blinkTimeRemaining = Mathf.Max(0f, testSensorInfo.m_blinkTimeRemaining - deltaTime);
			}
			
			// Count down time for connection and disconnection.
			switch (testSensorInfo.m_state)
			{
				// A Disconnecting sensor counts down its timeout (1.5 seconds when set by
				// DisconnectSensor_Internal) and then becomes Disconnected. A timeout already at
				// zero leaves it Disconnecting.
				case SensorManager.SensorState.Disconnecting:
					if (testSensorInfo.m_timeoutRemaining > 0.0f)
					{
						testSensorInfo.m_timeoutRemaining -= deltaTime;
						if (testSensorInfo.m_timeoutRemaining <= 0.0f)
						{
							testSensorInfo.m_state = SensorManager.SensorState.Disconnected;
						}
					}
					break;
				// The connect timeout is 0.0001 seconds, so a sensor finishes connecting on the
				// next Update. The first to finish takes the torso role and the second the pelvis
				// role; a third Connected sensor gets neither.
				case SensorManager.SensorState.Connecting:
					if (testSensorInfo.m_timeoutRemaining > 0.0f)
					{
						testSensorInfo.m_timeoutRemaining -= deltaTime;
						if (testSensorInfo.m_timeoutRemaining <= 0.0f)
						{
							testSensorInfo.m_state = SensorManager.SensorState.Connected;
							
							// Become torso or pelvis sensor if we don't already have two.
							if (m_torsoIndex == -1)
							{
								m_torsoIndex = i;
							}
							else if (m_pelvisIndex == -1)
							{
								m_pelvisIndex = i;
							}
							
							// If we are squared up, advance status
							if (m_torsoIndex >= 0 && m_pelvisIndex >= 0)
							{
								m_status = SensorManager.Status.NotCalibrated;
							}
						}
					}
					break;
			}
			
			// Simulate variable signal strength
			if (UnityEngine.Random.Range(0, 1000) < 5)
			{
				testSensorInfo.m_signalStrength = UnityEngine.Random.Range(-100, -39);
				testSensorInfo.m_signalStrengthFrame = GetSignalStrengthFrame(testSensorInfo.m_signalStrength);
			}

			// Simulate variable battery level
			if (UnityEngine.Random.Range(0, 8000) < 2)
			{
				testSensorInfo.m_batteryLevel--;
				
				// Battery dies randomly. Deal with repercussions.
				if (testSensorInfo.m_batteryLevel < 5)
				{
					DisconnectSensor_Internal(testSensorInfo.m_bluetoothUUID, false);
					testSensorInfo.m_state = SensorManager.SensorState.Disconnected;
					testSensorInfo.m_timeoutRemaining = 0.0f;
				}
			}

			// Simulate a new sensor appearing randomly. Take over battery level and signal strength, and potentially the name.
			if (testSensorInfo.m_state == SensorManager.SensorState.Disconnected)
			{
				if (UnityEngine.Random.Range(0, 8000) < 2)
				{
					testSensorInfo.m_batteryLevel = UnityEngine.Random.Range(60, 101);

					if (UnityEngine.Random.Range(0, 8000) < 4000)
					{
						testSensorInfo.m_bluetoothUUID = System.Guid.NewGuid().ToString("D");
						testSensorInfo.m_serialNumber = (m_nextSerialNumber++).ToString("x24");
						testSensorInfo.m_name = SensorManager.FormatSensorName(testSensorInfo.m_serialNumber); 
					}
				}
			}
		}
		
		
		// If a major scan is in progress, count down to scan completion. This returns control to internal sensor logic processing
		// to start finding and connecting to sensors. If we called DisconnectSensor_Internal during this time, we would not be
		// able to do so as expected.
		if (m_scanInProgress)
		{
			// A scan lasts 3 seconds from when it started, since starting a scan resets the
			// accumulator.
			if (m_timeSinceLastScan >= 3.0f)
			{
				m_scanInProgress = false;
			}
		}
		
		// If a major scan is not in progress, process any pending disconnects and look for new sensors to connect in the background.
		if (!m_scanInProgress)
		{
			// Process disconnects that wanted to happen during the earlier scan
			if (m_pendingBluetoothUUIDDisconnects.Count > 0)
			{
				// Queued disconnects go through the public DisconnectSensor, so each queued sensor
				// is also forgotten in save data.
				List<string> bluetoothUUIDs = new List<string>(m_pendingBluetoothUUIDDisconnects);
				m_pendingBluetoothUUIDDisconnects.Clear();
				foreach (string bluetoothUUID in bluetoothUUIDs)
				{
					DisconnectSensor(bluetoothUUID);
				}
			}

            // Auto-connect runs only while the management screen is open or a role is still empty.
            // Roles are assigned in a later Update, so the break below fires only if both roles
            // were already filled. Otherwise every Disconnected preferred sensor can be set
            // Connecting in one pass.
            if (m_managementScreenOpen || !AreTwoSensorsConnected())
            {
                // Look for a sensor needing connection.
                for (int i = 0; i < m_testSensorInfo.Length; ++i)
                {
                    SensorManager.SensorInfo testSensorInfo = m_testSensorInfo[i];
                    
                    if (testSensorInfo.m_state != SensorManager.SensorState.Disconnected)
                    {
                        continue;
                    }
                    if (!SaveGameManager.Instance.SensorData.IsPreferredSensor(testSensorInfo.m_serialNumber, testSensorInfo.m_bluetoothUUID))
                    {
                        continue;
                    }
                    if (!ConnectSensor(testSensorInfo.m_bluetoothUUID))
                    {
                        continue;
                    }
                    if (AreTwoSensorsConnected())
                    {
                        break;
                    }
                }

                // If enough time has passed and it's worth searching for new sensors without interfering with an ongoing scan, rescan
                if (Time.realtimeSinceStartup >= m_timeBeforeNextScanIsPossible &&
                    m_timeSinceLastScan >= 1.0f)
                {
                    m_scanInProgress = true;
                    m_timeSinceLastScan = 0.0f;
                }
            }
		}
	}

	public override string GetVersionString()
	{
		return m_versionString; 
	}

	public override Dictionary<string, string> GetVersionDictionary()
	{
		return versionDictionary;
	}

	/// <summary>
	/// This implementation always reports fake mode, and SetFakeSensorMode ignores its argument.
	/// </summary>
	public override bool GetFakeSensorMode()
	{
		return true;
	}

	public override void SetFakeSensorMode(bool enabled)
	{
	}

	public override void SetApplicationPaused(bool paused)
	{
		// If unfocusing and the unfocus-to-disconnect flag is set, dump all Sensors.
		if (paused)
		{
			// While paused with the cheat flag set, every sensor is dropped but stays remembered
			// in save data. Each ends Disconnecting or Disconnected, depending on whether a scan
			// is running.
			if (CheatVariables.UnfocusDisconnectsFakeSensors)
			{
				for (int i = 0; i < m_testSensorInfo.Length; ++i)
				{
					DisconnectSensor_Internal(m_testSensorInfo[i].m_bluetoothUUID, false);
				}
			}		
		}
	}

	public override void SetSensorManagementScreenOpen(bool open)
	{
		m_managementScreenOpen = open;
	}

	public override void PrepareForCalibration(bool preparing, bool isInGame)
	{
	}

	/// <summary>
	/// The call is ignored only while NotEnoughSensors; any other status, even a finished
	/// calibration, restarts it. The countdown is cut to 30%, so 5 becomes 1.5 seconds. A countdown
	/// of 0 leaves the timer at zero, so Update never settles the Calibrating status.
	/// </summary>
	public override void PerformSensorCalibration(int countdownDuration, bool rangeOfMotionCalibration)
	{
		if (m_status == SensorManager.Status.NotEnoughSensors)
		{
			return;
		}

		m_status = SensorManager.Status.Calibrating;
		m_performingCalibrationTimer = countdownDuration * 0.3f; // Pretend it is fast with 30% of the actual value
	}

	/// <summary>
	/// Only the timer is zeroed. The status is left as it was, so a Calibrating status stays until
	/// something else changes it.
	/// </summary>
	public override void CancelCalibration()
	{		
		m_performingCalibrationTimer = 0f;
	}

	public override void LogSensorActivation()
	{
	}


	/// <summary>
	/// Clamps the user's range to the fake raw range per axis, taking the smaller maximum and the
	/// larger minimum. For example, a user max of 80 against a raw max of 60 stores 60, and a user
	/// min of -5 against a raw min of -10 stays -5.
	/// </summary>
	private void UploadROM(ExerciseManager.SensorType sensorType, RangeOfMotion rom)
	{
		RangeOfMotion validatedROM = new RangeOfMotion();
		RangeOfMotion rawROM = m_fakeRawRangeOfMotion[(int)sensorType];

		for (int i = 0; i < 3; ++i)
		{
			validatedROM.m_maxAngles[i] = Mathf.Min(rom.m_maxAngles[i], rawROM.m_maxAngles[i]);
			validatedROM.m_minAngles[i] = Mathf.Max(rom.m_minAngles[i], rawROM.m_minAngles[i]);
		}
		
		SaveGameManager.Instance.ActiveSaveProfile.m_romInfo.SetROMInGame(sensorType, validatedROM);
	}

	// Saves the user's range of motion data
	public override void SaveROM(RangeOfMotion pelvisROM, RangeOfMotion torsoROM)
	{
		// The unclamped pair is stored first; the calls below then store a clamped copy per sensor
		// through SetROMInGame. These calls pick the SensorType overload, not this method.
		SaveGameManager.Instance.ActiveSaveProfile.m_romInfo.SetROM(pelvisROM, torsoROM);

		SaveROM(ExerciseManager.SensorType.Pelvis, pelvisROM);
		SaveROM(ExerciseManager.SensorType.Torso, torsoROM);
	}

	protected void SaveROM(ExerciseManager.SensorType sensorType, RangeOfMotion rom)
	{
		UploadROM(sensorType, rom);
	}

	protected override void RestoreROM(ExerciseManager.SensorType sensorType, RangeOfMotion rom)
	{
		UploadROM(sensorType, rom);
	}

	public override void CaptureROM(ExerciseManager.SensorInputAxis sensorInputAxis, bool positive)
	{
	}
	
	public override float GetRawAngle(ExerciseManager.SensorAxisType sensorAxis, ExerciseManager.SensorType sensorType)
	{
		if (sensorType == ExerciseManager.SensorType.Differential)
		{
			// Differential is pelvis minus torso, computed by calling this method for each.
			return GetRawAngle(sensorAxis, ExerciseManager.SensorType.Pelvis) - GetRawAngle(sensorAxis, ExerciseManager.SensorType.Torso);
		}

		// Sagittal 		= L/R side bend
		// Coronal			= Flexion/extension
		// Transverse		= Twist left/right
		float angle = 0f;		
		switch (sensorType)
		{
			case ExerciseManager.SensorType.Pelvis:
				switch (sensorAxis)
				{
					case ExerciseManager.SensorAxisType.Sagittal:
						// Pelvis sagittal and every torso axis are negated, so the same key
						// direction maps to the sign conventions of each sensor.
						angle = -Input.GetAxis("SensorPelvisSagittal");
						break;
					case ExerciseManager.SensorAxisType.Coronal:
						angle = Input.GetAxis("SensorPelvisCoronal");
						break;
					case ExerciseManager.SensorAxisType.Transverse:
						angle = Input.GetAxis("SensorPelvisTransverse");
						break;
				}
				break;
			case ExerciseManager.SensorType.Torso:
				switch (sensorAxis)
				{
					case ExerciseManager.SensorAxisType.Sagittal:
						angle = -Input.GetAxis("SensorTorsoSagittal");
						break;
					case ExerciseManager.SensorAxisType.Coronal:
						angle = -Input.GetAxis("SensorTorsoCoronal");
						break;
					case ExerciseManager.SensorAxisType.Transverse:
						angle = -Input.GetAxis("SensorTorsoTransverse");
						break;
				}
				break;

		}

		// Output should retain sign, but be proportional to the size of the range of motion. POSITIVE USES THE MAXIMUM ANGLE!!!
		// We are using estimated range of motion values much higher than the 0-20 degree extent of our fake mouse input.

		if (angle >= 0)
		{
			angle *= m_fakeRawRangeOfMotion[(int)sensorType].m_maxAngles[ (int)sensorAxis ];
		}
		else
		{
			angle *= -m_fakeRawRangeOfMotion[(int)sensorType].m_minAngles[ (int)sensorAxis ];
		}

		return angle;
	}

	public override float GetROMAngle(ExerciseManager.SensorAxisType sensorAxis, ExerciseManager.SensorType sensorType)
	{
		// ROM angles are zero until calibration has succeeded.
		if (m_status != SensorManager.Status.CalibratedAndReading)
		{
			return 0.0f;
		}

		if (sensorType == ExerciseManager.SensorType.Differential)
		{
			return GetROMAngle(sensorAxis, ExerciseManager.SensorType.Pelvis) - GetROMAngle(sensorAxis, ExerciseManager.SensorType.Torso);
		}

		float angle = GetRawAngle(sensorAxis, sensorType);
		RangeOfMotion rom = SaveGameManager.Instance.ActiveSaveProfile.m_romInfo.GetSensorROM(sensorType, true);
			 

		RangeOfMotion fakeROM = m_fakeRawRangeOfMotion[(int)sensorType];

		float maxValue = (angle >= 0f) ? rom.m_maxAngles[(int)sensorAxis] : rom.m_minAngles[(int)sensorAxis];
		float fakeMaxValue = (angle >= 0f) ? fakeROM.m_maxAngles[(int)sensorAxis] : fakeROM.m_minAngles[(int)sensorAxis];

		// Maps the user's recorded limit onto the fake raw limit on the same side. With a raw max
		// of 60 and a user max of 30, an angle of 15 gives 15 * (60 / 30) = 30. With a raw min of
		// -10 and a user min of -5, -5 gives -10.
		float scaled = angle * (fakeMaxValue / maxValue);

		// Clamp to raw.
		scaled = Mathf.Clamp(scaled, fakeROM.m_minAngles[(int)sensorAxis], fakeROM.m_maxAngles[(int)sensorAxis]);

		return scaled;
	}
	
	public override Quaternion GetSensorOrientation(ExerciseManager.SensorType sensorType)
	{
		return Quaternion.identity;
	}

	public override bool IsScanningForSensors()
	{
		return m_scanInProgress;
	}

	/// <summary>
	/// allowCheat has no effect here.
	/// </summary>
	public override SensorManager.Status GetStatus(bool allowCheat)
	{
		return m_status;
	}
	
	public override string GetCalibrationFailureDescription()
	{
		return string.Empty;
	}

	public override int GetNumAvailableSensors()
	{
		// Reports the pool size whatever the sensor states are: 4 after Init and 0 before it.
		return m_testSensorInfo.Length;
	}
	
	public override bool GetJumpDetected(bool up)
	{
		// GetButtonDown is true only on the frame the button goes down, so a held key reports one
		// jump.
		return Input.GetButtonDown(up ? "MiniSquatUp" : "MiniSquatDown");
	}
	
	public override SensorManager.SensorInfo[] GetAllSensorInfo()
	{
		// Returns the live array rather than a copy, so callers see every later state change and
		// share the same SensorInfo objects.
		return m_testSensorInfo;
	}
	
	public override int GetSensorsAvailableLastChangeFrame()
	{	
		return m_sensorsAvailableLastChangeFrame;
	}

	private SavedSensorData.SensorData GetSensorData(SensorManager.SensorInfo sensor)
	{
		SavedSensorData.SensorData data = new SavedSensorData.SensorData();
		data.m_blueToothID = sensor.m_bluetoothUUID;
		data.m_sensorID    = sensor.m_serialNumber;
		return data;
	}
	
	/// <summary>
	/// Builds a record for each filled role, pelvis first, so the result holds 0, 1 or 2 entries.
	/// </summary>
	private SavedSensorData.SensorData[] GetConnectedSensorData()
	{
		int count = 0;
		if (m_pelvisIndex >= 0)
		{
			++count;
		}
		if (m_torsoIndex >= 0)
		{
			++count;
		}
		
		int index = 0;
		SavedSensorData.SensorData[] connectedSensorData = new SavedSensorData.SensorData[count];
		if (m_pelvisIndex >= 0)
		{
			connectedSensorData[index] = GetSensorData(m_testSensorInfo[m_pelvisIndex]);
			++index;
		}
		if (m_torsoIndex >= 0)
		{
			connectedSensorData[index] = GetSensorData(m_testSensorInfo[m_torsoIndex]);
			++index;
		}
		
		return connectedSensorData;
	}

	public override SensorManager.SensorInfo GetSensorInfo(ExerciseManager.SensorType sensorType)
	{
		// Any type other than Torso, Differential included, maps to the pelvis role. The result is
		// null while that role is empty.
		int sensorIndex = sensorType == ExerciseManager.SensorType.Torso ? m_torsoIndex : m_pelvisIndex;
		if (sensorIndex < 0 || sensorIndex >= m_testSensorInfo.Length)
		{
			return null;
		}
		
		return m_testSensorInfo[sensorIndex];
	}
	
	public override bool AreTwoSensorsConnected()
	{
		return (m_pelvisIndex >= 0 && m_torsoIndex >= 0);
	}
		
	public override void MakeSensorBlinkFast(string bluetoothUUID, int seconds)
	{
		for (int i = 0; i < m_testSensorInfo.Length; ++i)
		{
			SensorManager.SensorInfo testSensorInfo = m_testSensorInfo[ i ];
			if (testSensorInfo.m_bluetoothUUID == bluetoothUUID)
			{
				// Only the first sensor with that UUID blinks, and Update counts the blink down.
				// The call also blocks rescans for the same span: at realtime 100 with 5 seconds,
				// no scan starts before 105.
				testSensorInfo.m_blinkTimeRemaining = seconds;
				m_timeBeforeNextScanIsPossible = Time.realtimeSinceStartup + seconds; 
				break;
			}
		}
	}
	
	public override bool SetSensorDisplayName(string bluetoothUUID, string name)
	{
		// Only sensors holding a role can be renamed, torso checked first. Any other UUID returns
		// false.
		if (m_torsoIndex >= 0 && m_testSensorInfo[m_torsoIndex].m_bluetoothUUID == bluetoothUUID)
		{
			DebugHelpers.Log("Sensor name changed from '{0}' to '{1}'", m_testSensorInfo[m_torsoIndex].m_name, name);
			m_testSensorInfo[m_torsoIndex].m_name = name;
			return true;
		}
		if (m_pelvisIndex >= 0 && m_testSensorInfo[m_pelvisIndex].m_bluetoothUUID == bluetoothUUID)
		{
			DebugHelpers.Log("Sensor name changed from '{0}' to '{1}'", m_testSensorInfo[m_pelvisIndex].m_name, name);
			m_testSensorInfo[m_pelvisIndex].m_name = name;
			return true;
		}
			
		return false;
	}
	
	/// <summary>
	/// A UUID that matches no sensor, or a sensor whose battery is below 5, returns false. On
	/// success the state is set whatever it was before, and the save game is committed on every
	/// call.
	/// </summary>
	public override bool ConnectSensor(string bluetoothUUID)
	{
		for (int i = 0; i < m_testSensorInfo.Length; ++i)
		{
			SensorManager.SensorInfo testSensorInfo = m_testSensorInfo[ i ];
			if (testSensorInfo.m_bluetoothUUID != bluetoothUUID)
			{
				continue;
			}
			
			if (testSensorInfo.m_batteryLevel < 5)
			{
				// Can't connect dead sensors.
				continue;
			}
			
			testSensorInfo.m_state = SensorManager.SensorState.Connecting;				
			testSensorInfo.m_timeoutRemaining = SENSOR_CONNECT_TIMEOUT_SECONDS;
				
			// The new sensor is remembered together with the sensors that hold roles at this
			// moment.
			SaveGameManager.Instance.SensorData.RememberSensor(GetSensorData(testSensorInfo), GetConnectedSensorData());
            SaveGameManager.Instance.CommitSaveGame();
            return true;
		}
		return false;
	}

	private void DisconnectSensor_Internal(string bluetoothUUID, bool forgetSensor)
	{
		// Status drops to NotEnoughSensors on every call, even for an unknown UUID or a sensor
		// with no role.
		m_status = SensorManager.Status.NotEnoughSensors;
		if (m_torsoIndex >= 0 && m_testSensorInfo[m_torsoIndex].m_bluetoothUUID == bluetoothUUID) 
		{ 
			m_torsoIndex = -1; 
		}
		if (m_pelvisIndex >= 0 && m_testSensorInfo[m_pelvisIndex].m_bluetoothUUID == bluetoothUUID) 
		{ 
			m_pelvisIndex = -1;
		}		

		SensorManager.SensorInfo sensorInfo = null;
		for (int i = 0; i < m_testSensorInfo.Length; ++i)
		{
			SensorManager.SensorInfo testSensorInfo = m_testSensorInfo[ i ];
			if (testSensorInfo.m_bluetoothUUID != bluetoothUUID)
			{
				continue;
			}

			sensorInfo = testSensorInfo;
			break;
		}

		if (forgetSensor && sensorInfo != null)
		{
			SaveGameManager.Instance.SensorData.ForgetSensor(sensorInfo.m_serialNumber, sensorInfo.m_bluetoothUUID);
            SaveGameManager.Instance.CommitSaveGame();
        }

		if (sensorInfo != null)
		{
			sensorInfo.m_state = SensorManager.SensorState.Disconnecting;
			sensorInfo.m_timeoutRemaining = SENSOR_DISCONNECT_TIMEOUT_SECONDS;
		}

		// During a scan the sensor stays Disconnecting, so Update counts down its 1.5 seconds, and
		// its UUID is queued once; a repeat is skipped. An unknown UUID is queued too. With no
		// scan running, the sensor becomes Disconnected at once.
		if (m_scanInProgress)
		{
			for (int i = 0; i < m_pendingBluetoothUUIDDisconnects.Count; ++i)
			{
				if (m_pendingBluetoothUUIDDisconnects[i] == bluetoothUUID)
				{
					return;
				}
			}
			
			m_pendingBluetoothUUIDDisconnects.Add(bluetoothUUID);			
		}
		else if (sensorInfo != null)
		{
			sensorInfo.m_state = SensorManager.SensorState.Disconnected;
			sensorInfo.m_timeoutRemaining = 0f;
		}
	}

	public override void DisconnectSensor(string bluetoothUUID)
	{
		// The public path always forgets the sensor in save data as well.
		DisconnectSensor_Internal(bluetoothUUID, true);
	}

	public override void StartGameLevel(string movementName, string subMovementName, string movementMode, int initialDifficulty, bool startPaused)
	{
	}

	public override void SetGameDifficulty(int difficulty)
	{
	}

	public override void SetGamePaused(bool paused)
	{
	}
	
	public override SensorManager.MovementViolationLevel GetMovementViolationLevel(ExerciseManager.SensorType sensorType, SensorManager.MovementViolationType type)
	{
		return SensorManager.MovementViolationLevel.None;
	}
	
	public override SensorManager.MPIData EndGameLevel (ref Vector2[] idealPathPoints, ref Vector2[] userPathPoints)
	{
		// Returns null if either path is null or empty or their lengths differ. Otherwise the
		// paths are not read or changed.
		if (idealPathPoints == null || idealPathPoints.Length == 0 || userPathPoints == null || userPathPoints.Length == 0 || idealPathPoints.Length != userPathPoints.Length)
		{
			return null;
		}
		
		// Return random MPI data between 0 and 1
		SensorManager.MPIData mpiData = new SensorManager.MPIData();
		// The float Random.Range includes both ends, so each score is in [0, 1], and each is drawn
		// separately.
		mpiData.m_accuracy = UnityEngine.Random.Range(0f, 1f);
		mpiData.m_smoothness = UnityEngine.Random.Range(0f, 1f);
		mpiData.m_isolation = UnityEngine.Random.Range(0f, 1f);		
		
		return mpiData;
	}
	
	public override void QueryMPIAvailability( string movementName, string subMovementName, string movementMode, out bool accuracy, out bool smoothness, out bool isolation)
	{
		// Accuracy compatible with TiltTable
		accuracy = false;
		smoothness = true;
		isolation = false;
	}
	
	public override bool IsEnvironmentUnreliable()
	{
		return false;
	}
	
	public override List<string> GetListOfDiscoveredSensors()
	{
		// "Discovered" here means in the Disconnected state, which includes sensors that never
		// connected.
		listOfDiscoveredSensors.Clear();

		for (int i = 0; i < m_testSensorInfo.Length; ++i)
		{
			SensorManager.SensorInfo testSensorInfo = m_testSensorInfo[ i ];
			
			if (testSensorInfo.m_state != SensorManager.SensorState.Disconnected)
			{
				continue;
			}
			
			listOfDiscoveredSensors.Add(testSensorInfo.m_name);
		}

		return listOfDiscoveredSensors;
	}

	public override List<string> GetConnectingSensors()
	{
		listOfConnectingSensors.Clear();
		
		for (int i = 0; i < m_testSensorInfo.Length; ++i)
		{
			SensorManager.SensorInfo testSensorInfo = m_testSensorInfo[ i ];
			
			if (testSensorInfo.m_state == SensorManager.SensorState.Connecting)
			{
				listOfConnectingSensors.Add(testSensorInfo.m_name);
			}
		}
		
		return listOfConnectingSensors;
	}

	public override List<string> GetListOfConnectedSensors()
	{
		listOfConnectedSensors.Clear();

		for (int i = 0; i < m_testSensorInfo.Length; ++i)
		{
			SensorManager.SensorInfo testSensorInfo = m_testSensorInfo[ i ];
			
			if (testSensorInfo.m_state != SensorManager.SensorState.Connected)
			{
				continue;
			}
			
			listOfConnectedSensors.Add(testSensorInfo.m_name);
		}

		return listOfConnectedSensors;
	}

	public override string[] GetDebugStrings(SensorManager.DebugListType debugType, int arrayLength)
	{
		// Slots are first set to empty strings, then matching names, then "No Sensor" for the
		// rest. With arrayLength 3 and one connected sensor the result is [name, "No Sensor", "No
		// Sensor"]. arrayLength must be at least the number of matching sensors, up to four. An
		// unlisted debugType gives all "No Sensor".
		string[] array = new string[ arrayLength ];
		for (int i = 0; i < arrayLength; ++i)
		{
			array[i] = string.Empty;
		}
		
		int index = 0;
		switch (debugType)
		{
		case SensorManager.DebugListType.Discovered:
			for (int i = 0; i < m_testSensorInfo.Length; ++i)
			{
				SensorManager.SensorInfo testSensorInfo = m_testSensorInfo[ i ];
				
				if (testSensorInfo.m_state != SensorManager.SensorState.Disconnected)
				{
					continue;
				}
				
				array[index++] = testSensorInfo.m_name;
			}
			break;
		case SensorManager.DebugListType.Connected:
			for (int i = 0; i < m_testSensorInfo.Length; ++i)
			{
				SensorManager.SensorInfo testSensorInfo = m_testSensorInfo[ i ];
				
				if (testSensorInfo.m_state != SensorManager.SensorState.Connected)
				{
					continue;
				}
				
				array[index++] = testSensorInfo.m_name;
			}
			break;
		case SensorManager.DebugListType.Connecting:
			for (int i = 0; i < m_testSensorInfo.Length; ++i)
			{
				SensorManager.SensorInfo testSensorInfo = m_testSensorInfo[ i ];
				
				if (testSensorInfo.m_state != SensorManager.SensorState.Connecting)
				{
					continue;
				}
				
				array[index++] = testSensorInfo.m_name;
			}
			break;
		}
		
		while (index < arrayLength)
		{
			array[index++] = "No Sensor";
		}
		
		return array;
	}

	/// <summary>
	/// Returns the index of the first threshold the strength reaches; the thresholds run from
	/// strongest down. -45 gives 0, -65 fails -50 and -60 and gives 2, and -100 gives 3. Values
	/// that match no threshold give 0.
	/// </summary>
	private int GetSignalStrengthFrame(float strength)
	{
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

	public override void SetIdle()
	{
	}

	public override void StartCaptureROM()
	{
	}
}
}
