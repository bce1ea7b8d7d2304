using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Belletro.IMUSensorAPI.Android.SensorControl.CSharpWrapper;
using Belletro.IMUSensorAPI.Calibration;
using Belletro.IMUSensorAPI.GestureRecognition;
using Belletro.IMUSensorAPI.Identification;
using Belletro.IMUSensorAPI.Infrastructure.Logging;
using Belletro.IMUSensorAPI.MovementMonitoring;
using Belletro.IMUSensorAPI.SensorControl.Controller;
using Belletro.IMUSensorAPI.SensorControl.Controller.Sensor;
using Belletro.IMUSensorAPI.ValedoHome.Facade;
using Belletro.IMUSensorAPI.ValedoHome.Facade.GameStates;
using com.com.belletro;
using Xunit;

namespace Valedo.Tests.Android
{
    /// <summary>Tests that use the static Java library stand-in (simulated sensors, task queue) run one at a time.</summary>
    [CollectionDefinition("AndroidSensorApi", DisableParallelization = true)]
    public class AndroidSensorApiCollection
    {
    }

    /// <summary>The facade on an AndroidController over the Java library stand-in, recording every delegate call as a line.</summary>
    sealed class AndroidRig : IControllerDelegate, ICalibratorDelegate, IIdentifierDelegate, IMovementMonitorDelegate, IGestureRecognizerDelegate, IDisposable
    {
        public const string Trunk = "D4:CA:6E:00:00:01", Pelvis = "D4:CA:6E:00:00:02", Third = "D4:CA:6E:00:00:03";

        public readonly AndroidController Controller;
        public readonly SensorManagementValedoHomeFacade Facade;
        public readonly ILogger Logger = new SilentLogger();
        /// <summary>
        /// Replaced, not merged, by each discovery callback, so it holds only the latest scan's
        /// map.
        /// </summary>
        public Dictionary<string, int> Discovered;
        /// <summary>
        /// Every access goes through a lock in Event and Count, so a callback adding a line never
        /// overlaps a test counting.
        /// </summary>
        readonly List<string> m_Events = new List<string>();

        public AndroidRig()
        {
            AndroidSensorApi.Register();
            SimulatedSensors.Clear();
            // The second number of each device is what discovery reports for it.
            SimulatedSensors.Add(Trunk, 30, 80);
            SimulatedSensors.Add(Pelvis, 25, 70);
            SimulatedSensors.Add(Third, 20, 60);
            Controller = new AndroidController(this, Logger);
            Facade = new SensorManagementValedoHomeFacade(Controller, this, this, this, this, Logger);
            Facade.Initialize();
        }

        /// <summary>
        /// Counts exact matches only, so the full line with its identifier must be given.
        /// </summary>
        public int Count(string line)
        {
            lock (m_Events)
                return m_Events.Count(e => e == line);
        }

        /// <summary>
        /// Checks every 10 ms and fails the test through the assertion, naming what, once 20
        /// seconds have passed; a condition already true returns without sleeping.
        /// </summary>
        public static void WaitFor(Func<bool> condition, string what)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(20), "timed out waiting for " + what);
                Thread.Sleep(10);
            }
        }

        public ISensor Sensor(string id)
        {
            // Gives null for an id that is not among the connected sensors.
            return Facade.ConnectedSensors.FirstOrDefault(s => s.Identifier == id);
        }

        /// <summary>Connects through the facade and waits until the sensor's information data has been read.</summary>
        public void Connect(params string[] ids)
        {
            foreach (string id in ids)
            {
                Facade.ConnectSensor(id);
                // Requires exactly one connected line for the id, so connecting an id that already
                // connected once in this rig would time out; the battery check waits until the
                // facade's value matches the simulated device's.
                WaitFor(() => Count("connected " + id) == 1 && Sensor(id) != null && Sensor(id).BatteryLevel == SimulatedSensors.Find(id).getBatteryLevel(), "connection of " + id);
            }
        }

        /// <summary>Sets a rotation of the given degrees about a global axis (0 = x, 1 = y, 2 = z) and waits until the sensor reports it.</summary>
        public void Rotate(string id, int axis, float degrees)
        {
            // The quaternion is (cos h, axis times sin h) with h half the angle in radians: 30
            // degrees gives h = 0.2618, w = 0.966, s = 0.259; it replaces the previous orientation
            // rather than adding to it.
            float half = degrees * (float)Math.PI / 360f, s = (float)Math.Sin(half);
            SimulatedSensors.SetOrientation(id, (float)Math.Cos(half), axis == 0 ? s : 0f, axis == 1 ? s : 0f, axis == 2 ? s : 0f);
            // Only W is compared, so an angle with the same cosine, such as the same size of turn
            // about another axis or with the opposite sign, passes at once.
            WaitFor(() => Math.Abs(Sensor(id).OrientationSet.OrientationGlobal.W - (float)Math.Cos(half)) < 1e-4f, "orientation of " + id);
        }

        public void Dispose()
        {
            // Idle is set while the controller still runs, before CleanUp; clearing the simulated
            // devices last leaves the shared state empty for the next rig.
            Facade.SetGameState(GameState.Idle);
            Controller.CleanUp();
            SimulatedSensors.Clear();
        }

        void Event(string line)
        {
            lock (m_Events)
                m_Events.Add(line);
        }

        /// <summary>
        /// Each callback records one line in the format the tests count, such as calibration
        /// Success from the result's name.
        /// </summary>
        public void OnSensorsDiscovered(Dictionary<string, int> sensorsDiscovered) { Discovered = sensorsDiscovered; Event("discovered"); }
        public void OnSensorConnected(ISensor sensor) { Event("connected " + sensor.Identifier); }
        public void OnSensorFailedToConnect(string identifier) { Event("failed " + identifier); }
        public void OnSensorDisconnected(string identifier, int reasonCode, string reason) { Event("disconnected " + identifier); }
        public void OnBatteryLowWarning(ISensor sensor) { Event("battery low " + sensor.Identifier); }
        public void OnRadioSignalLowWarning(ISensor sensor) { Event("radio low " + sensor.Identifier); }
        public void OnSensorInactive(ISensor sensor) { Event("inactive " + sensor.Identifier); }
        public void OnSelfTestFault(ISensor sensor) { Event("self-test fault " + sensor.Identifier); }
        public void OnDonglePlugStateChanged(bool pluggedUnplugged) { Event("dongle " + pluggedUnplugged); }
        public void OnCalibrationCompleted(CalibrationResult result) { Event("calibration " + result); }
        public void OnIMUSensorIdentification(ISensor sensor) { Event("identified " + sensor.Identifier); }
        public void OnIMUSensorIdentificationFailed(string reason) { Event("identification failed"); }
        public void OnGestureDetected(GestureDirection direction) { Event("gesture " + direction); }

        public void OnSmoothnessViolation(Dictionary<string, SmoothnessViolation> violatingRulesSensors)
        {
            foreach (var v in violatingRulesSensors)
                Event("smoothness " + v.Key);
        }

        public void OnIsolationViolation(Dictionary<string[], IsolationViolation> violatingRulesSensors)
        {
            // The key's identifiers are joined with a plus sign and only the sagittal degree is
            // recorded, giving lines such as isolation, the id, sagittal and Medium.
            foreach (var v in violatingRulesSensors)
                Event("isolation " + string.Join("+", v.Key) + " sagittal " + v.Value.SagittalViolationDegree);
        }
    }
}
