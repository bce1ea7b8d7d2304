/*
 * IOSSensor wraps one physical sensor, addressed by its identifier string, over native calls for
 * output mode, LED state, heading redefinition, battery, serial number and signal strength. The
 * constructor starts a background thread that repeatedly polls native orientation and velocity. It
 * turns the raw orientation into a body orientation, derives angular velocity from consecutive
 * orientation samples, and publishes results into three set objects under locks. The getters
 * return those same shared objects, so callers hold live instances that the thread keeps
 * rewriting. The thread runs until keepUpdatingData is cleared.
 */
using System;
using Belletro.Common.KinematicMath;
using Belletro.IMUSensorAPI.SensorControl.Controller.Sensor;


namespace Belletro.IMUSensorAPI.iOS.SensorControl.CSharpWrapper
{
    public class IOSSensor : IXSensSensor
    {
        /// <summary>
        /// Passed as the sensor key to every native call this class makes.
        /// </summary>
        private string identifier;

        private XSensOrientationSet orientationSet;

        private XSensVelocitySet velocitySet;

        /// <summary>
        /// Snapshot of orientationSet taken at the end of each polling pass; the next pass compares
        /// timestamps against it.
        /// </summary>
        private XSensOrientationSet orientationPrevious;

        /// <summary>
        /// The polling loop replaces this with a new object each time the orientation timestamp
        /// changes, rather than updating it in place.
        /// </summary>
        private XSensVelocitySet angularVelocitySet;

        /// <summary>
        /// Orientation starts enabled and velocity disabled; the two setters pick the native output
        /// mode from the pair of flags.
        /// </summary>
        bool broadcastOrientation = true;

        bool broadcastVelocity;

        System.Threading.Thread updateDataThread;

        /// <summary>
        /// Loop condition of UpdateSensorData; clearing it lets the thread exit after finishing its
        /// current pass and sleep.
        /// </summary>
        internal bool keepUpdatingData;

        private BlinkingPatternEnum blinkingPattern;

        /// <summary>
        /// Every quaternion and the pose processor are created before the thread starts, because
        /// the first polling pass reads all of them.
        /// </summary>
        public IOSSensor(String id)
        {
            this.identifier = id;
            this.orientationSet = new XSensOrientationSet();
            this.velocitySet = new XSensVelocitySet();
            this.orientationPrevious = new XSensOrientationSet();
            this.angularVelocitySet = new XSensVelocitySet();
            this.QPoseRotation = new Quaternion();
            this.QFaceToScreen = new Quaternion();
            this.QSensorToBody = new Quaternion();
            this.PoseOrientationProcessor = new StandingOrientationProcessor();

            keepUpdatingData = true;
            updateDataThread = new System.Threading.Thread(UpdateSensorData);
            updateDataThread.Start();
        }

        private HeadingScenarioEnum headingScenario;


        #region ISensor Members

        public string Identifier
        {
            get
            {
                return identifier;
            }
            private set
            {
                identifier = value;
            }
        }

        public IOrientationSet OrientationSet
        {
            get
            {
                // The lock covers only fetching the reference; the caller gets the same object the
                // polling thread keeps writing into, and the empty setter ignores assignments.
                lock (orientationSet)
                {
                    return this.orientationSet;
                }
            }
            set { }
        }

        public IVelocitySet VelocitySet
        {
            get
            {
                lock (velocitySet)
                {
                    return this.velocitySet;
                }
            }
            set { }
        }

        public IVelocitySet AngularVelocitySet
        {
            get
            {
                lock (angularVelocitySet)
                {
                    return this.angularVelocitySet;
                }
            }
            set { }
        }

        public bool AllowAxialRotation { get; set; }

        /// <summary>
        /// Returns the rotation from this sensor's body orientation to the other sensor's body
        /// orientation; a null argument yields a default-constructed Quaternion.
        /// </summary>
        public Quaternion DifferentialOrientation(ISensor otherSensor)
        {
            if (otherSensor != null)
            {
                return OrientationSet.OrientationBody.RotationTo(otherSensor.OrientationSet.OrientationBody);
            }

            return new Quaternion();
        }

        /// <summary>
        /// Gets or sets if orientation data should be sent by the sensor
        /// </summary>
        public bool BroadcastOrientation
        {
            get
            {
                return broadcastOrientation;
            }
            set
            {
                // Mode is chosen from the requested value and the current velocity flag: both on
                // sends 2, orientation only sends 0, velocity only sends 1, and both off sends
                // nothing. For example, with velocity on, setting this to false sends mode 1. The
                // field is stored after the native call.
                if (value)
                {
                    if (this.BroadcastVelocity)
                    {
                        CSharpWrapper.NativeFunctions.setSensorOutputMode(this.Identifier, 2);
                    }
                    else
                    {
                        CSharpWrapper.NativeFunctions.setSensorOutputMode(this.Identifier, 0);
                    }
                }
                else if (this.BroadcastVelocity)
                {
                    CSharpWrapper.NativeFunctions.setSensorOutputMode(this.Identifier, 1);
                }
                broadcastOrientation = value;
            }
        }

