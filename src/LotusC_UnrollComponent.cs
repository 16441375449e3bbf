using System;

using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Lotus
{
    /// <summary>
    /// Grasshopper component around Lotus_DevelopableSurface. It takes one developable patch and a
    /// sample count and outputs the patch laid flat.
    /// </summary>
    public class LotusC_UnrollComponent : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public LotusC_UnrollComponent()
          : base("Lotus Unroll Developable", "UnrollDevelopable",
              "Unroller used for the Patch-to-Cylinder/Cone constructions.",
              "Lotus", "(Un)bending")
        {
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        /// <summary>
        /// Registers all the input parameters for the GH component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddSurfaceParameter("Srf", "Srf",
              "Developable surface patch. The underlying 2D control point grid needs " +
              "to have one direction with only two control points and degree 1. It is " +
              "crucial that this patch is developable.",
              GH_ParamAccess.item);
            pManager.AddIntegerParameter("samples", "samples", "Number of sampling points. " +
                "More sampling points increase preciseness, but decrease speed.", GH_ParamAccess.item);

            // The sample count is optional. When it is unconnected, GetData leaves samplingPoints
            // at its default of 100.
            pManager[1].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for the GH component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddSurfaceParameter("Srf2D", "Srf2D", "Developed surface.", GH_ParamAccess.item);
        }

        /// <summary>
        /// SolveInstance function
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Lotus_ComponentProperties compProp = new Lotus_ComponentProperties();
            // The validity check only adds an error message; solving still continues below.
            if (!compProp.isValid()) AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Lotus out of date. Update to a newer version.");

            Rhino.Geometry.Surface surface = null;
            int samplingPoints = 100;
            DA.GetData(0, ref surface);
            DA.GetData(1, ref samplingPoints);
            // Without a surface there is nothing to solve, and the output stays unset.
            if (surface == null) return;

            Lotus_DevelopableSurface developedSurface = new Lotus_DevelopableSurface();

            NurbsSurface unrolled_surf = null;
            // setSurface rejects grids lacking a direction with two control points and degree 1.
            // In that case null is written to the output, so no stale result remains.
            if (!developedSurface.setSurface(surface.ToNurbsSurface()))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid input surface. The input surface's control point grid " +
                  "needs to have one direction with only two control points and degree 1. Please see Rhino command line for more details.");
            }
            else unrolled_surf = developedSurface.computeDevelopment(samplingPoints);

            DA.SetData(0, unrolled_surf);
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.unfoldin_small;

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            // This id must stay fixed, because saved definitions find the component by it.
            get { return new Guid("9050da3c-6e32-4809-ba2f-9c7ba82bedc2"); }
        }

    }
}
