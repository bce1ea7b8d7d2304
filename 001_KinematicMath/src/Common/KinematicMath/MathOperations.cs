/// MathOperations class
/// Static helpers: angle units, elementary rotations, convex hull, angular velocity

using System;
using System.Collections.Generic;

namespace Belletro.Common.KinematicMath
{
    public static class MathOperations
    {
        /// <summary>
        /// RadToDeg --> converts radians to degrees
        /// </summary>
        public static float RadToDeg(float angle)
        {
            return angle * 180.0f / (float)Math.PI;
        }

        /// <summary>
        /// DegToRad --> converts degrees to radians
        /// </summary>
        public static float DegToRad(float angle)
        {
            return angle * (float)Math.PI / 180.0f;
        }

        /// <summary>
        /// RotZ --> rotation about the z axis (vertical)
        /// param --> angle in radians (+ = counter-clockwise seen from above)
        /// return --> Quaternion of the rotation
        /// </summary>
        public static Quaternion RotZ(float angle)
        {
            return new Quaternion((float)Math.Cos(angle / 2), 0, 0, (float)Math.Sin(angle / 2));
        }

        /// <summary>
        /// ConvexHull2 --> convex hull of points in the plane (Andrew's monotone chain)
        /// param --> list of points
        /// return --> hull points, counter-clockwise, starting at the lowest x
        /// </summary>
        public static List<Point> ConvexHull2(List<Point> points)
        {
            List<Point> sorted = new List<Point>(points);
            sorted.Sort((a, b) => a.X != b.X ? a.X.CompareTo(b.X) : a.Y.CompareTo(b.Y));

            if (sorted.Count < 3)
            {
                return sorted;
            }

            Point[] hull = new Point[2 * sorted.Count];
            int k = 0;

            // lower hull
            for (int i = 0; i < sorted.Count; i++)
            {
                while (k >= 2 && Cross(hull[k - 2], hull[k - 1], sorted[i]) <= 0)
                    k--;
                hull[k++] = sorted[i];
            }

            // upper hull
            for (int i = sorted.Count - 2, lower = k + 1; i >= 0; i--)
            {
                while (k >= lower && Cross(hull[k - 2], hull[k - 1], sorted[i]) <= 0)
                    k--;
                hull[k++] = sorted[i];
            }

            return new List<Point>(hull).GetRange(0, k - 1);
        }

        /// <summary>
        /// OrientationToAngularVelocity --> angular velocity between two orientations
        /// param --> orientation and timestamp (ms) before, orientation and timestamp (ms) after
        /// return --> angular velocity vector in degrees per second, in the frame of the first orientation
        /// </summary>
        public static Vector3 OrientationToAngularVelocity(Quaternion q0, uint t0, Quaternion q1, uint t1)
        {
            float dt = unchecked(t1 - t0) / 1000.0f;

            if (dt <= 0)
            {
                return new Vector3();
            }

            Quaternion dq = q0.RotationTo(q1);
            dq.Normalize();

            // shortest way round
            float sign = dq.W < 0 ? -1.0f : 1.0f;
            float sinHalfAngle = (float)Math.Sqrt(dq.X * dq.X + dq.Y * dq.Y + dq.Z * dq.Z);

            if (sinHalfAngle < 0.000001f)
            {
                return new Vector3();
            }

            float angle = 2.0f * (float)Math.Atan2(sinHalfAngle, sign * dq.W);
            float factor = sign * RadToDeg(angle) / dt / sinHalfAngle;

            return new Vector3(dq.X * factor, dq.Y * factor, dq.Z * factor);
        }

        // z of the cross product (a->b) x (a->c): > 0 for a counter-clockwise turn
        static float Cross(Point a, Point b, Point c)
        {
            return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
        }
    }

}
