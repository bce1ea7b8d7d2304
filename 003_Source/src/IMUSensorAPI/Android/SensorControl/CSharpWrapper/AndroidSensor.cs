/*
 * Wraps a Java sensor object reached through Unity's Android JNI bridge: it polls that object,
 * caches the results in fields and serves them through properties. FillInformationData refreshes
 * status and one-time identity values. FillMovementData decodes the latest orientation and
 * velocity byte packets, but only for streams whose broadcast flag a previous information fill
 * read as true. Orientation packets become a body-frame quaternion through three calibration
 * quaternions and an optional pose processor. The previous sample is kept so angular velocity can
 * be derived from two samples. Device-setting setters enqueue background tasks instead of calling
 * Java directly, and one lock object guards most cached state.
 */
using Belletro.IMUSensorAPI.Android.SensorControl.CSharpWrapper.Helpers;
using Belletro.IMUSensorAPI.SensorControl.Controller.Sensor;
using Belletro.Common.KinematicMath;
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using Quaternion = Belletro.Common.KinematicMath.Quaternion;
using Vector3 = Belletro.Common.KinematicMath.Vector3;

namespace Belletro.IMUSensorAPI.Android.SensorControl.CSharpWrapper
{
    public class AndroidSensor : IXSensSensor
    {
        /// <summary>
        /// Java peer that every fill calls into; ReplaceJavaObject swaps it under the lock and
        /// disposes the previous peer.
        /// </summary>
        private AndroidJavaObject _javaAndroidSensor;
        /// <summary>
        /// Current orientation sample, updated in place by FillOrientationSetFromRaw and returned
        /// as the same object by OrientationSet, so holders of the reference see later updates.
        /// </summary>
        private XSensOrientationSet _orientationSet;
        private IVelocitySet _velocitySet;
        /// <summary>
        /// Copy of _orientationSet taken at the start of each orientation fill; AngularVelocitySet
        /// pairs it with the current set to compute angular velocity.
        /// </summary>
        private IOrientationSet _lastOrientationSet;
        private IVelocitySet _angularVelocitySet;
        /// <summary>
        /// Single lock shared by the fills, the broadcast setters, ReplaceJavaObject and the
        /// AngularVelocitySet, Rssi and BatteryLevel getters.
        /// </summary>
        private readonly object _lock = new object();
        private string _androidSensorId;
        /// <summary>
        /// Raw value from getRssi; the Rssi getter turns it into a level from 1 to 4 instead of
        /// returning it.
        /// </summary>
        private int _rssi;
        /// <summary>
        /// Ascending thresholds; the Rssi getter compares _rssi against the entries at indexes 1 to
        /// 3 to choose a level.
        /// </summary>
        private readonly int[] _rssiQuality = { 12, 18, 23, 33 };
        private int _rssiStrength;
        /// <summary>
        /// Last value read by FillBroadcastOrientation; while false, FillOrientationSetFromRaw
        /// returns without touching any state.
        /// </summary>
        private bool _broadcastOrientation;
        /// <summary>
        /// Last value read by FillBroadcastVelocity; while false, FillVelocitySetFromRaw returns
        /// immediately.
        /// </summary>
        private bool _broadcastVelocity;
        private string _serialNumber;
        private int _batteryLevel;
        private string _firmwareVersion;
        /// <summary>
        /// Becomes true after the first self-test read that is not -1, after which
        /// FillSelfTestReport makes no more Java calls.
        /// </summary>
        private bool _selfTestReadAtLeastOne;
        /// <summary>
        /// Set to true when the self-test flags are anything other than 0 or 255, and never set
        /// back to false in this class.
        /// </summary>
        private bool _selfTestReport;
        private string _localName;
        private BlinkingPatternEnum _blinkingPattern;
        private HeadingScenarioEnum _headingScenario;

