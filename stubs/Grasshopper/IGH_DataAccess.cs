// Stand-in for Grasshopper's SDK: data access handed to SolveInstance.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Grasshopper.Kernel
{
    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool SetData(int paramIndex, object data);
        bool SetDataList(int paramIndex, IEnumerable data);
    }

    internal class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_ComponentParamServer server;

        public GH_DataAccess(GH_ComponentParamServer server)
        {
            this.server = server;
        }

        public bool GetData<T>(int index, ref T destination)
        {
            List<object> data = server.Input[index].VolatileData;
            T value;
            // Reads only the first item, unlike Grasshopper, which hands over the item of the
            // current iteration.
            if (data.Count == 0 || !TryCast(data[0], out value)) return false;
            destination = value;
            return true;
        }

        public bool GetDataList<T>(int index, List<T> list)
        {
            List<object> data = server.Input[index].VolatileData;
            foreach (object item in data)
            {
                T value;
                if (!TryCast(item, out value)) return false;
                list.Add(value);
            }
            return data.Count > 0;
        }

        public bool SetData(int paramIndex, object data)
        {
            List<object> target = server.Output[paramIndex].VolatileData;
            // Replaces the output's data with this one item, unlike Grasshopper, where each
            // iteration's SetData adds to the output.
            target.Clear();
            target.Add(data);
            return true;
        }

        public bool SetDataList(int paramIndex, IEnumerable data)
        {
            List<object> target = server.Output[paramIndex].VolatileData;
            target.Clear();
            if (data == null) return false;
            foreach (object item in data) target.Add(item);
            return true;
        }

        // Hands over an object of the requested type; numbers convert between integer and floating point.
        private static bool TryCast<T>(object item, out T value)
        {
            value = default(T);
            if (item is T)
            {
                value = (T)item;
                return true;
            }
            if (item is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)))
            {
                try
                {
                    if (typeof(T) == typeof(int) && (item is double || item is float))
                        item = Math.Round(Convert.ToDouble(item, CultureInfo.InvariantCulture));
                    value = (T)Convert.ChangeType(item, typeof(T), CultureInfo.InvariantCulture);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }
    }
}
