namespace Belletro.IMUSensorAPI.Calibration
{
    using System.Collections.Generic;

    using Common.KinematicMath;

    using Infrastructure.Logging;

    using SensorControl.Controller.Sensor;

    /// <summary>
    /// This class assumes that the subject is standing and doing nothing, so that it simply calculate the length between the gravity and the sensor z axe.
    /// </summary>
    public class StandingCalibrator : AbstractBaseCalibrator
    {
        /// <summary>
        /// Constructor includes Abstract constructor
        /// </summary>
        /// <param name="calibratorDelegate">
        /// The calibrator delegate.
        /// </param>
        /// <param name="logger">
        /// The logger.
        /// </param>
        public StandingCalibrator(ICalibratorDelegate calibratorDelegate, ILogger logger)
            : base(calibratorDelegate, logger)
        {
        }

        /// <summary>
        /// Performs sensor calibration.
        /// </summary>
        /// <param name="sensorList">
        /// The sensor list.
        /// </param>
        /// <param name="numOfSecondsForPrecalibration">
        /// The num of seconds for precalibration.
        /// </param>
        public override void CalibrateSensors(List<ISensor> sensorList, int numOfSecondsForPrecalibration)
        {
            // Unlike the forward flexion calibrator there is no flexion step or timeout, so the
            // only failures are the three checks below.
            this.Sensors = sensorList;
            var numOfSensors = this.Sensors.Count;

            if (numOfSensors == 0)
            {
                this.Logger.Warn("Calibration: no sensors connected");
                this.CalibratorDelegate.OnCalibrationCompleted(CalibrationResult.FailedNoSensors);

                return;
            }

            // Only the neutral arrays are needed here. They are rebuilt on every run, so data from
            // an earlier calibration is not reused.
            this.InitVariables();

            if (!this.PrepareSensorsForCalibration())
            {
                this.Logger.Warn("Calibration: enable sensor orientation broadcast");
                this.CalibratorDelegate.OnCalibrationCompleted(CalibrationResult.FailedSensorDoesNotBroadcastOrientation);
                return;
            }

            if (this.CheckForMovementDuringNeutralPose(numOfSecondsForPrecalibration) == false)
            {
                this.CalibratorDelegate.OnCalibrationCompleted(CalibrationResult.FailedSubjectMovedTooEarly);
                this.Logger.Warn("Calibration: subject moved during standing calibration");
                return;
            }

            // The status flags are read before the neutral capture here. An error only changes the
            // result to the warning, and calibration still completes.
            var sensorStatusError = this.CheckSensorStatusFlags();
            this.CaptureNeutralOrientationData();

            // Sensor 0 is the reference, and the other sensors are derived from it below. World
            // gravity takes the place of the flexion vector as the second direction.
            this.CalculateSensorBodyOrientationStanding(0);

            if (numOfSensors > 1)
            {
                this.CalibrateSensorsOtherThanPelvis();
            }

            this.CalculateOffsetFaceToScreen();

            this.CalibrationPerformed = true;

            this.CalibratorDelegate.OnCalibrationCompleted(!sensorStatusError ? CalibrationResult.Success : CalibrationResult.SuccessWithMagneticDisturbanceWarning);
        }

        /// <summary>
        /// Performs sensor calibration.
        /// </summary>
        /// <param name="sensorList">
        /// The sensor list.
        /// </param>
        public override void CalibrateSensors(List<ISensor> sensorList)
        {
            // Zero seconds of precalibration.
            this.CalibrateSensors(sensorList, 0);
        }

        /// <summary>
        /// Performs sensor calibration.
        /// </summary>
        /// <param name="sensorList">
        /// The sensor list.
        /// </param>
        /// <param name="indicesOfSensorsToExcludeFromForwardFlexion">
        /// The indices of sensors to exclude from forward flexion.
        /// </param>
        public override void CalibrateSensors(List<ISensor> sensorList, int[] indicesOfSensorsToExcludeFromForwardFlexion)
        {
            // The exclusion list has no effect in this calibrator; it is only logged.
            this.Logger.Info("indicesOfSensorsToExcludeFromForwardFlexion is ignored in standing calibration");
            this.CalibrateSensors(sensorList, 0);
        }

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
        public override void CalibrateSensors(List<ISensor> sensorList, int[] indicesOfSensorsToExcludeFromForwardFlexion, int numOfSecondsForPrecalibration)
        {
            this.Logger.Info("indicesOfSensorsToExcludeFromForwardFlexion is ignored in standing calibration");
            this.CalibrateSensors(sensorList, numOfSecondsForPrecalibration);
        }

