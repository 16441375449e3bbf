using System;
using Lotus;

using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;

namespace Lotus


    
{
    /// <summary>
    /// Folds a developable NURBS patch along a crease curve through P1 and P2 into a cylinder or a
    /// cone. The cone's apex or the cylinder's ruling is fixed by V.
    /// </summary>
    public class LotusC_PatchToCylCone3ptComponent : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel.
        /// </summary>

        public LotusC_PatchToCylCone3ptComponent()
            : base("Lotus Patch-to-Cylinder/Cone (3pt)", "PatchToCylCone(3pt)", "Computes the crease curve passing through P1 and P2 between a given developable surface and cylinder or a cone with ruling direction P1 V or apex V, respectively. Note that the order of P1 and P2 determines the side of the developed third point. The boolean flip determines which side of the input surface is used. ",
                   "Lotus", " Folding")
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
            pManager.AddSurfaceParameter("Srf3D", "Srf3D", "Initial developable surface patch. The underlying 2D control point grid needs to have one direction with only two control points and degree 1. It is crucial that this patch is developable.", GH_ParamAccess.item);
            pManager.AddPointParameter("P1", "P1", "First point on the surface. The crease curve will pass through this point.", GH_ParamAccess.item);
            pManager.AddPointParameter("P2", "P2", "Second point on the surface. The crease curve will pass through this point.", GH_ParamAccess.item);
            pManager.AddPointParameter("V", "V", "Point not on srf. The second surface will have a ruling that is spanned by P1 and V. If the second surface is a cone, V will be the apex of the cone. If the second surface is a cylinder, V will lie on its profile curve base plane if possible.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("cyl/cone", "cyl/cone", "Boolean that defines if the given surfaces if folded into a cylinder (false) or a cone (true).", GH_ParamAccess.item);
            pManager.AddBooleanParameter("flip", "flip", "Flips pair of folded surfaces.", GH_ParamAccess.item);
            pManager.AddIntegerParameter("samples", "samples", "Number of sampling points. More sampling points increase preciseness, but decrease speed.", GH_ParamAccess.item);
            // Inputs 4 to 6 may stay unconnected. In that case the initial values in SolveInstance
            // apply: a cylinder, no flip and 100 samples.
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddSurfaceParameter("Srfs3D", "Srfs3D", "Folded surfaces.", GH_ParamAccess.list);
            pManager.AddSurfaceParameter("Srfs2D", "Srfs2D", "Developed folded surfaces.", GH_ParamAccess.list);
            pManager.AddPointParameter("Pts2D", "Pts2D", "Developed input points.", GH_ParamAccess.list);
            pManager.AddCurveParameter("Crvs3D", "Crvs3D", "Crease curve.", GH_ParamAccess.item);
            pManager.AddCurveParameter("Crvs2D", "Crvs2D", "Developed crease curve.", GH_ParamAccess.item);


        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Lotus_ComponentProperties properties = new Lotus_ComponentProperties();
            // The version check only adds an error message. The solve still continues and can
            // produce output.
            if (!properties.isValid())
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Lotus out of date. Update to a newer version.");
            }
            Surface srf = null;
            Point3d pt1 = new Point3d(0, 0, 0);
            Point3d pt2 = new Point3d(0, 0, 0);
            Point3d v = new Point3d(0, 0, 0);
            bool isCone = false;
            bool flip = false;
            int numsamples = 100;
            // GetData leaves a variable untouched when there is no data, so these initial values
            // act as defaults for the optional inputs.
            DA.GetData(0, ref srf);
            DA.GetData(1, ref pt1);
            DA.GetData(2, ref pt2);
            DA.GetData(3, ref v);
            DA.GetData(4, ref isCone);
            DA.GetData(5, ref flip);
            DA.GetData(6, ref numsamples);
            // Without a surface, nothing is computed and no output is set.
            if (srf == null) return;
            // numsamples is passed through without checks, so zero or negative counts reach the
            // fold solver as given.
            var fc = new Lotus_FoldCylCone(srf.ToNurbsSurface(), isCone, numsamples);
            // Input setup must succeed before the fold is computed. Outputs are set only when both
            // steps succeed, otherwise they stay empty and details go to the command line.
            if (!fc.setInput(pt1, pt2, v))
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error while setting input. Consult command line for more details.");
            else if (!fc.computeSurfaces(flip))
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error while computing fold. Consult command line for more details.");
            else
            {
                // Output indices follow the order in RegisterOutputParams.
                DA.SetDataList(0, fc.srfs3D);
                DA.SetDataList(1, fc.srfs2D);
                DA.SetDataList(2, fc.pts2D);
                DA.SetData(3, fc.creasecurve);
                DA.SetData(4, fc.creasecurve2D);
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
                return Lotus.Properties.Resources.logo3pt2;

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
            get { return new Guid("6f8d12b2-b43a-4bee-b7ff-81a00537d378"); }
        }
    }

}
