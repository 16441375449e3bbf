using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Xunit;

// Some tests read the plug-in's command-line output, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lotus.Tests
{
    // Does the host's part: wires inputs into a component, solves it and hands back its outputs.
    internal static class Host
    {
        public static List<object>[] Solve(GH_Component component, params object[] inputs)
        {
            for (int i = 0; i < inputs.Length; i++)
            {
                IEnumerable list = inputs[i] as IEnumerable;
                // A string is IEnumerable of its chars, so it is kept whole; any other sequence
                // fills input i with one item per element. Inputs go to parameters by position, so
                // there must be no more inputs than input parameters.
                if (list != null && !(inputs[i] is string)) component.Params.Input[i].VolatileData.AddRange(list.Cast<object>());
                else component.Params.Input[i].VolatileData.Add(inputs[i]);
            }
            component.ComputeData();
            return component.Params.Output.Select(o => o.VolatileData).ToArray();
        }

        public static IList<string> Errors(GH_Component component)
        {
            return component.RuntimeMessages(GH_RuntimeMessageLevel.Error);
        }

        public static IList<string> Warnings(GH_Component component)
        {
            return component.RuntimeMessages(GH_RuntimeMessageLevel.Warning);
        }

        // Seven points of a parabola, bent in z, or lying in the XY plane.
        public static List<Point3d> Parabola(bool planar)
        {
            // z = 0.08 (i - 3)², symmetric about x = 3: 0.72 at i = 0 and i = 6, 0 at i = 3.
            return Enumerable.Range(0, 7).Select(i => planar
                ? new Point3d(i, 0.08 * (i - 3) * (i - 3), 0)
                : new Point3d(i, 0, 0.08 * (i - 3) * (i - 3))).ToList();
        }

        // A developable patch: the linear loft between a parabola and its copy halfway to an apex (part of a cone).
        public static NurbsSurface Patch(bool planar)
        {
            List<Point3d> rowA = Parabola(planar);
            Point3d apex = new Point3d(3, 6, planar ? 0 : 3);
            // Each point moves halfway to the apex. For example, (0, 0, 0.72) with apex (3, 6, 3)
            // gives (1.5, 3, 1.86).
            return Loft(rowA, rowA.Select(p => 0.5 * p + 0.5 * apex).ToList());
        }

        public static NurbsSurface Loft(List<Point3d> rowA, List<Point3d> rowB)
        {
            return (NurbsSurface)Solve(new Lotus_release.Lotus_LinearLoftComponent(), rowA, rowB)[0][0];
        }

        // The control points of a surface along its long direction, at index side (0 or 1) across.
        public static List<Point3d> ControlRow(Surface surface, int side)
        {
            NurbsSurface s = surface.ToNurbsSurface();
            // A degree-1 loft has two control points across, and this picks the index order from
            // whichever direction has them. A 2 by 2 grid counts as across U.
            bool acrossU = s.Points.CountU == 2;
            int n = acrossU ? s.Points.CountV : s.Points.CountU;
            List<Point3d> row = new List<Point3d>();
            for (int k = 0; k < n; k++)
                row.Add((acrossU ? s.Points.GetControlPoint(side, k) : s.Points.GetControlPoint(k, side)).Location);
            return row;
        }

        // The sides and a diagonal of each quad between the two control rows of a surface of degree 1:
        // equal in two surfaces when their strips of planar quads are congruent.
        public static double[] QuadLengths(Surface surface)
        {
            List<Point3d> a = ControlRow(surface, 0), b = ControlRow(surface, 1);
            // The first rung, then four lengths per quad: next rung, both sides, diagonal. That is
            // 1 + 4(n - 1) values, or 25 for seven points per row. Both rows must have the same
            // count.
            List<double> lengths = new List<double> { a[0].DistanceTo(b[0]) };
            for (int k = 1; k < a.Count; k++)
            {
                lengths.Add(a[k].DistanceTo(b[k]));
                lengths.Add(a[k].DistanceTo(a[k - 1]));
                lengths.Add(b[k].DistanceTo(b[k - 1]));
                lengths.Add(a[k].DistanceTo(b[k - 1]));
            }
            return lengths.ToArray();
        }

        public static double PolylineLength(List<Point3d> points)
        {
            // Index i of the skipped sequence is the previous point. Fewer than two points gives
            // 0.
            return points.Skip(1).Select((p, i) => p.DistanceTo(points[i])).Sum();
        }

        // Length of a curve by fine sampling.
        public static double Length(Curve curve, int n = 2000)
        {
            Interval domain = curve.Domain;
            // There are n segments over n + 1 samples, with both domain ends included.
            return PolylineLength(Enumerable.Range(0, n + 1).Select(i => curve.PointAt(domain.Min + (domain.Max - domain.Min) * i / n)).ToList());
        }
    }
}
