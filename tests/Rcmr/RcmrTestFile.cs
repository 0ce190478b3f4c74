using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Autodesk.TeldeVan.Excalibur.Tests.Rcmr
{
  /// <summary>
  /// Writes a small model file in the layout RevitPluginSerialisation reads: header, plugin record,
  /// model, tile and model hierarchies, property sets, scene, index table, then the geometry records.
  /// <para>Model "Site". Tile hierarchy: "Tiles" holding the tile layer "Tile 0" (3 vertices, positions
  /// only). Model hierarchy: "Building" holding the classified layer "Walls" (Element "IfcWall", Type
  /// "Wall::Basic", red; 2 objects of one triangle each, positions with normals), the layer "Doors"
  /// (no geometry, so hidden on load), the layer "Skipped" (Visible="False", so not built) and the
  /// hidden group "Storey".</para>
  /// </summary>
  internal static class RcmrTestFile
  {
    internal static readonly Guid ModelId = new Guid("0f3c2a10-0000-4000-8000-000000000001");
    internal static readonly Guid TileRootId = new Guid("0f3c2a10-0000-4000-8000-000000000002");
    internal static readonly Guid TileLayerId = new Guid("0f3c2a10-0000-4000-8000-000000000003");
    internal static readonly Guid BuildingId = new Guid("0f3c2a10-0000-4000-8000-000000000004");
    internal static readonly Guid WallsId = new Guid("0f3c2a10-0000-4000-8000-000000000005");
    internal static readonly Guid DoorsId = new Guid("0f3c2a10-0000-4000-8000-000000000006");
    internal static readonly Guid StoreyId = new Guid("0f3c2a10-0000-4000-8000-000000000007");
    /// <summary>Surface Guids of the two wall objects, in order.</summary>
    internal static readonly Guid[] WallObjectIds = { new Guid("0f3c2a10-0000-4000-8000-0000000000a1"), new Guid("0f3c2a10-0000-4000-8000-0000000000a2") };

    internal const double OffsetX = 100, OffsetY = 200, OffsetZ = 10;
    /// <summary>Upper scene corner relative to the offset; the lower one is the offset itself.</summary>
    internal const double SizeX = 1, SizeY = 2, SizeZ = 3;

    /// <summary>Two wall triangles, each corner a position then a normal.</summary>
    internal static readonly float[] WallVertices =
    {
      0, 0, 0, 0, 0, 1,   1, 0, 0, 0, 0, 1,   1, 2, 3, 0, 0, 1,
      0, 0, 0, 0, 0, 1,   1, 2, 3, 0, 0, 1,   0, 2, 3, 0, 0, 1,
    };

    /// <summary>One tile triangle, positions only.</summary>
    internal static readonly float[] TileVertices = { 0, 0, 0, 1, 0, 0, 0, 1, 0 };

    private const uint Position = 1, PositionNormal = 3;

    /// <summary>
    /// Writes the file. schemaName picks the model nodes' kind ("IFC4", "IFC2x3", "Revit" or any
    /// other); fileVersion and pluginVersion let a test write a file newer than the reader;
    /// wallVertices, when given, replaces the two wall triangles by one object of those vertices.
    /// Returns the offset of the first geometry record (the walls'), which ends the index table.
    /// </summary>
    internal static long Write(string path, string schemaName = "IFC4", string fileVersion = "1.4", uint pluginVersion = 2, float[] wallVertices = null)
    {
      float[] walls = wallVertices ?? WallVertices;
      uint[] wallCounts = wallVertices == null ? new uint[] { 3, 3 } : new[] { (uint)(walls.Length / 6) };
      using (var writer = new BinaryWriter(File.Create(path)))
      {
        record(writer, "hdr", 0);
        text(writer, fileVersion);
        text(writer, "Test 1.0");
        record(writer, "prf", pluginVersion);
        record(writer, "model", 0);
        text(writer, ModelId.ToString());
        text(writer, "Site");
        record(writer, "tile_hierarchy", 0);
        text(writer, "<Hierarchy><HierarchyElement Id='" + TileRootId + "' Name='Tiles' Visible='True'><BuildingElements>"
          + "<BuildingElement Id='" + TileLayerId + "' Name='Tile 0' Visible='True'/></BuildingElements></HierarchyElement></Hierarchy>");
        record(writer, "hierarchy", 1);
        text(writer, "<Hierarchy SchemaName='" + schemaName + "'><HierarchyElement Id='" + BuildingId + "' Name='Building' Visible='True' Element='IfcBuilding'>"
          + "<BuildingElements><BuildingElement Id='" + WallsId + "' Name='Walls' Visible='True' Element='IfcWall' Type='Wall::Basic' Colour='1,0,0,1'/>"
          + "<BuildingElement Id='" + DoorsId + "' Name='Doors' Visible='True' Element='IfcDoor'/>"
          + "<BuildingElement Id='" + Guid.NewGuid() + "' Name='Skipped' Visible='False'/></BuildingElements>"
          + "<HierarchyElement Id='" + StoreyId + "' Name='Storey' Visible='False'/></HierarchyElement></Hierarchy>");
        record(writer, "propertysets", 0);
        text(writer, "<PropertySets/>");
        record(writer, "scene", 0);
        writer.Write((ulong)(walls.Length / 6 + TileVertices.Length / 3));
        foreach (double value in new[] { OffsetX, OffsetY, OffsetZ, OffsetX, OffsetY, OffsetZ, OffsetX + SizeX, OffsetY + SizeY, OffsetZ + SizeZ })
          writer.Write(value);

        // Each entry's geometry position is patched in once its record is written.
        record(writer, "index_table", 1);
        writer.Write((ulong)2);
        long wallsEntry = entry(writer, WallsId, (ulong)walls.Length / 6, (ulong)wallCounts.Length);
        long tileEntry = entry(writer, TileLayerId, (ulong)TileVertices.Length / 3, 1);
        long geometryStart = writer.BaseStream.Position;
        patch(writer, wallsEntry);
        geometry(writer, PositionNormal, walls, wallCounts, WallObjectIds.Take(wallCounts.Length).ToList());
        patch(writer, tileEntry);
        geometry(writer, Position, TileVertices, new uint[] { 3 }, new[] { TileLayerId });
        return geometryStart;
      }
    }

    private static void text(BinaryWriter writer, string value)
    {
      byte[] bytes = Encoding.Unicode.GetBytes(value);
      writer.Write(bytes.Length);
      writer.Write(bytes);
    }

    private static void record(BinaryWriter writer, string name, uint version)
    {
      text(writer, name);
      writer.Write(version);
    }

    /// <summary>Writes an index-table entry and returns where its geometry position goes.</summary>
    private static long entry(BinaryWriter writer, Guid id, ulong vertexCount, ulong objectCount)
    {
      text(writer, id.ToString());
      writer.Write(vertexCount);
      writer.Write(objectCount);
      long at = writer.BaseStream.Position;
      writer.Write(-1L);
      return at;
    }

    private static void patch(BinaryWriter writer, long at)
    {
      long end = writer.BaseStream.Length;
      writer.BaseStream.Position = at;
      writer.Write(end);
      writer.BaseStream.Position = end;
    }

    /// <summary>The vertex count is stored in float triples, so a vertex with a normal counts twice.</summary>
    private static void geometry(BinaryWriter writer, uint format, float[] floats, uint[] counts, IList<Guid> objectIds)
    {
      record(writer, "geometry", 1);
      record(writer, "vertices", 0);
      writer.Write(format);
      writer.Write((ulong)floats.Length / 3);
      foreach (float value in floats)
        writer.Write(value);
      record(writer, "counts", 0);
      writer.Write((ulong)counts.Length);
      foreach (uint count in counts)
        writer.Write(count);
      record(writer, "guids", 0);
      writer.Write((ulong)objectIds.Count);
      foreach (Guid id in objectIds)
        writer.Write(id.ToByteArray());
    }
  }
}
