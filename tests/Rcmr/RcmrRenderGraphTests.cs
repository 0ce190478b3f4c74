/*
 * Each test writes a small model file with RcmrTestFile to its own temporary path and builds an
 * RcmrRenderGraph from it. Most tests then check the loaded node tree, offset, outline and counts,
 * or call RenderScene and inspect the draws recorded in the static DrawContext, which each drawing
 * test resets first. Server tests wrap the graph in ReCapMeshDirectContext3DServer, and the
 * remaining tests truncate or skip the file or write newer versions to check SerialisationError
 * and exceptions.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.DirectContext3D;
using Autodesk.TeldeVan.Excalibur.Rcmr;
using Xunit;
using Error = Autodesk.TeldeVan.Excalibur.Rcmr.RevitPluginSerialisation.SerialisationErrorEnum;

namespace Autodesk.TeldeVan.Excalibur.Tests.Rcmr
{
  /// <summary>
  /// Loading and drawing a linked model file. Drawing records into the host stand-in's static
  /// DrawContext, so classes that draw share the "DrawContext" collection.
  /// </summary>
  [Collection("DrawContext")]
  public class RcmrRenderGraphTests : IDisposable
  {
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets a fresh file name, and
    /// Dispose removes it afterwards.
    /// </summary>
    private readonly string m_Path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".rcmr");

    public void Dispose()
    {
      // File.Delete does not throw when the file is absent, so the missing-file test, which never
      // writes one, still disposes cleanly.
      File.Delete(m_Path);
    }

    private RcmrRenderGraph load(string schemaName = "IFC4")
    {
      RcmrTestFile.Write(m_Path, schemaName);
      // Another program reading the file, as a viewer would, leaves it readable to the plug-in.
      using (File.OpenRead(m_Path))
        return new RcmrRenderGraph(m_Path);
    }

    /// <summary>
    /// Single throws on zero or several matches, so every lookup also asserts that the child name
    /// is unique.
    /// </summary>
    private static RenderGraphNode child(RenderGraphNode node, string name)
    {
      return node.Children.Single(c => c.Name == name);
    }

    [Fact]
    public void Load_BuildsTreeWithNamesVisibilityOffsetOutlineAndCounts()
    {
      var graph = load();

      Assert.Equal(Error.SError_NoError, graph.SerialisationError);
      Assert.Equal("1.4", graph.FileVersion);
      Assert.Equal(RcmrTestFile.ModelId, graph.SceneRoot.Id);
      // The root name is the model name "Site" followed by the hierarchy's schema name in
      // parentheses.
      Assert.Equal("Site (IFC4)", graph.SceneRoot.Name);
      Assert.Equal(new[] { "Tiles", "Building" }, graph.SceneRoot.Children.Select(c => c.Name));

      var tiles = (RcmrRenderGraphNode)child(graph.SceneRoot, "Tiles");
      Assert.Equal(RcmrRenderGraphNodeTypeEnum.TileRoot, tiles.NodeType);
      // "Tile 0" is written with Visible='True' but loads hidden, and the drawing test relies on
      // that.
      Assert.False(child(tiles, "Tile 0").IsVisible);

      var building = (RcmrRenderGraphNode)child(graph.SceneRoot, "Building");
      Assert.Equal(RcmrRenderGraphNodeTypeEnum.ModelRoot, building.NodeType);
      // "Skipped" is missing because it is written with Visible='False'.
      Assert.Equal(new[] { "Walls", "Doors", "Storey" }, building.Children.Select(c => c.Name));
      var walls = (RcmrBuildingElementNode_IFC)child(building, "Walls");
      Assert.Equal(RcmrTestFile.WallsId, walls.Id);
      Assert.Equal(RcmrRenderGraphNodeTypeEnum.ModelLayer, walls.NodeType);
      // The Type attribute "Wall::Basic" splits into Type "Wall" and TypeInstance "Basic".
      Assert.Equal(new[] { "IfcWall", "Wall", "Basic" }, new[] { walls.Element.Name, walls.Type.Name, walls.TypeInstance.Name });
      Assert.Equal(255, walls.SurfaceColor.Red);
      Assert.True(walls.IsVisible);
      // 36 floats at six per vertex (position plus normal) give 6 vertices, and the two counts {3,
      // 3} give 2 objects.
      Assert.Equal(6UL, walls.VertexCount);
      Assert.Equal(2UL, walls.ObjectCount);
      Assert.False(child(building, "Doors").IsVisible);
      Assert.False(child(building, "Storey").IsVisible);

      Assert.Equal(new[] { RcmrTestFile.OffsetX, RcmrTestFile.OffsetY, RcmrTestFile.OffsetZ }, xyz(graph.SceneOffset));
      // The outline is relative to the scene offset: it runs from 0 to the size, (1, 2, 3).
      Assert.Equal(new double[] { 0, 0, 0 }, xyz(graph.Outline.MinimumPoint));
      Assert.Equal(new[] { RcmrTestFile.SizeX, RcmrTestFile.SizeY, RcmrTestFile.SizeZ }, xyz(graph.Outline.MaximumPoint));
      Assert.True(graph.HasClassifiedLayers);
    }

    [Theory]
    [InlineData("Revit", true)]
    [InlineData("IFC2x3", true)]
    [InlineData("Custom", false)]
    public void Load_SchemaPicksNodeKindAndClassification(string schemaName, bool classified)
    {
      var graph = load(schemaName);

      var walls = child(child(graph.SceneRoot, "Building"), "Walls");
      // Only the "Revit" schema yields Revit nodes, while IFC and Revit schemas both count as
      // classified.
      Assert.Equal(schemaName == "Revit", walls is RcmrBuildingElementNode_Revit);
      Assert.Equal(classified, graph.HasClassifiedLayers);
      Assert.Equal("Site (" + schemaName + ")", graph.SceneRoot.Name);
    }

    [Fact]
    public void RenderScene_DrawsVisibleGeometryReadOnFirstDraw()
    {
      var graph = load();
      var walls = child(child(graph.SceneRoot, "Building"), "Walls");
      DrawContext.Reset();

      // As in load, a second reader holds the file open while geometry is read lazily during
      // drawing.
      using (File.OpenRead(m_Path))
      {
        graph.RenderScene(null, DisplayStyle.Shading);
        graph.RenderScene(null, DisplayStyle.Shading);
      }

      Assert.Equal(2, DrawContext.FlushedDraws.Count);
      // Both draws happened, yet the walls hold one geometry, so the geometry is read on the first
      // draw and reused by the second.
      Assert.Single(walls.Geometry);
      var draw = DrawContext.FlushedDraws[0];
      Assert.Equal(VertexFormatBits.PositionNormal, draw.VertexFormat.Bits);
      // Six vertices from start 0 make 2 triangles.
      Assert.Equal(new[] { 6, 0, 2 }, new[] { draw.VertexCount, draw.Start, draw.PrimitiveCount });
      var floats = new float[RcmrTestFile.WallVertices.Length];
      Marshal.Copy(draw.VertexBuffer.GetMappedHandle(), floats, 0, floats.Length);
      Assert.Equal(RcmrTestFile.WallVertices, floats);

      // The hidden tile layer is read only once it is shown.
      DrawContext.Reset();
      child(child(graph.SceneRoot, "Tiles"), "Tile 0").IsVisible = true;
      graph.RenderScene(null, DisplayStyle.Shading);
      // Sorting makes the check independent of the order in which the two layers are drawn.
      Assert.Equal(new[] { VertexFormatBits.Position, VertexFormatBits.PositionNormal }, DrawContext.FlushedDraws.Select(d => d.VertexFormat.Bits).OrderBy(b => b).ToArray());
    }

    [Fact]
    public void RenderScene_RangeEndingAtABlockBoundary_IsDrawnInOneCall()
    {
      // One object of 65535 vertices fills vertex block 0 exactly.
      RcmrTestFile.Write(m_Path, wallVertices: new float[VertexBufferBlock.SPLIT_SIZE * 6]);
      var graph = new RcmrRenderGraph(m_Path);
      DrawContext.Reset();

      graph.RenderScene(null, DisplayStyle.Shading);

      // 65535 vertices / 3 = 21845 triangles, flushed as one draw rather than split at the block
      // end.
      Assert.Equal(21845, Assert.Single(DrawContext.FlushedDraws).PrimitiveCount);
    }

    [Fact]
    public void ServerRenderScene_WithoutLicence_DrawsNothing()
    {
      var graph = load();
      DrawContext.Reset();

      // A view of a fresh Document gets no draws from the server, even though the graph has
      // visible geometry.
      new ReCapMeshDirectContext3DServer(graph).RenderScene(new View(new Document()), DisplayStyle.Shading);

      Assert.Empty(DrawContext.FlushedDraws);
    }

    [Fact]
    public void ServerBoundingBox_CenterToCenterThenUserRotation_BoxesRotatedCorners()
    {
      var graph = load();
      var document = new Document();
      var server = new ReCapMeshDirectContext3DServer(graph);
      var offset = new XYZ(RcmrTestFile.OffsetX, RcmrTestFile.OffsetY, RcmrTestFile.OffsetZ);
      // The document bounds span the scene offset to offset + (1, 2, 3), the same box the file's
      // scene record holds.
      server.AddDocumentProperties(document, new DocumentProperties { Positioning = PositioningEnum.CenterToCenter, LowerBound = offset, UpperBound = offset + new XYZ(1, 2, 3) });
      Transform quarterTurn = Transform.Identity;
      quarterTurn.BasisX = new XYZ(0, 1, 0);
      quarterTurn.BasisY = new XYZ(-1, 0, 0);
      // With BasisX (0,1,0) and BasisY (-1,0,0), a point (x, y, z) maps to (-y, x, z), a quarter
      // turn about Z.
      server.SetUserTransform(document, quarterTurn);

      Outline box = server.GetBoundingBox(new View(document));

      // The scene box is centred on the origin, then turned a quarter about Z.
      Assert.Equal(new[] { -1, -0.5, -1.5 }, xyz(box.MinimumPoint));
      // Centred, the box is x ±0.5, y ±1, z ±1.5, and after (x, y) → (-y, x) that becomes x ±1, y
      // ±0.5.
      Assert.Equal(new[] { 1, 0.5, 1.5 }, xyz(box.MaximumPoint));
    }

    [Theory]
    [InlineData("2.0", 2u, Error.SError_FileVersion)]
    [InlineData("1.4", 3u, Error.SError_FormatVersion)]
    public void Load_NewerFile_ReportsVersionError(string fileVersion, uint pluginVersion, object expected)
    {
      RcmrTestFile.Write(m_Path, fileVersion: fileVersion, pluginVersion: pluginVersion);

      var graph = new RcmrRenderGraph(m_Path);

      // Casting to object picks the overload that compares the boxed enum with the object from
      // InlineData.
      Assert.Equal(expected, (object)graph.SerialisationError);
      // The version text is still reported when the file is too new.
      Assert.Equal(fileVersion, graph.FileVersion);
    }

    [Fact]
    public void Load_CutOffFile_IsCorrupt()
    {
      long geometryStart = RcmrTestFile.Write(m_Path);
      using (var stream = File.Open(m_Path, FileMode.Open))
        stream.SetLength(geometryStart - 4);

      Assert.Equal(Error.SError_FileCorrupt, new RcmrRenderGraph(m_Path).SerialisationError);
    }

    [Fact]
    public void Load_FileCutInsideGeometry_LoadsTreeButDrawsNothing()
    {
      long geometryStart = RcmrTestFile.Write(m_Path);
      using (var stream = File.Open(m_Path, FileMode.Open))
        stream.SetLength(geometryStart + 100);
      var graph = new RcmrRenderGraph(m_Path);
      DrawContext.Reset();

      graph.RenderScene(null, DisplayStyle.Shading);

      Assert.Equal(Error.SError_NoError, graph.SerialisationError);
      Assert.Empty(DrawContext.FlushedDraws);
    }

    [Fact]
    public void Load_MissingFile_ThrowsIOException()
    {
      // No file is written here, so the constructor meets a missing path.
      Assert.ThrowsAny<IOException>(() => new RcmrRenderGraph(m_Path));
    }

    private static double[] xyz(XYZ point)
    {
      // Returning an array lets one exact Assert.Equal compare all three coordinates.
      return new[] { point.X, point.Y, point.Z };
    }
  }
}
