using System;
using System.Windows.Media.Imaging;
using Autodesk.Revit.UI;

namespace Autodesk.TeldeVan.Excalibur.Rcmr
{
  /// <summary>
  /// A tree item with the node's icon and, for a classified layer, the host category it maps to.
  /// The label widths are the column widths of a table-like tree.
  /// </summary>
  internal abstract class RcmrRenderGraphNodeTreeItem : RenderGraphNodeTreeItem
  {
    /// <summary>
    /// Horizontal offset of each tree level.
    /// </summary>
    private const double LEVEL_INDENT = 19;

    private string m_RevitCategory;
    private BitmapImage m_WarningIcon;
    private string m_WarningToolTip;
    private double m_HierarchyLabelWidth;
    private double m_CategoryLabelWidth;
    private double m_ObjectCountLabelWidth;
    private double m_ClassificationLabelWidth;

    protected RcmrRenderGraphNodeTreeItem(RenderGraphNode renderGraphNode, int depth) : base(renderGraphNode, depth)
    {
      m_RevitCategory = getRevitCategory(renderGraphNode);
    }

    /// <summary>
    /// Null for every node but a classified (non-tile) layer.
    /// </summary>
    public string RevitCategory
    {
      get
      {
        return m_RevitCategory;
      }
      set
      {
        m_RevitCategory = value;
        OnPropertyChanged("RevitCategory");
      }
    }

    public BitmapImage WarningIcon
    {
      get
      {
        return m_WarningIcon;
      }
    }

    public string WarningToolTip
    {
      get
      {
        return m_WarningToolTip;
      }
    }

    public double HierarchyLabelWidth { get { return m_HierarchyLabelWidth; } }

    public double CategoryLabelWidth { get { return m_CategoryLabelWidth; } }

    public double ObjectCountLabelWidth { get { return m_ObjectCountLabelWidth; } }

    public double ClassificationLabelWidth { get { return m_ClassificationLabelWidth; } }

    /// <summary>
    /// Sets the icons of this subtree for the theme; only model file nodes have one.
    /// </summary>
    internal void SetTheme(UITheme theme)
    {
      RcmrRenderGraphNode rcmrNode = Node as RcmrRenderGraphNode;
      Icon = rcmrNode != null ? RcmrRenderGraphNodeIconFactory.Instance.GetIconForRenderGraphNode(rcmrNode, theme) : null;
      foreach (RcmrRenderGraphNodeTreeItem child in Children)
      {
        child.SetTheme(theme);
      }
    }

    /// <summary>
    /// Marks every item of this subtree whose node holds more than threshold objects.
    /// </summary>
    internal void SetWarning(int threshold, BitmapImage icon, string toolTip)
    {
      ulong? objectCount = Node.ObjectCount;
      if (objectCount != null && objectCount.Value > (ulong)threshold)
      {
        m_WarningIcon = icon;
        m_WarningToolTip = toolTip;
        OnPropertyChanged("WarningIcon");
        OnPropertyChanged("WarningToolTip");
      }
      foreach (RcmrRenderGraphNodeTreeItem child in Children)
      {
        child.SetWarning(threshold, icon, toolTip);
      }
    }

    /// <summary>
    /// Each level down is narrower by one indent, so the columns right of it stay aligned.
    /// </summary>
    internal void UpdateHierarchyLabelWidth(double width)
    {
      m_HierarchyLabelWidth = Math.Max(0, width);
      OnPropertyChanged("HierarchyLabelWidth");
      foreach (RcmrRenderGraphNodeTreeItem child in Children)
      {
        child.UpdateHierarchyLabelWidth(width - LEVEL_INDENT);
      }
    }

    internal void UpdateCategoryLabelWidth(double width)
    {
      m_CategoryLabelWidth = width;
      OnPropertyChanged("CategoryLabelWidth");
      foreach (RcmrRenderGraphNodeTreeItem child in Children)
      {
        child.UpdateCategoryLabelWidth(width);
      }
    }

    internal void UpdateObjectCountLabelWidth(double width)
    {
      m_ObjectCountLabelWidth = width;
      OnPropertyChanged("ObjectCountLabelWidth");
      foreach (RcmrRenderGraphNodeTreeItem child in Children)
      {
        child.UpdateObjectCountLabelWidth(width);
      }
    }

    internal void UpdateClassificationLabelWidth(double width)
    {
      m_ClassificationLabelWidth = width;
      OnPropertyChanged("ClassificationLabelWidth");
      foreach (RcmrRenderGraphNodeTreeItem child in Children)
      {
        child.UpdateClassificationLabelWidth(width);
      }
    }

    /// <summary>
    /// An IFC layer maps its element, type and instance through the category mappings (the
    /// element without its "Ifc" prefix, as the mapping table holds it); a Revit layer names its
    /// built-in category; a layer of no known schema gets Generic Models.
    /// </summary>
    private static string getRevitCategory(RenderGraphNode node)
    {
      if (!(node is RcmrBuildingElementNode) || node is ITileRenderGraphNode)
      {
        return null;
      }
      RcmrBuildingElementNode_IFC ifcNode = node as RcmrBuildingElementNode_IFC;
      if (ifcNode != null)
      {
        string element = ifcNode.Element.Name ?? string.Empty;
        if (element.StartsWith("ifc", StringComparison.OrdinalIgnoreCase))
        {
          element = element.Substring(3);
        }
        return CategoryManager.Instance.GetMapping(element, ifcNode.Type.Name, ifcNode.TypeInstance.Name);
      }
      RcmrBuildingElementNode_Revit revitNode = node as RcmrBuildingElementNode_Revit;
      if (revitNode != null)
      {
        return BuiltInCategoryMapper.Instance.GetCategoryName(revitNode.RevitBuiltInName ?? string.Empty);
      }
      return BuiltInCategoryMapper.GENERIC_MODELS;
    }
  }
}
