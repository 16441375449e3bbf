/*
 * Finds the two unit directions that make angle alpha1 with V1 and alpha2 with V2, taking the
 * angles in radians. SolveInstance builds both candidates in a local frame where V1 is the x axis
 * and V2 lies in the xy plane, then maps them into world space with a plane-to-plane transform. If
 * V1 and V2 are nearly parallel or no direction fits both angles, it writes a message to the Rhino
 * command line and sets no outputs.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Lotus
{
    /// <summary>
    /// This component was used for computing alpha, a, and b constants when computing asymmetrical developments.
    /// </summary>
    public class LotusC_LocateVector : GH_Component
    {

        /// This component was used for computing alpha, a, and b constants when computing asymmetrical developments.
        public LotusC_LocateVector() : base("Lotus Locate Vector", "LocateVector",
            "Given two vectors V1 and V2 and two angles alpha1 and alpha2, this component computes the two vectors W1 and W2 such that angle(Wi, V1) = alpha1 and angle(Wi, V2) = alpha2.",
            "Lotus", "Util")
        {
        }

        public override GH_Exposure Exposure { get { return GH_Exposure.secondary; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {

            pManager.AddVectorParameter("V1", "V1", "First vector.", GH_ParamAccess.item);
            pManager.AddVectorParameter("V2", "V2", "Second vector.", GH_ParamAccess.item);
            pManager.AddNumberParameter("alpha1", "alpha1", "Target angle between V1 and W1 or W2.", GH_ParamAccess.item);
            pManager.AddNumberParameter("alpha2", "alpha2", "Targent angle between V2 and W1 or W2.", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddVectorParameter("W1", "W1", "Upon success, alpha1 = angle(V1, W1) = angle(V1, W2).", GH_ParamAccess.item);
            pManager.AddVectorParameter("W2", "W2", "Upon success, alpha2 = angle(V2, W1) = angle(V2, W2).", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Vector3d V1 = new Vector3d();
            Vector3d V2 = new Vector3d();
            double alpha1 = 0.0;
            double alpha2 = 0.0;

            DA.GetData(0, ref V1);
            DA.GetData(1, ref V2);
            DA.GetData(2, ref alpha1);
            DA.GetData(3, ref alpha2);

            double betaV12 = Vector3d.VectorAngle(V1, V2);

            // An angle under 1e-8 radians leaves no usable plane through V1 and V2, and the
            // divisions by tan and sin below would blow up.
            if (Math.Abs(betaV12) < 1.0e-8)      // vectors too close!
                Rhino.RhinoApp.WriteLine("vectors too close");
            else
            {

                // In the local frame V2 is (cos b, sin b, 0) and W has x component cos alpha1, so
                // W·V2 = cos alpha2 gives R = (cos alpha2 − cos alpha1 cos b) / sin b. For
                // example, b = 90° and alpha1 = alpha2 = 60° give R = 0.5.
                double R = -Math.Cos(alpha1) / Math.Tan(betaV12) + Math.Cos(alpha2) / (Math.Sin(betaV12));

                // The z component is ±sqrt(sin²alpha1 − R²), so it is real only when |R| ≤ |sin
                // alpha1|; in the example 0.5 / 0.866 ≈ 0.58 passes.
                if (Math.Abs(R / Math.Sin(alpha1)) > 1.0)
                {
                    Rhino.RhinoApp.WriteLine("no solution exists");
                }
                else
                {
                    // Both candidates have length 1, since cos²alpha1 + R² + sin²alpha1 − R² = 1.
                    // They differ only in the sign of z, mirroring each other across the V1–V2
                    // plane, and in the example they are (0.5, 0.5, ±0.707).
                    Vector3d W1 = new Vector3d(Math.Cos(alpha1), R, -Math.Sqrt(1.0 - R * R / (Math.Sin(alpha1) * Math.Sin(alpha1))) * Math.Sin(alpha1));
                    Vector3d W2 = new Vector3d(Math.Cos(alpha1), R, Math.Sqrt(1.0 - R * R / (Math.Sin(alpha1) * Math.Sin(alpha1))) * Math.Sin(alpha1));

                    // transform vector
                    Plane Front = new Plane(new Point3d(0.0, 0.0, 0.0), new Vector3d(1.0, 0.0, 0.0), new Vector3d(0.0, 1.0, 0.0));
                    Plane New = new Plane(new Point3d(0.0, 0.0, 0.0), V1, V2);
                    // The target plane takes V1 as its x axis and keeps V2 in its xy plane, which
                    // is where the local formulas placed both vectors.
                    Transform trans = Transform.PlaneToPlane(Front, New);

                    W1.Transform(trans);
                    W2.Transform(trans);

                    DA.SetData(0, W1);
                    DA.SetData(1, W2);
                }
            }
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.vecor_small;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("07446451-ccba-4ace-a39f-b59c4f6caf6e"); }
        }
    }
}
