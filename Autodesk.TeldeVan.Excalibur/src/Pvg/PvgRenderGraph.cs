using System;
using System.Collections.Generic;

namespace Autodesk.TeldeVan.Excalibur.Pvg
{
  /// <summary>
  /// A scene read by RenderGraphSerialisation.loadScene. No file type loads one yet, so it stays
  /// abstract and holds only what the reader fills.
  /// </summary>
  internal abstract class PvgRenderGraph : RenderGraph
  {
    private List<IVertexBufferBlock> m_VertexBufferBlocks = new List<IVertexBufferBlock>();

    protected PvgRenderGraph(string filePath) : base(filePath)
    {
    }

    /// <summary>
    /// Shared by every node of the graph.
    /// </summary>
    internal List<IVertexBufferBlock> VertexBufferBlocks
    {
      get
      {
        return m_VertexBufferBlocks;
      }
    }
  }

  /// <summary>
  /// A node of a scene file; each gets a fresh Guid.
  /// </summary>
  internal class PvgRenderGraphNode : RenderGraphNode
  {
    internal PvgRenderGraphNode(RenderGraphNode parent, List<IVertexBufferBlock> vertexBufferBlocks) : base(parent, Guid.NewGuid())
    {
      VertexBufferBlocks = vertexBufferBlocks;
    }
  }
}
