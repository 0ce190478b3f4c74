/*
 * Shows a modal tree of the scene hierarchies of RCMR render graphs and returns, grouped by graph,
 * the checked nodes that carry a Revit category. SetRenderGraphs must run first: it decides
 * whether the classification column is shown, builds one root item per graph that has classified
 * layers, and records it in m_RootTreeItems, which GetSelectedTreeItems later walks recursively.
 * Resizing recomputes the column widths and pushes them into the root items, and wheel input over
 * the tree goes to the outer scroll viewer unless a combo box drop-down is open.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.Revit.UI;
using Autodesk.TeldeVan.Excalibur.Resources;
using Autodesk.TeldeVan.Excalibur.Rcmr;
using Localization = Autodesk.TeldeVan.Excalibur.Resources.Localization;

namespace Autodesk.TeldeVan.Excalibur
{
  public partial class AddToDocumentDialog : Window
  {
    /// <summary>
    /// The root of the scene hierarchy.
    /// </summary>
    internal class RootTreeItem : MyRenderGraphNodeTreeItem
    {
      internal RootTreeItem(RenderGraphNode renderGraphNode) : base(renderGraphNode, 0)
      {
      }
    }

    internal class MyRenderGraphNodeTreeItem : RcmrRenderGraphNodeTreeItem
    {
      internal MyRenderGraphNodeTreeItem(RenderGraphNode renderGraphNode, int depth) : base(renderGraphNode, depth)
      {
      }

      /// <summary>
      /// Tile nodes get no tree item, since null is returned for them. Every other node is wrapped
      /// in this same subclass, which the cast in GetSelectedTreeItems' foreach relies on when it
      /// walks the children.
      /// </summary>
      protected override RenderGraphNodeTreeItem createTreeItem(RenderGraphNode renderGraphNode, Int32 depth)
      {
        if (renderGraphNode is ITileRenderGraphNode)
        {
          return null;
        }
        else
        {
          MyRenderGraphNodeTreeItem treeItem = new MyRenderGraphNodeTreeItem(renderGraphNode as RcmrRenderGraphNode, depth);
          if (renderGraphNode is ITileRenderGraphNode)
          {
            treeItem.IsEnabled = false;
          }
          return treeItem;
        }
      }

      /// <summary>
      /// Collects depth-first. A node is added only when it has a non-empty RevitCategory and
      /// IsChecked is true; null (indeterminate) and false are skipped. Its children are visited
      /// whatever its own state, so a checked node under an unchecked parent is still found.
      /// </summary>
      internal void GetSelectedTreeItems(List<RcmrRenderGraphNodeTreeItem> selectedTreeItems)
      {
        if ((RevitCategory != null) && (RevitCategory.Length > 0))
        {
          if (IsChecked != null)
          {
            if (IsChecked.Value)
            {
              selectedTreeItems.Add(this);
            }
          }
        }
        foreach (MyRenderGraphNodeTreeItem child in Children)
        {
          child.GetSelectedTreeItems(selectedTreeItems);
        }
      }

      /// <summary>
      /// Hidden, unlike Collapsed, keeps the category cell's space in the row, so columns stay
      /// aligned for nodes without a category.
      /// </summary>
      public Visibility RevitCategoryVisibility
      {
        get
        {
          return (RevitCategory != null) && (RevitCategory.Length > 0) ? Visibility.Visible : Visibility.Hidden;
        }
      }
    }

    /// <summary>
    /// Filled by SetRenderGraphs and null until then; it holds only the graphs that got a root
    /// item.
    /// </summary>
    private Dictionary<IRenderGraph, MyRenderGraphNodeTreeItem> m_RootTreeItems;

    /// <summary>
    /// Set when any RCMR graph has a non-empty schema name; while false the classification column
    /// is removed.
    /// </summary>
    private bool m_HasSchema = false;
    /// <summary>
    /// Tracks whether a combo box drop-down is open, so the wheel handler leaves that scrolling
    /// alone.
    /// </summary>
    private bool m_DropDownOpened = false;

    public AddToDocumentDialog()
    {
      InitializeComponent();

      Themes.Instance.SetTheme(Resources, UIThemeManager.CurrentTheme);

      this.SizeChanged += AddToDocumentDialog_SizeChanged;
      this.treeViewGrid.PreviewMouseWheel += TreeViewGrid_PreviewMouseWheel;
    }

    /// <summary>
    /// PreviewMouseWheel tunnels, so marking it handled here keeps the tree from consuming the
    /// wheel. A new MouseWheelEvent raised on scrollViewer then scrolls the whole table. While a
    /// drop-down is open the event passes through untouched.
    /// </summary>
    private void TreeViewGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
      if (!m_DropDownOpened)
      {
        e.Handled = true;
        MouseWheelEventArgs wheelArgs = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
        {
          RoutedEvent = UIElement.MouseWheelEvent
        };
        scrollViewer.RaiseEvent(wheelArgs);
      }
    }

    private void ComboBox_DropDownClosed(object sender, EventArgs e)
    {
      m_DropDownOpened = false;    
    }

    private void ComboBox_DropDownOpened(object sender, EventArgs e)
    {
      m_DropDownOpened = true;
    }

    /// <summary>
    /// Each size is derived from the one above it and clamped at zero. Example: a 600-high window
    /// gives mainHeight 560 after the 20-pixel margins; a 30-high OK/Cancel panel leaves gridHeight
    /// 525, and a 25-high header leaves the scroll viewer 500.
    /// </summary>
    private void AddToDocumentDialog_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      double mainHeight = ActualHeight - 2 * (20);
      if (mainHeight < 0)
      {
        mainHeight = 0;
      }
      double mainWidth = ActualWidth - 2 * (20);
      if (mainWidth < 0)
      {
        mainWidth = 0;
      }
      mainGrid.Height = mainHeight;
      mainGrid.Width = mainWidth;
      double gridHeight;
      gridHeight = mainHeight - (okCancelStackPanel.ActualHeight + 5);
      if (gridHeight < 0)
      {
        gridHeight = 0;
      }
      double gridWidth;
      gridWidth = mainWidth - (5);
      tableGrid.Width = gridWidth;
      tableGrid.Height = gridHeight;
      double scrollViewerHeight = gridHeight - headerStackPanel.ActualHeight;
      if (scrollViewerHeight < 0)
      {
        scrollViewerHeight = 0;
      }
      double scrollViewerWidth = mainWidth;
      if (scrollViewerWidth < 0)
      {
        scrollViewerWidth = 0;
      }
      scrollViewer.Width = scrollViewerWidth;
      scrollViewer.Height = scrollViewerHeight;

      double labelHierarchyWidth = gridWidth - (labelObjectCount.ActualWidth + labelClassification.ActualWidth + labelCategory.ActualWidth);
      if (labelHierarchyWidth < 0)
      {
        labelHierarchyWidth = 0;
      }
      double labelCategoryWidth = labelCategory.ActualWidth - 5;
      // When the tree is taller than its viewport, the category cells shrink by another 15 pixels.
      if (treeViewScene.ActualHeight > scrollViewerHeight)
      {
        labelCategoryWidth -= 15;
        if (labelCategoryWidth < 0)
        {
          labelCategoryWidth = 0;
        }
      }
      labelHierarchy.Width = labelHierarchyWidth;
      if (treeViewScene.ItemsSource != null)
      {
        foreach (RcmrRenderGraphNodeTreeItem item in treeViewScene.ItemsSource)
        {
          // Only the roots are updated here, and hierarchy cells get 16 pixels less than the
          // header label.
          item.UpdateHierarchyLabelWidth(labelHierarchyWidth - 16);
          item.UpdateCategoryLabelWidth(labelCategoryWidth);
          item.UpdateObjectCountLabelWidth(labelObjectCount.ActualWidth);
          item.UpdateClassificationLabelWidth(labelClassification.ActualWidth);
        }
      }
    }

    /// <summary>
    /// Sets our RenderGraphs list, then fills our TreeView with all of the nodes in the RenderGraphs list.
    /// </summary>
    /// <param name="renderGraphs"></param>
    internal void SetRenderGraphs(List<IRenderGraph> renderGraphs, Boolean showEmptyLayers)
    {
      m_RootTreeItems = new Dictionary<IRenderGraph, MyRenderGraphNodeTreeItem>();
      List<TreeItem> roots = new List<TreeItem>();
      UITheme theme = UIThemeManager.CurrentTheme;
      foreach (IRenderGraph renderGraph in renderGraphs)
      {
        if (renderGraph is RcmrRenderGraph)
        {
          RcmrRenderGraph rcmrRenderGraph = (RcmrRenderGraph)renderGraph;
          if (rcmrRenderGraph.SchemaName != null && rcmrRenderGraph.SchemaName.Length > 0)
          {
            m_HasSchema = true;
            break;
          }
        }
      }
      // Without a schema the classification column is dropped and its set Width, not ActualWidth,
      // is taken off both Width and MinWidth. For example, an 800-wide window with a 150-wide
      // column becomes 650.
      if (!m_HasSchema)
      {
        double minWidth = this.MinWidth - labelClassification.Width;
        if (minWidth < 0)
        {
          minWidth = 0;
        }
        this.MinWidth = minWidth;
        double width = this.Width - labelClassification.Width;
        if (width < 0)
        {
          width = 0;
        }
        this.Width = width;
        labelClassification.Width = 0;
      }
      foreach (IRenderGraph renderGraph in renderGraphs)
      {
        RenderGraphNode sceneRoot = renderGraph.SceneRoot;
        if (sceneRoot != null)
        {
          RcmrRenderGraph rcmrRenderGraph = renderGraph as RcmrRenderGraph;
          // Only RCMR graphs with a scene root and classified layers appear. Other graphs get no
          // entry in m_RootTreeItems, so they are absent from the selection result.
          if (rcmrRenderGraph != null && rcmrRenderGraph.HasClassifiedLayers)
          {
            RootTreeItem treeItem = new RootTreeItem(sceneRoot);
            treeItem.BuildItemTree(showEmptyLayers);
            treeItem.SetTheme(theme);
            IIconProvider iconProvider = IconProviderManager.Instance.GetIconProvider(theme, IconSizeEnum.IconSize_16);
            treeItem.SetWarning(500, iconProvider.WarningIcon, Localization.AddToDocumentDialog_Tooltip_Warning_Element_Count);
            roots.Add(treeItem);
            m_RootTreeItems[renderGraph] = treeItem;
          }
        }
      }
      treeViewScene.ItemsSource = roots;
    }

    /// <summary>
    /// Returns an empty dictionary if SetRenderGraphs was never called. Otherwise every shown graph
    /// gets a list, which is empty when nothing under it is checked.
    /// </summary>
    internal Dictionary<IRenderGraph, List<RcmrRenderGraphNodeTreeItem>> GetSelectedTreeItems()
    {
      Dictionary<IRenderGraph, List<RcmrRenderGraphNodeTreeItem>> selectedItems = new Dictionary<IRenderGraph, List<RcmrRenderGraphNodeTreeItem>>();
      if (m_RootTreeItems == null)
      {
        return selectedItems;
      }
      foreach (KeyValuePair<IRenderGraph, MyRenderGraphNodeTreeItem> rootItemPair in m_RootTreeItems)
      {
        selectedItems[rootItemPair.Key] = new List<RcmrRenderGraphNodeTreeItem>();
        rootItemPair.Value.GetSelectedTreeItems(selectedItems[rootItemPair.Key]);
      }
      return selectedItems;
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = true;
      Close();
    }
  }
}
