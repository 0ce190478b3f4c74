/*
 * Pairs a Guid with a list of Revit geometry objects. RenderGraphNode.GetRevitSurfaces returns
 * lists of these, and its base version returns null. The list passed in is stored as given and
 * exposed directly.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.DirectContext3D;

namespace Autodesk.TeldeVan.Excalibur
{
  internal class RevitSurface
  {
    private IList<GeometryObject> m_Geometries;
    private Guid m_Guid;

    public RevitSurface(Guid guid, IList<GeometryObject> geometries)
    {
      m_Guid = guid;
      m_Geometries = geometries;
    }

    public IList<GeometryObject> Geometries
    {
      get
      {
        return m_Geometries;
      }
    }

    public Guid Guid
    {
      get
      {
        return m_Guid;
      }
    }
  }
}
