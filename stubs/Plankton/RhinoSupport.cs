// Replacement for PlanktonGh: conversions between Plankton meshes and RhinoCommon meshes.
using Plankton;
using Rhino.Geometry;

namespace PlanktonGh
{
    public static class RhinoSupport
    {
        public static PlanktonMesh ToPlanktonMesh(this Mesh source)
        {
            PlanktonMesh pMesh = new PlanktonMesh();
            for (int i = 0; i < source.Vertices.Count; i++)
            {
                Point3f v = source.Vertices[i];
                pMesh.Vertices.Add(v.X, v.Y, v.Z);
            }
            for (int i = 0; i < source.Faces.Count; i++)
            {
                MeshFace f = source.Faces[i];
                if (f.IsQuad) pMesh.Faces.AddFace(f.A, f.B, f.C, f.D);
                else pMesh.Faces.AddFace(f.A, f.B, f.C);
            }
            return pMesh;
        }

        public static Mesh ToRhinoMesh(this PlanktonMesh source)
        {
            Mesh rMesh = new Mesh();
            for (int i = 0; i < source.Vertices.Count; i++)
            {
                PlanktonVertex v = source.Vertices[i];
                rMesh.Vertices.Add(v.X, v.Y, v.Z);
            }
            for (int i = 0; i < source.Faces.Count; i++)
            {
                int[] f = source.Faces.GetFaceVertices(i);
                // Faces with more than four vertices keep only three here; PlanktonGh fans them
                // about an added centre vertex.
                if (f.Length == 4) rMesh.Faces.AddFace(f[0], f[1], f[2], f[3]);
                else rMesh.Faces.AddFace(f[0], f[1], f[2]);
            }
            return rMesh;
        }

        public static Point3d ToPoint3d(this PlanktonVertex vertex)
        {
            return new Point3d(vertex.X, vertex.Y, vertex.Z);
        }

        public static int Add(this PlanktonVertexList vertexList, Point3d vertex)
        {
            return vertexList.Add(vertex.X, vertex.Y, vertex.Z);
        }
    }
}