        /// <summary>
        /// Optional post-processor; when non-null it receives the already rotated body quaternion
        /// and its result replaces it.
        /// </summary>
        private IPoseOrientationProcessor _poseOrientationProcessor;
        /// <summary>
        /// Calibration quaternions combined as QPoseRotation * QFaceToScreen * global *
        /// inverse(QSensorToBody) on every orientation fill.
        /// </summary>
        private Quaternion _qSensorToBody;
        private Quaternion _qFaceToScreen;
        private Quaternion _qPoseRotation;

        /// <summary>
        /// Defaults to false, so unless a caller enables it the orientation fill applies the W/Z
        /// correction to the body orientation.
        /// </summary>
        private bool _allowAxialRotation;

        /// <summary>
        /// Creates the orientation and velocity sets up front so their getters return an object
        /// before any fill runs; _angularVelocitySet stays null until AngularVelocitySet is first
        /// read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AndroidSensor(AndroidJavaObject javaSensor)
        {
            _javaAndroidSensor = javaSensor;
            _orientationSet = new XSensOrientationSet();
            _lastOrientationSet = new XSensOrientationSet();
            _velocitySet = new XSensVelocitySet();
            _qSensorToBody = new Quaternion();
            _qFaceToScreen = new Quaternion();
            _qPoseRotation = new Quaternion();
        }

