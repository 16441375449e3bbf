// Stand-in for RhinoCommon: Line, Circle, Sphere and Interval, written for the Lotus plug-in.
using System;

namespace Rhino.Geometry
{
    public struct Interval
    {
        internal double m_t0, m_t1;

        public Interval(double t0, double t1) { m_t0 = t0; m_t1 = t1; }

        public double Min { get { return Math.Min(m_t0, m_t1); } }
        public double Max { get { return Math.Max(m_t0, m_t1); } }
    }

    public struct Line
    {
        private Point3d m_from, m_to;

        public Line(Point3d from, Point3d to) { m_from = from; m_to = to; }

        public Line(Point3d start, Vector3d span) { m_from = start; m_to = start + span; }

        public Point3d From { get { return m_from; } set { m_from = value; } }
        public Point3d To { get { return m_to; } set { m_to = value; } }

        // 0 at From, 1 at To.
        public Point3d PointAt(double t) { return m_from + t * (m_to - m_from); }

        public Point3d ClosestPoint(Point3d testPoint, bool limitToFiniteSegment)
        {
            Vector3d d = m_to - m_from;
            double dd = d * d;
            if (!(dd > 0)) return m_from;
            double t = ((testPoint - m_from) * d) / dd;
            if (limitToFiniteSegment) t = Math.Max(0, Math.Min(1, t));
            return PointAt(t);
        }

        public double DistanceTo(Point3d testPoint, bool limitToFiniteSegment)
        {
            return testPoint.DistanceTo(ClosestPoint(testPoint, limitToFiniteSegment));
        }
    }

    // Circle in a plane: PointAt(t) = center + r (cos t XAxis + sin t YAxis).
    public struct Circle
    {
        internal Plane m_plane;
        internal double m_radius;

        // Circle in the plane parallel to world XY through center.
        public Circle(Point3d center, double radius)
        {
            m_plane = new Plane(center, new Vector3d(1, 0, 0), new Vector3d(0, 1, 0));
            m_radius = radius;
        }

        /// <summary>
        /// Internal in this stub, while RhinoCommon declares this constructor public.
        /// </summary>
        internal Circle(Plane plane, double radius)
        {
            m_plane = plane;
            m_radius = radius;
        }

        public Point3d PointAt(double t)
        {
            return m_plane.Origin + m_radius * (Math.Cos(t) * m_plane.XAxis + Math.Sin(t) * m_plane.YAxis);
        }

        // Exact rational form: degree 2, 9 control points, domain [0, 2 pi]; agrees with PointAt at multiples of pi/2.
        public NurbsCurve ToNurbsCurve()
        {
            var pts = new Point3d[9];
            var w = new double[9];
            Vector3d x = m_radius * m_plane.XAxis, y = m_radius * m_plane.YAxis;
            double[] cx = { 1, 1, 0, -1, -1, -1, 0, 1, 1 };
            double[] cy = { 0, 1, 1, 1, 0, -1, -1, -1, 0 };
            for (int i = 0; i < 9; i++)
            {
                pts[i] = m_plane.Origin + cx[i] * x + cy[i] * y;
                w[i] = i % 2 == 0 ? 1 : Math.Sqrt(0.5);
            }
            double h = Math.PI / 2;
            double[] knots = { 0, 0, 0, h, h, 2 * h, 2 * h, 3 * h, 3 * h, 2 * Math.PI, 2 * Math.PI, 2 * Math.PI };
            return new NurbsCurve(2, knots, pts, w);
        }
    }

    public struct Sphere
    {
        /// <summary>
        /// Only internal fields here, while RhinoCommon exposes the center and radius through the
        /// public Center and Radius properties.
        /// </summary>
        internal Point3d m_center;
        internal double m_radius;

        public Sphere(Point3d center, double radius) { m_center = center; m_radius = radius; }
    }
}
