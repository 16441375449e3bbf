// Stand-in for Grasshopper's SDK: the enums that components use.
namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item = 0, list = 1, tree = 2 }

    /// <summary>
    /// Only these three exposure levels exist here; Grasshopper's GH_Exposure also has hidden and
    /// further levels.
    /// </summary>
    public enum GH_Exposure { primary = 2, secondary = 4, tertiary = 8 }

    public enum GH_RuntimeMessageLevel { Blank = 0, Remark = 1, Warning = 10, Error = 20 }
}
