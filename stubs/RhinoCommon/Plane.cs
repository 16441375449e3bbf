// Stand-in for RhinoCommon: Plane and Transform, written for the Lotus plug-in.
using System;

namespace Rhino.Geometry
{
    // An origin and an orthonormal, right-handed frame (ZAxis = XAxis x YAxis).
    public struct Plane
    {
        private Point3d m_origin;
        private Vector3d m_x, m_y, m_z;

        // Plane through origin with the given normal; the x axis is chosen as openNURBS does.
        public Plane(Point3d origin, Vector3d normal)
        {
            m_origin = origin;
            m_z = normal;
            m_x = m_y = new Vector3d();
            if (!m_z.Unitize()) { m_z = new Vector3d(); return; }
            double ax = Math.Abs(m_z.X), ay = Math.Abs(m_z.Y), az = Math.Abs(m_z.Z);
            if (ay > ax)
            {
                if (az > ay) m_x = new Vector3d(0, m_z.Z, -m_z.Y);
                else if (az >= ax) m_x = new Vector3d(0, -m_z.Z, m_z.Y);
                else m_x = new Vector3d(m_z.Y, -m_z.X, 0);
            }
            else if (az > ax) m_x = new Vector3d(m_z.Z, 0, -m_z.X);
            else if (az > ay) m_x = new Vector3d(-m_z.Z, 0, m_z.X);
            else m_x = new Vector3d(-m_z.Y, m_z.X, 0);
            m_x.Unitize();
            m_y = Vector3d.CrossProduct(m_z, m_x);
            m_y.Unitize();
        }

        // X axis along xDirection, y axis in the plane of both directions (Gram-Schmidt).
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            m_origin = origin;
            m_x = xDirection;
            m_y = yDirection;
            m_z = new Vector3d();
            if (m_x.Unitize())
            {
                m_y = m_y - (m_y * m_x) * m_x;
                if (m_y.Length > 1e-12 * yDirection.Length && m_y.Unitize())
                {
                    m_z = Vector3d.CrossProduct(m_x, m_y);
                    m_z.Unitize();
                    return;
                }
            }
            m_x = m_y = new Vector3d();
        }

        // Origin, x axis towards xPoint, yPoint on the positive-y side.
        public Plane(Point3d origin, Point3d xPoint, Point3d yPoint)
            : this(origin, xPoint - origin, yPoint - origin)
        {
        }

        public Point3d Origin { get { return m_origin; } }
        public Vector3d XAxis { get { return m_x; } }
        public Vector3d YAxis { get { return m_y; } }
        public Vector3d ZAxis { get { return m_z; } }
        public Vector3d Normal { get { return m_z; } }