        /// <summary>
        /// Gets or sets if velocity data should be sent by the sensor
        /// </summary>
        public bool BroadcastVelocity
        {
            get
            {
                return broadcastVelocity;
            }
            set
            {
                // Mirrors BroadcastOrientation with the roles swapped: both flags on gives 2,
                // velocity only gives 1, orientation only gives 0, and neither sends no call.
                if (value)
                {
                    if (this.BroadcastOrientation)
                    {
                        CSharpWrapper.NativeFunctions.setSensorOutputMode(this.Identifier, 2);
                    }
                    else
                    {
                        CSharpWrapper.NativeFunctions.setSensorOutputMode(this.Identifier, 1);
                    }
                }
                else if (this.BroadcastOrientation)
                {
                    CSharpWrapper.NativeFunctions.setSensorOutputMode(this.Identifier, 0);
                }
                broadcastVelocity = value;
            }
        }

        public string SerialNumber
        {
            get
            {
                // String.Copy gives a managed copy of the string the native getter returned.
                return String.Copy(CSharpWrapper.NativeFunctions.getSerialNumber(this.identifier).value);
            }
            set { }
        }

        public int BatteryLevel
        {
            get
            {
                return CSharpWrapper.NativeFunctions.getBatteryLevel(this.Identifier);
            }
            set { }
        }

        public string FirmwareVersion { get; set; }

        public string LocalName { get; set; }

        public bool SelfTestReport { get; set; }

        public int Rssi
        {
            get
            {
                // Only entries 1 to 3 are compared, with strict greater-than. Worked examples: -50
                // gives quality 4, -60 gives 3 because it is not above -60, -80 gives 2 and -95
                // gives 1.
                int[] rssiQuality = { -30, -60, -75, -90 };
                int rssi = CSharpWrapper.NativeFunctions.getRssiLevel(this.Identifier);
                int quality;

                if (rssi > rssiQuality[1])
                {
                    quality = 4;
                }
                else if (rssi > rssiQuality[2])
                {
                    quality = 3;
                }
                else if (rssi > rssiQuality[3])
                {
                    quality = 2;
                }
                else
                {
                    quality = 1;
                }

                return quality;
            }
            set
            {
                
            }
        }
        
        
        public void ChangeLocalName(string localname)
        {
        }

        #endregion

        #region IXSensSensor Members

        /// <summary>
        /// Streams orientation and velocity (output mode 2)
        /// </summary>
        public void setHighSpeedDataTransfer()
        {
            // Orientation is set first, so a call may go out with mode 0 before velocity is
            // enabled; the second assignment always ends in mode 2.
            BroadcastOrientation = true;
            BroadcastVelocity = true;
        }

        /// <summary>
        /// Streams orientation only (output mode 0)
        /// </summary>
        public void setLowSpeedDataTransfer()
        {
            // Velocity is cleared first, sending mode 0 only if orientation is already on;
            // enabling orientation then sends mode 0, so the sensor ends in mode 0 whatever the
            // prior state.
            BroadcastVelocity = false;
            BroadcastOrientation = true;
        }

        public BlinkingPatternEnum BlinkingPattern
        {
            get
            {
                return blinkingPattern;
            }
            set
            {
                // ON maps to 0, OFF to 1, and BLINK and FastFlash both to 2. Any other enum value
                // keeps the default 1, the same as OFF, yet the requested pattern is still stored.
                int ledMode = 1;

                switch (value)
                {
                    case BlinkingPatternEnum.ON:
                        ledMode = 0;
                        break;
                    case BlinkingPatternEnum.OFF:
                        ledMode = 1;
                        break;
                    case BlinkingPatternEnum.BLINK:
                    case BlinkingPatternEnum.FastFlash:
                        ledMode = 2;
                        break;
                }

                CSharpWrapper.NativeFunctions.setLedState(identifier, ledMode);
                blinkingPattern = value;
            }
        }

        /// <summary>
        /// These three rotations are combined with each raw sample in UpdateSensorData; changing
        /// one affects the next polling pass.
        /// </summary>
        public Quaternion QSensorToBody { get; set; }

        public Quaternion QFaceToScreen { get; set; }

        public Quaternion QPoseRotation { get; set; }

        public IPoseOrientationProcessor PoseOrientationProcessor { get; set; }

        #endregion

        #region ISensor Members


        public void EnterDeepSleep()
        {
            CSharpWrapper.NativeFunctions.enterDeepSleep(this.identifier);
        }

        public HeadingScenarioEnum HeadingScenario
        {
            get
            {
                return headingScenario;
            }
            set
            {
                // SYSTEM_REQUEST, ALONG_BODY_X_AXIS and ALONG_MINUS_BODY_X_AXIS map to
                // redefinition modes 0, 1 and 2; any other value sends -1, and the requested value
                // is stored either way.
                int modeId;

                switch (value)
                {
                    case HeadingScenarioEnum.SYSTEM_REQUEST:
                        modeId = 0;
                        break;

                    case HeadingScenarioEnum.ALONG_BODY_X_AXIS:
                        modeId = 1;
                        break;

                    case HeadingScenarioEnum.ALONG_MINUS_BODY_X_AXIS:
                        modeId = 2;
                        break;

                    default:
                        modeId = -1;
                        break;
                }

                CSharpWrapper.NativeFunctions.setSensorRedefMode(this.identifier, modeId);
                this.headingScenario = value;
            }
        }

