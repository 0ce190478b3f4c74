/*
 * Base for a scene loaded from a file. It holds the root node, a scene offset, two metadata tables
 * and a bounding outline that the subclass computes on first use. Rendering is delegated to the
 * root node, and node visibility changes can be re-raised as SceneVisibilityChanged with the graph
 * attached.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;


namespace Autodesk.TeldeVan.Excalibur
{
  abstract internal class RenderGraph : IRenderGraph
  {
    public event SceneVisibilityChangedEventHandler SceneVisibilityChanged;

    private MetaDataTable m_AttributeExtents = new MetaDataTable();
    private PointfuseMetaData m_MetaData = new PointfuseMetaData();

    protected RenderGraph(string filePath)
    {
      m_FilePath = filePath;
      m_SceneOffset = new XYZ();
      m_Root = null;
    }

    /// <summary>
    /// Called from the Outline getter until it returns a non-null outline, which is then cached.
    /// </summary>
    abstract protected Outline CalculateAccumulatedOutLine();

    internal MetaDataTable AttributeExtents
    {
      get
      {
        return m_AttributeExtents;
      }
    }

    internal PointfuseMetaData MetaData
    {
      get
      {
        return m_MetaData;
      }
    }

    public string FilePath
    {
      get
      {
        return m_FilePath;
      }
    }

    public XYZ SceneOffset
    {
      get
      {
        return m_SceneOffset;
      }
      set
      {
        m_SceneOffset = value;
      }
    }

    public Outline Outline
    {
      get
      {
        if (m_OutLine == null)
          m_OutLine = CalculateAccumulatedOutLine();

        return m_OutLine;
      }
    }

    public RenderGraphNode SceneRoot
    {
      get
      {
        return m_Root;
      }
      set
      {
        m_Root = value;
      }
    }

    public virtual void RenderScene(View view, DisplayStyle displayStyle)
    {
      // SceneRoot must be set first; the constructor leaves it null.
      m_Root.RenderScene(view, displayStyle);
    }

    public void NotifyNodeVisibilityChanged(object sender, NodeVisibilityChangedEventArgs args)
    {
      if (SceneVisibilityChanged != null)
      {
        // The original sender is kept; only the args are rewrapped with this graph and the node
        // that changed.
        SceneVisibilityChanged(sender, new SceneVisibilityChangedEventArgs(this, args.Node));
      }
    }

    private string m_FilePath;
    private XYZ m_SceneOffset;
    private RenderGraphNode m_Root;
    private Outline m_OutLine;

    #region Implementation of IDisposable
    public virtual void Dispose()
    {
      // Only the cached outline is disposed; the root and its nodes are not touched here.
      if (m_OutLine != null)
        m_OutLine.Dispose();
    }
    #endregion
  }
}
