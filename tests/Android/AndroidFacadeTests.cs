/*
 * Drives the Valedo Home facade on an AndroidController against simulated devices, one AndroidRig
 * per test, disposed at the end of each using block. Each test sets device state through static
 * SimulatedSensors calls or rig helpers, then checks the sensor readings, the facade's properties
 * and the rig's counted event strings. Readings and delegate calls arrive asynchronously, so most
 * checks poll with WaitFor instead of asserting at once. The class belongs to the AndroidSensorApi
 * xUnit collection, so xUnit does not run its tests in parallel with other tests in that
 * collection, which keeps the static SimulatedSensors calls of two tests from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Belletro.IMUSensorAPI.Android.SensorControl.CSharpWrapper;
using Belletro.IMUSensorAPI.Identification;
using Belletro.IMUSensorAPI.RoM;
using Belletro.IMUSensorAPI.SensorControl.Controller;
using Belletro.IMUSensorAPI.SensorControl.Controller.Sensor;
using Belletro.IMUSensorAPI.ValedoHome.Facade;
using Belletro.IMUSensorAPI.ValedoHome.Facade.GameStates;
using Belletro.IMUSensorAPI.ValedoHome.Facade.SensorContext;
using com.com.belletro;
using Xunit;
using static Valedo.Tests.Android.AndroidRig;

namespace Valedo.Tests.Android
{
    /// <summary>The facade on the Android controller, end to end over the Java sensor library stand-in.</summary>
    [Collection("AndroidSensorApi")]
    public class AndroidFacadeTests
    {
        [Fact]
        public void Initialize_ReportsJavaSdkVersionAndRadioBecomesReady()
        {
            using (var rig = new AndroidRig())
            {
                Dictionary<string, string> versions = rig.Facade.GetVersionAllDependingLibraries();

                // The JavaSDK entry must match what the Java API itself reports, and DotNetCore
                // must match the version of the assembly that holds AndroidController.
                Assert.Equal(AndroidSensorApi.getSensorNodeSDKVersionNumber(), versions["JavaSDK"]);
                Assert.Equal(typeof(AndroidController).Assembly.GetName().Version.ToString(), versions["DotNetCore"]);
                // Subset only requires these four keys to be present, so the dictionary may carry
                // further libraries without failing the test.
                Assert.Subset(new HashSet<string>(versions.Keys), new HashSet<string> { "Facade", "Core", "KinematicMath", "Infrastructure" });
                // Radio readiness is polled rather than asserted, since it may only turn true some
                // time after the rig is built.
                WaitFor(() => rig.Facade.IsRadioReady(), "radio ready");
            }
        }

        [Fact]
        public void ScanConnectRefuseThirdDisconnect_EventsReachTheControllerDelegate()
        {
            using (var rig = new AndroidRig())
            {
                rig.Facade.ScanForSensors();
                WaitFor(() => rig.Count("discovered") == 1, "discovery");
                // Each discovery maps an identifier to the integer reported with it; the first
                // scan must report all three devices with exactly these values.
                Assert.Equal(new Dictionary<string, int> { { Trunk, 30 }, { Pelvis, 25 }, { Third, 20 } }, rig.Discovered);

                rig.Connect(Trunk, Pelvis);
                // The rig already holds two connections, so this third request must be refused:
                // the rig never counts a "connected" event for Third, and ConnectedSensors stays
                // at two.
                rig.Facade.ConnectSensor(Third);
                rig.Facade.ScanForSensors();
                WaitFor(() => rig.Count("discovered") == 2, "second discovery");
                // The second scan reports only Third, the one device left unconnected after the
                // refusal.
                Assert.Equal(new[] { Third }, rig.Discovered.Keys);
                Assert.Equal(0, rig.Count("connected " + Third));
                Assert.Equal(2, rig.Facade.ConnectedSensors.Length);

                rig.Facade.DisconnectSensor(Trunk);
                // The check waits for both the delegate event and the shrunken ConnectedSensors
                // array, because the two can update at different moments.
                WaitFor(() => rig.Count("disconnected " + Trunk) == 1 && rig.Facade.ConnectedSensors.Length == 1, "disconnection");
                rig.Facade.DisconnectAllConnectedSensors();
                WaitFor(() => rig.Count("disconnected " + Pelvis) == 1 && rig.Facade.ConnectedSensors.Length == 0, "disconnection of all");

                rig.Facade.ConnectSensor("00:00:00:00:00:00");
                WaitFor(() => rig.Count("failed 00:00:00:00:00:00") == 1, "failed connection");
            }
        }

        [Fact]
        public void LiveData_OrientationVelocityAndAngularVelocityOfTheDevice()
        {
            using (var rig = new AndroidRig())
            {
                rig.Connect(Trunk);
                ISensor sensor = rig.Sensor(Trunk);

                rig.Rotate(Trunk, 1, 30f);
                // Assert.Equal with precision 1 compares after rounding to one decimal place, so
                // 29.96 and 30.04 both pass.
                Assert.Equal(30f, sensor.OrientationSet.OrientationGlobal.ToTiltTwist().Sagittal, 1);
                Assert.Equal(30f, sensor.OrientationSet.OrientationBody.ToTiltTwist().Sagittal, 1);
                Assert.True(sensor.OrientationSet.IsDataReliable);

                sensor.BroadcastVelocity = true;
                SimulatedSensors.SetVelocity(Trunk, 0.1f, 0.2f, 0.3f);
                // The wait compares Z for exact equality, so the value set on the device has to
                // reach VelocitySet without any change.
                WaitFor(() => sensor.VelocitySet.Velocity.Z == 0.3f, "velocity");
                Assert.Equal(0.2f, sensor.VelocitySet.Velocity.Y);

                // keep bending forward: the angular velocity turns about the same (y) axis
                var clock = Stopwatch.StartNew();
                // w is declared outside the lambda so the last reading is still available to the
                // assertion after the wait.
                Belletro.Common.KinematicMath.Vector3 w = null;
                WaitFor(() =>
                {
                    // The angle starts at 30 degrees and grows by 45 degrees per elapsed second;
                    // dividing degrees by 360 and multiplying by pi gives half the angle in
                    // radians, so at 0 s half is 15 degrees, about 0.262 rad.
                    float half = (30f + 45f * (float)clock.Elapsed.TotalSeconds) * (float)Math.PI / 360f;
                    // The quaternion (cos half, 0, sin half, 0) is a rotation about y, so the
                    // angular velocity should lie almost wholly on Y.
                    SimulatedSensors.SetOrientation(Trunk, (float)Math.Cos(half), 0f, (float)Math.Sin(half), 0f);
                    w = sensor.AngularVelocitySet.Velocity;
                    return w.Y > 1f;
                }, "angular velocity");
                // The X and Z components must each stay below 1% of Y, which confirms the turn is
                // about the y axis alone.
                Assert.True(Math.Abs(w.X) < 0.01f * w.Y && Math.Abs(w.Z) < 0.01f * w.Y);
            }
        }

        [Fact]
        public void BatteryAndRadioLowWarnings_FireOnceOnCrossingTheThresholds()
        {
            using (var rig = new AndroidRig())
            {
                rig.Connect(Trunk);
                // Both counts are read as baselines, so the waits below count only warnings raised
                // after this point.
                int battery = rig.Count("battery low " + Trunk), radio = rig.Count("radio low " + Trunk);

                SimulatedSensors.SetBattery(Trunk, 5);
                WaitFor(() => rig.Count("battery low " + Trunk) == battery + 1, "battery low warning");
                SimulatedSensors.SetRssi(Trunk, 10);
                WaitFor(() => rig.Count("radio low " + Trunk) == radio + 1, "radio low warning");

                // the poll that warned of the radio saw the battery still low, and did not warn again
                Assert.Equal(battery + 1, rig.Count("battery low " + Trunk));
                // A raw value of 10 lies below the lowest quality threshold, 12, so the reported
                // strength is 1.
                Assert.Equal(1, rig.Sensor(Trunk).Rssi);

                // the raw signal maps to strengths 1 to 4 over the quality thresholds (12, 18, 23, 33)
                foreach (var rawAndStrength in new[] { (20, 2), (30, 3), (40, 4) })
                {
                    // For example, a raw 20 lies above 18 and below 23 and must read as strength
                    // 2, while 40 lies above 33 and reads 4.
                    SimulatedSensors.SetRssi(Trunk, rawAndStrength.Item1);
                    WaitFor(() => rig.Sensor(Trunk).Rssi == rawAndStrength.Item2, "signal strength " + rawAndStrength.Item2);
                }
            }
        }

        [Fact]
        public void InactivityMonitor_ReportsASensorHeldStill()
        {
            // The controller's monitors wait a hard-coded 5 minutes; the same class with a short timeout runs here.
            using (var rig = new AndroidRig())
            {
                rig.Connect(Trunk);
                // The rig is passed in where the monitor sends its reports, so its "inactive"
                // count shows whether the held-still sensor was reported.
                var monitor = new SensorInactivityMonitor(rig.Sensor(Trunk), rig, 300, 0.1f, rig.Logger);

                WaitFor(() => rig.Count("inactive " + Trunk) >= 1, "inactivity report");
                // The monitor is ended before the rig is disposed, so it stops watching the sensor
                // before the rig is torn down.
                monitor.Terminate();
            }
        }

        [Fact]
        public void Calibration_TrunkBentForwardBecomesTrunkSensor_ThenNeutralPoseResets()
        {
            using (var rig = new AndroidRig())
            {
                rig.Connect(Trunk, Pelvis);
                // Axis index 2 is the vertical. In these tests index 1 bends forward about y and
                // index 0 tilts sideways.
                rig.Rotate(Pelvis, 2, 180f); // the pelvis sensor sits turned round about the vertical

                rig.Facade.CalibrateSensors(0);
                // calibration starts by switching heading redefinition off on the devices
                WaitFor(() => SimulatedSensors.Find(Trunk).getHeadingScenario() == (byte)HeadingScenarioEnum.NoRedef, "heading scenario");
                // The trunk bends forward in 5-degree steps up to 60 degrees, giving calibration a
                // gradual forward flexion to detect.
                for (int degrees = 5; degrees <= 60; degrees += 5)
                    rig.Rotate(Trunk, 1, degrees);

                WaitFor(() => rig.Count("identified " + Trunk) == 1, "trunk identification");
                Assert.Equal(1, rig.Count("calibration Success"));
                Assert.Equal(Trunk, rig.Facade.TrunkSensor.Identifier);
                Assert.Equal(Pelvis, rig.Facade.PelvisSensor.Identifier);
                // Only the sensor identified as trunk allows axial rotation; the pelvis sensor
                // must not.
                Assert.True(rig.Facade.TrunkSensor.AllowAxialRotation);
                Assert.False(rig.Facade.PelvisSensor.AllowAxialRotation);

                rig.Rotate(Trunk, 1, 10f);
                rig.Facade.ResetNeutralPose();
                // After the reset the trunk, still bent 10 degrees, must read as a body tilt-twist
                // of norm below 0.5, so its current pose becomes the new zero.
                WaitFor(() => rig.Sensor(Trunk).OrientationSet.OrientationBody.ToTiltTwist().Norm() < 0.5f, "neutral trunk");
            }
        }

        [Fact]
        public void Calibration_WithoutForwardBend_TimesOutAndIdentificationFails()
        {
            using (var rig = new AndroidRig())
            {
                rig.Connect(Trunk, Pelvis);
                // With a countdown of 0 and no forward bend, calibration must end in FailedTimeOut
                // and report a failed identification.
                rig.Facade.CalibrateSensors(0);

                WaitFor(() => rig.Count("identification failed") == 1, "failed identification");
                Assert.Equal(1, rig.Count("calibration FailedTimeOut"));
            }
        }

        [Fact]
        public void Calibration_TrunkMovedEarlyInTheCountdown_FailsAsMovedTooEarly()
        {
            using (var rig = new AndroidRig())
            {
                rig.Connect(Trunk, Pelvis);
                // A countdown of 3 leaves a window before calibration expects movement; bending
                // the trunk inside that window must give FailedSubjectMovedTooEarly.
                rig.Facade.CalibrateSensors(3);
                WaitFor(() => SimulatedSensors.Find(Trunk).getHeadingScenario() == (byte)HeadingScenarioEnum.NoRedef, "heading scenario");
                rig.Rotate(Trunk, 1, 20f);

                WaitFor(() => rig.Count("calibration FailedSubjectMovedTooEarly") == 1, "movement during the countdown");
            }
        }

        [Fact]
        public void Calibration_OfOneSensor_IsRefused()
        {
            // The facade runs this on a thread of its own, where the exception would end the process.
            using (var rig = new AndroidRig())
            {
                rig.Connect(Trunk);
                // The calibrator is built directly so that CalibrateSensors runs on the test
                // thread, where Assert.Throws can catch TooFewSensorToCalibrateException.
                var calibrator = new ForwardFlexionCalibratorAdapter(rig, rig, new SensorContext(rig.Controller), rig.Logger);

                Assert.Throws<TooFewSensorToCalibrateException>(() => calibrator.CalibrateSensors(rig.Facade.ConnectedSensors.ToList(), 0));
            }
        }

        [Fact]
        public void PlayerPoseAndGameState_ReachTheSensorsAndDevices()
        {
            using (var rig = new AndroidRig())
            {
                rig.Connect(Trunk, Pelvis);

                rig.Facade.SetPlayerPose(PlayerPose.FourPointKneeling);
                Assert.All(rig.Facade.ConnectedSensors, s => Assert.IsType<FourPointKneelingOrientationProcessor>(s.PoseOrientationProcessor));
                rig.Rotate(Trunk, 2, 20f); // on all fours a turn about the vertical is a sideways bend of the body
                // The absolute value of the lateral angle is compared, so the test accepts a
                // sideways bend of 20 degrees to either side within 0.5 degrees.
                WaitFor(() => Math.Abs(Math.Abs(rig.Sensor(Trunk).OrientationSet.OrientationBody.ToTiltTwist().Lateral) - 20f) < 0.5f, "kneeling body orientation");
                rig.Facade.SetPlayerPose(PlayerPose.Free);
                Assert.All(rig.Facade.ConnectedSensors, s => Assert.IsType<StandingOrientationProcessor>(s.PoseOrientationProcessor));

                rig.Facade.SetGameState(GameState.RoMCapture);
                // RoMCapture must switch both devices to YAW_RELATIVE, and returning to Idle must
                // switch both back to YAW_ABSOLUTE.
                WaitFor(() => SimulatedSensors.Find(Trunk).getHeadingScenario() == (byte)HeadingScenarioEnum.YAW_RELATIVE
                    && SimulatedSensors.Find(Pelvis).getHeadingScenario() == (byte)HeadingScenarioEnum.YAW_RELATIVE, "redefinition off");
                rig.Facade.SetGameState(GameState.Idle);
                WaitFor(() => SimulatedSensors.Find(Trunk).getHeadingScenario() == (byte)HeadingScenarioEnum.YAW_ABSOLUTE
                    && SimulatedSensors.Find(Pelvis).getHeadingScenario() == (byte)HeadingScenarioEnum.YAW_ABSOLUTE, "redefinition on");
            }
        }

        [Fact]
        public void RangeOfMotion_CapturedFromCurrentOrientation_AndSetPerPlacement()
        {
            using (var rig = new AndroidRig())
            {
                rig.Connect(Trunk, Pelvis);
                // Nothing has been calibrated, so the identifiers come from whichever sensors the
                // facade currently places at trunk and pelvis.
                string trunk = rig.Facade.TrunkSensor.Identifier, pelvis = rig.Facade.PelvisSensor.Identifier;

                rig.Rotate(trunk, 1, 40f);
                rig.Facade.CaptureRoM(SensorPlacement.Trunk, RoMPlane.Sagittal_Ventral);
                // Rotating by -15 degrees about axis 0 must be captured as a left lateral range of
                // 15.
                rig.Rotate(pelvis, 0, -15f);
                rig.Facade.CaptureRoM(SensorPlacement.Pelvis, RoMPlane.Lateral_Left);
                Assert.Equal(40f, rig.Facade.GetRoMForPlacement(SensorPlacement.Trunk).Flexion, 1);
                Assert.Equal(15f, rig.Facade.GetRoMForPlacement(SensorPlacement.Pelvis).LateralLeft, 1);

                rig.Facade.SetRoMForPlacement(SensorPlacement.Trunk, new RoM { Flexion = 50f, Extension = 25f, LateralLeft = 20f, LateralRight = 20f, AxialLeft = 30f, AxialRight = 30f });
                Assert.Equal(50f, rig.Facade.GetRoMForPlacement(SensorPlacement.Trunk).Flexion);
                Assert.Equal(10f, rig.Facade.GetRoMForPlacement(SensorPlacement.Trunk).Extension);
            }
        }

        [Fact]
        public void MovementMonitoring_PelvisBentPastTheRule_RaisesIsolationViolation_OnlyWhileMonitoring()
        {
            using (var rig = new AndroidRig())
            {
                rig.Connect(Trunk, Pelvis);
                string pelvis = rig.Facade.PelvisSensor.Identifier;
                rig.Facade.SetExerciseCharacteristics("Flexion", "FlexionSagittal", "FlexionSagittalPrecision1", 1);
                // Isolation violations are expected only in game states where monitoring runs,
                // here StartingGame and later PlayingGame.
                rig.Facade.SetGameState(GameState.StartingGame);

                // A 30-degree bend lies past the medium limit of 25 and below the severe limit of
                // 35, so the expected level is Medium.
                rig.Rotate(pelvis, 1, 30f); // pelvis rule for all planes: mild 15, medium 25, severe 35 degrees
                WaitFor(() => rig.Count("isolation " + pelvis + " sagittal Medium") >= 1, "medium isolation violation");

                rig.Facade.SetGameState(GameState.OnPause);
                rig.Rotate(pelvis, 1, 40f);
                // The fixed pause gives any event time to arrive, so a zero count shows that
                // OnPause really suppressed the severe violation at 40 degrees.
                Thread.Sleep(1000);
                Assert.Equal(0, rig.Count("isolation " + pelvis + " sagittal Severe"));

                rig.Facade.SetGameState(GameState.PlayingGame);
                // Monitoring resumes under PlayingGame, and the pelvis, still at 40 degrees, is
                // now past the severe limit of 35.
                WaitFor(() => rig.Count("isolation " + pelvis + " sagittal Severe") >= 1, "severe isolation violation");
            }
        }

        [Fact]
        public void SquatShakeAndBlink_ReachTheDelegatesAndDevices()
        {
            using (var rig = new AndroidRig())
            {
                rig.Connect(Trunk, Pelvis);
                string pelvis = rig.Facade.PelvisSensor.Identifier;

                rig.Facade.StartSquatDetection();
                SimulatedSensors.SetVelocity(pelvis, 0f, 0f, 1f);
                // An upward pelvis velocity of 1 on Z must raise an Up gesture while squat
                // detection is on.
                WaitFor(() => rig.Count("gesture Up") >= 1, "squat");
                SimulatedSensors.SetVelocity(pelvis, 0f, 0f, 0f);
                // The pelvis must read still before detection stops, so the squat test ends with
                // no leftover upward motion.
                WaitFor(() => rig.Sensor(pelvis).VelocitySet.Velocity.Z == 0f, "pelvis still");
                rig.Facade.StopSquatDetection();
                // Stopping squat detection must also switch off velocity broadcasting on the
                // pelvis device.
                WaitFor(() => !SimulatedSensors.Find(pelvis).isBroadcastingVelocities(), "velocities off");

                SimulatedSensors.SetVelocity(Trunk, 2f, 0f, 0f);
                new ShakeIdentifier(rig, rig.Logger).IdentifySensor(rig.Facade.ConnectedSensors.ToList());
                // The count is checked right after IdentifySensor with no wait, so the
                // identification must already be reported when the call returns.
                Assert.Equal(1, rig.Count("identified " + Trunk));

                rig.Sensor(Trunk).BlinkingPattern = BlinkingPatternEnum.TwoHz;
                WaitFor(() => rig.Sensor(Trunk).BlinkingPattern == BlinkingPatternEnum.TwoHz, "blinking read back");
                // The TwoHz pattern must be stored on the device as the value 2.
                Assert.Equal(2, SimulatedSensors.Find(Trunk).getBlinkingPattern());
            }
        }
        [Fact]
        public void Shake_TooCloseToTheOtherSensor_FailsTheIdentification()
        {
            using (var rig = new AndroidRig())
            {
                rig.Connect(Trunk, Pelvis);
                rig.Sensor(Trunk).BroadcastVelocity = true;
                rig.Sensor(Pelvis).BroadcastVelocity = true;
                SimulatedSensors.SetVelocity(Trunk, 1.1f, 0f, 0f);  // over the 1 m/s threshold
                SimulatedSensors.SetVelocity(Pelvis, 0.9f, 0f, 0f); // under it, but less than 0.3 m/s apart
                // Both velocities are awaited before identification, so the identifier sees the
                // values set here and not earlier zeros.
                WaitFor(() => rig.Sensor(Trunk).VelocitySet.Velocity.X == 1.1f && rig.Sensor(Pelvis).VelocitySet.Velocity.X == 0.9f, "velocities");

                new ShakeIdentifier(rig, rig.Logger).IdentifySensor(rig.Facade.ConnectedSensors.ToList());
                // The trunk passes the threshold, but the two speeds differ by only 0.2 m/s, below
                // the 0.3 m/s separation, so the identification must fail and no sensor is named.
                Assert.Equal(1, rig.Count("identification failed"));
                Assert.Equal(0, rig.Count("identified " + Trunk));
            }
        }
    }
}
