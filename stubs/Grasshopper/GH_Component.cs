// Stand-in for Grasshopper's SDK: the component base class, with the host-side calls that solve it.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Grasshopper.Kernel
{
    public abstract class GH_Component
    {
        private readonly Dictionary<GH_RuntimeMessageLevel, List<string>> messages =
            new Dictionary<GH_RuntimeMessageLevel, List<string>>();

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Category = category;
            SubCategory = subCategory;
            Params = new GH_ComponentParamServer();
            RegisterInputParams(new GH_InputParamManager(Params.Input));
            RegisterOutputParams(new GH_OutputParamManager(Params.Output));
        }

        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public GH_ComponentParamServer Params { get; private set; }

        public virtual GH_Exposure Exposure { get { return GH_Exposure.primary; } }
        protected virtual Bitmap Icon { get { return null; } }
        public Bitmap Icon_24x24 { get { return Icon; } }
        public abstract Guid ComponentGuid { get; }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            if (!messages.ContainsKey(level)) messages[level] = new List<string>();
            messages[level].Add(text);
        }

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level)
        {
            List<string> list;
            return messages.TryGetValue(level, out list) ? new List<string>(list) : new List<string>();
        }

        // Solves once, as Grasshopper does: a required input without data stops the solution.
        public void ComputeData()
        {
            messages.Clear();
            foreach (IGH_Param output in Params.Output) output.VolatileData.Clear();
            foreach (IGH_Param input in Params.Input)
            {
                if (!input.Optional && input.VolatileData.Count == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input parameter " + input.Name + " failed to collect data");
                    return;
                }
            }
            // Calls SolveInstance exactly once, unlike Grasshopper, which calls it once per
            // iteration when inputs hold several items for item access.
            SolveInstance(new GH_DataAccess(Params));
        }

        public class GH_InputParamManager : GH_ParamManager
        {
            internal GH_InputParamManager(List<IGH_Param> list) : base(list) { }
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            internal GH_OutputParamManager(List<IGH_Param> list) : base(list) { }
        }

        public abstract class GH_ParamManager
        {
            private readonly List<IGH_Param> list;

            internal GH_ParamManager(List<IGH_Param> list)
            {
                this.list = list;
            }

            public IGH_Param this[int index] { get { return list[index]; } }

            private int Add(string name, string nickname, string description, GH_ParamAccess access)
            {
                list.Add(new GH_Param(name, nickname, description, access));
                return list.Count - 1;
            }

            /// <summary>
            /// These methods all call Add and so make the same untyped GH_Param, unlike
            /// Grasshopper, which creates a typed parameter such as Param_Surface or Param_Integer
            /// that converts incoming data to its type.
            /// </summary>
            public int AddSurfaceParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access); }
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access); }
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access); }
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access); }
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access); }
            public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access); }
            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access); }
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access); }
            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access); }
            public int AddLineParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access); }
        }
    }
}
