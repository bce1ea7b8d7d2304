/// TiltTwist class
/// Class that represents a body orientation as sagittal, lateral and axial angles in degrees

using System;

namespace Belletro.Common.KinematicMath
{
    public class TiltTwist
    {
        // Body frame x = forward, y = left, z = up. q = RotZ(Axial) * swing, the swing about a horizontal axis u by angle phi: Sagittal = phi*u.y (+ = flexion), Lateral = phi*u.x (+ = right), Axial = twist about z (+ = left).
        float sagittal, lateral, axial; // internal parameters in degrees
        const float precision = 0.000001f;

        //constructor --> empty TiltTwist (no tilt, no twist)
        public TiltTwist()
        {
            this.Sagittal = this.Lateral = this.Axial = 0.0f;
        }

        //constructor --> TiltTwist with given sagittal, lateral and axial angles in degrees
        public TiltTwist(float sagittal, float lateral, float axial)
        {
            this.Sagittal = sagittal;
            this.Lateral = lateral;
            this.Axial = axial;
        }

        //constructor --> TiltTwist of an orientation (twist about the vertical axis, then the remaining tilt)
        public TiltTwist(Quaternion q)
        {
            Quaternion qn = new Quaternion(q);
            qn.Normalize();

            // q and -q are the same rotation: take w >= 0 so the twist lies within +/-180 degrees
            if (qn.W < 0)
            {
                qn = new Quaternion(-qn.W, -qn.X, -qn.Y, -qn.Z);
            }

            float twistAngle = 2.0f * (float)Math.Atan2(qn.Z, qn.W);
            Quaternion swing = MathOperations.RotZ(-twistAngle) * qn;

            float sinHalfSwing = (float)Math.Sqrt(swing.X * swing.X + swing.Y * swing.Y);
            float swingAngle = 2.0f * (float)Math.Atan2(sinHalfSwing, swing.W);

            this.Axial = MathOperations.RadToDeg(twistAngle);

            if (sinHalfSwing < precision)
            {
                this.Sagittal = this.Lateral = 0.0f;
            }
            else
            {
                this.Sagittal = MathOperations.RadToDeg(swingAngle * swing.Y / sinHalfSwing);
                this.Lateral = MathOperations.RadToDeg(swingAngle * swing.X / sinHalfSwing);
            }
        }

        //public sagittal var (degrees, + = flexion / forward bend, - = extension)
        public float Sagittal
        {
            get
            {
                return sagittal;
            }

            set
            {
                sagittal = value;
            }
        }

        //public lateral var (degrees, + = right bend, - = left bend)
        public float Lateral
        {
            get
            {
                return lateral;
            }

            set
            {
                lateral = value;
            }
        }

        //public axial var (degrees, + = turn to the left, - = turn to the right)
        public float Axial
        {
            get
            {
                return axial;
            }

            set
            {
                axial = value;
            }
        }

        /// <summary>
        /// Norm -> calculates the norm of the three angles
        /// param -> void
        /// return -> Magnitude in degrees
        /// </summary>
        public float Norm()
        {
            return (float)Math.Sqrt(this.Sagittal * this.Sagittal + this.Lateral * this.Lateral + this.Axial * this.Axial);
        }

        /// <summary>
        /// ToString --> format for console output
        /// param --> void
        /// return --> string
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}, {1}, {2}", this.Sagittal.ToString("f2"), this.Lateral.ToString("f2"), this.Axial.ToString("f2"));
        }
    }

}
