/*
 * Builds a ruled surface of degree 1 from two rows of points, or a cone-like extrusion when one
 * row holds a single point. SolveInstance optionally reverses the second row, then pads the
 * shorter row by repeating its last point so both rows have the same length. It warns about quads
 * that are not planar or whose rows run in opposite directions. The two padded rows become the two
 * rows of a 2 by n control point grid, so each strip between consecutive points is flat only when
 * its four corners are coplanar.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;

namespace Lotus_release
{
    public class Lotus_LinearLoftComponent : GH_Component
    {

        public Lotus_LinearLoftComponent()
          : base("Lotus Linear Loft", "LinearLoft", "Constructs a linear loft between two set of coplanar points.", "Lotus", "Util") { }


        public override Grasshopper.Kernel.GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.primary;
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("PtsA", "PtsA", "The first array of points.", GH_ParamAccess.list);
            pManager.AddPointParameter("PtsB", "PtsB", "The second array of points.", GH_ParamAccess.list);
             
            pManager.AddBooleanParameter("rev", "rev", "If true, the points in ptsB will be reversed.", GH_ParamAccess.item);
           
            pManager[2].Optional = true;

        }


        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddSurfaceParameter("Srf", "Srf", "Upon success, the linear surface obtained by lofting PtsA and PtsB.", GH_ParamAccess.item);
        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {


            //assign inputs to variables
            List<Point3d> ptsA = new List<Point3d>();
            List<Point3d> ptsB = new List<Point3d>();
            bool rev = false;
            DA.GetDataList(0, ptsA);
            DA.GetDataList(1, ptsB);
            DA.GetData(2, ref rev);
            int n = 0;

            if (rev)
            {
                // Reversal happens before every check, so the alignment test below judges the
                // reversed order.
                ptsB.Reverse();
            }

            //check if lofting is degenerate
            if (ptsA.Count == 1 && ptsB.Count == 1)
            {
                // When both inputs are single points, no output is set.
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "At least one input needs to be a list of at least two points.");
            }

            else
            {
                Surface loftSrf;

                //make cone if only one point and list of points
                if (ptsA.Count == 1)
                {

                    Curve crv1 = Rhino.Geometry.Curve.CreateControlPointCurve(ptsB, 1);

                    // The polyline through B is extruded to A's only point, which becomes the apex
                    // of a cone.
                    loftSrf = Surface.CreateExtrusionToPoint(crv1, ptsA[0]);
                }
                else if (ptsB.Count == 1)
                {
                    Curve crv1 = Curve.CreateControlPointCurve(ptsA, 1);
                    loftSrf = Surface.CreateExtrusionToPoint(crv1, ptsB[0]);
                }

                //make linear loft between two point lists.
                else
                {
                    //check if the polyline sizes differ but still can be aligned
                    int alen = ptsA.Count;
                    int blen = ptsB.Count;

                    //n is the number of quads including degenerate ones on the borders
                    n = Math.Max(alen, blen);

                    //now copy a and b to CorrHor and append the vertices to make a congruent pair of rows
                    Point3d[] CorrHor = new Point3d[2 * n];
                    // The grid is stored as two consecutive blocks: A at indices 0 to n-1, B at n
                    // to 2n-1.
                    ptsA.CopyTo(CorrHor, 0);
                    ptsB.CopyTo(CorrHor, n);

                    // Only one of these two loops runs. Example: A with 3 points and B with 5
                    // gives n = 5, and CorrHor[3] and CorrHor[4] both repeat A[2], so the last
                    // quads collapse to triangles.
                    for (int i = alen; i < blen; i++)
                        CorrHor[i] = ptsA[alen - 1];
                    for (int i = blen; i < alen; i++)
                        CorrHor[n + i] = ptsB[blen - 1];

                    //now we have two congruent rows, check that the lines don't cross!
                    for (int s = 0; s < Math.Min(alen, blen) - 1; s++)
                    {

                        //points CCW s1=s      s2=s+1
                        //      n+s+1 <- n+s
                        //      ^        ^

                        Point3d s1 = CorrHor[s];
                        // Only quads between original points are tested; the padded border quads
                        // are skipped because the loop stops at min(alen, blen) - 1.
                        Point3d s2 = CorrHor[s + 1];
                        Point3d s3 = CorrHor[n + s];
                        Point3d s4 = CorrHor[n + s + 1];

                        // The order s1, s2, s4, s3 walks the quad's boundary rather than crossing
                        // its diagonal.
                        Point3d[] QuadCoords = new Point3d[4] { s1, s2, s4, s3 };


                        if (!Point3d.ArePointsCoplanar(QuadCoords, 0.00001))
                        {
                            this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Quad " + s + " is not coplanar.");
                        }

                        // vEdge is the normal of triangle s1, s2, s3, and turning the rung s3 - s1
                        // by 90 degrees about it gives a direction in that plane perpendicular to
                        // the rung.
                        Vector3d vEdge = Vector3d.CrossProduct(s2 - s1, s3 - s1);
                        Vector3d rnHor = s3 - s1;
                        rnHor.Transform(Transform.Rotation(Math.PI / 2, vEdge, new Point3d(0, 0, 0)));

                        // rec1 and rec2 are the components of the two row edges along that
                        // direction, and opposite signs mean the rows run opposite ways. Example:
                        // A = (0,0,0),(1,0,0) and B = (0,1,0),(1,1,0) give rnHor = (-1,0,0) and
                        // rec1 = rec2 = -1, so there is no warning. With B reversed, rnHor =
                        // (-1,1,0), rec1 = -1 and rec2 = 1, so the warning fires.
                        double rec1 = Vector3d.Multiply(rnHor, s2 - s1);
                        double rec2 = Vector3d.Multiply(rnHor, s4 - s3);


                        if (rec1 * rec2 < -0.000001)
                        {
                            this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Quad " + s + " is not well-aligned. Try reversing the second curve.");
                        }
                    }

                    //result goes to loftSrf
                    loftSrf = NurbsSurface.CreateFromPoints(CorrHor, 2, n, 1, 1);
                    

                }
                // Warnings above do not block output; either the extrusion or the grid surface is
                // returned.
                DA.SetData(0, loftSrf);
            }
       }








        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Lotus.Properties.Resources.loft_small;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("279018e1-5a56-4dc9-b796-621f95ab64ef"); }
        }

    }
}
