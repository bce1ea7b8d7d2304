using System.Collections.Generic;
using UnityEngine;

namespace ValedoHome
{
// Implementation of the SensorManager API for the unity runtime. The SensorManagerInterface
// class provides a virtual function interface wrapper which the SensorManager object calls.
public abstract class SensorManagerInterface
{
	// Initializes the sensor manager interface.
	public abstract void Init();

	// Shuts down the sensor manager interface.
	public abstract void Shutdown();

	// Causes the sensor manager interface to do its per-frame update.
	public abstract void Update();

	// Returns a string containing the versions of the Topographer C++ and C# interfaces.
	public abstract string GetVersionString();
	/// <summary>
	/// This gives the version information as key/value pairs. No key names are fixed here, so
	/// callers should check that a key is present before reading it.
	/// </summary>
	public abstract Dictionary<string, string> GetVersionDictionary();

	// Returns true if we are running with Fake sensor data, rather than real sensor data.
	public abstract bool GetFakeSensorMode();

	// Enable or disable running with Fake sensor data, rather than real sensor data.
	public abstract void SetFakeSensorMode(bool enabled);

	// Sets a flag to indicate that the application is paused.
	public abstract void SetApplicationPaused(bool paused);

	// Sets a flag to indicate that the user is expecting to manage sensor connections,
	// rather than use sensor movement to perform exercises.
	public abstract void SetSensorManagementScreenOpen(bool open);

	// Indicates that the scene is about to be changed in preparation for a calibration.
	public abstract void PrepareForCalibration(bool preparing, bool isInGame);

	// Calibrates the sensors to a "zero point". This function requires that the sensor is in the resting position,
	// standing up straight and with the pelvis and torso perpendicular to it.
	public abstract void PerformSensorCalibration(int countdownDuration, bool rangeOfMotionCalibration);
		
	// Cancels calibration sequence, allowing a different calibration to begin.
	public abstract void CancelCalibration();
		
	// Should be called whenever a sensor sequence begins with the user moving.
	// This function lets vital create a new database of movements for use with individual Activity Recognition.
	public abstract void LogSensorActivation();

	// Saves the user's range of motion data
	public abstract void SaveROM(RangeOfMotion pelvisROM, RangeOfMotion torsoROM);
	/// <summary>
	/// This is the protected counterpart to SaveROM. It restores one sensor type at a time, where
	/// SaveROM takes pelvis and torso together, and only implementations can call it.
	/// </summary>
	protected abstract void RestoreROM(ExerciseManager.SensorType sensorType, RangeOfMotion rom);
		
	// Override the specified value from the sensors' current raw gyro/accel values.
	public abstract void CaptureROM(ExerciseManager.SensorInputAxis sensorInputAxis, bool positive);

	// Returns the angle or position value from the chosen Sensor and axis. The ExerciseController class calls this function
	// at each phase of its processing. This value can be converted to degrees by passing it to the GetAngleDegreesFromSensorValue function.
	public abstract float GetRawAngle(ExerciseManager.SensorAxisType axisIndex, ExerciseManager.SensorType sensorType);

	// Returns the angle or position value from the chosen Sensor and axis, modified for range of motion calibration recorded for the user.
	// The ExerciseController class calls this function at each phase of its processing. This value can be converted to degrees by passing it to
	// the GetAngleDegreesFromSensorValue function.
	public abstract float GetROMAngle(ExerciseManager.SensorAxisType axisIndex, ExerciseManager.SensorType sensorType);
	
	// Returns the current orientation of the specified sensor, as a unit quaternion.
	public abstract Quaternion GetSensorOrientation(ExerciseManager.SensorType sensorType);
	
	// Returns true if the sensor manager is currently scanning for sensors. Next call 'GetStatus'
	public abstract bool IsScanningForSensors();
	
	// Returns the sensor system status currently
	public abstract SensorManager.Status GetStatus(bool allowCheat);
	
	// Returns a description of the last calibration error. 
	public abstract string GetCalibrationFailureDescription();

