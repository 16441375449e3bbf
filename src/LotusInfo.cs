/*
 * Supplies the constant metadata Grasshopper reads to identify this plug-in assembly: its name,
 * identifier, description, author details and no icon.
 */
using System;

using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Lotus
{
  public class LotusInfo : GH_AssemblyInfo
  {
    public override string Name
    {
      get
      {
        return "Lotus";
      }
    }
    public override System.Drawing.Bitmap Icon
    {
      get
      {
        return null;
      }
    }
    public override string Description
    {
      get
      {
        return "";
      }
    }
    public override Guid Id
    {
      get
      {
        // The identifier is parsed from a fixed string, so every load reports the same identifier
        // for this assembly.
        return new Guid("c740fca3-44cf-4a70-a4e1-7737b447a1e5");
      }
    }

    public override string AuthorName
    {
      get
      {
        return "Jane Doe";
      }
    }
    public override string AuthorContact
    {
      get
      {
        return "jane.doe@mail.example";
      }
    }
  }
}