        /// <summary>
        /// Returns the rotation from this sensor's body orientation to the other sensor's, as
        /// computed by RotationTo; a null argument yields a newly constructed quaternion.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Quaternion DifferentialOrientation(ISensor otherSensor)
        {
            if (otherSensor != null)
            {
                return OrientationSet.OrientationBody.RotationTo(otherSensor.OrientationSet.OrientationBody);
            }

            return new Quaternion();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EnterDeepSleep() { throw new NotImplementedException("requires firmware 5.3.0 for this new function"); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ChangeLocalName(string localname) { throw new NotImplementedException(); }

        /// <summary>
        /// Decodes orientation before velocity. Each step is skipped while its broadcast flag is
        /// false, so FillInformationData must have run at least once, and found broadcasting on,
        /// before any motion data appears.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FillMovementData()
        {
            FillOrientationSetFromRaw();
            FillVelocitySetFromRaw();
        }

        /// <summary>
        /// Broadcast flags are read first, identity values are fetched only until a usable one is
        /// cached, and the self-test is read only until the first valid result. Each fill catches
        /// and logs its own exception, so one failing Java call does not stop the others. Because
        /// FillIdentifier runs after several fills, their log lines show an empty identifier during
        /// the first pass.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FillInformationData()
        {
            FillBroadcastOrientation();
            FillBroadcastVelocity();
            FillBatteryLevel();
            FillBlinkingPattern();
            FillHeadingScenario();
            FillRssi();
            FillLocalName();
            FillIdentifier();
            FillFirmwareVersion();
            FillSerialNumber();
            FillSelfTestReport();
        }

        /// <summary>
        /// Reads the raw signal value; on an exception the previous _rssi stays in place and the
        /// error is only logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FillRssi()
        {
            lock (_lock)
            {
                try
                {
                    _rssi = _javaAndroidSensor.Call<int>("getRssi");
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.Log("FillRssi(): ['" + _androidSensorId + "'] " + ex);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FillHeadingScenario()
        {
            lock (_lock)
            {
                try
                {
                    // The byte from Java is cast straight to the enum with no mapping, unlike the
                    // setter, which translates enum cases to explicit byte codes.
                    _headingScenario = (HeadingScenarioEnum)_javaAndroidSensor.Call<byte>("getHeadingScenario");
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.Log("FillHeadingScenario(): ['" + _androidSensorId + "'] " + ex);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FillBlinkingPattern()
        {
            lock (_lock)
            {
                try
                {
                    _blinkingPattern = (BlinkingPatternEnum)_javaAndroidSensor.Call<byte>("getBlinkingPattern");
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.Log("FillBlinkingPattern(): ['" + _androidSensorId + "'] " + ex);
                }
            }
        }

        /// <summary>
        /// Fetches the Bluetooth address only while the cached value is null, empty or the literal
        /// text "(null)"; once a real address is stored, later calls return at once. Assigning
        /// Identifier first suppresses the fetch.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FillIdentifier()
        {
            if (_androidSensorId != "(null)" && !String.IsNullOrEmpty(_androidSensorId))
                return;

            lock (_lock)
            {
                try
                {
                    _androidSensorId = _javaAndroidSensor.Call<String>("getBluetoothAddress");
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.Log("FillIdentifier(): ['" + _androidSensorId + "'] " + ex);
                }
            }
        }

        /// <summary>
        /// ToString, Equals and GetHashCode all use this value, so assigning it changes equality
        /// and hashing of the wrapper.
        /// </summary>
        public String Identifier
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _androidSensorId; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _androidSensorId = value; }
        }

        /// <summary>
        /// Expects a 20-byte packet: float x, y and z at offsets 0, 4 and 8, float w at 12, a
        /// 3-byte timestamp at 16 to 18, and a status byte at 19. It stores the decoded global
        /// quaternion, then derives the body orientation from it, all under the lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FillOrientationSetFromRaw()
        {
            if (!_broadcastOrientation)
                return;

            lock (_lock)
            {
                // Keep a copy of the previous set
                _lastOrientationSet = new XSensOrientationSet(_orientationSet);

                try
                {
                    // Get get latest quaternions bytes
                    var rawOrientationSet = _javaAndroidSensor.Call<AndroidJavaObject>("getLatestQuaternions");

                    byte[] rawQuaternions = null;
                    // A null Java array shows up as a zero raw pointer; conversion is skipped and
                    // the null check below ends the call.
                    if (rawOrientationSet.GetRawObject() != IntPtr.Zero)
                    {
                        rawQuaternions = AndroidJNIHelper.ConvertFromJNIArray<byte[]>(rawOrientationSet.GetRawObject());
                    }

                    // Releases the JNI reference once its bytes have been copied into the managed
                    // array.
                    rawOrientationSet.Dispose();

                    // Any packet that is not exactly 20 bytes is dropped, leaving the previous
                    // orientation in place.
                    if (rawQuaternions == null || rawQuaternions.Length != 20)
                        return;

                    // w is stored after x, y and z in the packet, while the Quaternion constructor
                    // below takes w first.
                    var w = BitConverter.ToSingle(rawQuaternions, 12);

                    // A zero byte is put in front of the three timestamp bytes so the 4-byte
                    // conversion and the shift by 8 below leave a 24-bit value.
                    byte[] time = { 0x00, rawQuaternions[16], rawQuaternions[17], rawQuaternions[18] };

                    // Status bits are taken most significant first: StatusFlags[0] is bit 7 (0x80)
                    // and StatusFlags[7] is bit 0.
                    var isXSensStatus0 = (rawQuaternions[19] & 0b10000000) != 0;
                    var isXSensStatus1 = (rawQuaternions[19] & 0b01000000) != 0;
                    var isXSensStatus2 = (rawQuaternions[19] & 0b00100000) != 0;
                    var isXSensStatus3 = (rawQuaternions[19] & 0b00010000) != 0;
                    var isXSensStatus4 = (rawQuaternions[19] & 0b00001000) != 0;
                    var isXSensStatus5 = (rawQuaternions[19] & 0b00000100) != 0;
                    var isXSensStatus6 = (rawQuaternions[19] & 0b00000010) != 0;
                    var isXSensStatus7 = (rawQuaternions[19] & 0b00000001) != 0;

                    _orientationSet.StatusFlags = new[]
                    {
                        isXSensStatus0,
                        isXSensStatus1,
                        isXSensStatus2,
                        isXSensStatus3,
                        isXSensStatus4,
                        isXSensStatus5,
                        isXSensStatus6,
                        isXSensStatus7
                    };

                    var x = BitConverter.ToSingle(rawQuaternions, 0);
                    var y = BitConverter.ToSingle(rawQuaternions, 4);
                    var z = BitConverter.ToSingle(rawQuaternions, 8);

                    Quaternion q = new Quaternion(w, x, y, z);

                    // On a little-endian platform, bytes 0x01, 0x02, 0x03 give
                    // {0x00,0x01,0x02,0x03} as 0x03020100; shifting by 8 yields 0x030201, which is
                    // 197121.
                    _orientationSet.Timestamp = BitConverter.ToUInt32(time, 0) >> 8;

                    _orientationSet.OrientationGlobal = q;

                    // Rotate quaternions to body frame
                    var qBodyRotated = _qPoseRotation * _qFaceToScreen * _orientationSet.OrientationGlobal * _qSensorToBody.Inversed();

                    // Apply aligning algorithm
                    if (PoseOrientationProcessor != null)
                        qBodyRotated = PoseOrientationProcessor.ProcessOrientation(qBodyRotated);

                    // Stored here first so the body orientation is set even when the axial
                    // constraint below is off.
                    _orientationSet.OrientationBody = qBodyRotated;

                    // Constrain rotation when axial rotation is not allowed
                    if (!AllowAxialRotation)
                    {
                        // The correction uses only the body quaternion's W and Z. For W=0.6,
                        // X=0.8, Z=0 it normalizes (-0.6,0,0,0) to (-1,0,0,0), so the result is
                        // the input negated, which is the same rotation.
                        Quaternion kq = new Quaternion(
                            -qBodyRotated.W,
                            0f,
                            0f,
                            qBodyRotated.Z
                        );

                        kq.Normalize();
                        // The normalized correction is multiplied on the left and replaces the
                        // body orientation stored just above.
                        _orientationSet.OrientationBody = kq * qBodyRotated;
                    }
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.Log("FillOrientationSetFromRaw(): ['" + _androidSensorId + "'] " + ex);
                }
            }
        }

        /// <summary>
        /// Returns the live set; the setter throws MethodAccessException, so callers cannot swap it
        /// out.
        /// </summary>
        public IOrientationSet OrientationSet
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _orientationSet; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { throw new MethodAccessException("Access denied"); }
        }

        /// <summary>
        /// Not locked; a new value takes effect at the next orientation fill.
        /// </summary>
        public Quaternion QSensorToBody
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _qSensorToBody; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _qSensorToBody = value; }
        }

        public Quaternion QFaceToScreen
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _qFaceToScreen; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _qFaceToScreen = value; }
        }

        public Quaternion QPoseRotation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _qPoseRotation; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _qPoseRotation = value; }
        }