        /// <summary>
        /// The init variables.
        /// </summary>
        private void InitVariables()
        {
            var numOfSensors = this.Sensors.Count;

            this.OrientationOnGlobalFrameAtNeutral = new Quaternion[numOfSensors];
            this.GravityOnSensorFrameAtNeutral = new Vector3[numOfSensors];

            for (var i = 0; i < numOfSensors; i++)
            {
                this.OrientationOnGlobalFrameAtNeutral[i] = new Quaternion();
                this.GravityOnSensorFrameAtNeutral[i] = new Vector3();
            }
        }

        /// <summary>
        /// The calc sensor body orientation_ standing.
        /// </summary>
        /// <param name="sensorNr">
        /// The sensor nr.
        /// </param>
        private void CalculateSensorBodyOrientationStanding(int sensorNr)
        {
            Vector3 gravityAtNeutralPosition = this.GravityOnSensorFrameAtNeutral[sensorNr];
            gravityAtNeutralPosition.Normalize();

            // The axis comes from the sensor-frame neutral gravity and the constant Gravity, not
            // from a recorded motion, so no movement from the subject is needed.
            var upVector = gravityAtNeutralPosition.CrossProduct(this.Gravity);

            upVector.Normalize();

            // Positive toward front, independently of the side
            upVector.Negate(); 

            Vector3 cVSensor = upVector.CrossProduct(gravityAtNeutralPosition); 

            cVSensor.Normalize(); // Positive toward up

            Matrix3 transformationMatrix = new Matrix3();

            transformationMatrix.SetAt(0, 0, cVSensor.X); // ant  

            transformationMatrix.SetAt(1, 0, cVSensor.Y);

            transformationMatrix.SetAt(2, 0, cVSensor.Z);

            transformationMatrix.SetAt(0, 1, upVector.X); // sup
            
            transformationMatrix.SetAt(1, 1, upVector.Y);
            
            transformationMatrix.SetAt(2, 1, upVector.Z);
            
            transformationMatrix.SetAt(0, 2, gravityAtNeutralPosition.X); // med
            
            transformationMatrix.SetAt(1, 2, gravityAtNeutralPosition.Y);

            transformationMatrix.SetAt(2, 2, gravityAtNeutralPosition.Z);

            var sensor2BodyRotationMatrix = transformationMatrix;

            // The transpose of this orthonormal matrix is its inverse, giving the sensor-to-body
            // rotation whose columns were set as ant, sup, med.
            sensor2BodyRotationMatrix.Transpose();

            var sensor2BodyQuaternion = new Quaternion(sensor2BodyRotationMatrix);
            
            sensor2BodyQuaternion.Normalize();

            var currentSensor = this.Sensors[sensorNr];

            currentSensor.QSensorToBody = sensor2BodyQuaternion;
            
            // Any earlier pose rotation is discarded so it is not combined with the new
            // sensor-to-body rotation.
            currentSensor.QPoseRotation = new Quaternion();
        }

        /// <summary>
        /// The calibrate sensors other than pelvis.
        /// </summary>
        private void CalibrateSensorsOtherThanPelvis()
        {
            var numOfSensors = this.Sensors.Count;

            // Here we assume that the first signal is the orientation of the pelvis
            for (var i = 1; i < numOfSensors; i++)
            {
                // Sensor 0's sensor-to-body rotation, combined with the rotation from sensor 0's
                // neutral orientation to sensor i's.
                var localOrientation = this.Sensors[0].QSensorToBody * this.OrientationOnGlobalFrameAtNeutral[0].Inversed() * this.OrientationOnGlobalFrameAtNeutral[i];

                var currentSensor = this.Sensors[i];
                
                currentSensor.QSensorToBody = localOrientation;

                currentSensor.QPoseRotation = new Quaternion();
            }
        }
    }
}
