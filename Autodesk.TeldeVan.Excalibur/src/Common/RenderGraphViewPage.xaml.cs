using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.TeldeVan.Excalibur.Rcmr;

namespace Autodesk.TeldeVan.Excalibur.Common
{
  /// <summary>
  /// The dockable pane: the node tree of each render graph of the document, with a visibility
  /// check box per node.
  /// </summary>
  public partial class RenderGraphViewPage : Page, IDockablePaneProvider
  {
    /// <summary>
    /// Shows every node, tiles included; its check box is the node's visibility.
    /// </summary>
    internal class VisibilityTreeItem : RcmrRenderGraphNodeTreeItem
    {
      internal VisibilityTreeItem(RenderGraphNode renderGraphNode, int depth) : base(renderGraphNode, depth)
      {
        m_IsChecked = renderGraphNode.IsVisible;
      }

      protected override RenderGraphNodeTreeItem createTreeItem(RenderGraphNode renderGraphNode, Int32 depth)
      {
        return new VisibilityTreeItem(renderGraphNode, depth);
      }

      /// <summary>
      /// Setting the node's visibility raises the graph's scene-visibility event, which persists it.
      /// </summary>
      protected override void OnIsCheckedChanged()
      {
        Node.IsVisible = IsChecked;
      }

      /// <summary>
      /// Reads the check states of this subtree back from the nodes.
      /// </summary>
      internal void Refresh()
      {
        m_IsChecked = Node.IsVisible;
        OnPropertyChanged("IsChecked");
        foreach (VisibilityTreeItem child in Children)
        {
          child.Refresh();
        }
      }
    }

    private UITheme m_Theme;
    private Document m_Document;
    private List<IRenderGraph> m_RenderGraphs = new List<IRenderGraph>();
    private List<VisibilityTreeItem> m_RootTreeItems = new List<VisibilityTreeItem>();

    public RenderGraphViewPage(UITheme theme)
    {
      InitializeComponent();

      SetTheme(theme);
    }

    public void SetupDockablePane(DockablePaneProviderData data)
    {
      data.FrameworkElement = this;
      // The application shows the pane once a document has linked models.
      data.VisibleByDefault = false;
    }

    public void SetTheme(UITheme theme)
    {
      m_Theme = theme;
      Themes.Instance.SetTheme(Resources, theme);
      foreach (VisibilityTreeItem treeItem in m_RootTreeItems)
      {
        treeItem.SetTheme(theme);
      }
    }

    public void SetDocument(Document document)
    {
      m_Document = document;
    }

    /// <summary>
    /// Rebuilds the tree from the scene roots of the graphs.
    /// </summary>
    internal void SetRenderGraphs(List<IRenderGraph> renderGraphs, bool showEmptyLayers)
    {
      m_RenderGraphs = renderGraphs;
      m_RootTreeItems = new List<VisibilityTreeItem>();
      foreach (IRenderGraph renderGraph in renderGraphs)
      {
        if (renderGraph.SceneRoot != null)
        {
          VisibilityTreeItem treeItem = new VisibilityTreeItem(renderGraph.SceneRoot, 0);
          treeItem.BuildItemTree(showEmptyLayers);
          treeItem.SetTheme(m_Theme);
          m_RootTreeItems.Add(treeItem);
        }
      }
      treeViewScene.ItemsSource = m_RootTreeItems;
    }

    /// <summary>
    /// Shows or hides every node of every graph, listed in the tree or not.
    /// </summary>
    internal void UpdateAllVisibilities(bool isVisible)
    {
      foreach (IRenderGraph renderGraph in m_RenderGraphs)
      {
        if (renderGraph.SceneRoot != null)
        {
          setVisibility(renderGraph.SceneRoot, isVisible);
        }
      }
      foreach (VisibilityTreeItem treeItem in m_RootTreeItems)
      {
        treeItem.Refresh();
      }
    }

    private static void setVisibility(RenderGraphNode node, bool isVisible)
    {
      node.IsVisible = isVisible;
      foreach (RenderGraphNode child in node.Children)
      {
        setVisibility(child, isVisible);
      }
    }
  }
}
