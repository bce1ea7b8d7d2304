using Belletro.IMUSensorAPI.MPI;
using Belletro.IMUSensorAPI.SensorControl.Controller.Sensor;
using Belletro.IMUSensorAPI.RoM;
using Belletro.Common.KinematicMath;
using Belletro.IMUSensorAPI.ValedoHome.Facade.GameStates;


namespace Belletro.IMUSensorAPI.ValedoHome.Facade
{
    /// <summary>
    /// This is the single entry point for the game layer. It covers versions, RoM, sensor
    /// connection, calibration, game state, MPI scores and squat detection.
    /// </summary>
    public interface ISensorManagementValedoHomeFacade
    {
        #region Version Getter & Initialization

        string GetVersion();

        System.Collections.Generic.Dictionary<string, string> GetVersionAllDependingLibraries();

        /// <summary>
        ///   Initializes the facade: config parsing, logging setup, aso....
        /// </summary>
        void Initialize();

        #endregion

        #region RoM Handling

        /// <summary>
        /// Captures the range of motion for a specified sensor placement and its movement plane.
        /// </summary>
        /// <param name="placement">The sensor placement, for which the RoM is to be captured.</param>
        /// <param name="romPlane">The plane to capture the RoM for.</param>
        void CaptureRoM(SensorContext.SensorPlacement placement, RoMPlane romPlane);
        /// <summary>
        /// Gets the RoM processor corresponding to a specified sensor placement.
        /// </summary>
        /// <param name="placement">The sensor placement to get the RoM processor for.</param>
        /// <returns>The RoM processor corresponding to the given sensor placement.</returns>
        IRoMProcessor GetRomProcessor(SensorContext.SensorPlacement placement);
        /// <summary>
        /// Gets the RoM corresponding to a specified sensor placement.
        /// </summary>
        /// <param name="placement">The sensor placement to get the RoM for.</param>
        /// <returns>The RoM corresponding to the given sensor placement.</returns>
        RoM.RoM GetRoMForPlacement(SensorContext.SensorPlacement placement);
        /// <summary>
        /// Sets the RoM corresponding to a specified sensor placement.
        /// </summary>
        /// <param name="placement">The sensor placement to set the RoM for.</param>
        void SetRoMForPlacement(SensorContext.SensorPlacement placement, RoM.RoM rom);
        
        #endregion

        #region Connect/Disconnect related

        /// <summary>
        /// Returns true if sensor cables are connected to the device, otherwise false.
        /// </summary>
        bool IsRadioReady();
        /// <summary>
        /// Performs a scan of the the sensor network for new sensors.
        /// </summary>
        void ScanForSensors();
        /// <summary>
        /// Connects the sensor with the given ID.
        /// </summary>
        /// <param name="sensorId">The ID of the sensor to be connected.</param>
        void ConnectSensor(string sensorId);

        /// <summary>
        /// Gets the list of all currently connected sensors.
        /// </summary>
        ISensor[] ConnectedSensors { get; }

        /// <summary>
        /// Gets the trunk sensor.
        /// </summary>
        ISensor TrunkSensor { get; }

        /// <summary>
        /// Gets the pelvis sensor.
        /// </summary>
        ISensor PelvisSensor { get; }

        /// <summary>
        /// Disconnects a sensor with the specified ID.
        /// </summary>
        /// <param name="sensorId">The ID of the sensor to disconnect.</param>
        void DisconnectSensor(string sensorId);

        /// <summary>
        /// Disconnects all connected sensors.
        /// </summary>
        void DisconnectAllConnectedSensors();
        
        #endregion
        
        #region Sensor Management

        /// <summary>
        /// Calibrates all connected sensors.
        /// Can be applied after placing the sensors on the body of the patient.
        /// </summary>
        void CalibrateSensors(int numOfSecondsForPrecalibration);
        /// <summary>
        /// Resets the neutral pose of all connected sensors.
        /// </summary>
        void ResetNeutralPose();

        #endregion

        #region GameState related

        /// <summary>
        /// Changes the current state of the game.
        /// </summary>
        /// <param name="state">The state to switch to.</param>
        void SetGameState(GameState state);
        /// <summary>
        /// Changes the current playing pose.
        /// </summary>
        /// <param name="playingPose">The playing pose to switch to.</param>
        void SetPlayerPose(PlayerPose playingPose);
        #endregion

        #region Movement Performance Index (MPI) Calculations
        /// <summary>
        /// Sets the exercise that later MPI calculations refer to. Difficulty is passed as a plain
        /// integer with no range enforced here.
        /// </summary>
        void SetExerciseCharacteristics(string movementName, string submovementName, string movementMode,
                                                int difficulty);
        /// <summary>
        /// Compares the user's path with the ideal path and returns the resulting scores. Both
        /// arrays are supplied by the caller.
        /// </summary>
        Scores GetMovementPerformanceIndices(Point[] userPath, Point[] idealPath);
        /// <summary>
        /// Each out flag tells whether that score can be produced for the exercise set by
        /// SetExerciseCharacteristics.
        /// </summary>
        void GetAvailableMpi(out bool accuracyScore, out bool smoothnessScore, out bool isolationScore);
        #endregion

        #region Dynamic Squat Detection
        /// <summary>
        /// Starts or stops squat detection on explicit request, separately from the game state
        /// changes.
        /// </summary>
        void StartSquatDetection();
        void StopSquatDetection();
        #endregion

    }
}
