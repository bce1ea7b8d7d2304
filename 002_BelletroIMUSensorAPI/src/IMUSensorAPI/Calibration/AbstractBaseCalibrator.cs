namespace Belletro.IMUSensorAPI.Calibration
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Timers;

    using Common.KinematicMath;

    using Infrastructure.Logging;
    using Infrastructure.Timers;

    using SensorControl.Controller.Sensor;

    /// <summary>
    /// Provides basic structure for all Calibrators
    /// </summary>
    public abstract class AbstractBaseCalibrator : ICalibrator
    {
        /// <summary>
        /// Delegate with action to be performed after calibration.
        /// </summary>
        protected ICalibratorDelegate CalibratorDelegate;

        /// <summary>
        /// For debugging purposes
        /// </summary>
        protected readonly ILogger Logger;

        /// <summary>
        /// The sensor list.
        /// </summary>
        protected List<ISensor> Sensors;

        /// <summary>
        /// Orientation of sensors on global frame when in neutral pose.
        /// </summary>
        protected Quaternion[] OrientationOnGlobalFrameAtNeutral;

        /// <summary>
        /// Sensor gravity vector on sensor frame at neutral pose.
        /// </summary>
        protected Vector3[] GravityOnSensorFrameAtNeutral;

        /// <summary>
        /// The calibration timer.
        /// </summary>
        protected ITimer CalibrationTimer;

        /// <summary>
        /// The calibration timer elapsed.
        /// </summary>
        protected bool CalibrationTimerElapsed;

        /// <summary>
        /// The calibration performed.
        /// </summary>
        protected bool CalibrationPerformed;

        /// <summary>
        /// The gravity vector.
        /// </summary>
        protected readonly Vector3 Gravity = new Vector3(0.0f, 0.0f, 1.0f);

        private const int MovementDuringNeutralPoseAngleThreshold = 5;

        /// <summary>
        /// Initializes a new instance of the <see cref="AbstractBaseCalibrator"/> class. 
        /// Abstract constructor.
        ///     Set the Delegate and init the logger.</summary>
        /// <param name="calibratorDelegate">
        /// The calibrator delegate.
        /// </param>
        /// <param name="logger">
        /// The logger.
        /// </param>
        protected AbstractBaseCalibrator(ICalibratorDelegate calibratorDelegate, ILogger logger)
        {
            this.CalibratorDelegate = calibratorDelegate;
            this.Logger = logger;
        }

        /// <summary>
        /// Calibrates the sensors.
        /// </summary>
        /// <param name="sensorList">
        /// The sensor list.
        /// </param>
        /// <param name="indicesOfSensorsToExcludeFromForwardFlexion">
        /// The indices of sensors to exclude from forward flexion.
        /// </param>
        /// <param name="numOfSecondsForPrecalibration">
        /// Time to wait at the beginning of the routine, before starting the actual calibration routine.
        ///     If the subject moves during this interval, the calibration will fail right away.
        ///     This method is optional. If not specified, the default value of 0 is used.
        ///     A value higher than 0 is used to warn the user about the subject moving during the non calibration interval</param>
        public abstract void CalibrateSensors(
            List<ISensor> sensorList,
            int[] indicesOfSensorsToExcludeFromForwardFlexion,
            int numOfSecondsForPrecalibration);

        /// <summary>
        /// Calibrates the sensors.
        /// </summary>
        /// <param name="sensorList">
        /// The sensor list.
        /// </param>
        /// <param name="numOfSecondsForPrecalibration">
        /// The num of seconds for precalibration.
        /// </param>
        public abstract void CalibrateSensors(List<ISensor> sensorList, int numOfSecondsForPrecalibration);

        /// <summary>
        /// Calibrates the sensors.
        /// </summary>
        /// <param name="sensorList">
        /// The sensor list.
        /// </param>
        /// <param name="indicesOfSensorsToExcludeFromForwardFlexion">
        /// The indices of sensors to exclude from forward flexion.
        /// </param>
        public abstract void CalibrateSensors(List<ISensor> sensorList, int[] indicesOfSensorsToExcludeFromForwardFlexion);

        /// <summary>
        /// Calibrates the sensors.
        /// </summary>
        /// <param name="sensorList">
        /// The sensor list.
        /// </param>
        public abstract void CalibrateSensors(List<ISensor> sensorList);

        /// <summary>
        /// Resets the neutral pose.
        /// </summary>
        /// <param name="sensorList">
        /// The sensor list.
        /// </param>
        public void ResetNeutralPose(List<ISensor> sensorList)
        {
            this.Sensors = sensorList;
            
            if (this.CalibrationPerformed)
            {
                this.CaptureNeutralOrientationData();
                this.CalculateOffsetFaceToScreen();

                var sensorNr = 0;
                foreach (var sensor in this.Sensors)
                {
                    var poseQuaternion = sensor.QFaceToScreen * this.OrientationOnGlobalFrameAtNeutral[sensorNr] * sensor.QSensorToBody.Inversed();
                    sensor.QPoseRotation = poseQuaternion.Inversed();
                    sensorNr++;
                }
            }
            else
            {
                this.Logger.Warn("(IMUSensorAPI:ForwardFlexionCalibrator:ResetNeutralPose) Calibration: flexion calibration is required to set neutral pose");
            }
        }

        /// <summary>
        /// The prepare sensors for calibration.
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        protected bool PrepareSensorsForCalibration()
        {
            foreach (var sensor in this.Sensors)
            {
                ((IXSensSensor) sensor).HeadingScenario = HeadingScenarioEnum.NoRedef;

                if (!sensor.BroadcastOrientation)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The check for movement during neutral pose.
        /// </summary>
        /// <param name="numOfSecondsForPrecalibration">
        /// The num of seconds for precalibration.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        protected bool CheckForMovementDuringNeutralPose(int numOfSecondsForPrecalibration)
        {
            if (numOfSecondsForPrecalibration <= 0)
            {
                return true;
            }

            this.CalibrationTimer = new TimerAdapter { Interval = numOfSecondsForPrecalibration * 950 };

            this.CalibrationTimer.Elapsed += this.TimerOnElapsed;
            this.CalibrationTimerElapsed = false;

            this.CalibrationTimer.Start();

            var numOfSensors = this.Sensors.Count;

            var initialAngleWithVertical = new float[numOfSensors];
            var finalAngleWithVertical = new float[numOfSensors];

            for (var i = 0; i < numOfSensors; i++)
            {
                initialAngleWithVertical[i] = this.Sensors[i].OrientationSet.OrientationGlobal.ToTiltTwist().Norm();
                finalAngleWithVertical[i] = this.Sensors[i].OrientationSet.OrientationGlobal.ToTiltTwist().Norm();

            }

            if (numOfSecondsForPrecalibration > 1)
            {
                Thread.Sleep((numOfSecondsForPrecalibration - 1) * 1000);
            }

            var allAngleDifferences = 0.0f;

            while ((allAngleDifferences < MovementDuringNeutralPoseAngleThreshold) && (this.CalibrationTimerElapsed == false))
            {
                for (var i = 0; i < numOfSensors; i++)
                {
                    finalAngleWithVertical[i] = this.Sensors[i].OrientationSet.OrientationGlobal.ToTiltTwist().Norm();

                    var sensorAngleDifferences = Math.Abs(initialAngleWithVertical[i] - finalAngleWithVertical[i]);
                    if (sensorAngleDifferences > allAngleDifferences)
                    {
                        allAngleDifferences = sensorAngleDifferences;
                    }

                    Thread.Sleep(50);
                }
            }

            this.CalibrationTimer.Stop();

            if (allAngleDifferences >= MovementDuringNeutralPoseAngleThreshold)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The capture neutral orientation data calculates;
        ///     orientation_at_neutral and gravity vector.
        /// </summary>
        protected void CaptureNeutralOrientationData()
        {
            var sensorNr = 0;
            foreach (var sensor in this.Sensors)
            {
                // Frame offset
                this.OrientationOnGlobalFrameAtNeutral[sensorNr] = sensor.OrientationSet.OrientationGlobal;

                // Gravity vector on sensor frame (orthopedic reference axes)
                this.GravityOnSensorFrameAtNeutral[sensorNr] = this.Gravity.RotateVector(this.OrientationOnGlobalFrameAtNeutral[sensorNr].Inversed());

                sensorNr++;
            }
        }


        /// <summary>
        /// The calculate offset face to screen.
        /// </summary>
        protected void CalculateOffsetFaceToScreen()
        {
            var sensorNr = 0;
            foreach (var sensor in this.Sensors)
            {
                var rotationQuaternion = OrientationOnGlobalFrameAtNeutral[sensorNr] * sensor.QSensorToBody.Inversed();
                var firstFixedThenBodyRotationTiltTwist = new TiltTwist(rotationQuaternion);

                // We apply the axial rotation of the Z axis to ensure frontal plane alignment with the TV
                // (frame offset) with respect to this computed orientation
                var offsetFaceToScreen = MathOperations.RotZ(MathOperations.DegToRad(-firstFixedThenBodyRotationTiltTwist.Axial));

                sensor.QFaceToScreen = offsetFaceToScreen;

                sensorNr++;
            }
        }

        /// <summary>
        /// The check sensor status flags.
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        protected bool CheckSensorStatusFlags()
        {
            if (!IsAllDataReliable(this.Sensors))
            {
                Logger.Warn("Calibration: captured neutral pose with sensor filter warning");
                return true;
            }

            return false;
        }

        /// <summary>
        /// The timer on_ elapsed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="elapsedEventArgs">
        /// The event args.
        /// </param>
        protected void TimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            this.CalibrationTimer.Elapsed -= this.TimerOnElapsed;
            this.CalibrationTimer.Stop();
            this.CalibrationTimerElapsed = true;
        }

        private static bool IsAllDataReliable(List<ISensor> sensorList)
        {
            var isDataReliable = true;

            foreach (var sensor in sensorList)
            {
                if (!sensor.OrientationSet.IsDataReliable)
                {
                    isDataReliable = false;
                }
            }

            return isDataReliable;
        }
    }
}
