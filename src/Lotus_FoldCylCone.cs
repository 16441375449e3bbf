using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino;

/// <summary>
/// This script is used to fold a cylinder and a (multi-) cone
/// </summary>
namespace Lotus
{
    /// <summary>
    /// Folds a developable patch along a crease into a cylinder or a cone. It builds ruled surfaces
    /// in 3D together with their flat 2D counterparts. As this code reads them, samplePoints index
    /// i is the start of sampled ruling i and i + ccsamples is its end.
    /// </summary>
    public class Lotus_FoldCylCone
    {
        public List<Surface> srfs2D;//The two generated ruling surfaces in 2D
        public List<Surface> srfs3D;//The two initial ruling surfaces in 3D
        public List<Point3d> pts;//Debug function. Used to check if some key points are created correctly
        Point3d pt1;//Control points in 3D
        public Point3d pt3;//Point p3 in 3D. Together with the control points, it is used to generate ruling surface
        Point3d pt2;//End of the surface in 3D
        Point3d pt12D;//Control points in 2D
        Point3d pt32D;//Point p3 in 2D. Together with the control points, it is used to generate ruling surface
        Point3d pt22D;//End of the surface in 2D
        bool intoCone;//True if the surface unfold into a cone.
        public NurbsSurface srf;//Original surface in 3D
        public NurbsSurface srf2D;//Unfolded version of the surface 
        public List<Point3d> pts2D;//point p3 in 2D
        public List<Line> tangents;//Debug function. Used to check if the tangent of the closed point is correct or not.
        Vector3d dB; //Ruling direction in 3D
        Vector3d dB2D;//Ruling direction in 2D
        int ccsamples; //Number of samples of the ruling
        Lotus_DevelopableSurface ccDevSrf; //The surface that is being transformed
        public int srfDegree; //Degree of the ruling surface
        double[] length;//Distance from each sample point to the point p3
        double[] lengthB;//Distance from each of the offset curve to the sample point. Used to transform from the control point to the offset.
        Point3d[] cccontrolPoints;//Offset of the control point in 3D
        Point3d[] cccontrolPoints2D;//Offset of the control point in 2D
        public Curve creasecurve;//Curve on where the two surfaces meet. In 3D
        public Curve creasecurve2D;//Curve on where the two surfaces meet. In 2D

        // Plane normals for unrolled curves
        Vector3d[] planeNormals;
        bool unrolled; // false when the surface could not be unrolled

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="srf"> Surface to be unfolded </param>
        /// <param name="intoCone">Direction of unfolding</param>
        /// <param name="nsamples"> Number of samples of the ruling </param>
        public Lotus_FoldCylCone(NurbsSurface srf, bool intoCone, int nsamples)
        {
            this.srf = srf;
            this.intoCone = intoCone;
            pts2D = new List<Point3d>();
            pts = new List<Point3d>();
            srfs3D = new List<Surface>();
            srfs2D = new List<Surface>();
            // If unrolling fails, unrolled stays false and both setInput overloads return false.
            unrolled = prepareAndUnrollSurface(nsamples);

        }

        /// <summary>
        /// Set the input if the input are on the 3D surface
        /// </summary>
        /// <param name="pt1">Endpoint of control points 1</param>
        /// <param name="pt2">Endpoint of control points 2</param>
        /// <param name="pt3">Point 3, acts as a closed point</param>
        /// <returns></returns>
        public bool setInput(Point3d pt1t, Point3d pt2t, Point3d pt3) {
            // Projects pt1t and pt2t onto the surface and unrolls them, then places pt3's 2D
            // image. For a cone it keeps both 3D distances to pt3. For a cylinder it keeps the
            // ruling offset between the two points.
            if (!unrolled) return false;

            double u1, v1, u2, v2;

            // Compute closest point to the surface. 
            if (!srf.ClosestPoint(pt1t, out u1, out v1) || !srf.ClosestPoint(pt2t, out u2, out v2)) {
                RhinoApp.WriteLine("Error: Surface closest points not recognized. Try other input");
                return false;
            }

            pt1 = srf.PointAt(u1, v1);
            pt2 = srf.PointAt(u2, v2);
            // pt3 is stored as given and is not projected onto the surface.
            this.pt3 = pt3;

            //These vectors are used in another function. For the sake of saving computation, code is written this way.
            Vector3d dir1, NN1, dir2, NN2;

            //Unroll function
            pt12D = unrollPoint(pt1, false, 0, out dir1, out NN1);
            pt22D = unrollPoint(pt2, false, 0, out dir2, out NN2);

            //Update the point list
            pts2D.Add(pt12D);
            // pts2D is only ever appended to, so each successful call adds three more points.
            pts2D.Add(pt22D);

            //Computing the position of the closed point in 2D
            if (intoCone) {
                //Useful length
                double SR1 = (pt1 - pt3).Length;
                // The 2D apex must keep its 3D distances to both points, so it lies on circles of
                // radius SR1 around pt12D and SR2 around pt22D. Example: centres 6 apart with both
                // radii 5 meet 4 units off the midpoint of the chord.
                double SR2 = (pt2 - pt3).Length;

                //Computing the cirlce's radius
                Circle C1 = new Circle(pt12D, SR1);
                Circle C2 = new Circle(pt22D, SR2);

                //Computing the intersection. If there is no intersection in plane, intersection of straight line is computed
                CurveIntersections I = Intersection.CurveCurve(C1.ToNurbsCurve(), C2.ToNurbsCurve(), 0.1, 0.1);
                if (I.Count == 0) {
                    RhinoApp.WriteLine("Error: No 2D apex found.");
                    return false;
                }
                Point3d IP1;
                Point3d IP2;
                // A tangent contact gives a single point, which serves as both candidates.
                if (I.Count == 1) {
                    IP1 = I[0].PointA;
                    IP2 = I[0].PointA;
                }
                else {
                    IP1 = I[0].PointA;
                    IP2 = I[1].PointA;
                }

                //Choose the correct intersection
                Vector3d AX = pt22D - pt12D;
                // AX is the chord pt12D→pt22D rotated +90° about Z. The candidate on its positive
                // side wins; otherwise IP2 is taken.
                AX.Rotate(Math.PI / 2, new Vector3d(0, 0, 1));
                if (Vector3d.Multiply(AX, IP1 - pt12D) > 0) {
                    pt32D = IP1;
                }
                else {
                    pt32D = IP2;
                }

                pts2D.Add(pt32D);

            }
            else {
                //Similar to cone, we need to compute the extension of the two vectors
                dB = pt3 - pt1;
                dB.Unitize();

                // Since t = u + dB·(pt1 - pt2), the difference u - t equals dB·(pt2 - pt1). That
                // is the offset between the two points along the ruling, and the unrolling must
                // preserve it.
                double u = (pt3 - pt1).Length;//dot product of the extension vectors
                double t = Vector3d.Multiply(dB, pt3 - pt2);//dot product of the direction vector and the inverse extension vector of p2p3

                //We have two triangles, and angle A is the same. Here we use triangle side rule to compute the lengths. Cosine rule may also be used.  
                double det_B = Vector3d.Multiply(pt12D - pt22D, pt12D - pt22D) - (u - t) * (u - t);
                if (det_B < 0) {
                    RhinoApp.WriteLine("Error: Cylinder ruling direction not found.");
                    return false;
                }
                double H = Vector3d.Multiply(pt12D - pt22D, pt12D - pt22D);
                // A1 and A2 are the two unit directions whose projection on pt22D - pt12D equals u
                // - t, one on each side of the chord. Dividing by H keeps them unit length,
                // because det_B + (u - t)² = H.
                double A1 = Math.Atan2(((-1) * (u - t) * (pt12D.Y - pt22D.Y) + (pt12D.X - pt22D.X) * Math.Sqrt(det_B)) / H,
                                        ((-1) * ((u - t) * (pt12D.X - pt22D.X) + (pt12D.Y - pt22D.Y) * Math.Sqrt(det_B))) / H);
                double A2 = Math.Atan2(((-1) * (u - t) * (pt12D.Y - pt22D.Y) - (pt12D.X - pt22D.X) * Math.Sqrt(det_B)) / H,
                                        ((-1) * (u - t) * (pt12D.X - pt22D.X) + (pt12D.Y - pt22D.Y) * Math.Sqrt(det_B)) / H);
                Vector3d dB_1 = new Vector3d(Math.Cos(A1), Math.Sin(A1), 0);
                Vector3d dB_2 = new Vector3d(Math.Cos(A2), Math.Sin(A2), 0);
                Vector3d dxy = pt22D - pt12D;
                dxy.Rotate(Math.PI / 2, new Vector3d(0, 0, 1));
                dB2D = dB_2;
                // Uses the same side rule as the cone apex: the candidate on the left of
                // pt12D→pt22D is kept.
                if (Vector3d.Multiply(dxy, dB_1) > 0) {
                    dB2D = dB_1; // dB_1 is the correct direction of the cylinder ruling direction in 2D
                }//Once we obtain the direction, we can easily obtain the location of the point using distance = v * t 
                else {
                    dB2D = dB_2;
                }
                // Stepping the 3D distance u along the unit ruling preserves |pt3 - pt1| in the
                // development.
                pt32D = pt12D + u * dB2D;
                pts2D.Add(pt32D);

            }
            return true;
        }

