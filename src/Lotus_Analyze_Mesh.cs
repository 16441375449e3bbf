/*
 * Turns a folded 3D mesh, and optionally its flattened 2D copy, into Plankton half-edge meshes,
 * then classifies each interior edge as a mountain or valley fold by a signed angle between
 * neighbouring face normals. analyzeMesh3D must run first. It fills the edge list, the B/M/V
 * assignments and the per-half-edge fold angles that visualize2DInfo, visualize3DInfo,
 * exportFoldFormat and prepareHinges all read. The 2D method reads 2D vertex positions through 3D
 * half-edge indices, so both meshes must share half-edge numbering.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

using Plankton;
using PlanktonGh;
using Rhino;
using Rhino.Geometry;

namespace Lotus
{
    class Lotus_Analyze_Mesh
    {
    private PlanktonMesh pmesh3D;
    private PlanktonMesh pmesh2D;

    public List<Line> boundaries3D;
    public List<Line> mountains3D;
    public List<Line> valleys3D;
    public List<double> angles3D;
    public List<Point3d> locations3D;
    public List<Line> boundaries2D;
    public List<Line> mountains2D;
    public List<Line> valleys2D;
    public List<double> angles2D;
    public List<Point3d> locations2D;

    /// <summary>
    /// Pairs of vertex indices, one per edge. allAssignments holds a matching code at the same
    /// index: "B" for boundary, "M" for mountain, "V" for valley.
    /// </summary>
    List<int[]> allEdges;
    List<string> allAssignments;

    Vector3d[] faceNormals;
    /// <summary>
    /// Indexed by half-edge, not by edge; both halves of an interior edge hold the same signed
    /// angle in radians.
    /// </summary>
    double[] foldangles;

    /// <summary>
    /// Parallel hinge lists, one entry per interior edge: A and B are the edge's endpoints, C and D
    /// the far corners of its two faces.
    /// </summary>
    public List<Point3d> ptsA;
    public List<Point3d> ptsB;
    public List<Point3d> ptsC;
    public List<Point3d> ptsD;
    public List<double> hingeangles;

    public void setMesh3D(Mesh mesh3D)
    {
      this.pmesh3D = mesh3D.ToPlanktonMesh();
    }

    public void setMesh2D(Mesh mesh2D)
    {
      this.pmesh2D = mesh2D.ToPlanktonMesh();
    }

    public void analyzeMesh3D()
    {
      allEdges = new List<int[]>();
      allAssignments = new List<string>();
      faceNormals = new Vector3d[pmesh3D.Faces.Count];
      foldangles = new double[pmesh3D.Halfedges.Count];
      for(int i=0;i<pmesh3D.Faces.Count;i++)
      {
        // The normal is built from the first three corners only, so for a quad it describes the
        // plane of those three points.
        int[] heds = pmesh3D.Faces.GetHalfedges(i);
        int start0 = pmesh3D.Halfedges[heds[0]].StartVertex;
        int start1 = pmesh3D.Halfedges[heds[1]].StartVertex;
        int start2 = pmesh3D.Halfedges[heds[2]].StartVertex;
        Point3d p0 = pmesh3D.Vertices[start0].ToPoint3d();
        Point3d p1 = pmesh3D.Vertices[start1].ToPoint3d();
        Point3d p2 = pmesh3D.Vertices[start2].ToPoint3d();
        Vector3d ortho = Vector3d.CrossProduct(p1 - p0, p2 - p0);
        ortho.Unitize();
        faceNormals[i] = ortho;
      }
      for (int i = 0; i < pmesh3D.Halfedges.Count; i++)
      {
        int pair = pmesh3D.Halfedges.GetPairHalfedge(i);
        // Each edge is handled once, from its lower-numbered half-edge, so allEdges lists every
        // edge exactly once.
        if (pair < i) continue;
        int start = pmesh3D.Halfedges[i].StartVertex;
        int end = pmesh3D.Halfedges.EndVertex(i);
        allEdges.Add(new int[] { start, end });
        
        Point3d p0 = pmesh3D.Vertices[start].ToPoint3d();
        Point3d p1 = pmesh3D.Vertices[end].ToPoint3d();
        // Boundary edges get code "B" and no angle; their foldangles entries keep the default 0.
        if (pmesh3D.Halfedges.IsBoundary(i))
        {
          allAssignments.Add("B");
          continue;
        }
        int faceIndex0 = pmesh3D.Halfedges[i].AdjacentFace;
        int faceIndex1 = pmesh3D.Halfedges[pair].AdjacentFace;
        Vector3d normal0 = faceNormals[faceIndex0];
        Vector3d normal1 = faceNormals[faceIndex1];
        // Crossing face 0's normal with the edge direction gives a vector lying in face 0 and
        // perpendicular to the edge. Its dot product with face 1's normal tells which way face 1
        // bends, and that sets the sign.
        Vector3d localDir = Vector3d.CrossProduct(normal0, p1 - p0);
        // VectorAngle supplies the magnitude, from 0 to pi. Coplanar faces give 0, which is not
        // above 0, so they are coded "V".
        double fold = -Math.Sign(Vector3d.Multiply(localDir, normal1)) * Vector3d.VectorAngle(faceNormals[faceIndex0], faceNormals[faceIndex1]);
        if (fold > 0) allAssignments.Add("M");
        else allAssignments.Add("V");
        foldangles[i] = fold;
        foldangles[pair] = fold;
      }
    }

    public bool visualize2DInfo(int roundingDigits)
    {
      // Returns false when no 2D mesh has been set; the output lists are then left unchanged.
      if (this.pmesh2D == null) return false;
      boundaries2D = new List<Line>();
      mountains2D = new List<Line>();
      valleys2D = new List<Line>();
      angles2D = new List<double>();
      locations2D = new List<Point3d>();
      // The loop bound and the boundary test come from the 3D mesh, while positions come from
      // pmesh2D at the same indices.
      for(int i=0;i<pmesh3D.Halfedges.Count;i++)
      {
        int pair = pmesh3D.Halfedges.GetPairHalfedge(i);
        if(pair<i) continue;

        int start = pmesh2D.Halfedges[i].StartVertex;
        int end = pmesh2D.Halfedges.EndVertex(i);
        Point3d p0 = this.pmesh2D.Vertices[start].ToPoint3d();
        Point3d p1 = this.pmesh2D.Vertices[end].ToPoint3d();
        Line line = new Line(p0,p1);
        if (pmesh3D.Halfedges.IsBoundary(i))
        {
          boundaries2D.Add(line);
        }
        else
        {
          if (foldangles[i] > 0) mountains2D.Add(line);
          else valleys2D.Add(line);
          // Midpoints and rounded angles are appended together, so locations2D[k] labels
          // angles2D[k] across mountains and valleys alike.
          locations2D.Add(0.5 * (p0 + p1));
          angles2D.Add(Math.Round(foldangles[i],roundingDigits));
        }
      }
      return true;
    }

    public bool visualize3DInfo(int roundingDigits)
    {
      boundaries3D = new List<Line>();
      mountains3D = new List<Line>();
      valleys3D = new List<Line>();
      angles3D = new List<double>();
      locations3D = new List<Point3d>();
      // Mirrors visualize2DInfo but takes positions from the 3D mesh; it needs foldangles from
      // analyzeMesh3D.
      for (int i = 0; i < pmesh3D.Halfedges.Count; i++)
      {
        int pair = pmesh3D.Halfedges.GetPairHalfedge(i);
        if (pair < i) continue;

        int start = pmesh3D.Halfedges[i].StartVertex;
        int end = pmesh3D.Halfedges.EndVertex(i);
        Point3d p0 = pmesh3D.Vertices[start].ToPoint3d();
        Point3d p1 = pmesh3D.Vertices[end].ToPoint3d();
        Line line = new Line(p0, p1);
        if (pmesh3D.Halfedges.IsBoundary(i))
        {
          boundaries3D.Add(line);
        }
        else
        {
          if (foldangles[i] > 0) mountains3D.Add(line);
          else valleys3D.Add(line);
          locations3D.Add(0.5 * (p0 + p1));
          angles3D.Add(Math.Round(foldangles[i],roundingDigits));
        }
      }
      return true;
    }

    /// <summary>
    /// Writes the FOLD JSON layout by hand and needs analyzeMesh3D to have filled allEdges and
    /// allAssignments. In every array the last element is written after its loop so that it carries
    /// no trailing comma.
    /// </summary>
    public bool exportFoldFormat(string filepath)
    {
      StreamWriter writer = null;
      try
      {
        writer = new StreamWriter(filepath, false, Encoding.ASCII);
        writer.WriteLine("{");
        writer.WriteLine("\"file_spec\": 1,");
        writer.WriteLine("\"file_creator\": \"Grasshopper for Rhino\",");
        writer.WriteLine("\"file_classes\": [\"singleModel\"],");
        writer.WriteLine("\"frame_title\": \"Kirigami everything\",");
        writer.WriteLine("\"frame_classes\": [\"foldedForm\"],");
        writer.WriteLine("\"frame_attributes\": [\"3D\"],");

        writer.WriteLine("\"vertices_coords\": [");
        for (int i = 0; i < pmesh3D.Vertices.Count - 1; i++) writer.WriteLine("[" + pmesh3D.Vertices[i].ToPoint3d().ToString() + "],");
        writer.WriteLine("[" + this.pmesh3D.Vertices[this.pmesh3D.Vertices.Count - 1].ToPoint3d().ToString() + "]");
        writer.WriteLine("],");

        writer.WriteLine("\"faces_vertices\": [");
        for (int i = 0; i < this.pmesh3D.Faces.Count - 1; i++)
        {
          int[] vertIndices = this.pmesh3D.Faces.GetFaceVertices(i);
          // Only faces with three or four vertices produce a line here.
          if (vertIndices.Length == 3) writer.WriteLine("[" + vertIndices[0] + ", " + vertIndices[1] + ", " + vertIndices[2] + "],");
          if (vertIndices.Length == 4) writer.WriteLine("[" + vertIndices[0] + ", " + vertIndices[1] + ", " + vertIndices[2] + ", " + vertIndices[3] + "],");
        }
        int[] vertIndices2 = this.pmesh3D.Faces.GetFaceVertices(this.pmesh3D.Faces.Count - 1);
        if (vertIndices2.Length == 3) writer.WriteLine("[" + vertIndices2[0] + ", " + vertIndices2[1] + ", " + vertIndices2[2] + "]");
        if (vertIndices2.Length == 4) writer.WriteLine("[" + vertIndices2[0] + ", " + vertIndices2[1] + ", " + vertIndices2[2] + ", " + vertIndices2[3] + "]");
        writer.WriteLine("],");

        writer.WriteLine("\"edges_vertices\": [");
        for (int i = 0; i < this.allEdges.Count - 1; i++)
        {
          writer.WriteLine("[" + this.allEdges[i][0] + ", " + this.allEdges[i][1] + " ],");
        }
        writer.WriteLine("[" + this.allEdges[this.allEdges.Count - 1][0] + ", " + this.allEdges[this.allEdges.Count - 1][1] + " ]");
        writer.WriteLine("],");

        writer.WriteLine("\"edges_assignment\": [");
        for (int i = 0; i < this.allEdges.Count - 1; i++)
        {
          writer.WriteLine("\"" + this.allAssignments[i] + "\",");
        }
        writer.WriteLine("\"" + this.allAssignments[this.allEdges.Count - 1] + "\"");
        writer.WriteLine("]");

        writer.WriteLine("}");
      }
      catch (Exception e)
      {
        // Any failure is reported on the Rhino command line and yields false; the finally block
        // still closes the file.
        RhinoApp.WriteLine("Exception: " + e.Message);
        return false;
      }
      finally
      {
        writer?.Close();
      }
      RhinoApp.WriteLine("Fold format saved to " + filepath);
      return true;
    }

    public void prepareHinges()
    {
      this.ptsA = new List<Point3d>();
      this.ptsB = new List<Point3d>();
      this.ptsC = new List<Point3d>();
      this.ptsD = new List<Point3d>();
      this.hingeangles = new List<double>();
      for (int i = 0; i < pmesh3D.Halfedges.Count; i++)
      {
        int pair = pmesh3D.Halfedges.GetPairHalfedge(i);
        if (pair < i) continue;
        if (pmesh3D.Halfedges.IsBoundary(i)) continue;


        // For a triangle, the next half-edge runs from the edge's far endpoint to the opposite
        // corner. Its end vertex is therefore the wing point of that face: C on this side, D on
        // the pair's side.
        int next0 = pmesh3D.Halfedges[i].NextHalfedge;
        int next1 = pmesh3D.Halfedges[pair].NextHalfedge;

        int start0 = pmesh3D.Halfedges[i].StartVertex;
        int start1 = pmesh3D.Halfedges[pair].StartVertex;
        int start2 = pmesh3D.Halfedges.EndVertex(next0);
        int start3 = pmesh3D.Halfedges.EndVertex(next1);

        this.ptsA.Add(pmesh3D.Vertices[start0].ToPoint3d());
        this.ptsB.Add(pmesh3D.Vertices[start1].ToPoint3d());
        this.ptsC.Add(pmesh3D.Vertices[start2].ToPoint3d());
        this.ptsD.Add(pmesh3D.Vertices[start3].ToPoint3d());
        hingeangles.Add(foldangles[i]);
      }
    }

    public Lotus_Analyze_Mesh()
    {
    }
  }
}
