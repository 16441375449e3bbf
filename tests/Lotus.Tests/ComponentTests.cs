/*
 * These tests run the Lotus components and folding classes through the Host helpers, one case
 * each. Solve feeds the inputs in order, computes the component, and returns one list per output.
 * The assertions check geometry rather than stored values: fixed lengths, planarity, closest-point
 * distances and angles. Folds and developments are compared by edge lengths, through
 * AssertCongruent for ruled strips and AssertRigidlyFolded for meshes. The static patch, p1, p2
 * and v are shared with SpecialCaseTests.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Lotus.DiscrConstAngle;
using Lotus_release;
using Rhino.Geometry;
using Xunit;
using static Lotus.Tests.Host;

namespace Lotus.Tests
{
    // Each test solves a component as the host does, or folds from a script, and checks the computed result.
    public class ComponentTests
    {
        /// <summary>
        /// A bent conical patch. p1 and p2 lie halfway across it at parameters 2 and 4.5 along it,
        /// and v is the third point given to the folding components.
        /// </summary>
        internal static readonly NurbsSurface patch = Patch(false);
        internal static readonly Point3d p1 = patch.PointAt(0.5, 2), p2 = patch.PointAt(0.5, 4.5), v = new Point3d(2, 1, 3);

        // Each folded 3D piece is congruent to its 2D piece, and the crease has one length in 3D and 2D.
        internal static void AssertFolded(List<object>[] outputs, int crease)
        {
            // Output 0 holds the 3D pieces and output 1 their 2D pieces, paired by index.
            Assert.Equal(2, outputs[0].Count);
            Assert.Equal(2, outputs[1].Count);
            for (int k = 0; k < 2; k++) AssertCongruent((Surface)outputs[0][k], (Surface)outputs[1][k]);
            // The crease index differs by component: the 3-point fold puts its creases at outputs
            // 3 and 4, and the tangent folds at 4 and 5.
            double length3D = Length((Curve)outputs[crease][0]);
            // This keeps a degenerate, zero-length crease from passing the equality check.
            Assert.True(length3D > 1);
            // The tolerance is 1e-3 rather than 1e-9 because Length is a 2000-segment sampled
            // estimate.
            Assert.Equal(length3D, Length((Curve)outputs[crease + 1][0]), 1e-3);
        }

        internal static void AssertCongruent(Surface a, Surface b)
        {
            // QuadLengths holds each quad's sides plus one diagonal, so matching lists mean the
            // planar quads have the same shape. A different count means the strips have different
            // numbers of rulings.
            double[] lengthsA = QuadLengths(a), lengthsB = QuadLengths(b);
            Assert.Equal(lengthsA.Length, lengthsB.Length);
            for (int i = 0; i < lengthsA.Length; i++) Assert.Equal(lengthsA[i], lengthsB[i], 1e-9);
        }

        [Fact]
        public void Loading_FindsLotusAndItsNineComponentsWithIcons()
        {
            Type[] types = typeof(LotusInfo).Assembly.GetTypes();
            // Single throws unless exactly one GH_AssemblyInfo type exists, and CreateInstance
            // needs a parameterless constructor.
            GH_AssemblyInfo info = (GH_AssemblyInfo)Activator.CreateInstance(types.Single(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t)));
            Assert.Equal("Lotus", info.Name);
            // Only public component types are counted, so internal helper components do not change
            // the expected nine.
            List<GH_Component> components = types.Where(t => t.IsPublic && typeof(GH_Component).IsAssignableFrom(t))
                .Select(t => (GH_Component)Activator.CreateInstance(t)).ToList();
            Assert.Equal(9, components.Count);
            foreach (GH_Component component in components)
            {
                Assert.Equal("Lotus", component.Category);
                Assert.Equal(new Size(24, 24), component.Icon_24x24.Size);
            }
        }

        [Fact]
        public void LinearLoft_PassesThroughBothRows()
        {
            // rowB is rowA shifted by (0.5, 3, 1), so every quad of the loft is a parallelogram.
            List<Point3d> rowA = Parabola(false), rowB = rowA.Select(p => p + new Vector3d(0.5, 3, 1)).ToList();
            NurbsSurface loft = Loft(rowA, rowB);
            foreach (Point3d p in rowA.Concat(rowB))
            {
                double u, w;
                // Each input point must be found on the surface at distance 0, which shows that
                // the loft interpolates both rows rather than just approximating them.
                Assert.True(loft.ClosestPoint(p, out u, out w));
                Assert.Equal(0, loft.PointAt(u, w).DistanceTo(p), 1e-9);
            }
        }

        [Fact]
        public void UnrollDevelopable_DevelopsIntoThePlaneKeepingLengths()
        {
            NurbsSurface developed = (NurbsSurface)Solve(new LotusC_UnrollComponent(), patch)[0][0];
            // Checking the patch first makes sure the development really flattens something.
            Assert.False(patch.IsPlanar());
            Assert.True(developed.IsPlanar());
            AssertCongruent(patch, developed);
        }

        [Fact]
        public void SlidingDevelopable_BendsThePlanarPatchKeepingLengths()
        {
            NurbsSurface planar = Patch(true);
            // The third point (2.5, 1.5, 0.8) lies off the z = 0 plane of the planar patch, so
            // bending is expected.
            NurbsSurface bent = (NurbsSurface)Solve(new LotusC_SlidingDevelopablesComponent(), planar, new Point3d(2.5, 1.5, 0.8))[0][0];
            Assert.False(bent.IsPlanar());
            AssertCongruent(planar, bent);
            // A fresh Patch(true) is compared with the input to show the component did not move
            // the control points of the surface it was given.
            Assert.Equal(ControlRow(Patch(true), 0), ControlRow(planar, 0));
        }

        [Fact]
        public void PatchToCylCone3pt_FoldsAlongACreaseThroughTwoPoints()
        {
            AssertFolded(Solve(new LotusC_PatchToCylCone3ptComponent(), patch, p1, p2, v, false, false), 3);
        }

        [Fact]
        public void PatchToCylConeTan_FoldsAtTheTangentAngleAndGivesTangents()
        {
            List<object>[] outputs = Solve(new LotusC_PatchToCylConeTanComponent(), patch, p1, 1.4, v, false, false);
            AssertFolded(outputs, 4);
            // Output 3 holds the tangent line in 3D at index 0 and in 2D at index 1.
            Line tangent3D = (Line)outputs[3][0], tangent2D = (Line)outputs[3][1];
            Assert.Equal(p1, tangent3D.From);
            // The 2D tangent must start at the first point of output 2.
            Assert.Equal((Point3d)outputs[2][0], tangent2D.From);
        }

        [Fact]
        public void PatchToCylConeScaling_FoldsWithTheScale()
        {
            // 0.9 is the scale input; this component takes no cone or flip switches.
            AssertFolded(Solve(new LotusC_PatchToCylConeTanScalingComponent(), patch, p1, 1.4, v, 0.9), 4);
        }

        [Fact]
        public void LocateVector_GivesVectorsAtBothAngles()
        {
            Vector3d v1 = new Vector3d(1, 0.2, 0.1), v2 = new Vector3d(0.3, 1, -0.2);
            // Both vectors must make 1.0 rad with v1 and 1.2 rad with v2; generally two such
            // directions exist.
            List<object>[] outputs = Solve(new LotusC_LocateVector(), v1, v2, 1.0, 1.2);
            Vector3d w1 = (Vector3d)outputs[0][0], w2 = (Vector3d)outputs[1][0];
            // The two answers must differ by more than 1e-6, so a component returning the same
            // vector twice fails.
            Assert.NotEqual(0, (w1 - w2).Length, 1e-6);
            foreach (Vector3d w in new[] { w1, w2 })
            {
                Assert.Equal(1.0, Vector3d.VectorAngle(w, v1), 1e-9);
                Assert.Equal(1.2, Vector3d.VectorAngle(w, v2), 1e-9);
            }
        }

        [Fact]
        public void DiscreteConicCreases_FoldsTheDevelopmentRigidly()
        {
            // The inputs are e 0.5, a 2.0, two int and two double lists, a false switch, five
            // parameters, the two widths 0.5 and the foldratio 0.5.
            List<object>[] outputs = Solve(new DCA_ComponentNew(), 0.5, 2.0, new[] { 1, 1 }, new[] { 1.5, 1.5 }, false,
                new[] { -0.8, -0.4, 0.0, 0.4, 0.8 }, 0.5, 0.5, 0.5);
            Mesh mesh3D = (Mesh)outputs[1][0];
            // The mesh is a 6 by 4 grid of vertices, giving 5 by 3 quads.
            Assert.Equal(6 * 4, mesh3D.Vertices.Count);
            Assert.Equal(5 * 3, mesh3D.Faces.Count);
            AssertRigidlyFolded((Mesh)outputs[0][0], mesh3D);
        }

        // mesh3D has mesh2D's faces and edge lengths, and is not flat.
        internal static void AssertRigidlyFolded(Mesh mesh2D, Mesh mesh3D)
        {
            bool folded = false;
            for (int f = 0; f < mesh2D.Faces.Count; f++)
            {
                MeshFace face = mesh2D.Faces[f];
                // Face indices must match, so the 3D mesh reuses the 2D topology vertex for
                // vertex.
                Assert.Equal(face, mesh3D.Faces[f]);
                int[] corners = { face.A, face.B, face.C, face.D };
                for (int i = 0; i < 4; i++)
                {
                    // The modulo closes the loop D to A. For a triangle C equals D, and that edge
                    // has zero length in both meshes.
                    Point3f a = mesh3D.Vertices[corners[i]], b = mesh3D.Vertices[corners[(i + 1) % 4]];
                    Point3f c = mesh2D.Vertices[corners[i]], d = mesh2D.Vertices[corners[(i + 1) % 4]];
                    // The tolerance is 1e-5 because Point3f stores single-precision coordinates.
                    Assert.Equal(Distance(c, d), Distance(a, b), 1e-5);
                    // One vertex leaving the 2D plane by more than 0.1 counts as folded; without
                    // this, an unfolded copy would pass.
                    folded |= Math.Abs(a.Z - c.Z) > 0.1;
                }
            }
            Assert.True(folded);
        }

        [Fact]
        public void ExportFold_WritesVerticesFacesAndEachEdgeWithItsAssignment()
        {
            Mesh mesh = new Mesh();
            mesh.Vertices.Add(0, 0, 0);
            mesh.Vertices.Add(1, 0, 0);
            mesh.Vertices.Add(0, 1, 0);
            mesh.Vertices.Add(1, 1, 1);
            mesh.Faces.AddFace(0, 1, 2);
            mesh.Faces.AddFace(1, 3, 2);
            // A new Guid name keeps runs from reading each other's files.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".fold");
            Solve(new LotusC_ExportFOLD(), mesh, true, path);
            Solve(new LotusC_ExportFOLD(), mesh, true, path);
            // Whitespace is stripped so the checks do not depend on indentation or line breaks.
            string fold = string.Concat(File.ReadAllText(path).Where(ch => !char.IsWhiteSpace(ch)));
            File.Delete(path);
            Assert.Contains("\"vertices_coords\":[[0,0,0],[1,0,0],[0,1,0],[1,1,1]]", fold);
            Assert.Contains("\"faces_vertices\":[[0,1,2],[1,3,2]]", fold);
            // Edges are listed per face in order of first appearance. Face 1 adds 1-3 and 3-2, and
            // its 2-1 is the existing edge 1-2.
            Assert.Contains("\"edges_vertices\":[[0,1],[1,2],[2,0],[1,3],[3,2]]", fold);
            // Only 1-2 is shared by both triangles, so it is the only edge not marked B; it is
            // expected as V.
            Assert.Contains("\"edges_assignment\":[\"B\",\"V\",\"B\",\"B\",\"B\"]", fold);
            Assert.Equal(fold.IndexOf("file_spec"), fold.LastIndexOf("file_spec")); // a second export replaces the first
        }

        // The input points in the first segment, or in the second, so that the first is folded from its far end.
        [Theory]
        [InlineData(1.0, 2.5)]
        [InlineData(4.0, 5.5)]
        public void FoldCylCone2_FoldsIntoSeveralCylindersFromAScript(double at1, double at2)
        {
            // These are the patch, two count arguments (2 and 20) and a list of two values, each
            // passed as given.
            Lotus_FoldCylCone2 fold = new Lotus_FoldCylCone2(patch, false, 2, 20, new List<double> { 0, 0.2 });
            // setInput and computeSurfacesMultiple return true on success.
            Assert.True(fold.setInput(patch.PointAt(0.5, at1), patch.PointAt(0.5, at2), v));
            Assert.True(fold.computeSurfacesMultiple(false));
            Assert.Equal(2, fold.srfs3D.Count);
            for (int k = 0; k < 2; k++) AssertCongruent(fold.srfs3D[k], fold.srfs2D[k]);
            // The test expects exactly eight ruling breaks.
            Assert.Equal(8, fold.rulingBreaks.Count);
        }

        private static double Distance(Point3f a, Point3f b)
        {
            // Point3f is widened to Point3d so distances are computed in double precision.
            return new Point3d(a.X, a.Y, a.Z).DistanceTo(new Point3d(b.X, b.Y, b.Z));
        }
    }
}
