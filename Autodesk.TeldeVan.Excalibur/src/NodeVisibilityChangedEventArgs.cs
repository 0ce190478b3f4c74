/*
 * Carries the node whose visibility changed. The derived type also names the render graph;
 * RenderGraph builds it from a node event when it re-raises that change as a scene-level event.
 */
using System;

namespace Autodesk.TeldeVan.Excalibur
{
  internal class NodeVisibilityChangedEventArgs : EventArgs
  {
    private RenderGraphNode m_Node;

    internal NodeVisibilityChangedEventArgs(RenderGraphNode node)
    {
      m_Node = node;
    }

    internal RenderGraphNode Node
    {
      get
      {
        return m_Node;
      }
    }
  }

  internal class SceneVisibilityChangedEventArgs : NodeVisibilityChangedEventArgs
  {
    private IRenderGraph m_RenderGraph;

    internal SceneVisibilityChangedEventArgs(IRenderGraph renderGraph, RenderGraphNode node)
        : base(node)
    {
      m_RenderGraph = renderGraph;
    }

    internal IRenderGraph RenderGraph
    {
      get
      {
        return m_RenderGraph;
      }
    }
  }
}
