/*
 * Wraps the Revit element id of a material; RenderGraphNode.GetRevitSurfaces takes one along with
 * a transform.
 */
using Autodesk.Revit.DB;

namespace Autodesk.TeldeVan.Excalibur
{
  internal class RevitMaterial
  {
    private ElementId m_MaterialId;

    public RevitMaterial(ElementId materialId)
    {
      m_MaterialId = materialId;
    }

    public ElementId MaterialId
    {
      get
      {
        return m_MaterialId;
      }
    }
  }
}
