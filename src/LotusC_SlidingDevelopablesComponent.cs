using System;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;
using Lotus;

namespace Lotus
{
    /// <summary>
    /// Bends a planar patch along its rulings, guided by point P. The work is done in the world XY
    /// frame and the result is moved back to the patch's own plane.
    /// </summary>
    public class LotusC_SlidingDevelopablesComponent : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel.
        /// </summary>

        public LotusC_SlidingDevelopablesComponent()
            : base("Lotus Sliding Developable", "SlidingDevelopable",
                   "Bends a given planar surface patch with rigid rule lines while keeping one of its curved boundaries in the original plane. Beware of impossible configurations. ",
                   "Lotus", "(Un)bending")

        {
        }
        public override Grasshopper.Kernel.GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.primary;
            }
        }


        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddSurfaceParameter("Srf2D", "Srf2D", "Initial planar patch. The underlying 2D control point grid needs to have one direction with only two control points of degree 1.", GH_ParamAccess.item);
            pManager.AddPointParameter("P", "P", "Point that guides the sliding. Its projection to the surface's base plane needs to lie within the given developed patch. The position of the slided surface is determined by the isometry between the 3D position and this projection.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("side", "side", "Flips the curved boundary which is kept in the surface's base plane. In case of a cone, there is only one possible way.", GH_ParamAccess.item);
            pManager.AddIntegerParameter("samples", "samples", "Number of sampling points. More sampling points increase preciseness, but decrease speed.", GH_ParamAccess.item);

            // side and samples may stay unconnected. side then defaults to true and samples to
            // 100.
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddSurfaceParameter("Srf3D", "Srf3D", "Slided surface.", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Lotus_ComponentProperties properties = new Lotus_ComponentProperties();
            // The version check only adds an error message and does not stop the solve.
            if (!properties.isValid())
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Lotus out of date. Update to a newer version.");

            }

            bool side = true;
            int numsamples = 100;

            Point3d pt = new Point3d(0, 0, 0);


            Surface inputSurface_wdom = null;
            DA.GetData(0, ref inputSurface_wdom);
            DA.GetData(1, ref pt);
            DA.GetData(2, ref side);
            DA.GetData(3, ref numsamples);
            // Without a surface, nothing is computed and no output is set.
            if (inputSurface_wdom == null) return;

            // try to extract a plane

            if (!inputSurface_wdom.IsPlanar())
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input surface patch not planar. Try projecting the desired surface to a plane.");
                DA.SetData(0, null);
            }
            else
            {
                Plane startPlane;

                // A surface can pass IsPlanar and still yield no plane, so this is checked
                // separately.
                if (!inputSurface_wdom.TryGetPlane(out startPlane))
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Unable to determine base plane of input patch. Try projecting the desired surface to a plane.");
                    DA.SetData(0, null);
                }
                else
                {

                    // Target frame is world XY. Both transforms are built from the same plane
                    // pair, so xform_back undoes xform_srf on the result.
                    Plane endPlane = new Plane(new Point3d(0, 0, 0), new Vector3d(1, 0, 0), new Vector3d(0, 1, 0));
                    Transform xform_srf = Transform.PlaneToPlane(startPlane, endPlane);
                    Transform xform_back = Transform.PlaneToPlane(endPlane, startPlane);


                    inputSurface_wdom = inputSurface_wdom.ToNurbsSurface();
                    inputSurface_wdom.Transform(xform_srf);
                    // P is moved with the same transform, so its Z becomes the signed height above
                    // the patch plane.
                    pt.Transform(xform_srf);

                    // Heights within 1e-7 of the plane are set to +1e-7, so P never lies exactly
                    // in the plane. For example, Z = 0 or Z = -5e-8 both become 1e-7.
                    if (Math.Abs(pt.Z) < 0.0000001) pt.Z = 0.0000001;




                    Lotus_DevelopableSurface srfFold = new Lotus_DevelopableSurface();

                    if (!srfFold.setSurface(inputSurface_wdom.ToNurbsSurface()))
                    {
                        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error while setting surface. Consult command line for more details.");
                        Rhino.RhinoApp.WriteLine("Could not set surface.");
                        DA.SetData(0, null);
                    }
                    else
                    {
                        NurbsSurface srf3D = null;
                        // side is passed on as an integer: true gives 1 and false gives 0.
                        int sd = (side) ? 1 : 0;

                        // A result of -1 is a failure, 0 is a partial result that is still output
                        // with a warning, and any other value counts as full success.
                        int sldResult = srfFold.computeSliding(pt, sd, numsamples);
                        if (sldResult == -1)
                        {
                            this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error while sliding. Consult command line for more details.");
                            Rhino.RhinoApp.WriteLine("Could not compute sliding.");
                            DA.SetData(0, null);
                        }
                        else
                        {
                            if (sldResult == 0)
                            {
                                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Slinding the entire surface failed. Returning partial result.");

                            }
                            srf3D = srfFold.getsurface3D();
                            // The result is computed in the XY frame and must be moved back to the
                            // input patch's plane before output.
                            srf3D.Transform(xform_back);
                            DA.SetData(0, srf3D);
                        }


                    }


                }
            }

        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override Bitmap Icon
        {
            get
            {
                return Lotus.Properties.Resources.sliding_big_small;
            }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Saved definitions find this component by this ID, so it must stay fixed.
            get { return new Guid("63319e12-0451-4d12-b218-814093f94b5f"); }
        }
    }

}
