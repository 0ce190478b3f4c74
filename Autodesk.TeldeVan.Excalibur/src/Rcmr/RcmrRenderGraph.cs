using System;
using Autodesk.Revit.DB;

namespace Autodesk.TeldeVan.Excalibur.Rcmr
{
  /// <summary>
  /// One linked model file. The constructor reads the tree, the scene bounds and the index table;
  /// each node reads its own geometry when first drawn.
  /// </summary>
  internal class RcmrRenderGraph : RenderGraph
  {
    private RevitPluginSerialisation m_Serialisation;
    private XYZ m_LowerBounds;
    private XYZ m_UpperBounds;

    /// <summary>
    /// A file that cannot be opened throws its IOException; a file that opens but does not read
    /// leaves the reason in SerialisationError.
    /// </summary>
    internal RcmrRenderGraph(string filePath) : base(filePath)
    {
      m_Serialisation = new RevitPluginSerialisation(this);
    }

    internal RevitPluginSerialisation.SerialisationErrorEnum SerialisationError
    {
      get
      {
        return m_Serialisation.SerialisationError;
      }
    }

    internal string FileVersion { get; set; }

    /// <summary>
    /// The newest file version this reader accepts.
    /// </summary>
    internal string SoftwareVersion { get; set; }

    internal string ApplicationVersion { get; set; }

    /// <summary>
    /// The model Guid as text; the empty Guid for files without a model record.
    /// </summary>
    internal string Id { get; set; }

    internal string Name { get; set; }

    /// <summary>
    /// "Revit", "IFC2x3", "IFC4" or another value; it decides the kind of the model nodes.
    /// </summary>
    internal string SchemaName { get; set; }

    /// <summary>
    /// Lower corner of the scene, relative to the scene offset.
    /// </summary>
    internal XYZ LowerBounds
    {
      set
      {
        m_LowerBounds = value;
      }
    }

    internal XYZ UpperBounds
    {
      set
      {
        m_UpperBounds = value;
      }
    }

    /// <summary>
    /// True when the model hierarchy holds a building-element layer of the IFC or Revit kind,
    /// i.e. one whose element names can be mapped to host categories.
    /// </summary>
    internal bool HasClassifiedLayers
    {
      get
      {
        return hasClassifiedLayers(SceneRoot);
      }
    }

    private static bool hasClassifiedLayers(RenderGraphNode node)
    {
      if (node == null)
        return false;

      if (node is RcmrBuildingElementNode_IFC || node is RcmrBuildingElementNode_Revit)
        return true;

      foreach (RenderGraphNode child in node.Children)
      {
        if (hasClassifiedLayers(child))
          return true;
      }
      return false;
    }

    protected override Outline CalculateAccumulatedOutLine()
    {
      return new Outline(m_LowerBounds, m_UpperBounds);
    }
  }
}