        /// <summary>
        /// Set the input if the input is not necessarily on the 3D surface
        /// </summary>
        /// <param name="pt1">Initial control points, define the ruling</param>
        /// <param name="pt2">End control points, defined on the final surface in plane</param>
        /// <param name="pt3">Point 3, acts as the closed point</param>
        /// <returns></returns>
        public bool setInput(Point3d pt1, double angle1, Point3d pt3) {
            // Only pt1 is unrolled. pt3's 2D image is found by turning the 2D tangent by the 3D
            // angle between pt3 - pt1 and the 3D tangent, then stepping the same distance.
            if (!unrolled) return false;
            //Recording the initial data
            this.pt1 = pt1;
            this.pt3 = pt3;
            // Recreated on each call; it holds the 3D and the 2D tangent line at pt1.
            tangents = new List<Line>();

            //These vectors are used as the input of of other functions. Created in this way to save time
            Vector3d dirVec, dirVec_2D, NN1, NN2;

            //unroll the point to get the starting location
            pt12D = unrollPoint(pt1, true, angle1, out dirVec, out dirVec_2D);
            unrollPoint(pt1, true, 0, out NN1, out NN2);
            pts2D.Add(pt12D);
            tangents.Add(new Line(pt1, pt1 + dirVec));
            tangents.Add(new Line(pt12D, pt12D + dirVec_2D));

            //compute the angle so we know where the rulings originally stand
            double Astart = Vector3d.VectorAngle(pt3 - pt1, dirVec);

            // rotate the 2d vector by the angle difference between the 3d rulings and the 2d rulings.
            Vector3d dxy = new Vector3d(dirVec_2D);
            // VectorAngle is unsigned in [0, π], so this always turns counterclockwise about Z.
            dxy.Rotate(Astart, new Vector3d(0, 0, 1));

            //computing the coordinate of the last intersection
            pt32D = pt12D + pt3.DistanceTo(pt1) * dxy;
            pts2D.Add(pt32D);

            return true;
        }
        /// <summary>
        /// Function to compute a 2D point from a 3D point on a surface.
        /// </summary>
        /// <param name="pt">3D point to be unrolled</param>
        /// <param name="computeTan">If true, computes tangent direction on the surface</param>
        /// <param name="angle">angle for rotating the tangent</param>
        /// <param name="tanDir">Unit vector Tangent direction on the surface after rotate</param>
        /// <param name="tanDir_2D"> Unit vector Tangent direction in 2D after rotate</param>
        /// <returns></returns>
        Point3d unrollPoint(Point3d pt, bool computeTan, double angle, out Vector3d tanDir, out Vector3d tanDir_2D) {

            // Maps a surface point into the development. u selects the strip between two
            // consecutive sampled rulings and v the position along the ruling. The 2D point is
            // then blended from the four 2D strip corners.
            double u, v;
            srf.ClosestPoint(pt, out u, out v);//Closest point parameters (u,v)

            Point3d uv_00 = srf.PointAt(u, srf.Domain(1).Min);//Coordinate position of (u,Vmin)
            Point3d uv_01 = srf.PointAt(u, srf.Domain(1).Max);//Coordinate position of (u,Vmax)

            Vector3d dir_uv0 = uv_00 - pt;
            Vector3d dir_uv1 = uv_01 - pt;

            // v is replaced by the point's relative distance from the Vmin end, in [0, 1].
            // Example: 3 from the Vmin end and 1 from the Vmax end gives v = 0.75.
            v = dir_uv0.Length / (dir_uv0.Length + dir_uv1.Length);

            // debug: should be 0
            if ((srf.PointAt(u, v) - pt).Length > 0.01)
                RhinoApp.WriteLine("Warning: points not close to surface!");

            //Computing which section the point is located in. Managing the actual location of the closest point from the sample points
            int w = 0;
            // Stops at the first sample param not below u, then steps back one so that samples w
            // and w + 1 bracket u. w always stays in [0, param.Length - 2], which needs at least
            // two samples.
            while (w < ccDevSrf.param.Length - 1 && ccDevSrf.param[w] < u) {
                w++;
            }
            if (w > 0)
                w--;

            //Computing the points' distance from the point 
            Line l1 = new Line(ccDevSrf.samplePoints3D[w], ccDevSrf.samplePoints3D[ccsamples + w]);
            Line l2 = new Line(ccDevSrf.samplePoints3D[w + 1], ccDevSrf.samplePoints3D[ccsamples + w + 1]);
            double dist_l1 = l1.DistanceTo(pt, false);
            double dist_l2 = l2.DistanceTo(pt, false);

            //Based on the ratio of length, select a point in between.
            Point3d pt2D = (1 - v) * (dist_l2 / (dist_l1 + dist_l2) * ccDevSrf.samplePoints2D[w] + dist_l1 / (dist_l1 + dist_l2) * ccDevSrf.samplePoints2D[w + 1])
                            + v * (dist_l2 / (dist_l1 + dist_l2) * ccDevSrf.samplePoints2D[ccsamples + w] + dist_l1 / (dist_l1 + dist_l2) * ccDevSrf.samplePoints2D[ccsamples + w + 1]);
            // The development lies in the XY plane.
            pt2D.Z = 0;

            tanDir_2D = new Vector3d();
            tanDir = new Vector3d();
            if (computeTan) {

                Vector3d dir2 = uv_01 - uv_00;//Vector does not need to have a spacial meaning
                dir2.Unitize();

                //In tangent direction case, the direction need to be somehow randomized.
                Vector3d tangentDir = Vector3d.CrossProduct(srf.NormalAt(u, v), dir2);
                // The ruling direction rotated by angle about the surface normal, so tanDir stays
                // tangent to the surface.
                tanDir = Math.Cos(angle) * dir2 + Math.Sin(angle) * tangentDir;
                tanDir.Unitize();

                //Computing the 2D tangent direction using similar technique.
                Vector3d tangentDir2 = dist_l2 / (dist_l1 + dist_l2) * ccDevSrf.samplePoints2D[w] + dist_l1 / (dist_l1 + dist_l2) * ccDevSrf.samplePoints2D[w + 1]
                    - (dist_l2 / (dist_l1 + dist_l2) * ccDevSrf.samplePoints2D[ccsamples + w] + dist_l1 / (dist_l1 + dist_l2) * ccDevSrf.samplePoints2D[ccsamples + w + 1]);
                tangentDir2.Z = 0;//no z-component!
                tangentDir2.Unitize();


                // A method to deduce the tangent component that is perpendicular to the surface.
                Transform Xform = Transform.Rotation(Math.PI / 2, new Point3d(0, 0, 0));
                Vector3d tangentDir2Perp = new Vector3d(tangentDir2);
                tangentDir2Perp.Transform(Xform);// A vector that is rotated pi/2 around the normal
                tanDir_2D = Math.Cos(Math.PI + angle) * tangentDir2 + Math.Sin(Math.PI + angle) * tangentDir2Perp;

            }

            return pt2D;

        }

