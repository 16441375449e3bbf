/*
 * Flattens a ruled surface into the plane and bends a flat strip back into 3D. Every surface is
 * first normalized so that u runs along the strip and v is linear across it with two control
 * points. The edges v=0 and v=1 are then sampled into paired rows of points. computeDevelopment
 * unfolds the rows of a 3D surface quad by quad into the XY plane. computeSliding takes a planar
 * surface and one lifted point, then rebuilds the strip rigidly, quad by quad, so that one edge
 * row stays on z=0. setSurface must be called first, because both methods read inputSrf and the
 * state it sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Lotus
{
    class Lotus_DevelopableSurface
    {
        /// <summary>
        /// Copy of the accepted surface with both domains set to [0,1]; srf2D or srf3D starts out
        /// as this same object, depending on whether it is planar.
        /// </summary>
        private NurbsSurface inputSrf = null;
        private NurbsSurface srf2D = null;
        private NurbsSurface srf3D = null;

        /// <summary>
        /// Samples per edge row. Both point arrays hold 2*nsamples points: index i is on the v=0
        /// edge and i+nsamples is on the v=1 edge at the same u.
        /// </summary>
        private int nsamples;
        public Point3d[] samplePoints3D = null;

        public Point3d[] samplePoints2D = null;


        public int srfDegree = 0;



        /// <summary>
        /// The u parameter of each sample index, rising from 0 to 1. computeSliding uses it to find
        /// the pair of samples that brackets an input point.
        /// </summary>
        public double[] param;
        /// <summary>
        /// Stays -1 unless one v edge shrinks to a point, in which case it holds the v value (0 or
        /// 1) of that apex edge.
        /// </summary>
        public double isCone;

        /// <summary>
        /// Collects intermediate points as computeNextPosition and computeSliding run.
        /// </summary>
        public List<Point3d> pts;
        /// <summary>
        /// The floor plane: world XY through the origin. Edge points that slide are kept on it.
        /// </summary>
        private Plane planeZ = new Plane(new Point3d(0, 0, 0), new Vector3d(0, 0, 1));

        public Lotus_DevelopableSurface()
        {
            pts = new List<Point3d>();
        }
        /// <summary>
        /// Returns false if this instance already holds a surface, so each instance takes only one
        /// surface.
        /// </summary>
        public bool setSurface(NurbsSurface srf)
        {


            if (srf3D != null || srf2D != null)
            {
                RhinoApp.WriteLine("Error setting surface (class).");
                return false;
            }

            // Bilinear case: the direction that has two control points becomes v. For example, 2×6
            // points is transposed to 6×2; 2×2 is ambiguous and 3×3 cannot be ruled, so both are
            // rejected.
            if (srf.Degree(0) == 1 && srf.Degree(1) == 1)
            {
                if (srf.Points.CountU == 2 && srf.Points.CountV == 2)
                {
                    RhinoApp.WriteLine("Error: Parametrization not unique. One parameter direction should have more than 2 control points. Try rebuilding the surface.");
                    return false;
                }

                if (srf.Points.CountU == 2 && srf.Points.CountV > 2)
                    srf = (NurbsSurface)srf.Transpose();
                else if (srf.Points.CountV != 2)
                {
                    RhinoApp.WriteLine("Error: too many points in linear direction. Try rebuilding the surface.");
                    return false;
                }
            }
            else if (srf.Degree(0) == 1 && srf.Points.CountU == 2)
            {
                // Linear u with two points becomes v. Otherwise, v must already be degree 1 with
                // exactly two points.
                srf = (NurbsSurface)srf.Transpose();
            }
            else if (srf.Degree(1) != 1 || srf.Points.CountV > 2)
            {
                RhinoApp.WriteLine("Error: too many points in linear direction. Try rebuilding the surface.");
                return false;
            }

            // The sample-direction degree is later used to interpolate the rebuilt surface. Even
            // degrees such as 2 are replaced by 3.
            srfDegree = srf.Degree(0);
            if (srf.Degree(0) % 2 == 0)
                srfDegree = 3;

            inputSrf = new NurbsSurface(srf);
            inputSrf.SetDomain(0, new Interval(0, 1));
            inputSrf.SetDomain(1, new Interval(0, 1));
            // A planar input can only be bent (computeSliding); a non-planar one can only be
            // unfolded (computeDevelopment).
            if (inputSrf.IsPlanar())
                srf2D = inputSrf;
            else
                srf3D = inputSrf;

            isCone = -1;
            if (isConeV(0))
                isCone = 0;
            else if (isConeV(1))
                isCone = 1;

            return true;
        }

        /// <summary>
        /// Adds up four chord lengths along u at the given v. A total under 0.001 means the whole
        /// edge is treated as one apex point.
        /// </summary>
        private bool isConeV(double paramV)
        {
            double dist = 0;
            int piece = 4;
            for (int i = 0; i < piece; i++)
            {
                dist += (inputSrf.PointAt((double)i / piece, paramV) - inputSrf.PointAt((i + 1d) / piece, paramV)).Length;
            }
            if (dist < 0.001)
                return true;
            else
                return false;
        }

        public NurbsSurface getsurface3D()
        {
            return this.srf3D;
        }

        public NurbsSurface getsurface2D()
        {
            return this.srf2D;
        }

        /// <summary>
        /// Places the side-row sample at idx+siden in 3D so that its distances to the already
        /// placed pair (point3D, pointFloor3D) match the 2D distances, with the new point on z=0.
        /// Returns false if the spheres or the circle fail to meet in two points.
        /// </summary>
        private bool computeNextPosition(Point3d point2D, Point3d point3D, Point3d pointFloor2D, Point3d pointFloor3D, int siden, int idx, bool dihedral, int dir)
        {
            Point3d next2D = samplePoints2D[idx + siden];

            Circle circle;
            // The circle holds every point at the correct distance from both placed points;
            // cutting it with the floor plane leaves at most two candidates.
            SphereSphereIntersection s = Rhino.Geometry.Intersect.Intersection.SphereSphere(new Sphere(point3D, (point2D - next2D).Length), new Sphere(pointFloor3D, (pointFloor2D - next2D).Length), out circle);

            if (s != SphereSphereIntersection.Circle)
            {
                return false;
            }

            double a, b;
            PlaneCircleIntersection p = Rhino.Geometry.Intersect.Intersection.PlaneCircle(planeZ, circle, out a, out b);

            if (p != PlaneCircleIntersection.Secant)
            {
                return false;
            }

            if (!dihedral)
            {

                // First step: keeps the candidate that lies on the same side of pointFloor3D as
                // next2D lies from pointFloor2D, using the dot product with the 2D edge direction.
                if (Vector3d.Multiply(next2D - pointFloor2D, circle.PointAt(a) - pointFloor3D) > Vector3d.Multiply(next2D - pointFloor2D, circle.PointAt(b) - pointFloor3D))
                {
                    samplePoints3D[idx + siden] = circle.PointAt(a);
                }
                else
                {
                    samplePoints3D[idx + siden] = circle.PointAt(b);
                }
                // The triangles (point2D, pointFloor2D, next2D) and its 3D image are congruent by
                // construction, so this plane-to-plane map moves the flat quad rigidly. It carries
                // the other three corners of the quad between idx-dir and idx.
                Transform change2Dto3D = Transform.PlaneToPlane(new Plane(point2D, pointFloor2D, next2D), new Plane(point3D, pointFloor3D, samplePoints3D[idx + siden]));

                // Subtracting siden from nsamples picks the opposite row: siden=0 gives +nsamples,
                // and siden=nsamples gives +0.
                samplePoints3D[idx + siden - dir] = samplePoints2D[idx + siden - dir];
                samplePoints3D[idx + nsamples - siden] = samplePoints2D[idx + nsamples - siden];
                samplePoints3D[idx + nsamples - siden - dir] = samplePoints2D[idx + nsamples - siden - dir];

                samplePoints3D[idx + siden - dir].Transform(change2Dto3D);
                samplePoints3D[idx + nsamples - siden].Transform(change2Dto3D);
                samplePoints3D[idx + nsamples - siden - dir].Transform(change2Dto3D);

                pts.Add(point2D);
                pts.Add(next2D);
                pts.Add(samplePoints3D[idx + siden - dir]);
                pts.Add(samplePoints3D[idx + nsamples - siden]);
                pts.Add(samplePoints3D[idx + nsamples - siden - dir]);
                pts.Add(samplePoints2D[idx + siden - dir]);
                pts.Add(samplePoints2D[idx + nsamples - siden]);
                pts.Add(samplePoints2D[idx + nsamples - siden - dir]);
            }
            else
            {
                //decide preferred intersection point
                Vector3d PP = pointFloor3D - samplePoints3D[idx + siden - 2 * dir];
                PP.Unitize();

                Vector3d PA = circle.PointAt(a) - pointFloor3D;

                Vector3d PB = circle.PointAt(b) - pointFloor3D;

                PA.Unitize();
                PB.Unitize();
                // Later steps: keeps the candidate whose direction from pointFloor3D best follows
                // the previous floor segment (idx-2dir to idx-dir). Only the opposite-row point at
                // idx is still missing after that.
                if (Vector3d.Multiply(PA, PP) > Vector3d.Multiply(PB, PP))
                {
                    samplePoints3D[idx + siden] = circle.PointAt(a);
                }
                else
                {
                    samplePoints3D[idx + siden] = circle.PointAt(b);
                }
                pts.Add(samplePoints3D[idx + siden]);

                Transform change2Dto3D = Transform.PlaneToPlane(new Plane(point2D, pointFloor2D, next2D), new Plane(point3D, pointFloor3D, samplePoints3D[idx + siden]));

                samplePoints3D[idx + nsamples - siden] = samplePoints2D[idx + nsamples - siden];
                samplePoints3D[idx + nsamples - siden].Transform(change2Dto3D);

                pts.Add(samplePoints3D[idx + nsamples - siden]);
                pts.Add(samplePoints2D[idx + nsamples - siden]);
            }

            pts.Add(samplePoints3D[idx + siden]);
            return true;
        }

        /// <summary>
        /// Returns 1 if all samples were placed and 0 if the strip was cut short where a step
        /// failed. Returns -1 on error; srf3D holds the rebuilt surface only on success.
        /// </summary>
        public int computeSliding(Point3d point3D, int side, int insamples)
        {

            if (srf2D == null)
            {
                RhinoApp.WriteLine("Lotus_DevelopableSurface.computeSliding(): No 2D surface given.");
                srf3D = null;
                return -1;
            }

            //get closest point and according isoparam
            nsamples = sample(true, insamples);

            samplePoints3D = new Point3d[2 * nsamples];
            // For a cone, the sliding side is forced to the non-apex edge; the apex row is then
            // filled in through the opposite-row transforms.
            if (isCone >= 0)
            {
                side = 1 - (int)isCone;
            }
            int inc = 0;
            if (side == 1)
                inc = nsamples;

            Point3d proj = new Point3d(point3D.X, point3D.Y, 0);

            double u, v;
            if (!inputSrf.ClosestPoint(point3D, out u, out v))
            {
                RhinoApp.WriteLine("Lotus_DevelopableSurface.computeSliding(): Closest point of projection not found.");
                srf3D = null;
                return -1;
            }
            if (u > 1 || u < 0 || v > 1 || v < 0)
            {
                RhinoApp.WriteLine("Error: Coudn't find input point.");
                srf3D = null;
                return -1;
            }

            // Finds the bracket [param[idx], param[idx+1]] that holds u. For example, with params
            // 0, .25, .5, .75, 1 and u=0.6, idx_assumed is 2; the result is capped at nsamples-2.
            int idx_assumed = 0;
            while (idx_assumed < nsamples - 2 && param[idx_assumed + 1] < u)
                idx_assumed++;

            // The 2D end of the ruling on the sliding edge at the same u.
            Point3d pointFloor3D = inputSrf.PointAt(u, side);
            Line ll;
            // A vertical plane through the lifted point and its floor points. Its trace on z=0 is
            // the line along which the floor end slides.
            Plane o = new Plane(pointFloor3D, point3D, proj);
            Rhino.Geometry.Intersect.Intersection.PlanePlane(o, planeZ, out ll);
            Point3d farther;
            Point3d p1, p2;
            // Floor points whose distance to point3D equals the flat distance from proj to
            // pointFloor3D. Placing the floor end there keeps that length unchanged.
            LineSphereIntersection linesphereintersection = Rhino.Geometry.Intersect.Intersection.LineSphere(ll, new Sphere(point3D, (proj - pointFloor3D).Length), out p1, out p2);


            // Of the two hits, the one nearer pointFloor3D is kept in farther.
            if (linesphereintersection == LineSphereIntersection.None)
            {
                RhinoApp.WriteLine("Error: Input point too far away and thus failed to compute surface.");
                return -1;
            }
            else if ((pointFloor3D - p1).Length < (pointFloor3D - p2).Length)
            {
                farther = p1;
            }
            else
            {
                farther = p2;
            }

            pts.Add(farther);
            pts.Add(pointFloor3D);

            Point3d nextSample2D = samplePoints2D[idx_assumed + 1 + inc];
            Point3d sample2D = samplePoints2D[idx_assumed + inc];

            if ((sample2D - nextSample2D).Length < 0.00000001)
            {
                RhinoApp.WriteLine("Lotus_DevelopableSurface.setSurface() Warning: initial Position not well defined.");
            }
            // The first quad is built toward the nearer of the two bracketing samples. Either way,
            // indices idx_assumed and idx_assumed+1 are both placed on both rows before the loops
            // start.
            if ((sample2D - pointFloor3D).Length < (nextSample2D - pointFloor3D).Length)
            {
                if (!computeNextPosition(proj, point3D, pointFloor3D, farther, inc, idx_assumed + 1, false, 1))
                    return -1;
            }
            else
            {
                if (!computeNextPosition(proj, point3D, pointFloor3D, farther, inc, idx_assumed, false, -1))
                    return -1;
            }

            // If a step fails, these bound the last contiguous range of placed samples in each
            // direction.
            int indexRaus = 0;
            int indexRein = nsamples - 1;
            int dihed = 1;
            // Walks outward by hinging each quad on the rung placed just before it: forward first,
            // then backward.
            for (int i = idx_assumed + 2; i < nsamples; i++)
            {
                if (!computeNextPosition(samplePoints2D[i - 1 + nsamples - inc], samplePoints3D[i - 1 + nsamples - inc], samplePoints2D[i - 1 + inc], samplePoints3D[i - 1 + inc], inc, i, true, 1))
                {
                    indexRein = i - 1;
                    dihed = 0;
                    break;
                }
            }

            for (int i = idx_assumed - 1; i >= 0; i--)
            {
                if (!computeNextPosition(samplePoints2D[i + 1 + nsamples - inc], samplePoints3D[i + 1 + nsamples - inc], samplePoints2D[i + 1 + inc], samplePoints3D[i + 1 + inc], inc, i, true, -1))
                {
                    indexRaus = i + 1;
                    dihed = 0;
                    break;
                }
            }

            // A rebuilt curve of degree d needs at least d+1 samples. For example, degree 3 needs
            // indexRein - indexRaus of 3 or more.
            if (srfDegree > 0 && indexRein - indexRaus < srfDegree)
            {
                RhinoApp.WriteLine("Computed surface does not have enough sampled points.");
                return -1;
            }

            int nusamp = nsamples;
            Point3d[] surfacePoints;
            if (indexRein - indexRaus < nsamples)
            {
                nusamp = indexRein + 1 - indexRaus;
                if (isCone < 0)
                {
                    surfacePoints = new Point3d[2 * nusamp];
                    Array.Copy(samplePoints3D, indexRaus, surfacePoints, 0, nusamp);
                    Array.Copy(samplePoints3D, indexRaus + nsamples, surfacePoints, nusamp, nusamp);
                }
                else
                {
                    surfacePoints = new Point3d[nusamp];
                    // A cone keeps only the non-apex row. With isCone=0 the apex is row 0, so the
                    // copy starts at offset nsamples.
                    Array.Copy(samplePoints3D, indexRaus + nsamples * (1 - (int)isCone), surfacePoints, 0, nusamp);

                }
            }
            else
                surfacePoints = samplePoints3D;

            if (isCone < 0)
            {
                srf3D = NurbsSurface.CreateThroughPoints(surfacePoints, 2, nusamp,
                            1, srfDegree, false, false);
                // Points are passed as two rows with linear degree in the first direction.
                // Transposing restores u as the sample direction and v as the ruling direction.
                srf3D = (NurbsSurface)srf3D.Transpose();
            }
            else
            {
                Curve c = Curve.CreateInterpolatedCurve(surfacePoints, srfDegree);
                // The apex sample at idx_assumed serves as the cone tip.
                srf3D = (NurbsSurface)Surface.CreateExtrusionToPoint(c, samplePoints3D[idx_assumed + nsamples * (int)isCone]);
            }
            srf3D.SetDomain(0, new Interval(0, 1));
            srf3D.SetDomain(1, new Interval(0, 1));

            return dihed;

        }

        /// <summary>
        /// Fills param and one point array (the 2D one when isPlanar) with the v=0 row followed by
        /// the v=1 row. It also sets nsamples and returns it.
        /// </summary>
        private int sample(bool isPlanar, int insamples)
        {
            // A polyline strip is sampled at its own control points, so the count comes from the
            // surface and insamples is ignored.
            if (inputSrf.Degree(0) == 1)
            {
                nsamples = inputSrf.Points.CountU;
            }
            else
            {
                nsamples = insamples;
            }

            Point3d[] pa = new Point3d[2 * nsamples];
            param = new double[nsamples];
            if (inputSrf.Degree(0) > 1)
            {
                for (int i = 0; i < nsamples; i++)
                {
                    // Evenly spaced u values across the domain; because the domain is [0,1], u =
                    // i/(nsamples-1).
                    double u = (double)i / (nsamples - 1) * inputSrf.Domain(0).Max +
                        (1 - (double)i / (nsamples - 1)) * inputSrf.Domain(0).Min;
                    param[i] = u;
                    pa[i] = inputSrf.PointAt(u, 0);
                    pa[i + nsamples] = inputSrf.PointAt(u, 1);
                }
            }
            else
            {
                for (int i = 0; i < inputSrf.Points.CountU; i++)
                {
                    pa[i] = inputSrf.Points.GetControlPoint(i, 0).Location;
                    pa[i + nsamples] = inputSrf.Points.GetControlPoint(i, 1).Location;
                    double u = 0, v = 0;
                    // Control points are not parametric samples, so their u is recovered by a
                    // closest-point search.
                    inputSrf.ClosestPoint(pa[i], out u, out v);
                    param[i] = u;
                }
            }

            if (isPlanar)
                samplePoints2D = pa;
            else
                samplePoints3D = pa;

            return nsamples;

        }

        /// <summary>
        /// Unfolds by chaining rigid maps: each quad is laid flat next to the rung already placed.
        /// Returns the flat surface, or null if it cannot be built.
        /// </summary>
        public NurbsSurface computeDevelopment(int samples)
        {

            sample(false, samples);
            samplePoints2D = new Point3d[2 * nsamples];
            // Puts sample 0 at the origin and sample 1 on the +X axis, with the first quad's far
            // corner in the XY plane.
            Transform change = Transform.PlaneToPlane(new Plane(samplePoints3D[0], samplePoints3D[1], samplePoints3D[nsamples + 1]),
                new Plane(new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(0, 1, 0)));

            if (change == Transform.Unset)
                RhinoApp.WriteLine("stg wrong!!!!!!!");

            Point3d p1 = new Point3d(samplePoints3D[0]);
            Point3d p2 = new Point3d(samplePoints3D[nsamples]);
            Point3d p3 = new Point3d(samplePoints3D[1]);
            Point3d p4 = new Point3d(samplePoints3D[nsamples + 1]);

            p1.Transform(change);
            p2.Transform(change);
            p3.Transform(change);
            p4.Transform(change);

            samplePoints2D[0] = p1;
            samplePoints2D[nsamples] = p2;

            samplePoints2D[1] = p3;
            samplePoints2D[nsamples + 1] = p4;
            // This corner is not part of the mapping plane and may lie off it when the quad is not
            // flat, so its height is dropped.
            samplePoints2D[nsamples].Z = 0;

            for (int i = 1; i < nsamples - 1; i++)
            {

                // Turning the rung by -90° gives the in-plane direction in which the next samples
                // continue. This keeps each new quad on the far side of the previous rung.
                Vector3d turnVector2D = (Vector3d)(-samplePoints2D[i] + samplePoints2D[nsamples + i]);
                turnVector2D.Rotate(-Math.PI / 2, new Vector3d(0, 0, 1));

                // The 3D frame (rung, toward i+1) is mapped onto the 2D frame (rung, turned rung).
                // Sample i+1 lands on z=0 exactly and the rung length is preserved.
                change = Transform.PlaneToPlane(new Plane(samplePoints3D[i], samplePoints3D[nsamples + i], samplePoints3D[i + 1]), new Plane(samplePoints2D[i], samplePoints2D[nsamples + i], samplePoints2D[i] + turnVector2D));
                if (change == Transform.Unset)
                    RhinoApp.WriteLine("stg wrong!!!!!!!");

                p3 = new Point3d(samplePoints3D[i + 1]);
                p4 = new Point3d(samplePoints3D[nsamples + i + 1]);

                p3.Transform(change);
                p4.Transform(change);

                samplePoints2D[i + 1] = p3;

                samplePoints2D[nsamples + i + 1] = p4;
                samplePoints2D[nsamples + i + 1].Z = 0;
            }

            // Laid out the same way as in computeSliding: two rows of nsamples, linear across,
            // then transposed so u runs along the samples.
            srf2D = NurbsSurface.CreateThroughPoints(samplePoints2D, 2, nsamples, 1, this.srfDegree, false, false);

            if (srf2D == null)
            {
                RhinoApp.WriteLine("Something wrong");
                return null;
            }
            srf2D = (NurbsSurface)srf2D.Transpose();


            if (!srf2D.SetDomain(0, new Interval(0, 1)))
                RhinoApp.WriteLine("not rep");
            if (!srf2D.SetDomain(1, new Interval(0, 1)))
                RhinoApp.WriteLine("not rep");

            return srf2D;
        }
    }
}
