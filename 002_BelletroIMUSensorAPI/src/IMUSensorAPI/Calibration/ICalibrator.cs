namespace Belletro.IMUSensorAPI.Calibration
{
    using System.Collections.Generic;

    using SensorControl.Controller.Sensor;

    /// <summary>
    /// The CalibrationResult enum.
    /// </summary>
    public enum CalibrationResult
    {
        /// <summary>
        /// The success.
        /// </summary>
        Success = 0,

        /// <summary>
        /// The success with magnetic disturbance warning.
        /// </summary>
        SuccessWithMagneticDisturbanceWarning = 1,

        /// <summary>
        /// The failed subject moved too early.
        /// </summary>
        FailedSubjectMovedTooEarly = 2,

        /// <summary>
        /// The failed time out.
        /// </summary>
        FailedTimeOut = 3,

        /// <summary>
        /// The failed sensor disconnected.
        /// </summary>
        FailedSensorDisconnected = 4,

        /// <summary>
        /// The failed sensor does not broadcast orientation.
        /// </summary>
        FailedSensorDoesNotBroadcastOrientation = 5,

        /// <summary>
        /// The failed no sensors.
        /// </summary>
        FailedNoSensors = 6,

        /// <summary>
        /// The failed for unknown reason.
        /// </summary>
        FailedForUnknownReason = 7
    }

    /// <summary>
    /// The Calibrator interface.
    /// </summary>
    public interface ICalibrator
    {
        /// <summary>
        /// Performs sensor calibration.
        /// </summary>
        /// <param name="sensorList">
        /// The sensor list.
        /// </param>
        /// <param name="indicesOfSensorsToExcludeFromForwardFlexion">
        /// The indices of sensors to exclude from forward flexion.
        /// </param>
        /// <param name="numOfSecondsForPrecalibration">
        /// The num of seconds for precalibration.
        /// </param>
        void CalibrateSensors(List<ISensor> sensorList, int[] indicesOfSensorsToExcludeFromForwardFlexion, int numOfSecondsForPrecalibration);

        /// <summary>
        /// Performs sensor calibration.
        /// </summary>
        /// <param name="sensorList">
        /// The sensor list.
        /// </param>
        /// <param name="numOfSecondsForPrecalibration">
        /// The num of seconds for precalibration.
        /// </param>
        void CalibrateSensors(List<ISensor> sensorList, int numOfSecondsForPrecalibration);

        /// <summary>
        /// Performs sensor calibration.
        /// </summary>
        /// <param name="sensorList">
        /// The sensor list.
        /// </param>
        /// <param name="indicesOfSensorsToExcludeFromForwardFlexion">
        /// The indices of sensors to exclude from forward flexion.
        /// </param>
        void CalibrateSensors(List<ISensor> sensorList, int[] indicesOfSensorsToExcludeFromForwardFlexion);

        /// <summary>
        /// Performs sensor calibration.
        /// </summary>
        /// <param name="sensorList">
        /// The sensor list.
        /// </param>
        void CalibrateSensors(List<ISensor> sensorList);

        /// <summary>
        /// The reset neutral pose.
        /// </summary>
        /// <param name="sensorList">
        /// The sensor list.
        /// </param>
        void ResetNeutralPose(List<ISensor> sensorList);
    }

    /// <summary>
    /// The CalibratorDelegate interface.
    /// </summary>
    public interface ICalibratorDelegate
    {
        /// <summary>
        /// On callibration completed.
        /// </summary>
        /// <param name="result">
        /// The result.
        /// </param>
        void OnCalibrationCompleted(CalibrationResult result);
    }
}
