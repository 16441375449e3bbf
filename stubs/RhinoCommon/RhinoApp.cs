// Stand-in for RhinoCommon: RhinoApp (command-line output) and shared constants, written for the Lotus plug-in.
using System;

namespace Rhino
{
    public static class RhinoApp
    {
        public static void WriteLine(string message) { Console.Out.WriteLine(message); }

        public static void WriteLine(string format, params object[] args)
        {
            Console.Out.WriteLine(string.Format(format, args));
        }
    }

    internal static class RhinoMath
    {
        internal const double UnsetValue = -1.23432101234321e+308;
        internal const double ZeroTolerance = 2.3283064365386963e-10; // 2^-32
    }
}
