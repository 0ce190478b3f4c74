/*
 * Single process-wide provider sized for one full block of SPLIT_SIZE indices, giving 65535 / 3 =
 * 21845 triangles, so blocks can share one index buffer.
 */
using Autodesk.Revit.DB.DirectContext3D;


namespace Autodesk.TeldeVan.Excalibur
{
  internal class SharedIndexBufferProvider : IndexBufferProvider
  {
    private static SharedIndexBufferProvider s_SharedIndexBuffer = new SharedIndexBufferProvider();
    internal static SharedIndexBufferProvider Instance
    {
      get
      {
        return s_SharedIndexBuffer;
      }
    }

    private SharedIndexBufferProvider()
      : base(VertexBufferBlock.SPLIT_SIZE)
    {
    }
  }
}