        /// <summary>
        /// Prepare the no-memory surface and unroll the surface for computation
        /// </summary>
        /// <returns></returns>
        bool prepareAndUnrollSurface(int nsamples)
        {
            // On success this also sets srf, srf2D and ccsamples. Every later i + ccsamples index
            // relies on ccsamples matching the sampled data.
            ccDevSrf = new Lotus_DevelopableSurface();

            if (!ccDevSrf.setSurface(srf)) {
                RhinoApp.WriteLine("Error: Something went wrong when unrolling the surface.");
                return false;
            }

            // overwrite with the preprocessed 3D surface
            srf = ccDevSrf.getsurface3D();

            srfDegree = srf.Degree(0);
            // Even degrees are raised to 3 for the crease curves and ruled surfaces; odd degrees
            // are kept. Example: 2 becomes 3, while 5 stays 5.
            if (srf.Degree(0) % 2 == 0)
                srfDegree = 3;

            // small work around to get the data
            srf2D = ccDevSrf.computeDevelopment(nsamples);
            // Must come after computeDevelopment, which fills param.
            ccsamples = ccDevSrf.param.Length;
            return true;

        }

        /// <summary>
        /// Set the planes for the optimization with target positions
        /// </summary>
        /// <param name="planeParam"> Averaged mid-segment param as set in GH code to use one parameter for no-memory processing</param>
        /// <param name="planeVec"> Plane normals supplied by user for beams</param>
        /// <returns></returns>
        public bool setPlanes(List<double> planeParam, List<Vector3d> planeVec) {

            // Each sample is assigned the planeParam interval that contains its param. planeParam
            // must be ascending, and its last value must be at least the largest sample param for
            // j + 1 to stay in range.
            planeNormals = new Vector3d[ccsamples];

            int j = 0;
            for (int i = 0; i < ccsamples; ++i) {
                // find interval
                while (ccDevSrf.param[i] > planeParam[j + 1])
                    ++j;

                // compute normal
                Vector3d Normal3D = ccDevSrf.samplePoints3D[i + ccsamples] - ccDevSrf.samplePoints3D[i];
                Vector3d Normal2D = planeVec[j];

                Normal3D.Unitize();
                Normal2D.Unitize();
            }
            return true;
        }