        /// <summary>
        /// Not locked; assigning null switches the alignment step off for the next fill.
        /// </summary>
        public IPoseOrientationProcessor PoseOrientationProcessor
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _poseOrientationProcessor; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _poseOrientationProcessor = value; }
        }

        /// <summary>
        /// Decodes float x, y and z at offsets 0, 4 and 8, a 3-byte timestamp at 12 to 14 (built
        /// the same way as for orientation) and a status byte at 15, whose bits fill StatusFlags
        /// most significant first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FillVelocitySetFromRaw()
        {
            if (!_broadcastVelocity)
                return;

            lock (_lock)
            {
                try
                {
                    var rawVelocitySet = _javaAndroidSensor.Call<AndroidJavaObject>("getLatestVelocities");

                    // Get latest velocities bytes
                    byte[] rawVelocities = null;
                    if (rawVelocitySet.GetRawObject() != IntPtr.Zero)
                    {
                        rawVelocities = AndroidJNIHelper.ConvertFromJNIArray<byte[]>(rawVelocitySet.GetRawObject());
                    }

                    rawVelocitySet.Dispose();

                    // Only a null array ends the call here; unlike the orientation packet, the
                    // length is not compared against a fixed size.
                    if (rawVelocities == null)
                        return;

                    var x = BitConverter.ToSingle(rawVelocities, 0);
                    var y = BitConverter.ToSingle(rawVelocities, 4);
                    var z = BitConverter.ToSingle(rawVelocities, 8);

                    byte[] time = { 0x00, rawVelocities[12], rawVelocities[13], rawVelocities[14] };

                    _velocitySet.Timestamp = BitConverter.ToUInt32(time, 0) >> 8;

                    var isXSensStatus0 = (rawVelocities[15] & 0b10000000) != 0;
                    var isXSensStatus1 = (rawVelocities[15] & 0b01000000) != 0;
                    var isXSensStatus2 = (rawVelocities[15] & 0b00100000) != 0;
                    var isXSensStatus3 = (rawVelocities[15] & 0b00010000) != 0;
                    var isXSensStatus4 = (rawVelocities[15] & 0b00001000) != 0;
                    var isXSensStatus5 = (rawVelocities[15] & 0b00000100) != 0;
                    var isXSensStatus6 = (rawVelocities[15] & 0b00000010) != 0;
                    var isXSensStatus7 = (rawVelocities[15] & 0b00000001) != 0;

                    _velocitySet.StatusFlags = new[]
                    {
                        isXSensStatus0,
                        isXSensStatus1,
                        isXSensStatus2,
                        isXSensStatus3,
                        isXSensStatus4,
                        isXSensStatus5,
                        isXSensStatus6,
                        isXSensStatus7
                    };

                    // Velocity is written last, after the timestamp and status flags of the same
                    // packet.
                    _velocitySet.Velocity = new Vector3(x, y, z);
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.Log("FillVelocitySetFromRaw(): ['" + _androidSensorId + "'] " + ex);
                }
            }
        }

        /// <summary>
        /// Returns the live set, read without the lock; the setter throws.
        /// </summary>
        public IVelocitySet VelocitySet
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            { return _velocitySet; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { throw new MethodAccessException("Access denied"); }
        }

        /// <summary>
        /// Each read builds a new set from the previous and current body orientations and their
        /// timestamps. It copies the current timestamp and status flags, sharing the same flags
        /// array, so repeated reads between fills give equal values.
        /// </summary>
        public IVelocitySet AngularVelocitySet
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                lock (_lock)
                {
                    var angVel = MathOperations.OrientationToAngularVelocity(
                        _lastOrientationSet.OrientationBody,
                        _lastOrientationSet.Timestamp,
                        _orientationSet.OrientationBody,
                        _orientationSet.Timestamp);

                    _angularVelocitySet = new XSensVelocitySet
                    {
                        Timestamp = _orientationSet.Timestamp,
                        Velocity = angVel,
                        StatusFlags = _orientationSet.StatusFlags
                    };
                    return _angularVelocitySet;
                }
            }
        }

        /// <summary>
        /// Maps the raw value to a level: above 33 gives 4, above 23 gives 3, above 18 gives 2,
        /// anything else gives 1. For example, 20 gives 2, 33 gives 3 because the test is strict,
        /// and a negative value gives 1. The setter ignores its value.
        /// </summary>
        public int Rssi
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                lock (_lock)
                {
                    if (_rssi > _rssiQuality[3])
                    {
                        _rssiStrength = 4;
                    }
                    else if (_rssi > _rssiQuality[2])
                    {
                        _rssiStrength = 3;
                    }
                    else if (_rssi > _rssiQuality[1])
                    {
                        _rssiStrength = 2;
                    }
                    else
                    {
                        _rssiStrength = 1;
                    }
                    return _rssiStrength;
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FillBroadcastOrientation()
        {
            lock (_lock)
            {
                try
                {
                    // Only this read changes _broadcastOrientation; the property setter never
                    // assigns it.
                    _broadcastOrientation = _javaAndroidSensor.Call<bool>("isBroadcastingOrientations");
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.Log("FillBroadcastOrientation(): ['" + _androidSensorId + "'] " + ex);
                }
            }
        }

        /// <summary>
        /// The setter only enqueues an enableOrientations task for the current Java peer. The
        /// getter shows the new state after a later FillBroadcastOrientation reads it back.
        /// </summary>
        public bool BroadcastOrientation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _broadcastOrientation; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                lock (_lock)
                {
                    BackgroundTaskQueue.BackgroundTasks.Enqueue(new BackgroundTask(_javaAndroidSensor, "enableOrientations", value));
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FillBroadcastVelocity()
        {
            lock (_lock)
            {
                try
                {
                    _broadcastVelocity = _javaAndroidSensor.Call<bool>("isBroadcastingVelocities");
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.Log("FillBroadcastVelocity(): ['" + _androidSensorId + "'] " + ex);
                }
            }
        }

        /// <summary>
        /// Like BroadcastOrientation, the setter queues enableVelocities and leaves
        /// _broadcastVelocity until the next FillBroadcastVelocity.
        /// </summary>
        public bool BroadcastVelocity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _broadcastVelocity; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                lock (_lock)
                {
                    BackgroundTaskQueue.BackgroundTasks.Enqueue(new BackgroundTask(_javaAndroidSensor, "enableVelocities", value));
                }
            }
        }

        /// <summary>
        /// Filled from getPartNumber, and only until a value other than null, empty or the literal
        /// "(null)" is cached.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FillSerialNumber()
        {
            if (_serialNumber != "(null)" && !String.IsNullOrEmpty(_serialNumber))
                return;

            lock (_lock)
            {
                try
                {
                    _serialNumber = _javaAndroidSensor.Call<String>("getPartNumber");
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.Log("FillSerialNumber(): ['" + _androidSensorId + "'] " + ex);
                }
            }
        }

        public String SerialNumber
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _serialNumber; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { throw new MethodAccessException("Access denied"); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FillBatteryLevel()
        {
            lock (_lock)
            {
                try
                {
                    _batteryLevel = _javaAndroidSensor.Call<int>("getBatteryLevel");
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.Log("FillBatteryLevel(): ['" + _androidSensorId + "'] " + ex);
                }
            }
        }

        /// <summary>
        /// The getter takes the lock, unlike most other cached getters here; the setter throws.
        /// </summary>
        public int BatteryLevel
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                lock (_lock)
                {
                    return _batteryLevel;
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { throw new MethodAccessException("Access denied"); }
        }

        /// <summary>
        /// Fetched once, under the same "(null)" and empty rule as the identifier.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FillFirmwareVersion()
        {
            if (_firmwareVersion != "(null)" && !String.IsNullOrEmpty(_firmwareVersion))
                return;

            lock (_lock)
            {
                try
                {
                    _firmwareVersion = _javaAndroidSensor.Call<String>("getFirmwareVersion");
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.Log("FillFirmwareVersion(): ['" + _androidSensorId + "'] " + ex);
                }
            }
        }

        public String FirmwareVersion
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _firmwareVersion; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { throw new MethodAccessException("Access denied"); }
        }

        /// <summary>
        /// Fetched once, under the same "(null)" and empty rule as the identifier.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FillLocalName()
        {
            if (_localName != "(null)" && !String.IsNullOrEmpty(_localName))
                return;

            lock (_lock)
            {
                try
                {
                    _localName = _javaAndroidSensor.Call<String>("getLocalName");
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.Log("FillLocalName(): ['" + _androidSensorId + "'] " + ex);
                }
            }
        }

        public bool SelfTestReport
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _selfTestReport; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { throw new MethodAccessException("Access denied"); }
        }

        /// <summary>
        /// A result of -1 leaves the read-once flag false, so the next call tries again. Any other
        /// value stops further reads, and only values other than 0 and 255 set the report; for
        /// example, 4 sets it to true permanently.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FillSelfTestReport()
        {
            if (_selfTestReadAtLeastOne)
                return;

            lock (_lock)
            {
                try
                {
                    var selfTestResult = _javaAndroidSensor.Call<int>("getSelfTestFlags");

                    if (selfTestResult == -1)
                        return;
                    _selfTestReadAtLeastOne = true;

                    switch (selfTestResult)
                    {
                        case (0):
                        case (255):
                            break;
                        default:
                            _selfTestReport = true;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.Log("FillSelfTestReport(): ['" + _androidSensorId + "'] " + ex);
                }
            }
        }

        public String LocalName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _localName; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { throw new MethodAccessException("Access denied"); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void setHighSpeedDataTransfer() { throw new NotImplementedException(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void setLowSpeedDataTransfer() { throw new NotImplementedException(); }

        /// <summary>
        /// The setter maps None to 0, TwoHz to 2 and OneHz to 1; any other enum value falls back to
        /// 0. It queues the change without taking the lock and does not update the cached pattern,
        /// which changes only through FillBlinkingPattern.
        /// </summary>
        public BlinkingPatternEnum BlinkingPattern
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _blinkingPattern; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                byte blinkingPattern = 0;

                switch (value)
                {
                    case BlinkingPatternEnum.None:
                        blinkingPattern = 0;
                        break;
                    case BlinkingPatternEnum.TwoHz:
                        blinkingPattern = 2;
                        break;
                    case BlinkingPatternEnum.OneHz:
                        blinkingPattern = 1;
                        break;
                }

                BackgroundTaskQueue.BackgroundTasks.Enqueue(new BackgroundTask(_javaAndroidSensor, "setBlinkingPattern", blinkingPattern));
            }
        }

        /// <summary>
        /// The setter maps None to 0, Arm to 1 and Leg to 2, with any other value sent as 0; the
        /// cached scenario changes only through FillHeadingScenario.
        /// </summary>
        public HeadingScenarioEnum HeadingScenario
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _headingScenario; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                byte heading = 0;

                switch (value)
                {
                    case HeadingScenarioEnum.None:
                        heading = 0;
                        break;
                    case HeadingScenarioEnum.Arm:
                        heading = 1;
                        break;
                    case HeadingScenarioEnum.Leg:
                        heading = 2;
                        break;
                }

                BackgroundTaskQueue.BackgroundTasks.Enqueue(new BackgroundTask(_javaAndroidSensor, "setHeadingScenario", heading));
            }
        }

        /// <summary>
        /// Returns the identifier, which is null until FillIdentifier succeeds or Identifier is
        /// assigned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return Identifier;
        }

        /// <summary>
        /// Two wrappers are equal when their identifiers match as strings, regardless of which Java
        /// peer each holds.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj)
        {
            var sensor = obj as AndroidSensor;
            if (sensor == null)
            {
                return false;
            }
            return Identifier == sensor.Identifier;
        }

        /// <summary>
        /// Sums each character times 31 to the power of its index in a 64-bit value, then truncates
        /// it to int; for "AB" that is 65 + 66*31 = 2111. Equal identifiers always give equal
        /// hashes, matching Equals.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            UInt64 hash = 0;

            for (int i = 0; i < Identifier.Length; i++)
            {
                hash += Identifier[i] * (ulong)Math.Pow(31, i);
            }

            return (int)hash;
        }

        public bool AllowAxialRotation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _allowAxialRotation; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _allowAxialRotation = value; }
        }

        /// <summary>
        /// Swaps the peer under the lock so no fill runs against a half-replaced peer, then
        /// disposes the old one. Cached values, including identity fields, are kept.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReplaceJavaObject(AndroidJavaObject obj)
        {
            lock (_lock)
            {
                var old = _javaAndroidSensor;
                _javaAndroidSensor = obj;
                old.Dispose();
            }
        }
    }
}
