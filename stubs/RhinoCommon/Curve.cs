// Stand-in for RhinoCommon: GeometryBase, Curve, NurbsCurve and the B-spline arithmetic they share, written for the Lotus plug-in.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public abstract class GeometryBase
    {
        internal GeometryBase() { }

        public bool Transform(Transform xform) { return ApplyTransform(xform); }

        internal abstract bool ApplyTransform(Transform xform);
    }

    public abstract class Curve : GeometryBase
    {
        internal Curve() { }

        public abstract Interval Domain { get; }

        public abstract Point3d PointAt(double t);

        // The points are the control points; clamped uniform knots, domain [0, count - degree].
        public static Curve CreateControlPointCurve(IEnumerable<Point3d> points, int degree)
        {
            if (points == null) return null;
            Point3d[] pts = points.ToArray();
            if (pts.Length < 2) return null;
            int p = Math.Max(1, Math.Min(degree, pts.Length - 1));
            return new NurbsCurve(p, NurbsMath.UniformKnots(pts.Length, p), pts, null);
        }

        // Global interpolation through the points (Piegl and Tiller 9.2.1): chord-length parameters normalised to the
        // domain [0, 1], averaged knots. Consecutive duplicates are dropped first.
        public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree)
        {
            if (points == null) return null;
            var pts = new List<Point3d>();
            foreach (Point3d q in points)
                if (pts.Count == 0 || q.DistanceTo(pts[pts.Count - 1]) > RhinoMath.ZeroTolerance) pts.Add(q);
            if (pts.Count < 2) return null;
            int p = Math.Max(1, Math.Min(degree, pts.Count - 1));
            double[] prm = NurbsMath.ChordParameters(pts);
            double[] knots = NurbsMath.AveragedKnots(prm, p);
            Point3d[][] cps = NurbsMath.Interpolate(new[] { pts.ToArray() }, prm, knots, p);
            return cps == null ? null : new NurbsCurve(p, knots, cps[0], null);
        }
    }

    // Clamped NURBS curve of any degree, rational when weights are given.
    public class NurbsCurve : Curve
    {
        internal readonly int m_degree;
        internal readonly double[] m_knots;   // full clamped knot vector, count + degree + 1 values
        internal readonly Point3d[] m_points;
        internal readonly double[] m_weights; // null when not rational

        internal NurbsCurve(int degree, double[] knots, Point3d[] points, double[] weights)
        {
            m_degree = degree; m_knots = knots; m_points = points; m_weights = weights;
        }

        public override Interval Domain
        {
            get { return new Interval(m_knots[m_degree], m_knots[m_points.Length]); }
        }

        public override Point3d PointAt(double t) { return (Point3d)Evaluate(t, 0)[0]; }

        // { C, C', C'' }, derivatives above order nd (<= 2) left zero; quotient rule on the homogeneous sums.
        internal Vector3d[] Evaluate(double t, int nd)
        {
            int p = m_degree;
            int span = NurbsMath.FindSpan(m_points.Length, p, t, m_knots);
            double[,] N = NurbsMath.Ders(span, t, p, nd, m_knots);
            var A = new Vector3d[3];
            var W = new double[3];
            for (int j = 0; j <= p; j++)
            {
                int i = span - p + j;
                double w = m_weights == null ? 1 : m_weights[i];
                for (int k = 0; k <= nd; k++)
                {
                    A[k] = A[k] + (N[k, j] * w) * (Vector3d)m_points[i];
                    W[k] += N[k, j] * w;
                }
            }
            Vector3d c = (1 / W[0]) * A[0], d1 = (1 / W[0]) * (A[1] - W[1] * c);
            return new[] { c, d1, (1 / W[0]) * (A[2] - 2 * W[1] * d1 - W[2] * c) };
        }

        internal override bool ApplyTransform(Transform xform)
        {
            for (int i = 0; i < m_points.Length; i++) m_points[i].Transform(xform);
            return true;
        }
    }

    internal static class NurbsMath
    {
        // Knot span index i with U[i] <= u < U[i+1], clamped to the valid spans (Piegl and Tiller A2.1).
        internal static int FindSpan(int count, int p, double u, double[] U)
        {
            int n = count - 1;
            if (u >= U[n + 1]) return n;
            if (u <= U[p]) return p;
            int low = p, high = n + 1, mid = (low + high) / 2;
            while (u < U[mid] || u >= U[mid + 1])
            {
                if (u < U[mid]) high = mid; else low = mid;
                mid = (low + high) / 2;
            }
            return mid;
        }

        // Derivatives of order 0..nd of the basis functions N_{span-p+j, p} (j = 0..p) at u: result[k, j].
        internal static double[,] Ders(int span, double u, int p, int nd, double[] U)
        {
            var res = new double[nd + 1, p + 1];
            for (int k = 0; k <= Math.Min(nd, p); k++)
            {
                double[] d = Deriv(span, u, p, k, U);
                for (int j = 0; j <= p; j++) res[k, j] = d[j];
            }
            return res;
        }

        // k-th derivative of N_{span-q+j, q}: Cox-de Boor triangle (Piegl and Tiller A2.2) for k = 0, else
        // N'_{i,q} = q (N_{i,q-1} / (U[i+q] - U[i]) - N_{i+1,q-1} / (U[i+q+1] - U[i+1])).
        private static double[] Deriv(int span, double u, int q, int k, double[] U)
        {
            var N = new double[q + 1];
            if (k == 0)
            {
                var left = new double[q + 1];
                var right = new double[q + 1];
                N[0] = 1;
                for (int j = 1; j <= q; j++)
                {
                    left[j] = u - U[span + 1 - j];
                    right[j] = U[span + j] - u;
                    double saved = 0;
                    for (int r = 0; r < j; r++)
                    {
                        double temp = N[r] / (right[r + 1] + left[j - r]);
                        N[r] = saved + right[r + 1] * temp;
                        saved = left[j - r] * temp;
                    }
                    N[j] = saved;
                }
                return N;
            }
            double[] L = Deriv(span, u, q - 1, k - 1, U); // L[j] belongs to N_{span-q+1+j, q-1}
            for (int j = 0; j <= q; j++)
            {
                int i = span - q + j;
                double da = U[i + q] - U[i], db = U[i + q + 1] - U[i + 1];
                N[j] = q * ((j > 0 && da > 0 ? L[j - 1] / da : 0) - (j < q && db > 0 ? L[j] / db : 0));
            }
            return N;
        }

        // Clamped uniform knots 0..count-p (count + p + 1 values).
        internal static double[] UniformKnots(int count, int p)
        {
            var U = new double[count + p + 1];
            for (int i = 0; i < U.Length; i++) U[i] = Math.Max(0, Math.Min(count - p, i - p));
            return U;
        }

        // Normalised chord-length parameters in [0, 1]; uniform when all points coincide.
        internal static double[] ChordParameters(IList<Point3d> pts)
        {
            int m = pts.Count;
            var t = new double[m];
            double total = 0;
            for (int k = 1; k < m; k++) total += pts[k].DistanceTo(pts[k - 1]);
            double acc = 0;
            for (int k = 1; k < m; k++)
            {
                acc += pts[k].DistanceTo(pts[k - 1]);
                t[k] = total > 0 ? acc / total : (double)k / (m - 1);
            }
            t[m - 1] = 1;
            return t;
        }

        // Clamped knots by averaging the parameters (Piegl and Tiller 9.8).
        internal static double[] AveragedKnots(double[] prm, int p)
        {
            int m = prm.Length;
            var U = new double[m + p + 1];
            for (int i = 0; i <= p; i++) { U[i] = prm[0]; U[m + i] = prm[m - 1]; }
            for (int j = 1; j <= m - 1 - p; j++)
            {
                double s = 0;
                for (int i = j; i < j + p; i++) s += prm[i];
                U[j + p] = s / p;
            }
            return U;
        }

        // Control points of the curves (same parameters and knots) through each data row; null if singular.
        internal static Point3d[][] Interpolate(Point3d[][] rows, double[] prm, double[] U, int p)
        {
            int m = prm.Length, r = rows.Length;
            var A = new double[m, m];
            for (int k = 0; k < m; k++)
            {
                int span = FindSpan(m, p, prm[k], U);
                double[,] N = Ders(span, prm[k], p, 0, U);
                for (int j = 0; j <= p; j++) A[k, span - p + j] = N[0, j];
            }
            var B = new double[m, 3 * r];
            for (int k = 0; k < m; k++)
                for (int c = 0; c < r; c++)
                {
                    B[k, 3 * c] = rows[c][k].X; B[k, 3 * c + 1] = rows[c][k].Y; B[k, 3 * c + 2] = rows[c][k].Z;
                }
            if (!Solve(A, B)) return null;
            var res = new Point3d[r][];
            for (int c = 0; c < r; c++)
            {
                res[c] = new Point3d[m];
                for (int k = 0; k < m; k++) res[c][k] = new Point3d(B[k, 3 * c], B[k, 3 * c + 1], B[k, 3 * c + 2]);
            }
            return res;
        }

        // Gaussian elimination with partial pivoting; B is overwritten by the solution.
        private static bool Solve(double[,] A, double[,] B)
        {
            int n = A.GetLength(0), nr = B.GetLength(1);
            for (int c = 0; c < n; c++)
            {
                int piv = c;
                for (int i = c + 1; i < n; i++) if (Math.Abs(A[i, c]) > Math.Abs(A[piv, c])) piv = i;
                if (!(Math.Abs(A[piv, c]) >= 1e-14)) return false; // singular (or NaN)
                if (piv != c)
                {
                    for (int j = 0; j < n; j++) { double t = A[c, j]; A[c, j] = A[piv, j]; A[piv, j] = t; }
                    for (int j = 0; j < nr; j++) { double t = B[c, j]; B[c, j] = B[piv, j]; B[piv, j] = t; }
                }
                for (int i = c + 1; i < n; i++)
                {
                    double f = A[i, c] / A[c, c];
                    if (f == 0) continue;
                    for (int j = c; j < n; j++) A[i, j] -= f * A[c, j];
                    for (int j = 0; j < nr; j++) B[i, j] -= f * B[c, j];
                }
            }
            for (int c = n - 1; c >= 0; c--)
                for (int j = 0; j < nr; j++)
                {
                    double s = B[c, j];
                    for (int k = c + 1; k < n; k++) s -= A[c, k] * B[k, j];
                    B[c, j] = s / A[c, c];
                }
            return true;
        }

        // Plane through the centroid; the normal spans the null space of the covariance matrix (largest cross product
        // of its rows), which is the least-squares normal for (nearly) coplanar points.
        internal static void FitPlane(IList<Point3d> pts, out Point3d origin, out Vector3d normal)
        {
            var c = new Vector3d();
            foreach (Point3d p in pts) c = c + (Vector3d)p;
            origin = (Point3d)((1.0 / Math.Max(1, pts.Count)) * c);
            var rows = new Vector3d[3];
            foreach (Point3d p in pts)
            {
                Vector3d d = p - origin;
                rows[0] = rows[0] + d.X * d; rows[1] = rows[1] + d.Y * d; rows[2] = rows[2] + d.Z * d;
            }
            Vector3d best = new Vector3d(), line = new Vector3d();
            for (int i = 0; i < 3; i++)
            {
                Vector3d x = Vector3d.CrossProduct(rows[i], rows[(i + 1) % 3]);
                if (x.Length > best.Length) best = x;
                if (rows[i].Length > line.Length) line = rows[i];
            }
            double tr = rows[0].X + rows[1].Y + rows[2].Z;
            if (best.Length > 1e-14 * tr * tr) normal = best;
            else normal = line.Length > 0 ? new Plane(origin, line).XAxis : new Vector3d(0, 0, 1); // collinear or one point
            normal.Unitize();
        }

        // Damped, projected Newton minimisation of f(u, v) over a box (a wrapped parameter is periodic). eval returns {
        // f, fu, fv, fuu, fuv, fvv, juu, juv, jvv }: value, gradient, Hessian, and its Gauss-Newton part as fallback.
        internal static void Minimize(ref double u, ref double v, Interval du, Interval dv, bool wrapU, bool wrapV,
                                      Func<double, double, double[]> eval, Func<double, double, double> f)
        {
            for (int iter = 0; iter < 100; iter++)
            {
                double[] e = eval(u, v);
                bool fixU = !wrapU && ((u <= du.Min && e[1] > 0) || (u >= du.Max && e[1] < 0));
                bool fixV = !wrapV && ((v <= dv.Min && e[2] > 0) || (v >= dv.Max && e[2] < 0));
                if (fixU && fixV) break;
                double su = 0, sv = 0;
                for (int pass = 0; pass < 3; pass++)
                {
                    if (pass == 2) // scaled gradient step
                    {
                        su = fixU || !(e[6] > 0) ? 0 : -e[1] / e[6];
                        sv = fixV || !(e[8] > 0) ? 0 : -e[2] / e[8];
                        break;
                    }
                    double huu = e[3 + 3 * pass], huv = e[4 + 3 * pass], hvv = e[5 + 3 * pass], det = huu * hvv - huv * huv;
                    if (fixU) { if (hvv > 0) { sv = -e[2] / hvv; break; } }
                    else if (fixV) { if (huu > 0) { su = -e[1] / huu; break; } }
                    else if (huu > 0 && det > 1e-14 * huu * hvv)
                    {
                        su = -(hvv * e[1] - huv * e[2]) / det;
                        sv = -(huu * e[2] - huv * e[1]) / det;
                        break;
                    }
                }
                double nu = u, nv = v;
                bool accepted = false;
                for (double t = 1; t > 1e-12 && !accepted; t *= 0.5)
                {
                    nu = Clamp(u + t * su, du, wrapU);
                    nv = Clamp(v + t * sv, dv, wrapV);
                    accepted = f(nu, nv) <= e[0];
                }
                if (!accepted) break;
                bool done = Math.Abs(nu - u) <= 1e-15 * (du.Max - du.Min) && Math.Abs(nv - v) <= 1e-15 * (dv.Max - dv.Min);
                u = nu; v = nv;
                if (done || e[0] == 0) break;
            }
        }

        internal static double Clamp(double t, Interval d, bool wrap)
        {
            double len = d.Max - d.Min;
            if (wrap && (t < d.Min || t > d.Max))
            {
                t = d.Min + (t - d.Min) % len;
                if (t < d.Min) t += len;
            }
            return Math.Max(d.Min, Math.Min(d.Max, t));
        }
    }
}
