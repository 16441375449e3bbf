// The plug-in's start: a short host that does Grasshopper's part, loading Lotus and solving each component once.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace LotusHost
{
    /// <summary>
    /// Main must fill the components table before any Solve call, which looks components up in it;
    /// each component object is reused, keeping its parameter lists between solves.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Keyed by Name: ToDictionary throws if two components share a name, and looking up an
        /// absent name throws.
        /// </summary>
        private static Dictionary<string, GH_Component> components;

        private static void Main()
        {
            // Load the plug-in and find its parts by reflection, as Grasshopper does.
            Type[] types = Assembly.Load("Lotus").GetTypes();
            // Single throws unless exactly one GH_AssemblyInfo type exists in the assembly.
            GH_AssemblyInfo info = (GH_AssemblyInfo)Activator.CreateInstance(types.Single(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t)));
            Console.WriteLine("Loaded plug-in {0} ({1})", info.Name, info.Id);
            // Only public concrete GH_Component types are built, each by its parameterless
            // constructor, which registers its parameters.
            components = types.Where(t => t.IsPublic && !t.IsAbstract && typeof(GH_Component).IsAssignableFrom(t))
                .Select(t => (GH_Component)Activator.CreateInstance(t)).ToDictionary(c => c.Name);
            foreach (GH_Component c in components.Values.OrderBy(c => c.SubCategory.Trim()).ThenBy(c => c.Name))
                Console.WriteLine("  {0} > {1} > {2}", c.Category, c.SubCategory.Trim(), c.Name);

            // A developable patch: the linear loft between a parabola and its copy halfway to an apex (part of a cone).
            List<Point3d> parabola = Parabola(false);
            Point3d apex = new Point3d(3, 6, 3), v = new Point3d(2, 1, 3);
            // Halfway maps each point p to 0.5p + 0.5·apex, e.g. (0, 0, 0.72) to (1.5, 3, 1.86);
            // the cast throws unless the first output's first item is a Surface.
            Surface patch = (Surface)Solve("Lotus Linear Loft", parabola, Halfway(parabola, apex))[0][0];
            Solve("Lotus Unroll Developable", patch, 20);
            Point3d p1 = patch.PointAt(0.5, 2), p2 = patch.PointAt(0.5, 4.5);
            Solve("Lotus Patch-to-Cylinder/Cone (3pt)", patch, p1, p2, v, false, false, 20);
            Solve("Lotus Patch-to-Cylinder/Cone (tan)", patch, p1, 1.4, v, true, false, 20);
            Solve("Lotus Patch-to-Cylinder/Cone Scaling (tan)", patch, p1, 1.4, v, 0.9, false, 20);

            // The same in the XY plane, bent by the sliding.
            List<Point3d> flat = Parabola(true);
            // Here the parabola and the apex have z = 0, so e.g. (0, 0.72, 0) pairs with (1.5,
            // 3.36, 0).
            Surface planar = (Surface)Solve("Lotus Linear Loft", flat, Halfway(flat, new Point3d(3, 6, 0)))[0][0];
            Solve("Lotus Sliding Developable", planar, new Point3d(2.5, 1.5, 0.8), true, 20);

            Solve("Lotus Locate Vector", new Vector3d(1, 0, 0), new Vector3d(0, 1, 0), 1.0, 1.2);

            // Solve spreads each array into one item per element: two, two and five items.
            List<object>[] dca = Solve("Lotus_DiscreteConicCreases", 0.5, 2.0, new[] { 1, 1 }, new[] { 1.5, 1.5 }, false,
                new[] { -0.8, -0.4, 0.0, 0.4, 0.8 }, 0.5, 0.5, 0.5);
            string path = Path.Combine(Path.GetTempPath(), "lotus_example.fold");
            // Deleting an absent file does nothing; removing an earlier one keeps the count below
            // to this run, and ReadAllLines throws if nothing was written.
            File.Delete(path);
            Solve("Lotus Export .FOLD", dca[1][0], true, path);
            Console.WriteLine("  {0}: {1} lines", path, File.ReadAllLines(path).Length);
        }

        // Seven points of a parabola, bent in z, or lying in the XY plane.
        private static List<Point3d> Parabola(bool planar)
        {
            // Heights are 0.08(i − 3)² for x = 0..6: 0.72, 0.32, 0.08, 0, 0.08, 0.32, 0.72.
            return Enumerable.Range(0, 7).Select(i => planar
                ? new Point3d(i, 0.08 * (i - 3) * (i - 3), 0)
                : new Point3d(i, 0, 0.08 * (i - 3) * (i - 3))).ToList();
        }

        private static List<Point3d> Halfway(List<Point3d> row, Point3d apex)
        {
            return row.Select(p => 0.5 * p + 0.5 * apex).ToList();
        }

        // Wires the inputs, solves the component and prints its outputs and messages.
        private static List<object>[] Solve(string name, params object[] inputs)
        {
            GH_Component component = components[name];
            // Inputs bind to parameters by position; extra inputs throw, and later parameters keep
            // data from an earlier solve of this component.
            for (int i = 0; i < inputs.Length; i++)
            {
                List<object> data = component.Params.Input[i].VolatileData;
                data.Clear();
                // Strings are IEnumerable of chars, so they are excluded to stay one item; other
                // sequences give one item per element.
                if (inputs[i] is IEnumerable && !(inputs[i] is string)) data.AddRange(((IEnumerable)inputs[i]).Cast<object>());
                else data.Add(inputs[i]);
            }
            component.ComputeData();
            Console.WriteLine();
            Console.WriteLine("{0}:", name);
            foreach (GH_RuntimeMessageLevel level in new[] { GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Error })
                foreach (string message in component.RuntimeMessages(level))
                    Console.WriteLine("  {0}: {1}", level, message);
            foreach (IGH_Param output in component.Params.Output)
                Console.WriteLine("  {0}: {1}", output.Name, string.Join("; ", output.VolatileData.Select(Describe)));
            // These are the outputs' own lists, so a later Solve of the same component clears
            // them.
            return component.Params.Output.Select(o => o.VolatileData).ToArray();
        }

        private static string Describe(object item)
        {
            // A NurbsSurface is caught first; other surfaces fall through to ToString.
            if (item is NurbsSurface)
            {
                NurbsSurface s = (NurbsSurface)item;
                return string.Format("surface {0}x{1} from {2} to {3}", s.Points.CountU, s.Points.CountV, Round(s.PointAt(s.Domain(0).Min, s.Domain(1).Min)), Round(s.PointAt(s.Domain(0).Max, s.Domain(1).Max)));
            }
            if (item is Curve)
            {
                Curve c = (Curve)item;
                return string.Format("curve from {0} to {1}", Round(c.PointAt(c.Domain.Min)), Round(c.PointAt(c.Domain.Max)));
            }
            if (item is Mesh) return string.Format("mesh of {0} vertices, {1} faces", ((Mesh)item).Vertices.Count, ((Mesh)item).Faces.Count);
            if (item is Point3d) return Round((Point3d)item);
            if (item is Vector3d) return Round((Point3d)(Vector3d)item);
            if (item is Line) return string.Format("line {0} to {1}", Round(((Line)item).From), Round(((Line)item).To));
            return item == null ? "null" : item.ToString();
        }

        private static string Round(Point3d p)
        {
            // Up to three decimals with trailing zeros dropped (1.860 prints 1.86, 3 prints 3);
            // the separator follows the current culture.
            return string.Format("({0:0.###}, {1:0.###}, {2:0.###})", p.X, p.Y, p.Z);
        }
    }
}
