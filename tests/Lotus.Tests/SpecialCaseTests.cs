/*
 * These tests drive the same components and folding classes into their edge cases. The cases cover
 * degenerate loft inputs, surfaces the unroll and sliding components reject, cylinder versus cone
 * and flip in folding, creases at the end of a patch, unsolvable vector angles, invalid
 * conic-crease parameters, and an export that is not run. Error and warning texts are read through
 * Host.Errors and Host.Warnings and matched exactly or by prefix. One case redirects Console.Out,
 * which Host makes safe by turning off parallel tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lotus.DiscrConstAngle;
using Lotus_release;
using Rhino.Geometry;
using Xunit;
using static Lotus.Tests.Host;
using static Lotus.Tests.ComponentTests;

namespace Lotus.Tests
{
    // The branches and error paths of the components and the folding classes.
    public class SpecialCaseTests
    {
        [Fact]
        public void LinearLoft_TwoSinglePointsAreAnError()
        {
            Lotus_LinearLoftComponent loft = new Lotus_LinearLoftComponent();
            // A point in both inputs leaves nothing to loft, so the component must give one error
            // and no surface item.
            List<object>[] outputs = Solve(loft, new Point3d(0, 0, 0), new Point3d(1, 0, 0));
            Assert.Single(Errors(loft));
            Assert.Empty(outputs[0]);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void LinearLoft_ASinglePointMakesAConeThatUnrollDevelops(bool apexFirst)
        {
            List<Point3d> row = Parabola(false);
            Point3d apex = new Point3d(3, 4, 2);
            List<object>[] outputs = apexFirst
                ? Solve(new Lotus_LinearLoftComponent(), apex, row)
                : Solve(new Lotus_LinearLoftComponent(), row, apex);
            Surface cone = (Surface)outputs[0][0];
            // Whichever input is the point, it becomes control row 1 and the parabola becomes row
            // 0.
            Assert.All(ControlRow(cone, 1), p => Assert.Equal(apex, p));
            Assert.Equal(row, ControlRow(cone, 0));
            NurbsSurface developed = (NurbsSurface)Solve(new LotusC_UnrollComponent(), cone)[0][0];
            Assert.True(developed.IsPlanar());
            AssertCongruent(cone, developed);
        }

        [Fact]
        public void LinearLoft_WarnsOfMisalignedOrNonCoplanarQuadsAndRevReversesPtsB()
        {
            // rowB runs the other way, so quad 0 joins rowA's first point to rowB's last.
            List<Point3d> rowA = Parabola(false), rowB = rowA.Select(p => p + new Vector3d(0, 3, 0)).Reverse().ToList();
            Lotus_LinearLoftComponent loft = new Lotus_LinearLoftComponent();
            Solve(loft, rowA, rowB);
            Assert.Contains("Quad 0 is not well-aligned. Try reversing the second curve.", Warnings(loft));

            loft = new Lotus_LinearLoftComponent();
            // The third input set to true reverses the second row, which removes the warning; row
            // 1 then equals rowB reversed.
            Surface surface = (Surface)Solve(loft, rowA, rowB, true)[0][0];
            Assert.Empty(Warnings(loft));
            Assert.Equal(rowB.AsEnumerable().Reverse(), ControlRow(surface, 1));

            // Quad k spans points k and k+1, so lifting point 2 by 0.5 breaks quads 1 and 2 only,
            // in that order.
            rowA[2] += new Vector3d(0, 0, 0.5);
            loft = new Lotus_LinearLoftComponent();
            Solve(loft, rowA, rowB, true);
            Assert.Equal(new[] { "Quad 1 is not coplanar.", "Quad 2 is not coplanar." }, Warnings(loft));
        }

        [Fact]
        public void UnrollDevelopable_RejectsAGridWithoutALinearDirectionOfTwoPoints()
        {
            foreach (int count in new[] { 2, 3 })
            {
                // Point i sits at (i / count, i % count) on z = x·y, a degree-1 grid of 2 by 2 and
                // then 3 by 3 points.
                IEnumerable<Point3d> grid = Enumerable.Range(0, count * count).Select(i => new Point3d(i / count, i % count, (i / count) * (i % count)));
                LotusC_UnrollComponent unroll = new LotusC_UnrollComponent();
                List<object>[] outputs = Solve(unroll, NurbsSurface.CreateFromPoints(grid, count, count, 1, 1));
                Assert.Single(Errors(unroll));
                // Rejection leaves a null item at output 0, not an empty list.
                Assert.Null(outputs[0][0]);
            }
        }

        [Fact]
        public void SlidingDevelopable_RejectsANonPlanarPatch()
        {
            LotusC_SlidingDevelopablesComponent sliding = new LotusC_SlidingDevelopablesComponent();
            List<object>[] outputs = Solve(sliding, Patch(false), new Point3d(2.5, 1.5, 0.8));
            // Single also checks there is exactly one error.
            Assert.StartsWith("Input surface patch not planar.", Errors(sliding).Single());
            Assert.Null(outputs[0][0]);
        }

        // The first piece's rulings run along P1 V for a cylinder and towards the apex V for a cone; flip turns them round.
        [Theory]
        [InlineData(false, false)]
        [InlineData(false, true)]
        [InlineData(true, false)]
        [InlineData(true, true)]
        public void Folding_CylinderOrConeAndFlipSetTheSecondSurface(bool cone, bool flip)
        {
            List<object>[] outputs = Solve(new LotusC_PatchToCylCone3ptComponent(), patch, p1, p2, v, cone, flip);
            AssertFolded(outputs, 3);
            Surface piece = (Surface)outputs[0][0];
            List<Point3d> crease = ControlRow(piece, 0), ends = ControlRow(piece, 1);
            int rulings = 0;
            for (int k = 0; k < crease.Count; k++)
            {
                // For a cylinder every ruling is expected parallel to v − p1; for a cone it is
                // expected toward v from its own crease point.
                Vector3d ruling = ends[k] - crease[k], expected = v - (cone ? crease[k] : p1);
                // Rulings of near-zero length have no direction to compare, so they are skipped.
                if (ruling.Length < 1e-6) continue;
                rulings++;
                Assert.Equal(flip ? Math.PI : 0, Vector3d.VectorAngle(ruling, expected), 1e-6);
            }
            // More than two rulings must be checked, so the loop cannot pass on an almost empty
            // piece.
            Assert.True(rulings > 2);
        }

        // A cylinder patch develops with its rows parallel to x, so both points unroll to one y.
        [Fact]
        public void FoldCylCone2_FoldsIntoACylinderThroughTwoPointsOfAStraightDevelopedRow()
        {
            List<Point3d> row = Parabola(false);
            // Shifting the row by (0, 3, 0) makes every ruling parallel to y.
            NurbsSurface cylinder = Loft(row, row.Select(p => p + new Vector3d(0, 3, 0)).ToList());
            Lotus_FoldCylCone2 fold = new Lotus_FoldCylCone2(cylinder, false, 2, 20, new List<double>());
            Point3d apex = new Point3d(2, 2, 3);
            Assert.True(fold.setInput(row[1], row[2], apex));
            // pts2D[0] and pts2D[2] must be as far apart as row[1] and the apex, so the
            // development keeps the distance from P1 to V.
            Assert.Equal(apex.DistanceTo(row[1]), fold.pts2D[2].DistanceTo(fold.pts2D[0]), 1e-9);
            Assert.True(fold.computeSurfacesMultiple(false));
            for (int k = 0; k < 2; k++) AssertCongruent(fold.srfs3D[k], fold.srfs2D[k]);
        }

        // The offset crease starts on the ruling nearest P1 and needs the next one, so never on the last ruling.
        [Fact]
        public void FoldCylCone_OffsetCreaseFromP1OnTheLastRuling()
        {
            Lotus_FoldCylCone fold = new Lotus_FoldCylCone(patch, false, 20);
            // Parameter 6 is the end of the patch, the last of the seven rows.
            Assert.True(fold.setInput(patch.PointAt(0.5, 6), 0.5, v));
            Assert.True(fold.computeSurfaces(false, new Vector3d(0, 0, 1), 0.1));
        }

        [Theory]
        [InlineData(1.0, 0.0, "vectors too close")]
        [InlineData(0.1, 0.1, "no solution exists")]
        public void LocateVector_SaysWhenThereIsNoAnswer(double secondX, double alpha, string message)
        {
            StringWriter console = new StringWriter();
            TextWriter standard = Console.Out;
            // The messages go through RhinoApp.WriteLine to Console.Out, so output is captured
            // there. The finally block restores the console even if Solve throws.
            Console.SetOut(console);
            List<object>[] outputs;
            try
            {
                // With secondX 1.0 both vectors are (1, 0, 0). With 0.1 the second is (0.1, 0.9,
                // 0), about 1.46 rad from the first, and no vector can be 0.1 from both, since 0.1
                // + 0.1 < 1.46.
                outputs = Solve(new LotusC_LocateVector(), new Vector3d(1, 0, 0), new Vector3d(secondX, 1 - secondX, 0), alpha, alpha);
            }
            finally
            {
                Console.SetOut(standard);
            }
            Assert.Equal(message, console.ToString().Trim());
            // With no answer, both outputs stay empty.
            Assert.Empty(outputs[0]);
            Assert.Empty(outputs[1]);
        }

        [Theory]
        [InlineData(0.5, 0.5, new[] { 0.8, 0.4, 0.0, -0.4, -0.8 }, "Development overlaps. Try increasing distances or decreasing parameter magnitutes.")]
        [InlineData(0.5, 3.0, new[] { -0.8, -0.4, 0.0, 0.4, 0.8 }, "Foldratio too large.")]
        [InlineData(1.0, 2.0, new[] { -0.8, -0.4, 0.0, 0.4, 0.8 }, "Foldratio too large.")]
        public void DiscreteConicCreases_ReportsOverlapsAndTooLargeFoldratios(double e, double foldratio, double[] parameters, string error)
        {
            DCA_ComponentNew dca = new DCA_ComponentNew();
            List<object>[] outputs = Solve(dca, e, 2.0, new[] { 1, 1 }, new[] { 1.5, 1.5 }, false, parameters, 0.5, 0.5, foldratio);
            Assert.Contains(error, Errors(dca));
            // Even with an error, output 0 still holds exactly one mesh.
            Assert.IsType<Mesh>(outputs[0].Single());
        }

        // Concentric circles; an inscribed ellipse whose repeated parameter gives two vertices in one direction.
        [Theory]
        [InlineData(0.0, 2.0, new[] { -0.8, -0.4, 0.0, 0.4, 0.8 }, 1.0)]
        [InlineData(-0.5, -2.0, new[] { -0.8, -0.4, -0.4, 0.0, 0.4, 0.8 }, 0.5)]
        public void DiscreteConicCreases_FoldsInscribedCirclesAndRepeatedSamplesRigidly(double e, double a, double[] parameters, double width)
        {
            List<object>[] outputs = Solve(new DCA_ComponentNew(), e, a, new[] { 1, 1 }, new[] { 1.5, 1.5 }, true,
                parameters, width, width, 0.5);
            AssertRigidlyFolded((Mesh)outputs[0][0], (Mesh)outputs[1][0]);
        }

        [Fact]
        public void ExportFold_WritesNothingUntilRun()
        {
            // The file name is new, so it cannot exist before the test.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".fold");
            Mesh mesh = new Mesh();
            mesh.Vertices.Add(0, 0, 0);
            mesh.Vertices.Add(1, 0, 0);
            mesh.Vertices.Add(0, 1, 0);
            mesh.Faces.AddFace(0, 1, 2);
            // The second input, false, means export is not run, so no file should be written.
            Solve(new LotusC_ExportFOLD(), mesh, false, path);
            Assert.False(File.Exists(path));
        }
    }
}