        /// <summary>
        /// Compute the Surfaces when folding into a cone or a cylinder
        /// </summary>
        /// <param name="flip">Ease of control over which surface is going to be kept.</param>
        /// <returns></returns>
        public bool computeSurfaces(bool flip) {
            //Local variables
            length = new double[ccsamples];
            // Needs a prior successful setInput. Solves a crease point on every sampled ruling.
            // The cone case uses equal distance to the apex in 3D and 2D; the cylinder case uses
            // equal offset along dB. Two surface pairs are then built: the folded part (added
            // first) and the kept part.
            lengthB = new double[ccsamples];
            cccontrolPoints = new Point3d[ccsamples];
            cccontrolPoints2D = new Point3d[ccsamples];
            Point3d[] C_CC = new Point3d[2 * ccsamples];
            Point3d[] C_CC2 = new Point3d[2 * ccsamples];
            Vector3d[] origRulingDirection = new Vector3d[ccsamples];
            Vector3d[] origRulingDirection2D = new Vector3d[ccsamples];
            double maxLB = 0;
            double minLB = 0;
            double minL = 0;
            double maxL = 0;
            double maximumCreaseLength = 0;//Various parameters recorded to record the length of surface
            List<int> debuglist = new List<int>();//Debug variables
            double meanRulingLength = 0;

            // Creating a chord vector for every point in 3D and 2D
            for (int i = 0; i < ccsamples; ++i) {
                Vector3d ruling3D = ccDevSrf.samplePoints3D[i + ccsamples] - ccDevSrf.samplePoints3D[i];
                Vector3d ruling2D = ccDevSrf.samplePoints2D[i + ccsamples] - ccDevSrf.samplePoints2D[i];
                // A near-zero first or last ruling, such as one at a pointed end, borrows its
                // neighbour's direction. This needs ccsamples ≥ 2.
                if (ruling3D.Length < 0.0001 && i == 0) {
                    ruling3D = ccDevSrf.samplePoints3D[1 + ccsamples] - ccDevSrf.samplePoints3D[1];
                    ruling2D = ccDevSrf.samplePoints2D[1 + ccsamples] - ccDevSrf.samplePoints2D[1];
                }
                if (ruling3D.Length < 0.00001 && i == ccsamples - 1) {
                    ruling3D = ccDevSrf.samplePoints3D[ccsamples - 2 + ccsamples] - ccDevSrf.samplePoints3D[ccsamples - 2];
                    ruling2D = ccDevSrf.samplePoints2D[ccsamples - 2 + ccsamples] - ccDevSrf.samplePoints2D[ccsamples - 2];
                }
                meanRulingLength += ruling3D.Length;
                ruling3D.Unitize();
                ruling2D.Unitize();
                origRulingDirection[i] = ruling3D;
                origRulingDirection2D[i] = ruling2D;
            }
            // Only the cylinder branch uses the mean, to reject crease points farther than 5 times
            // this length.
            meanRulingLength /= ccsamples;

            maxLB = 0;
            minLB = 0;

            Point3d[] CR_CC = new Point3d[2 * ccsamples];
            Point3d[] CR_CC2 = new Point3d[2 * ccsamples];

            if (intoCone) {
                // Solve each equation
                for (int j = 0; j < ccDevSrf.param.Length; ++j) {
                    Point3d B_ = ccDevSrf.samplePoints3D[j];
                    Point3d A_ = ccDevSrf.samplePoints2D[j];
                    // Setting |pt32D - (A_ + L·r2D)| equal to |pt3 - (B_ + L·r3D)| and expanding
                    // cancels the L² terms. That leaves L = 0.5·(|pt32D - A_|² - |pt3 - B_|²) /
                    // detoff.
                    double detoff = (pt32D - A_) * origRulingDirection2D[j] - (pt3 - B_) * origRulingDirection[j];
                    // A near-parallel case gets a tiny denominator in place of zero, giving a very
                    // large length instead of infinity. Its index is recorded in debuglist.
                    if (Math.Abs(detoff) < 1E-6) {
                        detoff = 0.00001;
                        debuglist.Add(j);
                    }
                    // Example: squared distances 25 (2D) and 9 (3D) with detoff = 2 give length
                    // 0.5·16/2 = 4 along the ruling.
                    length[j] = 0.5 * ((pt32D - A_) * (pt32D - A_) - (pt3 - B_) * (pt3 - B_)) / detoff;

                    //Computing all the control points of the surface.
                    cccontrolPoints[j] = B_ + length[j] * origRulingDirection[j];
                    cccontrolPoints2D[j] = A_ + length[j] * origRulingDirection2D[j];
                    C_CC[ccsamples + j] = B_ + length[j] * origRulingDirection[j];
                    C_CC2[ccsamples + j] = A_ + length[j] * origRulingDirection2D[j];
                    CR_CC[j] = cccontrolPoints[j];
                    CR_CC2[j] = cccontrolPoints2D[j];
                    lengthB[j] = (cccontrolPoints[j] - pt3).Length;

                    // Fails when the crease point is farther from the apex than the ruling start
                    // and also farther from the ruling start than from the apex.
                    if (lengthB[j] > (B_ - pt3).Length && (B_ - cccontrolPoints[j]).Length > (cccontrolPoints[j] - pt3).Length) {
                        RhinoApp.WriteLine("Error: Surfaces too long.");
                        return false;
                    }
                    // minL and maxL start at 0, so always minL ≤ 0 ≤ maxL.
                    if (maxLB < lengthB[j])
                        maxLB = lengthB[j];
                    if (length[j] < minL)
                        minL = length[j];
                    if (length[j] > maxL)
                        maxL = length[j];
                    // maximumCreaseLength ends as the largest amount by which a crease point
                    // overshoots its ruling's end, never below 0.
                    if (length[j] > maximumCreaseLength + (ccDevSrf.samplePoints3D[j + ccsamples] - ccDevSrf.samplePoints3D[j]).Length) {
                        maximumCreaseLength = length[j] - (ccDevSrf.samplePoints3D[j + ccsamples] - ccDevSrf.samplePoints3D[j]).Length;
                    }
                }

                creasecurve = Curve.CreateInterpolatedCurve(cccontrolPoints, srfDegree);
                creasecurve2D = Curve.CreateInterpolatedCurve(cccontrolPoints2D, srfDegree);

                if (!flip) {
                    // the cone surface runs from the crease to the apex
                    Surface CRSrf = Surface.CreateExtrusionToPoint(creasecurve, pt3);
                    Surface CRSrf2 = Surface.CreateExtrusionToPoint(creasecurve2D, pt32D);
                    srfs3D.Add(CRSrf);
                    srfs2D.Add(CRSrf2);
                }
                else {
                    for (int j = 0; j < ccsamples; ++j) {
                        // create normalized vector in both 3D and 2D pointing to the apex
                        Vector3d b_ = pt3 - cccontrolPoints[j];
                        b_.Unitize();
                        Vector3d b2_ = pt32D - cccontrolPoints2D[j];
                        b2_.Unitize();

                        // With flip, each ruling is continued away from the apex by maxLB -
                        // lengthB[j], so every far end lies maxLB from the apex. Example: lengthB
                        // 3 and maxLB 5 give a 2-unit continuation.
                        CR_CC[j + ccsamples] = cccontrolPoints[j] - (maxLB - lengthB[j]) * b_;
                        CR_CC2[j + ccsamples] = cccontrolPoints2D[j] - (maxLB - lengthB[j]) * b2_;
                    }
                    // The grid has 2 rows (crease points, then far ends) of ccsamples points each.
                    // It is linear across the rulings and of degree srfDegree along the crease.
                    NurbsSurface CRSrf = NurbsSurface.CreateFromPoints(CR_CC, 2, ccsamples, 1, srfDegree);
                    srfs3D.Add(CRSrf);
                    NurbsSurface CRSrf2 = NurbsSurface.CreateFromPoints(CR_CC2, 2, ccsamples, 1, srfDegree);
                    srfs2D.Add(CRSrf2);
                }
            }
            else {
                // ruling direction of the cylinder in 3D and 2D
                dB = pt3 - pt1;
                dB.Unitize();
                dB2D = pt32D - pt12D;
                dB2D.Unitize();
                // Axial positions of the apex point along the cylinder direction, in 3D and in 2D.
                double p3dB = Vector3d.Multiply(new Vector3d(pt3), dB);
                double p32DdB = Vector3d.Multiply(dB2D, new Vector3d(pt32D));

                // Solve each equation
                for (int j = 0; j < ccDevSrf.param.Length; ++j) {
                    Point3d B_ = ccDevSrf.samplePoints3D[j];
                    Point3d A_ = ccDevSrf.samplePoints2D[j];
                    Vector3d dir1 = origRulingDirection[j];
                    Vector3d dir2 = origRulingDirection2D[j];
                    dir1.Unitize();
                    dir2.Unitize();
                    double detoff = Vector3d.Multiply(dir1, dB) - Vector3d.Multiply(dir2, dB2D);
                    // Here a tiny detoff is only recorded in debuglist; the division below still
                    // uses it as is.
                    if (Math.Abs(detoff) < 0.00001) {
                        debuglist.Add(j);
                    }
                    // Chooses L so that the crease point has the same offset from pt3 along dB in
                    // 3D as in 2D along dB2D.
                    length[j] = 1 / detoff * (p3dB - p32DdB - Vector3d.Multiply(new Vector3d(B_), dB) + Vector3d.Multiply(new Vector3d(A_), dB2D));
                    // Works out to dB·(pt3 - crease point): the signed axial distance from the
                    // crease point to pt3, which is the same in 3D and in 2D.
                    lengthB[j] = -(1 / detoff * ((p3dB - Vector3d.Multiply(new Vector3d(B_), dB)) * Vector3d.Multiply(dir2, dB2D)
                                               - (p32DdB - Vector3d.Multiply(new Vector3d(A_), dB2D)) * Vector3d.Multiply(dir1, dB)));

                    // Example: with a mean ruling length of 2, any |length| or |lengthB| above 10
                    // stops the whole fold.
                    if (Math.Abs(lengthB[j]) > 5 * meanRulingLength || Math.Abs(length[j]) > 5 * meanRulingLength) {
                        RhinoApp.WriteLine("Error: Surfaces too long.");
                        return false;
                    }

                    //Computing all the control points of the surface.
                    cccontrolPoints[j] = B_ + length[j] * dir1;
                    cccontrolPoints2D[j] = A_ + length[j] * dir2;
                    if (maxLB < lengthB[j])
                        maxLB = lengthB[j];
                    if (minLB > lengthB[j])
                        minLB = lengthB[j];
                    if (length[j] < minL)
                        minL = length[j];
                    if (length[j] > maxL)
                        maxL = length[j];
                    if (length[j] > maximumCreaseLength + (ccDevSrf.samplePoints3D[j + ccsamples] - ccDevSrf.samplePoints3D[j]).Length) {
                        maximumCreaseLength = length[j] - (ccDevSrf.samplePoints3D[j + ccsamples] - ccDevSrf.samplePoints3D[j]).Length;
                    }
                    C_CC[ccsamples + j] = B_ + length[j] * dir1;
                    C_CC2[ccsamples + j] = A_ + length[j] * dir2;
                    CR_CC[j] = B_ + length[j] * dir1;
                    CR_CC2[j] = A_ + length[j] * dir2;
                }

                // extend the control points along the ruling direction, flipped based on the input flip
                for (int j = 0; j < ccsamples; ++j) {
                    if (!flip) {
                        // Every far end lands on one plane perpendicular to dB. Without flip it
                        // moves forward by lengthB - minLB ≥ 0. With flip it moves backward by
                        // maxLB - minLB - lengthB ≥ 0, to the other side of the crease.
                        CR_CC[j + ccsamples] = cccontrolPoints[j] + (-minLB + lengthB[j]) * dB;
                        CR_CC2[j + ccsamples] = cccontrolPoints2D[j] + (-minLB + lengthB[j]) * dB2D;
                    }
                    else {
                        CR_CC[j + ccsamples] = cccontrolPoints[j] - (-minLB + maxLB - lengthB[j]) * dB;
                        CR_CC2[j + ccsamples] = cccontrolPoints2D[j] - (-minLB + maxLB - lengthB[j]) * dB2D;
                    }
                }
                NurbsSurface CRSrf = NurbsSurface.CreateFromPoints(CR_CC, 2, ccsamples, 1, srfDegree);
                NurbsSurface CRSrf2 = NurbsSurface.CreateFromPoints(CR_CC2, 2, ccsamples, 1, srfDegree);
                srfs3D.Add(CRSrf);
                srfs2D.Add(CRSrf2);
            }

            //Computing the two end points of the surfaces
            double size_cal = 0;
            if (intoCone) {
                for (int j = 0; j < ccsamples; ++j) {
                    // The sign of size_cal, negated when flip is set, decides which side of the
                    // crease is kept on each ruling.
                    size_cal = Vector3d.Multiply(origRulingDirection2D[j], pt32D - ccDevSrf.samplePoints2D[j]) - Vector3d.Multiply(origRulingDirection[j], pt3 - ccDevSrf.samplePoints3D[j]);
                    double lenoflines_ = (ccDevSrf.samplePoints3D[j + ccsamples] - ccDevSrf.samplePoints3D[j]).Length;
                    if (flip)
                        size_cal *= -1;
                    if (size_cal > 0) {
                        // Pulls the start back to B + minL·ruling. Since minL ≤ 0, all starts line
                        // up at the same offset.
                        C_CC[j] = cccontrolPoints[j] - (-minL + length[j]) * origRulingDirection[j];
                        C_CC2[j] = cccontrolPoints2D[j] - (-minL + length[j]) * origRulingDirection2D[j];
                    }
                    else {
                        // Extends to the ruling end plus maximumCreaseLength. Example: a ruling of
                        // length 4 with an overshoot of 1 ends 5 from its start.
                        C_CC[j] = cccontrolPoints[j] + (lenoflines_ + maximumCreaseLength - length[j]) * origRulingDirection[j];
                        C_CC2[j] = cccontrolPoints2D[j] + (lenoflines_ + maximumCreaseLength - length[j]) * origRulingDirection2D[j];
                    }
                }
            }
            else {
                for (int j = 0; j < ccsamples; ++j) {
                    size_cal = Vector3d.Multiply(origRulingDirection2D[j], dB2D) - Vector3d.Multiply(origRulingDirection[j], dB);
                    double lenoflines_ = (ccDevSrf.samplePoints3D[j + ccsamples] - ccDevSrf.samplePoints3D[j]).Length;
                    if (flip)
                        size_cal *= -1;
                    if (size_cal > 0) {
                        C_CC[j] = cccontrolPoints[j] - (-minL + length[j]) * origRulingDirection[j];
                        C_CC2[j] = cccontrolPoints2D[j] - (-minL + length[j]) * origRulingDirection2D[j];
                    }
                    else {
                        C_CC[j] = cccontrolPoints[j] + (lenoflines_ + maximumCreaseLength - length[j]) * origRulingDirection[j];
                        C_CC2[j] = cccontrolPoints2D[j] + (lenoflines_ + maximumCreaseLength - length[j]) * origRulingDirection2D[j];
                    }
                }
            }
            creasecurve = Curve.CreateInterpolatedCurve(cccontrolPoints, srfDegree);
            creasecurve2D = Curve.CreateInterpolatedCurve(cccontrolPoints2D, srfDegree);

            //Computing the ruling surface using the two computed figures above.
            if (size_cal < 0 && ccDevSrf.isCone > 0) {
                Surface RRcrsrf = Surface.CreateExtrusionToPoint(creasecurve, ccDevSrf.samplePoints3D[ccsamples * (int)ccDevSrf.isCone]);
                srfs3D.Add(RRcrsrf);
                Surface RRcrsrf2 = Surface.CreateExtrusionToPoint(creasecurve2D, ccDevSrf.samplePoints2D[ccsamples * (int)ccDevSrf.isCone]);
                srfs2D.Add(RRcrsrf2);
            }
            else {
                // Interpolates rather than using control points. Row 0 holds the trimmed or
                // extended starts and row 1 the crease points.
                NurbsSurface RRcrsrf = NurbsSurface.CreateThroughPoints(C_CC, 2, ccsamples, 1, srfDegree, false, false);
                srfs3D.Add(RRcrsrf);
                NurbsSurface RRcrsrf2 = NurbsSurface.CreateThroughPoints(C_CC2, 2, ccsamples, 1, srfDegree, false, false);
                srfs2D.Add(RRcrsrf2);
            }
            return true;
        }

