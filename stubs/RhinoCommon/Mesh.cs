// Stand-in for RhinoCommon: Mesh with its vertex and face lists, Point3f and MeshFace, written for the Lotus plug-in.
using System.Collections.Generic;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    public struct Point3f
    {
        private float m_x, m_y, m_z;

        public Point3f(float x, float y, float z) { m_x = x; m_y = y; m_z = z; }

        public float X { get { return m_x; } set { m_x = value; } }
        public float Y { get { return m_y; } set { m_y = value; } }
        public float Z { get { return m_z; } set { m_z = value; } }
    }

    // Vertex indices of a face; a triangle has C == D, as in RhinoCommon.
    public struct MeshFace
    {
        private readonly int m_a, m_b, m_c, m_d;

        /// <summary>
        /// Internal here, while RhinoCommon's MeshFace has public constructors for both triangles
        /// and quads.
        /// </summary>
        internal MeshFace(int a, int b, int c, int d) { m_a = a; m_b = b; m_c = c; m_d = d; }

        public int A { get { return m_a; } }
        public int B { get { return m_b; } }
        public int C { get { return m_c; } }
        public int D { get { return m_d; } }
        public bool IsTriangle { get { return m_c == m_d; } }
        public bool IsQuad { get { return m_c != m_d; } }
    }

    public class Mesh : GeometryBase
    {
        internal readonly List<Point3d> m_vertices = new List<Point3d>();
        internal readonly List<MeshFace> m_faces = new List<MeshFace>();

        public Mesh() { }

        public MeshVertexList Vertices { get { return new MeshVertexList(this); } }
        public MeshFaceList Faces { get { return new MeshFaceList(this); } }

        internal override bool ApplyTransform(Transform xform)
        {
            for (int i = 0; i < m_vertices.Count; i++)
            {
                Point3d p = m_vertices[i];
                p.Transform(xform);
                m_vertices[i] = p;
            }
            return true;
        }
    }
}

namespace Rhino.Geometry.Collections
{
    public class MeshVertexList
    {
        private readonly Mesh m_mesh;

        internal MeshVertexList(Mesh mesh) { m_mesh = mesh; }

        public int Count { get { return m_mesh.m_vertices.Count; } }

        // The vertex in single precision, as RhinoCommon returns it.
        public Point3f this[int index]
        {
            // This stub has only a getter, while RhinoCommon's vertex indexer also has a setter
            // that replaces the vertex.
            get
            {
                Point3d p = m_mesh.m_vertices[index];
                return new Point3f((float)p.X, (float)p.Y, (float)p.Z);
            }
        }

        public int Add(double x, double y, double z) { return Add(new Point3d(x, y, z)); }

        public int Add(Point3d vertex)
        {
            m_mesh.m_vertices.Add(vertex);
            return m_mesh.m_vertices.Count - 1;
        }
    }

    public class MeshFaceList
    {
        private readonly Mesh m_mesh;

        internal MeshFaceList(Mesh mesh) { m_mesh = mesh; }

        public int Count { get { return m_mesh.m_faces.Count; } }

        /// <summary>
        /// Read-only in this stub, while RhinoCommon's face indexer also has a setter that replaces
        /// the face.
        /// </summary>
        public MeshFace this[int index] { get { return m_mesh.m_faces[index]; } }

        public int AddFace(int vertex1, int vertex2, int vertex3) { return AddFace(vertex1, vertex2, vertex3, vertex3); }

        public int AddFace(int vertex1, int vertex2, int vertex3, int vertex4)
        {
            m_mesh.m_faces.Add(new MeshFace(vertex1, vertex2, vertex3, vertex4));
            return m_mesh.m_faces.Count - 1;
        }
    }
}
