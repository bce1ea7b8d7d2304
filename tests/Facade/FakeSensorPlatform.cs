/*
 * Test doubles for the sensor platform. A controller reports its dongle and radio as always ready
 * and exposes a sensor list that tests fill directly. Sensors carry settable orientation and
 * velocity sets, and a monitor delegate records isolation violations for tests to read.
 */
using System.Collections.Generic;
using Belletro.Common.KinematicMath;
using Belletro.IMUSensorAPI.MovementMonitoring;
using Belletro.IMUSensorAPI.SensorControl.Controller;
using Belletro.IMUSensorAPI.SensorControl.Controller.Sensor;

namespace Valedo.Tests.Facade
{
    // Test double for a platform controller (Android/iOS) with sensors whose body orientation and angular velocity a test sets.
    public class FakeController : IController
    {
        /// <summary>
        /// The backing store for every query below; connecting and scanning do nothing, so a sensor
        /// counts as connected only after a test adds it here.
        /// </summary>
        public readonly List<ISensor> Sensors = new List<ISensor>();
        public void Init() { }
        public bool IsDonglePlugged() { return true; }
        public bool IsRadioReady() { return true; }
        public void CleanUp() { }
        public void ScanForSensors() { }
        public void ConnectSensor(string identifier) { }
        /// <summary>
        /// A new array is built on each read, so later changes to Sensors do not reach an array
        /// that was already returned.
        /// </summary>
        public ISensor[] ConnectedSensors { get { return Sensors.ToArray(); } }
        public bool IsSensorConnected(string identifier) { return Sensors.Exists(s => s.Identifier == identifier); }
        /// <summary>
        /// Removes every sensor with a matching identifier, not only the first one.
        /// </summary>
        public void DisconnectSensor(string identifier) { Sensors.RemoveAll(s => s.Identifier == identifier); }
        public void DisconnectAllSensors() { Sensors.Clear(); }
        public void EnableRedefAllSensors(bool redef) { }
        public Dictionary<string, string> getCoreLibPlatformSpecificImplementationVersionNumber() { return new Dictionary<string, string>(); }
    }

    public class FakeSensor : ISensor
    {
        /// <summary>
        /// The identifier is fixed at construction and used to match sensors in the controller.
        /// </summary>
        public FakeSensor(string id) { Identifier = id; }
        public string Identifier { get; }
        /// <summary>
        /// Each sensor gets its own orientation and velocity sets, which tests change in place
        /// through OrientationBody and Velocity.
        /// </summary>
        public IOrientationSet OrientationSet { get; set; } = new XSensOrientationSet();
        public IVelocitySet VelocitySet { get; set; } = new XSensVelocitySet();
        public IVelocitySet AngularVelocitySet { get; set; } = new XSensVelocitySet();
        public bool AllowAxialRotation { get; set; } = true;
        /// <summary>
        /// Returns the rotation from this sensor's body orientation to the other sensor's.
        /// </summary>
        public Quaternion DifferentialOrientation(ISensor other) { return OrientationSet.OrientationBody.RotationTo(other.OrientationSet.OrientationBody); }
        public bool BroadcastOrientation { get; set; } = true;
        public bool BroadcastVelocity { get; set; }
        public string SerialNumber { get; set; }
        public int BatteryLevel { get; set; }
        public string FirmwareVersion { get; set; }
        public string LocalName { get; set; }
        public bool SelfTestReport { get; set; }
        public int Rssi { get; set; }
        public void ChangeLocalName(string localname) { LocalName = localname; }
        public BlinkingPatternEnum BlinkingPattern { get; set; }
        public HeadingScenarioEnum HeadingScenario { get; set; }
        public Quaternion QSensorToBody { get; set; } = new Quaternion();
        public Quaternion QFaceToScreen { get; set; } = new Quaternion();
        public Quaternion QPoseRotation { get; set; } = new Quaternion();
        public IPoseOrientationProcessor PoseOrientationProcessor { get; set; }
        public void EnterDeepSleep() { }
    }

    public class RecordingMovementMonitorDelegate : IMovementMonitorDelegate
    {
        /// <summary>
        /// One dictionary per callback, in arrival order. The keys are string arrays, so a
        /// dictionary lookup matches by array reference and not by contents.
        /// </summary>
        public readonly List<Dictionary<string[], IsolationViolation>> Isolation = new List<Dictionary<string[], IsolationViolation>>();
        /// <summary>
        /// Smoothness reports are discarded.
        /// </summary>
        public void OnSmoothnessViolation(Dictionary<string, SmoothnessViolation> violatingRulesSensors) { }
        /// <summary>
        /// Adds under a lock on the list, because readers poll it from the test thread.
        /// </summary>
        public void OnIsolationViolation(Dictionary<string[], IsolationViolation> violatingRulesSensors) { lock (Isolation) Isolation.Add(violatingRulesSensors); }
    }
}