	// Returns the number of Sensors that are seen and available. You can use this to check for 4 Sensors.
	public abstract int GetNumAvailableSensors();
	
	// Returns true if the thigh sensors indicate that an up or down 'jump' has been triggered.
	public abstract bool GetJumpDetected(bool up);
		
	// Returns SensorInfo for all sensors that are seen and available. Do not call more than once per frame.
	public abstract SensorManager.SensorInfo[] GetAllSensorInfo();
	
	// Returns the frame when the number of available sensors last changed. Used to enable/disable motor movement.
	public abstract int GetSensorsAvailableLastChangeFrame();

	// Returns a SensorInfo structure for the given sensor type.
	public abstract SensorManager.SensorInfo GetSensorInfo(ExerciseManager.SensorType sensorType);
	
	// Returns true if there are two connected sensors.
	public abstract bool AreTwoSensorsConnected();
		
	// Blinks the Sensor with the given name for n seconds. Will reset scanning and search periods.
	public abstract void MakeSensorBlinkFast(string bluetoothUUID, int seconds);

	/// <summary>
	/// This returns a bool, unlike MakeSensorBlinkFast and DisconnectSensor, so the caller can
	/// react when the name is not applied.
	/// </summary>
	public abstract bool SetSensorDisplayName(string bluetoothUUID, string name);

	// Starts connection to the given sensor.
	public abstract bool ConnectSensor(string bluetoothUUID);

	// Disconnects from the given sensor (how we'll forget sensors).
	public abstract void DisconnectSensor(string bluetoothUUID);
		
	// Sets up the level with the given movement and difficulty.
	public abstract void StartGameLevel(string movementName, string subMovementName, string movementMode, int initialDifficulty, bool startPaused);

	// Modifies the current game level to use the given difficulty.
	public abstract void SetGameDifficulty(int difficulty);
	
	// Modifies the game level to either pause or resume calculations.
	public abstract void SetGamePaused(bool paused);

	// Returns the movement violation level based on the provided sensor and violation type
	public abstract SensorManager.MovementViolationLevel GetMovementViolationLevel(ExerciseManager.SensorType sensorType, SensorManager.MovementViolationType type);
		 
	// Signals that this gotcha game level has ended, returning the MPI data collected as a result.
	public abstract SensorManager.MPIData EndGameLevel(ref Vector2[] idealPathPoints, ref Vector2[] userPathPoints);

	// Queries the availability of accuracy, smoothness, and isolation movement profile index, for a specific movement
	public abstract void QueryMPIAvailability(string movementName, string subMovementName, string movementMode, out bool accuracy, out bool smoothness, out bool isolation);

	public abstract bool IsEnvironmentUnreliable();

	// Returns an array of strings of the desired length, containing the names of Sensors in the specified state.
	public abstract string[] GetDebugStrings(SensorManager.DebugListType debugType, int arrayLength);

	public abstract void SetIdle();

	public abstract void StartCaptureROM();

	/// <summary>
	/// These three lists split sensors by connection stage: discovered, connecting and connected.
	/// </summary>
	public abstract List<string> GetListOfDiscoveredSensors();
	public abstract List<string> GetConnectingSensors();
	public abstract List<string> GetListOfConnectedSensors();

	/// <summary>
	/// The handler takes no arguments, so a subscriber learns only that something changed. It has
	/// to query the sensor lists again to find out what.
	/// </summary>
	public delegate void OnRegisteredSensorsChanged();
	public event OnRegisteredSensorsChanged RegisteredSensorsChangedEvent;
	/// <summary>
	/// C# lets only the declaring class raise an event, so derived implementations call this helper
	/// instead of invoking RegisteredSensorsChangedEvent themselves. The null check skips the call
	/// when nothing has subscribed, which would otherwise throw a NullReferenceException.
	/// </summary>
	protected void DispatchRegisteredSensorsChangedEvent() { if (RegisteredSensorsChangedEvent != null) { RegisteredSensorsChangedEvent(); } }
}
}
