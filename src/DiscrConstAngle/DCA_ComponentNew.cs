/*
 * Builds a nested conic crease pattern as a Grasshopper component and folds it. SolveInstance
 * reads the inputs and hands the work down a fixed chain. prepareInfosConics samples every conic
 * along rays from shared foci. prepareVertices turns the samples into rows of planar vertices,
 * either directly (inscribed) or from crossing tangent lines (circumscribed), and adds the two
 * width rows. constructMesh joins the rows into quads and triangle fans. computeSMAX,
 * computeNewFocalpoints and computeNewVertices derive the folded shape from foldratio. All methods
 * share state only through the private fields, so they must run in the order SolveInstance calls
 * them.
 */
#region Using directives

using System;
using System.Collections.Generic;

using System.Linq;

using Grasshopper.Kernel;

using Rhino.Geometry;
using Plankton;
using PlanktonGh;
using System.Drawing;
using Lotus.Properties;
using Rhino.Geometry.Intersect;

#endregion

namespace Lotus.DiscrConstAngle
{
    /// <summary>
    /// Every field is reset or rebuilt on each solve. Vertex arrays use a row layout: row 0 is the
    /// first width boundary, rows 1 to ncurves are the creases, and row ncurves+1 is the last width
    /// boundary, with nVertices points per row.
    /// </summary>
    public class DCA_ComponentNew : GH_Component
    {
        /// <summary>
        /// Eccentricity of each conic; entry 0 is the e input. In the ellipse/hyperbola case each
        /// later entry is negated after its conic is sampled, so only its magnitude still gives the
        /// conic type.
        /// </summary>
        private double[] e_i;
        /// <summary>
        /// Parameter a of each conic in the polar form r = a/(1 + e cos θ); together with e_i its
        /// sign selects the side of the focus the curve lies on.
        /// </summary>
        private double[] a_i;
        /// <summary>
        /// a/|e² − 1|, which is the semi-major axis for that polar form. It stays zero for
        /// parabolas and circles.
        /// </summary>
        private double[] aH_i;
        /// <summary>
        /// |aH·e|, the distance from a conic's center to either focus, so its two foci lie 2·eH_i
        /// apart.
        /// </summary>
        private double[] eH_i;
        /// <summary>
        /// Type input per curve, padded with 1. Entry 0 is never read, since the first conic comes
        /// from e and a. For ellipses/hyperbolas only == 1 is tested; for parabolas only &gt; 0 is
        /// tested.
        /// </summary>
        private List<int> c_e;
        /// <summary>
        /// Scaling input per curve, padded with 1.5; entry 0 is never read. Entry j multiplies or
        /// divides a_i[j−1], or shifts the focus in the parabola case.
        /// </summary>
        private List<double> c_a;
        /// <summary>
        /// Polar angles in radians at which the first conic is sampled. Their count sets nsamples,
        /// and each angle's sign sets the sign of y for that sample on every conic.
        /// </summary>
        private List<double> param;

        private int nsamples;
        private double e;
        /// <summary>
        /// Foci on the x-axis, ncurves+1 entries. Outside the parabola and circle cases, conic j
        /// has its foci at entries j and j+1, so neighbouring conics share one focus; for circles
        /// all entries stay at the origin.
        /// </summary>
        private Point3d[] focalPoints;
        /// <summary>
        /// Foci of the folded state; they serve as circle centers and scaling centers in
        /// computeNewVertices.
        /// </summary>
        private Point3d[] newfocalPoints;
        /// <summary>
        /// Midpoint of each conic's two foci.
        /// </summary>
        private Point3d[] conicCenters;
        /// <summary>
        /// Widths of the first and last boundary strips. Depending on the case they become a scale
        /// factor 1 ± w about a focus, or a plain offset along x.
        /// </summary>
        private double firstw;
        private double lastw;
        private PlanktonMesh pmesh2D;
        private PlanktonMesh pmesh3D;
        private List<Point3d> pts;
        /// <summary>
        /// Number of conic creases, the longer of the type and scaling lists.
        /// </summary>
        private int ncurves;
        /// <summary>
        /// Fold factor derived from foldratio. Focal segments are stretched by it for ellipses and
        /// by its inverse for hyperbolas.
        /// </summary>
        private double foldangle;
        private bool isInscribed;

        private double foldratio;
        /// <summary>
        /// Planar vertices, nVertices·(ncurves+2) of them in the row layout. In the inscribed case
        /// this is the same array as conicpoints.
        /// </summary>
        private Point3d[] meshVertices;
        private Point3d[] meshVertices3d;
        /// <summary>
        /// Vertices per row. Inscribed: nsamples. Circumscribed: nsamples+1, namely the two end
        /// samples plus one tangent crossing between each pair of consecutive samples.
        /// </summary>
        private int nVertices;
        /// <summary>
        /// Value foldangle approaches at foldratio 1.
        /// </summary>
        private double smax;
        /// <summary>
        /// Set when |e| lies within 1e-8 of 1; selects the parabola path everywhere.
        /// </summary>
        private bool parcase;
        /// <summary>
        /// Set when |e| &lt; 1e-9; selects the concentric-circle path.
        /// </summary>
        private bool circcase;
        /// <summary>
        /// Samples of all conics, nsamples per row. Conic j is stored in row j+1, so rows 0 and
        /// ncurves+1 are left for the width boundaries.
        /// </summary>
        private Point3d[] conicpoints;
        /// <summary>
        /// Polar angle used for each sample, with conic j in row j (one row earlier than in
        /// conicpoints).
        /// </summary>
        private double[] paramall;

