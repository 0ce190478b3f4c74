/*
 * A run of Count vertices starting at Offset in a node's vertex data; RenderGraphNode sums these
 * counts and splits runs across buffer blocks to draw them.
 */
namespace Autodesk.TeldeVan.Excalibur
{
  public class RenderGraphGeometry
  {
    public RenderGraphGeometry(long offset, long count)
    {
      m_Offset = offset;
      m_Count = count;
    }

    public long Offset
    {
      get
      {
        return m_Offset;
      }
    }

    public long Count
    {
      get
      {
        return m_Count;
      }
    }

    private long m_Count;
    private long m_Offset;
  }
}
