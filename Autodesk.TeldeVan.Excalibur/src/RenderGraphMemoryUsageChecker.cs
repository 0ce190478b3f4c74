/*
 * Hides visible nodes whose estimated vertex memory would exceed a budget taken once from
 * MemoryUtil at construction. Graphs are walked depth-first, parent before children. Each visible
 * node that fits subtracts its cost from the remaining budget, so earlier nodes win, and reusing
 * one checker across calls keeps spending the same budget.
 */
using Autodesk.Revit.DB.DirectContext3D;
using System.Collections.Generic;

namespace Autodesk.TeldeVan.Excalibur
{
  internal class RenderGraphMemoryUsageChecker
  {
    private ulong m_AvailableMemory;

    public RenderGraphMemoryUsageChecker()
    {
      m_AvailableMemory = MemoryUtil.Instance.AvailableMemory;
    }

    public void limitMemoryUsage(List<IRenderGraph> renderGraphs)
    {
      foreach (IRenderGraph renderGraph in renderGraphs)
      {
        limitMemoryUsage(renderGraph);
      }
    }

    public void limitMemoryUsage(IRenderGraph renderGraph)
    {
      if (renderGraph == null)
        return;

      limitMemoryUsage(renderGraph.SceneRoot);
    }

    private ulong getVertexSize(VertexFormatBits vertexFormatBits)
    {
      ulong size = 3 * 4;

      switch (vertexFormatBits)
      {
        case VertexFormatBits.Position:
          size = 12;
          break;
        case VertexFormatBits.PositionNormal:
          size = 24;
          break;
        case VertexFormatBits.PositionColored:
          size = 24;
          break;
        case VertexFormatBits.PositionNormalColored:
          size = 36;
          break;
        default:
          size = 12;
          break;
      }
      return size;
    }

    private void limitMemoryUsage(RenderGraphNode node)
    {
      if (node == null)
        return;

      if (node.IsVisible != null && node.IsVisible.Value == true && node.VertexCount > 0)
      {
        // Every node is costed as position plus normal at 24 bytes per vertex, whatever its real
        // format: 1,000 vertices cost 24,000 bytes.
        ulong vertexSize = getVertexSize(VertexFormatBits.PositionNormal);
        ulong nodeMemory = node.VertexCount * vertexSize;
        // A hidden node frees nothing and its children are still visited, so smaller children can
        // still fit. Setting IsVisible raises the node's visibility events.
        if (nodeMemory > m_AvailableMemory)
        {
          // set the whole node invisible when run out of memory.
          node.IsVisible = false;
        }
        else
        {
          m_AvailableMemory -= nodeMemory;
        }
      }

      foreach (RenderGraphNode child in node.Children)
      {
        limitMemoryUsage(child);
      }
    }
  }
}
