/*
 * Folds a developable NURBS surface along a crease so that one side becomes part of a cone or a
 * cylinder, and builds matching 3D and flattened 2D patches. The constructor passes the surface to
 * Lotus_DevelopableSurface. Its sample arrays hold two rows of ccsamples points, where entries i
 * and ccsamples + i end the same ruling, both in 3D and in the unrolled plane. A setInput overload
 * must then succeed to fix pt1, pt3 and their flat images pt12D and pt32D; it uses unrollPoint to
 * carry 3D points into the flat layout. computeSurfaces or computeSurfacesMultiple then solves,
 * ruling by ruling, where the crease meets it, builds crease curves and appends the resulting
 * patches to srfs3D and srfs2D.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

using Plankton;
using PlanktonGh;


namespace Lotus
{
  /// <summary>
  /// Holds the state shared by the constructor, the setInput overloads and the surface builders;
  /// the builders read pt1, pt3, pt12D and pt32D, so they expect a successful setInput call first.
  /// </summary>
  public class Lotus_FoldCylCone2
  {
    /// <summary>
    /// Output lists; each computeSurfaces or computeSurfacesMultiple call appends two surfaces to
    /// each list, after those from earlier calls.
    /// </summary>
    public List<Surface> srfs2D; // Surfaces in 2D
    public List<Surface> srfs3D; // Surfaces in 3D
    public List<Point3d> pts; // Sample points for debugging

    private Point3d pt1; // Input points
    public Point3d pt3;
    private Point3d pt2;

    /// <summary>
    /// Flat images of pt1, pt2 and pt3 in the XY plane of the unrolling.
    /// </summary>
    private Point3d pt12D, pt32D, pt22D;

    private bool intoCone; // fold into cone or into cylinder 


    public NurbsSurface srf; //  Surface
    public NurbsSurface srf2D; // and its unrolling

    public List<Point3d> pts2D; // unrolled pt. of the surface.
    public List<Line> tangents; // tangents. For debugging.


    /// <summary>
    /// dB runs from pt1 toward pt3; in the cylinder case dB2D is chosen so that pt32D = pt12D +
    /// |pt3 - pt1| * dB2D.
    /// </summary>
    Vector3d dB2D, dB; // Unit tangent to the boundary towards third point.
    /// <summary>
    /// Optional tilt angles in radians, one per break index; computeSurfacesMultiple uses
    /// rotangles[b] only when the list has more than b entries.
    /// </summary>
    private List<double> rotangles;
    public List<Line> rulingBreaks;

    /// <summary>
    /// Index of the sample interval [i, i + 1] that brackets the u of the last unrolled point;
    /// computeSurfacesMultiple starts folding from the segment containing it.
    /// </summary>
    private int inputPointuIdx;
    /// <summary>
    /// Samples per row, taken from ccDevSrf.param.Length; the sample arrays are indexed i for the
    /// first row and ccsamples + i for the second.
    /// </summary>
    private int ccsamples;
    private Lotus_DevelopableSurface ccDevSrf;
    public int srfDegree;
    /// <summary>
    /// length is the distance along the unit ruling from the first-row sample to the crease point;
    /// lengthB is, for cones, the distance from the crease point to pt3 and, for cylinders, the
    /// component of pt3 minus the crease point along dB.
    /// </summary>
    private double[] length;
    private double[] lengthB;
    /// <summary>
    /// Crease points per sample in 3D and 2D; the crease curves interpolate them.
    /// </summary>
    private Point3d[] cccontrolPoints;
    private Point3d[] cccontrolPoints2D;
    public Curve creasecurve;
    public Curve creasecurve2D;
    private Vector3d[] rulingDirectionA;
    private Vector3d[] rulingDirectionA_2D;
    /// <summary>
    /// Number of segments computeSurfacesMultiple splits the samples into; each segment is folded
    /// against its own cutting plane.
    /// </summary>
    private int nCylCone = 1;
    private bool unrolled; // false when the surface could not be unrolled

    /** Constructor initializes the lists and unrolls the surface. */
    public Lotus_FoldCylCone2(NurbsSurface srf, bool intoCone, int nCylCone, int nsamples, List<double> rotangles)
    {
      this.srf = srf;

      this.intoCone = intoCone;

      pts2D = new List<Point3d>();
      pts = new List<Point3d>();
      srfs3D = new List<Surface>();
      srfs2D = new List<Surface>();

      this.nCylCone = nCylCone;
      // The list is stored by reference, so later changes the caller makes to it are seen by
      // computeSurfacesMultiple.
      this.rotangles = rotangles;
      this.rulingBreaks = new List<Line>();

      // Unrolling happens once, here; if it fails, both setInput overloads return false at once.
      unrolled = prepareAndUnrollSurface(nsamples);
    }


    /** Provide input points with associated surface tangents. */
    public bool setInput(Point3d pt1t, Point3d pt2t, Point3d pt3)
    {
      if (!unrolled) return false;
      double s, t, u, v;


      // Projects both points onto the surface; the surface points at the closest-point parameters
      // replace the raw inputs.
      if (!srf.ClosestPoint(pt1t, out s, out t) || !srf.ClosestPoint(pt2t, out u, out v))
      {
        RhinoApp.WriteLine("Error: Surface closest points not recognized. Try other input");
        return false;
      }

      this.pt1 = srf.PointAt(s, t);
      this.pt2 = srf.PointAt(u, v);

      this.pt3 = pt3;

      Vector3d _d1, _d2_2D, _d2, _d1_2D;

      // Unroll the points
      pt12D = unrollPoint(pt1, false, 0, out _d1, out _d1_2D);
      pt22D = unrollPoint(pt2, false, 0, out _d2, out _d2_2D);

      // pts2D receives the flat images in the order pt1, pt2, then pt3; the list is not cleared,
      // so another call appends after the earlier entries.
      this.pts2D.Add(pt12D);
      this.pts2D.Add(pt22D);

      if (intoCone)
      {
        // Cone case: the apex must keep its 3D distances to pt1 and pt2 after flattening, so pt32D
        // lies where circles of those radii around pt12D and pt22D meet, found with tolerance 0.1.
        double r1 = (pt1 - pt3).Length;
        double r2 = (pt2 - pt3).Length;

        Circle c1 = new Circle(pt12D, r1);
        Circle c2 = new Circle(pt22D, r2);

        CurveIntersections intersections = Intersection.CurveCurve(c1.ToNurbsCurve(), c2.ToNurbsCurve(), 0.1, 0.1);

        if (intersections.Count == 0)
        {
          RhinoApp.WriteLine("Error: No 2D apex found.");
          return false;
        }

        Point3d i1, i2;

        // Tangent circles give a single hit, so both candidates are that point.
        if (intersections.Count == 1)
        {
          i1 = intersections[0].PointA;
          i2 = intersections[0].PointA;
        }
        else
        {
          i1 = intersections[0].PointA;
          i2 = intersections[1].PointA;
        }

        // Find intersection robustly
        Vector3d local_Direction = pt22D - pt12D;
        // The pt1 to pt2 direction turned 90 degrees counterclockwise about Z; a positive dot
        // product puts a candidate on its left. Example: pt12D (0,0), pt22D (6,0) and radii 5 and
        // 5 give (3,4) and (3,-4); the rotated direction is (0,6), so (3,4) is taken when it comes
        // first, otherwise the second hit is used.
        local_Direction.Rotate(System.Math.PI / 2, new Vector3d(0.0, 0.0, 1));

        if (Vector3d.Multiply(local_Direction, i1 - pt12D) > 0)
        {
          pt32D = i1;
        }
        else
        {
          pt32D = i2;
        }

        this.pts2D.Add(pt32D);
      }
      else  // INTO CYLINDERS 
      {
        // Cylinder case: d3 is the distance pt1 to pt3 and d21 the component of pt3 - pt2 along
        // dB. The flat direction must keep that component, and with pt32D = pt12D + d3 * dB2D this
        // needs (pt12D - pt22D) dot dB2D = -(d3 - d21).
        dB = pt3 - pt1; dB.Unitize();
        double d3 = (pt3 - pt1).Length;
        double d21 = Vector3d.Multiply(dB, (pt3 - pt2));

        // A unit vector can have that dot product with D = pt12D - pt22D only if |D|^2 >= (d3 -
        // d21)^2; root is the difference.
        double root = Vector3d.Multiply(pt12D - pt22D, (pt12D - pt22D)) - (d3 - d21) * (d3 - d21);
        if (root < 0)
        {
          RhinoApp.WriteLine("Error: Cylinder ruling direction not found.");
          return false;
        }
        double _dsqn = Vector3d.Multiply(pt12D - pt22D, (pt12D - pt22D));
        // alpha2 and alpha3 are the angles of the two unit vectors meeting the dot-product
        // condition, one on each side of D. Example: pt12D (0,0), pt22D (2,0), d3 = 3 and d21 = 3
        // give root 4, v2 = (0,-1) and v3 = (0,1).
        double alpha2 = Math.Atan2((-(d3 - d21) * (pt12D.Y - pt22D.Y) + (pt12D.X - pt22D.X) * Math.Sqrt(root)) / _dsqn,
            -((d3 - d21) * (pt12D.X - pt22D.X) + (pt12D.Y - pt22D.Y) * Math.Sqrt(root)) / _dsqn);
        double alpha3 = Math.Atan2((-(d3 - d21) * (pt12D.Y - pt22D.Y) - (pt12D.X - pt22D.X) * Math.Sqrt(root)) / _dsqn,
            (-(d3 - d21) * (pt12D.X - pt22D.X) + (pt12D.Y - pt22D.Y) * Math.Sqrt(root)) / _dsqn);

        Vector3d v2 = new Vector3d(Math.Cos(alpha2), Math.Sin(alpha2), 0);
        Vector3d v3 = new Vector3d(Math.Cos(alpha3), Math.Sin(alpha3), 0);

        Vector3d local_Direction2 = pt22D - pt12D;
        local_Direction2.Rotate(System.Math.PI / 2, new Vector3d(0.0, 0.0, 1));

        // Keeps the candidate left of pt1 to pt2, as in the cone case; in the example the rotated
        // direction is (0,2), so v3 wins and pt32D = (0,3).
        dB2D = v3;
        if (Vector3d.Multiply(local_Direction2, v2) > 0)
          dB2D = v2;
        else
          dB2D = v3;

        pt32D = pt12D + d3 * dB2D;
        this.pts2D.Add(pt32D);
      }
      return true;
    }

    /** Provide input boundary points with angle. */
    public bool setInput(Point3d pt1, double angle1, Point3d pt3)
    {
      // Unlike the other overload, pt1 is used as given and is not projected onto the surface;
      // angle1 sets the tangent at pt1 relative to the ruling through it.
      if (!unrolled) return false;
      this.pt1 = pt1;
      this.pt3 = pt3;
      this.tangents = new List<Line>();

      Vector3d _d1, _d2, _d1_2D, _d2_2D;

      // Unroll the points
      pt12D = unrollPoint(pt1, true, angle1, out _d1, out _d1_2D);

      unrollPoint(pt1, true, 0, out _d2, out _d2_2D);

      this.pts2D.Add(pt12D);
      tangents.Add(new Line(pt1, pt1 + _d1));
      tangents.Add(new Line(pt12D, pt12D + _d1_2D));

      // pt32D keeps the 3D distance |pt3 - pt1| and the angle a between pt3 - pt1 and the surface
      // tangent. VectorAngle is unsigned, from 0 to pi, so the flat tangent is always turned
      // counterclockwise by a.
      double a = Vector3d.VectorAngle(pt3 - pt1, _d1);
      Vector3d dd = new Vector3d(_d1_2D);
      dd.Rotate(a, new Vector3d(0.0, 0.0, 1));

      pt32D = pt12D + pt3.DistanceTo(pt1) * dd;
      this.pts2D.Add(pt32D);

      // Debug output: all flat samples, followed by all 3D samples.
      pts.AddRange(ccDevSrf.samplePoints2D);
      pts.AddRange(ccDevSrf.samplePoints3D);

      return true;
    }


    /** Evaluate closest parameters in the 2D surface DevSrf. */
    private Point3d unrollPoint(Point3d pt, bool computeTan, double angle, out Vector3d tanDir, out Vector3d tanDir_2D)
    {
      double u, v;
      srf.ClosestPoint(pt, out u, out v);

      // Ends of the iso-curve at u across the whole second-direction domain, used as the ruling
      // through the point.
      Point3d imin = srf.PointAt(u, srf.Domain(1).Min);
      Point3d imax = srf.PointAt(u, srf.Domain(1).Max);

      Vector3d l0 = imin - pt;
      Vector3d l1 = imax - pt;
      // v is replaced by the fraction of the way from imin to imax, measured by distances to the
      // two ends; distances 1 and 3 give v = 0.25.
      v = l0.Length / (l0.Length + l1.Length);

      // Only a warning: the surface is evaluated at u and this fraction, and a result more than
      // 0.01 from the input is reported while processing continues.
      if ((srf.PointAt(u, v) - pt).Length > 0.01)
        RhinoApp.WriteLine("Warning: points not close to surface!");



      // Evaluate the input point on the 2D unrolled surface 
      int i = 0; while (i < ccDevSrf.param.Length - 1 && ccDevSrf.param[i] < u)
      {
        ++i;

      }
      // The loop stops at the first param not below u; stepping back one makes i and i + 1 bracket
      // u and keeps i between 0 and param.Length - 2. Example: param [0, 0.25, 0.5, 0.75, 1] and u
      // = 0.6 stop at 3, so i = 2.
      if (i > 0) i--;

      inputPointuIdx = i;
      // 3D rulings at samples i and i + 1; the distances are measured to the infinite lines.
      Line line1 = new Line(ccDevSrf.samplePoints3D[i], ccDevSrf.samplePoints3D[ccsamples + i]);
      Line line2 = new Line(ccDevSrf.samplePoints3D[i + 1], ccDevSrf.samplePoints3D[ccsamples + i + 1]);
      double dist0 = line1.DistanceTo(pt, false);
      double dist1 = line2.DistanceTo(pt, false);

      // Blends the flat rulings, giving each the other ruling's share of the distance so the
      // nearer one counts more, then mixes the two rows by v. Example: dist0 = 1 and dist1 = 3
      // weight ruling i by 0.75 and ruling i + 1 by 0.25.
      Point3d intersection = (1 - v) *
          (
          dist1 / (dist0 + dist1) * ccDevSrf.samplePoints2D[i]
          + dist0 / (dist0 + dist1) * ccDevSrf.samplePoints2D[i + 1])
          + v * (dist1 / (dist0 + dist1) * ccDevSrf.samplePoints2D[i + ccsamples] + dist0 / (dist0 + dist1) * ccDevSrf.samplePoints2D[i + 1 + ccsamples]);
      intersection.Z = 0;

      tanDir_2D = new Vector3d();
      tanDir = new Vector3d();
      if (computeTan)
      {
        // Evaluate intermediate geodesic at angle
        Vector3d tmpDir = (imax - imin); tmpDir.Unitize();
        // Normal cross ruling lies in the tangent plane at right angles to the ruling; mixing by
        // cos and sin gives a tangent at the given angle, where angle 0 points from imin to imax.
        Vector3d tmpDir2 = Vector3d.CrossProduct(srf.NormalAt(u, v), tmpDir);

        tanDir = Math.Cos(angle) * tmpDir + Math.Sin(angle) * tmpDir2;
        tanDir.Unitize();


        // Flat using top right edge

        Vector3d tmpDirFlat = dist1 / (dist0 + dist1) * ccDevSrf.samplePoints2D[i] + dist0 / (dist0 + dist1) * ccDevSrf.samplePoints2D[i + 1]
          - (dist1 / (dist0 + dist1) * ccDevSrf.samplePoints2D[i + ccsamples] + dist0 / (dist0 + dist1) * ccDevSrf.samplePoints2D[i + 1 + ccsamples]);
        // The flat ruling at the point, running from the interpolated second-row point to the
        // first-row point.
        tmpDirFlat.Z = 0;
        tmpDirFlat.Unitize();

        // Rotation by 90 degrees about the Z axis through the origin; applied to a vector it only
        // turns it.
        Rhino.Geometry.Transform T = Rhino.Geometry.Transform.Rotation(Math.PI / 2, new Rhino.Geometry.Point3d(0, 0, 0));

        Vector3d tmpDirFlat2 = new Vector3d(tmpDirFlat);
        tmpDirFlat2.Transform(T);
        // Adding pi negates both terms, so the 2D tangent is built from the reversed flat ruling
        // and its rotation, at the same angle.
        tanDir_2D = Math.Cos(Math.PI + angle) * tmpDirFlat + Math.Sin(Math.PI + angle) * tmpDirFlat2;
      }
      return intersection;
    }



    /** Construct 2D unrolled surface from 3D input NurbsSurface. */
    private bool prepareAndUnrollSurface(int nsamples)
    {
      ccDevSrf = new Lotus_DevelopableSurface();
      // On failure nothing else is set, and the constructor records unrolled = false.
      if (!ccDevSrf.setSurface(this.srf))
      {
        RhinoApp.WriteLine("Error: Something went wrong when unrolling the surface.");
        return false;
      }

      // From here on the surface returned by ccDevSrf is used in place of the one passed in.
      this.srf = ccDevSrf.getsurface3D();
      srfDegree = srf.Degree(0);

      if (srf.Degree(0) % 2 == 0)  // clamping requires no even degree
        srfDegree = 3;

      this.srf2D = ccDevSrf.computeDevelopment(nsamples);

      // Read after computeDevelopment, whose param array the sample arrays follow.
      ccsamples = ccDevSrf.param.Length;

      return true;
    }


    /** Computes the rulings of the surface samples. */
    private bool computeRulings(out double meanRulingLength)
    {
      meanRulingLength = 0;
      // Fills rulingDirectionA and rulingDirectionA_2D, so both must already hold ccsamples
      // entries; the method always returns true.
      for (int i = 0; i < ccsamples; i++)
      {
        Vector3d ruling3D = ccDevSrf.samplePoints3D[i + ccsamples] - ccDevSrf.samplePoints3D[i];
        Vector3d ruling2D = ccDevSrf.samplePoints2D[i + ccsamples] - ccDevSrf.samplePoints2D[i];

        // If first or last ruling length is near 0, use direction of adjacent second ruling
        if (ruling3D.Length < 0.0001 && i == 0)
        {
          ruling3D = ccDevSrf.samplePoints3D[1 + ccsamples] - ccDevSrf.samplePoints3D[1];
          ruling2D = ccDevSrf.samplePoints2D[1 + ccsamples] - ccDevSrf.samplePoints2D[1];
        }
        // The start and end use different length thresholds, 1e-4 and 1e-5, before borrowing the
        // neighbouring ruling.
        if (ruling3D.Length < 0.00001 && i == ccsamples - 1)
        {
          ruling3D = ccDevSrf.samplePoints3D[ccsamples - 2 + ccsamples] - ccDevSrf.samplePoints3D[ccsamples - 2];
          ruling2D = ccDevSrf.samplePoints2D[ccsamples - 2 + ccsamples] - ccDevSrf.samplePoints2D[ccsamples - 2];
        }

        // Borrowed lengths count too; callers divide the sum by ccsamples to get the mean.
        meanRulingLength += ruling3D.Length;
        ruling3D.Unitize();
        ruling2D.Unitize();

        // Both directions have unit length; the crease formulas in the callers rely on this so
        // that squared-length terms cancel.
        rulingDirectionA[i] = ruling3D;
        rulingDirectionA_2D[i] = ruling2D;
      }
      return true;
    }

    /** Fold and "cut" surfaces. */
    public bool computeSurfacesMultiple(bool flip)
    {
      // Intialize   ---
      this.length = new double[ccsamples];
      // Buffers are recreated on each call; the pnts*_orig arrays hold the folded patch and pnts3D
      // and pnts2D a debug patch.
      this.lengthB = new double[ccsamples];
      this.cccontrolPoints = new Point3d[ccsamples];
      this.cccontrolPoints2D = new Point3d[ccsamples];
      Point3d[] pnts3D_orig = new Point3d[2 * ccsamples];
      Point3d[] pnts2D_orig = new Point3d[2 * ccsamples];
      this.rulingDirectionA = new Vector3d[ccsamples];
      this.rulingDirectionA_2D = new Vector3d[ccsamples];

      // Compute rulings of original 
      double controlPointLength = 0;
      if (!computeRulings(out controlPointLength)) return false;
      controlPointLength = controlPointLength / ccsamples;

      Point3d[] pnts3D = new Point3d[2 * ccsamples];
      Point3d[] pnts2D = new Point3d[2 * ccsamples];

      int[] idx_breaks = new int[nCylCone + 1];
      for (int i = 0; i < nCylCone; i++)
      {
        // Integer division, with the last break forced to the final sample, so the last segment
        // takes the remainder. Example: ccsamples = 10 and nCylCone = 3 give breaks 0, 3, 6 and 9;
        // neighbouring segments share their break sample.
        idx_breaks[i] = i * (ccsamples / nCylCone);
      }
      idx_breaks[nCylCone] = ccsamples - 1;

      // The first cutting axis runs from pt1 to pt3 in 3D and between their flat images in 2D, and
      // folding starts at pt1.
      Vector3d lastMidaxis3D = pt3 - pt1; // ruling of cutting pane from pt3 to pt1
      Vector3d lastMidaxis2D = pt32D - pt12D; // ruling of cutting pane from pt32D to pt12D

      Point3d currentPt3D = pt1; // currentPoint is changed when there is rotation
      Point3d currentPt2D = pt12D;

      int s = 0;
      RhinoApp.WriteLine("inputPoint {0}", inputPointuIdx);
      while (inputPointuIdx > idx_breaks[s] && s < nCylCone) s++;
      // s ends as the segment containing inputPointuIdx. With breaks 0, 3, 6, 9, index 4 stops the
      // loop at 2 and steps back to segment 1 (samples 3 to 6), and index 3 gives segment 0.
      if (s > 0)
      {
        s--;
      }
      RhinoApp.WriteLine("idx {0}", s);


      // The input point's segment and those after it, then those before it, backwards.
      for (int k = s; k < nCylCone + s; k++)
      {
        // Forward k gives j = s up to nCylCone - 1, then j runs from s - 1 down to 0. Example:
        // nCylCone = 3 and s = 1 give (j, b) = (1, 2), (2, 3), (0, 0).
        int j = k < nCylCone ? k : nCylCone + s - 1 - k;
        int b = k < nCylCone ? j + 1 : j; // the segment's break away from the input point

        // Get current ruling direciton to intersect.
        Vector3d currentRulingDir3D = ccDevSrf.samplePoints3D[idx_breaks[b]] - currentPt3D;
        // Normal at the break's parameter with v = 0.5; crossing the break's ruling direction with
        // it gives binormal, the normal of a plane through that ruling. The two pts entries mark
        // the point and the binormal tip.
        Vector3d currentNormal = srf.NormalAt(ccDevSrf.param[idx_breaks[b]], .5);

        pts.Add(srf.PointAt(ccDevSrf.param[idx_breaks[b]], .5));
        Vector3d binormal = Vector3d.CrossProduct(rulingDirectionA[idx_breaks[b]], currentNormal);

        // rotangles[b] tilts that plane about the ruling; breaks without an entry keep the
        // untilted plane.
        if (rotangles.Count > b)
        {
          binormal.Transform(Rhino.Geometry.Transform.Rotation(rotangles[b],
             rulingDirectionA[idx_breaks[b]], new Rhino.Geometry.Point3d(0, 0, 0)));
        }

        pts.Add(srf.PointAt(ccDevSrf.param[idx_breaks[b]], .5) + binormal);

        // prod2 equals 1 - (lastMidaxis3D dot binormal) / (currentRulingDir3D dot binormal), so it
        // is 1 exactly when the previous axis lies in the break plane; snapping near-1 values
        // makes the (prod2 - 1) terms below vanish.
        double prod2 = Vector3d.Multiply(-lastMidaxis3D + currentRulingDir3D, binormal)
          / Vector3d.Multiply(currentRulingDir3D, binormal);   // Compute new S

        RhinoApp.WriteLine("s {0}", prod2);

        if (Math.Abs(prod2 - 1) < 0.00001) prod2 = 1;


        for (int i = idx_breaks[j]; i <= idx_breaks[j + 1]; i++)
        {

          Vector3d tmpVec = rulingDirectionA[i];
          Vector3d tmpVec2 = rulingDirectionA_2D[i];
          Vector3d R = ccDevSrf.samplePoints3D[i] - currentPt3D; // Vector from currentPt to current Ruling
          Vector3d R2 = ccDevSrf.samplePoints2D[i] - currentPt2D;

          Vector3d midaxis3D = lastMidaxis3D; // Stardard cutting ruling axis, will be one iteration lagged
          Vector3d midaxis2D = lastMidaxis2D;

          // length solves (prod2 - 1)(|P - c|^2 - |P2 - c2|^2) + 2(m dot (P - c) - m2 dot (P2 -
          // c2)) = 0, where P = sample + length * t in 3D and in 2D, c is currentPt and m the
          // axis. Unit rulings cancel the length^2 terms and leave a linear equation. With prod2 =
          // 1 it requires equal projections on m and m2.
          double nom = (prod2 - 1) * (Vector3d.Multiply(R, R) - Vector3d.Multiply(R2, R2)); // Compute ruling length
          nom += 2 * (Vector3d.Multiply(midaxis3D, R) - Vector3d.Multiply(midaxis2D, R2));

          double den = 2 * (prod2 - 1) * (Vector3d.Multiply(R, tmpVec) - Vector3d.Multiply(R2, tmpVec2));
          den += 2 * (Vector3d.Multiply(midaxis3D, tmpVec) - Vector3d.Multiply(midaxis2D, tmpVec2));

          length[i] = -nom / den; // New 3D ruling length

          // The second row holds the crease point; the first row is that point scaled about c by
          // prod2 and shifted by the axis.
          pnts3D_orig[ccsamples + i] = ccDevSrf.samplePoints3D[i] + length[i] * rulingDirectionA[i]; // New 3D ruling end point
          pnts2D_orig[ccsamples + i] = ccDevSrf.samplePoints2D[i] + length[i] * rulingDirectionA_2D[i]; // Same in 2D

          pnts3D_orig[i] = prod2 * (pnts3D_orig[ccsamples + i] - currentPt3D) + midaxis3D + currentPt3D;
          pnts2D_orig[i] = prod2 * (pnts2D_orig[ccsamples + i] - currentPt2D) + midaxis2D + currentPt2D;
          cccontrolPoints[i] = pnts3D_orig[ccsamples + i];
          cccontrolPoints2D[i] = pnts2D_orig[ccsamples + i];


          // These are for debug
          pnts3D[i] = pnts3D_orig[ccsamples + i];
          // The debug patch pairs each crease point with its original first-row sample.
          pnts2D[i] = pnts2D_orig[ccsamples + i];
          pnts3D[ccsamples + i] = ccDevSrf.samplePoints3D[i];
          pnts2D[ccsamples + i] = ccDevSrf.samplePoints2D[i];
        }

        // Update offset vectors for next iteration: at the far break, or after the last segment at the input point's segment start.
        int next = k == nCylCone - 1 ? idx_breaks[s] : idx_breaks[b];
        // After the last forward segment, the next start jumps back to the input segment's first
        // break, so the backward segments continue from there; otherwise it is the far break just
        // reached. The new axis runs from the second-row point to the first-row point there.
        lastMidaxis3D = pnts3D_orig[next] - pnts3D_orig[ccsamples + next];
        lastMidaxis2D = pnts2D_orig[next] - pnts2D_orig[ccsamples + next];
        currentPt3D = pnts3D_orig[ccsamples + next];
        currentPt2D = pnts2D_orig[ccsamples + next];

        // Four lines per segment at its far break: folded 3D, debug 3D, folded 2D and debug 2D.
        rulingBreaks.Add(new Line(pnts3D_orig[idx_breaks[b]], pnts3D_orig[ccsamples + idx_breaks[b]]));
        rulingBreaks.Add(new Line(pnts3D[idx_breaks[b]], pnts3D[ccsamples + idx_breaks[b]]));
        rulingBreaks.Add(new Line(pnts2D_orig[idx_breaks[b]], pnts2D_orig[ccsamples + idx_breaks[b]]));
        rulingBreaks.Add(new Line(pnts2D[idx_breaks[b]], pnts2D[ccsamples + idx_breaks[b]]));
      }

      double r = 0;

      this.creasecurve = Curve.CreateInterpolatedCurve(this.cccontrolPoints, srfDegree);
      this.creasecurve2D = Curve.CreateInterpolatedCurve(this.cccontrolPoints2D, srfDegree);
      if (r < 0 && this.ccDevSrf.isCone > 0)
      {

        NurbsSurface srfCone = (NurbsSurface)Surface.CreateExtrusionToPoint(creasecurve,
          this.ccDevSrf.samplePoints3D[ccsamples * (int)(this.ccDevSrf.isCone)]);

        this.srfs3D.Add(srfCone);


        NurbsSurface srfCone2D = (NurbsSurface)Surface.CreateExtrusionToPoint(creasecurve2D, this.ccDevSrf.samplePoints2D[ccsamples * (int)(this.ccDevSrf.isCone)]);

        this.srfs2D.Add(srfCone2D);
      }
      else
      {
        // Degree 1 across the two rows and srfDegree along the samples, open in both directions.
        NurbsSurface nurbs_Srf1 = NurbsSurface.CreateThroughPoints(pnts3D_orig, 2, ccsamples, 1, srfDegree, false, false); this.srfs3D.Add(nurbs_Srf1);
        NurbsSurface nurbs_Srf2 = NurbsSurface.CreateThroughPoints(pnts2D_orig, 2, ccsamples, 1, srfDegree, false, false);  this.srfs2D.Add(nurbs_Srf2);
      }

      // Debug patches come after the folded ones, so each call adds two surfaces to each list.
      NurbsSurface nurbs_Srf1_DEBUG = NurbsSurface.CreateThroughPoints(pnts3D, 2, ccsamples, 1, srfDegree, false, false); this.srfs3D.Add(nurbs_Srf1_DEBUG);
      NurbsSurface nurbs_Srf2_DEBUG = NurbsSurface.CreateThroughPoints(pnts2D, 2, ccsamples, 1, srfDegree, false, false); this.srfs2D.Add(nurbs_Srf2_DEBUG);
      return true;
    }

    /** Fold and "cut" surfaces. */
    public bool computeSurfaces(bool flip)
    {
      // Intialize   ---
      this.length = new double[ccsamples];
      this.lengthB = new double[ccsamples];
      this.cccontrolPoints = new Point3d[ccsamples];
      this.cccontrolPoints2D = new Point3d[ccsamples];
      Point3d[] pnts3D = new Point3d[2 * ccsamples];
      Point3d[] pnts2D = new Point3d[2 * ccsamples];
      this.rulingDirectionA = new Vector3d[ccsamples];
      this.rulingDirectionA_2D = new Vector3d[ccsamples];
      // These alias the arrays just allocated, so computeRulings fills them as well.
      Vector3d[] origRulingDirection = rulingDirectionA;
      Vector3d[] origRulingDirection2D = rulingDirectionA_2D;

      // Compute rulings of original 
      double meanRulingLength = 0; double minLB = 0.0;
      double maxL = 0; double minL = 0;
      double maxLB = 0;

      // meanRulingLength becomes the mean 3D ruling length, which the cylinder size check uses.
      computeRulings(out meanRulingLength);
      meanRulingLength /= this.ccsamples;


      // Tracks the largest distance by which a crease point lies beyond the far end of its ruling;
      // it never drops below 0.
      double maximumCreaseLength = 0;
      List<int> strangeRulings2 = new List<int>();
      maxLB = 0;
      maxL = 0; minL = 0;


      // Start folding  ---

      Point3d[] pnts3D_orig = new Point3d[2 * ccsamples];
      Point3d[] pnts2D_orig = new Point3d[2 * ccsamples];

      if (this.intoCone)
      {
        // Do cone folding
        for (int i = 0; i < ccDevSrf.param.Length; ++i)
        {

          Point3d curr = ccDevSrf.samplePoints3D[i];

          // flat pts
          Point3d curr2D = ccDevSrf.samplePoints2D[i];

          // Cone case: length puts the crease point X = curr + length * t at the same distance
          // from pt3 in 3D as its image from pt32D in 2D; expanding with unit rulings makes
          // alpha2_ half the denominator.
          double alpha2_ = (pt32D - curr2D) * origRulingDirection2D[i] - (pt3 - curr) * origRulingDirection[i];

          // Handle possibly degenerative cases
          if (Math.Abs(alpha2_) < 0.000001)
          {
            // A near-zero denominator is replaced by 1e-5, and the index is noted in
            // strangeRulings2.
            alpha2_ = 0.00001;
            strangeRulings2.Add(i);
          }

          // Example: squared distances 29 in 2D and 25 in 3D, with projections 4 and 3, give
          // alpha2_ = 1 and length = 2; both distances become sqrt(17).
          this.length[i] = 0.5 * ((pt32D - curr2D) * (pt32D - curr2D) - (pt3 - curr) * (pt3 - curr)) / alpha2_;

          // control pts of the crease curve
          this.cccontrolPoints[i] = curr + this.length[i] * origRulingDirection[i];
          this.cccontrolPoints2D[i] = curr2D + this.length[i] * origRulingDirection2D[i];

          pnts3D[ccsamples + i] = curr + this.length[i] * origRulingDirection[i];
          pnts2D[ccsamples + i] = curr2D + this.length[i] * origRulingDirection2D[i];
          pnts3D_orig[i] = cccontrolPoints[i];
          pnts2D_orig[i] = cccontrolPoints2D[i];

          this.lengthB[i] = (this.cccontrolPoints[i] - this.pt3).Length;
          // Fails when the crease point is farther from pt3 than the sample is and also farther
          // from the sample than from pt3; it returns before any surface is added, leaving the
          // arrays partly filled.
          if (this.lengthB[i] > (curr - this.pt3).Length && (curr - cccontrolPoints[i]).Length > (cccontrolPoints[i] - this.pt3).Length)
          {
            RhinoApp.WriteLine("Error: Surfaces too long.");
            return false;
          }

          // maxLB, minL and maxL start at 0, so minL never goes above 0 and maxL never goes below
          // it.
          if (maxLB < lengthB[i]) maxLB = lengthB[i];
          if (this.length[i] < minL) minL = this.length[i];
          if (this.length[i] > maxL) maxL = this.length[i];

          if (this.length[i] > maximumCreaseLength + (ccDevSrf.samplePoints3D[i + ccsamples] - ccDevSrf.samplePoints3D[i]).Length)
          {
            maximumCreaseLength = this.length[i] - (ccDevSrf.samplePoints3D[i + ccsamples] - ccDevSrf.samplePoints3D[i]).Length;
          }
        }

        this.creasecurve = Curve.CreateInterpolatedCurve(this.cccontrolPoints, srfDegree);
        this.creasecurve2D = Curve.CreateInterpolatedCurve(this.cccontrolPoints2D, srfDegree);

        if (!flip)
        {
          // Without flip, the patches are cones running from the crease curves to pt3 and pt32D.
          Surface coneSrf = Surface.CreateExtrusionToPoint(creasecurve, this.pt3);
          Surface coneSrf2D = Surface.CreateExtrusionToPoint(creasecurve2D, this.pt32D);

          this.srfs3D.Add(coneSrf);
          this.srfs2D.Add(coneSrf2D);
        }
        else
        {
          for (int i = 0; i < ccsamples; i++)
          {
            Vector3d dLine3D = this.pt3 - cccontrolPoints[i];
            dLine3D.Unitize();
            Vector3d dLine2D = this.pt32D - cccontrolPoints2D[i];
            dLine2D.Unitize();

            // With flip, each second-row point moves away from pt3 along its apex line until it
            // lies at distance maxLB; lengthB = 3 and maxLB = 5 move it 2 units.
            pnts3D_orig[i + ccsamples] = cccontrolPoints[i] - (maxLB - this.lengthB[i]) * dLine3D;
            pnts2D_orig[i + ccsamples] = cccontrolPoints2D[i] - (maxLB - lengthB[i]) * dLine2D;
          }
          // CreateFromPoints uses the points as control points, unlike the CreateThroughPoints
          // calls.
          NurbsSurface nurbs_Srf1 = NurbsSurface.CreateFromPoints(pnts3D_orig, 2, ccsamples, 1, this.srfDegree); this.srfs3D.Add(nurbs_Srf1);
          NurbsSurface nurbs_Srf2 = NurbsSurface.CreateFromPoints(pnts2D_orig, 2, ccsamples, 1, this.srfDegree); this.srfs2D.Add(nurbs_Srf2);
        }
      } // into cone
      else // Into cylinders
      {
        // Cylindrical Folding -----------------
        dB = pt3 - pt1; dB.Unitize();
        // Cylinder case: dB and dB2D are recomputed from the stored points, and d21 and d22 are
        // the positions of pt3 and pt32D along them.
        dB2D = pt32D - pt12D; dB2D.Unitize();

        double d21 = Vector3d.Multiply((Vector3d)pt3, dB);
        double d22 = Vector3d.Multiply(dB2D, (Vector3d)pt32D);

        for (int i = 0; i < ccDevSrf.param.Length; i++)
        {
          Point3d curr = ccDevSrf.samplePoints3D[i];
          Point3d curr2D = ccDevSrf.samplePoints2D[i];

          Vector3d dir1 = origRulingDirection[i];
          Vector3d dir2 = origRulingDirection2D[i];
          dir1.Unitize(); dir2.Unitize();

          // length gives (pt3 - X) dot dB = (pt32D - X2) dot dB2D for X = curr + length * t; tmp
          // is the coefficient of length and nears zero when both rulings make equal cosines with
          // their axes.
          double tmp = Vector3d.Multiply(dir1, dB) - Vector3d.Multiply(dir2, dB2D);

          if (Math.Abs(tmp) < 0.00001)
          {
            strangeRulings2.Add(i);
          }

          length[i] = 1.0 / tmp * (d21 - d22 - Vector3d.Multiply((Vector3d)curr, dB) + Vector3d.Multiply((Vector3d)curr2D, dB2D));
          // lengthB works out to (pt3 - X) dot dB, which matches the 2D value by construction.
          lengthB[i] = -(1.0 / (tmp) * ((d21 - Vector3d.Multiply((Vector3d)curr, dB)) * Vector3d.Multiply(dir2, dB2D) - (d22 - Vector3d.Multiply((Vector3d)curr2D, dB2D)) * Vector3d.Multiply(dir1, dB)));

          // Handle blowing up lengthB[i]
          if (Math.Abs(lengthB[i]) > 5 * meanRulingLength || Math.Abs(length[i]) > 5 * meanRulingLength)
          {
            // Rejects a ruling whose length or lengthB exceeds five times the mean ruling length
            // (mean 2 gives limit 10); a near-zero tmp that inflates either value fails here.
            RhinoApp.WriteLine("Error: Surfaces too long.");
            return false;
          }

          cccontrolPoints[i] = curr + length[i] * dir1;
          cccontrolPoints2D[i] = curr2D + length[i] * dir2;

          if (maxLB < lengthB[i]) maxLB = lengthB[i];
          // minLB starts at 0, so it stays at or below 0.
          if (minLB > lengthB[i]) minLB = lengthB[i];

          if (length[i] < minL) minL = length[i];
          if (length[i] > maxL) maxL = length[i];

          if (length[i] > maximumCreaseLength + (ccDevSrf.samplePoints3D[i + ccsamples] - ccDevSrf.samplePoints3D[i]).Length)
          {
            maximumCreaseLength = length[i] - (ccDevSrf.samplePoints3D[i + ccsamples] - ccDevSrf.samplePoints3D[i]).Length;
          }


          // 3D visualization of new redivision the ruling
          pnts3D[ccsamples + i] = curr + length[i] * dir1;
          pnts2D[ccsamples + i] = curr2D + length[i] * dir2;
          pnts3D_orig[i] = curr + length[i] * dir1;
          pnts2D_orig[i] = curr2D + length[i] * dir2;
        }



        for (int i = 0; i < ccsamples; i++)
        {
          if (!flip)
          {
            // Because lengthB = (pt3 - X) dot dB, every second-row point ends at position pt3 dot
            // dB - minLB along dB, a straight cut across dB; with flip the position is pt3 dot dB
            // - maxLB + minLB. Example: lengthB values 1 and 3, minLB 0 and maxLB 3 give offsets 1
            // and 3, or -2 and 0.
            pnts3D_orig[i + ccsamples] = cccontrolPoints[i] + (-minLB + lengthB[i]) * this.dB;
            pnts2D_orig[i + ccsamples] = cccontrolPoints2D[i] + (-minLB + lengthB[i]) * this.dB2D;
          }
          else
          {
            pnts3D_orig[i + ccsamples] = cccontrolPoints[i] - (-minLB + maxLB - lengthB[i]) * this.dB;
            pnts2D_orig[i + ccsamples] = cccontrolPoints2D[i] - (-minLB + maxLB - lengthB[i]) * this.dB2D;
          }
        }

        NurbsSurface nurbs_Srf1 = NurbsSurface.CreateFromPoints(pnts3D_orig, 2, ccsamples, 1, this.srfDegree); this.srfs3D.Add(nurbs_Srf1);
        NurbsSurface nurbs_Srf2 = NurbsSurface.CreateFromPoints(pnts2D_orig, 2, ccsamples, 1, this.srfDegree); this.srfs2D.Add(nurbs_Srf2);
      }

      // Whether the sample lies left or right of the crease decides the side that is kept
      double z = 0;

      // z repeats the cone denominator alpha2_ or the negated cylinder tmp; its sign, reversed by
      // flip, chooses which side of the crease the second patch covers.
      for (int i = 0; i < ccsamples; i++)
      {
        if (this.intoCone)
        {
          z = Vector3d.Multiply(origRulingDirection2D[i],
          (pt32D - ccDevSrf.samplePoints2D[i])) - Vector3d.Multiply(origRulingDirection[i],
              (pt3 - ccDevSrf.samplePoints3D[i]));
        }
        else
        {
          z = Vector3d.Multiply(origRulingDirection2D[i], dB2D) - Vector3d.Multiply(origRulingDirection[i], dB);
        }

        // Original ruling length of the sample.
        double distTmp = (ccDevSrf.samplePoints3D[i + ccsamples] - ccDevSrf.samplePoints3D[i]).Length;

        if (flip) z *= -1;
        if (z > 0)
        {
          // The first row becomes sample + minL * t, the sample moved back by minL, which is 0 or
          // negative.
          pnts3D[i] = cccontrolPoints[i] - (-minL + length[i]) * origRulingDirection[i];
          pnts2D[i] = cccontrolPoints2D[i] - (-minL + length[i]) * origRulingDirection2D[i];
        }
        else
        {
          // The first row becomes sample + (distTmp + maximumCreaseLength) * t, which lies at or
          // beyond this ruling's own crease point.
          pnts3D[i] = cccontrolPoints[i] + (distTmp + maximumCreaseLength - length[i]) * origRulingDirection[i];
          pnts2D[i] = cccontrolPoints2D[i] + (distTmp + maximumCreaseLength - length[i]) * origRulingDirection2D[i];
        }
      }

      this.creasecurve = Curve.CreateInterpolatedCurve(this.cccontrolPoints, srfDegree);
      this.creasecurve2D = Curve.CreateInterpolatedCurve(this.cccontrolPoints2D, srfDegree);
      // z here holds only the last sample's value; the cone branch extrudes the crease curve to
      // the sample at index ccsamples times the integer part of isCone.
      if (z < 0 && this.ccDevSrf.isCone > 0)
      {
        NurbsSurface srfCone = (NurbsSurface)Surface.CreateExtrusionToPoint(creasecurve,
          this.ccDevSrf.samplePoints3D[ccsamples * ((int)(this.ccDevSrf.isCone))]);

        this.srfs3D.Add(srfCone);


        NurbsSurface srfCone2D = (NurbsSurface)Surface.CreateExtrusionToPoint(creasecurve2D, this.ccDevSrf.samplePoints2D[ccsamples * ((int)(this.ccDevSrf.isCone))]);

        this.srfs2D.Add(srfCone2D);
      }
      else
      {
        // Otherwise the patch interpolates the crease row and the chosen edge row.
        NurbsSurface nurbs_Srf1 = NurbsSurface.CreateThroughPoints(pnts3D, 2, ccsamples, 1, this.srfDegree, false, false);
        this.srfs3D.Add(nurbs_Srf1);
        NurbsSurface nurbs_Srf2 = NurbsSurface.CreateThroughPoints(pnts2D, 2, ccsamples, 1, this.srfDegree, false, false);
        this.srfs2D.Add(nurbs_Srf2);
      }

      // Reached once a folded patch and a side patch have been added to each list.
      return true;
    }
  }
}
