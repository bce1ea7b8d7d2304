/// Quaternion class
/// Class that represents a rotation as a unit quaternion (w, x, y, z), Hamilton product, v' = q * v * q^-1

using System;

namespace Belletro.Common.KinematicMath
{
    public class Quaternion
    {
        float w, x, y, z; // internal parameters for the scalar (w) and vector (x,y,z) parts
        const float precision = 0.0001f;

        //constructor --> identity Quaternion (no rotation)
        public Quaternion()
        {
            this.w = 1.0f;
            this.x = this.y = this.z = 0.0f;
        }

        //constructor --> Quaternion with given w (scalar part first), x, y and z
        public Quaternion(float w, float x, float y, float z)
        {
            this.w = w;
            this.x = x;
            this.y = y;
            this.z = z;
        }

        //constructor --> Quaternion copy constructor
        public Quaternion(Quaternion q)
        {
            this.w = q.W;
            this.x = q.X;
            this.y = q.Y;
            this.z = q.Z;
        }

        //constructor --> Quaternion from a rotation matrix (Shepperd's method, largest diagonal term first)
        public Quaternion(Matrix3 m)
        {
            float trace = m.GetAt(0, 0) + m.GetAt(1, 1) + m.GetAt(2, 2);

            if (trace > 0)
            {
                float s = (float)Math.Sqrt(trace + 1.0f) * 2; // s = 4w
                this.w = 0.25f * s;
                this.x = (m.GetAt(2, 1) - m.GetAt(1, 2)) / s;
                this.y = (m.GetAt(0, 2) - m.GetAt(2, 0)) / s;
                this.z = (m.GetAt(1, 0) - m.GetAt(0, 1)) / s;
            }
            else if (m.GetAt(0, 0) > m.GetAt(1, 1) && m.GetAt(0, 0) > m.GetAt(2, 2))
            {
                float s = (float)Math.Sqrt(1.0f + m.GetAt(0, 0) - m.GetAt(1, 1) - m.GetAt(2, 2)) * 2; // s = 4x
                this.w = (m.GetAt(2, 1) - m.GetAt(1, 2)) / s;
                this.x = 0.25f * s;
                this.y = (m.GetAt(0, 1) + m.GetAt(1, 0)) / s;
                this.z = (m.GetAt(0, 2) + m.GetAt(2, 0)) / s;
            }
            else if (m.GetAt(1, 1) > m.GetAt(2, 2))
            {
                float s = (float)Math.Sqrt(1.0f + m.GetAt(1, 1) - m.GetAt(0, 0) - m.GetAt(2, 2)) * 2; // s = 4y
                this.w = (m.GetAt(0, 2) - m.GetAt(2, 0)) / s;
                this.x = (m.GetAt(0, 1) + m.GetAt(1, 0)) / s;
                this.y = 0.25f * s;
                this.z = (m.GetAt(1, 2) + m.GetAt(2, 1)) / s;
            }
            else
            {
                float s = (float)Math.Sqrt(1.0f + m.GetAt(2, 2) - m.GetAt(0, 0) - m.GetAt(1, 1)) * 2; // s = 4z
                this.w = (m.GetAt(1, 0) - m.GetAt(0, 1)) / s;
                this.x = (m.GetAt(0, 2) + m.GetAt(2, 0)) / s;
                this.y = (m.GetAt(1, 2) + m.GetAt(2, 1)) / s;
                this.z = 0.25f * s;
            }
        }

        //public w var (scalar part)
        public float W
        {
            get
            {
                return w;
            }
        }

        //public x var
        public float X
        {
            get
            {
                return x;
            }
        }

        //public y var
        public float Y
        {
            get
            {
                return y;
            }
        }

        //public z var
        public float Z
        {
            get
            {
                return z;
            }
        }

        /// <summary>
        /// Normalize --> scales the quaternion to have a magnitude of 1 (same rotation)
        /// param --> void
        /// return --> void
        /// </summary>
        public void Normalize()
        {
            float length = (float)Math.Sqrt(this.w * this.w + this.x * this.x + this.y * this.y + this.z * this.z);

            // avoid a divide-by-zero
            if (length < precision)
            {
                this.w = 1.0f;
                this.x = this.y = this.z = 0.0f;
                return;
            }

            this.w /= length;
            this.x /= length;
            this.y /= length;
            this.z /= length;
        }

        /// <summary>
        /// Inversed --> inverse rotation (conjugate divided by the squared norm)
        /// param --> void
        /// return --> new inversed quaternion: does not change the actual quaternion
        /// </summary>
        public Quaternion Inversed()
        {
            float norm2 = this.w * this.w + this.x * this.x + this.y * this.y + this.z * this.z;

            if (norm2 < precision)
                norm2 = 1;

            return new Quaternion(this.w / norm2, -this.x / norm2, -this.y / norm2, -this.z / norm2);
        }

        /// <summary>
        /// RotationTo --> rotation from this orientation to another, expressed in this orientation's frame
        /// param --> Quaternion q: the orientation to which you want to rotate
        /// return --> Quaternion r with this * r = q
        /// </summary>
        public Quaternion RotationTo(Quaternion q)
        {
            return this.Inversed() * q;
        }

        /// <summary>
        /// ToTiltTwist --> sagittal, lateral and axial angles of the rotation (see TiltTwist)
        /// param --> void
        /// return --> TiltTwist in degrees
        /// </summary>
        public TiltTwist ToTiltTwist()
        {
            return new TiltTwist(this);
        }

        //operator overloading: Hamilton product (q1 * q2 rotates by q2 first, then by q1)
        public static Quaternion operator *(Quaternion q1, Quaternion q2)
        {
            return new Quaternion(
                q1.W * q2.W - q1.X * q2.X - q1.Y * q2.Y - q1.Z * q2.Z,
                q1.W * q2.X + q1.X * q2.W + q1.Y * q2.Z - q1.Z * q2.Y,
                q1.W * q2.Y - q1.X * q2.Z + q1.Y * q2.W + q1.Z * q2.X,
                q1.W * q2.Z + q1.X * q2.Y - q1.Y * q2.X + q1.Z * q2.W);
        }

        /// <summary>
        /// ToString --> format for console output
        /// param --> void
        /// return --> string
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}, {1}, {2}, {3}", this.W.ToString("f4"), this.X.ToString("f4"), this.Y.ToString("f4"), this.Z.ToString("f4"));
        }
    }

}
