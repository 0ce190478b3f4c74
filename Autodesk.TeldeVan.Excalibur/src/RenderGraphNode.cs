/*
 * Node of the render tree. It holds child nodes, vertex ranges into a list of vertex buffer
 * blocks, colours, metadata and a tri-state visibility. RenderScene walks the tree depth-first,
 * skips hidden subtrees, and draws children before the node's own ranges, building one cached
 * EffectInstance per display style and vertex format. Setting IsVisible raises the node's own
 * event and then, if the node has a parent, the root node's event, so listeners on the root hear
 * about changes anywhere below it.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.DirectContext3D;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;

namespace Autodesk.TeldeVan.Excalibur
{
  abstract internal class RenderGraphNode : IComparable<RenderGraphNode>
  {
    /// <summary>
    /// Shared mid grey, used when SurfaceColor is null.
    /// </summary>
    private static Color s_DefaultColor = new Color(199, 199, 199);

    public event NodeVisibilityChangedEventHandler NodeVisibilityChanged;

    private string m_Name = string.Empty;
    protected Guid m_Id;
    private List<RenderGraphNode> m_Children = new List<RenderGraphNode>();
    private List<RenderGraphGeometry> m_Geometry = new List<RenderGraphGeometry>();
    /// <summary>
    /// Null means neither shown nor hidden; RenderScene draws such nodes and the memory checker
    /// leaves them out of its budget.
    /// </summary>
    private bool? m_IsVisible = true;
    private List<IVertexBufferBlock> m_VertexBufferBlocks;
    private RenderGraphNode m_Parent;
    private Color m_SurfaceColor;
    private Color m_LineColor;
    private float m_LineThickness = 1.0f;
    /// <summary>
    /// Keyed by display style, then vertex format. Entries are built on first use and reused, so a
    /// later SurfaceColor change does not reach effects already built.
    /// </summary>
    private Dictionary<DisplayStyle, Dictionary<VertexFormatBits, EffectInstance>> m_Effects; // cache
    private MetaDataTable m_MetaDataTable;

    protected RenderGraphNode(RenderGraphNode parent, Guid id)
    {
      m_Parent = parent;
      m_Id = id;
      m_MetaDataTable = new MetaDataTable();
      m_Effects = new Dictionary<DisplayStyle, Dictionary<VertexFormatBits, EffectInstance>>();
    }

    internal Guid Id
    {
      get
      {
        return m_Id;
      }
    }

    internal string Name
    {
      get
      {
        return m_Name;
      }
      set
      {
        // Null is stored as empty, so CompareTo and ToString never see a null name.
        m_Name = value == null ? string.Empty : value;
      }
    }

    internal RenderGraphNode Parent
    {
      get
      {
        return m_Parent;
      }
    }

    internal Color DefaultColor
    {
      get
      {
        return s_DefaultColor;
      }
    }

    internal Color SurfaceColor
    {
      get
      {
        return m_SurfaceColor;
      }
      set
      {
        m_SurfaceColor = value;
      }
    }

    internal Color LineColor
    {
      get
      {
        return m_LineColor;
      }
      set
      {
        m_LineColor = value;
      }
    }

    internal float LineThickness
    {
      get
      {
        return m_LineThickness;
      }
      set
      {
        m_LineThickness = value;
      }
    }

    internal List<RenderGraphNode> Children
    {
      get
      {
        return m_Children;
      }
    }

    /// <summary>
    /// Sums the Count of every geometry range; for example, ranges of 300 and 600 give 900.
    /// </summary>
    internal virtual ulong VertexCount
    {
      get
      {
        ulong count = 0;
        if (m_Geometry != null)
        {
          foreach (var range in m_Geometry)
          {
            count += (ulong)range.Count;
          }
        }
        return count;
      }
    }

    internal virtual ulong? ObjectCount
    {
      get
      {
        return null;
      }
    }

    internal List<RenderGraphGeometry> Geometry
    {
      get
      {
        return m_Geometry;
      }
    }

    internal bool? IsVisible
    {
      get
      {
        return m_IsVisible;
      }
      set
      {
        // Setting the current value again raises nothing.
        if (m_IsVisible == value)
          return;

        m_IsVisible = value;

        var args = new NodeVisibilityChangedEventArgs(this);
        OnNodeVisibilityChanged(args);
        // The walk goes straight to the root. The base PropagateNodeVisibilityChange on
        // intermediate ancestors raises nothing, and the root raises with args that still name
        // this node.
        if (m_Parent != null)
          m_Parent.PropagateNodeVisibilityChange(args);
      }
    }

    internal MetaDataTable MetaData
    {
      get
      {
        return m_MetaDataTable;
      }
    }

    internal List<IVertexBufferBlock> VertexBufferBlocks
    {
      get
      {
        return m_VertexBufferBlocks;
      }
      set
      {
        m_VertexBufferBlocks = value;
      }
    }

    private EffectInstance GetEffect(View view, DisplayStyle displayStyle, VertexFormatBits vertexFormatBits)
    {
      Dictionary<VertexFormatBits, EffectInstance> cachedEffects = null;
      // A null cached entry is treated as missing and replaced.
      if (!m_Effects.TryGetValue(displayStyle, out cachedEffects) || cachedEffects == null)
      {
        cachedEffects = new Dictionary<VertexFormatBits, EffectInstance>();
        m_Effects[displayStyle] = cachedEffects;
      }

      EffectInstance effect = null;
      if (!cachedEffects.TryGetValue(vertexFormatBits, out effect) || effect == null)
      {
        effect = buildEffect(view, displayStyle, vertexFormatBits);
        cachedEffects[vertexFormatBits] = effect;
      }

      return effect;
    }

    private EffectInstance buildEffect(View view, DisplayStyle displayStyle, VertexFormatBits vertexFormatBits)
    {
      var effect = new EffectInstance(vertexFormatBits);

      {
        // Color is a reference type here, so a null SurfaceColor falls back to the grey default.
        var color = SurfaceColor == null ? DefaultColor : SurfaceColor;
        effect.SetColor(color);
        effect.SetAmbientColor(color);
        effect.SetDiffuseColor(color);

        if (!(displayStyle == DisplayStyle.Shading || displayStyle == DisplayStyle.ShadingWithEdges))
        {
          effect.SetEmissiveColor(color);
        }
      }
      return effect;
    }

    public virtual void RenderScene(View view, DisplayStyle displayStyle)
    {
      var isVisible = IsVisible;
      // A hidden node stops here, so none of its descendants draw even if they are visible.
      if (isVisible != null && !isVisible.Value)
        return;

      foreach (RenderGraphNode child in Children)
      {
        child.RenderScene(view, displayStyle);
      }

      // Nodes without blocks still render their children but draw nothing themselves.
      if (m_VertexBufferBlocks == null)
        return;

      foreach (RenderGraphGeometry range in Geometry)
      {
        long numVertices = range.Count;
        long offset = range.Offset;

        // Offsets count vertices across consecutive blocks of SPLIT_SIZE (65535). For offset 65000
        // and 1200 vertices, start is 0 and end is 66199 / 65535 = 1, so two draw calls follow.
        long start = offset / VertexBufferBlock.SPLIT_SIZE;
        long end = (offset + numVertices - 1) / VertexBufferBlock.SPLIT_SIZE;

        long handledVertices = 0;
        for (long n = start; n <= end; ++n)
        {
          long startInBuffer = 0;
          long numVerticesInDrawCall = 0;
          if (n == start)
            startInBuffer = offset - (n * VertexBufferBlock.SPLIT_SIZE);
          else
            startInBuffer = 0;

          // In the example, block 0 draws from 65000 for 65535 - 65000 = 535 vertices, and block 1
          // draws the remaining 665 from 0.
          if (n == end)
            numVerticesInDrawCall = numVertices - handledVertices;
          else
            numVerticesInDrawCall = VertexBufferBlock.SPLIT_SIZE - startInBuffer;

          handledVertices += numVerticesInDrawCall;

          // The block list must cover every block index a range reaches.
          IVertexBufferBlock block = m_VertexBufferBlocks[(int)n];
          EffectInstance effect = GetEffect(view, displayStyle, block.VertexFormatBits);

          // The start is an index position, which equals the vertex position because the index
          // buffers number vertices sequentially. The vertex count divided by 3 gives the triangle
          // count, so 535 vertices give 178.
          block.FlushBuffers(effect, (int)startInBuffer, (int)(numVerticesInDrawCall / 3));
        }
      }
    }

    internal virtual IList<RevitSurface> GetRevitSurfaces(RevitMaterial material, Transform transform)
    {
      return null;
    }

    protected void OnNodeVisibilityChanged(NodeVisibilityChangedEventArgs args)
    {
      if (NodeVisibilityChanged != null)
        NodeVisibilityChanged(this, args);
    }

    protected virtual void PropagateNodeVisibilityChange(NodeVisibilityChangedEventArgs args)
    {
      // Only the root raises the propagated event; subclasses may override this to react on the
      // way up.
      if (m_Parent == null)
      {
        OnNodeVisibilityChanged(args);
        return;
      }

      m_Parent.PropagateNodeVisibilityChange(args);
    }

    public override string ToString()
    {
      return Resources.Localization.RenderGraphNode_Name + ":\t\t" + Name;
    }

    #region Implementation of IComparable<RenderGraphNode>

    public int CompareTo(RenderGraphNode other)
    {
      // Orders by name using the culture-sensitive string comparison.
      return Name.CompareTo(other.Name);
    }
    #endregion
  }
}
