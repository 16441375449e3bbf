// Stand-in for RhinoCommon: Surface, NurbsSurface and its control points, written for the Lotus plug-in.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    public abstract class Surface : GeometryBase
    {
        internal Surface() { }

        public abstract Interval Domain(int direction);
        public abstract bool SetDomain(int direction, Interval domain);
        public abstract int Degree(int direction);
        public abstract Surface Transpose();
        public abstract NurbsSurface ToNurbsSurface();
        public abstract Point3d PointAt(double u, double v);
        public abstract Vector3d NormalAt(double u, double v);
        public abstract bool ClosestPoint(Point3d testPoint, out double u, out double v);
        public abstract bool IsPlanar();
        public abstract bool TryGetPlane(out Plane plane);

        // NurbsSurface from the curve (v = 0; u along the curve, with its knots) to the apex (v = 1), degree 1 in v.
        public static Surface CreateExtrusionToPoint(Curve profile, Point3d apexPoint)
        {
            var c = profile as NurbsCurve;
            // If the profile is not a NurbsCurve, this stub returns null; RhinoCommon builds the
            // extrusion from any curve type.
            if (c == null) return null;
            int n = c.m_points.Length;
            var cv = new Point3d[n, 2];
            double[,] w = c.m_weights == null ? null : new double[n, 2];
            for (int i = 0; i < n; i++)
            {
                cv[i, 0] = c.m_points[i];
                cv[i, 1] = apexPoint;
                if (w != null) w[i, 0] = w[i, 1] = c.m_weights[i]; // same weights keep the rulings straight
            }
            return new NurbsSurface(c.m_degree, 1, (double[])c.m_knots.Clone(), new double[] { 0, 0, 1, 1 }, cv, w);
        }
    }

    /// <summary>
    /// This stub's ControlPoint holds only a location; RhinoCommon's ControlPoint also carries the
    /// point's weight.
    /// </summary>
    public struct ControlPoint
    {
        private readonly Point3d m_location;

        internal ControlPoint(Point3d location) { m_location = location; }

        public Point3d Location { get { return m_location; } }
    }

    // Clamped NURBS surface of any degree; control point [i, j] is at u-index i, v-index j.
    public class NurbsSurface : Surface
    {
        internal int[] m_deg;          // degrees in u (0) and v (1)
        internal double[][] m_knots;   // full clamped knot vectors in u and v
        internal Point3d[,] m_cv;
        internal double[,] m_w;        // null when not rational

        internal NurbsSurface(int degreeU, int degreeV, double[] knotsU, double[] knotsV, Point3d[,] cv, double[,] weights)
        {
            m_deg = new[] { degreeU, degreeV };
            m_knots = new[] { knotsU, knotsV };
            m_cv = cv;
            m_w = weights;
        }

        public NurbsSurface(NurbsSurface other)
            : this(other.m_deg[0], other.m_deg[1], (double[])other.m_knots[0].Clone(), (double[])other.m_knots[1].Clone(),
                   (Point3d[,])other.m_cv.Clone(), other.m_w == null ? null : (double[,])other.m_w.Clone())
        {
        }

        public NurbsSurfacePointList Points { get { return new NurbsSurfacePointList(this); } }

        private int Count(int dir) { return m_cv.GetLength(dir); }

        public override int Degree(int direction) { return m_deg[direction]; }

        public override Interval Domain(int direction)
        {
            return new Interval(m_knots[direction][m_deg[direction]], m_knots[direction][Count(direction)]);
        }

        // Maps the knots affinely onto the (increasing) interval.
        public override bool SetDomain(int direction, Interval domain)
        {
            if (direction < 0 || direction > 1 || !(domain.m_t0 < domain.m_t1)) return false;
            double[] k = m_knots[direction];
            double a = k[m_deg[direction]], b = k[Count(direction)], t0 = domain.m_t0, t1 = domain.m_t1;
            for (int i = 0; i < k.Length; i++)
                k[i] = k[i] <= a ? t0 : k[i] >= b ? t1 : t0 + (k[i] - a) * (t1 - t0) / (b - a);
            return true;
        }

        public override Surface Transpose()
        {
            int nu = Count(0), nv = Count(1);
            var cv = new Point3d[nv, nu];
            double[,] w = m_w == null ? null : new double[nv, nu];
            for (int i = 0; i < nu; i++)
                for (int j = 0; j < nv; j++)
                {
                    cv[j, i] = m_cv[i, j];
                    if (w != null) w[j, i] = m_w[i, j];
                }
            return new NurbsSurface(m_deg[1], m_deg[0], (double[])m_knots[1].Clone(), (double[])m_knots[0].Clone(), cv, w);
        }

        public override NurbsSurface ToNurbsSurface() { return new NurbsSurface(this); }

        public override Point3d PointAt(double u, double v) { return (Point3d)Evaluate(u, v, 0)[0]; }

        // Unit normal Su x Sv; at a degenerate point (e.g. a cone apex) the parameters are nudged inwards.
        public override Vector3d NormalAt(double u, double v)
        {
            Interval du = Domain(0), dv = Domain(1);
            double cu = 0.5 * (du.Min + du.Max), cv = 0.5 * (dv.Min + dv.Max);
            foreach (double f in new[] { 0, 1e-9, 1e-7, 1e-5, 1e-3, 1e-1 })
            {
                Vector3d[] d = Evaluate(u + f * (cu - u), v + f * (cv - v), 1);
                Vector3d n = Vector3d.CrossProduct(d[1], d[2]);
                double size = d[1].Length + d[2].Length;
                if (n.Length > 1e-10 * size * size && n.Unitize()) return n;
            }
            return new Vector3d();
        }

        // Search over a grid, then Newton iterations from its best local minima; parameters stay in the domain.
        public override bool ClosestPoint(Point3d testPoint, out double u, out double v)
        {
            // Only the six lowest local minima of the sample grid are refined, so on a surface
            // with narrow features a nearer point between grid samples can be missed;
            // RhinoCommon's ClosestPoint searches for the true nearest point.
            Interval du = Domain(0), dv = Domain(1);
            int gu = Math.Max(30, 4 * Count(0)), gv = Math.Max(30, 4 * Count(1));
            Func<double, double, double> f = (a, b) => { Vector3d r = PointAt(a, b) - testPoint; return 0.5 * (r * r); };
            Func<double, double, double[]> eval = (a, b) =>
            {
                Vector3d[] d = Evaluate(a, b, 2);
                Vector3d r = d[0] - (Vector3d)testPoint, su = d[1], sv = d[2];
                return new[] { 0.5 * (r * r), r * su, r * sv, su * su + r * d[3], su * sv + r * d[4], sv * sv + r * d[5], su * su, su * sv, sv * sv };
            };
            var g = new double[gu + 1, gv + 1];
            for (int i = 0; i <= gu; i++)
                for (int j = 0; j <= gv; j++) g[i, j] = f(Lerp(du, i, gu), Lerp(dv, j, gv));
            var starts = new List<int[]>();
            for (int i = 0; i <= gu; i++)
                for (int j = 0; j <= gv; j++)
                {
                    bool min = true;
                    for (int a = Math.Max(0, i - 1); a <= Math.Min(gu, i + 1); a++)
                        for (int b = Math.Max(0, j - 1); b <= Math.Min(gv, j + 1); b++) min &= g[a, b] >= g[i, j];
                    if (min) starts.Add(new[] { i, j });
                }
            u = du.Min; v = dv.Min;
            double best = double.MaxValue;
            foreach (int[] st in starts.OrderBy(s => g[s[0], s[1]]).Take(6))
            {
                double a = Lerp(du, st[0], gu), b = Lerp(dv, st[1], gv);
                NurbsMath.Minimize(ref a, ref b, du, dv, false, false, eval, f);
                if (f(a, b) < best) { best = f(a, b); u = a; v = b; }
            }
            return best < double.MaxValue;
        }

        private static double Lerp(Interval d, int i, int n) { return i == n ? d.Max : d.Min + i * (d.Max - d.Min) / n; }

        // True when all control points lie within 2^-32 of one plane.
        public override bool IsPlanar()
        {
            Vector3d n;
            return FitControlPlane(out n);
        }

        private bool FitControlPlane(out Vector3d normal)
        {
            Point3d[] pts = m_cv.Cast<Point3d>().ToArray();
            Point3d o;
            NurbsMath.FitPlane(pts, out o, out normal);
            Vector3d nn = normal;
            return pts.All(p => Math.Abs((p - o) * nn) <= RhinoMath.ZeroTolerance);
        }

        // Plane of a planar surface: origin at the domain midpoint, normal along the surface normal there.
        public override bool TryGetPlane(out Plane plane)
        {
            plane = new Plane();
            Vector3d n;
            if (!FitControlPlane(out n)) return false;
            Interval du = Domain(0), dv = Domain(1);
            double um = 0.5 * (du.Min + du.Max), vm = 0.5 * (dv.Min + dv.Max);
            if (NormalAt(um, vm) * n < 0) n = -n;
            plane = new Plane(PointAt(um, vm), n);
            return true;
        }

        internal override bool ApplyTransform(Transform xform)
        {
            for (int i = 0; i < Count(0); i++)
                for (int j = 0; j < Count(1); j++) m_cv[i, j].Transform(xform);
            return true;
        }

        // { S, Su, Sv, Suu, Suv, Svv }, derivatives above order nd (<= 2) left zero; quotient rule for weights.
        internal Vector3d[] Evaluate(double u, double v, int nd)
        {
            int pu = m_deg[0], pv = m_deg[1];
            int spanU = NurbsMath.FindSpan(Count(0), pu, u, m_knots[0]), spanV = NurbsMath.FindSpan(Count(1), pv, v, m_knots[1]);
            double[,] Nu = NurbsMath.Ders(spanU, u, pu, nd, m_knots[0]), Nv = NurbsMath.Ders(spanV, v, pv, nd, m_knots[1]);
            var A = new Vector3d[3, 3];
            var W = new double[3, 3];
            for (int a = 0; a <= pu; a++)
                for (int b = 0; b <= pv; b++)
                {
                    int i = spanU - pu + a, j = spanV - pv + b;
                    double w = m_w == null ? 1 : m_w[i, j];
                    for (int k = 0; k <= nd; k++)
                        for (int l = 0; k + l <= nd; l++)
                        {
                            double c = Nu[k, a] * Nv[l, b] * w;
                            A[k, l] = A[k, l] + c * (Vector3d)m_cv[i, j];
                            W[k, l] += c;
                        }
                }
            double iw = 1 / W[0, 0];
            Vector3d s = iw * A[0, 0];
            Vector3d su = iw * (A[1, 0] - W[1, 0] * s), sv = iw * (A[0, 1] - W[0, 1] * s);
            return new[] { s, su, sv, iw * (A[2, 0] - 2 * W[1, 0] * su - W[2, 0] * s),
                iw * (A[1, 1] - W[1, 0] * sv - W[0, 1] * su - W[1, 1] * s), iw * (A[0, 2] - 2 * W[0, 1] * sv - W[0, 2] * s) };
        }

        // Interpolates the grid (point [i * vCount + j] at u-index i, v-index j): chord-length parameters averaged over
        // the rows, averaged knots (Piegl and Tiller A9.4); domain [0, 1] in both directions. Null when the system is
        // singular; the callers build open surfaces only.
        public static NurbsSurface CreateThroughPoints(IEnumerable<Point3d> points, int uCount, int vCount, int uDegree, int vDegree, bool uClosed, bool vClosed)
        {
            // The uClosed and vClosed arguments are ignored in this stub, so the result is always
            // an open surface; RhinoCommon builds a surface that is closed in a direction when its
            // flag is set.
            Point3d[,] q = ToGrid(points, uCount, vCount);
            if (q == null) return null;
            int nu = q.GetLength(0), nv = q.GetLength(1);
            int pu = Math.Max(1, Math.Min(uDegree, nu - 1)), pv = Math.Max(1, Math.Min(vDegree, nv - 1));
            double[] up = GridParameters(q, 0), vp = GridParameters(q, 1);
            double[] U = NurbsMath.AveragedKnots(up, pu), V = NurbsMath.AveragedKnots(vp, pv);
            Point3d[][] r = NurbsMath.Interpolate(Lines(q, 1), vp, V, pv);
            Point3d[][] c = r == null ? null : NurbsMath.Interpolate(Lines(FromLines(r, 1), 0), up, U, pu);
            return c == null ? null : new NurbsSurface(pu, pv, U, V, FromLines(c, 0), null);
        }

        // The grid (point [i * vCount + j] at u-index i, v-index j) is the control net; clamped uniform knots, domain
        // [0, count - degree] in each direction.
        public static NurbsSurface CreateFromPoints(IEnumerable<Point3d> points, int uCount, int vCount, int uDegree, int vDegree)
        {
            Point3d[,] cv = ToGrid(points, uCount, vCount);
            if (cv == null) return null;
            int pu = Math.Max(1, Math.Min(uDegree, uCount - 1)), pv = Math.Max(1, Math.Min(vDegree, vCount - 1));
            return new NurbsSurface(pu, pv, NurbsMath.UniformKnots(uCount, pu), NurbsMath.UniformKnots(vCount, pv), cv, null);
        }

        private static Point3d[,] ToGrid(IEnumerable<Point3d> points, int uCount, int vCount)
        {
            Point3d[] pts = points == null ? null : points.ToArray();
            if (pts == null || uCount < 2 || vCount < 2 || pts.Length != uCount * vCount) return null;
            var q = new Point3d[uCount, vCount];
            for (int i = 0; i < uCount; i++)
                for (int j = 0; j < vCount; j++) q[i, j] = pts[i * vCount + j];
            return q;
        }

        // The lines of the grid running in direction dir (dir 1: one line along v per u-index).
        private static Point3d[][] Lines(Point3d[,] q, int dir)
        {
            int n = q.GetLength(dir), m = q.GetLength(1 - dir);
            var res = new Point3d[m][];
            for (int l = 0; l < m; l++)
            {
                res[l] = new Point3d[n];
                for (int k = 0; k < n; k++) res[l][k] = dir == 0 ? q[k, l] : q[l, k];
            }
            return res;
        }

        private static Point3d[,] FromLines(Point3d[][] lines, int dir)
        {
            int m = lines.Length, n = lines[0].Length;
            var q = dir == 0 ? new Point3d[n, m] : new Point3d[m, n];
            for (int l = 0; l < m; l++)
                for (int k = 0; k < n; k++)
                    if (dir == 0) q[k, l] = lines[l][k]; else q[l, k] = lines[l][k];
            return q;
        }

        // Chord-length parameters in direction dir, averaged over the lines that are not a single point.
        private static double[] GridParameters(Point3d[,] q, int dir)
        {
            int n = q.GetLength(dir), used = 0;
            var sum = new double[n];
            foreach (Point3d[] line in Lines(q, dir))
            {
                double len = 0;
                for (int k = 1; k < n; k++) len += line[k].DistanceTo(line[k - 1]);
                if (!(len > 0)) continue;
                double[] t = NurbsMath.ChordParameters(line);
                for (int k = 0; k < n; k++) sum[k] += t[k];
                used++;
            }
            for (int k = 0; k < n; k++) sum[k] = used > 0 ? sum[k] / used : (double)k / (n - 1);
            sum[0] = 0; sum[n - 1] = 1;
            return sum;
        }
    }
}

namespace Rhino.Geometry.Collections
{
    public class NurbsSurfacePointList
    {
        private readonly NurbsSurface m_surface;

        internal NurbsSurfacePointList(NurbsSurface surface) { m_surface = surface; }

        public int CountU { get { return m_surface.m_cv.GetLength(0); } }
        public int CountV { get { return m_surface.m_cv.GetLength(1); } }

        /// <summary>
        /// The weight of a rational surface is not passed on here, so callers see only the
        /// Cartesian location, unlike RhinoCommon, where the returned control point includes its
        /// weight.
        /// </summary>
        public ControlPoint GetControlPoint(int u, int v) { return new ControlPoint(m_surface.m_cv[u, v]); }
    }
}
