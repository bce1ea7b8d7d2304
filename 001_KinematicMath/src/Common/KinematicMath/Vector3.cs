/// Vector class
/// Class that represents an vector (having x,y,z coordinates)

using System;

namespace Belletro.Common.KinematicMath
{
    /// <summary>
    /// Mutable 3D vector. Each setter locks the instance for one component only, so methods that
    /// change several components, such as Normalize, perform separate writes.
    /// </summary>
    public class Vector3
    {
        float x, y, z; // internal parameters for x,y and z of a vector representation
        const float precision = 0.0001f;

        //constructor --> empty Vector3
        public Vector3()
        {
            // A zero vector stays zero under Normalize.
            this.X = this.Y = this.Z = 0.0f;
        }

        //constructor --> Vector3 with given x,y and z
        public Vector3(float x, float y, float z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        //constructor --> Vector copy constructor
        public Vector3(Vector3 v)
        {
            // Copies the components, so changes to the copy do not reach v; Normalized relies on
            // this.
            this.X = v.X;
            this.Y = v.Y;
            this.Z = v.Z;
        }

        //public x var
        public float X
        {
            get
            {
                return x;
            }

            set
            {
                lock (this)
                {
                    x = value;
                }
            }
        }

        //public y var
        public float Y
        {
            get
            {
                return y;
            }

            set
            {
                lock (this)
                {
                    y = value;
                }
            }
        }

        //public z var
        public float Z
        {
            get
            {
                return z;
            }

            set
            {
                lock (this)
                {
                    z = value;
                }
            }
        }

        /// <summary>
        /// Norm -> calculates the norm of the vector
        /// param -> void
        /// return -> Magnitude of the vector
        /// </summary>
        public float Norm()
        {
            return (float)Math.Sqrt(this.X * this.X + this.Y * this.Y + this.Z * this.Z);
        }

        /// <summary>
        /// Normalize --> scales the vector to have a magnitude of 1 (same orientation)
        /// param --> void
        /// return --> void
        /// </summary>
        public void Normalize()
        {
            // A length below precision leaves the vector unchanged instead of dividing by zero.
            // Example: (3, 0, 4) becomes (0.6, 0, 0.8).
            float length = this.Norm();

            // avoid a divide-by-zero
            if (Math.Abs(length) < precision)
                length = 1;

            this.X /= length;
            this.Y /= length;
            this.Z /= length;

        }

        /// <summary>
        /// Normalize --> scales the vector to have a magnitude of 1 (same orientation)
        /// param --> void
        /// return --> new normalized vector: does not change the actual vector
        /// </summary>
        public Vector3 Normalized()
        {
            Vector3 normalizedVector = new Vector3(this);

            normalizedVector.Normalize();


            return normalizedVector;
        }

        /// <summary>
        /// DotProduct --> calculates the dotproduct between the internal vector and the
        /// param --> input param v 
        /// return --> value representing the dot product
        /// </summary>
        public float DotProduct(Vector3 v)
        {
            return (this.X * v.X + this.Y * v.Y + this.Z * v.Z);
        }

        /// <summary>
        /// CrossProduct --> calculates the cross product between the internal vector and the input vector
        /// param --> input param v 
        /// return --> vector representing the cross product
        /// </summary>
        public Vector3 CrossProduct(Vector3 v)
        {

            float X = (this.Y * v.Z) - (this.Z * v.Y);
            float Y = (this.Z * v.X) - (this.X * v.Z);
            float Z = (this.X * v.Y) - (this.Y * v.X);

            // Near-zero components snap to exactly 0, so parallel inputs give a zero axis.
            if (-precision < X && X < precision)
                X = 0;
            if (-precision < Y && Y < precision)
                Y = 0;
            if (-precision < Z && Z < precision)
                Z = 0;

            return new Vector3(X, Y, Z);

        }

        /// <summary>
        /// Negate --> change sign of vector
        /// param --> void
        /// return --> void
        /// </summary>
        public void Negate()
        {
            this.X = -this.X;
            this.Y = -this.Y;
            this.Z = -this.Z;
        }

        /// <summary>
        /// Negated --> return a new - vector
        /// param --> void
        /// return --> new vector
        /// </summary>
        public Vector3 Negated()
        {
            return new Vector3(-this.X, -this.Y, -this.Z);
        }

        //operator overloading: addition
        public static Vector3 operator +(Vector3 v1, Vector3 v2)
        {
            return new Vector3(v1.X + v2.X, v1.Y + v2.Y, v1.Z + v2.Z);
        }

        //non-operator overloading: addition
        public Vector3 Add(Vector3 v)
        {
            return new Vector3(this.X + v.X, this.Y + v.Y, this.Z + v.Z);
        }

        //operator overloading: scalar multiplication vector
        public static Vector3 operator *(float scalar, Vector3 v)
        {
            return new Vector3(scalar * v.X, scalar * v.Y, scalar * v.Z);
            
        }

        //non-operator overloading: scalar multiplication vector
        public Vector3 Multiply(float scalar)
        {
            return new Vector3(scalar * this.X, scalar * this.Y, scalar * this.Z);

        }

        /// <summary>
        /// RotateVectorInversed --> return the inverse rotated vector
        /// param --> quaternion that will make the rotation of the vector
        /// return --> inverse rotated vector
        /// </summary>
        public Vector3 RotateVectorInversed(Quaternion q)
        {
            Quaternion vector = new Quaternion((float)Math.PI, this.X, this.Y, this.Z);

            Quaternion newVector = q.Inversed() * vector * q;

            return new Vector3(newVector.X, newVector.Y, newVector.Z);
        }

        /// <summary>
        /// RotateVector --> return the rotated vector
        /// param --> quaternion that will make the rotation of the vector
        /// return --> rotated vector
        /// </summary>
        public Vector3 RotateVector(Quaternion q)
        {
            Quaternion vector = new Quaternion(0, this.X, this.Y, this.Z);

            // Rotates by q * v * q⁻¹, with v carried as a quaternion whose w is 0.
            Quaternion newVector = q * vector * q.Inversed();

            return new Vector3(newVector.X, newVector.Y, newVector.Z);
        }

        /// <summary>
        /// VectorToVectorQuaternion --> derive a quaternion from the current vector to another
        /// param --> Vector v: the vector to which you want to rotate
        /// return --> Quaternion making the rotation from the current vector to the input vector
        /// </summary>
        public Quaternion VectorToVectorQuaternion(Vector3 v)
        {
            Vector3 theVector = this.Normalized();

            // Reassigns only the local parameter; the caller's vector is not changed.
            v = v.Normalized();

            Vector3 cross = theVector.CrossProduct(v);
            // For parallel inputs the axis stays zero, and an angle of 0 then yields the identity
            // (1, 0, 0, 0).
            cross.Normalize();

            float dot = theVector.DotProduct(v);

            // Rounding can push the dot product of two unit vectors just past ±1, where Acos
            // returns NaN.
            if (dot > 1) dot = 1;
            else if (dot < -1) dot = -1;

            float angle = (float)Math.Acos(dot);

            float sinResult = (float)(Math.Sin(angle / 2));   // s
            float cosResult = (float)(Math.Cos(angle / 2));   // w


            float x = cross.X * sinResult;
            float y = cross.Y * sinResult;
            float z = cross.Z * sinResult;

            return new Quaternion(cosResult, x, y, z);
        }

        /// <summary>
        /// VectorToVectorAngle --> derive the angle between the current vector and another
        /// param --> Vector v: the vector to compare with
        /// return --> angle in degrees between the current vector and the input vector
        /// </summary>
        public float VectorToVectorAngle(Vector3 v)
        {
            Vector3 theVector = this.Normalized();

            v = v.Normalized();

            float dot = theVector.DotProduct(v);

            if (dot > 1) dot = 1;
            else if (dot < -1) dot = -1;

            // Example: (1, 0, 0) and (0, 1, 0) have dot product 0, giving 90 degrees.
            return MathOperations.RadToDeg((float)Math.Acos(dot));
        }

        /// <summary>
        /// ToString --> format for console output
        /// param --> void
        /// return --> string
        /// </summary>
        public override string ToString()
        {
            // "f4" prints four decimals using the current culture, so the decimal separator can
            // differ between machines.
            return string.Format("{0}, {1}, {2}", this.X.ToString("f4"), this.Y.ToString("f4"), this.Z.ToString("f4"));
        }

        /// <summary>
        /// ToString --> format for csv output
        /// param --> void
        /// return --> string
        /// </summary>
        public string ToStringDelimited(char delimiter)
        {
            // Every field is preceded by the delimiter, so output starts with one, as in
            // ",1.0000,2.0000,3.0000".
            return string.Format(delimiter + this.X.ToString("f4") + delimiter + this.Y.ToString("f4") + delimiter 
                + this.Z.ToString("f4"));
        }
    }

}
