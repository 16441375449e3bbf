// Replacement for Plankton: a half-edge mesh whose halfedges stand in pairs (2k, 2k + 1).
using System.Collections.Generic;

namespace Plankton
{
    public class PlanktonMesh
    {
        public PlanktonMesh()
        {
            Vertices = new PlanktonVertexList();
            Halfedges = new PlanktonHalfEdgeList();
            Faces = new PlanktonFaceList(this);
        }

        public PlanktonVertexList Vertices { get; private set; }
        public PlanktonHalfEdgeList Halfedges { get; private set; }
        public PlanktonFaceList Faces { get; private set; }
    }

    /// <summary>
    /// Holds only coordinates, unlike Plankton's vertex, which also keeps an outgoing halfedge;
    /// AddFace here sets nothing on vertices.
    /// </summary>
    public class PlanktonVertex
    {
        public PlanktonVertex(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
    }

    public class PlanktonVertexList
    {
        private readonly List<PlanktonVertex> list = new List<PlanktonVertex>();

        public int Count { get { return list.Count; } }
        public PlanktonVertex this[int index] { get { return list[index]; } }

        public int Add(double x, double y, double z)
        {
            list.Add(new PlanktonVertex((float)x, (float)y, (float)z));
            return list.Count - 1;
        }
    }

    public class PlanktonHalfedge
    {
        public int StartVertex { get; set; }
        public int AdjacentFace { get; set; }
        public int NextHalfedge { get; set; }
        public int PrevHalfedge { get; set; }
    }

    public class PlanktonHalfEdgeList
    {
        private readonly List<PlanktonHalfedge> list = new List<PlanktonHalfedge>();
        private readonly Dictionary<long, int> byVertices = new Dictionary<long, int>();

        public int Count { get { return list.Count; } }
        public PlanktonHalfedge this[int index] { get { return list[index]; } }

        public int GetPairHalfedge(int halfedgeIndex)
        {
            return halfedgeIndex ^ 1;
        }

        public int EndVertex(int halfedgeIndex)
        {
            return list[GetPairHalfedge(halfedgeIndex)].StartVertex;
        }

        // True when the edge has a face on one side only.
        public bool IsBoundary(int index)
        {
            return list[index].AdjacentFace < 0 || list[GetPairHalfedge(index)].AdjacentFace < 0;
        }

        // The halfedge from start to end, creating the pair of the edge when it is new; -1 when taken by a face.
        internal int FindOrAdd(int start, int end)
        {
            int index;
            if (byVertices.TryGetValue(Key(start, end), out index))
                return list[index].AdjacentFace < 0 ? index : -1;
            index = list.Count;
            list.Add(new PlanktonHalfedge { StartVertex = start, AdjacentFace = -1, NextHalfedge = -1, PrevHalfedge = -1 });
            list.Add(new PlanktonHalfedge { StartVertex = end, AdjacentFace = -1, NextHalfedge = -1, PrevHalfedge = -1 });
            byVertices[Key(start, end)] = index;
            byVertices[Key(end, start)] = index + 1;
            return index;
        }

        private static long Key(int start, int end)
        {
            return ((long)start << 32) | (uint)end;
        }
    }

    public class PlanktonFace
    {
        public int FirstHalfedge { get; set; }
    }

    public class PlanktonFaceList
    {
        private readonly PlanktonMesh mesh;
        private readonly List<PlanktonFace> list = new List<PlanktonFace>();

        internal PlanktonFaceList(PlanktonMesh mesh)
        {
            this.mesh = mesh;
        }

        public int Count { get { return list.Count; } }
        public PlanktonFace this[int index] { get { return list[index]; } }

        public int AddFace(int a, int b, int c)
        {
            return AddFace(new[] { a, b, c });
        }

        public int AddFace(int a, int b, int c, int d)
        {
            return AddFace(new[] { a, b, c, d });
        }

        // Adds a face in the winding of its vertices; -1 when an edge already has a face on that side.
        public int AddFace(IEnumerable<int> indices)
        {
            PlanktonHalfEdgeList halfedges = mesh.Halfedges;
            int[] vertices = new List<int>(indices).ToArray();
            int n = vertices.Length;
            int[] loop = new int[n];
            for (int i = 0; i < n; i++)
            {
                loop[i] = halfedges.FindOrAdd(vertices[i], vertices[(i + 1) % n]);
                if (loop[i] < 0) return -1;
            }
            int face = list.Count;
            for (int i = 0; i < n; i++)
            {
                halfedges[loop[i]].AdjacentFace = face;
                halfedges[loop[i]].NextHalfedge = loop[(i + 1) % n];
                halfedges[loop[i]].PrevHalfedge = loop[(i + n - 1) % n];
            }
            list.Add(new PlanktonFace { FirstHalfedge = loop[0] });
            return face;
        }

        public int[] GetHalfedges(int index)
        {
            List<int> loop = new List<int>();
            int first = list[index].FirstHalfedge;
            int h = first;
            do
            {
                loop.Add(h);
                h = mesh.Halfedges[h].NextHalfedge;
            } while (h != first);
            return loop.ToArray();
        }

        public int[] GetFaceVertices(int index)
        {
            int[] loop = GetHalfedges(index);
            int[] vertices = new int[loop.Length];
            for (int i = 0; i < loop.Length; i++) vertices[i] = mesh.Halfedges[loop[i]].StartVertex;
            return vertices;
        }
    }
}