        /// <summary>
        /// Internal here; RhinoCommon's Plane.IsValid is public.
        /// </summary>
        internal bool IsValid
        {
            get
            {
                double o = m_origin.X + m_origin.Y + m_origin.Z, e = Math.Abs(m_x * m_x - 1) + Math.Abs(m_y * m_y - 1)
                    + Math.Abs(m_z * m_z - 1) + Math.Abs(m_x * m_y) + Math.Abs(m_y * m_z) + Math.Abs(m_z * m_x);
                return e < 1e-8 && !double.IsNaN(o) && !double.IsInfinity(o);
            }
        }
    }

    // 4x4 matrix acting on column vectors (x, y, z, 1).
    public struct Transform
    {
        /// <summary>
        /// Plain internal fields here; RhinoCommon exposes the entries as public properties M00 to
        /// M33.
        /// </summary>
        internal double m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;

        private static Transform Affine(Vector3d c0, Vector3d c1, Vector3d c2, Vector3d t)
        {
            var x = new Transform();
            x.m00 = c0.X; x.m01 = c1.X; x.m02 = c2.X; x.m03 = t.X;
            x.m10 = c0.Y; x.m11 = c1.Y; x.m12 = c2.Y; x.m13 = t.Y;
            x.m20 = c0.Z; x.m21 = c1.Z; x.m22 = c2.Z; x.m23 = t.Z;
            x.m33 = 1;
            return x;
        }

        // Every entry is the unset value (what RhinoCommon returns on failure).
        public static Transform Unset
        {
            get
            {
                double u = RhinoMath.UnsetValue;
                var x = new Transform();
                x.m00 = x.m01 = x.m02 = x.m03 = x.m10 = x.m11 = x.m12 = x.m13 = u;
                x.m20 = x.m21 = x.m22 = x.m23 = x.m30 = x.m31 = x.m32 = x.m33 = u;
                return x;
            }
        }

        // Maps plane0 onto plane1: local coordinates in plane0 become the same local coordinates in plane1. Unset when
        // a plane is not a valid frame.
        public static Transform PlaneToPlane(Plane plane0, Plane plane1)
        {
            if (!plane0.IsValid || !plane1.IsValid) return Unset;
            Vector3d a0 = plane0.XAxis, a1 = plane0.YAxis, a2 = plane0.ZAxis;
            Vector3d b0 = plane1.XAxis, b1 = plane1.YAxis, b2 = plane1.ZAxis;
            // column k of M = sum_i b_i * a_i[k]
            Vector3d c0 = a0.X * b0 + a1.X * b1 + a2.X * b2;
            Vector3d c1 = a0.Y * b0 + a1.Y * b1 + a2.Y * b2;
            Vector3d c2 = a0.Z * b0 + a1.Z * b1 + a2.Z * b2;
            Point3d o = plane0.Origin;
            Vector3d t = (Vector3d)plane1.Origin - (o.X * c0 + o.Y * c1 + o.Z * c2);
            return Affine(c0, c1, c2, t);
        }

        // Right-handed rotation about the axis through rotationCenter.
        public static Transform Rotation(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter)
        {
            double s = Math.Sin(angleRadians), c = Math.Cos(angleRadians);
            if (Math.Abs(s) < 1e-15) { s = 0; c = c < 0 ? -1 : 1; }
            if (Math.Abs(c) < 1e-15) { c = 0; s = s < 0 ? -1 : 1; }
            Vector3d k = rotationAxis;
            if (!k.Unitize()) return Affine(new Vector3d(1, 0, 0), new Vector3d(0, 1, 0), new Vector3d(0, 0, 1), new Vector3d());
            double C = 1 - c;
            // Rodrigues: R = c I + s [k]x + (1 - c) k k^T, columns listed
            var c0 = new Vector3d(c + C * k.X * k.X, C * k.Y * k.X + s * k.Z, C * k.Z * k.X - s * k.Y);
            var c1 = new Vector3d(C * k.X * k.Y - s * k.Z, c + C * k.Y * k.Y, C * k.Z * k.Y + s * k.X);
            var c2 = new Vector3d(C * k.X * k.Z + s * k.Y, C * k.Y * k.Z - s * k.X, c + C * k.Z * k.Z);
            Point3d o = rotationCenter;
            Vector3d t = (Vector3d)o - (o.X * c0 + o.Y * c1 + o.Z * c2);
            return Affine(c0, c1, c2, t);
        }

        // Rotation about the z axis through rotationCenter.
        public static Transform Rotation(double angleRadians, Point3d rotationCenter)
        {
            return Rotation(angleRadians, new Vector3d(0, 0, 1), rotationCenter);
        }

        public static bool operator ==(Transform a, Transform b)
        {
            return a.m00 == b.m00 && a.m01 == b.m01 && a.m02 == b.m02 && a.m03 == b.m03
                && a.m10 == b.m10 && a.m11 == b.m11 && a.m12 == b.m12 && a.m13 == b.m13
                && a.m20 == b.m20 && a.m21 == b.m21 && a.m22 == b.m22 && a.m23 == b.m23
                && a.m30 == b.m30 && a.m31 == b.m31 && a.m32 == b.m32 && a.m33 == b.m33;
        }

        public static bool operator !=(Transform a, Transform b) { return !(a == b); }

        public override bool Equals(object obj) { return obj is Transform && this == (Transform)obj; }

        public override int GetHashCode()
        {
            return m00.GetHashCode() ^ m11.GetHashCode() ^ m22.GetHashCode() ^ m03.GetHashCode() ^ m13.GetHashCode() ^ m23.GetHashCode();
        }
    }
}