        /// <summary>
        /// Compute the Surfaces when the input are not located on the surface
        /// </summary>
        /// <param name="flip">Ease of control over which surface is going to be kept.</param>
        /// <param name="N"> Initial normal of P3 in 3D space</param>
        /// <param name="angle"> Orientation of needed to create self-intersection in the early phase</param>
        /// <returns></returns>
        public bool computeSurfaces(bool flip, Vector3d N, double angle) {

            //Regression sample. Compute the distance of the specific end points to p3. 
            int offset = 0;
            Line l = new Line(ccDevSrf.samplePoints3D[0], ccDevSrf.samplePoints3D[ccsamples]);
            double dist_l = l.DistanceTo(pt1, false);
            // The search stops before the last ruling, so offset stays in [0, ccsamples - 2] and
            // offset + 1 is always a valid ruling. DistanceTo with false measures to the infinite
            // line, so the line's direction does not matter.
            for (int i = 1; i < ccsamples - 1; ++i) {
                l = new Line(ccDevSrf.samplePoints3D[i + ccsamples], ccDevSrf.samplePoints3D[i]);
                if (dist_l > l.DistanceTo(pt1, false)) {
                    dist_l = l.DistanceTo(pt1, false);
                    offset = i;
                }
            }

            // this is now our shortest line which get optimized
            l = new Line(ccDevSrf.samplePoints3D[offset + ccsamples], ccDevSrf.samplePoints3D[offset]);

            //Local variables
            Point3d[] p3pts = new Point3d[ccsamples]; //Store the position of the point p3
            length = new double[ccsamples];
            lengthB = new double[ccsamples];
            cccontrolPoints = new Point3d[ccsamples];

            //Compute the control point positions from base sample
            cccontrolPoints[offset] = l.ClosestPoint(pt1, false);
            // This Plane constructor takes an origin plus x and y directions. Here that gives the
            // plane spanned by ruling offset + 1 and N.
            Plane C_f = new Plane(ccDevSrf.samplePoints3D[offset + 1], ccDevSrf.samplePoints3D[offset + 1 + ccsamples] - ccDevSrf.samplePoints3D[offset + 1], N); //Use a plane to determine intersection point
            Line fll = new Line(pt3, cccontrolPoints[offset]);
            double OO;
            Intersection.LinePlane(fll, C_f, out OO);
            // The line is treated as infinite, so p3pts may lie outside the segment pt3 to crease
            // point.
            p3pts[offset] = fll.PointAt(OO);

            //Visualization of the planes
            pts.Add(ccDevSrf.samplePoints3D[offset + 1]);
            pts.Add(ccDevSrf.samplePoints3D[offset + 1] + (ccDevSrf.samplePoints3D[offset + 1 + ccsamples] - ccDevSrf.samplePoints3D[offset + 1]));
            pts.Add(ccDevSrf.samplePoints3D[offset + 1] + N);
            pts.Add(p3pts[offset]);
            //No update for the sign of P3

            //Compute the second control point in 3D using rotation
            Vector3d np = ccDevSrf.samplePoints3D[offset] - ccDevSrf.samplePoints3D[offset + ccsamples];
            Plane axis_rotation = new Plane(cccontrolPoints[offset], ccDevSrf.samplePoints3D[offset], ccDevSrf.samplePoints3D[offset + 1]);
            // Turns the ruling direction (end to start) by angle about the normal of the plane
            // through the crease point and two ruling starts. The turned direction is then cut
            // with ruling offset + 1 to get the next crease point.
            Transform Xform = Transform.Rotation(angle, axis_rotation.Normal, cccontrolPoints[offset]);
            np.Unitize();
            np.Transform(Xform);
            Line nl = new Line(cccontrolPoints[offset], np);
            Line nnl = new Line(ccDevSrf.samplePoints3D[offset + 1 + ccsamples], ccDevSrf.samplePoints3D[offset + 1]);
            // aa is the parameter on nl of its closest approach to the next ruling, and may
            // extrapolate past nl's unit span.
            Intersection.LineLine(nl, nnl, out double aa, out double bb);
            cccontrolPoints[offset + 1] = nl.PointAt(aa);

            //Compute the 2D position of each points
            Line l2D = new Line(ccDevSrf.samplePoints2D[offset + ccsamples], ccDevSrf.samplePoints2D[offset]);
            Point3d[] p3pts2D = new Point3d[ccsamples];
            cccontrolPoints2D = new Point3d[ccsamples];
            cccontrolPoints2D[offset] = l2D.ClosestPoint(pt12D, false);
            pts.Add(cccontrolPoints2D[offset]); //debug
            //Compute the second point
            Vector3d np2D = ccDevSrf.samplePoints2D[offset] - ccDevSrf.samplePoints2D[offset + ccsamples];
            // The same turn in 2D, about Z. Rotating about the origin is harmless because np2D is
            // a direction.
            Transform XXform = Transform.Rotation(angle, new Vector3d(0, 0, 1), new Point3d(0, 0, 0));
            np2D.Unitize();
            np2D.Transform(XXform);
            Line nl2D = new Line(cccontrolPoints2D[offset], np2D);
            Line nnl2D = new Line(ccDevSrf.samplePoints2D[offset + 1 + ccsamples], ccDevSrf.samplePoints2D[offset + 1]);
            Intersection.LineLine(nl2D, nnl2D, out double a, out double b);
            cccontrolPoints2D[offset + 1] = nl2D.PointAt(a);
            pts.Add(cccontrolPoints2D[offset + 1]);
            pts.Add(cccontrolPoints[offset + 1]);

            //Compute the intersection
            cccontrolPoints2D[offset] = new Point3d(cccontrolPoints2D[offset].X, cccontrolPoints2D[offset].Y, 0); //control points should be on the plane
            cccontrolPoints2D[offset + 1] = new Point3d(cccontrolPoints2D[offset + 1].X, cccontrolPoints2D[offset + 1].Y, 0); //control points should be on the plane
            // Like the cone apex in setInput, the 2D image of p3pts[offset] must keep its 3D
            // distances to both crease points.
            Circle C1_ = new Circle(cccontrolPoints2D[offset], (cccontrolPoints[offset] - p3pts[offset]).Length);
            Circle C2_ = new Circle(cccontrolPoints2D[offset + 1], (cccontrolPoints[offset + 1] - p3pts[offset]).Length);
            CurveIntersections I_ = Intersection.CurveCurve(C1_.ToNurbsCurve(), C2_.ToNurbsCurve(), 0.00001, 0.00001);//address bug of NURBS

            //debug
            pts.Add(ccDevSrf.samplePoints2D[offset]);
            pts.Add(ccDevSrf.samplePoints2D[offset + ccsamples]);
            pts.Add(ccDevSrf.samplePoints3D[offset]);
            pts.Add(ccDevSrf.samplePoints3D[offset + ccsamples]);
            pts.Add(cccontrolPoints[offset]);
            pts.Add(cccontrolPoints[offset + 1]);
            pts.Add(cccontrolPoints2D[offset]);
            pts.Add(cccontrolPoints2D[offset + 1]);
            pts.Add(cccontrolPoints[offset]);
            pts.Add(p3pts[offset]);
            // Points added to pts above stay there even when this returns false.
            if (I_.Count < 1)
                return false;

            //Choose correct intersection point following similar protocol to cone
            Vector3d dirV_ = new Vector3d(np2D);
            dirV_.Transform(Transform.Rotation(Math.PI / 2, new Point3d(0, 0, 0)));
            // Keeps the intersection on the positive side of the direction rotated +90°; otherwise
            // it takes the other one if there are two.
            if (Vector3d.Multiply(I_[0].PointA - cccontrolPoints2D[offset], dirV_) >= 0) {
                p3pts2D[offset] = I_[0].PointA;
            }
            else {
                p3pts2D[offset] = I_[I_.Count > 1 ? 1 : 0].PointA;
            }
            pts.Add(p3pts2D[offset]);
            RhinoApp.WriteLine("computed start");
            //Iterate on the whole surface to compute all the necessary information
            for (int i = offset + 1; i < ccsamples - 1; ++i) {
                // Change to intersect with next plane
                C_f = new Plane(ccDevSrf.samplePoints3D[i + 1],
                                            ccDevSrf.samplePoints3D[i + 1 + ccsamples] - ccDevSrf.samplePoints3D[i + 1],
                                            N);

                // The line from crease point i through the previous apex image, cut by the plane
                // at ruling i + 1, gives the next apex image p3pts[i].
                fll = new Line(cccontrolPoints[i], p3pts[i - 1]);
                Intersection.LinePlane(fll, C_f, out OO);
                p3pts[i] = fll.PointAt(OO);
                pts.Add(p3pts[i]);//For debug

                // Prepare for computing the control Points                
                Vector3d n1 = ccDevSrf.samplePoints2D[ccsamples + i] - ccDevSrf.samplePoints2D[i];
                n1.Unitize();

                Vector3d n2 = ccDevSrf.samplePoints3D[ccsamples + i] - ccDevSrf.samplePoints3D[i];
                n2.Unitize();

                Vector3d AB_ = p3pts2D[i - 1] - cccontrolPoints2D[i];
                AB_.Unitize();
                // The 2D apex image goes on the ray toward the previous 2D image, at the current
                // 3D distance.
                p3pts2D[i] = cccontrolPoints2D[i] + AB_ * (p3pts[i] - cccontrolPoints[i]).Length;
                double det_offset = (p3pts2D[i] - ccDevSrf.samplePoints2D[i]) * n1 - (p3pts[i] - ccDevSrf.samplePoints3D[i]) * n2;

                if (Math.Abs(det_offset) < 1E-6) {
                    det_offset = 0.00001;
                }

                // Uses the equal-distance formula from the cone case, with p3pts[i] as the apex.
                length[i] = 0.5 * ((p3pts2D[i] - ccDevSrf.samplePoints2D[i]) * (p3pts2D[i] - ccDevSrf.samplePoints2D[i]) - (p3pts[i] - ccDevSrf.samplePoints3D[i]) * (p3pts[i] - ccDevSrf.samplePoints3D[i])) / det_offset;
                cccontrolPoints[i + 1] = ccDevSrf.samplePoints3D[i] + n2 * length[i];
                cccontrolPoints2D[i + 1] = ccDevSrf.samplePoints2D[i] + n1 * length[i];

                //visualization
                pts.Add(cccontrolPoints[i + 1]);
                pts.Add(cccontrolPoints2D[i + 1]);
                pts.Add(ccDevSrf.samplePoints3D[i]);
                pts.Add(ccDevSrf.samplePoints2D[i]);


            }
            return true;
        }
        /// <summary>
        /// Compute the surface when the output is not a cone, but in between cone and cylinder
        /// </summary>
        /// <param name="flip">Ease of control over which surface is going to be kept.</param>
        /// <param name="s">Controls contribution of rotation to translation. 0 is translation and 1 is rotation</param>
        /// <returns></returns>
        public bool computeSurfaces(bool flip, double s) {
            //Local variables
            Point3d[] p3pts = new Point3d[ccsamples]; //Store the position of the point p3
            length = new double[ccsamples];
            lengthB = new double[ccsamples];
            cccontrolPoints = new Point3d[ccsamples];
            cccontrolPoints2D = new Point3d[ccsamples];
            Point3d[] C_CC = new Point3d[2 * ccsamples];
            Point3d[] C_CC2 = new Point3d[2 * ccsamples];
            Vector3d[] origRulingDirection = new Vector3d[ccsamples];
            Vector3d[] origRulingDirection2D = new Vector3d[ccsamples];
            double maxLB = 0;
            double minL = 0;
            double maxL = 0;
            double maximumCreaseLength = 0;//Various parameters recorded to record the length of surface
            double meanRulingLength = 0;

            // Creating a chord vector for every point in 3D and 2D
            for (int i = 0; i < ccsamples; ++i) {
                Vector3d ruling3D = ccDevSrf.samplePoints3D[i + ccsamples] - ccDevSrf.samplePoints3D[i];
                Vector3d ruling2D = ccDevSrf.samplePoints2D[i + ccsamples] - ccDevSrf.samplePoints2D[i];
                if (ruling3D.Length < 0.0001 && i == 0) {
                    ruling3D = ccDevSrf.samplePoints3D[1 + ccsamples] - ccDevSrf.samplePoints3D[1];
                    ruling2D = ccDevSrf.samplePoints2D[1 + ccsamples] - ccDevSrf.samplePoints2D[1];
                }
                if (ruling3D.Length < 0.00001 && i == ccsamples - 1) {
                    ruling3D = ccDevSrf.samplePoints3D[ccsamples - 2 + ccsamples] - ccDevSrf.samplePoints3D[ccsamples - 2];
                    ruling2D = ccDevSrf.samplePoints2D[ccsamples - 2 + ccsamples] - ccDevSrf.samplePoints2D[ccsamples - 2];
                }
                meanRulingLength += ruling3D.Length;
                ruling3D.Unitize();
                ruling2D.Unitize();
                origRulingDirection[i] = ruling3D;
                origRulingDirection2D[i] = ruling2D;
            }
            meanRulingLength /= ccsamples;

            maxLB = 0;
            minL = 0;

            Point3d[] CR_CC = new Point3d[2 * ccsamples];
            Point3d[] CR_CC2 = new Point3d[2 * ccsamples];

            // Solve each equation
            for (int j = 0; j < ccDevSrf.param.Length; ++j) {
                Point3d B_ = ccDevSrf.samplePoints3D[j];
                Point3d A_ = ccDevSrf.samplePoints2D[j];
                // At s = 0, h/2·detoff reduces to the cone equation, provided setInput made |pt32D
                // - pt12D| = |pt3 - pt1|. At s = 1 it equates the projections of the crease offset
                // from pt1 onto pt3 - pt1 in 3D and 2D.
                double h = (1 - s) * ((A_ - pt12D) * (A_ - pt12D) - (B_ - pt1) * (B_ - pt1)) - 2 * ((pt32D - pt12D) * (A_ - pt12D) - (pt3 - pt1) * (B_ - pt1));
                double detoff = (pt32D - pt12D) * origRulingDirection2D[j] - (pt3 - pt1) * origRulingDirection[j] - (1 - s) * ((A_ - pt12D) * origRulingDirection2D[j] - (B_ - pt1) * origRulingDirection[j]);
                length[j] = 0.5 * h / detoff;

                //Computing all the control points of the surface.
                cccontrolPoints[j] = B_ + length[j] * origRulingDirection[j];
                cccontrolPoints2D[j] = A_ + length[j] * origRulingDirection2D[j];
                C_CC[ccsamples + j] = B_ + length[j] * origRulingDirection[j];
                C_CC2[ccsamples + j] = A_ + length[j] * origRulingDirection2D[j];
                CR_CC[j] = cccontrolPoints[j];
                CR_CC2[j] = cccontrolPoints2D[j];
                lengthB[j] = (cccontrolPoints[j] - pt3).Length;

                //debug
                if (lengthB[j] > (B_ - pt3).Length && (B_ - cccontrolPoints[j]).Length > (cccontrolPoints[j] - pt3).Length) {
                    RhinoApp.WriteLine("Error: Surfaces too long.");
                    return false;
                }
                if (maxLB < lengthB[j])
                    maxLB = lengthB[j];
                if (length[j] < minL) {
                    minL = length[j];
                }
                if (maxL < length[j])
                    maxL = length[j];
                if (length[j] > maximumCreaseLength + (ccDevSrf.samplePoints3D[j + ccsamples] - ccDevSrf.samplePoints3D[j]).Length) {
                    maximumCreaseLength = length[j] - (ccDevSrf.samplePoints3D[j + ccsamples] - ccDevSrf.samplePoints3D[j]).Length;
                }
            }

            creasecurve = Curve.CreateInterpolatedCurve(cccontrolPoints, srfDegree);
            creasecurve2D = Curve.CreateInterpolatedCurve(cccontrolPoints2D, srfDegree);

            // create a (ruled ?) surface from two identified curves in 2D and 3D with different flip configurations based on input flip parameter
            if (!flip) {
                for (int j = 0; j < ccsamples; ++j) {

                    // computing the control points based on existing control points
                    // formed by a combination of rotation and movement on p1
                    // flip the surface to get the opposite surface based on the input flip
                    CR_CC[j + ccsamples] = s * (cccontrolPoints[j] - pt1) + pt3;
                    CR_CC2[j + ccsamples] = s * (cccontrolPoints2D[j] - pt12D) + pt32D;
                }
                // create the surface
                NurbsSurface CRSrf = NurbsSurface.CreateFromPoints(CR_CC, 2, ccsamples, 1, srfDegree);
                srfs3D.Add(CRSrf);
                NurbsSurface CRSrf2 = NurbsSurface.CreateFromPoints(CR_CC2, 2, ccsamples, 1, srfDegree);
                srfs2D.Add(CRSrf2);
            }
            else {
                for (int j = 0; j < ccsamples; ++j) {

                    // computing the control points based on existing control points
                    // formed by a combination of rotation and movement on p1
                    // flip the surface to get the opposite surface based on the input flip
                    CR_CC[j + ccsamples] = cccontrolPoints[j] - ((s * (cccontrolPoints[j] - pt1) + pt3 - cccontrolPoints[j]));
                    CR_CC2[j + ccsamples] = cccontrolPoints2D[j] - ((s * (cccontrolPoints2D[j] - pt12D) + pt32D - cccontrolPoints2D[j]));
                }
                NurbsSurface CRSrf = NurbsSurface.CreateFromPoints(CR_CC, 2, ccsamples, 1, srfDegree);
                srfs3D.Add(CRSrf);
                NurbsSurface CRSrf2 = NurbsSurface.CreateFromPoints(CR_CC2, 2, ccsamples, 1, srfDegree);
                srfs2D.Add(CRSrf2);

            }

            //Computing the two end points of the surfaces
            double size_cal = 0;
            for (int j = 0; j < ccsamples; ++j) {
                // The same side test as the cone and cylinder cases, with the (1 - s) term from
                // the blended equation.
                size_cal = (pt32D - pt12D) * origRulingDirection2D[j] - (pt3 - pt1) * origRulingDirection[j] - (1 - s) * ((ccDevSrf.samplePoints2D[j] - pt12D) * origRulingDirection2D[j] - (ccDevSrf.samplePoints3D[j] - pt1) * origRulingDirection[j]);
                double lenoflines_ = (ccDevSrf.samplePoints3D[j + ccsamples] - ccDevSrf.samplePoints3D[j]).Length;
                if (flip)
                    size_cal *= -1;
                if (size_cal > 0) {
                    C_CC[j] = cccontrolPoints[j] - (-minL + length[j]) * origRulingDirection[j];
                    C_CC2[j] = cccontrolPoints2D[j] - (-minL + length[j]) * origRulingDirection2D[j];
                }
                else {
                    C_CC[j] = cccontrolPoints[j] + (lenoflines_ + maximumCreaseLength - length[j]) * origRulingDirection[j];
                    C_CC2[j] = cccontrolPoints2D[j] + (lenoflines_ + maximumCreaseLength - length[j]) * origRulingDirection2D[j];
                }
            }
            creasecurve = Curve.CreateInterpolatedCurve(cccontrolPoints, srfDegree);
            creasecurve2D = Curve.CreateInterpolatedCurve(cccontrolPoints2D, srfDegree);

            //Computing the ruling surface using the two computed figures above.
            NurbsSurface RRcrsrf = NurbsSurface.CreateThroughPoints(C_CC, 2, ccsamples, 1, srfDegree, false, false);
            srfs3D.Add(RRcrsrf);
            NurbsSurface RRcrsrf2 = NurbsSurface.CreateThroughPoints(C_CC2, 2, ccsamples, 1, srfDegree, false, false);
            srfs2D.Add(RRcrsrf2);
            return true;
        }
    }
}
