/*
 * Builds, on first request, a Revit index buffer for a triangle list whose indices simply count
 * up, so triangle n uses vertices 3n, 3n+1 and 3n+2 and index positions match vertex positions.
 * The buffer is cached until Dispose, after which the next IndexBuffer access builds a new one.
 */
using Autodesk.Revit.DB.DirectContext3D;
using System;


namespace Autodesk.TeldeVan.Excalibur
{
  internal class IndexBufferProvider : IDisposable
  {
    private IndexBuffer m_IndexBuffer;
    private long m_NumIndices;
    private long m_NumPrimitives;

    internal IndexBufferProvider(long nNumIndices)
    {
      m_NumIndices = nNumIndices;
      // Integer division drops leftover indices: 10 indices give 3 triangles.
      m_NumPrimitives = nNumIndices / 3;
    }

    public IndexBuffer IndexBuffer
    {
      get
      {
        if (m_IndexBuffer == null)
          m_IndexBuffer = buildIndexBuffer();

        return m_IndexBuffer;
      }
    }

    public long NumIndices
    {
      get
      {
        return m_NumIndices;
      }
    }

    public long NumPrimitive
    {
      get
      {
        return m_NumPrimitives;
      }
    }

    public virtual void Dispose()
    {
      if (m_IndexBuffer != null)
      {
        m_IndexBuffer.Dispose();
        m_IndexBuffer = null;
      }
    }

    protected IndexBuffer buildIndexBuffer()
    {
      // Size is in short ints, as the Revit index buffer counts them.
      int size = VertexBufferBlock.GetPrimitiveSize(PrimitiveType.TriangleList) * (int)NumPrimitive;
      IndexBuffer indexBuffer = new IndexBuffer(size);

      indexBuffer.Map(size);
      {
        IndexStreamTriangle indexStreamTriangle = indexBuffer.GetIndexStreamTriangle();
        for (long n = 0; n < NumPrimitive; ++n)
        {
          long i = (n * 3);
          long j = (n * 3) + 1;
          long k = (n * 3) + 2;
          IndexTriangle triangle = new IndexTriangle((int)i, (int)j, (int)k);
          indexStreamTriangle.AddTriangle(triangle);
        }
      }
      indexBuffer.Unmap();

      return indexBuffer;
    }
  }
}