        /// <summary>
        /// Initializes a new instance of the DCA_ComponentNew class.
        /// </summary>
        public DCA_ComponentNew()
            : base("Lotus_DiscreteConicCreases", "Lotus_DiscreteConicCreases",
                "Generates a rigidly foldable discrete conic crease pattern. If the discretization is circumscribed, it is also flat-foldable.",
                "Lotus", "Projects")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // SolveInstance reads the inputs by index, so this registration order (0 to 8) must
            // match its GetData calls.
            pManager.AddNumberParameter("e", "   e",
                "Eccentricity of first conic section. \n\n" +
                "If e = 0, the conic is a circle. \n" +
                "If 0<|e|<1, the conic is an ellipse. \n" +
                "If |e| = 1, the conic is a parabola. \n" +
                "If |e| > 0, the conic is a hyperbola. ", GH_ParamAccess.item);
            pManager.AddNumberParameter("a", "   a", "Scaling of the first conic. This value can also be negative.",
                GH_ParamAccess.item);
            // Read as integers: compared with 1 in the ellipse/hyperbola case and with 0 in the
            // parabola case.
            pManager.AddIntegerParameter("type", "type", "For the second to last curve, this input determines the type of the next conic.\n\n"+
                                                         "e = 0: This input has no effect, as all conics are concentric circles.\n"+
                                                         "e = +/-1: In this case, the surface types alternate between cones and cylinders. When the crease is the second crease incident to a cylinder, this input specifies if the curve will be convex (C, input = false) or concave (D, input = true). \n"+
                                                         "otherwise: In this case, the conic creases are either ellipses (E, input = false) or hyperbolas (H, input = true). \n",
                GH_ParamAccess.list);
            pManager.AddNumberParameter("scaling", "scaling", "Scaling of the second to last curves. These values should be greater than 1.",
                GH_ParamAccess.list);
            pManager.AddBooleanParameter("inscribe", "inscribe",
                "If false, this component constructs a circumscribed discretization, otherwise an inscribed discretization. Note that the circumscribed discretization results in locally flat-foldable crease patterns, the inscribed discretization only for carefully chosen sampling parameters.",
                GH_ParamAccess.item);
            // The number of entries becomes the number of samples per conic.
            pManager.AddNumberParameter("params", "parameters", "Sampling parameters of the circumscribed or inscribed discretization method. ",
                GH_ParamAccess.list);
            pManager.AddNumberParameter("1st width", "first width", "(Optional) Width of the first surface. ",
                GH_ParamAccess.item);
            pManager.AddNumberParameter("-1st width", "last width", "(Optional) Width of the last surface.",
                GH_ParamAccess.item);
            pManager.AddNumberParameter("foldratio", "foldratio", "This input specifies the amount of folding and should be chosen within [0,1]",
                GH_ParamAccess.item);
            // Unconnected optional inputs keep the defaults assigned at the start of
            // SolveInstance: both widths 1, foldratio 0.5.
            pManager[6].Optional = true;
            pManager[7].Optional = true;
            pManager[8].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Output 0 receives the flat pattern and output 1 the folded one; when folding fails
            // only output 0 is set.
            pManager.AddMeshParameter("mesh2D", "mesh2D", "", GH_ParamAccess.item);
            pManager.AddMeshParameter("mesh3D", "mesh3D", "", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Fresh lists and defaults on every solve, so nothing from the previous solve carries
            // over.
            c_e = new List<int>();
            c_a = new List<double>();
            param = new List<double>();
            firstw = 1;
            lastw = 1;
            e = 0.5;
            var a = 2.0;
            pts = new List<Point3d>();
            foldangle = 0.5 * Math.PI;
            foldratio = 0.5;
            isInscribed = false;

            DA.GetData(0, ref e);
            DA.GetData(1, ref a);
            DA.GetDataList(2, c_e);
            DA.GetDataList(3, c_a);
            DA.GetData(4, ref isInscribed);
            DA.GetDataList(5, param);
            DA.GetData(6, ref firstw);
            DA.GetData(7, ref lastw);
            DA.GetData(8, ref foldratio);
            // The shorter list is padded: types with 1, scalings with 1.5. For example, 3 types
            // and 1 scaling s give ncurves = 3 and c_a = [s, 1.5, 1.5].
            ncurves = Math.Max(c_e.Count, c_a.Count);
            if (c_e.Count < ncurves) c_e.AddRange(Enumerable.Repeat(1, ncurves - c_e.Count).ToArray());
            if (c_a.Count < ncurves) c_a.AddRange(Enumerable.Repeat(1.5, ncurves - c_a.Count).ToArray());

            // Order matters. prepareVertices reads conicpoints and focalPoints; constructMesh
            // needs nVertices; the fold steps read e_i, a_i and the planar vertices.
            prepareInfosConics(e,a);
            prepareVertices();
            pmesh2D = constructMesh(meshVertices);
            // An overlap is only reported; the solve continues and may still produce a folded
            // mesh.
            if (planarMeshOverlap())
            {
                DA.SetData(0, pmesh2D.ToRhinoMesh());
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Development overlaps. Try increasing distances or decreasing parameter magnitutes.");
            }
            computeSMAX();
            // Maps foldratio linearly from just under 1 up to smax. For e = 0.5, smax = 2, and
            // foldratio 0.5 gives 0.5·1 + 0.9999999 ≈ 1.5. foldratio 0 gives 0.9999999, below the
            // 1.00000001 threshold that leaves the mesh flat.
            foldangle = foldratio*(smax - 1) + 0.9999999;

            computeNewFocalpoints();
            // False means the distances carried over from the flat state cannot be met at this
            // fold: the circles do not meet, or a cosine lies outside ±1.
            if (!computeNewVertices())
            {
                DA.SetData(0, pmesh2D.ToRhinoMesh());
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Foldratio too large.");
            }
            else
            {
                pmesh3D = constructMesh(meshVertices3d);

                DA.SetData(0, pmesh2D.ToRhinoMesh());
                DA.SetData(1, pmesh3D.ToRhinoMesh());
            }
            return;
        }
        /// <summary>
        /// Flags a turned-over face in the flat mesh by the z sign of edge cross products. A
        /// negative z at a tested corner is a clockwise turn, so faces are expected to run
        /// counterclockwise in the xy-plane. Triangles are tested at their first corner and quads
        /// at their first three. Returns at the first hit.
        /// </summary>
        private bool planarMeshOverlap()
        {
            for (int i = 0; i < pmesh2D.Faces.Count; i++)
            {
                int[] faceverts = pmesh2D.Faces.GetFaceVertices(i);
                Point3d p1 = pmesh2D.Vertices[faceverts[0]].ToPoint3d();
                Point3d p2 = pmesh2D.Vertices[faceverts[1]].ToPoint3d();
                Point3d p3 = pmesh2D.Vertices[faceverts[2]].ToPoint3d();

                if ((Vector3d.CrossProduct(p2 - p1, p3 - p1)).Z < 0)
                    return true;
                if (faceverts.Length>3)
                {
                    Point3d p4 = pmesh2D.Vertices[faceverts[3]].ToPoint3d();

                    if ((Vector3d.CrossProduct(p3 - p2, p4 - p2)).Z < 0)
                        return true;
                    if ((Vector3d.CrossProduct(p4 - p3, p1 - p3)).Z < 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds all nVertices·(ncurves+2) points and joins each pair of neighbouring rows with
        /// nVertices−1 quads. If the first two points of the first or last row coincide within
        /// 1e-9, that row counts as collapsed. It is then replaced by a triangle fan around its
        /// first vertex, and its other vertices stay in the mesh without faces.
        /// </summary>
        private PlanktonMesh constructMesh(Point3d[] vertices)
        {
            PlanktonMesh pmesh=new PlanktonMesh();
            for (int i = 0; i < nVertices * (ncurves + 2); i++) pmesh.Vertices.Add(vertices[i]);

            var j1 = 0;
            var j2 = ncurves + 1;
            // A boundary row collapses when its width factor is zero. For example, firstw = 1 with
            // factor 1 − firstw puts every point of row 0 on the focus.
            if (pmesh.Vertices[0].ToPoint3d().DistanceTo(pmesh.Vertices[1].ToPoint3d()) < 1e-9)
            {
                for (var i = 0; i < nVertices - 1; i++)
                {
                    pmesh.Faces.AddFace(0, nVertices + i, nVertices + i + 1);
                }
                j1 = 1;
            }
            if (pmesh.Vertices[(ncurves + 1) * nVertices].ToPoint3d().DistanceTo(
                pmesh.Vertices[(ncurves + 1) * nVertices + 1].ToPoint3d()) < 1e-9)
            {
                for (var i = 0; i < nVertices - 1; i++)
                {
                    pmesh.Faces.AddFace(ncurves*nVertices + i, 
                        (ncurves+1) * nVertices,
                        ncurves*nVertices + i + 1);
                }
                j2 = ncurves;
            }

            // j1 and j2 skip the quad strip beside a row that was fanned.
            for (var j = j1; j < j2; j++)
            {
                for (var i = 0; i < nVertices - 1; i++)
                {
                    pmesh.Faces.AddFace(
                        j * nVertices + i, (j + 1) * nVertices + i,
                        (j + 1) * nVertices + i + 1, j * nVertices + i + 1);
                }
            }
            return pmesh;
        }

        /// <summary>
        /// Inscribed: the samples themselves are the vertices. Circumscribed: each crease row keeps
        /// its end samples and gains the crossing of the tangent lines at each pair of consecutive
        /// samples. Rows 0 and ncurves+1 are then built from the neighbouring crease row using
        /// firstw and lastw. Always returns true.
        /// </summary>
        private bool prepareVertices()
        {
            if (isInscribed)
            {
                // No copy is made, so writing the boundary rows below also writes into
                // conicpoints.
                meshVertices = conicpoints;
                nVertices = nsamples;
            }
            else
            {
                nVertices = nsamples + 1;
                meshVertices = new Point3d[nVertices * (ncurves + 2)];
                for (var j = 1; j < ncurves + 1; j++)
                {
                    meshVertices[j * nVertices] = conicpoints[j * nsamples];
                    meshVertices[(j + 1) * nVertices - 1] = conicpoints[(j + 1) * nsamples - 1];

                    // Despite its name, this array ends up holding tangent directions, which serve
                    // as line directions below.
                    var sampleNormals = new Vector3d[nsamples];
                    for (var i = 0; i < nsamples; i++)
                    {
                        var curPoint = conicpoints[j * nsamples + i];
                        // Unit vectors from the conic's two foci, focalPoints[j−1] and
                        // focalPoints[j], to the sample.
                        var vec1 = conicpoints[j * nsamples + i] - focalPoints[j - 1];
                        var vec2 = conicpoints[j * nsamples + i] - focalPoints[j];
                        vec1.Unitize();
                        vec2.Unitize();
                        // A 90° rotation about the z-axis, used to turn a normal into a tangent.
                        var rot = Transform.Rotation(Math.PI / 2, new Point3d(0, 0, 0));
                        if (parcase)
                        {
                            // For a parabola, the x unit vector signed by a·e takes the place of
                            // the second focal ray. The sum of the two is the normal, and the
                            // rotation turns it into the tangent.
                            sampleNormals[i] = vec1 + new Vector3d(Math.Sign(a_i[j - 1] * e_i[j - 1]) * 1, 0, 0);
                            sampleNormals[i].Transform(rot);
                        }
                        else
                        {

                            // Hyperbola: the tangent bisects the two focal rays, so vec1 + vec2
                            // already points along it.
                            if (Math.Abs(e_i[j - 1]) > 1)
                            {
                                // On the focal axis (and for circles, where the foci coincide) the
                                // rays are parallel or opposite and the sum can vanish. The
                                // tangent is then vec1 turned by 90°.
                                if (Math.Abs(Vector3d.Multiply(vec1, vec2)) > 0.9999)
                                {
                                    vec1.Transform(rot);
                                    sampleNormals[i] = vec1;
                                }
                                else
                                {
                                    sampleNormals[i] = (vec1 + vec2);
                                }
                            }
                            else if (Math.Abs(e_i[j - 1]) < 1)
                            {
                                if (Math.Abs(Vector3d.Multiply(vec1, vec2)) > 0.9999)
                                {
                                    vec1.Transform(rot);
                                    sampleNormals[i] =  vec1;
                                }
                                else
                                {

                                    // Ellipse: vec1 + vec2 bisects the focal rays and is the
                                    // normal, which the rotation turns into the tangent.
                                    var vec3 = vec1 + vec2;
                                    vec3.Transform(rot);
                                    sampleNormals[i] = vec3;
                                }
                            }
                        }
                    }


                    for (var i = 0; i < nsamples - 1; i++)
                    {
                        var p1 = conicpoints[j * nsamples + i];
                        var p2 = conicpoints[j * nsamples + 1 + i];
                        // The point on line1 nearest line2 is taken; for these tangent lines, both
                        // in the xy-plane, that is where they cross.
                        var line1 = new Line(p1, sampleNormals[i]);
                        var line2 = new Line(p2, sampleNormals[i+1]);

                        double t1;
                        double t2;
                        Intersection.LineLine(line1, line2, out t1, out t2);
                        // The crossing becomes vertex i+1, so a row reads: first sample,
                        // nsamples−1 crossings, last sample.
                        meshVertices[j * nVertices + 1 + i] = line1.PointAt(t1);
                    }
                }

            }
            if (parcase) meshVertices3d = meshVertices;
            if (parcase)
            {
                // Parabola with e_i[0] > 0: row 0 copies row 1's y values onto the vertical line x
                // = xmin − firstw. Otherwise row 1 is scaled about the origin by 1 ± firstw.
                var xmin = meshVertices[nVertices].X;
                for (var i = 0; i < nVertices; i++)
                    if (xmin > meshVertices[nVertices + i].X) xmin = meshVertices[nVertices + i].X;
                for (var i = 0; i < nVertices; i++)
                {
                    if (e_i[0] > 0)
                    {
                        meshVertices[i] = new Point3d(xmin - (firstw), meshVertices[nVertices + i].Y, 0);
                    }
                    else
                    {
                        if (a_i[0] > 0) meshVertices[i] = (1 + (firstw)) * meshVertices[nVertices + i];
                        else meshVertices[i] = (1 - (firstw)) * meshVertices[nVertices + i];
                    }
                }
            }
            else
            {
                for (var i = 0; i < nVertices; i++)
                {

                    // Row 0 is row 1 scaled about focalPoints[0] by 1 ± firstw; the sign comes
                    // from a for an ellipse and from a·e for a hyperbola. For example, with the
                    // focus at the origin, a point at (4,0) and factor 1.5, the result is (6,0).
                    if (Math.Abs(e_i[0]) < 1)
                    {
                        if (a_i[0] < 0) meshVertices[i] = focalPoints[0] + (1 + (firstw)) * (meshVertices[nVertices + i] - focalPoints[0]);
                        else meshVertices[i] = focalPoints[0] + (1 - (firstw)) * (meshVertices[nVertices + i] - focalPoints[0]);
                    }
                    else
                    {
                        if (a_i[0] * e_i[0] > 0) meshVertices[i] = focalPoints[0] + (1 + firstw) * (meshVertices[nVertices + i] - focalPoints[0]);
                        else meshVertices[i] = focalPoints[0] + (1 - firstw) * (meshVertices[nVertices + i] - focalPoints[0]);
                    }
                }
            }


            if (parcase)
            {
                // Parabola: the last row is scaled about focalPoints[ncurves−1] by 1 ± lastw when
                // the last conic has e > 0, or moved to x = xmax + lastw when e < 0.
                if (e_i[ncurves - 1] > 0 && a_i[ncurves - 1] > 0)
                {
                    for (var i = 0; i < nVertices; i++)
                        meshVertices[nVertices*(ncurves + 1) + i] =
                            focalPoints[ncurves - 1] +
                            (1 + (lastw)) * (meshVertices[nVertices*ncurves + i] - focalPoints[ncurves - 1]);
                }
                else if (e_i[ncurves - 1] > 0 && a_i[ncurves - 1] < 0)
                {
                    for (var i = 0; i < nVertices; i++)
                        meshVertices[(ncurves + 1) * nVertices + i] = focalPoints[ncurves - 1] + (1 - (lastw)) * (meshVertices[nVertices * ncurves + i] - focalPoints[ncurves - 1]);
                }
                else if (e_i[ncurves - 1] < 0)
                {
                    var xmax = meshVertices[nVertices * ncurves].X;
                    for (var i = 0; i < nVertices; i++)
                        if (xmax < meshVertices[nVertices * ncurves + i].X) xmax = meshVertices[nVertices * ncurves + i].X;
                    for (var i = 0; i < nVertices; i++)
                        meshVertices[nVertices * (ncurves + 1) + i] = new Point3d(
                             xmax + (lastw), meshVertices[nVertices * ncurves + i].Y, 0);
                }
            }
            else
            {
                for (var i = 0; i < nVertices; i++)
                {
                    // Otherwise the last row is the last crease row scaled about
                    // focalPoints[ncurves], the last conic's far focus, with the same sign rules
                    // as row 0.
                    if (Math.Abs(e_i[ncurves - 1]) < 1)
                    {
                        if (a_i[ncurves - 1] < 0) meshVertices[nVertices * (ncurves + 1) + i] = focalPoints[ncurves] + (1 - (lastw)) * (meshVertices[nVertices * ncurves + i] - focalPoints[ncurves]);
                        else meshVertices[nVertices * (ncurves + 1) + i] = focalPoints[ncurves] + (1 + (lastw))*( meshVertices[nVertices*ncurves + i] - focalPoints[ncurves]);
                    }
                    else
                    {
                        if (a_i[ncurves - 1] * e_i[ncurves - 1] > 0) meshVertices[nVertices * (ncurves + 1) + i] = focalPoints[ncurves] + (1 + (lastw)) * (meshVertices[nVertices * ncurves + i] - focalPoints[ncurves]);
                        else meshVertices[nVertices * (ncurves + 1) + i] = focalPoints[ncurves] + (1 - (lastw)) * (meshVertices[nVertices * ncurves + i] - focalPoints[ncurves]);
                    }
                }
            }
            
            return true;
        }

        /// <summary>
        /// Each column (one sample index across all rows) is first laid out in the xy "profile"
        /// plane; its y value becomes the distance from the x-axis once rotated. Every column is
        /// then spun about the x-axis by paramsVert[i], so neighbouring columns keep their flat
        /// angle. Returns false when the required distances cannot be met.
        /// </summary>
        private bool computeNewVertices()
        {
  
            // This path is taken at foldratio 0: the folded vertices are the flat array itself.
            if (foldangle<1.00000001)
            {
                meshVertices3d = meshVertices;
                return true;

            }

            meshVertices3d = new Point3d[meshVertices.Length];


            double[] paramsVert;
            double alpha;


            if (parcase)
            {
                for (var i = 0; i < nVertices; i++)
                {

                    // Cosine of the angle between the first crease vertex and the x-axis, seen
                    // from the parabola's focus at the origin.
                    var p1 = meshVertices[nVertices + i].X /
                             Math.Sqrt(Vector3d.Multiply((Vector3d)meshVertices[nVertices + i],
                                 (Vector3d)meshVertices[nVertices + i]));
                    Vector3d foldvecVert;
                    Vector3d foldvecVertH;
                    double r;
                    if (e_i[0]*a_i[0] > 0)
                    {
                        var lnorm =
                            Math.Sqrt(Vector3d.Multiply((Vector3d)meshVertices[nVertices + i],
                                (Vector3d)meshVertices[nVertices + i]));
                        // The fold shifts that cosine by foldratio·|a|/|p|. For example, |a| = 2,
                        // |p| = 4, p1 = 0 and foldratio 0.5 give −0.25. A result outside [−1, 1]
                        // has no direction, so the fold fails.
                        var alph1 = -foldratio * Math.Abs(a_i[0]) / lnorm + p1;
                        if (alph1 * alph1 > 1)
                        {
                            return false;
                        }
                        // Unit profile direction with that cosine and nonnegative y; foldvecVertH
                        // is its mirror across the y-axis.
                        foldvecVert = new Vector3d(alph1, Math.Sqrt(1 - alph1 * alph1), 0);
                        foldvecVertH = new Vector3d(-foldvecVert.X, foldvecVert.Y, 0);
                    }
                    else
                    {
                        var lnorm =
                            Math.Sqrt(Vector3d.Multiply((Vector3d)meshVertices[nVertices + i],
                                (Vector3d)meshVertices[nVertices + i]));
                        var alph1 = foldratio * Math.Abs(a_i[0]) / lnorm + p1;
                        if (alph1 * alph1 > 1)
                        {
                            return false;
                        }
                        foldvecVertH = new Vector3d(alph1, Math.Sqrt(1 - alph1 * alph1), 0);
                        foldvecVert = new Vector3d(-foldvecVertH.X, foldvecVertH.Y, 0);

                    }

                    pts.Add(meshVertices[nVertices + i]);
                    pts.Add((Point3d)foldvecVert);

                    // Row 1 keeps its flat distance from the focus and is laid along the new
                    // direction.
                    r = meshVertices[nVertices + i].DistanceTo(focalPoints[0]);
                    if (e_i[0]*a_i[0] >= 0)
                    {
                        meshVertices3d[nVertices + i] = (Point3d)(r*foldvecVert);
                    }
                    else if (e_i[0]*a_i[0] < 0)
                    {
                        meshVertices3d[nVertices + i] = (Point3d)(r*foldvecVertH);
                    }

                    // Each further crease row steps the flat row-to-row distance from the previous
                    // row. After an e > 0 conic it steps along a fold direction; after an e < 0
                    // conic it steps straight along +x.
                    for (var j = 1; j < ncurves; j++)
                    {
                        r = meshVertices[nVertices*j + i].DistanceTo(meshVertices[nVertices*(j + 1) + i]);
                        if (e_i[j - 1] > 0)
                        {
                            if (a_i[j - 1] > 0)
                                meshVertices3d[nVertices*(j + 1) + i] =
                                    meshVertices3d[nVertices*j + i] + r*foldvecVert;
                            if (a_i[j - 1] < 0)
                                meshVertices3d[nVertices*(j + 1) + i] =
                                    meshVertices3d[nVertices*j + i] - r*foldvecVertH;
                        }
                        else
                        {
                            meshVertices3d[nVertices*(j +1)+i] = 
                                meshVertices3d[nVertices*j+i] + new Vector3d(r,0,0);
                        }
                    }
                    if (e_i[ncurves - 1] > 0)
                    {
                        if (a_i[ncurves - 1] > 0)
                        {
                            var rlast =
                                meshVertices[nVertices * (ncurves + 1) + i].DistanceTo(
                                    meshVertices[nVertices * ncurves + i]);
                            meshVertices3d[nVertices * (ncurves + 1) + i] =
                                meshVertices3d[nVertices * ncurves + i] + rlast * foldvecVert;
                        }
                        else
                        {
                            var rlast =
                                meshVertices[nVertices * (ncurves + 1) + i].DistanceTo(
                                    meshVertices[nVertices * ncurves + i]);
                            if (lastw < 1)
                            {
                                meshVertices3d[nVertices * (ncurves + 1) + i] =
                                    meshVertices3d[nVertices * ncurves + i] - rlast * foldvecVertH;
                            }
                            else meshVertices3d[nVertices * (ncurves + 1) + i] = newfocalPoints[ncurves - 1];
                        
                        }
                    }
                    else meshVertices3d[nVertices * (ncurves + 1) + i] =
                        meshVertices3d[nVertices * ncurves + i]
                        + (meshVertices[nVertices * (ncurves + 1) + i] - meshVertices[nVertices * ncurves + i]);
                }
            }
            else if (circcase)
            {
                // The circle case uses foldratio directly. Rows alternate between two mirrored
                // unit directions at angle π/2·(1 − foldratio) from the x-axis, forming a zigzag;
                // foldratio 0.5 gives (0.707, 0.707) and (−0.707, 0.707).
                var vec1 = new Vector3d(Math.Cos(Math.PI / 2 * (1 - foldratio)), Math.Sin(Math.PI / 2 * (1 - foldratio)), 0);
                var vec2 = new Vector3d(-vec1.X, vec1.Y, 0);
                // Rows 1 to ncurves+1 each step the flat distance to the previous row. Row 0 is
                // not written here and stays at the origin, where every column's profile starts.
                for (var i = 0; i < (ncurves + 1); i++)
                {
                    for (var j = 0; j < nVertices; j++)
                    {
                        var r =
                                meshVertices[nVertices * (i + 1) + j].DistanceTo(
                                    meshVertices[nVertices * i + j]);

                        if (((i)) % 2 == 1)
                            meshVertices3d[nVertices * (i + 1) + j] =
                                meshVertices3d[nVertices * i + j] + r * vec1;
                        else
                            meshVertices3d[nVertices * (i + 1) + j] =
                                meshVertices3d[nVertices * i + j] + r * vec2;
                    }
                }
            }
            else
            {
                // Rotate the conics

                for (var i = 0; i < (ncurves); i++)
                {
                    for (var j = 0; j < nVertices; j++)
                    {
                        // A crease point keeps its flat distances r1 and r2 to its conic's two
                        // foci. Its folded position is where circles of those radii around the new
                        // foci meet, taken with y ≥ 0.
                        var p1 = meshVertices[nVertices*(i + 1) + j];
                        double x1S = newfocalPoints[i].X;
                        double x2S = newfocalPoints[i + 1].X;
                        var r1 = (p1.DistanceTo(focalPoints[i]));
                        var r2 = (p1.DistanceTo(focalPoints[i + 1]));
                        // By Heron's formula this is 16·A², where A is the area of the triangle
                        // with sides |x1S − x2S|, r1 and r2. It is ≤ 0 when the circles miss each
                        // other: for example, foci 10 apart with r1 = r2 = 4.
                        var discri = -(x1S - x2S - r1 - r2)*(x1S - x2S + r1 - r2)*(x1S - x2S - r1 + r2)*(x1S - x2S + r1 + r2);
                        if (discri <= 0)
                        {
                            return false;
                        }
                        // x3 is where the two circle equations agree; y3 = 2A/d is the triangle's
                        // height, the point's distance from the focal axis.
                        var x3 = (x1S*x1S - x2S*x2S - r1*r1 + r2*r2)/(2*x1S - 2*x2S);
                        var y3 = Math.Sqrt(discri)/(2*Math.Sqrt((x1S - x2S)*(x1S - x2S)));
                        meshVertices3d[nVertices*(i + 1) + j] = new Point3d(x3,y3,0);
                    }

                }
            }

            if (parcase)
            {
                // Parabola: row 0 follows row 1 by the flat offset when e_i[0] > 0; otherwise it
                // is scaled about the origin by 1 ± firstw.
                if (e_i[0] > 0)
                {
                    for (var i = 0; i < nVertices; i++)
                        meshVertices3d[i] = meshVertices3d[nVertices + i] +
                                            (meshVertices[i] - meshVertices[nVertices + i]);
                }
                if (e_i[0] < 0 && a_i[0] > 0)
                {
                    for (var i = 0; i < nVertices; i++)
                        meshVertices3d[i] = (1 + (firstw)) * meshVertices3d[nVertices + i];
                }
                if (e_i[0] < 0 && a_i[0] < 0)
                {
                    for (var i = 0; i < nVertices; i++)
                        meshVertices3d[i] = (1 - (firstw)) * meshVertices3d[nVertices + i];
                }
            }
            else
            {
                if (!circcase)
                    for (var i = 0; i < nVertices; i++)
                    {

                        // Row 0 is rebuilt from the folded row 1 with the factor and sign rules of
                        // prepareVertices, now about newfocalPoints[0].
                        if (Math.Abs(e_i[0]) < 1)
                        {
                            if (a_i[0] < 0) meshVertices3d[i] = newfocalPoints[0] + (1 + (firstw)) * (meshVertices3d[nVertices + i] - newfocalPoints[0]);
                            else meshVertices3d[i] = newfocalPoints[0] + (1 - (firstw)) * (meshVertices3d[nVertices + i] - newfocalPoints[0]);
                        }
                        else
                        {
                            if (a_i[0] * e_i[0] > 0) meshVertices3d[i] = newfocalPoints[0] + (1 + (firstw)) * (meshVertices3d[nVertices + i] - newfocalPoints[0]);
                            else meshVertices3d[i] = newfocalPoints[0] + (1 - (firstw)) * (meshVertices3d[nVertices + i] - newfocalPoints[0]);
                        }

                    
                }
            }

            // Last row. Parabola: a translation by the flat offset after an e < 0 conic, otherwise
            // a scaling about newfocalPoints[ncurves−1]. Other non-circle cases: a scaling about
            // newfocalPoints[ncurves] by 1 ± lastw.
            if (parcase)
            {
                for (var i = 0; i < nVertices; i++)
                {
                    if (e_i[ncurves - 1] < 0)
                    {
                        meshVertices3d[nVertices * (ncurves + 1) + i] =
                            meshVertices3d[nVertices * ncurves + i] +
                            (meshVertices[nVertices * (ncurves + 1) + i] - meshVertices[nVertices * ncurves + i]);
                    }
                    else
                    {
                        if (a_i[ncurves - 1] > 0)
                        {
                            meshVertices3d[nVertices * (ncurves + 1) + i] = newfocalPoints[ncurves - 1] +
                                                                            (1 + (lastw)) *
                                                                            (meshVertices3d[nVertices * ncurves + i] -
                                                                             newfocalPoints[ncurves - 1]);
                        }
                        else
                        {
                            meshVertices3d[nVertices * (ncurves + 1) + i] = newfocalPoints[ncurves - 1] +
                                                                            (1 - (lastw)) *
                                                                            (meshVertices3d[nVertices * ncurves + i] -
                                                                             newfocalPoints[ncurves - 1]);
                        }
                    }
                }
            }
            else if (!circcase)
            {
                for (var i = 0; i < nVertices; i++)
                {
                    if (Math.Abs(e_i[ncurves - 1]) < 1)
                    {
                        if (a_i[ncurves - 1] < 0) meshVertices3d[nVertices * (ncurves + 1) + i] = newfocalPoints[ncurves] + (1 - (lastw)) * (meshVertices3d[nVertices * ncurves + i] - newfocalPoints[ncurves]);
                        else meshVertices3d[nVertices * (ncurves + 1) + i] = newfocalPoints[ncurves] + (1 + (lastw)) * ( meshVertices3d[nVertices*ncurves + i] - newfocalPoints[ncurves]);
                    }
                    else
                    {
                        if (a_i[ncurves - 1] * e_i[ncurves - 1] > 0) meshVertices3d[nVertices * (ncurves + 1) + i] = newfocalPoints[ncurves] + (1 + (lastw)) * (meshVertices3d[nVertices * ncurves + i] - newfocalPoints[ncurves]);
                        else meshVertices3d[nVertices * (ncurves + 1) + i] = newfocalPoints[ncurves] + (1 - (lastw)) * (meshVertices3d[nVertices * ncurves + i] - newfocalPoints[ncurves]);
                    }
                }
            }

            // paramsVert[i] is column i's rotation about the x-axis. Column 0 sits at π/2, and
            // each next column is turned back by the angle that keeps the flat angle between
            // neighbouring row-1 vertices, seen from the origin.
            paramsVert = new double[nVertices];
            paramsVert[0] = Math.PI / 2;
            for (int i = 1; i < nVertices; i++)
            {


                var vec1 = (Vector3d)meshVertices3d[nVertices+i-1];
                double tn1 = Vector3d.VectorAngle(new Vector3d(1,0,0),vec1);
                var vec2 = (Vector3d)meshVertices3d[nVertices + i];
                double tn2 = Vector3d.VectorAngle(new Vector3d(1, 0, 0), vec2 );
                double alpha1 = Vector3d.VectorAngle((Vector3d)meshVertices[nVertices + i - 1], (Vector3d)meshVertices[nVertices + i]);
                // Spherical law of cosines: cos alpha1 = cos tn1·cos tn2 + sin tn1·sin tn2·cos
                // alpha, solved for cos alpha. Rounding beyond ±1 is clamped to an angle of 0 or
                // π.
                double cosAlpha = (Math.Cos(alpha1) - Math.Cos(tn1) * Math.Cos(tn2)) / Math.Sin(tn1) / Math.Sin(tn2);
                if (Math.Abs(cosAlpha) > 1)
                    alpha = cosAlpha > 0 ? 0 : Math.PI;
                else
                    alpha = Math.Acos(cosAlpha);
                paramsVert[i] = -alpha + paramsVert[i - 1];
                
            }

            // Every row of a column turns by the same angle about the x-axis through the origin.
            for (var i = 0; i < nVertices; i++)
            {
                var rote = Transform.Rotation(paramsVert[i],new Vector3d(1,0,0),new Point3d(0, 0, 0));
                for (int j = 0; j < ncurves + 2; j++)
                    meshVertices3d[nVertices*j+i].Transform(rote);
            }


            return true;
        }

        /// <summary>
        /// Largest fold factor: 1/|e| for an ellipse, |e| for a hyperbola, 2 for a parabola; e =
        /// 0.5 and e = 2 both give 2. For a circle, 1/0 is infinite, and the circle branch of
        /// computeNewVertices does not use foldangle.
        /// </summary>
        private void computeSMAX()
        {
            smax = double.PositiveInfinity;
            if (Math.Abs(e_i[0]) < 1) smax = 1 / Math.Abs(e_i[0]);
            else smax = Math.Abs(e_i[0]);
            if (parcase) smax = 2;
        }

        /// <summary>
        /// The first conic is sampled about the origin at the input angles with r = a/(1 + e cos
        /// θ). Each later conic j takes e and a from its predecessor through c_e[j] and c_a[j] and
        /// receives its next focus. Outside the parabola and circle cases, it is sampled along the
        /// lines from its shared focus through the previous conic's samples, so matching samples
        /// line up with that focus. Always returns true.
        /// </summary>
        private bool prepareInfosConics(double e, double a)
        {
            nsamples = param.Count;

            e_i = new double[ncurves];
            a_i = new double[ncurves];

            eH_i = new double[ncurves];
            aH_i = new double[ncurves];

            focalPoints = new Point3d[ncurves+1];
            conicCenters = new Point3d[ncurves];

            conicpoints = new Point3d[nsamples*(ncurves + 2)];

            paramall = new double[nsamples*(ncurves + 2)];


            e_i[0] = e;
            a_i[0] = a;

            
            var scalef = 1.0;

            parcase = false;
            circcase = false;
            
            // |e| near 1 is treated as a parabola and |e| near 0 as a circle of radius |a|.
            if (Math.Abs(Math.Abs(e)-1) < 0.00000001)
            {
                parcase = true;
            }
            else if (Math.Abs(e) < 0.000000001)
            {
                circcase = true;
                a_i[0] = Math.Abs(a);
            }
            else
            {

                // Example: e = 0.5, a = 2 gives aH ≈ 2.667 and eH ≈ 1.333. Since e·a > 0, scalef =
                // −1, so focalPoints[0] = (−2.667, 0, 0) and the center lies at (−1.333, 0, 0).
                aH_i[0] = (a_i[0])/(Math.Abs(e_i[0]*e_i[0] - 1));
                eH_i[0] = Math.Abs(aH_i[0]*e_i[0]);

                if (Math.Abs(e_i[0]) < 1)
                {
                    if (e_i[0]*a_i[0] > 0) scalef = -1;
                }
                else
                {
                    if (e_i[0]*a_i[0] < 0) scalef = -1;
                }

                focalPoints[0] = new Point3d(scalef*2*eH_i[0], 0, 0);
                focalPoints[1] = new Point3d(0, 0, 0);
                conicCenters[0] = new Point3d(scalef*eH_i[0], 0, 0);
            }
            for (var i = 0; i < nsamples; i++)
            {
                paramall[i] = param[i];
                double r;
                if (parcase)
                {
                    if (Math.Sign(e_i[0]*a_i[0]) < 0) r = -Math.Abs(a_i[0])/(1 + Math.Cos(param[i]));
                    else r = Math.Abs(a_i[0])/(1 + Math.Cos(param[i]));
                }
                else if (circcase)
                {
                    r = Math.Abs(a_i[0]);
                }
                else r = a_i[0]/(1 + e_i[0]*Math.Cos(param[i]));
                // Sample i of the first conic goes into row 1. The sign of y always follows the
                // sign of the angle, even where r is negative.
                conicpoints[nsamples + i] = new Point3d(r*Math.Cos(param[i]),
                    Math.Sign(param[i])*Math.Abs(r*Math.Sin(param[i])), 0);
            }
            scalef = 1;

            // Conics 1 to ncurves−1 are built in turn, each from its predecessor; c_e[j] and
            // c_a[j] belong to conic j.
            for (var j = 1; j < ncurves; j++)
            {
                // Now for the second conic:
                if (parcase)
                {
                    // Parabola: e flips sign at every step. After an e > 0 conic the next one
                    // shares the focus and a is scaled by −c_a or −1/c_a. After an e < 0 conic the
                    // focus moves along x, and c_e decides whether a flips.
                    if (e_i[j - 1] > 0 && a_i[j - 1] > 0)
                    {
                        a_i[j] = -c_a[j]*a_i[j - 1];
                        e_i[j] = -e_i[j - 1];
                        focalPoints[j] = focalPoints[j - 1];
                    }
                    else if (e_i[j - 1] > 0 && a_i[j - 1] < 0)
                    {
                        a_i[j] = -1/c_a[j]*a_i[j - 1];
                        e_i[j] = -e_i[j - 1];
                        focalPoints[j] = focalPoints[j - 1];
                    }
                    else if (e_i[j - 1] < 0 && a_i[j - 1] > 0)
                    {
                        if (c_e[j] > 0)
                        {
                            a_i[j] = -a_i[j - 1];
                            e_i[j] = -e_i[j - 1];
                            focalPoints[j] = focalPoints[j - 1] + new Vector3d(c_a[j] - 1, 0, 0);
                        }
                        else
                        {
                            a_i[j] = a_i[j - 1];
                            e_i[j] = -e_i[j - 1];
                            focalPoints[j] = focalPoints[j - 1] + new Vector3d(c_a[j] - 1, 0, 0);
                        }

                    }
                    else
                    {
                        if (c_e[j] > 0)
                        {
                            a_i[j] = -a_i[j - 1];
                            e_i[j] = -e_i[j - 1];
                            focalPoints[j] = focalPoints[j - 1] + new Vector3d(c_a[j] - 1, 0, 0);
                        }
                        else
                        {
                            a_i[j] = a_i[j - 1];
                            e_i[j] = -e_i[j - 1];
                            focalPoints[j] = focalPoints[j - 1] + new Vector3d(
                                2*Math.Abs(a_i[j - 1])/(1 + Math.Abs(e_i[j - 1])) + c_a[j], 0, 0);
                        }
                    }
                }
                else if (circcase)
                {
                    // Each radius is the previous one times |c_a[j]|: a = 2 with c_a[1] = c_a[2] =
                    // 1.5 gives radii 2, 3 and 4.5.
                    a_i[j] = a_i[j - 1]*Math.Abs(c_a[j]);
                }
                else
                {
                    scalef = 1;
                    if (Math.Abs(e_i[j - 1]) < 1)
                    {
                        // c_e[j] == 1 keeps e; any other value uses 1/e, switching between ellipse
                        // and hyperbola. a is scaled by c_a[j] or its inverse, and scalef picks
                        // the side of the next focus.
                        if (c_e[j] == 1)
                        {
                            e_i[j] = e_i[j - 1];
                            if (e_i[j - 1]*a_i[j - 1] > 0) scalef = -1;
                            if (a_i[j - 1] > 0) a_i[j] = a_i[j - 1]*c_a[j];
                            else a_i[j] = a_i[j - 1]/c_a[j];
                        }
                        else
                        {
                            e_i[j] = 1/e_i[j - 1];
                            if (a_i[j - 1] < 0)
                            {
                                scalef = -1;
                                a_i[j] = a_i[j - 1]/(e_i[j - 1]*c_a[j]);
                            }
                            else a_i[j] = c_a[j]*a_i[j - 1]/e_i[j - 1];
                        }
                    }
                    else
                    {
                        if (c_e[j] == 1)
                        {
                            e_i[j] = e_i[j - 1];
                            if (e_i[j - 1]*a_i[j - 1] < 0)
                            {
                                scalef = -1;
                                a_i[j] = a_i[j - 1]/c_a[j];
                            }
                            else a_i[j] = c_a[j]*a_i[j - 1];
                        }
                        else
                        {
                            e_i[j] = 1/e_i[j - 1];
                            if (a_i[j - 1] > 0) scalef = -1;
                            if (e_i[j - 1]*a_i[j - 1] > 0) a_i[j] = c_a[j]*a_i[j - 1]/e_i[j - 1];
                            else a_i[j] = a_i[j - 1]/(e_i[j - 1]*c_a[j]);
                        }
                    }
                    // The new far focus lies 2·eH_i[j] from the shared focus, on the side given by
                    // scalef.
                    aH_i[j] = (a_i[j])/(Math.Abs(e_i[j]*e_i[j] - 1));
                    eH_i[j] = Math.Abs(aH_i[j]*e_i[j]);
                    focalPoints[j + 1] = focalPoints[j] + scalef*new Vector3d(2*eH_i[j], 0, 0);
                    conicCenters[j] = 0.5*(focalPoints[j] + focalPoints[j + 1]);
                }

                for (var i = 0; i < nsamples; i++)
                {
                    double alpha;
                    if (parcase)
                        alpha = paramall[(j - 1)*nsamples + i];
                    else if (circcase)
                        alpha = param[i];
                    else
                    {
                        // Angle of the previous conic's sample seen from the shared focus, with
                        // the direction first flipped by the sign of a (ellipse) or a·e
                        // (hyperbola). sign(param[i]) restores the side.
                        if (Math.Abs(e_i[j]) < 1)
                            alpha = Math.Sign(param[i]) *
                                    Vector3d.VectorAngle(new Vector3d(1, 0, 0),
                                        a_i[j]*
                                        (conicpoints[j*nsamples + i] - focalPoints[j]));
                        else
                            alpha = Math.Sign(param[i])*
                                    Vector3d.VectorAngle(new Vector3d(1, 0, 0),
                                        (Math.Sign(a_i[j]*e_i[j]))*
                                        (conicpoints[j*nsamples + i] - focalPoints[j]));
                    }
                    paramall[j*nsamples + i] = alpha;
                    double r;
                    // Calculate the sample points on the conic.
                    if (parcase)
                    {
                        if (Math.Sign(e_i[j]*(a_i[j])) < 0) 
                            r = -Math.Abs(a_i[j])/(1 + Math.Cos(alpha));
                        else r = 
                                Math.Abs(a_i[j])/(1 + Math.Cos(alpha));
                    }
                    else if (circcase)
                        r = a_i[j];
                    else r = (a_i[j])/(1 + e_i[j]*Math.Cos(alpha));

                    // Sample i of conic j goes into row j+1, measured from focalPoints[j].
                    conicpoints[(j + 1)*nsamples + i] = focalPoints[j] +
                                                        new Point3d(r*Math.Cos(alpha),
                                                            Math.Sign(alpha)*Math.Abs(r*Math.Sin(alpha)), 0);
                }
                // e is negated only after sampling, so the next conic's rules and all later reads
                // see the negated value.
                if (!parcase && !circcase) e_i[j] = -e_i[j];
            }

            return true;
        }

        /// <summary>
        /// Outside the parabola case, newfocalPoints[1] stays at the origin and every focal segment
        /// is scaled: by foldangle for an ellipse, by 1/foldangle for a hyperbola. For example,
        /// foldangle 1.5 turns an ellipse's 2.667 into 4 and a hyperbola's 3 into 2. Parabola foci
        /// are shared or shifted along x by the flat distance, plus a foldratio term in one branch.
        /// Always returns true.
        /// </summary>
        private bool computeNewFocalpoints()
        {
            newfocalPoints = new Point3d[ncurves + 1];
            newfocalPoints[1] = focalPoints[1];
            var foldAngleFactor = foldangle;
            if (!parcase)
            {
                if (Math.Abs(e_i[0]) > 1) foldAngleFactor = 1.0/foldangle;

                newfocalPoints[0] = (Point3d)(foldAngleFactor*(focalPoints[0] - focalPoints[1]));

                for (var j = 2; j < ncurves + 1; j++)
                {
                    foldAngleFactor = foldangle;
                    if (Math.Abs(e_i[j - 1]) > 1) foldAngleFactor = 1.0/foldangle;

                    newfocalPoints[j] = newfocalPoints[j - 1] + foldAngleFactor*(focalPoints[j] - focalPoints[j - 1]);
                }
            }
            else
            {
                for (var j = 1; j < ncurves; j++)
                {
                    if (e_i[j-1] > 0)
                    {
                        newfocalPoints[j] = newfocalPoints[j - 1];
                    }
                    else
                    {
                        if (a_i[j - 1] > 0)
                        {
                            if (c_e[j] > 0)
                            {
                                newfocalPoints[j] = newfocalPoints[j - 1] + (focalPoints[j] - focalPoints[j - 1]);
                            }
                            else
                            {
                                var inity = focalPoints[j].DistanceTo(focalPoints[j-1]);
                                newfocalPoints[j] = newfocalPoints[j - 1] + new Vector3d(inity + 2*foldratio*Math.Abs(a_i[j]), 0, 0);
                            }
                        }
                        else
                        {
                            if (c_e[j] > 0)
                            {
                                newfocalPoints[j] = newfocalPoints[j - 1] + (focalPoints[j] - focalPoints[j - 1]);
                            }
                            else
                            {
                                var inity = focalPoints[j].DistanceTo(focalPoints[j-1]);
                                newfocalPoints[j] = newfocalPoints[j - 1] + new Vector3d(inity +2*foldratio*a_i[j], 0, 0);
                            }
                        }
                    }
                }
            }
            return true;
        }





        protected override Bitmap Icon => Properties.Resources.dca_small;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("576c6af2-dc30-44d2-9526-21a603484335");
    }
}
