// Stand-in for RhinoCommon: Point3d, written for the Lotus plug-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Rhino.Geometry
{
    public struct Point3d
    {
        private double m_x, m_y, m_z;

        public Point3d(double x, double y, double z) { m_x = x; m_y = y; m_z = z; }

        public Point3d(Point3d point) { m_x = point.m_x; m_y = point.m_y; m_z = point.m_z; }

        public double X { get { return m_x; } set { m_x = value; } }
        public double Y { get { return m_y; } set { m_y = value; } }
        public double Z { get { return m_z; } set { m_z = value; } }

        public double DistanceTo(Point3d other) { return (this - other).Length; }

        // Applies the transformation (with homogeneous division) in place.
        public void Transform(Transform xform)
        {
            double w = xform.m30 * m_x + xform.m31 * m_y + xform.m32 * m_z + xform.m33;
            if (w == 0) w = 1;
            double x = (xform.m00 * m_x + xform.m01 * m_y + xform.m02 * m_z + xform.m03) / w;
            double y = (xform.m10 * m_x + xform.m11 * m_y + xform.m12 * m_z + xform.m13) / w;
            double z = (xform.m20 * m_x + xform.m21 * m_y + xform.m22 * m_z + xform.m23) / w;
            m_x = x; m_y = y; m_z = z;
        }

        public override string ToString()
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            return m_x.ToString(c) + "," + m_y.ToString(c) + "," + m_z.ToString(c);
        }

        // True when every point lies within tolerance of the least-squares plane of the points.
        public static bool ArePointsCoplanar(IEnumerable<Point3d> points, double tolerance)
        {
            if (points == null) return false;
            Point3d[] pts = points.ToArray();
            Point3d origin;
            Vector3d normal;
            NurbsMath.FitPlane(pts, out origin, out normal);
            foreach (Point3d p in pts)
                if (Math.Abs((p - origin) * normal) > tolerance) return false;
            return true;
        }

        public static Point3d operator +(Point3d a, Point3d b) { return new Point3d(a.m_x + b.m_x, a.m_y + b.m_y, a.m_z + b.m_z); }
        public static Point3d operator +(Point3d p, Vector3d v) { return new Point3d(p.m_x + v.X, p.m_y + v.Y, p.m_z + v.Z); }
        public static Point3d operator +(Vector3d v, Point3d p) { return p + v; }
        public static Vector3d operator -(Point3d a, Point3d b) { return new Vector3d(a.m_x - b.m_x, a.m_y - b.m_y, a.m_z - b.m_z); }
        public static Point3d operator -(Point3d p, Vector3d v) { return new Point3d(p.m_x - v.X, p.m_y - v.Y, p.m_z - v.Z); }
        public static Point3d operator -(Point3d p) { return new Point3d(-p.m_x, -p.m_y, -p.m_z); }
        public static Point3d operator *(Point3d p, double t) { return new Point3d(p.m_x * t, p.m_y * t, p.m_z * t); }
        public static Point3d operator *(double t, Point3d p) { return p * t; }
        public static explicit operator Point3d(Vector3d v) { return new Point3d(v.X, v.Y, v.Z); }
    }
}
