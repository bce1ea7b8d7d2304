/*
 * Drives the sensor facade end to end over the iOS controller against a simulated native layer
 * reached through P/Invoke. The sim_ functions add devices and feed them orientation, velocity,
 * battery and RSSI, and they read back what the facade commanded: LED, heading-redefinition mode,
 * output mode and sleep. Each test gets a fresh simulator and facade from the constructor, and
 * Dispose leaves no sensor connected. One Events object serves as every delegate and records
 * callbacks in concurrent collections, which the tests poll with Wait because the facade reports
 * asynchronously. Connect is the usual setup path: add, scan, wait for discovery, connect, then
 * wait for the connection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Belletro.Common.KinematicMath;
using Belletro.IMUSensorAPI.Calibration;
using Belletro.IMUSensorAPI.GestureRecognition;
using Belletro.IMUSensorAPI.Identification;
using Belletro.IMUSensorAPI.Infrastructure.Logging;
using Belletro.IMUSensorAPI.iOS.SensorControl.CSharpWrapper;
using Belletro.IMUSensorAPI.MovementMonitoring;
using Belletro.IMUSensorAPI.SensorControl.Controller;
using Belletro.IMUSensorAPI.SensorControl.Controller.Sensor;
using Belletro.IMUSensorAPI.ValedoHome.Facade;
using Belletro.IMUSensorAPI.ValedoHome.Facade.GameStates;
using Xunit;

namespace Valedo.Tests.IOS
{
    // the native stand-in and the MessageProcessor singleton are process-wide
    [CollectionDefinition("iOS native", DisableParallelization = true)]
    public class IOSNativeCollection { }

    /// <summary>
    /// Joins the collection above, so no two of these tests change the shared simulator and message
    /// processor at the same time.
    /// </summary>
    [Collection("iOS native")]
    public class IOSControllerTests : IDisposable
    {
        /// <summary>
        /// Called first in the constructor, so each test starts from the simulator's reset state.
        /// </summary>
        [DllImport("__Internal")] static extern void sim_reset();
        /// <summary>
        /// Makes a device visible to scanning with the given signal strength and battery level;
        /// Connect uses -50 and 80.
        /// </summary>
        [DllImport("__Internal")] static extern void sim_addSensor(string uuid, int rssi, int battery);
        [DllImport("__Internal")] static extern void sim_setOrientation(string uuid, float w, float x, float y, float z);
        [DllImport("__Internal")] static extern void sim_setVelocity(string uuid, float x, float y, float z);
        [DllImport("__Internal")] static extern void sim_setBattery(string uuid, int battery);
        [DllImport("__Internal")] static extern void sim_setRssi(string uuid, int rssi);
        /// <summary>
        /// These getters read back, as integers, the state the facade wrote to a device, so a test
        /// can check that a command reached it.
        /// </summary>
        [DllImport("__Internal")] static extern int sim_getLedState(string uuid);
        [DllImport("__Internal")] static extern int sim_getRedefMode(string uuid);
        [DllImport("__Internal")] static extern int sim_getOutputMode(string uuid);
        [DllImport("__Internal")] static extern int sim_isAsleep(string uuid);

        const string A = "6F1C2A10-0001", B = "6F1C2A10-0002", C = "6F1C2A10-0003";

        /// <summary>
        /// A single recorder passed as every delegate the facade takes, so all callbacks land in
        /// one place.
        /// </summary>
        readonly Events ev = new Events();
        readonly SilentLogger logger = new SilentLogger();
        readonly SensorManagementValedoHomeFacade facade;

        public IOSControllerTests()
        {
            sim_reset();
            // Construction finishes only once the radio reports ready; Wait fails the test if it
            // never does.
            facade = new SensorManagementValedoHomeFacade(new IOSController(ev, logger), ev, ev, ev, ev, logger);
            facade.Initialize();
            Wait(facade.IsRadioReady);
        }

        public void Dispose()
        {
            // Disconnects whatever a test left connected and waits until none remain, so the next
            // test's fresh facade starts with no devices held.
            facade.DisconnectAllConnectedSensors();
            Wait(() => facade.ConnectedSensors.Length == 0);
        }

        static void Wait(Func<bool> condition)
        {
            // Polls up to 2000 times at 10 ms, about 20 seconds, and stops as soon as the
            // condition holds. The final assert evaluates the condition again, so a timeout fails
            // the test, and a condition with side effects, like the one in the angular-velocity
            // test, runs one extra time.
            for (int i = 0; i < 2000 && !condition(); i++)
                Thread.Sleep(10);
            Assert.True(condition());
        }

        /// <summary>
        /// Single throws unless exactly one connected sensor has this identifier.
        /// </summary>
        ISensor Sensor(string id) => facade.ConnectedSensors.Single(s => s.Identifier == id);

        void Connect(params string[] ids)
        {
            // Each id is added with RSSI -50 and battery 80, and one scan must discover all of
            // them before any connect is requested.
            foreach (var id in ids)
                sim_addSensor(id, -50, 80);
            facade.ScanForSensors();
            Wait(() => ids.All(ev.Discovered.ContainsKey));
            foreach (var id in ids)
                facade.ConnectSensor(id);
            Wait(() => ids.All(id => facade.ConnectedSensors.Any(s => s.Identifier == id)));
        }

        [Fact]
        public void Initialize_ReportsVersionsOfTheNativeLibraries()
        {
            var versions = facade.GetVersionAllDependingLibraries();

            // Assert.Equal on the key sequence checks the order of the keys as well as which keys
            // are present.
            Assert.Equal(new[] { "Facade", "Core", "KinematicMath", "Infrastructure", "IOSController", "XsBleApi", "SensorControlObjC" }, versions.Keys);
            Assert.Equal("1.0.0-standin", versions["XsBleApi"]);
            Assert.Equal("1.0.0-standin", versions["SensorControlObjC"]);
        }

        [Fact]
        public void Scan_ConnectsTwo_RefusesThird_Disconnects()
        {
            sim_addSensor(A, -50, 80);
            sim_addSensor(B, -70, 80);
            sim_addSensor(C, -85, 80);
            facade.ScanForSensors();
            Wait(() => ev.Discovered.Count == 3);
            // Discovery reports the RSSI each device was added with.
            Assert.Equal(-70, ev.Discovered[B]);

            // An identifier never added to the simulator produces a failed-to-connect callback.
            facade.ConnectSensor("unknown");
            Wait(() => ev.FailedToConnect.Contains("unknown"));

            facade.ConnectSensor(A);
            facade.ConnectSensor(B);
            Wait(() => ev.Connected.Count == 2 && facade.ConnectedSensors.Length == 2);
            // A third device is requested while two are connected; the assertion after A is
            // disconnected shows it never joined.
            facade.ConnectSensor(C);

            // messages arrive in order: a connect of C would come before this disconnect
            facade.DisconnectSensor(A);
            // Disconnects are recorded as identifier, reason code and text. Code 0 with this text
            // marks a disconnect the facade requested.
            Wait(() => ev.Disconnected.Contains(A + " 0 Disconnect method called"));
            Assert.Equal(new[] { B }, facade.ConnectedSensors.Select(s => s.Identifier));

            facade.DisconnectAllConnectedSensors();
            Wait(() => ev.Disconnected.Contains(B + " 0 Disconnect method called"));
            Assert.Empty(facade.ConnectedSensors);
        }

        [Fact]
        public void LiveData_OrientationVelocityAndAngularVelocity()
        {
            Connect(A);
            var sensor = Sensor(A);
            // Half of 30 degrees in radians, giving the unit quaternion for a 30-degree rotation
            // about x: w = cos 15°, x = sin 15°.
            float half = 15f * (float)Math.PI / 180f;
            sim_setOrientation(A, (float)Math.Cos(half), (float)Math.Sin(half), 0, 0);
            Wait(() => Math.Abs(sensor.OrientationSet.OrientationGlobal.X - (float)Math.Sin(half)) < 1e-4f);
            Assert.Equal((float)Math.Cos(half), sensor.OrientationSet.OrientationGlobal.W, 4);
            Assert.True(sensor.OrientationSet.IsDataReliable);

            sim_setVelocity(A, 0.1f, 0.2f, -0.3f);
            // Turning BroadcastVelocity on switches the device's output mode at once, so it is
            // asserted without waiting; the velocity values arrive asynchronously.
            sensor.BroadcastVelocity = true;
            Assert.Equal(2, sim_getOutputMode(A));
            Wait(() => Math.Abs(sensor.VelocitySet.Velocity.Z + 0.3f) < 1e-4f);
            Assert.Equal(0.2f, sensor.VelocitySet.Velocity.Y, 4);

            // keep tilting forward about x until a reading between two different samples is seen
            float angle = 15f;
            Wait(() =>
            {
                // Each poll advances the angle by half a degree, so successive samples differ and
                // an angular velocity about x can be derived. angle * π / 360 is the half angle in
                // radians.
                angle += 0.5f;
                float h = angle * (float)Math.PI / 360f;
                sim_setOrientation(A, (float)Math.Cos(h), (float)Math.Sin(h), 0, 0);
                var w = sensor.AngularVelocitySet.Velocity;
                // X must be positive, matching rotation about +x, and Y and Z must each stay under
                // 1% of it.
                return w.X > 1f && Math.Abs(w.Y) < 0.01f * w.X && Math.Abs(w.Z) < 0.01f * w.X;
            });
        }

        [Fact]
        public void BatteryAndRadioLow_AreReportedForTheSensor()
        {
            Connect(A);
            // A battery of 5 triggers the low-battery callback and is reported unchanged as
            // BatteryLevel.
            sim_setBattery(A, 5);
            Wait(() => ev.BatteryLow.Contains(A));
            Assert.Equal(5, Sensor(A).BatteryLevel);

            sim_setRssi(A, -95);
            Wait(() => ev.RadioLow.Contains(A));
            // Rssi is not the raw value given to the simulator: -95 reads back as 1.
            Assert.Equal(1, Sensor(A).Rssi);
        }

        [Fact]
        public void Calibration_BentSensorBecomesTrunk()
        {
            // pelvis sensor worn turned by 180 degrees about the vertical
            sim_addSensor(B, -50, 80);
            // w = 0, z = 1 is a 180-degree rotation about z.
            sim_setOrientation(B, 0, 0, 0, 1);
            Connect(A, B);

            facade.CalibrateSensors(0);
            // calibration starts by switching heading redefinition off on both sensors; then the trunk bends 40 degrees
            Wait(() => sim_getRedefMode(A) == 1 && sim_getRedefMode(B) == 1);
            // Holds the upright pose for 200 ms after the redefinition switch, before the bend.
            Thread.Sleep(200);
            // The quaternion cos 20°, 0, sin 20°, 0 is a 40-degree rotation about y, a forward
            // bend. Only A moves, and the assertions below expect A to be identified as trunk.
            sim_setOrientation(A, (float)Math.Cos(20 * Math.PI / 180), 0, (float)Math.Sin(20 * Math.PI / 180), 0);

            Wait(() => ev.Identified.Count == 1);
            Assert.Equal(new[] { CalibrationResult.Success }, ev.Calibrations);
            Assert.Equal(A, ev.Identified.Single());
            Assert.Equal(A, facade.TrunkSensor.Identifier);
            Assert.Equal(B, facade.PelvisSensor.Identifier);
            // After calibration, only the trunk sensor allows axial rotation.
            Assert.True(facade.TrunkSensor.AllowAxialRotation);
            Assert.False(facade.PelvisSensor.AllowAxialRotation);
        }

        [Fact]
        public void GameState_TogglesHeadingRedefinitionOnTheDevices()
        {
            Connect(A, B);
            facade.SetGameState(GameState.RoMCapture);
            // Game-state changes reach the devices synchronously: RoMCapture sets mode 1 on both,
            // and Idle sets 0.
            Assert.Equal(new[] { 1, 1 }, new[] { sim_getRedefMode(A), sim_getRedefMode(B) });
            facade.SetGameState(GameState.Idle);
            Assert.Equal(new[] { 0, 0 }, new[] { sim_getRedefMode(A), sim_getRedefMode(B) });
        }

        [Fact]
        public void BlinkAndDeepSleep_ReachTheDevice()
        {
            Connect(A);
            var sensor = (IXSensSensor)Sensor(A);
            sensor.BlinkingPattern = BlinkingPatternEnum.BLINK;
            // BLINK and FastFlash both map to LED state 2, and ON maps to 0.
            Assert.Equal(2, sim_getLedState(A));
            sensor.BlinkingPattern = BlinkingPatternEnum.FastFlash;   // the game's fast blink
            Assert.Equal(2, sim_getLedState(A));
            sensor.BlinkingPattern = BlinkingPatternEnum.ON;
            Assert.Equal(0, sim_getLedState(A));

            sensor.EnterDeepSleep();
            // Deep sleep disconnects with reason code 1 and the text for a disconnect not
            // requested through the facade. It leaves the device asleep and no sensor connected,
            // so Dispose has nothing left to disconnect.
            Wait(() => ev.Disconnected.Contains(A + " 1 Disconnect method was NOT called"));
            Assert.Equal(1, sim_isAsleep(A));
            Assert.Empty(facade.ConnectedSensors);
        }

        /// <summary>
        /// Callbacks the tests check only record their arguments, and the rest are empty.
        /// Concurrent collections let callbacks arrive on other threads while the test thread polls
        /// them.
        /// </summary>
        class Events : IControllerDelegate, ICalibratorDelegate, IIdentifierDelegate, IMovementMonitorDelegate, IGestureRecognizerDelegate
        {
            public readonly ConcurrentDictionary<string, int> Discovered = new ConcurrentDictionary<string, int>();
            public readonly ConcurrentQueue<string> Connected = new ConcurrentQueue<string>(), FailedToConnect = new ConcurrentQueue<string>(),
                Disconnected = new ConcurrentQueue<string>(), BatteryLow = new ConcurrentQueue<string>(), RadioLow = new ConcurrentQueue<string>(),
                Identified = new ConcurrentQueue<string>();
            public readonly ConcurrentQueue<CalibrationResult> Calibrations = new ConcurrentQueue<CalibrationResult>();

            /// <summary>
            /// A later discovery of the same id overwrites its RSSI.
            /// </summary>
            public void OnSensorsDiscovered(Dictionary<string, int> sensors) { foreach (var s in sensors) Discovered[s.Key] = s.Value; }
            public void OnSensorConnected(ISensor sensor) => Connected.Enqueue(sensor.Identifier);
            public void OnSensorFailedToConnect(string identifier) => FailedToConnect.Enqueue(identifier);
            public void OnSensorDisconnected(string identifier, int reasonCode, string reason) => Disconnected.Enqueue(identifier + " " + reasonCode + " " + reason);
            public void OnBatteryLowWarning(ISensor sensor) => BatteryLow.Enqueue(sensor.Identifier);
            public void OnRadioSignalLowWarning(ISensor sensor) => RadioLow.Enqueue(sensor.Identifier);
            public void OnSensorInactive(ISensor sensor) { }
            public void OnSelfTestFault(ISensor sensor) { }
            public void OnDonglePlugStateChanged(bool pluggedUnplugged) { }
            public void OnCalibrationCompleted(CalibrationResult result) => Calibrations.Enqueue(result);
            public void OnIMUSensorIdentification(ISensor sensor) => Identified.Enqueue(sensor.Identifier);
            /// <summary>
            /// Failure reasons go into the same queue as identified ids, so Identified.Count counts
            /// both outcomes.
            /// </summary>
            public void OnIMUSensorIdentificationFailed(string reason) => Identified.Enqueue(reason);
            public void OnSmoothnessViolation(Dictionary<string, SmoothnessViolation> violations) { }
            public void OnIsolationViolation(Dictionary<string[], IsolationViolation> violations) { }
            public void OnGestureDetected(GestureDirection direction) { }
        }
    }
}
