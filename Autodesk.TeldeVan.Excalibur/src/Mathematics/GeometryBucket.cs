using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.TeldeVan.Excalibur.Pvg;

namespace Autodesk.TeldeVan.Excalibur.Mathematics
{
  /// <summary>
  /// The geometry buckets of one scene file, in file order.
  /// </summary>
  internal class GeometryBucketCollection
  {
    private List<GeometryBucket> m_GeometryBuckets = new List<GeometryBucket>();

    /// <summary>
    /// The first bucket's scene offset; the origin while the collection is empty.
    /// </summary>
    internal XYZ SceneOffset
    {
      get
      {
        return m_GeometryBuckets.Count > 0 ? m_GeometryBuckets[0].SceneOffset : new XYZ();
      }
    }

    internal void AddGeometryBucket(GeometryBucket geometryBucket)
    {
      m_GeometryBuckets.Add(geometryBucket);
    }
  }

  /// <summary>
  /// One bucket: its offset, traits and textures, and the raw arrays when they were loaded.
  /// </summary>
  internal class GeometryBucket
  {
    internal XYZ SceneOffset { get; set; }

    internal GeometryTraits Traits { get; set; }

    internal GlobalTextureSet GlobalTextureSet { get; set; }

    /// <summary>
    /// Three floats per vertex, as read from the file.
    /// </summary>
    internal byte[] Vertices { get; set; }

    internal byte[] Normals { get; set; }

    /// <summary>
    /// One UInt32 per index, as read from the file.
    /// </summary>
    internal byte[] VertexIndices { get; set; }

    internal byte[] NormalIndices { get; set; }
  }

  /// <summary>
  /// The kind of geometry a bucket or a geometry set holds.
  /// </summary>
  internal class GeometryTraits
  {
    private RenderGraphGeometryTypeEnum m_GeometryType;

    internal GeometryTraits(RenderGraphGeometryTypeEnum geometryType)
    {
      m_GeometryType = geometryType;
    }

    /// <summary>
    /// True for plain and textured surfaces, alone or combined with other types.
    /// </summary>
    internal bool containsSurfaces()
    {
      return (m_GeometryType & (RenderGraphGeometryTypeEnum.RenderGraphGeometryType_Surfaces | RenderGraphGeometryTypeEnum.RenderGraphGeometryType_Textured_Surfaces)) != 0;
    }
  }

  /// <summary>
  /// The textures of a bucket; their pixel data is skipped, so it holds nothing yet.
  /// </summary>
  internal class GlobalTextureSet
  {
  }
}
