// Stand-in for the CAD host's API (Autodesk.Revit.*): plain, with real behaviour only where the plug-in's logic runs through it.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB.ExternalService;

namespace Autodesk.Revit.DB.DirectContext3D
{
    /// <summary>A server that draws into the host's views.</summary>
    public interface IDirectContext3DServer : IExternalServer
    {
        bool CanExecute(View dBView);
        Outline GetBoundingBox(View dBView);
        void RenderScene(View dBView, DisplayStyle displayStyle);
        bool UseInTransparentPass(View dBView);
        string GetApplicationId();
        string GetSourceId();
        bool UsesHandles();
    }

    /// <summary>Values 1/2/3/5/7 as read from the files; Normal = 2 is the plug-in's own addition.</summary>
    public enum VertexFormatBits
    {
        Position = 1,
        Normal = 2,
        PositionNormal = 3,
        PositionColored = 5,
        PositionNormalColored = 7
    }

    public enum PrimitiveType
    {
        TriangleList,
        LineList,
        PointList
    }

    public class VertexFormat
    {
        public VertexFormat(VertexFormatBits bits) { Bits = bits; }

        public VertexFormatBits Bits { get; }
    }

    public class EffectInstance
    {
        /// <summary>
        /// The format is ignored and the colour setters keep nothing in this stub, while in Revit
        /// they set the colours the effect draws with.
        /// </summary>
        public EffectInstance(VertexFormatBits bits) { }

        public void SetColor(Color color) { }
        public void SetAmbientColor(Color color) { }
        public void SetDiffuseColor(Color color) { }
        public void SetEmissiveColor(Color color) { }
    }

    public class VertexPosition { public static int GetSizeInFloats() { return 3; } }
    public class VertexPositionNormal { public static int GetSizeInFloats() { return 6; } }
    public class VertexPositionColored { public static int GetSizeInFloats() { return 4; } }
    public class VertexPositionNormalColored { public static int GetSizeInFloats() { return 7; } }

    public class VertexStreamPosition { }
    public class VertexStreamPositionNormal { }

    /// <summary>Real unmanaged memory of sizeInFloats floats; the plug-in copies raw bytes into it.</summary>
    public class VertexBuffer : IDisposable
    {
        private IntPtr m_Memory;

        public VertexBuffer(int sizeInFloats)
        {
            m_Memory = Marshal.AllocHGlobal(sizeInFloats * sizeof(float));
        }

        /// <summary>
        /// Map and Unmap do nothing here, so the memory can be written whether or not the buffer is
        /// mapped; in Revit the mapped handle is valid only between Map and Unmap.
        /// </summary>
        public void Map(int sizeInFloats) { }
        public void Unmap() { }
        public IntPtr GetMappedHandle() { return m_Memory; }
        public VertexStreamPosition GetVertexStreamPosition() { return new VertexStreamPosition(); }
        public VertexStreamPositionNormal GetVertexStreamPositionNormal() { return new VertexStreamPositionNormal(); }

        public void Dispose()
        {
            if (m_Memory != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(m_Memory);
                m_Memory = IntPtr.Zero;
            }
        }
    }

    public class IndexPoint { public static int GetSizeInShortInts() { return 1; } }
    public class IndexLine { public static int GetSizeInShortInts() { return 2; } }

    public class IndexTriangle
    {
        /// <summary>
        /// The three indices are dropped in this stub, while Revit keeps them as the triangle's
        /// vertex indices.
        /// </summary>
        public IndexTriangle(int index0, int index1, int index2) { }

        public static int GetSizeInShortInts() { return 3; }
    }

    /// <summary>Keeps the triangles written to it, at most sizeInShortInts / 3 of them.</summary>
    public class IndexBuffer : IDisposable
    {
        public IndexBuffer(int sizeInShortInts) { SizeInShortInts = sizeInShortInts; }

        public int SizeInShortInts { get; }
        public List<IndexTriangle> Triangles { get; } = new List<IndexTriangle>();

        public void Map(int sizeInShortInts) { }
        public void Unmap() { }
        public IndexStreamTriangle GetIndexStreamTriangle() { return new IndexStreamTriangle(this); }
        public void Dispose() { }
    }

    public class IndexStreamTriangle
    {
        private readonly IndexBuffer m_Buffer;

        internal IndexStreamTriangle(IndexBuffer buffer) { m_Buffer = buffer; }

        public void AddTriangle(IndexTriangle triangle)
        {
            if ((m_Buffer.Triangles.Count + 1) * IndexTriangle.GetSizeInShortInts() > m_Buffer.SizeInShortInts)
            {
                throw new InvalidOperationException("The index buffer is full.");
            }
            m_Buffer.Triangles.Add(triangle);
        }
    }

    /// <summary>One FlushBuffer call, as the host saw it.</summary>
    public class FlushedDraw
    {
        public VertexBuffer VertexBuffer;
        public int VertexCount;
        public IndexBuffer IndexBuffer;
        public VertexFormat VertexFormat;
        public PrimitiveType PrimitiveType;
        public int Start;
        public int PrimitiveCount;
    }

    /// <summary>Records what is drawn, so the host (or a test) can see it.</summary>
    public static class DrawContext
    {
        public static List<FlushedDraw> FlushedDraws { get; } = new List<FlushedDraw>();

        /// <summary>
        /// This stub ignores the transform, and FlushBuffer keeps neither indexCount nor the
        /// effect, while Revit applies the transform to later draws and draws each buffer with its
        /// effect.
        /// </summary>
        public static void SetWorldTransform(Transform transform) { }

        public static void FlushBuffer(VertexBuffer vertexBuffer, int vertexCount, IndexBuffer indexBuffer, int indexCount,
            VertexFormat vertexFormat, EffectInstance effectInstance, PrimitiveType primitiveType, int start, int primitiveCount)
        {
            FlushedDraws.Add(new FlushedDraw
            {
                VertexBuffer = vertexBuffer, VertexCount = vertexCount, IndexBuffer = indexBuffer,
                VertexFormat = vertexFormat, PrimitiveType = primitiveType, Start = start, PrimitiveCount = primitiveCount
            });
        }

        /// <summary>Host only: forgets the draws.</summary>
        public static void Reset()
        {
            FlushedDraws.Clear();
        }
    }
}
