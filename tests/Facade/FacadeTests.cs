/*
 * Runs the sensor-management facade against a fake controller that holds two fake sensors, "trunk"
 * and "pelvis", and checks scoring, range-of-motion capture and rule loading. Each test gets a
 * fresh facade from the constructor, and Dispose puts it back in the Idle game state so that
 * monitoring started by one test stops before the next. Tests set sensor orientations and
 * velocities directly, choose an exercise and a difficulty, and start the game state. They then
 * poll with WaitUntil, because scores and isolation reports only show up after monitoring has run
 * for a while.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Belletro.Common.KinematicMath;
using Belletro.IMUSensorAPI.Infrastructure.Logging;
using Belletro.IMUSensorAPI.MovementMonitoring;
using Belletro.IMUSensorAPI.MPI;
using Belletro.IMUSensorAPI.RoM;
using Belletro.IMUSensorAPI.ValedoHome.Facade;
using Belletro.IMUSensorAPI.ValedoHome.Facade.GameStates;
using Belletro.IMUSensorAPI.ValedoHome.Facade.SensorContext;
using Xunit;
using static Valedo.Tests.KinematicMath.QuaternionMathTests;

namespace Valedo.Tests.Facade
{
    public class FacadeTests : IDisposable
    {
        /// <summary>
        /// Both sensors are added in this order, and the constructor's assertion depends on the
        /// trunk being the first one the facade picks up.
        /// </summary>
        readonly FakeSensor trunk = new FakeSensor("trunk"), pelvis = new FakeSensor("pelvis");
        /// <summary>
        /// Collects every isolation report from the monitor; the delegate adds to its list under a
        /// lock, so readers here lock the same list.
        /// </summary>
        readonly RecordingMovementMonitorDelegate monitorDelegate = new RecordingMovementMonitorDelegate();
        readonly SensorManagementValedoHomeFacade facade;

        public FacadeTests()
        {
            var controller = new FakeController();
            controller.Sensors.Add(trunk);
            controller.Sensors.Add(pelvis);
            // Only the controller, the monitor delegate and a debug logger are supplied; the other
            // dependencies are passed as null.
            facade = new SensorManagementValedoHomeFacade(controller, null, null, monitorDelegate, null, new DebugLogger());
            // Initialize has to run before TrunkSensor is read on the next line.
            facade.Initialize();
            Assert.Same(trunk, facade.TrunkSensor); // calibration would assign it; the first one asked for becomes the trunk
        }

        public void Dispose()
        {
            facade.SetGameState(GameState.Idle);
        }

        /// <summary>
        /// Polls the condition every 20 ms and returns false after 20 seconds, so a result that
        /// never appears fails its assertion instead of hanging the run.
        /// </summary>
        static bool WaitUntil(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(20))
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        [Fact]
        public void MpiStarsFromUserPathIdealPathAndMonitoredMovement()
        {
            // Difficulty 1 for a mode that exists, so all three indices are expected to be
            // available.
            facade.SetExerciseCharacteristics("Flexion", "FlexionSagittal", "FlexionSagittalPrecision1", 1);
            facade.GetAvailableMpi(out var accuracy, out var smoothness, out var isolation);
            Assert.True(accuracy && smoothness && isolation);

            pelvis.OrientationSet.OrientationBody = AxisAngle(0, 1, 0, 12);     // mean isolation 12 deg: 2 stars
            trunk.AngularVelocitySet.Velocity = new Vector3(0, 40, 0);         // mean smoothness 40 deg/s: 2 stars
            var ideal = new[] { new Point(0, 0), new Point(1, 0), new Point(2, 0) };
            // Every user point sits 0.15 above its ideal point with the same X, so each
            // point-to-point distance is exactly 0.15.
            var user = ideal.Select(p => new Point(p.X, p.Y + 0.15f)).ToArray(); // mean distance 0.15: 3 stars
            facade.SetGameState(GameState.StartingGame);

            Scores scores = null;
            // The lambda stores each poll in scores, so the failure message, which is built after
            // the wait returns, and the accuracy check below both read the last polled result.
            Assert.True(WaitUntil(() => (scores = facade.GetMovementPerformanceIndices(user, ideal)).IsolationScore == 2 && scores.SmoothnessScore == 2),
                "isolation " + scores?.IsolationScore + " smoothness " + scores?.SmoothnessScore);
            Assert.Equal(3, scores.AccuracyScore);
        }

        [Fact]
        public void CapturedRoMScalesTheTrunkAngles()
        {
            // A 40 degree turn about Y is captured as the ventral sagittal range, and a 30 degree
            // turn about Z as the left axial range; the assertions expect them back as Flexion and
            // AxialLeft.
            trunk.OrientationSet.OrientationBody = AxisAngle(0, 1, 0, 40);
            facade.CaptureRoM(SensorPlacement.Trunk, RoMPlane.Sagittal_Ventral);
            trunk.OrientationSet.OrientationBody = AxisAngle(0, 0, 1, 30);
            facade.CaptureRoM(SensorPlacement.Trunk, RoMPlane.Axial_Left);

            var rom = facade.GetRoMForPlacement(SensorPlacement.Trunk);
            Assert.Equal(40, rom.Flexion, 2);
            Assert.Equal(30, rom.AxialLeft, 2);

            var processor = facade.GetRomProcessor(SensorPlacement.Trunk);
            // Smoothing is switched off before ApplyValues, so the scaled values come from this
            // single input alone.
            processor.SmoothScaledData = false;
            processor.ApplyValues();
            var scaled = processor.ScaleToExerciseRoM(AxisAngle(0, 0, 1, 15) * AxisAngle(0, 1, 0, 20)); // half of each captured range
            Assert.Equal(0.75, scaled.Sagittal, 3);
            Assert.Equal(0.5, scaled.Lateral, 3);
            Assert.Equal(0.75, scaled.Axial, 3);
        }

        [Theory]
        [InlineData(1, ViolationDegree.Mild)]    // levels 1-3: pelvis mild 15, medium 25
        [InlineData(4, ViolationDegree.Medium)]  // levels 4-5: pelvis mild 10, medium 20
        public void RulesLoadForExerciseAndDifficulty(int difficulty, ViolationDegree expected)
        {
            facade.SetExerciseCharacteristics("Flexion", "FlexionSagittal", "FlexionSagittalPrecision1", difficulty);
            // 22 degrees lies between 15 and 25 at difficulties 1 to 3, which gives Mild, and
            // passes 20 at difficulties 4 to 5, which gives Medium.
            pelvis.OrientationSet.OrientationBody = AxisAngle(0, 1, 0, 22);
            facade.SetGameState(GameState.StartingGame);

            // Lock on the same list the delegate locks when it adds a report.
            Assert.True(WaitUntil(() => { lock (monitorDelegate.Isolation) return monitorDelegate.Isolation.Count > 0; }));
            // The first report has to hold exactly one entry, keyed by the array of identifiers of
            // the sensors that broke the rule.
            var report = monitorDelegate.Isolation[0].Single();
            Assert.Equal(new[] { "pelvis" }, report.Key);
            Assert.Equal(expected, report.Value.SagittalViolationDegree);
            // The pelvis turns about Y only, so no lateral violation is expected.
            Assert.Equal(ViolationDegree.None, report.Value.LateralViolationDegree);
        }

        [Fact]
        public void ExerciseMissingFromTheXmlHasNoRulesToMonitor()
        {
            // The mode name is not among the loaded exercises, so no indices are available and
            // starting the game throws because there are no rules.
            facade.SetExerciseCharacteristics("Flexion", "FlexionSagittal", "NoSuchMode", 1);

            facade.GetAvailableMpi(out var accuracy, out var smoothness, out var isolation);
            Assert.False(accuracy || smoothness || isolation);
            Assert.Throws<MovementMonitor.NoRulesLoadedException>(() => facade.SetGameState(GameState.StartingGame));
        }
    }
}
