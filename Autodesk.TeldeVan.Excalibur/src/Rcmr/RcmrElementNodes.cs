using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.TeldeVan.Excalibur.Rcmr
{
  /// <summary>
  /// Marks the nodes of the tile (unclassified) hierarchy.
  /// </summary>
  internal interface ITileRenderGraphNode
  {
  }

  /// <summary>
  /// A node of a model file. Its counts, geometry and host surfaces are read through the
  /// serialiser's index table, and its geometry only when the node is first drawn.
  /// </summary>
  internal abstract class RcmrRenderGraphNode : RenderGraphNode
  {
    private RevitPluginSerialisation m_RevitPluginSerialisation;
    private RcmrRenderGraphNodeTypeEnum m_NodeType;
    private bool m_GeometryRead;

    /// <summary>
    /// id is the node's Guid as text; a malformed id throws FormatException.
    /// </summary>
    protected RcmrRenderGraphNode(RenderGraphNode parent, String id, String fileVersion, RevitPluginSerialisation revitPluginSerialisation, RcmrRenderGraphNodeTypeEnum type)
      : base(parent, Guid.Parse(id))
    {
      m_RevitPluginSerialisation = revitPluginSerialisation;
      m_NodeType = type;
    }

    internal RcmrRenderGraphNodeTypeEnum NodeType
    {
      get
      {
        return m_NodeType;
      }
    }

    /// <summary>
    /// The index-table count, known before the geometry is read.
    /// </summary>
    internal override ulong VertexCount
    {
      get
      {
        return m_RevitPluginSerialisation.getVertexCount(this);
      }
    }

    internal override ulong? ObjectCount
    {
      get
      {
        return m_RevitPluginSerialisation.getObjectCount(this);
      }
    }

    internal override IList<RevitSurface> GetRevitSurfaces(RevitMaterial material, Transform transform)
    {
      return m_RevitPluginSerialisation.getRevitSurfaces(this, material, transform);
    }

    /// <summary>
    /// The first draw of a shown node with vertices reads its geometry, once: a failed read is
    /// not retried, and the node then draws only its children.
    /// </summary>
    public override void RenderScene(View view, DisplayStyle displayStyle)
    {
      var isVisible = IsVisible;
      if (!m_GeometryRead && (isVisible == null || isVisible.Value) && VertexCount > 0)
      {
        m_GeometryRead = true;
        m_RevitPluginSerialisation.loadGeometry(this);
      }

      base.RenderScene(view, displayStyle);
    }
  }

  /// <summary>
  /// Name of one IFC item of a node (spatial element, composition, element, type or instance).
  /// </summary>
  internal class RcmrIfcValue
  {
    internal string Name { get; set; }
  }

  #region Hierarchy (group) nodes

  internal abstract class RcmrHierarchyElementNode : RcmrRenderGraphNode
  {
    protected RcmrHierarchyElementNode(RenderGraphNode parent, String id, String fileVersion, RevitPluginSerialisation revitPluginSerialisation, RcmrRenderGraphNodeTypeEnum type)
      : base(parent, id, fileVersion, revitPluginSerialisation, type)
    {
    }
  }

  internal class RcmrHierarchyElementNode_IFC : RcmrHierarchyElementNode
  {
    private RcmrIfcValue m_SpatialElement = new RcmrIfcValue();
    private RcmrIfcValue m_Composition = new RcmrIfcValue();

    internal RcmrHierarchyElementNode_IFC(RenderGraphNode parent, String id, String fileVersion, RevitPluginSerialisation revitPluginSerialisation, RcmrRenderGraphNodeTypeEnum type)
      : base(parent, id, fileVersion, revitPluginSerialisation, type)
    {
    }

    internal RcmrIfcValue SpatialElement
    {
      get
      {
        return m_SpatialElement;
      }
    }

    internal RcmrIfcValue Composition
    {
      get
      {
        return m_Composition;
      }
    }
  }

  internal class RcmrHierarchyElementNode_Revit : RcmrHierarchyElementNode
  {
    internal RcmrHierarchyElementNode_Revit(RenderGraphNode parent, String id, String fileVersion, RevitPluginSerialisation revitPluginSerialisation, RcmrRenderGraphNodeTypeEnum type)
      : base(parent, id, fileVersion, revitPluginSerialisation, type)
    {
    }
  }

  internal class RcmrHierarchyElementNode_None : RcmrHierarchyElementNode
  {
    internal RcmrHierarchyElementNode_None(RenderGraphNode parent, String id, String fileVersion, RevitPluginSerialisation revitPluginSerialisation, RcmrRenderGraphNodeTypeEnum type)
      : base(parent, id, fileVersion, revitPluginSerialisation, type)
    {
    }
  }
  #endregion

  #region Building element (layer) nodes

  internal abstract class RcmrBuildingElementNode : RcmrRenderGraphNode
  {
    protected RcmrBuildingElementNode(RenderGraphNode parent, String id, String fileVersion, RevitPluginSerialisation revitPluginSerialisation, RcmrRenderGraphNodeTypeEnum type)
      : base(parent, id, fileVersion, revitPluginSerialisation, type)
    {
    }
  }

  /// <summary>
  /// A classified layer of an IFC model; its type is always ModelLayer.
  /// </summary>
  internal class RcmrBuildingElementNode_IFC : RcmrBuildingElementNode
  {
    private RcmrIfcValue m_Element = new RcmrIfcValue();
    private RcmrIfcValue m_Type = new RcmrIfcValue();
    private RcmrIfcValue m_TypeInstance = new RcmrIfcValue();

    internal RcmrBuildingElementNode_IFC(RenderGraphNode parent, String id, String fileVersion, RevitPluginSerialisation revitPluginSerialisation)
      : base(parent, id, fileVersion, revitPluginSerialisation, RcmrRenderGraphNodeTypeEnum.ModelLayer)
    {
    }

    internal RcmrIfcValue Element
    {
      get
      {
        return m_Element;
      }
    }

    internal RcmrIfcValue Type
    {
      get
      {
        return m_Type;
      }
    }

    internal RcmrIfcValue TypeInstance
    {
      get
      {
        return m_TypeInstance;
      }
    }
  }

  /// <summary>
  /// A classified layer of a Revit model; its type is always ModelLayer.
  /// </summary>
  internal class RcmrBuildingElementNode_Revit : RcmrBuildingElementNode
  {
    internal RcmrBuildingElementNode_Revit(RenderGraphNode parent, String id, String fileVersion, RevitPluginSerialisation revitPluginSerialisation)
      : base(parent, id, fileVersion, revitPluginSerialisation, RcmrRenderGraphNodeTypeEnum.ModelLayer)
    {
    }

    /// <summary>
    /// The host's built-in category name the layer was exported from.
    /// </summary>
    internal string RevitBuiltInName { get; set; }
  }

  /// <summary>
  /// A layer of a model with no known schema; its type is always ModelLayer.
  /// </summary>
  internal class RcmrBuildingElementNode_None : RcmrBuildingElementNode
  {
    internal RcmrBuildingElementNode_None(RenderGraphNode parent, String id, String fileVersion, RevitPluginSerialisation revitPluginSerialisation)
      : base(parent, id, fileVersion, revitPluginSerialisation, RcmrRenderGraphNodeTypeEnum.ModelLayer)
    {
    }
  }
  #endregion
}