        #endregion
        
        /// <summary>
        /// Each pass reads orientation, transforms it, publishes it, then reads and publishes
        /// velocity, and finally derives angular velocity from the previous and current orientation
        /// before sleeping.
        /// </summary>
        private void UpdateSensorData()
        {
            while (keepUpdatingData)
            {
                CSharpWrapper.OrientationStruct data = CSharpWrapper.NativeFunctions.getOrientation(this.identifier);

                UInt32 timeStamp = 0;
                bool[] flags = new bool[8];
                Quaternion qtmpOrientation = new Quaternion(data.w, data.x, data.y, data.z);

                // The raw quaternion is right-multiplied by the inverse sensor-to-body alignment
                // and then left-multiplied by face-to-screen and pose rotations; quaternion
                // products do not commute, so this order fixes which frame each correction applies
                // in.
                Quaternion qOrientation = QPoseRotation * QFaceToScreen * qtmpOrientation * QSensorToBody.Inversed();

                if (this.PoseOrientationProcessor != null)
                {
                    qOrientation = PoseOrientationProcessor.ProcessOrientation(qOrientation);
                }
                


                if (!this.AllowAxialRotation)
                {
                    // If * is the ordinary quaternion product, multiplying by (-W, 0, 0, Z)/n with
                    // n = sqrt(W²+Z²) gives a Z term of (-W·Z + Z·W)/n = 0, so the orientation's Z
                    // component is cancelled.
                    Quaternion qXZ = new Quaternion(-qOrientation.W, 0f, 0f, qOrientation.Z);
                    qXZ.Normalize();

                    qOrientation = qXZ * qOrientation;
                }

                timeStamp = data.timestamp;

                flags[0] = data.redefDisabled == 1;
                flags[1] = data.inclinationWarning == 1;
                flags[2] = data.magneticDistortion == 1;
                flags[3] = data.verticalMagneticField == 1;
                flags[4] = data.headingUnreliable == 1;
                flags[5] = data.mfmActive == 1;
                flags[6] = data.clipping == 1;
                flags[7] = data.xkf3Warning == 1;

                lock (orientationSet)
                {
                    // OrientationGlobal keeps the untransformed native quaternion while
                    // OrientationBody keeps the corrected one; both are written inside one lock so
                    // readers locking the set see a consistent pair.
                    orientationSet.OrientationGlobal = new Quaternion(qtmpOrientation);
                    orientationSet.OrientationBody = new Quaternion(qOrientation);

                    orientationSet.Timestamp = timeStamp;

                    orientationSet.StatusFlags = flags;
                }


                CSharpWrapper.VelocityStruct veldata = CSharpWrapper.NativeFunctions.getVelocity(this.identifier);

                Vector3 vVelocity = new Vector3(veldata.x, veldata.y, veldata.z);
                timeStamp = veldata.timestamp;

                flags[0] = veldata.redefDisabled == 1;
                flags[1] = veldata.inclinationWarning == 1;
                flags[2] = veldata.magneticDistortion == 1;
                flags[3] = veldata.verticalMagneticField == 1;
                flags[4] = veldata.headingUnreliable == 1;
                flags[5] = veldata.mfmActive == 1;
                flags[6] = veldata.clipping == 1;
                flags[7] = veldata.xkf3Warning == 1;

                lock (velocitySet)
                {
                    velocitySet.Velocity = new Vector3(vVelocity);
                    velocitySet.Timestamp = timeStamp;
                    velocitySet.StatusFlags = flags;
                }


                // Angular velocity is recomputed only when the orientation timestamp has advanced.
                // A repeated native sample leaves angularVelocitySet at its last value instead of
                // pairing two samples with the same time.
                if (orientationPrevious.Timestamp != orientationSet.Timestamp)
                {
                    Vector3 vAngularVelocity = MathOperations.OrientationToAngularVelocity(orientationPrevious.OrientationBody, orientationPrevious.Timestamp, orientationSet.OrientationBody, orientationSet.Timestamp);

                    lock (angularVelocitySet)
                    {
                        angularVelocitySet = new XSensVelocitySet
                        {
                            Timestamp = orientationSet.Timestamp,
                            Velocity = vAngularVelocity,
                            StatusFlags = orientationSet.StatusFlags
                        };
                    }
                }


                // The copy is taken after the comparison so the next pass measures against this
                // sample.
                orientationPrevious = new XSensOrientationSet(orientationSet);


                // The 20 ms pause limits polling to at most about 50 passes per second, plus the
                // time spent in the native calls.
                System.Threading.Thread.Sleep(20);
            }
        }
    }
}
