using System;
using System.Linq;
using Plankton;//http://plankton.codeplex.com/
using Grasshopper.Kernel;
using Rhino.Geometry;


namespace Lotus
{
    /// <summary>
    /// Grasshopper component with no outputs. Its only effect is writing the input mesh to a file
    /// in FOLD format.
    /// </summary>
    public class LotusC_ExportFOLD : GH_Component
    {

        /// <summary>
        /// Initializes a new instance of the LotusC_ExportFOLD class.
        /// </summary>
        public LotusC_ExportFOLD()
            : base("Lotus Export .FOLD", "ExportFOLD",
                "Exports mesh in fold format.",
                "Lotus", "Util")
        {
        }

        public override GH_Exposure Exposure { get { return GH_Exposure.tertiary; } }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh3D", "Mesh3D", "(Reasonable) folded shape.",
                GH_ParamAccess.item);
            pManager.AddBooleanParameter("run", "run", "Connect to grasshopper button, activate to start.",
                GH_ParamAccess.item);
            pManager.AddTextParameter("filepath", "path", "Add filepath, such as C:\\\\Users\\\\LotusUser\\\\Desktop\\\\testmesh.fold",
                GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {

            Mesh inputM3D = new Mesh();
            string path = null;
            Boolean writeBool = false;

            // Return values are ignored. A missing mesh leaves the empty Mesh from above, and a
            // missing path leaves path null, which is passed on unchanged.
            DA.GetData(0, ref inputM3D);
            DA.GetData(1, ref writeBool);
            DA.GetData(2, ref path);

            // Nothing is written while run is false. A button writes once per press, but a toggle
            // left on rewrites the file on every new solution.
            if (writeBool)
            {
                Lotus_Analyze_Mesh ame = new Lotus_Analyze_Mesh();
                ame.setMesh3D(inputM3D);

                // The mesh is set and analysed on the same instance before the export call. Keep
                // this order so export never runs on an unanalysed mesh.
                ame.analyzeMesh3D();
                ame.exportFoldFormat(path);
            }
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.meshtofold_small;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Saved definitions find this component by this ID, so it must stay fixed.
            get { return new Guid("7a5ed20b-f7ca-473b-a47c-43bcead0b52c"); }
        }
    }
}
