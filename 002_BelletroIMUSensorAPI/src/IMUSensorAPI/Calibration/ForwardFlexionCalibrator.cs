namespace Belletro.IMUSensorAPI.Calibration
{
    using System;
    using System.Collections.Generic;

    using Common.KinematicMath;

    using Infrastructure.Logging;
    using Infrastructure.Timers;

    using SensorControl.Controller.Sensor;

    /// <summary>
    /// Performs calibration by Forward Flexion Method.<br/>
    /// The body is first set to a neutral pose (standing up, legs together, arms straight down or equivalent).</summary>
    /// <remarks>
    /// CalibrateSensor and ResetNeutralPose will call a delegate with the calibration/neutral pose result.
    /// The delegate has to be set before this class is instantiated.
    /// </remarks>
    /// <see cref="ICalibratorDelegate"/>
    public class ForwardFlexionCalibrator : AbstractBaseCalibrator
    {
        /// <summary>
        /// The orientation on global frame at flexion.
        /// </summary>
        private Quaternion[] orientationOnGlobalFrameAtFlexion;

        /// <summary>
        /// The gravity on sensor frame at flexion.
        /// </summary>
        private Vector3[] gravityOnSensorFrameAtFlexion;

        /// <summary>
        /// The flexion angle.
        /// </summary>
        private float[] flexionAngle;

        /// <summary>
        /// Seconds to wait after the subject has stand still before assuming the subject will perform forward flexion.
        /// </summary>
        private const int NumOfSecondsToWaitForForwardFlexion = 4;

        /// <summary>
        /// When sensors orientation difference reach this angle calibration will be completed.
        /// </summary>
        private const int TrunkFlexionAngleThreshold = 25;

        /// <summary>
        /// A non-master sensor is recalibrated from its own gravity vectors only if it turned more
        /// than this many degrees. This keeps its neutral and flexion gravity far enough apart for
        /// a usable cross product.
        /// </summary>
        private const int PelvisFlexionAngleThreshold = 5;

        /// <summary>
        /// The index of the sensor being identified as the one that controls or the one that is driven is a flexion.
        /// </summary>
        private int indexMasterSensor;

        /// <summary>
        /// The master sensor.
        /// </summary>
        protected ISensor MasterSensor;

        /// <summary>
        /// We don't want to start two calibrations at the same time.
        /// </summary>
        private readonly object theLock = new object();

        /// <summary>
        /// Constructor includes Abstract constructor
        /// </summary>
        /// <param name="calibratorDelegate">
        /// The calibrator delegate.
        /// </param>
        /// <param name="logger">
        /// The logger.
        /// </param>
        public ForwardFlexionCalibrator(ICalibratorDelegate calibratorDelegate, ILogger logger)
            : base(calibratorDelegate, logger)
        {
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
            // Holds the lock for the whole run, including the wait of up to four seconds for the
            // flexion, so a second call on this instance blocks until the first has reported its
            // result.
            lock (this.theLock)
            {
                try
                {
                    // Cleared first so a run that fails before a master is found does not leave
                    // the previous run's master in place.
                    this.MasterSensor = null;
                    this.Sensors = sensorList;
                    var numOfSensors = this.Sensors.Count;

                    // An empty list is reported here, before InitVariables would size every
                    // per-sensor array to zero.
                    if (numOfSensors == 0)
                    {
                        this.Logger.Warn("Calibration: no sensors connected");
                        this.CalibratorDelegate.OnCalibrationCompleted(CalibrationResult.FailedNoSensors);

                        return;
                    }

                    // Must run after Sensors is set, since every array is sized from its count and
                    // the capture steps index into them.
                    this.InitVariables();

                    if (!this.PrepareSensorsForCalibration())
                    {
                        this.Logger.Warn("Calibration: enable sensor orientation broadcast");
                        this.CalibratorDelegate.OnCalibrationCompleted(CalibrationResult.FailedSensorDoesNotBroadcastOrientation);
                        return;
                    }

                    // Only logs, and calibration still proceeds. If every index is excluded, no
                    // flexion angle moves from 0 and the capture below can end only by timeout.
                    if (indicesOfSensorsToExcludeFromForwardFlexion != null &&
                        (numOfSensors == indicesOfSensorsToExcludeFromForwardFlexion.Length))
                    {
                        this.Logger.Warn("Number of sensors and number of sensors to exclude for flexion detection is similar");
                    }

                    // The subject must hold the neutral pose still for the given seconds before
                    // the neutral data is taken.
                    if (this.CheckForMovementDuringNeutralPose(numOfSecondsForPrecalibration) == false)
                    {
                        this.CalibratorDelegate.OnCalibrationCompleted(CalibrationResult.FailedSubjectMovedTooEarly);
                        this.Logger.Warn("Calibration: subject moved too early");
                        return;
                    }

                    // Neutral data must be captured before the flexion capture, because each
                    // flexion angle is measured against GravityOnSensorFrameAtNeutral.
                    this.CaptureNeutralOrientationData();
                    // A status error does not abort the run; it only downgrades a success to the
                    // warning result.
                    var sensorStatusError = this.CheckSensorStatusFlags();

                    // False means the timer elapsed before any sensor that is not excluded turned
                    // 25 degrees from neutral.
                    if (!this.CaptureFlexionOrientationDataAndIdentifyMaster(indicesOfSensorsToExcludeFromForwardFlexion))
                    {
                        this.Logger.Info("(IMUSensorAPI:ForwardFlexionCalibrator:CalibrateSensors) Calibration: timeout");
                        this.CalibratorDelegate.OnCalibrationCompleted(CalibrationResult.FailedTimeOut);
                        return;
                    }

                    //we identified a master, we will create a orientation for him first, based on the gravity vectors we captured and know assume is his forward flexion movement
                    this.CalculateSensorBodyOrientation(this.indexMasterSensor, true);

                    // With a single sensor there is nothing to compare, so the alignment check is
                    // treated as passed.
                    var alignedRight = true;

                    if (numOfSensors > 1)
                    {
                        //we know the orientation of the master, we use this to calculate the other sensors orientation on the body
                        this.CalibrateSensorsOtherThanMaster();

                        alignedRight = this.CheckSensorAlignmentOnBody();
                    }

                    // Runs after every QSensorToBody is final, so the offset reflects the finished
                    // calibration.
                    this.CalculateOffsetFaceToScreen();

                    // Set before the delegate is called, so a delegate reading the flag sees the
                    // new state.
                    this.CalibrationPerformed = true;

                    // A status error and a misalignment from CheckSensorAlignmentOnBody both map
                    // to the same warning result.
                    if (sensorStatusError || !alignedRight)
                    {
                        this.CalibratorDelegate.OnCalibrationCompleted(CalibrationResult.SuccessWithMagneticDisturbanceWarning);
                    }
                    else
                    {
                        this.CalibratorDelegate.OnCalibrationCompleted(CalibrationResult.Success);
                    }
                }
                catch (InvalidOperationException exe)
                {
                    this.CalibratorDelegate.OnCalibrationCompleted(CalibrationResult.FailedSensorDisconnected);
                    this.Logger.Error("(IMUSensorAPI:ForwardFlexionCalibrator:CalibrateSensors)Calibration: lost sensor", exe);
                }
                catch (Exception e)
                {
                    this.CalibratorDelegate.OnCalibrationCompleted(CalibrationResult.FailedForUnknownReason);
                    this.Logger.Error("(IMUSensorAPI:ForwardFlexionCalibrator:CalibrateSensors) Calibration: unhandled exception", e);
                }
            }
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
            // Null means no sensor is excluded from the flexion search.
            this.CalibrateSensors(sensorList, null, numOfSecondsForPrecalibration);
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
            // Zero seconds of precalibration is passed on to CheckForMovementDuringNeutralPose.
            this.CalibrateSensors(sensorList, indicesOfSensorsToExcludeFromForwardFlexion, 0);
        }

        /// <summary>
        /// Performs sensor calibration.
        /// </summary>
        /// <param name="sensorList">
        /// The sensor list.
        /// </param>
        public override void CalibrateSensors(List<ISensor> sensorList)
        {
            this.CalibrateSensors(sensorList, null, 0);
        }

        /// <summary>
        /// The init variables.
        /// </summary>
        private void InitVariables()
        {
            // Prepare variables and structures
            var numOfSensors = this.Sensors.Count;
            // Fresh arrays on every run, so angles and orientations from an earlier calibration
            // are never reused. A flexion angle stays 0 for an excluded sensor.
            this.OrientationOnGlobalFrameAtNeutral = new Quaternion[numOfSensors];
            this.orientationOnGlobalFrameAtFlexion = new Quaternion[numOfSensors];
            this.GravityOnSensorFrameAtNeutral = new Vector3[numOfSensors];
            this.gravityOnSensorFrameAtFlexion = new Vector3[numOfSensors];
            this.flexionAngle = new float[numOfSensors];

            for (var i = 0; i < numOfSensors; i++)
            {
                this.OrientationOnGlobalFrameAtNeutral[i] = new Quaternion();
                
                this.orientationOnGlobalFrameAtFlexion[i] = new Quaternion();
                this.GravityOnSensorFrameAtNeutral[i] = new Vector3();
                this.gravityOnSensorFrameAtFlexion[i] = new Vector3();
                this.flexionAngle[i] = 0.0f;
            }
        }

        /// <summary>
        /// Waits the subject forward flexion and save sensor data captured.
        ///     It identifies a sensor it had been most flexed and pronounced fwd_bnd motion.
        ///     That sensor will be used to calculated the other sensors positions on the body</summary>
        /// <param name="indicesOfSensorsToExcludeFromForwardFlexion">
        /// The indices of sensors to exclude from forward flexion.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private bool CaptureFlexionOrientationDataAndIdentifyMaster(int[] indicesOfSensorsToExcludeFromForwardFlexion)
        {
            // A new timer is created and TimerOnElapsed subscribed on every call. The loop below
            // stops when CalibrationTimerElapsed becomes true; 4 s gives 4000 ms.
            this.CalibrationTimer = new TimerAdapter { Interval = ForwardFlexionCalibrator.NumOfSecondsToWaitForForwardFlexion * 1000 };
            this.CalibrationTimer.Elapsed += this.TimerOnElapsed;

            // Reset before Start, so a flag left over from an earlier run does not end this one at
            // once.
            this.CalibrationTimerElapsed = false;

            var numOfSensors = this.Sensors.Count;
            var maxAngle = 0.0f;

            var indexMax = 0;

            this.CalibrationTimer.Start();
            try
            {
                // Polls continuously with no pause until some sensor's gravity direction has
                // turned at least 25 degrees from its neutral direction.
                while (maxAngle < TrunkFlexionAngleThreshold)
                {
                    for (var i = 0; i < numOfSensors; i++)
                    {
                        if (indicesOfSensorsToExcludeFromForwardFlexion == null || !Contains(indicesOfSensorsToExcludeFromForwardFlexion, i))
                        {
                            this.orientationOnGlobalFrameAtFlexion[i] = this.Sensors[i].OrientationSet.OrientationGlobal;
                            // Rotating world gravity by the inverse of the global orientation
                            // expresses gravity in the sensor's own frame.
                            this.gravityOnSensorFrameAtFlexion[i] = this.Gravity.RotateVector(this.orientationOnGlobalFrameAtFlexion[i].Inversed());
                            this.flexionAngle[i] = this.GravityOnSensorFrameAtNeutral[i].VectorToVectorAngle(this.gravityOnSensorFrameAtFlexion[i]);
                        }
                    }

                    //to identify the master sensor we just look for the sensor which has the max angle. It's assumed that will be the one who controls the flexion
                    maxAngle = Max(this.flexionAngle);
                    // IndexOf returns the first match, so a tie goes to the lowest sensor index.
                    indexMax = new List<float>(this.flexionAngle).IndexOf(maxAngle);

                    // Checked after each sampling pass, so at least one full pass runs even if the
                    // timer has already elapsed.
                    if (this.CalibrationTimerElapsed)
                    {
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                // Stops the timer and rethrows, so the handlers in CalibrateSensors turn the
                // exception into a calibration result.
                this.Logger.Info("(IMUSensorAPI:ForwardFlexionCalibrator:CaptureFlexionOrientationDataAndIdentifyMaster) Exception:\n" + e.Message);
                this.CalibrationTimer.Stop();
                throw;
            }

            this.CalibrationTimer.Stop();

            // The master is assigned only when the threshold was reached, never on timeout.
            this.MasterSensor = this.Sensors[indexMax];

            this.Logger.Info("(IMUSensorAPI:ForwardFlexionCalibrator:CaptureFlexionOrientationDataAndIdentifyMaster) Sensor " + this.MasterSensor.Identifier + " identified as Master. Captured at: " + maxAngle + " degrees");

            this.indexMasterSensor = indexMax;

            if (this.Sensors.Count > 1)
            {
                for (int i = 0; i < this.Sensors.Count; ++i)
                {
                    this.Logger.Info("(IMUSensorAPI:ForwardFlexionCalibrator:CaptureFlexionOrientationDataAndIdentifyMaster) Sensor " + i + " captured at " + this.flexionAngle[i] + " degrees");
                }
            }

            return true;
        }

        /// <summary>
        /// The calculate sensor body orientation.
        /// </summary>
        /// <param name="sensorNr">
        /// The sensor nr.
        /// </param>
        /// <param name="forward">
        /// The forward.
        /// </param>
        private void CalculateSensorBodyOrientation(int sensorNr, bool forward)
        {
            // Gravity at neutral
            var gravityN = this.GravityOnSensorFrameAtNeutral[sensorNr];
            // Only the neutral vector needs unit length. The flexion vector's length drops out
            // when the cross product is normalized below.
            gravityN.Normalize();

            // Gravity at flexion (actually not exactly gravity but some point in the shoulder circle)
            var gravityF = this.gravityOnSensorFrameAtFlexion[sensorNr];

            
            // Axis perpendicular to the plane swept by gravity between neutral and flexion. For
            // the master the two vectors are at least 25 degrees apart, which keeps this cross
            // product away from zero length.
            var upVector = gravityN.CrossProduct(gravityF);
            upVector.Normalize(); // Positive toward right
            if (forward)
            {
                upVector.Negate(); // Positive toward front, independently of the side
            }

            // Third axis, perpendicular to both, completing the frame with upVector and gravityN.
            var orthogonalSensorV = upVector.CrossProduct(gravityN); // Positive toward up
            orthogonalSensorV.Normalize();

            var transformationMatrix = new Belletro.Common.KinematicMath.Matrix3();
            // Columns hold the three body axes in sensor coordinates, in the order marked ant,
            // sup, med.
            transformationMatrix.SetAt(0, 0, orthogonalSensorV.X); // ant
            transformationMatrix.SetAt(1, 0, orthogonalSensorV.Y);
            transformationMatrix.SetAt(2, 0, orthogonalSensorV.Z);
            transformationMatrix.SetAt(0, 1, upVector.X); // sup
            transformationMatrix.SetAt(1, 1, upVector.Y);
            transformationMatrix.SetAt(2, 1, upVector.Z);
            transformationMatrix.SetAt(0, 2, gravityN.X); // med
            transformationMatrix.SetAt(1, 2, gravityN.Y);
            transformationMatrix.SetAt(2, 2, gravityN.Z);

            var sensor2bodyRotationMatrix = transformationMatrix;
            // For an orthonormal matrix the transpose is its inverse, turning the
            // body-axes-in-sensor matrix into the sensor-to-body rotation.
            sensor2bodyRotationMatrix.Transpose();

            var sensor2bodyQuaternion = new Quaternion(sensor2bodyRotationMatrix);
            sensor2bodyQuaternion.Normalize();

            var currentSensor = this.Sensors[sensorNr];
            currentSensor.QSensorToBody = sensor2bodyQuaternion;
            // Any earlier pose rotation is discarded so it is not applied on top of the new
            // sensor-to-body rotation.
            currentSensor.QPoseRotation = new Quaternion();
        }

        /// <summary>
        /// The calibrate sensors other than master.
        /// </summary>
        private void CalibrateSensorsOtherThanMaster()
        {
            var numOfSensors = this.Sensors.Count;
            for (var i = 0; i < numOfSensors; i++)
            {
                // calibrate the sensor only if it is not the master
                // also if it is the output sensor it is axis aligned already with the master sensor
                if (i != indexMasterSensor)
                {
                    // Gives the sensor a first orientation from the master and the relative
                    // neutral orientations. It is needed by the sagittal test below.
                    this.CalculateSensorBodyQuaternionFromMasterSensor(i);
                    
                    // Recomputed right after the step above, so the QFaceToScreen used in the
                    // sagittal test matches the new QSensorToBody.
                    this.CalculateOffsetFaceToScreen();

                    // For the second calibration step, the subject must be quite flexed
                    // flexion angle of the i-th sensor
                    if (this.flexionAngle[i] > PelvisFlexionAngleThreshold)
                    {
                        // Vertical position (same as in neutral pose) of the sensor in the local frame
                        bool isFwdMotion = !(((this.Sensors[i].QPoseRotation * this.Sensors[i].QFaceToScreen * this.orientationOnGlobalFrameAtFlexion[i]) * this.Sensors[i].QSensorToBody.Inversed()).ToTiltTwist().Sagittal < 0);

                        // A sensor whose sagittal tilt came out negative is passed false, so its
                        // axis is not negated.
                        this.CalculateSensorBodyOrientation(i, isFwdMotion);
                    }
                }
            }
        }

        /// <summary>
        /// The calc 2 s_ quaternion_ from master sensor.
        ///     directional output sensors only.
        /// </summary>
        /// <param name="sensorNr">
        /// The sensor nr.
        /// </param>
        private void CalculateSensorBodyQuaternionFromMasterSensor(int sensorNr)
        {
            // Only logs and continues. With the master's own index the formula below reduces to
            // the master's QSensorToBody.
            if (sensorNr == indexMasterSensor)
            {
                // Not possible to calibrate the master from the master
                this.Logger.Warn("Something went wrong in the identification during calibration.");
            }

            // Master's sensor-to-body rotation, combined with the rotation from the master's
            // neutral orientation to this sensor's neutral orientation.
            var sensor2bodyQuaternion = this.Sensors[this.indexMasterSensor].QSensorToBody * this.OrientationOnGlobalFrameAtNeutral[this.indexMasterSensor].Inversed() * this.OrientationOnGlobalFrameAtNeutral[sensorNr];

            var currentSensor = this.Sensors[sensorNr];
            currentSensor.QSensorToBody = sensor2bodyQuaternion;
            currentSensor.QPoseRotation = new Quaternion();
        }

        /// <summary>
        /// The check sensor alignment on body.
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private bool CheckSensorAlignmentOnBody()
        {
            var numOfSensors = this.Sensors.Count;
            // Starts at 1 because every sensor is compared with sensor 0, which need not be the
            // master.
            for (var i = 1; i < numOfSensors; i++)
            {
                // Each sensor's neutral orientation, relative to sensor 0 with a 180-degree turn
                // about Z, must have an axial component within 10 degrees either way. The first
                // sensor that fails ends the check.
                if (Math.Abs((this.OrientationOnGlobalFrameAtNeutral[0].Inversed() * MathOperations.RotZ(MathOperations.DegToRad(180.0f)) * this.OrientationOnGlobalFrameAtNeutral[i]).ToTiltTwist().Axial) > 10)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The contains.
        /// </summary>
        /// <param name="intArray">
        /// The int Array.
        /// </param>
        /// <param name="toFind">
        /// The to find.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private static bool Contains(int[] intArray, int toFind)
        {
            // An empty array finds nothing and returns false.
            var isFind = false;

            foreach (var toLook in intArray)
            {
                if (toLook == toFind)
                {
                    isFind = true;
                }
            }

            return isFind;
        }

        /// <summary>
        /// The max.
        /// </summary>
        /// <param name="array">
        /// The array.
        /// </param>
        /// <returns>
        /// The <see cref="float"/>.
        /// </returns>
        private static float Max(float[] array)
        {
            // Returns 0 for an empty array. The callers here always pass at least one element,
            // since an empty sensor list is rejected earlier.
            if (array.Length == 0)
            {
                return 0.0f;
            }

            var max = array[0];

            foreach (var e in array)
            {
                if (e > max)
                {
                    max = e;
                }
            }

            return max;
        }
    }

    /// <summary>
    /// The namespace doc.
    /// </summary>
    internal class NamespaceDoc
    {
    }
}
