// Stand-in for RhinoCommon: Vector3d, written for the Lotus plug-in.
using System;

namespace Rhino.Geometry
{
    public struct Vector3d
    {
        private double m_x, m_y, m_z;

        public Vector3d(double x, double y, double z) { m_x = x; m_y = y; m_z = z; }

        public Vector3d(Vector3d vector) { m_x = vector.m_x; m_y = vector.m_y; m_z = vector.m_z; }

        public Vector3d(Point3d point) { m_x = point.X; m_y = point.Y; m_z = point.Z; }

        public double X { get { return m_x; } set { m_x = value; } }
        public double Y { get { return m_y; } set { m_y = value; } }
        public double Z { get { return m_z; } set { m_z = value; } }

        public double Length
        {
            // RhinoCommon computes Length by dividing through by the largest absolute component,
            // so it stays finite for very large components; this stub squares the components
            // directly, so any component above about 1e154 gives infinity. Unitize then returns
            // false.
            get { return Math.Sqrt(m_x * m_x + m_y * m_y + m_z * m_z); }
        }

        // Scales to length 1; false (vector unchanged) for a zero or non-finite vector.
        public bool Unitize()
        {
            double d = Length;
            if (!(d > 0) || double.IsInfinity(d)) return false;
            m_x /= d; m_y /= d; m_z /= d;
            return true;
        }

        // Rotates in place, right-handed about the axis.
        public bool Rotate(double angleRadians, Vector3d rotationAxis)
        {
            if (!(rotationAxis.Length > 0)) return false;
            Transform(Rhino.Geometry.Transform.Rotation(angleRadians, rotationAxis, new Point3d(0, 0, 0)));
            return true;
        }

        // Applies the linear part of the transformation (translation is ignored).
        public void Transform(Transform transformation)
        {
            Transform t = transformation;
            double x = t.m00 * m_x + t.m01 * m_y + t.m02 * m_z;
            double y = t.m10 * m_x + t.m11 * m_y + t.m12 * m_z;
            double z = t.m20 * m_x + t.m21 * m_y + t.m22 * m_z;
            m_x = x; m_y = y; m_z = z;
        }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.m_y * b.m_z - a.m_z * b.m_y, a.m_z * b.m_x - a.m_x * b.m_z, a.m_x * b.m_y - a.m_y * b.m_x);
        }

        // Angle in [0, pi]; the unset value when a vector is zero, as in RhinoCommon.
        public static double VectorAngle(Vector3d a, Vector3d b)
        {
            if (!(a.Length > 0) || !(b.Length > 0)) return RhinoMath.UnsetValue;
            return Math.Atan2(CrossProduct(a, b).Length, a * b);
        }

        public static double Multiply(Vector3d point1, Vector3d point2) { return point1 * point2; }

        public static Vector3d operator +(Vector3d a, Vector3d b) { return new Vector3d(a.m_x + b.m_x, a.m_y + b.m_y, a.m_z + b.m_z); }
        public static Vector3d operator -(Vector3d a, Vector3d b) { return new Vector3d(a.m_x - b.m_x, a.m_y - b.m_y, a.m_z - b.m_z); }
        public static Vector3d operator -(Vector3d v) { return new Vector3d(-v.m_x, -v.m_y, -v.m_z); }
        public static Vector3d operator *(Vector3d v, double t) { return new Vector3d(v.m_x * t, v.m_y * t, v.m_z * t); }
        public static Vector3d operator *(double t, Vector3d v) { return v * t; }
        // Dot product.
        public static double operator *(Vector3d a, Vector3d b) { return a.m_x * b.m_x + a.m_y * b.m_y + a.m_z * b.m_z; }
        public static explicit operator Vector3d(Point3d p) { return new Vector3d(p); }
    }
}
