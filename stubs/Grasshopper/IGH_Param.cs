// Stand-in for Grasshopper's SDK: a component parameter; the host fills and reads VolatileData.
using System.Collections.Generic;

namespace Grasshopper.Kernel
{
    public interface IGH_Param
    {
        string Name { get; }
        string NickName { get; }
        string Description { get; }
        GH_ParamAccess Access { get; }
        bool Optional { get; set; }
        List<object> VolatileData { get; }
    }

    internal class GH_Param : IGH_Param
    {
        public GH_Param(string name, string nickname, string description, GH_ParamAccess access)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Access = access;
            VolatileData = new List<object>();
        }

        public string Name { get; private set; }
        public string NickName { get; private set; }
        public string Description { get; private set; }
        public GH_ParamAccess Access { get; private set; }
        public bool Optional { get; set; }
        /// <summary>
        /// A flat list here, unlike Grasshopper, where VolatileData is a data tree of goo items.
        /// </summary>
        public List<object> VolatileData { get; private set; }
    }

    public class GH_ComponentParamServer
    {
        public GH_ComponentParamServer()
        {
            Input = new List<IGH_Param>();
            Output = new List<IGH_Param>();
        }

        public List<IGH_Param> Input { get; private set; }
        public List<IGH_Param> Output { get; private set; }
    }
}
