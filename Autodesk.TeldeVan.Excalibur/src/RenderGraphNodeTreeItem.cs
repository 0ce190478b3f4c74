using System;
using System.Collections.Generic;

namespace Autodesk.TeldeVan.Excalibur
{
  /// <summary>
  /// A tree item for one render graph node. Subclasses decide, in createTreeItem, which item a
  /// child node gets, or none.
  /// </summary>
  internal abstract class RenderGraphNodeTreeItem : TreeItem
  {
    private RenderGraphNode m_Node;
    private int m_Depth;

    protected RenderGraphNodeTreeItem(RenderGraphNode renderGraphNode, int depth)
    {
      m_Node = renderGraphNode;
      m_Depth = depth;
    }

    internal RenderGraphNode Node
    {
      get
      {
        return m_Node;
      }
    }

    public override string Name
    {
      get
      {
        return m_Node.Name;
      }
    }

    /// <summary>
    /// Returns null to leave the node, and its subtree, out of the tree.
    /// </summary>
    protected abstract RenderGraphNodeTreeItem createTreeItem(RenderGraphNode renderGraphNode, Int32 depth);

    /// <summary>
    /// Builds the items below this one, sorted by node name. Leaf nodes without vertices (empty
    /// layers) are left out unless showEmptyLayers is set.
    /// </summary>
    internal void BuildItemTree(bool showEmptyLayers)
    {
      Children.Clear();
      List<RenderGraphNode> childNodes = new List<RenderGraphNode>(m_Node.Children);
      childNodes.Sort();
      foreach (RenderGraphNode childNode in childNodes)
      {
        if (!showEmptyLayers && childNode.Children.Count == 0 && childNode.VertexCount == 0)
        {
          continue;
        }
        RenderGraphNodeTreeItem treeItem = createTreeItem(childNode, m_Depth + 1);
        if (treeItem != null)
        {
          AddChild(treeItem);
          treeItem.BuildItemTree(showEmptyLayers);
        }
      }
    }
  }
}
