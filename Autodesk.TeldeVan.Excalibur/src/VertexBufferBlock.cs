/*
 * Wraps one Revit vertex buffer with a fixed vertex count and format, together with an outline and
 * an index buffer provider, and draws it through DrawContext.FlushBuffer. Vertices are written
 * either as raw bytes in one call or, in the subclasses, by mapping the buffer with OpenBuffer,
 * writing through the returned stream and unmapping with CloseBuffer. FinalizeBuffer must run
 * before drawing when no provider was passed, because both FlushBuffers overloads read the
 * provider.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.DirectContext3D;
using System.Runtime.InteropServices;
using Bits = Autodesk.Revit.DB.DirectContext3D.VertexFormatBits;

namespace Autodesk.TeldeVan.Excalibur
{
  /// @brief 
  /// This class consists of a VertexBuffer of a given number of Vertices and an Outline, which is computed from the position bounds of all vertices.<p>
  /// By default, the buffer allows for vertices with position, normal and color values. Can be changed to position-only.<p>
  internal class VertexBufferBlock : IVertexBufferBlock
  {
    #region Implementation of IDisposable

    /// <summary>
    /// A shared provider passed in is disposed too; IndexBufferProvider then rebuilds its buffer on
    /// the next IndexBuffer access.
    /// </summary>
    public virtual void Dispose()
    {
      if (m_VertexBuffer != null)
        m_VertexBuffer.Dispose();

      if (m_IndexBufferProvider != null)
        m_IndexBufferProvider.Dispose();
    }
    #endregion

    /// <summary>
    /// RenderGraphNode splits vertex offsets into blocks of this many vertices. 65535 is divisible
    /// by 3, so a full block holds 21845 whole triangles.
    /// </summary>
    public const long SPLIT_SIZE = 0xFFFF; // 64k - 1;

    public const PrimitiveType PRIMITIVE_TYPE = PrimitiveType.TriangleList;

    protected VertexFormatBits m_VertexFormatBits;
    protected VertexFormat m_VertexFormat;
    protected VertexBuffer m_VertexBuffer;
    protected IndexBufferProvider m_IndexBufferProvider;
    protected long m_NumVertices;
    private Outline m_Outline;

    #region IVertexBufferBlock

    /// @brief
    /// Constructor
    ///
    /// @param[in] vertexFormatBits          
    ///  Format of the vertices in this block.
    /// @param[in] numVertices               
    ///  Number of pre-calculated vertices of this block.
    /// @param[in] outline                   
    ///  Contains min and max position values of the given vertices.
    /// @param[in] indexBufferProvider       
    ///  Pointer to a (shared) index buffer provider.
    public VertexBufferBlock(long numVertices, Outline outline, IndexBufferProvider indexBufferProvider, VertexFormatBits vertexFormatBits)
    {
      m_NumVertices = numVertices;
      m_Outline = outline;
      m_VertexFormatBits = vertexFormatBits;
      m_VertexFormat = new VertexFormat(vertexFormatBits);

      // Size is in floats, as GetVertexSize counts them: the per-vertex float count times the
      // vertex count.
      int bufferSize = GetVertexSize(vertexFormatBits) * (int)m_NumVertices;

      m_VertexBuffer = new VertexBuffer(bufferSize);

      // May be null here; FinalizeBuffer then creates a per-block provider.
      m_IndexBufferProvider = indexBufferProvider;
    }

    public static int GetVertexSize(VertexFormatBits format)
    {
      switch (format)
      {
        case VertexFormatBits.Position:
          return VertexPosition.GetSizeInFloats();
        case VertexFormatBits.PositionColored:
          return VertexPositionColored.GetSizeInFloats();
        case VertexFormatBits.PositionNormal:
          return VertexPositionNormal.GetSizeInFloats();
        case VertexFormatBits.PositionNormalColored:
          return VertexPositionNormalColored.GetSizeInFloats();
        // Any other format is sized as position only.
        default:
          return VertexPosition.GetSizeInFloats();
      }
    }

    public static int GetPrimitiveSize(PrimitiveType primitive)
    {
      switch (primitive)
      {
        case PrimitiveType.LineList:
          return IndexLine.GetSizeInShortInts();
        case PrimitiveType.PointList:
          return IndexPoint.GetSizeInShortInts();
        case PrimitiveType.TriangleList:
          return IndexTriangle.GetSizeInShortInts();
      }

      // Other primitive types are sized as triangles.
      return IndexTriangle.GetSizeInShortInts();
    }

    internal void WriteRawVertices(Byte[] rawVertices)
    {
      int bufferSize = GetVertexSize(m_VertexFormatBits) * (int)m_NumVertices;

      // Maps the whole buffer. The byte array is copied straight into it, so it must already be in
      // this block's vertex layout and be no longer than bufferSize floats at 4 bytes each.
      m_VertexBuffer.Map(bufferSize);

      IntPtr buffer = m_VertexBuffer.GetMappedHandle();
      Marshal.Copy(rawVertices, 0, buffer, rawVertices.Length);

      // The buffer is unmapped before returning, so no CloseBuffer call follows this method.
      m_VertexBuffer.Unmap();
    }

    /// @brief
    /// Unmaps the vertex buffer without stride checking.
    internal void CloseBuffer()
    {
      // Pairs with a subclass OpenBuffer and must follow the writes made through the returned
      // stream.
      m_VertexBuffer.Unmap();
    }

    /// @brief
    /// Creates an index buffer provider for this block if none was given.
    internal void FinalizeBuffer()
    {
      if (m_IndexBufferProvider == null)
      {
        m_IndexBufferProvider = new SingleIndexBufferProvider(m_NumVertices);
      }
    }

    public VertexFormatBits VertexFormatBits
    {
      get
      {
        return m_VertexFormatBits;
      }
    }

    public Outline Outline
    {
      get
      {
        return m_Outline;
      }
    }

    public void FlushBuffers(EffectInstance effect)
    {
      // Draws every triangle the index provider holds, starting at index 0; with the shared
      // provider that is 21845 triangles.
      DrawContext.FlushBuffer(m_VertexBuffer,
                              (int)m_NumVertices,
                              m_IndexBufferProvider.IndexBuffer,
                              (int)m_IndexBufferProvider.NumIndices,
                              m_VertexFormat,
                              effect,
                              PRIMITIVE_TYPE,
                              0,
                              (int)(m_IndexBufferProvider.NumPrimitive));
    }

    /// <summary>
    /// start is the first index position and primitiveCount the number of triangles.
    /// RenderGraphNode passes a block-local vertex offset, which matches because the indices run
    /// sequentially.
    /// </summary>
    public void FlushBuffers(EffectInstance effect, int start, int primitiveCount)
    {
      DrawContext.FlushBuffer(m_VertexBuffer,
                              (int)m_NumVertices,
                              m_IndexBufferProvider.IndexBuffer,
                              (int)m_IndexBufferProvider.NumIndices,
                              m_VertexFormat,
                              effect,
                              PRIMITIVE_TYPE,
                              start,
                              primitiveCount);
    }
    #endregion
  }

  internal class VertexBufferBlockPosition : VertexBufferBlock
  {
    public VertexBufferBlockPosition(long numVertices, Outline outline, IndexBufferProvider indexBufferProvider)
      : base(numVertices, outline, indexBufferProvider, VertexFormatBits.Position)
    {
    }

    /// <summary>
    /// Maps the full buffer and returns a position stream; the caller writes the vertices and then
    /// calls CloseBuffer.
    /// </summary>
    internal VertexStreamPosition OpenBuffer()
    {
      int bufferSize = VertexBufferBlock.GetVertexSize(m_VertexFormatBits) * (int)m_NumVertices;

      m_VertexBuffer.Map(bufferSize);

      return m_VertexBuffer.GetVertexStreamPosition();
    }
  }

  internal class VertexBufferBlockPositionNormal : VertexBufferBlock
  {
    public VertexBufferBlockPositionNormal(long numVertices, Outline outline, IndexBufferProvider indexBufferProvider)
      : base(numVertices, outline, indexBufferProvider, VertexFormatBits.PositionNormal)
    {
    }

    /// <summary>
    /// Same protocol as the position-only block, with a stream that takes a position and a normal
    /// per vertex.
    /// </summary>
    internal VertexStreamPositionNormal OpenBuffer()
    {
      int bufferSize = VertexBufferBlock.GetVertexSize(m_VertexFormatBits) * (int)m_NumVertices;

      m_VertexBuffer.Map(bufferSize);

      return m_VertexBuffer.GetVertexStreamPositionNormal();
    }
  }
}
