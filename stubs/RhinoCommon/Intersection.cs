// Stand-in for RhinoCommon: Rhino.Geometry.Intersect (Intersection, CurveIntersections, result enums), written for the Lotus plug-in.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Intersect
{
    public enum SphereSphereIntersection { None = 0, Circle = 1, Point = 2, Overlap = 3 }

    public enum PlaneCircleIntersection { None = 0, Tangent = 1, Secant = 2, Parallel = 3, Coincident = 4 }

    public enum LineSphereIntersection { None = 0, Single = 1, Multiple = 2 }

    /// <summary>
    /// IntersectionEvent in this stub holds only the two points and two parameters and is always a
    /// point event; RhinoCommon's IntersectionEvent also tells point events from overlap events and
    /// gives the overlap parameter ranges.
    /// </summary>
    public class IntersectionEvent
    {
        internal IntersectionEvent(Point3d pointA, Point3d pointB, double parameterA, double parameterB)
        {
            PointA = pointA; PointB = pointB; ParameterA = parameterA; ParameterB = parameterB;
        }

        public Point3d PointA { get; private set; }
        public Point3d PointB { get; private set; }
        public double ParameterA { get; private set; }
        public double ParameterB { get; private set; }
    }

    public class CurveIntersections
    {
        private readonly List<IntersectionEvent> m_events;

        internal CurveIntersections(List<IntersectionEvent> events) { m_events = events; }

        public int Count { get { return m_events.Count; } }

        public IntersectionEvent this[int index] { get { return m_events[index]; } }
    }

    public static class Intersection
    {
        private const double Tol = RhinoMath.ZeroTolerance;

        // Circle case: the circle's plane is perpendicular to the line of centres, normal from A towards B. Point case:
        // a circle of radius 0 at the touching point.
        public static SphereSphereIntersection SphereSphere(Sphere sphereA, Sphere sphereB, out Circle intersectionCircle)
        {
            intersectionCircle = new Circle();
            double r1 = sphereA.m_radius, r2 = sphereB.m_radius;
            Vector3d d = sphereB.m_center - sphereA.m_center;
            double D = d.Length;
            if (D <= Tol)
                return Math.Abs(r1 - r2) <= Tol ? SphereSphereIntersection.Overlap : SphereSphereIntersection.None;
            double scale = Tol * Math.Max(1, Math.Max(Math.Abs(r1), Math.Abs(r2)));
            if (D > r1 + r2 + scale || D < Math.Abs(r1 - r2) - scale) return SphereSphereIntersection.None;
            d = (1 / D) * d;
            double x = (D * D + r1 * r1 - r2 * r2) / (2 * D);
            Point3d center = sphereA.m_center + x * d;
            if (Math.Abs(D - (r1 + r2)) <= scale || Math.Abs(D - Math.Abs(r1 - r2)) <= scale)
            {
                intersectionCircle = new Circle(new Plane(center, d), 0);
                return SphereSphereIntersection.Point;
            }
            intersectionCircle = new Circle(new Plane(center, d), Math.Sqrt(Math.Max(0, r1 * r1 - x * x)));
            return SphereSphereIntersection.Circle;
        }

        // Parameters are angles in [0, 2 pi) as in Circle.PointAt; unset when there is no point.
        public static PlaneCircleIntersection PlaneCircle(Plane plane, Circle circle, out double firstCircleParameter, out double secondCircleParameter)
        {
            firstCircleParameter = secondCircleParameter = RhinoMath.UnsetValue;
            Vector3d n = plane.Normal;
            Plane cp = circle.m_plane;
            double r = circle.m_radius;
            double a = r * (n * cp.XAxis), b = r * (n * cp.YAxis), d = n * (cp.Origin - plane.Origin);
            double R = Math.Sqrt(a * a + b * b);
            double tol = Tol * Math.Max(1, Math.Abs(r));
            if (R <= tol)
                return Math.Abs(d) <= tol ? PlaneCircleIntersection.Coincident : PlaneCircleIntersection.Parallel;
            // a cos t + b sin t = -d, i.e. R cos(t - phi) = -d
            double phi = Math.Atan2(b, a);
            if (Math.Abs(d) > R + tol) return PlaneCircleIntersection.None;
            if (Math.Abs(Math.Abs(d) - R) <= tol)
            {
                firstCircleParameter = secondCircleParameter = Angle(d > 0 ? phi + Math.PI : phi);
                return PlaneCircleIntersection.Tangent;
            }
            double alpha = Math.Acos(-d / R);
            firstCircleParameter = Angle(phi - alpha);
            secondCircleParameter = Angle(phi + alpha);
            return PlaneCircleIntersection.Secant;
        }

        private static double Angle(double t)
        {
            double twoPi = 2 * Math.PI;
            t %= twoPi;
            return t < 0 ? t + twoPi : t;
        }

        // Intersection of the infinite line with the sphere. With no intersection, the first point is the point of the
        // line nearest to the sphere and the second the point of the sphere nearest to the line.
        public static LineSphereIntersection LineSphere(Line line, Sphere sphere, out Point3d intersectionPoint1, out Point3d intersectionPoint2)
        {
            Point3d c = sphere.m_center;
            double r = sphere.m_radius;
            Point3d foot = line.ClosestPoint(c, false);
            Vector3d dir = line.To - line.From;
            double h = foot.DistanceTo(c);
            double tol = Tol * Math.Max(1, Math.Abs(r));
            intersectionPoint1 = intersectionPoint2 = foot;
            if (!dir.Unitize()) return LineSphereIntersection.None;
            if (h > r + tol)
            {
                intersectionPoint2 = c + (r / h) * (foot - c);
                return LineSphereIntersection.None;
            }
            if (Math.Abs(h - r) <= tol) return LineSphereIntersection.Single;
            double s = Math.Sqrt(Math.Max(0, r * r - h * h));
            intersectionPoint1 = foot - s * dir;
            intersectionPoint2 = foot + s * dir;
            return LineSphereIntersection.Multiple;
        }

        // False for parallel planes. Line direction planeB.Normal x planeA.Normal; From lies on the plane through the
        // midpoint of the origins perpendicular to the line.
        public static bool PlanePlane(Plane planeA, Plane planeB, out Line intersectionLine)
        {
            intersectionLine = new Line();
            Vector3d na = planeA.Normal, nb = planeB.Normal;
            Vector3d d = Vector3d.CrossProduct(nb, na);
            if (d.Length <= Tol) return false;
            Point3d m = 0.5 * (planeA.Origin + planeB.Origin);
            double ha = na * (Vector3d)planeA.Origin, hb = nb * (Vector3d)planeB.Origin, hd = d * (Vector3d)m;
            double det = na * Vector3d.CrossProduct(nb, d);
            Vector3d p = (1 / det) * (ha * Vector3d.CrossProduct(nb, d) + hb * Vector3d.CrossProduct(d, na) + hd * Vector3d.CrossProduct(na, nb));
            intersectionLine = new Line((Point3d)p, (Point3d)p + d);
            return true;
        }

        // Parameter on the infinite line (Line.PointAt) where it meets the plane; false when parallel.
        public static bool LinePlane(Line line, Plane plane, out double lineParameter)
        {
            lineParameter = RhinoMath.UnsetValue;
            Vector3d d = line.To - line.From;
            double denom = plane.Normal * d;
            if (Math.Abs(denom) <= 1e-15 * d.Length) return false;
            lineParameter = (plane.Normal * (plane.Origin - line.From)) / denom;
            return true;
        }

        // Parameters of the closest points of the two infinite lines; false when they are parallel.
        public static bool LineLine(Line lineA, Line lineB, out double a, out double b)
        {
            a = b = RhinoMath.UnsetValue;
            Vector3d d1 = lineA.To - lineA.From, d2 = lineB.To - lineB.From, r = lineA.From - lineB.From;
            double aa = d1 * d1, bb = d1 * d2, cc = d2 * d2, dd = d1 * r, ee = d2 * r;
            double den = aa * cc - bb * bb;
            if (!(den > 2.220446049250313e-16 * aa * cc)) return false;
            a = (bb * ee - cc * dd) / den;
            b = (aa * ee - bb * dd) / den;
            return true;
        }

        // Point intersections of two curves: pairs of near sample points start Newton iterations on the true curves;
        // events closer than the tolerance are merged; there are no overlap events (an overlap gives point events).
        public static CurveIntersections CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance)
        {
            // The overlapTolerance argument is never read in this stub, whereas RhinoCommon uses
            // it to find overlaps and report them as overlap events.
            var events = new List<IntersectionEvent>();
            var a = curveA as NurbsCurve;
            var b = curveB as NurbsCurve;
            // If either curve is not a NurbsCurve, this stub returns an empty result; RhinoCommon
            // intersects any curve type, such as line curves and polycurves.
            if (a == null || b == null) return new CurveIntersections(events);
            double tol = Math.Max(tolerance, Tol);
            Interval da = a.Domain, db = b.Domain;
            bool closedA = a.PointAt(da.Min).DistanceTo(a.PointAt(da.Max)) <= Tol;
            bool closedB = b.PointAt(db.Min).DistanceTo(b.PointAt(db.Max)) <= Tol;
            Func<double, double, double> f = (x, y) => { Vector3d d = a.PointAt(x) - b.PointAt(y); return 0.5 * (d * d); };
            Func<double, double, double[]> eval = (x, y) =>
            {
                Vector3d[] ea = a.Evaluate(x, 2), eb = b.Evaluate(y, 2);
                Vector3d d = ea[0] - eb[0], a1 = ea[1], b1 = eb[1];
                return new[] { 0.5 * (d * d), d * a1, -(d * b1), a1 * a1 + d * ea[2], -(a1 * b1), b1 * b1 - d * eb[2], a1 * a1, -(a1 * b1), b1 * b1 };
            };
            double[] ta, tb, reachA, reachB;
            Point3d[] pa = Sample(a, out ta, out reachA), pb = Sample(b, out tb, out reachB);
            for (int i = 0; i < pa.Length; i++)
                for (int j = 0; j < pb.Length; j++)
                {
                    double r = tol + reachA[i] + reachB[j];
                    if (Math.Abs(pa[i].X - pb[j].X) > r || Math.Abs(pa[i].Y - pb[j].Y) > r || Math.Abs(pa[i].Z - pb[j].Z) > r
                        || pa[i].DistanceTo(pb[j]) > r || events.Any(e => e.PointA.DistanceTo(pa[i]) <= tol)) continue;
                    double u = ta[i], v = tb[j];
                    NurbsMath.Minimize(ref u, ref v, da, db, closedA, closedB, eval, f);
                    Point3d qa = a.PointAt(u), qb = b.PointAt(v);
                    if (qa.DistanceTo(qb) <= tol && !events.Any(e => e.PointA.DistanceTo(qa) <= tol))
                        events.Add(new IntersectionEvent(qa, qb, u, v));
                }
            return new CurveIntersections(events.OrderBy(e => e.ParameterA).ToList());
        }

        // Points at 16 or more parameters per knot span; reach: 1.5 times the longer adjacent chord.
        private static Point3d[] Sample(NurbsCurve c, out double[] prm, out double[] reach)
        {
            double t0 = c.Domain.Min, t1 = c.Domain.Max;
            List<double> knots = c.m_knots.Where(k => k >= t0 && k <= t1).Distinct().OrderBy(k => k).ToList();
            int per = Math.Max(16, 256 / Math.Max(1, knots.Count - 1));
            var ts = new List<double>();
            for (int k = 0; k + 1 < knots.Count; k++)
                for (int i = 0; i < per; i++) ts.Add(knots[k] + (knots[k + 1] - knots[k]) * i / per);
            ts.Add(t1);
            prm = ts.ToArray();
            Point3d[] pts = prm.Select(c.PointAt).ToArray();
            reach = new double[pts.Length];
            for (int i = 0; i + 1 < pts.Length; i++)
            {
                double len = 1.5 * pts[i].DistanceTo(pts[i + 1]);
                reach[i] = Math.Max(reach[i], len);
                reach[i + 1] = len;
            }
            return pts;
        }
    }
}
