using System;
using Belletro.Common.KinematicMath;
using Xunit;

namespace Valedo.Tests.KinematicMath
{
    public class QuaternionMathTests
    {
        internal static Quaternion AxisAngle(float x, float y, float z, float degrees)
        {
            // The axis need not be unit length because the sine is divided by its length. A zero
            // axis divides by zero. For example, 90 degrees about z gives W = cos 45° ≈ 0.7071 and
            // Z ≈ 0.7071.
            float half = MathOperations.DegToRad(degrees) / 2, s = (float)Math.Sin(half) / (float)Math.Sqrt(x * x + y * y + z * z);
            return new Quaternion((float)Math.Cos(half), x * s, y * s, z * s);
        }

        static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f)
        {
            Assert.Equal(expected.X, actual.X, tolerance);
            Assert.Equal(expected.Y, actual.Y, tolerance);
            Assert.Equal(expected.Z, actual.Z, tolerance);
        }

        [Fact]
        public void ProductComposesRotationsRightFirstAndInverseUndoesThem()
        {
            var turnLeft90 = AxisAngle(0, 0, 1, 90);
            var flex90 = AxisAngle(0, 1, 0, 90);
            var forward = new Vector3(1, 0, 0);

            // flex first (x -> -z), then turn about z: -z stays -z
            Near(new Vector3(0, 0, -1), forward.RotateVector(turnLeft90 * flex90));
            // turn first (x -> y), then flex about y: y stays y
            Near(new Vector3(0, 1, 0), forward.RotateVector(flex90 * turnLeft90));

            var q = AxisAngle(0.2f, -0.7f, 0.4f, 123) * new Quaternion(2, 0, 0, 0); // not unit: the inverse must divide by the norm
            // All three products must come out as the identity: W is 1 and the vector part is
            // zero.
            foreach (var identity in new[] { q * q.Inversed(), q.Inversed() * q, q.RotationTo(new Quaternion(q)) })
            {
                Assert.Equal(1, identity.W, 4);
                Near(new Vector3(), new Vector3(identity.X, identity.Y, identity.Z), 1e-4f);
            }
        }

        [Fact]
        public void MatrixOfTheCalibratorGivesTheSameRotation()
        {
            // columns: body x (forward), y (left), z (up) seen in a sensor turned 90 degrees left about z
            var m = new Matrix3();
            m.SetAt(0, 0, 0); m.SetAt(1, 0, -1); m.SetAt(2, 0, 0);
            m.SetAt(0, 1, 1); m.SetAt(1, 1, 0); m.SetAt(2, 1, 0);
            m.SetAt(0, 2, 0); m.SetAt(1, 2, 0); m.SetAt(2, 2, 1);
            m.Transpose();
            var q = new Quaternion(m);
            // Body forward must land on the sensor's y axis, the expected 90 degree left turn.
            Near(new Vector3(0, 1, 0), new Vector3(1, 0, 0).RotateVector(q));
            Assert.Equal(90, q.ToTiltTwist().Axial, 2);
        }

        [Theory]
        [InlineData(0, 1, 0, 30, 30, 0, 0)]     // forward bend: + sagittal
        [InlineData(0, 1, 0, -15, -15, 0, 0)]   // backward bend: - sagittal
        [InlineData(1, 0, 0, 20, 0, 20, 0)]     // bend to the right: + lateral
        [InlineData(0, 0, 1, 40, 0, 0, 40)]     // turn to the left: + axial
        [InlineData(0, 0, 1, 200, 0, 0, -160)]  // twist stays within +/-180
        public void TiltTwistOfKnownRotation(float x, float y, float z, float degrees, float sagittal, float lateral, float axial)
        {
            var q = AxisAngle(x, y, z, degrees);
            // -q stands for the same rotation as q, so both signs must yield the same angles.
            foreach (var tt in new[] { q.ToTiltTwist(), new TiltTwist(new Quaternion(-q.W, -q.X, -q.Y, -q.Z)) })
            {
                Assert.Equal(sagittal, tt.Sagittal, 2);
                Assert.Equal(lateral, tt.Lateral, 2);
                Assert.Equal(axial, tt.Axial, 2);
            }
        }

        [Fact]
        public void TiltIsMeasuredRelativeToTheTwistedBody()
        {
            // turned 90 degrees left, then bent forward 30 degrees in the body's own frame
            var tt = (AxisAngle(0, 0, 1, 90) * AxisAngle(0, 1, 0, 30)).ToTiltTwist();
            Assert.Equal(30, tt.Sagittal, 2);
            Assert.Equal(0, tt.Lateral, 2);
            Assert.Equal(90, tt.Axial, 2);
            // The norm combines all three angles as a vector length: sqrt(900 + 8100) ≈ 94.87.
            Assert.Equal((float)Math.Sqrt(30 * 30 + 90 * 90), tt.Norm(), 2);
        }

        [Fact]
        public void AngularVelocityFromTwoOrientations()
        {
            // 10 degrees more turn in 100 ms: 100 deg/s about z
            Near(new Vector3(0, 0, 100), MathOperations.OrientationToAngularVelocity(AxisAngle(0, 0, 1, 10), 1000, AxisAngle(0, 0, 1, 20), 1100), 0.05f);
            // the second sample given as -q: still the short way back, -100 deg/s about x
            var back = AxisAngle(1, 0, 0, 5);
            // Going from 10 to 5 degrees in 50 ms gives -100 deg/s. The sign flip of the second
            // sample must not turn this into the long way round.
            Near(new Vector3(-100, 0, 0), MathOperations.OrientationToAngularVelocity(AxisAngle(1, 0, 0, 10), 1000, new Quaternion(-back.W, -back.X, -back.Y, -back.Z), 1050), 0.05f);
            // the same timestamp twice: no measurable velocity
            Near(new Vector3(), MathOperations.OrientationToAngularVelocity(AxisAngle(0, 0, 1, 10), 1000, AxisAngle(0, 0, 1, 20), 1000));
        }
    }
}
